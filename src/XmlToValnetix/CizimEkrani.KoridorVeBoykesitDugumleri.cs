/*
 * Builds the tool-area tree nodes for a corridor and for a surface profile, plus the context-menu
 * commands for profiles and profile templates, and turns kilometre positions into drawing
 * coordinates for zooming. Each node stores lambdas rather than data, so rows and menus are
 * fetched from the corridor or profile each time they are requested. Menu commands change the
 * model and then call DegisiklikKaydet so the change is recorded. The zoom helpers pass coordinate
 * pairs to KonumlaraYakinlas.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Arayuz;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    public partial class CizimEkrani : Form
    {
        /// <summary>
        /// Names an unnamed corridor from its zero-based index, so sira 0 gives "Koridor 1". The
        /// key joins index and name, which keeps two unnamed corridors distinct: "koridor:0:" and
        /// "koridor:1:".
        /// </summary>
        private AracAlaniDugumu KoridorDugumu(KoridorNesnesi koridor, int sira)
        {
            // Double-click and the menu's object commands share this one-item list, so they act
            // only on this corridor.
            var tek = new List<CizimNesnesi> { koridor };
            var dugum = new AracAlaniDugumu(string.IsNullOrWhiteSpace(koridor.Ad) ? "Koridor " + (sira + 1) : koridor.Ad, KlasorSimgesi)
            {
                Anahtar = "koridor:" + sira + ":" + koridor.Ad,
                Nesne = koridor,
                Aciklama = (string.IsNullOrWhiteSpace(koridor.GuzergahAdi) ? "Güzergah" : koridor.GuzergahAdi) + " üzerinde, " + KoridorOzeti(koridor),
                CiftTik = () => AracAlaniSec(tek, true, false),
                Menu = () => KoridorKomutlari(koridor).Concat(new[] { AracAlaniKomutu.Ayrac }).Concat(NesneKomutlari(tek)),
            };
            // The count in the label is taken once, when the node is built, while Satirlar calls
            // Kesitler() again each time the rows are requested.
            dugum.Ekle(new AracAlaniDugumu(Adetli("Kesitler", koridor.Kesitler().Count), KomutSimgesi("Enkesit"))
            {
                // The area columns stay blank unless the section is valid and has terrain. Durum
                // shows the first case that matches, in this order: the error text, "arazi yok",
                // then the approximate-point note.
                Anahtar = "kesitler",
                CiftTik = () => KoridorKesitleriniAc(koridor),
                Aciklama = "Kesiti açmak için satıra çift tıklayın.",
                Sutunlar = new List<AracAlaniSutunu>
                {
                    Sutun<KoridorKesiti>("Km", 80, k => GuzergahNesnesi.KmMetni(k.Km, 3), true),
                    Sutun<KoridorKesiti>("Platform", 120, k => k.Platform?.Ad ?? "", false),
                    Sutun<KoridorKesiti>("Proje Kotu", 75, k => Sayi(k.ProjeKotu, "0.000"), true),
                    Sutun<KoridorKesiti>("Arazi", 70, k => Sayi(k.EksenAraziKotu, "0.000"), true),
                    Sutun<KoridorKesiti>("Kazı m²", 60, k => k.Gecerli && k.Arazi != null ? Sayi(k.KaziAlani, "0.00") : "", true),
                    Sutun<KoridorKesiti>("Dolgu m²", 60, k => k.Gecerli && k.Arazi != null ? Sayi(k.DolguAlani, "0.00") : "", true),
                    Sutun<KoridorKesiti>("Durum", 160, k => !k.Gecerli ? k.Hata : k.Arazi == null ? "arazi yok" : k.Yaklasik ? "yaklaşık nokta var" : "", false),
                },
                Satirlar = () => koridor.Kesitler().ToList(),
                SatirCiftTik = satirlar =>
                {
                    // Only the first selected row is used, so a multi-row selection opens at that
                    // row's km and an empty selection does nothing.
                    var ilk = satirlar.OfType<KoridorKesiti>().FirstOrDefault();
                    if (ilk != null) KoridorKesitleriniAc(koridor, ilk.Km);
                }
            }).Menu = () => new[] { new AracAlaniKomutu("Koridor Kesitleri...", () => KoridorKesitleriniAc(koridor), true) { Kalin = true } };
            dugum.Ekle(new AracAlaniDugumu(Adetli("Öznitelik Çizgileri", koridor.Cizgiler().Count), KomutSimgesi("Güzergah"))
            {
                // Start and end km are read from element 3 of the first and last point, so every
                // line must have at least one point. A negative Taraf shows as left, a positive
                // one as right and zero as the axis.
                Anahtar = "oznitelik",
                Aciklama = "Kodlu noktaları kilometre boyunca birleştiren çizgiler.",
                Sutunlar = new List<AracAlaniSutunu>
                {
                    Sutun<KoridorCizgisi>("Kod", 90, c => c.Kod, false),
                    Sutun<KoridorCizgisi>("Taraf", 50, c => c.Taraf < 0 ? "Sol" : c.Taraf > 0 ? "Sağ" : "Eksen", false),
                    Sutun<KoridorCizgisi>("Başlangıç Km", 80, c => GuzergahNesnesi.KmMetni(c.Noktalar[0][3], 3), true),
                    Sutun<KoridorCizgisi>("Bitiş Km", 80, c => GuzergahNesnesi.KmMetni(c.Noktalar[c.Noktalar.Count - 1][3], 3), true),
                    Sutun<KoridorCizgisi>("Nokta", 50, c => c.Noktalar.Count.ToString(), true),
                },
                Satirlar = () => koridor.Cizgiler().ToList(),
                SatirCiftTik = satirlar => KonumlaraYakinlas(satirlar.OfType<KoridorCizgisi>().SelectMany(c => c.Noktalar))
            }).Menu = () => new[] { new AracAlaniKomutu("Öznitelik Çizgilerini Çıkar", () => KoridordanFeatureLine(koridor), true) { Kalin = true } };
            // The label carries no count. Double-clicking the node opens the section window at its
            // default position, while a row double-click opens it at that row's km.
            dugum.Ekle(new AracAlaniDugumu("Hacim Tablosu", KomutSimgesi("Yüzey"))
            {
                Anahtar = "hacim",
                CiftTik = () => KoridorKesitleriniAc(koridor),
                Aciklama = "Ortalama alan yöntemiyle kazı/dolgu hacimleri.",
                Sutunlar = new List<AracAlaniSutunu>
                {
                    Sutun<KoridorHacimSatiri>("Km", 80, s => GuzergahNesnesi.KmMetni(s.Km, 3), true),
                    Sutun<KoridorHacimSatiri>("Kazı m²", 60, s => Sayi(s.KaziAlani, "0.00"), true),
                    Sutun<KoridorHacimSatiri>("Dolgu m²", 60, s => Sayi(s.DolguAlani, "0.00"), true),
                    Sutun<KoridorHacimSatiri>("Kazı m³", 70, s => Sayi(s.KaziHacmi, "0.0"), true),
                    Sutun<KoridorHacimSatiri>("Dolgu m³", 70, s => Sayi(s.DolguHacmi, "0.0"), true),
                    Sutun<KoridorHacimSatiri>("Top. Kazı", 75, s => Sayi(s.ToplamKazi, "0"), true),
                    Sutun<KoridorHacimSatiri>("Top. Dolgu", 75, s => Sayi(s.ToplamDolgu, "0"), true),
                },
                Satirlar = () => koridor.HacimTablosu().ToList(),
                SatirCiftTik = satirlar =>
                {
                    var ilk = satirlar.OfType<KoridorHacimSatiri>().FirstOrDefault();
                    if (ilk != null) KoridorKesitleriniAc(koridor, ilk.Km);
                }
            }).Menu = () => new[] { new AracAlaniKomutu("Koridor Kesitleri ve Hacim...", () => KoridorKesitleriniAc(koridor), true) { Kalin = true } };
            // These placeholder children get no icon, only a name and a description.
            dugum.Yakinda("Koridor Yüzeyleri", null, "Koridora bağlı, kendiliğinden güncellenen yüzeyler (şimdilik \"Koridor Yüzeyi Oluştur\" sabit yüzey üretir).");
            dugum.Yakinda("Sınırlar", null, "Koridor yüzeyinin sınırları.");
            // The returned node holds all five children in the order they were added.
            return dugum;
        }

        /// <summary>
        /// The key joins surface name and offset, so two profiles from the same surface at
        /// different offsets get different keys. A NaN elevation marks a gap and is shown as
        /// "(kesinti)" instead of a number.
        /// </summary>
        private AracAlaniDugumu BoykesitDugumu(GuzergahNesnesi guzergah, YuzeyBoykesiti boykesit)
        {
            // Passing a one-item list lets the node menu reuse the multi-selection commands for
            // just this profile.
            var tek = new List<YuzeyBoykesiti> { boykesit };
            var dugum = new AracAlaniDugumu(boykesit.Ad, KomutSimgesi("Yüzey"))
            {
                Anahtar = "boykesit:" + boykesit.YuzeyAdi + ":" + boykesit.Ofset.ToString(Inv),
                Aciklama = boykesit.YuzeyAdi + " yüzeyinden, " + YuzeyBoykesiti.OfsetMetni(boykesit.Ofset) + ", " + boykesit.NoktaSayisi + " nokta",
                Menu = () => BoykesitKomutlari(guzergah, tek),
                Sutunlar = new List<AracAlaniSutunu>
                {
                    Sutun<double[]>("Km", 85, p => GuzergahNesnesi.KmMetni(p[0], 3), true),
                    Sutun<double[]>("Kot", 75, p => double.IsNaN(p[1]) ? "(kesinti)" : Sayi(p[1], "0.000"), true),
                },
                Satirlar = () => boykesit.Noktalar.ToList(),
                SatirCiftTik = satirlar => KmlereYakinlas(guzergah, boykesit.Ofset, satirlar.OfType<double[]>().Select(p => p[0]))
            };
            return dugum;
        }

        /// <summary>
        /// Each action captures secili, and the delete label shows the count at the moment the menu
        /// is built, for example "Sil (3)".
        /// </summary>
        private IEnumerable<AracAlaniKomutu> BoykesitKomutlari(GuzergahNesnesi guzergah, List<YuzeyBoykesiti> secili)
        {
            yield return new AracAlaniKomutu("Yüzeye Yeniden Bağla", () =>
            {
                // Recomputes the profiles against the surfaces now in the drawing. The returned
                // list names those whose surface was not found; they are left unchanged.
                var yerindeYok = BoykesitOlusturForm.YenidenHesapla(guzergah, secili, cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>().ToList());
                // The change is saved before the notice, even when some profiles could not be
                // rebound.
                cizimPaneli1.DegisiklikKaydet();
                if (yerindeYok.Count > 0) MessageBox.Show(this, "Yüzeyi çizimde bulunamayan boykesitler değişmedi:\n" + string.Join("\n", yerindeYok), "Boykesit", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }, true);
            yield return new AracAlaniKomutu("Yüzeyden Boykesit Oluştur...", () => BoykesitOlustur(guzergah), true);
            yield return AracAlaniKomutu.Ayrac;
            yield return new AracAlaniKomutu(secili.Count > 1 ? "Sil (" + secili.Count + ")" : "Sil", () =>
            {
                // Nothing is removed unless the user answers Yes.
                if (MessageBox.Show(this, secili.Count + " boykesit silinsin mi?", "Boykesit", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    return;
                // Removes from the alignment's list every profile that the selection contains.
                guzergah.Boykesitler.RemoveAll(secili.Contains);
                cizimPaneli1.DegisiklikKaydet();
            }, true);
        }

        private IEnumerable<AracAlaniKomutu> ProfilSablonKomutlari(BoykesitGorunumNesnesi profil)
        {
            // Adds one command per template and ticks the one whose name matches the profile's
            // current template.
            foreach (var sablon in ProfilSablonlari.Liste)
            {
                // Each lambda captures this per-template copy, so picking an entry assigns that
                // entry's own name.
                string ad = sablon.Ad;
                yield return new AracAlaniKomutu("Şablon: " + ad, () =>
                {
                    // Sets the template name, saves, then refreshes the property grid and all
                    // windows so the new template takes effect.
                    profil.SablonAdi = ad;
                    cizimPaneli1.DegisiklikKaydet();
                    ozellikGrid.Refresh();
                    TumPencereleriYenile();
                }, true) { Isaretli = profil.SablonAdi == ad };
            }
            yield return new AracAlaniKomutu("Şablonu Düzenle...", () => ProfilSablonlariniAc(profil.SablonAdi), true);
        }

        /// <summary>
        /// Each km becomes a point on the alignment, shifted sideways by ofset. For example, teta 0
        /// and ofset 2 give (x, y − 2), while teta π/2 gives (x + 2, y).
        /// </summary>
        private void KmlereYakinlas(GuzergahNesnesi guzergah, double ofset, IEnumerable<double> kmler)
        {
            KonumlaraYakinlas(kmler.Select(km =>
            {
                // A km that KonumAl cannot place yields null and is dropped before zooming.
                if (!guzergah.KonumAl(km, out double x, out double y, out double teta))
                    return null;
                return new[] { x + Math.Sin(teta) * ofset, y - Math.Cos(teta) * ofset };
            }).Where(k => k != null).ToList());
        }

        /// <summary>
        /// Yields the start point, the sample points, then the end point.
        /// </summary>
        private static IEnumerable<double[]> ParcaKonumlari(GuzergahParcasi p)
        {
            yield return new[] { p.BaslangicX, p.BaslangicY };
            // Pairs samples only up to the shorter array: 3 X values and 2 Y values give 2
            // samples, so 4 points in all.
            for (int i = 0; i < p.OrnekX.Length && i < p.OrnekY.Length; i++)
                yield return new[] { p.OrnekX[i], p.OrnekY[i] };
            yield return new[] { p.BitisX, p.BitisY };
        }
    }
}
