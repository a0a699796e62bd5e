/*
 * Implements the route editor's "draw from direction" command and the dialogs for adding a curve
 * or a spiral, either at the route's end or between two existing parts. In the direction command,
 * the first click uses ObjeDogrultusuBul and TiklananDogrultu to store a direction and point in
 * _dogrultuAci and _dogrultuNoktasi. The second click uses DogrultudanDogru to turn the cursor
 * position into a straight part, appends it through SonaParcaEkle and clears both fields.
 * DogrultudanCizOnizleme draws the same computation while the mouse moves. Spiral insertion copies
 * a continuous section into a temporary route, rebuilds it through the some model, and splices it
 * back into the list it came from.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    public partial class GuzergahEditoruForm : OlcekliForm
    {
        /// <summary>
        /// Tıklanan yere en yakın objeyi bulur ve o objenin başka bir parçaya bağlı olmayan
        /// uçlarından tıklanan yere en yakın olanını, dışarı doğru bakan doğrultusuyla verir.
        /// Serbest uç yoksa tıklanan yerdeki doğrultu kalır.
        /// </summary>
        private bool ObjeDogrultusuBul(double x, double y, out double aci, out double[] nokta)
        {
            // Stays null until TiklananDogrultu reports a hit within tolerance, so the early
            // return below covers clicks that are not near any object.
            CizimNesnesi bulunan;
            if (!TiklananDogrultu(x, y, out aci, out nokta, out bulunan))
                return false;

            // Her primitifin iki ucu: x, y ve uçtan dışarı bakan doğrultu
            List<double[]> uclar = new List<double[]>();
            // Each primitive adds either both of its ends or none. This keeps a primitive's two
            // ends at indices 2k and 2k+1, which the i / 2 test below relies on.
            foreach (Primitif p in GeometriIslemleri.Primitifler(bulunan))
            {
                if (!p.YayMi)
                {
                    // Zero-length lines have no direction and are skipped.
                    if (Math.Abs(p.X2 - p.X1) + Math.Abs(p.Y2 - p.Y1) < 1e-12)
                        continue;
                    // The outward direction at the first end points from the second end back
                    // through the first. For a line from (0,0) to (10,0), this end gets atan2(0,
                    // -10) = π and the other end gets 0.
                    uclar.Add(new double[3] { p.X1, p.Y1, Math.Atan2(p.Y1 - p.Y2, p.X1 - p.X2) });
                    uclar.Add(new double[3] { p.X2, p.Y2, Math.Atan2(p.Y2 - p.Y1, p.X2 - p.X1) });
                }
                else if (Math.Abs(p.Supurme) < 2 * Math.PI - 1e-9)
                {
                    // Adding a quarter turn to a radial angle gives the tangent in the direction
                    // of travel. The sign follows the sweep, so clockwise arcs use -π/2.
                    double dik = p.Supurme >= 0 ? Math.PI / 2 : -Math.PI / 2;
                    // At an arc's start the outward direction is the reverse of the travel
                    // tangent, hence the extra π.
                    uclar.Add(new double[3] { p.X1, p.Y1, p.BasAci + dik + Math.PI });
                    uclar.Add(new double[3] { p.X2, p.Y2, p.BasAci + p.Supurme + dik });
                }
            }

            // enYakin stays null when every end touches another primitive's end, for example on a
            // closed outline. In that case the direction at the clicked spot is kept.
            double[] enYakin = null;
            double enKucukMesafe = double.MaxValue;
            for (int i = 0; i < uclar.Count; i++)
            {
                bool serbest = true;
                // An end counts as free only if no end of a different primitive (j / 2 differs)
                // lies within 0.0001 on both axes. The two ends of the same primitive are not
                // compared with each other.
                for (int j = 0; j < uclar.Count && serbest; j++)
                {
                    if (i / 2 != j / 2
                        && Math.Abs(uclar[i][0] - uclar[j][0]) < 0.0001
                        && Math.Abs(uclar[i][1] - uclar[j][1]) < 0.0001)
                        serbest = false;
                }
                if (!serbest)
                    continue;
                // Squared distances are enough for choosing the nearest, so no square root is
                // taken. On equal distances the earlier end wins because the comparison is strict.
                double mesafeKare = (uclar[i][0] - x) * (uclar[i][0] - x) + (uclar[i][1] - y) * (uclar[i][1] - y);
                if (mesafeKare < enKucukMesafe)
                {
                    enKucukMesafe = mesafeKare;
                    enYakin = uclar[i];
                }
            }
            if (enYakin != null)
            {
                nokta = new double[2] { enYakin[0], enYakin[1] };
                // Normalises the stored outward angle into (-π, π], which may be above π for arcs.
                aci = AciFarki(enYakin[2]);
            }
            // Returns true whenever an object was hit, even if no free end was found.
            return true;
        }

        /// <summary>
        /// Verilen noktaya en yakın objenin noktasını ve o noktadaki doğrultuyu bulur.
        /// </summary>
        private bool TiklananDogrultu(double x, double y, out double aci, out double[] nokta, out CizimNesnesi bulunan)
        {
            aci = 0;
            nokta = null;
            bulunan = null;
            // The tolerance is 8 divided by the view's Olcek, so it shrinks in world units as the
            // view zooms in. For example, Olcek 2 gives 4 world units and a squared limit of 16.
            double tolerans = 8.0 / _panel.Gorunum.Olcek;
            double toleransKare = tolerans * tolerans;
            foreach (CizimNesnesi nesne in _panel.Nesneler)
            {
                // Objects on hidden layers cannot be picked. Objects with no layer are always
                // candidates.
                if (nesne.Tabaka != null && !nesne.Tabaka.Gorunur)
                    continue;
                foreach (Primitif p in GeometriIslemleri.Primitifler(nesne))
                {
                    double px, py, pAci;
                    if (!p.YayMi)
                    {
                        double dx = p.X2 - p.X1;
                        double dy = p.Y2 - p.Y1;
                        double uzunlukKare = dx * dx + dy * dy;
                        if (uzunlukKare < 1e-12)
                            continue;
                        // Projects the click onto the segment and clamps the parameter to [0, 1],
                        // so points beyond an end snap to that end. For a line from (0,0) to
                        // (10,0), a click at (4,3) gives t = 0.4, the point (4,0) and a squared
                        // distance of 9.
                        double t = Math.Max(0, Math.Min(1, ((x - p.X1) * dx + (y - p.Y1) * dy) / uzunlukKare));
                        px = p.X1 + t * dx;
                        py = p.Y1 + t * dy;
                        pAci = Math.Atan2(dy, dx);
                    }
                    else
                    {
                        // For arcs the candidate point is where the ray from the centre through
                        // the click meets the circle. It is only used if that angle falls inside
                        // the arc's sweep.
                        double acikTiklanan = Math.Atan2(y - p.My, x - p.Mx);
                        if (!p.AciIcindeMi(acikTiklanan))
                            continue;
                        px = p.Mx + p.R * Math.Cos(acikTiklanan);
                        py = p.My + p.R * Math.Sin(acikTiklanan);
                        pAci = acikTiklanan + (p.Supurme >= 0 ? Math.PI / 2 : -Math.PI / 2);
                    }
                    double mesafeKare = (px - x) * (px - x) + (py - y) * (py - y);
                    if (mesafeKare > toleransKare)
                        continue;
                    // Tightening the limit to the latest hit means a later primitive replaces it
                    // only when strictly closer. The result is the nearest point among all visible
                    // objects.
                    toleransKare = mesafeKare;
                    aci = pAci;
                    nokta = new double[2] { px, py };
                    bulunan = nesne;
                }
            }
            return nokta != null;
        }

        /// <summary>
        /// "Doğrultudan çiz" komutunda: güzergahın sonundan (güzergah boşsa seçilen
        /// doğrultunun noktasından) başlayıp seçilen doğrultu boyunca uzanan doğruyu verir.
        /// Boy, tıklanan yerin doğrultu üzerine izdüşümüdür; geriye düşerse yön ters çevrilir.
        /// </summary>
        private bool DogrultudanDogru(double x, double y, out double[] baslangic, out double aci, out double boy)
        {
            // Falls back to 0 only so the out parameter is assigned. The method still returns
            // false below when no direction is stored.
            aci = _dogrultuAci ?? 0;
            boy = 0;
            // Once the route has parts, a new line always starts at the end of the last part, not
            // at the picked direction point.
            if (_guzergah.Parcalar.Count > 0)
            {
                GuzergahParcasi son = _guzergah.Parcalar[_guzergah.Parcalar.Count - 1];
                baslangic = new double[2] { son.BitisX, son.BitisY };
            }
            else
                baslangic = _dogrultuNoktasi;
            if (_dogrultuAci == null || baslangic == null)
                return false;
            // Boy is the dot product of the vector from the start to the cursor with the unit
            // direction. With direction 0, start (0,0) and cursor (-5,2), boy is -5, so the
            // direction flips to π and boy becomes 5.
            boy = (x - baslangic[0]) * Math.Cos(aci) + (y - baslangic[1]) * Math.Sin(aci);
            if (boy < 0)
            {
                aci = AciFarki(aci + Math.PI);
                boy = -boy;
            }
            // A cursor level with the start across the direction gives a near-zero length, which
            // is rejected here.
            return boy > 1e-6;
        }

        /// <summary>
        /// "Doğrultudan çiz" komutunda tıklama: doğrultu henüz seçilmemişse tıklanan objenin
        /// doğrultusunu alır; seçilmişse o doğrultu boyunca sona bir doğru ekler.
        /// </summary>
        private void DogrultudanCizTikla(double x, double y)
        {
            // A null _dogrultuAci means the command is waiting for its first click, which picks an
            // object and stores its direction.
            if (_dogrultuAci == null)
            {
                double objeAcisi;
                double[] objeNoktasi;
                if (!ObjeDogrultusuBul(x, y, out objeAcisi, out objeNoktasi))
                    return;
                _dogrultuAci = objeAcisi;
                _dogrultuNoktasi = objeNoktasi;
                _komutLabel.Text = DogrultudanCizIpucu();
                _panel.NoktaAlmayaBasla(false);
                _panel.Invalidate();
                return;
            }

            double[] baslangic;
            double aci, boy;
            if (!DogrultudanDogru(x, y, out baslangic, out aci, out boy))
            {
                MessageBox.Show("Tıklanan yer başlangıç noktasının hizasında; doğrunun boyu sıfır oluyor.",
                    "Güzergah Editörü", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The snapshot is taken before any change, but it is only pushed to the undo list
            // after the part is actually added.
            GuzergahNesnesi geriAl = _guzergah.Kopyala();
            GuzergahParcasi parca = new GuzergahParcasi { Tip = GuzergahParcaTipi.Dogru, Uzunluk = boy };
            // The first part of an empty route defines the route's own start point and heading
            // instead of a kink angle.
            if (_guzergah.Parcalar.Count == 0)
            {
                _guzergah.BaslangicX = baslangic[0];
                _guzergah.BaslangicY = baslangic[1];
                _guzergah.BaslangicAcisi = aci;
            }
            else
            {
                // The kink is the new heading relative to the last part's end heading, normalised
                // into (-π, π]. Near-zero values are forced to exactly 0 so the joint counts as
                // tangent.
                parca.KirikAcisi = AciFarki(aci - _guzergah.Parcalar[_guzergah.Parcalar.Count - 1].BitisAcisi);
                if (Math.Abs(parca.KirikAcisi) < 1e-12)
                    parca.KirikAcisi = 0;
            }
            if (!SonaParcaEkle(parca))
                return;
            _geriAlListesi.Add(geriAl);
            Doldur(_guzergah.Parcalar.Count - 1);
            // Makes sure a part is highlighted after the first line has been added.
            if (_guzergah.VurguluParca < 0)
                _guzergah.VurguluParca = 0;
            // Clearing the stored direction returns the command to its first-click state, ready
            // for the next direction.
            _dogrultuAci = null;
            _dogrultuNoktasi = null;
            _komutLabel.Text = DogrultudanCizIpucu();
            _panel.NoktaAlmayaBasla(true);
            _panel.Invalidate();
        }

        /// <summary>
        /// "Doğrultudan çiz" komutunda seçilen doğrultuyu noktalı bir rehberle, farenin
        /// bulunduğu yere göre eklenecek doğruyu da boyuyla birlikte kesik çizgiyle gösterir.
        /// </summary>
        private void DogrultudanCizOnizleme(Graphics grafik)
        {
            // Nothing is drawn until a direction has been picked.
            if (_dogrultuAci != null)
            {
                int genislik = _panel.Width;
                int yukseklik = _panel.Height;

                // The cursor is read directly and converted to world coordinates, so the preview
                // follows the mouse rather than a stored click position.
                Point fareKonumu = _panel.PointToClient(Cursor.Position);
                double fareX, fareY;
                _panel.Gorunum.EkrandanDunyayaHassas(fareKonumu, genislik, yukseklik, out fareX, out fareY);

                using (Pen kesikKalem = new Pen(Color.Firebrick, 1.4f) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
                {
                    // Doğrultu boyunca ekranın iki yanına uzanan noktalı rehber
                    double sonsuz = Math.Max(genislik, yukseklik) / _panel.Gorunum.Olcek;
                    double rehberdir_x = Math.Cos(_dogrultuAci.Value), rehberdir_y = Math.Sin(_dogrultuAci.Value);
                    using (Pen rehberKalemi = new Pen(Color.FromArgb(120, Color.Firebrick), 1f) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot })
                        grafik.DrawLine(rehberKalemi,
                            _panel.Gorunum.DunyadanEkrana(_dogrultuNoktasi[0] - rehberdir_x * sonsuz, _dogrultuNoktasi[1] - rehberdir_y * sonsuz, genislik, yukseklik),
                            _panel.Gorunum.DunyadanEkrana(_dogrultuNoktasi[0] + rehberdir_x * sonsuz, _dogrultuNoktasi[1] + rehberdir_y * sonsuz, genislik, yukseklik));

                    double[] baslangic;
                    double aci, boy;
                    // When the cursor gives a zero length, only the guide line is drawn and no
                    // preview line.
                    if (!DogrultudanDogru(fareX, fareY, out baslangic, out aci, out boy))
                        return;

                    PointF A = _panel.Gorunum.DunyadanEkrana(baslangic[0], baslangic[1], genislik, yukseklik);
                    PointF B = _panel.Gorunum.DunyadanEkrana(baslangic[0] + boy * Math.Cos(aci), baslangic[1] + boy * Math.Sin(aci), genislik, yukseklik);
                    grafik.DrawLine(kesikKalem, A, B);
                    // The small square marks where the new line will start.
                    grafik.DrawRectangle(kesikKalem, A.X - 4, A.Y - 4, 8, 8);

                    // The label shows the length that a click at the current cursor position would
                    // add, placed just past the end point.
                    using (var kalemFont = new Font("Segoe UI", 8.5f))
                    using (var kalemFirca = new SolidBrush(Color.Firebrick))
                        grafik.DrawString("L=" + Sayi(boy), kalemFont, kalemFirca, B.X + 8, B.Y + 4);
                }
            }
        }

        /// <summary>Açıyı -π, π aralığına getirir.</summary>
        private static double AciFarki(double aci)
        {
            while (aci > Math.PI) aci -= 2 * Math.PI;
            while (aci <= -Math.PI) aci += 2 * Math.PI;
            // Results lie in (-π, π]. For example, 3π/2 becomes -π/2, -π becomes π, and π stays as
            // it is.
            return aci;
        }

        /// <summary>Parçayı güzergahın sonuna ekler; boyu sıfır ya da geçersizse eklemez.</summary>
        private bool SonaParcaEkle(GuzergahParcasi parca)
        {
            // NaN fails every comparison, so the < 1e-6 test alone would let it through; the
            // explicit check rejects it.
            if (parca.Uzunluk < 1e-6 || double.IsNaN(parca.Uzunluk))
                return false;
            _guzergah.Parcalar.Add(parca);
            // Recomputes the route after the change so the new part's positions and end heading
            // are available to callers.
            _guzergah.Hesapla();
            return true;
        }

        /// <summary>
        /// Son parçanın yarıçapı (spiralse bitiş yarıçapı), dönüş yönü ve yönün belli olup
        /// olmadığı.
        /// </summary>
        private void SonDurum(out double yaricap, out DonusYonu yon, out bool yonBelli)
        {
            // Defaults describe a route ending on a straight: infinite radius, direction not
            // known, and Sag only as a placeholder.
            yaricap = double.PositiveInfinity;
            yon = DonusYonu.Sag;
            yonBelli = false;
            if (_guzergah.Parcalar.Count == 0)
                return;
            GuzergahParcasi son = _guzergah.Parcalar[_guzergah.Parcalar.Count - 1];
            if (son.Tip == GuzergahParcaTipi.Dogru)
                return;
            // A curve has a constant radius, so its start radius is used. A spiral's end radius is
            // what continues into the next part.
            yaricap = son.Tip == GuzergahParcaTipi.Kurp ? son.YaricapBaslangic : son.YaricapBitis;
            yon = son.Yon;
            // A spiral that opens out to a straight ends with an infinite radius, and then the
            // direction counts as not known.
            yonBelli = !double.IsInfinity(yaricap);
        }

        /// <summary>"Ara Spiral Ekle" menü komutu: tablodaki seçili iki bitişik parçanın arasına
        /// spiral ekler. Seçim yoksa ya da uygun değilse ekran seçimiyle iki parça seçilmesini
        /// ister.</summary>
        private void AraSpiralEkleBaslat()
        {
            // Commits any pending cell edit before reading the selection.
            _tablo.EndEdit();
            List<int> secili = SeciliTabloSatirlari();
            // The table path only applies to exactly two consecutive rows. Any other selection
            // falls through to the on-screen selection command.
            if (secili.Count == 2 && secili[1] - secili[0] == 1)
            {
                // Both rows must belong to the kopuk list, or both must be main-list rows (the
                // second index lies below Parcalar.Count). Mixed pairs are not accepted here.
                bool kopuk = KopukSirasi(secili[0]) >= 0 && KopukSirasi(secili[1]) >= 0;
                bool anaSatirlar = secili[1] < _guzergah.Parcalar.Count;
                if (kopuk || anaSatirlar)
                {
                    int sira = kopuk ? KopukSirasi(secili[0]) : secili[0];
                    GuzergahNesnesi geriAl = _guzergah.Kopyala();
                    string hata;
                    // A false result with a null message means the user cancelled a dialog, so
                    // nothing is shown.
                    if (AraSpiralEkle(kopuk, sira, out hata))
                    {
                        _geriAlListesi.Add(geriAl);
                        // Once the spiral has been inserted, the route's fixed items are released
                        // from index 0, and the table is refilled with the row after the first
                        // selected part selected.
                        _guzergah.SabitleriBirak(0);
                        Doldur(kopuk ? KopukSatiri(sira + 1) : sira + 1);
                    }
                    else if (hata != null)
                        MessageBox.Show(hata, "Araya Spiral Ekle", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            KomutuBaslat(EkranKomutu.AraSpiralEkle);
        }

        /// <summary>Verilen sıradaki parçanın içinde bulunduğu, sabitlenmiş (kopuk listede) ya da
        /// ara bağlantılı bir parçayla kesilmeden art arda uzanan aralık: [bas, son).</summary>
        private static void KesintisizKisim(List<GuzergahParcasi> liste, bool kopuk, int sira, out int bas, out int son)
        {
            // A part begins a new section when it is Sabit (in the kopuk list) or when it is both
            // Sabit and AraBaglanti (in the main list).
            Func<GuzergahParcasi, bool> YeniKisim = p => kopuk ? p.Sabit : p.Sabit && p.AraBaglanti;
            bas = sira;
            // Walks back to the nearest section start at or before sira, stopping at 0. Then walks
            // forward past sira to the next start. Example: six kopuk parts where only part 3 is
            // Sabit; sira 1 gives [0, 3), and sira 2 gives [0, 3) as well.
            while (bas > 0 && !YeniKisim(liste[bas]))
                bas--;
            son = sira + 1;
            while (son < liste.Count && !YeniKisim(liste[son]))
                son++;
        }

        /// <summary>true: spiral eklendi; false: eklenemedi (hata doluysa nedeni).</summary>
        private bool AraSpiralEkle(bool kopuk, int sira, out string hata)
        {
            hata = null;
            List<GuzergahParcasi> liste = kopuk ? _guzergah.KopukParcalar : _guzergah.Parcalar;
            if (sira < 0 || sira + 1 >= liste.Count)
            {
                hata = "Art arda iki parça seçin.";
                return false;
            }
            int bas, son;
            KesintisizKisim(liste, kopuk, sira, out bas, out son);
            // If the part after sira starts a new section, the two parts are not joined end to end
            // and no spiral can go between them.
            if (sira + 1 >= son)
            {
                hata = "Seçilen iki parçanın arasında açıklık (atlamalı bağlantı) var; spiral ancak uç uca birleşen iki parçanın arasına eklenebilir.";
                return false;
            }
            GuzergahParcasi nokta = liste[bas];
            // The temporary route starts from the section's first part's recorded start point and
            // heading, so the rebuild uses known geometry.
            GuzergahNesnesi alt = new GuzergahNesnesi
            {
                BaslangicX = nokta.BaslangicX, BaslangicY = nokta.BaslangicY, BaslangicAcisi = nokta.BaslangicAcisi
            };
            for (int i = bas; i < son; i++)
            {
                // All work happens on copies, so a failure later on leaves the real list
                // untouched.
                GuzergahParcasi kopya = liste[i].Kopyala(false);
                if (i == bas) kopya.KirikAcisi = 0;  // alt kısmın başı bilinen doğrultudan başlıyor
                alt.Parcalar.Add(kopya);
            }
            alt.Hesapla();
            // Converts sira into the index within the temporary route.
            int altSira = sira - bas;
            if (!AraSpiraliKur(alt, altSira, out hata))
                return false;
            // Kısmın ilk parçası asıl listedeki kırık açısını ve sabit bilgilerini korur
            List<GuzergahParcasi> yeniler = new List<GuzergahParcasi>(alt.Parcalar.Select(p => p.Kopyala(false)));
            // A fixed first part gets a zero kink and keeps its fixed position, heading and
            // AraBaglanti. Otherwise its original kink is restored.
            yeniler[0].KirikAcisi = nokta.Sabit ? 0 : nokta.KirikAcisi;
            if (nokta.Sabit)
            {
                yeniler[0].Sabit = true;
                yeniler[0].SabitX = nokta.SabitX;
                yeniler[0].SabitY = nokta.SabitY;
                yeniler[0].SabitAci = nokta.SabitAci;
                yeniler[0].AraBaglanti = nokta.AraBaglanti;
            }
            // Replaces the whole section, because the rebuild may have changed the lengths of
            // neighbouring parts as well as adding the spiral.
            liste.RemoveRange(bas, son - bas);
            liste.InsertRange(bas, yeniler);
            _guzergah.Hesapla();
            return true;
        }

        /// <summary>Verilen güzergahı some modeline çevirir, seçili iki parçanın arasına bir ya da
        /// iki spiral koyar ve güzergahı aynı some noktalarıyla yeniden kurar.</summary>
        private bool AraSpiraliKur(GuzergahNesnesi guzergah, int sira, out string hata)
        {
            hata = null;
            List<GuzergahParcasi> liste = guzergah.Parcalar;
            GuzergahParcasi p0 = liste[sira];
            GuzergahParcasi p1 = liste[sira + 1];
            if (p0.Tip == GuzergahParcaTipi.Spiral || p1.Tip == GuzergahParcaTipi.Spiral)
            {
                hata = "Seçilen parçalardan biri zaten spiral. Spiralin boyunu ya da yarıçaplarını tablodan değiştirin.";
                return false;
            }
            if (p0.Tip == GuzergahParcaTipi.Dogru && p1.Tip == GuzergahParcaTipi.Dogru)
            {
                hata = "İki doğrunun arasına tek başına spiral eklenemez; önce o someye kurp (ya da geçiş eğrili kurp) yerleştirin.";
                return false;
            }
            // A fixed second part starts a new segment of its own, so its kink angle is not
            // checked.
            if (!p1.Sabit && Math.Abs(p1.KirikAcisi) > 1e-9)
            {
                hata = "Seçilen parçalar teğet birleşmiyor (arada kırıklık var); aralarına spiral eklenemez.";
                return false;
            }
            List<double[]> someNoktalari;
            List<List<GuzergahParcasi>> kuruslar;
            // someNoktalari holds the some points, and kuruslar holds, for each point, the list of
            // curve parts around it. Spirals are inserted into these lists, and the route is
            // rebuilt from them.
            if (!guzergah.SomeModeliAl(out someNoktalari, out kuruslar))
            {
                hata = "Bu kısımda doğrultuları kesişmeyen (paralel ya da 180°'den fazla dönen) bir kurp grubu var; some noktalarıyla düzenlenemiyor, spiral eklenemez.";
                return false;
            }
            // Returns the index of the some group that contains a part index, or -1 when no group
            // contains it, for example a straight between two groups.
            int someSirasi(int p) => guzergah.Someler.FindIndex(s => s.ParcaSiralari.Contains(p));
            int gruptakiYeri(int some, int p) => guzergah.Someler[some].ParcaSiralari.IndexOf(p);
            int s0 = someSirasi(sira), s1 = someSirasi(sira + 1);

            // Two curves turning in opposite directions need two spirals that meet at an infinite
            // radius. Same-direction curves need a single spiral from one radius to the other.
            bool geriDon = p0.Tip == GuzergahParcaTipi.Kurp && p1.Tip == GuzergahParcaTipi.Kurp && p0.Yon != p1.Yon;
            if (p0.Tip == GuzergahParcaTipi.Kurp && p1.Tip == GuzergahParcaTipi.Kurp && !geriDon
                && Math.Abs(p0.YaricapBaslangic - p1.YaricapBaslangic) < 1e-6)
            {
                hata = "İki kurbun yarıçapı ve yönü aynı; aralarına spiral gerekmiyor.";
                return false;
            }

            string[] etiketler = geriDon
                ? new[] { "1. spiral boyu L1 (m, R1 → doğru):", "2. spiral boyu L2 (m, doğru → R2):" }
                : new[] { "Spiral boyu L (m):" };
            double[] oneriler = geriDon
                ? new[] { _sonGirisSpirali, _sonCikisSpirali }
                : new[] { _sonGirisSpirali };
            double[] degerler;
            // Cancelling the dialog or entering any length of zero or less aborts without a
            // message, because hata is still null.
            if (!DegerleriSor("Araya Spiral Ekle (" + (sira + 1) + ". ve " + (sira + 2) + ". parça arası)",
                etiketler, oneriler, out degerler)
                || degerler.Any(z => z <= 0))
                return false;
            GuzergahParcasi Spiral(double boy, double r0, double r1, DonusYonu yon) => new GuzergahParcasi
            {
                Tip = GuzergahParcaTipi.Spiral,
                Uzunluk = boy,
                YaricapBaslangic = r0,
                YaricapBitis = r1,
                Yon = yon
            };
            // The lengths entered are remembered as the next suggestions as soon as the dialog is
            // accepted, even if the insertion fails later.
            _sonGirisSpirali = degerler[0];
            if (geriDon) _sonCikisSpirali = degerler[1];

            if (p0.Tip == GuzergahParcaTipi.Dogru)
            {
                // A spiral leading from a straight into a curve has to open its curve's group, so
                // the curve must be first in that group.
                if (s1 < 0 || gruptakiYeri(s1, sira + 1) != 0)
                {
                    hata = "Kurp bir some grubunun başında değil; spiral eklenemedi.";
                    return false;
                }
                kuruslar[s1].Insert(0, Spiral(degerler[0], double.PositiveInfinity, p1.YaricapBaslangic, p1.Yon));
            }
            else if (p1.Tip == GuzergahParcaTipi.Dogru)
            {
                // A curve running out into a straight must be the last one in its group, so that
                // the spiral can be appended after it.
                if (s0 < 0 || gruptakiYeri(s0, sira) != kuruslar[s0].Count - 1)
                {
                    hata = "Kurp bir some grubunun sonunda değil; spiral eklenemedi.";
                    return false;
                }
                kuruslar[s0].Add(Spiral(degerler[0], p0.YaricapBaslangic, double.PositiveInfinity, p0.Yon));
            }
            else if (s0 >= 0 && s0 == s1)
            {
                // When both curves share one some point, the spiral or spirals go straight after
                // the first curve's position in the group.
                int bolme = gruptakiYeri(s0, sira) + 1;
                if (geriDon)
                {
                    kuruslar[s0].InsertRange(bolme, new[]
                    {
                        Spiral(degerler[0], p0.YaricapBaslangic, double.PositiveInfinity, p0.Yon),
                        Spiral(degerler[1], double.PositiveInfinity, p1.YaricapBaslangic, p1.Yon)
                    });
                }
                else
                    kuruslar[s0].Insert(bolme, Spiral(degerler[0], p0.YaricapBaslangic, p1.YaricapBaslangic, p0.Yon));
            }
            else if (geriDon && s0 >= 0 && s1 >= 0)
            {
                // Opposite curves around two different some points each get one spiral: an exit
                // spiral at the end of the first group and an entry spiral at the start of the
                // second.
                kuruslar[s0].Add(Spiral(degerler[0], p0.YaricapBaslangic, double.PositiveInfinity, p0.Yon));
                kuruslar[s1].Insert(0, Spiral(degerler[1], double.PositiveInfinity, p1.YaricapBaslangic, p1.Yon));
            }
            else
            {
                hata = "Bu iki parçanın arasına spiral eklenemiyor (some grupları uygun değil).";
                return false;
            }
            // Keeping the some points in place may leave too little room for the spiral, so the
            // hint is added to the rebuild's own message.
            if (!guzergah.SomeModelindenKur(someNoktalari, kuruslar, out hata))
            {
                hata += "\n\nSpiral, some noktaları yerinde kalarak sığmıyor; daha kısa bir boy deneyin.";
                return false;
            }
            return true;
        }

        /// <summary>Diyalogda sorulan yarıçap, boy ve yönle sona bir kurp ekler.</summary>
        private void SonaKurpDegerleEkle()
        {
            _tablo.EndEdit();
            // A curve needs a heading to continue from, so an empty route is refused.
            if (_guzergah.Parcalar.Count == 0)
            {
                MessageBox.Show("Güzergah boş. Önce Doğru menüsünden güzergahın ilk doğrusunu çizin.",
                    "Güzergah Editörü", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            double[] degerler;
            if (!DegerleriSor("Sona Kurp Ekle",
                new[] { "Yarıçap R (m):", "Boy L (m):", "Yön (1: sağ, 2: sol):" },
                new[] { _sonYaricap, 100, 1 },
                out degerler)
                || degerler[0] <= 0 || degerler[1] <= 0)
                return;
            _sonYaricap = degerler[0];
            GeriAlKaydet();
            SonaParcaEkle(new GuzergahParcasi
            {
                Tip = GuzergahParcaTipi.Kurp,
                Uzunluk = degerler[1],
                YaricapBaslangic = degerler[0],
                YaricapBitis = degerler[0],
                Yon = degerler[2] == 2 ? DonusYonu.Sol : DonusYonu.Sag,
            });
            Doldur(_guzergah.Parcalar.Count - 1);
        }

        /// <summary>
        /// Appends a spiral whose start radius matches how the route currently ends. Its end radius
        /// comes from either R or A, and the turn direction is asked for only when the route's end
        /// does not fix it.
        /// </summary>
        private void SonaSpiralEkle()
        {
            _tablo.EndEdit();
            if (_guzergah.Parcalar.Count == 0)
            {
                MessageBox.Show("Güzergah boş. Önce Doğru menüsünden güzergahın ilk doğrusunu çizin.",
                    "Güzergah Editörü", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            double yaricap;
            DonusYonu yon;
            bool yonBelli;
            SonDurum(out yaricap, out yon, out yonBelli);
            string baslik = "Sona Spiral Ekle (başlangıç yarıçapı: " + YaricapMetni(yaricap) + ")";
            // Bitiş yarıçapı doğrudan ya da A parametresinden (R = A² / L) verilebilir;
            // güzergah doğruyla bitiyorsa yön de sorulur.
            List<string> etiketler = new List<string> { "Boy L (m):", "Bitiş yarıçapı R (m, 0: doğruya açılır):",
                "ya da parametre A (0: kullanma):" };
            // When the route ends on a curve, the suggested end radius is 0, which opens the
            // spiral to a straight. After a straight, the last radius used is suggested instead.
            List<double> oneriler = new List<double> { _sonGirisSpirali, yonBelli ? 0 : _sonYaricap, 0 };
            if (!yonBelli)
            {
                etiketler.Add("Yön (1: sağ, 2: sol):");
                oneriler.Add(1);
            }
            double[] degerler;
            if (!DegerleriSor(baslik, etiketler.ToArray(), oneriler.ToArray(), out degerler)
                || degerler[0] <= 0 || degerler[1] < 0 || degerler[2] < 0)
                return;
            double boy = degerler[0];
            // A nonzero A takes priority and gives R = A² / L. For example, A = 100 and L = 50
            // give R = 200. Otherwise R = 0 means an infinite end radius.
            double bitis = degerler[2] > 0 ? degerler[2] * degerler[2] / boy : (degerler[1] > 0 ? degerler[1] : double.PositiveInfinity);
            // A spiral from infinite radius to infinite radius would be a straight, so one of the
            // two radius fields must be set.
            if (double.IsInfinity(yaricap) && double.IsInfinity(bitis))
            {
                MessageBox.Show("Güzergah doğruyla bitiyor; spiralin bitiş yarıçapını (ya da A parametresini) verin.",
                    "Sona Spiral Ekle", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            _sonGirisSpirali = boy;
            GeriAlKaydet();
            SonaParcaEkle(new GuzergahParcasi
            {
                Tip = GuzergahParcaTipi.Spiral,
                Uzunluk = boy,
                YaricapBaslangic = yaricap,
                YaricapBitis = bitis,
                Yon = yonBelli ? yon : (degerler[3] == 2 ? DonusYonu.Sol : DonusYonu.Sag),
            });
            Doldur(_guzergah.Parcalar.Count - 1);
        }

        private bool DegerleriSor(string baslik, string[] etiketler, double[] oneriler, out double[] degerler)
        {
            // Allocated before the dialog is shown, so the out value has the right length even on
            // cancel.
            degerler = new double[etiketler.Length];
            var dlg = new OlcekliForm
            {
                Text = baslik,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowInTaskbar = false,
                ClientSize = new Size(380, 60 + etiketler.Length * 30),
            };
            try
            {
                TextBox[] kutular = new TextBox[etiketler.Length];
                for (int i = 0; i < etiketler.Length; i++)
                {
                    dlg.Controls.Add(new Label { Text = etiketler[i], Location = new Point(12, 17 + i * 30), AutoSize = true });
                    // Suggestions are shown with up to three decimals in invariant format.
                    kutular[i] = new TextBox { Text = oneriler[i].ToString("0.###", CultureInfo.InvariantCulture), Location = new Point(250, 14 + i * 30), Size = new Size(118, 20) };
                    dlg.Controls.Add(kutular[i]);
                }
                Button tamam = new Button { Text = "Tamam", Location = new Point(212, dlg.ClientSize.Height - 38), Size = new Size(75, 26), DialogResult = DialogResult.OK };
                Button iptal = new Button { Text = "İptal", Location = new Point(293, dlg.ClientSize.Height - 38), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
                dlg.Controls.Add(tamam);
                dlg.Controls.Add(iptal);
                dlg.AcceptButton = tamam;
                dlg.CancelButton = iptal;
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return false;
                for (int i = 0; i < etiketler.Length; i++)
                {
                    // A single field that does not parse rejects the whole dialog, so callers
                    // never receive a partly filled array with true.
                    if (!NcnDosyasi.SayiOku(kutular[i].Text, out degerler[i]))
                    {
                        MessageBox.Show("Lütfen bütün alanlara geçerli birer sayı girin.", baslik, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }
                return true;
            }
            finally { (dlg as IDisposable)?.Dispose(); }
        }

        /// <summary>
        /// Shows a radius field, plus entry and exit spiral length fields when spiralli is set. It
        /// returns true only if the radius is positive and every shown length parses to a value of
        /// zero or more.
        /// </summary>
        private bool KurpDegerleriniSor(bool spiralli, double yaricapOnerisi, double girisOnerisi,
            double cikisOnerisi, out double yaricap, out double girisBoyu, out double cikisBoyu)
        {
            // All outputs start at 0, so on cancel, or when spiralli is false, the spiral lengths
            // come back as 0.
            yaricap = girisBoyu = cikisBoyu = 0;
            var dlg = new OlcekliForm
            {
                Text = spiralli ? "Geçiş Eğrili Kurp" : "Kurp",
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowInTaskbar = false,
                ClientSize = new Size(320, spiralli ? 150 : 90),
            };

            // Adds one label and text-box row at height y and returns the box for reading later.
            TextBox Satir(string etiket, double deger, int y)
            {
                dlg.Controls.Add(new Label { Text = etiket, Location = new Point(12, y + 3), AutoSize = true });
                var kutu = new TextBox { Text = deger.ToString("0.###", CultureInfo.InvariantCulture), Location = new Point(190, y), Size = new Size(118, 20) };
                dlg.Controls.Add(kutu);
                return kutu;
            }
            try
            {
                TextBox yaricapKutusu = Satir("Yarıçap R (m):", yaricapOnerisi, 14);
                TextBox girisKutusu = spiralli ? Satir("Giriş spirali boyu L1 (m):", girisOnerisi, 44) : null;
                TextBox cikisKutusu = spiralli ? Satir("Çıkış spirali boyu L2 (m):", cikisOnerisi, 74) : null;

                Button tamam = new Button { Text = "Tamam", Location = new Point(152, dlg.ClientSize.Height - 38), Size = new Size(75, 26), DialogResult = DialogResult.OK };
                Button iptal = new Button { Text = "İptal", Location = new Point(233, dlg.ClientSize.Height - 38), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
                dlg.Controls.Add(tamam);
                dlg.Controls.Add(iptal);
                dlg.AcceptButton = tamam;
                dlg.CancelButton = iptal;

                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return false;
                // Short-circuit evaluation stops at the first failure, so outputs after the
                // failing field keep the values they already had.
                if (!NcnDosyasi.SayiOku(yaricapKutusu.Text, out yaricap) || yaricap <= 0
                    || (spiralli && (!NcnDosyasi.SayiOku(girisKutusu.Text, out girisBoyu) || girisBoyu < 0
                        || !NcnDosyasi.SayiOku(cikisKutusu.Text, out cikisBoyu) || cikisBoyu < 0)))
                {
                    MessageBox.Show("Yarıçap sıfırdan büyük, spiral boyları sıfır ya da daha büyük birer sayı olmalıdır.",
                        dlg.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                return true;
            }
            finally { (dlg as IDisposable)?.Dispose(); }
        }
    }
}
