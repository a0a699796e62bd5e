using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// Profil görünümünün özellikleri: görünümün kendi ayarları (ad, şablon, aralık, profiller), altındaki bantlar
    /// (şablonunkiler ya da görünüme özel bant seti) ve kazı/dolgu taramaları. Değişiklikler görünüme hemen uygulanır
    /// ve her değişiklikte verilen işlevle çizim yenilenir.
    /// </summary>
    [DesignerCategory("Code")]
    public class ProfilGorunumuOzellikleriForm : OlcekliForm
    {
        /// <summary>
        /// Turns band types into their display names for the list.
        /// </summary>
        private static readonly TypeConverter BantTuruCevirici = new TurkceEnumConverter(typeof(BantTuru));

        private readonly BoykesitGorunumNesnesi _gorunum;
        /// <summary>
        /// A callback, not a flag. It is invoked after every change so the drawing is redrawn.
        /// </summary>
        private readonly Action _degisti;
        private readonly CheckBox _sablonBantlari = new CheckBox { Text = "Şablonun bantlarını kullan", AutoSize = true, Dock = DockStyle.Top };
        private readonly ListBox _bantListesi = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly PropertyGrid _bantIzgarasi = Izgara();
        private readonly ListBox _taramaListesi = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly PropertyGrid _taramaIzgarasi = Izgara();
        private readonly List<Button> _bantDugmeleri = new List<Button>();

        public ProfilGorunumuOzellikleriForm(BoykesitGorunumNesnesi gorunum, Action degisti)
        {
            _gorunum = gorunum;
            _degisti = degisti;
            Text = "Profil Görünümü Özellikleri" + (string.IsNullOrWhiteSpace(gorunum.Ad) ? "" : " - " + gorunum.Ad);
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(720, 520);
            MinimumSize = new Size(560, 400);
            MinimizeBox = false;
            ShowInTaskbar = false;

            var sekmeler = new TabControl { Dock = DockStyle.Fill };
            var genel = new TabPage("Görünüm") { Padding = new Padding(6) };
            var izgara = Izgara();
            izgara.SelectedObject = gorunum;
            izgara.PropertyValueChanged += (s, e) => Degisti();
            genel.Controls.Add(izgara);

            var bantlar = new TabPage("Bantlar") { Padding = new Padding(6) };
            var bantDugmeleri = DugmeSatiri(
                ("Ekle", () => BantEkle()), ("Sil", () => BantSil()), ("Yukarı", () => BantTasi(-1)), ("Aşağı", () => BantTasi(1)));
            _bantDugmeleri.AddRange(bantDugmeleri.Controls.OfType<Button>());
            bantlar.Controls.Add(Bolunmus(_bantListesi, _bantIzgarasi));
            bantlar.Controls.Add(bantDugmeleri);
            // Added in this order so that the Top checkbox and the Bottom buttons claim their
            // edges before the Fill panel.
            bantlar.Controls.Add(_sablonBantlari);

            var taramalar = new TabPage("Taramalar") { Padding = new Padding(6) };
            taramalar.Controls.Add(Bolunmus(_taramaListesi, _taramaIzgarasi));
            taramalar.Controls.Add(DugmeSatiri(
                ("Kazı Ekle", () => TaramaEkle(TaramaAlaniTuru.Kazi)), ("Dolgu Ekle", () => TaramaEkle(TaramaAlaniTuru.Dolgu)), ("Sil", () => TaramaSil())));
            sekmeler.TabPages.AddRange(new[] { genel, bantlar, taramalar });

            var alt = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(0, 6, 6, 0) };
            var kapat = new Button { Text = "Kapat", Size = new Size(80, 26), DialogResult = DialogResult.OK };
            alt.Controls.Add(kapat);
            AcceptButton = kapat;
            CancelButton = kapat;
            Controls.Add(sekmeler);
            Controls.Add(alt);

            // A null BantSeti means the view uses its template's bands.
            _sablonBantlari.Checked = gorunum.BantSeti == null;
            _sablonBantlari.CheckedChanged += (s, e) =>
            {
                // Unchecking copies each template band, so later edits never touch the template.
                // Checking drops the view's own set.
                _gorunum.BantSeti = _sablonBantlari.Checked ? null
                    : (_gorunum.Sablon().Bantlar ?? new List<BantTanimi>()).Select(b => b.Kopyala()).ToList();
                BantlariDoldur(0);
                Degisti();
            };
            _bantListesi.SelectedIndexChanged += (s, e) => _bantIzgarasi.SelectedObject = SeciliBant();
            // Refilled so the list text reflects title or type edits. The current row stays
            // selected.
            _bantIzgarasi.PropertyValueChanged += (s, e) => { BantlariDoldur(_bantListesi.SelectedIndex); Degisti(); };
            _taramaListesi.SelectedIndexChanged += (s, e) =>
                _taramaIzgarasi.SelectedObject = _taramaListesi.SelectedIndex >= 0 ? _gorunum.Taramalar[_taramaListesi.SelectedIndex] : null;
            _taramaIzgarasi.PropertyValueChanged += (s, e) => { TaramalariDoldur(_taramaListesi.SelectedIndex); Degisti(); };
            BantlariDoldur(0);
            TaramalariDoldur(0);
        }

        private static PropertyGrid Izgara() =>
            new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, PropertySort = PropertySort.NoSort };

        /// <summary>Solda liste, sağda seçilenin ayarları.</summary>
        private static Panel Bolunmus(ListBox liste, PropertyGrid izgara)
        {
            var panel = new Panel { Dock = DockStyle.Fill };
            // Added after the Fill grid, so the list takes the left edge first.
            liste.Dock = DockStyle.Left;
            liste.Width = 260;
            panel.Controls.Add(izgara);
            panel.Controls.Add(liste);
            return panel;
        }

        private static FlowLayoutPanel DugmeSatiri(params (string Metin, Action Eylem)[] dugmeler)
        {
            var satir = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, Padding = new Padding(0, 4, 0, 0) };
            foreach (var (metin, eylem) in dugmeler)
            {
                var dugme = new Button { Text = metin, AutoSize = true };
                dugme.Click += (s, e) => eylem();
                satir.Controls.Add(dugme);
            }
            return satir;
        }

        private void Degisti()
        {
            _degisti?.Invoke();
        }

        /// <summary>Görünümde gösterilen bantlar: görünüme özel set ya da (salt okunur) şablonunki.</summary>
        private List<BantTanimi> Bantlar() => _gorunum.BantSeti ?? _gorunum.Sablon().Bantlar ?? new List<BantTanimi>();

        private BantTanimi SeciliBant()
        {
            var bantlar = Bantlar();
            return _bantListesi.SelectedIndex >= 0 && _bantListesi.SelectedIndex < bantlar.Count ? bantlar[_bantListesi.SelectedIndex] : null;
        }

        private void BantlariDoldur(int secilecek)
        {
            bool ozel = _gorunum.BantSeti != null;
            _bantListesi.Items.Clear();
            foreach (BantTanimi b in Bantlar())
                _bantListesi.Items.Add(BantTuruCevirici.ConvertToString(b.Tur) + (string.IsNullOrWhiteSpace(b.Baslik) ? "" : " - " + b.Baslik));
            // Clamped to the item range. For example, 5 with 3 items selects index 2, and -1
            // selects 0.
            if (_bantListesi.Items.Count > 0) _bantListesi.SelectedIndex = Math.Max(0, Math.Min(secilecek, _bantListesi.Items.Count - 1));
            _bantIzgarasi.SelectedObject = SeciliBant();
            // The template's bands are shown read-only. Disabling the grid and the buttons is what
            // keeps the band actions away from a null BantSeti.
            _bantIzgarasi.Enabled = ozel;
            foreach (Button dugme in _bantDugmeleri) dugme.Enabled = ozel;
        }

        private void BantEkle()
        {
            // Inserted after the selection. With no selection (-1) it goes to the top.
            int sira = _bantListesi.SelectedIndex + 1;
            _gorunum.BantSeti.Insert(sira, new BantTanimi(BantTuru.AraziKotu, "Arazi Kotu", 15, 2));
            BantlariDoldur(sira);
            Degisti();
        }

        private void BantSil()
        {
            int sira = _bantListesi.SelectedIndex;
            if (sira < 0) return;
            _gorunum.BantSeti.RemoveAt(sira);
            // Keeping the same index selects the following band, or the new last band after
            // BantlariDoldur clamps it.
            BantlariDoldur(sira);
            Degisti();
        }

        private void BantTasi(int yon)
        {
            // yon is -1 for up and +1 for down. A move past either end does nothing.
            int sira = _bantListesi.SelectedIndex, yeni = sira + yon;
            if (sira < 0 || yeni < 0 || yeni >= _gorunum.BantSeti.Count) return;
            BantTanimi bant = _gorunum.BantSeti[sira];
            _gorunum.BantSeti.RemoveAt(sira);
            _gorunum.BantSeti.Insert(yeni, bant);
            BantlariDoldur(yeni);
            Degisti();
        }

        private void TaramalariDoldur(int secilecek)
        {
            _taramaListesi.Items.Clear();
            // A view with no hatch list shows an empty list.
            foreach (ProfilTaramasi t in _gorunum.Taramalar ?? new List<ProfilTaramasi>())
                _taramaListesi.Items.Add((t.Tur == TaramaAlaniTuru.Kazi ? "Kazı" : "Dolgu") + " - "
                    + (string.IsNullOrWhiteSpace(t.Boykesit) ? "ilk boykesit" : t.Boykesit) + ", saydamlık %" + t.Saydamlik);
            // With no item left, the grid is cleared so it does not keep showing a removed hatch.
            if (_taramaListesi.Items.Count > 0) _taramaListesi.SelectedIndex = Math.Max(0, Math.Min(secilecek, _taramaListesi.Items.Count - 1));
            else _taramaIzgarasi.SelectedObject = null;
        }

        private void TaramaEkle(TaramaAlaniTuru tur)
        {
            // Created on first use.
            if (_gorunum.Taramalar == null) _gorunum.Taramalar = new List<ProfilTaramasi>();
            _gorunum.Taramalar.Add(new ProfilTaramasi { Tur = tur });
            TaramalariDoldur(_gorunum.Taramalar.Count - 1);
            Degisti();
        }

        private void TaramaSil()
        {
            int sira = _taramaListesi.SelectedIndex;
            if (sira < 0) return;
            _gorunum.Taramalar.RemoveAt(sira);
            TaramalariDoldur(sira);
            Degisti();
        }
    }
}
