/*
 * Finds gaps in the alignment being edited, lets the user pick one, and bridges it in a modal
 * dialog; it also handles panel handle drags and form closing. A gap is picked from the current
 * table row, taken as the only gap, or chosen by a click nearest its chord. BoslukKoprusu solves
 * the tangent intersection and builds a straight, curve, spiral or spiral–curve–spiral bridge,
 * searching the largest fitting value with EnBuyukSigan when a radius or length is 0. TekSpiralCoz
 * instead finds one spiral between a straight and a curve and the trimmed side lengths.
 * BosluguKapat inserts the bridge parts and recalculates, after an undo snapshot is taken.
 */
using XmlToValnetix.Cizim;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using W = System.Windows.Forms;

namespace XmlToValnetix
{
    public partial class GuzergahEditoruForm : OlcekliForm
    {
        private void Panel_TutamacSuruklendi(CizimNesnesi nesne, TutamacAsamasi asama)
        {
            // Drags of any other drawn object are ignored.
            if (nesne != _guzergah) return;
            // The pending cell edit is committed and an undo state saved before the drag starts
            // changing geometry, so undo returns to the pre-drag alignment.
            if (asama == TutamacAsamasi.Basladi) { _tablo.EndEdit(); GeriAlKaydet(); }
            else if (asama == TutamacAsamasi.Bitti)
            {
                // After the drag ends, fixed links are released from index 0 and the table is
                // rebuilt, keeping the current row (row 0 if none).
                _guzergah.SabitleriBirak(0);
                Doldur(_tablo.CurrentCell?.RowIndex ?? 0);
            }
            else _ozetLabel.Text = _guzergah.Parcalar.Count + " parça   |   Uzunluk: " + Sayi(_guzergah.ToplamUzunluk) + " m";
        }

        /// <summary>Başka bir güzergah açılmak istendiğinde pencere kapanır, ardından bu olayla üst forma
        /// haber verilir.</summary>
        public event EventHandler YeniGuzergahIstendi;

        private void YeniGuzergah()
        {
            // The handler is read before Close, so the parent is notified only after this window
            // has closed, with the subscribers present when the request was made.
            var h = YeniGuzergahIstendi;
            Close();
            h?.Invoke(this, EventArgs.Empty);
        }

        private void GuzergahEditoruForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Panel handlers are detached because the panel outlives this form.
            _panel.NoktaTiklandi -= Panel_NoktaTiklandi;
            _panel.NoktaAlmaBitti -= Panel_NoktaAlmaBitti;
            _panel.TutamacSuruklendi -= Panel_TutamacSuruklendi;
            _panel.UstCizim -= Panel_UstCizim;
            _panel.MouseMove -= Panel_MouseMove;
            // A running screen command may have left the panel in point-pick mode; it is switched
            // back to selection so the panel is not stuck in this form's tool.
            if (_komut != EkranKomutu.Yok && _panel.AktifArac == CizimAraci.NoktaAl)
                _panel.AktifArac = CizimAraci.Sec;
            _komut = EkranKomutu.Yok;
            // On cancel the alignment is restored to the state captured at opening, before
            // highlighting is cleared and the alignment recalculated.
            if (_vazgecildi) HaleDon(_acilisHali);
            _guzergah.VurguluParca = -1;
            _guzergah.Hesapla();
            _panel.Invalidate();
        }

