/*
 * Drives a drawing panel with simulated left-button mouse events to check three behaviours: window
 * versus crossing selection, moving a selection with the Kaydır tool with undo and redo, and
 * drawing a block after rotated text. Each test builds a Panel whose view maps one pixel to one
 * world unit with world y pointing up, so the coordinates in the tests read as drawing
 * coordinates. The protected mouse handlers are reached here only through the Panel helpers, which
 * are called in press, move, release order like a real drag.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;
using Xunit;

namespace XmlToValnetix.Tests
{
    // Çizim paneli: fareyle pencere/kesişim seçimi, Kaydır aracıyla taşıma ve geri alma. Görünüm, ekran pikseli
    // dünya koordinatına tam denk gelecek biçimde kurulur: 400x300 panel, ölçek 1, merkez (200, 150) →
    // ekran (x, 300 − y).
    public class CizimPaneliTestleri
    {
        /// <summary>
        /// Subclass that lets the tests call the protected OnMouse* handlers directly. Its
        /// constructor fixes size 400x300, scale 1 and offset (200, 150), and the helper methods
        /// below depend on that fixed height when they flip y.
        /// </summary>
        private sealed class Panel : CizimPaneli
        {
            public Panel()
            {
                Size = new Size(400, 300);
                Gorunum.Olcek = 1;
                Gorunum.OfsetX = 200;
                Gorunum.OfsetY = 150;
            }

            /// <summary>
            /// Each helper takes world coordinates and sends pixel (x, 300 − y), using the panel
            /// height; world (50, 200) becomes pixel (50, 100). If Size or Gorunum in the
            /// constructor changes but this 300 does not, every click lands somewhere else.
            /// </summary>
            public void Bas(int x, int y) => OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, 300 - y, 0));
            public void Surukle(int x, int y) => OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x, 300 - y, 0));
            public void Birak(int x, int y) => OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, 300 - y, 0));
            /// <summary>
            /// Press and release at the same spot with no move in between, so the panel sees a
            /// click, not a drag.
            /// </summary>
            public void Tikla(int x, int y) { Bas(x, y); Birak(x, y); }
        }

        [Fact]
        public void PencereSecimiIcindekileriKesisimSecimiDegenleriSecer()
        {
            Arayuz.Calistir(() =>
            {
                using (var panel = new Panel())
                {
                    // World extents: the line spans x 60..140 and y 60..100; the circle spans x
                    // 170..230 and y 120..180; the polyline runs along y = 80 from x 150 to 300;
                    // the point at (350, 250) lies past the box's far corner (250, 200).
                    var cizgi = new CizgiNesnesi { BaslangicX = 60, BaslangicY = 60, BitisX = 140, BitisY = 100 };
                    var daire = new DaireNesnesi { MerkezX = 200, MerkezY = 150, Yaricap = 30 };
                    var coklu = new CokluDogruNesnesi();
                    coklu.Koseler.Add(new CokluDogruKosesi { X = 150, Y = 80 });
                    coklu.Koseler.Add(new CokluDogruKosesi { X = 300, Y = 80 });
                    var nokta = new NoktaNesnesi { X = 350, Y = 250, NoktaAdi = "D1" };
                    panel.Nesneler.AddRange(new CizimNesnesi[] { cizgi, daire, coklu, nokta });

                    // Soldan sağa pencere (50,50)-(250,200): çizgi ve daire tam içinde; çoklu doğrunun ucu (300, 80) dışarıda.
                    panel.Bas(50, 200);
                    panel.Surukle(250, 50);
                    panel.Birak(250, 50);
                    // Where keeps the order of Nesneler, so each expected array lists objects in
                    // the order they were added.
                    Assert.Equal(new CizimNesnesi[] { cizgi, daire }, panel.Nesneler.Where(n => n.Secili));

                    // Sağdan sola aynı pencere kesişim seçimidir: pencereye değen çoklu doğru da seçilir, nokta yine dışarıda.
                    panel.Bas(250, 200);
                    panel.Surukle(50, 50);
                    panel.Birak(50, 50);
                    Assert.Equal(new CizimNesnesi[] { cizgi, daire, coklu }, panel.Nesneler.Where(n => n.Secili));
                }
            });
        }

        // Döndürülmüş yazıdan (ölçü yazısı gibi) sonra çizilen blok da görünür: Mono'da Save/Restore sonrası
        // VisibleClipBounds kayar, blok öğelerini ona göre elerse hiçbiri çizilmez.
        [Fact]
        public void DondurulmusYazidanSonrakiBlokCizilir()
        {
            Arayuz.Calistir(() =>
            {
                using (var panel = new Panel())
                using (var resim = new Bitmap(400, 300))
                {
                    // The rotated, centred text is added before the block, so the block is drawn
                    // after it, which is the order this test checks.
                    panel.Nesneler.Add(new YaziNesnesi { KonumX = 50, KonumY = 50, Metin = "111.80", Yukseklik = 10, Donus = 30, HizaYatay = YatayHizalama.Orta });
                    var blok = new BlokNesnesi { Ad = "KUTU", KonumX = 350, KonumY = 20, OzelRenk = Color.Red };
                    blok.Ogeler.Add(new CizgiNesnesi { BaslangicX = 350, BaslangicY = 20, BitisX = 390, BitisY = 20, OzelRenk = Color.Red });
                    panel.Nesneler.Add(blok);

                    // DrawToBitmap renders the whole panel off screen. The check below scans five
                    // rows, 278 to 282, around the expected row 280 at x = 370, the middle of the
                    // block's line, so a line one or two pixels off still passes; a pixel counts
                    // when R > 200 and G < 120.
                    panel.DrawToBitmap(resim, new Rectangle(0, 0, 400, 300));

                    // Çizgi ekranda y = 300 − 20 = 280 satırında, x = 350..390 arasında.
                    Assert.Contains(Enumerable.Range(278, 5), y => resim.GetPixel(370, y).R > 200 && resim.GetPixel(370, y).G < 120);
                }
            });
        }

        [Fact]
        public void KaydirilanCizgiGeriAlinincaEskiKoordinatlarinaDoner()
        {
            Arayuz.Calistir(() =>
            {
                using (var panel = new Panel { GeriAlAcik = true })
                {
                    var cizgi = new CizgiNesnesi { BaslangicX = 100, BaslangicY = 100, BitisX = 200, BitisY = 150 };
                    panel.Nesneler.Add(cizgi);
                    // History is cleared after the line is added, so the single GeriAl below is
                    // expected to revert the move and not the setup.
                    panel.GecmisiTemizle();

                    panel.Tikla(150, 125);                 // çizginin ortası: seçer
                    Assert.True(cizgi.Secili);
                    panel.AktifArac = CizimAraci.Kaydir;
                    // With the line selected, Kaydır takes a base click and a target click; the
                    // offset (330 − 300, 90 − 50) = (+30, +40) is added to both ends: (100, 100)
                    // becomes (130, 140) and (200, 150) becomes (230, 190).
                    panel.Tikla(300, 50);                  // taban noktası
                    panel.Tikla(330, 90);                  // ikinci nokta: (+30, +40)
                    Assert.Equal(new[] { 130.0, 140.0, 230.0, 190.0 }, new[] { cizgi.BaslangicX, cizgi.BaslangicY, cizgi.BitisX, cizgi.BitisY });
                    // Once the two clicks complete the move, the panel is expected to fall back to
                    // the Sec tool.
                    Assert.Equal(CizimAraci.Sec, panel.AktifArac);

                    panel.GeriAl();
                    Assert.Equal(new[] { 100.0, 100.0, 200.0, 150.0 }, new[] { cizgi.BaslangicX, cizgi.BaslangicY, cizgi.BitisX, cizgi.BitisY });
                    // After Ilerle the shifted coordinates are expected again, so undoing the move
                    // must leave it available to redo.
                    panel.Ilerle();
                    Assert.Equal(new[] { 130.0, 140.0, 230.0, 190.0 }, new[] { cizgi.BaslangicX, cizgi.BaslangicY, cizgi.BitisX, cizgi.BitisY });
                }
            });
        }
    }
}
