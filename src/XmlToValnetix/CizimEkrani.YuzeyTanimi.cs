/*
 * Builds terrain surfaces from ordered lists of definition items and wires those lists into the
 * tool-area tree. Selected drawing objects are filtered, turned into one item through a settings
 * dialog, and then either seed a new surface or are appended to a copy of an existing surface's
 * definition. Every rebuild runs through TanimdanOlustur (the computation under a wait cursor) and
 * then YuzeyTaniminiUygula, which swaps in the new data and stores the surface's Surum as the
 * definition's OlusturmaSurumu so later manual edits can be detected. Enable, disable and delete
 * also work on a copy, so the stored definition changes only when the rebuild succeeds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Arayuz;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    // Çizim ekranı: yüzeylerin çizim objelerinden ve yüzey tanımından
    // oluşturulması, Araç Alanı'ndaki Tanım düğümleri.
    public partial class CizimEkrani : Form
    {
        /// <summary>
        /// Entry point for adding drawing objects to a surface definition. The item type and the
        /// target surface come from the _tanimTuru and _tanimHedefi fields; a null target means a
        /// new surface is created from the objects.
        /// </summary>
        private void YuzeyTanimiObjelerdenEkle(List<CizimNesnesi> secili)
        {
            YuzeyVeriTuru tur = _tanimTuru;
            YuzeyNesnesi hedef = _tanimHedefi;
            string baslik = hedef != null ? YuzeyTanimOgesi.TurAdiAl(tur, SinirTuru.Dis) + " Ekle" : "Çizim Objelerinden Yüzey";
            // The cast to object makes this a reference comparison, so the target surface can
            // never be one of its own inputs.
            List<CizimNesnesi> uygun = secili.Where(n => TanimaUygun(n, tur) && (object)n != hedef).ToList();
            if (uygun.Count == 0)
            {
                MessageBox.Show(this, "Seçimde bu işleme uygun obje yok; " + TanimSecimIpucu(tur) + " seçin.", baslik, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Stops silently if the target surface is no longer in the panel's object list.
            if (hedef != null && !cizimPaneli1.Nesneler.Contains(hedef))
            {
                return;
            }
            YuzeyTanimOgesi oge;
            string ad = null;
            switch (tur)
            {
                case YuzeyVeriTuru.CizimObjeleri:
                {
                    CizimObjesiAyari ayari = hedef != null ? new CizimObjesiAyari() : (CizimObjesiAyari)new YeniYuzeyAyari { YuzeyAdi = YeniYuzeyAdi() };
                    if (!AyarSor(baslik, uygun.Count + " obje seçildi. Alınacak obje türlerini seçin; kotu 0 olan noktalar kotsuz (2B) sayılır.", ayari))
                    {
                        return;
                    }
                    oge = YuzeyTanimHesap.CizimObjelerindenOge(uygun, ayari);
                    // A null item means none of the chosen object types yielded an elevated point,
                    // so nothing is added.
                    if (oge == null)
                    {
                        MessageBox.Show(this, "Seçilen objelerde (seçilen türlerde) kotlu nokta bulunamadı.", baslik, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    oge.Aciklama = ayari.Aciklama ?? "";
                    ad = (ayari as YeniYuzeyAyari)?.YuzeyAdi;
                    break;
                }
                case YuzeyVeriTuru.Sinir:
                {
                    SinirAyari ayari = new SinirAyari();
                    if (!AyarSor(baslik, uygun.Count + " obje seçildi. Açık çoklu doğrular son köşeden ilk köşeye kapatılır.", ayari))
                    {
                        return;
                    }
                    // Lines with fewer than three vertices cannot enclose an area and are dropped;
                    // a two-vertex line is discarded here rather than closed into a degenerate
                    // boundary.
                    List<YuzeyHatti> hatlar = YuzeyTanimHesap.Hatlar(uygun).Where(h => h.Sayi >= 3).ToList();
                    if (hatlar.Count == 0)
                    {
                        MessageBox.Show(this, "Seçilen objelerde en az üç köşeli sınır bulunamadı.", baslik, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    // Each remaining line is marked closed, which is how an open polyline gets
                    // joined from its last vertex back to its first.
                    foreach (YuzeyHatti h in hatlar)
                    {
                        h.Kapali = true;
                    }
                    oge = new YuzeyTanimOgesi { Tur = tur, SinirTuru = ayari.Tur, KenarlardanKes = ayari.KenarlardanKes, Hatlar = hatlar, Aciklama = ayari.Aciklama ?? "" };
                    break;
                }
                case YuzeyVeriTuru.KirikHat:
                {
                    KirikHatAyari ayari = new KirikHatAyari();
                    if (!AyarSor(baslik, uygun.Count + " obje seçildi. Standart kırıklı hatta köşelerin kendi kotu kullanılır.", ayari))
                    {
                        return;
                    }
                    // Breaklines are neither filtered by vertex count nor closed; every line from
                    // the selection is kept as it is.
                    oge = new YuzeyTanimOgesi { Tur = tur, KirikHatTuru = ayari.Tur, AraNoktaMesafesi = ayari.AraNoktaMesafesi, AyiklamaMesafesi = ayari.AyiklamaMesafesi, Hatlar = YuzeyTanimHesap.Hatlar(uygun), Aciklama = ayari.Aciklama ?? "" };
                    break;
                }
                default:
                {
                    EsYukseklikAyari ayari = new EsYukseklikAyari();
                    if (!AyarSor(baslik, uygun.Count + " eğri seçildi. Eğrinin kotu köşelerinin Z'sidir (2B çoklu doğruda Kot özelliği).", ayari))
                    {
                        return;
                    }
                    List<YuzeyHatti> hatlar = YuzeyTanimHesap.Hatlar(uygun);
                    // Counts lines whose Z values are all within 1e-9 of zero and asks only when
                    // that count equals the total. Because All is true on an empty sequence, a
                    // line with no Z values counts as flat, and an empty line list also triggers
                    // the question since 0 equals 0.
                    if (hatlar.Count(h => h.Z.All(z => Math.Abs(z) < 1e-9)) == hatlar.Count
                        && MessageBox.Show(this, "Seçilen eğrilerin hepsinin kotu 0. Yine de eklensin mi?", baslik, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    {
                        return;
                    }
                    oge = new YuzeyTanimOgesi { Tur = tur, AraNoktaMesafesi = ayari.AraNoktaMesafesi, AyiklamaMesafesi = ayari.AyiklamaMesafesi, Hatlar = hatlar, Aciklama = ayari.Aciklama ?? "" };
                    break;
                }
            }
            // Builders that do not set a source get a summary of the input objects; two objects of
            // one Tip and one of another give "2 <tip>, 1 <tip>".
            if (string.IsNullOrEmpty(oge.Kaynak))
            {
                oge.Kaynak = ObjeOzeti(uygun);
            }
            // Stamped here so the Tarih column of the definition rows shows when the item was
            // added.
            oge.Tarih = DateTime.Now;
            if (hedef == null)
            {
                TanimdanYeniYuzey(ad, oge, baslik);
            }
            else
            {
                TanimaEkle(hedef, oge, baslik);
            }
        }

        private static string ObjeOzeti(IEnumerable<CizimNesnesi> nesneler)
        {
            // Groups keep the order in which each Tip first appears. Lowercasing uses the tr-TR
            // culture so that "I" becomes dotless "ı" and "İ" becomes "i".
            return string.Join(", ", nesneler.GroupBy(n => n.Tip).Select(g => g.Count() + " " + g.Key.ToLower(new CultureInfo("tr-TR"))));
        }

        // ---- Yüzeyler ----------------------------------------------------

        private string YeniYuzeyAdi()
        {
            // Existing surface names are compared case-insensitively, with null names counted as
            // empty. Numbering starts at the surface count plus one and steps up while taken: with
            // "Yüzey 1" and "Yüzey 3" the count is 2, so 3 is tried, found taken, and "Yüzey 4" is
            // returned.
            HashSet<string> adlar = new HashSet<string>(cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>().Select(y => y.Ad ?? ""), StringComparer.OrdinalIgnoreCase);
            int sayi = adlar.Count + 1;
            while (adlar.Contains("Yüzey " + sayi))
            {
                sayi++;
            }
            return "Yüzey " + sayi;
        }

        // ---- Yüzey tanımı işlemleri ----

        // Verilen öğeyle yeni bir tanım kurar, yüzeyi bu tanımdan oluşturup çizime ekler.
        private void TanimdanYeniYuzey(string ad, YuzeyTanimOgesi oge, string baslik)
        {
            YuzeyTanimi tanim = new YuzeyTanimi();
            // A null item is allowed and produces a definition with no items.
            if (oge != null)
            {
                tanim.Ogeler.Add(oge);
            }
            ad = string.IsNullOrWhiteSpace(ad) ? YeniYuzeyAdi() : ad.Trim();
            YuzeyTanimSonucu sonuc = TanimdanOlustur(tanim, ad, baslik);
            // A null result means the failure was already reported to the user, so nothing is
            // added.
            if (sonuc == null)
            {
                return;
            }
            YuzeyNesnesi yuzey = sonuc.Veri;
            yuzey.Aciklama = oge?.Aciklama ?? "";
            yuzey.Tanim = tanim;
            // Recording the creation version lets YuzeyTaniminiUygula later detect manual edits by
            // comparing it with Surum.
            tanim.OlusturmaSurumu = yuzey.Surum;
            // The colour cycles through YuzeyRenkleri by the number of surfaces present before
            // this one is added. With five colours and seven existing surfaces, index 7 % 5 = 2 is
            // used.
            yuzey.Renk = YuzeyRenkleri[cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>().Count() % YuzeyRenkleri.Length];
            cizimPaneli1.Nesneler.Add(yuzey);
            TanimSonrasi(yuzey);
            KomutIpucu("\"" + ad + "\" yüzeyi oluşturuldu: " + yuzey.NoktaSayisi.ToString("N0") + " nokta, " + yuzey.UcgenSayisi.ToString("N0") + " üçgen.");
            UyarilariGoster(sonuc, baslik);
        }

        // Verisiz, boş tanımlı bir yüzey oluşturur; veri Yüzey Tanımı
        // (Yüzey menüsü / Araç Alanı'ndaki Tanım düğümü) üzerinden eklenir.
        private void BosYuzeyOlustur()
        {
            // KomutuBitir is called before the dialog opens.
            KomutuBitir();
            BosYuzeyAyari ayari = new BosYuzeyAyari { YuzeyAdi = YeniYuzeyAdi() };
            if (!AyarSor("Boş Yüzey Oluştur", "Verisi olmayan yüzey oluşturulur. Veri, Yüzey > Yüzey Tanımı komutlarıyla ya da Araç Alanı > Yüzeyler > (yüzey) > Tanım'dan eklenir.", ayari))
            {
                return;
            }
            string ad = string.IsNullOrWhiteSpace(ayari.YuzeyAdi) ? YeniYuzeyAdi() : ayari.YuzeyAdi.Trim();
            // Created with empty data lists and an empty definition, so later items added through
            // the Tanım node rebuild it like any defined surface.
            YuzeyNesnesi yuzey = new YuzeyNesnesi(ad, new List<string>(), new List<double>(), new List<double>(), new List<double>(), new List<int>()) { Aciklama = ayari.Aciklama ?? "", Tanim = new YuzeyTanimi(), Renk = YuzeyRenkleri[cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>().Count() % YuzeyRenkleri.Length] };
            // Same creation-version bookkeeping as for surfaces built from a definition, so an
            // empty surface is not flagged as manually edited.
            yuzey.Tanim.OlusturmaSurumu = yuzey.Surum;
            cizimPaneli1.Nesneler.Add(yuzey);
            TanimSonrasi(yuzey);
            KomutIpucu("\"" + ad + "\" boş yüzeyi oluşturuldu. Araç Alanı'nda yüzeyin Tanım düğümünden veri ekleyin.");
        }

        private void TanimaEkle(YuzeyNesnesi yuzey, YuzeyTanimOgesi oge, string baslik)
        {
            // Adds to a copy or to a new definition; the surface's own Tanim is replaced only if
            // YuzeyTaniminiUygula succeeds, so a failed rebuild leaves it unchanged.
            YuzeyTanimi tanim = TanimiHazirla(yuzey);
            tanim.Ogeler.Add(oge);
            if (YuzeyTaniminiUygula(yuzey, tanim, baslik))
            {
                KomutIpucu(oge.TurAdi + " \"" + yuzey.Ad + "\" yüzeyine eklendi: " + yuzey.NoktaSayisi.ToString("N0") + " nokta, " + yuzey.UcgenSayisi.ToString("N0") + " üçgen.");
            }
        }

        // Tanımı olan yüzeyde tanımın kopyası döner; tanımı olmayan yüzeyde
        // yeni bir tanım kurulur ve yüzeyin mevcut verisi başlangıç verisi olur.
        private static YuzeyTanimi TanimiHazirla(YuzeyNesnesi yuzey)
        {
            if (yuzey.Tanim != null)
            {
                // Returning a copy keeps the stored definition untouched while the caller edits
                // the list.
                return yuzey.Tanim.Kopyala();
            }
            YuzeyTanimi tanim = new YuzeyTanimi();
            // The surface's current points become a starting-data item so they survive rebuilds
            // from the definition. A surface with zero points gets an empty definition.
            if (yuzey.NoktaSayisi > 0)
            {
                tanim.Ogeler.Add(YuzeyTanimHesap.BaslangicVerisi(yuzey));
            }
            return tanim;
        }

        private YuzeyTanimSonucu TanimdanOlustur(YuzeyTanimi tanim, string ad, string baslik)
        {
            // The previous cursor is restored in the catch block before the message box, so the
            // box is not shown under a wait cursor. The finally block restores it again on the
            // success path.
            Cursor onceki = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Exceptions from the computation become an error message and a null return, which
                // every caller treats as "stop".
                return YuzeyTanimHesap.Olustur(tanim, ad, cizimPaneli1.Nesneler);
            }
            catch (Exception ex)
            {
                Cursor.Current = onceki;
                MessageBox.Show(this, "Yüzey oluşturulamadı: " + ex.Message, baslik, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
            finally
            {
                Cursor.Current = onceki;
            }
        }

        // Verilen tanımdan yeniden üretip yüzeyin içindeki veriyi değiştirir.
        // Elle düzenlenmiş yüzeylerde (Surum ≠ OlusturmaSurumu) önce uyarır.
        private bool YuzeyTaniminiUygula(YuzeyNesnesi yuzey, YuzeyTanimi tanim, string baslik)
        {
            // Warns only when the surface already has a definition, its OlusturmaSurumu is
            // non-negative, and Surum has moved away from it. The check reads the surface's
            // current definition, not the incoming one. Declining returns false and leaves the
            // surface as it was.
            if (yuzey.Tanim != null && yuzey.Tanim.OlusturmaSurumu >= 0 && yuzey.Surum != yuzey.Tanim.OlusturmaSurumu
                && MessageBox.Show(this, "\"" + yuzey.Ad + "\" yüzeyi son oluşturmadan sonra elle düzenlendi ya da taşındı. Yüzey tanımından yeniden oluşturulunca bu değişiklikler kaybolur.\n\nDevam edilsin mi?", baslik, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return false;
            }
            YuzeyTanimSonucu sonuc = TanimdanOlustur(tanim, yuzey.Ad, baslik);
            if (sonuc == null)
            {
                return false;
            }
            // The definition is assigned and the data replaced before OlusturmaSurumu is recorded,
            // so the stored value equals Surum after the replacement.
            yuzey.Tanim = tanim;
            yuzey.VeriyiDegistir(sonuc.Veri);
            tanim.OlusturmaSurumu = yuzey.Surum;
            TanimSonrasi(yuzey);
            UyarilariGoster(sonuc, baslik);
            return true;
        }

        private void YuzeyiYenidenOlustur(YuzeyNesnesi yuzey)
        {
            if (yuzey == null)
            {
                return;
            }
            KomutuBitir();
            // Surfaces that came with raw point and triangle data have no definition to rebuild
            // from, so only an information message is shown.
            if (yuzey.Tanim == null)
            {
                MessageBox.Show(this, "\"" + yuzey.Ad + "\" yüzeyinin tanımı yok (nokta/üçgen verisiyle gelmiş). Tanıma veri eklendiğinde yüzey tanımdan oluşturulur.", "Yüzeyi Yeniden Oluştur", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (!TanimDuzenlenebilir(yuzey, "Yüzeyi Yeniden Oluştur"))
            {
                return;
            }
            // Rebuilds from a copy of the surface's own definition, sending it through the same
            // warning and apply path as any other change.
            if (YuzeyTaniminiUygula(yuzey, yuzey.Tanim.Kopyala(), "Yüzeyi Yeniden Oluştur"))
            {
                KomutIpucu("\"" + yuzey.Ad + "\" yeniden oluşturuldu: " + yuzey.NoktaSayisi.ToString("N0") + " nokta, " + yuzey.UcgenSayisi.ToString("N0") + " üçgen.");
            }
        }

        // Tanım öğelerini etkinleştirir/devre dışı bırakır ya da tanımdan siler;
        // yüzey yeni tanımdan yeniden oluşturulur.
        private void TanimOgeleriniDegistir(YuzeyNesnesi yuzey, List<YuzeyTanimOgesi> ogeler, bool sil, bool etkin = true)
        {
            string baslik = sil ? "Tanımdan Sil" : (etkin ? "Etkinleştir" : "Devre Dışı Bırak");
            // Does nothing when there is no definition, no selection, or TanimDuzenlenebilir
            // refuses.
            if (yuzey.Tanim == null || !ogeler.Any() || !TanimDuzenlenebilir(yuzey, baslik))
            {
                return;
            }
            // Selected items are mapped to their positions in the current definition, and items
            // not found (-1) are dropped. Descending order keeps RemoveAt from shifting positions
            // still pending: removing positions 3 then 1 works, whereas removing 1 first would
            // move the old fourth item to position 3.
            List<int> indeksler = ogeler.Select(o => yuzey.Tanim.Ogeler.IndexOf(o)).Where(i => i >= 0).OrderByDescending(i => i).ToList();
            if (indeksler.Count == 0)
            {
                return;
            }
            // The extra warning appears only when a starting-data item is among those being
            // deleted.
            if (sil && MessageBox.Show(this, indeksler.Count + " işlem \"" + yuzey.Ad + "\" yüzeyinin tanımından silinsin mi?" + (ogeler.Any(o => o.Tur == YuzeyVeriTuru.BaslangicVerisi) ? "\n\nBaşlangıç verisi silinirse yüzeyin tanımdan önceki noktaları ve üçgenleri yüzeyden çıkar." : ""), baslik, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            // The positions were taken from the current definition and are applied to this copy,
            // so the copy must keep the same item order.
            YuzeyTanimi yeni = yuzey.Tanim.Kopyala();
            foreach (int i in indeksler)
            {
                if (sil)
                {
                    yeni.Ogeler.RemoveAt(i);
                }
                else
                {
                    yeni.Ogeler[i].Etkin = etkin;
                }
            }
            if (YuzeyTaniminiUygula(yuzey, yeni, baslik))
            {
                KomutIpucu("\"" + yuzey.Ad + "\" yüzeyi yeniden oluşturuldu: " + yuzey.NoktaSayisi.ToString("N0") + " nokta, " + yuzey.UcgenSayisi.ToString("N0") + " üçgen.");
            }
        }

        // ---- Araç Alanı: Yüzey Tanımı ----

        // Ağaçta "Yüzeyler > (yüzey) > Tanım" düğümünün alt düğümleri:
        // tanım komutlarının türleri (çift tıkla veri ekle) ve henüz
        // desteklenmeyen ölçme sorgusu düğümleri; her türün altında o
        // yüzeyin tanımındaki öğeler.
        private void TanimDugumleriniEkle(AracAlaniDugumu tanim, YuzeyNesnesi yuzey)
        {
            // The starting-data node is shown only when the definition has such an item; it has no
            // command, so it cannot be double-clicked to add data.
            if (yuzey.Tanim != null && yuzey.Tanim.Turdekiler(YuzeyVeriTuru.BaslangicVerisi).Any())
            {
                tanim.Ekle(TanimTuruDugumu(yuzey, null, "Başlangıç Verisi", YuzeyVeriTuru.BaslangicVerisi, "yüzey", "Yüzeyin tanımına ilk veri eklenmeden önceki noktaları ve üçgenleri; üçgenleri yeniden oluşturmada korunur."));
            }
            for (int i = 0; i < TanimKomutlari.Length; i++)
            {
                TanimKomutu komut = TanimKomutlari[i];
                // The edits node is placed directly before the point-file command's node.
                if (komut.Tur == YuzeyVeriTuru.NoktaDosyasi)
                {
                    tanim.Ekle(DuzenlemelerDugumu(yuzey));
                }
                tanim.Ekle(TanimTuruDugumu(yuzey, komut, komut.Dugum, komut.Tur, komut.Simge, komut.Ipucu + ". Eklemek için çift tıklayın."));
            }
            // These two nodes are placeholders with fixed tooltips; no definition data is attached
            // to them.
            tanim.Yakinda("Nokta Ölçme Sorguları", KomutSimgesi("yüzey: nokta grubu"), "Ölçme (survey) veritabanı sorguları; programda ölçme veritabanı yok.");
            tanim.Yakinda("Figür Ölçme Sorguları", KomutSimgesi("yüzey: kırıklı hat"), "Ölçme (survey) veritabanı figür sorguları; programda ölçme veritabanı yok.");
        }

        // Tanım türü düğümü: altında yüzeyin tanımındaki o türden öğeler;
        // komutu olan düğüm çift tıklanınca o türden veri ekleme başlar.
        private AracAlaniDugumu TanimTuruDugumu(YuzeyNesnesi yuzey, TanimKomutu komut, string ad, YuzeyVeriTuru tur, string simge, string aciklama)
        {
            // Rows are queried again on every call, so the grid reflects the definition at the
            // moment rows are requested. The count in the node title is computed once, when the
            // node is built.
            List<YuzeyTanimOgesi> Kayitlar()
            {
                return yuzey.Tanim != null ? yuzey.Tanim.Turdekiler(tur).ToList() : new List<YuzeyTanimOgesi>();
            }
            // The Sıra column shows the 1-based position within the whole definition, not within
            // this type, and a default Tarih is shown as empty.
            AracAlaniDugumu dugum = new AracAlaniDugumu(Adetli(ad, Kayitlar().Count), KomutSimgesi(simge))
            {
                Anahtar = "tanim:" + tur,
                Aciklama = aciklama,
                Sutunlar = new List<AracAlaniSutunu>()
                {
                    Sutun<YuzeyTanimOgesi>("Sıra", YapismaMesafesi, o => (yuzey.Tanim.Ogeler.IndexOf(o) + 1).ToString(), true),
                    Sutun<YuzeyTanimOgesi>("Açıklama", 120, o => o.Aciklama, false),
                    Sutun<YuzeyTanimOgesi>("Veri", 170, o => o.Ozet, false),
                    Sutun<YuzeyTanimOgesi>("Kaynak", 150, o => o.Kaynak, false),
                    Sutun<YuzeyTanimOgesi>("Etkin", 45, o => o.Etkin ? "Evet" : "Hayır", false),
                    Sutun<YuzeyTanimOgesi>("Tarih", 105, o => !(o.Tarih == default(DateTime)) ? o.Tarih.ToString("dd.MM.yyyy HH:mm", Inv) : "", false)
                },
                Satirlar = Kayitlar,
                SatirCiftTik = secili => TanimOgelerineYakinlas(secili.OfType<YuzeyTanimOgesi>()),
                SatirMenusu = secili => TanimOgesiKomutlari(yuzey, secili.OfType<YuzeyTanimOgesi>().ToList())
            };
            // Only type nodes backed by a command get double-click and context-menu actions.
            if (komut != null)
            {
                dugum.CiftTik = () => TanimKomutunuCalistir(komut, yuzey);
                dugum.Menu = () => new List<AracAlaniKomutu> { new AracAlaniKomutu(komut.Dugum, () => TanimKomutunuCalistir(komut, yuzey), true) { Kalin = true } };
            }
            return dugum;
        }

        // Tanım öğesi satırı için menü: yakınlaş, etkinleştir/devre dışı
        // bırak, tanımdan sil, tanımı düzenle.
        private IEnumerable<AracAlaniKomutu> TanimOgesiKomutlari(YuzeyNesnesi yuzey, List<YuzeyTanimOgesi> secili)
        {
            // An empty selection yields no menu at all.
            if (secili.Count == 0)
            {
                yield break;
            }
            // Zoom is enabled only when some item has its own points or lines, so a point-group
            // item with none stays disabled even though zooming would include matching drawing
            // points.
            yield return new AracAlaniKomutu("Yakınlaş", () => TanimOgelerineYakinlas(secili), secili.Any(o => o.NoktaSayisi > 0 || o.HatSayisi > 0)) { Kalin = true };
            yield return AracAlaniKomutu.Ayrac;
            yield return new AracAlaniKomutu("Etkinleştir", () => TanimOgeleriniDegistir(yuzey, secili, false, true), secili.Any(o => !o.Etkin));
            yield return new AracAlaniKomutu("Devre Dışı Bırak", () => TanimOgeleriniDegistir(yuzey, secili, false, false), secili.Any(o => o.Etkin));
            // Delete is always enabled; the confirmation and any refusal happen in
            // TanimOgeleriniDegistir.
            yield return new AracAlaniKomutu("Tanımdan Sil", () => TanimOgeleriniDegistir(yuzey, secili, true, true), true);
            yield return AracAlaniKomutu.Ayrac;
            yield return new AracAlaniKomutu("Tanımı Düzenle...", () => YuzeyOzellikleriniAc(yuzey, "Tanım"), true);
        }

        // Tanım öğelerinin geometrisinin (noktalar, hatlar, nokta grubundaki
        // noktalar) sınırlayıcı kutusuna yakınlaşır.
        private void TanimOgelerineYakinlas(IEnumerable<YuzeyTanimOgesi> ogeler)
        {
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            void Ekle(double x, double y)
            {
                minX = Math.Min(minX, x);
                minY = Math.Min(minY, y);
                maxX = Math.Max(maxX, x);
                maxY = Math.Max(maxY, y);
            }
            foreach (YuzeyTanimOgesi o in ogeler)
            {
                for (int i = 0; i < o.NoktaSayisi; i++)
                {
                    Ekle(o.X[i], o.Y[i]);
                }
                foreach (YuzeyHatti h in o.Hatlar ?? new List<YuzeyHatti>())
                {
                    for (int i = 0; i < h.Sayi; i++)
                    {
                        Ekle(h.X[i], h.Y[i]);
                    }
                }
                // Point-group items also take drawing points whose Kod matches one of the item's
                // codes, ignoring case. A null or empty code list matches every point, and a null
                // Kod is compared as an empty string.
                if (o.Tur == YuzeyVeriTuru.NoktaGrubu)
                {
                    foreach (NoktaNesnesi n in cizimPaneli1.Nesneler.OfType<NoktaNesnesi>().Where(n =>
                        o.Kodlar == null || o.Kodlar.Count == 0 || o.Kodlar.Any(k => string.Equals(k, n.Kod ?? "", StringComparison.OrdinalIgnoreCase))))
                    {
                        Ekle(n.X, n.Y);
                    }
                }
            }
            if (minX <= maxX)
            {
                // The bounding box is passed as its two opposite corners.
                KonumlaraYakinlas(new[] { new[] { minX, minY }, new[] { maxX, maxY } });
            }
        }
    }
}
