/*
 * Edits the platform and slope intervals of one route's typical cross-section, plus its
 * parameters, while the drawing panel stays usable. All edits go to a copy of the route's
 * definition. Tamam checks the copy and writes a further copy back; closing any other way discards
 * it. Two AralikSekmesi instances each wrap one interval list of the copy with a grid, a preview
 * and toolbar actions, and call back into the form to create, edit, preview and pick kilometres.
 * Picking a kilometre from the screen sets the pending fields; the panel's click, mouse-move,
 * paint and end-of-pick events then project the cursor onto the route and write the result into
 * the waiting row. The panel event handlers are attached in the constructor and detached when the
 * form closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Xml.Serialization;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// DesignerCategory("Code") makes the Visual Studio designer open this class as plain code
    /// instead of a design surface.
    /// </summary>
    [DesignerCategory("Code")]
    public class TipKesitEditoruForm : OlcekliForm
    {
        /// <summary>Aralık tablolarının sütun sıraları.</summary>
        private const int BasK = 0, BasSecK = 1, BitK = 2, BitSecK = 3, TanimK = 4, UzunlukK = 5;

        /// <summary>
        /// Used in the slope tab's preview when no platform interval covers the slope's start
        /// kilometre, so a slope can still be drawn against a sample platform.
        /// </summary>
        private static readonly PlatformTanimi OrnekPlatform = VarsayilanPlatform("(bu kilometrede platform tanımlı değil)");

        private readonly TabControl _sekmeler = new TabControl { Dock = DockStyle.Fill };
        /// <summary>
        /// Shows either the grey help line or a red prompt for a pending command; KomutYazisi picks
        /// the text and colour.
        /// </summary>
        private readonly Label _komutLabel = new Label { AutoSize = true, Location = new Point(8, 14), ForeColor = Color.Firebrick };
        private readonly CizimPaneli _panel;
        private readonly GuzergahNesnesi _guzergah;
        private readonly TipKesitTanimi _tanim;
        /// <summary>
        /// Called before a screen pick starts so that only one panel command is active at a time;
        /// it may be null, so it is always invoked with ?.
        /// </summary>
        private readonly Action _digerKomutlariBitir;
        private readonly AralikSekmesi _platformSekmesi, _sevSekmesi;

        /// <summary>
        /// A non-null _bekleyenSekme marks a pending screen pick, and it is the only flag the panel
        /// handlers test. _bekleyenSatir is the grid row to write and _bekleyenBitis says whether
        /// the end (true) or start kilometre is taken.
        /// </summary>
        private AralikSekmesi _bekleyenSekme;
        private int _bekleyenSatir;
        private bool _bekleyenBitis;

        public GuzergahNesnesi Guzergah => _guzergah;

        public TipKesitEditoruForm(CizimPaneli panel, GuzergahNesnesi guzergah, Action digerKomutlariBitir)
        {
            _panel = panel;
            _guzergah = guzergah;
            _digerKomutlariBitir = digerKomutlariBitir;

            // Düzenleme kopya üzerinde yapılır; Tamam'a basılana kadar güzergaha yazılmaz.
            _tanim = guzergah.TipKesit.Kopyala();
            // An empty copy is seeded with one platform interval and one slope interval spanning
            // the whole route, so both tabs open with a row to edit.
            if (_tanim.Bos) VarsayilanAraliklariEkle();

            Text = "Tip Kesit Editörü - " + (string.IsNullOrWhiteSpace(guzergah.Ad) ? "(adsız güzergah)" : guzergah.Ad);
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(1060, 470);
            MinimumSize = new Size(760, 360);
            MinimizeBox = false;
            ShowInTaskbar = false;
            KeyPreview = true;

            var menu = new MenuStrip();
            var dosya = new ToolStripMenuItem("Dosya");
            dosya.DropDownItems.Add("Tip Kesiti Dosyaya Kaydet...", null, (s, e) => DosyayaKaydet());
            dosya.DropDownItems.Add("Tip Kesiti Dosyadan Aç...", null, (s, e) => DosyadanAc());
            var kopyala = new ToolStripMenuItem("Başka Güzergahtan Kopyala");
            // The submenu is rebuilt every time it opens, so it lists the routes on the panel at
            // that moment. The "(yok)" placeholder keeps it non-empty until the first fill
            // replaces it.
            kopyala.DropDownOpening += (s, e) => KopyalamaMenusunuDoldur(kopyala);
            kopyala.DropDownItems.Add("(yok)");
            dosya.DropDownItems.Add(kopyala);
            var islemler = new ToolStripMenuItem("İşlemler");
            // The library editors are opened with no selected item and only change the shared
            // library, not this route's working copy.
            islemler.DropDownItems.Add("Platform Tanımları Kütüphanesi...", null, (s, e) =>
            { using (var f = new PlatformTanimlariForm(null, "Platform Tanımları Editörü")) f.ShowDialog(this); });
            islemler.DropDownItems.Add("Şev Tanımları Kütüphanesi...", null, (s, e) =>
            { using (var f = new SevTanimlariForm(null, null, "Şev Tanımları Editörü")) f.ShowDialog(this); });
            islemler.DropDownItems.Add(new ToolStripSeparator());
            islemler.DropDownItems.Add("Aralıkları Denetle", null, (s, e) => Denetle(true));
            islemler.DropDownItems.Add("Güzergaha Yakınlaş", null, (s, e) => _panel.Yakinlastir(new CizimNesnesi[] { _guzergah }, 20));
            menu.Items.Add(dosya);
            menu.Items.Add(islemler);

            // The preview callback shows the interval's platform together with the slope found at
            // the interval's start kilometre. It returns the info text: name, total width with two
            // decimals, and description if any. With a null interval it clears the preview and
            // returns "".
            _platformSekmesi = new AralikSekmesi(this, "Platform", "Platform", _tanim.Platformlar,
                Color.FromArgb(150, Color.DarkOrange),
                sira => YeniPlatformAraligi(sira), a => PlatformDuzenle((PlatformAraligi)a),
                (a, onizleme) =>
                {
                    PlatformAraligi p = (PlatformAraligi)a;
                    onizleme.Platform = p?.Platform;
                    onizleme.Sev = p != null ? _tanim.SevBul(p.BaslangicKm) : null;
                    return p?.Platform != null
                        ? p.Platform.Ad + "   (genişlik " + p.Platform.ToplamGenislik.ToString("0.00", CultureInfo.InvariantCulture) + " m)" +
                          (string.IsNullOrWhiteSpace(p.Platform.Aciklama) ? "" : " — " + p.Platform.Aciklama)
                        : "";
                });
            _sevSekmesi = new AralikSekmesi(this, "Şevler", "Şev", _tanim.Sevler,
                Color.FromArgb(150, Color.MediumPurple),
                sira => YeniSevAraligi(sira), a => SevDuzenle((SevAraligi)a),
                (a, onizleme) =>
                {
                    SevAraligi s = (SevAraligi)a;
                    // A slope preview needs a platform to hang from, so it takes the platform at
                    // the slope's start kilometre, or the sample platform when none covers it.
                    onizleme.Platform = s != null ? (_tanim.PlatformBul(s.BaslangicKm) ?? OrnekPlatform) : null;
                    onizleme.Sev = s?.Sev;
                    return s?.Sev != null ? s.Sev.Ad + (string.IsNullOrWhiteSpace(s.Sev.Aciklama) ? "" : " — " + s.Sev.Aciklama) : "";
                });

            var parametreSayfasi = new TabPage("Parametreler");
            // The grid edits the working copy directly, so parameter changes are only written to
            // the route by Tamam, like the interval changes.
            var pg = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, PropertySort = PropertySort.Categorized, SelectedObject = _tanim };
            parametreSayfasi.Controls.Add(pg);

            _sekmeler.TabPages.Add(_platformSekmesi.Sayfa);
            _sekmeler.TabPages.Add(_sevSekmesi.Sayfa);
            _sekmeler.TabPages.Add(parametreSayfasi);
            // On the parameters tab Aktif is null, so neither a preview refresh nor an interval
            // highlight happens there.
            _sekmeler.SelectedIndexChanged += (s, e) =>
            {
                Aktif?.Yenile();
                _panel.Invalidate();    // seçili aralığın vurgusu sekmeyle birlikte
            };

            var altPanel = new Panel { Dock = DockStyle.Bottom, Height = 42 };
            var tamam = new Button { Text = "Tamam", Size = new Size(96, 28), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            var iptal = new Button { Text = "İptal", Size = new Size(96, 28), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            // The buttons are placed from the panel's width at creation, and the right anchor
            // keeps them at the right edge when the form is resized.
            tamam.Location = new Point(altPanel.Width - 204, 7);
            iptal.Location = new Point(altPanel.Width - 102, 7);
            tamam.Click += (s, e) => Tamam();
            iptal.Click += (s, e) => Close(); // değişiklikler güzergaha yazılmadan kapanır

            altPanel.Controls.Add(_komutLabel);
            altPanel.Controls.Add(tamam);
            altPanel.Controls.Add(iptal);
            // WinForms lays out docked controls from the last added to the first. Adding the Fill
            // tabs first and the menu last keeps the menu at the top, the button bar at the bottom
            // and the tabs in the space left between them.
            Controls.Add(_sekmeler);
            Controls.Add(altPanel);
            Controls.Add(menu);
            MainMenuStrip = menu;

            // These handlers belong to the panel, which is not closed with this form, so
            // FormClosed removes each one again.
            _panel.NoktaTiklandi += Panel_NoktaTiklandi;
            _panel.NoktaAlmaBitti += Panel_NoktaAlmaBitti;
            _panel.UstCizim += Panel_UstCizim;
            _panel.MouseMove += Panel_MouseMove;
            FormClosed += (s, e) =>
            {
                _panel.NoktaTiklandi -= Panel_NoktaTiklandi;
                _panel.NoktaAlmaBitti -= Panel_NoktaAlmaBitti;
                _panel.UstCizim -= Panel_UstCizim;
                _panel.MouseMove -= Panel_MouseMove;
                // If a pick was still pending and the panel is still in point-pick mode, the panel
                // is put back to the select tool so it is not left waiting for a point.
                if (_bekleyenSekme != null && _panel.AktifArac == CizimAraci.NoktaAl) _panel.AktifArac = CizimAraci.Sec;
                _bekleyenSekme = null;
                _panel.Invalidate();
            };

            _platformSekmesi.Doldur(0);
            _sevSekmesi.Doldur(0);
            // An empty text shows the default help line.
            KomutYazisi("");
        }

        /// <summary>F3/F4/Del kısayollarının geçerli olduğu, görünür platform/şev sekmesi.</summary>
        private AralikSekmesi Aktif
        {
            get
            {
                // Tab order is platform (0), slope (1), parameters (2). Any other index gives
                // null, which turns off shortcuts and highlighting.
                if (_sekmeler.SelectedIndex == 0) return _platformSekmesi;
                if (_sekmeler.SelectedIndex == 1) return _sevSekmesi;
                return null;
            }
        }

        /// <summary>
        /// Delegates to the library's sample platform with the given name.
        /// </summary>
        private static PlatformTanimi VarsayilanPlatform(string ad = "Platform") => TipKesitKutuphanesi.OrnekPlatform(ad);

        /// <summary>
        /// All kilometres on this form are shown to three decimals through the route's own
        /// formatter.
        /// </summary>
        private static string Km(double km) => GuzergahNesnesi.KmMetni(km, 3);

        /// <summary>Tanımsız güzergahta editörün iki aralıklı başlangıcı (kütüphanenin ilk platformu + ilk şevi, yoksa örnekleri).</summary>
        private void VarsayilanAraliklariEkle()
        {
            // Library items are copied so that editing this route never changes the library. If
            // the library has no slope, the fallback slope has one cut step with slope 1 and one
            // fill step with slope 1.5.
            TipKesitKutuphanesi kut = TipKesitKutuphanesi.Yukle();        // kütüphane boşsa yerleşik örnek
            _tanim.Platformlar.Add(new PlatformAraligi
            {
                BaslangicKm = _guzergah.BaslangicKm, BitisKm = _guzergah.BitisKm,
                Platform = kut.Platformlar.FirstOrDefault()?.Kopyala() ?? VarsayilanPlatform()
            });
            _tanim.Sevler.Add(new SevAraligi
            {
                BaslangicKm = _guzergah.BaslangicKm, BitisKm = _guzergah.BitisKm,
                Sev = kut.Sevler.FirstOrDefault()?.Kopyala() ?? new SevTanimi
                { Kazi = { new SevKademesi { Egim = 1 } }, Dolgu = { new SevKademesi { Egim = 1.5 } } }
            });
        }

        // ---------------- aralık işlemleri ----------------

        /// <summary>F3 / "Ekle": güzergahın tanımsız sonu varsa oraya, yoksa seçili aralığı ortadan böler.</summary>
        private void YeniAralikKilometreleri(System.Collections.IList liste, int seciliSira, out double bas, out double bit)
        {
            // son is the largest end kilometre, not the last row's end, so unsorted lists still
            // find the covered end. The 0.001 tolerance stops a rounding-sized gap from counting
            // as an uncovered end.
            var araliklar = liste.Cast<IKmAraligi>().ToList();
            double son = araliklar.Count > 0 ? araliklar.Max(a => a.BitisKm) : _guzergah.BaslangicKm;
            // Example on a route from 0 to 1000 with one interval from 0 to 600: son is 600, so
            // the new interval runs from 600 to 1000. If instead 0 to 1000 is covered and that row
            // is selected, the split branch below runs.
            if (son < _guzergah.BitisKm - 0.001 || seciliSira < 0 || seciliSira >= araliklar.Count)
            {
                bas = araliklar.Count > 0 ? son : _guzergah.BaslangicKm;
                bit = _guzergah.BitisKm;
                return;
            }
            IKmAraligi sec = araliklar[seciliSira];
            // Split example: selected 0 to 1000 gives orta 500. The selected interval is shortened
            // in place to 0 to 500 and the new one gets 500 to 1000. This happens before the
            // caller inserts the new interval.
            double orta = Math.Round((sec.BaslangicKm + sec.BitisKm) / 2.0, 3);
            bas = orta; bit = sec.BitisKm; sec.BitisKm = orta;
        }

        private IKmAraligi YeniPlatformAraligi(int seciliSira)
        {
            // Runs before the new interval is inserted, so seciliSira still indexes the existing
            // row. The new interval takes a copy of that row's platform, or else the library's
            // first platform, or else the sample.
            YeniAralikKilometreleri(_tanim.Platformlar, seciliSira, out double bas, out double bit);
            PlatformTanimi onceki = seciliSira >= 0 && seciliSira < _tanim.Platformlar.Count
                ? _tanim.Platformlar[seciliSira].Platform : null;
            return new PlatformAraligi
            {
                BaslangicKm = bas, BitisKm = bit,
                Platform = onceki?.Kopyala() ?? TipKesitKutuphanesi.Yukle().Platformlar.FirstOrDefault()?.Kopyala() ?? VarsayilanPlatform()
            };
        }

        private IKmAraligi YeniSevAraligi(int seciliSira)
        {
            YeniAralikKilometreleri(_tanim.Sevler, seciliSira, out double bas, out double bit);
            // Same fallback order as for platforms, except the last resort is an empty slope
            // definition.
            SevTanimi onceki = seciliSira >= 0 && seciliSira < _tanim.Sevler.Count ? _tanim.Sevler[seciliSira].Sev : null;
            return new SevAraligi
            {
                BaslangicKm = bas, BitisKm = bit,
                Sev = onceki?.Kopyala() ?? TipKesitKutuphanesi.Yukle().Sevler.FirstOrDefault()?.Kopyala() ?? new SevTanimi()
            };
        }

        private bool PlatformDuzenle(PlatformAraligi aralik)
        {
            // The editor gets a copy, so cancelling leaves the interval untouched. The method
            // returns true only for OK with a chosen item, and that return value makes
            // AralikSekmesi.Duzenle rebuild the grid.
            using (var f = new PlatformTanimlariForm(aralik.Platform?.Kopyala() ?? new PlatformTanimi(),
                "Platform Tanımları Editörü - " + Km(aralik.BaslangicKm) + " / " + Km(aralik.BitisKm)))
            {
                if (f.ShowDialog(this) != DialogResult.OK || f.Secilen == null) return false;
                aralik.Platform = f.Secilen;
                return true;
            }
        }

        private bool SevDuzenle(SevAraligi aralik)
        {
            // The platform at the interval's start kilometre is passed along so the slope editor
            // has a platform to show it against.
            using (var f = new SevTanimlariForm(aralik.Sev?.Kopyala() ?? new SevTanimi(), _tanim.PlatformBul(aralik.BaslangicKm),
                "Şev Tanımları Editörü - " + Km(aralik.BaslangicKm) + " / " + Km(aralik.BitisKm)))
            {
                if (f.ShowDialog(this) != DialogResult.OK || f.Secilen == null) return false;
                aralik.Sev = f.Secilen;
                return true;
            }
        }

        // ---------------- çizimde kilometre alma (dik izdüşüm, anlık onizleme) ----------------

        private void KomutYazisi(string metin)
        {
            // An empty text gives the grey help line with the route's kilometre range and the
            // shortcuts. Any other text is shown in red as a prompt.
            _komutLabel.ForeColor = string.IsNullOrEmpty(metin) ? SystemColors.GrayText : Color.Firebrick;
            _komutLabel.Text = string.IsNullOrEmpty(metin)
                ? "Güzergah: " + Km(_guzergah.BaslangicKm) + " - " + Km(_guzergah.BitisKm) + "    F3: Ekle   F4: Düzenle   Del: Sil    Kilometre yanındaki düğme: ekrandan al"
                : metin;
        }

        /// <summary>Aralık sınırındaki düğme/çift tık: editör formdaki diğer komutları da durdurur (tek komut ilkesi) ve
        /// güzergah üzerine tıklayınca o noktanın sınıra dik izdüşümü ilgili satıra yazılır.</summary>
        private void EkrandanKmAl(AralikSekmesi sekme, int satir, bool bitis)
        {
            // Order matters: other commands are ended first, then the pending row is recorded,
            // then the panel starts taking a point. Each later step relies on the ones before it.
            _digerKomutlariBitir?.Invoke();
            _bekleyenSekme = sekme;
            _bekleyenSatir = satir;
            _bekleyenBitis = bitis;
            KomutYazisi((bitis ? "Bitiş" : "Başlangıç") + " kilometresi: güzergahın üzerinde ya da yanında bir yer tıklayın " +
                        "(dik izdüşümünün kilometresi alınır). Esc / sağ tık: vazgeç.");
            _panel.NoktaAlmayaBasla(false);
            _panel.Focus();      // Esc'in editöre ulaşması için; tıklamalar yine panelde alınır
            _panel.Invalidate();
        }

        /// <summary>Bekleyen ekrandan kilometre alma komutunu iptal eder; bekleyen komut yoksa false döner.</summary>
        public bool KomutuIptalEt()
        {
            // Returning false when nothing is pending tells the caller that there was no pick to
            // cancel.
            if (_bekleyenSekme == null) return false;
            _bekleyenSekme = null;
            KomutYazisi("");
            _panel.Invalidate();
            return true;
        }

        /// <summary>
        /// When the panel stops taking points (Esc or right-click, as the prompt says), the pending
        /// pick is dropped and the help line returns.
        /// </summary>
        private void Panel_NoktaAlmaBitti(object sender, EventArgs e) => KomutuIptalEt();

        private void Panel_NoktaTiklandi(double x, double y)
        {
            if (_bekleyenSekme == null) return;
            // KmOfsetAl fails for points whose projection lies before the route's start or past
            // its end. The pick then stays pending and the prompt explains why.
            if (!_guzergah.KmOfsetAl(x, y, out double km, out _))
            {
                KomutYazisi("Tıklanan yer güzergahın başından önce ya da sonundan sonra. Güzergahın yanında bir yer tıklayın (Esc: vazgeç).");
                return;
            }
            // The pending tab is taken and cleared before writing, so the paint and mouse handlers
            // stop drawing the projection line. _bekleyenSatir and _bekleyenBitis are still valid
            // because nothing resets them.
            AralikSekmesi sekme = _bekleyenSekme;
            _bekleyenSekme = null;
            _panel.AktifArac = CizimAraci.Sec;
            KomutYazisi("");
            sekme.KmYaz(_bekleyenSatir, _bekleyenBitis, Math.Round(km, 3));
            // The click moved focus to the panel, so the form is activated again to take keyboard
            // shortcuts.
            Activate();
        }

        private void Panel_MouseMove(object sender, MouseEventArgs e)
        {
            // Repaints on every move only while a pick is pending, so the projection line follows
            // the cursor.
            if (_bekleyenSekme != null) _panel.Invalidate();   // dik izdüşüm çizgisi imlecin peşinde
        }

        private void Panel_UstCizim(object sender, PaintEventArgs e)
        {
            // Draws on top of the panel's own drawing. The smoothing mode is saved and restored
            // because the Graphics object belongs to the panel's paint.
            Graphics g = e.Graphics;
            var eski = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
            AralikSekmesi sekme = Aktif;
            // Only the selected interval of the visible platform or slope tab is highlighted, in
            // that tab's translucent colour.
            IKmAraligi secili = sekme?.SeciliAralik();
            if (secili != null) AraligiCiz(g, secili.BaslangicKm, secili.BitisKm, sekme.Renk);

            if (_bekleyenSekme != null)
            {
                Point imlec = _panel.PointToClient(Cursor.Position);
                // The cursor is turned into world coordinates and projected onto the route. The
                // dashed line, circle and label show the kilometre and offset a click would record
                // at that point.
                _panel.Gorunum.EkrandanDunyayaHassas(imlec, _panel.Width, _panel.Height, out double mx, out double my);
                if (_guzergah.KmOfsetAl(mx, my, out double km, out double ofset) && _guzergah.KonumAl(km, out double ix, out double iy, out _))
                {
                    PointF iz = _panel.Gorunum.DunyadanEkrana(ix, iy, _panel.Width, _panel.Height);
                    using (var kesikli = new Pen(Color.Firebrick, 1) { DashStyle = DashStyle.Dash })
                        g.DrawLine(kesikli, imlec, iz);                                 // imleçten izdüşüme kesikli çizgi
                    g.DrawEllipse(Pens.Firebrick, iz.X - 5, iz.Y - 5, 10, 10);
                    Etiket(g, "Km " + Km(km) + "\nOfset " + ofset.ToString("0.000", CultureInfo.InvariantCulture),
                        new PointF(imlec.X + 16, imlec.Y + 16));
                }
            }
            g.SmoothingMode = eski;
        }

        /// <summary>Verilen kilometre aralığını (yalnız güzergah sınırları içindeki kısmı) nişli uçlarla çizer.</summary>
        private void AraligiCiz(Graphics g, double bas, double bit, Color renk)
        {
            // Example on a route from 0 to 1000: an interval from -50 to 300 is drawn as 0 to 300.
            // One with end at or before start after clamping draws nothing.
            bas = Math.Max(bas, _guzergah.BaslangicKm);
            bit = Math.Min(bit, _guzergah.BitisKm);
            if (bit <= bas) return;

            // About 400 samples per interval, but never closer than 0.25. From 0 to 300 the step
            // is 0.75; from 0 to 40 it would be 0.1, so 0.25 is used and 161 points are sampled.
            double adim = Math.Max((bit - bas) / 400.0, 0.25);      // yakınlaşınca da kıvrımlar düz kesilmez
            var noktalar = new List<PointF>();
            for (double km = bas; ; km += adim)
            {
                // The last sample is clamped to bit, so the band ends exactly at the interval end
                // even when the step does not divide the length. The loop stops right after that
                // sample.
                double kmUcu = Math.Min(km, bit);
                if (_guzergah.KonumAl(kmUcu, out double x, out double y, out _))
                    noktalar.Add(_panel.Gorunum.DunyadanEkrana(x, y, _panel.Width, _panel.Height));
                if (kmUcu >= bit) break;
            }
            // Samples where KonumAl fails are skipped, and DrawLines needs at least two points.
            if (noktalar.Count < 2) return;
            using (var pen = new Pen(renk, 9) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
                g.DrawLines(pen, noktalar.ToArray());
            // İki uçta dikmeyi kesen nişler + km etiketi
            foreach (double km in new[] { bas, bit })
            {
                if (!_guzergah.KonumAl(km, out double x, out double y, out double aci)) continue;
                PointF p = _panel.Gorunum.DunyadanEkrana(x, y, _panel.Width, _panel.Height);
                // The tick reaches 14 pixels to each side of the end point, across the direction
                // given by aci. The label sits just beyond the tick's outer end.
                float nx = (float)(-Math.Sin(aci) * 14), ny = (float)(-Math.Cos(aci) * 14);   // dik yön
                // Alpha 255 draws the ticks opaque, even though the band uses the tab's
                // translucent colour.
                using (var kalem = new Pen(Color.FromArgb(255, renk), 2))
                    g.DrawLine(kalem, p.X - nx, p.Y - ny, p.X + nx, p.Y + ny);
                Etiket(g, Km(km), new PointF(p.X + nx + 4, p.Y + ny - 8));
            }
        }

        private static void Etiket(Graphics g, string metin, PointF yer)
        {
            // The font is created and disposed on each call. The box is the measured text plus 6
            // by 4 pixels, and the text is inset 3 by 2 pixels.
            using (var font = new Font(SystemFonts.DefaultFont.FontFamily, 8.5f))
            {
                SizeF ol = g.MeasureString(metin, font);
                var kutu = new RectangleF(yer.X, yer.Y, ol.Width + 6, ol.Height + 4);
                using (var fon = new SolidBrush(Color.FromArgb(225, Color.LightYellow))) g.FillRectangle(fon, kutu);
                g.DrawRectangle(Pens.DimGray, kutu.X, kutu.Y, kutu.Width, kutu.Height);
                g.DrawString(metin, font, Brushes.Black, kutu.X + 3, kutu.Y + 2);
            }
        }

        /// <summary>Seçili aralığa çizim görünümünü yakınlaştırır.</summary>
        private void AraligaYakinlas(IKmAraligi aralik)
        {
            if (aralik == null) return;
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            // The interval is clamped to the route and sampled at 51 evenly spaced kilometres,
            // including both ends, to build a bounding box of the route's curve in that stretch.
            double bas2 = Math.Max(aralik.BaslangicKm, _guzergah.BaslangicKm), bit2 = Math.Min(aralik.BitisKm, _guzergah.BitisKm);
            for (int i = 0; i <= 50; i++)
            {
                if (!_guzergah.KonumAl(bas2 + (bit2 - bas2) * i / 50.0, out double x, out double y, out _)) continue;
                minX = Math.Min(minX, x); minY = Math.Min(minY, y); maxX = Math.Max(maxX, x); maxY = Math.Max(maxY, y);
            }
            // minX stays above maxX only when no sample had a position, and then there is nothing
            // to zoom to.
            if (minX > maxX) return;
            // A line between the box's corners stands in as the object to fit, with the same
            // margin of 20 as the route zoom in the menu.
            _panel.Yakinlastir(new CizimNesnesi[]
            {
                new CizgiNesnesi { BaslangicX = minX, BaslangicY = minY, BitisX = maxX, BitisY = maxY }
            }, 20);
            _panel.Invalidate();
        }

        // ---------------- kopyalama & dosya ----------------

        private void DosyayaKaydet()
        {
            using (var sfd = new SaveFileDialog { Title = "Tip Kesiti Kaydet", Filter = "Tip kesit (*.tks.xml)|*.tks.xml|XML (*.xml)|*.xml" })
            {
                // The default file name comes from the route name, or "guzergah" when the name is
                // null.
                sfd.FileName = (_guzergah.Ad ?? "guzergah") + ".tks.xml";
                if (sfd.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    // The working copy is written, including edits not yet applied with Tamam, as
                    // UTF-8 without a byte order mark. Errors go to a message box instead of
                    // propagating.
                    using (var sw = new StreamWriter(sfd.FileName, false, new UTF8Encoding(false)))
                        new XmlSerializer(typeof(TipKesitTanimi)).Serialize(sw, _tanim);
                }
                catch (Exception ex) { MessageBox.Show("Tip kesit kaydedilemedi: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            }
        }

        private void DosyadanAc()
        {
            using (var ofd = new OpenFileDialog { Title = "Tip Kesit Aç", Filter = "Tip kesit (*.tks.xml;*.xml)|*.tks.xml;*.xml" })
            {
                if (ofd.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    // The file is read only. TanimiAl then asks for confirmation before the loaded
                    // definition replaces the working copy.
                    using (var fs = new FileStream(ofd.FileName, FileMode.Open, FileAccess.Read))
                        TanimiAl((TipKesitTanimi)new XmlSerializer(typeof(TipKesitTanimi)).Deserialize(fs));
                }
                catch (Exception ex) { MessageBox.Show("Tip kesit okunamadı: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            }
        }

        /// <summary>Tip kesiti tanımlı olan diğer güzergahları kopyalama menüsüne ekler.</summary>
        private void KopyalamaMenusunuDoldur(ToolStripMenuItem menu)
        {
            menu.DropDownItems.Clear();
            // Lists only other routes on the panel whose definition is not empty, with their
            // platform and slope interval counts.
            foreach (GuzergahNesnesi diger in _panel.Nesneler.OfType<GuzergahNesnesi>().Where(g => !ReferenceEquals(g, _guzergah) && !g.TipKesit.Bos))
            {
                GuzergahNesnesi kaynak = diger;
                menu.DropDownItems.Add((string.IsNullOrWhiteSpace(diger.Ad) ? "(adsız güzergah)" : diger.Ad) +
                    "  (" + diger.TipKesit.Platformlar.Count + " platform, " + diger.TipKesit.Sevler.Count + " şev aralığı)",
                    null, (s, e) => TanimiAl(kaynak.TipKesit));
            }
            if (menu.DropDownItems.Count == 0)
                menu.DropDownItems.Add(new ToolStripMenuItem("(tip kesiti olan başka güzergah yok)") { Enabled = false });
        }

        private void TanimiAl(TipKesitTanimi kaynak)
        {
            if (MessageBox.Show("Bu güzergahtaki tip kesit aralıkları ve parametreleri silinip yerine seçilen tip kesit alınsın mı?",
                Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            // The source is copied so later edits here never reach the source route or file.
            TipKesitTanimi k = kaynak.Kopyala();
            // The lists and the _tanim object are refilled in place rather than replaced. Both
            // AralikSekmesi instances and the PropertyGrid hold references to these same objects
            // and would otherwise keep showing the old ones.
            _tanim.Platformlar.Clear(); _tanim.Platformlar.AddRange(k.Platformlar);
            _tanim.Sevler.Clear(); _tanim.Sevler.AddRange(k.Sevler);
            _tanim.KesitAraligi = k.KesitAraligi; _tanim.KurpKesitAraligi = k.KurpKesitAraligi;
            _tanim.GeometriNoktalarindaKesit = k.GeometriNoktalarindaKesit; _tanim.DeverUygula = k.DeverUygula;
            _tanim.SevAramaMesafesi = k.SevAramaMesafesi;
            _tanim.AraziYuzeyi = k.AraziYuzeyi;
            // Both grids are rebuilt with their first row selected.
            _platformSekmesi.Doldur(0); _sevSekmesi.Doldur(0);
            Refresh();          // tüm editör yeniden çizilir
        }

        // ---------------- denetim & kapatma ----------------

        /// <returns>Denetim temizse true. <paramref name="hepsiniGoster"/> false ise Tamam'da soruyu kullanıcı verir.</returns>
        private bool Denetle(bool hepsiniGoster)
        {
            // Problems from both interval lists are collected against the route's start and end
            // kilometres, with a label for each kind.
            List<string> sorunlar = TipKesitTanimi.AralikSorunlari(_tanim.Platformlar, _guzergah.BaslangicKm, _guzergah.BitisKm, "Platform")
                .Concat(TipKesitTanimi.AralikSorunlari(_tanim.Sevler, _guzergah.BaslangicKm, _guzergah.BitisKm, "Şev")).ToList();
            if (sorunlar.Count == 0)
            {
                if (hepsiniGoster) MessageBox.Show("Platform ve şev aralıkları güzergahı boşluksuz ve çakışmasız kaplıyor.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return true;
            }
            // At most 15 problems are listed. With 20, the text shows 15 lines and then "... (5
            // sorun daha)".
            string metin = string.Join("\n", sorunlar.Take(15)) + (sorunlar.Count > 15 ? "\n... (" + (sorunlar.Count - 15) + " sorun daha)" : "");
            // From the menu, any problem is a plain warning with result false. From Tamam, the
            // user may still choose to save, and that answer is the result.
            if (hepsiniGoster) { MessageBox.Show(metin, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); return false; }
            return MessageBox.Show(metin + "\n\nTanımsız kilometrelerde koridor oluşturulmaz. Yine de kaydedilsin mi?",
                Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
        }

        /// <summary>Denetimden sonra düzenlenen tanımın kopyasını güzergaha yazar ve formu kapatır.</summary>
        private void Tamam()
        {
            // Validate and EndEdit commit a cell still being edited, so its CellValueChanged
            // writes the value into the list before the check below reads it.
            Validate();
            _platformSekmesi.Tablo.EndEdit();
            _sevSekmesi.Tablo.EndEdit();
            if (!Denetle(false)) return;
            // A further copy is stored so the route never shares objects with this form's working
            // copy.
            _guzergah.TipKesit = _tanim.Kopyala();
            Close();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            AralikSekmesi sekme = Aktif;
            // Shortcuts work only on the platform or slope tab, and not while a grid cell is being
            // edited, so F3, F4 and Delete keep their normal behaviour in a cell editor.
            if (sekme != null && !sekme.Tablo.IsCurrentCellInEditMode)
            {
                switch (keyData)
                {
                    case Keys.F3: sekme.Ekle(); return true;
                    case Keys.F4: sekme.Duzenle(); return true;
                    case Keys.Delete:
                        // Delete removes a row only when the grid has focus, so Delete in other
                        // controls is not swallowed. Returning true marks the key as handled.
                        if (sekme.Tablo.Focused) { sekme.Sil(); return true; }
                        break;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        // ---------------- Platform / Şev sekmesi ----------------

        private class AralikSekmesi
        {
            /// <summary>
            /// Each instance binds one interval list of the working copy to a grid, a preview and
            /// toolbar buttons. The create, edit and describe steps come from the form's callbacks,
            /// so one class serves both platforms and slopes.
            /// </summary>
            public readonly TabPage Sayfa;
            public readonly DataGridView Tablo;
            public readonly Color Renk;
            private readonly TipKesitEditoruForm _form;
            /// <summary>
            /// The same list object as in the working copy. Rows are always in the list's order, so
            /// a row index is a list index.
            /// </summary>
            private readonly System.Collections.IList _liste;
            private readonly Func<int, IKmAraligi> _yeni;
            private readonly Func<IKmAraligi, bool> _duzenle;
            /// <summary>
            /// Fills the preview for an interval (or clears it for null) and returns the text for
            /// the info line.
            /// </summary>
            private readonly Func<IKmAraligi, TipKesitOnizleme, string> _goster;
            /// <summary>
            /// Set while rows are written by code, so CellValueChanged and CurrentCellChanged do
            /// not treat those writes as user edits.
            /// </summary>
            private bool _dolduruluyor;
            private readonly TipKesitOnizleme _onizleme = new TipKesitOnizleme { Dock = DockStyle.Fill, BosMetin = "Aralık seçilmedi." };
            private readonly Label _bilgi = new Label { Dock = DockStyle.Top, Height = 22, Padding = new Padding(4, 4, 0, 0), AutoEllipsis = true };

            /// <summary>
            /// Narrow, fixed-width button column next to each kilometre column; its crosshair is
            /// drawn in Tablo_CellPainting.
            /// </summary>
            private static DataGridViewButtonColumn SecDugmesiKolonu() => new DataGridViewButtonColumn
            {
                HeaderText = "", Width = 24, MinimumWidth = 24, AutoSizeMode = DataGridViewAutoSizeColumnMode.None, Resizable = DataGridViewTriState.False,
                ToolTipText = "Kilometreyi ekrandan al: güzergah üzerine tıklayın", FlatStyle = FlatStyle.System
            };

            public AralikSekmesi(TipKesitEditoruForm form, string baslik, string tanimAdi, System.Collections.IList liste, Color renk,
                                 Func<int, IKmAraligi> yeni, Func<IKmAraligi, bool> duzenle,
                                 Func<IKmAraligi, TipKesitOnizleme, string> goster)
            {
                _form = form;
                _liste = liste;
                Renk = renk;
                _yeni = yeni;
                _duzenle = duzenle;
                _goster = goster;

                Sayfa = new TabPage(baslik);
                Tablo = new DataGridView
                {
                    Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
                    RowHeadersWidth = 24, SelectionMode = DataGridViewSelectionMode.CellSelect, MultiSelect = false,
                    BackgroundColor = SystemColors.Window, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
                };
                // Columns must be added in the order of the BasK to UzunlukK constants, because
                // every handler addresses cells by those indexes.
                Tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Başlangıç Kilometre", FillWeight = 26 });
                Tablo.Columns.Add(SecDugmesiKolonu());
                Tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Bitiş Kilometre", FillWeight = 26 });
                Tablo.Columns.Add(SecDugmesiKolonu());
                Tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = tanimAdi, FillWeight = 34, ReadOnly = true });
                Tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Uzunluk", FillWeight = 14, ReadOnly = true });
                foreach (DataGridViewColumn c in Tablo.Columns) c.SortMode = DataGridViewColumnSortMode.NotSortable;
                foreach (int i in new[] { BasK, BitK, UzunlukK })
                    Tablo.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                Tablo.Columns[TanimK].DefaultCellStyle.BackColor = Color.FromArgb(246, 246, 246);
                Tablo.Columns[UzunlukK].DefaultCellStyle.BackColor = Color.FromArgb(246, 246, 246);
                Tablo.Columns[TanimK].ToolTipText = "Değiştirmek için çift tıklayın (F4).";

                // Grid data errors are swallowed instead of thrown; kilometre text is parsed by
                // hand in Tablo_CellValueChanged.
                Tablo.DataError += (s, e) => e.ThrowException = false;
                Tablo.CellValueChanged += Tablo_CellValueChanged;
                Tablo.CellContentClick += (s, e) =>
                {
                    if (e.RowIndex < 0) return;
                    // The button next to each kilometre column starts a screen pick for that row's
                    // start or end.
                    if (e.ColumnIndex == BasSecK || e.ColumnIndex == BitSecK) _form.EkrandanKmAl(this, e.RowIndex, e.ColumnIndex == BitSecK);
                };
                Tablo.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0 && (e.ColumnIndex == TanimK || e.ColumnIndex == UzunlukK)) Duzenle(); };
                Tablo.CellPainting += Tablo_CellPainting;
                // Moving the current cell refreshes the preview and highlight, except while Doldur
                // rebuilds the rows.
                Tablo.CurrentCellChanged += (s, e) => { if (!_dolduruluyor) Yenile(); };

                // Tablonun altındaki işlem düğmeleri
                var alt = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Bottom, RenderMode = ToolStripRenderMode.System };
                Buton("F4: Düzenle", "Seçili aralığın " + tanimAdi.ToLowerInvariant() + " tanımını düzenler / kütüphaneden seçer", Duzenle);
                Buton("F3: Ekle", "Yeni aralık ekler: güzergahın tanımsız sonu varsa oraya, yoksa seçili aralığı ortadan böler", Ekle);
                Buton("Sil", "Seçili aralığı siler", Sil);
                alt.Items.Add(new ToolStripSeparator());
                Buton("Sırala", "Aralıkları başlangıç kilometresine göre sıralar", Sirala);
                Buton("Yakınlaş", "Seçili aralığa çizimde yakınlaşır", () => _form.AraligaYakinlas(SeciliAralik()));

                var sol = new Panel { Dock = DockStyle.Fill };
                sol.Controls.Add(Tablo);
                sol.Controls.Add(alt);
                var sag = new Panel { Dock = DockStyle.Fill, BorderStyle = BorderStyle.FixedSingle };
                sag.Controls.Add(_onizleme);
                sag.Controls.Add(_bilgi);
                var bolme = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
                bolme.Panel1.Controls.Add(sol);
                bolme.Panel2.Controls.Add(sag);
                Sayfa.Controls.Add(bolme);
                // Sets the splitter once, the first time the page is laid out wider than 600
                // pixels; Tag marks that it has been done. A width of 1000 gives 470, and 800
                // gives 400.
                Sayfa.Layout += (s, e) => { if (bolme.Width > 600 && bolme.Tag == null) { bolme.Tag = true; bolme.SplitterDistance = Math.Min(470, bolme.Width / 2); } };

                // Local function used by the calls above; it captures the toolbar alt.
                void Buton(string metin, string ipucu, Action islem)
                {
                    var b = new ToolStripButton(metin) { DisplayStyle = ToolStripItemDisplayStyle.Text, ToolTipText = ipucu };
                    b.Click += (s, e) => islem();
                    alt.Items.Add(b);
                }
            }

            private void Tablo_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
            {
                // Only data rows of the two pick-button columns get the crosshair.
                if (e.RowIndex < 0 || (e.ColumnIndex != BasSecK && e.ColumnIndex != BitSecK)) return;
                // The cell is painted normally first, and the crosshair is drawn over it. Setting
                // Handled stops the grid from painting again over the crosshair.
                e.Paint(e.CellBounds, DataGridViewPaintParts.All);     // üzerine nişangâh çizilir
                Graphics g = e.Graphics;
                PointF m = new PointF(e.CellBounds.X + e.CellBounds.Width / 2f, e.CellBounds.Y + e.CellBounds.Height / 2f);
                var eski = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
                using (var pen = new Pen(Color.Firebrick, 1.4f))
                {
                    g.DrawEllipse(pen, m.X - 4.5f, m.Y - 4.5f, 9, 9);
                    g.DrawLine(pen, m.X - 7, m.Y, m.X - 2, m.Y); g.DrawLine(pen, m.X + 2, m.Y, m.X + 7, m.Y);
                    g.DrawLine(pen, m.X, m.Y - 7, m.X, m.Y - 2); g.DrawLine(pen, m.X, m.Y + 2, m.X, m.Y + 7);
                }
                g.SmoothingMode = eski;
                e.Handled = true;
            }

            public IKmAraligi SeciliAralik()
            {
                // No current cell, or a row index outside the list, gives null.
                int sira = Tablo.CurrentCell?.RowIndex ?? -1;
                return sira < 0 || sira >= _liste.Count ? null : (IKmAraligi)_liste[sira];
            }

            public void Doldur(int secilecek)
            {
                _dolduruluyor = true;
                // Rows are rebuilt one to one from the list, which keeps row and list indexes
                // equal.
                Tablo.Rows.Clear();
                for (int i = 0; i < _liste.Count; i++) { Tablo.Rows.Add(); SatiriYaz(i); }
                if (Tablo.Rows.Count > 0)
                    Tablo.CurrentCell = Tablo.Rows[Math.Max(0, Math.Min(secilecek, Tablo.Rows.Count - 1))].Cells[0];
                _dolduruluyor = false;
                // Called once after the flag is cleared, so the preview matches the final
                // selection.
                Yenile();
            }

            private void SatiriYaz(int i)
            {
                IKmAraligi a = (IKmAraligi)_liste[i];
                DataGridViewRow row = Tablo.Rows[i];
                // The flag is saved and restored because this runs both inside Doldur, where it is
                // already set, and on its own.
                bool onceki = _dolduruluyor;
                _dolduruluyor = true;                                 // hücre yazımı düzenleme geri çağrısını tetiklemesin
                row.HeaderCell.Value = (i + 1).ToString();
                row.Cells[BasK].Value = Km(a.BaslangicKm);
                row.Cells[BitK].Value = Km(a.BitisKm);
                row.Cells[TanimK].Value = a.TanimAdi;
                row.Cells[UzunlukK].Value = (a.BitisKm - a.BaslangicKm).ToString("0.000", CultureInfo.InvariantCulture);
                // An end at or before the start, such as 500 to 500, colours both kilometre cells
                // red.
                bool hatali = a.BitisKm <= a.BaslangicKm;
                row.Cells[BasK].Style.ForeColor = row.Cells[BitK].Style.ForeColor = hatali ? Color.Red : Color.Empty;
                _dolduruluyor = onceki;
            }

            public void Yenile()
            {
                IKmAraligi secili = SeciliAralik();
                _bilgi.Text = secili == null ? "" : "  " + Km(secili.BaslangicKm) + " - " + Km(secili.BitisKm) + ":  " + _goster(secili, _onizleme);
                // With no selection the callback is still called with null so the preview is
                // cleared.
                if (secili == null) _goster(null, _onizleme);
                // The panel is repainted so the drawing highlight follows the selected row.
                _form._panel.Invalidate();   // seçili aralık sekmeyle birlikte çizimde de vurgulanır
            }

            private void Tablo_CellValueChanged(object sender, DataGridViewCellEventArgs e)
            {
                if (_dolduruluyor || e.RowIndex < 0 || e.RowIndex >= _liste.Count) return;
                if (e.ColumnIndex != BasK && e.ColumnIndex != BitK) return;
                IKmAraligi a = (IKmAraligi)_liste[e.RowIndex];
                // An unreadable value leaves the interval unchanged; the row rewrite below then
                // puts the stored kilometre back in the cell. Parsed values are rounded to three
                // decimals.
                if (EnkesitOlusturForm.KmOku(Tablo.Rows[e.RowIndex].Cells[e.ColumnIndex].Value?.ToString(), out double km))
                {
                    if (e.ColumnIndex == BasK) a.BaslangicKm = Math.Round(km, 3);
                    else a.BitisKm = Math.Round(km, 3);
                }
                int satir = e.RowIndex;
                // The rewrite is posted to run after the grid has finished the current edit, and
                // the bounds are checked again because the list may have changed by then.
                Tablo.BeginInvoke((Action)(() => { if (satir < _liste.Count && satir < Tablo.Rows.Count) SatiriYaz(satir); Yenile(); }));
            }

            /// <summary>Çizimden okunan kilometre (izdüşüm) bu tabloya yazılır.</summary>
            public void KmYaz(int satir, bool bitis, double km)
            {
                // The pending row may have been removed while the pick was waiting; an index
                // outside the list is ignored.
                if (satir < 0 || satir >= _liste.Count) return;
                IKmAraligi a = (IKmAraligi)_liste[satir];
                if (bitis) a.BitisKm = km; else a.BaslangicKm = km;
                SatiriYaz(satir);
                // The cell that received the value becomes current, and Yenile redraws the
                // highlight with the new limits.
                Tablo.CurrentCell = Tablo.Rows[satir].Cells[bitis ? BitK : BasK];
                Yenile();
            }

            public void Ekle()
            {
                Tablo.EndEdit();
                int sira = Tablo.CurrentCell?.RowIndex ?? -1;
                // The callback may already have shortened the selected interval to make room for
                // the new one.
                IKmAraligi yeni = _yeni(sira);
                // The new interval goes right after the selected row, or at the end when nothing
                // is selected.
                int yerIndex = sira >= 0 ? sira + 1 : _liste.Count;
                _liste.Insert(yerIndex, yeni);
                Doldur(yerIndex);
            }

            public void Sil()
            {
                int sira = Tablo.CurrentCell?.RowIndex ?? -1;
                if (sira < 0 || sira >= _liste.Count) return;
                _liste.RemoveAt(sira);
                // The same index stays selected after removal, which Doldur clamps, so the next
                // row or the new last row is selected.
                Doldur(sira);
            }

            public void Duzenle()
            {
                Tablo.EndEdit();
                IKmAraligi secili = SeciliAralik();
                if (secili == null) return;
                // The grid is rebuilt only when the editor reports a change, keeping the same row
                // selected.
                if (_duzenle(secili)) Doldur(Tablo.CurrentCell.RowIndex);
            }

            private void Sirala()
            {
                Tablo.EndEdit();
                IKmAraligi secili = SeciliAralik();
                // Sorted by start kilometre, then by end kilometre; OrderBy is stable, so equal
                // intervals keep their relative order.
                var siralanmis = _liste.Cast<IKmAraligi>().OrderBy(a => a.BaslangicKm).ThenBy(a => a.BitisKm).ToList();
                _liste.Clear();
                foreach (IKmAraligi a in siralanmis) _liste.Add(a);
                // The previously selected interval is found again by reference, so the selection
                // stays on it; with no selection, the first row is selected.
                Doldur(secili != null ? siralanmis.IndexOf(secili) : 0);
            }
        }
    }
}
