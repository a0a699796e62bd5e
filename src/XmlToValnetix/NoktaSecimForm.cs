/*
 * A modal dialog for choosing points from a drawing. It either sends the user back to pick on the
 * graphic or filters every point object by a wildcard name, an elevation range and the checked
 * layers. The constructor keeps only the point objects, builds the filter controls and fills the
 * layer list with one checked row per distinct layer name. The listing button checks the elevation
 * boxes, turns the name pattern into an anchored regex, stores the matches in Secilenler and
 * closes with OK. The graphic button also closes with OK but sets GrafiktenSecilecek instead, so
 * the flag tells which path ended the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// Nokta seçimi penceresi. Kullanıcı ya grafik üzerinden nokta seçer ya da nokta adı,
    /// kot ve tabaka süzgeçleri girip <see cref="Secilenler"/> listesini dolduruyor.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class NoktaSecimForm : OlcekliForm
    {
        /// <summary>
        /// ToList makes a separate list of the points once, in the constructor, so later changes to
        /// the passed sequence are not seen here.
        /// </summary>
        private readonly List<NoktaNesnesi> _tumNoktalar;

        private readonly TextBox _adSuzgeci = new TextBox { Location = new System.Drawing.Point(120, 14), Size = new System.Drawing.Size(228, 20) };
        private readonly TextBox _enDusukKot = new TextBox { Location = new System.Drawing.Point(120, 62), Size = new System.Drawing.Size(96, 20) };
        private readonly TextBox _enYuksekKot = new TextBox { Location = new System.Drawing.Point(252, 62), Size = new System.Drawing.Size(96, 20) };
        private readonly CheckedListBox _tabakalar = new CheckedListBox { Location = new System.Drawing.Point(120, 94), Size = new System.Drawing.Size(228, 124), CheckOnClick = true };

        /// <summary>Süzgece uyan nokta listesi.</summary>
        public List<NoktaNesnesi> Secilenler { get; private set; } = new List<NoktaNesnesi>();

        /// <summary>Grafikte elle seçim yapılacaksa doğru; nesneler <see cref="Secilenler"/> yerine seçimle gelir.</summary>
        public bool GrafiktenSecilecek { get; private set; }

        public NoktaSecimForm(IEnumerable<CizimNesnesi> nesneler)
        {
            _tumNoktalar = nesneler.OfType<NoktaNesnesi>().ToList();
            Text = "Nokta Editörü - Nokta Seçimi";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(362, 318);

            Controls.Add(new Label { Text = "Nokta adı süzgeci:", Location = new System.Drawing.Point(12, 17), AutoSize = true });
            Controls.Add(_adSuzgeci);
            Controls.Add(new Label { Text = "* birden çok, ? tek karakter yerine geçer (ör. P*, 1??). Boş: hepsi.", Location = new System.Drawing.Point(12, 38), AutoSize = true, ForeColor = System.Drawing.SystemColors.GrayText });

            Controls.Add(new Label { Text = "Nokta kotu süzgeci:", Location = new System.Drawing.Point(12, 65), AutoSize = true });
            Controls.Add(_enDusukKot);
            Controls.Add(new Label { Text = "ile", Location = new System.Drawing.Point(224, 65), AutoSize = true });
            Controls.Add(_enYuksekKot);

            Controls.Add(new Label { Text = "Tabaka süzgeci:", Location = new System.Drawing.Point(12, 97), AutoSize = true });
            Controls.Add(_tabakalar);
            // Grouping gives one row per layer name with its point count; rows are added checked,
            // so by default the layer filter lets every point through.
            var tabakalar = _tumNoktalar
                .GroupBy(n => n.TabakaAdi)
                .OrderBy(g => g.Key);
            foreach (var grup in tabakalar)
                _tabakalar.Items.Add(new TabakaSatiri { Ad = grup.Key, NoktaSayisi = grup.Count() }, true);

            var btnGrafik = new Button
            {
                Text = "Grafikten Seç",
                Location = new System.Drawing.Point(12, 230),
                Size = new System.Drawing.Size(336, 28)
            };
            var btnListele = new Button
            {
                Text = "Süzgece Göre Listele",
                Location = new System.Drawing.Point(12, 276),
                Size = new System.Drawing.Size(200, 28)
            };
            var btnIptal = new Button
            {
                Text = "İptal",
                Location = new System.Drawing.Point(258, 276),
                Size = new System.Drawing.Size(90, 28),
                DialogResult = DialogResult.Cancel
            };
            // Setting DialogResult closes the modal dialog without filling Secilenler, which stays
            // as it was.
            btnGrafik.Click += (s, e) => { GrafiktenSecilecek = true; DialogResult = DialogResult.OK; };
            btnListele.Click += ListeleButton_Click;
            Controls.Add(btnGrafik);
            Controls.Add(btnListele);
            Controls.Add(btnIptal);
            // Enter runs the filtered listing and Escape cancels.
            AcceptButton = btnListele;
            CancelButton = btnIptal;
        }

        private void ListeleButton_Click(object sender, EventArgs e)
        {
            // These extremes make a blank box an open bound: a low of "100" with a blank high
            // gives the range 100 to MaxValue. If low exceeds high, no point matches and no
            // warning is shown.
            double enDusuk = double.MinValue;
            double enYuksek = double.MaxValue;
            // && binds tighter than ||, so each side means "box not blank and not a number"; a
            // blank box skips SayiOku and keeps its default.
            if (_enDusukKot.Text.Trim() != "" && !NcnDosyasi.SayiOku(_enDusukKot.Text, out enDusuk) ||
                _enYuksekKot.Text.Trim() != "" && !NcnDosyasi.SayiOku(_enYuksekKot.Text, out enYuksek))
            {
                MessageBox.Show("Kot süzgecine geçerli sayılar girin ya da kutuları boş bırakın.",
                    "Nokta Seçimi", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            Regex adDeseni = null;
            string adDesenSimge = _adSuzgeci.Text.Trim();
            // Escaping first keeps other regex characters literal, and the anchors force a
            // whole-name match: "1??" becomes ^1..$, matching "123" but not "12" or "1234".
            if (adDesenSimge != "")
            {
                // * ve ? -> .* ve . olur. Büyük/küçük harf duyarsız:
                // kullanıcı "KM*" yazınca "km-01"i de görür.
                adDeseni = new Regex("^" + Regex.Escape(adDesenSimge).Replace("\\*", ".*").Replace("\\?", ".") + "$",
                    RegexOptions.IgnoreCase);
            }

            // Only names of checked rows count, so with nothing checked the result is empty.
            var tikliTabakalar = new HashSet<string>(_tabakalar.CheckedItems.Cast<TabakaSatiri>().Select(t => t.Ad));

            // A null name is matched as an empty string, so "*" still keeps unnamed points. A NaN
            // elevation fails both comparisons and is always dropped.
            Secilenler = _tumNoktalar
                .Where(n => (adDeseni == null || adDeseni.IsMatch(n.NoktaAdi ?? "")) &&
                            n.Z >= enDusuk && n.Z <= enYuksek &&
                            tikliTabakalar.Contains(n.TabakaAdi))
                .ToList();

            // Cleared so the caller uses Secilenler rather than graphic picking.
            GrafiktenSecilecek = false;
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// One layer row; CheckedListBox shows its ToString, so an empty name with 3 points reads
        /// "(tabakasız)  (3 nokta)".
        /// </summary>
        private class TabakaSatiri
        {
            public string Ad;
            public int NoktaSayisi;
            public override string ToString()
            {
                return (Ad == "" ? "(tabakasız)" : Ad) + "  (" + NoktaSayisi + " nokta)";
            }
        }
    }
}
