/*
 * Lets the user choose a projection system and, when that system has zones, one of its zones; a
 * zone can also be picked by clicking a longitude on DilimHaritasiForm. The system combo box and
 * the enum array share one order. Zones are fetched from ProjeksiyonBilgisi for the current system
 * on every read, and SecilenSistem and SecilenDilim expose the choice once the dialog closes. An
 * OK close is refused while a required zone is missing, and UcDereceDom and AltiDereceDom turn a
 * longitude into the central meridian of its 3° or 6° zone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Projeksiyon;

namespace XmlToValnetix
{
    /// <summary>
    /// Çizimin koordinat sistemi (durum çubuğundaki koordinat sistemi etiketi): projeksiyon sistemi ve
    /// dilimi seçilir; dilimin orta meridyeni Dilim Haritası'ndan da bulunabilir.
    /// </summary>
    [DesignerCategory("Code")]
    public class KoordinatSistemiForm : OlcekliForm
    {
        private readonly ComboBox _sistemKutu = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(110, 12), Size = new Size(330, 21) };
        private readonly ComboBox _dilimKutu = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(110, 44), Size = new Size(330, 21) };
        private readonly Button _haritaDugmesi = new Button { Text = "Dilim Haritası (DOM Bul)...", Location = new Point(110, 74), Size = new Size(180, 26) };
        /// <summary>
        /// Every ProjeksiyonSistemi value in enum order; the system combo box is filled in this
        /// same order, so a combo index is also an index into this array.
        /// </summary>
        private readonly ProjeksiyonSistemi[] _sistemler = (ProjeksiyonSistemi[])Enum.GetValues(typeof(ProjeksiyonSistemi));

        /// <summary>
        /// Falls back to the first system while nothing is selected (SelectedIndex -1), so a system
        /// is returned even before a choice is made.
        /// </summary>
        public ProjeksiyonSistemi SecilenSistem => _sistemler[Math.Max(0, _sistemKutu.SelectedIndex)];

        public DilimBilgisi? SecilenDilim
        {
            get
            {
                IReadOnlyList<DilimBilgisi> dilimler = ProjeksiyonBilgisi.DilimleriGetir(SecilenSistem);
                // The combo index is trusted only when it falls inside the current system's zone
                // list; any other index yields null.
                return _dilimKutu.SelectedIndex >= 0 && _dilimKutu.SelectedIndex < dilimler.Count ? dilimler[_dilimKutu.SelectedIndex] : (DilimBilgisi?)null;
            }
        }

        public KoordinatSistemiForm(ProjeksiyonSistemi sistem, DilimBilgisi? dilim)
        {
            Text = "Koordinat Sistemi";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(452, 150);
            foreach (ProjeksiyonSistemi s in _sistemler) _sistemKutu.Items.Add(ProjeksiyonBilgisi.GoruntuAdiGetir(s));
            Button tamam = new Button { Text = "Tamam", Location = new Point(284, 114), Size = new Size(75, 26), DialogResult = DialogResult.OK };
            Button iptal = new Button { Text = "İptal", Location = new Point(365, 114), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[]
            {
                new Label { Text = "Sistem:", Location = new Point(12, 15), AutoSize = true }, _sistemKutu,
                new Label { Text = "Dilim:", Location = new Point(12, 47), AutoSize = true }, _dilimKutu, _haritaDugmesi, tamam, iptal
            });
            AcceptButton = tamam;
            CancelButton = iptal;

            // Changing the system refills the zone list with no preferred zone, so the first zone
            // of the new system becomes selected.
            _sistemKutu.SelectedIndexChanged += (s, e) => DilimleriDoldur(null);
            _haritaDugmesi.Click += (s, e) => HaritadanSec();
            FormClosing += (s, e) =>
            {
                // Only an OK close is checked: if the chosen system needs a zone and none is
                // selected, a warning is shown and the close is cancelled, so the dialog stays
                // open.
                if (DialogResult != DialogResult.OK || !ProjeksiyonBilgisi.DilimGereklidir(SecilenSistem) || SecilenDilim != null) return;
                MessageBox.Show(this, "Bu sistem için bir dilim seçin.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.Cancel = true;
            };
            // Setting the index fires the handler above, which fills zones with no preference; the
            // next call refills them so the zone passed in is reselected when its label exists.
            _sistemKutu.SelectedIndex = Array.IndexOf(_sistemler, sistem);
            DilimleriDoldur(dilim);
        }

        /// <summary>
        /// Rebuilds the zone combo box for SecilenSistem and matches secilecek by its Etiket. With
        /// no match it picks the first zone; when the system has no zones it leaves nothing
        /// selected and disables both the zone box and the map button.
        /// </summary>
        private void DilimleriDoldur(DilimBilgisi? secilecek)
        {
            IReadOnlyList<DilimBilgisi> dilimler = ProjeksiyonBilgisi.DilimleriGetir(SecilenSistem);
            _dilimKutu.Items.Clear();
            foreach (DilimBilgisi d in dilimler) _dilimKutu.Items.Add(d.Etiket);
            _dilimKutu.Enabled = _haritaDugmesi.Enabled = dilimler.Count > 0;
            int sira = secilecek.HasValue ? dilimler.ToList().FindIndex(d => d.Etiket == secilecek.Value.Etiket) : -1;
            _dilimKutu.SelectedIndex = sira >= 0 ? sira : (dilimler.Count > 0 ? 0 : -1);
        }

        /// <summary>Dilim Haritası'nda tıklanan boylamın orta meridyenindeki dilimi seçer.</summary>
        private void HaritadanSec()
        {
            DilimBilgisi? simdiki = SecilenDilim;
            // The map opens in 6° mode for UtmWgs84, or when the current zone's scale factor is
            // below 1 (such as 0.9996). The current central meridian is passed along, or null when
            // no zone is selected.
            bool altiDerece = SecilenSistem == ProjeksiyonSistemi.UtmWgs84 || (simdiki.HasValue && simdiki.Value.OlcekFaktoru < 1.0);
            using (DilimHaritasiForm harita = new DilimHaritasiForm(altiDerece, simdiki?.MerkeziMeridyenDerece))
            {
                if (harita.ShowDialog(this) != DialogResult.OK || double.IsNaN(harita.SecilenBoylam)) return;
                // The map's own AltiDerece after it closes decides the zone width, so a change
                // made on the map wins. Example: a click at 35.2° in 6° mode gives DOM 33 with
                // scale 0.9996.
                int dom = harita.AltiDerece ? AltiDereceDom(harita.SecilenBoylam) : UcDereceDom(harita.SecilenBoylam);
                double olcek = harita.AltiDerece ? 0.9996 : 1.0;
                List<DilimBilgisi> dilimler = ProjeksiyonBilgisi.DilimleriGetir(SecilenSistem).ToList();
                // A zone must match both the central meridian and the scale factor within 1e-9, so
                // a 3° pick only finds scale-1.0 zones and a 6° pick only finds 0.9996 zones.
                int sira = dilimler.FindIndex(d => Math.Abs(d.MerkeziMeridyenDerece - dom) < 1e-9 && Math.Abs(d.OlcekFaktoru - olcek) < 1e-9);
                if (sira < 0)
                {
                    MessageBox.Show(this, "Bu sistemde DOM " + dom + " (" + (harita.AltiDerece ? "6°" : "3°") + ") dilimi yok.", Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                _dilimKutu.SelectedIndex = sira;
            }
        }

        /// <summary>Boylamın düştüğü 3° dilimin orta meridyeni (27, 30, ... 45).</summary>
        public static int UcDereceDom(double boylam) => (int)(Math.Floor((boylam + 1.5) / 3.0) * 3);

        /// <summary>Boylamın düştüğü 6° UTM diliminin orta meridyeni (27, 33, 39, 45).</summary>
        public static int AltiDereceDom(double boylam) => (int)(Math.Floor(boylam / 6.0) * 6 + 3);
    }
}
