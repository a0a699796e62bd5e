/*
 * Editing and selection commands for the drawing window, working on the shared object list of
 * cizimPaneli1. Several fields tie the methods together: the active command (_duzenKomutu), its
 * marked world points (_komutNoktalari), the objects it acts on (_komutNesneleri), the paste and
 * extend previews, the clipboard with its base point, and the last and previous selections.
 * DuzenFareHareketi moves the previews and requests repaints as the mouse moves, and DuzenUstCizim
 * then draws those previews and the guide lines over the drawing. Edits that change the object
 * list usually finish with DegisiklikKaydet, SecimDegistiBildir and Invalidate, in that order,
 * often through Ekle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    public partial class CizimEkrani : Form
    {
        // --- Nokta editörü kutusu ---
        // Nokta no + Y + X + kot. Tamam değişiklikleri noktaya uygular, İptal bırakır.

        private bool NoktaBilgisiSor(NoktaNesnesi nokta)
        {
            // Uses the invariant culture so the decimal separator is always a dot and there are
            // three decimals, e.g. 1234.5 becomes "1234.500". The same text is compared again
            // later to tell whether a box was edited.
            string Metin(double deger) => deger.ToString("0.000", CultureInfo.InvariantCulture);

            using OlcekliForm dlg = new OlcekliForm
            {
                Text = "Nokta At", FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent, MaximizeBox = false,
                MinimizeBox = false, ShowInTaskbar = false, ClientSize = new Size(300, 180),
            };
            // Adds a label and a text box on one row. The label sits 4 px lower so its text lines
            // up with the box text, and callers space the rows 30 px apart.
            TextBox ekl(string etiket, string deger, int y)
            {
                dlg.Controls.Add(new Label { Text = etiket, Location = new Point(12, y + 4), AutoSize = true });
                TextBox kutu = new TextBox { Text = deger, Location = new Point(108, y), Size = new Size(180, 20) };
                dlg.Controls.Add(kutu);
                return kutu;
            }
            TextBox noKutu = ekl("Nokta No:", nokta.NoktaAdi, 14);
            noKutu.TextAlign = HorizontalAlignment.Left;
            // The box labelled Y (right) shows the point's X field and the box labelled X (up)
            // shows its Y field, so the survey order of Y east and X north maps onto the drawing's
            // X and Y.
            TextBox yKutu = ekl("Y (sağa):", Metin(nokta.X), 44);
            TextBox xKutu = ekl("X (yukarı):", Metin(nokta.Y), 74);
            TextBox zKutu = ekl("Z (kot):", Metin(nokta.Z), 104);
            Button tamam = new Button { Text = "Tamam", Location = new Point(132, 142), Size = new Size(75, 26), DialogResult = DialogResult.OK };
            Button iptal = new Button { Text = "İptal", Location = new Point(213, 142), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
            dlg.Controls.AddRange(new Control[] { tamam, iptal });
            dlg.AcceptButton = tamam;
            dlg.CancelButton = iptal;
            // Focusing and selecting the number text on show lets the user type a new point name
            // over the old one at once.
            dlg.Shown += (s, e) => { noKutu.Focus(); noKutu.SelectAll(); };

            // These hold the parsed values between the closing check and the assignments below. A
            // value stays 0 when its box was left unchanged, and then it is never assigned.
            double yeniY = 0, yeniX = 0, yeniZ = 0;
            // Validation runs while the dialog is closing, so a bad entry cancels the close and
            // the dialog stays open with the user's input, instead of returning and losing it.
            dlg.FormClosing += (s, e) =>
            {
                if (dlg.DialogResult != DialogResult.OK)
                {
                    return;
                }
                // An unchanged Y or X box is accepted without parsing. Its displayed text is
                // rounded to three decimals, so skipping it keeps the stored coordinate at full
                // precision.
                bool yKabul = yKutu.Text.Trim() == Metin(nokta.X) || NcnDosyasi.SayiOku(yKutu.Text, out yeniY);
                bool xKabul = xKutu.Text.Trim() == Metin(nokta.Y) || NcnDosyasi.SayiOku(xKutu.Text, out yeniX);
                // Z has no unchanged-text shortcut: it must always parse, and it is always written
                // back below.
                bool zKabul = NcnDosyasi.SayiOku(zKutu.Text, out yeniZ);
                if (!(yKabul && xKabul && zKabul))
                {
                    MessageBox.Show("Lütfen Y, X ve Z koordinatlarını sayı olarak girin.", "Nokta Bilgisi",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    e.Cancel = true;
                }
            };
            if (dlg.ShowDialog(this) != DialogResult.OK)
            {
                return false;
            }
            // The edits are applied only after OK has passed the closing check, so Cancel leaves
            // the point untouched.
            nokta.NoktaAdi = noKutu.Text.Trim();
            // This repeats the comparison from the closing check, so only edited coordinates are
            // overwritten with their parsed values.
            if (yKutu.Text.Trim() != Metin(nokta.X))
            {
                nokta.X = yeniY;
            }
            if (xKutu.Text.Trim() != Metin(nokta.Y))
            {
                nokta.Y = yeniX;
            }
            nokta.Z = yeniZ;
            return true;
        }

        /// <summary>Verilen dünya noktasındaki objeyi döndürür.</summary>
        private CizimNesnesi TiklananNesne(double x, double y)
        {
            return cizimPaneli1.KaredekiNesne(x, y, null);
        }

        /// <summary>Nesneleri çizime ekler; isteğe bağlı olarak yeni eklenenleri seçer.</summary>
        private void Ekle(List<CizimNesnesi> yeniler, bool sec)
        {
            // With selection on, every existing object is deselected first, so afterwards only the
            // new objects are selected.
            if (sec)
            {
                foreach (CizimNesnesi n in cizimPaneli1.Nesneler)
                {
                    n.Secili = false;
                }
            }
            foreach (CizimNesnesi yeni in yeniler)
            {
                // Each new object's flag is set explicitly in both cases, so objects that arrive
                // already selected are cleared when sec is false.
                yeni.Secili = sec;
            }
            cizimPaneli1.Nesneler.AddRange(yeniler);
            cizimPaneli1.DegisiklikKaydet();
            cizimPaneli1.SecimDegistiBildir();
            cizimPaneli1.Invalidate();
        }

        /// <summary>Komut objelerine dönüşümü uygular; kopyalamada dönüşüm klonlara uygulanır ve
        /// klonlar seçili olarak eklenir.</summary>
        private void DonusumUygula(Donusum donusum, bool kopyala)
        {
            if (kopyala)
            {
                // Clones are transformed and added, and the originals stay where they are. Ekle
                // then leaves only the clones selected.
                List<CizimNesnesi> kopyalar = _komutNesneleri.Select(NesneDonusumleri.Klonla).ToList();
                foreach (CizimNesnesi k in kopyalar)
                {
                    donusum.Uygula(k);
                }
                Ekle(kopyalar, true);
            }
            else
            {
                // Without copying, the command objects are changed in place. The selection stays
                // the same, so only the property grid is refreshed to show the new values.
                foreach (CizimNesnesi n in _komutNesneleri)
                {
                    donusum.Uygula(n);
                }
                cizimPaneli1.DegisiklikKaydet();
                cizimPaneli1.Invalidate();
                ozellikGrid.Refresh();
            }
        }

        private void DuzenFareHareketi(object sender, MouseEventArgs e)
        {
            if (_duzenKomutu == DuzenKomutu.Yok)
            {
                return;
            }
            // Yapıştırma önizlemesi fare hareketiyle birlikte ilerler.
            if (_duzenKomutu == DuzenKomutu.Yapistir && _onizleme != null)
            {
                // The paste preview moves by the difference from the last stored cursor position.
                // For example, if the last position was (100, 50) and the cursor is now at (103,
                // 48), every preview object shifts by (3, -2). _onizlemeX and _onizlemeY must
                // therefore hold the position the preview was last moved to.
                cizimPaneli1.Gorunum.EkrandanDunyayaHassas(e.Location, cizimPaneli1.Width, cizimPaneli1.Height, out double x, out double y);
                foreach (CizimNesnesi n in _onizleme)
                {
                    NesneDonusumleri.Tasi(n, x - _onizlemeX, y - _onizlemeY);
                }
                _onizlemeX = x;
                _onizlemeY = y;
            }
            if (_duzenKomutu == DuzenKomutu.Uzat)
            {
                UzatOnizlemesiniGuncelle(e.Location);
            }
            // A repaint is requested only when something follows the cursor: the paste preview or
            // guides from marked points.
            if (_duzenKomutu == DuzenKomutu.Yapistir || _komutNoktalari.Count > 0)
            {
                cizimPaneli1.Invalidate();
            }
        }

        /// <summary>Uzat önizlemesi: fare altındaki obje, sınır objeleri dışındaysa, sınırlara kadar
        /// uzatılmış bir kopyasıyla gösterilir.</summary>
        private void UzatOnizlemesiniGuncelle(Point ekran)
        {
            // The old preview is cleared first, so if no object is found or the extend fails,
            // nothing stale stays on screen.
            CizimNesnesi eski = _uzatOnizleme;
            _uzatOnizleme = null;
            List<Primitif> sinirlar = UzatPrimitifleri();
            if (sinirlar != null)
            {
                cizimPaneli1.Gorunum.EkrandanDunyayaHassas(ekran, cizimPaneli1.Width, cizimPaneli1.Height,
                    out double x, out double y);
                CizimNesnesi nesne = TiklananNesne(x, y);
                // Boundary objects are skipped so an object is never extended to itself. A clone
                // is extended so the object in the drawing is left unchanged while previewing.
                if (nesne != null && !_uzatSinirlari.Contains(nesne))
                {
                    CizimNesnesi klon = NesneDonusumleri.Klonla(nesne);
                    try
                    {
                        if (GeometriIslemleri.Uzat(klon, sinirlar, x, y))
                        {
                            _uzatOnizleme = klon;
                        }
                    }
                    catch (Exception)
                    {
                        // önizleme gösterilmez
                    }
                }
            }
            // The overlay is refreshed only when a preview was shown or is now shown, which avoids
            // repaints on moves over empty space.
            if (eski != null || _uzatOnizleme != null)
            {
                cizimPaneli1.UstKatmaniYenile();
            }
        }

        /// <summary>Komutun son işaretli noktası; tabansız komutlarda ve konum noktaları alınmış
        /// ölçü komutlarında null.</summary>
        private double[] KomutTabani()
        {
            // Returns a new two-element array holding the last point's X and Y, so callers cannot
            // change the stored point through it.
            if (_komutNoktalari.Count == 0)
            {
                return null;
            }
            switch (_duzenKomutu)
            {
                case DuzenKomutu.Yok:
                case DuzenKomutu.ReferansKopyala:
                case DuzenKomutu.Yapistir:
                case DuzenKomutu.NoktaAt:
                case DuzenKomutu.YaziYaz:
                case DuzenKomutu.PencereYakinlas:
                case DuzenKomutu.YazdirmaPenceresi:
                    return null;
                default:
                    // For dimension commands other than Kilavuz, the base point is dropped once
                    // all location points are taken: 3 for angular, 1 for radius and diameter, and
                    // 2 for the others. For example, a radius dimension with one marked point
                    // returns null, while a linear one with one point returns that point.
                    if (OlcuKomutuMu(_duzenKomutu) && _duzenKomutu != DuzenKomutu.Kilavuz)
                    {
                        int konumNoktaSayisi = _duzenKomutu == DuzenKomutu.OlcuAcisal ? 3
                            : _duzenKomutu == DuzenKomutu.OlcuYaricap || _duzenKomutu == DuzenKomutu.OlcuCap ? 1 : 2;
                        if (_komutNoktalari.Count >= konumNoktaSayisi)
                        {
                            return null;
                        }
                    }
                    double[] son = _komutNoktalari[_komutNoktalari.Count - 1];
                    return new[] { son[0], son[1] };
            }
        }

        private void DuzenUstCizim(object sender, PaintEventArgs e)
        {
            // The checks run in a fixed order: paste preview, dimension preview and extend preview
            // each draw and return before the point-based guides, because those commands do not
            // use them.
            DuzenKomutu komut = _duzenKomutu;
            if (komut == DuzenKomutu.Yok)
            {
                return;
            }
            int ew = cizimPaneli1.Width;
            int eh = cizimPaneli1.Height;
            if (komut == DuzenKomutu.Yapistir && _onizleme != null)
            {
                foreach (CizimNesnesi n in _onizleme)
                {
                    n.Ciz(e.Graphics, cizimPaneli1.Gorunum, ew, eh);
                }
                return;
            }
            if (OlcuKomutuMu(komut))
            {
                OlcuOnizlemesiCiz(e.Graphics);
                return;
            }
            // Uzat: uzatılmış kopyanın soluk önizlemesi.
            if (komut == DuzenKomutu.Uzat)
            {
                if (_uzatOnizleme != null)
                {
                    cizimPaneli1.SolukCiz(e.Graphics, new[] { _uzatOnizleme }, 0.4f);
                }
                return;
            }
            // Every branch below reads _komutNoktalari[0] or the last marked point, so drawing
            // stops here when no point is marked.
            if (_komutNoktalari.Count == 0)
            {
                return;
            }
            Point fare = Point.Round(cizimPaneli1.EtkinFareEkranNoktasi);
            // Aynala: ilk nokta işaretliyken seçilmiş objelerin aynalanmış önizlemesi.
            if (komut == DuzenKomutu.Aynala && _komutNoktalari.Count == 1 && _komutNesneleri != null)
            {
                cizimPaneli1.Gorunum.EkrandanDunyayaHassas(fare, ew, eh, out double fx, out double fy);
                double[] m = _komutNoktalari[0];
                // If the cursor lies on the first point (within 1e-9), there is no mirror axis, so
                // no preview is drawn.
                if (Math.Abs(fx - m[0]) > 1e-9 || Math.Abs(fy - m[1]) > 1e-9)
                {
                    Donusum ayna = Donusum.Aynalama(m[0], m[1], fx, fy);
                    // The preview mirrors clones, so the selected objects are not changed while
                    // hovering.
                    List<CizimNesnesi> onizleme = _komutNesneleri.Select(NesneDonusumleri.Klonla).ToList();
                    foreach (CizimNesnesi n in onizleme)
                    {
                        ayna.Uygula(n);
                    }
                    cizimPaneli1.SolukCiz(e.Graphics, onizleme, 0.4f);
                }
            }
            // Kesik çizgili kılavuz: işaretli noktalardan imlece.
            using (Pen kilavuz = new Pen(Color.Firebrick, 1.2f) { DashStyle = DashStyle.Dash })
            {
                List<PointF> ekran = _komutNoktalari
                    .Select(p => cizimPaneli1.Gorunum.DunyadanEkrana(p[0], p[1], ew, eh)).ToList();
                if (komut == DuzenKomutu.PencereYakinlas || komut == DuzenKomutu.YazdirmaPenceresi)
                {
                    // İlk köşeden imlece pencere dikdörtgeni.
                    PointF a = ekran[0];
                    // Min and Abs normalise the corners, so the rectangle draws correctly
                    // whichever way the cursor is dragged from the first corner.
                    e.Graphics.DrawRectangle(kilavuz,
                        Math.Min(a.X, fare.X), Math.Min(a.Y, fare.Y),
                        Math.Abs(fare.X - a.X), Math.Abs(fare.Y - a.Y));
                }
                else if (komut == DuzenKomutu.Cit || komut == DuzenKomutu.CokluDogruCiz
                    || komut == DuzenKomutu.FeatureLineCiz)
                {
                    // The cursor is added as a temporary last vertex, so the polyline runs through
                    // all marked points and on to the cursor.
                    ekran.Add(fare);
                    if (ekran.Count >= 2)
                    {
                        e.Graphics.DrawLines(kilavuz, ekran.ToArray());
                    }
                }
                else if (komut == DuzenKomutu.YayCiz && _komutNoktalari.Count == 2)
                {
                    // İlk iki nokta işaretliyken imleç üçüncü nokta sayılarak yay önizlenir.
                    cizimPaneli1.Gorunum.EkrandanDunyayaHassas(fare, ew, eh, out double imlecX, out double imlecY);
                    // UcNoktadanYay may return null for some point sets, in which case no arc
                    // preview is drawn. The arc is drawn as 180 sampled points joined by straight
                    // segments.
                    YayNesnesi onizleme = UcNoktadanYay(_komutNoktalari[0], _komutNoktalari[1],
                        new[] { imlecX, imlecY });
                    if (onizleme != null)
                    {
                        Primitif yay = GeometriIslemleri.Primitifler(onizleme)[0];
                        PointF[] noktalar = yay.Noktalar(180)
                            .Select(p => cizimPaneli1.Gorunum.DunyadanEkrana(p[0], p[1], ew, eh)).ToArray();
                        if (noktalar.Length >= 2)
                        {
                            e.Graphics.DrawLines(kilavuz, noktalar);
                        }
                    }
                }
                else
                {
                    // Default case: a single rubber-band line from the last marked point to the
                    // cursor.
                    PointF son = ekran[ekran.Count - 1];
                    e.Graphics.DrawLine(kilavuz, son, fare);
                    // Hizala: iki referans noktası arasına da kılavuz çizgisi çizilir.
                    if (komut == DuzenKomutu.Hizala && ekran.Count >= 2)
                    {
                        e.Graphics.DrawLine(kilavuz, ekran[0], ekran[1]);
                    }
                }
                // İşaretli noktalar küçük karelerle gösterilir.
                foreach (PointF isaret in ekran.Take(_komutNoktalari.Count))
                {
                    // Take limits the markers to the marked points, so the cursor point added for
                    // polyline commands gets no marker square.
                    e.Graphics.DrawRectangle(kilavuz, isaret.X - 3, isaret.Y - 3, 6f, 6f);
                }
            }
        }

        // --- Kopyala / kes / yapıştır ---

        private void PanoyaAl(List<CizimNesnesi> secili, bool kes)
        {
            // The clipboard keeps clones, so later edits or deletion of the originals do not
            // change what is pasted.
            _pano.Clear();
            _pano.AddRange(secili.Select(NesneDonusumleri.Klonla));
            List<PointF> ucNoktalari = secili.SelectMany(n => n.UcNoktalariAl()).ToList();
            // The base point takes the smallest X and the smallest Y over all endpoints
            // separately, i.e. the lower-left corner of their bounding box. For example, endpoints
            // (5, 10) and (2, 30) give (2, 10). With no endpoints it is (0, 0).
            _panoX = ucNoktalari.Count > 0 ? ucNoktalari.Min(p => p.X) : 0;
            _panoY = ucNoktalari.Count > 0 ? ucNoktalari.Min(p => p.Y) : 0;
            // For cut, the originals are removed only after they have been cloned into the
            // clipboard.
            if (kes)
            {
                foreach (CizimNesnesi n in secili)
                {
                    cizimPaneli1.Nesneler.Remove(n);
                }
                cizimPaneli1.DegisiklikKaydet();
                cizimPaneli1.SecimDegistiBildir();
                cizimPaneli1.Invalidate();
            }
            KomutIpucu(_pano.Count + " obje panoya " + (kes ? "kesildi" : "kopyalandı")
                + ". Yapıştır (Ctrl+V) tıklanan yere, Koordinatlı Yerine Yapıştır (Ctrl+Shift+V) aynı koordinata yapıştırır.");
        }

        /// <summary>Panodaki objeleri kopyalandıkları koordinata yapıştırır; yapıştırılanlar seçili
        /// kalır.</summary>
        private void KoordinatliYapistir()
        {
            // The command is recorded before the empty check, so repeating the last command still
            // runs this method even when the clipboard was empty.
            SonKomutuKaydet("Koordinatlı Yerine Yapıştır", KoordinatliYapistir);
            if (_pano.Count == 0)
            {
                MessageBox.Show("Pano boş. Önce objeleri panoya kopyalayın.", "Koordinatlı Yerine Yapıştır",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            KomutuBitir();
            // The clipboard is cloned again on every paste, so pasting twice gives two independent
            // sets and the clipboard itself never enters the drawing.
            List<CizimNesnesi> yeniler = _pano.Select(NesneDonusumleri.Klonla).ToList();
            // Called on the new clones before they join the drawing.
            TabakalariAktifBelgeyeBagla(yeniler);
            Ekle(yeniler, true);
            KomutIpucu(yeniler.Count + " obje kopyalandıkları koordinata yapıştırıldı.");
        }

        // --- Patlat ---
        // Çoklu doğru seçiliyse köşelerine nokta konup konmayacağı sorulur.

        private void Patlat(List<CizimNesnesi> secili)
        {
            bool noktaEkle = false;
            if (secili.Any(n => n is CokluDogruNesnesi))
            {
                // Cancel stops the whole command, No (the default button) explodes without vertex
                // points, and Yes adds them.
                DialogResult sonuc = MessageBox.Show(
                    "Çoklu doğruların köşelerine nokta objesi de konsun mu?", "Patlat",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                if (sonuc == DialogResult.Cancel)
                {
                    return;
                }
                noktaEkle = sonuc == DialogResult.Yes;
            }
            // Yüzeyler patlatılınca çok sayıda üçgen kenarı çizgi oluşur: büyük işlemlerde onay sorulur.
            long tahminiKenar = secili.OfType<YuzeyNesnesi>().Sum(y => y.PatlatilinceUcgenKenari);
            if (tahminiKenar > 150000 && MessageBox.Show(
                    "Seçimdeki yüzeyler patlatılınca yaklaşık " + tahminiKenar.ToString("N0")
                    + " üçgen kenarı çizgisi oluşacak. Devam edilsin mi?", "Patlat",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }
            List<CizimNesnesi> uretilen = new List<CizimNesnesi>();
            int patlatilan = 0;
            foreach (CizimNesnesi nesne in secili)
            {
                // A null result means the object cannot be exploded. It then stays in the drawing
                // and is only counted in the message.
                List<CizimNesnesi> parcalar = GeometriIslemleri.Patlat(nesne, noktaEkle);
                if (parcalar != null)
                {
                    cizimPaneli1.Nesneler.Remove(nesne);
                    uretilen.AddRange(parcalar);
                    patlatilan++;
                }
            }
            if (patlatilan == 0)
            {
                KomutIpucu("Patlat: seçimde patlatılabilir obje yok (çoklu doğru, blok, güzergah, kilometre etiketi ya da yüzey patlatılabilir).");
                return;
            }
            Ekle(uretilen, true);
            // For example, 5 selected objects with 3 exploded into 12 parts report "3 obje 12
            // objeye ayrıldı (2 obje ...)".
            KomutIpucu("Patlat: " + patlatilan + " obje " + uretilen.Count + " objeye ayrıldı"
                + (patlatilan < secili.Count ? " (" + (secili.Count - patlatilan) + " obje zaten parçalarına ayrılamaz)" : "") + ".");
        }

        /// <summary>Seçili çizgi/yay objelerini uçlarından birleştirip çoklu doğruya dönüştürür.</summary>
        private void CokluDogruyaDonustur(List<CizimNesnesi> secili)
        {
            List<CizimNesnesi> kaynaklar;
            // kaynaklar returns the objects actually used in the joins. Only these are removed,
            // and the rest of the selection stays in the drawing.
            List<CokluDogruNesnesi> olusan = GeometriIslemleri.CokluDogruyaBirlestir(secili, out kaynaklar);
            if (olusan.Count == 0)
            {
                KomutIpucu("Çoklu Doğruya Dönüştür: seçimde çizgi, yay ya da açık çoklu doğru yok.");
                return;
            }
            foreach (CizimNesnesi n in kaynaklar)
            {
                cizimPaneli1.Nesneler.Remove(n);
            }
            Ekle(olusan.Cast<CizimNesnesi>().ToList(), true);
            // Objects that were selected but not consumed are reported as skipped.
            int atlanan = secili.Count - kaynaklar.Count;
            KomutIpucu("Çoklu Doğruya Dönüştür: " + kaynaklar.Count + " obje " + olusan.Count + " çoklu doğru oldu"
                + (olusan.Count > 1 ? " (uçları birleşmeyen parçalar ayrı çoklu doğrulardır)" : "")
                + (atlanan > 0 ? "; " + atlanan + " obje çizgi/yay olmadığı için alınmadı" : "") + ".");
        }

        /// <summary>Poligon hesabı penceresini açar; zaten açıksa öne getirir.</summary>
        private void PoligonHesabiniAc()
        {
            // The window is modeless and kept as a single instance. A closed form is disposed, so
            // the IsDisposed check creates a new one after the old one has been closed.
            if (_poligonHesabi == null || _poligonHesabi.IsDisposed)
            {
                _poligonHesabi = new PoligonHesabiForm(cizimPaneli1);
                _poligonHesabi.Show(this);
            }
            else
            {
                _poligonHesabi.Activate();
            }
        }

        // --- Bul / Değiştir ---

        private void BulDegistir()
        {
            SonKomutuKaydet("Bul / Değiştir", BulDegistir);
            KomutuBitir();
            using (BulDegistirForm form = new BulDegistirForm(cizimPaneli1))
            {
                form.ShowDialog(this);
            }
            // The dialog may have edited objects, so the drawing and the property grid are
            // refreshed after it closes.
            cizimPaneli1.Invalidate();
            ozellikGrid.Refresh();
        }

        // --- Seçim komutları ---

        private static bool Secilebilir(CizimNesnesi n)
        {
            // An object can be selected only if it is unlocked and its layer, when it has one, is
            // visible and unlocked. An object with no layer is checked only for its own lock.
            return !n.Kilitli && (n.Tabaka == null || (n.Tabaka.Gorunur && !n.Tabaka.Kilitli));
        }

        /// <summary>
        /// Combines a condition with the current selection. Yeni replaces the selection, Ekle adds
        /// matches, Cikar removes matches, and SecimIcinde keeps only selected objects that also
        /// match. Objects that cannot be selected never match, so Yeni and SecimIcinde deselect
        /// them while Ekle and Cikar leave them as they are.
        /// </summary>
        private void SecimiUygula(Func<CizimNesnesi, bool> kosul, SecimBirlesimi birlesim)
        {
            foreach (CizimNesnesi nesne in cizimPaneli1.Nesneler)
            {
                bool eslesiyor = Secilebilir(nesne) && kosul(nesne);
                switch (birlesim)
                {
                    case SecimBirlesimi.Yeni:
                        nesne.Secili = eslesiyor;
                        break;
                    case SecimBirlesimi.Ekle:
                        if (eslesiyor)
                        {
                            nesne.Secili = true;
                        }
                        break;
                    case SecimBirlesimi.Cikar:
                        if (eslesiyor)
                        {
                            nesne.Secili = false;
                        }
                        break;
                    case SecimBirlesimi.SecimIcinde:
                        nesne.Secili = nesne.Secili && eslesiyor;
                        break;
                }
            }
            cizimPaneli1.SecimDegistiBildir();
            cizimPaneli1.Invalidate();
        }

        private void SecimiTersCevir()
        {
            foreach (CizimNesnesi nesne in cizimPaneli1.Nesneler)
            {
                // Objects that cannot be selected end up unselected whatever their previous state.
                nesne.Secili = Secilebilir(nesne) && !nesne.Secili;
            }
            cizimPaneli1.SecimDegistiBildir();
            cizimPaneli1.Invalidate();
        }

        private void BenzerleriniSec()
        {
            SonKomutuKaydet("Benzerlerini Seç", BenzerleriniSec);
            // BenzerSecim.Kosul returns null when there are no selected objects to use as samples.
            BenzerSecimAyari ayar = BenzerSecimAyari.Gecerli;
            Func<CizimNesnesi, bool> kosul = BenzerSecim.Kosul(SeciliNesneler(), ayar);
            if (kosul == null)
            {
                KomutIpucu("Benzerlerini Seç: önce örnek olacak objeleri seçin.");
                return;
            }
            // The matches replace the current selection, and the message counts all selected
            // objects afterwards.
            SecimiUygula(kosul, SecimBirlesimi.Yeni);
            KomutIpucu("Benzerlerini Seç (" + BenzerSecim.Ozet(ayar) + "): "
                + cizimPaneli1.Nesneler.Count(n => n.Secili) + " obje seçildi.");
        }

        private void BenzerSecimAyarlari()
        {
            using (BenzerSecimAyarlariForm form = new BenzerSecimAyarlariForm())
            {
                form.ShowDialog(this);
            }
        }

        private void OncekiSecim()
        {
            // Objects deleted since they were remembered are dropped, and the set makes the
            // per-object Contains check fast in SecimiUygula.
            HashSet<CizimNesnesi> onceki = new HashSet<CizimNesnesi>(
                _oncekiSecim.Where(n => cizimPaneli1.Nesneler.Contains(n)));
            if (onceki.Count == 0)
            {
                KomutIpucu("Önceki Seçim: hatırlanan seçim yok.");
                return;
            }
            SecimiUygula(onceki.Contains, SecimBirlesimi.Yeni);
        }

        private void HizliSecim()
        {
            SonKomutuKaydet("Hızlı Seçim", HizliSecim);
            KomutuBitir();
            using (HizliSecimForm form = new HizliSecimForm(cizimPaneli1.Nesneler, cizimPaneli1.Tabakalar))
            {
                if (form.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // The form's combination index is cast straight to SecimBirlesimi, so its list of
                // choices must be in the enum's order.
                SecimiUygula(form.Uyar, (SecimBirlesimi)form.BirlesimSirasi);
            }
        }

        // --- Seçim değişince durum çubuğu sayacı, özellik tablosu ve sonraki "Önceki Seçim" ---

        private void DuzenSecimDegisti()
        {
            List<CizimNesnesi> secili = SeciliNesneler();
            _seciliSayisiLabel.Text = secili.Count > 0 ? secili.Count + " obje seçili" : "";
            // The property grid is set here only for multiple selections.
            if (secili.Count > 1)
            {
                ozellikGrid.SelectedObjects = secili.Cast<object>().ToArray();
            }
            // Seçim kalkınca son seçim "Önceki Seçim" olarak hatırlanır.
            if (secili.Count == 0 && _sonSecim.Count > 0)
            {
                _oncekiSecim = _sonSecim;
            }
            _sonSecim = secili;
        }

        // --- Sayı isteyen komutlar ---

        private bool SayiSor(string baslik, string etiket, double oneri, out double deger)
        {
            // The out value must be set before the early returns, so it stays 0 on cancel or
            // invalid input.
            deger = 0;
            using Form form = new OlcekliForm
            {
                Text = baslik,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowInTaskbar = false,
                ClientSize = new Size(300, 116),
            };
            form.Controls.Add(new Label { Text = etiket, Location = new Point(12, 10), Size = new Size(276, 32), AutoSize = false });
            // The suggestion is shown with up to three decimals and no trailing zeros, e.g. 2.5 as
            // "2.5" and 10 as "10".
            TextBox kutu = new TextBox { Text = oneri.ToString("0.###", CultureInfo.InvariantCulture), Location = new Point(12, 44), Size = new Size(276, 20) };
            Button tamam = new Button { Text = "Tamam", Location = new Point(132, 78), Size = new Size(75, 26), DialogResult = DialogResult.OK };
            Button iptal = new Button { Text = "İptal", Location = new Point(213, 78), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
            form.Controls.AddRange(new Control[] { kutu, tamam, iptal });
            form.AcceptButton = tamam;
            form.CancelButton = iptal;
            if (form.ShowDialog(this) != DialogResult.OK)
            {
                return false;
            }
            // An invalid number shows a warning and returns false, so the caller treats it like a
            // cancel. The dialog is not shown again.
            if (!NcnDosyasi.SayiOku(kutu.Text, out deger))
            {
                MessageBox.Show("Lütfen geçerli bir sayı girin.", baslik, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }
    }
}
