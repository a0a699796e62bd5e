/*
 * Tests the cross-section tools end to end. The tools covered are: sections built from a sloped
 * surface through the creation dialog, written to a .kse file and opened in the editor; cut and
 * fill volumes between two planes in the volume panel; section sheets split into pages and written
 * to PDF; and project sections produced from an alignment file and a template. Helpers build a
 * two-triangle rectangular surface, a straight eastward alignment, a control finder over a form's
 * control tree and unique temp paths. Form work runs inside Arayuz.Calistir, and every temp file
 * is deleted in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Common;
using XmlToValnetix.Cizim;
using Xunit;

namespace XmlToValnetix.Tests
{
    public class KesitTestleri
    {
        /// <summary>
        /// Corners go (x0,y0), (x1,y0), (x1,y1), (x0,y1), and each height is kot at that corner.
        /// The triangles 0-1-2 and 0-2-3 split the rectangle along the (x0,y0)-(x1,y1) diagonal.
        /// </summary>
        internal static YuzeyNesnesi Dikdortgen(string ad, double x0, double y0, double x1, double y1, Func<double, double, double> kot)
        {
            var x = new List<double> { x0, x1, x1, x0 };
            var y = new List<double> { y0, y0, y1, y1 };
            // The height list pairs each x with the y at the same index, so heights follow corner
            // order.
            return new YuzeyNesnesi(ad, new List<string> { "1", "2", "3", "4" }, x, y,
                x.Select((xi, i) => kot(xi, y[i])).ToList(), new List<int> { 0, 1, 2, 0, 2, 3 });
        }

        // (x; y)'den doğuya uzunluk kadar doğru güzergah.
        internal static GuzergahNesnesi DogruGuzergah(string ad, double x = 0, double y = 0, double uzunluk = 100)
        {
            // Starts at km 0 with angle 0. Hesapla runs only after the single straight part is in
            // Parcalar, so the computed geometry includes it.
            var g = new GuzergahNesnesi { Ad = ad, BaslangicKm = 0, BaslangicX = x, BaslangicY = y, BaslangicAcisi = 0 };
            g.Parcalar.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Dogru, Uzunluk = uzunluk });
            g.Hesapla();
            return g;
        }

        /// <summary>
        /// Returns the first control of type T under kap that passes the optional filter, or the
        /// first of type T when no filter is given. With no match it returns null, so the caller's
        /// PerformClick or Items fails at that line.
        /// </summary>
        private static T Denetim<T>(Control kap, Func<T, bool> uygun = null) where T : Control =>
            Arayuz.Hepsi(kap).OfType<T>().FirstOrDefault(t => uygun == null || uygun(t));

        /// <summary>
        /// The "N" Guid format gives 32 hex digits with no hyphens, so each call yields a fresh
        /// name in the temp folder.
        /// </summary>
        private static string GeciciDosya(string uzanti) => Path.Combine(Path.GetTempPath(), "kesit_" + Guid.NewGuid().ToString("N") + uzanti);

        // Düzlem z = 100 + 0.01x + 0.05y; güzergah doğuya gider, kesit solu (-) kuzeydir (y = −mesafe).
        // Km 20, 40, 60'ta (aralık 20, sol/sağ 10 m) eksen kotu 100 + 0.01·km: 100.2, 100.4, 100.6;
        // 10 m solda +0.5, 10 m sağda −0.5. Dosya yazılır ve Kesit Editörü'nün okuyucusuyla okunur.
        [Fact]
        public void EnkesitlerEgimliYuzeydenKseyeYazilipEditordeOkunur()
        {
            var g = DogruGuzergah("Eksen");
            // The surface spans x −10..110 and y −30..30, so every section at km 20–60 with 10 m
            // each side falls inside it.
            var nesneler = new List<CizimNesnesi> { g, Dikdortgen("Arazi", -10, -30, 110, 30, (x, y) => 100 + 0.01 * x + 0.05 * y) };
            string yol = GeciciDosya(".kse");
            try
            {
                Arayuz.Calistir(() =>
                {
                    EnkesitAyarlari ayar;
                    using (var form = new EnkesitOlusturForm(nesneler, new List<Tabaka>(), g))
                    {
                        form.Show();
                        // Each box is found by its default text: "0.000" is the start, "100.000"
                        // is the alignment length, and "30" is each side width. Single throws if
                        // two boxes share a default, so these defaults must stay distinct.
                        var kutular = Arayuz.Hepsi(form).OfType<TextBox>().ToList();
                        kutular.Single(t => t.Text == "0.000").Text = "20";     // başlangıç
                        kutular.Single(t => t.Text == "100.000").Text = "60";   // bitiş
                        // The Where changes every box showing "30", which sets both widths at
                        // once.
                        foreach (TextBox t in kutular.Where(t => t.Text == "30")) t.Text = "10";   // sol ve sağ genişlik
                        Denetim<Button>(form, b => b.Text == "Oluştur ve Kaydet...").PerformClick();
                        // The click must close the dialog with OK, otherwise Ayarlar would not
                        // reflect a successful run.
                        Assert.Equal(DialogResult.OK, form.DialogResult);
                        // The settings are copied out before the using block disposes the form.
                        ayar = form.Ayarlar;
                    }
                    // atlanan counts sections the calculator could not build, so 0 means all three
                    // came out.
                    KseDosyasi kse = EnkesitHesaplayici.Olustur(ayar, nesneler, null, out int atlanan, out _);
                    Assert.Equal(0, atlanan);
                    // Uses the same Encoding.Default that KseTestleri writes with before reading
                    // back through KseDosyasi.Oku.
                    File.WriteAllText(yol, kse.Yaz(), Encoding.Default);

                    using (var editor = new KesitEditoruEkrani())
                    {
                        editor.Show();
                        editor.DosyalariAc(new[] { yol });
                        // A single opened file should give exactly one row in the editor's list.
                        Assert.Equal(1, Denetim<ListView>(editor).Items.Count);
                    }
                });

                KseDosyasi okunan = KseDosyasi.Oku(yol);
                // Stations run from 20 to 60 in steps of 20, which gives three sections.
                Assert.Equal(new[] { 20.0, 40, 60 }, okunan.Kesitler.Select(k => k.Km));
                foreach (KseKesit k in okunan.Kesitler)
                    foreach (double mesafe in new[] { -10.0, 0, 10 })
                        Assert.Equal(100 + 0.01 * k.Km - 0.05 * mesafe, k.Noktalar.Single(n => Math.Abs(n.Mesafe - mesafe) < 1e-6).Kot, 3);
            }
            finally { File.Delete(yol); }
        }

        // Taban z = 100 + 0.1x, karşılaştırma z = 98 + 0.1x (2 m aşağıda, paralel), ikisi de 20 × 10 m:
        // kazı 2 · 200 = 400 m³, dolgu 0. Kazı faktörü 1.25 girilince kazı 500 m³ olur.
        [Fact]
        public void HacimPanelindeIkiParalelDuzlemArasindakiHacimBulunur()
        {
            var yuzeyler = new List<YuzeyNesnesi>
            {
                Dikdortgen("Mevcut", 0, 0, 20, 10, (x, y) => 100 + 0.1 * x),
                Dikdortgen("Proje", 0, 0, 20, 10, (x, y) => 98 + 0.1 * x)
            };
            var hesaplar = new List<HacimHesabi>();
            // This is a static delegate, so the surface source stays set for any later test that
            // reads HacimHesabi.Yuzeyler.
            HacimHesabi.Yuzeyler = () => yuzeyler;
            Arayuz.Calistir(() =>
            {
                using (var form = new HacimPaneliForm(() => hesaplar, () => yuzeyler, null, null))
                {
                    form.Show();
                    // The new calculation takes the two surfaces in list order, which the asserts
                    // that follow check.
                    Denetim<ToolStrip>(form).Items.Cast<ToolStripItem>().Single(i => i.Text == "Yeni Hacim Hesabı").PerformClick();
                    DataGridView tablo = Denetim<DataGridView>(form);
                    Assert.Equal(1, tablo.Rows.Count);
                    // Column 1 is the base surface, column 2 the comparison surface, column 6 the
                    // area (20 × 10 = 200), column 8 the cut (200 × 2 = 400) and column 9 the
                    // fill.
                    Assert.Equal("Mevcut", tablo.Rows[0].Cells[1].Value);
                    Assert.Equal("Proje", tablo.Rows[0].Cells[2].Value);
                    Assert.Equal("400.00", tablo.Rows[0].Cells[8].Value);
                    Assert.Equal("0.00", tablo.Rows[0].Cells[9].Value);
                    Assert.Equal("200.00", tablo.Rows[0].Cells[6].Value);

                    // Column 3 is the cut factor. DoEvents lets queued form processing run before
                    // the stored result is read, and 400 × 1.25 = 500.
                    tablo.Rows[0].Cells[3].Value = "1.25";
                    Application.DoEvents();
                    Assert.Equal(500, hesaplar[0].Kazi, 6);
                    form.Close();   // kapanınca yenileme zamanlayıcısı durur; yalnız Dispose onu sonraki testlere bırakır
                }
            });
        }
    

        // Güzergah 0-100 m, proje kotu 100, kesit aralığı 10 m → 11 kesit. Yalnız proje bandı (2 × 9.2 = 18.4 mm), ızgara
        // 1 m: kot 98-101 → 3 m × 1000 / 100 = 30 mm, başlık 3 × 1.9 = 5.7 mm → görünüm 54.1 mm yüksek; eni 22 + 20 m ×
        // 1000 / 100 + 4 = 226 mm. A3 yatay, antetsiz: kullanılır alan x 22-408, y 12-285; aralar 8 mm. Sütuna 4 görünüm
        // sığar (12 + 4·54.1 + 3·8 = 252.4 ≤ 285, beşincisi 314.5'e taşar), ikinci sütun sığmaz (22 + 226 + 12 + 226 > 408).
        // 11 kesit → 4 + 4 + 3 = 3 pafta. Paftalar PDF'e sayfa sayfa yazılır.
        [Fact]
        public void EnkesitPaftalariKesitSayisinaGorePaftalanipPdfeYazilir()
        {
            var g = DogruGuzergah("Eksen");
            // Two profile points at the same height give the flat project level of 100 along the
            // whole alignment.
            g.Dusey.Add(new DuseyNokta { Km = 0, Kot = 100 });
            g.Dusey.Add(new DuseyNokta { Km = 100, Kot = 100 });
            var paftalar = new KesitPaftalariNesnesi
            {
                Guzergah = g,
                Ayar = new KesitPaftaAyari
                {
                    Kagit = KagitBoyutu.A3, Yatay = true, Antet = false, AlanYazilari = false, KesitAraligi = 10,
                    SolGenislik = 10, SagGenislik = 10, IzgaraAraligi = 1, YatayOlcek = 100, DuseyOlcek = 100
                }
            };

            // Each sheet carries the stations it draws, and the counts must match the fitting
            // worked out above.
            Assert.Equal(new[] { 4, 4, 3 }, paftalar.Paftalar().Select(p => p.Kilometreler.Count));
            Assert.Equal(3, paftalar.PaftaSayisi);
            Assert.Equal(11, paftalar.KesitSayisi);

            string yol = GeciciDosya(".pdf");
            try
            {
                PdfYazici.Yaz(yol, paftalar.Paftalar(), paftalar.Ad);
                // The bytes are read as ASCII only to search for the PDF header and the page-tree
                // count of 3 pages.
                string pdf = Encoding.ASCII.GetString(File.ReadAllBytes(yol));
                Assert.StartsWith("%PDF", pdf);
                Assert.Contains("/Count 3", pdf);
            }
            finally { File.Delete(yol); }
        }
    

        // Güzergah VALNETIX dosyasından okunur: doğuya 100 m'lik doğru, düşeyde km 0'da 99, km 100'de 101 (%2).
        // Tip kesit (-5; -0.1)-(0; 0)-(5; -0.1). Km 20, 40, 60 ve son km 100'deki referans kesitlere proje kesiti: eksen
        // kotu 99.4, 99.8, 100.2, 101; kenarlar 0.1 m aşağıda.
        [Fact]
        public void ProjeKesitiValnetixGuzergahinKotlariylaUretilir()
        {
            // LandXML points are written northing then easting, so "0 100" is 100 m east of the
            // origin. Profile PVIs are station then elevation.
            var landXml = new LandXML
            {
                Alignments = new LandXMLAlignments
                {
                    Alignment = new LandXMLAlignmentsAlignment
                    {
                        name = "Hat", staStart = 0,
                        CoordGeom = new LandXMLAlignmentsAlignmentCoordGeom { Items = new object[] { new LandXMLAlignmentsAlignmentCoordGeomLine { Start = "0 0", End = "0 100", length = 100 } } },
                        Profile = new LandXMLAlignmentsAlignmentProfile
                        {
                            ProfAlign = new LandXMLAlignmentsAlignmentProfileProfAlign
                            {
                                Items = new object[] { new LandXMLAlignmentsAlignmentProfileProfAlignPVI { Value = "0 99" }, new LandXMLAlignmentsAlignmentProfileProfAlignPVI { Value = "100 101" } }
                            }
                        }
                    }
                }
            };
            // Checks the profile before writing: at km 100 the height is 101.
            Assert.Equal(101m, Prfhesap.Duzenleyici(landXml.Alignments.Alignment, 100m));
            string yol = GeciciDosya(".valnetix");
            File.WriteAllText(yol, VALNETIXIcerigi.Duzenleyici(landXml));
            // The reference sections carry only stations with empty point lists, so the stations
            // alone drive the output.
            var referans = new KseDosyasi();
            foreach (double km in new[] { 20.0, 40, 60, 100 })
                referans.Kesitler.Add(new KseKesit { No = km.ToString(), Kilometre = km.ToString("0.000"), Km = km, Noktalar = new List<KseNokta>() });
            var ayar = new ProjeKesitiAyarlari
            {
                GuzergahYolu = yol,
                TipKesitNesneleri = new List<CizimNesnesi>
                {
                    new CizgiNesnesi { BaslangicX = -5, BaslangicY = -0.1, BitisX = 0, BitisY = 0 },
                    new CizgiNesnesi { BaslangicX = 0, BaslangicY = 0, BitisX = 5, BitisY = -0.1 }
                }
            };
            try
            {
                KseDosyasi sonuc = null;
                Arayuz.Calistir(() =>
                {
                    using (var form = new ProjeKesitiForm(referans, ayar))
                    {
                        form.Show();
                        // Clicking the button fills Sonuc, which is read before the form is
                        // disposed.
                        Denetim<Button>(form, b => b.Text == "Proje Enkesiti Oluştur").PerformClick();
                        sonuc = form.Sonuc;
                    }
                });
                Assert.Equal(yol, ayar.GuzergahYolu);
                Assert.Equal(new[] { 20.0, 40, 60, 100 }, sonuc.Kesitler.Select(k => k.Km));
                // The grade is (101 − 99) / 100 = 0.02, so km 40 gives 99 + 0.8 = 99.8 on the axis
                // and 99.7 at the edges. Km 60 gives 100.2 and 100.1.
                Assert.Equal(new[] { 99.7, 99.8, 99.7 }, sonuc.Kesitler[1].Noktalar.Select(n => n.Kot));
                Assert.Equal(new[] { 100.1, 100.2, 100.1 }, sonuc.Kesitler[2].Noktalar.Select(n => n.Kot));
                // The offsets come straight from the template's x values.
                Assert.Equal(new[] { -5.0, 0, 5 }, sonuc.Kesitler[0].Noktalar.Select(n => n.Mesafe));
            }
            finally { File.Delete(yol); }
        }
    }
}
