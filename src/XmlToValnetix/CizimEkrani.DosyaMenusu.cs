/*
 * Menu handlers on the drawing form. They save a chosen surface's points, build cross sections
 * along an alignment into a .kse file, read DWG or DXF drawings, and export or import Google
 * Earth, LandXML and JSON data through cizimPaneli1. Each import reads its file under a wait
 * cursor and turns any exception into an error message box. New objects are appended to
 * cizimPaneli1.Nesneler, followed by TumObjeleriGoster or DegisiklikKaydet and then Invalidate.
 * The fields _aktifSistem and _aktifDilim are shared state: the KML/KMZ export reads them, and the
 * KML/KMZ import overwrites them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Text.Json;
using Common;
using XmlToValnetix.Cizim;
using XmlToValnetix.Projeksiyon;

namespace XmlToValnetix
{
    public partial class CizimEkrani : Form
    {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on the explicit-dispose path. base.Dispose
            // runs in both cases, so the form's own resources are still released.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void yuzeyNoktalariniKaydetMenuItem_Click(object sender, EventArgs e)
        {
            // A null surface ends the handler before any dialog opens. When kaynakDosya is known,
            // it supplies the suggested folder and name; otherwise the surface name is suggested
            // and the dialog picks its own folder.
            Yuzey yuzey = KaydedilecekYuzeyiGetir(out string kaynakDosya);
            if (yuzey == null) {
                return;
            }

            using SaveFileDialog dialog = new SaveFileDialog
            {
                Title = "Yüzey Noktalarını Kaydet - " + yuzey.Ad,
                Filter = "NCN (*.ncn)|*.ncn|Excel (*.xlsx)|*.xlsx",
                FileName = kaynakDosya != null ? Path.GetFileNameWithoutExtension(kaynakDosya) : yuzey.Ad,
                InitialDirectory = kaynakDosya != null ? Path.GetDirectoryName(kaynakDosya) : null
            };

            if (dialog.ShowDialog() != DialogResult.OK) {
                return;
            }

            try {
                // The writer is chosen only by the extension of the chosen name, ignoring case.
                // Every name that does not end in .xlsx, including one typed with some other
                // extension, is written as NCN.
                if (Path.GetExtension(dialog.FileName).Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
                {
                    YuzeyNoktalari.ExcelKaydet(yuzey, dialog.FileName);
                }
                else
                {
                    YuzeyNoktalari.NcnKaydet(yuzey, dialog.FileName);
                }
            }
            catch (Exception ex) {
                // Returning here keeps the success message from appearing after a failed write.
                MessageBox.Show("Dosya kaydedilemedi: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The reported count is the surface's Noktalar.Count, not a count returned by the
            // writer.
            MessageBox.Show(yuzey.Noktalar.Count + " nokta kaydedildi:\n" + dialog.FileName, "Yüzey", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>Çizimdeki yüzeyler arasından seçim penceresi.</summary>
        private Yuzey YuzeySec(List<Yuzey> yuzeyler)
        {
            using OlcekliForm dlg = new OlcekliForm
            {
                Text = "Yüzey Seçin",
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowInTaskbar = false,
                ClientSize = new System.Drawing.Size(360, 280)
            };

            ListBox liste = new ListBox { Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(336, 216) };
            liste.Items.AddRange(yuzeyler.ToArray());
            // Preselecting the first entry means Tamam returns a surface even if the user never
            // clicks. Each entry is shown through the Yuzey object's ToString.
            liste.SelectedIndex = 0;

            Button btnTamam = new Button { Text = "Tamam", Location = new System.Drawing.Point(192, 242), Size = new System.Drawing.Size(75, 26), DialogResult = DialogResult.OK };
            Button btnIptal = new Button { Text = "İptal", Location = new System.Drawing.Point(273, 242), Size = new System.Drawing.Size(75, 26), DialogResult = DialogResult.Cancel };

            // Setting DialogResult on a modal form closes it, so a double-click acts like pressing
            // Tamam.
            liste.DoubleClick += (s, a) => dlg.DialogResult = DialogResult.OK;
            dlg.Controls.AddRange(new Control[] { liste, btnTamam, btnIptal });
            dlg.AcceptButton = btnTamam;
            dlg.CancelButton = btnIptal;

            // The selected Yuzey instance from the caller's list is returned as is; cancelling
            // returns null.
            return dlg.ShowDialog(this) == DialogResult.OK ? liste.SelectedItem as Yuzey : null;
        }
        private void EnkesitOlustur()
        {
            // Only alignments with at least one part are counted. Empty ones neither satisfy the
            // check below nor become the default choice.
            var guzergahlar = cizimPaneli1.Nesneler.OfType<GuzergahNesnesi>().Where(g => g.Parcalar.Count > 0).ToList();
            if (guzergahlar.Count == 0)
            {
                MessageBox.Show("Çizimde güzergah yok. Önce Yol menüsünden bir güzergah çizin ya da yükleyin.",
                    "Enkesit Oluştur", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            EnkesitAyarlari ayarlar;
            bool cizimeEkle, editordeAc;
            // The form is preselected with the currently selected alignment. Failing that, it uses
            // the only alignment when exactly one exists; otherwise it gets null.
            using (EnkesitOlusturForm f = new EnkesitOlusturForm(cizimPaneli1.Nesneler, cizimPaneli1.Tabakalar,
                       SeciliGuzergah() ?? (guzergahlar.Count == 1 ? guzergahlar[0] : null)))
            {
                if (f.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // The settings and both checkbox results are copied out before the using block
                // disposes the form.
                ayarlar = f.Ayarlar;
                cizimeEkle = f.CizimeEkle;
                editordeAc = f.EditordeAc;
            }

            using SaveFileDialog dialog = new SaveFileDialog
            {
                Title = "Enkesitleri Kaydet",
                Filter = "NetCAD enkesit (*.kse)|*.kse",
                FileName = (string.IsNullOrWhiteSpace(ayarlar.Guzergah.Ad)
                               ? "enkesit" : string.Join("_", ayarlar.Guzergah.Ad.Split(Path.GetInvalidFileNameChars()))) + ".kse"
            };
            // The suggested name is the alignment name with invalid file-name characters replaced
            // by underscores via Split and Join, for example "Yol:1" becomes "Yol_1.kse". An empty
            // or whitespace name gives "enkesit.kse".
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            KseDosyasi kse;
            int atlanan;
            List<EnkesitYeri> yerler;
            // The finally block restores the cursor on every exit, including the early return when
            // no section is produced.
            Cursor = Cursors.WaitCursor;
            try
            {
                // Olustur returns the file model, plus through out parameters the number of
                // skipped kilometres and the list of section locations. Those locations are drawn
                // later only when cizimeEkle is set.
                kse = EnkesitHesaplayici.Olustur(ayarlar, cizimPaneli1.Nesneler, null,
                    out atlanan, out yerler);

                // With zero sections nothing is written and the drawing is left untouched; the
                // user only gets a warning.
                if (kse.Kesitler.Count == 0)
                {
                    MessageBox.Show(
                        "Hiçbir kilometrede kesit oluşmadı: kesit çizgileri seçilen kaynakta (yüzey, tabaka objeleri ya da noktalar) yeterli kot bulamadı.\n\n" +
                        "Kaynağın güzergahla aynı yerde olduğunu ve objelerin kotlu (Z) olduğunu kontrol edin.",
                        "Enkesit Oluştur", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // The file is written only after at least one section exists, using
                // Encoding.Default.
                File.WriteAllText(dialog.FileName, kse.Yaz(), Encoding.Default);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Enkesitler oluşturulamadı: " + ex.Message, "Enkesit Oluştur", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                Cursor = Cursors.Default;
            }

            // Each section location becomes a green line on the "ENKESİT" layer from its left end
            // to its right end, plus a kilometre label at the right end. The layer is found by
            // name or created.
            if (cizimeEkle)
            {
                Tabaka tabaka = cizimPaneli1.TabakaBulVeyaEkle("ENKESİT", Color.Green, true, false);
                // Text height scales with the project scale. At ProjeOlcegi 1000 it is 2 * 1000 /
                // 1000 = 2 drawing units, and at 500 it is 1.
                double metinYukseklik = 2d * CizimAyarlari.ProjeOlcegi / 1000d;

                foreach (EnkesitYeri yer in yerler)
                {
                    cizimPaneli1.Nesneler.Add(new CizgiNesnesi
                    {
                        BaslangicX = yer.SolX, BaslangicY = yer.SolY,
                        BitisX = yer.SagX, BitisY = yer.SagY,
                        Tabaka = tabaka
                    });
                    // Rotation converts (Aci - π/2) from radians to degrees. An Aci of π/2 gives
                    // 0°, and an Aci of π gives 90°.
                    cizimPaneli1.Nesneler.Add(new YaziNesnesi
                    {
                        Metin = GuzergahNesnesi.KmMetni(yer.Km, 3),
                        KonumX = yer.SagX, KonumY = yer.SagY,
                        Yukseklik = metinYukseklik,
                        Donus = (yer.Aci - Math.PI / 2) * 180 / Math.PI,
                        Tabaka = tabaka
                    });
                }

                // DegisiklikKaydet runs once after the loop, so every added line and label is
                // recorded together.
                cizimPaneli1.DegisiklikKaydet();
                cizimPaneli1.Invalidate();
            }

            // The skipped-kilometre note is added only when atlanan is above zero.
            string mesaj = kse.Kesitler.Count + " enkesit kaydedildi" +
                           (atlanan > 0 ? " (" + atlanan + " kilometrede kot bulunamadığı için kesit oluşmadı)" : "") +
                           ":\n" + dialog.FileName;
            MessageBox.Show(mesaj, "Enkesit Oluştur", MessageBoxButtons.OK, MessageBoxIcon.Information);

            // The editor opens after the message box is dismissed and loads the file just written.
            // Show is called before DosyalariAc.
            if (editordeAc)
            {
                KesitEditoruEkrani editor = new KesitEditoruEkrani();
                editor.Show();
                editor.DosyalariAc(new[] { dialog.FileName });
            }
        }
       

		private void kesitEditoruMenuItem_Click(object sender, EventArgs e)
		{
			// Each click creates a new modeless editor window; nothing keeps a reference to it.
			KesitEditoruEkrani editor = new KesitEditoruEkrani();
			editor.Show();
		}
        private void girisEkraniMenuItem_Click(object sender, EventArgs e)
        {
            XmlToValnetixUI girisEkrani = new XmlToValnetixUI();
            girisEkrani.Show();
        }

        private void gorunumHassasiyetiMenuItem_Click(object sender, EventArgs e)
        {
            using GorunumAyarlariForm form = new GorunumAyarlariForm(GorunumAyarlari.OndalikBasamakSayisi);
            // Cancelling leaves GorunumAyarlari.OndalikBasamakSayisi unchanged.
            if (form.ShowDialog(this) != DialogResult.OK) {
                return;
            }

            // The precision setting is static and is not passed to ozellikGrid, so the grid has to
            // be refreshed explicitly below.
            GorunumAyarlari.OndalikBasamakSayisi = form.OndalikBasamakSayisi;

            // Seçili objeyi yeniden seçerek özellik ızgarasındaki tüm ölçü metinlerinin yeniden hesaplanmasını sağlıyoruz.
            object mevcutObje = ozellikGrid.SelectedObject;
            ozellikGrid.SelectedObject = null;
            ozellikGrid.SelectedObject = mevcutObje;
        }
        private void dosyaAcMenuItem_Click(object sender, EventArgs e)
        {
            DosyaAc(true);
        }

        private netDxf.DxfDocument CizimDosyasiOku(string dosya)
        {
            // Only a .dwg extension (any case) selects the DWG path; every other file is handed to
            // DxfIceAktarici.
            bool dwg = string.Equals(Path.GetExtension(dosya), ".dwg", StringComparison.OrdinalIgnoreCase);
            string tip = dwg ? "DWG" : "DXF";

            netDxf.DxfDocument belge;
            // The previous cursor is saved so that it can be restored whether the read succeeds or
            // fails.
            Cursor eski = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                belge = dwg ? DwgOkuBekleyerek(dosya) : DxfIceAktarici.Yukle(dosya);
            }
            catch (Exception ex)
            {
                // The cursor is restored before the message box so the box is not shown under a
                // wait cursor. The finally block sets it again, which does no harm.
                Cursor.Current = eski;
                MessageBox.Show(tip + " dosyası okunamadı: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
            finally
            {
                Cursor.Current = eski;
            }

            // A null result without an exception gets a generic message. Either way, callers only
            // need to test for null, because the user has already been told.
            if (belge == null)
            {
                MessageBox.Show(tip + " dosyası okunamadı.", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return belge;
        }

        /// DWG dosyası okunurken modal bir bekleme penceresi gösterilir; okuma bitince
        /// pencere kapanır, okuma sırasında oluşan hata çağırana yeniden fırlatılır.
        private netDxf.DxfDocument DwgOkuBekleyerek(string dosya)
        {
            // These locals are captured by the Shown handler and read after the modal dialog
            // closes.
            netDxf.DxfDocument sonuc = null;
            System.Runtime.ExceptionServices.ExceptionDispatchInfo hata = null;

            using (OlcekliForm bekleme = new OlcekliForm())
            {
                bekleme.Text = "DWG Açılıyor";
                bekleme.FormBorderStyle = FormBorderStyle.FixedDialog;
                // Without a control box the user cannot close the window; only the handler below
                // closes it.
                bekleme.ControlBox = false;
                bekleme.ShowInTaskbar = false;
                bekleme.StartPosition = FormStartPosition.CenterParent;
                bekleme.ClientSize = new System.Drawing.Size(380, 76);

                bekleme.Controls.Add(new Label()
                {
                    Text = Path.GetFileName(dosya) + " okunuyor, lütfen bekleyin...",
                    Location = new System.Drawing.Point(12, 12),
                    AutoSize = true
                });
                bekleme.Controls.Add(new ProgressBar()
                {
                    Style = ProgressBarStyle.Marquee,
                    Location = new System.Drawing.Point(12, 40),
                    Size = new System.Drawing.Size(356, 20)
                });

                // Shown fires once the modal dialog is visible. Task.Run reads the DWG off the UI
                // thread while the modal loop keeps pumping messages, so the marquee keeps moving.
                // The await resumes on the UI thread, so Close runs there.
                bekleme.Shown += async (s, a) =>
                {
                    // ExceptionDispatchInfo keeps the original stack trace for the rethrow after
                    // the dialog has closed.
                    try { sonuc = await System.Threading.Tasks.Task.Run(() => DwgOkuyucu.Oku(dosya)); }
                    catch (Exception ex) { hata = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex); }
                    // Close follows the try/catch, so the dialog closes after both success and
                    // failure.
                    bekleme.Close();
                };
                // ShowDialog blocks until the handler closes the window.
                bekleme.ShowDialog(this);
            }

            // Hata, çağıranın Cursor.Current/MessageBox üzerinden işlemesi için burada yeniden fırlatılır.
            hata?.Throw();
            return sonuc;
        }

        private void dosyaKaydetMenuItem_Click(object sender, EventArgs e)
        {
            AktifBelgeyiKaydet(false);
        }
        private void googleEarthAktarMenuItem_Click(object sender, EventArgs e)
        {
            // Export needs a defined coordinate system, because objects are converted from
            // _aktifSistem and _aktifDilim.
            if (_aktifSistem == XmlToValnetix.Projeksiyon.ProjeksiyonSistemi.Tanimsiz)
            {
                MessageBox.Show("Google Earth'e aktarmak için önce koordinat sistemini tanımlamanız gerekir (durum çubuğundaki 'Tanımsız' yazısına tıklayın).",
                    "Koordinat Sistemi Tanımsız", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // A null result means no object could be converted, and nothing is saved.
            string kml = XmlToValnetix.Cizim.GoogleEarthAktarici.KmlOlustur(cizimPaneli1.Nesneler, _aktifSistem, _aktifDilim);
            if (kml == null)
            {
                MessageBox.Show("Aktarılacak (koordinat sistemine göre dönüştürülebilir) obje bulunamadı.",
                    "Google Earth'e Aktar", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            using SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = "Google Earth Olarak Kaydet";
            dialog.Filter = "KMZ (*.kmz)|*.kmz|KML (*.kml)|*.kml";
            dialog.FileName = "cizim.kmz";
            if (dialog.ShowDialog() != DialogResult.OK) {
                return;
            }

            try {
                // A .kmz is a zip archive holding a single doc.kml entry; any other extension gets
                // plain KML text. Both forms use UTF-8 without a byte order mark.
                if (Path.GetExtension(dialog.FileName).Equals(".kmz", StringComparison.OrdinalIgnoreCase))
                {
                    // FileMode.Create overwrites an existing file. The using declarations dispose
                    // in reverse order: the writer flushes into the entry, then the archive writes
                    // its directory, then the stream closes.
                    using var fs = new FileStream(dialog.FileName, FileMode.Create);
                    using var zip = new System.IO.Compression.ZipArchive(fs, System.IO.Compression.ZipArchiveMode.Create);
                    var entry = zip.CreateEntry("doc.kml");
                    using var sw = new StreamWriter(entry.Open(), new System.Text.UTF8Encoding(false));
                    sw.Write(kml);
                }
                else
                {
                    File.WriteAllText(dialog.FileName, kml, new System.Text.UTF8Encoding(false));
                }
            }
            catch (Exception ex) {
                MessageBox.Show("Dosya kaydedilemedi: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void googleEarthIceAktarMenuItem_Click(object sender, EventArgs e)
        {
            using OpenFileDialog acDialog = new OpenFileDialog();
            acDialog.Title = "Google Earth Dosyası Seçin";
            acDialog.Filter = "KML/KMZ (*.kml;*.kmz)|*.kml;*.kmz|KMZ (*.kmz)|*.kmz|KML (*.kml)|*.kml";
            if (acDialog.ShowDialog() != DialogResult.OK) {
                return;
            }

            List<CizimNesnesi> yeniNesneler;
            try
            {
                this.Cursor = Cursors.WaitCursor;
                // Coordinates are read as geographic (Cografi). The callback finds or creates each
                // layer the file names, with the given colour.
                yeniNesneler = XmlToValnetix.Cizim.GoogleEarthIceAktarici.DosyadanOku(acDialog.FileName, XmlToValnetix.Projeksiyon.ProjeksiyonSistemi.Cografi, null,
                    (ad, renk) => cizimPaneli1.TabakaBulVeyaEkle(ad, renk, true, false));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Dosya okunamadı: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }

            // An empty result changes nothing, including the active coordinate system.
            if (yeniNesneler.Count == 0)
            {
                MessageBox.Show("Dosyada aktarılabilecek bir obje bulunamadı.", "Google Earth İçe Aktar", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            cizimPaneli1.Nesneler.AddRange(yeniNesneler);

            // Koordinat sistemi coğrafi olarak ayarlanır.
            _aktifSistem = XmlToValnetix.Projeksiyon.ProjeksiyonSistemi.Cografi;
            // The zone is cleared together with the switch to the geographic system, and the
            // status label is rebuilt from both values.
            _aktifDilim = null;
            koordinatSistemiLabel.Text = XmlToValnetix.Projeksiyon.ProjeksiyonBilgisi.TamAdGetir(_aktifSistem, _aktifDilim);

            cizimPaneli1.TumObjeleriGoster();
            cizimPaneli1.DegisiklikKaydet();
            cizimPaneli1.Invalidate();
        }

        private void landXmlIceAktarMenuItem_Click(object sender, EventArgs e)
        {
            using OpenFileDialog acDialog = new OpenFileDialog();
            acDialog.Title = "LandXML Dosyası Seçin";
            acDialog.Filter = "LandXML (*.xml)|*.xml";
            if (acDialog.ShowDialog() != DialogResult.OK) {
                return;
            }

            LandXmlIcerigi icerik;
            try
            {
                this.Cursor = Cursors.WaitCursor;
                // Every layer the file names is found or created in black.
                icerik = LandXmlIceAktarici.Oku(acDialog.FileName,
                    ad => cizimPaneli1.TabakaBulVeyaEkle(ad, Color.Black, true, false));
            }
            catch (Exception ex)
            {
                MessageBox.Show("LandXML dosyası okunamadı: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }

            // Objects are added only when there is at least one, but the report below is shown in
            // every case, even for an empty file.
            if (icerik.ObjeSayisi > 0)
            {
                // Each alignment is followed immediately by its kilometre label. Feature lines and
                // points come after the surfaces and alignments.
                YuzeyleriCizimeEkle(icerik.Yuzeyler);
                foreach (var g in icerik.Guzergahlar)
                {
                    cizimPaneli1.Nesneler.Add(g);
                    // KM etiketi her zaman eklenir.
                    cizimPaneli1.Nesneler.Add(YeniKmEtiketi(g));
                }
                cizimPaneli1.Nesneler.AddRange(icerik.FeatureLinelar);
                cizimPaneli1.Nesneler.AddRange(icerik.Noktalar);
                // This runs only after the points are already in Nesneler.
                YeniNoktalaraTanimAnahtarlari(icerik.Noktalar);
                cizimPaneli1.TumObjeleriGoster();
                cizimPaneli1.DegisiklikKaydet();
                cizimPaneli1.Invalidate();
            }

            StringBuilder rapor = new StringBuilder();
            // The alignment line also reports the total number of surface profiles across all
            // alignments.
            rapor.AppendLine(icerik.Guzergahlar.Count + " güzergah (" + icerik.Guzergahlar.Sum(g => g.Boykesitler.Count) + " yüzey boykesiti)");
            rapor.AppendLine(icerik.Yuzeyler.Count + " yüzey");
            rapor.AppendLine(icerik.FeatureLinelar.Count + " feature line");
            rapor.AppendLine(icerik.Noktalar.Count + " nokta");
            if (icerik.Aktarilmayanlar.Count > 0){
                rapor.AppendLine().AppendLine("Aktarılmayan: " + string.Join(", ", icerik.Aktarilmayanlar));
            }
            if (icerik.Hatalar.Count > 0)
            {
                rapor.AppendLine().AppendLine("Uyarılar:");
                // At most 15 warnings are listed. With 20 warnings, 15 lines appear followed by
                // "... ve 5 uyarı daha".
                foreach (string h in icerik.Hatalar.Take(15)) {
                    rapor.AppendLine("- " + h);
                }
                if (icerik.Hatalar.Count > 15) {
                    rapor.AppendLine("... ve " + (icerik.Hatalar.Count - 15) + " uyarı daha");
                }
            }
            // The warning icon is used only when at least one warning exists.
            MessageBox.Show(this, rapor.ToString(), "LandXML İçe Aktar", MessageBoxButtons.OK,
                icerik.Hatalar.Count > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
        }

        private void jsonIceAktarMenuItem_Click(object sender, EventArgs e)
        {
            using OpenFileDialog acDialog = new OpenFileDialog();
            acDialog.Title = "JSON Dosyası Seçin";
            acDialog.Filter = "JSON (*.json)|*.json";
            if (acDialog.ShowDialog() != DialogResult.OK) {
                return;
            }

            Common.Common.RootObject veri;
            try {
                // The whole file is read into memory and deserialized in one call; a parse error
                // falls into the message box below.
                veri = JsonSerializer.Deserialize<Common.Common.RootObject>(File.ReadAllText(acDialog.FileName));
            }
            catch (Exception ex) {
                MessageBox.Show("JSON dosyası okunamadı: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A null root or a missing Features list ends the import silently, without a message.
            if (veri?.Features == null) {
                return;
            }

            foreach (var feature in veri.Features)
            {
                // Only features whose geometry type is exactly "Polygon" and that have coordinates
                // are drawn; every other feature is skipped.
                if (feature.Geometry?.Type != "Polygon" || feature.Geometry.Coordinates == null) {
                    continue;
                }

                List<(double X, double Y)> koordinatlar = new List<(double X, double Y)>();
                // The coordinates of every group are appended into one list in order. Longitude
                // becomes X and latitude becomes Y, with no projection, and _aktifSistem is left
                // unchanged.
                foreach (var grup in feature.Geometry.Coordinates.Values)
                {
                    foreach (var coordinate in grup.Values)
                    {
                        koordinatlar.Add((coordinate.Longitude, coordinate.Latitude));
                    }
                }
                // With fewer than two points no segment can be formed, so the feature is skipped.
                if (koordinatlar.Count < 2) {
                    continue;
                }

                // The modulo wraps the last index to 0, which closes the outline. With three
                // points the segments are 0-1, 1-2 and 2-0.
                for (int i = 0; i < koordinatlar.Count; i++)
                {
                    var nokta1 = koordinatlar[i];
                    var nokta2 = koordinatlar[(i + 1) % koordinatlar.Count];
                    cizimPaneli1.Nesneler.Add(new CizgiNesnesi
                    {
                        BaslangicX = nokta1.X,
                        BaslangicY = nokta1.Y,
                        BitisX = nokta2.X,
                        BitisY = nokta2.Y
                    });
                }

                // The label joins AdaNo and ParselNo with a slash, for example 101 and 5 give
                // "101/5". Missing properties concatenate as empty text, so the label can be just
                // "/".
                string metin = feature.Properties?.AdaNo + "/" + feature.Properties?.ParselNo;
                // The label is placed at the plain average of the vertices, with height 1.5, and
                // is given no layer.
                cizimPaneli1.Nesneler.Add(new YaziNesnesi
                {
                    KonumX = koordinatlar.Average(p => p.X),
                    KonumY = koordinatlar.Average(p => p.Y),
                    Metin = metin,
                    Yukseklik = 1.5f
                });
            }

            // As with the other imports, the view is fitted to all objects, the change is
            // recorded, and the panel is redrawn. This happens even when no polygon was added.
            cizimPaneli1.TumObjeleriGoster();
            cizimPaneli1.DegisiklikKaydet();
            cizimPaneli1.Invalidate();
        }
    }
}
