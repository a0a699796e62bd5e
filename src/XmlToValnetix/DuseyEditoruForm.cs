/*
 * Hosts a table-and-canvas editor for one route's vertical profile points (DuseyNokta). The
 * constructor builds two separate lists from the route with Kopyala: one keeps the opening state
 * and the other is the working list. It also subscribes to the drawing panel's events. Each table
 * edit, toolbar action or on-screen click changes _noktalar and records an undo snapshot, then
 * runs Doldur or DegerlerDegisti; these normalise the curve fields, rewrite the grid and call
 * DurumuGuncelle, which writes a Km-sorted set back into the route and repaints. On-screen
 * commands start in KomutuBaslat, are routed by _komut in Panel_NoktaTiklandi, are previewed in
 * Panel_UstCizim and end in KomutuBitir. On close the handlers are removed and the route gets
 * either the opening state (Vazgeç) or the current points in Km order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// Düşey editörü penceresi
    [DesignerCategory("Code")]
    public class DuseyEditoruForm : OlcekliForm
    {
        /// <summary>
        /// Drawing panel that supplies the screen transform and the object list; its events are
        /// subscribed in the constructor and removed in DuseyEditoruForm_FormClosed.
        /// </summary>
        private readonly CizimPaneli _panel;
        private readonly GuzergahNesnesi _guzergah;
        /// <summary>
        /// Cached profile view, left non-readonly because Gorunum() re-resolves it when it is null
        /// or gone from the panel, and GorunumSec or GorunumuAyarla can replace it.
        /// </summary>
        private BoykesitGorunumNesnesi _gorunum;

        /// Düşey geometrisinin pencere açılırkenki hali (Vazgeç ile geri yüklenir)
        private readonly List<DuseyNokta> _acilisHali;
        /// Düzenlenen düşey noktaları
        private readonly List<DuseyNokta> _noktalar;
        /// <summary>
        /// Undo stack of whole-list snapshots, newest last; GeriAlKaydet caps it at 100 entries by
        /// dropping the oldest.
        /// </summary>
        private readonly List<List<DuseyNokta>> _geriAlListesi = new List<List<DuseyNokta>>();
        /// <summary>
        /// Set while the grid is written from code, so Tablo_CellValueChanged ignores those writes
        /// instead of treating them as user edits.
        /// </summary>
        private bool _dolduruluyor;
        /// <summary>
        /// Set only by the Vazgeç button; DuseyEditoruForm_FormClosed reads it to choose between
        /// the opening state and the edited points.
        /// </summary>
        private bool _vazgecildi;

        /// <summary>
        /// The summary and command labels share one spot in the bottom panel; KomutuBaslat and
        /// KomutuBitir switch which of the two is visible.
        /// </summary>
        private readonly Label _ozetLabel = new Label { AutoSize = true, Location = new Point(8, 5) };
        private readonly Label _komutLabel = new Label { AutoSize = true, Location = new Point(8, 5), ForeColor = Color.Firebrick, Visible = false };
        private readonly DataGridView _tablo = new DataGridView
        {
            Dock = DockStyle.Fill,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false,
            RowHeadersWidth = 28,
            SelectionMode = DataGridViewSelectionMode.RowHeaderSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
        };

        /// <summary>
        /// Column indexes in the order the columns are added in the constructor; SatiriYaz and
        /// Tablo_CellValueChanged address cells through them.
        /// </summary>
        private const int SiraKolon = 0, KmKolon = 1, KotKolon = 2, TipKolon = 3,
            BoyKolon = 4, YaricapKolon = 5, GirisKolon = 6, CikisKolon = 7;

        private ToolStripButton _geriAlDugmesi;

        /// <summary>
        /// Current on-screen mode; with Yok, Panel_NoktaTiklandi ignores panel clicks.
        /// </summary>
        private enum EkranKomutu { Yok, PviCiz, PviEkle, PviTasi, PviSil, KurpYerlestir, GorunumSec }
        private EkranKomutu _komut = EkranKomutu.Yok;
        /// <summary>
        /// Point picked for a move in PviTasi mode, held by reference into _noktalar; it is cleared
        /// whenever the list is replaced or the move completes.
        /// </summary>
        private DuseyNokta _tasinan;

        /// PVI'nin kaydırıldığı doğrultu
        private enum Surdurme { Yok, Geri, Ileri }
        /// <summary>
        /// Which arrow, if any, was chosen to slide _tasinan along a neighbouring segment.
        /// </summary>
        private Surdurme _surdurme = Surdurme.Yok;
        /// <summary>
        /// _surdurmeBasi is the screen position where an arrow was pressed, and _surdurmeBasili
        /// marks that press as still pending, so Panel_MouseUp can tell whether a drag happened.
        /// </summary>
        private Point _surdurmeBasi;
        private bool _surdurmeBasili;

        public GuzergahNesnesi Guzergah
        {
            get { return _guzergah; }
        }

        /// <summary>
        /// Builds the whole window in code. The panel handlers subscribed here stay attached until
        /// the form closes, and the final Doldur(0) fills the grid and at once writes the points
        /// back into the route.
        /// </summary>
        public DuseyEditoruForm(CizimPaneli panel, GuzergahNesnesi guzergah, BoykesitGorunumNesnesi gorunum)
        {
            _panel = panel;
            _guzergah = guzergah;
            _gorunum = gorunum;
            // Two separate lists come from Kopyala: _acilisHali is never edited and is written
            // back on Vazgeç, while _noktalar is the list every edit changes.
            _acilisHali = guzergah.Dusey.Select(n => n.Kopyala()).ToList();
            _noktalar = guzergah.Dusey.Select(n => n.Kopyala()).ToList();

            Text = "Düşey Editörü - " + guzergah.Ad;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(900, 360);
            MinimumSize = new Size(700, 260);
            MinimizeBox = false;
            ShowInTaskbar = false;

            // Menü
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem pviMenu = new ToolStripMenuItem("PVI");
            pviMenu.DropDownItems.Add("PVI Çiz - Kurpsuz: noktaları sırayla tıkla (ekrandan)", null,
                (s, e) => PviCizBaslat(false));
            pviMenu.DropDownItems.Add("PVI Çiz - Kurplu: noktaları sırayla tıkla, kurp ayarlarıyla (ekrandan)", null,
                (s, e) => PviCizBaslat(true));
            pviMenu.DropDownItems.Add("Düşey Kurp Ayarları...", null, (s, e) => KurpAyarlariniAc());
            pviMenu.DropDownItems.Add(new ToolStripSeparator());
            pviMenu.DropDownItems.Add("Tıklanan Yere PVI Ekle (ekrandan)", null,
                (s, e) => KomutuBaslat(EkranKomutu.PviEkle));
            pviMenu.DropDownItems.Add("PVI Taşı (ekrandan)", null,
                (s, e) => KomutuBaslat(EkranKomutu.PviTasi));
            pviMenu.DropDownItems.Add("PVI Sil (ekrandan)", null,
                (s, e) => KomutuBaslat(EkranKomutu.PviSil));
            ToolStripMenuItem kurpMenu = new ToolStripMenuItem("Düşey Kurp");
            kurpMenu.DropDownItems.Add("PVI'ye Düşey Kurp Yerleştir / Değiştir (ekrandan)", null,
                (s, e) => KomutuBaslat(EkranKomutu.KurpYerlestir));
            ToolStripMenuItem gorunumMenu = new ToolStripMenuItem("Profil Görünümü");
            gorunumMenu.DropDownItems.Add("Profil Görünümü Seç (ekrandan)", null,
                (s, e) => KomutuBaslat(EkranKomutu.GorunumSec));
            gorunumMenu.DropDownItems.Add("Profil Görünümüne Yakınlaştır", null,
                (s, e) => GorunumeYakinlastir());
            menu.Items.AddRange(new ToolStripItem[] { pviMenu, kurpMenu, gorunumMenu });

            // Sağ alttan sola: Kapat, Vazgeç; sonra Geri Al, Sırala, Çıkar, Ekle
            ToolStrip arac = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Bottom };
            Buton(arac, "Ekle", "Seçili someden sonra yeni some ekler", (s, e) => Ekle());
            Buton(arac, "Çıkar", "Seçili someleri siler", (s, e) => Cikar());
            Buton(arac, "Sırala", "Someleri kilometreye göre sıralar", (s, e) => Sirala());
            arac.Items.Add(new ToolStripSeparator());
            _geriAlDugmesi = Buton(arac, "Geri Al", "Son değişikliği geri alır", (s, e) => GeriAl());
            ToolStripButton kapat = new ToolStripButton("Kapat")
            {
                DisplayStyle = ToolStripItemDisplayStyle.Text,
                Alignment = ToolStripItemAlignment.Right,
                ToolTipText = "Değişiklikleri koruyarak kapatır"
            };
            ToolStripButton vazgec = new ToolStripButton("Vazgeç")
            {
                DisplayStyle = ToolStripItemDisplayStyle.Text,
                Alignment = ToolStripItemAlignment.Right,
                ToolTipText = "Düşey geometriyi pencere açıldığındaki haline döndürür"
            };
            kapat.Click += (s, e) => Close();
            // Vazgeç only records the choice; the restore itself happens in
            // DuseyEditoruForm_FormClosed.
            vazgec.Click += (s, e) => { _vazgecildi = true; Close(); };
            arac.Items.Add(kapat);
            arac.Items.Add(vazgec);

            Panel alt = new Panel { Dock = DockStyle.Bottom, Height = 24 };
            alt.Controls.Add(_ozetLabel);
            alt.Controls.Add(_komutLabel);

            // Tablo
            _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Sıra", ReadOnly = true, FillWeight = 6f });
            _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Kilometre", FillWeight = 14f });
            _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Kot", FillWeight = 12f });
            DataGridViewComboBoxColumn tipSutunu = new DataGridViewComboBoxColumn
            {
                HeaderText = "Düşey Kurp",
                FillWeight = 12f,
                DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton
            };
            // The combo column offers the TipAdlari strings, so its cell values are those strings,
            // and they are mapped back to the enum by index.
            tipSutunu.Items.AddRange(TipAdlari);
            _tablo.Columns.Add(tipSutunu);
            _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Kurp Boyu (L)", FillWeight = 13f });
            _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Yarıçap (R)", FillWeight = 13f });
            _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Giriş Eğimi (%)", FillWeight = 13f });
            _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Çıkış Eğimi (%)", FillWeight = 13f });
            // Column sorting is disabled because row indexes are used directly as _noktalar
            // indexes; a sorted view would point rows at the wrong points.
            foreach (DataGridViewColumn sutun in _tablo.Columns)
            {
                sutun.SortMode = DataGridViewColumnSortMode.NotSortable;
                if (sutun.ReadOnly)
                    sutun.DefaultCellStyle.BackColor = Color.FromArgb(244, 244, 244);
                if (!(sutun is DataGridViewComboBoxColumn))
                    sutun.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            }
            // Commits a combo box selection right away, so CellValueChanged fires as soon as a
            // curve type is picked rather than when the cell loses focus.
            _tablo.CurrentCellDirtyStateChanged += (s, e) =>
            {
                if (_tablo.IsCurrentCellDirty && _tablo.CurrentCell is DataGridViewComboBoxCell)
                    _tablo.CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            _tablo.CellValueChanged += Tablo_CellValueChanged;
            // Grid data errors are swallowed instead of thrown; invalid text is handled by the
            // parsing in Tablo_CellValueChanged.
            _tablo.DataError += (s, e) => e.ThrowException = false;
            _tablo.CurrentCellChanged += (s, e) => _panel.Invalidate();   // seçili some vurgulanır

            Controls.Add(_tablo);
            Controls.Add(alt);
            Controls.Add(arac);
            Controls.Add(menu);
            MainMenuStrip = menu;

            // These handlers drive the on-screen commands and the overlay, and each one is removed
            // again in DuseyEditoruForm_FormClosed.
            _panel.NoktaTiklandi += Panel_NoktaTiklandi;
            _panel.NoktaAlmaBitti += Panel_NoktaAlmaBitti;
            _panel.UstCizim += Panel_UstCizim;
            _panel.MouseMove += Panel_MouseMove;
            _panel.MouseUp += Panel_MouseUp;
            FormClosed += DuseyEditoruForm_FormClosed;

            Doldur(0);
        }

        /// <summary>
        /// Formats with the invariant culture, so the decimal separator is a dot whatever the
        /// system settings; the default format gives three decimals.
        /// </summary>
        private static string Sayi(double deger, string bicim = "0.000")
        {
            return deger.ToString(bicim, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the cached view if it is still on the panel, otherwise the first
        /// BoykesitGorunumNesnesi bound to this route, or null when there is none; every caller
        /// checks for null.
        /// </summary>
        private BoykesitGorunumNesnesi Gorunum()
        {
            if (_gorunum == null || !_panel.Nesneler.Contains(_gorunum))
            {
                _gorunum = _panel.Nesneler.OfType<BoykesitGorunumNesnesi>()
                    .FirstOrDefault(g => g.Guzergah == _guzergah);
            }
            return _gorunum;
        }

        /// Çizimdeki profil görünümü hazırlanınca pencere açıkken de çalışabilsin diye
        public void GorunumuAyarla(BoykesitGorunumNesnesi gorunum)
        {
            // A view belonging to another route is ignored, and the cache stays as it was.
            if (gorunum != null && gorunum.Guzergah == _guzergah)
            {
                _gorunum = gorunum;
                _panel.Invalidate();
            }
        }

        private void GorunumeYakinlastir()
        {
            BoykesitGorunumNesnesi gorunum = Gorunum();
            if (gorunum == null)
            {
                GorunumYokUyarisi();
                return;
            }
            // Passes the view as the only object to zoom to, with 20 as the second argument of
            // Yakinlastir.
            _panel.Yakinlastir(new CizimNesnesi[] { gorunum }, 20d);
        }

        private void GorunumYokUyarisi()
        {
            MessageBox.Show("Çizimde \"" + _guzergah.Ad + "\" güzergahının profil görünümü yok. Önce Yol menüsünden " +
                "\"Profil Görünümü Çiz\" ile bir profil görünümü çizin.", "Düşey Editörü",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// Her some kendi kurp ayarını taşır; daire kurbun boyu yarıçaptan dolaylı türetilir (L = R·|Δeğim|)
        private void KurplariDuzelt()
        {
            // Runs before each grid rewrite so the stored lengths match the radii and the end
            // points stay without curves; Parabol points keep their length. For example, a Daire
            // point with R = 5000 and an absolute EgimFarki of 0.03 gets L = 5000 · 0.03 = 150; a
            // Daire point with no radius keeps its length.
            for (int i = 0; i < _noktalar.Count; i++)
            {
                DuseyNokta nokta = _noktalar[i];
                // The first and last points in list order never carry a curve, whatever was set on
                // them.
                if (i == 0 || i == _noktalar.Count - 1)
                {
                    nokta.Tip = DuseyKurpTipi.Yok;
                    nokta.Uzunluk = 0;
                    nokta.Yaricap = 0;
                }
                else if (nokta.Tip == DuseyKurpTipi.Daire && nokta.Yaricap > 0)
                    nokta.Uzunluk = nokta.Yaricap * Math.Abs(DuseyGeometri.EgimFarki(_noktalar, i));
                else if (nokta.Tip == DuseyKurpTipi.Yok)
                {
                    nokta.Uzunluk = 0;
                    nokta.Yaricap = 0;
                }
            }
        }

        // -------------------------------------------------------- tablo dolum ----
        private void Doldur(int secilecekSatir)
        {
            // Full rebuild: curves are normalised first so the rows show derived lengths, then
            // every row is recreated. It is used after inserts, removals, reordering or undo, when
            // the row count or order may have changed.
            KurplariDuzelt();
            // Adding rows and writing cells below would otherwise raise CellValueChanged and be
            // taken as user edits.
            _dolduruluyor = true;
            _tablo.Rows.Clear();
            for (int i = 0; i < _noktalar.Count; i++)
            {
                _tablo.Rows.Add();
                SatiriYaz(i);
            }
            if (_tablo.Rows.Count > 0)
            {
                _tablo.ClearSelection();
                // The requested row is clamped into range and its Km cell becomes current; e.g.
                // asking for row 5 with 3 rows selects row 2, and −1 selects row 0.
                _tablo.CurrentCell = _tablo.Rows[Math.Max(0, Math.Min(secilecekSatir, _tablo.Rows.Count - 1))].Cells[KmKolon];
            }
            _dolduruluyor = false;
            // DurumuGuncelle also writes the points back into the route, so every rebuild shows on
            // the drawing at once.
            DurumuGuncelle();
        }

        private void SatiriYaz(int i)
        {
            DuseyNokta nokta = _noktalar[i];
            DataGridViewRow satir = _tablo.Rows[i];
            bool uclardan = i == 0 || i == _noktalar.Count - 1;   // başlangıç/bitiş: kurpsuz düğüm
            bool kurbu = !uclardan && nokta.Tip != DuseyKurpTipi.Yok;
            satir.Cells[SiraKolon].Value = (i + 1).ToString();
            satir.Cells[KmKolon].Value = Sayi(nokta.Km);
            satir.Cells[KotKolon].Value = Sayi(nokta.Kot);
            // TipAdlari is indexed by the enum's integer value here and turned back into the enum
            // by index in Tablo_CellValueChanged, so its order must match DuseyKurpTipi.
            satir.Cells[TipKolon].Value = TipAdlari[(int)nokta.Tip];
            satir.Cells[BoyKolon].Value = kurbu ? Sayi(nokta.Uzunluk) : "";
            satir.Cells[YaricapKolon].Value = kurbu && nokta.Tip == DuseyKurpTipi.Daire ? Sayi(nokta.Yaricap) : "";
            // Incoming and outgoing grades come from DuseyGeometri.Egim for the segments before
            // and after this row, in percent with four decimals; the first row has no incoming
            // value and the last has no outgoing one.
            satir.Cells[GirisKolon].Value = i > 0 ? Sayi(DuseyGeometri.Egim(_noktalar, i - 1) * 100d, "0.0000") : "";
            satir.Cells[CikisKolon].Value = i < _noktalar.Count - 1 ? Sayi(DuseyGeometri.Egim(_noktalar, i) * 100d, "0.0000") : "";
            satir.Cells[TipKolon].ReadOnly = uclardan;                       // başlangıç/bitiş hep kurpsuz
            satir.Cells[BoyKolon].ReadOnly = !kurbu;                         // kurpsuzken gri
            satir.Cells[YaricapKolon].ReadOnly = !kurbu || nokta.Tip != DuseyKurpTipi.Daire;  // parabolde dolaylı
            satir.Cells[GirisKolon].ReadOnly = i == 0;                       // ilk somede giriş eğimi yok
            satir.Cells[CikisKolon].ReadOnly = i == _noktalar.Count - 1;
            satir.Cells[GirisKolon].Style.BackColor = i == 0 ? Color.FromArgb(244, 244, 244) : Color.Empty;
            satir.Cells[CikisKolon].Style.BackColor = i == _noktalar.Count - 1 ? Color.FromArgb(244, 244, 244) : Color.Empty;
        }

        // ------------------------------------------------- güncelleme yardımcıları ----
        /// Bir değer değişince satırlar ve özet tazelenir
        private void DegerlerDegisti()
        {
            // Lighter refresh for value edits that keep the row count and order. Rows are
            // rewritten in place, because a change to one point alters the grades shown in its
            // neighbours.
            KurplariDuzelt();
            _dolduruluyor = true;
            for (int i = 0; i < _noktalar.Count && i < _tablo.Rows.Count; i++)
                SatiriYaz(i);
            _dolduruluyor = false;
            DurumuGuncelle();
        }

        private void DurumuGuncelle()
        {
            // While a command hint is showing, the summary text is left alone; KomutuBitir
            // refreshes it when the command ends.
            if (!_komutLabel.Visible)
                _ozetLabel.Text = OzetMetni();
            _geriAlDugmesi.Enabled = _geriAlListesi.Count > 0;
            // Every refresh rewrites the route with the points in Km order, so the drawing follows
            // edits at once while _noktalar keeps the table's row order.
            _guzergah.Dusey.Clear();
            _guzergah.Dusey.AddRange(_noktalar.OrderBy(n => n.Km).Select(n => n.Kopyala()));
            _panel.Invalidate();
        }

        private string OzetMetni()
        {
            if (_noktalar.Count == 0)
                return "Düşey geometri yok. PVI menüsünden \"PVI Çiz\" ile profil görünümü üzerine ya da " +
                       "\"Ekle\" ile tabloya some ekleyin.";
            // Summary of the point count and the Km and Kot ranges; e.g. points at Km 0, 150 and
            // 300 show as Km 0.000 - 300.000.
            return _noktalar.Count + " some   |   Km " + Sayi(_noktalar.Min(n => n.Km)) + " - " + Sayi(_noktalar.Max(n => n.Km)) +
                   "   |   Kot " + Sayi(_noktalar.Min(n => n.Kot)) + " - " + Sayi(_noktalar.Max(n => n.Kot));
        }

        // ------------------------------------------------ geri al / tablo: kurallar ----
        private void GeriAlKaydet()
        {
            // Snapshots the whole list; callers take it before changing anything so GeriAl can
            // restore that state.
            _geriAlListesi.Add(_noktalar.Select(n => n.Kopyala()).ToList());
            // Keeps at most 100 states; the 101st push drops the oldest.
            if (_geriAlListesi.Count > 100) _geriAlListesi.RemoveAt(0);
        }

        private void GeriAl()
        {
            if (_geriAlListesi.Count == 0) return;
            // Discards a half-typed cell so it is not committed onto the restored list.
            _tablo.CancelEdit();
            int secilecek = _tablo.CurrentCell != null ? _tablo.CurrentCell.RowIndex : 0;
            // The restored snapshot holds different objects, so a reference kept in _tasinan would
            // no longer be found in _noktalar.
            _tasinan = null;
            _noktalar.Clear();
            // The newest snapshot list itself becomes the new contents and is popped off the
            // stack.
            _noktalar.AddRange(_geriAlListesi[_geriAlListesi.Count - 1]);
            _geriAlListesi.RemoveAt(_geriAlListesi.Count - 1);
            Doldur(secilecek);
        }

        private void Tablo_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Code-made writes and out-of-range rows are ignored; e.RowIndex is then used as the
            // list index, which relies on rows matching list order.
            if (_dolduruluyor || e.RowIndex < 0 || e.RowIndex >= _noktalar.Count) return;
            DuseyNokta nokta = _noktalar[e.RowIndex];
            // Combo cells hold the name string and text cells the typed text; a null value becomes
            // an empty string.
            string metin = Convert.ToString(_tablo.Rows[e.RowIndex].Cells[e.ColumnIndex].Value) ?? "";
            // State before this edit. It goes on the undo stack only if the edit is accepted, so
            // rejected input leaves no undo entry.
            List<DuseyNokta> once = _noktalar.Select(n => n.Kopyala()).ToList();
            string hata = null;
            switch (e.ColumnIndex)
            {
                case KmKolon:
                    double km;
                    if (NcnDosyasi.SayiOku(metin, out km)) nokta.Km = km;
                    else hata = "Kilometre geçerli bir sayı olmalıdır.";
                    break;
                case KotKolon:
                    double kot;
                    if (NcnDosyasi.SayiOku(metin, out kot)) nokta.Kot = kot;
                    else hata = "Kot geçerli bir sayı olmalıdır.";
                    break;
                case TipKolon:
                    // An unknown name gives IndexOf −1, which Math.Max turns into 0, i.e. Yok.
                    DuseyKurpTipi tip = (DuseyKurpTipi)Math.Max(0, Array.IndexOf(TipAdlari, metin));
                    // Picking the same type again is not a change and adds no undo entry.
                    if (tip == nokta.Tip) return;
                    nokta.Tip = tip;
                    // Switching to Parabol with no length yet starts at L = 100.
                    if (tip == DuseyKurpTipi.Parabol && nokta.Uzunluk <= 0) nokta.Uzunluk = 100;
                    if (tip == DuseyKurpTipi.Daire && nokta.Yaricap <= 0)
                    {
                        double sonraki = Math.Abs(DuseyGeometri.EgimFarki(_noktalar, e.RowIndex));
                        // Switching to Daire without a radius derives R from the current length;
                        // e.g. L = 120 and an absolute EgimFarki of 0.03 give R = 4000. With no
                        // length or a near-zero grade difference, R starts at 5000.
                        nokta.Yaricap = nokta.Uzunluk > 0 && sonraki > 1e-9 ? nokta.Uzunluk / sonraki : 5000;
                    }
                    break;
                case BoyKolon:
                    double boy;
                    // For Daire a typed length is turned into a radius, because KurplariDuzelt
                    // recomputes L from R; with a near-zero grade difference the radius is left
                    // unchanged.
                    if (NcnDosyasi.SayiOku(metin, out boy) && boy > 0)
                    {
                        nokta.Uzunluk = boy;
                        double sonraki = Math.Abs(DuseyGeometri.EgimFarki(_noktalar, e.RowIndex));
                        if (nokta.Tip == DuseyKurpTipi.Daire && sonraki > 1e-9) nokta.Yaricap = boy / sonraki;
                    }
                    else hata = "Kurp boyu sıfırdan büyük bir sayı olmalıdır.";
                    break;
                case YaricapKolon:
                    double yaricap;
                    if (NcnDosyasi.SayiOku(metin, out yaricap) && yaricap > 0) nokta.Yaricap = yaricap;
                    else hata = "Yarıçap sıfırdan büyük bir sayı olmalıdır.";
                    break;
                case GirisKolon:
                    // Row 0 has no incoming segment; its read-only cell is guarded here as well.
                    if (e.RowIndex == 0) return;
                    double giris;
                    if (NcnDosyasi.SayiOku(metin, out giris))
                    {
                        DuseyNokta onceki = _noktalar[e.RowIndex - 1];
                        // A typed incoming grade moves the previous point's elevation while this
                        // point stays fixed; e.g. this point at Km 200, Kot 50, the previous at Km
                        // 100 and 2 % give a previous Kot of 50 − 0.02 · 100 = 48.
                        onceki.Kot = nokta.Kot - ((giris / 100.0) * (nokta.Km - onceki.Km));     // değer % olduğu için /100
                    }
                    else hata = "Eğim yüzde olarak geçerli bir sayı olmalıdır (ör. 1.25 ya da -0.3).";
                    break;
                case CikisKolon:
                    if (e.RowIndex == _noktalar.Count - 1) return;
                    double cikis;
                    if (NcnDosyasi.SayiOku(metin, out cikis))
                    {
                        DuseyNokta sonraki = _noktalar[e.RowIndex + 1];
                        // A typed outgoing grade moves the next point's elevation instead; e.g.
                        // Kot 50 at Km 200, the next point at Km 260 and −1.5 % give 50 − 0.015 ·
                        // 60 = 49.1.
                        sonraki.Kot = nokta.Kot + (cikis / 100d) * (sonraki.Km - nokta.Km);
                    }
                    else hata = "Eğim yüzde olarak geçerli bir sayı olmalıdır (ör. 1.25 ya da -0.3).";
                    break;
                default:
                    return;
            }
            // On invalid input the points are unchanged; the deferred DegerlerDegisti rewrites the
            // row so the cell shows the last accepted value again.
            if (hata != null)
            {
                MessageBox.Show(hata, "Düşey Editörü", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                BeginInvoke((Action)DegerlerDegisti);
                return;
            }
            _geriAlListesi.Add(once);
            // The refresh is posted with BeginInvoke, so the rows are rewritten only after this
            // CellValueChanged handler has returned.
            BeginInvoke((Action)DegerlerDegisti);
        }

        private List<int> SeciliSatirlar()
        {
            List<int> liste = _tablo.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).ToList();
            // Without full-row selection, the current cell's row counts as selected; the list is
            // sorted ascending for Ekle and Cikar.
            if (liste.Count == 0 && _tablo.CurrentCell != null) liste.Add(_tablo.CurrentCell.RowIndex);
            liste.Sort();
            return liste;
        }

        private void Ekle()
        {
            // EndEdit commits any open cell edit first, so its value is applied before the undo
            // snapshot is taken.
            _tablo.EndEdit();
            GeriAlKaydet();
            List<int> secili = SeciliSatirlar();
            // The new point goes after the last selected row, or after the last point when nothing
            // is selected; on an empty list son is −1.
            int son = secili.Count > 0 ? secili[secili.Count - 1] : _noktalar.Count - 1;
            DuseyNokta yeni = new DuseyNokta();
            // An empty profile starts at the route's start Km, with Kot left as a new DuseyNokta
            // has it.
            if (_noktalar.Count == 0)
                yeni.Km = _guzergah.BaslangicKm;
            else if (son >= 0 && son + 1 < _noktalar.Count)
            {
                // Between two rows it takes the midpoint of both; e.g. Km 0/Kot 10 and Km 200/Kot
                // 14 give Km 100, Kot 12.
                yeni.Km = (_noktalar[son].Km + _noktalar[son + 1].Km) / 2d;
                yeni.Kot = (_noktalar[son].Kot + _noktalar[son + 1].Kot) / 2d;
            }
            else
            {
                DuseyNokta egimsiz = _noktalar[_noktalar.Count - 1];
                // At the end it uses the route's end Km when that lies beyond the last point,
                // otherwise last Km + 100. It keeps the last elevation, so the new segment is
                // flat.
                yeni.Km = _guzergah.BitisKm > egimsiz.Km + 1e-6 ? _guzergah.BitisKm : egimsiz.Km + 100;
                yeni.Kot = egimsiz.Kot;
            }
            // Math.Max keeps the index valid when son is −1, so the first point goes to index 0.
            _noktalar.Insert(Math.Max(0, son + 1), yeni);
            Doldur(son + 1);
        }

        private void Cikar()
        {
            _tablo.EndEdit();
            List<int> secili = SeciliSatirlar();
            if (secili.Count == 0) return;
            GeriAlKaydet();
            // Removing from the highest index downward keeps the remaining selected indexes valid.
            for (int i = secili.Count - 1; i >= 0; i--) _noktalar.RemoveAt(secili[i]);
            Doldur(secili[0]);
        }

        private void Sirala()
        {
            _tablo.EndEdit();
            GeriAlKaydet();
            // Reorders the list, and so the rows, by Km; OrderBy keeps equal Km values in their
            // current order.
            List<DuseyNokta> sirali = _noktalar.OrderBy(n => n.Km).ToList();
            _noktalar.Clear();
            _noktalar.AddRange(sirali);
            Doldur(0);
        }

        // --------------------------------------------------------- PVI çiz modu ----
        private bool _kurpluCiz;

        /// Kurpsuz PVI çizimini başlatır
        public void CizimeBasla()
        {
            // Public entry point that starts the drawing mode without curves.
            PviCizBaslat(false);
        }

        /// "PVI Çiz" Kurpsuz/Kurplu seçeneklerinden biriyle başlar
        private void PviCizBaslat(bool kurplu)
        {
            // The flag is read when clicks append points and when the hint text is built.
            _kurpluCiz = kurplu;
            KomutuBaslat(EkranKomutu.PviCiz);
        }

        /// Editörden varsayılan düşey kurp ayarları ayarlanabilsin diye
        private void KurpAyarlariniAc()
        {
            // Edits the shared DuseyKurpAyarlari.Gecerli, which is replaced only when the dialog
            // returns OK.
            using (DuseyKurpAyarlariForm formu = new DuseyKurpAyarlariForm(DuseyKurpAyarlari.Gecerli))
            {
                if (formu.ShowDialog(this) == DialogResult.OK)
                    DuseyKurpAyarlari.Gecerli = formu.Ayarlar;
            }
            // During drawing the hint is rebuilt, because it shows the current curve settings.
            if (_komut == EkranKomutu.PviCiz) _komutLabel.Text = KomutIpucu();
        }

        private static string KurpAyariMetni()
        {
            DuseyKurpAyarlari a = DuseyKurpAyarlari.Gecerli;
            // For each of the Tepe and Cukur measures it shows either L or K for Parabol, and
            // either L or R for Daire, depending on that measure's flag.
            string Olcu(DuseyKurpAyarlari.KurpOlcusu o)
            {
                if (a.Tip == DuseyKurpTipi.Parabol)
                    return o.ParabolBoyla ? "L=" + Sayi(o.ParabolBoyu, "0.###") : "K=" + Sayi(o.KDegeri, "0.###");
                return o.DaireBoyla ? "L=" + Sayi(o.DaireBoyu, "0.###") : "R=" + Sayi(o.Yaricap, "0.###");
            }
            return (a.Tip == DuseyKurpTipi.Parabol ? "Parabol" : "Daire") +
                   " (tepe " + Olcu(a.Tepe) + ", çukur " + Olcu(a.Cukur) + ")";
        }

        private void KomutuBaslat(EkranKomutu komut)
        {
            // Commits any open cell edit before the panel takes the focus.
            _tablo.EndEdit();
            // Every command except view selection needs a profile view to map clicks to Km and
            // Kot.
            if (komut != EkranKomutu.GorunumSec && Gorunum() == null)
            {
                GorunumYokUyarisi();
                return;
            }
            // Move, delete and curve placement act on existing points, so they refuse an empty
            // profile; drawing and inserting may start from nothing.
            if ((komut == EkranKomutu.PviTasi || komut == EkranKomutu.PviSil || komut == EkranKomutu.KurpYerlestir) &&
                _noktalar.Count == 0)
            {
                MessageBox.Show("Düşey geometri boş. Önce \"PVI Çiz\" ile some noktalarını çizin.", "Düşey Editörü",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            _komut = komut;
            _tasinan = null;
            _komutLabel.Text = KomutIpucu();
            _komutLabel.Visible = true;
            _ozetLabel.Visible = false;
            // Puts the panel into point-taking with the PviTiklatir result for this command, then
            // focuses and repaints it so the overlay appears.
            _panel.NoktaAlmayaBasla(PviTiklatir());
            _panel.Focus();
            _panel.Invalidate();
        }

        /// Tıklamanın mevcut bir someyi seçip seçmediği (taşımada yalnız ilk tıklama)
        private bool PviTiklatir()
        {
            // True when the next click should pick an existing point through PviBul; for PviTasi
            // only until a point has been picked.
            return _komut == EkranKomutu.PviSil || _komut == EkranKomutu.KurpYerlestir || _komut == EkranKomutu.GorunumSec ||
                   (_komut == EkranKomutu.PviTasi && _tasinan == null);
        }

        private string KomutIpucu()
        {
            const string kisayol = "Bitirmek için sağ tık ya da Esc.";
            switch (_komut)
            {
                case EkranKomutu.PviCiz:
                    // The drawing hint differs between an empty profile, where the first click
                    // sets the start point, and a non-empty one, where clicks append.
                    return (_kurpluCiz ? "[Kurplu: " + KurpAyariMetni() + "] " : "[Kurpsuz] ") +
                        (_noktalar.Count == 0
                            ? "Profil görünümünde ilk some noktasını (başlangıç), sonra sırayla diğer someleri tıklayın."
                            : "Profilin sonuna eklenecek some noktalarını sırayla tıklayın.") + " " + kisayol;
                case EkranKomutu.PviEkle:
                    return "Yeni somenin yerini tıklayın (kilometresine göre araya eklenir). " + kisayol;
                case EkranKomutu.PviTasi:
                    if (_tasinan == null) return "Taşınacak some noktasını tıklayın. " + kisayol;
                    if (_surdurme == Surdurme.Geri) return "Some geri doğrultu boyunca kaydırılıyor (geri eğim sabit, ileri eğim değişir): yeni yeri tıklayın ya da fareyi bırakın. " + kisayol;
                    if (_surdurme == Surdurme.Ileri) return "Some ileri doğrultu boyunca kaydırılıyor (ileri eğim sabit, geri eğim değişir): yeni yeri tıklayın ya da fareyi bırakın. " + kisayol;
                    return "Somenin yeni yerini tıklayın ya da doğrultulardaki oka basıp sağa sola sürükleyin (o doğrultunun eğimi sabit kalır). " + kisayol;
                case EkranKomutu.PviSil:
                    return "Silinecek some noktasını tıklayın. " + kisayol;
                case EkranKomutu.KurpYerlestir:
                    return "Düşey kurp yerleştirilecek some noktasını tıklayın. " + kisayol;
                case EkranKomutu.GorunumSec:
                    return "\"" + _guzergah.Ad + "\" güzergahının profil görünümünü tıklayın. Vazgeçmek için Esc.";
                default:
                    return "";
            }
        }

        private void KomutuBitir()
        {
            // Returns at once when no command is active, so repeated calls from the panel event
            // and the paint handler do nothing more.
            if (_komut == EkranKomutu.Yok) return;
            _komut = EkranKomutu.Yok;
            _tasinan = null;
            _surdurme = Surdurme.Yok;
            _surdurmeBasili = false;
            _komutLabel.Visible = false;
            _ozetLabel.Text = OzetMetni();
            _ozetLabel.Visible = true;
            _panel.Invalidate();
        }

        public void KomutuIptalEt()
        {
            KomutuBitir();
        }

        private void Panel_NoktaAlmaBitti(object sender, EventArgs e)
        {
            KomutuBitir();
        }

        private void Panel_MouseMove(object sender, MouseEventArgs e)
        {
            // Repaints on every move while a command with a cursor preview is active, so the
            // overlay follows the mouse; view selection draws no preview.
            if (_komut != EkranKomutu.Yok && _komut != EkranKomutu.GorunumSec) _panel.Invalidate();
        }

        // ---------------------------------------------------- PVI öteleme oku ----
        /// PVI'nin iki yanındaki oklardan biri sürüklenip bırakılınca PVI, geri ya da ileri eğim sabit
        /// kalacak şekilde komşu doğrultu boyunca kaydırılır
        private void Panel_MouseUp(object sender, MouseEventArgs e)
        {
            // Only a left release after an arrow press counts; the flag is cleared first so one
            // press is handled once.
            if (e.Button != MouseButtons.Left || !_surdurmeBasili) return;
            _surdurmeBasili = false;
            int dx = e.X - _surdurmeBasi.X, dy = e.Y - _surdurmeBasi.Y;
            // The slide is applied only when the drag exceeds 4 px (16 is the squared distance);
            // e.g. dx = 3, dy = 3 gives 18 and applies. A plain click leaves slide mode waiting
            // for the next click.
            if (_surdurme != Surdurme.Yok && dx * dx + dy * dy > 16) SurdurmeyiUygula();
        }

        /// <summary>
        /// Maps Km/Kot through the profile view to world coordinates, then to panel pixels.
        /// </summary>
        private PointF EkranNoktasi(BoykesitGorunumNesnesi gorunum, double km, double kot)
        {
            double x, y;
            gorunum.DunyaNoktasi(km, kot, out x, out y);
            return _panel.Gorunum.DunyadanEkrana(x, y, _panel.Width, _panel.Height);
        }

        private void Komsular(out DuseyNokta onceki, out DuseyNokta sonraki)
        {
            // Neighbours are found by Km among the other points, whatever the list order; callers
            // must make sure _tasinan is not null.
            List<DuseyNokta> sirali = _noktalar.Where(n => n != _tasinan).OrderBy(n => n.Km).ToList();
            // A point at exactly the same Km as _tasinan counts as neither neighbour.
            onceki = sirali.LastOrDefault(n => n.Km < _tasinan.Km);
            sonraki = sirali.FirstOrDefault(n => n.Km > _tasinan.Km);
        }

        /// Oku çizmek ve tıklanan yeri seçmek için ekrandaki konum ve doğrultu
        private bool OkKonumu(BoykesitGorunumNesnesi gorunum, Surdurme taraf, out PointF merkez, out PointF yon)
        {
            // Outputs are cleared first so they are set even when no arrow can be drawn.
            merkez = yon = PointF.Empty;
            if (_tasinan == null) return false;
            DuseyNokta onceki, sonraki;
            Komsular(out onceki, out sonraki);
            DuseyNokta komsu = taraf == Surdurme.Geri ? onceki : sonraki;
            if (komsu == null) return false;
            PointF pvi = EkranNoktasi(gorunum, _tasinan.Km, _tasinan.Kot);
            PointF komsuEkran = EkranNoktasi(gorunum, komsu.Km, komsu.Kot);
            double dx = komsuEkran.X - pvi.X, dy = komsuEkran.Y - pvi.Y;
            double uzunluk = Math.Sqrt(dx * dx + dy * dy);
            // No arrow is drawn when the neighbour is less than 2 px away on screen.
            if (uzunluk < 2) return false;
            // The arrow sits 45 px from the PVI toward the neighbour, or halfway when the segment
            // is shorter; e.g. a 60 px segment puts it at 30 px.
            double ofset = Math.Min(45d, uzunluk / 2d);
            yon = new PointF((float)(dx / uzunluk), (float)(dy / uzunluk));
            merkez = new PointF((float)(pvi.X + dx / uzunluk * ofset), (float)(pvi.Y + dy / uzunluk * ofset));
            return true;
        }

        private Surdurme ImlectekiOk(BoykesitGorunumNesnesi gorunum, Point fare)
        {
            // Geri is tested first, so where both hit circles overlap the backward arrow wins.
            foreach (Surdurme taraf in new[] { Surdurme.Geri, Surdurme.Ileri })
            {
                PointF merkez, yon;
                if (!OkKonumu(gorunum, taraf, out merkez, out yon)) continue;
                double dx = fare.X - merkez.X, dy = fare.Y - merkez.Y;
                if (dx * dx + dy * dy <= 144d) return taraf;     // ~12 ekran px yarıçap
            }
            return Surdurme.Yok;
        }

        /// Fare konumuna göre seçili doğrultu üzerinde önerilen PVI konumu; Km 1 mm'ye yuvarlanır
        /// ve komşu somelerin arasında tutulur
        private bool SurdurmeAdayi(BoykesitGorunumNesnesi gorunum, out double km, out double kot)
        {
            km = kot = 0;
            if (_tasinan == null || _surdurme == Surdurme.Yok) return false;
            DuseyNokta onceki, sonraki;
            Komsular(out onceki, out sonraki);
            DuseyNokta komsu = _surdurme == Surdurme.Geri ? onceki : sonraki;
            // Needs a neighbour on the chosen side at a different Km, otherwise the slope below
            // would divide by zero.
            if (komsu == null || Math.Abs(komsu.Km - _tasinan.Km) < 1e-9) return false;

            // The proposal follows the live cursor position rather than the clicked point, and
            // only its Km is used; the elevation is recomputed.
            Point imlec = _panel.PointToClient(Cursor.Position);
            double x, y;
            _panel.Gorunum.EkrandanDunyayaHassas(imlec, _panel.Width, _panel.Height, out x, out y);
            double h;
            gorunum.KmKotAl(x, y, out km, out h);
            // Km is kept at least 0.001 inside both neighbours, so no zero-length segment appears
            // and the Km order of the points is unchanged.
            if (onceki != null) km = Math.Max(km, onceki.Km + 0.001);      // eşit Km = sıfır uzunluklu parça
            if (sonraki != null) km = Math.Min(km, sonraki.Km - 0.001);
            km = Math.Round(km, 3);

            // Kot follows the line through _tasinan and the chosen neighbour, so that segment's
            // grade stays the same; e.g. PVI at Km 100/Kot 10 and backward neighbour at Km 0/Kot 8
            // give 0.02, and Km 60 then gives Kot 9.2.
            double egim = (komsu.Kot - _tasinan.Kot) / (komsu.Km - _tasinan.Km);
            kot = _tasinan.Kot + egim * (km - _tasinan.Km);
            return true;
        }

        private void SurdurmeyiUygula()
        {
            BoykesitGorunumNesnesi gorunum = Gorunum();
            double km, kot;
            // Nothing is applied if the point has left the list through undo or removal.
            if (gorunum == null || !_noktalar.Contains(_tasinan) || !SurdurmeAdayi(gorunum, out km, out kot)) return;
            GeriAlKaydet();
            DuseyNokta nokta = _tasinan;
            nokta.Km = km;
            nokta.Kot = kot;
            _tasinan = null;
            _surdurme = Surdurme.Yok;
            _surdurmeBasili = false;
            // No re-sort is needed here, because the clamped Km keeps the point between its
            // neighbours.
            Doldur(_noktalar.IndexOf(nokta));
            _komutLabel.Text = KomutIpucu();
            // Returns to picking mode so the next click chooses another point to move.
            _panel.NoktaAlmayaBasla(true);
        }

        private int PviBul(BoykesitGorunumNesnesi gorunum, double x, double y)
        {
            // Hit tolerance is 10 divided by the panel's Olcek, compared with squared distances in
            // world units.
            double tolerans = 10d / _panel.Gorunum.Olcek;
            int enYakin = -1;
            double enUzak = tolerans * tolerans;
            for (int i = 0; i < _noktalar.Count; i++)
            {
                double nx, ny;
                gorunum.DunyaNoktasi(_noktalar[i].Km, _noktalar[i].Kot, out nx, out ny);
                double dx = nx - x, dy = ny - y;
                // Each hit lowers the limit to its own distance, so the nearest point within
                // tolerance wins; among equal distances the later index wins.
                if (dx * dx + dy * dy <= enUzak)
                {
                    enUzak = dx * dx + dy * dy;
                    enYakin = i;
                }
            }
            // −1 when no point is within tolerance.
            return enYakin;
        }

        private void Panel_NoktaTiklandi(double x, double y)
        {
            if (_komut == EkranKomutu.Yok) return;

            // View selection takes the last view in the panel list that is bound to this route,
            // sits on a visible or unset layer, and either holds the click inside its grid or is
            // hit within 6/Olcek.
            if (_komut == EkranKomutu.GorunumSec)
            {
                double tolerans = 6d / _panel.Gorunum.Olcek;
                PointF nokta = new PointF((float)x, (float)y);
                BoykesitGorunumNesnesi secilen = _panel.Nesneler.OfType<BoykesitGorunumNesnesi>()
                    .LastOrDefault(g => g.Guzergah == _guzergah &&
                        ((g.Tabaka == null || g.Tabaka.Gorunur) && (g.KmKotAl(x, y, out _, out _) || g.IsabetEttiMi(nokta, tolerans))));
                if (secilen == null)
                {
                    _komutLabel.Text = "Tıklanan yerde \"" + _guzergah.Ad + "\" güzergahının profil görünümü yok. Tekrar deneyin ya da Esc.";
                    return;
                }
                // Stores the choice and returns the panel to the Sec tool before ending the
                // command.
                _gorunum = secilen;
                _panel.AktifArac = CizimAraci.Sec;
                KomutuBitir();
                return;
            }

            BoykesitGorunumNesnesi gorunum = Gorunum();
            // If the view has disappeared, the command is abandoned and the panel returns to Sec.
            if (gorunum == null)
            {
                _panel.AktifArac = CizimAraci.Sec;
                KomutuBitir();
                return;
            }

            if (PviTiklatir())
            {
                int sira = PviBul(gorunum, x, y);
                // A click that hits no point is ignored, and the command keeps waiting.
                if (sira < 0) return;
                switch (_komut)
                {
                    case EkranKomutu.PviSil:
                        GeriAlKaydet();
                        _noktalar.RemoveAt(sira);
                        Doldur(sira);
                        return;
                    case EkranKomutu.PviTasi:
                        _tasinan = _noktalar[sira];
                        _komutLabel.Text = KomutIpucu();
                        _tablo.CurrentCell = _tablo.Rows[sira].Cells[KmKolon];
                        // Once _tasinan is set, PviTiklatir turns false, so the next click reaches
                        // the arrow or free-move branch below; the panel is restarted with false
                        // to match.
                        _panel.NoktaAlmayaBasla(false);
                        _panel.Invalidate();
                        return;
                    case EkranKomutu.KurpYerlestir:
                        KurpYerlestir(sira);
                        return;
                    default:
                        return;
                }
            }
            else if (_komut == EkranKomutu.PviTasi && _tasinan != null)
            {
                // With an arrow already chosen, any click applies the slide at the current cursor.
                if (_surdurme != Surdurme.Yok)
                {
                    SurdurmeyiUygula();
                    return;
                }
                // Otherwise a click on an arrow starts a slide and records where it began, so
                // Panel_MouseUp can apply it when the mouse is dragged and released.
                Point imlec = _panel.PointToClient(Cursor.Position);
                Surdurme ok = ImlectekiOk(gorunum, imlec);
                if (ok != Surdurme.Yok)
                {
                    _surdurme = ok;
                    _surdurmeBasi = imlec;
                    _surdurmeBasili = true;
                    _komutLabel.Text = KomutIpucu();
                    _panel.Invalidate();
                    return;
                }
            }

            double km, kot;
            // A click outside the view's grid is rejected with a message, and the command
            // continues.
            if (!gorunum.KmKotAl(x, y, out km, out kot))
            {
                _komutLabel.Text = "Tıklanan nokta profil görünümünün ızgarası dışında. " + KomutIpucu();
                return;
            }
            // Clicked positions are rounded to three decimals before any check or insert.
            km = Math.Round(km, 3);
            kot = Math.Round(kot, 3);
            _komutLabel.Text = KomutIpucu();
            switch (_komut)
            {
                case EkranKomutu.PviCiz:
                    // Drawing only appends: a click must lie more than 0.001 beyond the largest
                    // Km; e.g. with a last point at 300.000, a click at 300.000 is refused.
                    if (_noktalar.Count > 0 && km <= _noktalar.Max(n => n.Km) + 0.001)
                    {
                        _komutLabel.Text = "Yeni some son somenin ilerisinde (daha büyük kilometrede) olmalıdır. " + KomutIpucu();
                        return;
                    }
                    GeriAlKaydet();
                    // The list is sorted before appending, so the new point is last both by Km and
                    // by row.
                    List<DuseyNokta> sirali = _noktalar.OrderBy(n => n.Km).ToList();
                    _noktalar.Clear();
                    _noktalar.AddRange(sirali);
                    _noktalar.Add(new DuseyNokta { Km = km, Kot = kot });
                    // Önceki some artık son olmadığından ona kurp ayarı uygulanabilir
                    int yeni = _noktalar.Count - 2;
                    // yeni > 0 skips the start point; e.g. when the third point is appended, index
                    // 1 gets DuseyKurpAyarlari.Gecerli.Uygula with its grade difference.
                    if (_kurpluCiz && yeni > 0)
                        DuseyKurpAyarlari.Gecerli.Uygula(_noktalar[yeni], DuseyGeometri.EgimFarki(_noktalar, yeni));
                    Doldur(_noktalar.Count - 1);
                    _komutLabel.Text = KomutIpucu();
                    return;
                case EkranKomutu.PviEkle:
                    // Insert refuses a Km within 0.001 of an existing point.
                    if (_noktalar.Any(n => Math.Abs(n.Km - km) < 0.001))
                    {
                        _komutLabel.Text = "Bu kilometrede zaten bir some var. " + KomutIpucu();
                        return;
                    }
                    GeriAlKaydet();
                    // The point goes before the first point with a larger Km, or at the end when
                    // none is larger.
                    int araya = _noktalar.FindIndex(n => n.Km > km);
                    if (araya < 0) araya = _noktalar.Count;
                    _noktalar.Insert(araya, new DuseyNokta { Km = km, Kot = kot });
                    Doldur(araya);
                    return;
                case EkranKomutu.PviTasi:
                    // Skips a point that undo or deletion removed after it was picked.
                    if (_tasinan == null || !_noktalar.Contains(_tasinan)) return;
                    if (_noktalar.Any(n => n != _tasinan && Math.Abs(n.Km - km) < 0.001))
                    {
                        _komutLabel.Text = "Bu kilometrede başka bir some var. " + KomutIpucu();
                        return;
                    }
                    GeriAlKaydet();
                    _tasinan.Km = km;
                    _tasinan.Kot = kot;
                    DuseyNokta tasinan = _tasinan;
                    // A free move may pass other points, so the list is re-sorted and the moved
                    // point's row is selected.
                    List<DuseyNokta> yeniSirali = _noktalar.OrderBy(n => n.Km).ToList();
                    _noktalar.Clear();
                    _noktalar.AddRange(yeniSirali);
                    _tasinan = null;
                    Doldur(_noktalar.IndexOf(tasinan));
                    _komutLabel.Text = KomutIpucu();
                    // Picking restarts so another point can be moved without starting the command
                    // again.
                    _panel.NoktaAlmayaBasla(true);
                    return;
            }
        }

        // -------------------------------------------------- PVI kurp yerleştir ----
        /// Ekrandan seçilen somenin kurp ayarlarını (kurplandırma ayarları varsayılanları) pencerede düzenletir
        private void KurpYerlestir(int sira)
        {
            // Index checks use list order; the first and last points are refused, since
            // KurplariDuzelt clears curves there anyway.
            if (sira == 0 || sira == _noktalar.Count - 1)
            {
                _komutLabel.Text = "Profilin ilk ve son somesine düşey kurp yerleştirilmez. " + KomutIpucu();
                return;
            }
            DuseyNokta nokta = _noktalar[sira];
            _tablo.CurrentCell = _tablo.Rows[sira].Cells[KmKolon];
            double egimFarki = Math.Abs(DuseyGeometri.EgimFarki(_noktalar, sira));

            // Proposed values come from a Kopyala of the point; the real point changes only after
            // the dialog is accepted.
            DuseyNokta varsayimli = nokta.Kopyala();
            // A point without a curve gets the current default settings applied to the proposal,
            // so the dialog opens with those values.
            if (varsayimli.Tip == DuseyKurpTipi.Yok)
                DuseyKurpAyarlari.Gecerli.Uygula(varsayimli, DuseyGeometri.EgimFarki(_noktalar, sira));
            DuseyKurpTipi tip = varsayimli.Tip != DuseyKurpTipi.Yok ? varsayimli.Tip : DuseyKurpAyarlari.Gecerli.Tip;
            // Fallbacks: L = 100, and R is L divided by the absolute grade difference, e.g. 100 /
            // 0.04 = 2500, or 20000 when that difference is near zero.
            double boy = varsayimli.Uzunluk > 0 ? varsayimli.Uzunluk : 100;
            double yaricap = varsayimli.Yaricap > 0 ? varsayimli.Yaricap : (egimFarki > 1e-9 ? boy / egimFarki : 20000);

            if (!KurpDegerleriniSor(nokta, sira, egimFarki, ref tip, ref boy, ref yaricap)) return;
            GeriAlKaydet();
            nokta.Tip = tip;
            // Parabol keeps only a length; Daire stores the radius and derives L = R ·
            // |difference|. Removal only sets Yok, and the Doldur below then clears length and
            // radius through KurplariDuzelt.
            if (tip == DuseyKurpTipi.Parabol)
            {
                nokta.Uzunluk = boy;
                nokta.Yaricap = 0;
            }
            else if (tip == DuseyKurpTipi.Daire)
            {
                nokta.Yaricap = yaricap;
                nokta.Uzunluk = yaricap * egimFarki;
            }
            Doldur(sira);
            _komutLabel.Text = KomutIpucu();
        }

        /// <summary>
        /// Shows a modal dialog for the curve type and one value. It returns false on cancel or
        /// invalid input; otherwise it writes back the type and only the chosen type's value
        /// through the ref parameters.
        /// </summary>
        private bool KurpDegerleriniSor(DuseyNokta nokta, int sira, double egimFarki,
            ref DuseyKurpTipi tip, ref double boy, ref double yaricap)
        {
            using (Form formu = new OlcekliForm())
            {
                formu.Text = "Düşey Kurp - " + (sira + 1) + ". some (Km " + GuzergahNesnesi.KmMetni(nokta.Km, 3) + ")";
                formu.FormBorderStyle = FormBorderStyle.FixedDialog;
                formu.StartPosition = FormStartPosition.CenterParent;
                formu.MaximizeBox = false;
                formu.MinimizeBox = false;
                formu.ShowInTaskbar = false;
                formu.ClientSize = new Size(380, 150);

                ComboBox tipKutusu = new ComboBox
                {
                    DropDownStyle = ComboBoxStyle.DropDownList,
                    Location = new Point(200, 14),
                    Size = new Size(168, 21)
                };
                tipKutusu.Items.AddRange(new object[] { "Parabol", "Daire", "Kurbu Kaldır" });
                // Indexes 0, 1 and 2 mean Parabol, Daire and removal; any type other than Daire
                // opens on Parabol.
                tipKutusu.SelectedIndex = tip == DuseyKurpTipi.Daire ? 1 : 0;
                Label degerEtiketi = new Label { Location = new Point(12, 49), AutoSize = true };
                TextBox degerKutusu = new TextBox { Location = new Point(200, 46), Size = new Size(168, 20) };
                Label bilgi = new Label
                {
                    Location = new Point(12, 78), Size = new Size(356, 30),
                    ForeColor = SystemColors.GrayText,
                    Text = "Eğim farkı: %" + Sayi(egimFarki * 100d, "0.0000")
                };
                // Changing the type refills the box with that type's starting value, discarding
                // any text typed before the change.
                double ilkBoy = boy, ilkYaricap = yaricap;
                Action kurbuGuncelle = () =>
                {
                    bool daire = tipKutusu.SelectedIndex == 1;
                    degerEtiketi.Text = daire ? "Yarıçap R (m):" : "Kurp boyu L (m):";
                    degerKutusu.Text = (daire ? ilkYaricap : ilkBoy).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
                    degerKutusu.Enabled = tipKutusu.SelectedIndex != 2;
                };
                tipKutusu.SelectedIndexChanged += (s, e) => kurbuGuncelle();
                kurbuGuncelle();

                formu.Controls.Add(new Label { Text = "Kurp tipi:", Location = new Point(12, 17), AutoSize = true });
                formu.Controls.Add(tipKutusu);
                formu.Controls.Add(degerEtiketi);
                formu.Controls.Add(degerKutusu);
                formu.Controls.Add(bilgi);
                Button tamam = new Button { Text = "Tamam", Location = new Point(212, formu.ClientSize.Height - 38), Size = new Size(75, 26), DialogResult = DialogResult.OK };
                Button iptal = new Button { Text = "İptal", Location = new Point(293, formu.ClientSize.Height - 38), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
                formu.Controls.Add(tamam);
                formu.Controls.Add(iptal);
                formu.AcceptButton = tamam;
                formu.CancelButton = iptal;

                // Cancel returns false and leaves all ref values untouched.
                if (formu.ShowDialog(this) != DialogResult.OK) return false;
                if (tipKutusu.SelectedIndex == 2)
                {
                    tip = DuseyKurpTipi.Yok;
                    return true;
                }
                double girilen;
                // The text read by NcnDosyasi.SayiOku must be positive; otherwise a warning is
                // shown and false is returned, so the curve stays as it was.
                if (!NcnDosyasi.SayiOku(degerKutusu.Text, out girilen) || girilen <= 0)
                {
                    MessageBox.Show("Değer sıfırdan büyük bir sayı olmalıdır.", "Düşey Kurp",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                tip = tipKutusu.SelectedIndex == 1 ? DuseyKurpTipi.Daire : DuseyKurpTipi.Parabol;
                if (tip == DuseyKurpTipi.Daire) yaricap = girilen;
                else boy = girilen;
                return true;
            }
        }

        // --------------------------------------------------------- önizleme ----
        private void Panel_UstCizim(object sender, PaintEventArgs e)
        {
            // If the panel's tool moved away from NoktaAl while a command was active, the command
            // is ended, posted with BeginInvoke so it runs after this paint.
            if (_komut != EkranKomutu.Yok && _panel.AktifArac != CizimAraci.NoktaAl)
            {
                BeginInvoke((Action)KomutuBitir);
                return;
            }
            BoykesitGorunumNesnesi gorunum = Gorunum();
            // Nothing is drawn without a view, or when its layer is hidden.
            if (gorunum == null || (gorunum.Tabaka != null && !gorunum.Tabaka.Gorunur)) return;
            Graphics g = e.Graphics;
            int w = _panel.Width, h = _panel.Height;
            SmoothingMode eski = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Func<double, double, PointF> ekran = (km, kot) =>
            {
                double x, y;
                gorunum.DunyaNoktasi(km, kot, out x, out y);
                return _panel.Gorunum.DunyadanEkrana(x, y, w, h);
            };

            // The overlay draws the points in Km order, whatever the row order, as a dashed
            // polyline plus one triangle per point.
            List<DuseyNokta> sirali = _noktalar.OrderBy(n => n.Km).ToList();
            if (sirali.Count >= 2)
            {
                using (Pen cizgi = new Pen(Color.FromArgb(200, Color.OrangeRed), 1f) { DashStyle = DashStyle.Dash })
                    g.DrawLines(cizgi, sirali.Select(n => ekran(n.Km, n.Kot)).ToArray());
            }

            // The selected row is mapped to a point by list index, and the triangle match below is
            // by reference, so highlighting stays right although drawing is sorted.
            DuseyNokta secili = _tablo.CurrentCell != null && _tablo.CurrentCell.RowIndex < _noktalar.Count
                ? _noktalar[_tablo.CurrentCell.RowIndex] : null;
            using (Pen sirkugen = new Pen(Color.OrangeRed, 1.5f))
            using (Pen vurgu = new Pen(Color.DeepSkyBlue, 2.5f))
            {
                foreach (DuseyNokta n in sirali)
                {
                    PointF nokta = ekran(n.Km, n.Kot);
                    bool vurguluMu = n == secili || n == _tasinan;
                    // Highlighted triangles use a half-size of 7 px instead of 5.
                    float yari = vurguluMu ? 7f : 5f;
                    PointF[] ucgen =
                    {
                        new PointF(nokta.X, nokta.Y - yari),
                        new PointF(nokta.X + yari, nokta.Y + yari * 0.7f),
                        new PointF(nokta.X - yari, nokta.Y + yari * 0.7f),
                    };
                    g.DrawPolygon(vurguluMu ? vurgu : sirkugen, ucgen);
                }
            }

            // Arrows appear only after a point has been picked for moving; the cursor panel shows
            // during drawing, inserting and moving.
            if (_komut == EkranKomutu.PviTasi && _tasinan != null) OklariCiz(g, gorunum);
            if (_komut == EkranKomutu.PviCiz || _komut == EkranKomutu.PviEkle ||
                (_komut == EkranKomutu.PviTasi && _tasinan != null))
                ImlecBilgisiCiz(g, gorunum, sirali, ekran);
            g.SmoothingMode = eski;
        }

        /// Komşu doğrultularda iki küçük ok; seçilen ya da imlecin üzerindeki ok vurgulanır
        private void OklariCiz(Graphics g, BoykesitGorunumNesnesi gorunum)
        {
            // Reads the hovered arrow once, so hover highlighting uses the same 12 px hit test as
            // ImlectekiOk.
            Surdurme imlectek = ImlectekiOk(gorunum, _panel.PointToClient(Cursor.Position));
            foreach (Surdurme taraf in new[] { Surdurme.Geri, Surdurme.Ileri })
            {
                PointF merkez, yon;
                if (!OkKonumu(gorunum, taraf, out merkez, out yon)) continue;
                // An arrow is highlighted if it is the chosen slide side, or if it is hovered
                // while no side is chosen.
                bool aktif = _surdurme == taraf || (_surdurme == Surdurme.Yok && imlectek == taraf);
                // The shaft spans 14 px on either side of the arrow centre, along the segment
                // direction.
                PointF uz1 = new PointF(merkez.X - yon.X * 14f, merkez.Y - yon.Y * 14f);
                PointF uz2 = new PointF(merkez.X + yon.X * 14f, merkez.Y + yon.Y * 14f);
                PointF dikYon = new PointF(-yon.Y, yon.X);
                // Builds a head at one end, 7 px back along the direction and 4.5 px to each side
                // along the perpendicular; isaret flips it so the two heads point away from each
                // other.
                PointF[] Uc(PointF uc, float isaret) => new PointF[]
                {
                    uc,
                    new PointF(uc.X - isaret * yon.X * 7f + dikYon.X * 4.5f, uc.Y - isaret * yon.Y * 7f + dikYon.Y * 4.5f),
                    new PointF(uc.X - isaret * yon.X * 7f - dikYon.X * 4.5f, uc.Y - isaret * yon.Y * 7f - dikYon.Y * 4.5f)
                };
                Color renk = aktif ? Color.OrangeRed : Color.DodgerBlue;
                using (Pen cizgi = new Pen(renk, aktif ? 2.5f : 2f))
                using (SolidBrush dolgu = new SolidBrush(renk))
                {
                    g.DrawLine(cizgi, uz1, uz2);
                    g.FillPolygon(dolgu, Uc(uz2, 1f));
                    g.FillPolygon(dolgu, Uc(uz1, -1f));
                }
            }
        }

        /// İmlecin bulunduğu yeri Km/Kot olarak, yeni PVI'ye gelinecek parçanın giriş/çıkış eğimlerini gösterir
        private void ImlecBilgisiCiz(Graphics g, BoykesitGorunumNesnesi gorunum, List<DuseyNokta> sirali, Func<double, double, PointF> ekran)
        {
            // The text box is always anchored at the cursor, even when the marker is drawn at a
            // slide candidate.
            Point imlec = _panel.PointToClient(Cursor.Position);
            double km = 0d, kot = 0d;
            PointF nokta;
            DuseyNokta onceki, sonraki;
            // During a slide, the clamped candidate point and its neighbours are shown; otherwise
            // the cursor position itself is used.
            bool surdurmeBilgisi = _komut == EkranKomutu.PviTasi && SurdurmeAdayi(gorunum, out km, out kot);
            if (surdurmeBilgisi)
            {
                Komsular(out onceki, out sonraki);
                nokta = ekran(km, kot);
            }
            else
            {
                double x, y;
                _panel.Gorunum.EkrandanDunyayaHassas(imlec, _panel.Width, _panel.Height, out x, out y);
                gorunum.KmKotAl(x, y, out km, out kot);
                nokta = imlec;
                List<DuseyNokta> komsular = sirali.Where(n => n != _tasinan).ToList();
                // Drawing appends, so only the last point is a neighbour; other modes use the
                // points bracketing the cursor Km and ignore the point being moved.
                if (_komut == EkranKomutu.PviCiz)
                {
                    onceki = komsular.LastOrDefault();
                    sonraki = null;
                }
                else
                {
                    onceki = komsular.LastOrDefault(n => n.Km < km);
                    sonraki = komsular.FirstOrDefault(n => n.Km > km);
                }
            }

            string metin = "Km " + GuzergahNesnesi.KmMetni(km, 3) + "   Kot " + Sayi(kot);
            if (surdurmeBilgisi)
                metin += _surdurme == Surdurme.Geri ? "\n(geri eğim sabit)" : "\n(ileri eğim sabit)";
            using (Pen kesik = new Pen(Color.Firebrick, 1.2f) { DashStyle = DashStyle.Dash })
            {
                if (surdurmeBilgisi)
                {
                    using (SolidBrush dolgu = new SolidBrush(Color.OrangeRed))
                        g.FillEllipse(dolgu, nokta.X - 4, nokta.Y - 4, 8, 8);
                }
                if (onceki != null)
                {
                    PointF a = ekran(onceki.Km, onceki.Kot);
                    g.DrawLine(kesik, a, nokta);
                    // Grade and horizontal length are added only when the Km difference exceeds
                    // 1e-6, which avoids dividing by zero; e.g. a previous point at Km 100/Kot 10
                    // and the cursor at Km 150/Kot 11 give 2.000 % and L=50.00.
                    if (Math.Abs(km - onceki.Km) > 1e-6)
                        metin += "\nGiriş eğimi %" + Sayi((kot - onceki.Kot) / (km - onceki.Km) * 100d) +
                                 "   L=" + Sayi(km - onceki.Km, "0.00");
                }
                if (sonraki != null)
                {
                    PointF b = ekran(sonraki.Km, sonraki.Kot);
                    g.DrawLine(kesik, nokta, b);
                    if (Math.Abs(sonraki.Km - km) > 1e-6)
                        metin += "\nÇıkış eğimi %" + Sayi((sonraki.Kot - kot) / (sonraki.Km - km) * 100d) +
                                 "   L=" + Sayi(sonraki.Km - km, "0.00");
                }
            }
            using (Font yazi = new Font(SystemFonts.DefaultFont.FontFamily, 8.5f))
            {
                SizeF boyut = g.MeasureString(metin, yazi);
                // The info box sits 16 px right of and below the cursor, sized to the measured
                // text plus padding.
                RectangleF kutu = new RectangleF(imlec.X + 16, imlec.Y + 16, boyut.Width + 6, boyut.Height + 4);
                using (SolidBrush kutuZemin = new SolidBrush(Color.FromArgb(225, Color.LightYellow)))
                    g.FillRectangle(kutuZemin, kutu);
                g.DrawRectangle(Pens.DimGray, kutu.X, kutu.Y, kutu.Width, kutu.Height);
                g.DrawString(metin, yazi, Brushes.Black, kutu.X + 3, kutu.Y + 2);
            }
        }

        // ----------------------------------------------------------- araçlar ----
        private static readonly string[] TipAdlari = { "Yok", "Parabol", "Daire" };

        /// <summary>
        /// Adds a text-only button to the strip and returns it so callers can keep a reference, as
        /// done for Geri Al.
        /// </summary>
        private static ToolStripButton Buton(ToolStrip araclar, string metin, string ipucu, EventHandler tiklama)
        {
            ToolStripButton düğme = new ToolStripButton(metin)
            {
                DisplayStyle = ToolStripItemDisplayStyle.Text,
                ToolTipText = ipucu
            };
            düğme.Click += tiklama;
            araclar.Items.Add(düğme);
            return düğme;
        }

        // ------------------------------------------------------ pencere kapanınca ----
        private void DuseyEditoruForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Detaches every handler added in the constructor so the panel no longer calls into
            // the closed form.
            _panel.NoktaTiklandi -= Panel_NoktaTiklandi;
            _panel.NoktaAlmaBitti -= Panel_NoktaAlmaBitti;
            _panel.UstCizim -= Panel_UstCizim;
            _panel.MouseMove -= Panel_MouseMove;
            _panel.MouseUp -= Panel_MouseUp;
            // Returns the panel to Sec only if an active command left it in NoktaAl.
            if (_komut != EkranKomutu.Yok && _panel.AktifArac == CizimAraci.NoktaAl)
                _panel.AktifArac = CizimAraci.Sec;
            _komut = EkranKomutu.Yok;

            _guzergah.Dusey.Clear();
            // Final write-back: Vazgeç restores the opening points, otherwise the edited points go
            // in by Km order; both pass through Kopyala.
            List<DuseyNokta> sirali = _vazgecildi ? _acilisHali : _noktalar.OrderBy(n => n.Km).ToList();
            _guzergah.Dusey.AddRange(sirali.Select(n => n.Kopyala()));
            _panel.Invalidate();
        }
    }
}
