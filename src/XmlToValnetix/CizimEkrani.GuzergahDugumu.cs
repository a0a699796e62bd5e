/*
 * Builds the tool-area tree node for one GuzergahNesnesi and returns it with a fixed set of
 * children: horizontal segments, Boykesitler with the Dusey points, Dever rows, TipKesit platform
 * ranges, km labels and profile views drawn for this route, an Enkesitler entry and two Yakinda
 * entries. Table children get their rows from Satirlar or NesneListesi source delegates, which
 * read the route or cizimPaneli1.Nesneler each time they are invoked. Counts in titles and the
 * per-profile and per-boykesit child nodes are fixed when this method runs. Every click and menu
 * delegate captures this same route instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using XmlToValnetix.Arayuz;
using XmlToValnetix.Cizim;

namespace XmlToValnetix {
    public partial class CizimEkrani {

        /// <summary>
        /// Çizim ağacındaki bir güzergahı, bağlı olduğu tüm öğeleriyle gösterir.
        /// </summary>
        private AracAlaniDugumu GuzergahDugumu(GuzergahNesnesi guzergah, int sira) {
            // One-element list shared by the double-click selection and NesneKomutlari, so both
            // act on this route alone.
            List<CizimNesnesi> tek = new List<CizimNesnesi>() { guzergah };
            // Whitespace-only names count as missing, and the fallback is one-based: sira 0 gives
            // "Güzergah 1".
            string ad = string.IsNullOrWhiteSpace(guzergah.Ad) ? "Güzergah " + (sira + 1) : guzergah.Ad;
            AracAlaniDugumu gDugum = new AracAlaniDugumu(ad, KomutSimgesi("Güzergah"));
            // The key uses the raw Ad, not the fallback name, so two unnamed routes differ only by
            // sira; sira 2 with an empty Ad gives "guzergah:2:".
            gDugum.Anahtar = "guzergah:" + sira + ":" + guzergah.Ad;
            gDugum.Nesne = guzergah;
            // Shows the start and end km with three decimals, then the total length in metres with
            // two decimals.
            gDugum.Aciklama = GuzergahNesnesi.KmMetni(guzergah.BaslangicKm, 3) + " - "
                + GuzergahNesnesi.KmMetni(guzergah.BitisKm, 3) + ", " + Sayi(guzergah.ToplamUzunluk, "0.00") + " m";
            gDugum.CiftTik = delegate { AracAlaniSec(tek, true, false); };
            // The menu is built each time the delegate runs: route-specific editors and save
            // commands, a separator, then the generic object commands for the one-element list.
            gDugum.Menu = delegate {
                return System.Linq.Enumerable.Concat(new AracAlaniKomutu[] {
                    new AracAlaniKomutu("Güzergah Editörü", delegate { GuzergahEditorunuAc(guzergah); }),
                    new AracAlaniKomutu("Düşey Editörü", delegate { DuseyEditorunuAc(guzergah, null); }),
                    new AracAlaniKomutu("Dever Editörü", delegate { DeverEditorunuAc(guzergah); }),
                    new AracAlaniKomutu("Dever Hesapla...", delegate { DeverHesapla(guzergah); }),
                    new AracAlaniKomutu("Tip Kesit Editörü", delegate { TipKesitEditorunuAc(guzergah); }),
                    AracAlaniKomutu.Ayrac,
                    new AracAlaniKomutu("XML Olarak Kaydet...", delegate { GuzergahDosyasi.GuzergahiKaydet(this, guzergah, GuzergahDosyaTuru.Xml); }),
                    new AracAlaniKomutu("VALNETIX Olarak Kaydet...", delegate { GuzergahDosyasi.GuzergahiKaydet(this, guzergah, GuzergahDosyaTuru.Valnetix); }),
                    new AracAlaniKomutu("ALN + PRF Olarak Kaydet...", delegate { GuzergahDosyasi.GuzergahiKaydet(this, guzergah, GuzergahDosyaTuru.AlnPrf); }),
                    new AracAlaniKomutu("Farklı Kaydet...", delegate { GuzergahiFarkliKaydet(guzergah); }),
                    new AracAlaniKomutu("Kilometre Etiketi Ekle", delegate { KmEtiketiEkle(guzergah); }),
                    AracAlaniKomutu.Ayrac },
                    NesneKomutlari(tek));
            };

            // Segment table; the title count comes from ParcaSayisi at build time. No is found
            // with IndexOf, so a segment reference listed twice shows its first position. R1 and
            // Yön are blank for Dogru segments, and R2 is filled only for Spiral segments.
            AracAlaniDugumu paDugum = gDugum.Ekle(new AracAlaniDugumu(Adetli("Yatay Geometri", guzergah.ParcaSayisi), KomutSimgesi("Güzergah")) {
                Anahtar = "parcalar", CiftTik = delegate { GuzergahEditorunuAc(guzergah); },
                Sutunlar = new List<AracAlaniSutunu>() {
                    Sutun<GuzergahParcasi>("No", 36, delegate(GuzergahParcasi p) { return (guzergah.Parcalar.IndexOf(p) + 1).ToString(); }, true),
                    Sutun<GuzergahParcasi>("Tip", 55, delegate(GuzergahParcasi p) { return p.Tip == GuzergahParcaTipi.Dogru ? "Doğru" : p.Tip.ToString(); }),
                    Sutun<GuzergahParcasi>("Başlangıç Km", 80, delegate(GuzergahParcasi p) { return GuzergahNesnesi.KmMetni(p.BaslangicKm, 3); }, true),
                    Sutun<GuzergahParcasi>("Bitiş Km", 80, delegate(GuzergahParcasi p) { return GuzergahNesnesi.KmMetni(p.BitisKm, 3); }, true),
                    Sutun<GuzergahParcasi>("Uzunluk", 70, delegate(GuzergahParcasi p) { return Sayi(p.Uzunluk, "0.000"); }, true),
                    Sutun<GuzergahParcasi>("R1", 70, delegate(GuzergahParcasi p) { return p.Tip == GuzergahParcaTipi.Dogru ? "" : Sayi(p.YaricapBaslangic, "0.000"); }, true),
                    Sutun<GuzergahParcasi>("R2", 70, delegate(GuzergahParcasi p) { return p.Tip == GuzergahParcaTipi.Spiral ? Sayi(p.YaricapBitis, "0.000") : ""; }, true),
                    Sutun<GuzergahParcasi>("Yön", 45, delegate(GuzergahParcasi p) { return p.Tip == GuzergahParcaTipi.Dogru ? "" : p.Yon.ToString(); })
                },
                Satirlar = delegate { return new List<GuzergahParcasi>(guzergah.Parcalar); }
            });
            // OfType drops selected rows that are not segments, ParcaKonumlari expands each
            // remaining segment into positions, and the flattened sequence goes to
            // KonumlaraYakinlas.
            paDugum.SatirCiftTik = delegate (System.Collections.Generic.IList<object> satirlar) {
                KonumlaraYakinlas(System.Linq.Enumerable.SelectMany(System.Linq.Enumerable.OfType<GuzergahParcasi>(satirlar), ParcaKonumlari));
            };
            // The row menu repeats the double-click zoom as its bold first item and adds the route
            // editor.
            paDugum.SatirMenusu = delegate (System.Collections.Generic.IList<object> satirlar) {
                return new AracAlaniKomutu[] {
                    new AracAlaniKomutu("Yakınlaş", delegate {
                        // The closure captures satirlar, so it zooms to the rows that were
                        // selected when the menu was built.
                        KonumlaraYakinlas(System.Linq.Enumerable.SelectMany(System.Linq.Enumerable.OfType<GuzergahParcasi>(satirlar), ParcaKonumlari)); }) { Kalin = true },
                    new AracAlaniKomutu("Güzergah Editörü", delegate { GuzergahEditorunuAc(guzergah); })
                };
            };

            // The count adds one when Dusey has points, standing for the Dusey child added below;
            // with two boykesitler and a non-empty Dusey the title shows 3. The Dusey child is
            // still added when Dusey is empty, but then it is not counted.
            AracAlaniDugumu byDugum = gDugum.Ekle(new AracAlaniDugumu(Adetli("Boy Kesitler", guzergah.Boykesitler.Count + (guzergah.Dusey.Count > 0 ? 1 : 0)),
                KomutSimgesi("Kesit")) {
                // Double-click and the bold menu item both call BoykesitOlustur for this route.
                Anahtar = "boykesitler", CiftTik = delegate { BoykesitOlustur(guzergah); },
                Aciklama = "Yüzeyden boykesit almak için çift tıklayın.",
                Menu = delegate { return new AracAlaniKomutu[] {
                    new AracAlaniKomutu("Yüzeyden Boykesit Oluştur...", delegate { BoykesitOlustur(guzergah); }) { Kalin = true } }; },
                Sutunlar = new List<AracAlaniSutunu>() {
                    Sutun<YuzeyBoykesiti>("Ad", 110, delegate(YuzeyBoykesiti b) { return b.Ad; }),
                    Sutun<YuzeyBoykesiti>("Yüzey", 80, delegate(YuzeyBoykesiti b) { return b.YuzeyAdi; }),
                    Sutun<YuzeyBoykesiti>("Ofset", 60, delegate(YuzeyBoykesiti b) { return YuzeyBoykesiti.OfsetMetni(b.Ofset); }),
                    Sutun<YuzeyBoykesiti>("Başlangıç Km", 80, delegate(YuzeyBoykesiti b) { return GuzergahNesnesi.KmMetni(b.BaslangicKm, 3); }, true),
                    Sutun<YuzeyBoykesiti>("Bitiş Km", 80, delegate(YuzeyBoykesiti b) { return GuzergahNesnesi.KmMetni(b.BitisKm, 3); }, true),
                    Sutun<YuzeyBoykesiti>("Nokta", 50, delegate(YuzeyBoykesiti b) { return b.NoktaSayisi.ToString(); }, true)
                },
                Satirlar = delegate { return new List<YuzeyBoykesiti>(guzergah.Boykesitler); },
                SatirMenusu = delegate (System.Collections.Generic.IList<object> satirlar) {
                    // Selected rows are filtered to YuzeyBoykesiti and copied into a typed list
                    // before BoykesitKomutlari gets them.
                    return BoykesitKomutlari(guzergah,
                        new System.Collections.Generic.List<YuzeyBoykesiti>(System.Linq.Enumerable.OfType<YuzeyBoykesiti>(satirlar))); }
            });

            // Added before the loop below, so the Dusey node comes ahead of the individual
            // boykesit nodes. Uzunluk and R show blank when the value is zero or negative.
            byDugum.Ekle(new AracAlaniDugumu(Adetli("Proje Hattı (Düşey)", guzergah.Dusey.Count), KomutSimgesi("Kesit")) {
                Anahtar = "dusey", CiftTik = delegate { DuseyEditorunuAc(guzergah, null); },
                Aciklama = "Düşey some noktaları. Düzenlemek için çift tıklayın.",
                Sutunlar = new List<AracAlaniSutunu>() {
                    Sutun<DuseyNokta>("Km", 80, delegate(DuseyNokta d) { return GuzergahNesnesi.KmMetni(d.Km, 3); }, true),
                    Sutun<DuseyNokta>("Kot", 70, delegate(DuseyNokta d) { return Sayi(d.Kot, "0.000"); }, true),
                    Sutun<DuseyNokta>("Kurp", 60, delegate(DuseyNokta d) { return d.Tip.ToString(); }),
                    Sutun<DuseyNokta>("Uzunluk", 65, delegate(DuseyNokta d) { return d.Uzunluk > 0 ? Sayi(d.Uzunluk, "0.000") : ""; }, true),
                    Sutun<DuseyNokta>("R", 70, delegate(DuseyNokta d) { return d.Yaricap > 0 ? Sayi(d.Yaricap, "0.000") : ""; }, true)
                },
                Satirlar = delegate { return new List<DuseyNokta>(guzergah.Dusey); },
                SatirCiftTik = delegate(System.Collections.Generic.IList<object> satirlar) { DuseyEditorunuAc(guzergah, null); },
                Menu = delegate { return new AracAlaniKomutu[] {
                    new AracAlaniKomutu("Düşey Editörü", delegate { DuseyEditorunuAc(guzergah, null); }) { Kalin = true } }; }
            });

            // One child per boykesit, in list order; boykesitler added later get no child node
            // until this method runs again.
            foreach (YuzeyBoykesiti b in guzergah.Boykesitler) {
                byDugum.Ekle(BoykesitDugumu(guzergah, b));
            }

            // The header of the value column is chosen once from Karayolu: when true it reads "Sol
            // / Sağ (%)", otherwise "Dever (mm)". The cell text always comes from Dever.Metin, and
            // a null Nokta shows as empty.
            gDugum.Ekle(new AracAlaniDugumu(Adetli("Dever", guzergah.Dever.Satirlar.Count), KomutSimgesi("Dever")) {
                Anahtar = "dever", CiftTik = delegate { DeverEditorunuAc(guzergah); },
                Aciklama = "Dever istasyonları. Düzenlemek için çift tıklayın.",
                Sutunlar = new List<AracAlaniSutunu>() {
                    Sutun<DeverSatiri>("Km", 80, delegate(DeverSatiri d) { return GuzergahNesnesi.KmMetni(d.Km, 3); }, true),
                    Sutun<DeverSatiri>(guzergah.Dever.Karayolu ? "Sol / Sağ (%)" : "Dever (mm)", 90, delegate(DeverSatiri d) { return guzergah.Dever.Metin(d); }, true),
                    Sutun<DeverSatiri>("Yön", 50, delegate(DeverSatiri d) { return d.Yon; }),
                    Sutun<DeverSatiri>("Nokta", 50, delegate(DeverSatiri d) { return d.Nokta ?? ""; })
                },
                Satirlar = delegate { return new List<DeverSatiri>(guzergah.Dever.Satirlar); },
                SatirCiftTik = delegate(System.Collections.Generic.IList<object> satirlar) { DeverEditorunuAc(guzergah); },
                Menu = delegate { return new AracAlaniKomutu[] {
                    new AracAlaniKomutu("Dever Editörü", delegate { DeverEditorunuAc(guzergah); }) { Kalin = true },
                    new AracAlaniKomutu("Dever Hesapla...", delegate { DeverHesapla(guzergah); })
                }; }
            });

            // The Şev column looks up the slope by the range's BaslangicKm through SevBul and
            // shows empty when none is found.
            gDugum.Ekle(new AracAlaniDugumu(Adetli("Tip Kesit", guzergah.TipKesit.Platformlar.Count), KomutSimgesi("Kesit")) {
                Anahtar = "tipkesit", CiftTik = delegate { TipKesitEditorunuAc(guzergah); },
                Aciklama = "Kilometre aralıklarına atanan platform ve şevler. Düzenlemek için çift tıklayın.",
                Sutunlar = new List<AracAlaniSutunu>() {
                    Sutun<PlatformAraligi>("Başlangıç Km", 80, delegate(PlatformAraligi a) { return GuzergahNesnesi.KmMetni(a.BaslangicKm, 3); }, true),
                    Sutun<PlatformAraligi>("Bitiş Km", 80, delegate(PlatformAraligi a) { return GuzergahNesnesi.KmMetni(a.BitisKm, 3); }, true),
                    Sutun<PlatformAraligi>("Platform", 150, delegate(PlatformAraligi a) { return a.TanimAdi; }),
                    Sutun<PlatformAraligi>("Şev", 130, delegate(PlatformAraligi a) { SevTanimi s = guzergah.TipKesit.SevBul(a.BaslangicKm); return s == null ? "" : s.Ad; })
                },
                Satirlar = delegate { return new List<PlatformAraligi>(guzergah.TipKesit.Platformlar); },
                SatirCiftTik = delegate(System.Collections.Generic.IList<object> satirlar) { TipKesitEditorunuAc(guzergah); },
                Menu = delegate { return new AracAlaniKomutu[] {
                    new AracAlaniKomutu("Tip Kesit Editörü", delegate { TipKesitEditorunuAc(guzergah); }) { Kalin = true } }; }
            });

            // This snapshot feeds only the title count. Matching is by reference, so a label whose
            // Guzergah is a different instance is not counted even if it equals this route.
            System.Collections.Generic.List<GuzergahEtiketNesnesi> etiketler =
                new System.Collections.Generic.List<GuzergahEtiketNesnesi>(
                    System.Linq.Enumerable.OfType<GuzergahEtiketNesnesi>(cizimPaneli1.Nesneler)
                    .Where(delegate (GuzergahEtiketNesnesi e) { return ReferenceEquals(e.Guzergah, guzergah); }));
            // The source delegate repeats the same filter, so rows follow cizimPaneli1.Nesneler at
            // the time it runs while the title count stays at its build-time value. The row menu
            // is set on the node returned by Ekle.
            gDugum.Ekle(NesneListesi(
                new AracAlaniDugumu(Adetli("Kilometre Etiketleri", etiketler.Count), KomutSimgesi("Etiket")) {
                    Anahtar = "etiketler",
                    Menu = delegate { return new AracAlaniKomutu[] {
                        new AracAlaniKomutu("Kilometre Etiketi Ekle", delegate { KmEtiketiEkle(guzergah); }) { Kalin = true } }; } },
                delegate { return System.Linq.Enumerable.OfType<GuzergahEtiketNesnesi>(cizimPaneli1.Nesneler)
                    .Where(delegate (GuzergahEtiketNesnesi e) { return ReferenceEquals(e.Guzergah, guzergah); }); },
                new AracAlaniSutunu[] {
                    Sutun<GuzergahEtiketNesnesi>("Stil", 120, delegate(GuzergahEtiketNesnesi e) {
                        // A null Stil means the label uses its own settings.
                        return e.Stil == null ? "(kendi ayarları)" : e.Stil.Ad; }),
                    Sutun<GuzergahEtiketNesnesi>("Aralık", 60, delegate(GuzergahEtiketNesnesi e) {
                        // Without a Stil the label's own Aralik is shown, otherwise
                        // Stil.AnaAralik; non-positive values are blank, and "0.##" turns 100 into
                        // "100" and 12.5 into "12.5".
                        return e.Stil == null ? (e.Aralik > 0 ? Sayi(e.Aralik, "0.##") : "") : (e.Stil.AnaAralik > 0 ? Sayi(e.Stil.AnaAralik, "0.##") : ""); }, true),
                    Sutun<GuzergahEtiketNesnesi>("Yazı (mm)", 65, delegate(GuzergahEtiketNesnesi e) {
                        // Text height follows the same Stil choice, but it is always shown, even
                        // when zero.
                        return Sayi(e.Stil == null ? e.YaziYuksekligiMm : e.Stil.YaziYuksekligiMm, "0.##"); }, true),
                    Sutun<GuzergahEtiketNesnesi>("Tabaka", 80, delegate(GuzergahEtiketNesnesi e) { return e.TabakaAdi; })
                })).SatirMenusu = delegate (System.Collections.Generic.IList<object> satirlar) {
                    // Selected rows are cast to CizimNesnesi so the generic object commands can
                    // act on them.
                    return NesneKomutlari(System.Linq.Enumerable.ToList(System.Linq.Enumerable.OfType<CizimNesnesi>(satirlar))); };

            // Enkesitler has no count or table. EnkesitOlustur serves as both the double-click and
            // the bold menu action, and Kesit Editörü calls the existing menu-item click handler
            // with this form as sender.
            gDugum.Ekle(new AracAlaniDugumu("Enkesitler", KomutSimgesi("Enkesit")) {
                Anahtar = "enkesit", CiftTik = EnkesitOlustur, Aciklama = "Enkesit Oluştur penceresini açar.",
                Menu = delegate { return new AracAlaniKomutu[] {
                    new AracAlaniKomutu("Enkesit Oluştur...", EnkesitOlustur) { Kalin = true },
                    new AracAlaniKomutu("Kesit Editörü...", delegate { kesitEditoruMenuItem_Click(this, EventArgs.Empty); }) }; }
            });

            // Snapshot used for the title count and for the per-profile child nodes built below.
            List<BoykesitGorunumNesnesi> profiller = new List<BoykesitGorunumNesnesi>(
                System.Linq.Enumerable.OfType<BoykesitGorunumNesnesi>(cizimPaneli1.Nesneler)
                .Where(delegate (BoykesitGorunumNesnesi p) { return ReferenceEquals(p.Guzergah, guzergah); }));
            // Profile table built the same way as the label list: a live source delegate with a
            // count fixed at build time.
            AracAlaniDugumu prDugum = gDugum.Ekle(NesneListesi(
                new AracAlaniDugumu(Adetli("Profil Görünümleri", profiller.Count), KomutSimgesi("Kesit")) {
                    Anahtar = "profiller", CiftTik = delegate { ProfilGorunumuCiz(guzergah); },
                    Aciklama = "Yeni profil görünümü çizmek için çift tıklayın.",
                    Menu = delegate { return new AracAlaniKomutu[] {
                        new AracAlaniKomutu("Profil Görünümü Çiz...", delegate { ProfilGorunumuCiz(guzergah); }) { Kalin = true },
                        new AracAlaniKomutu("Profil Şablonları...", delegate { ProfilSablonlariniAc(null); }) }; } },
                delegate { return System.Linq.Enumerable.OfType<BoykesitGorunumNesnesi>(cizimPaneli1.Nesneler)
                    .Where(delegate (BoykesitGorunumNesnesi p) { return ReferenceEquals(p.Guzergah, guzergah); }); },
                new AracAlaniSutunu[] {
                    Sutun<BoykesitGorunumNesnesi>("Ad", 110, delegate(BoykesitGorunumNesnesi p) { return p.Ad; }),
                    Sutun<BoykesitGorunumNesnesi>("Şablon", 150, delegate(BoykesitGorunumNesnesi p) { return p.SablonAdi; }),
                    Sutun<BoykesitGorunumNesnesi>("Tabaka", 70, delegate(BoykesitGorunumNesnesi p) { return p.TabakaAdi; })
                }));
            foreach (BoykesitGorunumNesnesi p in profiller) {
                // Each closure below captures profil, the object of this iteration.
                BoykesitGorunumNesnesi profil = p;
                // Unnamed profiles are titled "Profil Görünümü". The key joins the position in
                // profiller with the raw Ad, so unnamed profiles differ only by position.
                prDugum.Ekle(new AracAlaniDugumu(string.IsNullOrWhiteSpace(profil.Ad) ? "Profil Görünümü" : profil.Ad, KomutSimgesi("Kesit")) {
                    Anahtar = "profil:" + profiller.IndexOf(profil) + ":" + profil.Ad, Nesne = profil,
                    Aciklama = "Şablon: " + profil.SablonAdi,
                    CiftTik = delegate { AracAlaniSec(new BoykesitGorunumNesnesi[] { profil }, true, false); },
                    Menu = delegate {
                        // Template commands for this profile come first, then a separator, then
                        // the generic object commands for the profile alone.
                        return System.Linq.Enumerable.Concat(
                            System.Linq.Enumerable.Concat(ProfilSablonKomutlari(profil), new AracAlaniKomutu[] { AracAlaniKomutu.Ayrac }),
                            NesneKomutlari(new List<CizimNesnesi>() { profil }));
                    } });
            }

            // Two further entries are added through Yakinda, the first with a description and the
            // second with none.
            gDugum.Yakinda("Kesit Hattı Grupları", null, "Enkesit hatları ve kesit görünümleri (Sample Line Groups).");
            gDugum.Yakinda("Ofset Güzergahlar", null, null);

            // The route node is returned with its children in the order they were added.
            return gDugum;
        }
    }
}
