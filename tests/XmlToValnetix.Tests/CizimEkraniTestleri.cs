/*
 * Drives the main drawing window end to end on the shared STA thread from Arayuz. Each test opens
 * a CizimEkrani through PencereIle, runs its menu items, ribbon buttons or private methods through
 * the reflection helpers, then checks the panel's objects or the files written. A command that
 * opens a modal window does not return until that window closes, so the answers are queued in a
 * Yanitlayici before the click. Its timer answers the next matching modal form, one rule at a
 * time, in the order the rules were added. Temporary files get unique names and are deleted in
 * finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using XmlToValnetix.Arayuz;
using XmlToValnetix.Cizim;
using Xunit;

// Ana pencere, programdaki gibi işlem boyu paylaşılan durumları kurar (HacimHesabi.Yuzeyler, KoridorNesnesi.Yuzeyler,
// CizimStili.EtkinListe...): bunları kendisi kuran testlerle aynı anda koşmasın diye testler sırayla koşar.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XmlToValnetix.Tests
{
    // Ana pencere, lisans denetiminin arkasında Program'ın açtığı gibi kurulur; işler pencerenin kendi menü ve şerit
    // komutlarıyla yapılır. Dosya soran komutlarda Mono'nun dosya penceresine test dosyasının yolu yazılır; açılan
    // pencereler ve ileti kutuları sırayla yanıtlanır.
    public class CizimEkraniTestleri
    {
        /// <summary>
        /// Instance non-public members. NonPublic also covers protected members, which lets the
        /// same flags reach Control's protected OnMouseDown, OnMouseUp and OnClick.
        /// </summary>
        private const BindingFlags Gizli = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// Looks the field up on the object's runtime type only, so it must be declared there. A
        /// misspelt name makes GetField return null, and the call then fails with a
        /// NullReferenceException rather than an assertion.
        /// </summary>
        private static T Alan<T>(object nesne, string ad) => (T)nesne.GetType().GetField(ad, Gizli).GetValue(nesne);

        /// <summary>
        /// Matches by name and argument count only. Single throws when no overload, or more than
        /// one, has that count, and null arguments are passed as they are.
        /// </summary>
        private static object Cagir(object nesne, string ad, params object[] degerler) =>
            nesne.GetType().GetMethods(Gizli).Single(m => m.Name == ad && m.GetParameters().Length == degerler.Length).Invoke(nesne, degerler);

        private static CizimPaneli Panel(CizimEkrani ekran) => Alan<CizimPaneli>(ekran, "cizimPaneli1");

        /// <summary>
        /// The path array is wrapped in an object[] so that Bul receives it as one string[]
        /// argument instead of having it spread as params. A missing item comes back as null, which
        /// the first test checks.
        /// </summary>
        private static ToolStripMenuItem Menu(CizimEkrani ekran, params string[] yol) => (ToolStripMenuItem)Cagir(ekran, "Bul", new object[] { yol });

        /// <summary>
        /// Only builds the path; the file itself is created by the test or by the program. The "N"
        /// format gives 32 hex digits with no dashes.
        /// </summary>
        private static string GeciciDosya(string uzanti) => Path.Combine(Path.GetTempPath(), "ekran_" + Guid.NewGuid().ToString("N") + uzanti);

        /// <summary>Açılan modal pencereleri (dosya penceresi, ileti kutusu, ayar pencereleri) sırayla yanıtlar.</summary>
        private sealed class Yanitlayici : IDisposable
        {
            /// <summary>
            /// This is the WinForms timer, so it ticks on the UI thread's message loop and keeps
            /// firing while a modal dialog runs its own loop.
            /// </summary>
            private readonly Timer _zamanlayici = new Timer { Interval = 100 };
            /// <summary>
            /// Ordered queue of rules: a form matcher plus the action to run on the matching form.
            /// Only the head rule is ever tried.
            /// </summary>
            private readonly List<KeyValuePair<Func<Form, bool>, Action<Form>>> _kurallar = new List<KeyValuePair<Func<Form, bool>, Action<Form>>>();

            public Yanitlayici()
            {
                _zamanlayici.Tick += (s, e) =>
                {
                    // No rules left: modal windows that open now are left alone.
                    if (_kurallar.Count == 0) return;
                    // Of the open modal forms that match the head rule, the most recently opened
                    // wins, so a nested dialog is answered before the window that opened it. A
                    // form that only matches a later rule waits until the rules before it are
                    // used.
                    Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && _kurallar[0].Key(f));
                    if (form == null) return;
                    Action<Form> islem = _kurallar[0].Value;
                    // The rule is removed before its action runs, so the next tick cannot apply it
                    // a second time to the same form.
                    _kurallar.RemoveAt(0);
                    form.BeginInvoke(islem, form);   // iç içe açılan pencereler için zamanlayıcı serbest kalsın
                };
                _zamanlayici.Start();
            }

            /// <summary>
            /// Returns the same instance so rules can be chained in the order the windows are
            /// expected to appear.
            /// </summary>
            public Yanitlayici Ekle(Func<Form, bool> hangi, Action<Form> islem)
            {
                _kurallar.Add(new KeyValuePair<Func<Form, bool>, Action<Form>>(hangi, islem));
                return this;
            }

            /// <summary>Mono'nun dosya penceresinde dosya adı kutusuna yolu yazıp Aç/Kaydet'e basar.</summary>
            public Yanitlayici Dosya(string yol) => Ekle(f => f.GetType().FullName.Contains("CommonDialog"), f =>
            {
                // Finds the file-name box by its label. The box is the plain ComboBox (subclasses
                // excluded) whose top lies within 12 pixels of the label's top.
                Label etiket = f.Controls.OfType<Label>().First(l => l.Text == "File name:");
                f.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && Math.Abs(c.Top - etiket.Top) < 12).Text = yol;
                ((Button)f.AcceptButton).PerformClick();
            });

            /// <summary>Başlığı verilen ileti kutusunu ya da pencereyi verilen sonuçla kapatır; ileti metni saklanır.</summary>
            public Yanitlayici Yanit(string baslik, DialogResult sonuc) => Ekle(f => f.Text == baslik, f =>
            {
                // Reads the private msgbox_text field when the form has one. On other forms the
                // lookup gives null and null is stored, so Iletiler gets one entry per rule
                // answered this way.
                Iletiler.Add(f.GetType().GetField("msgbox_text", Gizli)?.GetValue(f) as string);
                // Setting DialogResult on a modal form closes it and makes ShowDialog return that
                // value.
                f.DialogResult = sonuc;
            });

            public readonly List<string> Iletiler = new List<string>();

            /// <summary>
            /// True once every queued rule has been used. Tests assert it after a command to show
            /// that each expected window actually appeared.
            /// </summary>
            public bool Bitti => _kurallar.Count == 0;

            /// <summary>
            /// Stops the timer; any rules still queued are dropped unused.
            /// </summary>
            public void Dispose() => _zamanlayici.Dispose();
        }

        /// <summary>Ana pencereyi açar, işi yapar, açık kalan pencereleri kapatır (kapanınca zamanlayıcıları durur).</summary>
        private static void PencereIle(Action<CizimEkrani, Yanitlayici> is_)
        {
            // The whole test body runs on the UI thread. An assertion failure inside it reaches
            // the test thread wrapped by Arayuz.Calistir.
            Arayuz.Calistir(() =>
            {
                using (var yanitlayici = new Yanitlayici())
                using (var ekran = new CizimEkrani())
                {
                    ekran.Show();
                    // Lets the window finish showing and laying out before any command runs
                    // against it.
                    Application.DoEvents();
                    try { is_(ekran, yanitlayici); }
                    finally
                    {
                        // Closes windows that commands opened and left open, such as the LAS
                        // viewer or the traverse form. ToList takes a snapshot because closing a
                        // form changes OpenForms.
                        foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != ekran).ToList()) f.Close();
                        // Clears each document's Degisti flag before the window closes, so the
                        // close runs with no document marked as changed.
                        foreach (object belge in Alan<System.Collections.IList>(ekran, "_belgeler")) belge.GetType().GetField("Degisti").SetValue(belge, false);
                        ekran.Close();
                    }
                }
            });
        }

        private static void Tikla(CizimPaneli panel, PointF ekranNoktasi)
        {
            // A single left click at the point; the coordinates are truncated to whole pixels.
            var e = new MouseEventArgs(MouseButtons.Left, 1, (int)ekranNoktasi.X, (int)ekranNoktasi.Y, 0);
            // The protected handlers are called directly, so the click is handled at once, without
            // going through the message queue.
            typeof(Control).GetMethod("OnMouseDown", Gizli).Invoke(panel, new object[] { e });
            typeof(Control).GetMethod("OnMouseUp", Gizli).Invoke(panel, new object[] { e });
        }

        // Menü çubuğunun ana menüleri şeritte sekme olur; her sekmenin düğmeleri bir menü komutunu çalıştırır.
        [Fact]
        public void PencereninMenuVeSeridiKomutlariTasir()
        {
            PencereIle((ekran, yanit) =>
            {
                var menu = Alan<MenuStrip>(ekran, "anaMenuStrip");
                var ustler = menu.Items.OfType<ToolStripMenuItem>().Select(m => m.Text).ToList();
                // Top-level menus in order. "Dosya", "Nokta Bulutu (LAS)" and "Buraj Hesapları"
                // have no tab of the same name, while the ribbon adds "Giriş" and "Araçlar".
                Assert.Equal(new[] { "Dosya", "Çizim", "Düzenle", "Seçim", "Görünüm", "Yol", "Hesap", "Yüzey", "Nokta Bulutu (LAS)", "Buraj Hesapları", "Ekran", "Ayarlar", "Hesabım" }, ustler);
                Assert.False(menu.Visible);   // şerit açıkken menü çubuğu gizli

                var ribbon = Alan<RibbonCubugu>(ekran, "_ribbon");
                Assert.Equal(new[] { "Giriş", "Çizim", "Düzenle", "Seçim", "Görünüm", "Yol", "Hesap", "Yüzey", "Ekran", "Ayarlar", "Hesabım", "Araçlar" },
                    ribbon.Sekmeler.Select(s => s.Ad));
                // No tab is empty.
                Assert.All(ribbon.Sekmeler, s => Assert.NotEmpty(s.Dugmeler()));
                foreach (string[] yol in new[]
                {
                    new[] { "Çizim", "Blok", "Blok Oluştur" }, new[] { "Yol", "Koridor Oluştur" }, new[] { "Yol", "Tip Kesit Editörü" },
                    new[] { "Hesap", "Ortometrik Kottan Elipsoidal Kota" }, new[] { "Ekran", "Giriş Ekranı" }, new[] { "Hesabım", "Güncellemeleri denetle" }
                })
                {
                    ToolStripMenuItem oge = Menu(ekran, yol);
                    Assert.True(oge != null, string.Join(" > ", yol));
                    // The ribbon must hold a button whose Kaynak is this very menu item, so both
                    // run the same command.
                    Assert.Contains(ribbon.Sekmeler.SelectMany(s => s.Dugmeler()), d => d.Kaynak == oge);
                }
            });
        }

        // Dosya > Kaydet yeni çizimde dosya adı sorar ve CZM yazar; Dosya > Aç onu yeni sekmede açar. Dosya > Ekle bir
        // DXF'in objelerini tabakalarıyla aktif çizime ekler.
        [Fact]
        public void CizimCzmOlarakKaydedilirYeniSekmedeAcilirVeDxfEklenir()
        {
            string czm = GeciciDosya(".czm"), dxf = GeciciDosya(".dxf");
            // A minimal DXF: one LINE on layer YOL from (0, 0, 0) to (30, 40, 0), so its length is
            // 50.
            File.WriteAllText(dxf, string.Join("\n", "0", "SECTION", "2", "ENTITIES", "0", "LINE", "8", "YOL", "10", "0", "20", "0", "30", "0",
                "11", "30", "21", "40", "31", "0", "0", "ENDSEC", "0", "EOF") + "\n");
            try
            {
                PencereIle((ekran, yanit) =>
                {
                    CizimPaneli panel = Panel(ekran);
                    panel.Nesneler.Add(new CizgiNesnesi { BaslangicX = 10, BaslangicY = 20, BitisX = 110, BitisY = 20 });
                    panel.Nesneler.Add(new DaireNesnesi { MerkezX = 50, MerkezY = 50, Yaricap = 5 });
                    // Records the objects just added directly to Nesneler as a change of the
                    // drawing.
                    panel.DegisiklikKaydet();

                    // The answer is queued before the click because PerformClick blocks while the
                    // save dialog is open.
                    yanit.Dosya(czm);
                    Menu(ekran, "Dosya", "Kaydet").PerformClick();
                    Assert.True(File.Exists(czm));

                    yanit.Dosya(czm);
                    Menu(ekran, "Dosya", "Aç").PerformClick();
                    // Opening the saved file adds a second document, and the window title carries
                    // its file name.
                    Assert.Equal(2, Alan<System.Collections.IList>(ekran, "_belgeler").Count);
                    Assert.Equal(Path.GetFileName(czm), ekran.Text.Substring("Çizim Ekranı - ".Length));
                    // The panel now shows the opened document: exactly one line and one circle,
                    // read back with the values that were saved.
                    CizgiNesnesi cizgi = panel.Nesneler.OfType<CizgiNesnesi>().Single();
                    Assert.Equal(new[] { 10.0, 20, 110, 20 }, new[] { cizgi.BaslangicX, cizgi.BaslangicY, cizgi.BitisX, cizgi.BitisY });
                    Assert.Equal(5, panel.Nesneler.OfType<DaireNesnesi>().Single().Yaricap);

                    yanit.Dosya(dxf);
                    Menu(ekran, "Dosya", "Ekle").PerformClick();
                    CizgiNesnesi eklenen = panel.Nesneler.OfType<CizgiNesnesi>().Single(c => c != cizgi);
                    Assert.Equal("YOL", eklenen.Tabaka.Ad);
                    // Only the length, sqrt(30² + 40²) = 50, is compared, not the coordinates.
                    Assert.Equal(50, Math.Sqrt(Math.Pow(eklenen.BitisX - eklenen.BaslangicX, 2) + Math.Pow(eklenen.BitisY - eklenen.BaslangicY, 2)), 6);
                });
            }
            finally { File.Delete(czm); File.Delete(dxf); }
        }

        // LandXML İçe Aktar: 100 m'lik doğru güzergah (km 0 + 100) ve 2 üçgenli yüzey çizime eklenir; güzergaha kilometre
        // etiketi konur. Yüzeyde (10; 10) noktasının kotu, (0;0)-(100;0)-(0;100) üçgeninin z = 50 + 0.1x düzleminde 51'dir.
        [Fact]
        public void LandXmlIleGuzergahVeYuzeyIceAktarilir()
        {
            string xml = GeciciDosya(".xml");
            File.WriteAllText(xml, @"<?xml version=""1.0"" encoding=""utf-8""?>
<LandXML xmlns=""http://www.landxml.org/schema/LandXML-1.2"" version=""1.2"">
  <Surfaces>
    <Surface name=""Zemin"">
      <Definition surfType=""TIN"">
        <Pnts><P id=""1"">0 0 50</P><P id=""2"">0 100 60</P><P id=""3"">100 100 60</P><P id=""4"">100 0 50</P></Pnts>
        <Faces><F>1 2 4</F><F>2 3 4</F></Faces>
      </Definition>
    </Surface>
  </Surfaces>
  <Alignments>
    <Alignment name=""EKSEN"" length=""100"" staStart=""0"">
      <CoordGeom><Line length=""100""><Start>50 0</Start><End>50 100</End></Line></CoordGeom>
    </Alignment>
  </Alignments>
</LandXML>");
            try
            {
                PencereIle((ekran, yanit) =>
                {
                    // Two rules in order: the file dialog first, then the window titled "LandXML
                    // İçe Aktar", which is accepted.
                    yanit.Dosya(xml).Yanit("LandXML İçe Aktar", DialogResult.OK);
                    Menu(ekran, "Dosya", "İçe Aktar", "LandXML İçe Aktar").PerformClick();
                    Assert.True(yanit.Bitti);

                    CizimPaneli panel = Panel(ekran);
                    GuzergahNesnesi guzergah = panel.Nesneler.OfType<GuzergahNesnesi>().Single();
                    Assert.Equal("EKSEN", guzergah.Ad);
                    Assert.Equal(100, guzergah.ToplamUzunluk, 6);
                    // The station label refers to the same alignment object that was imported.
                    Assert.Same(guzergah, panel.Nesneler.OfType<GuzergahEtiketNesnesi>().Single().Guzergah);
                    YuzeyNesnesi yuzey = panel.Nesneler.OfType<YuzeyNesnesi>().Single();
                    Assert.Equal(4, yuzey.NoktaSayisi);
                    Assert.Equal(2, yuzey.UcgenSayisi);
                    Assert.Equal(51, yuzey.UcgenKotu(10, 10), 6);
                });
            }
            finally { File.Delete(xml); }
        }

        // Şeritteki Çizgi düğmesi çizgi aracını açar; iki tıklamayla çizgi çizilir, Geri Al siler, İleri Al geri getirir.
        [Fact]
        public void CizgiCizilirGeriAlinirIleriAlinir()
        {
            PencereIle((ekran, yanit) =>
            {
                CizimPaneli panel = Panel(ekran);
                // Takes the first ribbon tab's button whose source menu item is "Çizgi Çiz" and
                // fires its OnClick through reflection.
                RibbonDugmesi cizgiDugmesi = Alan<RibbonCubugu>(ekran, "_ribbon").Sekmeler.First().Dugmeler().First(d => d.Kaynak?.Text == "Çizgi Çiz");
                typeof(Control).GetMethod("OnClick", Gizli).Invoke(cizgiDugmesi, new object[] { EventArgs.Empty });
                Assert.Equal(CizimAraci.Cizgi, panel.AktifArac);

                // Ölçme koordinatlarında tıklanan nokta tam (double) duyarlıkla alınır.
                panel.Gorunum.OfsetX = 512345.678; panel.Gorunum.OfsetY = 4412345.678;
                // Two screen points in pixels. With the offsets set above they map to world
                // coordinates around 512 000 / 4 400 000.
                PointF a = new PointF(100, 100), b = new PointF(300, 200);
                Tikla(panel, a);
                Tikla(panel, b);
                CizgiNesnesi cizgi = panel.Nesneler.OfType<CizgiNesnesi>().Single();
                panel.Gorunum.EkrandanDunyayaHassas(a, panel.Width, panel.Height, out double ax, out double ay);
                panel.Gorunum.EkrandanDunyayaHassas(b, panel.Width, panel.Height, out double bx, out double by);
                // Exact double equality: the expected values come from the same precise
                // conversion, so a float path would fail at these magnitudes.
                Assert.Equal(new[] { ax, ay, bx, by }, new[] { cizgi.BaslangicX, cizgi.BaslangicY, cizgi.BitisX, cizgi.BitisY });

                Menu(ekran, "Düzenle", "Geri Al").PerformClick();
                Assert.Empty(panel.Nesneler.OfType<CizgiNesnesi>());
                Menu(ekran, "Düzenle", "İleri Al").PerformClick();
                // Redo brings back the same instance, not a copy.
                Assert.Same(cizgi, panel.Nesneler.OfType<CizgiNesnesi>().Single());
            });
        }

        // Seçili iki çizgiden Blok Oluştur: baz noktası objelerin en küçük köşesi (10; 5). Bloğu Düzenle bloğun objelerini
        // çizime alır, çizimin geri kalanı arka plana çekilir; Kaydet ve Kapat bloğu yeni objelerle yeniler, aynı adlı ve
        // 100 m doğuya kaydırılmış kopyası da aynı değişikliği alır. Geri Al eski bloğu geri getirir.
        [Fact]
        public void BlokOlusturulurDuzenlenirKopyasiGuncellenir()
        {
            PencereIle((ekran, yanit) =>
            {
                CizimPaneli panel = Panel(ekran);
                // The two lines meet at (20, 5) and are both selected. The circle is not selected
                // and must stay outside the block.
                var c1 = new CizgiNesnesi { BaslangicX = 10, BaslangicY = 5, BitisX = 20, BitisY = 5, Secili = true };
                var c2 = new CizgiNesnesi { BaslangicX = 20, BaslangicY = 5, BitisX = 20, BitisY = 15, Secili = true };
                var digerObje = new DaireNesnesi { MerkezX = 0, MerkezY = 0, Yaricap = 1 };
                panel.Nesneler.AddRange(new CizimNesnesi[] { digerObje, c1, c2 });
                panel.DegisiklikKaydet();

                // Answers the block-name dialog by typing KAPI into its first text box and
                // accepting.
                yanit.Ekle(f => f.Text == "Blok Oluştur", f =>
                {
                    f.Controls.OfType<TextBox>().First().Text = "KAPI";
                    ((Button)f.AcceptButton).PerformClick();
                });
                Menu(ekran, "Çizim", "Blok", "Blok Oluştur").PerformClick();
                BlokNesnesi blok = panel.Nesneler.OfType<BlokNesnesi>().Single();
                Assert.Equal("KAPI", blok.Ad);
                // The insertion point (10, 5) is the smallest X and the smallest Y over both
                // lines, which span X 10–20 and Y 5–15.
                Assert.Equal(new[] { 10.0, 5 }, new[] { blok.KonumX, blok.KonumY });
                Assert.Equal(new CizimNesnesi[] { c1, c2 }, blok.Ogeler);
                // The selected lines are moved into the block and are no longer loose objects on
                // the panel.
                Assert.DoesNotContain(c1, panel.Nesneler);

                BlokNesnesi kopya = blok.Kopyala();
                // The copy is moved 100 east, from source (0, 0) to target (100, 0).
                new Donusum { KaynakX = 0, KaynakY = 0, HedefX = 100, HedefY = 0 }.Uygula(kopya);
                panel.Nesneler.Add(kopya);
                panel.DegisiklikKaydet();

                // Only the original block is selected, so only it is opened for editing.
                foreach (CizimNesnesi n in panel.Nesneler) n.Secili = n == blok;
                Menu(ekran, "Çizim", "Blok", "Bloğu Düzenle").PerformClick();
                // While the block is being edited, the panel holds just the block's two lines, and
                // the rest of the drawing sits in ArkaPlanNesneleri.
                Assert.Equal(2, panel.Nesneler.Count);
                Assert.Contains(digerObje, panel.ArkaPlanNesneleri);
                // Picks the vertical line, c2, by its end Y of 15 and moves that end to 25.
                CizgiNesnesi duzenlenen = panel.Nesneler.OfType<CizgiNesnesi>().Single(c => c.BitisY == 15);
                duzenlenen.BitisY = 25;
                panel.DegisiklikKaydet();

                // Düzenleme açıkken çizimi kapatmak sorulur; İptal edilirse düzenleme sürer.
                yanit.Yanit("Blok Düzenle", DialogResult.Cancel);
                Menu(ekran, "Dosya", "Kapat").PerformClick();
                Assert.True(yanit.Bitti);
                // After the cancel, the edited line is still on the panel, once.
                Assert.Equal(new[] { duzenlenen }, panel.Nesneler.Where(n => n == duzenlenen));

                // Saving clears the background, and both blocks now carry the edited line.
                Menu(ekran, "Çizim", "Blok", "Kaydet ve Kapat").PerformClick();
                Assert.Null(panel.ArkaPlanNesneleri);
                List<BlokNesnesi> bloklar = panel.Nesneler.OfType<BlokNesnesi>().ToList();
                Assert.Equal(2, bloklar.Count);
                // The original block at X 10 has the line end (20, 25). The copy at X 110 has
                // (120, 25): the same change, shifted 100 east.
                Assert.Contains(bloklar, b => b.KonumX == 10 && b.Ogeler.OfType<CizgiNesnesi>().Any(c => c.BitisX == 20 && c.BitisY == 25));
                Assert.Contains(bloklar, b => b.KonumX == 110 && b.Ogeler.OfType<CizgiNesnesi>().Any(c => c.BitisX == 120 && c.BitisY == 25));

                Menu(ekran, "Düzenle", "Geri Al").PerformClick();
                Assert.Contains(blok, panel.Nesneler);
                // Undo puts back the original block instance with the line end at 15.
                Assert.Equal(15, blok.Ogeler.OfType<CizgiNesnesi>().Max(c => c.BitisY));
            });
        }

        // Yol > Koridor Oluştur: düz arazi z = 100, proje kotu 98, 10 m platform, 1/1 şevler. Km 40'taki kazı alanı
        // (10 + 14) / 2 · 2 = 24 m²; koridor yüzeyi koridordan üretilir, koridor değişince güncel değildir ve güncellenir.
        [Fact]
        public void GuzergahVeTipKesittenKoridorOlusturulur()
        {
            PencereIle((ekran, yanit) =>
            {
                CizimPaneli panel = Panel(ekran);
                var g = KesitTestleri.DogruGuzergah("Yol");
                g.Dusey.Add(new DuseyNokta { Km = 0, Kot = 98 });
                g.Dusey.Add(new DuseyNokta { Km = 100, Kot = 98 });
                var p = new PlatformTanimi { Ad = "10 m" };
                // Axis point of the platform; the other points hang off it through OncekiNo.
                var eks = new KesitNoktasi { No = p.YeniNo(), Kod = "EKS", Tip = NoktaGeometriTipi.DxDy };
                p.Noktalar.Add(eks);
                foreach (int yon in new[] { 1, -1 })
                {
                    // For each side, an edge point 5 m out from the axis at 0 slope, followed by a
                    // point that applies the side slope (Sola on the left), so the platform is 10
                    // m wide.
                    var kenar = new KesitNoktasi { No = p.YeniNo(), OncekiNo = eks.No, Kod = "KNR", Tip = NoktaGeometriTipi.EgimDx, Dx = 5 * yon, Egim = 0 };
                    p.Noktalar.Add(kenar);
                    p.Noktalar.Add(new KesitNoktasi { No = p.YeniNo(), OncekiNo = kenar.No, Tip = NoktaGeometriTipi.SevUygula, Sola = yon < 0 });
                }
                g.TipKesit.Platformlar.Add(new PlatformAraligi { BaslangicKm = 0, BitisKm = 100, Platform = p });
                // One cut step and one fill step, both with slope 1.
                g.TipKesit.Sevler.Add(new SevAraligi { BaslangicKm = 0, BitisKm = 100, Sev = new SevTanimi { Kazi = { new SevKademesi { Egim = 1 } }, Dolgu = { new SevKademesi { Egim = 1 } } } });
                panel.Nesneler.Add(g);
                // Flat ground at z = 100 over X −20 to 120 and Y −40 to 40, covering the whole
                // alignment and the slopes.
                panel.Nesneler.Add(KesitTestleri.Dikdortgen("Zemin", -20, -40, 120, 40, (x, y) => 100));
                panel.DegisiklikKaydet();

                // Accepts the corridor form as it opens, with its default choices.
                yanit.Ekle(f => f is KoridorOlusturForm, f => ((Button)f.AcceptButton).PerformClick());
                Menu(ekran, "Yol", "Koridor Oluştur").PerformClick();
                KoridorNesnesi koridor = panel.Nesneler.OfType<KoridorNesnesi>().Single();
                Assert.Equal("Yol Koridor", koridor.Ad);
                Assert.Equal("Zemin", koridor.AraziYuzeyi);
                KoridorKesiti kesit = koridor.Kesitler().Single(k => Math.Abs(k.Km - 40) < 1e-6);
                Assert.True(kesit.Gecerli, kesit.Hata);
                // A cut 2 m deep (100 − 98): the 10 m base widens by 2 m on each 1/1 slope to a 14
                // m top.
                Assert.Equal(24, kesit.KaziAlani, 3);
                Assert.Equal(0, kesit.DolguAlani, 3);

                // Private method reached through reflection; Cagir matches it by its six
                // arguments.
                YuzeyNesnesi yuzey = (YuzeyNesnesi)Cagir(ekran, "KoridorYuzeyiEkle", ekran, koridor, "Üst", true, null, null);
                Assert.Same(koridor, yuzey.KoridorKaynagi.Koridor);
                // Null status means the surface is up to date with the corridor.
                Assert.Null(Cagir(ekran, "KoridorYuzeyiDurumu", yuzey));
                // Raising the profile end to 99 changes the corridor, so the surface reports a
                // status until it is updated.
                g.Dusey[1].Kot = 99;
                Assert.NotNull(Cagir(ekran, "KoridorYuzeyiDurumu", yuzey));
                Cagir(ekran, "KoridorYuzeyleriniGuncelle");
                Assert.Null(Cagir(ekran, "KoridorYuzeyiDurumu", yuzey));
            });
        }

        // Durum çubuğundaki koordinat sistemi: ITRF96 seçilir, dilim Dilim Haritası'nda 31.6° boylama tıklanarak bulunur.
        // 3° dilimler 28.5°–31.5° (DOM 30) ve 31.5°–34.5° (DOM 33) arasında olduğundan seçilen dilim TM33'tür.
        [Fact]
        public void KoordinatSistemiDilimHaritasindanSecilir()
        {
            PencereIle((ekran, yanit) =>
            {
                yanit.Ekle(f => f is KoordinatSistemiForm, f =>
                {
                    // Selects ITRF96 by its position in the enum, which assumes the combo box
                    // lists the enum values in that order.
                    f.Controls.OfType<ComboBox>().First().SelectedIndex = Array.IndexOf(Enum.GetValues(typeof(Projeksiyon.ProjeksiyonSistemi)), Projeksiyon.ProjeksiyonSistemi.Itrf96);
                    // The map window opens while this rule's action is still running. BeginInvoke
                    // has left the timer free, so the second rule answers the map, and the accept
                    // click here runs only after the map closes.
                    f.Controls.OfType<Button>().Single(b => b.Text.StartsWith("Dilim Haritası")).PerformClick();
                    ((Button)f.AcceptButton).PerformClick();
                }).Ekle(f => f is DilimHaritasiForm, f =>
                {
                    Control harita = f.Controls.OfType<Panel>().Single(c => c.Dock == DockStyle.Fill);
                    var alan = (RectangleF)f.GetType().GetMethod("HaritaAlani", Gizli).Invoke(f, null);
                    // The map spans longitudes 25.0° to 45.5° across its width, so 31.6° lies (6.6
                    // / 20.5) ≈ 0.32 of the way across. The click is made at mid-height.
                    int x = (int)Math.Round(alan.Left + (31.6 - 25.0) / (45.5 - 25.0) * alan.Width), y = (int)(alan.Top + alan.Height / 2);
                    // The press goes to the panel filling the window, which is the map itself.
                    typeof(Control).GetMethod("OnMouseDown", Gizli).Invoke(harita, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
                    ((Button)f.AcceptButton).PerformClick();
                });
                ToolStripStatusLabel etiket = Alan<ToolStripStatusLabel>(ekran, "koordinatSistemiLabel");
                // Clicking the status bar label opens the coordinate system window, and the queued
                // rules answer it.
                etiket.PerformClick();
                Assert.True(yanit.Bitti);
                Assert.Equal("ITRF96 (TUREF) / TM33 - 3° (EPSG:5255)", etiket.Text);
            });
        }

        // Hesap > Ortometrik Kottan Elipsoidal Kota: ondülasyon yüzeyi (her yerde N = 36.5) seçilir; yüzeyin üstündeki
        // noktanın kotuna N eklenir (100 → 136.5), yüzeyin dışındaki nokta (koordinat sistemi tanımsız, jeoit modeli
        // kullanılamaz) değişmez ve raporda sayılır.
        [Fact]
        public void KotlarOndulasyonYuzeyiyleElipsoidalKotaCevrilir()
        {
            PencereIle((ekran, yanit) =>
            {
                CizimPaneli panel = Panel(ekran);
                // Constant undulation surface N = 36.5 over X 0–100 and Y 0–100. Point 1 at (40,
                // 60) lies inside it; point 2 at (400, 60) lies outside.
                var ondulasyon = KesitTestleri.Dikdortgen("N", 0, 0, 100, 100, (x, y) => 36.5);
                var icteki = new NoktaNesnesi { NoktaAdi = "1", X = 40, Y = 60, Z = 100 };
                var distaki = new NoktaNesnesi { NoktaAdi = "2", X = 400, Y = 60, Z = 100 };
                panel.Nesneler.AddRange(new CizimNesnesi[] { ondulasyon, icteki, distaki });
                panel.DegisiklikKaydet();

                // The report message box has the same title, so it is excluded here. The first
                // rule then takes the settings window, and Yanit takes the report.
                yanit.Ekle(f => f.Text == "Ortometrik Kottan Elipsoidal Kota" && !f.GetType().Name.Contains("MessageBox"), f =>
                {
                    f.Controls.OfType<CheckBox>().First().Checked = true;
                    ((Button)f.AcceptButton).PerformClick();
                }).Yanit("Ortometrik Kottan Elipsoidal Kota", DialogResult.OK);
                Menu(ekran, "Hesap", "Ortometrik Kottan Elipsoidal Kota").PerformClick();
                Assert.True(yanit.Bitti);
                Assert.Equal(136.5, icteki.Z, 6);
                Assert.Equal(100, distaki.Z, 6);
                // Exactly one message was read, and it counts the one point outside the surface.
                Assert.Contains("1 noktada ondülasyon bulunamadı", yanit.Iletiler.Single());
            });
        }

        // Hesabım > Güncellemeleri denetle sürüm dosyasını dağıtım sunucusunda arar; sunucuya ulaşılamaz, bu bildirilir.
        [Fact]
        public void GuncellemeDenetimiSunucuyaUlasilamadiginiBildirir()
        {
            PencereIle((ekran, yanit) =>
            {
                yanit.Yanit("Güncellemeleri Denetle", DialogResult.OK);
                Menu(ekran, "Hesabım", "Güncellemeleri denetle").PerformClick();
                // The check does not finish inside the click. The loop keeps pumping messages for
                // up to 300 × 100 ms = 30 s, until the message box rule has been used.
                for (int i = 0; i < 300 && !yanit.Bitti; i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
                Assert.Contains("Güncelleme sunucusuna ulaşılamıyor", yanit.Iletiler.Single());
            });
        }

        // Nokta Bulutu (LAS) ana menü komutu LAS görüntüleyicisini, Ekran > Giriş Ekranı dönüştürücü ekranını açar.
        [Fact]
        public void LasGoruntuleyicisiVeGirisEkraniAcilir()
        {
            PencereIle((ekran, yanit) =>
            {
                // The LAS command is a top-level menu item with no path, so it is clicked straight
                // from the menu strip.
                Alan<MenuStrip>(ekran, "anaMenuStrip").Items.OfType<ToolStripMenuItem>().Single(m => m.Text == "Nokta Bulutu (LAS)").PerformClick();
                Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is Las.LasGoruntuleyiciForm && f.Visible);
                Menu(ekran, "Ekran", "Giriş Ekranı").PerformClick();
                Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is XmlToValnetixUI && f.Visible);
            });
        }

        // Hesap > Poligon Hesabı, Noktaları Çizime Aktar: tablonun Y (sağa) sütunu çizimin X'i (doğu), X (yukarı) sütunu
        // çizimin Y'si (kuzey) olur.
        [Fact]
        public void PoligonNoktalariCizimeDoguKuzeyOlarakAktarilir()
        {
            PencereIle((ekran, yanit) =>
            {
                Menu(ekran, "Hesap", "Poligon Hesabı").PerformClick();
                // The traverse window is not modal, so it is found among the open forms instead of
                // through a rule.
                PoligonHesabiForm form = Application.OpenForms.OfType<PoligonHesabiForm>().Single();
                // Row: name B, with 1000 in the table's Y column and 1100 in its X column.
                Alan<DataGridView>(form, "_koordinatlar").Rows.Add("B", "1000", "1100");
                // Exports the points to the drawing.
                Cagir(form, "CizimeAktar");
                NoktaNesnesi b = Panel(ekran).Nesneler.OfType<NoktaNesnesi>().Single(n => n.NoktaAdi == "B");
                // The Y column becomes drawing X (1000) and the X column becomes drawing Y (1100).
                Assert.Equal(new[] { 1000.0, 1100 }, new[] { b.X, b.Y });
            });
        }

        // Çizim > Ölçülendirme > Ölçü Stilleri: dört düğmenin dördü de düğme şeridinin içinde kalır.
        [Fact]
        public void OlcuStiliPenceresiDugmelerininHepsiniGosterir()
        {
            // Filled inside the dialog rule on the UI thread and checked after the window has been
            // closed.
            List<string> gorunen = null;
            PencereIle((ekran, yanit) =>
            {
                yanit.Ekle(f => f is OlcuStiliForm, f =>
                {
                    FlowLayoutPanel serit = f.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<FlowLayoutPanel>()).Single();
                    // A button counts as shown only when its bottom edge lies within the strip's
                    // client height, so a button wrapped onto a hidden row is left out.
                    gorunen = serit.Controls.OfType<Button>().Where(d => d.Bottom <= serit.ClientSize.Height).Select(d => d.Text).ToList();
                    // Closing the modal style window lets the menu command return.
                    f.Close();
                });
                Menu(ekran, "Çizim", "Ölçülendirme", "Ölçü Stilleri").PerformClick();
            });
            Assert.Equal(new[] { "Aktif Yap", "Yeni...", "Yeniden Adlandır...", "Sil" }, gorunen);
        }

        // Dosya > İçe Aktar > Google Earth İçe Aktar ve JSON İçe Aktar: aktarılan objeler bir değişiklik olarak kaydedilir,
        // Geri Al aktarmayı geri alır. TKGM parsel GeoJSON'unun halka köşeleri (boylam, enlem) çizgi, ada/parsel no yazı olur.
        [Fact]
        public void GoogleEarthVeJsonAktarmasiGeriAlinir()
        {
            string kml = GeciciDosya(".kml"), json = GeciciDosya(".json");
            // KML coordinates are longitude, latitude, altitude.
            File.WriteAllText(kml, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><kml xmlns=\"http://www.opengis.net/kml/2.2\"><Document><Placemark>"
                + "<LineString><coordinates>32.85,39.92,0 32.851,39.921,0</coordinates></LineString></Placemark></Document></kml>");
            // A GeoJSON polygon ring of three corners in (longitude, latitude), with the ada and
            // parsel numbers in its properties.
            File.WriteAllText(json, "{\"type\":\"FeatureCollection\",\"features\":[{\"type\":\"Feature\",\"geometry\":{\"type\":\"Polygon\",\"coordinates\":"
                + "[[[32.85,39.92],[32.851,39.92],[32.851,39.921]]]},\"properties\":{\"adaNo\":\"123\",\"parselNo\":\"4\",\"alan\":\"1.000,00\"}}]}");
            try
            {
                PencereIle((ekran, yanit) =>
                {
                    CizimPaneli panel = Panel(ekran);
                    foreach (string[] aktarma in new[] { new[] { kml, "Google Earth İçe Aktar" }, new[] { json, "JSON İçe Aktar" } })
                    {
                        yanit.Dosya(aktarma[0]);
                        Menu(ekran, "Dosya", "İçe Aktar", aktarma[1]).PerformClick();
                        // Each import starts from an empty panel, because the previous one was
                        // undone.
                        Assert.NotEmpty(panel.Nesneler);
                        if (aktarma[0] == json)
                        {
                            Assert.Equal("123/4", panel.Nesneler.OfType<YaziNesnesi>().Single().Metin);
                            // Some edge ends at the third corner, with longitude and latitude
                            // taken as drawing X and Y within 1e-5.
                            Assert.Contains(panel.Nesneler.OfType<CizgiNesnesi>(), c => Math.Abs(c.BitisX - 32.851) < 1e-5 && Math.Abs(c.BitisY - 39.921) < 1e-5);
                        }
                        Menu(ekran, "Düzenle", "Geri Al").PerformClick();
                        // A single undo removes everything the import added, so the import was
                        // recorded as one change.
                        Assert.Empty(panel.Nesneler);
                    }
                });
            }
            finally { File.Delete(kml); File.Delete(json); }
        }
    }
}
