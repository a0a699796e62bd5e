/*
 * Builds the drawing-category branch of a tool-area tree from the objects on the drawing panel. It
 * covers points (all points and per-code groups), surfaces, alignments, corridors, feature lines,
 * blocks, and leftover objects grouped by type. Each category node gets a count in its label, a
 * context menu and, where it lists objects, a lambda that enumerates the panel's object list again
 * each time it is invoked. Labels, warnings, menu enablement flags and per-item child nodes come
 * from snapshots taken once while the method runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Color = System.Drawing.Color;
using XmlToValnetix.Arayuz;
using XmlToValnetix.Cizim;

namespace XmlToValnetix;

public partial class CizimEkrani : Form
{
    /// <summary>
    /// Adds every category node to `cizim` in a fixed order. It ends with five `Yakinda` entries
    /// that carry only a label, an icon and an optional description, with no object source or menu.
    /// </summary>
    private void AktifCizimKategorileri(AracAlaniDugumu cizim)
    {
        // `nesneler` is the list reference captured by every source lambda below. The `ToList`
        // results are one-time snapshots used only for counts and for building child nodes.
        List<CizimNesnesi> nesneler = cizimPaneli1.Nesneler;
        List<NoktaNesnesi> noktalar = nesneler.OfType<NoktaNesnesi>().ToList();
        List<YuzeyNesnesi> yuzeyler = nesneler.OfType<YuzeyNesnesi>().ToList();
        List<GuzergahNesnesi> guzergahlar = nesneler.OfType<GuzergahNesnesi>().ToList();
        List<BlokNesnesi> bloklar = nesneler.OfType<BlokNesnesi>().ToList();
        // `NoktaListesi` attaches the point source to the node and returns it, so `CiftTik` is set
        // on the node actually added. Double-clicking the node and the bold first menu item both
        // call the same point editor handler.
        cizim.Ekle(NoktaListesi(new AracAlaniDugumu(Adetli("Noktalar", noktalar.Count), KomutSimgesi("Nokta"))
        {
            Anahtar = "noktalar",
            Aciklama = "Çizimdeki bütün nokta objeleri.",
            Menu = () => new AracAlaniKomutu[5] { new AracAlaniKomutu("Nokta Editörü...", delegate
            {
                noktaEditoruMenuItem_Click(this, EventArgs.Empty);
            }, true)
            {
                Kalin = true
            }, MenuKomutu("Nokta At", Bul(new string[] { "Çizim", "Nokta At" })), AracAlaniKomutu.Ayrac, new AracAlaniKomutu("Tümünü Seç", delegate
            {
                AracAlaniSec(nesneler.OfType<NoktaNesnesi>(), false, false);
            }, true), new AracAlaniKomutu("Yakınlaş", delegate
            {
                cizimPaneli1.Yakinlastir(nesneler.OfType<NoktaNesnesi>(), 20d);
                // Repaint so the changed view shows right away.
                cizimPaneli1.Invalidate();
            }, true) }
        }, () => nesneler.OfType<NoktaNesnesi>())).CiftTik = delegate
        {
            noktaEditoruMenuItem_Click(this, EventArgs.Empty);
        };
        // Grouping node for points. The per-code children under it are built once here, so a code
        // that appears later gets no node until this method runs again.
        AracAlaniDugumu kategori = cizim.Ekle(new AracAlaniDugumu("Nokta Grupları", KlasorSimgesi)
        {
            Anahtar = "noktagruplari",
            Aciklama = "Noktalar koduna göre gruplanır.",
            Menu = () => new AracAlaniKomutu[1] { new AracAlaniKomutu("Yeni Nokta Grubu...", null, true) }
        });
        // First child lists every point regardless of code. It uses the same source as the
        // top-level points node.
        kategori.Ekle(NoktaListesi(new AracAlaniDugumu(Adetli("_Tüm Noktalar", noktalar.Count), KomutSimgesi("Nokta"))
        {
            Anahtar = "_tum"
        }, () => nesneler.OfType<NoktaNesnesi>()));
        // Null codes are folded into the empty string, so they share one group with empty codes.
        // Groups are ordered case-insensitively by the current culture. Example: codes "b", "A",
        // null, "" give groups "" (2 points, labelled "Kodsuz", key "kod:"), then "A", then "b".
        foreach (var grup in noktalar
            .GroupBy(n => n.Kod ?? "")
            .OrderBy(g => g.Key, StringComparer.CurrentCultureIgnoreCase))
        {
            string kod = grup.Key;
            // The label depends only on whether the key is empty, so null and "" codes land in the
            // same "Kodsuz" node.
            string yol = ((kod.Length == 0) ? "Kodsuz" : ("Kod: " + kod));
            // The source lambda applies the same null-to-empty rule as the grouping. This keeps
            // the listed points consistent with the group the node stands for.
            kategori.Ekle(NoktaListesi(new AracAlaniDugumu(Adetli(yol, grup.Count()), KomutSimgesi("Nokta"))
            {
                Anahtar = "kod:" + kod
            }, () => from n in nesneler.OfType<NoktaNesnesi>()
                where (n.Kod ?? "") == kod
                select n));
        }
        // A surface counts as out of date when its status function returns non-null. The Durum
        // column below uses the same test per row.
        int guncelOlmayan = yuzeyler.Count((YuzeyNesnesi y) => KoridorYuzeyiDurumu(y) != null);
        int guncelOlmayanHacim = yuzeyler.Count((YuzeyNesnesi y) => HacimYuzeyiDurumu(y) != null);
        // `Uyari` reports corridor surfaces first; the volume message appears only when no
        // corridor surface is out of date. Example: 2 outdated corridor and 3 outdated volume
        // surfaces give only "2 koridor yüzeyi güncel değil…". The counts the menu reads were
        // computed above, so they reflect the moment the tree was built.
        AracAlaniDugumu yuzeylerKok = cizim.Ekle(NesneListesi(new AracAlaniDugumu(Adetli("Yüzeyler", yuzeyler.Count), KomutSimgesi("Yüzey"))
        {
            Anahtar = "yuzeyler",
            Uyari = ((guncelOlmayan > 0) ? (guncelOlmayan.ToString() + " koridor yüzeyi güncel değil (sağ tık > Güncel Olmayanları Güncelle).") : ((guncelOlmayanHacim > 0) ? (guncelOlmayanHacim.ToString() + " hacim yüzeyi güncel değil (sağ tık > Hacim Yüzeylerini Güncelle ya da Hacim Paneli'ni açın).") : null)),
            Menu = () => new AracAlaniKomutu[8] { MenuKomutu("XML'den Yükle ve Çiz...", yuzeyXmldenMenuItem), MenuKomutu("DXF'ten Yükle ve Çiz...", yuzeyDxftenMenuItem), MenuKomutu("Nokta Dosyasından Üçgenle ve Çiz...", yuzeyNoktalardanMenuItem), AracAlaniKomutu.Ayrac, new AracAlaniKomutu("LandXML Olarak Kaydet...", delegate
            {
                YuzeyleriLandXmlKaydet(null);
            }, yuzeyler.Count > 0), AracAlaniKomutu.Ayrac, new AracAlaniKomutu("Güncel Olmayanları Güncelle", KoridorYuzeyleriniGuncelle, guncelOlmayan > 0)
            {
                Kalin = (guncelOlmayan > 0)
            }, new AracAlaniKomutu("Hacim Yüzeylerini Güncelle", delegate
            {
                HacimYuzeyleriniEsitle(true);
            }, cizimPaneli1.HacimHesaplari.Count > 0)
            {
                // The volume update item is enabled whenever volume calculations exist. It is only
                // drawn bold when some volume surface is out of date.
                Kalin = (guncelOlmayanHacim > 0)
            } }
        }, () => nesneler.OfType<YuzeyNesnesi>(), new AracAlaniSutunu[7]
        {
            Sutun("Ad", 100, (YuzeyNesnesi y) => y.Ad, false),
            Sutun("Stil", 110, (YuzeyNesnesi y) => y.StilAdi, false),
            Sutun("Durum", 70, (YuzeyNesnesi y) => (KoridorYuzeyiDurumu(y) != null || HacimYuzeyiDurumu(y) != null) ? "⚠ Güncel değil" : ((y.KoridorKaynagi != null || y.HacimKaynagi != null) ? "Güncel" : ""), false),
            Sutun("Nokta", 60, (YuzeyNesnesi y) => y.NoktaSayisi.ToString(), true),
            Sutun("Üçgen", 60, (YuzeyNesnesi y) => y.UcgenSayisi.ToString(), true),
            Sutun("En Düşük Kot", 80, (YuzeyNesnesi y) => Sayi(y.EnDusukKot, "0.000"), true),
            Sutun("En Yüksek Kot", 80, (YuzeyNesnesi y) => Sayi(y.EnYuksekKot, "0.000"), true)
        }));
        for (int i = 0; i < yuzeyler.Count; i++)
        {
            // Each surface gets its own child node together with its index in the snapshot list.
            yuzeylerKok.Ekle(YuzeyDugumu(yuzeyler[i], i));
        }
        // Alignments node, with `Acik` set to true unconditionally. Its menu gives drawing and
        // section commands, and its columns show chainage via `GuzergahNesnesi.KmMetni` with 3 as
        // the second argument.
        AracAlaniDugumu guzergahlarKok = cizim.Ekle(NesneListesi(new AracAlaniDugumu(Adetli("Güzergahlar", guzergahlar.Count), KomutSimgesi("Güzergah"))
        {
            Anahtar = "guzergahlar",
            Acik = true,
            Menu = () => new AracAlaniKomutu[5] { new AracAlaniKomutu("Yeni Güzergah Çiz...", YeniGuzergahCiz, true)
            {
                Kalin = true
            }, new AracAlaniKomutu("Xml Dosyasından Güzergah Çiz...", delegate
            {
                guzergahXmlCizMenuItem_Click(this, EventArgs.Empty);
            }, true), AracAlaniKomutu.Ayrac, new AracAlaniKomutu("Enkesit Oluştur...", EnkesitOlustur, true), new AracAlaniKomutu("Kesit Editörü...", delegate
            {
                kesitEditoruMenuItem_Click(this, EventArgs.Empty);
            }, true) }
        }, () => nesneler.OfType<GuzergahNesnesi>(), new AracAlaniSutunu[5]
        {
            Sutun("Ad", 100, (GuzergahNesnesi g) => g.Ad, false),
            Sutun("Başlangıç Km", 80, (GuzergahNesnesi g) => GuzergahNesnesi.KmMetni(g.BaslangicKm, 3), true),
            Sutun("Bitiş Km", 80, (GuzergahNesnesi g) => GuzergahNesnesi.KmMetni(g.BitisKm, 3), true),
            Sutun("Uzunluk", 80, (GuzergahNesnesi g) => Sayi(g.ToplamUzunluk, "0.000"), true),
            Sutun("Parça", 50, (GuzergahNesnesi g) => g.ParcaSayisi.ToString(), true)
        }));
        for (int i = 0; i < guzergahlar.Count; i++)
        {
            // One child per alignment, passed with its snapshot index.
            guzergahlarKok.Ekle(GuzergahDugumu(guzergahlar[i], i));
        }
        List<KoridorNesnesi> koridorlar = nesneler.OfType<KoridorNesnesi>().ToList();
        // `Acik` is true only when at least one corridor exists. Double-clicking the node runs the
        // same `KoridorOlustur` used by the bold menu item.
        AracAlaniDugumu koridorlarKok = cizim.Ekle(NesneListesi(new AracAlaniDugumu(Adetli("Koridorlar", koridorlar.Count), KlasorSimgesi)
        {
            Anahtar = "koridorlar",
            Acik = (koridorlar.Count > 0),
            CiftTik = KoridorOlustur,
            Aciklama = "Güzergah + düşey + tip kesitten oluşan 3B yol modeli. Yeni koridor için çift tıklayın.",
            Menu = () => new AracAlaniKomutu[4] { new AracAlaniKomutu("Koridor Oluştur...", KoridorOlustur, true)
            {
                Kalin = true
            }, AracAlaniKomutu.Ayrac, new AracAlaniKomutu("Platform Tanımları...", delegate
            {
                using PlatformTanimlariForm platformTanimlariForm = new PlatformTanimlariForm(null, "Platform Tanımları Editörü");
                // Each definitions dialog is modal and is disposed by its `using` declaration when
                // the delegate returns.
                platformTanimlariForm.ShowDialog(this);
            }, true), new AracAlaniKomutu("Şev Tanımları...", delegate
            {
                using SevTanimlariForm sevTanimlariForm = new SevTanimlariForm(null, null, "Şev Tanımları Editörü");
                sevTanimlariForm.ShowDialog(this);
            }, true) }
        }, () => nesneler.OfType<KoridorNesnesi>(), new AracAlaniSutunu[6]
        {
            Sutun("Ad", 100, (KoridorNesnesi k) => k.Ad, false),
            Sutun("Güzergah", 90, (KoridorNesnesi k) => k.GuzergahAdi, false),
            Sutun("Kesit", 45, (KoridorNesnesi k) => k.KesitSayisi.ToString(), true),
            Sutun("Kazı (m³)", 75, (KoridorNesnesi k) => Sayi(k.ToplamKazi, "0"), true),
            Sutun("Dolgu (m³)", 75, (KoridorNesnesi k) => Sayi(k.ToplamDolgu, "0"), true),
            Sutun("Arazi", 80, (KoridorNesnesi k) => k.AraziYuzeyi, false)
        }));
        for (int i = 0; i < koridorlar.Count; i++)
        {
            koridorlarKok.Ekle(KoridorDugumu(koridorlar[i], i));
        }
        List<FeatureLineNesnesi> featureLinalar = nesneler.OfType<FeatureLineNesnesi>().ToList();
        // Double-click and the first menu item start the same feature-line drawing command.
        AracAlaniDugumu featureLinesKok = cizim.Ekle(NesneListesi(new AracAlaniDugumu(Adetli("Feature Lines", featureLinalar.Count), KomutSimgesi("Çoklu Doğru"))
        {
            Anahtar = "featurelines",
            Aciklama = "Kotlu 3B hatlar. Yeni feature line için çift tıklayın.",
            CiftTik = delegate
            {
                KomutBaslat(DuzenKomutu.FeatureLineCiz);
            },
            Menu = () => new AracAlaniKomutu[4] { new AracAlaniKomutu("Feature Line Oluştur", delegate
            {
                KomutBaslat(DuzenKomutu.FeatureLineCiz);
            }, true)
            {
                Kalin = true
            }, new AracAlaniKomutu("Objelerden Oluştur", delegate
            {
                KomutBaslat(DuzenKomutu.FeatureLineObjeden);
            }, true), new AracAlaniKomutu("Güzergahtan Oluştur...", GuzergahtanFeatureLine, true), new AracAlaniKomutu("Koridordan Oluştur...", KoridordanFeatureLineBaslat, true) }
        }, () => nesneler.OfType<FeatureLineNesnesi>(), new AracAlaniSutunu[6]
        {
            Sutun("Ad", 100, (FeatureLineNesnesi f) => f.Ad, false),
            Sutun("Nokta", 45, (FeatureLineNesnesi f) => f.KoseSayisi.ToString(), true),
            Sutun("Uzunluk", 70, (FeatureLineNesnesi f) => Sayi(f.Uzunluk, "0.000"), true),
            Sutun("Başlangıç Kotu", 85, (FeatureLineNesnesi f) => Sayi(f.BaslangicKotu, "0.000"), true),
            Sutun("Bitiş Kotu", 75, (FeatureLineNesnesi f) => Sayi(f.BitisKotu, "0.000"), true),
            Sutun("Tabaka", 80, (FeatureLineNesnesi f) => f.TabakaAdi, false)
        }));
        // Row double-click passes the first feature line among the clicked rows. `FirstOrDefault`
        // yields null when none of them is a feature line.
        featureLinesKok.SatirCiftTik = delegate(IList<object> satirlar)
        {
            YukseklikEditorunuAc(satirlar.OfType<FeatureLineNesnesi>().FirstOrDefault());
        };
        featureLinesKok.SatirMenusu = delegate(IList<object> satirlar)
        {
            // The selection is filtered once, and both the enablement flags and the command
            // delegates use this list.
            List<FeatureLineNesnesi> secili = satirlar.OfType<FeatureLineNesnesi>().ToList();
            // The two editor commands are enabled only when exactly one feature line is selected.
            // The general object commands from `NesneKomutlari` are appended after the separator.
            return new AracAlaniKomutu[3]
            {
                new AracAlaniKomutu("Yükseklik Editörü...", delegate
                {
                    YukseklikEditorunuAc(secili.FirstOrDefault());
                }, secili.Count == 1)
                {
                    Kalin = true
                },
                new AracAlaniKomutu("Hızlı Profil Oluştur", delegate
                {
                    HizliProfilYerlestir(secili.FirstOrDefault());
                }, secili.Count == 1),
                AracAlaniKomutu.Ayrac
            }.Concat(NesneKomutlari(secili.Cast<CizimNesnesi>().ToList()));
        };
        // Blocks node with columns but no menu; its label count comes from the snapshot taken at
        // the start.
        cizim.Ekle(NesneListesi(new AracAlaniDugumu(Adetli("Bloklar", bloklar.Count), KlasorSimgesi)
        {
            Anahtar = "bloklar"
        }, () => nesneler.OfType<BlokNesnesi>(), new AracAlaniSutunu[5]
        {
            Sutun("Ad", 100, (BlokNesnesi b) => b.Ad, false),
            Sutun("Obje", 50, (BlokNesnesi b) => b.ObjeSayisi.ToString(), true),
            Sutun("X", 90, (BlokNesnesi b) => Sayi(b.KonumX, "0.000"), true),
            Sutun("Y", 90, (BlokNesnesi b) => Sayi(b.KonumY, "0.000"), true),
            Sutun("Tabaka", 80, (BlokNesnesi b) => b.TabakaAdi, false)
        }));
        // Objects rejected by `UstDuzeyNesneMi` form the "other" category. The count and the
        // source lambda use the same predicate, so the label and the listed rows agree.
        List<CizimNesnesi> digerleri = nesneler.Where((CizimNesnesi n) => !UstDuzeyNesneMi(n)).ToList();
        AracAlaniDugumu digerKok = cizim.Ekle(NesneListesi(new AracAlaniDugumu(Adetli("Diğer Objeler", digerleri.Count), KlasorSimgesi)
        {
            Anahtar = "diger"
        }, () => nesneler.Where((CizimNesnesi n) => !UstDuzeyNesneMi(n)), new AracAlaniSutunu[2]
        {
            Sutun("Tip", 100, (CizimNesnesi n) => n.Tip, false),
            Sutun("Tabaka", 120, (CizimNesnesi n) => n.TabakaAdi, false)
        }));
        // Leftover objects are grouped by `Tip` and ordered case-insensitively by the current
        // culture. Each type gets a child node whose icon comes from `KomutSimgesi` with the type
        // name.
        foreach (var grup2 in digerleri
            .GroupBy(n => n.Tip)
            .OrderBy(g => g.Key, StringComparer.CurrentCultureIgnoreCase))
        {
            string tip = grup2.Key;
            digerKok.Ekle(NesneListesi(new AracAlaniDugumu(Adetli(tip, grup2.Count()), KomutSimgesi(tip))
            {
                Anahtar = "tip:" + tip
            }, () => from n in nesneler
                where n.Tip == tip && !UstDuzeyNesneMi(n)
                select n, new AracAlaniSutunu[2]
            {
                Sutun("Tip", 100, (CizimNesnesi n) => n.Tip, false),
                Sutun("Tabaka", 120, (CizimNesnesi n) => n.TabakaAdi, false)
            }));
        }
        // These entries carry only a label, an icon and an optional description; the last four
        // pass null for the description.
        cizim.Yakinda("Parseller (Sites)", KlasorSimgesi, "Parsel ve alan objeleri.");
        cizim.Yakinda("Kavşaklar", KlasorSimgesi, null);
        cizim.Yakinda("Tip Kesitler (Assemblies)", KomutSimgesi("Kesit"), null);
        cizim.Yakinda("Boru Ağları", KlasorSimgesi, null);
        cizim.Yakinda("Görünüm Çerçeve Grupları", KlasorSimgesi, null);
    }
}
