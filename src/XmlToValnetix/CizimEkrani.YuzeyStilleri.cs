/*
 * Surface commands of the drawing form: pasting one surface's triangles into another through a
 * picker dialog, creating, editing and deleting surface styles, and building the Surface
 * Definition menus. The definition menus send each command either to a file or point-group import
 * or to object selection. The paste, style-editing and object-selection commands first end any
 * running command with KomutuBitir. Changes are refused for locked surfaces, and definition
 * changes also for corridor and volume surfaces, each with a message box. Every style change ends
 * in YuzeyStilleriDegisti, which refreshes the curve panel, property grid and drawing and marks
 * the active document as changed. TanimKomutlari feeds both the Surface menu and the per-surface
 * command list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    partial class CizimEkrani
    {
        /// <summary>Çizimdeki <paramref name="hedef"/> yüzeyine, seçilen yüzeyin kapladığı yerde üçgen olarak yapıştırılır.</summary>
        private void YuzeyYapistir(YuzeyNesnesi hedef)
        {
            // Ends any running drawing command before the dialog opens and the surface is changed.
            KomutuBitir();
            // A locked target is refused before any candidate list is built, and the message says
            // where to unlock it.
            if (hedef.Kilitli)
            {
                System.Windows.Forms.MessageBox.Show(this, "\"" + hedef.Ad + "\" yüzeyi kilitli; yapıştırmak için Yüzey Özellikleri'nden kilidi açın.",
                    "Yüzey Yapıştır", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                return;
            }
            // Candidates are every other surface in the drawing that has at least one triangle;
            // the target itself and untriangulated surfaces are left out, so an empty list means
            // nothing can be pasted.
            List<YuzeyNesnesi> diger = cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>()
                .Where(y => y != hedef && y.UcgenSayisi > 0).ToList();
            if (diger.Count == 0)
            {
                System.Windows.Forms.MessageBox.Show(this, "Çizimde \"" + hedef.Ad + "\" yüzeyine yapıştırılabilecek (üçgenli) başka bir yüzey yok.",
                    "Yüzey Yapıştır", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                return;
            }
            YuzeyNesnesi ust;
            using (var dlg = new OlcekliForm { Text = "Yüzey Yapıştır", FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog,
                StartPosition = System.Windows.Forms.FormStartPosition.CenterParent, MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false,
                ClientSize = new System.Drawing.Size(420, 320) })
            {
                var aciklama = new System.Windows.Forms.Label { Text = "\"" + hedef.Ad + "\" yüzeyine yapıştırılacak yüzeyi seçin. Seçilen yüzeyin kapladığı yerde \""
                    + hedef.Ad + "\" yüzeyinin üçgenleri onunkilerle değişir; seçilen yüzey çizimde olduğu gibi kalır.",
                    Location = new System.Drawing.Point(12, 10), Size = new System.Drawing.Size(396, 48) };
                var liste = new System.Windows.Forms.ListBox { Location = new System.Drawing.Point(12, 62), Size = new System.Drawing.Size(396, 210), HorizontalScrollbar = true };
                // Items are added in the same order as diger, so the selected list index maps
                // straight back into diger when the dialog closes.
                foreach (YuzeyNesnesi y in diger) liste.Items.Add(y.Ad + "   (" + y.NoktaSayisi.ToString("N0") + " nokta, " + y.UcgenSayisi.ToString("N0") + " üçgen)");
                // The first candidate is preselected; diger is known to be non-empty here, so
                // index 0 exists.
                liste.SelectedIndex = 0;
                var tamam = new System.Windows.Forms.Button { Text = "Yapıştır", Location = new System.Drawing.Point(252, 284), Size = new System.Drawing.Size(75, 26), DialogResult = System.Windows.Forms.DialogResult.OK };
                var iptal = new System.Windows.Forms.Button { Text = "İptal", Location = new System.Drawing.Point(333, 284), Size = new System.Drawing.Size(75, 26), DialogResult = System.Windows.Forms.DialogResult.Cancel };
                // Double-clicking an entry sets the dialog result to OK, which closes the modal
                // dialog just as the Yapıştır button would.
                liste.DoubleClick += (s, e) => { dlg.DialogResult = System.Windows.Forms.DialogResult.OK; };
                dlg.Controls.AddRange(new System.Windows.Forms.Control[] { aciklama, liste, tamam, iptal });
                dlg.AcceptButton = tamam; dlg.CancelButton = iptal;
                // Cancel, closing the window, or an OK with no selected entry all leave the method
                // with the drawing unchanged.
                if (dlg.ShowDialog(this) != System.Windows.Forms.DialogResult.OK || liste.SelectedIndex < 0) return;
                ust = diger[liste.SelectedIndex];
            }
            // The current cursor is saved and a wait cursor is shown while the paste runs; the
            // finally block restores the saved cursor on both success and failure.
            var imlec = System.Windows.Forms.Cursor.Current;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            YuzeyYapistirmaSonucu sonuc;
            // Any exception from the surface's own paste is shown as an error and ends the command
            // before the panel is notified or redrawn.
            try { sonuc = hedef.YuzeyYapistir(ust); }
            catch (Exception ex)
            {
                System.Windows.Forms.Cursor.Current = imlec;
                System.Windows.Forms.MessageBox.Show(this, "Yapıştırılamadı: " + ex.Message, "Yüzey Yapıştır",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }
            finally { System.Windows.Forms.Cursor.Current = imlec; }
            // After a successful paste the panel is told the surface changed, the property grid is
            // refreshed and the drawing is invalidated so the new triangles are displayed.
            cizimPaneli1.YuzeyDegistiBildir();
            ozellikGrid.Refresh();
            cizimPaneli1.Invalidate();
            // The report always lists deleted and added triangles, seam triangles and deleted and
            // added points; the lines after it add only counts that are above zero or flags that
            // are set. For example, a result with KesisimNoktasi 3, Ortusmedi false and the other
            // extras zero adds just the boundary-intersection line.
            string mesaj = "\"" + ust.Ad + "\" yüzeyi \"" + hedef.Ad + "\" yüzeyine yapıştırıldı."
                + "\n\nSilinen üçgen: " + sonuc.SilinenUcgen.ToString("N0")
                + "\nEklenen üçgen (" + ust.Ad + "): " + sonuc.EklenenUcgen.ToString("N0")
                + "\nDikiş üçgeni: " + sonuc.DikisUcgeni.ToString("N0")
                + "\nSilinen nokta: " + sonuc.SilinenNokta.ToString("N0")
                + ", eklenen nokta: " + sonuc.EklenenNokta.ToString("N0");
            if (sonuc.KesisimNoktasi > 0) mesaj += "\nSınır kesişimine eklenen nokta: " + sonuc.KesisimNoktasi;
            if (sonuc.YeniNumaraliNokta > 0) mesaj += "\nNumarası \"" + hedef.Ad + "\" yüzeyinde zaten olan " + sonuc.YeniNumaraliNokta + " noktaya yeni numara verildi.";
            // When the two surfaces do not overlap, the message says the chosen surface was only
            // added, with no seam.
            if (sonuc.Ortusmedi) mesaj += "\n\nİki yüzey örtüşmüyor; \"" + ust.Ad + "\" yalnızca eklendi, dikiş yapılmadı.";
            if (sonuc.KisitHatasi > 0) mesaj += "\n\nUyarı: " + sonuc.KisitHatasi + " sınır parçası dikişte kenar yapılamadı; sınırı kontrol edin.";
            mesaj += "\n\nGeri almak için: Yüzey Düzenle > Düzenlemeyi Geri Al.";
            System.Windows.Forms.MessageBox.Show(this, mesaj, "Yüzey Yapıştır",
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }

        /// <summary>Yüzey stili düzenleme penceresini açar; pencere açık kalırken değişiklikler canlı yansıtılır.</summary>
        private void YuzeyStiliniDuzenle(YuzeyStili stil)
        {
            // A null style is ignored before any running command is ended.
            if (stil == null) return;
            KomutuBitir();
            // The form receives the style, the drawing's full style list, a callback that runs
            // YuzeyStilleriDegisti on each change and ignores its argument, and a sample surface
            // for preview. The dialog is modal, so this method returns only after it closes.
            using (var dlg = new YuzeyStiliForm(stil, cizimPaneli1.YuzeyStilleri,
                _ => YuzeyStilleriDegisti(), OrnekYuzey(stil)))
                dlg.ShowDialog(this);
        }

        /// <summary>Önizleme için çizimdeki bir yüzey: tercihen seçili olan, yoksa sınıfı bu stil olan.</summary>
        private YuzeyNesnesi OrnekYuzey(YuzeyStili stil)
        {
            // Only surfaces with at least one point are candidates. The preference runs from a
            // selected surface, to one already using this style, to the first candidate. With no
            // candidate the result is null.
            var yuzeyler = cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>().Where(y => y.NoktaSayisi > 0).ToList();
            return yuzeyler.FirstOrDefault(y => y.Secili) ?? yuzeyler.FirstOrDefault(y => y.Stil == stil) ?? yuzeyler.FirstOrDefault();
        }

        /// <summary>Verili bir stilden (ya da sıfırdan) yeni stil oluşturur; açılan pencerede değiştirilip Tamam denince listeye eklenir.</summary>
        private void YeniYuzeyStili(YuzeyStili kaynak)
        {
            KomutuBitir();
            // The base name is either a fixed default or the source style's name with " [Kopya]"
            // appended.
            string tabanAd = kaynak == null ? "Yeni Yüzey Stili" : kaynak.Ad + " [Kopya]";
            string ad = tabanAd;
            int n = 2;
            // Names are compared case-insensitively. If the base name is taken, a counter starting
            // at 2 is appended until a free name is found: with "Yol [Kopya]" and "yol [kopya]
            // (2)" already present, the result is "Yol [Kopya] (3)".
            while (cizimPaneli1.YuzeyStilleri.Any(s => string.Equals(s.Ad, ad, StringComparison.OrdinalIgnoreCase)))
            { ad = tabanAd + " (" + n + ")"; n++; }
            YuzeyStili yeni = kaynak != null ? kaynak.Kopyala(ad)
                : new YuzeyStili { Ad = ad };
            yeni.Liste = null;
            // Creator and modifier are both set to the current Windows user and both timestamps to
            // now, so the new style does not carry the source's values in these fields.
            yeni.Olusturan = yeni.Degistiren = Environment.UserName;
            yeni.OlusturmaTarihi = yeni.DegistirmeTarihi = DateTime.Now;
            using (var dlg = new YuzeyStiliForm(yeni, cizimPaneli1.YuzeyStilleri,
                _ => YuzeyStilleriDegisti(), OrnekYuzey(kaynak)))
                dlg.ShowDialog(this);
        }

        /// <summary>Stili listeden siler; kullanan yüzeyler listede kalan ilk stile geçer.</summary>
        private void YuzeyStiliniSil(YuzeyStili stil)
        {
            var stiller = cizimPaneli1.YuzeyStilleri;
            // Nothing happens for a null style or for one that is not in the drawing's list.
            if (stil == null || !stiller.Contains(stil)) return;
            // The last remaining style cannot be deleted, because surfaces using it would have no
            // style to switch to.
            if (stiller.Count <= 1)
            {
                System.Windows.Forms.MessageBox.Show(this, "Çizimde en az bir yüzey stili kalmalı.", "Yüzey Stili",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                return;
            }
            // The surfaces using the style are collected before asking, so the confirmation can
            // give their count and the name of the replacement style.
            List<YuzeyNesnesi> kullananlar = cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>().Where(y => y.Stil == stil).ToList();
            // The replacement is the first other style in list order, compared by reference.
            YuzeyStili yeni = stiller.First(s => !ReferenceEquals(s, stil));
            string onay = "\"" + stil.Ad + "\" yüzey stili silinsin mi?"
                + (kullananlar.Count > 0 ? "\n\nBu stili kullanan " + kullananlar.Count + " yüzey \"" + yeni.Ad + "\" stiline geçecek." : "");
            if (System.Windows.Forms.MessageBox.Show(this, onay, "Yüzey Stili", System.Windows.Forms.MessageBoxButtons.YesNo,
                System.Windows.Forms.MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes) return;
            // Surfaces are moved to the replacement before the style is removed, so none is left
            // pointing at a style that is no longer in the list.
            foreach (YuzeyNesnesi item in kullananlar) item.Stil = yeni;
            stiller.Remove(stil);
            YuzeyStilleriDegisti();
        }

        /// <summary>Yüzey stili listesi değişince eğri paneli, özellik tablosu ve görünüm tazelenir;
        /// açık belge değişmiş olarak işaretlenir.</summary>
        private void YuzeyStilleriDegisti()
        {
            EgriPaneliniDoldur();
            ozellikGrid.Refresh();
            cizimPaneli1.Invalidate();
            // The dirty flag and tab text are updated only on the first change; later changes find
            // Degisti already true and skip the tab refresh. With no active document, nothing is
            // marked.
            if (_aktifBelge != null && !_aktifBelge.Degisti)
            { _aktifBelge.Degisti = true; SekmeMetniniGuncelle(_aktifBelge); }
        }

        // ---------------- Yüzey Tanımı komutları: veri ekleme, yeniden oluşturma, tanımı düzenleme ----------------

        /// <summary>Yüzey oluşturma menüsüne çizim objelerinden ve boş yüzey oluşturma girdilerini, Yüzey menüsüne de
        /// Yüzey Tanımı alt menüsünü (veri ekleme, yeniden oluşturma, tanımı düzenleme) ekler.</summary>
        private void YuzeyTanimMenusunuKur()
        {
            // Adds three items to the existing surface-creation menu: a separator, an entry that
            // starts object selection for a new surface (null target, CizimObjeleri type), and an
            // entry for an empty surface.
            yuzeyOlusturMenuItem.DropDownItems.Add(new System.Windows.Forms.ToolStripSeparator());
            yuzeyOlusturMenuItem.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem("Çizim Objelerinden Üçgenle ve Çiz...",
                XmlToValnetix.Arayuz.RibbonSimgeleri.Al("", 16), (s, e) => YuzeyTanimiObjeSec(null, YuzeyVeriTuru.CizimObjeleri))
            { Tag = "yüzey: çizim objeleri", ToolTipText = "Seçilen kotlu objelerden (nokta, yazı, çizgi, çoklu doğru, 3B polyline, feature line, blok) yeni yüzey oluşturur" });
            yuzeyOlusturMenuItem.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem("Boş Yüzey Oluştur...",
                XmlToValnetix.Arayuz.RibbonSimgeleri.Al("", 16), (s, e) => BosYuzeyOlustur())
            { Tag = "yüzey", ToolTipText = "Verisi olmayan yüzey oluşturur; veri Yüzey Tanımı komutlarıyla ya da Araç Alanı'ndan eklenir (Civil 3D Create Surface)" });
            var madde = new System.Windows.Forms.ToolStripMenuItem("Yüzey Tanımı") { Image = XmlToValnetix.Arayuz.RibbonSimgeleri.Al("", 16) };
            // One submenu entry is added for each TanimKomutlari item. Each click runs the command
            // with a null surface, so TanimKomutunuCalistir asks KomutYuzeyi for the target at
            // click time.
            foreach (TanimKomutu tk in TanimKomutlari)
            {
                TanimKomutu k = tk;
                madde.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem(k.Metin, XmlToValnetix.Arayuz.RibbonSimgeleri.Al(k.Simge, 16),
                    (s, e) => TanimKomutunuCalistir(k, null)) { Tag = k.Simge, ToolTipText = k.Ipucu });
            }
            madde.DropDownItems.Add(new System.Windows.Forms.ToolStripSeparator());
            // The rebuild and edit entries also resolve their surface at click time through
            // KomutYuzeyi. The edit entry does nothing when that returns null; otherwise it opens
            // the properties window on its definition page.
            madde.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem("Yüzeyi Yeniden Oluştur",
                XmlToValnetix.Arayuz.RibbonSimgeleri.Al("", 16), (s, e) => YuzeyiYenidenOlustur(KomutYuzeyi("Yeniden Oluştur")))
            { Tag = "yüzey: yeniden oluştur", ToolTipText = "Yüzeyi tanımındaki verilerden yeniden üçgenler (Civil 3D Rebuild)" });
            madde.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem("Tanımı Düzenle...",
                XmlToValnetix.Arayuz.RibbonSimgeleri.Al("", 16), (s, e) =>
                {
                    var y0 = KomutYuzeyi("Tanımı Düzenle");
                    if (y0 != null) YuzeyOzellikleriniAc(y0, "Tanım");
                })
            { Tag = "yüzey: tanım", ToolTipText = "Yüzey Özellikleri > Tanım: işlemlerin sırası, etkinliği ve oluşturma seçenekleri" });
            yuzeyMenuItem.DropDownItems.Add(new System.Windows.Forms.ToolStripSeparator());
            yuzeyMenuItem.DropDownItems.Add(madde);
        }

        /// <summary>Verili yüzey için tanım komutları; ayraç, metni null olan girdidir.</summary>
        private System.Collections.Generic.IEnumerable<XmlToValnetix.Arayuz.AracAlaniKomutu> TanimMenuKomutlari(YuzeyNesnesi yuzey)
        {
            // Yields the same definition commands as the menu bar, but bound to the given surface,
            // and each of them is enabled.
            foreach (TanimKomutu tk in TanimKomutlari) { TanimKomutu k = tk; yield return new XmlToValnetix.Arayuz.AracAlaniKomutu(k.Metin, () => TanimKomutunuCalistir(k, yuzey), true); }
            // The separator is the shared entry whose text is null, which TanimAltMenusu turns
            // into a menu separator.
            yield return XmlToValnetix.Arayuz.AracAlaniKomutu.Ayrac;
            // Rebuild is enabled only when the surface already has a definition.
            yield return new XmlToValnetix.Arayuz.AracAlaniKomutu("Yüzeyi Yeniden Oluştur", () => YuzeyiYenidenOlustur(yuzey), yuzey.Tanim != null);
            yield return new XmlToValnetix.Arayuz.AracAlaniKomutu("Tanımı Düzenle...", () => YuzeyOzellikleriniAc(yuzey, "Tanım"), true);
        }


        /// <summary>Çizim satırındaki yüzey için "Yüzey Tanımı" alt menüsü.</summary>
        private System.Windows.Forms.ToolStripMenuItem TanimAltMenusu(YuzeyNesnesi yuzey)
        {
            System.Windows.Forms.ToolStripMenuItem ust = new System.Windows.Forms.ToolStripMenuItem("Yüzey Tanımı") { Image = XmlToValnetix.Arayuz.RibbonSimgeleri.Al("", 16) };
            foreach (XmlToValnetix.Arayuz.AracAlaniKomutu k in TanimMenuKomutlari(yuzey))
            {
                // Separators are recognised by their null text.
                if (k.Metin == null) { ust.DropDownItems.Add(new System.Windows.Forms.ToolStripSeparator()); continue; }
                // The icon key comes from the definition command whose text matches. Rebuild and
                // edit have no match, so their own text is used as the key.
                TanimKomutu tk = TanimKomutlari.FirstOrDefault(t => t.Metin == k.Metin);
                ust.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem(k.Metin, XmlToValnetix.Arayuz.RibbonSimgeleri.Al(tk?.Simge ?? k.Metin, 16),
                    (s, e) => k.Eylem()) { Enabled = k.Etkin });
            }
            return ust;
        }

        /// <summary>Tanım komutunu verili (yoksa komut için seçilen) yüzeyde çalıştırır: dosya ve nokta grubu türleri
        /// kendi ekleme işlemine, diğerleri obje seçimine gider.</summary>
        private void TanimKomutunuCalistir(TanimKomutu komut, YuzeyNesnesi yuzey)
        {
            // The short command name serves as the title for both the surface prompt and any
            // refusal message.
            string baslik = KisaKomutAdi(komut.Metin);
            yuzey = yuzey ?? KomutYuzeyi(baslik);
            // Stops when no surface was given or picked, or when the surface's definition cannot
            // be edited.
            if (yuzey == null || !TanimDuzenlenebilir(yuzey, baslik)) return;
            // DEM files, point files and point groups have their own add routines; every other
            // data type goes through object selection with this surface as the target.
            switch (komut.Tur)
            {
                case YuzeyVeriTuru.DemDosyasi: DemDosyasiEkle(yuzey); break;
                case YuzeyVeriTuru.NoktaDosyasi: NoktaDosyasiEkle(yuzey); break;
                case YuzeyVeriTuru.NoktaGrubu: NoktaGrubuEkle(yuzey); break;
                default: YuzeyTanimiObjeSec(yuzey, komut.Tur); break;
            }
        }

        /// <summary>Koridor, hacim ya da kilitli yüzeyin tanımı değiştirilemez; bu durumda uyarı gösterilip false döner.</summary>
        private bool TanimDuzenlenebilir(YuzeyNesnesi yuzey, string baslik)
        {
            string neden = null;
            // The checks run in this order and only the first matching reason is shown: corridor
            // source, then volume source, then lock.
            if (yuzey.KoridorKaynagi != null) neden = "\"" + yuzey.Ad + "\" bir koridor yüzeyi; koridoruna göre güncellenir, tanımı değiştirilemez.";
            else if (yuzey.HacimKaynagi != null) neden = "\"" + yuzey.Ad + "\" bir hacim yüzeyi; hacim hesabına göre güncellenir, tanımı değiştirilemez.";
            else if (yuzey.Kilitli) neden = "\"" + yuzey.Ad + "\" yüzeyi kilitli; tanımını değiştirmek için Yüzey Özellikleri'nden kilidi açın.";
            if (neden == null) return true;
            System.Windows.Forms.MessageBox.Show(this, neden, baslik, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            return false;
        }

        /// <summary>Nesnenin verili tanım veri türüne girip giremeyeceği.</summary>
        private static bool TanimaUygun(CizimNesnesi n, YuzeyVeriTuru tur)
        {
            switch (tur)
            {
                // Boundaries accept polylines, circles, splines and blocks. Drawing-object data is
                // tested with YuzeyTanimHesap.NoktaOlabilir, and every other type with
                // YuzeyTanimHesap.HatOlabilir.
                case YuzeyVeriTuru.Sinir: return n is CokluDogruNesnesi || n is DaireNesnesi || n is SplineNesnesi || n is BlokNesnesi;
                case YuzeyVeriTuru.CizimObjeleri: return YuzeyTanimHesap.NoktaOlabilir(n);
                default: return YuzeyTanimHesap.HatOlabilir(n);
            }
        }

        /// <summary>Seçim isteminde verili tür için seçilecek nesnelerin tarifi.</summary>
        private static string TanimSecimIpucu(YuzeyVeriTuru tur)
        {
            switch (tur)
            {
                case YuzeyVeriTuru.Sinir: return "sınır olacak kapalı çoklu doğru ya da daireleri";
                case YuzeyVeriTuru.KirikHat: return "kırıklı hat olacak 3B çizgi, çoklu doğru ya da feature line'ları";
                case YuzeyVeriTuru.EsYukseklik: return "kotlu eş yükseklik eğrilerini";
                // The default text covers drawing-object data and any type without its own case.
                default: return "kotlu nokta, yazı, çizgi, çoklu doğru ya da blokları";
            }
        }

        /// <summary>Seçili ya da sonradan seçilen kotlu objelerden (nokta, yazı, çizgi, çoklu doğru, 3B polyline,
        /// feature line, blok) yeni yüzey ya da verili yüzeye tanım ekleme komutunu başlatır.</summary>
        private void YuzeyTanimiObjeSec(YuzeyNesnesi yuzey, YuzeyVeriTuru tur)
        {
            KomutuBitir();
            // The target and type are stored in fields so they remain available after this method
            // returns; a null target stands for creating a new surface.
            _tanimHedefi = yuzey; _tanimTuru = tur;
            // If nothing already selected suits the type, the selection is reapplied in
            // new-selection mode with a predicate that accepts no object. A selection that already
            // contains a suitable object is left as it is.
            if (!SeciliNesneler().Any(n => TanimaUygun(n, tur)))
                SecimiUygula(_ => false, SecimBirlesimi.Yeni);
            KomutBaslat(DuzenKomutu.YuzeyTanimiEkle);
            // The prompt is shown only when starting the command has left it waiting for a
            // selection.
            if (_secimBekleyenKomut == DuzenKomutu.YuzeyTanimiEkle)
            {
                // Without a target, the prompt names a new surface built from drawing objects.
                // With a target, it names the data type (computed with SinirTuru.Dis) and the
                // surface.
                string ad = yuzey == null ? "Çizim Objelerinden Yüzey" : YuzeyTanimOgesi.TurAdiAl(tur, SinirTuru.Dis) + " Ekle (" + yuzey.Ad + ")";
                KomutIpucu(ad + ": " + TanimSecimIpucu(tur) + " seçin, bitirince Enter ya da sağ tık. Vazgeçmek için Esc.");
            }
        }
    }
}
