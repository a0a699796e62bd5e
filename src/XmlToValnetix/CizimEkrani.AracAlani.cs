/*
 * Builds the tool-area tree for this form and a text signature of the drawing state that the tree
 * is based on. AracAlaniImzasi joins document names, dirty flags, per-object summaries, type
 * counts, point codes, layers, styles, project scale, the coordinate label and the template
 * version, so any change to one of these changes the string. GezginDugumleri yields the "Açık
 * Çizimler" and "Veri Kısayolları" roots, and NesneListesi attaches columns and row commands to
 * category nodes. Every row command goes through AracAlaniSec, which ends the running command
 * before it changes the selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using XmlToValnetix.Arayuz;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    public partial class CizimEkrani : Form
    {
        /// <summary>
        /// Builds the signature as one string of sections that start with a marker such as "|g",
        /// "|y" or "|t", so two states can be compared with a plain string comparison.
        /// </summary>
        private string AracAlaniImzasi()
        {
            StringBuilder imza = new StringBuilder();
            foreach (CizimBelgesi belge in _belgeler)
            {
                // A leading "*" marks the active document and a trailing "+" marks unsaved
                // changes, so an active, edited "Plan" gives "*Plan+;".
                imza.Append(belge == _aktifBelge ? "*" : "").Append(belge.Ad)
                    .Append(belge.Degisti ? "+" : "").Append(';');
            }
            imza.Append('|').Append(cizimPaneli1.Nesneler.Count);
            Dictionary<string, int> turAdetleri = new Dictionary<string, int>();
            HashSet<string> kodlar = new HashSet<string>();
            foreach (CizimNesnesi nesne in cizimPaneli1.Nesneler)
            {
                // TryGetValue leaves adet at 0 for a type not seen yet, so the first object of a
                // type stores 1.
                turAdetleri.TryGetValue(nesne.Tip, out int adet);
                turAdetleri[nesne.Tip] = adet + 1;
                if (nesne is NoktaNesnesi nokta)
                {
                    // A null code is stored as "", so a point without a code still adds an entry,
                    // and the set keeps each distinct code only once.
                    kodlar.Add(nokta.Kod ?? "");
                    // A point adds nothing more, so moving a point or adding another point with an
                    // existing code only shows up in the type count.
                    continue;
                }
                if (nesne is GuzergahNesnesi guzergah)
                {
                    // The superelevation type is appended as an integer directly after the row
                    // count, with no separator between them.
                    imza.Append("|g").Append(guzergah.Ad)
                        .Append(',').Append(guzergah.ParcaSayisi)
                        .Append(',').Append(guzergah.Dusey.Count)
                        .Append(',').Append(guzergah.Dever.Satirlar.Count)
                        .Append((int)guzergah.Dever.Tur)
                        .Append(',').Append(guzergah.TipKesit.Platformlar.Count);
                    // A profile's version is included, so editing a profile changes the signature
                    // even when its point count stays the same.
                    foreach (YuzeyBoykesiti bk in guzergah.Boykesitler)
                    {
                        imza.Append("|p").Append(bk.Ad).Append(',')
                            .Append(bk.Noktalar.Count).Append(',').Append(bk.Surum);
                    }
                    continue;
                }
                if (nesne is YuzeyNesnesi yuzey)
                {
                    // "#" marks a locked surface, and "!" appears when KoridorYuzeyiDurumu returns
                    // a non-null value.
                    imza.Append("|y").Append(yuzey.Ad).Append(',').Append(yuzey.Surum).Append(',')
                        .Append(yuzey.StilAdi).Append(yuzey.Kilitli ? "#" : "")
                        .Append(KoridorYuzeyiDurumu(yuzey) == null ? "" : "!");
                    // Only surfaces with a definition add the item count and a "!" when
                    // GuncelDegil reports something for this surface.
                    if (yuzey.Tanim != null)
                    {
                        imza.Append(",t").Append(yuzey.Tanim.Ogeler.Count)
                            .Append(YuzeyTanimHesap.GuncelDegil(yuzey, cizimPaneli1.Nesneler) == null ? "" : "!");
                    }
                    imza.Append(",d").Append(yuzey.Duzenlemeler.Count);
                    continue;
                }
                // Objects that match none of these types appear only through their type count.
                if (nesne is BlokNesnesi blok) imza.Append("|b").Append(blok.Ad);
                else if (nesne is BoykesitGorunumNesnesi kesit) imza.Append("|v").Append(kesit.Ad).Append(',').Append(kesit.SablonAdi);
                else if (nesne is KoridorNesnesi koridor) imza.Append("|c").Append(koridor.Ad).Append(',').Append(koridor.Surum);
                else if (nesne is FeatureLineNesnesi cizgi) imza.Append("|f").Append(cizgi.Ad);
            }
            // turAdetleri bir sözlüktür: numaralandırma sırası garanti değildir. İmza kararlı
            // olsun diye tür ve kod adına göre sıralanarak numaralandırılır.
            foreach (KeyValuePair<string, int> tur in turAdetleri.OrderBy(t => t.Key))
            {
                imza.Append("|t").Append(tur.Key).Append('=').Append(tur.Value);
            }
            foreach (string kod in kodlar.OrderBy(k => k))
            {
                imza.Append("|k").Append(kod);
            }
            // Layers keep the panel's order, and visibility and lock are written as digits, so a
            // visible, unlocked "Ana" gives "|lAna10".
            foreach (Tabaka tabaka in cizimPaneli1.Tabakalar)
            {
                imza.Append("|l").Append(tabaka.Ad)
                    .Append(tabaka.Gorunur ? 1 : 0).Append(tabaka.Kilitli ? 1 : 0);
            }
            foreach (OlcuStili stil in cizimPaneli1.OlcuStilleri)
            {
                imza.Append("|s").Append(stil.Ad);
            }
            foreach (YuzeyStili stil in cizimPaneli1.YuzeyStilleri)
            {
                imza.Append("|ys").Append(stil.Ad).Append(',').Append(stil.Surum);
            }
            foreach (CizimStili stil in cizimPaneli1.Stiller)
            {
                imza.Append("|cs").Append(stil.GetType().Name).Append(':')
                    .Append(stil.Ad).Append(',').Append(stil.Surum);
            }
            // The scale is formatted with Inv, so the signature does not depend on the current
            // culture.
            imza.Append('|').Append(CizimAyarlari.ProjeOlcegi.ToString(Inv))
                .Append('|').Append(koordinatSistemiLabel.Text);
            imza.Append("|sablon").Append(ProfilSablonlari.Surum);
            return imza.ToString();
        }

        /// <summary>
        /// Uses the panel glyph for the code and falls back to the 16-pixel ribbon icon named by
        /// yedek when Simge returns null.
        /// </summary>
        private static Bitmap Glif(char kod, string yedek)
        {
            return PanelKomutMenusu.Simge(kod) ?? RibbonSimgeleri.Al(yedek, 16);
        }

        private static Bitmap KlasorSimgesi => AracAlaniSimgeleri.Klasor;
        private static Bitmap CizimSimgesi => AracAlaniSimgeleri.Cizim;
        private static Bitmap AyarSimgesi => Glif('\uE713', "Ayar");

        /// <summary>Araç alanı metin menüsü veya çizim paneli kısayol menüsündeki komut simgesi.</summary>
        private static Bitmap KomutSimgesi(string metin)
        {
            return RibbonSimgeleri.Al(metin, 16);
        }

        /// <summary>
        /// NaN gives "", either infinity gives "∞", and other values use bicim, so 12.34567 gives
        /// "12.346".
        /// </summary>
        private static string Sayi(double deger, string bicim = "0.000")
        {
            return double.IsNaN(deger) ? "" : (double.IsInfinity(deger) ? "∞" : deger.ToString(bicim, Inv));
        }

        /// <summary>
        /// For example, Adetli("Yüzeyler", 3) gives "Yüzeyler (3)".
        /// </summary>
        private static string Adetli(string metin, int adet) => metin + " (" + adet + ")";

        /// <summary>Nesneleri seçer (isteğe bağlı olarak onlara yakınlaşır).</summary>
        private void AracAlaniSec(IEnumerable<CizimNesnesi> nesneler, bool yakinlas, bool secimeEkle = false)
        {
            // The set removes duplicates and gives SecimiUygula a fast Contains test as its
            // filter.
            HashSet<CizimNesnesi> secilecek = new HashSet<CizimNesnesi>(nesneler);
            // The running command is ended before the selection is replaced.
            KomutuBitir();
            // secimeEkle adds the objects to the current selection, otherwise they replace it.
            SecimiUygula(secilecek.Contains, secimeEkle ? SecimBirlesimi.Ekle : SecimBirlesimi.Yeni);
            // Zooms only when at least one object was given, using a margin of 20.
            if (yakinlas && secilecek.Count > 0)
            {
                cizimPaneli1.Yakinlastir(secilecek, 20d);
            }
            cizimPaneli1.Invalidate();
        }

        /// <summary>Verilen koordinatlara çizimde yakınlaşır.</summary>
        private void KonumlaraYakinlas(IEnumerable<double[]> konumlar)
        {
            // Each coordinate pair is wrapped in a temporary point object so that the object-based
            // zoom can be reused, and every array needs at least two elements.
            cizimPaneli1.Yakinlastir(konumlar
                .Select(k => (CizimNesnesi)new NoktaNesnesi { X = k[0], Y = k[1] })
                .ToList(), 20d);
            cizimPaneli1.Invalidate();
        }

        /// <summary>Bir ya da birden çok nesne için aynı bağlam komutları.</summary>
        private IEnumerable<AracAlaniKomutu> NesneKomutlari(IList<CizimNesnesi> nesneler)
        {
            // The first command is drawn in bold.
            yield return new AracAlaniKomutu("Seç ve Yakınlaş", () => AracAlaniSec(nesneler, true)) { Kalin = true };
            yield return new AracAlaniKomutu("Seç", () => AracAlaniSec(nesneler, false));
            yield return new AracAlaniKomutu("Seçime Ekle", () => AracAlaniSec(nesneler, false, true));
            yield return new AracAlaniKomutu("Yakınlaş", () =>
            {
                cizimPaneli1.Yakinlastir(nesneler, 20d);
                cizimPaneli1.Invalidate();
            });
            yield return AracAlaniKomutu.Ayrac;
            yield return new AracAlaniKomutu("Özellikler", () =>
            {
                AracAlaniSec(nesneler, false);
                OzellikleriGoster();
            });
            yield return AracAlaniKomutu.Ayrac;
            // The label shows the count only for more than one object, and the command is disabled
            // for an empty list.
            yield return new AracAlaniKomutu(nesneler.Count > 1 ? "Sil (" + nesneler.Count + ")" : "Sil", () =>
            {
                // Any answer other than Yes leaves the drawing unchanged.
                if (MessageBox.Show(this, nesneler.Count + " obje silinsin mi?", "Araç Alanı",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }
                // Deletion acts on the current selection, so the objects are selected first, and
                // the change is then recorded with DegisiklikKaydet.
                AracAlaniSec(nesneler, false);
                cizimPaneli1.SeciliNesneleriSil();
                cizimPaneli1.DegisiklikKaydet();
            }, nesneler.Count > 0);
        }

        /// <summary>Nesne listesini sütunları ve satır komutlarıyla araç alanı düğümüne bağlar.</summary>
        private AracAlaniDugumu NesneListesi<T>(AracAlaniDugumu dugum,
            Func<IEnumerable<T>> kaynak, params AracAlaniSutunu[] sutunlar)
            where T : CizimNesnesi
        {
            dugum.Sutunlar = sutunlar.ToList();
            // The source is queried again each time the rows are requested, so the list follows
            // the current drawing.
            dugum.Satirlar = () => kaynak().ToList();
            // A double click selects the clicked rows and zooms to them.
            dugum.SatirCiftTik = satirlar => AracAlaniSec(satirlar.OfType<CizimNesnesi>(), true);
            dugum.SatirMenusu = satirlar => NesneKomutlari(satirlar.OfType<CizimNesnesi>().ToList());
            return dugum;
        }

        private static AracAlaniSutunu Sutun<T>(string baslik, int genislik,
            Func<T, string> deger, bool sagaYasli = false)
        {
            // Rows that are not of type T show an empty cell.
            return new AracAlaniSutunu(baslik, genislik,
                o => o is T t ? deger(t) : "", sagaYasli);
        }

        /// <summary>Panel menü öğesinin aynı komutunu araç cetveline taşır.</summary>
        private AracAlaniKomutu MenuKomutu(string metin, ToolStripMenuItem oge)
        {
            // A null menu item gives a disabled command with no action, and Enabled is copied when
            // the command is created and is not tracked afterwards.
            return new AracAlaniKomutu(metin, oge == null ? null : (Action)oge.PerformClick,
                oge != null && oge.Enabled);
        }

        /// <summary>
        /// Civil 3D'nin Proje sekmesindeki Araç Alanı'nın karşılığı.
        /// </summary>
        private IEnumerable<AracAlaniDugumu> GezginDugumleri()
        {
            AracAlaniDugumu dosyalar = new AracAlaniDugumu("Açık Çizimler", KlasorSimgesi)
            {
                Anahtar = "acik", Acik = true
            };
            foreach (CizimBelgesi belge in _belgeler)
            {
                // Inactive documents become nodes that switch to that document on a double click
                // or from their menu.
                if (!ReferenceEquals(belge, _aktifBelge))
                {
                    CizimBelgesi hedef = belge;
                    dosyalar.Ekle(new AracAlaniDugumu(belge.Ad, CizimSimgesi)
                    {
                        Anahtar = "belge:" + belge.Ad, Aciklama = "Çizime geçmek için çift tıklayın.",
                        CiftTik = () => BelgeyeGec(hedef),
                        Menu = () => new[] { new AracAlaniKomutu("Çizime Geç", () => BelgeyeGec(hedef)) { Kalin = true } }
                    });
                    continue;
                }
                // The active document is shown in bold, with " *" added when it has unsaved
                // changes, and its tooltip is the file path or a note that it has not been saved.
                AracAlaniDugumu aktifDugum = dosyalar.Ekle(new AracAlaniDugumu(
                belge.Ad + (belge.Degisti ? " *" : ""), CizimSimgesi)
            {
                Anahtar = "aktif", Kalin = true, Acik = true,
                Aciklama = belge.DosyaYolu ?? "Aktif çizim (kaydedilmedi)",
                Menu = () => new[]
                {
                    new AracAlaniKomutu("Tümünü Göster", () => { cizimPaneli1.TumObjeleriGoster(); cizimPaneli1.Invalidate(); }),
                    new AracAlaniKomutu("Kaydet", () => AktifBelgeyiKaydet(false)),
                    new AracAlaniKomutu("Farklı Kaydet...", () => AktifBelgeyiKaydet(true)),
                    new AracAlaniKomutu("Kapat", () => BelgeyiKapat(_aktifBelge))
                }
            });
                // The active drawing's categories are added under its node.
                AktifCizimKategorileri(aktifDugum);
            }
            // The method is an iterator, so the nodes are built only when the caller enumerates
            // it.
            yield return dosyalar;

            // Hazir is false, and the three children are placeholders created with Yakinda.
            AracAlaniDugumu kisayol = new AracAlaniDugumu("Veri Kısayolları", KlasorSimgesi)
            {
                Anahtar = "kisayol", Hazir = false,
                Aciklama = "Başka çizimlerdeki yüzey ve güzergahlara bağlantı (Data Shortcuts)."
            };
            kisayol.Yakinda("Yüzeyler", null);
            kisayol.Yakinda("Güzergahlar", null);
            kisayol.Yakinda("Boru Ağları", null);
            yield return kisayol;
        }
    }
}
