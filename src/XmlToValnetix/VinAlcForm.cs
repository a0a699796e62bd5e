/*
 * Computes track shift (kaydırma) and lift (kaldırma) for tamping from a project route and a
 * pre-tamping survey. The project route comes either from the drawing's routes or from a LandXML
 * file, and it is turned into GEO text by VinAlc.ProjeGeo, which is shown for preview and saving.
 * Survey points come from an NCN file or from a difference list, and levelling files can add
 * elevations. Every input change ends in OlcumHesapla, which rebuilds _sonuc from the loaded
 * points and refreshes the file list, grid and summary that the export buttons read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Common;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    // Buraj ölçümünden kaydırma (Y) ve kaldırma (Z) değerlerini hesaplar.
    // İki sekme:
    //   1) Proje GEO: güzergahın yatay, düşey ve dever bilgilerini buraj makinesine
    //      yüklenecek GEO dosyası olarak çıkarır.
    //   2) Ölçüm: buraj öncesi okutulan ölçüm (NCN: No Y X Z_alçak) proje hattına
    //      yatırılır; ölçülen − proje farkından kaydırma = −ofset, kaldırma = −kot farkı.
    [DesignerCategory("Code")]
    public class VinAlcForm : OlcekliForm
    {
        /// <summary>
        /// Used for the min–max text in the summary so the decimal separator is a period whatever
        /// the user's locale.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Holds only routes with at least one element, in the same order as the combo items, so a
        /// combo index is also an index into this list.
        /// </summary>
        private readonly List<GuzergahNesnesi> _guzergahlar;
        /// <summary>
        /// When set, it takes priority over the combo selection in Guzergah; GuzergahDegisti drops
        /// it when the user picks a combo item.
        /// </summary>
        private GuzergahNesnesi _xmlGuzergahi;   // LandXML'den yüklenen güzergah
        /// <summary>
        /// Set and cleared together with _xmlGuzergahi; only used to show the file name in the
        /// route info label.
        /// </summary>
        private string _xmlYolu;
        /// <summary>
        /// Null when there is no route; Kaydet then shows "nothing to save" instead of opening a
        /// dialog.
        /// </summary>
        private string _geoIcerigi;
        /// <summary>
        /// Path of the last measurement file that was read without error; null means no survey is
        /// loaded, and the summary then asks for one. It also supplies export file names through
        /// OlcumAdi.
        /// </summary>
        private string _ncnYolu;
        /// <summary>
        /// Set to true by FarkListesiAc and to false by NcnAc, and only after a read succeeds, so a
        /// failed open keeps the previous mode and points.
        /// </summary>
        private bool _farkListesiModu; // fark listesi açıldıysa güzergah ve nivelman kullanılmaz

        private readonly ComboBox _guzergahKutusu = new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDownList,
            Width = 280,
        };
        private readonly Label _guzergahBilgi = new Label
        {
            AutoSize = true,
            Margin = new Padding(12, 6, 0, 0),
            ForeColor = SystemColors.GrayText,
        };

        // --- Proje GEO sekmesi ---
        private readonly TextBox _geoOnizleme = new TextBox
        {
            Dock = DockStyle.Fill,
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Both,
            WordWrap = false,
            Font = new System.Drawing.Font("Consolas", 9F),
            BackColor = SystemColors.Window,
        };
        private readonly Label _geoUyari = new Label
        {
            Dock = DockStyle.Fill,
            AutoSize = false,
            TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
            Padding = new Padding(6, 0, 0, 0),
        };

        // --- Buraj Ölçümü sekmesi ---
        // Ölçüm noktaları: "No Y X [Z]" (Z alçak ray üst kotu)
        private List<VinAlcNokta> _ncnNoktalari = new List<VinAlcNokta>();
        private readonly DataGridView _tablo = new DataGridView
        {
            Dock = DockStyle.Fill,
            ReadOnly = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false,
            RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            BackgroundColor = SystemColors.Window,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells,
        };
        /// <summary>
        /// Extra lift in millimetres, from −500 to 500 in steps of 5; every change recomputes the
        /// results.
        /// </summary>
        private readonly NumericUpDown _ekKaldirma = new NumericUpDown
        {
            Minimum = -500,
            Maximum = 500,
            DecimalPlaces = 1,
            Width = 70,
            Increment = 5,
        };
        /// <summary>
        /// Offset limit in metres (default 2), passed unchanged to VinAlc.Hesapla; every change
        /// recomputes.
        /// </summary>
        private readonly NumericUpDown _enBuyukOfset = new NumericUpDown
        {
            Minimum = 0,
            Maximum = 100,
            DecimalPlaces = 2,
            Width = 70,
            Value = 2,
        };
        private readonly Label _olcumOzet = new Label
        {
            Dock = DockStyle.Fill,
            AutoSize = false,
            TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
            Padding = new Padding(6, 0, 0, 0),
        };
        /// <summary>
        /// Cleared and refilled on every OlcumHesapla with one line per loaded survey or levelling
        /// file.
        /// </summary>
        private readonly ListBox _dosyaListesi = new ListBox
        {
            Dock = DockStyle.Fill,
            IntegralHeight = false,
        };
        /// <summary>
        /// Pairs of levelling file path and its (point id, elevation) list, merged in this order.
        /// Adding the same file twice stores it twice; only the clear button empties the list.
        /// </summary>
        private readonly List<KeyValuePair<string, List<KeyValuePair<string, double>>>> _nivelmanlar =
            new List<KeyValuePair<string, List<KeyValuePair<string, double>>>>();
        /// <summary>
        /// Value of the last VER column, converted to double and passed to VinAlc.VerDosyasi when
        /// saving.
        /// </summary>
        private readonly NumericUpDown _verSonSutun = new NumericUpDown
        {
            Minimum = -9999,
            Maximum = 9999,
            DecimalPlaces = 0,
            Width = 60,
            Value = 34,
        };
        /// <summary>
        /// Rebuilt from scratch on each OlcumHesapla; the grid, summary and all four exports read
        /// from it.
        /// </summary>
        private List<VinAlcNokta> _sonuc = new List<VinAlcNokta>();

        /// <summary>
        /// Builds both tabs and chooses the starting route. Setting SelectedIndex fires
        /// SelectedIndexChanged, which runs GuzergahDegisti. When there are no routes, that handler
        /// is called directly so that the labels and summary still get their first texts.
        /// </summary>
        public VinAlcForm(IEnumerable<GuzergahNesnesi> guzergahlar, GuzergahNesnesi secili)
        {
            // Routes without elements are dropped here, so a selected route with no elements is
            // not found by IndexOf below and the first route is chosen instead.
            _guzergahlar = guzergahlar.Where(g => g.Parcalar.Count > 0).ToList();
            Text = "Buraj Hesapları";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(1000, 640);
            MinimumSize = new System.Drawing.Size(720, 440);
            MinimizeBox = false;
            ShowInTaskbar = false;

            var ust = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = 36,
                Padding = new Padding(6, 6, 6, 0),
                WrapContents = false,
            };
            var btnXml = new Button { Text = "LandXML'den Yükle...", AutoSize = true };
            ust.Controls.Add(new Label { Text = "Proje güzergahı:", AutoSize = true, Margin = new Padding(0, 6, 4, 0) });
            ust.Controls.Add(_guzergahKutusu);
            ust.Controls.Add(btnXml);
            ust.Controls.Add(_guzergahBilgi);
            // Items are added in list order, which keeps combo indices aligned with _guzergahlar.
            foreach (var g in _guzergahlar)
                _guzergahKutusu.Items.Add(string.IsNullOrWhiteSpace(g.Ad) ? "(adsız güzergah)" : g.Ad);
            btnXml.Click += (s, e) => XmlYukle();
            _guzergahKutusu.SelectedIndexChanged += (s, e) => GuzergahDegisti();

            var sekmeler = new TabControl { Dock = DockStyle.Fill };
            sekmeler.TabPages.Add(ProjeSekmesi());
            sekmeler.TabPages.Add(OlcumSekmesi());

            var alt = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 40,
                FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(0, 6, 6, 0),
            };
            var btnKapat = new Button { Text = "Kapat", Size = new System.Drawing.Size(86, 26), DialogResult = DialogResult.Cancel };
            alt.Controls.Add(btnKapat);
            CancelButton = btnKapat;

            // The Fill-docked tab control is added before the top and bottom panels, so WinForms
            // lays out the edge panels first and the tabs get only the space left between them.
            Controls.Add(sekmeler);
            Controls.Add(ust);
            Controls.Add(alt);

            // If the given route is missing or was filtered out, idx is −1 and the first route is
            // selected.
            var idx = secili != null ? _guzergahlar.IndexOf(secili) : -1;
            if (_guzergahlar.Count > 0)
                _guzergahKutusu.SelectedIndex = idx >= 0 ? idx : 0;
            else
                GuzergahDegisti();
        }

        /// <summary>
        /// The route used for GEO output and measurement calculation: the LandXML route if one is
        /// loaded, otherwise the combo selection, and null when neither gives a valid index.
        /// </summary>
        private GuzergahNesnesi Guzergah
        {
            get
            {
                if (_xmlGuzergahi != null) return _xmlGuzergahi;
                return _guzergahKutusu.SelectedIndex >= 0 && _guzergahKutusu.SelectedIndex < _guzergahlar.Count
                    ? _guzergahlar[_guzergahKutusu.SelectedIndex]
                    : null;
            }
        }

        /// <summary>
        /// Builds the project GEO tab. The save button reads _geoIcerigi and the route name at
        /// click time, so it always saves what the preview currently shows.
        /// </summary>
        private TabPage ProjeSekmesi()
        {
            var sekme = new TabPage("1. Proje GEO (yatay, düşey, dever)");
            var kaydet = new Button { Text = "GEO Kaydet...", AutoSize = true };
            kaydet.Click += (s, e) => Kaydet(_geoIcerigi, "GEO dosyası|*.geo", (Guzergah?.Ad ?? "proje") + ".geo");
            var alt = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            var altSag = new FlowLayoutPanel { Dock = DockStyle.Right, AutoSize = true, Padding = new Padding(0, 6, 6, 0) };
            altSag.Controls.Add(kaydet);
            alt.Controls.Add(_geoUyari);
            alt.Controls.Add(altSag);
            var bilgi = new Label
            {
                Dock = DockStyle.Top,
                Height = 34,
                Padding = new Padding(6, 4, 6, 0),
                ForeColor = SystemColors.GrayText,
                Text = "Buraj makinesine proje bilgilerini yüklemek için (projede bir kez). "
                     + "Yatay: doğru 449, kurp 450 (yarıçap ve dever, sağa dönende −), spiral 451. "
                     + "Düşey: PVI km, kurp yarı boyu, eğim (m/m). Dever, güzergahın dever tablosundan kurbun ortasında alınır.",
            };
            // The Fill preview is added first for the same docking reason as in the constructor.
            sekme.Controls.Add(_geoOnizleme);
            sekme.Controls.Add(bilgi);
            sekme.Controls.Add(alt);
            return sekme;
        }

        /// <summary>
        /// Builds the measurement tab. Each input button and numeric control ends in OlcumHesapla,
        /// so the grid always reflects the current files and settings.
        /// </summary>
        private TabPage OlcumSekmesi()
        {
            var sekme = new TabPage("2. Buraj Ölçümü (Kaydırma / Kaldırma)");
            var ncnAc = new Button { Text = "Ölçüm NCN Aç...", AutoSize = true };
            var farkAc = new Button { Text = "Fark Listesi (TXT) Aç...", AutoSize = true };
            var nivelmanEkle = new Button { Text = "Nivelman Ekle (MDT / GSI)...", AutoSize = true };
            var nivelmanTemizle = new Button { Text = "Nivelmanları Temizle", AutoSize = true };
            ncnAc.Click += (s, e) => NcnAc();
            farkAc.Click += (s, e) => FarkListesiAc();
            nivelmanEkle.Click += (s, e) => NivelmanEkle();
            // Clearing the levelling files also recomputes, and because _sonuc is rebuilt from
            // _ncnNoktalari, elevations merged from those files disappear.
            nivelmanTemizle.Click += (s, e) => { _nivelmanlar.Clear(); OlcumHesapla(); };
            _ekKaldirma.ValueChanged += (s, e) => OlcumHesapla();
            _enBuyukOfset.ValueChanged += (s, e) => OlcumHesapla();

            var ust = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = 36,
                Padding = new Padding(4, 6, 4, 0),
                WrapContents = false,
            };
            ust.Controls.Add(ncnAc);
            ust.Controls.Add(farkAc);
            ust.Controls.Add(nivelmanEkle);
            ust.Controls.Add(nivelmanTemizle);
            ust.Controls.Add(new Label { Text = "Ek kaldırma (mm):", AutoSize = true, Margin = new Padding(12, 6, 2, 0) });
            ust.Controls.Add(_ekKaldirma);
            ust.Controls.Add(new Label { Text = "En büyük ofset (m):", AutoSize = true, Margin = new Padding(12, 6, 2, 0) });
            ust.Controls.Add(_enBuyukOfset);
            ust.Controls.Add(new Label { Text = "VER son sütun:", AutoSize = true, Margin = new Padding(12, 6, 2, 0) });
            ust.Controls.Add(_verSonSutun);

            var bilgi = new Label
            {
                Dock = DockStyle.Top,
                Height = 34,
                Padding = new Padding(6, 2, 6, 0),
                ForeColor = SystemColors.GrayText,
                Text = "NCN: No Y X [Z] — Y,X ray ortası, Z alçak ray üst kotu (yoksa nivelmandan şenaj no "
                     + "ile). Fark listesi: km/1000, ofset mm, kot farkı mm, no.\n"
                     + "VER'e ofset ve kot farkı (ölçülen − proje, m) yazılır. Kaydırma = −ofset, kaldırma = "
                     + "−kot farkı (+ ek kaldırma). Kırmızı: indirme.",
            };
            _dosyaListesi.Height = 60;
            var dosyaPaneli = new Panel { Dock = DockStyle.Top, Height = 64, Padding = new Padding(6, 2, 6, 2) };
            dosyaPaneli.Controls.Add(_dosyaListesi);
            // One column per VinAlc.Basliklar header with sorting turned off. OlcumHesapla colours
            // cell 10 as the lift column, so the header order must keep lift at that position.
            foreach (var b in VinAlc.Basliklar)
                _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = b, SortMode = DataGridViewColumnSortMode.NotSortable });
            _tablo.Columns[_tablo.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            var excelKopyala = new Button { Text = "Excel'e Kopyala", AutoSize = true };
            var csvKaydet = new Button { Text = "CSV Kaydet...", AutoSize = true };
            var farkKaydet = new Button { Text = "Fark Listesi (TXT) Kaydet...", AutoSize = true };
            var verKaydet = new Button { Text = "VER Kaydet...", AutoSize = true };
            // The clipboard copy is tab-separated so that it pastes into spreadsheet cells; the
            // CSV export uses semicolons.
            excelKopyala.Click += (s, e) => Panoya(VinAlc.Tablo(_sonuc, '\t'));
            csvKaydet.Click += (s, e) => Kaydet(VinAlc.Tablo(_sonuc, ';'), "CSV dosyası|*.csv", OlcumAdi() + "_kaydirma_kaldirma.csv");
            // The difference-list and VER exports run only when SonucVar finds at least one valid
            // point.
            farkKaydet.Click += (s, e) => { if (SonucVar()) Kaydet(VinAlc.FarkListesi(_sonuc), "Fark listesi|*.txt", OlcumAdi() + ".txt"); };
            verKaydet.Click += (s, e) => { if (SonucVar()) Kaydet(VinAlc.VerDosyasi(_sonuc, (double)_verSonSutun.Value), "VER dosyası|*.ver", OlcumAdi() + ".VER"); };
            var alt = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            var altSag = new FlowLayoutPanel { Dock = DockStyle.Right, AutoSize = true, Padding = new Padding(0, 6, 6, 0) };
            altSag.Controls.Add(excelKopyala);
            altSag.Controls.Add(csvKaydet);
            altSag.Controls.Add(farkKaydet);
            altSag.Controls.Add(verKaydet);
            alt.Controls.Add(_olcumOzet);
            alt.Controls.Add(altSag);

            sekme.Controls.Add(_tablo);
            sekme.Controls.Add(dosyaPaneli);
            sekme.Controls.Add(bilgi);
            sekme.Controls.Add(ust);
            sekme.Controls.Add(alt);
            return sekme;
        }

        /// <summary>
        /// Reads a LandXML file and builds a route from it. Any read error, or a file without
        /// alignment elements, shows a warning and keeps the previous route.
        /// </summary>
        private void XmlYukle()
        {
            using (var dlg = new OpenFileDialog { Title = "Proje güzergahı (LandXML)", Filter = "LandXML|*.xml|Tüm dosyalar|*.*" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    var dosya = new DosyaDeserializer().XmlDeserializer<LandXML>(dlg.FileName);
                    var g = GuzergahCizici.GuzergahOlustur(dosya);
                    if (g == null || g.Parcalar.Count == 0)
                        throw new InvalidDataException("Dosyada güzergah (Alignment) bulunamadı.");
                    // A route without a name takes the file name, so the default GEO file name is
                    // not empty.
                    if (string.IsNullOrWhiteSpace(g.Ad)) g.Ad = Path.GetFileNameWithoutExtension(dlg.FileName);
                    _xmlGuzergahi = g;
                    _xmlYolu = dlg.FileName;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "LandXML okunamadı: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            // Reached only after a successful load, because cancel and failure both return early.
            // At this point the focus is on the load button, not the combo, so GuzergahDegisti
            // keeps the LandXML route.
            GuzergahDegisti();
        }

        /// <summary>
        /// Runs after a combo change and after a LandXML load. The ActiveControl test tells a
        /// user's pick in the combo from other calls: only a pick made with focus on the combo
        /// drops the LandXML route.
        /// </summary>
        private void GuzergahDegisti()
        {
            if (_xmlGuzergahi != null && ActiveControl == _guzergahKutusu) // elle seçim yapılırsa XML güzergahı bırakılır
            {
                _xmlGuzergahi = null;
                _xmlYolu = null;
            }
            var g = Guzergah;
            // With no route, the GEO preview is cleared, but the survey is still recomputed so the
            // summary can report the missing route.
            if (g == null)
            {
                _guzergahBilgi.Text = "Çizimde güzergah yok; LandXML'den yükleyin.";
                _geoIcerigi = null;
                _geoOnizleme.Text = "";
                _geoUyari.Text = "";
                OlcumHesapla();
                return;
            }
            // For example: "LandXML: hat.xml · Km … – … · 12 eleman, 4 PVI, 30 dever satırı", with
            // kilometre values formatted by KmMetni to two decimals.
            _guzergahBilgi.Text = (_xmlYolu != null ? "LandXML: " + Path.GetFileName(_xmlYolu) + "  ·  " : "")
                + "Km " + GuzergahNesnesi.KmMetni(g.BaslangicKm, 2) + " – " + GuzergahNesnesi.KmMetni(g.BitisKm, 2)
                + "  ·  " + g.Parcalar.Count + " eleman, " + g.Dusey.Count + " PVI, " + g.Dever.Satirlar.Count + " dever satırı";
            var uyarilar = new List<string>();
            // ProjeGeo can add its own warnings to the list; the checks below add more, and
            // Distinct removes repeats when they are joined.
            _geoIcerigi = VinAlc.ProjeGeo(g, uyarilar);
            // Fewer than two PVIs means no usable vertical profile, so the vertical table comes
            // out empty.
            if (g.Dusey.Count < 2)
                uyarilar.Add("Düşey (proje hattı) yok: düşey tablo boş.");
            if (g.Dever.Satirlar.Count == 0
                && g.Parcalar.Any(p => p.Tip == GuzergahParcaTipi.Kurp))
                uyarilar.Add("Dever tablosu boş: kurplarda dever 0 (önce Dever Hesapla).");
            // Turns CRLF into LF first and then LF into the platform newline, so text with either
            // line ending displays line by line without doubled breaks.
            _geoOnizleme.Text = _geoIcerigi.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
            // Warnings are shown in dark goldenrod; the text "Hazır." in the normal colour means
            // none were raised.
            _geoUyari.Text = uyarilar.Count == 0 ? "Hazır." : string.Join("  ·  ", uyarilar.Distinct());
            _geoUyari.ForeColor = uyarilar.Count == 0 ? SystemColors.ControlText : System.Drawing.Color.DarkGoldenrod;
            OlcumHesapla();
        }

        /// <summary>
        /// Replaces the survey with points read from an NCN file and leaves difference-list mode.
        /// An empty result is still kept; the user gets a message and the results are recomputed.
        /// </summary>
        private void NcnAc()
        {
            using (var dlg = new OpenFileDialog { Title = "Buraj öncesi ölçüm (NCN: No Y X [Z])", Filter = "NCN / nokta dosyası|*.ncn;*.txt;*.csv|Tüm dosyalar|*.*" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    _ncnNoktalari = VinAlc.NcnOku(dlg.FileName);
                    _ncnYolu = dlg.FileName;
                    _farkListesiModu = false;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "NCN okunamadı: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            if (_ncnNoktalari.Count == 0)
                MessageBox.Show(this, "Dosyada \"No Y X [Z]\" düzeninde nokta bulunamadı.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            OlcumHesapla();
        }

        /// <summary>
        /// Same flow as NcnAc, but for a difference list. In this mode OlcumHesapla ignores the
        /// route and the levelling files.
        /// </summary>
        private void FarkListesiAc()
        {
            using (var dlg = new OpenFileDialog { Title = "Fark listesi (km/1000  ofset_mm  kotfarkı_mm  no)", Filter = "Fark listesi|*.txt;*.csv|Tüm dosyalar|*.*" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    _ncnNoktalari = VinAlc.FarkListesiOku(dlg.FileName);
                    _ncnYolu = dlg.FileName;
                    _farkListesiModu = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "Fark listesi okunamadı: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            if (_ncnNoktalari.Count == 0)
                MessageBox.Show(this, "Dosyada \"km/1000 ofset kotfarkı [no]\" düzeninde satır bulunamadı.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            OlcumHesapla();
        }

        /// <summary>
        /// Base name for exports: the survey file name without extension, otherwise the route name,
        /// otherwise "olcum". For example, a survey at "…\hat1.ncn" gives
        /// "hat1_kaydirma_kaldirma.csv".
        /// </summary>
        private string OlcumAdi()
        {
            return _ncnYolu != null ? Path.GetFileNameWithoutExtension(_ncnYolu) : Guzergah?.Ad ?? "olcum";
        }

        /// <summary>
        /// Shows a message and returns false when no point in _sonuc is valid.
        /// </summary>
        private bool SonucVar()
        {
            if (_sonuc.Any(n => n.Gecerli)) return true;
            MessageBox.Show(this, "Hesaplanan ölçüm noktası yok.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }

        /// <summary>
        /// Adds one or more levelling files. Each file is read on its own, so one bad file does not
        /// stop the others. Files that give no elevations are listed as failed and are not added.
        /// </summary>
        private void NivelmanEkle()
        {
            using (var dlg = new OpenFileDialog
            {
                Title = "Nivelman dosyaları (Leica DNA .mdt / GSI)",
                Filter = "Nivelman|*.mdt;*.gsi|MDT|*.mdt|GSI|*.gsi|Tüm dosyalar|*.*",
                Multiselect = true,
            })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                var hatali = new List<string>();
                foreach (var yol in dlg.FileNames)
                {
                    try
                    {
                        var kotlar = VinAlc.NivelmanOku(yol);
                        if (kotlar.Count == 0) hatali.Add(Path.GetFileName(yol));
                        else _nivelmanlar.Add(new KeyValuePair<string, List<KeyValuePair<string, double>>>(yol, kotlar));
                    }
                    catch (Exception ex)
                    {
                        hatali.Add(Path.GetFileName(yol) + " (" + ex.Message + ")");
                    }
                }
                if (hatali.Count > 0)
                    MessageBox.Show(this, "Kot okunamayan dosyalar:\n" + string.Join("\n", hatali),
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            OlcumHesapla();
        }

        /// <summary>
        /// The single recompute path. It rebuilds _sonuc from the loaded points, refills the grid,
        /// and writes the summary line.
        /// </summary>
        private void OlcumHesapla()
        {
            // Dosya etiketleri
            _dosyaListesi.Items.Clear();
            if (_ncnYolu != null && _farkListesiModu)
            {
                _dosyaListesi.Items.Add("Fark listesi: " + _ncnYolu + "  (" + _ncnNoktalari.Count + " satır; güzergah ve nivelman kullanılmaz)");
            }
            else if (_ncnYolu != null)
            {
                _dosyaListesi.Items.Add("NCN: " + _ncnYolu + "  (" +
                    _ncnNoktalari.Count + " nokta, " + _ncnNoktalari.Count(n => !double.IsNaN(n.Kot)) + " kotlu)");
            }
            foreach (var kayit in _nivelmanlar)
                _dosyaListesi.Items.Add("Nivelman: " + kayit.Key + "  (" + kayit.Value.Count + " kot)");

            // Total of the counts returned by KotlariBirlestir over all levelling files, shown in
            // the summary.
            var sonYedi = 0;
            var g = Guzergah;
            // Difference-list mode works on the value returned by Kopyala, not on the loaded
            // point. The extra lift is subtracted from the height difference and the lift is its
            // negative. For example, KotFarkiMm 12 with an extra lift of 5 gives 7 and a lift of
            // −7, which is a lowering and is marked red.
            if (_farkListesiModu)
            {
                var ek = (double)_ekKaldirma.Value;
                _sonuc = _ncnNoktalari.Select(n =>
                {
                    var y = n.Kopyala();
                    y.KotFarkiMm -= ek;   // ek kaldırma: kot farkından düşülür
                    y.KaldirmaMm = -y.KotFarkiMm;
                    return y;
                }).ToList();
            }
            else
            {
                // NCN mode starts each pass from new objects that carry only No, Y, X, Kot and
                // KotKaynagi, so no value computed or merged in an earlier pass carries over.
                // Levelling elevations are merged first, then Hesapla runs if a route exists.
                _sonuc = _ncnNoktalari
                    .Select(n => new VinAlcNokta { No = n.No, Y = n.Y, X = n.X, Kot = n.Kot, KotKaynagi = n.KotKaynagi })
                    .ToList();
                foreach (var kayit in _nivelmanlar)
                    sonYedi += VinAlc.KotlariBirlestir(_sonuc, kayit.Value);
                if (g != null)
                    VinAlc.Hesapla(g, _sonuc, (double)_ekKaldirma.Value, (double)_enBuyukOfset.Value);
            }

            _tablo.Rows.Clear();
            var kirmizi = System.Drawing.Color.FromArgb(255, 200, 200);
            foreach (var n in _sonuc)
            {
                // Invalid points are greyed out. For valid points, only the lift cell of a
                // lowering (negative lift) gets a red background; a NaN lift is left uncoloured.
                var satir = _tablo.Rows[_tablo.Rows.Add(VinAlc.Degerler(n))];
                if (!n.Gecerli)
                    satir.DefaultCellStyle.ForeColor = SystemColors.GrayText;
                else if (!double.IsNaN(n.KaldirmaMm) && n.KaldirmaMm < 0)
                    satir.Cells[10].Style.BackColor = kirmizi; // indirme
            }

            var gecerli = _sonuc.Where(n => n.Gecerli).ToList();
            // Valid points whose lift is NaN have no elevation; they count toward shift but not
            // toward the lift range.
            var kotlu = gecerli.Where(n => !double.IsNaN(n.KaldirmaMm)).ToList();
            // Returns "-" for an empty sequence, otherwise "min … max mm" with one decimal; for
            // example, −3.2 and 4 give "-3.2 … 4.0 mm".
            string Ar(IEnumerable<double> degerler)
            {
                return !degerler.Any() ? "-" : degerler.Min().ToString("0.0", Inv) + " … " + degerler.Max().ToString("0.0", Inv) + " mm";
            }
            // The summary checks in this order: no survey loaded, then no route in NCN mode, then
            // the counts and ranges.
            if (_ncnYolu == null)
                _olcumOzet.Text = "Ölçüm NCN ya da fark listesi (TXT) dosyasını açın.";
            else if (g == null && !_farkListesiModu)
                _olcumOzet.Text = "Proje güzergahı seçilmedi.";
            else
                _olcumOzet.Text = gecerli.Count + "/" + _sonuc.Count + (_farkListesiModu ? " nokta" : " nokta güzergahta")
                    + (_nivelmanlar.Count > 0 ? ", nivelmandan " + sonYedi + " kot" : "")
                    + ", kaydırma " + Ar(gecerli.Select(n => n.KaydirmaMm))
                    + ", kaldırma " + Ar(kotlu.Select(n => n.KaldirmaMm))
                    + (gecerli.Count > kotlu.Count ? ", " + (gecerli.Count - kotlu.Count) + " noktada kot yok" : "");
        }

        /// <summary>
        /// Refuses null or empty content and suggests a cleaned default file name. It writes UTF-8
        /// without a BOM, adds a final newline, and reports write errors in a message box instead
        /// of throwing.
        /// </summary>
        private void Kaydet(string icerik, string filtre, string ad)
        {
            if (string.IsNullOrEmpty(icerik))
            {
                MessageBox.Show(this, "Kaydedilecek içerik yok.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            using (var dlg = new SaveFileDialog { Filter = filtre, FileName = DosyaAdi(ad) })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    File.WriteAllText(dlg.FileName, icerik + Environment.NewLine, new System.Text.UTF8Encoding(false));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "Kaydedilemedi: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        private static string DosyaAdi(string ad)
        {
            // Replaces each character that is invalid in a file name with '_'; for example, a
            // route named "A/B" becomes "A_B".
            foreach (var c in Path.GetInvalidFileNameChars()) ad = ad.Replace(c, '_');
            return ad;
        }

        /// <summary>
        /// Catches only ExternalException, the error raised when the clipboard cannot be used. The
        /// success text stays in the summary until the next recompute.
        /// </summary>
        private void Panoya(string metin)
        {
            try
            {
                Clipboard.SetText(metin);
                _olcumOzet.Text = _sonuc.Count + " satır panoya kopyalandı; Excel'e yapıştırabilirsiniz.";
            }
            catch (System.Runtime.InteropServices.ExternalException ex)
            {
                MessageBox.Show(this, "Panoya kopyalanamadı: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
