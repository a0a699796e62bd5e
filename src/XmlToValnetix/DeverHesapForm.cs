/*
 * Shows a dialog where the user switches between railway and road dever settings, edits them in a
 * property grid, and sees the resulting table. The constructor seeds both settings objects from
 * the route and its design criteria, builds the layout, picks the starting mode and then runs
 * Hesapla once. Every later radio toggle or grid edit runs Hesapla again. Hesapla rebuilds Tablo,
 * the diagram and the warning list from scratch, so after the dialog closes Tablo and Hiz reflect
 * the last edit.
 */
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
    /// Dever hesabı penceresi: demiryolu (mm) ya da karayolu (%) ayarları ızgarada verilir; güzergahın kurplarından
    /// dever tablosu her değişiklikte <see cref="DeverHesap"/> ile hesaplanır, diyagramda ve uyarı listesinde gösterilir.
    /// Başlangıç ayarları güzergahın (yoksa çizimdeki ilk) tasarım kriter setinden, tasarım hızındaki satırdan alınır.
    /// </summary>
    [DesignerCategory("Code")]
    public class DeverHesapForm : OlcekliForm
    {
        private readonly GuzergahNesnesi _guzergah;
        /// <summary>
        /// Both settings objects live for the whole dialog, so switching modes back and forth keeps
        /// the edits made in each.
        /// </summary>
        private readonly DemiryoluDeverAyarlari _demiryolu = new DemiryoluDeverAyarlari();
        private readonly KarayoluDeverAyarlari _karayolu = new KarayoluDeverAyarlari();
        /// <summary>
        /// Both radio buttons sit in the same panel, so checking one unchecks the other.
        /// </summary>
        private readonly RadioButton _demiryoluSecim = new RadioButton { Text = "Demiryolu (dever, mm)", AutoSize = true, Margin = new Padding(3, 6, 12, 0) };
        private readonly RadioButton _karayoluSecim = new RadioButton { Text = "Karayolu (taraf eğimi, %)", AutoSize = true, Margin = new Padding(3, 6, 12, 0) };
        private readonly Label _ozet = new Label { AutoSize = true, Margin = new Padding(12, 8, 0, 0) };
        private readonly PropertyGrid _izgara = new PropertyGrid { Dock = DockStyle.Left, Width = 330, ToolbarVisible = false, PropertySort = PropertySort.Categorized };
        private readonly DeverDiyagrami _diyagram = new DeverDiyagrami { Dock = DockStyle.Fill };
        private readonly ListBox _uyarilar = new ListBox { Dock = DockStyle.Bottom, Height = 96, HorizontalScrollbar = true };

        /// <summary>Hesaplanan dever tablosu (güzergahın livre hızları ve elle deverleriyle).</summary>
        public DeverTablosu Tablo { get; private set; }

        /// <summary>Hesapta kullanılan hız (km/sa).</summary>
        public double Hiz => _karayoluSecim.Checked ? _karayolu.Hiz : _demiryolu.Hiz;

        public DeverHesapForm(GuzergahNesnesi guzergah, IEnumerable<CizimStili> stiller)
        {
            _guzergah = guzergah;
            // Uses the route's own criteria set, or else the first design criteria entry among the
            // drawing styles. It may be null, and then KriterdenAl receives null below.
            var kriterler = guzergah.Kriterler ?? (stiller ?? Enumerable.Empty<CizimStili>()).OfType<TasarimKriterleri>().FirstOrDefault();
            // Speed is taken over only when positive; otherwise the settings keep their own
            // default speed. This must run before the Satir lookups, which pick the criteria row
            // for that speed.
            if (guzergah.TasarimHizi > 0) _demiryolu.Hiz = _karayolu.Hiz = guzergah.TasarimHizi;
            _demiryolu.KriterdenAl(kriterler?.Satir(_demiryolu.Hiz));
            _karayolu.KriterdenAl(kriterler?.Satir(_karayolu.Hiz));
            _demiryolu.Ekartman = guzergah.Dever.Ekartman;
            _karayolu.NormalBombe = guzergah.Dever.NormalBombe;
            _karayolu.DonmeEkseni = guzergah.Dever.DonmeEkseni;
            // An existing table decides the mode by its stored type. Without rows, a percent unit
            // in the criteria selects road. With no criteria the comparison is false, so railway
            // is used.
            bool karayolu = guzergah.Dever.Satirlar.Count > 0 ? guzergah.Dever.Karayolu : kriterler?.DeverBirimi == DeverBirimi.Yuzde;

            Text = "Dever Hesabı" + (string.IsNullOrWhiteSpace(guzergah.Ad) ? "" : " - " + guzergah.Ad);
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(1000, 560);
            MinimumSize = new Size(720, 420);
            MinimizeBox = false;
            ShowInTaskbar = false;

            var ust = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32, Padding = new Padding(6, 2, 0, 0) };
            ust.Controls.AddRange(new Control[] { _demiryoluSecim, _karayoluSecim, _ozet });
            var alt = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(0, 6, 6, 0) };
            var iptal = new Button { Text = "İptal", Size = new Size(80, 26), DialogResult = DialogResult.Cancel };
            var tamam = new Button { Text = "Tamam", Size = new Size(80, 26), DialogResult = DialogResult.OK };
            alt.Controls.Add(iptal);
            alt.Controls.Add(tamam);
            AcceptButton = tamam;
            CancelButton = iptal;

            // The fill control is added first. Docking is laid out from the last added control, so
            // the top and bottom bars span the full width, the grid takes the left side, the
            // warning list sits under the diagram only, and the diagram fills the rest.
            Controls.Add(_diyagram);
            Controls.Add(_uyarilar);
            Controls.Add(_izgara);
            Controls.Add(ust);
            Controls.Add(alt);

            (karayolu ? _karayoluSecim : _demiryoluSecim).Checked = true;
            // One handler is enough because toggling either button changes this one's Checked
            // state. A second handler would compute twice per switch.
            _demiryoluSecim.CheckedChanged += (s, e) => Hesapla();
            _izgara.PropertyValueChanged += (s, e) => Hesapla();
            Hesapla();
        }

        private void Hesapla()
        {
            bool karayolu = _karayoluSecim.Checked;
            // The grid is pointed at the active mode's settings on every pass, so a mode switch
            // also swaps what is being edited.
            _izgara.SelectedObject = karayolu ? (object)_karayolu : _demiryolu;
            var dever = _guzergah.Dever;
            // The road calculation needs only its settings. The railway one also gets the route's
            // lookups for livre speed and manually entered dever.
            DeverHesapSonucu sonuc = karayolu ? DeverHesap.Karayolu(_guzergah, _karayolu)
                : DeverHesap.Demiryolu(_guzergah, _demiryolu, dever.LivreHiziAl, dever.ElleDeverAl);
            // Parameters of both modes are stored whatever the type, so a saved table keeps the
            // inactive mode's values too.
            var tablo = new DeverTablosu
            {
                Tur = karayolu ? DeverTuru.Karayolu : DeverTuru.Demiryolu,
                Ekartman = _demiryolu.Ekartman,
                NormalBombe = _karayolu.NormalBombe,
                DonmeEkseni = _karayolu.DonmeEkseni,
                DonenGenislik = _karayolu.SeritGenisligi * Math.Max(1, _karayolu.TaraftakiSeritSayisi)
            };
            tablo.Satirlar.AddRange(sonuc.Satirlar);
            tablo.LivreHizlari.AddRange(dever.LivreHizlari.Select(l => l.Kopyala()));
            tablo.ElleDeverler.AddRange(dever.ElleDeverler.Select(d => d.Kopyala()));
            // Replaced on every recompute; the dialog never restores an earlier table, even after
            // Cancel.
            Tablo = tablo;

            _diyagram.Guzergah = _guzergah;
            _diyagram.Satirlar = tablo.Satirlar;
            _diyagram.Karayolu = karayolu;
            _diyagram.Invalidate();
            _uyarilar.Items.Clear();
            foreach (var uyari in sonuc.Uyarilar)
                _uyarilar.Items.Add("Km " + GuzergahNesnesi.KmMetni(uyari.Km, 2) + ": " + uyari.Metin);
            _ozet.Text = sonuc.KurpSayisi + " kurp, " + tablo.Satirlar.Count + " dever satırı, " + sonuc.Uyarilar.Count + " uyarı";
        }
    }
}
