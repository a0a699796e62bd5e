/*
 * Tests that drive the route editor through its own user interface, the way the drawing screen
 * opens it. Each test builds a route, opens the editor over a drawing panel on a host form, and
 * starts commands by clicking menu items. A polling timer fills in and accepts the dialog that a
 * command opens. Panel clicks are simulated by converting world coordinates to pixels and invoking
 * the panel's protected mouse-down handler. Once the editor closes, the route's pieces are checked
 * against geometry computed by hand.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using XmlToValnetix.Cizim;
using Xunit;

namespace XmlToValnetix.Tests
{
    // Güzergah editörü, çizim ekranının açtığı gibi bir çizim panelinin üstünde açılır; komutlar menüden başlatılır,
    // some noktası panelde tıklanır, değerler açılan pencereye yazılır.
    public class GuzergahEditoruTestleri
    {
        private static GuzergahNesnesi IkiDogru()
        {
            // (500, 1000)'den doğuya 500 m, some (1000, 1000), sonra kuzeye 500 m: sola 90° sapma.
            var g = new GuzergahNesnesi { Ad = "Deneme" };
            // The route is built from three vertices and one empty inner piece list, and the build
            // result must be true. The out value is discarded, so a failed build only shows up as
            // this assertion failing.
            Assert.True(g.SomeModelindenKur(new List<double[]> { new[] { 500.0, 1000 }, new[] { 1000.0, 1000 }, new[] { 1000.0, 1500 } },
                new List<List<GuzergahParcasi>> { new List<GuzergahParcasi>() }, out _));
            return g;
        }

        /// <summary>Editörü panelin üstünde açar, işi yapar, kapatır.</summary>
        private static void EditordeCalistir(GuzergahNesnesi g, Action<GuzergahEditoruForm, CizimPaneli> is_)
        {
            Arayuz.Calistir(() =>
            {
                using (var ana = new Form { ClientSize = new Size(900, 700) })
                {
                    // The panel fills the 900×700 client area, so its Width and Height are the
                    // viewport that PaneldeTikla later uses to turn world coordinates into pixels.
                    var panel = new CizimPaneli { Dock = DockStyle.Fill };
                    ana.Controls.Add(panel);
                    panel.Nesneler.Add(g);
                    ana.Show();
                    panel.TumObjeleriGoster();
                    var editor = new GuzergahEditoruForm(panel, g);
                    editor.Show(ana);
                    // Pending window messages are pumped here, so both forms have been shown and
                    // laid out before the test action runs against them.
                    Application.DoEvents();
                    // The editor is closed in finally, so a failed assertion inside the action
                    // still closes the form. The using block then disposes the host form.
                    try { is_(editor, panel); }
                    finally { editor.Close(); }
                }
            });
        }

        private static void MenudenSec(Form form, string menu, string oge)
        {
            // Single throws unless exactly one top-level item and exactly one sub-item match the
            // given text. A renamed menu label therefore fails the test at once instead of
            // clicking nothing.
            var ust = form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == menu);
            ust.DropDownItems.OfType<ToolStripMenuItem>().Single(m => m.Text == oge).PerformClick();
        }

        /// <summary>Başlığı verilen metinle başlayan pencere açılınca kutularına değerleri yazıp (varsa) verilen seçeneği
        /// işaretler ve pencerenin kabul düğmesine basan zamanlayıcı.</summary>
        private static Timer PencereyiDoldur(string baslik, string secenek, params string[] degerler)
        {
            // The timer has to be started before the call that opens the dialog. If that dialog
            // runs its own message loop, the call does not return until the dialog closes, and
            // only the timer's ticks inside that loop can fill and accept it.
            var zamanlayici = new Timer { Interval = 100 };
            zamanlayici.Tick += (s, e) =>
            {
                Form dlg = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text.StartsWith(baslik) && f.Visible);
                // While no visible form has a matching title prefix, the tick returns and the
                // timer tries again 100 ms later.
                if (dlg == null) return;
                // The timer is stopped before the dialog is filled, so a later tick cannot fill or
                // accept the same dialog twice.
                zamanlayici.Stop();
                // A null option leaves the dialog's radio buttons as they are.
                if (secenek != null) dlg.Controls.OfType<RadioButton>().Single(r => r.Text.StartsWith(secenek)).Checked = true;
                var kutular = dlg.Controls.OfType<TextBox>().ToList();
                // Values are written in the order the dialog's Controls collection lists its text
                // boxes. degerler needs at least as many entries as there are boxes; any extra
                // entries are ignored.
                for (int i = 0; i < kutular.Count; i++) kutular[i].Text = degerler[i];
                ((Button)dlg.AcceptButton).PerformClick();
            };
            zamanlayici.Start();
            return zamanlayici;
        }

        private static void PaneldeTikla(CizimPaneli panel, double x, double y)
        {
            // The panel's view converts the world point into panel pixels using the current panel
            // size.
            PointF ekran = panel.Gorunum.DunyadanEkrana(x, y, panel.Width, panel.Height);
            // OnMouseDown is not public, so it is called through reflection with a single left
            // click. Coordinates are rounded to whole pixels, so the click lands within half a
            // pixel of the world point.
            typeof(CizimPaneli).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(panel, new object[] { new MouseEventArgs(MouseButtons.Left, 1, (int)Math.Round(ekran.X), (int)Math.Round(ekran.Y), 0) });
        }

        // Sapma Δ = 90°, R = 200. Kurp: T = R·tan(Δ/2) = 200 → TC (800, 1000), CT (1000, 1200), kurp boyu R·π/2.
        // Geçiş eğrili (L1 = L2 = 60): θ = L/(2R) = 0.15; klotoid ucu x = L(1 − θ²/10 + θ⁴/216) = 59.865140,
        // y = L(θ/3 − θ³/42 + θ⁵/1320) = 2.995183; kaydırma p = y − R(1 − cos θ) = 0.749398,
        // k = x − R·sin θ = 29.977514; Ts = (R + p)·tan(Δ/2) + k = 230.726912 → TS (769.273, 1000), ST (1000, 1230.727),
        // kurp boyu R(Δ − 2θ).
        [Theory]
        [InlineData("Kurp", "Someye Kurp Yerleştir / Değiştir (ekrandan)", "Kurp", 0.0, 200.0)]
        [InlineData("Geçiş Eğrili Kurp", "Someye Geçiş Eğrili Kurp Yerleştir / Değiştir (ekrandan)", "Geçiş Eğrili Kurp", 60.0, 230.726912)]
        public void SomeyeKurpYerlestirmeTegetNoktalariniVerir(string menu, string oge, string pencere, double spiral, double teget)
        {
            GuzergahNesnesi g = IkiDogru();
            EditordeCalistir(g, (editor, panel) =>
            {
                MenudenSec(editor, menu, oge);
                // The dialog receives radius 200 and two transition lengths of 60. The click lands
                // exactly on the middle vertex at (1000, 1000).
                using (PencereyiDoldur(pencere, null, "200", "60", "60"))
                    PaneldeTikla(panel, 1000, 1000);
            });

            var tipler = g.Parcalar.Select(p => p.Tip).ToArray();
            // A spiral length above zero expects a spiral on each side of the curve, giving five
            // pieces. Zero expects three.
            var beklenen = spiral > 0
                ? new[] { GuzergahParcaTipi.Dogru, GuzergahParcaTipi.Spiral, GuzergahParcaTipi.Kurp, GuzergahParcaTipi.Spiral, GuzergahParcaTipi.Dogru }
                : new[] { GuzergahParcaTipi.Dogru, GuzergahParcaTipi.Kurp, GuzergahParcaTipi.Dogru };
            Assert.Equal(beklenen, tipler);
            // ilk is the first piece after the incoming straight (TC or TS), and son is the last
            // piece before the outgoing straight (CT or ST).
            GuzergahParcasi ilk = g.Parcalar[1], son = g.Parcalar[g.Parcalar.Count - 2];
            // For the plain curve, teget = 200 gives a start at x = 800. For the spiral case it
            // gives 769.273.
            Assert.Equal(1000 - teget, ilk.BaslangicX, 3);
            Assert.Equal(1000, ilk.BaslangicY, 3);
            Assert.Equal(1000, son.BitisX, 3);
            Assert.Equal(1000 + teget, son.BitisY, 3);
            Assert.All(g.Parcalar.Skip(1).Take(g.Parcalar.Count - 2), p => Assert.Equal(DonusYonu.Sol, p.Yon));
            // θ = spiral/(2R) = spiral/400. With spiral 0 the curve length is 200·π/2 ≈ 314.159;
            // with 60 it is 200·(π/2 − 0.3).
            Assert.Equal(200 * (Math.PI / 2 - 2 * spiral / 400), g.Parcalar.Single(p => p.Tip == GuzergahParcaTipi.Kurp).Uzunluk, 6);
            // The outgoing straight still ends at y = 1500, so placing the curve shortens the
            // straights without moving the far vertex.
            Assert.Equal(1500, g.Parcalar[g.Parcalar.Count - 1].BitisY, 6);
        }

        // Ana güzergah (0, 0)'dan doğuya 100 m; kopuk doğru (300, 100)'den kuzeye. Doğrultular (300, 0)'da kesişir:
        // T1 = 200, T2 = 100. Kurpla, yarıçap 0 (sığan en büyük): R = min(T1, T2)/tan(45°) = 100; kurp (200, 0)'da başlar,
        // (300, 100)'de biter, boyu 100·π/2; kopuk doğru güzergaha bağlanır.
        [Fact]
        public void BoslukKurplaSiganEnBuyukYaricaplaKapanir()
        {
            var g = new GuzergahNesnesi();
            g.Parcalar.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Dogru, Uzunluk = 100 });
            g.KopukParcalar.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Dogru, Uzunluk = 50, Sabit = true, SabitX = 300, SabitY = 100, SabitAci = Math.PI / 2 });
            // Hesapla is called before the editor opens, so the pieces already have coordinates
            // for the gap to be measured from.
            g.Hesapla();
            EditordeCalistir(g, (editor, panel) =>
            {
                // Here the dialog is opened by the menu command itself rather than by a panel
                // click. Radius "0" with the curve option asks for the largest radius that fits.
                using (PencereyiDoldur("Boşluğu Kapat", "2. Kurpla", "0", "60", "60"))
                    MenudenSec(editor, "Düzenle", "Boşluğu Kapat: Spiral / Kurp / Spiral + Kurp + Spiral / Tek Spiral ile bağla...");
            });

            // The detached straight has been joined, so the detached list is empty.
            Assert.Empty(g.KopukParcalar);
            GuzergahParcasi kurp = g.Parcalar.Single(p => p.Tip == GuzergahParcaTipi.Kurp);
            Assert.Equal(100, kurp.YaricapBaslangic, 6);
            // 50π is the curve length 100·π/2 for R = 100.
            Assert.Equal(50 * Math.PI, kurp.Uzunluk, 6);
            Assert.Equal(200, kurp.BaslangicX, 6);
            Assert.Equal(300, kurp.BitisX, 6);
            Assert.Equal(100, kurp.BitisY, 6);
            // The joined 50 m straight still runs north from (300, 100) and ends at y = 150.
            Assert.Equal(150, g.Parcalar[g.Parcalar.Count - 1].BitisY, 6);
        }

        // Doğru 100 m + spiral L = 60 (∞ → 200) + kurp R = 200 L = 100 güzergahından spiral silinir: kurp yerinde kopuk kalır.
        // Tek spiralle bağlama aynı spirali bulur: L = 60, R = 200; doğru da kurp da boyunu korur.
        [Fact]
        public void TekSpiralleBaglamaSilinenSpiraliGeriBulur()
        {
            var g = new GuzergahNesnesi();
            g.Parcalar.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Dogru, Uzunluk = 100 });
            g.Parcalar.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Spiral, Uzunluk = 60, YaricapBitis = 200, Yon = DonusYonu.Sol });
            g.Parcalar.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Kurp, Uzunluk = 100, YaricapBaslangic = 200, YaricapBitis = 200, Yon = DonusYonu.Sol });
            g.Hesapla();
            // The curve's end is recorded before the deletion, so the later check can confirm that
            // reconnecting did not move it.
            double bitisX = g.Parcalar[2].BitisX, bitisY = g.Parcalar[2].BitisY;
            // Deleting piece 1, the spiral, leaves the curve detached in place. That is why
            // exactly one detached piece is expected.
            g.ParcaSilKopukBirak(new[] { 1 });
            Assert.Single(g.KopukParcalar);

            EditordeCalistir(g, (editor, panel) =>
            {
                // Option 4 closes the gap with a single spiral; its length and radius must be
                // found from the geometry alone.
                using (PencereyiDoldur("Boşluğu Kapat", "4. Tek spiralle", "0", "60", "60"))
                    MenudenSec(editor, "Düzenle", "Boşluğu Kapat: Spiral / Kurp / Spiral + Kurp + Spiral / Tek Spiral ile bağla...");
            });

            Assert.Empty(g.KopukParcalar);
            Assert.Equal(new[] { GuzergahParcaTipi.Dogru, GuzergahParcaTipi.Spiral, GuzergahParcaTipi.Kurp }, g.Parcalar.Select(p => p.Tip).ToArray());
            Assert.Equal(100, g.Parcalar[0].Uzunluk, 3);
            Assert.Equal(60, g.Parcalar[1].Uzunluk, 3);
            Assert.Equal(200, g.Parcalar[1].YaricapBitis, 3);
            Assert.Equal(DonusYonu.Sol, g.Parcalar[1].Yon);
            Assert.Equal(100, g.Parcalar[2].Uzunluk, 3);
            // The curve ends where it did before the deletion, to three decimals.
            Assert.Equal(bitisX, g.Parcalar[2].BitisX, 3);
            Assert.Equal(bitisY, g.Parcalar[2].BitisY, 3);
        }
    }
}
