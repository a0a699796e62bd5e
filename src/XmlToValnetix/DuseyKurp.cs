/*
 * Works out vertical curve sizes for profile points and provides a dialog for editing the settings
 * behind them. DuseyKurpAyarlari holds one curve type and two size sets, and Uygula picks a set
 * from the sign of the grade change, then writes type, length and radius into a DuseyNokta. The
 * form edits a copy of the settings it is given and binds one Grup to each size set. Changing the
 * type greys out the unused column. On OK both groups are validated and written back, the chosen
 * type is stored, and the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// Kesitteki düşey noktalara eğim kırılmasına göre kurp takan ayar takımı.
    /// </summary>
    public class DuseyKurpAyarlari
    {
        /// <summary>Programın kullandığı geçerli ayar takımı.</summary>
        public static DuseyKurpAyarlari Gecerli { get; set; } = new DuseyKurpAyarlari();

        /// <summary>Tepe (eğimi azalan) veya çukur (eğimi artan) tipli kurplar için boyut ayarları.</summary>
        public class KurpOlcusu
        {
            /// <summary>Parabol boyu doğrudan mı verilsin (seçili) yoksa K değerinden mi hesaplansın.</summary>
            public bool ParabolBoyla = true;
            /// <summary>
            /// Used as the curve length directly when ParabolBoyla is set.
            /// </summary>
            public double ParabolBoyu = 150;
            /// <summary>
            /// When ParabolBoyla is cleared, length is this value times the grade change times 100.
            /// </summary>
            public double KDegeri = 50;

            /// <summary>Daire yarıçapı boydan mı hesaplansın (seçili) yoksa verilen yarıçap mı kullanılsın.</summary>
            public bool DaireBoyla = true;
            /// <summary>
            /// Divided by the grade change to get a radius, so the resulting curve length equals
            /// this value.
            /// </summary>
            public double DaireBoyu = 30;
            /// <summary>Boy seçilmediğinde kullanılan yarıçap (m).</summary>
            public double Yaricap = 20000;

            /// <summary>
            /// Every field is a value type, so the shallow clone is fully independent of the
            /// original.
            /// </summary>
            public KurpOlcusu Kopyala() { return (KurpOlcusu)MemberwiseClone(); }
        }

        public DuseyKurpTipi Tip = DuseyKurpTipi.Daire;
        public KurpOlcusu Tepe = new KurpOlcusu();
        public KurpOlcusu Cukur = new KurpOlcusu();

        public DuseyKurpAyarlari Kopyala()
        {
            // Both size sets are cloned as well, so editing the copy never changes the source
            // instance.
            return new DuseyKurpAyarlari { Tip = Tip, Tepe = Tepe.Kopyala(), Cukur = Cukur.Kopyala() };
        }

        /// <summary>
        /// Bir düşey noktaya bu ayar takımı uygulanır. egimFarki = bu noktanın eğimi − önceki eğimi;
        /// sıfırsa noktadaki kurp silinir.
        /// Eğim değeri hiçbir durumda değişmez.
        /// </summary>
        public void Uygula(DuseyNokta nokta, double egimFarki)
        {
            // The sign is dropped here, and only egimFarki's sign later selects crest or sag;
            // differences under 1e-9 count as no break.
            double fark = Math.Abs(egimFarki);
            if (fark < 1e-9)
            {
                nokta.Tip = DuseyKurpTipi.Yok;
                nokta.Uzunluk = 0;
                nokta.Yaricap = 0;
                return;
            }
            // A negative difference (grade decreasing) uses Tepe, otherwise Cukur; e.g. previous
            // 0.02 and this −0.01 give −0.03, so Tepe with fark 0.03.
            KurpOlcusu olcu = egimFarki < 0 ? Tepe : Cukur;
            nokta.Tip = Tip;
            if (Tip == DuseyKurpTipi.Parabol)
            {
                // Example with K 50 and fark 0.03: 50 × 0.03 × 100 = 150 m length.
                nokta.Uzunluk = olcu.ParabolBoyla ? olcu.ParabolBoyu : olcu.KDegeri * fark * 100.0;
                nokta.Yaricap = 0;
            }
            else
            {
                // Example with DaireBoyu 30 and fark 0.03: radius 1000 and length 30; with a fixed
                // radius of 20000 the length is 600.
                nokta.Yaricap = olcu.DaireBoyla ? olcu.DaireBoyu / fark : olcu.Yaricap;
                nokta.Uzunluk = nokta.Yaricap * fark;
            }
        }
    }

    /// <summary>Düşey kurpları ayarlayan pencere. Tepe (eğimi azalan) ve çukur (eğimi artan) grupları alt alttadır.</summary>
    [DesignerCategory("Code")]
    public class DuseyKurpAyarlariForm : OlcekliForm
    {
        /// <summary>
        /// Index order matters: 0 maps to Parabol and 1 to Daire in SeciliTip and in the initial
        /// selection.
        /// </summary>
        private static readonly string[] TipAdlari = { "Parabol", "Daire" };

        private readonly ComboBox _tipKutusu = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(12, 32), Size = new Size(300, 21) };
        private readonly Grup _tepe, _cukur;

        public DuseyKurpAyarlariForm(DuseyKurpAyarlari ayarlar)
        {
            // Working on a copy keeps the caller's settings untouched when the dialog is
            // cancelled.
            Ayarlar = ayarlar.Kopyala();
            Text = "Düşey Kurp Ayarları";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(480, 448);

            Controls.Add(new Label { Text = "Kurp tipini seçin:", Location = new Point(12, 12), AutoSize = true });
            _tipKutusu.Items.AddRange(TipAdlari);
            Controls.Add(_tipKutusu);

            // The y offsets 66 and 230 stack the two 156-pixel-high groups below the type box.
            _tepe = new Grup(this, "Tepe kurpları (eğim azalan)", 66, Ayarlar.Tepe);
            _cukur = new Grup(this, "Çukur kurpları (eğim artan)", 230, Ayarlar.Cukur);
            // Attached before SelectedIndex is set, so the initial selection fires it and sets the
            // first enabled state of both groups.
            _tipKutusu.SelectedIndexChanged += (s, e) =>
            {
                DuseyKurpTipi tip = SeciliTip();
                _tepe.Etkinlestir(tip);
                _cukur.Etkinlestir(tip);
            };
            _tipKutusu.SelectedIndex = Ayarlar.Tip == DuseyKurpTipi.Parabol ? 0 : 1;

            // Unlike the cancel button, this has no DialogResult, so the Click handler can keep
            // the dialog open when validation fails.
            Button tamam = new Button { Text = "Tamam", Location = new Point(300, 410), Size = new Size(80, 26) };
            Button iptal = new Button { Text = "İptal", Location = new Point(388, 410), Size = new Size(80, 26), DialogResult = DialogResult.Cancel };
            tamam.Click += (s, e) =>
            {
                // The ?? short-circuits, so Cukur is read only if Tepe passed; Tepe values may
                // already be written to the copy when Cukur fails.
                string hata = _tepe.Oku(Ayarlar.Tepe, "Tepe") ?? _cukur.Oku(Ayarlar.Cukur, "Çukur");
                if (hata != null)
                {
                    MessageBox.Show(hata, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                Ayarlar.Tip = SeciliTip();
                // Setting DialogResult closes the modal dialog with OK.
                DialogResult = DialogResult.OK;
            };
            Controls.Add(tamam);
            Controls.Add(iptal);
            AcceptButton = tamam;
            CancelButton = iptal;
        }

        public DuseyKurpAyarlari Ayarlar { get; }

        /// <summary>
        /// Invariant culture with three decimals, so 150 shows as "150.000" whatever the system
        /// locale.
        /// </summary>
        private static string Sayi(double d) { return d.ToString("0.000", CultureInfo.InvariantCulture); }

        /// <summary>
        /// Any index other than 0 is treated as Daire.
        /// </summary>
        private DuseyKurpTipi SeciliTip() { return _tipKutusu.SelectedIndex == 0 ? DuseyKurpTipi.Parabol : DuseyKurpTipi.Daire; }

        /// <summary>Bir tepe/çukur grubu: iki sütun (parabol ve daire), her birinde iki boy seçeneği. Kurp tipi değişince etkisiz kalanı gri olur.</summary>
        private class Grup
        {
            public readonly Panel ParabolSutunu, DaireSutunu;
            public readonly RadioButton ParabolBoy, KDegeri, DaireBoy, Yaricap;
            public readonly TextBox ParabolBoyKutusu, KKutusu, DaireBoyKutusu, YaricapKutusu;

            public Grup(Control ust, string baslik, int y, DuseyKurpAyarlari.KurpOlcusu olcu)
            {
                GroupBox kutu = new GroupBox { Text = baslik, Location = new Point(12, y), Size = new Size(456, 156) };
                ust.Controls.Add(kutu);

                // Parabol column at x 8, a 2-pixel sunken label at x 227 as a divider, and the
                // Daire column at x 234.
                ParabolSutunu = SutunKur(8, "Boy (m)", "K değeri", out ParabolBoy, out ParabolBoyKutusu, out KDegeri, out KKutusu, kutu);
                kutu.Controls.Add(new Label { BorderStyle = BorderStyle.Fixed3D, Location = new Point(227, 16), Size = new Size(2, 132) });
                DaireSutunu = SutunKur(234, "Boy (m)", "Varsayılan yarıçap (m)", out DaireBoy, out DaireBoyKutusu, out Yaricap, out YaricapKutusu, kutu);

                // Each column is its own panel, so WinForms makes the two radios within a column
                // mutually exclusive while the columns stay independent.
                ParabolBoy.Checked = olcu.ParabolBoyla;
                KDegeri.Checked = !olcu.ParabolBoyla;
                DaireBoy.Checked = olcu.DaireBoyla;
                Yaricap.Checked = !olcu.DaireBoyla;
                ParabolBoyKutusu.Text = Sayi(olcu.ParabolBoyu);
                KKutusu.Text = Sayi(olcu.KDegeri);
                DaireBoyKutusu.Text = Sayi(olcu.DaireBoyu);
                YaricapKutusu.Text = Sayi(olcu.Yaricap);

                // Subscribed after the initial Checked values are set; the first textbox enabling
                // comes from Etkinlestir via the type box handler.
                foreach (RadioButton rb in new[] { ParabolBoy, KDegeri, DaireBoy, Yaricap })
                    rb.CheckedChanged += (s, e) => KutulariGuncelle();
            }

            /// <summary>Bir sütun paneli yaratır: üstte ilk radyo ve kutusu, altta ikinci radyo ve kutusu.</summary>
            internal static Panel SutunKur(int x, string ust1, string ust2, out RadioButton r1, out TextBox t1, out RadioButton r2, out TextBox t2, GroupBox kutu)
            {
                Panel sutun = new Panel { Location = new Point(x, 20), Size = new Size(214, 128) };
                r1 = new RadioButton { Text = ust1, Location = new Point(10, 4), AutoSize = true };
                t1 = new TextBox { Location = new Point(28, 28), Size = new Size(120, 20), TextAlign = HorizontalAlignment.Right };
                r2 = new RadioButton { Text = ust2, Location = new Point(10, 64), AutoSize = true };
                t2 = new TextBox { Location = new Point(28, 88), Size = new Size(120, 20), TextAlign = HorizontalAlignment.Right };
                sutun.Controls.AddRange(new Control[] { r1, t1, r2, t2 });
                kutu.Controls.Add(sutun);
                return sutun;
            }

            /// <summary>Hangi sütun kurp tipine göre kullanılıyorsa onu etkin, ötekini etkisiz yapar; seçili radyonun kutusu etkin, öteki gri.</summary>
            public void Etkinlestir(DuseyKurpTipi tip)
            {
                // Disabling a panel greys all its children; KutulariGuncelle still sets each
                // textbox so it is correct once the column is re-enabled.
                ParabolSutunu.Enabled = tip == DuseyKurpTipi.Parabol;
                DaireSutunu.Enabled = tip == DuseyKurpTipi.Daire;
                KutulariGuncelle();
            }

            private void KutulariGuncelle()
            {
                ParabolBoyKutusu.Enabled = ParabolBoy.Checked;
                KKutusu.Enabled = KDegeri.Checked;
                DaireBoyKutusu.Enabled = DaireBoy.Checked;
                YaricapKutusu.Enabled = Yaricap.Checked;
            }

            /// <summary>Kutulardaki değerler okunup ölçüye yazılır; hata varsa hata metni döner.</summary>
            public string Oku(DuseyKurpAyarlari.KurpOlcusu olcu, string ad)
            {
                double boy, kd, db, yar;
                // All four boxes must hold positive numbers, including those in the inactive
                // column; the first failure stops parsing and nothing is written to olcu.
                if (!Pozitif(ParabolBoyKutusu.Text, out boy) || !Pozitif(KKutusu.Text, out kd) || !Pozitif(DaireBoyKutusu.Text, out db) || !Pozitif(YaricapKutusu.Text, out yar))
                    return ad + " kurplarındaki değerler sıfırdan büyük sayılar olmalıdır.";
                olcu.ParabolBoyla = ParabolBoy.Checked;
                olcu.ParabolBoyu = boy;
                olcu.KDegeri = kd;
                olcu.DaireBoyla = DaireBoy.Checked;
                olcu.DaireBoyu = db;
                olcu.Yaricap = yar;
                return null;
            }

            private static bool Pozitif(string metin, out double deger)
            {
                // Null becomes empty, surrounding spaces and trailing m/M unit letters are
                // stripped ("150 m" becomes "150"), and the value must parse and be greater than
                // zero.
                return NcnDosyasi.SayiOku((metin ?? "").Trim().TrimEnd(new[] { 'm', 'M' }).Trim(), out deger) && deger > 0;
            }
        }
    }
}
