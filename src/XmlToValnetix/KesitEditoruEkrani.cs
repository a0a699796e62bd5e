/*
 * Runs an editor window for cross-sections read from KSE/KSP files. Several files can be open at
 * once: each visible file contributes the section at the reference section's kilometre, drawn in
 * its own colour on one shared panel. Edits happen on the panel's line objects, and
 * `GosterilenleriGuncelle` writes them back into the section objects. That write-back must run
 * before anything that rebuilds the drawing or reads the file (`KesitiCiz`, saving, switching
 * section or reference), or the edits are lost. The fields `_dosyalar`, `_referans`,
 * `_referansKesit`, `_gosterilenler` and `_cizgiSahibi` are shared by every handler, and
 * `KesitiCiz` rebuilds the last two together. A virtual-mode table tab and a paint hook that draws
 * labels read the same state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    // Kesitleri düzenlemek için ayrı bir editör penceresi.
    // Birden fazla KSE/KSP dosyası açılabilir; görünür dosyaların kesitleri referans dosyanın seçili
    // kesitinin kilometresinde, her dosya kendi rengiyle üst üste çizilir. Proje > Proje Kesiti Oluştur
    // ile üretilen kesitler de aynı şekilde eklenip karşılaştırılabilir.
    // Seçili kesit "referans" kesittir; kaydetme referans dosya üzerinden yapılır.
    public class KesitEditoruEkrani : Form
    {
        /// <summary>
        /// Every open file in opening order. The position in this list decides the default colour
        /// and which file becomes the reference after the reference file is closed.
        /// </summary>
        private readonly List<AcikDosya> _dosyalar = new List<AcikDosya>();
        /// <summary>
        /// The file whose sections fill `kesitListView`, whose section is edited, and which is
        /// written on save. It is null only while no file is open.
        /// </summary>
        private AcikDosya _referans;
        /// <summary>
        /// The section currently shown from the reference file. Its `Km` is used to look up the
        /// matching section in every other visible file.
        /// </summary>
        private KseKesit _referansKesit;

        // Ekranda gösterilenler: dosya + o dosyadaki kesit. Yalnızca görünür dosyalar eklenir.
        private readonly List<GosterilenKesit> _gosterilenler = new List<GosterilenKesit>();

        // Her çizginin ait olduğu kesit. Ortak uçlar yalnızca aynı kesitin çizgileri arasında birlikte taşınır.
        private readonly Dictionary<CizgiNesnesi, KseKesit> _cizgiSahibi = new Dictionary<CizgiNesnesi, KseKesit>();

        // Proje kesiti formunun ayarları pencere açık kaldıkça hatırlanır.
        private readonly ProjeKesitiAyarlari _projeAyarlari = new ProjeKesitiAyarlari();

        /// <summary>
        /// Default colours are assigned by `_dosyalar.Count` modulo 8 at open time. For example,
        /// with eight files open a ninth gets index 8 % 8 = 0, which is black again, the same as
        /// the first.
        /// </summary>
        private static readonly Color[] DosyaRenkleri = new[]
        {
            Color.Black, Color.Red, Color.Blue, Color.Green,
            Color.DarkOrange, Color.Purple, Color.Teal, Color.Brown
        };

        // Ekran/KSE/tablo ardışıklık karşılaştırması için tolerans (metre cinsinden mesafe, kot).
        private const double NoktaEslesmeToleransi = 0.001;

        /// <summary>
        /// Both coordinates must lie within 0.001 inclusive. For example, (10.0005, 5) matches (10,
        /// 5), but (10.002, 5) does not. The ends of lines are compared this way in several places
        /// because coordinates moved on the panel may not be bit-identical.
        /// </summary>
        internal static bool NoktalarAyni(double x1, double y1, double x2, double y2)
            => Math.Abs(x1 - x2) <= NoktaEslesmeToleransi && Math.Abs(y1 - y2) <= NoktaEslesmeToleransi;

        /// <summary>
        /// The handlers are wired up after the controls exist, and `TabloVeEtiketleriKur` runs last
        /// because it places strips on the panel and uses `_komutMenusu`.
        /// </summary>
        public KesitEditoruEkrani()
        {
            // Must come first: every control field used below is created here.
            InitializeComponent();
            cizimPaneli1.SecimDegisti += CizimPaneli1_SecimDegisti;
            cizimPaneli1.FareKonumuDegisti += CizimPaneli1_FareKonumuDegisti;
            cizimPaneli1.NesnelerGuncellendi += (s, e) => ozellikGrid.Refresh();

            // Tutamaçla sürüklenen uç, aynı kesitteki ortak uçları da birlikte taşır.
            cizimPaneli1.TutamacSuruklemeAcik = true;
            // Passing `CizgininKesitiniGetir` as the group key means two lines that share an
            // endpoint but belong to different files' sections are not dragged together.
            cizimPaneli1.OrtakUclariBirlikteTasi = true;
            cizimPaneli1.OrtakUcGrubu = CizgininKesitiniGetir;

            cizimPaneli1.YeniNoktalariMilimetreyeYuvarla = true;

            // Undo is enabled here, but `KesitiCiz` clears the history on every redraw, so undo
            // only covers edits made since the last section change.
            cizimPaneli1.GeriAlAcik = true;
            cizimPaneli1.GecmisDegisti += (s, e) => GeriAlMenusunuGuncelle();
            // Called once so the undo/redo items start disabled before the first `GecmisDegisti`
            // event arrives.
            GeriAlMenusunuGuncelle();

            // The intersection-snap button is built in code rather than in the initial
            // `toolStrip1` items, and is inserted just before the centre-snap button so it sits
            // with the other right-aligned snap buttons.
            _kesisimYakalaButton = new ToolStripButton("Kesişim")
            {
                Alignment = ToolStripItemAlignment.Right,
                CheckOnClick = true,
                DisplayStyle = ToolStripItemDisplayStyle.Text,
                ToolTipText = "Kesişim Yakala"
            };
            // Uses the same handler as the other snap buttons, which recomputes the whole flag set
            // from all buttons rather than toggling a single flag.
            _kesisimYakalaButton.CheckedChanged += yakalamaButonu_CheckedChanged;
            merkezYakalaButton.Owner.Items.Insert(merkezYakalaButton.Owner.Items.IndexOf(merkezYakalaButton), _kesisimYakalaButton);
            // Setting `Checked` raises `CheckedChanged`, so `AktifYakalamaModu` already holds the
            // endpoint mode when the window opens.
            ucYakalaButton.Checked = true; // Uç yakalama başlangıçta açık

            // The same two section commands appear both in this main-menu entry and, through
            // `EkOgeler`, in the panel's own command menu.
            var kesitIslemleriMenuItem = new ToolStripMenuItem("Kesit İşlemleri");
            kesitIslemleriMenuItem.DropDownItems.Add("Nokta Sil (ekrandan)", null, (s, e) => NoktaSilKomutu());
            kesitIslemleriMenuItem.DropDownItems.Add("Kesit Boyunca Sık Noktaları Temizle...", null, (s, e) => SikNoktalariTemizleKomutu());
            // `MesgulMu` reports busy while point deletion is active. `Degisti` refreshes the
            // property grid, and `Ipucu` routes hint text to the status bar.
            _komutMenusu = new PanelKomutMenusu(cizimPaneli1, this)
            {
                MesgulMu = () => _noktaSiliniyor,
                Degisti = () => ozellikGrid.Refresh(),
                Ipucu = metin => konumDurumLabel.Text = metin,

                EkOgeler = ogeler =>
                {
                    ogeler.Add(new ToolStripMenuItem("Nokta Sil (ekrandan)", PanelKomutMenusu.Simge('\uE74D'), (s, e) => NoktaSilKomutu()));
                    ogeler.Add(new ToolStripMenuItem("Kesit Boyunca Sık Noktaları Temizle...", PanelKomutMenusu.Simge('\uE8E6'), (s, e) => SikNoktalariTemizleKomutu()));
                }
            };
            // Every panel click while points are being picked reaches `NoktaSilTiklandi`; that
            // method ignores clicks unless point deletion started the picking.
            cizimPaneli1.NoktaTiklandi += NoktaSilTiklandi;
            // Picking ends on right click or Esc (as the status text says), and this clears the
            // deletion flag so later point picks are not treated as deletions.
            cizimPaneli1.NoktaAlmaBitti += (s, e) =>
            {
                _noktaSiliniyor = false;
                konumDurumLabel.Text = "";
            };
            // Inserted directly after the Proje menu, which must already be in `anaMenuStrip`.
            anaMenuStrip.Items.Insert(anaMenuStrip.Items.IndexOf(projeMenuItem) + 1, kesitIslemleriMenuItem);

            TabloVeEtiketleriKur();
        }

        private readonly PanelKomutMenusu _komutMenusu;

        /// <summary>
        /// The command is recorded under its name with `_komutMenusu` before it runs; the menu
        /// item, the panel menu and the toolbar button all go through this method.
        /// </summary>
        private void NoktaSilKomutu()
        {
            _komutMenusu.KomutKaydet("Nokta Sil", NoktaSilKomutu);
            NoktaSilmeyiBaslat();
        }

        /// <summary>
        /// Records the command with `_komutMenusu` and then runs the thinning dialog, matching
        /// `NoktaSilKomutu`.
        /// </summary>
        private void SikNoktalariTemizleKomutu()
        {
            _komutMenusu.KomutKaydet("Sık Noktaları Temizle", SikNoktalariTemizleKomutu);
            SikNoktalariTemizle();
        }

        // Kesit noktaları, kalan çizgiye sapmaları en fazla "hassasiyet" metre olacak şekilde
        // seyreltilir (Ramer-Douglas-Peucker); ekrandaki kesit ya da dosyanın bütün kesitleri için.
        private void SikNoktalariTemizle()
        {
            if (_referans == null)
            {
                MessageBox.Show("Önce bir KSE dosyası açın.", "Sık Noktaları Temizle",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The on-screen lines are written into the sections first, so the thinning works on
            // current points and the redraw at the end does not discard unsaved edits.
            if (!GosterilenleriGuncelle()) return; // çizimdeki çizgi zinciri tek parça değil

            double hassasiyet;
            bool butunDosya;
            using (var dlg = new OlcekliForm
            {
                Text = "Sık Noktaları Temizle",
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false,
                ClientSize = new System.Drawing.Size(360, 150)
            })
            {
                dlg.Controls.Add(new Label { Text = "Kot hassasiyeti (m):", Location = new System.Drawing.Point(12, 17), AutoSize = true });
                var txtHassasiyet = new TextBox { Text = "0.10", Location = new System.Drawing.Point(150, 14), Size = new System.Drawing.Size(90, 20) };
                // Disabled when no section is shown; in that case the whole-file option, checked
                // by default, is the only choice.
                var rdEkranda = new RadioButton { Text = "Yalnızca ekrandaki kesit (Km " + (_referansKesit?.Kilometre ?? "-") + ")", Location = new System.Drawing.Point(12, 46), AutoSize = true, Enabled = _referansKesit != null };
                var rdDosya = new RadioButton { Text = _referans.Ad + " dosyasının bütün kesitleri", Location = new System.Drawing.Point(12, 70), AutoSize = true, Checked = true };
                var btnTamam = new Button { Text = "Tamam", Location = new System.Drawing.Point(192, 112), Size = new System.Drawing.Size(75, 26), DialogResult = DialogResult.OK };
                var btnIptal = new Button { Text = "İptal", Location = new System.Drawing.Point(273, 112), Size = new System.Drawing.Size(75, 26), DialogResult = DialogResult.Cancel };
                dlg.Controls.AddRange(new Control[] { txtHassasiyet, rdEkranda, rdDosya, btnTamam, btnIptal });
                dlg.AcceptButton = btnTamam;
                dlg.CancelButton = btnIptal;
                if (dlg.ShowDialog(this) != DialogResult.OK) return;

                // The tolerance must parse and be strictly positive. Zero, negative values or text
                // leave every section untouched.
                if (!NcnDosyasi.SayiOku(txtHassasiyet.Text, out hassasiyet) || hassasiyet <= 0)
                {
                    MessageBox.Show("Hassasiyet sıfırdan büyük bir sayı olmalıdır.", "Sık Noktaları Temizle",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                butunDosya = rdDosya.Checked;
            }

            // Either every section of the reference file, or a one-element list holding the shown
            // section. Other open files are never thinned.
            var kesitler = butunDosya ? _referans.Dosya.Kesitler : new List<KseKesit> { _referansKesit };
            int toplam = 0, kalan = 0;
            int degisenKesit = 0;
            foreach (var kesit in kesitler)
            {
                toplam += kesit.Noktalar.Count;
                var ayiklanan = SikNoktalariAyikla(kesit.Noktalar, hassasiyet);
                kalan += ayiklanan.Count;
                // Only sections that actually lost points are replaced and have their lines
                // rebuilt from the new point list. The others keep their objects.
                if (ayiklanan.Count != kesit.Noktalar.Count)
                {
                    kesit.Noktalar = ayiklanan;
                    kesit.CizgileriOlustur();
                    degisenKesit++;
                }
            }

            // Redraws from the sections' current lines with the view kept. `KesitiCiz` also clears
            // the undo history, which is why the message says the change cannot be undone.
            if (_referansKesit != null) KesitiCiz(_referansKesit, false);

            // For example, 3 sections with 300 points in total and 180 kept would report "3 kesit
            // tarandı, … 120 nokta silindi (300 → 180)".
            MessageBox.Show(kesitler.Count + " kesit tarandı, " + degisenKesit + " kesitte " + (toplam - kalan)
                + " nokta silindi (" + toplam + " → " + kalan + ").\n\nBu işlem geri alınamaz; sonucu beğenmezseniz dosyayı kaydetmeden kapatıp yeniden açın.",
                "Sık Noktaları Temizle", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Deletion works on what is on screen, so a shown section is required. Point picking then
        /// stays active until it is ended from the panel.
        /// </summary>
        private void NoktaSilmeyiBaslat()
        {
            if (_referansKesit == null)
            {
                MessageBox.Show("Önce bir kesit açın.", "Nokta Sil", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            _noktaSiliniyor = true;
            cizimPaneli1.NoktaAlmayaBasla(true);
            // Focus moves to the panel so keys typed afterwards, such as the Esc named in the
            // hint, go there rather than to a list view.
            cizimPaneli1.Focus();
            konumDurumLabel.Text = "Nokta Sil: silinecek kesit noktasını tıklayın. Bitirmek için sağ tık ya da Esc.";
        }

        /// <summary>
        /// True from `NoktaSilmeyiBaslat` until `NoktaAlmaBitti`. It gates `NoktaSilTiklandi` and
        /// is reported to the command menu as busy.
        /// </summary>
        private bool _noktaSiliniyor;

        // İki çizgiyi ortak ucundan birleştirir: tıklanan noktaya en yakın uç, öbür çizginin
        // karşı ucuyla değiştirilir; tek çizgi bağlıysa o çizgi silinir.
        private void NoktaSilTiklandi(double x, double y)
        {
            if (!_noktaSiliniyor) return;
            // The pick radius is converted from pixels to drawing units. For example, at `Olcek` =
            // 20 this gives 0.5 m, and squared distances are then compared against 0.25.
            double esik = 10.0 / cizimPaneli1.Gorunum.Olcek; // ekranda 10 piksel
            CizgiNesnesi enYakin = null;
            // Squared distances are compared, which avoids square roots. The `<=` test means that
            // among equally near endpoints the last one found wins.
            double px = 0, py = 0, enKucuk = esik * esik;
            foreach (var c in cizimPaneli1.Nesneler.OfType<CizgiNesnesi>())
            {
                foreach (var uc in new[] { new[] { c.BaslangicX, c.BaslangicY }, new[] { c.BitisX, c.BitisY } })
                {
                    double d = (uc[0] - x) * (uc[0] - x) + (uc[1] - y) * (uc[1] - y);
                    if (d <= enKucuk) { enKucuk = d; enYakin = c; px = uc[0]; py = uc[1]; }
                }
            }
            // A click farther than the radius from every endpoint does nothing, and picking
            // continues.
            if (enYakin == null) return;

            // Yalnızca tıklanan çizgiyle aynı kesitin, bu noktada ucu bulunan çizgileri sayılır.
            object kesit = CizgininKesitiniGetir(enYakin);
            // The nearest line itself always passes this test, because (px, py) is exactly one of
            // its endpoints. Lines without an owner share a group through `CizgininKesitiniGetir`.
            bool birUcuAyni(CizgiNesnesi c) => Equals(CizgininKesitiniGetir(c), kesit)
                && (NoktalarAyni(c.BaslangicX, c.BaslangicY, px, py) || NoktalarAyni(c.BitisX, c.BitisY, px, py));
            var uclar = cizimPaneli1.Nesneler.OfType<CizgiNesnesi>().Where(birUcuAyni).ToList();
            // Merge case. Suppose `birinci` runs A→P and `ikinci` runs P→B, and P is clicked.
            // `ikinci`'s start is P, so `aninBaslangici` is false and the new point is B.
            // `birinci`'s end P becomes B, giving A→B, and `ikinci` is removed.
            if (uclar.Count == 2)
            {
                var birinci = uclar[0];
                var ikinci = uclar[1];
                // birincinin uçlarından hangisi tıklanan noktadaysa onun yerine ikincinin karşı ucu gelir
                bool aninBaslangici = !NoktalarAyni(ikinci.BaslangicX, ikinci.BaslangicY, px, py);
                double yeniX = aninBaslangici ? ikinci.BaslangicX : ikinci.BitisX;
                double yeniY = aninBaslangici ? ikinci.BaslangicY : ikinci.BitisY;
                if (NoktalarAyni(birinci.BaslangicX, birinci.BaslangicY, px, py)) { birinci.BaslangicX = yeniX; birinci.BaslangicY = yeniY; }
                else { birinci.BitisX = yeniX; birinci.BitisY = yeniY; }
                cizimPaneli1.Nesneler.Remove(ikinci);
                _cizgiSahibi.Remove(ikinci);
            }
            else if (uclar.Count == 1)
            {
                // Exactly one line touches the point, so the point is an end of the section.
                // Removing that line makes its other endpoint the new end.
                cizimPaneli1.Nesneler.Remove(uclar[0]);
                _cizgiSahibi.Remove(uclar[0]);
            }
            else
            {
                // Reached only when three or more lines of the section meet at the point, since
                // the count is at least one. The drawing is not changed.
                MessageBox.Show("Bu noktada " + uclar.Count + " çizgi birleşiyor; kesit tek parça olmadığı için nokta silinemedi.",
                    "Nokta Sil", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The removed or changed line may have been shown in the property grid, so the grid is
            // emptied.
            ozellikGrid.SelectedObject = null;
            // Called only after a successful deletion, so the rejected branch above leaves no
            // history entry.
            cizimPaneli1.DegisiklikKaydet();
            cizimPaneli1.Invalidate();
        }

        // Ramer-Douglas-Peucker: uçlar her zaman korunur; ara noktalardan yalnızca iki uç arasındaki
        // çizgiden "hassasiyet" metreden fazla sapanlar tutulur.
        private static List<KseNokta> SikNoktalariAyikla(List<KseNokta> noktalar, double hassasiyet)
        {
            // With two points or fewer there is nothing between the ends to drop; a copy is
            // returned so the caller can still compare list lengths.
            if (noktalar.Count <= 2) return new List<KseNokta>(noktalar);

            // Nokta mesafe aralığı içindeyse düşey kot farkı, değilse parçaya en kısa uzaklık.
            double Sapma(KseNokta p, KseNokta l, KseNokta m)
            {
                // For a point within the segment's distance range, this is the vertical kot
                // difference. For example, with l = (0, 0), m = (10, 1) and p = (5, 0.8), the line
                // gives 0.5 at distance 5, so the deviation is 0.3.
                double dx = m.Mesafe - l.Mesafe, dy = m.Kot - l.Kot;
                double minMesafe = Math.Min(l.Mesafe, m.Mesafe), maxMesafe = Math.Max(l.Mesafe, m.Mesafe);
                // The 1e-9 guard skips the vertical form for vertical segments, where dividing by
                // dx would blow up. Those cases, and points outside the range, fall to the
                // distance from the segment.
                if (Math.Abs(dx) > 1e-9 && p.Mesafe >= minMesafe && p.Mesafe <= maxMesafe)
                    return Math.Abs(p.Kot - (l.Kot + dy * (p.Mesafe - l.Mesafe) / dx));
                double len2 = dx * dx + dy * dy;
                // `t` is the projection of p onto the segment, clamped to [0, 1] so the nearest
                // point stays on the segment. A zero-length segment uses its start.
                double t = len2 > 0 ? Math.Max(0, Math.Min(1, ((p.Mesafe - l.Mesafe) * dx + (p.Kot - l.Kot) * dy) / len2)) : 0;
                double ddx = l.Mesafe + t * dx - p.Mesafe, ddy = l.Kot + t * dy - p.Kot;
                return Math.Sqrt(ddx * ddx + ddy * ddy);
            }


            // The two end indexes are marked up front and are never dropped.
            var tut = new bool[noktalar.Count];
            tut[0] = tut[noktalar.Count - 1] = true;
            // Ranges are handled with an explicit stack instead of recursion, so long sections
            // cannot overflow the call stack. The order ranges are popped in does not change which
            // points are kept.
            var yigin = new Stack<int[]>();
            yigin.Push(new[] { 0, noktalar.Count - 1 });
            while (yigin.Count > 0)
            {
                var alt = yigin.Pop();
                int bas = alt[0], son = alt[1];
                int enKotu = -1;
                // Starting the worst deviation at the tolerance keeps only points strictly above
                // it. For example, at 0.10, (0, 0), (1, 0.05), (2, 0) reduces to the two ends, and
                // a middle point deviating exactly 0.10 is also dropped.
                double enKotuSapma = hassasiyet;
                for (int i = bas + 1; i < son; i++)
                {
                    double s = Sapma(noktalar[i], noktalar[bas], noktalar[son]);
                    if (s > enKotuSapma) { enKotuSapma = s; enKotu = i; }
                }
                // The worst point is kept and both halves are examined again. A range with no
                // point above the tolerance loses all its interior points.
                if (enKotu >= 0)
                {
                    tut[enKotu] = true;
                    yigin.Push(new[] { bas, enKotu });
                    yigin.Push(new[] { enKotu, son });
                }
            }

            // The result keeps the original order of the points, including the `KseNokta` objects
            // themselves.
            var sonuc = new List<KseNokta>();
            for (int i = 0; i < noktalar.Count; i++)
                if (tut[i]) sonuc.Add(noktalar[i]);
            return sonuc;
        }

        /// <summary>
        /// Mirrors the panel's undo/redo availability onto the Düzenle menu items, and with them
        /// their Ctrl+Z / Ctrl+Y shortcuts.
        /// </summary>
        private void GeriAlMenusunuGuncelle()
        {
            geriAlMenuItem.Enabled = cizimPaneli1.GeriAlinabilir;
            ilerleMenuItem.Enabled = cizimPaneli1.Ilerlenebilir;
        }

        private void geriAlMenuItem_Click(object sender, EventArgs e) => cizimPaneli1.GeriAl();

        private void ilerleMenuItem_Click(object sender, EventArgs e) => cizimPaneli1.Ilerle();

        private ToolStripButton _kesisimYakalaButton;

        /// <summary>
        /// Rebuilds the whole flag set from every snap button on each change, so the order of the
        /// toggles does not matter.
        /// </summary>
        private void yakalamaButonu_CheckedChanged(object sender, EventArgs e)
        {
            YakalamaModu modlar = YakalamaModu.Yok;
            if (noktaYakalaButton.Checked) modlar |= YakalamaModu.Nokta;
            if (ucYakalaButton.Checked) modlar |= YakalamaModu.Uc;
            if (ortaYakalaButton.Checked) modlar |= YakalamaModu.Orta;
            if (dikYakalaButton.Checked) modlar |= YakalamaModu.Dik;
            if (merkezYakalaButton.Checked) modlar |= YakalamaModu.Merkez;
            if (_kesisimYakalaButton != null && _kesisimYakalaButton.Checked) modlar |= YakalamaModu.Kesisim;
            cizimPaneli1.AktifYakalamaModu = modlar;
        }

        // Çizginin ait olduğu kesit; henüz hiçbir kesite atanmamış (yeni çizilmiş) çizgiler
        // referans dosyanın ekrandaki kesitine sayılır.
        private object CizgininKesitiniGetir(CizgiNesnesi cizgi)
        {
            // Lines drawn from a loaded section are registered in `_cizgiSahibi` by `KesitiCiz` or
            // `GosterilenleriGuncelle`.
            if (_cizgiSahibi.TryGetValue(cizgi, out var kesit)) return kesit;
            // Returns null when the reference file is hidden. All unregistered lines then share
            // the null key and are grouped with each other.
            return _gosterilenler.FirstOrDefault(g => ReferenceEquals(g.Dosya, _referans))?.Kesit;
        }

        // Ekrandaki çizgileri gösterilen kesitlere geri yazar; bir kesit tek parça değilse false döner.
        private bool GosterilenleriGuncelle()
        {
            // A snapshot of the panel's lines. Lines deleted on the panel are absent here and
            // therefore drop out of their section.
            var hepsi = cizimPaneli1.Nesneler.OfType<CizgiNesnesi>().ToList();

            // Her kesit kendi çizgilerini alır; hiçbir kesite ait olmayan (yeni çizilmiş) çizgiler
            // referans dosyanın kesitine eklenir.
            var butunSahiplerinCizgileri = new HashSet<CizgiNesnesi>(
                _gosterilenler.SelectMany(s => s.Kesit.Cizgiler));
            foreach (var g in _gosterilenler)
            {
                var benim = new HashSet<CizgiNesnesi>(g.Kesit.Cizgiler);
                // New lines are handed only to the reference file's section. If the reference file
                // is hidden, they belong to no section and are not written anywhere.
                bool yenilerBenim = ReferenceEquals(g.Dosya, _referans);
                var kumesi = hepsi.Where(c => benim.Contains(c)
                        || (yenilerBenim && !butunSahiplerinCizgileri.Contains(c)))
                    .Cast<CizimNesnesi>().ToList();
                // `CizimdenGuncelle` rejects a set of lines that is not one connected
                // left-to-right chain, as the message below describes.
                if (!g.Kesit.CizimdenGuncelle(kumesi))
                {
                    MessageBox.Show(g.Dosya.Ad + " dosyasındaki kesitin çizgileri tek parça değil (kopuk, dallanan ya da kapalı çizgi var).\n\nKesit soldan başlayıp sağda biten, uç uca bağlı tek bir çizgi dizisi olmalıdır. Lütfen çizgileri uçlarından birleştirip tekrar deneyin.",
                        "Kesit " + g.Kesit.No + " - Km " + g.Kesit.Kilometre, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                // Lines adopted from new drawings take the file colour and are registered, so
                // later drags and point deletions group them with their section.
                foreach (var c in g.Kesit.Cizgiler) { c.Renk = g.Dosya.Renk; _cizgiSahibi[c] = g.Kesit; }
            }
            cizimPaneli1.SonDurumuGuncelle();
            cizimPaneli1.Invalidate();
            return true;
        }

        // referansKesit: düzenlenen kesit (kaydetme bunun dosyası üzerinden çalışır).
        // ekranaSigdir: false verilirse mevcut ekran konumu korunur.
        private void KesitiCiz(KseKesit referansKesit, bool ekranaSigdir)
        {
            // Set before the list is rebuilt, because `CizgininKesitiniGetir` and the table depend
            // on the current reference section.
            _referansKesit = referansKesit;

            _gosterilenler.Clear();
            // Ownership is rebuilt from scratch, so lines from a previous section never keep a
            // stale owner.
            _cizgiSahibi.Clear();

            // Yarım kalan çizim komutu bırakılır
            cizimPaneli1.AktifArac = CizimAraci.Sec;
            cizimPaneli1.Nesneler.Clear();
            ozellikGrid.SelectedObject = null;

            foreach (var dosya in _dosyalar)
            {
                if (!dosya.Gorunur) continue;

                // The reference file uses the given section object directly. Every other file is
                // matched by kilometre through `KmdenBul`.
                var kesit = ReferenceEquals(dosya, _referans) ? referansKesit : dosya.Dosya.KmdenBul(referansKesit.Km);
                if (kesit == null) continue; // bu dosyanın bu kilometrede kesiti yok

                _gosterilenler.Add(new GosterilenKesit { Dosya = dosya, Kesit = kesit });
                foreach (var c in kesit.Cizgiler)
                {
                    // Clears any selection left over from the last time this section was shown.
                    c.Secili = false;
                    c.Renk = dosya.Renk;
                    _cizgiSahibi[c] = kesit;
                }
                cizimPaneli1.Nesneler.AddRange(kesit.Cizgiler);
            }

            // History is cleared on every redraw, so undo never reaches past a section switch, a
            // visibility or reference change, a close or a thinning.
            cizimPaneli1.GecmisiTemizle();
            if (ekranaSigdir) cizimPaneli1.TumObjeleriGoster();
            cizimPaneli1.Invalidate();
            // Keeps the table in step with the new section when the Tablo tab is open.
            TabloyuYenile();
        }

        // Referans dosyayı değiştirir; mümkünse aynı kilometredeki kesit açık kalır.
        private void ReferansAyarla(AcikDosya dosya)
        {
            // NaN marks that no section was shown before; when `KmdenBul` finds no section at the
            // kilometre, the first section is used.
            double km = _referansKesit != null ? _referansKesit.Km : double.NaN;
            _referans = dosya;
            Text = "Kesit Editörü - Referans: " + dosya.Ad;

            foreach (ListViewItem item in dosyaListView.Items)
            {
                bool referansMi = ReferenceEquals(item.Tag, dosya);
                item.SubItems[1].Text = referansMi ? "Referans" : "";
                // Bold marks the reference row in the file list, and the second column shows
                // "Referans".
                item.Font = new Font(dosyaListView.Font, referansMi ? FontStyle.Bold : FontStyle.Regular);
            }

            // Files opened through `DosyalariAc` are rejected when they have no sections, so index
            // 0 exists for them.
            var kesit = dosya.Dosya.KmdenBul(km) ?? dosya.Dosya.Kesitler[0];
            // Assigned before the list is filled. Selecting the item below raises
            // `SelectedIndexChanged`, and that handler then finds the section already current and
            // returns without a second redraw.
            _referansKesit = kesit;

            kesitListView.BeginUpdate();
            kesitListView.Items.Clear();
            foreach (var k in dosya.Dosya.Kesitler)
            {
                var item = new ListViewItem(new[] { k.No, k.Kilometre, k.Aciklama }) { Tag = k };
                kesitListView.Items.Add(item);
                if (ReferenceEquals(k, kesit))
                {
                    item.Selected = true;
                    item.Focused = true;
                }
            }
            kesitListView.EndUpdate();
            // Scrolls the preselected section into view in long lists.
            if (kesitListView.SelectedItems.Count > 0) kesitListView.SelectedItems[0].EnsureVisible();

            // A reference change always fits the drawing to the view, unlike redraws after
            // visibility or colour changes.
            KesitiCiz(kesit, true);
        }

        private void CizimPaneli1_SecimDegisti(object sender, CizimNesnesi secilenNesne)
        {
            ozellikGrid.SelectedObject = secilenNesne;
        }

        private void ozellikGrid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            // Passes the changed property's name and old value so the panel can apply the edit to
            // the selected object.
            cizimPaneli1.OzellikDegisti(ozellikGrid.SelectedObject, e.ChangedItem.PropertyDescriptor?.Name, e.OldValue);
        }

        private void CizimPaneli1_FareKonumuDegisti(object sender, PointF dunyaKonumu)
        {
            // Formats with the current culture, so the decimal separator follows the system
            // settings, unlike the invariant-culture table and labels.
            konumDurumLabel.Text = string.Format("X: {0:0.000}   Y: {1:0.000}", dunyaKonumu.X, dunyaKonumu.Y);
        }

        private void dosyaAcMenuItem_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog
            {
                Title = "KSE / KSP Dosyası Seçin",
                Filter = "Enkesit dosyaları (*.kse;*.ksp)|*.kse;*.ksp|KSE (*.kse)|*.kse|KSP (*.ksp)|*.ksp",
                Multiselect = true
            })
            {
                if (dialog.ShowDialog() != DialogResult.OK) return;
                // All selected paths go through the same routine used by other callers.
                DosyalariAc(dialog.FileNames);
            }
        }

        // Dışarıdan da çağrılabilir; önce ekrandaki düzenleme ait olduğu dosyaya yazılır.
        public void DosyalariAc(IEnumerable<string> dosyaYollari)
        {
            // Writes the current edits back first, because `ReferansAyarla` at the end redraws the
            // panel.
            if (!GosterilenleriGuncelle()) return; // çizimdeki çizgi zinciri tek parça değil

            AcikDosya ilkDosya = null;
            foreach (var dosyaYolu in dosyaYollari)
            {
                // Paths are compared case-insensitively, so reopening a file does not add a second
                // copy; instead the open copy is chosen again as reference.
                var zatenAcik = _dosyalar.FirstOrDefault(d => string.Equals(d.Yol, dosyaYolu, StringComparison.OrdinalIgnoreCase));
                if (zatenAcik != null) { ilkDosya = zatenAcik; continue; }

                KseDosyasi dosya;
                try { dosya = KseDosyasi.Oku(dosyaYolu); }
                catch (Exception ex)
                {
                    MessageBox.Show(Path.GetFileName(dosyaYolu) + " okunamadı: " + ex.Message, "Hata",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    continue;
                }
                if (dosya.Kesitler.Count == 0)
                {
                    MessageBox.Show(Path.GetFileName(dosyaYolu) + " dosyasında kesit bulunamadı.", "Kesit Editörü",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    continue;
                }

                var acik = new AcikDosya
                {
                    Dosya = dosya,
                    Yol = dosyaYolu,
                    Renk = DosyaRenkleri[_dosyalar.Count % DosyaRenkleri.Length]
                };
                _dosyalar.Add(acik);
                dosyaListView.Items.Add(new ListViewItem(new[] { acik.Ad, "" })
                {
                    Tag = acik,
                    Checked = true,
                    ForeColor = acik.Renk,
                    ToolTipText = dosyaYolu
                });
                ilkDosya = acik;
            }

            if (ilkDosya != null) ReferansAyarla(ilkDosya);
        }

        private void dosyaListView_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            var dosya = (AcikDosya)e.Item.Tag;
            // The equality test also stops the handler re-entering when the check mark is reset a
            // line below.
            if (dosya == null || dosya.Gorunur == e.Item.Checked) return;

            // If the drawing cannot be written back, the check mark is put back and the redraw is
            // skipped, so no edits are lost.
            if (!GosterilenleriGuncelle()) { e.Item.Checked = dosya.Gorunur; return; }
            dosya.Gorunur = e.Item.Checked;
            // Redraws at the same section and zoom, now with or without this file.
            if (_referansKesit != null) KesitiCiz(_referansKesit, false);
        }

        private void dosyaMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            // The context menu only opens when a file row is selected, so its handlers can assume
            // `SelectedItems[0]`.
            e.Cancel = dosyaListView.SelectedItems.Count == 0;
        }

        private void referansYapMenuItem_Click(object sender, EventArgs e)
        {
            if (dosyaListView.SelectedItems.Count == 0) return;
            var dosya = (AcikDosya)dosyaListView.SelectedItems[0].Tag;
            if (ReferenceEquals(dosya, _referans)) return;
            // The current edits are written to the old reference before the new one is drawn.
            if (!GosterilenleriGuncelle()) return; // aktif dosyanın düzenlemesini bozma, yaz

            ReferansAyarla(dosya);
        }

        private void projeKesitiOlusturMenuItem_Click(object sender, EventArgs e)
        {
            if (_referans == null)
            {
                MessageBox.Show("Proje kesiti, açık olan referans KSE dosyasının kilometrelerinde oluşturulur. Önce bir KSE dosyası açın.",
                    "Proje Kesiti", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (!GosterilenleriGuncelle()) return; // çizimdeki çizgi zinciri tek parça değil

            KseDosyasi sonuc;
            // `_projeAyarlari` is passed in each time, so the form's settings carry over between
            // runs while the editor is open.
            using (var form = new ProjeKesitiForm(_referans.Dosya, _projeAyarlari))
            {
                if (form.ShowDialog(this) != DialogResult.OK) return;
                sonuc = form.Sonuc;
            }

            // Tekrar oluşturulunca eskisi değiştiriliyor, her seferinde yeni bir dosya birikmiyor.
            var eski = _dosyalar.FirstOrDefault(d => d.ProjeKesitiMi);
            bool eskisiReferanstiy = eski != null && ReferenceEquals(eski, _referans);
            if (eski != null)
            {
                _dosyalar.Remove(eski);
                foreach (ListViewItem item in dosyaListView.Items)
                    if (ReferenceEquals(item.Tag, eski)) { dosyaListView.Items.Remove(item); break; }
            }

            // The new entry's path lies next to the old project file when that file was the
            // reference, otherwise next to the reference file. The name "Proje Kesiti.kse" is only
            // the default shown when saving.
            string klasor = Path.GetDirectoryName(eskisiReferanstiy ? eski.Yol : _referans.Yol) ?? "";
            var acik = new AcikDosya
            {
                Dosya = sonuc,
                Yol = Path.Combine(klasor, "Proje Kesiti.kse"),
                Renk = Color.Red,
                ProjeKesitiMi = true
            };
            _dosyalar.Add(acik);
            dosyaListView.Items.Add(new ListViewItem(new[] { acik.Ad, "" })
            {
                Tag = acik,
                Checked = true,
                ForeColor = acik.Renk,
                ToolTipText = "Proje kesiti (henüz kaydedilmedi)"
            });

            // If the replaced file was the reference, the new one takes its place and the view is
            // fitted; otherwise only the drawing is rebuilt at the current section.
            if (eskisiReferanstiy)
                ReferansAyarla(acik);
            else
                KesitiCiz(_referansKesit, false);
        }

        private void dosyaOzelliklerMenuItem_Click(object sender, EventArgs e)
        {
            if (dosyaListView.SelectedItems.Count == 0) return;
            var item = dosyaListView.SelectedItems[0];
            var dosya = (AcikDosya)item.Tag;

            using (var dlg = new OlcekliForm
            {
                Text = "Özellikler - " + dosya.Ad,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false,
                ClientSize = new System.Drawing.Size(380, 150)
            })
            {
                var lblDosya = new Label { Text = "Dosya:", Location = new System.Drawing.Point(12, 15), AutoSize = true };
                var lblYol = new Label { Text = dosya.Yol, Location = new System.Drawing.Point(90, 15), Size = new System.Drawing.Size(278, 30), AutoEllipsis = true };
                var lblKesitSayisi = new Label { Text = "Kesit sayısı:", Location = new System.Drawing.Point(12, 50), AutoSize = true };
                var lblKesitSayisiDeger = new Label { Text = dosya.Dosya.Kesitler.Count.ToString(), Location = new System.Drawing.Point(90, 50), AutoSize = true };
                var lblRenk = new Label { Text = "Renk:", Location = new System.Drawing.Point(12, 82), AutoSize = true };
                var btnRenk = new Button { Location = new System.Drawing.Point(90, 77), Size = new System.Drawing.Size(80, 23), BackColor = dosya.Renk, FlatStyle = FlatStyle.Flat };
                var btnTamam = new Button { Text = "Tamam", Location = new System.Drawing.Point(212, 115), Size = new System.Drawing.Size(75, 23), DialogResult = DialogResult.OK };
                var btnIptal = new Button { Text = "İptal", Location = new System.Drawing.Point(293, 115), Size = new System.Drawing.Size(75, 23), DialogResult = DialogResult.Cancel };

                // The colour picker only changes the button. The file's colour changes when the
                // dialog is closed with Tamam.
                btnRenk.Click += (s, a) =>
                {
                    using (var cd = new ColorDialog { Color = btnRenk.BackColor, FullOpen = true })
                        if (cd.ShowDialog(dlg) == DialogResult.OK) btnRenk.BackColor = cd.Color;
                };

                dlg.Controls.AddRange(new Control[] { lblDosya, lblYol, lblKesitSayisi, lblKesitSayisiDeger, lblRenk, btnRenk, btnTamam, btnIptal });
                dlg.AcceptButton = btnTamam;
                dlg.CancelButton = btnIptal;
                if (dlg.ShowDialog(this) != DialogResult.OK) return;

                dosya.Renk = btnRenk.BackColor;
            }

            // The lines are recoloured in place without a full redraw, so the view and the undo
            // history stay as they were.
            item.ForeColor = dosya.Renk;
            foreach (var g in _gosterilenler.Where(g => ReferenceEquals(g.Dosya, dosya)))
                foreach (var c in g.Kesit.Cizgiler) c.Renk = dosya.Renk;
            cizimPaneli1.Invalidate();
        }

        private void dosyaKapatMenuItem_Click(object sender, EventArgs e)
        {
            if (dosyaListView.SelectedItems.Count == 0) return;
            var item = dosyaListView.SelectedItems[0];
            var dosya = (AcikDosya)item.Tag;

            // Closing discards this file's unsaved edits without writing them, as the prompt says.
            if (MessageBox.Show(dosya.Ad + " kapatılsın mı?\n\nBu dosyada kaydedilmemiş değişiklikler varsa kaybolur.",
                    "Dosyayı Kapat", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            // This file's lines are taken off the panel and out of `_gosterilenler` before the
            // write-back, so they cannot be mistaken for new lines of the reference section.
            foreach (var g in _gosterilenler.Where(g => ReferenceEquals(g.Dosya, dosya)))
                cizimPaneli1.Nesneler.RemoveAll(n => (n as CizgiNesnesi) is CizgiNesnesi c && g.Kesit.Cizgiler.Contains(c));
            _gosterilenler.RemoveAll(g => ReferenceEquals(g.Dosya, dosya));

            // If the remaining sections cannot be written back, the close is abandoned. `dosya` is
            // still in `_dosyalar`, so the redraw brings its lines back.
            if (!GosterilenleriGuncelle())
            {
                if (_referansKesit != null) KesitiCiz(_referansKesit, false);
                return;
            }

            _dosyalar.Remove(dosya);
            dosyaListView.Items.Remove(item);

            // After the last file is closed, all editor state and the panel are reset to the empty
            // state the window started with.
            if (_dosyalar.Count == 0)
            {
                _referans = null;
                _referansKesit = null;
                _gosterilenler.Clear();
                _cizgiSahibi.Clear();

                kesitListView.Items.Clear();
                cizimPaneli1.AktifArac = CizimAraci.Sec;
                cizimPaneli1.Nesneler.Clear();
                cizimPaneli1.GecmisiTemizle();
                cizimPaneli1.Invalidate();
                ozellikGrid.SelectedObject = null;
                Text = "Kesit Editörü";
                TabloyuYenile();
                return;
            }

            // When the reference file is closed, the most recently added file that is still open
            // takes over.
            if (ReferenceEquals(dosya, _referans))
                ReferansAyarla(_dosyalar[_dosyalar.Count - 1]);
            else
                KesitiCiz(_referansKesit, false);
        }

        private void kesitListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (kesitListView.SelectedItems.Count == 0) return;
            var kesit = (KseKesit)kesitListView.SelectedItems[0].Tag;
            // Also true for the reselection made by `ReferansAyarla` and by the deferred restore
            // below, so those do not trigger another redraw.
            if (ReferenceEquals(kesit, _referansKesit)) return;

            // Ekrandaki kesit tek parça değilse kesit değiştirilmez; seçim eski yerine döner
            if (!GosterilenleriGuncelle())
            {
                // Restoring the old selection is deferred with `BeginInvoke` until the list view
                // has finished handling this selection change. Changing the selection again inside
                // this handler would be overridden by the click in progress.
                BeginInvoke(new Action(() =>
                {
                    foreach (ListViewItem item in kesitListView.Items)
                        if (ReferenceEquals(item.Tag, _referansKesit))
                        {
                            item.Selected = true;
                            item.Focused = true;
                            break;
                        }
                }));
                return;
            }
            KesitiCiz(kesit, true);
        }

        /// <summary>
        /// Saves only the reference file; other open files must be made reference to be saved.
        /// </summary>
        private void dosyaKaydetMenuItem_Click(object sender, EventArgs e)
        {
            if (_referans == null)
            {
                MessageBox.Show("Kaydetmek için önce bir KSE dosyası açın.", "Kesit Editörü",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The on-screen edits must be in the section objects before `Yaz` serialises them.
            if (!GosterilenleriGuncelle()) return; // çizimdeki çizgi zinciri tek parça değil

            using (var dialog = new SaveFileDialog
            {
                Title = "KSE Olarak Kaydet - " + _referans.Ad,
                Filter = "KSE (*.kse)|*.kse",
                FileName = _referans.Ad,
                InitialDirectory = Path.GetDirectoryName(_referans.Yol)
            })
            {
                if (dialog.ShowDialog() != DialogResult.OK) return;

                try
                {
                    // Written with `Encoding.Default`, which on .NET Framework is the system's
                    // ANSI code page rather than UTF-8.
                    File.WriteAllText(dialog.FileName, _referans.Dosya.Yaz(), Encoding.Default);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("KSE dosyası kaydedilemedi: " + ex.Message, "Hata",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Circles and any other non-line objects on the panel never reach the file, so
                // their number is reported after a successful write.
                int atlanan = cizimPaneli1.Nesneler.Count(n => !(n is CizgiNesnesi));
                if (atlanan > 0)
                    MessageBox.Show("KSE dosyasına yalnızca çizgiler yazılır; ekrandaki " + atlanan + " obje kaydedilmedi.",
                        "Kesit Editörü", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void cizgiCizMenuItem_Click(object sender, EventArgs e)
        {
            cizimPaneli1.AktifArac = CizimAraci.Cizgi;
        }

        /// <summary>
        /// Circles drawn with this tool or the three-point tool stay on the panel only, because
        /// saving writes lines alone.
        /// </summary>
        private void daireMerkezYaricapMenuItem_Click(object sender, EventArgs e)
        {
            cizimPaneli1.AktifArac = CizimAraci.DaireMerkezYaricap;
        }

        private void daire3NoktaMenuItem_Click(object sender, EventArgs e)
        {
            cizimPaneli1.AktifArac = CizimAraci.Daire3Nokta;
        }

        private void kaydirMenuItem_Click(object sender, EventArgs e)
        {
            cizimPaneli1.AktifArac = CizimAraci.Kaydir;
        }

        private void dondurMenuItem_Click(object sender, EventArgs e)
        {
            cizimPaneli1.AktifArac = CizimAraci.Dondur;
        }

        private void kesMenuItem_Click(object sender, EventArgs e)
        {
            cizimPaneli1.AktifArac = CizimAraci.Kes;
        }

        private void kopyalaMenuItem_Click(object sender, EventArgs e)
        {
            cizimPaneli1.AktifArac = CizimAraci.Kopyala;
        }

        private void olcekleMenuItem_Click(object sender, EventArgs e)
        {
            cizimPaneli1.AktifArac = CizimAraci.Olcekle;
        }

        #region Alt pencere ve tablo

        private TabPage _tabloTabPage;
        private DataGridView _tabloGrid;
        private CheckBox _tabloEkrandakiKutu;
        private ToolStripButton _kotGosterButton;
        private ToolStripButton _mesafeGosterButton;
        private ToolStripButton _kodGosterButton;
        /// <summary>
        /// The table's selected point in drawing coordinates. Null means no magenta marker is
        /// drawn.
        /// </summary>
        private PointF? _tabloSeciliKonum;
        /// <summary>
        /// Rows backing the virtual grid; the row index equals the list index. The list is rebuilt
        /// by `TabloyuYenile`.
        /// </summary>
        private readonly List<TabloSatiri> _tabloSatirlari = new List<TabloSatiri>();

        // Tablo sekmesi: referans dosyanın kesit noktaları, büyük listeler için sanal modda (VirtualMode).
        // Satıra çift tıklayınca kesit açılır, seçili satırın konumu çizimde bir daire ile gösterilir.
        // Ayrıca çizim panelinin üstüne kot/mesafe/kod etiket düğmeleri ve komut düğmeleri eklenir.
        private void TabloVeEtiketleriKur()
        {
            _tabloEkrandakiKutu = new CheckBox
            {
                Text = "Yalnızca ekrandaki kesit",
                Dock = DockStyle.Top,
                Height = 24,
                Padding = new Padding(4, 0, 0, 0)
            };
            // Toggling between the shown section and all sections rebuilds the rows.
            _tabloEkrandakiKutu.CheckedChanged += (s, e) => TabloyuYenile();

            // Sorting is disabled on every column, because row indexes must stay aligned with
            // `_tabloSatirlari`.
            void Kolon(string baslik, float agirlik, bool sayi)
            {
                var kol = new DataGridViewTextBoxColumn
                {
                    HeaderText = baslik,
                    FillWeight = agirlik,
                    SortMode = DataGridViewColumnSortMode.NotSortable
                };
                if (sayi) kol.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                _tabloGrid.Columns.Add(kol);
            }

            // Virtual mode keeps the grid from holding cell values. Values are supplied on demand
            // by `TabloGrid_CellValueNeeded`, which suits files with many thousands of points.
            _tabloGrid = new DataGridView
            {
                Dock = DockStyle.Fill,
                VirtualMode = true,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText,
                BackgroundColor = SystemColors.Window,
                BorderStyle = BorderStyle.None
            };
            _tabloGrid.RowTemplate.Height = 20;
            Kolon("No", 40f, false);
            Kolon("Km", 70f, false);
            Kolon("Sıra", 40f, true);
            Kolon("Mesafe", 65f, true);
            Kolon("Kot", 70f, true);
            Kolon("Kod", 70f, false);
            _tabloGrid.CellValueNeeded += TabloGrid_CellValueNeeded;
            _tabloGrid.SelectionChanged += (s, e) => TabloSecimiDegisti();
            // The bounds check ignores double clicks on the header row (-1).
            _tabloGrid.CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex >= 0 && e.RowIndex < _tabloSatirlari.Count)
                    TablodakiKesitiAc(_tabloSatirlari[e.RowIndex]);
            };

            _tabloTabPage = new TabPage("Tablo") { UseVisualStyleBackColor = true };
            _tabloTabPage.Controls.Add(_tabloGrid);
            // Adding the Fill grid before the Top check box lets the box take its strip at the top
            // and the grid the rest of the page.
            _tabloTabPage.Controls.Add(_tabloEkrandakiKutu);
            solTabControl.TabPages.Add(_tabloTabPage);
            // Switching tabs refreshes the rows or, when leaving the Tablo tab, clears the marker,
            // because the table is only kept up to date while visible.
            solTabControl.SelectedIndexChanged += (s, e) => TabloyuYenile();

            // Any edit recorded in the panel's history re-reads the shown section's points, so the
            // table follows drags and deletions.
            cizimPaneli1.GecmisDegisti += (s, e) => TabloyuYenile();

            // Gösterim düğmeleri: ikon + yazı; durum değişince çizim yeniden boyanır.
            ToolStripButton Dugme(string metin, char simge, string ipucu)
            {
                var d = new ToolStripButton(metin, PanelKomutMenusu.Simge(simge))
                {
                    CheckOnClick = true,
                    DisplayStyle = ToolStripItemDisplayStyle.ImageAndText,
                    ToolTipText = ipucu
                };
                d.CheckedChanged += (s, e) => cizimPaneli1.Invalidate();
                return d;
            }


            // Shows only the icon when `PanelKomutMenusu.Simge` returns one, and falls back to the
            // text otherwise. The tooltip always carries the name.
            ToolStripButton Komut(string ad, char simge, Action calistir)
            {
                var simge2 = PanelKomutMenusu.Simge(simge);
                return new ToolStripButton(ad, simge2, (s, e) => calistir())
                    { DisplayStyle = simge2 != null ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.Text, ToolTipText = ad };
            }

            _kotGosterButton = Dugme("Kot", '\uE74A', "Kesit noktalarının kotlarını çizimde göster");
            _mesafeGosterButton = Dugme("Mesafe", '\uED5E', "Kesit noktalarının eksene mesafelerini çizimde göster");
            _kodGosterButton = Dugme("Kod", '\uE8EC', "Kesit noktalarının kodlarını çizimde göster");
            var pGosterim = new ToolStrip(_kotGosterButton, _mesafeGosterButton, _kodGosterButton)
            {
                Dock = DockStyle.None, AutoSize = true, GripStyle = ToolStripGripStyle.Hidden,
                RenderMode = ToolStripRenderMode.System, Location = new System.Drawing.Point(6, 6), Cursor = Cursors.Default
            };
            // The label toggles float in the panel's top-left corner as a child control.
            cizimPaneli1.Controls.Add(pGosterim);

            var pKomutlar = new ToolStrip(
                Komut("Nokta Sil", '\uE74D', NoktaSilKomutu),
                Komut("Çizgi Çiz", '\uE70F', () => cizimPaneli1.AktifArac = CizimAraci.Cizgi),
                Komut("Kes", '\uE8C6', () => _komutMenusu.Kopyala(true)),
                Komut("Kopyala", '\uE8C8', () => _komutMenusu.Kopyala(false)),
                Komut("Yapıştır", '\uE77F', () => _komutMenusu.Yapistir()))
            { Dock = DockStyle.None, AutoSize = true, GripStyle = ToolStripGripStyle.Hidden, RenderMode = ToolStripRenderMode.System, Cursor = Cursors.Default };
            cizimPaneli1.Controls.Add(pKomutlar);
            // Placed at the panel's current right edge and anchored right, so it stays in the
            // top-right corner when the window is resized.
            pKomutlar.Location = new System.Drawing.Point(cizimPaneli1.ClientSize.Width - pKomutlar.Width - 6, 6);
            pKomutlar.Anchor = AnchorStyles.Top | AnchorStyles.Right;

            // Label drawing runs on each panel paint through `UstCizim`.
            cizimPaneli1.UstCizim += EtiketleriCiz;
        }

        // Ekranda gösterilen kesitin noktaları, kaydedilmeden önceki hâliyle ekrandaki çizgilerden
        // çıkarılır; gösterilmeyen kesitte dosyadaki noktalar döner.
        private List<KseNokta> GuncelNoktalar(KseKesit kesit)
        {
            // Sections that are not drawn, or that have no lines, return the stored list itself,
            // not a copy.
            if (!_gosterilenler.Any(g => ReferenceEquals(g.Kesit, kesit)) || kesit.Cizgiler.Count == 0)
                return kesit.Noktalar;

            // Only lines still on the panel count; lines deleted there but still in `Cizgiler` are
            // skipped.
            var uclar = new HashSet<CizimNesnesi>(cizimPaneli1.Nesneler);
            var kume = kesit.Cizgiler.Where(uclar.Contains).ToList();
            var birlesik = new List<KseNokta>();
            // Points within the match tolerance of an existing point are added only once, so the
            // shared end of two lines yields a single point.
            void Ekle(double x, double y)
            {
                if (birlesik.Any(n => NoktalarAyni(n.Mesafe, n.Kot, x, y))) return;
                birlesik.Add(new KseNokta { Mesafe = x, Kot = y });
            }

            foreach (var c in kume)
            {
                Ekle(c.BaslangicX, c.BaslangicY);
                Ekle(c.BitisX, c.BitisY);
            }
            // Çizgiler uç uca bir zincir oluşturmuyorsa noktalar mesafeye göre sıralanır.
            bool zincir = true;
            // The lines are tested as a chain in `Cizgiler` order. For example, A→B followed by
            // B→C keeps A, B, C. If the second line runs C→B, the test fails and the points are
            // sorted by distance instead.
            for (int i = 1; i < kume.Count && zincir; i++)
                zincir = NoktalarAyni(kume[i - 1].BitisX, kume[i - 1].BitisY, kume[i].BaslangicX, kume[i].BaslangicY);
            if (!zincir)
                birlesik.Sort((a, b) => a.Mesafe.CompareTo(b.Mesafe));

            // Kodlar eski noktalardan alınır: önce aynı sıradaki, o tutmazsa aynı konumdaki nokta.
            for (int i = 0; i < birlesik.Count; i++)
            {
                var n = birlesik[i];
                var eski = i < kesit.Noktalar.Count && NoktalarAyni(kesit.Noktalar[i].Mesafe, kesit.Noktalar[i].Kot, n.Mesafe, n.Kot)
                    ? kesit.Noktalar[i]
                    : kesit.Noktalar.FirstOrDefault(k => NoktalarAyni(k.Mesafe, k.Kot, n.Mesafe, n.Kot));
                n.Kod = eski?.Kod;
            }
            return birlesik;
        }

        // Tablo yalnızca sekmesi açıkken doldurulur; seçili satır ve kaydırma konumu mümkünse korunur.
        private void TabloyuYenile()
        {
            if (_tabloGrid == null) return;

            // While another tab is shown, no rows are built, and a marker left on the drawing is
            // removed.
            if (!ReferenceEquals(solTabControl.SelectedTab, _tabloTabPage))
            {
                if (_tabloSeciliKonum != null) { _tabloSeciliKonum = null; cizimPaneli1.Invalidate(); }
                return;
            }

            // The current row is remembered by section and order number, so it can be found again
            // after the rows are rebuilt.
            TabloSatiri? onceki = null;
            if (_tabloGrid.CurrentCell != null && _tabloGrid.CurrentCell.RowIndex < _tabloSatirlari.Count)
                onceki = _tabloSatirlari[_tabloGrid.CurrentCell.RowIndex];
            int gorunenIlk = _tabloGrid.FirstDisplayedScrollingRowIndex;

            _tabloSatirlari.Clear();
            if (_referans != null)
            {
                List<KseKesit> kesitler;
                // The whole reference file, the shown section alone, or nothing when the box is
                // checked and no section is shown.
                if (!_tabloEkrandakiKutu.Checked) kesitler = _referans.Dosya.Kesitler;
                else if (_referansKesit != null) kesitler = new List<KseKesit> { _referansKesit };
                else kesitler = new List<KseKesit>();

                foreach (var kesit in kesitler)
                {
                    var noktalar = GuncelNoktalar(kesit);
                    for (int i = 0; i < noktalar.Count; i++)
                        _tabloSatirlari.Add(new TabloSatiri { Kesit = kesit, Sira = i + 1, Nokta = noktalar[i] });
                }
            }

            // With an unchanged row count, only values may have changed; a repaint keeps the
            // selection and scroll position as they are.
            if (_tabloGrid.RowCount == _tabloSatirlari.Count)
            {
                _tabloGrid.Invalidate();
                TabloSecimiDegisti();
                return;
            }
            // Resetting to zero first drops every row the grid holds before the new count is
            // applied.
            _tabloGrid.RowCount = 0;
            _tabloGrid.RowCount = _tabloSatirlari.Count; // sanal hücre değerleri CellValueNeeded'dan gelir
            if (onceki != null)
            {
                // The old row is looked up by the same section and order number. If it no longer
                // exists, the grid keeps whatever current cell it chose itself.
                int yeni = _tabloSatirlari.FindIndex(s => ReferenceEquals(s.Kesit, onceki.Value.Kesit) && s.Sira == onceki.Value.Sira);
                if (yeni >= 0)
                {
                    _tabloGrid.CurrentCell = _tabloGrid.Rows[yeni].Cells[0];
                    if (gorunenIlk >= 0 && gorunenIlk < _tabloGrid.RowCount) _tabloGrid.FirstDisplayedScrollingRowIndex = gorunenIlk;
                }
            }
            else
            {
                // With no previous row, the grid starts without a current cell, so no marker is
                // drawn until the user picks a row.
                _tabloGrid.CurrentCell = null;
                _tabloGrid.ClearSelection();
            }
            _tabloGrid.Invalidate();
            TabloSecimiDegisti();
        }

        private void TabloGrid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            // Guards against requests for rows beyond the current list during a count change.
            if (e.RowIndex < 0 || e.RowIndex >= _tabloSatirlari.Count) return;
            var satir = _tabloSatirlari[e.RowIndex];
            switch (e.ColumnIndex)
            {
                case 0: e.Value = satir.Kesit.No; break;
                case 1: e.Value = satir.Kesit.Kilometre; break;
                case 2: e.Value = satir.Sira; break;
                // Fixed three decimals in the invariant culture, for example 12.3456 → "12.346",
                // independent of system settings.
                case 3: e.Value = satir.Nokta.Mesafe.ToString("0.000", CultureInfo.InvariantCulture); break;
                case 4: e.Value = satir.Nokta.Kot.ToString("0.000", CultureInfo.InvariantCulture); break;
                case 5: e.Value = satir.Nokta.Kod; break;
            }
        }

        private void TabloSecimiDegisti()
        {
            PointF? yeni = null;
            // Seçili noktanın konumu yalnızca kesiti ekranda gösteriliyorsa işaretlenir.
            int satirNo = _tabloGrid.CurrentCell?.RowIndex ?? -1;
            // Rows of sections that are not drawn get no marker, because their coordinates would
            // point at another section's drawing.
            if (satirNo >= 0 && satirNo < _tabloSatirlari.Count &&
                _gosterilenler.Any(g => ReferenceEquals(g.Kesit, _tabloSatirlari[satirNo].Kesit)))
            {
                var n = _tabloSatirlari[satirNo].Nokta;
                yeni = new PointF((float)n.Mesafe, (float)n.Kot);
            }
            // `PointF?` equality avoids a repaint when the marked position did not change.
            if (yeni == _tabloSeciliKonum) return;
            _tabloSeciliKonum = yeni;

            cizimPaneli1.Invalidate();
        }

        /// <summary>
        /// Selecting the section's row in `kesitListView` raises its selection handler, which
        /// writes back edits and draws that section. If the write-back fails, that handler restores
        /// the old selection.
        /// </summary>
        private void TablodakiKesitiAc(TabloSatiri satir)
        {
            if (!ReferenceEquals(satir.Kesit, _referansKesit))
            {
                foreach (ListViewItem item in kesitListView.Items)
                    if (ReferenceEquals(item.Tag, satir.Kesit))
                    {
                        item.Selected = true;
                        item.Focused = true;
                        item.EnsureVisible();
                        break;
                    }
            }
            // Refreshes the marker now, because the double-clicked row's section may have just
            // become the shown one.
            TabloSecimiDegisti();
        }

        // Nokta etiketlerinin yazı tipi.
        private static readonly Font EtiketYazisi = new Font("Segoe UI", 8f);

        /// <summary>
        /// Draws on top of the panel after each paint: the axis, the table marker, then the point
        /// squares and labels of every shown section.
        /// </summary>
        private void EtiketleriCiz(object sender, PaintEventArgs e)
        {
            var g = e.Graphics;

            // Eksen çizgisi (mesafe 0)
            float ekX = cizimPaneli1.Gorunum.DunyadanEkrana(0, 0, cizimPaneli1.Width, cizimPaneli1.Height).X;
            // The axis at distance 0 is drawn only when its screen x falls within the panel.
            if (ekX >= 0 && ekX <= cizimPaneli1.Width)
                using (var kalem = new Pen(Color.Red, 1f) { DashStyle = System.Drawing.Drawing2D.DashStyle.DashDot })
                    g.DrawLine(kalem, ekX, 0, ekX, cizimPaneli1.Height);

            // Tablodan seçili noktanın yeri
            if (_tabloSeciliKonum.HasValue)
            {
                var s = cizimPaneli1.Gorunum.DunyadanEkrana(_tabloSeciliKonum.Value.X, _tabloSeciliKonum.Value.Y, cizimPaneli1.Width, cizimPaneli1.Height);
                // A 12-pixel circle centred on the table's selected point, independent of the
                // zoom.
                using (var kalem = new Pen(Color.Magenta, 2f)) g.DrawEllipse(kalem, s.X - 6, s.Y - 6, 12, 12);
            }

            bool kot = _kotGosterButton.Checked, mesafe = _mesafeGosterButton.Checked, kod = _kodGosterButton.Checked;
            // With all three label toggles off, neither the point squares nor the labels are
            // drawn.
            if (!kot && !mesafe && !kod) return;

            // Gösterilen kesitlerin noktaları dosya rengiyle işaretlenir; etiketler çakışırsa atlanır.
            float satirYuksekligi = g.MeasureString("0", EtiketYazisi).Height;
            var kullanilan = new List<RectangleF>();
            var satirlar = new List<string>(3);
            foreach (var gk in _gosterilenler)
            {
                using (var firca = new SolidBrush(gk.Dosya.Renk))
                foreach (var n in GuncelNoktalar(gk.Kesit))
                {
                    var ekran = cizimPaneli1.Gorunum.DunyadanEkrana(n.Mesafe, n.Kot, cizimPaneli1.Width, cizimPaneli1.Height);
                    // Points more than 50 pixels outside the panel are skipped, which avoids
                    // measuring text nobody can see.
                    if (ekran.X < -50 || ekran.Y < -50 || ekran.X > cizimPaneli1.Width + 50 || ekran.Y > cizimPaneli1.Height + 50)
                        continue;

                    g.FillRectangle(firca, ekran.X - 1.5f, ekran.Y - 1.5f, 3, 3);

                    // Etiket noktanın 5 px üstünden başlar, aşağıdan yukarı okunacak şekilde döndürülür.
                    satirlar.Clear();
                    if (kod && !string.IsNullOrEmpty(n.Kod)) satirlar.Add(n.Kod);
                    // Distances carry an explicit sign. For example, 5 → "+5.000", -2.5 →
                    // "-2.500", and 0 → "0.000".
                    if (mesafe) satirlar.Add(n.Mesafe.ToString("+0.000;-0.000;0.000", CultureInfo.InvariantCulture));
                    if (kot) satirlar.Add(n.Kot.ToString("0.000", CultureInfo.InvariantCulture));
                    if (satirlar.Count == 0) continue;

                    string metin = string.Join("  ", satirlar);
                    float metinGenisligi = g.MeasureString(metin, EtiketYazisi).Width;
                    // After rotation, the text occupies a column `satirYuksekligi` wide, centred
                    // on the point, running `metinGenisligi` upward from 5 pixels above it.
                    var kutu = new RectangleF(ekran.X - satirYuksekligi / 2, ekran.Y - 5 - metinGenisligi, satirYuksekligi, metinGenisligi);
                    // Labels are placed first come, first served. A label overlapping any earlier
                    // one, from any file, is skipped, but its point square is still drawn.
                    if (kullanilan.Any(c => c.IntersectsWith(kutu))) continue;

                    kullanilan.Add(kutu);
                    var duzey = g.Save();
                    g.TranslateTransform(ekran.X, ekran.Y - 5);
                    // A -90° turn makes the text run upward, read from bottom to top.
                    // `Save`/`Restore` undo the transform before the next point.
                    g.RotateTransform(-90);
                    g.DrawString(metin, EtiketYazisi, firca, 0, -satirYuksekligi / 2);
                    g.Restore(duzey);
                }
            }
        }

        #endregion

        /// <summary>
        /// One open file together with its display state.
        /// </summary>
        private class AcikDosya
        {
            /// <summary>
            /// The parsed contents; its sections and their lines are edited in place.
            /// </summary>
            public KseDosyasi Dosya;
            public string Yol;
            public Color Renk;
            public bool ProjeKesitiMi;
            /// <summary>
            /// The file name without folder, used in lists, titles and as the default save name.
            /// </summary>
            public string Ad => Path.GetFileName(Yol);
            /// <summary>
            /// Mirrors the check box in `dosyaListView`; hidden files are skipped by `KesitiCiz`.
            /// </summary>
            public bool Gorunur = true;
        }

        /// <summary>
        /// Pairs a file with the section drawn from it at the current kilometre.
        /// </summary>
        private class GosterilenKesit
        {
            public AcikDosya Dosya;
            public KseKesit Kesit;
        }

        /// <summary>
        /// A struct, so `TabloyuYenile` can hold "no previous row" as a nullable value.
        /// </summary>
        private struct TabloSatiri
        {
            public KseKesit Kesit;
            public int Sira;
            public KseNokta Nokta;
        }

        /// <summary>
        /// Only `components` is disposed here; the controls are disposed with the form through its
        /// control tree.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Form tasarımı

        private IContainer components;
        private MenuStrip anaMenuStrip;
        private ToolStripMenuItem dosyaMenuItem;
        private ToolStripMenuItem dosyaAcMenuItem;
        private ToolStripMenuItem dosyaKaydetMenuItem;
        private ToolStripMenuItem cizimMenuItem;
        private ToolStripMenuItem cizgiCizMenuItem;
        private ToolStripMenuItem daireCizMenuItem;
        private ToolStripMenuItem daireMerkezYaricapMenuItem;
        private ToolStripMenuItem daire3NoktaMenuItem;
        private ToolStripMenuItem duzenleMenuItem;
        private ToolStripMenuItem geriAlMenuItem;
        private ToolStripMenuItem ilerleMenuItem;
        private ToolStripSeparator duzenleAyraci;
        private ToolStripMenuItem kaydirMenuItem;
        private ToolStripMenuItem dondurMenuItem;
        private ToolStripMenuItem kesMenuItem;
        private ToolStripMenuItem kopyalaMenuItem;
        private ToolStripMenuItem olcekleMenuItem;
        private ToolStripMenuItem projeMenuItem;
        private ToolStripMenuItem projeKesitiOlusturMenuItem;
        private ToolStrip toolStrip1;
        private ToolStripSeparator yakalamaAyraci;
        private ToolStripButton noktaYakalaButton;
        private ToolStripButton ucYakalaButton;
        private ToolStripButton ortaYakalaButton;
        private ToolStripButton dikYakalaButton;
        private ToolStripButton merkezYakalaButton;
        private StatusStrip durumStrip;
        private ToolStripStatusLabel konumDurumLabel;
        private Panel solPanel;
        private Panel ozelliklerPaneli;
        private PropertyGrid ozellikGrid;
        private Label ozelliklerBaslikLabel;
        private ListView kesitListView;
        private ColumnHeader kesitNoKolon;
        private ColumnHeader kilometreKolon;
        private ColumnHeader aciklamaKolon;
        private TabControl solTabControl;
        private TabPage dosyalarTabPage;
        private TabPage kesitlerTabPage;
        private ListView dosyaListView;
        private ColumnHeader dosyaAdiKolon;
        private ColumnHeader referansKolon;
        private ContextMenuStrip dosyaMenuStrip;
        private ToolStripMenuItem referansYapMenuItem;
        private ToolStripMenuItem dosyaOzelliklerMenuItem;
        private ToolStripMenuItem dosyaKapatMenuItem;
        private CizimPaneli cizimPaneli1;

        /// <summary>
        /// Builds the static menus, the snap toolbar, the two-tab left panel, the property panel
        /// and the drawing panel. `cizimPaneli1` is added to `Controls` first, so it is docked last
        /// and fills the space left between the side panels, the menu, the toolbar and the status
        /// bar.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.anaMenuStrip = new MenuStrip();
            this.dosyaMenuItem = new ToolStripMenuItem();
            this.dosyaAcMenuItem = new ToolStripMenuItem();
            this.dosyaKaydetMenuItem = new ToolStripMenuItem();
            this.cizimMenuItem = new ToolStripMenuItem();
            this.cizgiCizMenuItem = new ToolStripMenuItem();
            this.daireCizMenuItem = new ToolStripMenuItem();
            this.daireMerkezYaricapMenuItem = new ToolStripMenuItem();
            this.daire3NoktaMenuItem = new ToolStripMenuItem();
            this.duzenleMenuItem = new ToolStripMenuItem();
            this.geriAlMenuItem = new ToolStripMenuItem();
            this.ilerleMenuItem = new ToolStripMenuItem();
            this.duzenleAyraci = new ToolStripSeparator();
            this.kaydirMenuItem = new ToolStripMenuItem();
            this.dondurMenuItem = new ToolStripMenuItem();
            this.kesMenuItem = new ToolStripMenuItem();
            this.kopyalaMenuItem = new ToolStripMenuItem();
            this.olcekleMenuItem = new ToolStripMenuItem();
            this.projeMenuItem = new ToolStripMenuItem();
            this.projeKesitiOlusturMenuItem = new ToolStripMenuItem();
            this.toolStrip1 = new ToolStrip();
            this.yakalamaAyraci = new ToolStripSeparator();
            this.noktaYakalaButton = new ToolStripButton();
            this.ucYakalaButton = new ToolStripButton();
            this.ortaYakalaButton = new ToolStripButton();
            this.dikYakalaButton = new ToolStripButton();
            this.merkezYakalaButton = new ToolStripButton();
            this.durumStrip = new StatusStrip();
            this.konumDurumLabel = new ToolStripStatusLabel();
            this.solPanel = new Panel();
            this.kesitListView = new ListView();
            this.kesitNoKolon = new ColumnHeader();
            this.kilometreKolon = new ColumnHeader();
            this.aciklamaKolon = new ColumnHeader();
            this.solTabControl = new TabControl();
            this.dosyalarTabPage = new TabPage();
            this.kesitlerTabPage = new TabPage();
            this.dosyaListView = new ListView();
            this.dosyaAdiKolon = new ColumnHeader();
            this.referansKolon = new ColumnHeader();
            this.dosyaMenuStrip = new ContextMenuStrip(this.components);
            this.referansYapMenuItem = new ToolStripMenuItem();
            this.dosyaOzelliklerMenuItem = new ToolStripMenuItem();
            this.dosyaKapatMenuItem = new ToolStripMenuItem();
            this.ozelliklerPaneli = new Panel();
            this.ozellikGrid = new PropertyGrid();
            this.ozelliklerBaslikLabel = new Label();
            this.cizimPaneli1 = new CizimPaneli();
            this.anaMenuStrip.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.durumStrip.SuspendLayout();
            this.solPanel.SuspendLayout();
            this.solTabControl.SuspendLayout();
            this.dosyalarTabPage.SuspendLayout();
            this.kesitlerTabPage.SuspendLayout();
            this.dosyaMenuStrip.SuspendLayout();
            this.ozelliklerPaneli.SuspendLayout();
            this.SuspendLayout();
            //
            // anaMenuStrip
            //
            this.anaMenuStrip.Items.AddRange(new ToolStripItem[] {
                this.dosyaMenuItem, this.cizimMenuItem, this.duzenleMenuItem, this.projeMenuItem });
            this.anaMenuStrip.Location = new System.Drawing.Point(0, 0);
            this.anaMenuStrip.Name = "anaMenuStrip";
            this.anaMenuStrip.Size = new System.Drawing.Size(1000, 24);
            this.anaMenuStrip.TabIndex = 3;
            this.anaMenuStrip.Text = "anaMenuStrip";
            //
            // dosyaMenuItem
            //
            this.dosyaMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.dosyaAcMenuItem, this.dosyaKaydetMenuItem });
            this.dosyaMenuItem.Name = "dosyaMenuItem";
            this.dosyaMenuItem.Size = new System.Drawing.Size(58, 20);
            this.dosyaMenuItem.Text = "Dosya";
            //
            // dosyaAcMenuItem
            //
            this.dosyaAcMenuItem.Name = "dosyaAcMenuItem";
            this.dosyaAcMenuItem.Size = new System.Drawing.Size(180, 22);
            this.dosyaAcMenuItem.Text = "Aç (KSE)";
            this.dosyaAcMenuItem.Click += new EventHandler(this.dosyaAcMenuItem_Click);
            //
            // dosyaKaydetMenuItem
            //
            this.dosyaKaydetMenuItem.Name = "dosyaKaydetMenuItem";
            this.dosyaKaydetMenuItem.Size = new System.Drawing.Size(180, 22);
            this.dosyaKaydetMenuItem.Text = "Kaydet (KSE)";
            this.dosyaKaydetMenuItem.Click += new EventHandler(this.dosyaKaydetMenuItem_Click);
            //
            // cizimMenuItem
            //
            this.cizimMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.cizgiCizMenuItem, this.daireCizMenuItem });
            this.cizimMenuItem.Name = "cizimMenuItem";
            this.cizimMenuItem.Size = new System.Drawing.Size(58, 20);
            this.cizimMenuItem.Text = "Çizim";
            //
            // cizgiCizMenuItem
            //
            this.cizgiCizMenuItem.Name = "cizgiCizMenuItem";
            this.cizgiCizMenuItem.Size = new System.Drawing.Size(220, 22);
            this.cizgiCizMenuItem.Text = "Çizgi Çiz";
            this.cizgiCizMenuItem.Click += new EventHandler(this.cizgiCizMenuItem_Click);
            //
            // daireCizMenuItem
            //
            this.daireCizMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.daireMerkezYaricapMenuItem, this.daire3NoktaMenuItem });
            this.daireCizMenuItem.Name = "daireCizMenuItem";
            this.daireCizMenuItem.Size = new System.Drawing.Size(220, 22);
            this.daireCizMenuItem.Text = "Daire Çiz";
            //
            // daireMerkezYaricapMenuItem
            //
            this.daireMerkezYaricapMenuItem.Name = "daireMerkezYaricapMenuItem";
            this.daireMerkezYaricapMenuItem.Size = new System.Drawing.Size(260, 22);
            this.daireMerkezYaricapMenuItem.Text = "Merkez ve Yarıçap";
            this.daireMerkezYaricapMenuItem.Click += new EventHandler(this.daireMerkezYaricapMenuItem_Click);
            //
            // daire3NoktaMenuItem
            //
            this.daire3NoktaMenuItem.Name = "daire3NoktaMenuItem";
            this.daire3NoktaMenuItem.Size = new System.Drawing.Size(260, 22);
            this.daire3NoktaMenuItem.Text = "3 Nokta";
            this.daire3NoktaMenuItem.Click += new EventHandler(this.daire3NoktaMenuItem_Click);
            //
            // duzenleMenuItem
            //
            this.duzenleMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.geriAlMenuItem, this.ilerleMenuItem, this.duzenleAyraci, this.kaydirMenuItem,
                this.dondurMenuItem, this.kesMenuItem, this.kopyalaMenuItem, this.olcekleMenuItem });
            this.duzenleMenuItem.Name = "duzenleMenuItem";
            this.duzenleMenuItem.Size = new System.Drawing.Size(64, 20);
            this.duzenleMenuItem.Text = "Düzenle";
            //
            // geriAlMenuItem
            //
            this.geriAlMenuItem.Name = "geriAlMenuItem";
            this.geriAlMenuItem.ShortcutKeys = Keys.Control | Keys.Z;
            this.geriAlMenuItem.Size = new System.Drawing.Size(180, 22);
            this.geriAlMenuItem.Text = "Geri Al";
            this.geriAlMenuItem.Click += new EventHandler(this.geriAlMenuItem_Click);
            //
            // ilerleMenuItem
            //
            this.ilerleMenuItem.Name = "ilerleMenuItem";
            this.ilerleMenuItem.ShortcutKeys = Keys.Control | Keys.Y;
            this.ilerleMenuItem.Size = new System.Drawing.Size(180, 22);
            this.ilerleMenuItem.Text = "İlerle";
            this.ilerleMenuItem.Click += new EventHandler(this.ilerleMenuItem_Click);
            //
            // duzenleAyraci
            //
            this.duzenleAyraci.Name = "duzenleAyraci";
            this.duzenleAyraci.Size = new System.Drawing.Size(177, 6);
            //
            // kaydirMenuItem
            //
            this.kaydirMenuItem.Name = "kaydirMenuItem";
            this.kaydirMenuItem.Size = new System.Drawing.Size(180, 22);
            this.kaydirMenuItem.Text = "Kaydır";
            this.kaydirMenuItem.Click += new EventHandler(this.kaydirMenuItem_Click);
            //
            // dondurMenuItem
            //
            this.dondurMenuItem.Name = "dondurMenuItem";
            this.dondurMenuItem.Size = new System.Drawing.Size(180, 22);
            this.dondurMenuItem.Text = "Döndür";
            this.dondurMenuItem.Click += new EventHandler(this.dondurMenuItem_Click);
            //
            // kesMenuItem
            //
            this.kesMenuItem.Name = "kesMenuItem";
            this.kesMenuItem.Size = new System.Drawing.Size(180, 22);
            this.kesMenuItem.Text = "Kes";
            this.kesMenuItem.Click += new EventHandler(this.kesMenuItem_Click);
            //
            // kopyalaMenuItem
            //
            this.kopyalaMenuItem.Name = "kopyalaMenuItem";
            this.kopyalaMenuItem.Size = new System.Drawing.Size(180, 22);
            this.kopyalaMenuItem.Text = "Kopyala";
            this.kopyalaMenuItem.Click += new EventHandler(this.kopyalaMenuItem_Click);
            //
            // olcekleMenuItem
            //
            this.olcekleMenuItem.Name = "olcekleMenuItem";
            this.olcekleMenuItem.Size = new System.Drawing.Size(180, 22);
            this.olcekleMenuItem.Text = "Ölçekle";
            this.olcekleMenuItem.Click += new EventHandler(this.olcekleMenuItem_Click);
            //
            // projeMenuItem
            //
            this.projeMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.projeKesitiOlusturMenuItem });
            this.projeMenuItem.Name = "projeMenuItem";
            this.projeMenuItem.Size = new System.Drawing.Size(46, 20);
            this.projeMenuItem.Text = "Proje";
            //
            // projeKesitiOlusturMenuItem
            //
            this.projeKesitiOlusturMenuItem.Name = "projeKesitiOlusturMenuItem";
            this.projeKesitiOlusturMenuItem.Size = new System.Drawing.Size(200, 22);
            this.projeKesitiOlusturMenuItem.Text = "Proje Kesiti Oluştur...";
            this.projeKesitiOlusturMenuItem.Click += new EventHandler(this.projeKesitiOlusturMenuItem_Click);
            //
            // toolStrip1
            //
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
                this.yakalamaAyraci, this.noktaYakalaButton, this.ucYakalaButton,
                this.ortaYakalaButton, this.dikYakalaButton, this.merkezYakalaButton });
            this.toolStrip1.Location = new System.Drawing.Point(0, 24);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1200, 25);
            this.toolStrip1.TabIndex = 5;
            //
            // yakalamaAyraci
            //
            this.yakalamaAyraci.Alignment = ToolStripItemAlignment.Right;
            this.yakalamaAyraci.Name = "yakalamaAyraci";
            this.yakalamaAyraci.Size = new System.Drawing.Size(6, 25);
            //
            // noktaYakalaButton
            //
            this.noktaYakalaButton.Alignment = ToolStripItemAlignment.Right;
            this.noktaYakalaButton.CheckOnClick = true;
            this.noktaYakalaButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.noktaYakalaButton.Name = "noktaYakalaButton";
            this.noktaYakalaButton.Size = new System.Drawing.Size(50, 22);
            this.noktaYakalaButton.Text = "Nokta";
            this.noktaYakalaButton.ToolTipText = "Nokta Yakala";
            this.noktaYakalaButton.CheckedChanged += new EventHandler(this.yakalamaButonu_CheckedChanged);
            //
            // ucYakalaButton
            //
            this.ucYakalaButton.Alignment = ToolStripItemAlignment.Right;
            this.ucYakalaButton.CheckOnClick = true;
            this.ucYakalaButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.ucYakalaButton.Name = "ucYakalaButton";
            this.ucYakalaButton.Size = new System.Drawing.Size(30, 22);
            this.ucYakalaButton.Text = "Uç";
            this.ucYakalaButton.ToolTipText = "Doğru Ucu Yakala";
            this.ucYakalaButton.CheckedChanged += new EventHandler(this.yakalamaButonu_CheckedChanged);
            //
            // ortaYakalaButton
            //
            this.ortaYakalaButton.Alignment = ToolStripItemAlignment.Right;
            this.ortaYakalaButton.CheckOnClick = true;
            this.ortaYakalaButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.ortaYakalaButton.Name = "ortaYakalaButton";
            this.ortaYakalaButton.Size = new System.Drawing.Size(40, 22);
            this.ortaYakalaButton.Text = "Orta";
            this.ortaYakalaButton.ToolTipText = "Doğru Ortası Yakala";
            this.ortaYakalaButton.CheckedChanged += new EventHandler(this.yakalamaButonu_CheckedChanged);
            //
            // dikYakalaButton
            //
            this.dikYakalaButton.Alignment = ToolStripItemAlignment.Right;
            this.dikYakalaButton.CheckOnClick = true;
            this.dikYakalaButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.dikYakalaButton.Name = "dikYakalaButton";
            this.dikYakalaButton.Size = new System.Drawing.Size(30, 22);
            this.dikYakalaButton.Text = "Dik";
            this.dikYakalaButton.ToolTipText = "Objeye Dik Yakala";
            this.dikYakalaButton.CheckedChanged += new EventHandler(this.yakalamaButonu_CheckedChanged);
            //
            // merkezYakalaButton
            //
            this.merkezYakalaButton.Alignment = ToolStripItemAlignment.Right;
            this.merkezYakalaButton.CheckOnClick = true;
            this.merkezYakalaButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.merkezYakalaButton.Name = "merkezYakalaButton";
            this.merkezYakalaButton.Size = new System.Drawing.Size(50, 22);
            this.merkezYakalaButton.Text = "Merkez";
            this.merkezYakalaButton.ToolTipText = "Daire/Yay Merkezi Yakala";
            this.merkezYakalaButton.CheckedChanged += new EventHandler(this.yakalamaButonu_CheckedChanged);
            //
            // durumStrip
            //
            this.durumStrip.Items.AddRange(new ToolStripItem[] { this.konumDurumLabel });
            this.durumStrip.Location = new System.Drawing.Point(0, 628);
            this.durumStrip.Name = "durumStrip";
            this.durumStrip.Size = new System.Drawing.Size(1000, 22);
            this.durumStrip.TabIndex = 0;
            //
            // konumDurumLabel
            //
            this.konumDurumLabel.Name = "konumDurumLabel";
            this.konumDurumLabel.Size = new System.Drawing.Size(120, 17);
            this.konumDurumLabel.Text = "X: 0.000   Y: 0.000";
            //
            // solPanel
            //
            this.solPanel.Controls.Add(this.solTabControl);
            this.solPanel.Dock = DockStyle.Left;
            this.solPanel.Location = new System.Drawing.Point(0, 24);
            this.solPanel.Name = "solPanel";
            this.solPanel.Size = new System.Drawing.Size(260, 604);
            this.solPanel.TabIndex = 1;
            //
            // solTabControl
            //
            this.solTabControl.Controls.Add(this.dosyalarTabPage);
            this.solTabControl.Controls.Add(this.kesitlerTabPage);
            this.solTabControl.Dock = DockStyle.Fill;
            this.solTabControl.Location = new System.Drawing.Point(0, 0);
            this.solTabControl.Name = "solTabControl";
            this.solTabControl.SelectedIndex = 0;
            this.solTabControl.Size = new System.Drawing.Size(260, 604);
            this.solTabControl.TabIndex = 0;
            //
            // dosyalarTabPage
            //
            this.dosyalarTabPage.Controls.Add(this.dosyaListView);
            this.dosyalarTabPage.Location = new System.Drawing.Point(4, 22);
            this.dosyalarTabPage.Name = "dosyalarTabPage";
            this.dosyalarTabPage.Size = new System.Drawing.Size(252, 578);
            this.dosyalarTabPage.TabIndex = 0;
            this.dosyalarTabPage.Text = "Dosyalar";
            this.dosyalarTabPage.UseVisualStyleBackColor = true;
            //
            // kesitlerTabPage
            //
            this.kesitlerTabPage.Controls.Add(this.kesitListView);
            this.kesitlerTabPage.Location = new System.Drawing.Point(4, 22);
            this.kesitlerTabPage.Name = "kesitlerTabPage";
            this.kesitlerTabPage.Size = new System.Drawing.Size(252, 578);
            this.kesitlerTabPage.TabIndex = 1;
            this.kesitlerTabPage.Text = "Kesitler";
            this.kesitlerTabPage.UseVisualStyleBackColor = true;
            //
            // dosyaListView
            //
            this.dosyaListView.CheckBoxes = true;
            this.dosyaListView.Columns.AddRange(new ColumnHeader[] { this.dosyaAdiKolon, this.referansKolon });
            this.dosyaListView.ContextMenuStrip = this.dosyaMenuStrip;
            this.dosyaListView.Dock = DockStyle.Fill;
            this.dosyaListView.FullRowSelect = true;
            this.dosyaListView.HideSelection = false;
            this.dosyaListView.Location = new System.Drawing.Point(0, 0);
            this.dosyaListView.MultiSelect = false;
            this.dosyaListView.Name = "dosyaListView";
            this.dosyaListView.ShowItemToolTips = true;
            this.dosyaListView.Size = new System.Drawing.Size(252, 578);
            this.dosyaListView.TabIndex = 0;
            this.dosyaListView.UseCompatibleStateImageBehavior = false;
            this.dosyaListView.View = View.Details;
            this.dosyaListView.ItemChecked += new ItemCheckedEventHandler(this.dosyaListView_ItemChecked);
            //
            // dosyaAdiKolon
            //
            this.dosyaAdiKolon.Text = "Dosya";
            this.dosyaAdiKolon.Width = 170;
            //
            // referansKolon
            //
            this.referansKolon.Text = "Referans";
            this.referansKolon.Width = 70;
            //
            // dosyaMenuStrip
            //
            this.dosyaMenuStrip.Items.AddRange(new ToolStripItem[] {
                this.referansYapMenuItem, this.dosyaOzelliklerMenuItem, this.dosyaKapatMenuItem });
            this.dosyaMenuStrip.Name = "dosyaMenuStrip";
            this.dosyaMenuStrip.Size = new System.Drawing.Size(140, 70);
            this.dosyaMenuStrip.Opening += new CancelEventHandler(this.dosyaMenuStrip_Opening);
            //
            // referansYapMenuItem
            //
            this.referansYapMenuItem.Name = "referansYapMenuItem";
            this.referansYapMenuItem.Size = new System.Drawing.Size(139, 22);
            this.referansYapMenuItem.Text = "Referans Yap";
            this.referansYapMenuItem.Click += new EventHandler(this.referansYapMenuItem_Click);
            //
            // dosyaOzelliklerMenuItem
            //
            this.dosyaOzelliklerMenuItem.Name = "dosyaOzelliklerMenuItem";
            this.dosyaOzelliklerMenuItem.Size = new System.Drawing.Size(139, 22);
            this.dosyaOzelliklerMenuItem.Text = "Özellikler...";
            this.dosyaOzelliklerMenuItem.Click += new EventHandler(this.dosyaOzelliklerMenuItem_Click);
            //
            // dosyaKapatMenuItem
            //
            this.dosyaKapatMenuItem.Name = "dosyaKapatMenuItem";
            this.dosyaKapatMenuItem.Size = new System.Drawing.Size(139, 22);
            this.dosyaKapatMenuItem.Text = "Kapat";
            this.dosyaKapatMenuItem.Click += new EventHandler(this.dosyaKapatMenuItem_Click);
            //
            // kesitListView
            //
            this.kesitListView.Columns.AddRange(new ColumnHeader[] { this.kesitNoKolon, this.kilometreKolon, this.aciklamaKolon });
            this.kesitListView.Dock = DockStyle.Fill;
            this.kesitListView.FullRowSelect = true;
            this.kesitListView.GridLines = true;
            this.kesitListView.HideSelection = false;
            this.kesitListView.Location = new System.Drawing.Point(0, 0);
            this.kesitListView.MultiSelect = false;
            this.kesitListView.Name = "kesitListView";
            this.kesitListView.Size = new System.Drawing.Size(252, 578);
            this.kesitListView.TabIndex = 1;
            this.kesitListView.UseCompatibleStateImageBehavior = false;
            this.kesitListView.View = View.Details;
            this.kesitListView.SelectedIndexChanged += new EventHandler(this.kesitListView_SelectedIndexChanged);
            //
            // kesitNoKolon
            //
            this.kesitNoKolon.Text = "Kesit No";
            this.kesitNoKolon.Width = 58;
            //
            // kilometreKolon
            //
            this.kilometreKolon.Text = "Kilometre";
            this.kilometreKolon.Width = 90;
            //
            // aciklamaKolon
            //
            this.aciklamaKolon.Text = "Açıklama";
            this.aciklamaKolon.Width = 90;
            //
            // ozelliklerPaneli
            //
            this.ozelliklerPaneli.Controls.Add(this.ozellikGrid);
            this.ozelliklerPaneli.Controls.Add(this.ozelliklerBaslikLabel);
            this.ozelliklerPaneli.Dock = DockStyle.Right;
            this.ozelliklerPaneli.Location = new System.Drawing.Point(940, 24);
            this.ozelliklerPaneli.Name = "ozelliklerPaneli";
            this.ozelliklerPaneli.Size = new System.Drawing.Size(260, 604);
            this.ozelliklerPaneli.TabIndex = 4;
            //
            // ozellikGrid
            //
            this.ozellikGrid.Dock = DockStyle.Fill;
            this.ozellikGrid.Location = new System.Drawing.Point(0, 24);
            this.ozellikGrid.Name = "ozellikGrid";
            this.ozellikGrid.Size = new System.Drawing.Size(260, 580);
            this.ozellikGrid.TabIndex = 1;
            this.ozellikGrid.ToolbarVisible = false;
            this.ozellikGrid.PropertyValueChanged += new PropertyValueChangedEventHandler(this.ozellikGrid_PropertyValueChanged);
            //
            // ozelliklerBaslikLabel
            //
            this.ozelliklerBaslikLabel.Dock = DockStyle.Top;
            this.ozelliklerBaslikLabel.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Bold);
            this.ozelliklerBaslikLabel.Location = new System.Drawing.Point(0, 0);
            this.ozelliklerBaslikLabel.Name = "ozelliklerBaslikLabel";
            this.ozelliklerBaslikLabel.Padding = new Padding(6, 4, 0, 4);
            this.ozelliklerBaslikLabel.Size = new System.Drawing.Size(260, 24);
            this.ozelliklerBaslikLabel.TabIndex = 0;
            this.ozelliklerBaslikLabel.Text = "Özellikler";
            //
            // cizimPaneli1
            //
            this.cizimPaneli1.BackColor = Color.White;
            this.cizimPaneli1.Dock = DockStyle.Fill;
            this.cizimPaneli1.Location = new System.Drawing.Point(260, 24);
            this.cizimPaneli1.Name = "cizimPaneli1";
            this.cizimPaneli1.Size = new System.Drawing.Size(680, 604);
            this.cizimPaneli1.TabIndex = 2;
            //
            // KesitEditoruEkrani
            //
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1200, 650);
            this.Controls.Add(this.cizimPaneli1);
            this.Controls.Add(this.ozelliklerPaneli);
            this.Controls.Add(this.solPanel);
            this.Controls.Add(this.durumStrip);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.anaMenuStrip);
            this.MainMenuStrip = this.anaMenuStrip;
            this.MinimumSize = new System.Drawing.Size(700, 450);
            this.Name = "KesitEditoruEkrani";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Kesit Editörü";
            this.anaMenuStrip.ResumeLayout(false);
            this.anaMenuStrip.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.durumStrip.ResumeLayout(false);
            this.durumStrip.PerformLayout();
            this.solPanel.ResumeLayout(false);
            this.solTabControl.ResumeLayout(false);
            this.dosyalarTabPage.ResumeLayout(false);
            this.kesitlerTabPage.ResumeLayout(false);
            this.dosyaMenuStrip.ResumeLayout(false);
            this.ozelliklerPaneli.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
