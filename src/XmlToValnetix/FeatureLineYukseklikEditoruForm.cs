/*
 * A window that lists each vertex of a feature line as a grid row (distance from the start,
 * elevation, back and forward grade, X, Y) and writes edits straight back into the feature line
 * object it was given. Doldur rebuilds the rows from the object, and Tablo_CellValueChanged parses
 * an edited cell and changes the matching vertex. The toolbar commands (shift all elevations, take
 * elevations from surfaces, reverse, delete vertices) also change the object directly. After every
 * change, Bildir repaints the panel and raises Degisti, then Doldur refreshes the grid. A snapshot
 * taken when the window opens lets Vazgeç restore the vertices and the closed flag, and the
 * current row is mirrored into VurguluKose so the panel can highlight that vertex.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;
using static XmlToValnetix.Cizim.GeometriIslemleri;
using Form = XmlToValnetix.OlcekliForm;

namespace XmlToValnetix
{
    /// <summary>
    /// Feature line'ın her noktasının mesafe, kot, geri/ileri eğim ve konum bilgisini verip
    /// bu değerlerin elle ya da yüzeylerden düzenlenmesini sağlayan pencere.
    /// </summary>
    public class FeatureLineYukseklikEditoruForm : OlcekliForm
    {
        /// <summary>
        /// Grid column indices. They must match the order of the AddRange call in the constructor,
        /// because Doldur and the switch in Tablo_CellValueChanged address cells by these numbers.
        /// </summary>
        private const int NoKolon = 0, MesafeKolon = 1, KotKolon = 2, GeriEgimKolon = 3, IleriEgimKolon = 4, XKolon = 5, YKolon = 6;

        private readonly FeatureLineNesnesi _nesne;
        private readonly CizimPaneli _panel;
        /// <summary>
        /// Snapshot of the line as it was when the window opened. Only the Vazgeç handler reads it.
        /// </summary>
        private readonly CokluDogruNesnesi _acilisHali;
        /// <summary>
        /// _dolduruluyor is set while Doldur writes cells, so the CellValueChanged and selection
        /// handlers ignore the grid's own updates instead of parsing them back. _bildiriliyor is
        /// set while Degisti runs, so a Tazele call made from a listener does not refill the grid
        /// in the middle of an edit.
        /// </summary>
        private bool _dolduruluyor, _bildiriliyor;
        private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
        /// <summary>
        /// Static, so the last accepted shift amount carries over to the next editor window and is
        /// shown in the box when that window is built.
        /// </summary>
        private static double _sonKotFarki = 0.1;

        /// <summary>
        /// Degisti is raised by Bildir after every change to the line. HizliProfilIstendi is only
        /// raised by the profile button; this form does not draw the profile itself.
        /// </summary>
        public event System.EventHandler Degisti;
        public event System.EventHandler HizliProfilIstendi;

        private readonly DataGridView _tablo = new DataGridView
        {
            Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, BackgroundColor = SystemColors.Window
        };
        private readonly Label _ozet = new Label
        {
            Dock = DockStyle.Bottom, Height = 22, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(6, 0, 0, 0)
        };
        private readonly ToolStripTextBox _kotFarkiKutusu = new ToolStripTextBox
        {
            Width = 60, TextBoxTextAlign = HorizontalAlignment.Right
        };

        public FeatureLineYukseklikEditoruForm(CizimPaneli panel, FeatureLineNesnesi nesne)
        {
            // Local column factory. Read-only columns get the Control back color so they look
            // non-editable. NotSortable keeps row index equal to vertex index, which every handler
            // relies on.
            DataGridViewTextBoxColumn Kolon(string baslik, bool salt, float agirlik) => new DataGridViewTextBoxColumn
            {
                HeaderText = baslik, ReadOnly = salt, FillWeight = agirlik, SortMode = DataGridViewColumnSortMode.NotSortable,
                DefaultCellStyle = { Alignment = DataGridViewContentAlignment.MiddleRight, BackColor = salt ? SystemColors.Control : SystemColors.Window }
            };

            _panel = panel;
            _nesne = nesne;
            _acilisHali = nesne.Kopyala();
            Text = "Yükseklik Editörü - " + (string.IsNullOrWhiteSpace(nesne.Ad) ? "Feature Line" : nesne.Ad);
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(640, 340);
            MinimumSize = new Size(480, 220);
            MinimizeBox = false;
            ShowInTaskbar = false;
            Font = new Font("Segoe UI", 9f);

            _tablo.Columns.AddRange(new DataGridViewColumn[]
            {
                Kolon("No", true, 6f),
                Kolon("Başlangıca Mesafe", false, 16f),
                Kolon("Kot", false, 14f),
                Kolon("Geri Eğim (%)", false, 13f),
                Kolon("İleri Eğim (%)", false, 13f),
                Kolon("X", true, 17f),
                Kolon("Y", true, 17f)
            });
            _tablo.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.True;
            _tablo.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            _tablo.CellValueChanged += Tablo_CellValueChanged;
            _tablo.SelectionChanged += (s, e) => VurguyuGuncelle();
            // Suppresses the grid's own error dialog for bad cell values. Parse failures are
            // reported by Tablo_CellValueChanged instead.
            _tablo.DataError += (s, e) => { e.ThrowException = false; };

            ToolStrip komutlar = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Top, ImageScalingSize = new Size(20, 20) };
            // Hızlı Profil aracını başlatan buton.
            Komut(komutlar, "profil",
                "Hızlı Profil: feature line'ın ve üzerinden geçtiği yüzeylerin kotlarını gösteren profili çizime yerleştirir (sol alt köşesini tıklayın)",
                () => HizliProfilIstendi?.Invoke(this, System.EventArgs.Empty));
            komutlar.Items.Add(new ToolStripSeparator());
            Komut(komutlar, "yukari", "Yukarı: bütün kotları yandaki kot farkı kadar yükseltir", () => KotlariKaydir(1));
            Komut(komutlar, "asagi", "Aşağı: bütün kotları yandaki kot farkı kadar alçaltır", () => KotlariKaydir(-1));
            komutlar.Items.Add(new ToolStripLabel("Δh") { ToolTipText = "Kot farkı (m): Yukarı / Aşağı ile bütün kotlara eklenir ya da çıkarılır" });
            // Shows the stored shift with at most three decimals in invariant culture, for example
            // 0.1 becomes "0.1".
            _kotFarkiKutusu.Text = _sonKotFarki.ToString("0.###", Inv);
            _kotFarkiKutusu.ToolTipText = "Kot farkı (m): Yukarı / Aşağı ile bütün kotlara eklenir ya da çıkarılır";
            komutlar.Items.Add(_kotFarkiKutusu);
            komutlar.Items.Add(new ToolStripSeparator());
            Komut(komutlar, "yuzey", "Yüzeyden Kot Al: noktaların kotlarını seçilen yüzeylerden hesaplar (yüzey dışındaki noktalar 0 olur)", YuzeydenKotAl);
            Komut(komutlar, "ters", "Yönü Ters Çevir: feature line'ı bitişten başlangıca doğru olacak şekilde çevirir", TersCevir);
            komutlar.Items.Add(new ToolStripSeparator());
            Komut(komutlar, "sil", "Noktayı Sil: seçili köşeleri feature line'dan çıkarır", SeciliNoktalariSil);

            ToolStrip alt = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Bottom };
            ToolStripButton tamam = new ToolStripButton("Kapat") { Alignment = ToolStripItemAlignment.Right, ToolTipText = "Değişiklikleri koruyarak kapatır" };
            ToolStripButton vazgec = new ToolStripButton("Vazgeç") { Alignment = ToolStripItemAlignment.Right, ToolTipText = "Feature line'ı pencere açıldığındaki haline döndürür" };
            tamam.Click += (s, e) => Close();
            vazgec.Click += (s, e) =>
            {
                // Discards any cell edit still open, so it is not committed on top of the restored
                // vertices.
                _tablo.CancelEdit();
                // Empties the existing vertex list and refills it with copies of the snapshot
                // vertices, instead of replacing the list itself.
                _nesne.Koseler.Clear();
                _nesne.Koseler.AddRange(_acilisHali.Koseler.Select(k => k.Kopyala()));
                _nesne.Kapali = _acilisHali.Kapali;
                // Notifies listeners before closing so the drawing shows the restored line.
                Bildir();
                Close();
            };
            alt.Items.Add(tamam);
            alt.Items.Add(vazgec);

            Controls.Add(_tablo);
            Controls.Add(_ozet);
            Controls.Add(alt);
            Controls.Add(komutlar);
            // Clears the vertex highlight when the window closes so the panel stops marking a
            // vertex.
            FormClosed += (s, e) => { _nesne.VurguluKose = -1; _panel.Invalidate(); };
            Doldur(0);
        }

        /// <summary>Çizim değiştiğinde çağrılır; kullanıcının o an düzenlediği hücreyi bozmadan tabloyu yeniler.</summary>
        public void Tazele() { if (!_bildiriliyor && !_tablo.IsCurrentCellInEditMode) Doldur(_tablo.CurrentCell?.RowIndex ?? 0); }

        /// <summary>
        /// NaN becomes an empty cell. Invariant culture keeps a dot as the decimal separator
        /// whatever the system locale.
        /// </summary>
        private static string Sayi(double d, string bicim = "0.000") => double.IsNaN(d) ? "" : d.ToString(bicim, Inv);

        private void Doldur(int secilecek)
        {
            _dolduruluyor = true;
            // Distances along the line, one per vertex, indexed like Koseler.
            double[] mesafeler = _nesne.Mesafeler();
            int n = _nesne.Koseler.Count;
            // Rows are recreated only when the vertex count changed. A plain value refresh keeps
            // the existing rows and the current position.
            if (_tablo.Rows.Count != n)
            {
                _tablo.Rows.Clear();
                if (n > 0) _tablo.Rows.Add(n);
            }
            for (int i = 0; i < n; i++)
            {
                CokluDogruKosesi k = _nesne.Koseler[i];
                DataGridViewRow r = _tablo.Rows[i];
                r.Cells[NoKolon].Value = (i + 1).ToString();
                r.Cells[MesafeKolon].Value = Sayi(mesafeler[i]);
                r.Cells[KotKolon].Value = Sayi(k.Z);
                // Back grade comes from segment i-1 and forward grade from segment i. The first
                // row has no back grade, and rows at or after ParcaSayisi have no forward grade.
                r.Cells[GeriEgimKolon].Value = i > 0 ? Sayi(_nesne.Egim(i - 1)) : "";
                r.Cells[IleriEgimKolon].Value = i < _nesne.ParcaSayisi ? Sayi(_nesne.Egim(i)) : "";
                r.Cells[XKolon].Value = Sayi(k.X, "0.000");
                r.Cells[YKolon].Value = Sayi(k.Y, "0.000");
                // First and last distances are read-only because MesafeyeTasi needs a neighbour on
                // both sides.
                r.Cells[MesafeKolon].ReadOnly = i == 0 || i == n - 1;
                r.Cells[GeriEgimKolon].ReadOnly = i == 0;
                r.Cells[IleriEgimKolon].ReadOnly = i >= _nesne.ParcaSayisi;
            }
            if (n > 0)
            {
                // Clamps the requested row into range, e.g. secilecek 7 with 5 rows gives row 4.
                int sec = System.Math.Max(0, System.Math.Min(secilecek, n - 1));
                // The current cell is moved to the elevation column only when the row differs, so
                // the user's column stays put on a same-row refresh.
                if (_tablo.CurrentCell == null || _tablo.CurrentCell.RowIndex != sec)
                    _tablo.CurrentCell = _tablo.Rows[sec].Cells[KotKolon];
            }
            // Cleared before VurguyuGuncelle, which does nothing while the flag is set.
            _dolduruluyor = false;
            _ozet.Text = string.Format(Inv, "{0} nokta   2B uzunluk {1:0.000} m   3B uzunluk {2:0.000} m   Kot {3:0.000} – {4:0.000}   En büyük eğim %{5:0.00}",
                n, _nesne.Uzunluk, _nesne.Uzunluk3B, _nesne.EnDusukKot, _nesne.EnYuksekKot, _nesne.EnBuyukEgim);
            VurguyuGuncelle();
        }

        /// <summary>
        /// Only surfaces that have triangles, in the panel's object order. This is the order shown
        /// in the selection dialog.
        /// </summary>
        private List<YuzeyNesnesi> Yuzeyler() => _panel.Nesneler.OfType<YuzeyNesnesi>().Where(y => y.UcgenSayisi > 0).ToList();

        #region Komutlar

        private void KotlariKaydir(int yon)
        {
            // Commits a cell the user is still typing in, so that value is applied before the
            // shift.
            _tablo.EndEdit();
            double fark;
            // An unparseable amount leaves the elevations and the stored amount unchanged.
            if (!NcnDosyasi.SayiOku(_kotFarkiKutusu.Text, out fark))
            {
                MessageBox.Show(this, "Kot farkı için geçerli bir sayı girin.", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            _sonKotFarki = fark;
            // yon is +1 or -1, e.g. fark 0.25 with yon -1 lowers every Z by 0.25.
            foreach (CokluDogruKosesi k in _nesne.Koseler) k.Z += yon * fark;
            Bildir();
            Doldur(_tablo.CurrentCell?.RowIndex ?? 0);
        }

        private void YuzeydenKotAl()
        {
            _tablo.EndEdit();
            List<YuzeyNesnesi> yuzeyler = Yuzeyler();
            if (yuzeyler.Count == 0) { MessageBox.Show(this, "Çizimde üçgenlenmiş yüzey yok.", "Yüzeyden Kot Al", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            List<YuzeyNesnesi> secilenler;
            using (Form f = new Form
            {
                Text = "Yüzeyden Kot Al", FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, ClientSize = new Size(320, 250), Font = Font
            })
            {
                f.Controls.Add(new Label { Text = "Kotların alınacağı yüzeyler (bir nokta birden çok yüzeyin içindeyse listede üstteki kullanılır):", Location = new Point(10, 8), Size = new Size(300, 34) });
                CheckedListBox liste = new CheckedListBox { Location = new Point(10, 44), Size = new Size(300, 156), CheckOnClick = true, DisplayMember = "Ad" };
                // Only the first surface in the list starts checked.
                foreach (YuzeyNesnesi y in yuzeyler) liste.Items.Add(y, liste.Items.Count == 0);
                Button tamam = new Button { Text = "Tamam", Location = new Point(150, 212), Size = new Size(75, 27), DialogResult = DialogResult.OK };
                Button vazgec = new Button { Text = "İptal", Location = new Point(235, 212), Size = new Size(75, 27), DialogResult = DialogResult.Cancel };
                f.Controls.AddRange(new Control[] { liste, tamam, vazgec });
                f.AcceptButton = tamam; f.CancelButton = vazgec;
                // Cancelling the dialog returns without changing any elevation.
                if (f.ShowDialog(this) != DialogResult.OK) return;
                secilenler = liste.CheckedItems.Cast<YuzeyNesnesi>().ToList();
            }
            if (secilenler.Count == 0) return;
            // One triangle index is built per checked surface, in list order, so Kot below tries
            // them top to bottom.
            List<EnkesitHesaplayici.UcgenIndeksi> indeksler = secilenler.Select(y => new EnkesitHesaplayici.UcgenIndeksi(y)).ToList();
            // Üstte listelenen yüzey önceliklidir; seçilen yüzeylerin hiçbirinin içinde olmayan noktanın kotu tahmin edilmez, 0 kabul edilir.
            double Kot(double x, double y)
            {
                // The first surface that returns a non-NaN elevation wins. NaN means the point
                // lies outside every selected surface.
                foreach (EnkesitHesaplayici.UcgenIndeksi i in indeksler)
                {
                    double z = i.KotAl(x, y);
                    if (!double.IsNaN(z)) return z;
                }
                return double.NaN;
            }
            int disariCikan = 0;
            foreach (CokluDogruKosesi k in _nesne.Koseler)
            {
                double z = Kot(k.X, k.Y);
                // Vertices outside all surfaces are counted and set to 0 rather than estimated.
                if (double.IsNaN(z)) { disariCikan++; z = 0; }
                k.Z = z;
            }
            // Sampling step is a thousandth of the 2D length but not below 0.1, e.g. length 250
            // gives 0.25 and length 50 gives 0.1.
            double aralik = System.Math.Max(0.1, _nesne.Uzunluk / 1000);
            // Samples the path between vertices (p[1] and p[2] used as X and Y) to find stretches
            // that leave the surfaces even when every vertex is inside.
            bool icindeDegil = _nesne.YolOrnekleri(aralik).Any(p => double.IsNaN(Kot(p[1], p[2])));
            Bildir();
            Doldur(_tablo.CurrentCell?.RowIndex ?? 0);
            // The vertex warning takes precedence. The between-vertices warning appears only when
            // every vertex found a surface.
            if (disariCikan > 0)
                MessageBox.Show(this, "Feature line yüzeyin dışına çıkıyor: " + disariCikan + " nokta yüzey dışında kaldı, bu noktaların kotu 0 yapıldı.", "Yüzeyden Kot Al", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else if (icindeDegil)
                MessageBox.Show(this, "Bütün noktaların kotu yüzeyden alındı, ancak feature line noktalar arasında yer yer yüzeyin dışından geçiyor.", "Yüzeyden Kot Al", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        #endregion

        #region Görünüm

        /// <summary>
        /// Creates an image-only 28×28 button and wires the given action to its click.
        /// </summary>
        private static ToolStripButton Komut(ToolStrip ustSerit, string simge, string ipucu, System.Action eylem)
        {
            ToolStripButton d = new ToolStripButton(null, Simge(simge), (s, e) => eylem());
            d.DisplayStyle = ToolStripItemDisplayStyle.Image;
            d.ToolTipText = ipucu;
            d.AutoSize = false;
            d.Size = new Size(28, 28);
            ustSerit.Items.Add(d);
            return d;
        }

        /// <summary>
        /// Draws a 20×20 icon for the given name. A name not listed in the switch returns an empty
        /// bitmap.
        /// </summary>
        private static Bitmap Simge(string ad)
        {
            Bitmap b = new Bitmap(20, 20);
            using (Graphics g = Graphics.FromImage(b))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                Color mavi = Color.FromArgb(32, 64, 112), kirmizi = Color.FromArgb(205, 55, 40),
                      yesil = Color.FromArgb(40, 140, 70), kahve = Color.FromArgb(150, 95, 45);
                // Draws a vertical arrow at column x, centred on y 10 and boy long. The head is a
                // triangle 6 tall and 12 wide starting at u, and the 4-wide shaft runs from the
                // head base to a. For up with boy 16: u 2, ucy 8, a 18, so the head spans 2–8 and
                // the shaft 8–18.
                void Ok(Color renk, bool yukari, float x, float boy)
                {
                    float u = yukari ? 10f - boy / 2 : 10f + boy / 2, a = yukari ? 10f + boy / 2 : 10f - boy / 2, ucy = yukari ? u + 6f : u - 6f;
                    using (SolidBrush f = new SolidBrush(renk))
                    {
                        g.FillPolygon(f, new[] { new PointF(x, u), new PointF(x - 6f, ucy), new PointF(x + 6f, ucy) });
                        // Min and Abs give the shaft rectangle a positive height for both arrow
                        // directions.
                        g.FillRectangle(f, x - 2f, System.Math.Min(ucy, a), 4f, System.Math.Abs(a - ucy));
                    }
                }
                switch (ad)
                {
                    case "profil": // profil eğrisi küçük bir çerçevede
                        using (Pen p = new Pen(Color.Gray)) g.DrawRectangle(p, 1, 2, 17, 15);
                        using (Pen k = new Pen(kahve, 1.6f)) g.DrawLines(k, new[] { new PointF(2, 13), new PointF(6, 11), new PointF(10, 14), new PointF(14, 9), new PointF(18, 11) });
                        using (Pen k = new Pen(kirmizi, 1.8f)) g.DrawLines(k, new[] { new PointF(2, 9), new PointF(9, 6), new PointF(18, 7) });
                        break;
                    case "yukari":
                        Ok(yesil, true, 10f, 16f);
                        break;
                    case "asagi":
                        Ok(kirmizi, false, 10f, 16f);
                        break;
                    case "yuzey": // basit üçgen tel kafes
                        using (Pen k = new Pen(kahve, 1.2f))
                        {
                            PointF[] nokta = { new PointF(1, 18), new PointF(7, 13), new PointF(13, 18), new PointF(19, 13) };
                            g.DrawLines(k, new[] { nokta[0], nokta[1], nokta[2], nokta[3] });
                            g.DrawLine(k, nokta[0], nokta[2]);
                            g.DrawLine(k, nokta[1], nokta[3]);
                            g.DrawLine(k, nokta[2], new PointF(19, 18));
                        }
                        Ok(mavi, false, 10f, 12f);
                        break;
                    case "ters": // iki ok, tersine
                        using (Pen k = new Pen(mavi, 1.8f))
                        using (SolidBrush f = new SolidBrush(mavi))
                        {
                            g.DrawLine(k, 3, 6, 15, 6);
                            g.FillPolygon(f, new[] { new PointF(19, 6), new PointF(14, 2), new PointF(14, 10) });
                            g.DrawLine(k, 5, 14, 17, 14);
                            g.FillPolygon(f, new[] { new PointF(1, 14), new PointF(6, 10), new PointF(6, 18) });
                        }
                        break;
                    case "sil": // çizgi üzerinde köşe noktası ve çarpı
                        using (Pen k = new Pen(mavi, 1.5f)) g.DrawLines(k, new[] { new PointF(1, 15), new PointF(8, 9), new PointF(19, 12) });
                        using (SolidBrush f = new SolidBrush(mavi)) g.FillEllipse(f, 5.5f, 6.5f, 5f, 5f);
                        using (Pen k = new Pen(kirmizi, 2.2f)) { g.DrawLine(k, 11, 1, 18, 8); g.DrawLine(k, 18, 1, 11, 8); }
                        break;
                }
            }
            return b;
        }

        #endregion

        /// <summary>
        /// Skipped while Doldur writes cells. Doldur calls it once at the end instead. With no
        /// current cell the highlight becomes -1.
        /// </summary>
        private void VurguyuGuncelle()
        {
            if (_dolduruluyor) return;
            _nesne.VurguluKose = _tablo.CurrentCell?.RowIndex ?? -1;
            _panel.Invalidate();
        }

        /// <summary>
        /// Repaints first, then raises Degisti with _bildiriliyor set. The finally block resets the
        /// flag even if a listener throws.
        /// </summary>
        private void Bildir()
        {
            _panel.Invalidate();
            _bildiriliyor = true;
            try { Degisti?.Invoke(this, System.EventArgs.Empty); }
            finally { _bildiriliyor = false; }
        }

        #region Düzenleme

        private void Tablo_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Ignores changes made by Doldur and row indexes that no longer match a vertex.
            if (_dolduruluyor || e.RowIndex < 0 || e.RowIndex >= _nesne.Koseler.Count) return;
            int i = e.RowIndex;
            // A null cell value becomes an empty string, which fails to parse and produces the
            // warning.
            string yazi = System.Convert.ToString(_tablo.Rows[i].Cells[e.ColumnIndex].Value) ?? "";
            double deger;
            string hata = null;
            if (!NcnDosyasi.SayiOku(yazi, out deger)) hata = "Lütfen geçerli bir sayı girin.";
            else switch (e.ColumnIndex)
            {
                case KotKolon:
                    _nesne.Koseler[i].Z = deger;
                    break;
                case GeriEgimKolon:
                    // Sets this vertex from the previous one: Z = previous Z + grade% × previous
                    // segment length, e.g. 100 + 2/100 × 50 = 101.
                    _nesne.Koseler[i].Z = _nesne.Koseler[i - 1].Z + deger / 100.0 * _nesne.ParcaUzunlugu(i - 1);
                    break;
                case IleriEgimKolon:
                    // Sets the next vertex from this one. The modulo wraps to vertex 0 when the
                    // edited row is the last, which happens only when that row has a forward
                    // segment.
                    _nesne.Koseler[(i + 1) % _nesne.Koseler.Count].Z = _nesne.Koseler[i].Z + deger / 100.0 * _nesne.ParcaUzunlugu(i);
                    break;
                case MesafeKolon:
                    // MesafeyeTasi returns a message on rejection or null on success.
                    hata = MesafeyeTasi(i, deger);
                    break;
            }
            if (hata != null)
                MessageBox.Show(this, hata, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else
                Bildir();
            // Kot yazılınca Geri/İleri Eğim gibi bağlı hücreleri yenilemek için,
            // hücre düzenlemesi bittikten sonra tabloyu doldur.
            BeginInvoke(new System.Action(() => Doldur(i)));
        }

        /// <summary>Ara bir noktayı komşu parçalar boyunca verilen mesafeye taşır (yay parçalarına bağlı noktalar taşınamaz).</summary>
        private string MesafeyeTasi(int i, double mesafe)
        {
            // Distances before the move. Index i is never the first or last row because those
            // cells are read-only.
            double[] mesafeler = _nesne.Mesafeler();
            // The new distance must lie strictly between the neighbours' distances, with a 1e-6
            // margin.
            if (mesafe <= mesafeler[i - 1] + 1e-6 || mesafe >= mesafeler[i + 1] - 1e-6)
                return "Mesafe, önceki (" + Sayi(mesafeler[i - 1]) + ") ve sonraki (" + Sayi(mesafeler[i + 1]) + ") noktanın mesafeleri arasında olmalı.";
            CokluDogruKosesi onceki = _nesne.Koseler[i - 1], k = _nesne.Koseler[i], sonraki = _nesne.Koseler[i + 1];
            // A non-zero Bulge on the previous or the current vertex rejects the move.
            if (System.Math.Abs(onceki.Bulge) > 1e-9 || System.Math.Abs(k.Bulge) > 1e-9)
                return "Yay parçasına bağlı köşenin mesafesi değiştirilemez.";
            double ax, ay, bx, by, oran;
            // A distance at or below the current one slides the vertex along the incoming segment,
            // otherwise along the outgoing one. E.g. distances 10, 20, 40 and a new value of 15
            // give oran (15−10)/(20−10) = 0.5, the midpoint between the previous and the current
            // vertex. Z is left unchanged.
            if (mesafe <= mesafeler[i])
            {
                ax = onceki.X; ay = onceki.Y; bx = k.X; by = k.Y;
                oran = (mesafe - mesafeler[i - 1]) / (mesafeler[i] - mesafeler[i - 1]);
            }
            else
            {
                ax = k.X; ay = k.Y; bx = sonraki.X; by = sonraki.Y;
                oran = (mesafe - mesafeler[i]) / (mesafeler[i + 1] - mesafeler[i]);
            }
            k.X = ax + (bx - ax) * oran;
            k.Y = ay + (by - ay) * oran;
            return null;
        }

        private void SeciliNoktalariSil()
        {
            // Uses full-row selection, falling back to the current cell's row when no row is
            // selected.
            List<int> secilenler = _tablo.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).ToList();
            if (secilenler.Count == 0 && _tablo.CurrentCell != null) secilenler.Add(_tablo.CurrentCell.RowIndex);
            if (secilenler.Count == 0) return;
            // At least two vertices must remain after the deletion.
            if (_nesne.Koseler.Count - secilenler.Count < 2)
            {
                MessageBox.Show(this, "Feature line'da en az iki nokta kalmalı.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Removes the highest indexes first so earlier removals do not shift the indexes still
            // to be removed.
            foreach (int i in secilenler.OrderByDescending(i => i)) _nesne.Koseler.RemoveAt(i);
            Bildir();
            // Reselects at the lowest removed position. Doldur clamps it if that row no longer
            // exists.
            Doldur(secilenler.Min());
        }

        private void TersCevir()
        {
            // Reverses the line in place, then notifies and refills starting at row 0.
            CokluDogruyuTersCevir(_nesne);
            Bildir();
            Doldur(0);
        }

        #endregion
    }
}
