/*
 * Builds longitudinal profiles (boykesit) from a route and one or more triangulated surfaces, and
 * manages the profiles already stored on the selected route. The constructor keeps only routes
 * that have parts and surfaces that have triangles, lays out the dialog, and selects a route; that
 * selection fills the km boxes and the profile list through GuzergahDegisti. Olustur reads the km
 * range, the offsets and the checked surfaces, computes one YuzeyBoykesiti per surface and offset
 * pair, and either replaces a matching stored profile or appends a new one. Delete and rebind act
 * on the selected list rows, whose Tag holds the profile object. After a change to the route's
 * profile list, the form refreshes the list and invokes the _degisti callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// Güzergah + yüzey üçgen modeli üzerinden boykesit üretir (bkz. YuzeyBoykesiti.cs). Üretilen boykesit
    /// güzergahın boykesit listesine eklenir.
    /// </summary>
    [DesignerCategory("Code")]
    public class BoykesitOlusturForm : OlcekliForm
    {
        /// <summary>
        /// Creates a right-aligned, 100-pixel-wide text box for the km and offset fields; Satir
        /// uses the control's width to place the unit label that follows it.
        /// </summary>
        private static TextBox Kutu(string metin = "")
        {
            return new TextBox { Width = 100, Text = metin, TextAlign = HorizontalAlignment.Right };
        }

        /// <summary>
        /// Index i here matches item i in _guzergahKutu, because the constructor adds one combo
        /// item per route in the same order; SeciliGuzergah depends on that alignment.
        /// </summary>
        private readonly List<GuzergahNesnesi> _guzergahlar;
        /// <summary>
        /// Index i here matches item i in _yuzeyListesi; Olustur maps CheckedIndices back to
        /// surfaces through this alignment.
        /// </summary>
        private readonly List<YuzeyNesnesi> _yuzeyler;
        /// <summary>
        /// Called after the route's profile list changes; it may be null, so every call uses
        /// ?.Invoke.
        /// </summary>
        private readonly Action _degisti;

        private readonly ComboBox _guzergahKutu = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 250 };
        private readonly Label _guzergahBilgisi = new Label { AutoSize = true, ForeColor = SystemColors.GrayText };
        private readonly TextBox _basKmKutu = Kutu();
        private readonly TextBox _bitKmKutu = Kutu();
        private readonly TextBox _ofsetKutu = Kutu("0.00");
        private readonly CheckedListBox _yuzeyListesi = new CheckedListBox { CheckOnClick = true, IntegralHeight = false, Dock = DockStyle.Fill };
        private readonly ListView _boykesitListesi = new ListView
        {
            View = View.Details,
            FullRowSelect = true,
            GridLines = true,
            HideSelection = false,
            Dock = DockStyle.Fill
        };
        private readonly Label _durumLabel = new Label { AutoSize = false, ForeColor = Color.DarkBlue, Height = 34 };

        public BoykesitOlusturForm(IList<CizimNesnesi> nesneler, GuzergahNesnesi seciliGuzergah, Action degisti)
        {
            // Routes with no parts and surfaces with zero triangles are dropped here, so they
            // never appear in the combo box or the checklist.
            _guzergahlar = nesneler.OfType<GuzergahNesnesi>().Where(g => g.Parcalar.Count > 0).ToList();
            _yuzeyler = nesneler.OfType<YuzeyNesnesi>().Where(yz => yz.UcgenSayisi > 0).ToList();
            _degisti = degisti;

            Text = "Yüzeyden Boykesit Oluştur";
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(760, 560);
            MinimumSize = new Size(680, 480);

            // --- üst: güzergah + yüzey seçimi -------------------------------------------------
            var ust = new TableLayoutPanel { Dock = DockStyle.Top, Height = 230, ColumnCount = 2, Padding = new Padding(6) };
            ust.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 400f));
            ust.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));

            var solGrup = new GroupBox { Text = "Güzergah", Dock = DockStyle.Fill };
            // Running vertical position for the left group, captured by the local function Satir;
            // each row moves it down 28 pixels.
            int y = 22;

            // Places a caption at x=10 and the control at x=120 on the current row. An optional
            // gray suffix sits 4 pixels past the control's right edge, for example at 224 for a
            // 100-wide box.
            void Satir(string etiket, Control kontrol, string sonEk = null)
            {
                solGrup.Controls.Add(new Label { Text = etiket, Location = new Point(10, y + 3), AutoSize = true });
                kontrol.Location = new Point(120, y);
                solGrup.Controls.Add(kontrol);
                if (sonEk != null)
                {
                    solGrup.Controls.Add(new Label { Text = sonEk, Location = new Point(124 + kontrol.Width, y + 3), AutoSize = true, ForeColor = SystemColors.GrayText });
                }
                y += 28;
            }

            foreach (GuzergahNesnesi g in _guzergahlar)
            {
                // A route with a blank name still gets a placeholder entry, which keeps combo
                // indices aligned with _guzergahlar.
                _guzergahKutu.Items.Add(string.IsNullOrWhiteSpace(g.Ad) ? "(adsız güzergah)" : g.Ad);
            }

            Satir("Güzergah:", _guzergahKutu, null);
            // Satir has already advanced y by 28, so y-6 puts the info label 22 pixels below the
            // combo's top; the extra 14 below leaves room for it before the km rows.
            _guzergahBilgisi.Location = new Point(120, y - 6);
            solGrup.Controls.Add(_guzergahBilgisi);
            y += 14;

            Satir("Başlangıç km:", _basKmKutu, "(ör. 0+000)");
            Satir("Bitiş km:", _bitKmKutu, null);
            Satir("Ofset:", _ofsetKutu, "m");
            solGrup.Controls.Add(new Label
            {
                Text = "0.00 eksen; (-) sol, (+) sağ taraf (gidiş yönüne göre).\nBirden çok ofset için ';' ile ayırın: -10; 0; 10",
                Location = new Point(10, y),
                Size = new Size(370, 32),
                ForeColor = SystemColors.GrayText
            });
            ust.Controls.Add(solGrup, 0, 0);

            var sagGrup = new GroupBox { Text = "Yüzeyler (üçgen model)", Dock = DockStyle.Fill, Padding = new Padding(8, 6, 8, 8) };
            var yuzeyButonlari = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32, FlowDirection = FlowDirection.LeftToRight, Padding = new Padding(0, 4, 0, 0) };
            var hepsi = new Button { Text = "Hepsi", Width = 70 };
            var hicbiri = new Button { Text = "Hiçbiri", Width = 70 };
            hepsi.Click += delegate { for (int i = 0; i < _yuzeyListesi.Items.Count; i++) _yuzeyListesi.SetItemChecked(i, true); };
            hicbiri.Click += delegate { for (int i = 0; i < _yuzeyListesi.Items.Count; i++) _yuzeyListesi.SetItemChecked(i, false); };
            yuzeyButonlari.Controls.Add(hepsi);
            yuzeyButonlari.Controls.Add(hicbiri);

            for (int i = 0; i < _yuzeyler.Count; i++)
            {
                // Every surface starts checked, and each entry shows its triangle count in N0
                // format, for example "12,345" depending on the current culture.
                _yuzeyListesi.Items.Add(YuzeyAdi(_yuzeyler[i]) + "  (" + _yuzeyler[i].UcgenSayisi.ToString("N0") + " üçgen)", true);
            }

            sagGrup.Controls.Add(_yuzeyListesi);
            sagGrup.Controls.Add(yuzeyButonlari);
            ust.Controls.Add(sagGrup, 1, 0);

            // --- orta: mevcut boykesitler ----------------------------------------------------
            var boykesitGrup = new GroupBox { Text = "Güzergahtaki Boykesitler", Dock = DockStyle.Fill, Padding = new Padding(8, 6, 8, 8) };
            _boykesitListesi.Columns.Add("Ad", 150);
            _boykesitListesi.Columns.Add("Yüzey", 110);
            _boykesitListesi.Columns.Add("Ofset", 70);
            _boykesitListesi.Columns.Add("Başlangıç Km", 85, HorizontalAlignment.Right);
            _boykesitListesi.Columns.Add("Bitiş Km", 85, HorizontalAlignment.Right);
            _boykesitListesi.Columns.Add("Nokta", 55, HorizontalAlignment.Right);
            _boykesitListesi.Columns.Add("En Düşük", 70, HorizontalAlignment.Right);
            _boykesitListesi.Columns.Add("En Yüksek", 70, HorizontalAlignment.Right);

            var boykesitButonlari = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32, Padding = new Padding(0, 4, 0, 0) };
            var silButonu = new Button { Text = "Seçilenleri Sil", Width = 110 };
            var yenidenButonu = new Button { Text = "Yüzeye Yeniden Bağla", Width = 140 };
            new ToolTip().SetToolTip(yenidenButonu, "Boykesitler yüzey ve güzergah değiştikçe kendiliğinden güncellenir.\nYüzey silinip aynı adla yeniden yüklendiyse boykesiti yeni yüzeye bağlar.");
            silButonu.Click += delegate { SecilenleriSil(); };
            yenidenButonu.Click += delegate { SecilenleriYenidenHesapla(); };
            // The Delete key runs the same path as the "Seçilenleri Sil" button, including the
            // confirmation prompt.
            _boykesitListesi.KeyDown += delegate(object s, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Delete) SecilenleriSil();
            };
            boykesitButonlari.Controls.Add(silButonu);
            boykesitButonlari.Controls.Add(yenidenButonu);

            boykesitGrup.Controls.Add(_boykesitListesi);
            boykesitGrup.Controls.Add(boykesitButonlari);

            // --- alt: oluştur ---------------------------------------------------------------
            var altPanel = new Panel { Dock = DockStyle.Bottom, Height = 44, Padding = new Padding(8, 6, 8, 6) };
            var olusturButonu = new Button { Text = "Oluştur", Width = 100, Dock = DockStyle.Right, Font = new Font(Font, FontStyle.Bold) };
            var kapatButonu = new Button { Text = "Kapat", Width = 90, Dock = DockStyle.Right, DialogResult = DialogResult.Cancel };
            _durumLabel.Dock = DockStyle.Fill;
            olusturButonu.Click += delegate { Olustur(); };
            // The Fill-docked status label is added first so that the Right-docked buttons and the
            // 8-pixel spacer take their widths before it fills the rest.
            altPanel.Controls.Add(_durumLabel);
            altPanel.Controls.Add(olusturButonu);
            altPanel.Controls.Add(new Panel { Width = 8, Dock = DockStyle.Right });
            altPanel.Controls.Add(kapatButonu);
            AcceptButton = olusturButonu;
            CancelButton = kapatButonu;

            var merkez = new Panel { Dock = DockStyle.Fill, Padding = new Padding(6, 0, 6, 0) };
            merkez.Controls.Add(boykesitGrup);

            // The Fill panel is added before the Bottom and Top panels, so it receives only the
            // space those two leave.
            Controls.Add(merkez);
            Controls.Add(altPanel);
            Controls.Add(ust);

            // The handler is attached before SelectedIndex is set below, so the initial selection
            // already fills the km boxes, the info label and the profile list.
            _guzergahKutu.SelectedIndexChanged += delegate { GuzergahDegisti(); };

            // IndexOf returns -1 when the passed route is absent or was filtered out for having no
            // parts; Math.Max then falls back to the first route.
            int oncekiIndex = seciliGuzergah != null ? _guzergahlar.IndexOf(seciliGuzergah) : -1;
            if (_guzergahKutu.Items.Count > 0) _guzergahKutu.SelectedIndex = Math.Max(0, oncekiIndex);

            if (_guzergahlar.Count == 0)
            {
                Durum("Çizimde güzergah yok. Önce bir güzergah çizin ya da yükleyin.", hata: true);
            }
            else if (_yuzeyler.Count == 0)
            {
                Durum("Çizimde üçgenlenmiş yüzey yok. Önce Yüzey menüsünden bir yüzey oluşturun.", hata: true);
            }
            else
            {
                Durum("Güzergahı, ofseti ve yüzeyleri seçip Oluştur'a basın.", hata: false);
            }
            // Only the create button depends on having both routes and surfaces; delete and rebind
            // return early when there is no selected route or row.
            olusturButonu.Enabled = _guzergahlar.Count > 0 && _yuzeyler.Count > 0;
        }

        private static string YuzeyAdi(YuzeyNesnesi yuzey)
        {
            return YuzeyBoykesiti.YuzeyAdiAl(yuzey);
        }

        /// <summary>
        /// NaN becomes an empty cell instead of "NaN". Invariant culture always gives a dot
        /// decimal, for example 12.3456 with "0.000" gives "12.346".
        /// </summary>
        private static string Sayi(double deger, string bicim = "0.000")
        {
            return double.IsNaN(deger) ? "" : deger.ToString(bicim, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The bounds check returns null when nothing is selected (index -1), for example when the
        /// combo box is empty.
        /// </summary>
        private GuzergahNesnesi SeciliGuzergah()
        {
            return _guzergahKutu.SelectedIndex >= 0 && _guzergahKutu.SelectedIndex < _guzergahlar.Count
                ? _guzergahlar[_guzergahKutu.SelectedIndex]
                : null;
        }

        private void Durum(string metin, bool hata)
        {
            _durumLabel.Text = metin;
            _durumLabel.ForeColor = hata ? Color.Firebrick : Color.DarkBlue;
        }

        /// <summary>
        /// Switching routes resets both km boxes to the route's full range, so any values typed for
        /// the previous route are overwritten.
        /// </summary>
        private void GuzergahDegisti()
        {
            GuzergahNesnesi guzergah = SeciliGuzergah();
            if (guzergah == null) return;

            _basKmKutu.Text = GuzergahNesnesi.KmMetni(guzergah.BaslangicKm, 3);
            _bitKmKutu.Text = GuzergahNesnesi.KmMetni(guzergah.BitisKm, 3);
            _guzergahBilgisi.Text = GuzergahNesnesi.KmMetni(guzergah.BaslangicKm, 3) + " - " + GuzergahNesnesi.KmMetni(guzergah.BitisKm, 3) +
                "   (" + Sayi(guzergah.ToplamUzunluk, "0.00") + " m)";
            ListeyiDoldur();
        }

        /// <summary>
        /// Rebuilds the list from the selected route's Boykesitler. Each row's Tag holds the
        /// YuzeyBoykesiti itself, and SeciliBoykesitler reads the objects back from it; with no
        /// route, the list is just cleared.
        /// </summary>
        private void ListeyiDoldur()
        {
            GuzergahNesnesi guzergah = SeciliGuzergah();

            _boykesitListesi.BeginUpdate();
            _boykesitListesi.Items.Clear();
            if (guzergah != null)
            {
                foreach (YuzeyBoykesiti bk in guzergah.Boykesitler)
                {
                    var item = new ListViewItem(new string[]
                    {
                        bk.Ad,
                        bk.YuzeyAdi,
                        YuzeyBoykesiti.OfsetMetni(bk.Ofset),
                        GuzergahNesnesi.KmMetni(bk.BaslangicKm, 3),
                        GuzergahNesnesi.KmMetni(bk.BitisKm, 3),
                        bk.NoktaSayisi.ToString(),
                        Sayi(bk.EnDusukKot, "0.000"),
                        Sayi(bk.EnYuksekKot, "0.000")
                    }) { Tag = bk };
                    _boykesitListesi.Items.Add(item);
                }
            }
            _boykesitListesi.EndUpdate();
        }

        /// <summary>Ofset kutusundaki ';' ile ayrılmış değerleri çözer.</summary>
        private bool OfsetleriOku(out List<double> ofsetler)
        {
            // A whitespace-only piece is skipped, but any unparsable piece fails the whole read.
            // Offsets within 1e-6 of one already taken are dropped, so "-10; 0; 10; 0" yields
            // [-10, 0, 10]. An empty box or one holding only ";" yields no values, and the method
            // returns false.
            ofsetler = new List<double>();
            foreach (string parca in _ofsetKutu.Text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (string.IsNullOrWhiteSpace(parca)) continue;
                double deger;
                if (!NcnDosyasi.SayiOku(parca, out deger)) return false;
                if (!ofsetler.Any(o => Math.Abs(o - deger) < 1e-6)) ofsetler.Add(deger);
            }
            return ofsetler.Count > 0;
        }

        private void Olustur()
        {
            GuzergahNesnesi guzergah = SeciliGuzergah();
            if (guzergah == null) return;

            double basKm, bitKm;
            // The range must be strictly increasing: equal start and end km are rejected along
            // with unparsable text.
            if (!EnkesitOlusturForm.KmOku(_basKmKutu.Text, out basKm) || !EnkesitOlusturForm.KmOku(_bitKmKutu.Text, out bitKm) || bitKm <= basKm)
            {
                Durum("Başlangıç ve bitiş kilometresi sayı olmalı; bitiş başlangıçtan büyük olmalı.", hata: true);
                return;
            }
            List<double> ofsetler;
            if (!OfsetleriOku(out ofsetler))
            {
                Durum("Ofset bir sayı olmalı (ör. 0.00, -5, 7.5). Birden çok ofset ';' ile ayrılır.", hata: true);
                return;
            }

            // Checked indices are positions in the checklist, which match positions in _yuzeyler.
            var secilenYuzeyler = _yuzeyListesi.CheckedIndices.Cast<int>().Select(i => _yuzeyler[i]).ToList();
            if (secilenYuzeyler.Count == 0)
            {
                Durum("En az bir yüzey seçin.", hata: true);
                return;
            }

            // Marks the profile as covering the whole route when both typed ends are within 0.001
            // of the route's own start and end km. The boxes are filled with three decimals, so
            // untouched defaults pass this test.
            bool tumGuzergah = Math.Abs(basKm - guzergah.BaslangicKm) < 0.001 && Math.Abs(bitKm - guzergah.BitisKm) < 0.001;
            int eklenen = 0, guncellenen = 0;
            var bosKalan = new List<string>();

            // The wait cursor is restored in finally, even if Hesapla throws partway through the
            // loop.
            Cursor oncekiImlec = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                foreach (YuzeyNesnesi yuzey in secilenYuzeyler)
                {
                    // One profile is attempted per surface and offset pair, so 2 checked surfaces
                    // and 3 offsets give up to 6 profiles.
                    foreach (double ofset in ofsetler)
                    {
                        string yuzeyAdi = YuzeyAdi(yuzey);
                        var bk = new YuzeyBoykesiti
                        {
                            Ad = YuzeyBoykesiti.VarsayilanAd(yuzeyAdi, ofset),
                            YuzeyAdi = yuzeyAdi,
                            Ofset = ofset,
                            BaslangicKm = basKm,
                            BitisKm = bitKm,
                            TumGuzergah = tumGuzergah
                        };
                        bk.Hesapla(guzergah, yuzey);

                        // A result with fewer than two points is treated as not crossing the
                        // route. It is reported in the summary and never stored.
                        if (bk.NoktaSayisi < 2)
                        {
                            bosKalan.Add(yuzeyAdi + " / " + YuzeyBoykesiti.OfsetMetni(ofset));
                            continue;
                        }

                        // An existing profile matches on surface name plus an offset within 1e-6,
                        // not on profile name. A replacement therefore takes the new km range but
                        // keeps the old name.
                        int varOlanIndex = guzergah.Boykesitler.FindIndex(b => b.YuzeyAdi == yuzeyAdi && Math.Abs(b.Ofset - ofset) < 1e-6);
                        if (varOlanIndex >= 0)
                        {
                            // Aynı yüzey+ofset zaten varsa mevcut kaydı üzerine yaz: ad aynı kalsın.
                            bk.Ad = guzergah.Boykesitler[varOlanIndex].Ad;
                            guzergah.Boykesitler[varOlanIndex] = bk;
                            guncellenen++;
                        }
                        else
                        {
                            guzergah.Boykesitler.Add(bk);
                            eklenen++;
                        }
                    }
                }
            }
            finally
            {
                Cursor.Current = oncekiImlec;
            }

            // The callback fires only when something was actually added or replaced; surface and
            // offset pairs that produced no crossing alone do not count.
            ListeyiDoldur();
            if (eklenen + guncellenen > 0) _degisti?.Invoke();

            string ozet = eklenen.ToString() + " boykesit eklendi" + (guncellenen > 0 ? ", " + guncellenen.ToString() + " boykesit güncellendi" : "") + ".";
            if (bosKalan.Count > 0) ozet += "  Güzergahla kesişmeyen: " + string.Join(", ", bosKalan);
            // The status shows in the error color only when nothing was added or updated; the list
            // of non-crossing pairs is appended either way.
            Durum(ozet, hata: eklenen + guncellenen == 0);
        }

        private List<YuzeyBoykesiti> SeciliBoykesitler()
        {
            // Relies on every row's Tag being the YuzeyBoykesiti set in ListeyiDoldur.
            return _boykesitListesi.SelectedItems.Cast<ListViewItem>().Select(i => (YuzeyBoykesiti)i.Tag).ToList();
        }

        private void SecilenleriSil()
        {
            GuzergahNesnesi guzergah = SeciliGuzergah();
            var secilenler = SeciliBoykesitler();
            if (guzergah == null || secilenler.Count == 0) return;
            if (MessageBox.Show(this, secilenler.Count + " boykesit silinsin mi?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            // Removes the route's entries that are the same objects as the selected rows' Tags.
            // The list is then rebuilt from the route, so the rows and the data stay in step.
            guzergah.Boykesitler.RemoveAll(secilenler.Contains);
            ListeyiDoldur();
            _degisti?.Invoke();
            Durum(secilenler.Count + " boykesit silindi.", hata: false);
        }

        private void SecilenleriYenidenHesapla()
        {
            GuzergahNesnesi guzergah = SeciliGuzergah();
            var secilenler = SeciliBoykesitler();
            if (guzergah == null || secilenler.Count == 0) return;

            // Rebinds against every surface the form kept, not just the checked ones. The callback
            // and the refresh run even when no profile found its surface.
            List<string> eslesmeyen = YenidenHesapla(guzergah, secilenler, _yuzeyler);
            ListeyiDoldur();
            _degisti?.Invoke();

            Durum(eslesmeyen.Count == 0
                ? secilenler.Count + " boykesit yüzeyine yeniden bağlandı."
                : "Yüzeyi çizimde bulunamayan boykesitler değişmedi: " + string.Join(", ", eslesmeyen), hata: eslesmeyen.Count > 0);
        }

        /// <summary>
        /// Boykesitleri, aynı adlı yüzeyin çizimdeki kopyasına yeniden bağlar ve günceller.
        /// Çizimde olmayan yüzeye bağlanan kayıt olduğu gibi kalır.
        /// </summary>
        /// <returns>Çizimde eşleşen yüzeyi bulunamayıp olduğu gibi kalan boykesitlerin adları.</returns>
        public static List<string> YenidenHesapla(GuzergahNesnesi guzergah, IEnumerable<YuzeyBoykesiti> boykesitler, IList<YuzeyNesnesi> yuzeyler)
        {
            // Works on a copy of the passed sequence. Each profile takes the first surface whose
            // name from YuzeyAdiAl equals its stored YuzeyAdi; with duplicate surface names, the
            // earlier one in the list wins. Profiles with no match keep their current state, and
            // their names are returned. A matched profile goes through YenidenBagla, is given the
            // new Yuzey, and then Guncelle, in that order.
            var eslesmeyen = new List<string>();
            foreach (YuzeyBoykesiti bk in boykesitler.ToList())
            {
                YuzeyNesnesi yuzey = yuzeyler.FirstOrDefault(y => YuzeyAdi(y) == bk.YuzeyAdi);
                if (yuzey == null)
                {
                    eslesmeyen.Add(bk.Ad);
                    continue;
                }
                bk.YenidenBagla();
                bk.Yuzey = yuzey;
                bk.Guncelle();
            }
            return eslesmeyen;
        }
    }
}
