/*
 * Part of the point-cloud viewer form: it turns the loaded alignment into a polyline in the
 * cloud's local frame and draws it projected on the canvas, writes cross sections along it to a
 * KSE file, and writes points from ticked classes to an NCN file, optionally thinned on a grid. It
 * also builds the edit menu, the edit toolbar and the right-hand layer panel, which route their
 * actions to shared handlers. GuzergahCizgisiniHazirla fills _gzX, _gzY and _gzZ, which
 * GuzergahiCiz reads, and it seeds the cross-section km range in _enkesitAyarlari that EnkesitAl
 * later offers. KomutuSec is the single entry for changing the active edit command, and
 * DuzenDugmeleriniGuncelle mirrors that command and the undo/redo stacks onto the toolbar buttons.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix.Las
{
    public partial class LasGoruntuleyiciForm : OlcekliForm
    {
        // ------------------------------------------------------------------
        //  Enkesit alınan güzergah (eksen)
        // ------------------------------------------------------------------
        /// <summary>
        /// Güzergahı bulutun yerel çerçevesine çevirip çizim dizilerini hazırlar: X, Y dizilerine bulutla aynı öteleme uygulanır,
        /// Z düşey geometriden (yoksa bulutun ortanca kotundan) alınır. Eksenin bulut sınırları içinde kalan
        /// kilometre aralığı enkesit ayarlarına varsayılan olarak yazılır.
        /// </summary>
        private void GuzergahCizgisiniHazirla()
        {
            // The arrays and the in-cloud km range are cleared first, so an early return leaves
            // the drawing empty and falls through to no cross-section default.
            _gzZ = _gzX = _gzY = null;
            _gzBasKm = _gzBitKm = double.NaN;
            GuzergahNesnesi g = _guzergah;
            LasBulutu lb = _bulut;
            if (g == null || lb == null || g.ToplamUzunluk <= 0) return;
            // Aralıklı örnekle (~50000 nokta) ortanca kot: düşey geometri yoksa güzergah bu kotta çizilir
            List<float> ornek = new List<float>();
            // The step is Sayi/50000 with a floor of 1, so 1,000,000 points give a step of 20 and
            // 50,000 samples, while 120,000 points give a step of 2 and 60,000 samples; the sample
            // count stays below about 100,000.
            for (int i = 0; i < lb.Sayi; i += Math.Max(1, lb.Sayi / 50000)) ornek.Add(lb.Z[i]);
            ornek.Sort();
            // After sorting, the middle element is the median height of the sample.
            float omzKot = ornek[ornek.Count / 2];
            // Örnek aralığı en az 0.5 m; güzergah en çok ~20000 parçaya bölünür
            double aralik = Math.Max(0.5, g.ToplamUzunluk / 20000d);
            int n = (int)Math.Ceiling(g.ToplamUzunluk / aralik) + 1;
            List<double> xl = new List<double>(n), yl = new List<double>(n), zl = new List<double>(n);
            for (int i = 0; i < n; i++)
            {
                // The last step can overshoot the end because n is rounded up, so km is clamped to
                // BitisKm.
                double km = Math.Min(g.BitisKm, g.BaslangicKm + i * aralik);
                // A station whose position can't be found is skipped entirely, so the three lists
                // always stay the same length.
                if (!g.KonumAl(km, out double ham_x, out double ham_y, out _)) continue;
                // The same origin shift as the cloud is subtracted, so the line shares the cloud's
                // local frame.
                xl.Add(ham_x - lb.OrijinX);
                yl.Add(ham_y - lb.OrijinY);
                // Düşey geometri yoksa ortanca kot kullanılır
                zl.Add(g.Dusey != null && g.Dusey.Count > 1 ? DuseyGeometri.KotAl(g.Dusey, km) ?? omzKot : omzKot);
                // The test uses unshifted coordinates against the cloud's Min/Max bounds, so those
                // bounds are taken to be in the same frame.
                if (ham_x >= lb.MinX && ham_x <= lb.MaxX && ham_y >= lb.MinY && ham_y <= lb.MaxY)
                {
                    // The first in-bounds station sets the start and every later one moves the
                    // end, so gaps outside the cloud in between stay inside the range.
                    if (double.IsNaN(_gzBasKm)) _gzBasKm = km;
                    _gzBitKm = km;
                }
            }
            _gzX = xl.ToArray();
            _gzY = yl.ToArray();
            _gzZ = zl.ToArray();
            // Varsayılan enkesit aralığı: eksenin bulut sınırları içinde kalan kilometre aralığı, Aralık katlarına yuvarlanır
            if (!double.IsNaN(_gzBasKm))
            {
                // The start is rounded up and the end down to multiples of Aralik. With Aralik 20,
                // 1013.4 becomes 1020 and 1987 becomes 1980. The 1e-9 stops a value such as 1020
                // that divides to 51.0000000001 from being pushed a whole interval further.
                _enkesitAyarlari.BaslangicKm = Math.Ceiling(_gzBasKm / _enkesitAyarlari.Aralik - 1e-9) * _enkesitAyarlari.Aralik;
                _enkesitAyarlari.BitisKm = Math.Floor(_gzBitKm / _enkesitAyarlari.Aralik + 1e-9) * _enkesitAyarlari.Aralik;
                // If the in-cloud stretch holds no whole multiple, the rounded end falls before
                // the start and the unrounded range is used instead. For example, 1013 to 1018
                // with Aralik 20 rounds to 1020 and 1000.
                if (_enkesitAyarlari.BitisKm < _enkesitAyarlari.BaslangicKm) { _enkesitAyarlari.BaslangicKm = _gzBasKm; _enkesitAyarlari.BitisKm = _gzBitKm; }
            }
            else
            {
                // When no station lies over the cloud, the whole alignment is offered as the
                // default range.
                _enkesitAyarlari.BaslangicKm = g.BaslangicKm;
                _enkesitAyarlari.BitisKm = g.BitisKm;
            }
        }

        /// <summary>Güzergahı macenta bir çoklu çizgi olarak çizer.</summary>
        private void GuzergahiCiz(Graphics grafik)
        {
            // Nothing can be drawn with fewer than two points, and this also covers an alignment
            // that was never prepared.
            if (_gzX == null || _gzX.Length < 2) return;
            Eksenler(out double ex, out double ey, out double nx, out double ny, out double tz, out _, out _, out _);
            // These offsets place the projected pivot at the canvas centre plus the pan offset.
            // Every point below is then mapped as its projection times _olcek plus cx and cy.
            double cx = _alan.Width / 2.0 + _kayX - (ex * _pivotX + ey * _pivotY) * _olcek;
            // Screen y grows downward, so the vertical projection is subtracted from cy below.
            double cy = _alan.Height / 2.0 + _kayY + (nx * _pivotX + ny * _pivotY + tz * _pivotZ) * _olcek;
            grafik.SmoothingMode = SmoothingMode.AntiAlias;
            using (Pen kalem = new Pen(Color.Magenta, 2.0f))
            {
                // Ekranın çok dışına düşen noktalarda çizgi parçalara bölünür
                List<PointF> parca = new List<PointF>();
                void Bosalt()
                {
                    // A run needs two points for DrawLines, so a lone point left between
                    // off-screen points is dropped.
                    if (parca.Count >= 2) grafik.DrawLines(kalem, parca.ToArray());
                    parca.Clear();
                }
                for (int i = 0; i < _gzX.Length; i++)
                {
                    double dx = ex * _gzX[i] + ey * _gzY[i];
                    double dz = nx * _gzX[i] + ny * _gzY[i] + tz * _gzZ[i];
                    double ekx = dx * _olcek + cx;
                    double eky = cy - dz * _olcek;
                    // A point more than 20,000 pixels from the origin ends the current run and is
                    // left out. The polyline is therefore drawn as separate pieces, and DrawLines
                    // only receives coordinates within that range.
                    if (Math.Abs(ekx) > 20000 || Math.Abs(eky) > 20000) { Bosalt(); continue; }
                    parca.Add(new PointF((float)ekx, (float)eky));
                }
                // This flushes the final run that was still being collected when the loop ended.
                Bosalt();
            }
        }

        // ------------------------------------------------------------------
        //  Enkesit alma: güzergah boyunca enkesitler KSE dosyasına yazılır
        // ------------------------------------------------------------------
        private void EnkesitAl()
        {
            if (_bulut == null || _guzergah == null) return;
            // The dialog receives _enkesitAyarlari, whose km range was seeded when the alignment
            // was prepared, together with the alignment's full km range.
            using (LasEnkesitForm f = new LasEnkesitForm(_enkesitAyarlari, _guzergah.BaslangicKm, _guzergah.BitisKm))
                if (f.ShowDialog(this) != DialogResult.OK) return;
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Title = "Enkesitleri Kaydet";
                sfd.Filter = "NetCAD enkesit (*.kse)|*.kse";
                sfd.FileName = Path.GetFileNameWithoutExtension(_bulut.DosyaYolu) + ".kse";
                if (sfd.ShowDialog(this) != DialogResult.OK) return;
                // Olustur runs on the UI thread, so a wait cursor and the progress bar show that
                // the form is busy.
                Cursor = Cursors.WaitCursor;
                _ilerleme.Value = 0;
                _ilerleme.Visible = true;
                KseDosyasi kse;
                int atlanan;
                try
                {
                    // The last reported percentage is kept so that repeated callbacks within the
                    // same whole percent cost nothing.
                    int sonYuzde = -1;
                    kse = LasEnkesit.Olustur(_bulut, _guzergah, _enkesitAyarlari, _sinifGorunur,
                        delegate (double oran)
                        {
                            // Yüzde değişince bir kez ilerlet ve durum çubuğunu yenile
                            int yuzde = (int)(oran * 100.0);
                            if (yuzde == sonYuzde) return;
                            sonYuzde = yuzde;
                            _ilerleme.Value = Math.Max(0, Math.Min(100, yuzde));
                            // The message loop isn't running during the computation, so the
                            // progress bar's parent strip is repainted directly to show the new
                            // value.
                            if (_ilerleme.GetCurrentParent() is Control ust) ust.Refresh();
                        },
                        out atlanan);
                    // This return is still inside the try, so the finally block hides the progress
                    // bar and restores the cursor.
                    if (kse.Kesitler.Count == 0)
                    {
                        MessageBox.Show("Verilen kilometre aralığında, eksenin çevresinde nokta bulunamadı; kesit oluşturulmadı.", "Enkesit Al", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    // The text is written with the system default encoding rather than UTF-8.
                    File.WriteAllText(sfd.FileName, kse.Yaz(), System.Text.Encoding.Default);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Enkesitler kaydedilemedi: " + ex.Message, "Enkesit Al", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                finally
                {
                    _ilerleme.Visible = false;
                    Cursor = Cursors.Default;
                }
                // This is reached only on success, because both the empty-result path and the
                // error path return. atlanan counts the stations where no section was produced.
                MessageBox.Show(kse.Kesitler.Count.ToString("N0") + " enkesit kaydedildi" + (atlanan > 0 ? " (" + atlanan.ToString("N0") + " kilometrede nokta bulunamadığı için kesit oluşmadı)" : "") + ":\n" + sfd.FileName,
                    "Enkesit Al", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        // ------------------------------------------------------------------
        //  Dışa aktar: tikli sınıflardaki noktalar NCN dosyasına yazılır.
        //  Noktalar yerel çerçevede tutulur; yazarken orijin geri eklenir.
        // ------------------------------------------------------------------
        private void DisaAktar()
        {
            LasBulutu lb = _bulut;
            if (lb == null) return;
            double aralik;
            // A small modal dialog is built in code to ask for the grid spacing before anything is
            // collected.
            using (OlcekliForm f = new OlcekliForm { Text = "Dışa Aktar (NCN)", FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, ClientSize = new Size(400, 150) })
            {
                f.Controls.Add(new Label { Text = "Tikli sınıflardaki noktalar NCN dosyasına yazılır. Nokta sayısını azaltmak için noktalar bir ızgaraya oturtulur ve her ızgara hücresinden en düşük kotlu nokta alınır. 0 yazarsanız bütün noktalar yazılır.", Location = new Point(12, KoseYakinligi), Size = new Size(376, 62) });
                f.Controls.Add(new Label { Text = "Izgara aralığı (m):", Location = new Point(12, 82), AutoSize = true });
                TextBox kutu = new TextBox { Text = "1", Location = new Point(130, 79), Size = new Size(90, 20) };
                Button tamam = new Button { Text = "Tamam", Location = new Point(232, 112), Size = new Size(75, 26), DialogResult = DialogResult.OK };
                Button iptal = new Button { Text = "İptal", Location = new Point(313, 112), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
                f.Controls.AddRange(new Control[] { kutu, tamam, iptal });
                f.AcceptButton = tamam;
                f.CancelButton = iptal;
                if (f.ShowDialog(this) != DialogResult.OK) return;
                // Negative or unparseable input is rejected. Zero is allowed and means no
                // thinning.
                if (!NcnDosyasi.SayiOku(kutu.Text, out aralik) || aralik < 0)
                {
                    MessageBox.Show("Izgara aralığı sıfır ya da daha büyük bir sayı olmalıdır.", "Dışa Aktar", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            // Görünür noktalar (nokta indeksleri, sıralı)
            List<int> noktalar = new List<int>();
            if (aralik > 0)
            {
                // Her ızgara hücresinden yalnız en düşük kotlu nokta
                Dictionary<long, int> hucreler = new Dictionary<long, int>();
                for (int i = 0; i < lb.Sayi; i++)
                    if (_sinifGorunur[lb.Sinif[i]])
                    {
                        // Points in the same spacing-sized cell get the same key. The key is built
                        // from floor(X/aralik) shifted left by NoktaBasinaBayt bits and XORed with
                        // floor(Y/aralik) as an unsigned 32-bit value. For example, with spacing
                        // 1, X = 12.3 and Y = -0.4 give cells 12 and -1.
                        long anahtar = ((long)Math.Floor(lb.X[i] / aralik) << NoktaBasinaBayt) ^ (uint)(int)Math.Floor(lb.Y[i] / aralik);
                        // A point replaces the cell's entry only if it is strictly lower, so on
                        // equal heights the earlier point is kept.
                        if (!hucreler.TryGetValue(anahtar, out int en_dusuk) || lb.Z[i] < lb.Z[en_dusuk])
                            hucreler[anahtar] = i;
                    }
                noktalar.AddRange(hucreler.Values);
                // Dictionary order isn't defined, so sorting puts the kept points back into cloud
                // order.
                noktalar.Sort();
            }
            else
            {
                for (int i = 0; i < lb.Sayi; i++)
                    if (_sinifGorunur[lb.Sinif[i]])
                        noktalar.Add(i);
            }
            if (noktalar.Count == 0)
            {
                MessageBox.Show("Yazılacak nokta yok (tikli sınıf kalmamış).", "Dışa Aktar", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            using (SaveFileDialog sfd = new SaveFileDialog { Title = "NCN Olarak Kaydet (" + noktalar.Count.ToString("N0") + " nokta)", Filter = "NCN (*.ncn)|*.ncn", FileName = Path.GetFileNameWithoutExtension(lb.DosyaYolu) + ".ncn" })
            {
                if (sfd.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    Cursor = Cursors.WaitCursor;
                    int no = 0;
                    // The Select is lazy and runs while Yaz enumerates it. Names are numbered 1,
                    // 2, 3… in sorted point order, and any error raised during building is caught
                    // below.
                    NcnDosyasi.Yaz(
                        noktalar.Select(i => new NoktaKaydi
                        {
                            Ad = (++no).ToString(CultureInfo.InvariantCulture),
                            Y = lb.OrijinX + lb.X[i],
                            X = lb.OrijinY + lb.Y[i],
                            Z = lb.Z[i],
                            Kod = lb.Sinif[i].ToString(CultureInfo.InvariantCulture),
                        }),
                        sfd.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Dosya kaydedilemedi: " + ex.Message, "Dışa Aktar", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                finally
                {
                    Cursor = Cursors.Default;
                }
                MessageBox.Show(noktalar.Count.ToString("N0") + " nokta kaydedildi:\n" + sfd.FileName, "Dışa Aktar", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        // ------------------------------------------------------------------
        //  Çizim düzenleme menüsü ve araç çubuğu
        // ------------------------------------------------------------------
        private ToolStripMenuItem DuzenMenusunuKur()
        {
            ToolStripMenuItem duzen = new ToolStripMenuItem("Düzenle");
            // This local helper adds a dropdown item that calls the given action. The shortcut
            // text is only displayed beside the item and doesn't bind any key.
            void Ekle(string baslik, string simgeAdi, Action eylem, string kisayol = null)
            {
                ToolStripItem oge = duzen.DropDownItems.Add(baslik, Simge(simgeAdi), delegate { eylem(); });
                // The cast holds because items added to a menu item's dropdown by text are created
                // as ToolStripMenuItem.
                if (!string.IsNullOrEmpty(kisayol)) ((ToolStripMenuItem)oge).ShortcutKeyDisplayString = kisayol;
            }
            Ekle("Geri Al", "Geri Al", GeriAl, "Ctrl+Z");
            Ekle("İleri Al", "İleri Al", IleriAl, "Ctrl+Y");
            duzen.DropDownItems.Add(new ToolStripSeparator());
            // Each drawing command goes through KomutuSec, so the menu, the toolbar and the
            // context menu all reset command state in the same way.
            Ekle("Seç", "Seç", delegate { KomutuSec(DuzenKomutu.Sec); }, "Esc");
            Ekle("Çoklu Doğru Çiz", "Çoklu Doğru", delegate { KomutuSec(DuzenKomutu.CokluDogru); }, "P");
            Ekle("Köşe Ekle", "Köşe Ekle", delegate { KomutuSec(DuzenKomutu.KoseEkle); });
            Ekle("Köşe Sil", "Köşe Sil", delegate { KomutuSec(DuzenKomutu.KoseSil); });
            Ekle("Böl", "Böl", delegate { KomutuSec(DuzenKomutu.Bol); });
            Ekle("Paralel At", "Paralel", delegate { KomutuSec(DuzenKomutu.Paralel); }, "O");
            Ekle("Ölç", "Ölç", delegate { KomutuSec(DuzenKomutu.Olc); }, "M");
            duzen.DropDownItems.Add(new ToolStripSeparator());
            Ekle("Seçilenleri Sil", "Sil", SeciliSil, "Del");
            Ekle("Seçilenleri Birleştir", "Birleştir", Birlestir, "J");
            Ekle("Yönünü Ters Çevir", "Ters Çevir", TersCevir);
            Ekle("Kapat / Aç", "Kapat", KapatAc);
            Ekle("Kotları Zemine Oturt", "Zemine Oturt", ZemineOturt);
            duzen.DropDownItems.Add(new ToolStripSeparator());
            Ekle("Tümünü Seç", "Tümünü Seç", TumunuSec, "Ctrl+A");
            Ekle("Seçimi Kaldır", "Seçimi Kaldır", SecimiKaldir);
            duzen.DropDownItems.Add(new ToolStripSeparator());
            Ekle("DXF Aç (Çizgileri Düzenlemek İçin)...", "Aç", DxfAc);
            Ekle("Çizimi Kaydet (DXF)...", "Kaydet", CizimiKaydet, "Ctrl+S");
            Ekle("Çizimi Temizle", "Temizle", CizimiTemizle);
            return duzen;
        }

        private ToolStrip DuzenCubugunuKur()
        {
            ToolStrip cubuk = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, ImageScalingSize = new Size(16, 16) };
            // Command buttons are registered in _komutDugmeleri so that DuzenDugmeleriniGuncelle
            // can show the active command as checked.
            void KomutDugmesi(DuzenKomutu komut, string ipucu, string simge)
            {
                ToolStripButton dugme = new ToolStripButton { Image = Simge(simge), DisplayStyle = ToolStripItemDisplayStyle.Image, ToolTipText = ipucu };
                dugme.Click += delegate { KomutuSec(komut); };
                _komutDugmeleri[komut] = dugme;
                cubuk.Items.Add(dugme);
            }
            // Plain action buttons are returned so that callers such as undo and redo can keep
            // them and toggle Enabled later.
            ToolStripButton Dugme(string ipucu, string simge, Action eylem)
            {
                ToolStripButton dugme = new ToolStripButton { Image = Simge(simge), DisplayStyle = ToolStripItemDisplayStyle.Image, ToolTipText = ipucu };
                dugme.Click += delegate { eylem(); };
                cubuk.Items.Add(dugme);
                return dugme;
            }
            KomutDugmesi(DuzenKomutu.Sec, "Seç (Esc) — tıkla, Shift/Ctrl ile ekle; seçili çizginin köşesini sürükle", "Seç");
            KomutDugmesi(DuzenKomutu.CokluDogru, "Çoklu Doğru Çiz (P) — tıklayarak nokta ekle; Enter/sağ tık bitir, Backspace son noktayı sil, Esc iptal", "Çoklu Doğru");
            cubuk.Items.Add(new ToolStripSeparator());
            KomutDugmesi(DuzenKomutu.KoseEkle, "Köşe Ekle — çizgiye tıkla (yakalanan bulut noktası köşe olur)", "Köşe Ekle");
            KomutDugmesi(DuzenKomutu.KoseSil, "Köşe Sil — köşeye tıkla", "Köşe Sil");
            KomutDugmesi(DuzenKomutu.Bol, "Böl — çizgiyi tıklanan yerden ikiye ayır", "Böl");
            KomutDugmesi(DuzenKomutu.Paralel, "Paralel At (O) — çizgiyi seç, tarafı tıkla; mesafe yandaki kutudan (boşsa tıklanan noktadan geçer)", "Paralel");
            // Paralel mesafesi: boşken paraleller tıklanan noktadan geçer; girilince o kadar ötede atılır
            _paralelMesafeKutusu = new ToolStripTextBox { Text = "1.00", AutoSize = false, Width = 48, TextBoxTextAlign = HorizontalAlignment.Right, ToolTipText = "Paralel mesafesi (m). Boş bırakılırsa paralel tıklanan noktadan geçer." };
            // Enter applies the typed distance, and SuppressKeyPress keeps the key from reaching
            // the text box.
            _paralelMesafeKutusu.KeyDown += delegate (object s, KeyEventArgs a) { if (a.KeyCode == Keys.Enter) { ParalelMesafeUygula(); a.SuppressKeyPress = true; } };
            cubuk.Items.Add(_paralelMesafeKutusu);
            Dugme("Seçilenleri Birleştir (J) — uçları en yakın olanlar sırayla eklenir", "Birleştir", Birlestir);
            Dugme("Yönünü Ters Çevir", "Ters Çevir", TersCevir);
            Dugme("Kapat / Aç", "Kapat", KapatAc);
            Dugme("Kotları Zemine Oturt — seçili çizgilerin köşe kotları bulutun zemin modelinden", "Zemine Oturt", ZemineOturt);
            Dugme("Seçilenleri Sil (Del)", "Sil", SeciliSil);
            cubuk.Items.Add(new ToolStripSeparator());
            ToolStripButton kose = new ToolStripButton("Köşelere Yakala", Simge("Köşe Yakala"), null) { DisplayStyle = ToolStripItemDisplayStyle.Image, CheckOnClick = true, Checked = _koseYakala, ToolTipText = "Köşelere (uç ve ara noktalar) yakala" };
            // Both snap toggles write straight into the fields the canvas reads, with their
            // initial check state taken from those fields.
            kose.CheckedChanged += delegate { _koseYakala = kose.Checked; };
            ToolStripButton bulut = new ToolStripButton("Bulut Noktalarına Yakala", Simge("Bulut Yakala"), null) { DisplayStyle = ToolStripItemDisplayStyle.Image, CheckOnClick = true, Checked = _bulutYakala, ToolTipText = "Bulut noktalarına yakala (kapalıyken nokta bakılan kotta yatay düzleme düşer)" };
            bulut.CheckedChanged += delegate { _bulutYakala = bulut.Checked; };
            cubuk.Items.Add(kose);
            cubuk.Items.Add(bulut);
            KomutDugmesi(DuzenKomutu.Olc, "Ölç (M) — iki nokta arası yatay/eğik mesafe, kot farkı, eğim", "Ölç");
            cubuk.Items.Add(new ToolStripSeparator());
            _geriAlDugmesi = Dugme("Geri Al (Ctrl+Z)", "Geri Al", GeriAl);
            _ileriAlDugmesi = Dugme("İleri Al (Ctrl+Y)", "İleri Al", IleriAl);
            cubuk.Items.Add(new ToolStripSeparator());
            Dugme("DXF Aç (çizgileri düzenlemek için)", "Aç", DxfAc);
            Dugme("Çizimi Kaydet (DXF) (Ctrl+S)", "Kaydet", CizimiKaydet);
            // This sets the initial checked command and the undo/redo enabled state now that the
            // buttons exist.
            DuzenDugmeleriniGuncelle();
            return cubuk;
        }

        private void DuzenDugmeleriniGuncelle()
        {
            foreach (var kv in _komutDugmeleri)
                kv.Value.Checked = kv.Key == _komut;
            // The undo and redo buttons exist only after the toolbar is built, so calls made
            // earlier skip this part.
            if (_geriAlDugmesi != null)
            {
                _geriAlDugmesi.Enabled = _geriAlYigini.Count > 0;
                _ileriAlDugmesi.Enabled = _ileriAlYigini.Count > 0;
            }
        }

        private void KomutuSec(DuzenKomutu komut)
        {
            _komut = komut;
            // Switching commands discards any half-drawn polyline, a pending first measure point
            // and the cursor preview.
            _yeniCizgi.Clear();
            _olcIlk = null;
            _imlecNoktasi = null;
            // Paralel komutu yalnız tek çizgi seçiliyken kaynak olur
            _paralelKaynak = komut == DuzenKomutu.Paralel && _secili.Count == 1 ? System.Linq.Enumerable.First(_secili) : null;
            _paralelOnizleme = null;
            _alan.Cursor = komut == DuzenKomutu.Sec ? Cursors.Default : Cursors.Cross;
            DuzenDugmeleriniGuncelle();
            _konumLabel.Text = KomutIpucu();
            _alan.Invalidate();
            // Focus moves to the canvas so that following key presses go to it.
            _alan.Focus();
        }

        private string KomutIpucu()
        {
            switch (_komut)
            {
                case DuzenKomutu.CokluDogru: return "Çoklu doğru (" + _aktifTabaka + "): noktaları tıklayın. Enter/sağ tık: bitir   Backspace: son noktayı sil   Esc: iptal";
                case DuzenKomutu.KoseEkle: return "Köşe ekle: çizginin üstüne tıklayın (yakalanan bulut noktası köşe olur). Esc: seçime dön";
                case DuzenKomutu.KoseSil: return "Köşe sil: silinecek köşeye tıklayın. Esc: seçime dön";
                case DuzenKomutu.Bol: return "Böl: çizgiyi ayıracağınız yere tıklayın. Esc: seçime dön";
                case DuzenKomutu.Paralel:
                    if (_paralelKaynak != null) return "Paralel at: tarafı tıklayın. Sağ tık/Esc: başka çizgi seç";
                    // With no source line yet, the hint shows the distance from the toolbar box,
                    // or says the parallel passes through the clicked point when ParalelMesafesi
                    // reports no distance.
                    return "Paralel at (" + (ParalelMesafesi(out double m) ? m.ToString("0.00") + " m" : "noktadan geçer") + "): paraleli atılacak çizgiye tıklayın. Esc: seçime dön";
                case DuzenKomutu.Olc: return _olcIlk == null ? "Ölç: ilk noktayı tıklayın." : "Ölç: ikinci noktayı tıklayın.";
                default: return "Seç: çizgiye ya da bulut noktasına tıklayın (Shift/Ctrl: ekle/çıkar). Seçili çizginin köşesini sürükleyerek taşıyın. Sağ tık: işlemler, özellikler";
            }
        }

        // ------------------------------------------------------------------
        //  Tabaka paneli (sağ taraf)
        // ------------------------------------------------------------------
        private Control DuzenPaneliniKur()
        {
            Panel panel = new Panel { Dock = DockStyle.Right, Width = 270, Padding = new Padding(6) };
            Label baslik = new Label { Text = "Tabakalar (çift tık: aktif yap)", Dock = DockStyle.Top, Height = 22, Font = new Font(Font, FontStyle.Bold) };
            ToolStrip arac = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden, ImageScalingSize = new Size(16, 16) };
            arac.Items.Add(new ToolStripButton("Tabaka Ekle", Simge("Tabaka Ekle"), delegate { YeniTabaka(); }) { DisplayStyle = ToolStripItemDisplayStyle.ImageAndText, ToolTipText = "Yeni tabaka ekle (aktif tabaka olur)" });
            arac.Items.Add(new ToolStripSeparator());
            void AracDugmesi(string ipucu, string simge, Action eylem)
            {
                ToolStripButton dugme = new ToolStripButton { Image = Simge(simge), DisplayStyle = ToolStripItemDisplayStyle.Image, ToolTipText = ipucu };
                dugme.Click += delegate { eylem(); };
                arac.Items.Add(dugme);
            }
            AracDugmesi("Aktif Yap", "Aktif Tabaka", () => AktifYap(SeciliTabakaSatiri()?.Tabaka));
            AracDugmesi("Rengini Değiştir", "Renk", TabakaRenginiDegistir);
            AracDugmesi("Yeniden Adlandır", "Adlandır", TabakayiAdlandir);
            AracDugmesi("Tabakadaki Çizgileri Seç", "Tümünü Seç", TabakadakileriSec);
            AracDugmesi("Seçili Çizgileri Bu Tabakaya Taşı", "Tabakaya Taşı", () => SeciliyiTabakayaTasi(SeciliTabakaSatiri()?.Tabaka));
            AracDugmesi("Tabakayı Sil (çizgileriyle)", "Sil", TabakayiSil);
            // Ticking a layer's visibility only needs a repaint of the canvas.
            _tabakaListesi.TikDegisti += delegate (ILejantSatiri satir) { _alan.Invalidate(); };
            _tabakaListesi.MouseDoubleClick += delegate { AktifYap(SeciliTabakaSatiri()?.Tabaka); };
            ContextMenuStrip tabakaMenusu = new ContextMenuStrip();
            tabakaMenusu.Items.Add("Tabaka Ekle...", Simge("Tabaka Ekle"), delegate { YeniTabaka(); });
            tabakaMenusu.Items.Add(new ToolStripSeparator());
            ToolStripItem[] satirOgeleri = new ToolStripItem[]
            {
                new ToolStripMenuItem("Aktif Yap", Simge("Aktif Tabaka"), delegate { AktifYap(SeciliTabakaSatiri()?.Tabaka); }),
                new ToolStripMenuItem("Rengini Değiştir...", Simge("Renk"), delegate { TabakaRenginiDegistir(); }),
                new ToolStripMenuItem("Yeniden Adlandır...", Simge("Adlandır"), delegate { TabakayiAdlandir(); }),
                new ToolStripMenuItem("Tabakadaki Çizgileri Seç", Simge("Tümünü Seç"), delegate { TabakadakileriSec(); }),
                new ToolStripMenuItem("Seçili Çizgileri Bu Tabakaya Taşı", Simge("Tabakaya Taşı"), delegate { SeciliyiTabakayaTasi(SeciliTabakaSatiri()?.Tabaka); }),
                new ToolStripMenuItem("Tabakayı Sil", Simge("Sil"), delegate { TabakayiSil(); }),
            };
            tabakaMenusu.Items.AddRange(satirOgeleri);
            _tabakaListesi.MouseUp += delegate (object s, MouseEventArgs a)
            {
                if (a.Button != MouseButtons.Right) return;
                int satir = _tabakaListesi.IndexFromPoint(a.Location);
                // Right-clicking a row inside an existing multi-selection keeps that selection,
                // while a row outside it becomes the only selected row.
                if (satir >= 0 && !_tabakaListesi.SelectedIndices.Contains(satir))
                    _tabakaListesi.SelectedIndex = satir;
                foreach (ToolStripItem oge in satirOgeleri)
                    oge.Enabled = satir >= 0;
                tabakaMenusu.Show(_tabakaListesi, a.Location);
            };
            Label seciliBaslik = new Label { Text = "Seçim", Dock = DockStyle.Top, Height = 22, Font = new Font(Font, FontStyle.Bold) };
            Label tabakaBaslik = new Label { Text = "Tabaka:", Dock = DockStyle.Top, Height = 18 };
            Panel alt = new Panel { Dock = DockStyle.Bottom, Height = 150 };
            // These are added in reverse of their top-to-bottom order, because WinForms lays out
            // the last-added docked control first, so seciliBaslik ends up at the top.
            alt.Controls.Add(_seciliKapali);
            alt.Controls.Add(_seciliTabaka);
            alt.Controls.Add(tabakaBaslik);
            alt.Controls.Add(_seciliBilgi);
            alt.Controls.Add(seciliBaslik);
            // Changing the layer or the closed flag in the selection panel applies the change to
            // the selected lines.
            _seciliTabaka.SelectedIndexChanged += delegate { SeciliCizgiyiDegistir(); };
            _seciliKapali.CheckedChanged += delegate { SeciliCizgiyiDegistir(); };
            // The same reverse order applies here: the bottom panel, title and toolbar are laid
            // out before the list added first.
            panel.Controls.Add(_tabakaListesi);
            panel.Controls.Add(arac);
            panel.Controls.Add(baslik);
            panel.Controls.Add(alt);

            _seciliMenusu = new ContextMenuStrip();
            void SeciliOgesi(string metin, string simge, Action eylem)
            {
                ToolStripItem oge = _seciliMenusu.Items.Add(metin, simge == null ? null : Simge(simge), delegate { eylem(); });
                // The selection context-menu items are also collected in _seciliMenuOgeleri,
                // separately from the separator, so other code can reach them together.
                _seciliMenuOgeleri.Add(oge);
            }
            SeciliOgesi("Sil", "Sil", SeciliSil);
            SeciliOgesi("Birleştir", "Birleştir", Birlestir);
            SeciliOgesi("Yönünü Ters Çevir", "Ters Çevir", TersCevir);
            SeciliOgesi("Kapat / Aç", "Kapat", KapatAc);
            SeciliOgesi("Paralel At", "Paralel", delegate { KomutuSec(DuzenKomutu.Paralel); });
            SeciliOgesi("Kotları Zemine Oturt", "Zemine Oturt", ZemineOturt);
            // The active layer is looked up by name at click time, so it follows later changes of
            // the active layer.
            SeciliOgesi("Aktif Tabakaya Taşı", "Tabakaya Taşı", () => SeciliyiTabakayaTasi(Tabaka(_aktifTabaka)));
            _seciliMenusu.Items.Add(new ToolStripSeparator());
            SeciliOgesi("Seçimi Kaldır", "Seçimi Kaldır", SecimiKaldir);

            // The panel is filled once here with the current layers and selection; later changes
            // refresh it through these same methods.
            TabakaListesiniDoldur();
            SeciliPaneliGuncelle();
            return panel;
        }
    }
}