        /// <summary>Güzergahtaki boşluklar: atlamalı parça bağlantıları, ana güzergahla ilk kopuk parça
        /// arası ve kopuk parçalar arası; açıklığı 1 mm'yi aşmayanlar atlanır.</summary>
        private List<Bosluk> Bosluklar()
        {
            var liste = new List<Bosluk>();
            // Each gap runs from the end pose (point and angle) of the earlier part to the start
            // pose of the later part.
            void Ekle(int tur, int sira, GuzergahParcasi onceki, GuzergahParcasi sonraki)
            {
                var b = new Bosluk { Tur = tur, Sira = sira, Onceki = onceki, Sonraki = sonraki,
                                     X0 = onceki.BitisX, Y0 = onceki.BitisY, A0 = onceki.BitisAcisi,
                                     X1 = sonraki.BaslangicX, Y1 = sonraki.BaslangicY, A1 = sonraki.BaslangicAcisi };
                if (b.Aciklik > 0.001) liste.Add(b);
            }
            var parcalar = _guzergah.Parcalar;
            var kopuk = _guzergah.KopukParcalar;
            // Type 0 gaps: Sira is the index of the later main part, which must be both fixed and
            // flagged as a skipped connection.
            for (int i = 1; i < parcalar.Count; i++)
                if (parcalar[i].Sabit && parcalar[i].AraBaglanti) Ekle(0, i, parcalar[i - 1], parcalar[i]);
            // Type 1 is the single gap from the last main part to the first disconnected part; it
            // needs both lists non-empty.
            if (kopuk.Count > 0 && parcalar.Count > 0) Ekle(1, 0, parcalar[parcalar.Count - 1], kopuk[0]);
            // Type 2 gaps join consecutive disconnected parts whose later part is fixed; Sira is
            // again the later part's index.
            for (int i = 1; i < kopuk.Count; i++)
                if (kopuk[i].Sabit) Ekle(2, i, kopuk[i - 1], kopuk[i]);
            return liste;
        }

