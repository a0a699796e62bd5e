/*
 * Round-trip and format tests for the drawing's readers and writers: a GSI levelling record, a
 * GeoTIFF built in memory by TiffYaz, multi-page PDF sheets, the native .czm format, DXF, NCZ and
 * KML. Three tests build the same seven-object sample with OrnekCizim on two layers, write it,
 * then read it back into a fresh panel or list. Those tests and the KML test compare the results
 * through Ozet, a text summary rounded to three decimals, so anything a format cannot keep shows
 * up as a string mismatch. Each test that writes a file uses a temp path and deletes the file in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using XmlToValnetix.Cizim;
using XmlToValnetix.Projeksiyon;
using Xunit;

namespace XmlToValnetix.Tests
{
    public class DosyaBicimiTestleri
    {
        // Leica GSI nivelman kaydı: kotlu satır istasyonu kapatır; okuma ve mesafeler geri (1/5) ve ileri (2/6) ayrılır.
        [Fact]
        public void GsiNivelmanKaydiNoktaKotlariVeListeOlarakOkunur()
        {
            // Rows are string arrays held in a List<Array>, the form passed to both GsiIcerigi
            // calls; the first and last rows are the ones that carry a height.
            var satirlar = new List<Array>
            {
                new[] { "110001+00000A01", "830000+100000000" },
                new[] { "110002+00000A01", "320000+000200000", "331000+000015000" },
                new[] { "110003+00000B02", "320000+000250000", "332000+000012000" },
                new[] { "110004+00000B02", "830000+100300000" },
            };

            // The pairs are read by position, in record order: A01 first, then B02.
            var kotlar = GsiIcerigi.NoktaKotlari(satirlar);
            Assert.Equal(new[] { "A01", "B02" }, kotlar.Select(k => k.Key));
            Assert.Equal(100.0, kotlar[0].Value, 6);
            Assert.Equal(100.3, kotlar[1].Value, 6);

            string[] liste = GsiIcerigi.Excellistesi(satirlar).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // The first line of the list is not checked. In the two point rows, the back values
            // (20, 1.5) appear only on A01 and the forward values (25, 1.2) only on B02, and B02's
            // height agrees with 100 + 1.5 − 1.2 = 100.3.
            Assert.Equal("A01,20.000000,0,1.500000,0,100.000000", liste[1]);
            Assert.Equal("B02,0,25.000000,0,1.200000,100.300000", liste[2]);
        }

        // Konumlu (GeoTIFF) 3x2 RGB resim: boyut, konum ve piksel rengi okunur.
        [Fact]
        public void GeoTiffBoyutKonumVePikselIleOkunur()
        {
            // A unique name per run, so parallel or repeated runs never share a file.
            string yol = Path.Combine(Path.GetTempPath(), "deneme_" + Guid.NewGuid().ToString("N") + ".tif");
            // Six RGB triples stored row by row: row 0 holds black, (10, 20, 30) and (40, 50, 60);
            // row 1 holds (70, 80, 90), (200, 150, 100) and white.
            byte[] pikseller = { 0, 0, 0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 200, 150, 100, 255, 255, 255 };
            // Pixel scale (10, 5, 0) and a tie point that maps raster (0, 0, 0) to model (500000,
            // 4400000, 0); the reader is expected to report these as PikselX, PikselY, SolX and
            // UstY.
            File.WriteAllBytes(yol, TiffYaz(3, 2, pikseller, new[] { 10.0, 5.0, 0 }, new[] { 0, 0, 0, 500000.0, 4400000.0, 0 }));
            try
            {
                RasterKaynagi kaynak = RasterKaynagi.Ac(yol);
                Assert.Equal(3, kaynak.Genislik);
                Assert.Equal(2, kaynak.Yukseklik);
                Assert.True(kaynak.KonumVar);
                Assert.Equal(500000.0, kaynak.SolX);
                Assert.Equal(4400000.0, kaynak.UstY);
                Assert.Equal(10.0, kaynak.PikselX);
                Assert.Equal(5.0, kaynak.PikselY);
                // In a row-major tile three pixels wide, index 1 * 3 + 1 is row 1, column 1, the
                // (200, 150, 100) pixel.
                RasterKaro karo = kaynak.KaroOku(0, 0, 0);
                Assert.Equal(Color.FromArgb(200, 150, 100).ToArgb(), karo.Argb[1 * 3 + 1]);
                kaynak.Dispose();
            }
            finally { File.Delete(yol); }
        }

        // Enkesit paftaları çok sayfalı PDF olur: sayfa sayısı, geçerli xref konumları, Türkçe harfler özel kodlarla.
        [Fact]
        public void PaftalarCokSayfaliPdfOlarakYazilir()
        {
            var paftalar = new List<Pafta>();
            for (int i = 1; i <= 2; i++)
            {
                // Two sheets of 420 by 297, numbered 1 and 2 of 2, each with a frame, a red line
                // and a text that contains ş.
                var p = new Pafta { Genislik = 420, Yukseklik = 297, No = i, Toplam = 2 };
                p.Dikdortgen(10, 10, 410, 287, Color.Black, 0.5);
                p.Cizgi(Color.Red, 0.25, new PointD(20, 20), new PointD(200, 100));
                p.Yazi("Km 0+" + i + "00 şev", 30, 30, 3.5);
                paftalar.Add(p);
            }
            string yol = Path.GetTempFileName();
            try
            {
                PdfYazici.Yaz(yol, paftalar, "Enkesitler");
                byte[] veri = File.ReadAllBytes(yol);
                // Code page 28591 (ISO-8859-1) turns each byte into exactly one char, so string
                // indexes equal byte offsets and the xref positions can be checked with Substring.
                string metin = Encoding.GetEncoding(28591).GetString(veri);

                Assert.StartsWith("%PDF-1.4", metin);
                Assert.Contains("/Type /Pages /Count 2", metin);
                Assert.Equal(2, Regex.Matches(metin, @"/Type /Page /Parent").Count);
                Assert.Contains("\u0090ev", metin);   // ş → 0x90 (Differences: /scedilla)

                // startxref gives the xref table's byte offset. Nine in-use entries are expected,
                // and the ten-digit offset of entry i must land on the header "i+1 0 obj"; the
                // patterns assume a \n after startxref.
                int xref = int.Parse(Regex.Match(metin, @"startxref\n(\d+)").Groups[1].Value);
                Assert.StartsWith("xref", metin.Substring(xref));
                var konumlar = Regex.Matches(metin.Substring(xref), @"(\d{10}) 00000 n").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList();
                Assert.Equal(9, konumlar.Count);
                for (int i = 0; i < konumlar.Count; i++)
                    Assert.StartsWith((i + 1) + " 0 obj", metin.Substring(konumlar[i]));
            }
            finally { File.Delete(yol); }
        }

        // Çizgi, çoklu doğru, daire, yazı, nokta, hizalı ölçü ve blok; iki tabakada. Kaydet/Aç ana pencerenin yaptığı gibi:
        // içerik CzmIcerik'e konur, açılan içerik yeni panele BelgeDurumu olarak yüklenir.
        [Fact]
        public void CzmKaydedilipAcilincaCizimAyniKalir()
        {
            Arayuz.Calistir(() =>
            {
                var panel = new CizimPaneli();
                panel.Nesneler.AddRange(OrnekCizim(panel));
                // View values other than the defaults, so the round trip shows they are stored and
                // not simply defaulted.
                panel.Gorunum.Olcek = 2.5; panel.Gorunum.OfsetX = 85; panel.Gorunum.OfsetY = 40;
                string yol = Path.Combine(Path.GetTempPath(), "deneme_" + Guid.NewGuid().ToString("N") + ".czm");
                try
                {
                    CzmDosyasi.Kaydet(yol, new CzmIcerik
                    {
                        Nesneler = panel.Nesneler, Tabakalar = panel.Tabakalar, AktifTabaka = panel.AktifTabaka,
                        OlcuStilleri = panel.OlcuStilleri, AktifOlcuStili = panel.AktifOlcuStili,
                        Olcek = panel.Gorunum.Olcek, OfsetX = panel.Gorunum.OfsetX, OfsetY = panel.Gorunum.OfsetY,
                        Sistem = ProjeksiyonSistemi.Itrf96, Dilim = ProjeksiyonBilgisi.Itrf96Dilimleri[6], ProjeOlcegi = 500,
                        YuzeyStilleri = panel.YuzeyStilleri, Stiller = panel.Stiller, HacimHesaplari = panel.HacimHesaplari,
                        UyduAltligi = true, UyduOpaklik = 60
                    });
                    CzmIcerik icerik = CzmDosyasi.Ac(yol);

                    // Only the active layer, the view and the object and layer lists go into
                    // BelgeDurumu; the other CzmIcerik fields are checked directly on icerik
                    // below.
                    var durum = new CizimPaneli.BelgeDurumu { AktifTabaka = icerik.AktifTabaka, Olcek = icerik.Olcek, OfsetX = icerik.OfsetX, OfsetY = icerik.OfsetY };
                    durum.Nesneler.AddRange(icerik.Nesneler);
                    durum.Tabakalar.AddRange(icerik.Tabakalar);
                    var acilan = new CizimPaneli();
                    acilan.BelgeDurumunuYukle(durum);

                    // The comparison is in order, so saving and opening must keep object order.
                    Assert.Equal(panel.Nesneler.Select(Ozet), acilan.Nesneler.Select(Ozet));
                    Assert.Equal(new[] { "YOL:ffff0000", "NOKTA:ff0000ff" }, acilan.Tabakalar.Select(t => t.Ad + ":" + t.Renk.ToArgb().ToString("x8")));
                    // Every loaded top-level object must point to a layer found in the new panel's
                    // Tabakalar.
                    Assert.All(acilan.Nesneler, n => Assert.Contains(n.Tabaka, acilan.Tabakalar));
                    Assert.Equal(new[] { 2.5, 85, 40 }, new[] { acilan.Gorunum.Olcek, acilan.Gorunum.OfsetX, acilan.Gorunum.OfsetY });
                    Assert.Equal(ProjeksiyonBilgisi.Itrf96Dilimleri[6], icerik.Dilim);
                    // These are boxed values compared with Equals, so the types must match as
                    // well: ProjeOlcegi must be a double and UyduOpaklik an int.
                    Assert.Equal(new object[] { 500.0, true, 60 }, new object[] { icerik.ProjeOlcegi, icerik.UyduAltligi, icerik.UyduOpaklik });
                }
                finally { File.Delete(yol); }
            });
        }

        // DXF'e yazılıp yeniden okunan çizim: objeler ve tabakalar kalır. DXF noktasının adı yoktur; blok öğeleri tek tek
        // yazılır; hizalı ölçü aynı uzunluğu (√(100² + 50²) = 111,803) aynı ölçü çizgisinde ölçer.
        [Fact]
        public void DxfeYazilipOkununcaObjelerVeTabakalarKalir()
        {
            Arayuz.Calistir(() =>
            {
                var panel = new CizimPaneli();
                List<CizimNesnesi> cizim = OrnekCizim(panel);
                string yol = Path.Combine(Path.GetTempPath(), "deneme_" + Guid.NewGuid().ToString("N") + ".dxf");
                try
                {
                    // An empty result from Kaydet is expected for this sample.
                    Assert.Empty(DxfDisaAktarici.Kaydet(cizim, yol));
                    var acilan = new CizimPaneli();
                    // The layer callback turns each DXF layer into a panel layer, visible only
                    // when it is shown and not frozen, and locked as in the file; the style
                    // callback does the same for dimension styles.
                    List<CizimNesnesi> okunan = DxfIceAktarici.Ayikla(DxfIceAktarici.Yukle(yol),
                        katman => acilan.TabakaBulVeyaEkle(katman.Name, DxfIceAktarici.RenkCevir(katman.Color), katman.IsVisible && !katman.IsFrozen, katman.IsLocked),
                        true, stil => acilan.OlcuStiliBulVeyaEkle(stil));

                    // Compared with OrnekCizim, the block returns as its two separate lines on
                    // NOKTA, and the dimension keeps the same length and offset (Ozet derives the
                    // 8.944).
                    Assert.Equal(new[]
                    {
                        "Çizgi YOL 0;0 100;50",
                        "Çoklu Doğru YOL 10;60 40;80 70;60 açık",
                        "Daire YOL 120;20 r15",
                        "Yazı NOKTA 20;20 h5 Deneme yazısı",
                        "Nokta NOKTA 80;10;12.5 0",
                        "Ölçü YOL Hizali 111.803 ofset 8.944",
                        "Çizgi NOKTA 150;60 170;60",
                        "Çizgi NOKTA 170;60 170;80",
                    }, okunan.Select(Ozet));
                    Assert.Equal(new[] { "YOL:ffff0000", "NOKTA:ff0000ff" }, acilan.Tabakalar.Select(t => t.Ad + ":" + t.Renk.ToArgb().ToString("x8")));

                    // X ölçeği −1 ile (aynalı) eklenen bloğun dairesi yarıçapını korur, 0–90° yayı 90–180° olur.
                    File.WriteAllText(yol, "0\nSECTION\n2\nBLOCKS\n0\nBLOCK\n2\nB\n0\nCIRCLE\n8\n0\n10\n0\n20\n0\n40\n2\n0\nARC\n8\n0\n10\n0\n20\n0\n40\n3\n50\n0\n51\n90\n"
                        + "0\nENDBLK\n0\nENDSEC\n0\nSECTION\n2\nENTITIES\n0\nINSERT\n8\n0\n2\nB\n10\n10\n20\n0\n41\n-1\n0\nENDSEC\n0\nEOF\n");
                    okunan = DxfIceAktarici.Ayikla(DxfIceAktarici.Yukle(yol),
                        katman => acilan.TabakaBulVeyaEkle(katman.Name, DxfIceAktarici.RenkCevir(katman.Color), true, false), false, stil => acilan.OlcuStiliBulVeyaEkle(stil));
                    // Mirroring x about the insertion point sends the circle centre (0, 0) to (10,
                    // 0), and the radius stays 2 despite the negative scale.
                    Assert.Equal("Daire 0 10;0 r2", Ozet(okunan.OfType<DaireNesnesi>().Single()));
                    YayNesnesi yay = okunan.OfType<YayNesnesi>().Single();
                    // Mirroring in x maps an angle θ to 180° − θ, so 0° becomes 180° and 90° stays
                    // 90°. With start and end swapped to keep the arc counter-clockwise, the arc
                    // runs from 90° to 180°.
                    Assert.Equal(new[] { 90.0, 180.0 }, new[] { Math.Round(yay.BaslangicAcisi, 6), Math.Round(yay.BitisAcisi, 6) });
                }
                finally { File.Delete(yol); }
            });
        }

        // NetCAD NCZ: yazılıp okunan çizimde çizgi, çoklu doğru, daire, yazı ve (adı, kotuyla) nokta aynen kalır; NCZ'de
        // ölçü ve blok yoktur: ölçü çizgi, ok ve yazısına, blok öğelerine ayrılarak kendi tabakasında yazılır.
        [Fact]
        public void NczeYazilipOkununcaObjelerVeTabakalarKalir()
        {
            Arayuz.Calistir(() =>
            {
                var panel = new CizimPaneli();
                List<CizimNesnesi> cizim = OrnekCizim(panel);
                ((YaziNesnesi)cizim[3]).HizaDikey = DikeyHizalama.Alt;   // NCZ yazıyı sol alt köşesinden tutar
                string yol = Path.Combine(Path.GetTempPath(), "deneme_" + Guid.NewGuid().ToString("N") + ".ncz");
                try
                {
                    NczYazici.Sonuc yazilan = NczYazici.Kaydet(cizim, yol);
                    Assert.Empty(yazilan.Yazilamayanlar);
                    // The callback reuses panel, which already holds YOL and NOKTA from
                    // OrnekCizim, so the layer check below is made against those layers.
                    NczOkuyucu.Sonuc okunan = NczOkuyucu.Oku(yol, (ad, renk) => panel.TabakaBulVeyaEkle(ad, renk, true, false));

                    Assert.Equal(0, okunan.AtlananToplam);
                    // ObjeSayisi counts what was written after the dimension and the block were
                    // split up, so it equals the read count only when nothing is skipped.
                    Assert.Equal(yazilan.ObjeSayisi, okunan.Nesneler.Count);
                    List<string> ozet = okunan.Nesneler.Select(Ozet).ToList();
                    Assert.Equal(new[]
                    {
                        "Çizgi YOL 0;0 100;50",
                        "Çoklu Doğru YOL 10;60 40;80 70;60 açık",
                        "Daire YOL 120;20 r15",
                        "Yazı NOKTA 20;20 h5 Deneme yazısı",
                        "Nokta NOKTA 80;10;12.5 P1",
                    }, ozet.Take(5));
                    // The dimension's text is found by its two-decimal ending and must sit on YOL,
                    // the dimension's layer.
                    Assert.Contains("Yazı YOL", ozet.Single(o => o.EndsWith(" 111.80")));
                    // The block's lines come last in read order and keep the block's NOKTA layer.
                    Assert.Equal(new[] { "Çizgi NOKTA 150;60 170;60", "Çizgi NOKTA 170;60 170;80" }, ozet.Skip(ozet.Count - 2));
                    Assert.All(okunan.Nesneler, n => Assert.Contains(n.Tabaka, panel.Tabakalar));
                }
                finally { File.Delete(yol); }
            });
        }

        // Google Earth: KML'e yazılan objeler aynı sisteme geri okununca yerinde durur, tabakalar klasörlerden gelir
        // (tabakasız objeler belgenin başında, klasörler ardında); adlı nokta, adını yazı olarak da getirir.
        // TM45 diliminde sağa değeri 500000 olan nokta tam merkez meridyendedir: boylamı 45°.
        [Fact]
        public void KmlYazilipOkununcaObjelerYerindeKalir()
        {
            Arayuz.Calistir(() =>
            {
                var panel = new CizimPaneli();
                Tabaka yol = panel.TabakaBulVeyaEkle("YOL", Color.Red, true, false);
                var cizgi = new CizgiNesnesi { BaslangicX = 500000, BaslangicY = 4400000, BitisX = 500300, BitisY = 4400400, Tabaka = yol };
                var alan = new CokluDogruNesnesi { Kapali = true, Tabaka = yol };
                foreach (double[] k in new[] { new[] { 500100.0, 4400100 }, new[] { 500200.0, 4400100 }, new[] { 500200.0, 4400200 } })
                    alan.Koseler.Add(new CokluDogruKosesi { X = k[0], Y = k[1] });
                var nokta = new NoktaNesnesi { X = 500050, Y = 4400020, Z = 812.4, NoktaAdi = "P1" };
                DilimBilgisi dilim = ProjeksiyonBilgisi.Itrf96Dilimleri[6];

                string kml = GoogleEarthAktarici.KmlOlustur(new CizimNesnesi[] { cizgi, alan, nokta }, ProjeksiyonSistemi.Itrf96, dilim);
                Assert.Contains("<coordinates>45,", kml);
                // With Tanimsiz and no zone, KmlOlustur is expected to return null and produce no
                // KML.
                Assert.Null(GoogleEarthAktarici.KmlOlustur(new CizimNesnesi[] { cizgi }, ProjeksiyonSistemi.Tanimsiz, null));

                var acilan = new CizimPaneli();
                List<CizimNesnesi> okunan = GoogleEarthIceAktarici.KmlAyikla(XDocument.Parse(kml), ProjeksiyonSistemi.Itrf96, dilim,
                    (ad, renk) => acilan.TabakaBulVeyaEkle(ad, renk, true, false));

                // The round trip through longitude and latitude must bring coordinates back to the
                // millimetre, since Ozet rounds to three decimals. The point's name comes back as
                // a separate text of height 1.5 at the same position.
                Assert.Equal(new[]
                {
                    "Nokta - 500050;4400020;812.4 0",
                    "Yazı - 500050;4400020 h1.5 P1",
                    "Çizgi YOL 500000;4400000 500300;4400400",
                    "Çoklu Doğru YOL 500100;4400100 500200;4400100 500200;4400200 kapalı",
                }, okunan.Select(Ozet));
                // The point and its text have no layer, so YOL is the only layer created.
                Assert.Equal(new[] { "YOL:ffff0000" }, acilan.Tabakalar.Select(t => t.Ad + ":" + t.Renk.ToArgb().ToString("x8")));
            });
        }

        /// <summary>
        /// Builds the shared sample of seven objects on two layers of the given panel, YOL in red
        /// and NOKTA in blue. The order is fixed, and callers index into it: element 3 is the text.
        /// The block sits on NOKTA, and its two lines carry no layer of their own.
        /// </summary>
        private static List<CizimNesnesi> OrnekCizim(CizimPaneli panel)
        {
            Tabaka yol = panel.TabakaBulVeyaEkle("YOL", Color.Red, true, false);
            Tabaka nokta = panel.TabakaBulVeyaEkle("NOKTA", Color.Blue, true, false);
            var coklu = new CokluDogruNesnesi { Tabaka = yol };
            foreach (double[] k in new[] { new[] { 10.0, 60 }, new[] { 40.0, 80 }, new[] { 70.0, 60 } })
                coklu.Koseler.Add(new CokluDogruKosesi { X = k[0], Y = k[1] });
            var blok = new BlokNesnesi { Ad = "KUTU", KonumX = 150, KonumY = 60, Tabaka = nokta };
            blok.Ogeler.Add(new CizgiNesnesi { BaslangicX = 150, BaslangicY = 60, BitisX = 170, BitisY = 60 });
            blok.Ogeler.Add(new CizgiNesnesi { BaslangicX = 170, BaslangicY = 60, BitisX = 170, BitisY = 80 });
            return new List<CizimNesnesi>
            {
                new CizgiNesnesi { BaslangicX = 0, BaslangicY = 0, BitisX = 100, BitisY = 50, Tabaka = yol },
                coklu,
                new DaireNesnesi { MerkezX = 120, MerkezY = 20, Yaricap = 15, Tabaka = yol },
                new YaziNesnesi { KonumX = 20, KonumY = 20, Metin = "Deneme yazısı", Yukseklik = 5, Tabaka = nokta },
                new NoktaNesnesi { X = 80, Y = 10, Z = 12.5, NoktaAdi = "P1", Tabaka = nokta },
                new OlcuNesnesi { Tur = OlcuTuru.Hizali, AX = 0, AY = 0, BX = 100, BY = 50, CX = 0, CY = 10, Tabaka = yol },
                blok,
            };
        }

        // Objenin tipi, tabakası ve milimetreye yuvarlanmış geometrisi. Hizalı ölçüde ölçü çizgisinin A-B'ye uzaklığı.
        private static string Ozet(CizimNesnesi n)
        {
            // Rounds to three decimals and formats with the invariant culture, so summaries do not
            // depend on the machine's decimal separator.
            string S(double d) => Math.Round(d, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
            string geometri;
            switch (n)
            {
                case CizgiNesnesi c: geometri = S(c.BaslangicX) + ";" + S(c.BaslangicY) + " " + S(c.BitisX) + ";" + S(c.BitisY); break;
                case CokluDogruNesnesi c: geometri = string.Join(" ", c.Koseler.Select(k => S(k.X) + ";" + S(k.Y))) + (c.Kapali ? " kapalı" : " açık"); break;
                case DaireNesnesi d: geometri = S(d.MerkezX) + ";" + S(d.MerkezY) + " r" + S(d.Yaricap); break;
                case YaziNesnesi y: geometri = S(y.KonumX) + ";" + S(y.KonumY) + " h" + S(y.Yukseklik) + " " + y.Metin; break;
                case NoktaNesnesi p: geometri = S(p.X) + ";" + S(p.Y) + ";" + S(p.Z) + " " + p.NoktaAdi; break;
                case OlcuNesnesi o:
                    double ab = Math.Sqrt((o.BX - o.AX) * (o.BX - o.AX) + (o.BY - o.AY) * (o.BY - o.AY));
                    // The signed distance of C from the line A→B, positive when C lies to its
                    // left; for A (0, 0), B (100, 50) and C (0, 10): (0·(−50) + 10·100) / 111.803
                    // = 8.944.
                    geometri = o.Tur + " " + S(o.Olcu) + " ofset " + S(((o.CX - o.AX) * (o.AY - o.BY) + (o.CY - o.AY) * (o.BX - o.AX)) / ab);
                    break;
                // A block's summary contains its items' summaries, built recursively and joined
                // with " | ".
                case BlokNesnesi b: geometri = b.Ad + " " + S(b.KonumX) + ";" + S(b.KonumY) + " [" + string.Join(" | ", b.Ogeler.Select(Ozet)) + "]"; break;
                default: geometri = ""; break;
            }
            // An object with no layer shows "-" in place of the layer name.
            return n.Tip + " " + (n.Tabaka?.Ad ?? "-") + " " + geometri;
        }

        // Sıkıştırmasız, bantları bitişik 8 bit RGB; GeoTIFF piksel ölçeği ve bağlantı noktasıyla.
        private static byte[] TiffYaz(int genislik, int yukseklik, byte[] pikseller, double[] olcek, double[] baglanti)
        {
            // Little-endian TIFF layout: the header points to the directory at offset 8; the
            // 2-byte tag count, 11 entries of 12 bytes and a 4-byte zero end it at 146. Bits per
            // sample (3 × 2 bytes) start at 146, the pixel scale (3 doubles) at 152, the tie point
            // (6 doubles) at 176 and the pixel data at 224.
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            const int etiketSayisi = 11;
            int ekBasi = 8 + 2 + etiketSayisi * 12 + 4;
            int bitBasi = ekBasi, olcekBasi = bitBasi + 6, baglantiBasi = olcekBasi + 24, veriBasi = baglantiBasi + 48;
            w.Write(new byte[] { (byte)'I', (byte)'I', 42, 0 }); w.Write(8);
            w.Write((ushort)etiketSayisi);
            // Each 12-byte entry holds tag, type, count and a 4-byte value or offset; a short
            // value sits in the low bytes of the little-endian int.
            void Etiket(ushort kod, ushort tip, int sayi, int deger) { w.Write(kod); w.Write(tip); w.Write(sayi); w.Write(deger); }
            Etiket(256, 3, 1, genislik);
            Etiket(257, 3, 1, yukseklik);
            Etiket(258, 3, 3, bitBasi);
            Etiket(259, 3, 1, 1);
            Etiket(262, 3, 1, 2);
            // Tags 273, 278 and 279 describe one strip that holds the whole image: rows per strip
            // equals the height, and the byte count is the full pixel array.
            Etiket(273, 4, 1, veriBasi);
            Etiket(277, 3, 1, 3);
            Etiket(278, 3, 1, yukseklik);
            Etiket(279, 4, 1, pikseller.Length);
            // The scale and tie point entries have type 12 (double) and point to the blocks
            // written after the directory, so the write order below must match the offsets
            // computed above.
            Etiket(33550, 12, 3, olcekBasi);
            Etiket(33922, 12, 6, baglantiBasi);
            w.Write(0);
            // Three 8s at bitBasi, one bit depth for each of R, G and B.
            w.Write((ushort)8); w.Write((ushort)8); w.Write((ushort)8);
            foreach (double d in olcek.Concat(baglanti)) w.Write(d);
            w.Write(pikseller);
            return ms.ToArray();
        }
    }
}
