/*
 * Builds tool-area tree nodes for points and surfaces. NoktaListesi fills a given node with point
 * columns and a row menu. YuzeyDugumu builds a whole surface node: it picks the surface's update
 * commands from its corridor, volume or definition source and adds point and triangle child nodes
 * under Tanım. Both reuse NesneKomutlari for the shared object commands. Menus, row lists and
 * double-click actions are delegates, so they read the surface and drawing state when invoked, not
 * when the node is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Arayuz;
using XmlToValnetix.Cizim;
namespace XmlToValnetix
{
    public partial class CizimEkrani : Form
    {
        /// <summary>Nokta kataloğu düğümü — No/X/Y/Z/Kod/Pafta/Tabaka sütunları ve seçili satırlar için komut menüsü.</summary>
        private AracAlaniDugumu NoktaListesi(AracAlaniDugumu dugum, System.Func<IEnumerable<NoktaNesnesi>> kaynak)
        {
            // Coordinates are shown with three decimals through Sayi, while the name, code, sheet
            // and layer columns show the raw strings.
            NesneListesi<NoktaNesnesi>(dugum, kaynak, new AracAlaniSutunu[] { Sutun<NoktaNesnesi>("No", 70, n => n.NoktaAdi, false), Sutun<NoktaNesnesi>("X", 95, n => Sayi(n.X, "0.000"), true), Sutun<NoktaNesnesi>("Y", 95, n => Sayi(n.Y, "0.000"), true), Sutun<NoktaNesnesi>("Z", 70, n => Sayi(n.Z, "0.000"), true), Sutun<NoktaNesnesi>("Kod", 60, n => n.Kod, false), Sutun<NoktaNesnesi>("Pafta", 60, n => n.Pafta, false), Sutun<NoktaNesnesi>("Tabaka", 80, n => n.TabakaAdi, false) });
            dugum.SatirMenusu = satirlar =>
            {
                // Non-point rows are dropped, and the list is built once so the editor command and
                // the object commands act on the same points.
                var secili = satirlar.OfType<NoktaNesnesi>().ToList();
                return (new[]
                {
                    new AracAlaniKomutu("Nokta Editöründe Aç...", () => NoktaEditorunuAc(secili), true),
                    AracAlaniKomutu.Ayrac
                }).Concat(NesneKomutlari(secili.Cast<CizimNesnesi>().ToList()));
            };
            return dugum;
        }

        /// <summary>Yüzey ağacı düğümü — kaynağına göre güncelleme/yeniden oluşturma komutları; tanım altında noktalar
        /// ve üçgenler.</summary>
        private AracAlaniDugumu YuzeyDugumu(YuzeyNesnesi yuzey, int sira)
        {
            // Single-item list shared by the double-click, object-command and explode actions.
            List<CizimNesnesi> tek = new List<CizimNesnesi> { yuzey };
            // A blank name falls back to a one-based label, so sira 0 gives "Yüzey 1".
            string baslik = !string.IsNullOrWhiteSpace(yuzey.Ad) ? yuzey.Ad : "Yüzey " + (sira + 1);
            // The first non-null status wins: corridor first, then volume, then an out-of-date
            // definition. Any warning also makes the update command bold.
            string uyari = KoridorYuzeyiDurumu(yuzey) ?? HacimYuzeyiDurumu(yuzey)
                ?? YuzeyTanimHesap.GuncelDegil(yuzey, cizimPaneli1.Nesneler);
            KoridorYuzeyKaynagi kaynak = yuzey.KoridorKaynagi;
            HacimYuzeyKaynagi hacim = yuzey.HacimKaynagi;
            // A corridor source takes precedence over a volume source, which comes before a stored
            // definition, and a surface with none of these gets no update commands. The corridor
            // Güncelle is enabled only while its corridor is still among the drawing's objects,
            // and the volume one only while its calculation is still in HacimHesaplari.
            AracAlaniKomutu[] guncelle = kaynak != null
                ? new[]
                  {
                      new AracAlaniKomutu("Güncelle", () => KoridorYuzeyiniGuncelle(yuzey),
                          kaynak.Koridor != null && cizimPaneli1.Nesneler.Contains(kaynak.Koridor)) { Kalin = uyari != null },
                      AracAlaniKomutu.Ayrac
                  }
                : (hacim != null
                    ? new[]
                    {
                        new AracAlaniKomutu("Güncelle", () => HacimYuzeyiniGuncelle(yuzey),
                            hacim.Hesap != null && cizimPaneli1.HacimHesaplari.Contains(hacim.Hesap)) { Kalin = uyari != null },
                        new AracAlaniKomutu("Hacim Paneli...", HacimPaneliniAc, true),
                        AracAlaniKomutu.Ayrac
                    }
                    : (yuzey.Tanim != null
                        ? new[] { new AracAlaniKomutu("Yeniden Oluştur", () => YuzeyiYenidenOlustur(yuzey), true) { Kalin = uyari != null }, AracAlaniKomutu.Ayrac }
                        : new AracAlaniKomutu[0]));

            // The key combines the index and the name, so two surfaces with the same name stay
            // distinct. Parçalara Ayır selects the surface with false instead of the
            // double-click's true, then starts the explode command.
            AracAlaniDugumu dugum = new AracAlaniDugumu(baslik, KomutSimgesi("Yüzey"))
            {
                Anahtar = "yuzey:" + sira + ":" + yuzey.Ad, Nesne = yuzey, Uyari = uyari,
                Aciklama = yuzey.NoktaSayisi + " nokta, " + yuzey.UcgenSayisi + " üçgen\nStil: " + yuzey.StilAdi
                    + (yuzey.Kilitli ? " (kilitli)" : "")
                    + (kaynak != null ? "\nKaynak koridor: " + kaynak.KoridorAdi : "")
                    + (hacim?.Hesap != null ? "\nHacim yüzeyi: " + hacim.Hesap.Ad : ""),
                CiftTik = () => AracAlaniSec(tek, true),
                Menu = () => guncelle.Concat(NesneKomutlari(tek))
                    .Concat(new[] { new AracAlaniKomutu("Parçalara Ayır", () => { AracAlaniSec(tek, false); KomutBaslat(DuzenKomutu.Patlat); }) })
            };
            AracAlaniDugumu tanim = dugum.Ekle(new AracAlaniDugumu("Tanım", KlasorSimgesi) { Anahtar = "tanim", Acik = true });
            // Rows are point indices, and indices whose Nolar entry is null are skipped. The No
            // column shows the index plus one, so index 4 appears as "5.".
            AracAlaniDugumu noktalar = tanim.Ekle(new AracAlaniDugumu(Adetli("Noktalar", yuzey.NoktaSayisi), KomutSimgesi("Nokta"))
            {
                Anahtar = "noktalar",
                Sutunlar = new List<AracAlaniSutunu> { Sutun<int>("No", 70, s => (s + 1) + ".", false), Sutun<int>("X", 95, s => Sayi(yuzey.X[s], "0.000"), true),
                             Sutun<int>("Y", 95, s => Sayi(yuzey.Y[s], "0.000"), true), Sutun<int>("Z", 70, s => Sayi(yuzey.Z[s], "0.000"), true) },
                Satirlar = () => Enumerable.Range(0, yuzey.X.Count).Where(i => yuzey.Nolar[i] != null).ToList()
            });
            // Zooms to the X/Y pairs of the selected indices; Z is not passed.
            noktalar.SatirCiftTik = satirlar => KonumlaraYakinlas(satirlar.OfType<int>().Select(i => new[] { yuzey.X[i], yuzey.Y[i] }));
            // Opens the point edit tool for the whole surface, whichever rows are selected.
            noktalar.SatirMenusu = _ => new[] { new AracAlaniKomutu("Nokta Editöründe Aç...", () => YuzeyAraciniBaslat(yuzey, CizimAraci.YuzeyNoktaDuzelt), true) };
            // The triangle node only shows a count and a description, with no rows or menu.
            tanim.Ekle(new AracAlaniDugumu(Adetli("Üçgenler", yuzey.UcgenSayisi), KomutSimgesi("Üçgen"))
            {
                Anahtar = "ucgenler", Aciklama = "Yüzeyin üçgen ağı."
            });
            TanimDugumleriniEkle(tanim, yuzey);
            // Placeholder entry for volume calculations between two surfaces.
            dugum.Yakinda("Hacim Hesapları", null, "İki yüzey arasında kazı/dolgu.");
            return dugum;
        }
    }
}
