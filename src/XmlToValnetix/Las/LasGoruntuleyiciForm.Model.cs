/*
 * Part of the point-cloud viewer form that turns the visible classes into a triangle model and
 * saves it, shows and copies the properties of selected points, draws markers on those points, and
 * sizes the point limit from free memory. ModelKaydet marks every loaded point whose class is
 * visible and asks for settings through ModelAyarlariniSor. It then runs LasModelYuzeyi.Olustur on
 * a background task and writes the result as LandXML or NCN. The point menu, properties dialog,
 * copy and marker drawing all read _seciliNoktalar against _bulut and skip indices past the
 * current point count. Horizontal coordinates are stored relative to the cloud origin, so each
 * displayed value adds OrijinX or OrijinY back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix.Las
{
    /// <summary>
    /// LAS/LAZ nokta bulutu görüntüleyici. Noktalar bir orijine göre yerel koordinatlarla tutulur;
    /// büyük dosyalar adım aralığıyla alt-örneklenerek yüklenir.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public partial class LasGoruntuleyiciForm : OlcekliForm
    {
        /// <summary>
        /// Created by ModelMenusunuKur and kept so its Enabled state can be changed after the menu
        /// is built.
        /// </summary>
        ToolStripMenuItem _modelMenusu;

        ToolStripMenuItem ModelMenusunuKur()
        {
            // The item starts disabled. Its click goes to ModelKaydet, which still returns early
            // if no cloud is loaded or another job is running.
            _modelMenusu = new ToolStripMenuItem("Model Noktalarıyla Üçgen Model Kaydet (LandXML, NCN)...", null, (s, e) => ModelKaydet()) { Enabled = false };
            return _modelMenusu;
        }

        /// <summary>Pencereye etiketli sayı kutusu ekler (etiket solda, kutu sağda) ve satırı ilerletir.</summary>
        static NumericUpDown Sayi(Form dlg, string metin, double deger, ref int y)
        {
            // The label sits 3 px lower than the box so its text lines up with the box text; every
            // box starts at x = 318, which gives all rows one right-hand column.
            dlg.Controls.Add(new Label { Text = metin, Location = new Point(12, y + 3), AutoSize = true });
            NumericUpDown kutu = new SayiKutusu { DecimalPlaces = 2, Increment = 0.1m, Minimum = 0m, Maximum = 10000m, Location = new Point(318, y), Size = new Size(100, 21) };
            // Setting Value outside Minimum/Maximum throws, so the incoming value is clamped
            // first: -5 becomes 0 and 12000 becomes 10000.
            kutu.Value = Math.Max(kutu.Minimum, Math.Min(kutu.Maximum, (decimal)deger));
            dlg.Controls.Add(kutu);
            // Each row is 28 px tall, and y is passed by ref so the caller's next control lands
            // under this row.
            y += 28;
            return kutu;
        }

        /// <summary>Üçgen model seçenekleri; onaylanırsa true ve <see cref="_modelAyarlari"/> güncellenir.</summary>
        bool ModelAyarlariniSor(int kaynak, int cizgiSayisi)
        {
            // The controls start from the current settings, and the OK handler writes the edited
            // values back through a.
            LasModelAyarlari a = _modelAyarlari;
            using (OlcekliForm dlg = new OlcekliForm
            {
                Text = "Model Noktaları",
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowInTaskbar = false,
                ClientSize = new Size(430, 300)
            })
            {
                int y = 12;
                // All 256 byte values are scanned, and the names of the classes whose
                // ModelePlanKatkisi is zero are listed in the explanation text; unchecked keeps
                // the int-to-byte cast from throwing.
                string sabitSiniflar = string.Join(", ", Enumerable.Range(0, 256).Where(c => LasModelSiniflari.ModelePlanKatkisi(unchecked((byte)c)) == 0).Select(c => LasBulutu.SinifAdi(unchecked((byte)c))));
                dlg.Controls.Add(new Label
                {
                    Text = "Tikli sınıflardaki " + kaynak.ToString("N0") + " noktadan (" + sabitSiniflar + ") az noktalı üçgen model kurulur: bulut ızgara hücrelerinin kot ortancasıyla gürültüden arındırılır, model bu yüzeyden en fazla toleransı kadar sapacak şekilde yalnızca gereken noktaları alır. Düz yerlerde üçgenler büyük kalır; hendek, duvar, kaldırım boyunca kırığı izleyen uzun ince üçgenler oluşur. Modelin sınırı bulutun tamamıdır; kapalı sınıfların noktaları modelden çıkar, yerleri çevresindeki noktalarla üçgenlenir, içeride boşluk kalmaz.",
                    Location = new Point(12, y),
                    Size = new Size(406, 90)
                });
                // Moves below the 90 px explanation label, leaving a 6 px gap.
                y += 96;
                // The tolerance is kept in metres but edited in centimetres: it is multiplied by
                // 100 here and divided by 100 on OK, so 0.05 m shows as 5.00.
                NumericUpDown toleransK = Sayi(dlg, "Düşey tolerans (cm):", a.Tolerans * 100.0, ref y);
                NumericUpDown hucreK = Sayi(dlg, "Model ızgarası (m):", a.Hucre, ref y);
                // Placed at y - 4 so the grey hint sits right under the row that Sayi just
                // advanced past.
                dlg.Controls.Add(new Label
                {
                    Text = "Modelin görebileceği en dar ayrıntı (hendek şevi, duvar dibi). Nokta aralığının 2-3 katı olmalı (yoğun bulutta 0,2-0,3 m); büyütmek ayrıntıyı siler, nokta sayısını pek azaltmaz.",
                    Location = new Point(12, y - 4),
                    Size = new Size(406, 30),
                    ForeColor = SystemColors.GrayText
                });
                y += 30;
                NumericUpDown aciklikK = Sayi(dlg, "Bulut kenarında kapatılacak açıklık (m):", a.KenarAciklik, ref y);
                dlg.Controls.Add(new Label
                {
                    Text = "Bulutun kenarından içeri giren ya da modeli bölen bundan dar noktasız yerler de üçgenlenir.",
                    Location = new Point(12, y - 4),
                    Size = new Size(406, 30),
                    ForeColor = SystemColors.GrayText
                });
                y += 30;
                // With no lines the box is disabled and unchecked, so OK stores KirikCizgiler as
                // false even if it was true before.
                CheckBox kirikK = new CheckBox
                {
                    Text = "Görünen halihazır çizgileri kırık çizgi yap (" + cizgiSayisi + " çizgi):\nkotları modele aynen girer, parçaları üçgen kenarı olur",
                    Checked = a.KirikCizgiler && cizgiSayisi > 0,
                    Enabled = cizgiSayisi > 0,
                    Location = new Point(12, y),
                    Size = new Size(406, 34)
                };
                dlg.Controls.Add(kirikK);
                y += 44;
                // Only iptal carries a DialogResult; tamam sets OK itself after copying the
                // values, so Cancel or closing the window leaves the settings unchanged.
                Button tamam = new Button { Text = "Oluştur", Location = new Point(262, y), Size = new Size(75, 26) };
                Button iptal = new Button { Text = "İptal", Location = new Point(343, y), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
                // The final height comes from the last y: buttons at y, 26 px tall, plus a 12 px
                // bottom margin.
                dlg.ClientSize = new Size(430, y + 38);
                tamam.Click += (s, e) =>
                {
                    // Decimal values are converted to double here; the ranges were already limited
                    // to 0..10000 by Sayi.
                    a.Tolerans = (double)toleransK.Value / 100.0;
                    a.Hucre = (double)hucreK.Value;
                    a.KenarAciklik = (double)aciklikK.Value;
                    a.KirikCizgiler = kirikK.Checked;
                    // Setting DialogResult on a modal form closes it, so this line ends ShowDialog
                    // with OK.
                    dlg.DialogResult = DialogResult.OK;
                };
                dlg.Controls.AddRange(new Control[] { tamam, iptal });
                // Enter presses Oluştur and Escape presses İptal.
                dlg.AcceptButton = tamam;
                dlg.CancelButton = iptal;
                return dlg.ShowDialog(this) == DialogResult.OK;
            }
        }

        /// <summary>
        /// async void because it runs from a menu click; failures of the build and of the save are
        /// caught here and shown in message boxes.
        /// </summary>
        async void ModelKaydet()
        {
            // The field is read once so that the mask, the background build and the file name all
            // use the same cloud object.
            LasBulutu b = _bulut;
            if (b == null || _isleniyor)
            {
                return;
            }
            // The mask is indexed like the cloud; a point is included when its class is ticked in
            // _sinifGorunur.
            bool[] secili = new bool[b.Sayi];
            int say = 0;
            for (int i = 0; i < b.Sayi; i++)
            {
                if (_sinifGorunur[b.Sinif[i]])
                {
                    secili[i] = true;
                    say++;
                }
            }
            // At least three points are needed for a triangle, so fewer visible points stops here
            // with a hint.
            if (say < 3)
            {
                MessageBox.Show("Tikli sınıflarda nokta yok. Modele girecek sınıfları (ör. Zemin) soldaki listeden işaretleyin.", "Model Noktaları", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Lines with fewer than two vertices cannot give a triangle edge. They are dropped
            // before the dialog so the count shown on the checkbox matches what would be used.
            List<LasHalihazirCizgisi> cizgiler = GorunenCizgiler().Where(c => c.Noktalar.Count >= 2).ToList();
            if (!ModelAyarlariniSor(say, cizgiler.Count))
            {
                return;
            }
            LasModelAyarlari a = _modelAyarlari;
            // With breaklines unticked the list is emptied rather than passed with a flag, so
            // Olustur receives no lines.
            if (!a.KirikCizgiler)
            {
                cizgiler.Clear();
            }
            // IslemBasladi is balanced by IslemBitti on both the failure path and the success path
            // below.
            IslemBasladi("Üçgen model kuruluyor...");
            System.Diagnostics.Stopwatch saat = System.Diagnostics.Stopwatch.StartNew();
            LasModelSonucu s;
            try
            {
                _sonIlerleme = -1;
                // Olustur runs on the thread pool so the window keeps responding; await resumes on
                // the UI thread, so the label and dialogs below are updated from that thread.
                s = await System.Threading.Tasks.Task.Run(() => LasModelYuzeyi.Olustur(b, secili, null, cizgiler, a, IlerlemeBildir));
            }
            catch (Exception ex)
            {
                IslemBitti();
                MessageBox.Show("Üçgen model kurulamadı: " + ex.Message, "Model Noktaları", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            IslemBitti();
            double sn = saat.Elapsed.TotalSeconds;
            // Kept share in percent, e.g. 50,000 of 2,000,000 source points gives 2.5. Math.Max(1,
            // ...) avoids dividing by zero when there are no source points.
            double tut = 100.0 * s.X.Length / Math.Max(1, s.KaynakNokta);
            // The triangle array holds three entries per triangle, hence Length / 3 in both the
            // status line and the summary.
            _konumLabel.Text = "Model (" + sn.ToString("0.0") + " sn): " + s.KaynakNokta.ToString("N0") + " noktadan " + s.X.Length.ToString("N0") + " nokta (%" + tut.ToString("0.##") + "), " + (s.Ucgenler.Length / 3).ToString("N0") + " üçgen.";
            // The status line is written even when no triangles were formed; in that case the
            // method warns and stops before asking for a file.
            if (s.Ucgenler.Length == 0)
            {
                MessageBox.Show("Üçgen oluşmadı.", "Model Noktaları", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Title = "Üçgen Modeli Kaydet (" + s.X.Length.ToString("N0") + " nokta)";
                // FilterIndex is 1-based. Index 2 writes NCN, points only; anything else writes
                // LandXML, with the surface named after the chosen file.
                dlg.Filter = "LandXML yüzey: noktalar + üçgenler (*.xml)|*.xml|NCN: yalnızca noktalar (*.ncn)|*.ncn";
                // The suggested name is the source file name plus "_model"; the extension comes
                // from the selected filter.
                dlg.FileName = Path.GetFileNameWithoutExtension(b.DosyaYolu) + "_model";
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    // The wait cursor is restored in finally, so a failed write does not leave it
                    // on.
                    Cursor = Cursors.WaitCursor;
                    if (dlg.FilterIndex == 2)
                    {
                        LasModelYuzeyi.NcnKaydet(s, dlg.FileName);
                    }
                    else
                    {
                        LasModelYuzeyi.LandXmlKaydet(s, dlg.FileName, Path.GetFileNameWithoutExtension(dlg.FileName));
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Dosya kaydedilemedi: " + ex.Message, "Model Noktaları", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                finally
                {
                    Cursor = Cursors.Default;
                }
                // The size is read only after a successful save. Bytes / 1024 / 1024 gives MB,
                // e.g. 5,242,880 bytes shows as 5.00.
                long cikti = new FileInfo(dlg.FileName).Length;
                List<string> satirlar = new List<string>();
                // When the file was loaded with a step above 1, the summary notes that the source
                // count is of the subsampled cloud.
                satirlar.Add("Tikli sınıflardaki bulut noktası: " + s.KaynakNokta.ToString("N0") + (b.Adim > 1 ? " (dosya her " + b.Adim.ToString() + " noktadan biri alınarak yüklendi)" : ""));
                satirlar.Add("Izgara hücresi (" + s.Hucre.ToString("0.##") + " m, kot ortancası): " + s.AdayNokta.ToString("N0"));
                satirlar.Add("Model noktası: " + s.X.Length.ToString("N0") + " (%" + tut.ToString("0.##") + ")");
                satirlar.Add("Üçgen: " + (s.Ucgenler.Length / 3).ToString("N0"));
                satirlar.Add("Kırık çizgi: " + s.KirikCizgiler.Count);
                satirlar.Add("Hücre kotlarından en büyük düşey sapma: " + (s.EnBuyukSapma * 100.0).ToString("0.0") + " cm (tolerans " + (a.Tolerans * 100.0).ToString("0.#") + " cm)");
                satirlar.Add("Dosya: " + (cikti / 1024.0 / 1024.0).ToString("0.00") + " MB");
                satirlar.Add("Süre: " + sn.ToString("0.0") + " sn");
                // Any notes returned by the build are appended after the fixed lines.
                satirlar.AddRange(s.Notlar);
                MessageBox.Show(string.Join(Environment.NewLine, satirlar) + Environment.NewLine + Environment.NewLine + dlg.FileName, "Model Noktaları", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        ContextMenuStrip _noktaMenusuNesnesi;
        /// <summary>
        /// Built on first access by NoktaMenusunuKur and reused afterwards.
        /// </summary>
        ContextMenuStrip _noktaMenusu { get { return _noktaMenusuNesnesi ?? (_noktaMenusuNesnesi = NoktaMenusunuKur()); } }

        ContextMenuStrip NoktaMenusunuKur()
        {
            ContextMenuStrip m = new ContextMenuStrip();
            // The bold item marks the properties dialog as the menu's main action.
            m.Items.Add(new ToolStripMenuItem("Özellikler...", null, (s, e) => NoktaOzellikleriniGoster()) { Font = new Font(m.Font, FontStyle.Bold) });
            m.Items.Add("Koordinatları Kopyala", null, (s, e) => NoktalariKopyala());
            m.Items.Add(new ToolStripSeparator());
            m.Items.Add("Seçimi Kaldır", Simge("Seçimi Kaldır"), (s, e) => SecimiKaldir());
            return m;
        }

        string NoktaOzeti(int i)
        {
            LasBulutu b = _bulut;
            // East (OrijinX + X) is labelled Y and north (OrijinY + Y) is labelled X, matching the
            // properties dialog; Z is shown as stored, with no origin added.
            return "Y: " + Sayi(b.OrijinX + b.X[i], "0.000") + "   X: " + Sayi(b.OrijinY + b.Y[i], "0.000") + "   Z: " + Sayi(b.Z[i], "0.000") + "   Sınıf: " + SinifMetni(b.Sinif[i]);
        }

        /// <summary>
        /// Gives the class number, then its name.
        /// </summary>
        static string SinifMetni(int sinif) { return sinif + " - " + LasBulutu.SinifAdi(sinif); }

        /// <summary>Noktanın aktarılan güzergâha göre km/ofset değeri ve varsa düşey geometrideki proje kotu.</summary>
        bool GuzergahaGore(int i, out double km, out double ofset, out double? projeKotu)
        {
            // Both out values are set before any return, so callers get zeros and null when the
            // result is false.
            projeKotu = null;
            km = ofset = 0.0;
            GuzergahNesnesi g = _guzergah;
            // False when no route is loaded or when KmOfsetAl does not give a station for the
            // point's absolute coordinates.
            if (g == null || !g.KmOfsetAl(_bulut.OrijinX + _bulut.X[i], _bulut.OrijinY + _bulut.Y[i], out km, out ofset))
            {
                return false;
            }
            // A project level is looked up only when the vertical geometry has at least two
            // entries.
            if (g.Dusey != null && g.Dusey.Count > 1)
            {
                projeKotu = DuseyGeometri.KotAl(g.Dusey, km);
            }
            return true;
        }

        List<string[]> NoktaOzellikleri(int i)
        {
            LasBulutu b = _bulut;
            List<string[]> f = new List<string[]>();
            // One-based position in the loaded cloud, which differs from the file order when the
            // file was subsampled.
            f.Add(new[] { "Sıra (yüklenen bulutta)", (i + 1).ToString("N0") });
            f.Add(new[] { "Y (Doğu)", Sayi(b.OrijinX + b.X[i], "0.000") });
            f.Add(new[] { "X (Kuzey)", Sayi(b.OrijinY + b.Y[i], "0.000") });
            f.Add(new[] { "Z (Kot)", Sayi(b.Z[i], "0.000") });
            f.Add(new[] { "Sınıf", SinifMetni(b.Sinif[i]) });
            if (b.DosyaSinifi != null)
            {
                // Shown only when the cloud keeps the file's own classes; "(değiştirildi)" marks
                // points whose current class differs from the file's.
                f.Add(new[] { "Dosyadaki sınıf", SinifMetni(b.DosyaSinifi[i]) + (b.DosyaSinifi[i] != b.Sinif[i] ? "  (değiştirildi)" : "") });
            }
            f.Add(new[] { "Yoğunluk (intensity)", b.Yogunluk[i].ToString() });
            if (b.Rgb != null)
            {
                int rgb = b.Rgb[i];
                // The colour is packed as 0xRRGGBB, e.g. 0x336699 gives 51, 102, 153.
                f.Add(new[] { "Renk (R, G, B)", ((rgb >> 16) & 255) + ", " + ((rgb >> 8) & 255) + ", " + (rgb & 255) });
            }
            if (_sistem != null)
            {
                f.Add(new[] { "Koordinat sistemi", _sistemLabel.Text });
            }
            double km;
            double ofset;
            double? projeKotu;
            if (GuzergahaGore(i, out km, out ofset, out projeKotu))
            {
                f.Add(new[] { "Km", GuzergahNesnesi.KmMetni(km, 3) });
                f.Add(new[] { "Ofset (sağ +)", Sayi(ofset, "0.000") });
                if (projeKotu != null)
                {
                    f.Add(new[] { "Proje kotu", Sayi((double)projeKotu, "0.000") });
                    // Positive when the point lies above the project level.
                    f.Add(new[] { "Kot farkı (nokta - proje)", Sayi(b.Z[i] - (double)projeKotu, "0.000") });
                }
            }
            return f;
        }

        void NoktaOzellikleriniGoster()
        {
            LasBulutu b = _bulut;
            // Indices beyond the current point count are dropped; with no cloud the lambda filters
            // everything, so the dialog does not open.
            List<int> secim = _seciliNoktalar.Where(i => b != null && i < b.Sayi).ToList();
            if (secim.Count == 0)
            {
                return;
            }
            // ShowDialog does not dispose the form, so the finally block does.
            OlcekliForm f = new OlcekliForm();
            f.Text = secim.Count == 1 ? "Nokta Özellikleri" : "Nokta Özellikleri (" + secim.Count + " nokta)";
            f.StartPosition = FormStartPosition.CenterParent;
            f.ShowInTaskbar = false;
            f.MinimizeBox = false;
            f.ClientSize = secim.Count == 1 ? new Size(420, 340) : new Size(820, 420);
            f.MinimumSize = new Size(320, 240);
            try
            {
                ListView lv = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true, HideSelection = false };
                string[] basliklar;
                List<string[]> satirlar;
                // One point gives a two-column property list. Several points give one row per
                // point with fixed columns, and route columns are added only when a route exists.
                if (secim.Count == 1)
                {
                    basliklar = new[] { "Özellik", "Değer" };
                    satirlar = NoktaOzellikleri(secim[0]);
                    lv.Columns.Add(basliklar[0], 170);
                    lv.Columns.Add(basliklar[1], 220);
                }
                else
                {
                    bool guzergahli = _guzergah != null;
                    List<string> bl = new List<string> { "No", "Sıra", "Y (Doğu)", "X (Kuzey)", "Z", "Sınıf", "Yoğunluk" };
                    if (guzergahli)
                    {
                        bl.AddRange(new[] { "Km", "Ofset" });
                    }
                    basliklar = bl.ToArray();
                    satirlar = new List<string[]>();
                    for (int k = 0; k < secim.Count; k++)
                    {
                        int i = secim[k];
                        List<string> sat = new List<string> { (k + 1).ToString(), (i + 1).ToString(), Sayi(b.OrijinX + b.X[i], "0.000"), Sayi(b.OrijinY + b.Y[i], "0.000"), Sayi(b.Z[i], "0.000"), SinifMetni(b.Sinif[i]), b.Yogunluk[i].ToString() };
                        if (guzergahli)
                        {
                            double km;
                            double ofset;
                            double? projeKotu;
                            bool kmli = GuzergahaGore(i, out km, out ofset, out projeKotu);
                            // When a point has no station, its Km and offset cells stay empty so
                            // the columns stay aligned.
                            sat.Add(kmli ? GuzergahNesnesi.KmMetni(km, 3) : "");
                            sat.Add(kmli ? Sayi(ofset, "0.000") : "");
                        }
                        satirlar.Add(sat.ToArray());
                    }
                    foreach (string baslik in basliklar)
                    {
                        // The class column is widest, the running number narrowest, and all other
                        // columns are 95 px.
                        lv.Columns.Add(baslik, baslik == "Sınıf" ? 150 : (baslik == "No" ? 40 : 95));
                    }
                }
                // Redrawing is suspended while the rows are added, so large selections fill in one
                // pass.
                lv.BeginUpdate();
                foreach (string[] s in satirlar)
                {
                    lv.Items.Add(new ListViewItem(s));
                }
                lv.EndUpdate();
                Panel alt = new Panel { Dock = DockStyle.Bottom, Height = 40 };
                if (secim.Count > 1)
                {
                    // Counts per class, largest first, followed by the Z range of the selection;
                    // e.g. 12 ground and 3 building points give "Zemin: 12,  ...: 3" and then "Z:
                    // min – max".
                    IEnumerable<string> dokum = secim.GroupBy(i => b.Sinif[i]).OrderByDescending(g => g.Count()).Select(g => LasBulutu.SinifAdi(g.Key) + ": " + g.Count());
                    alt.Controls.Add(new Label
                    {
                        Text = string.Join(",  ", dokum) + "     Z: " + Sayi(secim.Min(i => b.Z[i]), "0.000") + " – " + Sayi(secim.Max(i => b.Z[i]), "0.000"),
                        Location = new Point(KoseYakinligi, 12),
                        AutoSize = false,
                        Size = new Size(f.ClientSize.Width - 200, 20),
                        Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top,
                        AutoEllipsis = true
                    });
                }
                // Both buttons are anchored right so they follow the window edge when it is
                // resized.
                Button kopyala = new Button { Text = "Kopyala", Size = new Size(80, 26), Location = new Point(f.ClientSize.Width - 176, 7), Anchor = AnchorStyles.Top | AnchorStyles.Right };
                Button kapat = new Button { Text = "Kapat", Size = new Size(80, 26), Location = new Point(f.ClientSize.Width - 90, 7), Anchor = AnchorStyles.Top | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
                kopyala.Click += (s, e) =>
                {
                    // Copies the header row and then the data rows, tab-separated, so the text
                    // pastes into a spreadsheet as columns.
                    Clipboard.SetText(string.Join(Environment.NewLine, new[] { basliklar }.Concat(satirlar).Select(sat => string.Join("\t", sat))));
                };
                alt.Controls.Add(kopyala);
                alt.Controls.Add(kapat);
                // The filling list is added before the bottom panel; the panel is docked first and
                // the list takes the remaining area without being covered.
                f.Controls.Add(lv);
                f.Controls.Add(alt);
                f.CancelButton = kapat;
                f.ShowDialog(this);
            }
            finally
            {
                f.Dispose();
            }
        }

        void NoktalariKopyala()
        {
            LasBulutu b = _bulut;
            if (b == null || _seciliNoktalar.Count == 0)
            {
                return;
            }
            // The numbering k counts only the points that pass the filter; the class is copied as
            // its number, without the name.
            var satirlar = _seciliNoktalar.Where(i => i < b.Sayi).Select((i, k) => (k + 1) + "\t" + Sayi(b.OrijinX + b.X[i], "0.000") + "\t" + Sayi(b.OrijinY + b.Y[i], "0.000") + "\t" + Sayi(b.Z[i], "0.000") + "\t" + b.Sinif[i]);
            Clipboard.SetText(string.Join(Environment.NewLine, satirlar));
            _konumLabel.Text = _seciliNoktalar.Count + " noktanın koordinatları panoya kopyalandı (No, Y, X, Z, Sınıf).";
        }

        void SeciliNoktalariCiz(Graphics g)
        {
            LasBulutu b = _bulut;
            if (b == null || _seciliNoktalar.Count == 0)
            {
                return;
            }
            // Anti-aliasing is set on the caller's Graphics and left on after the markers are
            // drawn.
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (Pen dolgu = new Pen(Color.Black, 3.5f))
            using (Pen ic = new Pen(Color.Cyan, 1.6f))
            {
                foreach (int i in _seciliNoktalar)
                {
                    // Points of hidden classes get no marker, even though they stay in the
                    // selection.
                    if (i >= b.Sayi || !_sinifGorunur[b.Sinif[i]])
                    {
                        continue;
                    }
                    PointF nokta = Ekrana(BulutNoktasi(i));
                    // Points projected more than 20,000 px from the control's origin are skipped.
                    if (Math.Abs(nokta.X) > 20000 || Math.Abs(nokta.Y) > 20000)
                    {
                        continue;
                    }
                    // The thick black pass is drawn first and the thin cyan pass on top, giving an
                    // outlined marker. It is a 12 px ring with crosshair arms from 3 to 10 px off
                    // centre, which leaves the middle open.
                    foreach (Pen kalem in new[] { dolgu, ic })
                    {
                        g.DrawEllipse(kalem, nokta.X - 6, nokta.Y - 6, 12, 12);
                        g.DrawLine(kalem, nokta.X - 10, nokta.Y, nokta.X - 3, nokta.Y);
                        g.DrawLine(kalem, nokta.X + 3, nokta.Y, nokta.X + 10, nokta.Y);
                        g.DrawLine(kalem, nokta.X, nokta.Y - 10, nokta.X, nokta.Y - 3);
                        g.DrawLine(kalem, nokta.X, nokta.Y + 3, nokta.X, nokta.Y + 10);
                    }
                }
            }
        }

        /// <summary>Boş fiziksel belleğe göre okunacak nokta sınırı (1 M - 2 G arası) hesaplanırken nokta başına ayrılan bayt.</summary>
        const int NoktaBasinaBayt = 32;

        /// <summary>
        /// Holds a result of NoktaSiniriniHesapla; _bosBellekGb keeps the free memory that result
        /// was based on.
        /// </summary>
        long _noktaSiniri;
        double _bosBellekGb;

        long NoktaSiniriniHesapla()
        {
            BellekDurumu d = new BellekDurumu();
            // kernel32 yalnız Windows'ta var (Mono/Linux'ta çağrılmaz)
            double bosBayt = Environment.OSVersion.Platform == PlatformID.Win32NT && GlobalMemoryStatusEx(d) ? d.BosFiziksel : 2e9;
            // Free bytes converted to GiB, e.g. 4,294,967,296 bytes gives 4.0.
            _bosBellekGb = bosBayt / (1024.0 * 1024 * 1024);
            // 60 % of free memory divided by 32 bytes per point. With 8 GiB free this is
            // 8,589,934,592 × 0.6 / 32 ≈ 161,061,273 points; the 2e9 fallback gives 37,500,000.
            long sinir = (long)(bosBayt * 0.6 / NoktaBasinaBayt);
            if (!Environment.Is64BitProcess)
            {
                // A 32-bit process is capped at 20,000,000 points whatever the free memory.
                sinir = Math.Min(sinir, 20000000L);
            }
            // The result is always kept between 1,000,000 and 2,000,000,000.
            return Math.Max(1000000L, Math.Min(sinir, 2000000000L));
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the failure code; on failure the caller
        /// falls back to 2e9 bytes.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GlobalMemoryStatusEx([In, Out] BellekDurumu d);

        LasBulutu _bulut;
        int[] _renkler;
        Renklendirme _renklendirme;

        // görünüm
        double _pivotX, _pivotY, _pivotZ, _kayX, _kayY;
        Bitmap _resim;
        int[] _pikselNoktasi;
        int[] _pikseller;
        float[] _derinlik;
        bool _resimGecerli;
        MouseButtons _surukDugme;
        Point _surukSon;
        bool _hizliCizim;

        const string Ipucu = "Sol tuş: döndür   Sağ/orta tuş: kaydır   Tekerlek: yakınlaştır   Çift tık: tümünü göster";

        ToolStripMenuItem _disaAktarMenusu;
        ToolStripMenuItem _enkesitMenusu;
        ToolStripMenuItem _sistemMenusu;
        ToolStripMenuItem _rayBulMenusu;
        ToolStripMenuItem _rayTemizleMenusu;
        ToolStripMenuItem _sinifKaydetMenusu;
        ToolStripMenuItem _rayCizgileriMenusu;
        ToolStripMenuItem _siniflandirMenusu;
        ToolStripMenuItem _geriAlMenusu;
        LasBulutu _kaynakBulutu;
        List<LasRayHatti> _rayHatlari;
        /// <summary>
        /// When true, ModelKaydet returns at once, so a second job cannot start while one is
        /// running.
        /// </summary>
        bool _isleniyor;
        ToolStripMenuItem _halihazirMenusu;
        ToolStripMenuItem _halihazirKaydetMenusu;
        ToolStripMenuItem _halihazirTemizleMenusu;
        KoordinatSistemi _sistem;
        string _sistemKaynagi;
        /// <summary>
        /// When null, the route columns are omitted and GuzergahaGore returns false.
        /// </summary>
        GuzergahNesnesi _guzergah;
        double[] _gzX;
        double[] _gzY;
        double[] _gzZ;
        double _gzBasKm;
        double _gzBitKm;
        RectangleF _kuzeyIsareti;

        const int TutamacYaricapi = 7;
        const int CizgiYakinligi = 6;
        /// <summary>
        /// Also used as the left margin of the class summary label in the properties dialog.
        /// </summary>
        const int KoseYakinligi = 10;
        const int BulutYakinligi = 6;
        const int TikKipirtisi = 4;
        const string VarsayilanTabaka = "0";

        DuzenKomutu _komut;
        double[] _olcIlk;
        LasHalihazirCizgisi _paralelKaynak;
        LasHalihazirCizgisi _paralelOnizleme;
        double _paralelUzakligi;
        double[] _imlecNoktasi;
        YakalamaTuru _imlecYakalama;
        LasHalihazirCizgisi _tutamacCizgisi;
        bool _tutamacTasindi;
        Point _basilanYer;
        bool _suruklemeBasladi;
        LasSiniflandirici.Izgara _zeminModeli;
        LasBulutu _zeminModeliBulutu;
        bool _seciliPanelDolduruluyor;
        ToolStripButton _geriAlDugmesi;
        ToolStripButton _ileriAlDugmesi;
        ToolStripTextBox _paralelMesafeKutusu;
        ContextMenuStrip _seciliMenusu;
        readonly List<ToolStripItem> _seciliMenuOgeleri = new List<ToolStripItem>();
    }
}
