using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    // Boşluğu kapatma ve tek spiralle bağlamanın yardımcıları: köprü hesabı, sığdırma denetimleri,
    // kapatma penceresinin denetimleri ve tek spiral kökünün aranması.
    public partial class GuzergahEditoruForm
    {
        /// <summary>Boşluğun iki yakasını some noktasında (t1, t2 uzaklıkta) bağlayan köprü grubu.</summary>
        private class KopruHesabi
        {
            public BoslukYontemi yontem;
            public double sapma, t1, t2;
            public DonusYonu yon;

            /// <summary>Köprü grubu some noktasına oturuyor ve teğet boyları yakaların some uzaklıklarını aşmıyor mu.</summary>
            public bool Sigar(double r, double l1, double l2)
            {
                // The 1e-6 slack accepts a group whose tangent lengths fill the gap exactly but
                // overshoot t1 or t2 by rounding.
                return GuzergahNesnesi.GrubuYerlestir(Parcalar(r, l1, l2), sapma, out double giris, out double cikis)
                       && giris <= t1 + 1e-6 && cikis <= t2 + 1e-6;
            }

            /// <summary>Yönteme göre grup: iki spiral (tepe yarıçapı sapmadan), kurp, ya da spiral + kurp + spiral.</summary>
            public List<GuzergahParcasi> Parcalar(double r, double l1, double l2)
            {
                var grup = new List<GuzergahParcasi>();
                if (yontem == BoslukYontemi.Spiral)
                {
                    // Two spirals from a straight line to radius R together turn (l1+l2)/(2R).
                    // Setting that equal to |sapma| gives the apex radius. For example, l1 = l2 =
                    // 50 and sapma = 0.5 give tepe = 100, and each spiral turns 0.25.
                    double tepe = (l1 + l2) / (2 * Math.Abs(sapma));
                    grup.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Spiral, Uzunluk = l1, YaricapBitis = tepe, Yon = yon });
                    grup.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Spiral, Uzunluk = l2, YaricapBaslangic = tepe, Yon = yon });
                    return grup;
                }
                // Zero-length spirals are left out instead of added as empty parts, and the Kurp
                // method never gets spirals.
                if (yontem != BoslukYontemi.Kurp && l1 > 0)
                    grup.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Spiral, Uzunluk = l1, YaricapBitis = r, Yon = yon });
                // The arc is r·|sapma| long. For example, r = 200 and sapma = 0.3 give 60 m.
                grup.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Kurp, Uzunluk = r * Math.Abs(sapma), YaricapBaslangic = r, YaricapBitis = r, Yon = yon });
                if (yontem != BoslukYontemi.Kurp && l2 > 0)
                    grup.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Spiral, Uzunluk = l2, YaricapBaslangic = r, Yon = yon });
                return grup;
            }
        }

        /// <summary>Spiral yönteminde iki spiral (ikincisi birincinin oran katı) boşluğa sığıyor mu.</summary>
        private class SpiralSigdirma
        {
            public KopruHesabi hesap;
            public double oran;

            /// <summary>
            /// The Spiral method ignores r, so 0 is passed. The exit spiral is oran times the entry
            /// spiral.
            /// </summary>
            public bool Sigar(double l) => hesap.Sigar(0, l, l * oran);
        }

        /// <summary>Verilen spiral boylarıyla r yarıçaplı kurp sığıyor mu.</summary>
        private class YaricapSigdirma
        {
            public KopruHesabi hesap;
            public double gl1, gl2;

            public bool Sigar(double r) => hesap.Sigar(r, gl1, gl2);
        }

        /// <summary>Verilen yarıçapla l boylu eşit spiraller sığıyor mu.</summary>
        private class SpiralBoyuSigdirma
        {
            public KopruHesabi hesap;
            public double gr;

            public bool Sigar(double l) => hesap.Sigar(gr, l, l);
        }

        private class KapatmaPenceresi
        {
            public Bosluk bosluk;
            public GuzergahEditoruForm form;
            public Form dlg;

            /// <summary>Pencereye etiketli bir değer kutusu ekler; etiket kutunun Tag'inde durur.</summary>
            public TextBox KutuEkle(string etiket, int y, double deger)
            {
                var label = new Label { Text = etiket, Location = new Point(34, y + 3), AutoSize = true };
                // Written with at most three decimals and an invariant dot separator, so the box
                // reads back the same way.
                var kutu = new TextBox { Text = deger.ToString("0.###", CultureInfo.InvariantCulture), Location = new Point(330, y), Size = new Size(118, 20), Tag = label };
                dlg.Controls.Add(label);
                dlg.Controls.Add(kutu);
                return kutu;
            }
        }

        /// <summary>Kapatma penceresinin seçim ve değerleri: her değişiklikte köprü yeniden hesaplanıp önizlenir.</summary>
        private class KapatmaDenetimleri
        {
            public KapatmaPenceresi pencere;
            public RadioButton spiral, kurp, tek;
            public TextBox rKutu, l1Kutu, l2Kutu;
            public Label bilgiLabel;
            public Button tamam;
            public GuzergahNesnesi sonuc;
            public TekSpiralSonucu tekSonuc;

            /// <summary>
            /// If none of the three stored buttons is checked, the fourth choice, SpiralKurpSpiral,
            /// is assumed.
            /// </summary>
            public BoslukYontemi Yontem() => spiral.Checked ? BoslukYontemi.Spiral : kurp.Checked ? BoslukYontemi.Kurp
                : tek.Checked ? BoslukYontemi.TekSpiral : BoslukYontemi.SpiralKurpSpiral;

            public void SecimDegisti(object sender, EventArgs e)
            {
                var yontem = Yontem();
                // R is used only by Kurp and SpiralKurpSpiral, and L1/L2 only by Spiral and
                // SpiralKurpSpiral. TekSpiral disables all three boxes.
                Etiket(rKutu, "Yarıçap R (m, 0: sığan en büyük):", yontem == BoslukYontemi.Kurp || yontem == BoslukYontemi.SpiralKurpSpiral);
                Etiket(l1Kutu, "Giriş spirali L1 (m, 0: sığan en büyük):", yontem == BoslukYontemi.Spiral || yontem == BoslukYontemi.SpiralKurpSpiral);
                Etiket(l2Kutu, "Çıkış spirali L2 (m, 0: L1 ile aynı):", yontem == BoslukYontemi.Spiral || yontem == BoslukYontemi.SpiralKurpSpiral);
                Onizle();
            }

            /// <summary>
            /// The label is read from the box's Tag, so every box passed here must come from
            /// KutuEkle.
            /// </summary>
            private static void Etiket(TextBox kutu, string metin, bool etkin)
            {
                ((Label)kutu.Tag).Text = metin;
                kutu.Enabled = ((Label)kutu.Tag).Enabled = etkin;
            }

            public void DegerDegisti(object sender, EventArgs e) => Onizle();

            public void TamamTiklandi(object sender, EventArgs e)
            {
                // Recomputes from the current box contents before accepting. The dialog closes
                // only if that produces a result; otherwise it stays open with the message shown.
                Onizle();
                if (sonuc != null || tekSonuc != null) pencere.dlg.DialogResult = DialogResult.OK;
            }

            public void Onizle()
            {
                string bilgi, hata;
                // Both results are cleared first so a stale result from a previous method can
                // never be accepted.
                sonuc = null; tekSonuc = null;
                if (Yontem() == BoslukYontemi.TekSpiral)
                {
                    TekSpiralCoz(pencere.bosluk, out tekSonuc, out hata);
                    bilgi = tekSonuc?.Bilgi;
                }
                else
                {
                    double r = KutuDegeri(rKutu), l1 = KutuDegeri(l1Kutu), l2 = KutuDegeri(l2Kutu);
                    if (BoslukKoprusu(pencere.bosluk, Yontem(), ref r, ref l1, ref l2, out GuzergahNesnesi kopru, out bilgi, out hata)) sonuc = kopru;
                }
                // An info message wins over an error. Grey marks info and red marks an error.
                bilgiLabel.Text = bilgi ?? hata;
                bilgiLabel.ForeColor = bilgi != null ? Color.DimGray : Color.Firebrick;
                tamam.Enabled = sonuc != null || tekSonuc != null;
                // When there is no result, the preview is cleared to null before the overlay is
                // redrawn.
                pencere.form._boslukOnizleme = sonuc ?? tekSonuc?.Onizleme;
                pencere.form._panel.UstKatmaniYenile();
            }
        }

        /// <summary>Kutudaki sayı; okunamazsa NaN.</summary>
        private static double KutuDegeri(TextBox kutu) => NcnDosyasi.SayiOku(kutu.Text, out double deger) ? deger : double.NaN;

        /// <summary>Tek spiral kök aramasının sabitleri: doğrunun bir noktası (q) ve doğrultusu, eğrinin konum işlevi.</summary>
        private struct KokDurumu
        {
            public EgriPozu poz;
            public double tetaL, qx, qy, cL, sL, k0;
        }

        /// <summary>
        /// Eğri üzerindeki u noktasında biten, doğrudan (eğrilik 0) o noktanın eğriliğine çıkan spiral: dönüşü
        /// eğrinin o noktadaki doğrultusu ile doğrunun farkı, boyu 2·dönüş/eğrilik. Spiralin başının doğruya dik
        /// uzaklığı döner (kökte sıfır); spiral kurulamıyorsa NaN. Çıkışlar: boy, spiral başı ve eğrilik.
        /// </summary>
        private static double KokFarki(double u, out double boy, out double x, out double y, out double k, ref KokDurumu durum)
        {
            // All outputs are set to NaN first, so every early return leaves them NaN.
            boy = x = y = k = double.NaN;
            durum.poz(u, out double px, out double py, out double aci, out double egrilik);
            double donus = AciFarki(aci - durum.tetaL);
            // Rejects a point whose curvature is zero or has a different sign from k0. It also
            // rejects a turn that runs against the curvature, which would give a spiral length of
            // zero or less.
            if (egrilik * durum.k0 <= 0 || donus * egrilik <= 0) return double.NaN;
            // A spiral from zero curvature to k turns k·L/2, so L = 2·donus/k. For example, donus
            // 0.1 with k 0.002 gives 100 m.
            boy = 2 * donus / egrilik;
            k = egrilik;
            // The displacement is measured along the line's direction. Subtracting it from the
            // curve point gives where the spiral must start.
            SpiralYerDegistirme(durum.tetaL, egrilik, boy, out double dx, out double dy);
            x = px - dx; y = py - dy;
            // Signed distance of the spiral start from the line through q, using the left normal
            // (-sL, cL). It is positive on the left and zero at the root.
            return -durum.sL * (x - durum.qx) + durum.cL * (y - durum.qy);
        }

        /// <summary>Tek spiralin bağlanacağı eğri: ileri (başından u) ya da geri (sonundan u, ters yönde) konumu.</summary>
        private class EgriDurumu
        {
            public GuzergahParcasi egri;
            public double egriBoyu;

            public void IleriPoz(double u, out double x, out double y, out double aci, out double k)
            {
                GuzergahNesnesi.ParcaKonumu(egri, u, out x, out y, out aci, out k);
            }

            public void GeriPoz(double u, out double x, out double y, out double aci, out double k)
            {
                // Walking backwards, u is measured from the end. The heading turns by π and the
                // curvature changes sign because the turning direction reverses.
                GuzergahNesnesi.ParcaKonumu(egri, egriBoyu - u, out x, out y, out aci, out k);
                aci += Math.PI;
                k = -k;
            }
        }
    }
}