        private void BosluguKapatBaslat()
        {
            // The cell edit is committed first so gaps are computed from current values.
            _tablo.EndEdit();
            var boslukl = Bosluklar();
            if (boslukl.Count == 0)
            {
                MessageBox.Show("Güzergahta kapatılacak boşluk (atlamalı bağlantı ya da kopuk parça açıklığı) yok.",
                                "Boşluğu Kapat", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The current row selects the gap: a main part row gives the type 0 gap ending at that
            // part, the row just after the main parts gives the type 1 gap, and a row for which
            // KopukSirasi gives an index n gives the type 2 gap at n, or the type 1 gap when n is
            // 0.
            int satir = _tablo.CurrentCell?.RowIndex ?? -1;
            Bosluk sec = null;
            if (satir >= 0 && satir < _guzergah.Parcalar.Count)
                sec = boslukl.FirstOrDefault(b => b.Tur == 0 && b.Sira == satir);
            else if (satir == _guzergah.Parcalar.Count)
                sec = boslukl.FirstOrDefault(b => b.Tur == 1);
            else if (KopukSirasi(satir) >= 0)
                sec = boslukl.FirstOrDefault(b => (b.Tur == 2 && b.Sira == KopukSirasi(satir))
                                               || (b.Tur == 1 && KopukSirasi(satir) == 0));
            // When the row matches no gap but only one exists, that gap is used; otherwise the
            // user must click on the canvas.
            if (sec == null && boslukl.Count == 1) sec = boslukl[0];
            if (sec != null) BosluguKapatPenceresi(sec);
            else KomutuBaslat(EkranKomutu.BoslukSec);
        }

        private void BoslukSecTikla(double x, double y)
        {
            Bosluk enYakin = null;
            double enKisa = double.MaxValue;
            foreach (var b in Bosluklar())
            {
                // Distance from the click to the gap's chord: the click is projected onto the
                // chord and t is clamped to [0, 1]. Example: chord (0,0)–(10,0), click (4,3) gives
                // t = 0.4 and squared distance 9. A chord under 1e-6 long measures to its start
                // point.
                double dx = b.X1 - b.X0, dy = b.Y1 - b.Y0;
                double uzunluk2 = dx * dx + dy * dy;
                double t = uzunluk2 < 1e-12 ? 0
                    : Math.Max(0, Math.Min(1, ((x - b.X0) * dx + (y - b.Y0) * dy) / uzunluk2));
                double uzaklik2 = Math.Pow(b.X0 + t * dx - x, 2) + Math.Pow(b.Y0 + t * dy - y, 2);
                if (uzaklik2 < enKisa) { enKisa = uzaklik2; enYakin = b; }
            }
            if (enYakin == null) return;
            // The pick command ends before the dialog opens, and only if some gap exists.
            KomutuBitir();
            BosluguKapatPenceresi(enYakin);
        }

        /// <summary>
        /// Returns NaN if no scanned value fits. The scan keeps the last fitting step, even if
        /// smaller ones did not fit, and pairs it with the next step as the non-fitting bound.
        /// </summary>
        private static double EnBuyukSigan(Func<double, bool> sigar, double alt, double ust)
        {
            // logaritmik taramada sığan en büyük değer bulunur; bu değerle bir sonraki tarama adımı
            // arası ikiye bölünerek (60 tur) daraltılır
            double a = double.NaN, b = double.NaN;
            const int ADIM = 160;
            for (int i = 0; i <= ADIM; i++)
            {
                // Geometric steps: with alt 0.001 and ust 1000 each step multiplies by 10^(6/160),
                // about 1.09, so small values get as fine a scan as large ones.
                double h = alt * Math.Pow(ust / alt, i / (double)ADIM);
                if (!sigar(h)) continue;
                a = h;
                b = alt * Math.Pow(ust / alt, (i + 1) / (double)ADIM);
            }
            if (double.IsNaN(a)) return double.NaN;
            // At the last step b exceeds ust, so it is capped; if ust itself fits, the bisection
            // then converges to ust.
            double sigiyor = a, sigmiyor = Math.Min(ust, b);
            for (int i = 0; i < 60; i++)
            {
                double orta = (sigiyor + sigmiyor) / 2;
                if (sigar(orta)) sigiyor = orta; else sigmiyor = orta;
            }
            // milimetreye aşağı yuvarlanmış değer de sığıyorsa o döner
            double dip = Math.Floor(sigiyor * 1000) / 1000;
            if (dip > 0 && sigar(dip)) return dip;
            return sigiyor;
        }

        /// <summary>Boşluğun yakalarını bir köprüyle bağlar; yarıçap ya da spiral boyu 0 verilirse
        /// boşluğa sığan en büyük değer bulunur. Bağlanamazsa false ve nedeni döner.</summary>
        private static bool BoslukKoprusu(Bosluk b, BoslukYontemi yontem, ref double r, ref double l1,
                                          ref double l2, out GuzergahNesnesi kopru, out string bilgi,
                                          out string hata)
        {
            kopru = null; bilgi = hata = null;
            // A0 and A1 are the exit direction of the earlier side and the entry direction of the
            // later side, in radians.
            double cos0 = Math.Cos(b.A0), sin0 = Math.Sin(b.A0);
            double cos1 = Math.Cos(b.A1), sin1 = Math.Sin(b.A1);
            double dx = b.X1 - b.X0, dy = b.Y1 - b.Y0;
            double sapma = AciFarki(b.A1 - b.A0);
            // Radians converted to grads (200 g = π), as shown in the info text.
            double sapmaGrad = sapma * 200 / Math.PI;

            double t1, t2, tx, ty;
            DonusYonu yon;
            if (Math.Abs(sapma) < 1e-7)
            {
                // doğrultular aynı hizadaysa boşluk doğruyla kapanır
                if (Math.Abs(cos0 * dy - sin0 * dx) < 1e-4 && cos0 * dx + sin0 * dy > 0)
                {
                    kopru = new GuzergahNesnesi();
                    if (!kopru.SomeModelindenKur(new List<double[]>
                            { new[] { b.X0, b.Y0 }, new[] { b.X1, b.Y1 } },
                            new List<List<GuzergahParcasi>>(), out hata)) return false;
                    bilgi = "Doğrultular aynı hizada: boşluk " + Sayi(b.Aciklik) + " m doğruyla kapanır.";
                    return true;
                }
                hata = "Boşluğun iki yakasındaki doğrultular paralel ve aynı hizada değil; bu yöntemlerle bağlanamaz (ters kurp gerekir).";
                return false;
            }
            // Deflections within 0.001 rad of a half turn are refused, as the tangents are then
            // almost parallel and their intersection is unstable.
            if (Math.Abs(sapma) > Math.PI - 0.001)
            { hata = "Doğrultular arasındaki sapma 200 grada çok yakın; bağlanamaz."; return false; }

            // Solves P0 + t1·d0 + t2·d1 = P1 by Cramer's rule: t1 is the distance from P0 to the
            // intersection of the tangents, t2 from there to P1. Example: P0 (0,0), A0 0, P1
            // (10,10), A1 π/2 gives det 1, t1 = t2 = 10 and intersection (10,0).
            double det = cos0 * sin1 - sin0 * cos1;
            t1 = (dx * sin1 - dy * cos1) / det;
            t2 = (cos0 * dy - sin0 * dx) / det;
            // Both tangent lengths must be non-negative, or the intersection lies behind one side.
            if (t1 < -1e-6 || t2 < -1e-6)
            { hata = "Boşluğun iki yakasındaki doğrultular ileride kesişmiyor (some boşluğun gerisinde kalıyor); bu yöntemlerle bağlanamaz (ters kurp gerekir)."; return false; }
            tx = b.X0 + t1 * cos0; ty = b.Y0 + t1 * sin0;
            yon = sapma > 0 ? DonusYonu.Sol : DonusYonu.Sag;
            // Upper search bound for spiral length; in the example above 4·10+10 = 50.
            double mUst = 4 * Math.Max(t1, t2) + 10;
            var hesap = new KopruHesabi { yontem = yontem, sapma = sapma, t1 = t1, t2 = t2, yon = yon };

            switch (yontem)
            {
                case BoslukYontemi.Spiral:
                    // Both lengths 0 means the largest fitting equal pair; one given means both
                    // take it, as Math.Max picks the positive value.
                    if (l1 <= 0 && l2 <= 0)
                    {
                        double tmax = EnBuyukSigan(new SpiralSigdirma { hesap = hesap, oran = 1 }.Sigar, 0.001, mUst);
                        l1 = l2 = tmax;
                    }
                    else if (l1 <= 0 || l2 <= 0)
                        l1 = l2 = Math.Max(l1, l2);
                    break;
                case BoslukYontemi.Kurp:
                    if (r <= 0)
                    {
                        double iz = Math.Abs(sapma) / 2;
                        // From the tangent length T = R·tan(Δ/2), using the shorter side and
                        // rounding down to the millimetre. Example: T 10, Δ π/2 gives R = 10.
                        r = Math.Floor(Math.Min(t1, t2) / Math.Tan(iz) * 1000) / 1000;
                    }
                    break;
                default:
                    // A missing second spiral length copies the first.
                    if (l2 <= 0) l2 = l1;
                    if (r <= 0 && l1 <= 0)
                    { hata = "Spiral + Kurp + Spiral'de yarıçap ve spiral boyundan en az birini verin (diğeri 0 ise sığan en büyük değer bulunur)."; return false; }
                    // With only spiral lengths given, the radius is searched from 0.01 up to 1e7.
                    if (r <= 0) r = EnBuyukSigan(new YaricapSigdirma { hesap = hesap, gl1 = l1, gl2 = l2 }.Sigar, 0.01, 1e7);
                    else if (l1 <= 0)
                    {
                        double tmax = EnBuyukSigan(new SpiralBoyuSigdirma { hesap = hesap, gr = r }.Sigar, 0.001, mUst);
                        l1 = l2 = tmax;
                    }
                    break;
            }

            // Every path, given or searched, is checked again by hesap.Sigar before anything is
            // built.
            if (double.IsNaN(r) || double.IsNaN(l1) || double.IsNaN(l2) || !hesap.Sigar(r, l1, l2))
            {
                hata = "Verilen değerlerle bağlantı boşluğa sığmıyor (some noktasına uzaklıklar T1 = " + Sayi(t1)
                       + " m, T2 = " + Sayi(t2) + " m). Daha küçük yarıçap ya da daha kısa spiral deneyin; 0 girerseniz sığan en büyük değer bulunur.";
                return false;
            }
            kopru = new GuzergahNesnesi();
            // The bridge is built from three vertices: the earlier end, the tangent intersection
            // and the later start.
            var ara = new List<double[]> { new[] { b.X0, b.Y0 }, new[] { tx, ty }, new[] { b.X1, b.Y1 } };
            if (!kopru.SomeModelindenKur(ara, new List<List<GuzergahParcasi>> { hesap.Parcalar(r, l1, l2) }, out hata)) return false;
            string dizilim = string.Join(" + ", kopru.Parcalar.Select(p => (p.Tip == GuzergahParcaTipi.Dogru ? "D "
                : p.Tip == GuzergahParcaTipi.Kurp ? "K " : "S ") + Sayi(p.Uzunluk)));
            bilgi = "Sapma " + sapmaGrad.ToString("0.0000", CultureInfo.InvariantCulture) + "g, T1 = " + Sayi(t1)
                    + ", T2 = " + Sayi(t2) + (yontem == BoslukYontemi.Spiral
                        ? ", tepe R = " + Sayi((l1 + l2) / (2 * Math.Abs(sapma))) : "")
                    + "\nParçalar: " + dizilim + "   (toplam " + Sayi(kopru.ToplamUzunluk) + " m)";
            return true;
        }

        private void BosluguKapatPenceresi(Bosluk bosluk)
        {
            using (var dlg = new OlcekliForm
            {
                Text = "Boşluğu Kapat (açıklık " + Sayi(bosluk.Aciklik) + " m)",
                FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, ClientSize = new Size(470, 330)
            })
            {
                // Holds the gap, this form and the dialog so the value boxes can be added and read
                // against them.
                var pencere = new KapatmaPenceresi { bosluk = bosluk, form = this, dlg = dlg };
                var spiral = new W.RadioButton { Text = "1. Spiralle bağla (iki spiral, araları kurpsuz)", Location = new Point(14, 12), AutoSize = true };
                var kurp = new W.RadioButton { Text = "2. Kurpla bağla", Location = new Point(14, 36), AutoSize = true };
                var eski = new W.RadioButton { Text = "3. Spiral + Kurp + Spiral ile bağla", Location = new Point(14, 60), AutoSize = true };
                var tek = new W.RadioButton { Text = "4. Tek spiralle bağla (geri doğru ↔ ileri kurp/spiral; yakalar kırpılır)", Location = new Point(14, 84), AutoSize = true };
                (_sonBoslukYontemi == BoslukYontemi.Spiral ? spiral
                    : _sonBoslukYontemi == BoslukYontemi.Kurp ? kurp
                    : _sonBoslukYontemi == BoslukYontemi.TekSpiral ? tek : eski).Checked = true;
                // The boxes start with the last used radius and the two spiral lengths, in that
                // order.
                var rKutu = pencere.KutuEkle("", 120, _sonBoslukR);
                var l1Kutu = pencere.KutuEkle("", 148, _sonBoslukL1);
                var l2Kutu = pencere.KutuEkle("", 176, _sonBoslukL2);
                var bilgiLabel = new Label { Location = new Point(14, 208), Size = new Size(440, 76), ForeColor = Color.DimGray };
                var tamam = new Button { Text = "Kapat", Location = new Point(294, 292), Size = new Size(75, 26) };
                var iptal = new Button { Text = "İptal", Location = new Point(375, 292), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
                dlg.Controls.AddRange(new Control[] { spiral, kurp, eski, tek, bilgiLabel, tamam, iptal });
                dlg.AcceptButton = tamam;
                dlg.CancelButton = iptal;

                // Wires the controls and keeps the dialog's outcome: sonuc for the bridge methods,
                // tekSonuc for the single-spiral one.
                var secim = new KapatmaDenetimleri
                {
                    pencere = pencere, spiral = spiral, kurp = kurp, tek = tek,
                    rKutu = rKutu, l1Kutu = l1Kutu, l2Kutu = l2Kutu, bilgiLabel = bilgiLabel, tamam = tamam,
                    sonuc = null, tekSonuc = null
                };
                foreach (var c in new[] { spiral, kurp, eski, tek }) c.CheckedChanged += secim.SecimDegisti;
                foreach (var k in new[] { rKutu, l1Kutu, l2Kutu }) k.TextChanged += secim.DegerDegisti;
                tamam.Click += secim.TamamTiklandi;
                // The preview is shown before the dialog opens, then cleared and the overlay
                // refreshed whatever the result.
                secim.Onizle();
                var dlgSonucu = dlg.ShowDialog(this);
                _boslukOnizleme = null;
                _panel.UstKatmaniYenile();
                // Nothing changes unless the dialog returned OK with a computed result.
                if (dlgSonucu != DialogResult.OK || (secim.sonuc == null && secim.tekSonuc == null)) return;

                _sonBoslukYontemi = secim.Yontem();
                // The single-spiral result is applied separately; the box values are not stored on
                // that path.
                if (secim.tekSonuc != null) { TekSpiralUygula(bosluk, secim.tekSonuc); return; }
                _sonBoslukR = KutuDegeri(rKutu); _sonBoslukL1 = KutuDegeri(l1Kutu); _sonBoslukL2 = KutuDegeri(l2Kutu);
                // The snapshot is taken before insertion and pushed after, so undo returns to the
                // alignment with the gap.
                var oncek = _guzergah.Kopyala();
                BosluguKapat(bosluk, secim.sonuc.Parcalar.Select(p => p.Kopyala(false)).ToList());
                _geriAlListesi.Add(oncek);
                Doldur(_tablo.CurrentCell?.RowIndex ?? 0);
                _ozetLabel.Text = "Boşluk " + secim.sonuc.Parcalar.Count + " parçayla kapatıldı (" + Sayi(secim.sonuc.ToplamUzunluk) + " m).";
            }
        }

        /// <summary>Köprü parçalarını boşluğun yerine ekler; boşluktan sonraki parçanın sabit bağlantısı
        /// kaldırılır.</summary>
        private void BosluguKapat(Bosluk bosluk, List<GuzergahParcasi> yeniler)
        {
            // The first bridge part joins the earlier side smoothly, so it carries no break angle.
            yeniler[0].KirikAcisi = 0;
            switch (bosluk.Tur)
            {
                case 0:
                    // The part after the gap now follows the bridge, so its fixed, skip and
                    // break-angle settings are cleared.
                    var solda = _guzergah.Parcalar[bosluk.Sira];
                    _guzergah.Parcalar.InsertRange(bosluk.Sira, yeniler);
                    solda.Sabit = false; solda.AraBaglanti = false; solda.KirikAcisi = 0;
                    break;
                case 1:
                    // A type 1 gap follows the last main part, so the bridge is appended to the
                    // main list.
                    _guzergah.Parcalar.AddRange(yeniler);
                    break;
                default:
                    // Type 2: the bridge goes into the disconnected list before the later part,
                    // which loses its fixed flag and break angle.
                    var soldakiKopuk = _guzergah.KopukParcalar[bosluk.Sira];
                    _guzergah.KopukParcalar.InsertRange(bosluk.Sira, yeniler);
                    soldakiKopuk.Sabit = false; soldakiKopuk.KirikAcisi = 0;
                    break;
            }
            _guzergah.Hesapla();
        }

        // Başlangıç açısı teta0, eğriliği boyunca 0'dan k'ya doğrusal artan spiralin uç yer değiştirmesi
        private static void SpiralYerDegistirme(double teta0, double k, double boy, out double dx, out double dy)
        {
            // Composite Simpson's rule needs an even N; 128 intervals give 129 samples.
            const int N = 128;
            double ds = boy / N, sx = 0, sy = 0;
            for (int i = 0; i <= N; i++)
            {
                double s = i * ds;
                // Heading at arc length s; curvature k·s/boy grows linearly from 0 at the start to
                // k at the end.
                double teta = teta0 + k * s * s / (2 * boy);
                // Simpson ağırlıkları
                int w = i == 0 || i == N ? 1 : (i % 2 == 1 ? 4 : 2);
                sx += w * Math.Cos(teta);
                sy += w * Math.Sin(teta);
            }
            dx = sx * ds / 3;
            dy = sy * ds / 3;
        }

        /// <summary>Doğru ile eğri parça arasındaki tek spiralin eğri üzerindeki yerini arar: aralık
        /// 800 adımda taranır, işaret değişen yerlerde kök ikiye bölerek bulunur; geçerli kökler içinde
        /// mutlak değeri en küçük olan seçilir.</summary>
        private static bool TekSpiralKoku(double qx, double qy, double tetaL, EgriPozu poz,
            double uAlt, double uUst, double egriBoyu, out double u, out double boy,
            out double basX, out double basY, out double k)
        {
            var durum = new KokDurumu { poz = poz, tetaL = tetaL, qy = qy, qx = qx };
            u = boy = basX = basY = k = double.NaN;
            durum.cL = Math.Cos(tetaL);
            durum.sL = Math.Sin(tetaL);
            // The curvature at u = 0 is read first; a curve with no curvature there cannot take a
            // spiral from a straight.
            poz(0, out _, out _, out _, out durum.k0);
            if (Math.Abs(durum.k0) < 1e-12) return false;
            double enKucuk = double.MaxValue, onceki = uAlt;
            double fonceki = KokFarki(uAlt, out _, out _, out _, out _, ref durum);
            const int TARAMA = 800;
            for (int i = 1; i <= TARAMA; i++)
            {
                double x = uAlt + (uUst - uAlt) * i / TARAMA;
                double fonk = KokFarki(x, out _, out _, out _, out _, ref durum);
                // Sign changes are checked only between valid samples; NaN samples break the
                // bracket.
                if (!double.IsNaN(fonceki) && !double.IsNaN(fonk) && Math.Sign(fonceki) != Math.Sign(fonk))
                {
                    double a2 = onceki, b = x, fa = fonceki;
                    for (int j = 0; j < 80; j++)
                    {
                        double orta = (a2 + b) / 2;
                        double fo = KokFarki(orta, out _, out _, out _, out _, ref durum);
                        // Bisection stops early on a NaN and uses the bracket reached so far.
                        if (double.IsNaN(fo)) break;
                        if (Math.Sign(fo) == Math.Sign(fa)) { a2 = orta; fa = fo; }
                        else b = orta;
                    }
                    double kok = (a2 + b) / 2;
                    KokFarki(kok, out double kokBoy, out double kokX, out double kokY, out double kokK, ref durum);
                    double ileri = durum.cL * (kokX - qx) + durum.sL * (kokY - qy);
                    // A root is valid only if the spiral is over 1 mm long, its start lies over 1
                    // mm ahead of q along the straight, and over 1 mm of curve remains past it.
                    if (!double.IsNaN(kokBoy) && kokBoy > 0.001 && ileri > 0.001
                        && egriBoyu - kok > 0.001 && Math.Abs(kok) < enKucuk)
                    {
                        enKucuk = Math.Abs(kok);
                        u = kok; boy = kokBoy; basX = kokX; basY = kokY; k = kokK;
                    }
                }
                onceki = x; fonceki = fonk;
            }
            return !double.IsNaN(u);
        }

        /// <summary>Tek spiralli bağlantı: bir yakada doğru, öbür yakada eğriyle başlayan ya da biten
        /// kurp/spiral olmalı. Bulunan spiral ile iki yakanın kırpılmış boyları ve önizleme döner.</summary>
        private static bool TekSpiralCoz(Bosluk b, out TekSpiralSonucu sonuc, out string hata)
        {
            sonuc = null; hata = null;
            GuzergahParcasi onceki = b.Onceki, sonraki = b.Sonraki;
            bool geridenDogru = onceki.Tip == GuzergahParcaTipi.Dogru;
            bool ileridenDogru = sonraki.Tip == GuzergahParcaTipi.Dogru;
            // Exactly one side must be straight, and the curve must have curvature at the end
            // touching the gap.
            if (geridenDogru == ileridenDogru
                || (geridenDogru && Math.Abs(sonraki.BaslangicEgriligi) < 1e-12)
                || (ileridenDogru && Math.Abs(onceki.BitisEgriligi) < 1e-12))
            {
                hata = "Tek spiralle bağlamak için geri parça doğru, ileri parça eğriyle başlayan kurp ya da spiral olmalı (ya da tersi: geri parça eğriyle biten kurp/spiral, ileri parça doğru).";
                return false;
            }
            // egri is the curved side, whichever end of the gap it is on.
            var egri = geridenDogru ? sonraki : onceki;
            double egriBoyu = egri.Uzunluk;
            var egriDurumu = new EgriDurumu { egri = egri, egriBoyu = egriBoyu };
            double gEgr = geridenDogru ? egri.BaslangicEgriligi : egri.BitisEgriligi;
            // Roots are searched back past the joining end: half a circle's arc for a curve, twice
            // the length for a spiral. A negative u lengthens the curve instead of trimming it.
            double uAlt = egri.Tip == GuzergahParcaTipi.Kurp ? -Math.PI / Math.Abs(gEgr) : -2 * egriBoyu;
            double uUst = egriBoyu - 0.001;

            double u, boy, bX, bY, iX, iY, iAci;
            if (geridenDogru)
            {
                var poz = new EgriPozu(egriDurumu.IleriPoz);
                // With the straight behind, the search runs from its start along its heading.
                if (!TekSpiralKoku(onceki.BaslangicX, onceki.BaslangicY, onceki.BaslangicAcisi, poz,
                                   uAlt, uUst, egriBoyu, out u, out boy, out bX, out bY, out double kPsi))
                { hata = "Doğru ile eğri arasında tek spiral bulunamadı (kurp dairesi doğruyu kesiyor, doğruya çok yakın ya da eğri ters tarafta)."; return false; }
                GuzergahNesnesi.ParcaKonumu(egri, u, out iX, out iY, out iAci, out _);
                // Projection of the spiral start onto the straight's heading from its start, which
                // becomes the straight's new length.
                double geriYeni = Math.Cos(onceki.BaslangicAcisi) * (bX - onceki.BaslangicX)
                                  + Math.Sin(onceki.BaslangicAcisi) * (bY - onceki.BaslangicY);
                sonuc = new TekSpiralSonucu
                {
                    Spiral = new GuzergahParcasi { Tip = GuzergahParcaTipi.Spiral, Uzunluk = boy,
                        YaricapBaslangic = double.PositiveInfinity, YaricapBitis = 1 / Math.Abs(kPsi),
                        Yon = kPsi > 0 ? DonusYonu.Sol : DonusYonu.Sag },
                    GeriYeniBoy = geriYeni, IleriYeniBoy = egriBoyu - u,
                    IleriYeniBaslangicYaricapi = sonraki.Tip == GuzergahParcaTipi.Spiral ? (double?)(1 / Math.Abs(kPsi)) : null,
                    IleriX = iX, IleriY = iY, IleriAci = iAci
                };
                // The straight is shortened by its old length minus the projected length; the
                // curve loses u.
                sonuc.Bilgi = BilgiYaz(sonuc, onceki.Uzunluk - geriYeni, u, true);
                sonuc.Onizleme = new GuzergahNesnesi { BaslangicX = bX, BaslangicY = bY, BaslangicAcisi = onceki.BaslangicAcisi };
            }
            else
            {
                var poz = new EgriPozu(egriDurumu.GeriPoz);
                // With the straight ahead, the search runs backward from its end along the
                // reversed heading.
                double aci = sonraki.BaslangicAcisi + Math.PI;
                if (!TekSpiralKoku(sonraki.BitisX, sonraki.BitisY, aci, poz,
                                   uAlt, uUst, egriBoyu, out u, out boy, out bX, out bY, out _))
                { hata = "Eğri ile doğru arasında tek spiral bulunamadı (kurp dairesi doğruyu kesiyor, doğruya çok yakın ya da eğri ters tarafta)."; return false; }
                // Arc position egriBoyu − u on the curve, measured from its start, is where the
                // new spiral begins, with that curvature.
                GuzergahNesnesi.ParcaKonumu(egri, egriBoyu - u, out double altX, out double altY, out double altAci, out double altK);
                // Distance back from the straight's end to the spiral end along the reversed
                // heading, which becomes its new length.
                double iYeni = Math.Cos(aci) * (bX - sonraki.BitisX) + Math.Sin(aci) * (bY - sonraki.BitisY);
                sonuc = new TekSpiralSonucu
                {
                    Spiral = new GuzergahParcasi { Tip = GuzergahParcaTipi.Spiral, Uzunluk = boy,
                        YaricapBaslangic = 1 / Math.Abs(altK), YaricapBitis = double.PositiveInfinity,
                        Yon = altK > 0 ? DonusYonu.Sol : DonusYonu.Sag },
                    GeriYeniBoy = egriBoyu - u,
                    GeriYeniBitisYaricapi = onceki.Tip == GuzergahParcaTipi.Spiral ? (double?)(1 / Math.Abs(altK)) : null,
                    IleriYeniBoy = iYeni, IleriX = bX, IleriY = bY, IleriAci = sonraki.BaslangicAcisi
                };
                sonuc.Bilgi = BilgiYaz(sonuc, u, sonraki.Uzunluk - iYeni, false);
                // The preview begins at the spiral's start point with that point's heading.
                sonuc.Onizleme = new GuzergahNesnesi { BaslangicX = altX, BaslangicY = altY, BaslangicAcisi = altAci };
            }
            // The preview holds just the spiral and is recalculated for drawing.
            sonuc.Onizleme.Parcalar.Add(sonuc.Spiral.Kopyala(false));
            sonuc.Onizleme.Hesapla();
            return true;
        }
    }
}
