/*
 * Implements two route-editor commands: bridging a gap between two segments with a single spiral,
 * and building a whole route automatically from selected drawing objects. The spiral command is a
 * two-click sequence. The first click stores the back segment in _tekSpiralGeri. The second click
 * finds the matching gap in Bosluklar(), solves it with TekSpiralCoz, previews it through
 * _boslukOnizleme and asks before TekSpiralUygula changes the segments. The automatic command fits
 * the route on a scratch object first, and only on success saves undo state, rebuilds _guzergah
 * and reports the deviations.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using XmlToValnetix.Arayuz;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    public partial class GuzergahEditoruForm : OlcekliForm
    {
        private static readonly string[] TipAdlari = { "Doğru", "Kurp", "Spiral" };

        private delegate void EgriPozu(double u, out double x, out double y, out double aci, out double k);

        private enum EkranKomutu { Yok, SomeCiz, SomeEkle, SomeSil, KurpYerlestir, SpiralliKurpYerlestir, ParcaSil, KurpTegetNokta,
            KurpYaricapNokta, KurpUcNokta, SpiralKurbaEkle, ObjedenOlustur, DogrultudanCiz, DogruIkiNokta, KurpUcNoktaSerbest, AraSpiralEkle,
            BoslukSec, TekSpiralBagla }

        private enum BoslukYontemi { Spiral, Kurp, SpiralKurpSpiral, TekSpiral }

        /// <summary>
        /// A gap between two segments; Aciklik is the straight distance between its two end points,
        /// e.g. (0,0) to (3,4) gives 5.
        /// </summary>
        private class Bosluk
        {
            public int Tur, Sira;
            public double X0, Y0, A0, X1, Y1, A1;
            public GuzergahParcasi Onceki, Sonraki; // Onceki bitiş, Sonraki başlangıcı boşlukta

            public double Aciklik => Math.Sqrt((X1 - X0) * (X1 - X0) + (Y1 - Y0) * (Y1 - Y0));
        }

        /// <summary>
        /// Carries a solved bridge from TekSpiralCoz to the preview, the confirmation text and
        /// TekSpiralUygula; a null radius means the segment keeps its current radius.
        /// </summary>
        private class TekSpiralSonucu
        {
            public GuzergahParcasi Spiral;
            public double GeriYeniBoy, IleriYeniBoy;
            public double? GeriYeniBitisYaricapi, IleriYeniBaslangicYaricapi;
            public double IleriX, IleriY, IleriAci; // ileri parçanın yeni konumu
            public string Bilgi;
            public GuzergahNesnesi Onizleme;
        }

        // --- Tek Spiralle Bağla -----------------------------------------

        private static string BilgiYaz(TekSpiralSonucu s, double geriKirpma, double ileriKirpma, bool dogrudanEgriye)
        {
            // Positive values trim and negative values extend by the absolute amount, e.g. -2.5
            // reports 2.5 m extended.
            string Kirpma(double m)
            {
                return m >= 0 ? Sayi(m) + " m kırpılır" : Sayi(-m) + " m uzatılır";
            }

            // Reports the finite end radius of the spiral and its parameter A = sqrt(R·L), e.g. R
            // = 400 and L = 100 give A = 200.
            var r = double.IsInfinity(s.Spiral.YaricapBitis) ? s.Spiral.YaricapBaslangic : s.Spiral.YaricapBitis;
            return "Spiral " + (dogrudanEgriye ? "∞ → R" : "R → ∞") + ":  L = " + Sayi(s.Spiral.Uzunluk) +
                   "   R = " + Sayi(r) + "   A = " + Sayi(Math.Sqrt(r * s.Spiral.Uzunluk)) +
                   "\nGeri parça " + Kirpma(geriKirpma) + " (yeni boy " + Sayi(s.GeriYeniBoy) + "), ileri parça " +
                   Kirpma(ileriKirpma) + " (yeni boy " + Sayi(s.IleriYeniBoy) + ").";
        }

        private void TekSpiralUygula(Bosluk bosluk, TekSpiralSonucu sonuc)
        {
            // The snapshot is taken before any field changes, so undo restores the old lengths and
            // anchors.
            var once = _guzergah.Kopyala();
            var geri = bosluk.Onceki;
            var ileri = bosluk.Sonraki;

            geri.Uzunluk = sonuc.GeriYeniBoy;
            if (sonuc.GeriYeniBitisYaricapi.HasValue)
                geri.YaricapBitis = sonuc.GeriYeniBitisYaricapi.Value;

            // The forward segment gets a new length and is re-anchored through
            // SabitX/SabitY/SabitAci at the solved position where the spiral ends.
            ileri.Uzunluk = sonuc.IleriYeniBoy;
            if (sonuc.IleriYeniBaslangicYaricapi.HasValue)
                ileri.YaricapBaslangic = sonuc.IleriYeniBaslangicYaricapi.Value;
            ileri.SabitX = sonuc.IleriX;
            ileri.SabitY = sonuc.IleriY;
            ileri.SabitAci = sonuc.IleriAci;

            // Inserts Kopyala(false) of the solved spiral into the gap, not the instance held by
            // the result.
            BosluguKapat(bosluk, new List<GuzergahParcasi> { sonuc.Spiral.Kopyala(false) });
            _geriAlListesi.Add(once);
            // Refills the table at the current row, or at row 0 when no cell is selected.
            Doldur(_tablo.CurrentCell?.RowIndex ?? 0);
            _ozetLabel.Text = "Tek spiralle bağlandı: L = " + Sayi(sonuc.Spiral.Uzunluk) + " m.";
        }

        private void TekSpiralBaglaTikla(double x, double y)
        {
            // The hit tolerance is 8 screen units converted to world units by the view scale, e.g.
            // 4 units at Olcek = 2.
            var tolerans = 8.0 / _panel.Gorunum.Olcek;
            var no = _guzergah.ParcaBul(x, y, tolerans, null);
            GuzergahParcasi parca = null;
            if (no >= 0)
            {
                parca = _guzergah.Parcalar[no];
                _guzergah.VurguluParca = no;
            }
            else
            {
                // Disconnected segments are searched only when no connected segment was hit.
                no = _guzergah.KopukParcaBul(x, y, tolerans);
                if (no >= 0)
                {
                    parca = _guzergah.KopukParcalar[no];
                    _guzergah.VurguluKopukParca = no;
                }
            }
            if (parca == null) return;

            // The first click, or a repeat click on the same segment, only (re)selects the back
            // segment and waits for the second click.
            if (_tekSpiralGeri == null || ReferenceEquals(_tekSpiralGeri, parca))
            {
                _tekSpiralGeri = parca;
                _komutLabel.Text = "Geri parça seçildi. Şimdi boşluğun ilerisindeki parçayı tıklayın.";
                _panel.Invalidate();
                return;
            }

            var geri = _tekSpiralGeri;
            // The state is cleared before validation, so any failure below restarts the command
            // from the first click.
            _tekSpiralGeri = null;
            _komutLabel.Text = "Boşluğun gerisindeki parçayı tıklayın (doğru ya da kurp/spiral). Bitirmek için sağ tık ya da Esc.";

            // Accepts the two clicks in either order: it tries clicked-first as Onceki, then the
            // reverse.
            var bosluk = Bosluklar().FirstOrDefault(b => ReferenceEquals(b.Onceki, geri) && ReferenceEquals(b.Sonraki, parca))
                         ?? Bosluklar().FirstOrDefault(b => ReferenceEquals(b.Onceki, parca) && ReferenceEquals(b.Sonraki, geri));
            if (bosluk == null)
            {
                MessageBox.Show("Seçilen iki parça bir boşluğun iki yakası değil: geri parça boşluğun hemen gerisinde (bitişi boşlukta), ileri parça hemen ilerisinde (başı boşlukta) olmalı.",
                    "Tek Spiralle Bağla", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (!TekSpiralCoz(bosluk, out var sonuc, out var hata))
            {
                MessageBox.Show(hata, "Tek Spiralle Bağla", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The preview is visible only while the modal question is open and is cleared whatever
            // the answer is.
            _boslukOnizleme = sonuc.Onizleme;
            _panel.UstKatmaniYenile();
            var cevap = MessageBox.Show(sonuc.Bilgi + "\n\nUygulansın mı?", "Tek Spiralle Bağla",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            _boslukOnizleme = null;
            _panel.UstKatmaniYenile();
            if (cevap == DialogResult.Yes)
                TekSpiralUygula(bosluk, sonuc);
        }

        private void BoslukOnizlemesiCiz(Graphics grafik)
        {
            if (_boslukOnizleme != null)
                _panel.SolukCiz(grafik, new CizimNesnesi[] { _boslukOnizleme }, 0.7f);
        }

        // --- Otomatik Güzergah ------------------------------------------

        private void OtomatikOlustur(List<CizimNesnesi> objeler, double[] ilkTiklama)
        {
            // Formats with up to three decimals in invariant culture, e.g. 12.34567 gives
            // "12.346".
            string S(double u)
            {
                return u.ToString("0.###", CultureInfo.InvariantCulture);
            }

            string Spiraller(OtomatikKurp v)
            {
                // Both spiral lengths under 1 mm count as no spiral; lengths equal within 1e-6 are
                // printed once.
                if (v.Spiral < 0.001 && v.Spiral2 < 0.001) return ", spiralsiz";
                return Math.Abs(v.Spiral - v.Spiral2) < 1e-6
                    ? ", spiral L = " + S(v.Spiral)
                    : ", spiral L1 = " + S(v.Spiral) + ", L2 = " + S(v.Spiral2);
            }

            var zincir = ZincirHazirla(objeler, ilkTiklama);
            // Stops when no chain could be prepared or UzerineYazilsinMi returns false.
            if (zincir == null || !UzerineYazilsinMi()) return;

            // Reuses the last accepted settings; otherwise it starts from defaults and seeds them
            // from the criteria row of the design speed when both are set.
            var ayar = _sonOtomatikAyar?.Kopyala();
            if (ayar == null)
            {
                ayar = new OtomatikGuzergahAyari();
                if (_guzergah.Kriterler != null && _guzergah.TasarimHizi > 0)
                    ayar.KriterdenAl(_guzergah.Kriterler.Satir(_guzergah.TasarimHizi));
            }

            using (var dlg = new OtomatikGuzergahForm(_panel.Stiller, _guzergah, ayar))
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
            }
            // The settings are stored only after OK, so a cancelled dialog leaves the remembered
            // settings unchanged.
            _sonOtomatikAyar = ayar.Kopyala();

            // The fit is tried on a scratch object so a failure leaves _guzergah untouched; the &&
            // skips SomeModelindenKur when Hesapla fails.
            var deneme = new GuzergahNesnesi();
            OtomatikGuzergahSonucu sonuc;
            string hata;
            bool basarili;
            Cursor = Cursors.WaitCursor;
            try
            {
                basarili = OtomatikGuzergahHesap.Hesapla(zincir, ayar, out sonuc, out hata) &&
                           deneme.SomeModelindenKur(sonuc.Noktalar, sonuc.Gruplar, out hata);
            }
            finally
            {
                // Restored in finally so the wait cursor does not stay if the calculation throws.
                Cursor = Cursors.Default;
            }
            if (!basarili)
            {
                MessageBox.Show("Güzergah uydurulamadı: " + hata, "Otomatik Güzergah", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            GeriAlKaydet();
            // The error output is discarded because the same points and groups already built
            // successfully on the scratch object.
            _guzergah.SomeModelindenKur(sonuc.Noktalar, sonuc.Gruplar, out _);
            _guzergah.SabitleriBirak(0);
            Doldur(0);
            if (_guzergah.VurguluParca < 0) _guzergah.VurguluParca = 0;
            _panel.Invalidate();

            // Measures how far the sample points lie from the new route: the maximum, the root
            // mean square, and the km where the maximum occurs.
            OtomatikGuzergahHesap.Sapmalar(_guzergah, sonuc.Ornekler, out var enCok, out var karesel, out var enCokKm);
            var koseTabanli = sonuc.Yontem == OtomatikYontem.KoseTabanli;
            var neyin = koseTabanli ? "Köşelerin" : "İzin";

            // The count excludes the two end points, e.g. 7 points are reported as 5 vertices.
            _ozetLabel.Text = "Otomatik güzergah (" + (koseTabanli ? "köşe tabanlı" : "iz uydurma") + "): " +
                              (sonuc.Noktalar.Count - 2) + " some, " + sonuc.Kurplar.Count + " kurp, " +
                              _guzergah.Parcalar.Count + " parça. " + neyin + " sapması en çok " + S(enCok) +
                              " m (km " + GuzergahNesnesi.KmMetni(enCokKm, 3) + ").";

            var rapor = new StringBuilder();
            rapor.AppendLine("Yöntem: " + (koseTabanli ? "köşe tabanlı (patlatılmış güzergah)" : "iz uydurma") + ".");
            rapor.AppendLine((sonuc.Noktalar.Count - 2) + " some, " + _guzergah.Parcalar.Count + " parça, uzunluk " +
                             Sayi(_guzergah.ToplamUzunluk) + " m.");
            rapor.AppendLine(neyin + " güzergaha uzaklığı: en çok " + S(enCok) + " m (km " + GuzergahNesnesi.KmMetni(enCokKm, 3) +
                             "), karesel ortalama " + S(karesel) + " m.");
            // The threshold is the larger of 5 cm and ten times the corner tolerance, e.g. 0.01
            // gives 0.1 m; the warning goes first in the list.
            if (koseTabanli && enCok > Math.Max(0.05, 10.0 * ayar.KoseToleransi))
                sonuc.Uyarilar.Insert(0, "Köşeler güzergaha iyi oturmadı; veri patlatılmış bir güzergah olmayabilir. Yöntem olarak \"İz uydurma\"yı deneyin.");

            rapor.AppendLine();
            // Only the first 40 curves are listed; the rest are summarised by a count.
            foreach (var kurp in sonuc.Kurplar.Take(40))
            {
                // Converts the deflection from radians to gons (×200/π), e.g. π/2 gives 100.0000g;
                // a positive deflection is reported as left.
                rapor.AppendLine(kurp.Some + ". some: sapma " +
                                 (Math.Abs(kurp.Sapma) * 200.0 / Math.PI).ToString("0.0000", CultureInfo.InvariantCulture) + "g " +
                                 (kurp.Sapma > 0 ? "sol" : "sağ") + ", R = " + S(kurp.Yaricap) + Spiraller(kurp));
            }
            if (sonuc.Kurplar.Count > 40)
                rapor.AppendLine("… (" + (sonuc.Kurplar.Count - 40) + " kurp daha; tabloya bakın)");

            if (sonuc.Uyarilar.Count > 0)
            {
                rapor.AppendLine();
                rapor.AppendLine("Uyarılar:");
                // At most 25 warnings are printed, followed by a count of the rest.
                foreach (var uyari in sonuc.Uyarilar.Take(25))
                    rapor.AppendLine("• " + uyari);
                if (sonuc.Uyarilar.Count > 25)
                    rapor.AppendLine("… (" + (sonuc.Uyarilar.Count - 25) + " uyarı daha)");
            }

            rapor.AppendLine();
            rapor.Append("Beğenmezseniz Geri Al ile önceki hale dönebilir, ayarları değiştirip yeniden deneyebilirsiniz.");
            // Uses the warning icon whenever any warning was collected, including the inserted fit
            // warning.
            MessageBox.Show(rapor.ToString(), "Otomatik Güzergah", MessageBoxButtons.OK,
                sonuc.Uyarilar.Count > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
        }
    }
}
