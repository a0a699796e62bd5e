/*
 * Builds the drawing form's View menu and the state behind it. It covers zoom commands, a
 * one-to-four window split, grid and ortho toggles, a satellite imagery underlay with opacity,
 * label and point-size options, and background colour. Menu handlers change the shared view
 * options or the drawing panel, save the options to a key=value file and repaint every view
 * window. The window split moves the main drawing panel into a table layout, adds secondary view
 * windows beside it, and swaps positions and views when one of them is activated. Settings are
 * loaded first so that menu check states start from the saved values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using XmlToValnetix.Cizim;
using XmlToValnetix.Arayuz;

namespace XmlToValnetix
{
    public partial class CizimEkrani : Form
    {
        // Görünüm menüsü: yakınlaştırma komutları, pencere düzeni, ızgara, dikey mod,
        // uydu görüntüsü ve etiket ayarları.
        private void GorunumMenusunuOlustur()
        {
            // Settings must be loaded before any item below reads an initial check state or value
            // from the options.
            GorunumAyarlariniYukle();
            cizimPaneli1.Secenekler = _gorunumSecenekleri;
            ToolStripMenuItem menu = new ToolStripMenuItem("Görünüm");
            // Local helper for the plain commands: the action is sent through the panel's command
            // path and then recorded as the last command under the item's text, so it can be
            // repeated; the tag string is stored on the item as given.
            void GomuKomut(string ad, string tag, Action islem, string ipucu)
            {
                ToolStripMenuItem og = new ToolStripMenuItem(ad);
                og.Tag = tag; og.ToolTipText = ipucu;
                og.Click += (s, e) => { cizimPaneli1.KomutGonder(islem); SonKomutuKaydet(ad, islem); };
                menu.DropDownItems.Add(og);
            }
            GomuKomut("Tümünü Göster", "görünüm: tümünü göster", () => cizimPaneli1.TumObjeleriGoster(),
                "Görünümü çizimdeki bütün objeleri (açık tabakalardakileri) kapsayacak şekilde ayarlar (orta tuşa çift tıklama).");
            GomuKomut("Pencereyle Yakınlaş", "görünüm: pencere", () => KomutBaslat(DuzenKomutu.PencereYakinlas),
                "İki köşesi tıklanan dikdörtgeni ekrana sığdırır.");
            GomuKomut("Seçilenlere Yakınlaş", "görünüm: seçilen", () => KomutBaslat(DuzenKomutu.SecilenlereYakinlas),
                "Seçili objeleri ekrana sığdırır; seçim yoksa objeler seçtirilir.");
            menu.DropDownItems.Add(new ToolStripSeparator());
            // Zoom in and zoom out use reciprocal factors, so one step each way returns to the
            // same scale: for example, a scale of 2 becomes 2.5 and then 2.5 × 0.8 = 2 again.
            GomuKomut("Yakınlaş", "görünüm: yakınlaş", () => cizimPaneli1.MerkezdenYakinlastir(1.25),
                "Ekranın ortası etrafında 2 kat yakınlaştırır.");
            GomuKomut("Uzaklaş", "görünüm: uzaklaş", () => cizimPaneli1.MerkezdenYakinlastir(1 / 1.25),
                "Ekranın ortası etrafında 2 kat uzaklaştırır.");
            GomuKomut("Önceki Görünüm", "görünüm: önceki", () => cizimPaneli1.OncekiGorunumeDon(),
                "Bir önceki yakınlaştırma / kaydırma durumuna döner.");
            menu.DropDownItems.Add(new ToolStripSeparator());
            List<ToolStripMenuItem> pencereOgeleri = new List<ToolStripMenuItem>();
            // One item per layout (1, 2, 3 and 4 windows); each click rebuilds the table through
            // PencereDuzeniKur with that count.
            foreach (int adet in new[] { 1, 2, 3, 4 })
            {
                int adetDeg = adet;
                ToolStripMenuItem og = new ToolStripMenuItem(
                    adetDeg == 1 ? "Tek Pencere" : adetDeg + " Pencerede Aç",
                    PencereSimgesi(adetDeg),
                    (s, e) => PencereDuzeniKur(adetDeg));
                // Only the single-window item starts checked.
                og.Checked = (adetDeg == 1);
                pencereOgeleri.Add(og);
                menu.DropDownItems.Add(og);
            }
            ToolStripMenuItem ozellikOgesi = new ToolStripMenuItem("Özellikler Penceresi", null, (s, e) => OzellikleriGoster());
            // The check mark is refreshed each time the menu opens, so it follows the properties
            // window even when that window is opened or closed elsewhere.
            menu.DropDownOpening += (s, e) => ozellikOgesi.Checked = OzelliklerAcik;
            menu.DropDownItems.Add(new ToolStripSeparator());
            menu.DropDownItems.Add(ozellikOgesi);
            menu.DropDownItems.Add(new ToolStripSeparator());
            menu.DropDownItems.Add("Görünüm Seçenekleri...", null, (s, e) => GorunumSecenekleriniAc());
            menu.DropDownItems.Add("Arka Plan Rengi Seç...", null, (s, e) => ArkaPlanRengiSec());
            // Izgara başlangıçta kapalıdır; F7 ya da "Izgara (Karelaj)" menüsü açar.
            cizimPaneli1.IzgaraGorunur = false;
            ToolStripMenuItem izgaraOgesi = new ToolStripMenuItem("Izgara (Karelaj)");
            izgaraOgesi.CheckOnClick = true;
            izgaraOgesi.Checked = false;
            izgaraOgesi.ShortcutKeys = Keys.F7;
            izgaraOgesi.ToolTipText = "Çizim ekranındaki ızgara çizgilerini ve kenardaki koordinat yazılarını gösterir ya da gizler (F7).";
            // The new grid state goes through the panel's command path rather than being set
            // directly.
            izgaraOgesi.CheckedChanged += (s, e) => cizimPaneli1.KomutGonder(() => cizimPaneli1.IzgaraGorunur = izgaraOgesi.Checked);
            menu.DropDownItems.Add(izgaraOgesi);
            ToolStripMenuItem dikeyOgesi = new ToolStripMenuItem("Dikey Mod (Ortho)");
            dikeyOgesi.CheckOnClick = true;
            // Ortho mode is a static flag on CizimPaneli, so the item starts from its current
            // value.
            dikeyOgesi.Checked = CizimPaneli.DikeyMod;
            dikeyOgesi.ShortcutKeys = Keys.F8;
            dikeyOgesi.ToolTipText = "Noktalar son noktadan yalnızca yatay ya da düşey doğrultuda verilir; nesne yakalama önceliklidir (F8).";
            dikeyOgesi.CheckedChanged += (s, e) => cizimPaneli1.KomutGonder(() => CizimPaneli.DikeyMod = dikeyOgesi.Checked);
            // Keeps the item in step when ortho mode is changed elsewhere (for example by another
            // key path); the disposed check guards against a late event after the menu is gone.
            EventHandler dikeyDegisti = (s, e) => { if (!dikeyOgesi.IsDisposed) dikeyOgesi.Checked = CizimPaneli.DikeyMod; };
            CizimPaneli.DikeyModDegisti += dikeyDegisti;
            // The static event would otherwise keep a reference to this form's handler after the
            // form closes.
            FormClosed += (s, e) => CizimPaneli.DikeyModDegisti -= dikeyDegisti;
            menu.DropDownItems.Add(dikeyOgesi);
            // Adds the satellite items at this point in the menu order, between the ortho and
            // surface-elevation items.
            UyduMenusunuOlustur(menu);
            ToolStripMenuItem kotIpucuOgesi = new ToolStripMenuItem("Yüzey Kotu İpucu");
            kotIpucuOgesi.CheckOnClick = true;
            kotIpucuOgesi.Checked = _gorunumSecenekleri.YuzeyKotIpucu;
            kotIpucuOgesi.ToolTipText = "Fare yüzeylerin üzerindeyken imlecin yanında oradaki yüzey kotlarını (Yüzey : Kot) gösterir.";
            // Toggling the elevation tip saves the settings at once and tells the panel its cursor
            // settings changed, so the tip appears or disappears without a restart.
            kotIpucuOgesi.CheckedChanged += (s, e) => { cizimPaneli1.Secenekler.YuzeyKotIpucu = kotIpucuOgesi.Checked; GorunumAyarlariniKaydet(); cizimPaneli1.ImlecAyarlariDegisti(); };
            menu.DropDownOpening += (s, e) => kotIpucuOgesi.Checked = _gorunumSecenekleri.YuzeyKotIpucu;
            menu.DropDownItems.Add(kotIpucuOgesi);
            menu.DropDownItems.Add(new ToolStripSeparator());
            ToolStripMenuItem etiket = new ToolStripMenuItem("Etiket Ayarları");
            ToolStripDropDownMenu etiketMenusu = (ToolStripDropDownMenu)etiket.DropDown;
            // Shows the check column so the boolean label options display their state.
            etiketMenusu.ShowCheckMargin = true;
            GorunumSecenekleri o = _gorunumSecenekleri;
            // Each boolean option reads its start value once, then writes, saves and repaints
            // every view window on each toggle.
            void EtiketSecenegi(string metin, Func<bool> oku, Action<bool> yaz)
            {
                ToolStripMenuItem oge = new ToolStripMenuItem(metin) { CheckOnClick = true, Checked = oku() };
                oge.CheckedChanged += (s, e) => { yaz(oge.Checked); GorunumAyarlariniKaydet(); TumPencereleriYenile(); };
                etiket.DropDownItems.Add(oge);
            }
            // Numeric options in paper millimetres; the item text shows the current value with up
            // to two decimals, so 2.5 is shown as "2.5 mm" and 3 as "3 mm".
            void SayiSecenegi(string baslik, Func<float> oku, Action<float> yaz)
            {
                ToolStripMenuItem oge = new ToolStripMenuItem();
                void Metin() { oge.Text = baslik + " (" + oku().ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " mm)..."; }
                Metin();
                oge.Click += (s, e) =>
                {
                    // The label menu is kept open on item clicks (see the Closing handler below),
                    // so it is closed here before the modal dialog appears.
                    etiketMenusu.Close();
                    using (OlcekFaktoruForm dlg = new OlcekFaktoruForm(baslik, "Kağıt üzerinde (mm):", oku()))
                    {
                        // Cancelling or entering zero or a negative value leaves the option
                        // unchanged and skips saving.
                        if (dlg.ShowDialog(this) != DialogResult.OK || dlg.Deger <= 0) return;
                        // Values above 100 mm are clamped: entering 250 stores 100.
                        yaz((float)Math.Min(dlg.Deger, 100));
                    }
                    Metin();
                    GorunumAyarlariniKaydet();
                    TumPencereleriYenile();
                };
                etiket.DropDownItems.Add(oge);
            }
            EtiketSecenegi("Nokta Adları", () => o.NoktaAdlari, v => o.NoktaAdlari = v);
            EtiketSecenegi("Nokta Kotları", () => o.NoktaKotlari, v => o.NoktaKotlari = v);
            EtiketSecenegi("Nokta Kodları", () => o.NoktaKodlari, v => o.NoktaKodlari = v);
            EtiketSecenegi("Alan Adları", () => o.AlanAdlari, v => o.AlanAdlari = v);
            EtiketSecenegi("Çizgi Kotları", () => o.CizgiKotlari, v => o.CizgiKotlari = v);
            etiket.DropDownItems.Add(new ToolStripSeparator());
            EtiketSecenegi("Kalın Obje Çizimleri", () => o.KalinCizim, v => o.KalinCizim = v);
            etiket.DropDownItems.Add(new ToolStripSeparator());
            ToolStripMenuItem boyOgesi = new ToolStripMenuItem();
            // The item text is rebuilt after each change so it shows the current label height with
            // one decimal.
            void BoyOğesiMetni() { boyOgesi.Text = "Etiket Yazı Boyu (" + o.EtiketBoyu.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " nolu çizgi rengi)..."; }
            BoyOğesiMetni();
            boyOgesi.Click += (s, e) =>
            {
                NumericUpDown kutu = new NumericUpDown();
                kutu.Minimum = 4; kutu.Maximum = 600; kutu.DecimalPlaces = 0;
                // NumericUpDown throws if Value is outside Minimum–Maximum, so the stored size is
                // clamped first: a stored 2 shows as 4 and 800 shows as 600.
                kutu.Value = (decimal)Math.Max(4, Math.Min(600, o.EtiketBoyu));
                using (OlcekliForm girdi = new OlcekliForm())
                {
                    girdi.Text = "Etiket Yazı Boyu"; girdi.FormBorderStyle = FormBorderStyle.FixedDialog; girdi.StartPosition = FormStartPosition.CenterParent;
                    girdi.MaximizeBox = false; girdi.MinimizeBox = false; girdi.ShowInTaskbar = false; girdi.ClientSize = new Size(300, 110);
                    Label aciklama = new Label(); aciklama.Text = "Obje etiketlerinin yazı boyu (çizim birimi, tipik 4–600):"; aciklama.Location = new Point(12, 10); aciklama.Size = new Size(276, 20);
                    kutu.Location = new Point(12, 34); kutu.Size = new Size(110, 22);
                    Button tamam = new Button(); tamam.Text = "Tamam"; tamam.Location = new Point(120, 74); tamam.Size = new Size(75, 26); tamam.DialogResult = DialogResult.OK;
                    Button iptal = new Button(); iptal.Text = "İptal"; iptal.Location = new Point(202, 74); iptal.Size = new Size(75, 26); iptal.DialogResult = DialogResult.Cancel;
                    girdi.Controls.AddRange(new Control[] { aciklama, kutu, tamam, iptal });
                    girdi.AcceptButton = tamam; girdi.CancelButton = iptal;
                    // On cancel nothing is written, saved or repainted.
                    if (girdi.ShowDialog(this) != DialogResult.OK) return;
                    o.EtiketBoyu = (float)kutu.Value;
                }
                GorunumAyarlariniKaydet();
                BoyOğesiMetni();
                cizimPaneli1.Invalidate();
            };
            etiket.DropDownItems.Add(boyOgesi);
            etiket.DropDownItems.Add(new ToolStripSeparator());
            EtiketSecenegi("Noktalar Ölçekli (Kağıt mm)", () => o.OlcekliNoktalar, v => o.OlcekliNoktalar = v);
            SayiSecenegi("Nokta Yazı Yüksekliği", () => o.NoktaYaziMm, v => o.NoktaYaziMm = v);
            SayiSecenegi("Nokta Simge Boyu", () => o.NoktaSimgeMm, v => o.NoktaSimgeMm = v);
            // Cancelling closes caused by item clicks lets several label options be toggled in one
            // visit; other close reasons still close the menu.
            etiketMenusu.Closing += (s, e) => { if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked) e.Cancel = true; };
            menu.DropDownItems.Add(etiket);
            // The View menu goes right after the "Seçim" menu, or at the end of the main menu if
            // no item has that text.
            int i_ = anaMenuStrip.Items.Cast<ToolStripItem>().ToList().FindIndex(i => i.Text == "Seçim");
            anaMenuStrip.Items.Insert(i_ >= 0 ? i_ + 1 : anaMenuStrip.Items.Count, menu);
            // Each paint of the main panel also draws the active-window highlight.
            void VurguCiz(object s, PaintEventArgs e) => PencereVurgusuCiz(cizimPaneli1);
            cizimPaneli1.Paint += VurguCiz;
            // A timer repaints all view windows on each tick; it and the paint hook are released
            // when the form closes.
            _pencereYenileme.Tick += (s, e) => TumPencereleriYenile();
            _pencereYenileme.Start();
            FormClosed += (s, e) => { cizimPaneli1.Paint -= VurguCiz; _pencereYenileme.Stop(); };
        }

        // Uydu görüntüsü altlığı (Esri World Imagery): ilk kullanımda kurulur; kaynak,
        // aktif görünüm penceresinin koordinat sistemi ve dilimidir. Karo geldiğinde
        // (herhangi bir iş parçacığından) bütün pencerelerin yeniden çizimi istenir.
        private XmlToValnetix.Cizim.UyduAltligi _uyduAltligi
        {
            get
            {
                // Created lazily on first access, including when the View menu opens and its check
                // state is read.
                if (_uyduAltligiNesnesi != null) return _uyduAltligiNesnesi;
                // The system and zone are supplied as callbacks, so the underlay always uses
                // whatever view is active at the moment it asks, not the one active at creation.
                _uyduAltligiNesnesi = new XmlToValnetix.Cizim.UyduAltligi(
                    () => _aktifSistem,
                    () => _aktifDilim);
                _uyduAltligiNesnesi.KaroGeldi += () =>
                {
                    void D()
                    {
                        // BeginInvoke needs a window handle, so tiles that arrive before the
                        // handle exists or after disposal are dropped.
                        if (!IsHandleCreated || IsDisposed) return;
                        // Coalesces bursts of tiles: the first sets the flag to 1 and posts one
                        // repaint; later tiles see 1 and return until the UI thread runs the
                        // posted repaint.
                        if (Interlocked.Exchange(ref _uyduYenilemeBekliyor, 1) == 1) return;
                        BeginInvoke(new Action(() =>
                        {
                            // The flag is cleared before repainting, so a tile arriving during the
                            // repaint posts a new one instead of being lost.
                            Interlocked.Exchange(ref _uyduYenilemeBekliyor, 0);
                            TumPencereleriYenile();
                        }));
                    }
                    D();
                };
                // The panel receives the underlay only here, on first creation.
                cizimPaneli1.Altlik = _uyduAltligiNesnesi;
                return _uyduAltligiNesnesi;
            }
        }

        // Uydu görüntüsü menü öğeleri: aç/kapat ve saydamlık. Açmak için çizimin
        // koordinat sistemi tanımlı olmalıdır.
        private void UyduMenusunuOlustur(ToolStripMenuItem menu)
        {
            ToolStripMenuItem uyduOgesi = new ToolStripMenuItem(
                "Uydu Görüntüsü (Esri)", RibbonSimgeleri.Al("", 16));
            uyduOgesi.Tag = "görünüm: uydu";
            uyduOgesi.ToolTipText = "Çizimin koordinat sistemi tanımlıysa objelerin altına Esri World Imagery " +
                "uydu görüntüsünü çizer (internet gerekir; karolar %AppData%\\XmlToValnetix\\UyduKarolari'nda saklanır).";
            // Turning the underlay on requires a defined coordinate system; turning it off is
            // always allowed.
            uyduOgesi.Click += (s, e) =>
            {
                XmlToValnetix.Cizim.UyduAltligi altlik = _uyduAltligi;
                if (!altlik.Acik && _aktifSistem == XmlToValnetix.Projeksiyon.ProjeksiyonSistemi.Tanimsiz)
                {
                    MessageBox.Show(this,
                        "Uydu görüntüsü için önce çizimin koordinat sistemini tanımlayın " +
                        "(durum çubuğundaki koordinat sistemi).",
                        "Uydu Görüntüsü", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // The toggle marks the document as changed, shows a status tip and repaints every
                // window.
                altlik.Acik = !altlik.Acik;
                uyduOgesi.Checked = altlik.Acik;
                UyduAyariDegisti();
                KomutIpucu(altlik.Acik
                    ? "Uydu görüntüsü açıldı (© Esri). Karolar indirildikçe görünür."
                    : "Uydu görüntüsü kapatıldı.");
                TumPencereleriYenile();
            };
            ToolStripMenuItem saydamOgesi = new ToolStripMenuItem("Uydu Görüntüsü Saydamlığı...", null,
                (s, e) => UyduSaydamliginiSor());
            // Reading _uyduAltligi here creates the underlay the first time the View menu opens.
            menu.DropDownOpening += (s, e) => uyduOgesi.Checked = _uyduAltligi.Acik;
            menu.DropDownItems.Add(uyduOgesi);
            menu.DropDownItems.Add(saydamOgesi);
        }

        // Uydu görüntüsünün opaklığını sorar; değişiklik çizimde hemen görünür,
        // iptal edilirse eski değere dönülür.
        private void UyduSaydamliginiSor()
        {
            XmlToValnetix.Cizim.UyduAltligi altlik = _uyduAltligi;
            // The old value is kept so that cancelling can restore it, since changes are applied
            // live.
            int eskiOpaklik = altlik.Opaklik;
            void OpaklikUygula(int deger)
            {
                altlik.Opaklik = deger;
                TumPencereleriYenile();
            }
            using (OlcekliForm pencere = new OlcekliForm())
            {
                pencere.Text = "Uydu Görüntüsü Saydamlığı"; pencere.FormBorderStyle = FormBorderStyle.FixedDialog; pencere.StartPosition = FormStartPosition.CenterParent;
                pencere.MaximizeBox = false; pencere.MinimizeBox = false; pencere.ShowInTaskbar = false; pencere.ClientSize = new Size(340, 128);
                Label aciklama = new Label(); aciklama.Text = "Opaklık (0: görünmez, 100: tam opak). Değişiklik çizimde hemen görünür."; aciklama.Location = new Point(12, 10); aciklama.Size = new Size(316, 32); aciklama.AutoSize = false;
                TrackBar cubuk = new TrackBar(); cubuk.Minimum = 0; cubuk.Maximum = 100; cubuk.TickFrequency = 10; cubuk.SmallChange = 5; cubuk.LargeChange = 10;
                cubuk.Value = Math.Max(0, Math.Min(100, eskiOpaklik)); cubuk.Location = new Point(8, 44); cubuk.Size = new Size(250, 45);
                NumericUpDown sayi = new NumericUpDown(); sayi.Minimum = 0; sayi.Maximum = 100; sayi.Value = cubuk.Value; sayi.Location = new Point(266, 48); sayi.Size = new Size(62, 20);
                Button tamam = new Button(); tamam.Text = "Tamam"; tamam.Location = new Point(172, 92); tamam.Size = new Size(75, 26); tamam.DialogResult = DialogResult.OK;
                Button iptal = new Button(); iptal.Text = "İptal"; iptal.Location = new Point(253, 92); iptal.Size = new Size(75, 26); iptal.DialogResult = DialogResult.Cancel;
                // Moving the slider updates the number box and applies the opacity at once; the
                // inequality checks stop the two controls from setting each other back and forth.
                cubuk.ValueChanged += (s, e) => { if ((int)sayi.Value != cubuk.Value) sayi.Value = cubuk.Value; OpaklikUygula(cubuk.Value); };
                // The number box only moves the slider; the slider's own handler then applies the
                // value.
                sayi.ValueChanged += (s, e) => { if (cubuk.Value != (int)sayi.Value) cubuk.Value = (int)sayi.Value; };
                pencere.Controls.AddRange(new Control[] { aciklama, cubuk, sayi, tamam, iptal });
                pencere.AcceptButton = tamam; pencere.CancelButton = iptal;
                // The dialog is closed by Cancel, Escape or the close box: the original opacity is
                // restored and repainted.
                if (pencere.ShowDialog(this) != DialogResult.OK)
                {
                    OpaklikUygula(eskiOpaklik);
                    return;
                }
                // The document is marked changed only if the confirmed opacity differs from the
                // original, for example 60 → 60 does not mark it.
                if (altlik.Opaklik != eskiOpaklik) UyduAyariDegisti();
            }
        }

        // Uydu ayarı (açık/opaklık) değiştiğinde belge değişmiş sayılır;
        // sekme işareti (*) belirsin.
        private void UyduAyariDegisti()
        {
            // Without an active document there is nothing to mark.
            if (_aktifBelge == null) return;
            // The tab text is updated only on the transition to changed, not on every later
            // change.
            if (!_aktifBelge.Degisti)
            {
                _aktifBelge.Degisti = true;
                SekmeMetniniGuncelle(_aktifBelge);
            }
        }
        // Bütün görünüm pencerelerini (tekli panel + çoklu penceredekiler) çizim tazele.
        private void TumPencereleriYenile()
        {
            cizimPaneli1.Invalidate();
            // Covers the main panel plus every secondary window created by PencereDuzeniKur.
            foreach (GorunumPenceresi p in _ikincilPencereler) p.Invalidate();
        }

        // Görünüm > Görünüm Seçenekleri...: onaylanan seçenekler ve arka plan rengi
        // panele uygulanır ve kaydedilir.
        private void GorunumSecenekleriniAc()
        {
            // The form receives the current options and background colour; the callback applies
            // the chosen values, refreshes cursor settings, saves and repaints all windows.
            using (GorunumSecenekleriForm pencere = new GorunumSecenekleriForm(
                _gorunumSecenekleri, cizimPaneli1.BackColor, (secenekler, arkaplan) =>
                {
                    _gorunumSecenekleri.Ata(secenekler);
                    cizimPaneli1.BackColor = arkaplan;
                    cizimPaneli1.ImlecAyarlariDegisti();
                    GorunumAyarlariniKaydet();
                    TumPencereleriYenile();
                }))
            {
                pencere.ShowDialog(this);
            }
        }

        /// <summary>
        /// Lets the user pick a drawing background colour; on OK it is applied to the main panel,
        /// saved (RGB only) and all windows are repainted.
        /// </summary>
        private void ArkaPlanRengiSec()
        {
            using (ColorDialog renkSecici = new ColorDialog())
            {
                renkSecici.Color = cizimPaneli1.BackColor;
                renkSecici.FullOpen = true;
                if (renkSecici.ShowDialog(this) != DialogResult.OK) return;
                cizimPaneli1.BackColor = renkSecici.Color;
                GorunumAyarlariniKaydet();
                TumPencereleriYenile();
            }
        }

        /// <summary>
        /// Rebuilds the view-window split for 1 to 4 windows, always keeping the main drawing panel
        /// as the first cell and disposing and recreating every secondary window.
        /// </summary>
        private void PencereDuzeniKur(int adet)
        {
            // On first use the table layout replaces the main panel in its parent at the same
            // child index, so docking order among the parent's other controls is kept.
            if (_pencereTablosu == null)
            {
                _pencereTablosu = new TableLayoutPanel();
                _pencereTablosu.Dock = DockStyle.Fill;
                _pencereTablosu.Margin = Padding.Empty;
                _pencereTablosu.Padding = Padding.Empty;
                _pencereTablosu.BackColor = Color.FromArgb(150, 150, 150);
                _pencereTablosu.CellPaint += PencereTablosu_CellPaint;
                Control kapsayici = cizimPaneli1.Parent;
                int konum = kapsayici.Controls.GetChildIndex(cizimPaneli1);
                kapsayici.SuspendLayout();
                kapsayici.Controls.Remove(cizimPaneli1);
                kapsayici.Controls.Add(_pencereTablosu);
                kapsayici.Controls.SetChildIndex(_pencereTablosu, konum);
                kapsayici.ResumeLayout();
            }

            TableLayoutPanel izgara = _pencereTablosu;
            izgara.SuspendLayout();
            izgara.Controls.Clear();
            // Old secondary windows are disposed, so their view states are lost; the new ones
            // start from the main panel's view.
            foreach (GorunumPenceresi ikincil in _ikincilPencereler) ikincil.Dispose();
            _ikincilPencereler.Clear();
            izgara.ColumnStyles.Clear();
            izgara.RowStyles.Clear();

            // Layout size: 1 window gives 1×1, 2 gives 2 columns × 1 row, 3 and 4 give 2×2.
            int sutun = (adet == 1) ? 1 : 2;
            int satir = (adet <= 2) ? 1 : 2;
            izgara.ColumnCount = sutun;
            izgara.RowCount = satir;
            for (int i = 0; i < sutun; i++)
                izgara.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / sutun));
            for (int i = 0; i < satir; i++)
                izgara.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / satir));

            // [sütun, satır, yayıldığı satır sayısı]
            int[][] hucreler;
            switch (adet)
            {
                // For 3 windows, the first cell (the main panel) spans both rows of the left
                // column and the other two stack in the right column.
                case 2: hucreler = new[] { new[] { 0, 0, 1 }, new[] { 1, 0, 1 } }; break;
                case 3: hucreler = new[] { new[] { 0, 0, 2 }, new[] { 1, 0, 1 }, new[] { 1, 1, 1 } }; break;
                case 4: hucreler = new[] { new[] { 0, 0, 1 }, new[] { 1, 0, 1 }, new[] { 0, 1, 1 }, new[] { 1, 1, 1 } }; break;
                default: hucreler = new[] { new[] { 0, 0, 1 } }; break;
            }

            // In split layouts the 2-pixel margin lets the table's painted cell background show
            // around each window as a border.
            Padding bosluk = (adet == 1) ? Padding.Empty : new Padding(2);
            cizimPaneli1.Dock = DockStyle.Fill;
            cizimPaneli1.Margin = bosluk;
            izgara.Controls.Add(cizimPaneli1, hucreler[0][0], hucreler[0][1]);
            izgara.SetRowSpan(cizimPaneli1, hucreler[0][2]);

            for (int i = 1; i < hucreler.Length; i++)
            {
                // Each secondary window is built around the main panel and starts with its scale
                // and offsets, so all windows first show the same area.
                GorunumPenceresi yeni = new GorunumPenceresi(cizimPaneli1);
                yeni.Dock = DockStyle.Fill;
                yeni.Margin = bosluk;
                yeni.Gorunum.Olcek = cizimPaneli1.Gorunum.Olcek;
                yeni.Gorunum.OfsetX = cizimPaneli1.Gorunum.OfsetX;
                yeni.Gorunum.OfsetY = cizimPaneli1.Gorunum.OfsetY;
                // Activating a secondary window swaps it with the main panel through
                // PencereyiAktifYap.
                yeni.Aktiflestirildi += (s, e) => PencereyiAktifYap((GorunumPenceresi)s);
                _ikincilPencereler.Add(yeni);
                izgara.Controls.Add(yeni, hucreler[i][0], hucreler[i][1]);
                izgara.SetRowSpan(yeni, hucreler[i][2]);
            }

            izgara.ResumeLayout();
            _pencereSayisi = adet;
            izgara.Invalidate();
            cizimPaneli1.Focus();
            TumPencereleriYenile();
        }

        // Tıklanan pencere ile ana panel düzendeki yerlerini (ve kapladığı satır
        // sayısını) ve görünümlerini değiştirir; böylece ana panel tıklanan pencerenin
        // yerinde ve görünümünde çalışmaya devam eder.
        private void PencereyiAktifYap(GorunumPenceresi pencere)
        {
            TableLayoutPanel t = _pencereTablosu;
            // Both cell positions and row spans are read before anything is moved.
            TableLayoutPanelCellPosition p1 = t.GetCellPosition(pencere);
            int s1 = t.GetRowSpan(pencere);
            TableLayoutPanelCellPosition p0 = t.GetCellPosition(cizimPaneli1);
            int s0 = t.GetRowSpan(cizimPaneli1);

            CizimGorunum a = cizimPaneli1.Gorunum;
            CizimGorunum b = pencere.Gorunum;
            // Swaps scale and offsets. Example: main at scale 2, clicked window at scale 5;
            // afterwards the main panel shows scale 5 and the window scale 2.
            double olcek = a.Olcek, ofx = a.OfsetX, ofy = a.OfsetY;
            a.Olcek = b.Olcek; a.OfsetX = b.OfsetX; a.OfsetY = b.OfsetY;
            b.Olcek = olcek; b.OfsetX = ofx; b.OfsetY = ofy;

            // Layout is suspended so both controls move in one pass. In the 3-window layout, a
            // main panel at (0,0) spanning 2 rows and a clicked window at (1,1) spanning 1 trade
            // places and spans.
            t.SuspendLayout();
            t.SetCellPosition(pencere, p0);
            t.SetRowSpan(pencere, s0);
            t.SetCellPosition(cizimPaneli1, p1);
            t.SetRowSpan(cizimPaneli1, s1);
            t.ResumeLayout();
            t.Invalidate();
            cizimPaneli1.Focus();
            TumPencereleriYenile();
        }

        // Çoklu pencere düzeninde ana panelin hücreleri mavi boyanır; panelin kenar
        // boşluğunda aktif pencere vurgusu olarak görünür.
        private void PencereTablosu_CellPaint(object sender, TableLayoutCellPaintEventArgs e)
        {
            // In single-window mode no highlight is painted.
            if (_pencereSayisi < 2) return;
            TableLayoutPanelCellPosition p = _pencereTablosu.GetCellPosition(cizimPaneli1);
            int yayilma = _pencereTablosu.GetRowSpan(cizimPaneli1);
            if (e.Column == p.Column && e.Row >= p.Row && e.Row < p.Row + yayilma)
                e.Graphics.FillRectangle(Brushes.DodgerBlue, e.CellBounds);
        }

        // 1, 2, 3, 4 pencere düzenleri için küçük bir pencere simgesi.
        private static Bitmap PencereSimgesi(int adet)
        {
            // Draws a 16×16 frame and splits it: a vertical centre line for 2 or more windows, a
            // right-half line for 3 and a full horizontal line for 4, matching the cell layouts in
            // PencereDuzeniKur.
            Bitmap bmp = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bmp))
            using (Pen p = new Pen(Color.FromArgb(60, 60, 60)))
            {
                g.FillRectangle(Brushes.White, 1, 2, 14, 12);
                g.DrawRectangle(p, 1, 2, 14, 12);
                if (adet >= 2) g.DrawLine(p, 8, 2, 8, 14);
                if (adet == 3) g.DrawLine(p, 8, 8, 15, 8);
                if (adet == 4) g.DrawLine(p, 1, 8, 15, 8);
            }
            return bmp;
        }

        /// <summary>
        /// Reads saved view options from key=value lines; unknown keys and lines without '=' are
        /// skipped, and any failure is caught, keeping the values read so far and defaults for the
        /// rest.
        /// </summary>
        private void GorunumAyarlariniYukle()
        {
            try
            {
                if (!File.Exists(GorunumAyarDosyasi)) return;
                GorunumSecenekleri o = _gorunumSecenekleri;
                foreach (string satir in File.ReadAllLines(GorunumAyarDosyasi))
                {
                    // Splitting into at most two parts keeps any further '=' inside the value.
                    string[] parca = satir.Split(new char[] { '=' }, 2);
                    if (parca.Length != 2) continue;
                    // A flag counts as on only when its value is exactly "1"; any other text turns
                    // it off.
                    bool acik = parca[1].Trim() == "1";
                    switch (parca[0].Trim())
                    {
                        case "ArkaPlan":
                            int c;
                            // The colour is stored as 6 hex digits. For example, FFFFFF parses
                            // with alpha 0, and the next line forces alpha 255, giving opaque
                            // white.
                            if (int.TryParse(parca[1].Trim(), System.Globalization.NumberStyles.HexNumber,
                                System.Globalization.CultureInfo.InvariantCulture, out c))
                                // Kayıtta opaklık tutulmaz: tam opak olarak alınır
                                cizimPaneli1.BackColor = Color.FromArgb(255, Color.FromArgb(c));
                            break;
                        case "NoktaAdlari": o.NoktaAdlari = acik; break;
                        case "NoktaKotlari": o.NoktaKotlari = acik; break;
                        case "NoktaKodlari": o.NoktaKodlari = acik; break;
                        case "AlanAdlari": o.AlanAdlari = acik; break;
                        case "CizgiKotlari": o.CizgiKotlari = acik; break;
                        case "KalinCizim": o.KalinCizim = acik; break;
                        case "EtiketBoyu":
                            float fXTemA;
                            // Sizes must parse with invariant culture and be positive; otherwise
                            // the current value is kept.
                            if (float.TryParse(parca[1].Trim(), System.Globalization.NumberStyles.Float,
                                System.Globalization.CultureInfo.InvariantCulture, out fXTemA) && fXTemA > 0)
                                o.EtiketBoyu = fXTemA;
                            break;
                        case "OlcekliNoktalar": o.OlcekliNoktalar = acik; break;
                        case "NoktaYaziMm":
                            float fNYMm;
                            if (float.TryParse(parca[1].Trim(), System.Globalization.NumberStyles.Float,
                                System.Globalization.CultureInfo.InvariantCulture, out fNYMm) && fNYMm > 0)
                                o.NoktaYaziMm = fNYMm;
                            break;
                        case "NoktaSimgeMm":
                            float fNSMm;
                            if (float.TryParse(parca[1].Trim(), System.Globalization.NumberStyles.Float,
                                System.Globalization.CultureInfo.InvariantCulture, out fNSMm) && fNSMm > 0)
                                o.NoktaSimgeMm = fNSMm;
                            break;
                        case "ImlecStili":
                            ImlecStili fImlecl;
                            // Enum.TryParse is case-sensitive here, so the name must match as
                            // written by the saving code.
                            if (Enum.TryParse(parca[1].Trim(), out fImlecl)) o.ImlecStili = fImlecl;
                            break;
                        case "SecimKutusu":
                            int kSecim;
                            // The selection box size must be at least 3 and the cross multiplier
                            // at least 1; smaller values are ignored.
                            if (int.TryParse(parca[1].Trim(), System.Globalization.NumberStyles.Integer,
                                System.Globalization.CultureInfo.InvariantCulture, out kSecim) && kSecim >= 3)
                                o.SecimKutusuBoyu = kSecim;
                            break;
                        case "ArtiCarpani":
                            int kArti;
                            if (int.TryParse(parca[1].Trim(), System.Globalization.NumberStyles.Integer,
                                System.Globalization.CultureInfo.InvariantCulture, out kArti) && kArti >= 1)
                                o.ArtiCarpani = kArti;
                            break;
                        case "ShiftIleEkle": o.ShiftIleEkle = acik; break;
                        case "TiklaTiklaPencere": o.TiklaTiklaPencere = acik; break;
                        case "YuzeyKotIpucu": o.YuzeyKotIpucu = acik; break;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Writes every view option, one key=value line each, replacing the whole file in the
        /// format GorunumAyarlariniYukle reads; any failure is caught and ignored.
        /// </summary>
        private void GorunumAyarlariniKaydet()
        {
            try
            {
                GorunumSecenekleri o = _gorunumSecenekleri;
                // The settings folder is created if missing, so the first save works.
                Directory.CreateDirectory(Path.GetDirectoryName(GorunumAyarDosyasi));
                // The background is saved as RGB only: masking with 0xFFFFFF drops alpha, so an
                // opaque white becomes "FFFFFF". Numbers use invariant culture to match the
                // loader.
                File.WriteAllLines(GorunumAyarDosyasi, new string[]
                {
                    "ArkaPlan=" + (cizimPaneli1.BackColor.ToArgb() & 0xFFFFFF).ToString("X6",
                        System.Globalization.CultureInfo.InvariantCulture),
                    "NoktaAdlari=" + (o.NoktaAdlari ? "1" : "0"),
                    "NoktaKotlari=" + (o.NoktaKotlari ? "1" : "0"),
                    "NoktaKodlari=" + (o.NoktaKodlari ? "1" : "0"),
                    "AlanAdlari=" + (o.AlanAdlari ? "1" : "0"),
                    "CizgiKotlari=" + (o.CizgiKotlari ? "1" : "0"),
                    "KalinCizim=" + (o.KalinCizim ? "1" : "0"),
                    "EtiketBoyu=" + o.EtiketBoyu.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    "OlcekliNoktalar=" + (o.OlcekliNoktalar ? "1" : "0"),
                    "NoktaYaziMm=" + o.NoktaYaziMm.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    "NoktaSimgeMm=" + o.NoktaSimgeMm.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    "ImlecStili=" + o.ImlecStili.ToString(),
                    "SecimKutusu=" + o.SecimKutusuBoyu.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    "ArtiCarpani=" + o.ArtiCarpani.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    "ShiftIleEkle=" + (o.ShiftIleEkle ? "1" : "0"),
                    "TiklaTiklaPencere=" + (o.TiklaTiklaPencere ? "1" : "0"),
                    "YuzeyKotIpucu=" + (o.YuzeyKotIpucu ? "1" : "0"),
                });
            }
            catch (Exception) { }
        }

        // Uzatma sınırlarının primitifleri; sınır listesi değişmedikçe önbellekten verilir.
        private List<Primitif> UzatPrimitifleri()
        {
            // Without boundary objects there are no primitives, and the result is null rather than
            // an empty list.
            if (_uzatSinirlari == null) return null;
            // The cache is rebuilt when no cached list exists or when _uzatSinirlari now points to
            // a different list object than the one last used.
            if (!ReferenceEquals(_uzatPrimitifKaynagi, _uzatSinirlari) || _uzatPrimitifleri == null)
            {
                _uzatPrimitifleri = _uzatSinirlari.SelectMany<CizimNesnesi, Primitif>(GeometriIslemleri.Primitifler).ToList();
                _uzatPrimitifKaynagi = _uzatSinirlari;
            }
            return _uzatPrimitifleri;
        }
    }
}
