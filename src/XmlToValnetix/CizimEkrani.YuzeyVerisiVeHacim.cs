/*
 * Manages a surface's input data and keeps volume surfaces in step with volume calculations on the
 * drawing form. DEM rasters, point files and code-based point groups are chosen through dialogs
 * and turned into YuzeyTanimOgesi items. Those items go either to TanimaEkle or into one prepared
 * definition applied by YuzeyTaniminiUygula. A tool-area node lists the surface's manual edits and
 * can delete them, after which TanimSonrasi refreshes the panel, grid and document state. For
 * volumes, HacimKomutlariniKur wires static data providers, menus and a one-shot table placement
 * callback. HacimYuzeyleriniEsitle then creates, updates or renames one difference surface per
 * calculation, matching them by reference and by a source signature.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using XmlToValnetix.Arayuz;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    public partial class CizimEkrani : Form
    {
        /// <summary>
        /// Builds the tool-area node for a surface's manual edits. Its rows, menus and delete
        /// action all read and change yuzey.Duzenlemeler directly.
        /// </summary>
        private XmlToValnetix.Arayuz.AracAlaniDugumu DuzenlemelerDugumu(YuzeyNesnesi yuzey)
        {
            // Double-click does nothing here. The "Açıklama Ver" item acts only when the selected
            // node's tag is a YuzeyDuzenlemesi. Rows are rebuilt from the list on every call. An
            // edit with Sira 0 or less shows its list position plus one, so an unnumbered third
            // edit appears as 3.
            return new XmlToValnetix.Arayuz.AracAlaniDugumu(Adetli("Düzenlemeler", yuzey.Duzenlemeler.Count), KomutSimgesi("yüzey: düzenlemeler")) { Anahtar = "tanim:duzenlemeler",
                Aciklama = "Yüzeyde elle yapılan, geri alınabilir düzenlemeler (Yüzey Düzenle komutları). Yüzey, tanımından yeniden oluşturulunca silinir.",
                CiftTik = () => { },
                Menu = () => new[] { new KomutSecenegi("Düzenleme Ekle...", DuzenlemeEklemeyiBaslat), new KomutSecenegi("Düzenleme Sil", DuzenlemeSilmeyiBaslat),
                    new KomutSecenegi("Açıklama Ver...", () => { var d = SeciliDugum()?.Etiket as YuzeyDuzenlemesi; if (d != null) TanimAciklamaSor(yuzey, yuzey.Duzenlemeler, d.Sira); }),
                    new KomutSecenegi("Sıralamayı Kontrol Et / Düzelt", () => TanimSirasiniDuzelt(yuzey, yuzey.Duzenlemeler), KomutAciklamasi("Düzenlemelere verilmiş sıra numaralarında yanlışlık varsa (Mükerrer ya da eksik sıra) numaraları 1'den başlayarak yeniden, liste sırasına göre dağıtır")) },
                Sutunlar = new List<AracAlaniSutunu> {
                    Sutun<DuzenlemeSatiri>("Sıra", 40, d => d.Sira.ToString(), true),
                    Sutun<DuzenlemeSatiri>("Düzenleme", 200, d => d.Ad),
                    Sutun<DuzenlemeSatiri>("Zaman", 110, d => d.Zaman.ToString("dd.MM.yyyy HH:mm:ss", Inv)) },
                Satirlar = () => new BindingList<DuzenlemeSatiri>(yuzey.Duzenlemeler.Select((d, i) => new DuzenlemeSatiri { Sira = d.Sira > 0 ? d.Sira : i + 1, Ad = d.Tanim, Zaman = d.Tarih, Etiket = d }).ToList()),
                SatirMenusu = se => se.Count == 0 ? Array.Empty<KomutSecenegi>() : new[] { new KomutSecenegi(se.Count == 1 ? "Düzenlemeyi Sil" : "Düzenlemeleri Sil (" + se.Count + ")", () => {
                    // Only DuzenlemeSatiri rows count. If the selection holds none, the method
                    // returns without removing anything or refreshing.
                    var sec = se.OfType<DuzenlemeSatiri>().ToList(); if (sec.Count == 0) return;
                    // Rows are matched to edits by the reference kept in Etiket, not by text or
                    // number. Two edits with the same description and order stay distinct, and
                    // only the selected ones are removed.
                    yuzey.Duzenlemeler.RemoveAll(d => sec.Any(s => ReferenceEquals(s.Etiket, d)));
                    // The surface is rebuilt from the remaining edits, so the drawing and the grid
                    // must be refreshed.
                    TanimSonrasi(yuzey);
                }, KomutAciklamasi("Seçili düzenlemeleri siler; yüzey kalan düzenlemelerin işlediği biçimde yeniden oluşturulur")) }
            };
        }

        // Yüzeyin tanımı değişince çizimi ve paneli tazele.
        private void TanimSonrasi(YuzeyNesnesi yuzey)
        {
            // The panel is told the surface changed before the change is recorded and the view
            // repainted.
            cizimPaneli1.YuzeyDegistiBildir();
            cizimPaneli1.DegisiklikKaydet();
            cizimPaneli1.Invalidate();
            ozellikGrid.Refresh();
            // The document is flagged as changed only on its first change, so the tab title is
            // refreshed once rather than after every edit.
            if (_aktifBelge != null && !_aktifBelge.Degisti) { _aktifBelge.Degisti = true; SekmeMetniniGuncelle(_aktifBelge); }
            // The tool area is rebuilt so node counts such as the edit count match the new state.
            AracAlaniniGuncelle(true);
        }

        // Üçgenleme uyarıları + kesişen/çakışan hat hatası.
        private void UyarilariGoster(YuzeyTanimSonucu sonuc, string baslik)
        {
            // Copying the warnings means the Add below never alters sonuc.Uyarilar itself.
            var metinler = new List<string>(sonuc.Uyarilar);
            // The constraint error line is added only when at least one breakline or boundary
            // segment failed to become a triangle edge.
            if (sonuc.KisitHatasi > 0) metinler.Add(sonuc.KisitHatasi + " kırıklı hat/sınır parçası üçgen kenarı yapılamadı (kesişen ya da çakışan hatları kontrol edin).");
            // With no warnings and no constraint errors, no dialog appears. Messages are separated
            // by a blank line.
            if (metinler.Count > 0) MessageBox.Show(this, string.Join("\n\n", metinler), baslik, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Asks for a DEM raster and a sampling interval, then adds it to the surface definition as
        /// a single DEM item.
        /// </summary>
        private void DemDosyasiEkle(YuzeyNesnesi yuzey)
        {
            // Cancelling the file dialog leaves the surface unchanged.
            string f; using (var dlg = new OpenFileDialog { Title = "DEM Dosyası Ekle", Filter = "Yükseklik modeli (*.tif;*.tiff;*.ecw;*.jp2;*.img;*.asc)|*.tif;*.tiff;*.ecw;*.jp2;*.img;*.asc|Tüm dosyalar (*.*)|*.*" })
                { if (dlg.ShowDialog(this) != DialogResult.OK) return; f = dlg.FileName; }
            RasterKaynagi r;
            // Open failures are shown with the exception message, and nothing is added.
            try { r = RasterKaynagi.Ac(f); }
            catch (Exception ex) { MessageBox.Show(this, "Dosya açılamadı: " + ex.Message, "DEM Dosyası Ekle", MessageBoxButtons.OK, MessageBoxIcon.Error); return; }
            // Rejects files that are not numeric elevation data or have no georeference. When both
            // fail, the message names only the numeric-data problem.
            if (!r.SayisalVeri || !r.KonumVar)
            { MessageBox.Show(this, !r.SayisalVeri ? "Dosya tek bantlı sayısal yükseklik verisi (DEM) değil; renkli resimden yüzey oluşturulamaz." : "Dosyada coğrafi konum bilgisi (GeoTIFF etiketleri ya da dünya dosyası) yok.", "DEM Dosyası Ekle", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            // The default interval is the pixel width rounded to three decimals, so a pixel of
            // 0.49999 m gives 0.5.
            var ayar = new DemAyari { Aralik = Math.Round(r.PikselX, 3) };
            // The elevation range appears in the description only when the raster reports a
            // minimum that is not NaN.
            string d = r.Genislik.ToString("N0") + " × " + r.Yukseklik.ToString("N0") + " piksel, piksel boyu " + r.PikselX.ToString("0.###", CultureInfo.InvariantCulture) + " m" + (!double.IsNaN(r.EnKucukDeger) ? ", kot " + r.EnKucukDeger.ToString("0.##", CultureInfo.InvariantCulture) + " – " + r.EnBuyukDeger.ToString("0.##", CultureInfo.InvariantCulture) : "") + ". Her aralıkta bir piksel nokta olur.";
            long n; double t;
            // The settings dialog runs first, then the point count is estimated. Above 2,000,000
            // points the user must confirm. Answering No reopens the settings with the values last
            // entered, and cancelling the settings aborts the whole command. A negative interval
            // is treated as 0.
            do
            {
                if (!AyarSor("DEM Dosyası Ekle", d, ayar)) return;
                n = YuzeyTanimHesap.DemNoktaTahmini(r, Math.Max(0, ayar.Aralik), out t);
            } while (n > 2000000L && MessageBox.Show(this, t.ToString("0.###", CultureInfo.InvariantCulture) + " m aralıkla yaklaşık " + n.ToString("N0") + " nokta okunacak; üçgenleme uzun sürebilir ve çok bellek kullanır.\n\nDevam edilsin mi? (Hayır: aralığı büyütün)", "DEM Dosyası Ekle", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes);
            // The stored interval is clamped the same way as in the estimate. A null description
            // is saved as an empty string.
            TanimaEkle(yuzey, new YuzeyTanimOgesi { Tur = YuzeyVeriTuru.DemDosyasi, Kaynak = f, DemAraligi = Math.Max(0, ayar.Aralik), Aciklama = ayar.Aciklama ?? "", Tarih = DateTime.Now }, "DEM Dosyası Ekle");
        }

        /// <summary>
        /// Reads one or more point files and adds each non-empty one to the definition as its own
        /// item.
        /// </summary>
        private void NoktaDosyasiEkle(YuzeyNesnesi yuzey)
        {
            string[] f; using (var dlg = new OpenFileDialog { Title = "Nokta Dosyası Ekle", Multiselect = true, Filter = "Nokta dosyası (*.ncn;*.txt;*.csv)|*.ncn;*.txt;*.csv|Tüm dosyalar (*.*)|*.*" })
                { if (dlg.ShowDialog(this) != DialogResult.OK) return; f = dlg.FileNames; }
            // All files go into a single prepared definition, so the surface is rebuilt once at
            // the end rather than once per file.
            var tanim = TanimiHazirla(yuzey); int eklenen = 0;
            foreach (string dosya in f)
            {
                Yuzey k;
                // A file that cannot be read is reported and skipped, and the remaining files are
                // still processed.
                try { k = YuzeyNoktalari.NoktaDosyasiOku(dosya); }
                catch (Exception ex) { MessageBox.Show(this, Path.GetFileName(dosya) + " okunamadı: " + ex.Message, "Nokta Dosyası Ekle", MessageBoxButtons.OK, MessageBoxIcon.Error); continue; }
                // A file that yields no points is reported with the expected column order and
                // skipped.
                if (k.Noktalar.Count == 0) { MessageBox.Show(this, Path.GetFileName(dosya) + " dosyasında nokta bulunamadı. Satırlar \"nokta no, Y, X, Z\" sırasında olmalıdır.", "Nokta Dosyası Ekle", MessageBoxButtons.OK, MessageBoxIcon.Warning); continue; }
                // The file's Y values are stored in the item's X array and its X values in the Y
                // array. Point numbers keep the file's order.
                tanim.Ogeler.Add(new YuzeyTanimOgesi { Tur = YuzeyVeriTuru.NoktaDosyasi, Kaynak = dosya, Aciklama = Path.GetFileName(dosya), Tarih = DateTime.Now,
                    Nolar = k.Noktalar.Select(n => n.No).ToList(), X = k.Noktalar.Select(n => n.Y).ToArray(), Y = k.Noktalar.Select(n => n.X).ToArray(), Z = k.Noktalar.Select(n => n.Z).ToArray() });
                eklenen++;
            }
            // The definition is applied only when at least one file was added. The summary hint
            // appears only if that application succeeds.
            if (eklenen > 0 && YuzeyTaniminiUygula(yuzey, tanim, "Nokta Dosyası Ekle"))
                KomutIpucu(eklenen + " nokta dosyası \"" + yuzey.Ad + "\" yüzeyine eklendi: " + yuzey.NoktaSayisi.ToString("N0") + " nokta, " + yuzey.UcgenSayisi.ToString("N0") + " üçgen.");
        }

        // Civil 3D'deki nokta grubu gibi: çizimdeki noktaların kodlarına göre. Grup yüzeye *kopyalanmaz*:
        // yüzey her oluşturulduğunda çizimdeki o koddaki noktalar yeniden okunur.
        private void NoktaGrubuEkle(YuzeyNesnesi yuzey)
        {
            // Points are grouped by code ignoring case, with a missing code treated as empty. Each
            // group is sorted by key and counted. "ag" and "AG" form one group whose key is the
            // spelling of the first such point.
            var kodlar = cizimPaneli1.Nesneler.OfType<NoktaNesnesi>().GroupBy(n => n.Kod ?? "", StringComparer.OrdinalIgnoreCase).OrderBy(g => g.Key)
                .Select(g => new { Kod = g.Key, Adet = g.Count() }).ToList();
            // With no point objects in the drawing there is nothing to choose, so the command ends
            // with a notice.
            if (kodlar.Count == 0) { MessageBox.Show(this, "Çizimde nokta objesi yok.", "Nokta Grubu Ekle", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            List<string> secilen; string aciklama;
            using (var form = new OlcekliForm { Text = "Nokta Grubu Ekle", FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, ClientSize = new Size(380, 400) })
            {
                var lbl = new Label { Text = "Yüzeye alınacak noktaların kodları. Grup yüzeye kopyalanmaz: yüzey her oluşturulduğunda çizimdeki bu kodlu noktalar yeniden okunur.", Location = new Point(12, 10), Size = new Size(356, 48) };
                var hepsi = new CheckBox { Text = "Bütün noktalar (sonradan eklenen kodlar dahil)", Location = new Point(12, 60), AutoSize = true };
                var liste = new CheckedListBox { Location = new Point(12, 84), Size = new Size(356, 200), CheckOnClick = true };
                // Items are added in the same order as kodlar and all start checked. Later,
                // CheckedIndices can map straight back through kodlar[i].
                foreach (var k in kodlar) liste.Items.Add((k.Kod.Length == 0 ? "(kodsuz)" : k.Kod) + "   (" + k.Adet + " nokta)", true);
                // Choosing all points disables the code list, since individual codes are then
                // ignored.
                hepsi.CheckedChanged += (s, e2) => liste.Enabled = !hepsi.Checked;
                var lAciklama = new Label { Text = "Açıklama:", Location = new Point(12, 296), AutoSize = true };
                var tAciklama = new TextBox { Location = new Point(12, 314), Size = new Size(356, 23) };
                var btnTamam = new Button { Text = "Ekle", Location = new Point(212, 360), Size = new Size(75, 26), DialogResult = DialogResult.OK };
                var btnIptal = new Button { Text = "İptal", Location = new Point(293, 360), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
                form.Controls.AddRange(new Control[] { lbl, hepsi, liste, lAciklama, tAciklama, btnTamam, btnIptal });
                form.AcceptButton = btnTamam; form.CancelButton = btnIptal;
                if (form.ShowDialog(this) != DialogResult.OK) return;
                // An empty code list encodes "all points". That lets later codes join the surface
                // when it is rebuilt.
                secilen = hepsi.Checked ? new List<string>() : liste.CheckedIndices.Cast<int>().Select(i => kodlar[i].Kod).ToList();
                aciklama = tAciklama.Text;
                // If neither "all" nor any code is chosen, the dialog closes without adding
                // anything.
                if (!hepsi.Checked && secilen.Count == 0) return;
            }
            // Kaynak is the readable source text: either "bütün noktalar" or the chosen codes,
            // with the empty code shown as "(kodsuz)".
            TanimaEkle(yuzey, new YuzeyTanimOgesi { Tur = YuzeyVeriTuru.NoktaGrubu, Kodlar = secilen, Aciklama = aciklama ?? "", Tarih = DateTime.Now,
                Kaynak = secilen.Count == 0 ? "bütün noktalar" : string.Join(", ", secilen.Select(k => k.Length == 0 ? "(kodsuz)" : k)) }, "Nokta Grubu Ekle");
        }

        /// <summary>
        /// Shows any settings object in a PropertyGrid and returns true only on OK. Edits are
        /// written to the object as they are made, so a cancelled dialog does not undo them.
        /// DemDosyasiEkle relies on this to keep values between rounds.
        /// </summary>
        private bool AyarSor(string baslik, string aciklama, object ayar)
        {
            using (var form = new OlcekliForm { Text = baslik, FormBorderStyle = FormBorderStyle.Sizable, StartPosition = FormStartPosition.CenterParent, MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, ClientSize = new Size(460, 400), MinimumSize = new Size(360, 300) })
            {
                var grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = ayar, ToolbarVisible = false, PropertySort = PropertySort.NoSort };
                var lbl = new Label { Text = aciklama, Dock = DockStyle.Top, Height = 58, Padding = new Padding(8, 8, 8, 0) };
                var d = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 42, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(8, 8, 8, 0) };
                var btnIptal = new Button { Text = "İptal", Size = new Size(80, 26), DialogResult = DialogResult.Cancel };
                var btnTamam = new Button { Text = "Tamam", Size = new Size(80, 26), DialogResult = DialogResult.OK };
                // With right-to-left flow, the first button added (İptal) sits at the far right
                // and Tamam sits to its left.
                d.Controls.Add(btnIptal); d.Controls.Add(btnTamam);
                // The grid is added before the docked label and button strip, so it fills the
                // space those two leave.
                form.Controls.Add(grid); form.Controls.Add(lbl); form.Controls.Add(d);
                form.AcceptButton = btnTamam; form.CancelButton = btnIptal;
                return form.ShowDialog(this) == DialogResult.OK;
            }
        }

        private void HacimKomutlariniKur()
        {
            // Both providers are lambdas, so the volume types read the panel's current objects
            // each time rather than a snapshot.
            HacimHesabi.Yuzeyler = () => cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>();
            HacimTablosuNesnesi.HacimHesaplari = () => cizimPaneli1.HacimHesaplari;
            var mHacim = new ToolStripMenuItem("Hacimler");
            mHacim.DropDownItems.Add(new ToolStripMenuItem("Hacim Paneli...", null, (s, e) => HacimPaneliniAc()) { ToolTipText = "İki yüzey arasındaki kazı ve dolgu hacimleri (Civil 3D Volumes Dashboard); yüzeyler değişince kendiliğinden yenilenir" });
            mHacim.DropDownItems.Add(new ToolStripSeparator());
            mHacim.DropDownItems.Add(new ToolStripMenuItem("Koridor Kübaj Tablosu...", null, (s, e) => KubajTablosuBaslat()) { ToolTipText = "Koridorun kesit kesit kazı/dolgu alanları ve hacimlerini dinamik tablo olarak çizime yerleştirir" });
            mHacim.DropDownItems.Add(new ToolStripMenuItem("Malzeme Kübaj Tabloları...", null, (s, e) => MalzemeTablolariBaslat()) { ToolTipText = "Platformların malzeme listesindeki her malzeme (subbalast, balast...) için ayrı dinamik kübaj tablosu yerleştirir" });
            mHacim.DropDownItems.Add(new ToolStripMenuItem("Yüzey Hacim Tablosu...", null, (s, e) => YuzeyHacimTablosuBaslat()) { ToolTipText = "Hacim Paneli'ndeki hacim hesaplarını dinamik tablo olarak çizime yerleştirir" });
            yolMenuItem.DropDownItems.Add(new ToolStripSeparator());
            yolMenuItem.DropDownItems.Add(mHacim);
            // A click while a table placement is pending consumes that callback. The callback is
            // cleared before it runs, so a second click cannot place another table. The tool then
            // returns to selection.
            cizimPaneli1.NoktaTiklandi += (x, y) =>
            {
                if (_tabloYerlestir == null) return;
                var cb = _tabloYerlestir; _tabloYerlestir = null; cizimPaneli1.AktifArac = CizimAraci.Sec; KomutIpucu(""); cb(x, y);
            };
            // Ending point picking without a click drops the pending placement and clears the
            // hint.
            cizimPaneli1.NoktaAlmaBitti += (s, e) => { if (_tabloYerlestir != null) { _tabloYerlestir = null; KomutIpucu(""); } };
        }

        // Hacim Paneli açıksa öne getirilir; değilse pencerenin sağ üst tarafında açılır.
        private void HacimPaneliniAc()
        {
            // Any running command is finished before the panel is shown.
            KomutuBitir();
            // Only one panel exists at a time, and a live one is simply brought to front.
            if (_hacimPaneli != null && !_hacimPaneli.IsDisposed) { _hacimPaneli.Activate(); return; }
            // The panel receives callbacks for reading calculations and surfaces, for repainting
            // and marking the document changed, for placing a table, for syncing without forcing
            // recalculation, and for deletion.
            _hacimPaneli = new HacimPaneliForm(() => cizimPaneli1.HacimHesaplari, () => cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>(),
                () => { cizimPaneli1.Invalidate(); BelgeyiDegisti(); }, YuzeyHacimTablosuBaslat, () => HacimYuzeyleriniEsitle(false), HacimYuzeyiniSil);
            // Right-aligned with the form minus YapismaMesafesi and 120 px below its top. The
            // panel never starts left of the form's left edge.
            _hacimPaneli.Location = new Point(Math.Max(Left, Left + Width - _hacimPaneli.Width - YapismaMesafesi), Math.Max(Top, Top + 120));
            // Clearing the field on close makes the next call create a new panel.
            _hacimPaneli.FormClosed += (s, e) => _hacimPaneli = null;
            _hacimPaneli.Show(this);
        }

        /// <summary>
        /// Finds the surface built from exactly this calculation object, matched by reference
        /// rather than name. Returns null if there is none.
        /// </summary>
        private YuzeyNesnesi HacimYuzeyi(HacimHesabi h)
        {
            return cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>().FirstOrDefault(y => y.HacimKaynagi != null && ReferenceEquals(y.HacimKaynagi.Hesap, h));
        }

        /// <summary>
        /// Returns null for a surface that is not a volume surface or that is up to date. Otherwise
        /// it returns a status message.
        /// </summary>
        private string HacimYuzeyiDurumu(YuzeyNesnesi yuzey)
        {
            var s = yuzey?.HacimKaynagi;
            if (s == null) return null;
            // A calculation removed from the drawing's list can no longer regenerate its surface.
            if (s.Hesap == null || !cizimPaneli1.HacimHesaplari.Contains(s.Hesap)) return "Hacim hesabı silinmiş; yüzey güncellenemez.";
            // The stored signature differs from the calculation's current one when its base or
            // comparison surface has changed.
            if (s.Imza != s.Hesap.KaynakImzasi()) return "Taban ya da karşılaştırma yüzeyi değişti; hacim yüzeyi güncel değil.";
            return null;
        }

        // Her hacim hesabı için çizimdeki hacim (fark) yüzeyini kurar ya da günceller; adını hesabın adıyla eşitler.
        private void HacimYuzeyleriniEsitle(bool hesapla)
        {
            bool degisti = false;
            var imlec = Cursor;
            try
            {
                // Works over a snapshot of the calculation list.
                foreach (var hesap in cizimPaneli1.HacimHesaplari.ToList())
                {
                    var yuzey = HacimYuzeyi(hesap);
                    bool guncel = yuzey != null && yuzey.HacimKaynagi.Imza == hesap.KaynakImzasi();
                    // A surface is computed when forced or when none exists yet. An existing stale
                    // surface without forcing is refreshed only if the calculation already holds
                    // difference data.
                    bool hesaplansin = hesapla || yuzey == null;
                    if (!guncel && (hesaplansin || hesap.FarkVerisiVar))
                    {
                        Cursor = Cursors.WaitCursor;
                        string imza;
                        var fark = hesap.FarkYuzeyiAl(hesaplansin, out imza);
                        // An empty or missing difference result leaves any existing surface as it
                        // was.
                        if (fark != null && fark.Ucgenler.Count > 0)
                        {
                            // Points are numbered "1" to N in invariant culture.
                            var yeni = new YuzeyNesnesi(hesap.Ad, Enumerable.Range(1, fark.X.Count).Select(i => i.ToString(CultureInfo.InvariantCulture)).ToList(), fark.X, fark.Y, fark.Z, fark.Ucgenler);
                            if (yuzey == null)
                            {
                                // New surfaces get a unique name, a fixed colour, a volume style
                                // and the HACIM_YUZEY layer.
                                yeni.Ad = BenzersizYuzeyAdi(hesap.Ad, null);
                                yeni.Renk = Color.SteelBlue;
                                yeni.Aciklama = "Hacim yüzeyi: " + hesap.KarsilastirmaYuzeyi + " − " + hesap.TabanYuzey;
                                yeni.Stil = HacimYuzeyStili();
                                yeni.Tabaka = cizimPaneli1.TabakaBulVeyaEkle("HACIM_YUZEY", yeni.Renk, true, false);
                                // Storing the signature marks the surface as current, so the next
                                // sync skips it until a source changes.
                                yeni.HacimKaynagi = new HacimYuzeyKaynagi { Hesap = hesap, Imza = imza };
                                cizimPaneli1.Nesneler.Add(yeni);
                                KomutIpucu("Hacim yüzeyi \"" + yeni.Ad + "\" oluşturuldu: " + yeni.NoktaSayisi + " nokta, " + yeni.UcgenSayisi + " üçgen.");
                            }
                            else
                            {
                                // The existing surface object is kept and given the new data, so
                                // its other settings are not reassigned here. Only the signature
                                // is updated.
                                yuzey.VeriyiDegistir(yeni);
                                yuzey.HacimKaynagi.Imza = imza;
                            }
                            degisti = true;
                        }
                        // Looks the surface up again so a newly added surface is also seen by the
                        // rename step below.
                        yuzey = HacimYuzeyi(hesap);
                    }
                    // A surface follows its calculation's name unless that name is blank. The new
                    // name is made unique while ignoring the surface itself.
                    if (yuzey != null && yuzey.Ad != hesap.Ad && !string.IsNullOrWhiteSpace(hesap.Ad))
                    {
                        string ad = BenzersizYuzeyAdi(hesap.Ad, yuzey);
                        if (ad != yuzey.Ad) { yuzey.Ad = ad; degisti = true; }
                    }
                }
            }
            finally { Cursor = imlec; }
            // Only an actual change triggers saving, repainting and marking the document. The
            // cursor has already been restored in finally, even if an exception occurred.
            if (!degisti) return;
            cizimPaneli1.DegisiklikKaydet();
            cizimPaneli1.Invalidate();
            ozellikGrid.Refresh();
            AracAlaniniGuncelle(true);
            BelgeyiDegisti();
        }

        /// <summary>
        /// Appends " (2)", " (3)" and so on to the original name until no other surface uses it,
        /// ignoring case. If "Hacim" and "Hacim (2)" exist, the result is "Hacim (3)". Excluding
        /// haric lets a surface keep its own name.
        /// </summary>
        private string BenzersizYuzeyAdi(string ad, YuzeyNesnesi haric)
        {
            Func<string, bool> kullaniliyor = a => cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>().Any(y => y != haric && string.Equals(y.Ad, a, StringComparison.OrdinalIgnoreCase));
            string sonuc = ad;
            int sira = 2;
            while (kullaniliyor(sonuc))
            {
                sonuc = ad + " (" + sira + ")";
                sira++;
            }
            return sonuc;
        }
    }
}
