/*
 * Runs the point-cloud viewer's rail, survey-line and classification commands. Each command first
 * shows a dialog built at runtime that writes into a shared settings object only on OK. The heavy
 * work then runs on a background task between IslemBasladi and IslemBitti, with progress reported
 * through IlerlemeBildir. Afterwards the class visibility, class list, menus, colours and view are
 * refreshed and a summary goes to _konumLabel. Found rail lines are kept in _rayHatlari and drawn
 * over the view by RayHatlariniCiz. GuzergahYonu supplies the rail search with the local direction
 * of the loaded route polyline.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace XmlToValnetix.Las
{
    public partial class LasGoruntuleyiciForm : OlcekliForm
    {
        /// <summary>
        /// async void, so it is started from a menu and returns at its first await; nothing runs
        /// without a cloud, while another job is running, or when the settings dialog is cancelled.
        /// </summary>
        private async void RaylariBul()
        {
            if (_bulut == null || _isleniyor || !RayAyarlariniSor())
            {
                return;
            }
            // The background task reads these locals, not the fields, so it keeps working on the
            // same cloud and settings objects even if the fields are reassigned during the run.
            var bulut = _bulut;
            var ayar = _rayAyarlari;
            // The clone keeps the view's visibility array unchanged while the rail class is forced
            // in, so the search can still see points already in the rail class. The array filters
            // classes only when the "visible classes only" option is set; otherwise null is
            // passed.
            var dogrulama = (bool[])_sinifGorunur.Clone();
            dogrulama[ayar.RaySinifi] = true;
            bool[]? siniflar = _yalnizGorunenSiniflarda ? dogrulama : null;
            IslemBasladi("Raylar aranıyor...");
            var saat = System.Diagnostics.Stopwatch.StartNew();
            var eksenAyar = _rayEksenAyarlari;
            Func<double, double, double[]?> yon = GuzergahYonu;
            int sayi;
            try
            {
                // The last-progress marker is reset before each background run, as in the other
                // commands here.
                _sonIlerleme = -1;
                var hatlar = await System.Threading.Tasks.Task.Run(() =>
                {
                    LasRayBulucu.Siniflandir(bulut, ayar, siniflar, IlerlemeBildir);
                    // Classification and axis calculation run in the same task, so the axes are
                    // always computed from the rail class just assigned.
                    return LasRayEksenleri.Hesapla(bulut, ayar.RaySinifi, eksenAyar, yon);
                });
                // An empty result is stored as null, so drawing and the summary treat it as "no
                // lines".
                _rayHatlari = hatlar.Count > 0 ? hatlar : null;
                // The count is read from the cloud's per-class counts after the task, so it covers
                // every point now in the rail class.
                sayi = bulut.SinifSayilari[ayar.RaySinifi];
            }
            catch (Exception ex)
            {
                // IslemBitti runs on both the failure and the success path before any message is
                // shown, so the busy state is always cleared.
                IslemBitti();
                MessageBox.Show("Raylar bulunamadı: " + ex.Message, "Nokta Bulutu",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            IslemBitti();
            // The rail class is made visible so the newly classified points appear even if the
            // user had hidden that class.
            _sinifGorunur[ayar.RaySinifi] = true;
            SinifListesiniDoldur();
            _renklendirme = Renklendirme.Sinif;
            MenuleriGuncelle();
            RenkleriHesapla();
            Yenile();
            // A zero count means no point landed in the rail class; the message then suggests
            // widening the gauge settings or allowing single rails.
            _konumLabel.Text = sayi > 0
                ? sayi.ToString("N0") + " nokta " + LasBulutu.SinifAdi(ayar.RaySinifi) +
                    " sınıfına alındı (" + saat.Elapsed.TotalSeconds.ToString("0.0") +
                    " sn). " + (_rayHatlari != null
                        ? HatOzeti(_rayHatlari) + " " : "") +
                    "Ray çizgileri için Sınıflandırma > Ray Çizgileri."
                : "Ray bulunamadı. Hat açıklığını ve ayarları kontrol edin; tek ray aranıyorsa \"Yalnızca eşi olan raylar\" seçeneğini kaldırın.";
        }

        private void RayCizgileriniCikar()
        {
            var bulut = _bulut;
            if (bulut == null || _isleniyor)
            {
                return;
            }
            var ayar = _rayEksenAyarlari;
            // The dialog only asks for the axis offset, the point spacing and whether to write the
            // axis; the lines themselves are computed from points already in the rail class.
            using var dlg = new OlcekliForm
            {
                Text = "Ray Çizgileri",
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowInTaskbar = false,
                ClientSize = new Size(430, 200)
            };
            dlg.Controls.Add(new Label
            {
                Text = "Her kesitte iki rayın mantar ortası bulunur, hat ekseni ikisinin ortasıdır. " +
                    "Çizgiler eksenden verilen mesafe kadar sağda ve solda, kendi rayının üstü (yuvarlanma yüzeyi) kotundadır.",
                Location = new Point(12, 10),
                Size = new Size(406, 44)
            });
            int y = 60;
            // The helper places a label and a box at the current y and moves y down by 28, so call
            // order sets the layout: offset at 60, spacing at 88, checkbox at 116.
            NumericUpDown Gp(string metin, double deger)
            {
                dlg.Controls.Add(new Label { Text = metin, Location = new Point(12, y + 3), AutoSize = true });
                var kutu = new NumericUpDown
                {
                    DecimalPlaces = 3,
                    Increment = 0.01m,
                    Minimum = 0m,
                    Maximum = 10000m,
                    Location = new Point(318, y),
                    Size = new Size(100, 21)
                };
                // Setting a NumericUpDown Value outside Minimum..Maximum throws, so the stored
                // value is clamped first, e.g. -1 shows as 0.
                kutu.Value = Math.Max(kutu.Minimum, Math.Min(kutu.Maximum, (decimal)deger));
                dlg.Controls.Add(kutu);
                y += 28;
                return kutu;
            }
            NumericUpDown mesafeK = Gp("Eksenden mesafe (m) (1500 mm için 0.75):", ayar.EksenMesafesi);
            NumericUpDown aralikK = Gp("Nokta aralığı (m):", ayar.Aralik);
            var eksenK = new CheckBox { Text = "Hat eksenini de yaz (HAT_EKSENI tabakası)",
                Checked = _rayEkseniDeYaz, Location = new Point(12, y), AutoSize = true };
            dlg.Controls.Add(eksenK);
            var tamam = new Button { Text = "Çıkar", Location = new Point(262, 164),
                Size = new Size(75, 26) };
            var iptal = new Button { Text = "İptal", Location = new Point(343, 164),
                Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
            // ayar refers to the shared axis settings, so values confirmed here also apply to
            // later rail searches and classifications; Cancel leaves them unchanged.
            tamam.Click += delegate
            {
                ayar.EksenMesafesi = (double)mesafeK.Value;
                ayar.Aralik = (double)aralikK.Value;
                _rayEkseniDeYaz = eksenK.Checked;
                dlg.DialogResult = DialogResult.OK;
                dlg.Close();
            };
            dlg.Controls.AddRange(new Control[] { tamam, iptal });
            dlg.AcceptButton = tamam;
            dlg.CancelButton = iptal;
            if (dlg.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            Cursor = Cursors.WaitCursor;
            List<LasRayHatti> hatlar;
            try
            {
                // Runs on the UI thread under a wait cursor; the finally block restores the cursor
                // even if the calculation throws.
                hatlar = LasRayEksenleri.Hesapla(bulut, _rayAyarlari.RaySinifi, ayar,
                    GuzergahYonu);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            // With no lines, _rayHatlari keeps whatever it held before.
            if (hatlar.Count == 0)
            {
                MessageBox.Show("Ray sınıfındaki noktalardan eşleşen iki ray bulunamadı. " +
                    "Önce Rayları Otomatik Bul'u çalıştırın.", "Ray Çizgileri",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The lines are stored and shown before the save dialog, so cancelling the save still
            // leaves them on screen.
            _rayHatlari = hatlar;
            SinifListesiniDoldur();
            MenuleriGuncelle();
            RenkleriHesapla();
            Yenile();
            var ozet = HatOzeti(hatlar) + " Çizgiler arası " +
                (ayar.EksenMesafesi * 2.0 * 1000.0).ToString("0") + " mm.";
            _konumLabel.Text = ozet;
            using var sfd = new SaveFileDialog
            {
                Title = "Ray Çizgilerini Kaydet (DXF)",
                Filter = "DXF çizimi (*.dxf)|*.dxf",
                InitialDirectory = Path.GetDirectoryName(bulut.DosyaYolu),
                FileName = Path.GetFileNameWithoutExtension(bulut.DosyaYolu) + "_ray.dxf"
            };
            if (sfd.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            try
            {
                // The axis line is written to the DXF only when the checkbox was ticked; a write
                // failure shows a message and leaves the lines on screen.
                LasRayEksenleri.DxfKaydet(hatlar, sfd.FileName, _rayEkseniDeYaz);
                _konumLabel.Text = ozet + " Kaydedildi: " + sfd.FileName;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Kaydedilemedi: " + ex.Message, "Ray Çizgileri",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static string HatOzeti(List<LasRayHatti> hatlar)
        {
            // Gauge and rail spacing are stored in metres and shown in millimetres: one 120.5 m
            // line with mean gauge 1.435 gives "1 hat (120.5 m); ... 1435 mm (min-max)", followed
            // by the head-centre spacing per line.
            return hatlar.Count.ToString() + " hat (" +
                hatlar.Sum(h => h.Boy).ToString("0.0") + " m); hat açıklığı (iç yüz, üstten 14 mm) " +
                string.Join(", ", hatlar.Select(h =>
                    (h.OrtalamaHatAcikligi * 1000.0).ToString("0") + " mm (" +
                    (h.EnAzHatAcikligi * 1000.0).ToString("0") + "-" +
                    (h.EnFazlaHatAcikligi * 1000.0).ToString("0") + ")")) +
                "; mantar ortaları arası " + string.Join(", ",
                hatlar.Select(h => (h.OrtalamaRayAraligi * 1000.0).ToString("0") + " mm")) + ".";
        }

        /// <summary>Verilen noktaya en yakın güzergâh noktasındaki birim yatay yön (güzergâh yoksa null).</summary>
        private double[]? GuzergahYonu(double x, double y)
        {
            // A direction needs at least two route points; otherwise the rail search gets null.
            if (_gzX == null || _gzX.Length < 2)
            {
                return null;
            }
            int enIyi = 0;
            double enAz = double.MaxValue;
            // Linear scan over every route point for the smallest squared distance, so each call
            // costs time proportional to the route length.
            for (int i = 0; i < _gzX.Length; i++)
            {
                double d = (_gzX[i] - x) * (_gzX[i] - x) + (_gzY[i] - y) * (_gzY[i] - y);
                if (d < enAz)
                {
                    enAz = d;
                    enIyi = i;
                }
            }
            // The direction spans the neighbours on both sides of the nearest point, or only one
            // side at either end: nearest index 0 uses points 0 and 1, while index 5 uses 4 and 6.
            // Coincident points give a length under 1e-9 and return null instead of a unit vector.
            int a = Math.Max(0, enIyi - 1);
            int b = Math.Min(_gzX.Length - 1, enIyi + 1);
            double dx = _gzX[b] - _gzX[a];
            double dy = _gzY[b] - _gzY[a];
            double uz = Math.Sqrt(dx * dx + dy * dy);
            return uz < 1e-9 ? null : new[] { dx / uz, dy / uz };
        }

        private void RayHatlariniCiz(Graphics grafik)
        {
            if (_rayHatlari == null || _bulut == null)
            {
                return;
            }
            // Gets the view's projection axes: screen x is the dot product with (sx, sy), and
            // screen y is the height along (ux, uy, uz).
            Eksenler(out double sx, out double sy, out double ux, out double uy, out double uz,
                out _, out _, out _);
            // These offsets place the rotation pivot at the centre of the drawing area plus the
            // current pan, matching the projection the point cloud uses.
            double kaydirX = _alan.Width / 2.0 + _kayX - (sx * _pivotX + sy * _pivotY) * _olcek;
            double kaydirY = _alan.Height / 2.0 + _kayY + (ux * _pivotX + uy * _pivotY + uz * _pivotZ) * _olcek;
            void Ciz(List<double[]> noktalar, Pen kalem)
            {
                var noktaListesi = new List<PointF>();
                foreach (var p in noktalar)
                {
                    // Line points are in file coordinates, so the cloud origin is subtracted first
                    // to match the pivot's frame.
                    double xr = p[0] - _bulut.OrijinX, yr = p[1] - _bulut.OrijinY;
                    double xe = (sx * xr + sy * yr) * _olcek + kaydirX;
                    double ye = kaydirY - (ux * xr + uy * yr + uz * p[2]) * _olcek;
                    // Points projecting beyond ±20000 pixels are skipped, so the polyline joins
                    // the nearest kept neighbours instead.
                    if (Math.Abs(xe) > 20000 || Math.Abs(ye) > 20000)
                    {
                        continue;
                    }
                    noktaListesi.Add(new PointF((float)xe, (float)ye));
                }
                // A line needs at least two kept points to draw.
                if (noktaListesi.Count >= 2)
                {
                    grafik.DrawLines(kalem, noktaListesi.ToArray());
                }
            }
            grafik.SmoothingMode = SmoothingMode.AntiAlias;
            using var solKalem = new Pen(Color.OrangeRed, 2f);
            using var sagKalem = new Pen(Color.DeepSkyBlue, 2f);
            // Left rails are drawn orange-red and right rails blue; the dashed green axis appears
            // only when axis output is switched on.
            using var eksenKalem = new Pen(Color.LimeGreen, 1.5f) { DashStyle = DashStyle.Dash };
            foreach (var hat in _rayHatlari)
            {
                Ciz(hat.Sol, solKalem);
                Ciz(hat.Sag, sagKalem);
                if (_rayEkseniDeYaz)
                {
                    Ciz(hat.Eksen, eksenKalem);
                }
            }
        }

        /// <summary>
        /// Fills _halihazirAyarlari only on OK and returns whether OK was pressed; Cancel leaves
        /// every setting unchanged.
        /// </summary>
        private bool HalihazirAyarlariniSor()
        {
            var a = _halihazirAyarlari;
            using var dlg = new OlcekliForm
            {
                Text = "Halihazır Çizgileri",
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowInTaskbar = false,
                ClientSize = new Size(430, 380)
            };
            int y = 10;
            CheckBox Gp(string metin, bool secili)
            {
                var kutu = new CheckBox { Text = metin, Checked = secili, Location = new Point(12, y), AutoSize = true };
                dlg.Controls.Add(kutu);
                y += 24;
                return kutu;
            }
            NumericUpDown Gp2(string metin, double deger)
            {
                dlg.Controls.Add(new Label { Text = metin, Location = new Point(12, y + 3), AutoSize = true });
                var kutu = new NumericUpDown
                {
                    DecimalPlaces = 2,
                    Increment = 0.1m,
                    Minimum = 0m,
                    Maximum = 10000m,
                    Location = new Point(318, y),
                    Size = new Size(100, 21)
                };
                kutu.Value = Math.Max(kutu.Minimum, Math.Min(kutu.Maximum, (decimal)deger));
                dlg.Controls.Add(kutu);
                y += 28;
                return kutu;
            }
            dlg.Controls.Add(new Label
            {
                Text = "Yol kenarı ve bina, dosyadaki yol (11) ve bina (6) sınıflarının sınırından; şev üstü ve altı zemin modelindeki dik bölgelerin kırık çizgilerinden; raylar 1,5 m arayla iki paralel ray başı sırtından bulunur. Çizgiler 3B'dir (kot zeminden, raylarda ray üstünden).",
                Location = new Point(12, y),
                Size = new Size(406, 58)
            });
            y += 64;
            var yolK = Gp("Yol kenarı (YOL_KENARI)", a.Yol);
            var sevK = Gp("Şev üstü ve şev altı (SEV_UST, SEV_ALT)", a.Sev);
            var binaK = Gp("Bina (BINA)", a.Bina);
            var rayK = Gp("Ray ve hat ekseni (RAY, HAT_EKSENI)", a.Ray);
            y += 6;
            var hucreK = Gp2("Zemin ızgarası hücresi (m):", a.Hucre);
            // The minimum slope is stored as a tangent but shown in degrees: a stored 0.5 shows as
            // 26.6°, and OK turns 30° back into 0.577.
            var egimK = Gp2("Şev en az eğimi (derece):",
                Math.Round(Math.Atan(a.SevEgimi) * 180.0 / Math.PI, 1));
            var sevYukK = Gp2("Şevin en az yüksekliği (m):", a.SevYuksekligi);
            var boyK = Gp2("En kısa çizgi (m):", a.EnAzBoy);
            // The simplification tolerance is stored in metres and edited in centimetres: 0.05 m
            // shows as 5.
            var sadeK = Gp2("Sadeleştirme toleransı (cm):", a.Sadelestirme * 100.0);
            y += 6;
            var tamam = new Button
            {
                Text = "Çıkar",
                Location = new Point(262, y),
                Size = new Size(75, 26)
            };
            var iptal = new Button
            {
                Text = "İptal",
                Location = new Point(343, y),
                Size = new Size(75, 26),
                DialogResult = DialogResult.Cancel
            };
            // The dialog height is fitted to the last row, leaving 38 pixels below the buttons.
            dlg.ClientSize = new Size(430, y + 38);
            tamam.Click += delegate
            {
                a.Yol = yolK.Checked; a.Sev = sevK.Checked; a.Bina = binaK.Checked; a.Ray = rayK.Checked;
                a.Hucre = (double)hucreK.Value;
                a.SevEgimi = Math.Tan((double)egimK.Value * Math.PI / 180.0);
                a.SevYuksekligi = (double)sevYukK.Value;
                a.EnAzBoy = (double)boyK.Value;
                a.Sadelestirme = (double)sadeK.Value / 100.0;
                dlg.DialogResult = DialogResult.OK;
                dlg.Close();
            };
            dlg.Controls.AddRange(new Control[] { tamam, iptal });
            dlg.AcceptButton = tamam;
            dlg.CancelButton = iptal;
            return dlg.ShowDialog(this) == DialogResult.OK;
        }

        /// <summary>
        /// Like RaylariBul, this is async void and returns at its first await; the extraction
        /// itself runs on a background task.
        /// </summary>
        private async void HalihazirCikar()
        {
            if (_bulut == null || _isleniyor || !HalihazirAyarlariniSor())
            {
                return;
            }
            var bulut = _bulut;
            var ayar = _halihazirAyarlari;
            IslemBasladi("Halihazır çizgileri çıkarılıyor...");
            var saat = System.Diagnostics.Stopwatch.StartNew();
            LasHalihazirSonucu sonuc;
            try
            {
                _sonIlerleme = -1;
                sonuc = await System.Threading.Tasks.Task.Run(() => LasHalihazir.Cikar(bulut, ayar, IlerlemeBildir));
            }
            catch (Exception ex)
            {
                IslemBitti();
                MessageBox.Show("Halihazır çizgileri çıkarılamadı: " + ex.Message, "Halihazır Çizgileri",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            IslemBitti();
            // Collects the layer names of the chosen kinds (road edge, slope top and bottom,
            // building, rail and axis) and passes them to CizimeEkle with the new lines.
            var acik = new HashSet<string>();
            if (ayar.Yol) { acik.Add("YOL_KENARI"); }
            if (ayar.Sev) { acik.Add("SEV_UST"); acik.Add("SEV_ALT"); }
            if (ayar.Bina) { acik.Add("BINA"); }
            if (ayar.Ray) { acik.Add("RAY"); acik.Add("HAT_EKSENI"); }
            CizimeEkle(sonuc.Cizgiler, acik, null);
            // The summary groups lines by layer in name order with count and total length, e.g.
            // "BINA 3 (120 m), RAY 2 (400 m)".
            string ozet = string.Join(", ", sonuc.Cizgiler.GroupBy(c => c.Tabaka).OrderBy(g => g.Key)
                .Select(g => g.Key + " " + g.Count().ToString() + " (" +
                    g.Sum(c => c.Boy()).ToString("0") + " m)"));
            _konumLabel.Text = "Halihazır (" + saat.Elapsed.TotalSeconds.ToString("0.0") +
                " sn): " + (ozet.Length > 0 ? ozet : "çizgi bulunamadı") + ".";
            // With no lines found, the extractor's notes are shown and nothing is offered for
            // saving.
            if (sonuc.Cizgiler.Count == 0)
            {
                MessageBox.Show("Çizgi bulunamadı." + Environment.NewLine +
                    string.Join(Environment.NewLine, sonuc.Notlar), "Halihazır Çizgileri",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Otherwise the same summary, one layer per line, is shown with the notes, and saving
            // as DXF happens only on Yes.
            if (MessageBox.Show(ozet.Replace(", ", Environment.NewLine) + Environment.NewLine + Environment.NewLine +
                string.Join(Environment.NewLine, sonuc.Notlar) + Environment.NewLine + Environment.NewLine +
                "Çizgiler düzenlenebilir; Düzenle menüsü ve araç çubuğuyla düzeltip sağdaki tabakalardan yönetebilirsiniz." + Environment.NewLine +
                "Şimdi DXF olarak kaydedilsin mi? (Sonra Düzenle > Çizimi Kaydet ile de kaydedilebilir.)",
                "Halihazır Çizgileri", MessageBoxButtons.YesNo, MessageBoxIcon.Information)
                == DialogResult.Yes)
            {
                CizimiKaydet();
            }
        }

        /// <summary>
        /// Moves every point of the rail class to the class CikinceSinifi returns for it and makes
        /// each target class visible; per the status message this is the file's own class, or
        /// unclassified for points the file already had as rail.
        /// </summary>
        private void RaySinifiniTemizle()
        {
            var bulut = _bulut;
            if (bulut == null)
            {
                return;
            }
            byte rayS = (byte)_rayAyarlari.RaySinifi;
            for (int i = 0; i < bulut.Sayi; i++)
            {
                if (bulut.Sinif[i] == rayS)
                {
                    byte yeni = bulut.CikinceSinifi(i, rayS, false);
                    bulut.SinifiDegistir(i, yeni);
                    _sinifGorunur[yeni] = true;
                }
            }
            SinifListesiniDoldur();
            MenuleriGuncelle();
            RenkleriHesapla();
            Yenile();
            _konumLabel.Text = LasBulutu.SinifAdi(rayS) + " sınıfındaki noktalar dosyadaki sınıflarına (dosyada da " +
                LasBulutu.SinifAdi(rayS) + " olanlar sınıflandırılmamışa) döndürüldü.";
        }

        /// <summary>
        /// Fills _siniflandirmaAyarlari only on OK. The data source is guessed from the cloud; on
        /// the first opening for a given cloud a different guess replaces the source and applies
        /// its default values. _kaynakBulutu remembers that cloud, so later openings keep the
        /// user's own changes.
        /// </summary>
        private bool SiniflandirmaAyarlariniSor()
        {
            var a = _siniflandirmaAyarlari;
            var tahmin = LasSiniflandirici.KaynagiTahminEt(_bulut!);
            if (!ReferenceEquals(_kaynakBulutu, _bulut))
            {
                if (a.Kaynak != tahmin)
                {
                    a.Kaynak = tahmin;
                    tahmin.OtomatikDegerleriUygula(a);
                }
                _kaynakBulutu = _bulut;
            }
            using var dlg = new OlcekliForm
            {
                Text = "Otomatik Sınıflandır",
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowInTaskbar = false,
                ClientSize = new Size(430, 600)
            };
            int y = 12;
            CheckBox Gp(string metin, bool secili)
            {
                var kutu = new CheckBox { Text = metin, Checked = secili, Location = new Point(12, y), AutoSize = true };
                dlg.Controls.Add(kutu);
                y += 24;
                return kutu;
            }
            NumericUpDown Gp2(string metin, double deger)
            {
                dlg.Controls.Add(new Label { Text = metin, Location = new Point(12, y + 3), AutoSize = true });
                var kutu = new NumericUpDown
                {
                    DecimalPlaces = 2,
                    Increment = 0.1m,
                    Minimum = 0m,
                    Maximum = 10000m,
                    Location = new Point(318, y),
                    Size = new Size(100, 21)
                };
                kutu.Value = Math.Max(kutu.Minimum, Math.Min(kutu.Maximum, (decimal)deger));
                dlg.Controls.Add(kutu);
                y += 28;
                return kutu;
            }
            dlg.Controls.Add(new Label
            {
                Text = "Noktalar geometriye göre sınıflanır: zemin modeli, zeminden yükseklik ve çevresindeki noktaların şekli (dağınık: bitki, yatay ince uzun: tel, düşey: direk). Tavanı olan bölge tünel, tünelde kaplamanın önündeki uzun parçalar kablo tavası, tünel dışındaki dik düzgün yüzeyler duvar olur; diğer yüzeyler sınıflandırılmamış kalır.",
                Location = new Point(12, y),
                Size = new Size(406, 62)
            });
            y += 68;
            dlg.Controls.Add(new Label { Text = "Veri kaynağı:", Location = new Point(12, y + 3), AutoSize = true });
            var kaynakK = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new Point(110, y),
                Size = new Size(308, 21)
            };
            kaynakK.Items.AddRange(new object[] { "Lazer tarama (LiDAR)", "Fotogrametri (drone görüntüsü)" });
            dlg.Controls.Add(kaynakK);
            y += 26;
            var kaynakNotu = new Label
            {
                Location = new Point(12, y),
                Size = new Size(406, 30),
                ForeColor = SystemColors.GrayText
            };
            dlg.Controls.Add(kaynakNotu);
            y += 34;
            var zeminK = Gp("Zemin (2)", a.Zemin);
            var bitkiK = Gp("Bitki: alçak (3), orta (4), yüksek (5)", a.Bitki);
            var telK = Gp("Tel (14)", a.Tel);
            var direkK = Gp("Direk (15)", a.Direk);
            var gurultuK = Gp("Gürültü: alçak (7), yalnız noktalar (18)", a.Gurultu);
            var tunelK = Gp("Tünel kaplaması (64)", a.Tunel);
            var tavaK = Gp("Tünelde kablo tavası (65)", a.KabloTavasi);
            var duvarK = Gp("Duvar: istinat, portal, dik düzgün yüzey (66)", a.Duvar);
            var rayK = Gp("Rayları da bul (" + _rayAyarlari.RaySinifi + ")", _raylariDaBul);
            y += 6;
            var toleransK = Gp2("Zemin sayılan yükseklik (cm):", a.ZeminToleransi * 100.0);
            var alcakK = Gp2("Alçak bitki üst sınırı (m):", a.AlcakBitki);
            var ortaK = Gp2("Orta bitki üst sınırı (m):", a.OrtaBitki);
            var telYuksekK = Gp2("Telin zeminden en az yüksekliği (m):", a.TelYuksekligi);
            var direkBoyK = Gp2("Direğin en kısa boyu (m):", a.DirekBoyu);
            // Classes 0 and 1 are the unclassified points; the "only unclassified" option starts
            // ticked only if such points exist.
            int sinifsiz = _bulut!.SinifSayilari[0] + _bulut.SinifSayilari[1];
            var yalnizK = Gp("Yalnızca sınıflandırılmamış (0, 1) noktalar (diğer sınıflar korunur) — " +
                sinifsiz.ToString("N0") + " nokta", a.YalnizSiniflandirilmamis && sinifsiz > 0);
            // A 256-entry lookup marks the protected file classes, and the count uses the file's
            // original class (DosyaSinifi), not the current one; the checkbox is disabled when no
            // point has such a class.
            var korunan = new bool[256];
            foreach (byte s in LasSiniflandirici.KorunanDosyaSiniflari)
            {
                korunan[s] = true;
            }
            int korunanSayisi = 0;
            for (int i = 0; i < _bulut.Sayi; i++)
            {
                if (korunan[_bulut.DosyaSinifi[i]])
                {
                    korunanSayisi++;
                }
            }
            var koruK = Gp("Dosyadaki bina (6), su (9), yol (11), köprü (17) sınıflarını koru — " +
                korunanSayisi.ToString("N0") + " nokta", a.DosyaSiniflariniKoru);
            koruK.Enabled = korunanSayisi > 0;
            // Choosing another source applies that source's defaults and copies them into the
            // boxes. The handler is attached before SelectedIndex is set below, and that
            // assignment matches a.Kaynak, so the early return keeps it from resetting the values.
            kaynakK.SelectedIndexChanged += delegate
            {
                var k = kaynakK.SelectedIndex == 1 ? LasVeriKaynagi.Fotogrametri : LasVeriKaynagi.Lidar;
                if (k == a.Kaynak)
                {
                    return;
                }
                a.Kaynak = k;
                var md = a.Kaynak;
                md.OtomatikDegerleriUygula(a);
                zeminK.Checked = a.Zemin; bitkiK.Checked = a.Bitki; telK.Checked = a.Tel;
                direkK.Checked = a.Direk; gurultuK.Checked = a.Gurultu; tunelK.Checked = a.Tunel;
                tavaK.Checked = a.KabloTavasi; duvarK.Checked = a.Duvar;
                toleransK.Value = (decimal)(a.ZeminToleransi * 100.0);
                alcakK.Value = (decimal)a.AlcakBitki; ortaK.Value = (decimal)a.OrtaBitki;
                telYuksekK.Value = (decimal)a.TelYuksekligi; direkBoyK.Value = (decimal)a.DirekBoyu;
                KaynakNotunuGuncelle();
            };
            kaynakK.SelectedIndex = a.Kaynak == LasVeriKaynagi.Fotogrametri ? 1 : 0;
            // A local function, so the handler above can call it although it is declared later; it
            // is also called once directly to fill the note at start.
            void KaynakNotunuGuncelle()
            {
                kaynakNotu.Text = (a.Kaynak == LasVeriKaynagi.Fotogrametri
                    ? "Fotogrametri bulutu için önerilen ayarlar (elle değiştirebilirsiniz)."
                    : "Lazer tarama bulutu için önerilen ayarlar (elle değiştirebilirsiniz).") +
                    (a.Kaynak == tahmin ? " Veri kaynağı dosyadan tahmin edildi." : "");
                // Rail search is offered only for LiDAR data; OtomatikSiniflandir checks the same
                // condition again before running it.
                rayK.Enabled = a.Kaynak == LasVeriKaynagi.Lidar;
            }
            KaynakNotunuGuncelle();
            y += 10;
            var tamam = new Button
            {
                Text = "Sınıflandır",
                Location = new Point(252, y),
                Size = new Size(85, 26)
            };
            var iptal = new Button
            {
                Text = "İptal",
                Location = new Point(343, y),
                Size = new Size(75, 26),
                DialogResult = DialogResult.Cancel
            };
            // The dialog height is fitted to the button row, as in the other dialogs.
            dlg.ClientSize = new Size(430, y + 38);
            tamam.Click += delegate
            {
                a.Zemin = zeminK.Checked; a.Bitki = bitkiK.Checked; a.Tel = telK.Checked;
                a.Direk = direkK.Checked; a.Gurultu = gurultuK.Checked; a.Tunel = tunelK.Checked;
                a.KabloTavasi = tavaK.Checked; a.Duvar = duvarK.Checked;
                _raylariDaBul = rayK.Checked;
                a.ZeminToleransi = (double)toleransK.Value / 100.0;
                a.AlcakBitki = (double)alcakK.Value;
                a.OrtaBitki = (double)ortaK.Value;
                a.TelYuksekligi = (double)telYuksekK.Value;
                a.DirekBoyu = (double)direkBoyK.Value;
                a.YalnizSiniflandirilmamis = yalnizK.Checked;
                a.DosyaSiniflariniKoru = koruK.Checked;
                dlg.DialogResult = DialogResult.OK;
                dlg.Close();
            };
            dlg.Controls.AddRange(new Control[] { tamam, iptal });
            dlg.AcceptButton = tamam;
            dlg.CancelButton = iptal;
            return dlg.ShowDialog(this) == DialogResult.OK;
        }

        /// <summary>
        /// Runs the classification in the background and, when rail search was chosen for LiDAR
        /// data, the rail search and axis calculation in the same task.
        /// </summary>
        private async void OtomatikSiniflandir()
        {
            if (_bulut == null || _isleniyor || !SiniflandirmaAyarlariniSor())
            {
                return;
            }
            var bulut = _bulut;
            var ayar = _siniflandirmaAyarlari;
            var rayAyar = _rayAyarlari;
            // Rails run only when both the option is set and the source is LiDAR, so a stale
            // option from a photogrammetry run is ignored.
            bool raylar = _raylariDaBul && ayar.Kaynak == LasVeriKaynagi.Lidar;
            var eksenAyar = _rayEksenAyarlari;
            Func<double, double, double[]?> yon = GuzergahYonu;
            IslemBasladi("Sınıflandırılıyor...");
            var saat = System.Diagnostics.Stopwatch.StartNew();
            List<LasRayHatti>? hatlar = null;
            int[] sayilar;
            try
            {
                _sonIlerleme = -1;
                sayilar = await System.Threading.Tasks.Task.Run(() =>
                {
                    // With rails on, classification fills 0–70 % of the progress bar and the rail
                    // search the remaining 30 %: halfway through the rail search reports 0.7 + 0.5
                    // × 0.3 = 0.85.
                    var s = LasSiniflandirici.Siniflandir(bulut, ayar, rayAyar.RaySinifi, o => IlerlemeBildir(raylar ? o * 0.7 : o));
                    if (raylar)
                    {
                        // Passes no class filter, unlike RaylariBul, which may restrict the search
                        // to the visible classes.
                        LasRayBulucu.Siniflandir(bulut, rayAyar, null, o => IlerlemeBildir(0.7 + o * 0.3));
                        // hatlar is assigned inside the task and read only after the await
                        // completes.
                        hatlar = LasRayEksenleri.Hesapla(bulut, rayAyar.RaySinifi, eksenAyar, yon);
                    }
                    return s;
                });
            }
            catch (Exception ex)
            {
                IslemBitti();
                MessageBox.Show("Sınıflandırılamadı: " + ex.Message, "Nokta Bulutu",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            IslemBitti();
            // hatlar stays null when rails were not run, so earlier lines are kept; an empty
            // result clears them.
            if (hatlar != null)
            {
                _rayHatlari = hatlar.Count > 0 ? hatlar : null;
            }
            // sayilar holds one count per class; every class with a nonzero count is made visible,
            // and no class is hidden here.
            for (int sınıf = 0; sınıf < 256; sınıf++)
            {
                if (sayilar[sınıf] > 0)
                {
                    _sinifGorunur[sınıf] = true;
                }
            }
            _sinifGorunur[rayAyar.RaySinifi] = true;
            SinifListesiniDoldur();
            _renklendirme = Renklendirme.Sinif;
            MenuleriGuncelle();
            RenkleriHesapla();
            Yenile();
            // Only classes with nonzero counts appear in the summary, e.g. "Zemin 1,234, ..." with
            // counts in the current culture's N0 format.
            var ozet = string.Join(", ", Enumerable.Range(0, 256)
                .Where(s => sayilar[s] > 0)
                .Select(s => LasBulutu.SinifAdi(s) + " " + sayilar[s].ToString("N0")));
            _konumLabel.Text = "Sınıflandırıldı (" + saat.Elapsed.TotalSeconds.ToString("0.0") + " sn): " + ozet +
                (raylar ? "; Ray " + bulut.SinifSayilari[rayAyar.RaySinifi].ToString("N0") : "") + ".";
            // In "only unclassified" mode, a zero total is reported as no point having changed,
            // with advice to clear the option.
            if (ayar.YalnizSiniflandirilmamis && sayilar.Sum() == 0)
            {
                MessageBox.Show("Hiçbir noktanın sınıfı değişmedi: yalnızca sınıflandırılmamış (0, 1) noktalar sınıflandı " +
                    "ve dosyadaki diğer sınıflar korundu. Bütün noktaları yeniden sınıflandırmak için bu seçeneğin işaretini kaldırın.",
                    "Otomatik Sınıflandır", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
