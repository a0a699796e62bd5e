/*
 * Gathers a quick-selection query in a fixed-size dialog: object types, layers, a text fragment
 * and an elevation range. The type and layer lists are built from the objects passed to the
 * constructor. Clicking "Seç" runs Hazirla, which copies the checked rows and parsed elevation
 * bounds into fields and closes the dialog with OK only if parsing succeeds. After that, the
 * caller can test each object with Uyar and read the chosen combine mode from BirlesimSirasi. Uyar
 * depends on the fields Hazirla fills, so it must only be used after an OK result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// Açık dosyanın içindeki objeleri tipe / tabakaya / kot aralığına / içerdiği
    /// metne göre seçen pencere. Her nesne <see cref="Uyar"/> ile sınanır;
    /// seçimle birleşim şekli <see cref="BirlesimSirasi"/> ile verilir.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class HizliSecimForm : OlcekliForm
    {
        /// <summary>
        /// Copied with ToList, so the dialog keeps its own list of layers separate from the
        /// caller's list.
        /// </summary>
        private readonly List<Tabaka> _tabakalar;
        /// <summary>
        /// These fields stay null or false until Hazirla runs. A null _kotAlt or _kotUst means that
        /// side of the elevation range has no bound.
        /// </summary>
        private HashSet<string> _tipler;
        private HashSet<Tabaka> _secilenTabakalar;
        private bool _tabakasizlar;
        private double? _kotAlt;
        private double? _kotUst;

        /// <summary>
        /// The index follows the order of the items added to _birlesimKutu: 0 is a new selection, 1
        /// adds, 2 removes and 3 narrows within the current selection.
        /// </summary>
        public int BirlesimSirasi { get { return _birlesimKutu.SelectedIndex; } }

        private readonly CheckedListBox _tipListesi = new CheckedListBox
        {
            CheckOnClick = true, Width = 210, Height = 170, IntegralHeight = false
        };
        private readonly CheckedListBox _tabakaListesi = new CheckedListBox
        {
            CheckOnClick = true, Width = 210, Height = 170, IntegralHeight = false
        };
        private readonly TextBox _metinKutu = new TextBox { Width = 200 };
        private readonly TextBox _kotAltKutu = new TextBox { Width = 80 };
        private readonly TextBox _kotUstKutu = new TextBox { Width = 80 };
        private readonly ComboBox _birlesimKutu = new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDownList, Width = 200
        };

        public HizliSecimForm(IList<CizimNesnesi> nesneler, IList<Tabaka> tabakalar)
        {
            _tabakalar = tabakalar.ToList();
            Text = "Hızlı Seçim";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(460, 390);

            Controls.Add(new Label { Text = "Obje tipi:", Location = new System.Drawing.Point(12, 10), AutoSize = true });
            _tipListesi.Location = new System.Drawing.Point(14, 28);
            // Builds one row per distinct Tip, sorted and checked by default. For example, a type
            // with three objects shows as "X  (3)".
            foreach (var grup in nesneler.GroupBy(n => n.Tip).OrderBy(g => g.Key))
                _tipListesi.Items.Add(new Satir(grup.Key, grup.Key + "  (" + grup.Count() + ")"), true);
            Controls.Add(_tipListesi);

            Controls.Add(new Label { Text = "Tabaka:", Location = new System.Drawing.Point(236, 10), AutoSize = true });
            _tabakaListesi.Location = new System.Drawing.Point(238, 28);
            // Every layer gets a row, even one with a count of zero, because the rows come from
            // _tabakalar and not from the objects.
            foreach (var tabaka in _tabakalar)
                _tabakaListesi.Items.Add(new Satir(tabaka, tabaka.Ad + "  (" +
                    nesneler.Count(n => n.Tabaka == tabaka) + ")"), true);
            // A row whose Deger is null stands for objects with no layer. It only appears if at
            // least one such object exists.
            if (nesneler.Any(n => n.Tabaka == null))
                _tabakaListesi.Items.Add(new Satir(null, "(tabakasız)"), true);
            Controls.Add(_tabakaListesi);

            var y = 210;
            Controls.Add(new Label { Text = "Metin içerir (yazı / nokta adı):",
                Location = new System.Drawing.Point(12, y + 3), AutoSize = true });
            _metinKutu.Location = new System.Drawing.Point(238, y);
            Controls.Add(_metinKutu);
            y += 30;

            Controls.Add(new Label { Text = "Kot aralığı (boş: sınır yok):",
                Location = new System.Drawing.Point(12, y + 3), AutoSize = true });
            _kotAltKutu.Location = new System.Drawing.Point(238, y);
            Controls.Add(_kotAltKutu);
            Controls.Add(new Label { Text = "—", Location = new System.Drawing.Point(323, y + 3), AutoSize = true });
            _kotUstKutu.Location = new System.Drawing.Point(342, y);
            Controls.Add(_kotUstKutu);
            y += 30;

            Controls.Add(new Label { Text = "Sonuç:", Location = new System.Drawing.Point(12, y + 3), AutoSize = true });
            _birlesimKutu.Items.AddRange(new object[] { "Yeni seçim", "Seçime ekle", "Seçimden çıkar", "Seçimin içinden ayıkla" });
            _birlesimKutu.SelectedIndex = 0;
            _birlesimKutu.Location = new System.Drawing.Point(238, y);
            Controls.Add(_birlesimKutu);

            var tamam = new Button { Text = "Seç", Location = new System.Drawing.Point(292, 350), Size = new System.Drawing.Size(75, 28) };
            var vazgec = new Button { Text = "İptal", Location = new System.Drawing.Point(373, 350), Size = new System.Drawing.Size(75, 28), DialogResult = DialogResult.Cancel };
            // DialogResult is set only when Hazirla returns true, so invalid elevation text keeps
            // the dialog open.
            tamam.Click += delegate { if (Hazirla()) DialogResult = DialogResult.OK; };
            Controls.Add(tamam);
            Controls.Add(vazgec);
            AcceptButton = tamam;
            CancelButton = vazgec;
        }

        private bool Hazirla()
        {
            // If no type is checked, _tipler is empty and Uyar rejects every object.
            _tipler = new HashSet<string>(_tipListesi.CheckedItems.Cast<Satir>().Select(s => (string)s.Deger));
            var tabakalar = _tabakaListesi.CheckedItems.Cast<Satir>().ToList();
            _secilenTabakalar = new HashSet<Tabaka>(tabakalar.Where(s => s.Deger != null).Select(s => (Tabaka)s.Deger));
            // The null row cannot be a Tabaka, so it is tracked by its own flag.
            _tabakasizlar = tabakalar.Any(s => s.Deger == null);
            _kotAlt = null;
            _kotUst = null;
            // A blank or whitespace-only box leaves its bound null. Any other text must parse
            // through NcnDosyasi.SayiOku, or the method stops with a message.
            if (_kotAltKutu.Text.Trim().Length > 0)
            {
                double deger;
                if (!NcnDosyasi.SayiOku(_kotAltKutu.Text, out deger))
                    return Hata("Kot alt sınırı sayı olmalıdır.");
                _kotAlt = deger;
            }
            if (_kotUstKutu.Text.Trim().Length > 0)
            {
                double deger;
                if (!NcnDosyasi.SayiOku(_kotUstKutu.Text, out deger))
                    return Hata("Kot üst sınırı sayı olmalıdır.");
                _kotUst = deger;
            }
            return true;
        }

        /// <summary>
        /// Returns false so callers can write return Hata(...) in one step.
        /// </summary>
        private bool Hata(string metin)
        {
            MessageBox.Show(metin, "Hızlı Seçim", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return false;
        }

        /// <summary>
        /// Reduces each object kind to one elevation. For a line, it takes the midpoint of both
        /// ends: start 10 and end 14 give 12. A spline uses its first control point, and a spline
        /// with no points or an unlisted kind gives null.
        /// </summary>
        private static double? Kot(CizimNesnesi n)
        {
            if (n is NoktaNesnesi nokta) return nokta.Z;
            if (n is YaziNesnesi yazi) return yazi.KonumZ;
            if (n is CizgiNesnesi cizgi) return (cizgi.BaslangicZ + cizgi.BitisZ) / 2.0;
            if (n is DaireNesnesi daire) return daire.MerkezZ;
            if (n is YayNesnesi yay) return yay.MerkezZ;
            if (n is CokluDogruNesnesi coklu) return coklu.Kot;
            if (n is SplineNesnesi spline)
                return spline.KontrolNoktalari.Count > 0 ? (double?)spline.KontrolNoktalari[0].Z : null;
            return null;
        }

        /// <summary>Nesne seçim sorgusuna uyuyor mu?</summary>
        public bool Uyar(CizimNesnesi n)
        {
            // Type and layer checks come first. Each failing test returns false immediately.
            if (!_tipler.Contains(n.Tip)) return false;
            // An object with no layer passes only when the "(tabakasız)" row was checked.
            if (n.Tabaka == null ? !_tabakasizlar : !_secilenTabakalar.Contains(n.Tabaka)) return false;
            // The text is read from the box at call time, not saved by Hazirla.
            var metin = _metinKutu.Text.Trim();
            if (metin.Length > 0)
            {
                // Only text and point objects carry searchable content. When a text filter is set,
                // every other kind fails. The match ignores case using the current culture.
                var icerik = (n as YaziNesnesi) != null ? ((YaziNesnesi)n).Metin
                           : (n as NoktaNesnesi) != null ? ((NoktaNesnesi)n).NoktaAdi
                           : null;
                if (icerik == null || icerik.IndexOf(metin, StringComparison.CurrentCultureIgnoreCase) < 0)
                    return false;
            }
            // Both bounds are inclusive: with 5 and 10, an elevation of 10 passes and 10.1 fails.
            // An object for which Kot returns null is excluded whenever either bound is set.
            if (_kotAlt.HasValue || _kotUst.HasValue)
            {
                var kot = Kot(n);
                if (!kot.HasValue || (_kotAlt.HasValue && kot.Value < _kotAlt.Value)
                    || (_kotUst.HasValue && kot.Value > _kotUst.Value))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// One list row. Deger holds a type string, a Tabaka or null, and ToString supplies the
        /// text the list box displays.
        /// </summary>
        private class Satir
        {
            public readonly object Deger;
            private readonly string _metin;
            public Satir(object deger, string metin) { Deger = deger; _metin = metin; }
            public override string ToString() { return _metin; }
        }
    }
}
