/*
 * Supplies 16x16 icons for the editing tools and manages the drawing's layers, the selected lines,
 * undo/redo snapshots and the screen projection of points. Lines refer to their layer only by its
 * name string, so any rename or delete must rewrite or remove the matching lines in `_cizgiler`
 * and `_secili` as well as `_aktifTabaka`. Every editing method calls `DegisiklikOncesi` before it
 * mutates anything, so undo restores the earlier state, and then calls `CizimDegisti`, which
 * prunes stale references and refreshes the list, panel, buttons, menus and canvas. Undo and redo
 * swap deep copies of the lines and layers between two stacks. `Izdusum` and `Ekrana` turn
 * origin-relative X/Y plus raw Z into pixel positions around a pivot, a pan offset and a scale.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace XmlToValnetix.Las
{
    /// <summary>
    /// LAS nokta bulutu goruntuleyici + halihazir ciziminin cizildigi duzenleme ekrani.
    /// </summary>
    public partial class LasGoruntuleyiciForm : OlcekliForm
    {
        /// <summary>
        /// Tries the hand-drawn icon first. `DuzenSimgesi` returns null for any name outside its
        /// switch, and only then is the ribbon icon of size 16 used. A drawn icon is a new Bitmap
        /// on every call.
        /// </summary>
        private static Bitmap Simge(string ad) =>
            DuzenSimgesi(ad) ?? Arayuz.RibbonSimgeleri.Al(ad, 16);

        /// <summary>Duzenleme araclari icin el cizimi ikonlar (16x16, seffaf).</summary>
        private static Bitmap DuzenSimgesi(string ad)
        {
            // The three colours are captured by the lambdas below, so every icon uses the same
            // palette.
            Color koyu = Color.FromArgb(0x20, 0x40, 0x70);
            Color kirmizi = Color.FromArgb(0xCD, 0x37, 0x28);
            Color yesil = Color.FromArgb(0x28, 0x8C, 0x46);
            // The drawing is stored and run later, so the default case can return null before any
            // Bitmap is created.
            Action<Graphics> ciz;
            switch (ad)
            {
                case "Seç":
                    ciz = g =>
                    {
                        // The polygon is filled white first and outlined after, because reversing
                        // the order would paint the fill over the outline.
                        Point[] ok = { new Point(3, 1), new Point(3, 14), new Point(6, 11),
                                       new Point(9, 15), new Point(11, 14), new Point(8, 10), new Point(12, 10) };
                        g.FillPolygon(Brushes.White, ok);
                        using (Pen p = new Pen(koyu)) g.DrawPolygon(p, ok);
                    };
                    break;
                // Both names share one drawing. Only the colour of the bar at y=12 and the extra
                // vertical stroke for "Köşe Ekle" differ.
                case "Köşe Ekle":
                case "Köşe Sil":
                    ciz = g =>
                    {
                        using (Pen p = new Pen(koyu, 1.5f))
                            g.DrawLines(p, new Point[] { new Point(2, 12), new Point(3, 9), new Point(6, 6),
                                new Point(9, 3), new Point(12, 4), new Point(13, 7), new Point(10, 10), new Point(7, 13) });
                        // The small white square is filled over the polyline before its black
                        // border is drawn, so the line does not show through it.
                        g.FillRectangle(Brushes.White, 4, 3, 4, 4);
                        g.DrawRectangle(Pens.Black, 4, 3, 4, 4);
                        using (Pen p = new Pen(ad == "Köşe Ekle" ? yesil : kirmizi, 2f))
                        {
                            g.DrawLine(p, 9, 12, 15, 12);
                            // With this vertical stroke the bar becomes a plus; without it, as for
                            // "Köşe Sil", it stays a minus.
                            if (ad == "Köşe Ekle") g.DrawLine(p, 12, 9, 12, 15);
                        }
                    };
                    break;
                case "Böl":
                    ciz = g =>
                    {
                        using (Pen p = new Pen(koyu, 2f))
                        {
                            g.DrawLine(p, 1, 12, 6, 7);
                            g.DrawLine(p, 10, 9, 15, 4);
                        }
                        // The red stroke crosses the gap between the two dark segments drawn just
                        // above.
                        using (Pen p = new Pen(kirmizi, 1.5f)) g.DrawLine(p, 5, 3, 11, 13);
                    };
                    break;
                case "Birleştir":
                    ciz = g =>
                    {
                        using (Pen p = new Pen(koyu, 2f))
                        {
                            g.DrawLine(p, 1, 12, 8, 8);
                            g.DrawLine(p, 8, 8, 15, 4);
                        }
                        // The dot is drawn after the segments so it covers their shared end at
                        // (8,8).
                        using (SolidBrush b = new SolidBrush(yesil)) g.FillEllipse(b, 5, 5, 6, 6);
                    };
                    break;
                case "Ters Çevir":
                    ciz = g =>
                    {
                        // A separate pen is made for each arrow because the end cap is a pen
                        // property. The two arrows point in opposite directions.
                        using (Pen p = new Pen(koyu, 1.5f)) { p.EndCap = LineCap.ArrowAnchor; g.DrawLine(p, 2, 5, 14, 5); }
                        using (Pen p = new Pen(kirmizi, 1.5f)) { p.EndCap = LineCap.ArrowAnchor; g.DrawLine(p, 14, 11, 2, 11); }
                    };
                    break;
                case "Kapat":
                    ciz = g =>
                    {
                        Point[] p = { new Point(2, 13), new Point(8, 2), new Point(14, 13) };
                        using (Pen k = new Pen(koyu, 1.5f)) g.DrawLines(k, p);
                        using (Pen r = new Pen(kirmizi, 1.5f))
                        {
                            // Dotted red segment from the last polyline point back to the first.
                            r.DashStyle = DashStyle.Dot;
                            g.DrawLine(r, 14, 13, 2, 13);
                        }
                    };
                    break;
                case "Zemine Oturt":
                    ciz = g =>
                    {
                        // Base line at y=14, with the dark polyline above it and two arrows drawn
                        // down toward it.
                        using (Pen p = new Pen(Color.FromArgb(150, 110, 60), 2f)) g.DrawLine(p, 1, 14, 15, 14);
                        using (Pen p = new Pen(koyu, 1.5f))
                            g.DrawLines(p, new Point[] { new Point(1, 4), new Point(8, 2), new Point(15, 5) });
                        using (Pen p = new Pen(yesil, 1.5f))
                        {
                            p.EndCap = LineCap.ArrowAnchor;
                            g.DrawLine(p, 4, 5, 4, 12);
                            g.DrawLine(p, 11, 5, 11, 12);
                        }
                    };
                    break;
                case "Köşe Yakala":
                    ciz = g =>
                    {
                        using (Pen p = new Pen(yesil, 2f)) g.DrawRectangle(p, 3, 3, 10, 10);
                        g.FillRectangle(Brushes.Black, 7, 7, 3, 3);
                    };
                    break;
                case "Bulut Yakala":
                    ciz = g =>
                    {
                        // Seven scattered 2x2 grey squares, with a cross drawn over them.
                        foreach (Point nokta in new[] { new Point(2, 3), new Point(6, 2), new Point(12, 4),
                                                        new Point(3, 12), new Point(13, 13), new Point(9, 14), new Point(14, 8) })
                            g.FillRectangle(Brushes.Gray, nokta.X, nokta.Y, 2, 2);
                        using (Pen p = new Pen(Color.FromArgb(220, 160, 0), 2f))
                        {
                            g.DrawLine(p, 4, 4, 12, 12);
                            g.DrawLine(p, 12, 4, 4, 12);
                        }
                    };
                    break;
                case "Ölç":
                    ciz = g =>
                    {
                        Point[] ok = { new Point(1, 11), new Point(11, 1), new Point(15, 5), new Point(5, 15) };
                        using (SolidBrush b = new SolidBrush(Color.FromArgb(240, 200, 80))) g.FillPolygon(b, ok);
                        using (Pen p = new Pen(koyu))
                        {
                            g.DrawPolygon(p, ok);
                            // Tick marks along the filled band: taksim takes 3, 5, 7, 9 and 11,
                            // giving five short strokes. The first runs from (3,10) to (5,12) and
                            // the last from (11,2) to (13,4).
                            for (int taksim = 3; taksim <= 11; taksim += 2) g.DrawLine(p, taksim, 12 - taksim + 1, taksim + 2, 12 - taksim + 3);
                        }
                    };
                    break;
                case "Paralel":
                    ciz = g =>
                    {
                        using (Pen p = new Pen(koyu, 1.5f))
                            g.DrawLines(p, new Point[] { new Point(1, 9), new Point(6, 4), new Point(15, 4) });
                        using (Pen p = new Pen(yesil, 1.5f))
                            g.DrawLines(p, new Point[] { new Point(1, 15), new Point(8, 10), new Point(15, 10) });
                        // Short arrow from the dark polyline down toward the green one drawn below
                        // it.
                        using (Pen p = new Pen(kirmizi, 1.2f))
                        { p.EndCap = LineCap.ArrowAnchor; g.DrawLine(p, 11, 5, 11, 9); }
                    };
                    break;
                case "Tabaka Ekle":
                    ciz = g =>
                    {
                        using (Pen p = new Pen(koyu))
                        {
                            g.DrawRectangle(p, 1, 8, 9, 5);
                            g.DrawRectangle(p, 3, 5, 9, 5);
                        }
                        using (Pen p = new Pen(yesil, 2.2f))
                        {
                            g.DrawLine(p, 12, 1, 12, 9);
                            g.DrawLine(p, 8, 5, 16, 5);
                        }
                    };
                    break;
                case "Aktif Tabaka":
                    ciz = g =>
                    {
                        using (SolidBrush b = new SolidBrush(yesil))
                            g.FillPolygon(b, new Point[] { new Point(3, 2), new Point(13, 8), new Point(3, 14) });
                    };
                    break;
                case "Adlandır":
                    ciz = g =>
                    {
                        using (Pen p = new Pen(koyu)) g.DrawRectangle(p, 1, 4, 14, 8);
                        using (Pen p = new Pen(koyu, 1.5f))
                        {
                            g.DrawLine(p, 4, 6, 4, 10);
                            g.DrawLine(p, 10, 3, 10, 13);
                        }
                    };
                    break;
                case "Tabakaya Taşı":
                    ciz = g =>
                    {
                        using (Pen p = new Pen(koyu))
                        {
                            g.DrawRectangle(p, 1, 9, 9, 5);
                            g.DrawRectangle(p, 5, 5, 9, 5);
                        }
                        using (Pen p = new Pen(yesil, 1.5f))
                        { p.EndCap = LineCap.ArrowAnchor; g.DrawLine(p, 2, 2, 8, 6); }
                    };
                    break;
                // Unknown names return null so that `Simge` falls back to the ribbon icon.
                default:
                    return null;
            }

            // A new Bitmap starts fully transparent, so only the drawn strokes are visible.
            Bitmap bitmap = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // Anti-aliasing smooths the diagonal strokes at this small size. The Graphics is
                // disposed before return, and the caller owns the Bitmap.
                g.SmoothingMode = SmoothingMode.AntiAlias;
                ciz(g);
            }
            return bitmap;
        }

        // ==================== Tabakalar ====================

        private LasTabaka Tabaka(string ad) => _tabakalar.FirstOrDefault(t => t.Ad == ad);

        /// <summary>
        /// A name with no layer entry counts as visible, so lines whose layer is missing are still
        /// drawn.
        /// </summary>
        private bool TabakaGorunur(string ad)
        {
            LasTabaka tabaka = Tabaka(ad);
            return tabaka == null || tabaka.Gorunur;
        }

        /// <summary>
        /// White is the fallback colour for a name with no layer entry.
        /// </summary>
        private Color TabakaRengi(string ad) => Tabaka(ad)?.Renk ?? Color.White;

        /// <summary>
        /// Returns the existing layer unchanged, ignoring any given colour, when the name already
        /// matches by case-sensitive string equality. Otherwise the colour is the given one, else
        /// the standard colour from `LasHalihazir`, else a palette entry. A standard colour of
        /// White counts as "none", so the palette is used; for example, the fifth layer with a
        /// 4-entry palette gets index 4 % 4 = 0.
        /// </summary>
        private LasTabaka TabakaBulVeyaEkle(string ad, Color? renk = null)
        {
            LasTabaka tabaka = Tabaka(ad);
            if (tabaka != null) return tabaka;

            Color standart = LasHalihazir.TabakaRengi(ad);
            tabaka = new LasTabaka
            {
                Ad = ad,
                Renk = renk ?? (standart != Color.White ? standart : TabakaPaleti[_tabakalar.Count % TabakaPaleti.Length])
            };
            _tabakalar.Add(tabaka);
            return tabaka;
        }

        /// <summary>
        /// Null when no row is selected.
        /// </summary>
        private TabakaSatiri SeciliTabakaSatiri() => _tabakaListesi.SelectedItem as TabakaSatiri;

        /// <summary>
        /// Clearing the items loses the selection, so the selected layer's name is kept first and
        /// reselected by name. Rows are sorted case-insensitively, while lookups are
        /// case-sensitive, so names differing only in case appear as separate rows. `Sayi` counts
        /// the lines on each layer by scanning all lines once per layer.
        /// </summary>
        private void TabakaListesiniDoldur()
        {
            string seciliAd = SeciliTabakaSatiri()?.Tabaka.Ad;
            _tabakaListesi.BeginUpdate();
            _tabakaListesi.Items.Clear();
            foreach (LasTabaka tabaka in _tabakalar.OrderBy(t => t.Ad, StringComparer.CurrentCultureIgnoreCase))
            {
                var satir = new TabakaSatiri
                {
                    Tabaka = tabaka,
                    Aktif = tabaka.Ad == _aktifTabaka,
                    Sayi = _cizgiler.Count(c => c.Tabaka == tabaka.Ad)
                };
                _tabakaListesi.Items.Add(satir);
                if (tabaka.Ad == seciliAd) _tabakaListesi.SelectedItem = satir;
            }
            _tabakaListesi.EndUpdate();
        }

        /// <summary>
        /// Null is ignored. The active layer is always made visible, so new lines never go to a
        /// hidden layer. No undo snapshot is pushed here; the callers push it.
        /// </summary>
        private void AktifYap(LasTabaka t)
        {
            if (t == null) return;
            _aktifTabaka = t.Ad;
            if (!t.Gorunur) t.Gorunur = true;
            TabakaListesiniDoldur();
            // The position label shows the command hint only while the multi-line command is
            // running, and it is refreshed because the hint may depend on the active layer.
            if (_komut == DuzenKomutu.CokluDogru) _konumLabel.Text = KomutIpucu();
            _alan.Invalidate();
        }

        /// <summary>
        /// Returns the trimmed text on OK and null on cancel. Whitespace-only input becomes "",
        /// which callers treat like cancel through `IsNullOrEmpty`. `AcceptButton` and
        /// `CancelButton` bind Enter and Esc.
        /// </summary>
        private static string AdSor(IWin32Window sahip, string baslik, string varsayilan)
        {
            using (var form = new OlcekliForm
            {
                Text = baslik,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowInTaskbar = false,
                ClientSize = new Size(300, 80)
            })
            {
                var kutu = new TextBox { Text = varsayilan, Location = new Point(12, 12), Width = 276 };
                var tamam = new Button { Text = "Tamam", Location = new Point(132, 44), DialogResult = DialogResult.OK };
                var iptal = new Button { Text = "İptal", Location = new Point(213, 44), DialogResult = DialogResult.Cancel };
                form.Controls.AddRange(new Control[] { kutu, tamam, iptal });
                form.AcceptButton = tamam;
                form.CancelButton = iptal;
                return form.ShowDialog(sahip) == DialogResult.OK ? kutu.Text.Trim() : null;
            }
        }

        private void YeniTabaka()
        {
            // The suggested name uses the current count, e.g. "TABAKA2" with two layers. It can
            // already exist, and the duplicate check below then rejects it.
            string ad = AdSor(this, "Yeni Tabaka", "TABAKA" + _tabakalar.Count);
            if (string.IsNullOrEmpty(ad)) return;
            if (Tabaka(ad) != null)
            {
                MessageBox.Show("Bu adda bir tabaka var.", "Yeni Tabaka", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The snapshot is taken before the layer is added, so undo removes it. `AktifYap`
            // refreshes only the list, so the buttons and panel are updated explicitly.
            DegisiklikOncesi();
            AktifYap(TabakaBulVeyaEkle(ad));
            DuzenDugmeleriniGuncelle();
            SeciliPaneliGuncelle();
        }

        private void TabakaRenginiDegistir()
        {
            LasTabaka tabaka = SeciliTabakaSatiri()?.Tabaka;
            if (tabaka == null) return;
            // The undo snapshot is taken only after OK, so a cancelled dialog leaves no empty undo
            // entry.
            using (var dlg = new ColorDialog { Color = tabaka.Renk, FullOpen = true })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                DegisiklikOncesi();
                tabaka.Renk = dlg.Color;
                CizimDegisti();
            }
        }

        private void TabakayiAdlandir()
        {
            LasTabaka t = SeciliTabakaSatiri()?.Tabaka;
            if (t == null) return;
            string yeniAd = AdSor(this, "Tabakayı Yeniden Adlandır", t.Ad);
            // Cancel or an unchanged name returns before any snapshot.
            if (string.IsNullOrEmpty(yeniAd) || yeniAd == t.Ad) return;
            if (Tabaka(yeniAd) != null)
            {
                MessageBox.Show("Bu adda bir tabaka var.", "Yeniden Adlandır", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            DegisiklikOncesi();
            // The Where filter runs lazily during the loop and compares with `t.Ad`, so `t.Ad`
            // must change only after the loop. Renaming it first would match no lines and leave
            // them on the old name.
            foreach (LasHalihazirCizgisi cizgi in _cizgiler.Where(c => c.Tabaka == t.Ad))
                cizgi.Tabaka = yeniAd;
            if (_aktifTabaka == t.Ad) _aktifTabaka = yeniAd;
            t.Ad = yeniAd;
            CizimDegisti();
        }

        private void TabakayiSil()
        {
            LasTabaka t = SeciliTabakaSatiri()?.Tabaka;
            if (t == null) return;
            // At least one layer always remains, which keeps `_tabakalar[0]` valid below.
            if (_tabakalar.Count == 1)
            {
                MessageBox.Show("Son tabaka silinemez.", "Tabakayı Sil", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            int sayi = _cizgiler.Count(c => c.Tabaka == t.Ad);
            // Confirmation is asked only when lines would be lost; an empty layer is deleted
            // without asking.
            if (sayi > 0 &&
                MessageBox.Show("\"" + t.Ad + "\" tabakası ve üstündeki " + sayi + " çizgi silinsin mi?", "Tabakayı Sil",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            DegisiklikOncesi();
            _cizgiler.RemoveAll(c => c.Tabaka == t.Ad);
            // Removed lines are dropped from the selection so no deleted line stays selected.
            _secili.RemoveWhere(c => c.Tabaka == t.Ad);
            _tabakalar.Remove(t);
            // The active layer falls back to the first layer in list order, not the first row of
            // the sorted display.
            if (_aktifTabaka == t.Ad) _aktifTabaka = _tabakalar[0].Ad;
            CizimDegisti();
        }

        private void TabakadakileriSec()
        {
            LasTabaka t = SeciliTabakaSatiri()?.Tabaka;
            if (t == null) return;
            // Forces the layer visible so the lines it selects are shown. Only selection and
            // visibility change, so no undo snapshot is taken.
            t.Gorunur = true;
            _secili.Clear();
            foreach (LasHalihazirCizgisi cizgi in _cizgiler.Where(c => c.Tabaka == t.Ad))
                _secili.Add(cizgi);
            TabakaListesiniDoldur();
            SeciliPaneliGuncelle();
            _alan.Invalidate();
        }

        private void SeciliyiTabakayaTasi(LasTabaka t)
        {
            // When nothing would change, no snapshot is taken, but the panel is refreshed so it
            // shows the lines' real state again.
            if (t == null || _secili.Count == 0 || _secili.All(c => c.Tabaka == t.Ad))
            {
                SeciliPaneliGuncelle();
                return;
            }
            DegisiklikOncesi();
            foreach (LasHalihazirCizgisi cizgi in _secili)
                cizgi.Tabaka = t.Ad;
            t.Gorunur = true;
            CizimDegisti();
        }

        /// <summary>Seçim panelindeki tabaka ve "Kapalı" kutusunu seçili çizgilere uygular.</summary>
        private void SeciliCizgiyiDegistir()
        {
            // `_seciliPanelDolduruluyor` is true while `SeciliPaneliGuncelle` sets the controls,
            // so changes made during that fill are ignored here. A null layer (mixed selection)
            // leaves layers alone, and Indeterminate leaves `Kapali` alone.
            if (_seciliPanelDolduruluyor || _secili.Count == 0) return;
            string tabaka = _seciliTabaka.SelectedItem as string;
            CheckState kapali = _seciliKapali.CheckState;
            // Closing needs at least three points: Checked on a two-point line still yields false.
            bool KapaliOlur(LasHalihazirCizgisi c) => kapali == CheckState.Checked && c.Noktalar.Count >= 3;
            // Returns before the snapshot when no selected line would actually change, so no empty
            // undo step is recorded.
            if (!_secili.Any(c => (tabaka != null && c.Tabaka != tabaka)
                || (kapali != CheckState.Indeterminate && c.Kapali != KapaliOlur(c))))
                return;
            DegisiklikOncesi();
            foreach (LasHalihazirCizgisi cizgi in _secili)
            {
                if (tabaka != null) cizgi.Tabaka = tabaka;
                if (kapali != CheckState.Indeterminate) cizgi.Kapali = KapaliOlur(cizgi);
            }
            CizimDegisti();
        }

        /// <summary>
        /// Rebuilds the layer choices and the summary of the selection. The try/finally resets the
        /// flag even if filling throws, which would otherwise block later edits.
        /// </summary>
        private void SeciliPaneliGuncelle()
        {
            _seciliPanelDolduruluyor = true;
            try
            {
                _seciliTabaka.Items.Clear();
                foreach (LasTabaka tabaka in _tabakalar.OrderBy(t => t.Ad, StringComparer.CurrentCultureIgnoreCase))
                    _seciliTabaka.Items.Add(tabaka.Ad);

                // With no lines selected, the panel shows totals and the selected cloud point
                // count, and disables the controls.
                if (_secili.Count == 0)
                {
                    _seciliBilgi.Text = "Seçili çizgi yok." + Environment.NewLine +
                        "Toplam " + _cizgiler.Count + " çizgi." +
                        (_seciliNoktalar.Count > 0
                            ? Environment.NewLine + _seciliNoktalar.Count + " bulut noktası seçili (sağ tık: özellikler)."
                            : "");
                    _seciliTabaka.Enabled = _seciliKapali.Enabled = false;
                    _seciliKapali.CheckState = CheckState.Unchecked;
                    return;
                }

                // Adds to each line's `Boy()` the 2D closing segment from last to first point, but
                // only for closed lines with more than two points.
                double uzunluk = _secili.Sum(c => c.Boy() +
                    (c.Kapali && c.Noktalar.Count > 2 ? Mesafe2B(c.Noktalar[0], c.Noktalar[c.Noktalar.Count - 1]) : 0d));
                _seciliBilgi.Text = _secili.Count + " çizgi, " + _secili.Sum(c => c.Noktalar.Count) + " köşe" +
                    Environment.NewLine + "Yatay uzunluk: " + uzunluk.ToString("0.00") + " m";
                _seciliTabaka.Enabled = _seciliKapali.Enabled = true;

                List<string> tabakalar = _secili.Select(c => c.Tabaka).Distinct().ToList();
                // A single shared layer is shown; a mixed selection shows no item, and
                // `SeciliCizgiyiDegistir` then reads null and keeps each line's layer.
                _seciliTabaka.SelectedItem = tabakalar.Count == 1 ? tabakalar[0] : null;

                int kapaliSayisi = _secili.Count(c => c.Kapali);
                // The tri-state mirrors the selection: for example, 2 closed out of 5 gives
                // Indeterminate, 0 gives Unchecked and 5 gives Checked.
                _seciliKapali.CheckState = kapaliSayisi == 0 ? CheckState.Unchecked
                    : kapaliSayisi == _secili.Count ? CheckState.Checked
                    : CheckState.Indeterminate;
            }
            finally
            {
                _seciliPanelDolduruluyor = false;
            }
        }

        // ==================== Geri al / ileri al ====================

        private CizimDurumu DurumKopyasi() => new CizimDurumu
        {
            Cizgiler = _cizgiler.Select(Kopya).ToList(),
            Tabakalar = _tabakalar.Select(t => t.Kopya()).ToList(),
            Aktif = _aktifTabaka
        };

        /// <summary>
        /// Each point array is cloned, so later edits to coordinates cannot alter a stored
        /// snapshot. The copies are new objects, so references held elsewhere no longer match after
        /// a restore.
        /// </summary>
        private static LasHalihazirCizgisi Kopya(LasHalihazirCizgisi c)
        {
            var kopya = new LasHalihazirCizgisi { Tabaka = c.Tabaka, Kapali = c.Kapali };
            kopya.Noktalar.AddRange(c.Noktalar.Select(p => (double[])p.Clone()));
            return kopya;
        }

        /// <summary>
        /// A new edit starts a new branch, so the redo stack is emptied.
        /// </summary>
        private void DegisiklikOncesi()
        {
            _geriAlYigini.Push(DurumKopyasi());
            _ileriAlYigini.Clear();
            DuzenDugmeleriniGuncelle();
        }

        /// <summary>
        /// The snapshot's lists are used directly, since a popped snapshot is held nowhere else.
        /// The selection and `_tutamacCizgisi` are cleared because they point to objects that are
        /// no longer in `_cizgiler`.
        /// </summary>
        private void DurumuYukle(CizimDurumu d)
        {
            _cizgiler.Clear();
            _cizgiler.AddRange(d.Cizgiler);
            _tabakalar.Clear();
            _tabakalar.AddRange(d.Tabakalar);
            _aktifTabaka = d.Aktif;
            _secili.Clear();
            _tutamacCizgisi = null;
            CizimDegisti();
        }

        /// <summary>
        /// The current state goes onto the redo stack before the older one is loaded. For example,
        /// after edits A then B, undo pushes the state after B and loads the state after A.
        /// </summary>
        private void GeriAl()
        {
            if (_geriAlYigini.Count == 0) return;
            _ileriAlYigini.Push(DurumKopyasi());
            DurumuYukle(_geriAlYigini.Pop());
        }

        /// <summary>
        /// Mirrors `GeriAl`: the current state is pushed to the undo stack, so undo and redo can
        /// alternate without loss.
        /// </summary>
        private void IleriAl()
        {
            if (_ileriAlYigini.Count == 0) return;
            _geriAlYigini.Push(DurumKopyasi());
            DurumuYukle(_ileriAlYigini.Pop());
        }

        /// <summary>
        /// Drops selected lines that no longer exist and clears the parallel source and its preview
        /// if its line is gone. Then it refreshes every view that depends on lines or layers.
        /// </summary>
        private void CizimDegisti()
        {
            _secili.RemoveWhere(c => !_cizgiler.Contains(c));
            if (_paralelKaynak != null && !_cizgiler.Contains(_paralelKaynak))
            {
                _paralelKaynak = null;
                _paralelOnizleme = null;
            }
            TabakaListesiniDoldur();
            SeciliPaneliGuncelle();
            DuzenDugmeleriniGuncelle();
            MenuleriGuncelle();
            _alan.Invalidate();
        }

        // ==================== Izdusum ====================

        private void Izdusum(out double sx, out double sy, out double ux, out double uy, out double uz,
                             out double kaydirX, out double kaydirY)
        {
            // `Eksenler` gives the screen-right coefficients (sx, sy) and the screen-up
            // coefficients (ux, uy, uz); its last three outputs are unused here.
            Eksenler(out sx, out sy, out ux, out uy, out uz, out _, out _, out _);
            // The offsets are chosen so the pivot maps to the canvas centre plus pan. Putting
            // x=_pivotX and y=_pivotY into `Ekrana` gives exactly Width/2 + _kayX, and likewise
            // Height/2 + _kayY for y.
            kaydirX = _alan.Width / 2d + _kayX - (sx * _pivotX + sy * _pivotY) * _olcek;
            kaydirY = _alan.Height / 2d + _kayY + (ux * _pivotX + uy * _pivotY + uz * _pivotZ) * _olcek;
        }

        /// <summary>
        /// X and Y are shifted by the cloud origin, but Z is used as is. The up component is
        /// subtracted because screen y grows downward. For example, with sx=1, sy=0 and _olcek=2, a
        /// point 5 m right of the pivot lands 10 px right of centre plus pan.
        /// </summary>
        private PointF Ekrana(double[] p)
        {
            Izdusum(out double sx, out double sy, out double ux, out double uy, out double uz,
                    out double kaydirX, out double kaydirY);
            double x = p[0] - _bulut.OrijinX;
            double y = p[1] - _bulut.OrijinY;
            return new PointF((float)((sx * x + sy * y) * _olcek + kaydirX),
                              (float)(kaydirY - (ux * x + uy * y + uz * p[2]) * _olcek));
        }

        /// <summary>
        /// Projects each point in order. `Ekrana` recomputes `Izdusum`, and so calls `Eksenler`,
        /// once per point.
        /// </summary>
        private PointF[] EkranNoktalari(IList<double[]> noktalar) => noktalar.Select(Ekrana).ToArray();
    }
}
