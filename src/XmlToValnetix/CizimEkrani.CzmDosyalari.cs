/*
 * Manages the drawing documents shown as tabs in the form: switching between them, closing them,
 * opening files into a new tab or into the active drawing, and saving the active drawing. All
 * documents share one drawing panel, so switching saves the outgoing panel state and loads the
 * incoming document's state, view, projection and satellite settings into it. The panel and
 * `_aktifBelge` must point at the same document before any close or save runs.
 * `_belgeDegistiriliyor` is raised only while code here selects or removes a tab, and a `finally`
 * lowers it again. CZM files carry objects, layers, styles, view and projection together. Other
 * formats bring objects, layers and dimension styles, which are matched to the active drawing's
 * own instances.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;
using XmlToValnetix.Projeksiyon;

namespace XmlToValnetix
{
    public partial class CizimEkrani : Form
    {
        /// <summary>
        /// Built from the current user's application-data folder on every read, inside an
        /// `XmlToValnetix` subfolder.
        /// </summary>
        private static string GorunumAyarDosyasi
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "XmlToValnetix", "gorunum.ini");
            }
        }

        /// <summary>
        /// Does nothing when the target is already active. `KomutuBitir` runs first, so a command
        /// still in progress ends against the drawing it started in.
        /// </summary>
        private void BelgeyeGec(CizimBelgesi belge)
        {
            if (belge == _aktifBelge) return;
            KomutuBitir();
            // If an open block edit cannot be ended, the switch is refused. The tab control may
            // already show the clicked tab, so it is put back on the old document's tab before
            // returning.
            if (_aktifBelge != null && !BlokDuzenlemesiniSonlandir("başka çizime geçmeden"))
            {
                TabPage sekmeEski = BelgeSekmesi(_aktifBelge);
                _belgeDegistiriliyor = true;
                try { if (sekmeEski != null) _belgeSekmeleri.SelectedTab = sekmeEski; }
                finally { _belgeDegistiriliyor = false; }
                return;
            }
            _belgeDegistiriliyor = true;
            try
            {
                // Runs while `_aktifBelge` still refers to the outgoing document. Swapping this
                // line with the next would store the old panel state under the new document.
                BelgeDurumunuSakla();
                _aktifBelge = belge;
                cizimPaneli1.BelgeDurumunuYukle(belge.Durum);
                _aktifSistem = belge.Sistem;
                _aktifDilim = belge.Dilim;
                _uyduAltligi.Acik = belge.UyduAltligi;
                _uyduAltligi.Opaklik = belge.UyduOpaklik;
                koordinatSistemiLabel.Text = ProjeksiyonBilgisi.TamAdGetir(_aktifSistem, _aktifDilim);
                TabPage sekme = BelgeSekmesi(belge);
                // The tab is selected only when it differs. This avoids a needless selection when
                // the user's own tab click started the switch.
                if (sekme != null && _belgeSekmeleri.SelectedTab != sekme) _belgeSekmeleri.SelectedTab = sekme;
            }
            finally { _belgeDegistiriliyor = false; }
            // Cleared so the grid no longer shows an object from the previous drawing.
            ozellikGrid.SelectedObject = null;
            SekmeMetniniGuncelle(belge);
            TumPencereleriYenile();
            cizimPaneli1.Focus();
        }

        /// <summary>
        /// Returns false if the block edit cannot be ended, the user cancels, or saving fails. In
        /// each of these cases the document stays open.
        /// </summary>
        private bool BelgeyiKapat(CizimBelgesi belge)
        {
            if (!BlokDuzenlemesiniSonlandir("çizimi kapatmadan")) return false;
            // The document is activated first because the unsaved check and `AktifBelgeyiKaydet`
            // work on the panel and on `_aktifBelge`.
            if (belge != _aktifBelge) BelgeyeGec(belge);
            // A drawing with no objects closes without a prompt, even if it is flagged as changed.
            if (belge.Degisti && cizimPaneli1.Nesneler.Count > 0)
            {
                DialogResult cevap = MessageBox.Show(this, belge.Ad + " çiziminde kaydedilmemiş değişiklikler var. Kaydedilsin mi?",
                    "Kapat", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (cevap == DialogResult.Cancel) return false;
                if (cevap == DialogResult.Yes && !AktifBelgeyiKaydet()) return false;
            }
            // The index is taken before removal so the neighbour can be chosen afterwards. Closing
            // index 2 of 3 gives Min(2, 1) = 1, the new last document. Closing index 0 activates
            // the former second document.
            int indis = _belgeler.IndexOf(belge);
            _belgeler.Remove(belge);
            _belgeDegistiriliyor = true;
            try
            {
                TabPage sekme = BelgeSekmesi(belge);
                if (sekme != null) _belgeSekmeleri.TabPages.Remove(sekme);
            }
            finally { _belgeDegistiriliyor = false; }
            // Nulled so `BelgeyeGec` does not treat the closed document as active. Its
            // same-document early return and its block-edit check are then skipped.
            _aktifBelge = null;
            // Closing the last document starts a new one through `YeniBelge`.
            if (_belgeler.Count == 0) YeniBelge(null, null);
            else BelgeyeGec(_belgeler[Math.Min(indis, _belgeler.Count - 1)]);
            return true;
        }

        /// <summary>
        /// When `yeniSekme` is true the file opens in a new tab. When false, its objects are added
        /// to the active drawing.
        /// </summary>
        private void DosyaAc(bool yeniSekme)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = yeniSekme ? "Çizim Dosyası Aç" : "Aktif Çizime Dosya Ekle";
                dlg.Filter = "Çizim dosyaları (*.czm;*.dxf;*.dwg;*.ncz)|*.czm;*.dxf;*.dwg;*.ncz|" +
                    "XmlToValnetix Çizimi (*.czm)|*.czm|DXF (*.dxf)|*.dxf|AutoCAD DWG (*.dwg)|*.dwg|NetCAD (*.ncz)|*.ncz";
                if (dlg.ShowDialog(this) != DialogResult.OK) return;

                // CZM files are handled entirely by `CzmAc`, both for a new tab and for merging.
                if (string.Equals(Path.GetExtension(dlg.FileName), ".czm", StringComparison.OrdinalIgnoreCase))
                {
                    CzmAc(dlg.FileName, yeniSekme);
                    return;
                }

                List<CizimNesnesi> eklenenler;
                string bildiri = null;
                if (string.Equals(Path.GetExtension(dlg.FileName), ".ncz", StringComparison.OrdinalIgnoreCase))
                {
                    NczOkuyucu.Sonuc sonuc;
                    Cursor onceki = Cursor.Current;
                    Cursor.Current = Cursors.WaitCursor;
                    try
                    {
                        // The reader is given a factory that builds standalone `Tabaka` objects.
                        // The loop below replaces them with the panel's layers.
                        sonuc = NczOkuyucu.Oku(dlg.FileName,
                            (ad, renk) => new Tabaka { Ad = ad, Renk = renk });
                    }
                    catch (Exception ex)
                    {
                        // The wait cursor is restored before the error box so the dialog does not
                        // show it.
                        Cursor.Current = onceki;
                        MessageBox.Show(this, "NetCAD dosyası okunamadı: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    Cursor.Current = onceki;
                    // The new tab is created only after a successful read, so a failed read leaves
                    // no empty tab.
                    if (yeniSekme) YeniBelge(Path.GetFileName(dlg.FileName), dlg.FileName);
                    // Her tabaka bir kez eklenir; aynı tabakadaki objeler aynı eşe bağlanır.
                    Dictionary<Tabaka, Tabaka> kullanilan = new Dictionary<Tabaka, Tabaka>();
                    foreach (CizimNesnesi n in sonuc.Nesneler)
                    {
                        Tabaka t = n.Tabaka;
                        // Objects with no layer keep a null layer.
                        if (t == null) continue;
                        Tabaka mevcut;
                        if (!kullanilan.TryGetValue(t, out mevcut))
                            kullanilan[t] = mevcut = cizimPaneli1.TabakaBulVeyaEkle(t.Ad, t.Renk, true, false);
                        n.Tabaka = mevcut;
                    }
                    eklenenler = sonuc.Nesneler;
                    // Skipped object types are listed as two-digit hex codes with their counts,
                    // for example `0x1A×3`.
                    bildiri = "NetCAD " + sonuc.Surum + " dosyası açıldı: " + eklenenler.Count + " obje"
                            + (sonuc.AtlananToplam > 0
                                ? "; desteklenmeyen " + sonuc.AtlananToplam + " obje atlandı (tip "
                                  + string.Join(", ", sonuc.Atlanan.Select(tip => "0x" + tip.Key.ToString("X2") + "×" + tip.Value)) + ")."
                                : ".");
                }
                else
                {
                    netDxf.DxfDocument belge = CizimDosyasiOku(dlg.FileName);
                    // `CizimDosyasiOku` returns null when it could not read the file. The method
                    // then stops before any tab is created.
                    if (belge == null) return;
                    if (yeniSekme) YeniBelge(Path.GetFileName(dlg.FileName), dlg.FileName);

                    // A DXF layer counts as visible only if it is neither hidden nor frozen. Its
                    // lock state is carried over unchanged.
                    eklenenler = DxfIceAktarici.Ayikla(belge,
                        katman => cizimPaneli1.TabakaBulVeyaEkle(katman.Name, DxfIceAktarici.RenkCevir(katman.Color),
                            katman.IsVisible && !katman.IsFrozen, katman.IsLocked),
                        true, stil => cizimPaneli1.OlcuStiliBulVeyaEkle(stil));
                }

                // Objects are appended only after their layers have been remapped to the panel's
                // own layers.
                cizimPaneli1.Nesneler.AddRange(eklenenler);
                YeniNoktalaraTanimAnahtarlari(eklenenler);
                if (bildiri != null) KomutIpucu(bildiri);
                // For a new tab the view zooms to all objects and the history is cleared, so the
                // import itself cannot be undone. The document is also marked unchanged.
                if (yeniSekme)
                {
                    cizimPaneli1.TumObjeleriGoster();
                    cizimPaneli1.GecmisiTemizle();
                    _aktifBelge.Degisti = false;
                    SekmeMetniniGuncelle(_aktifBelge);
                }
                else
                {
                    // Çizim boşken eklendiyse objeleri görünür alana getir.
                    if (cizimPaneli1.Nesneler.Count == eklenenler.Count)
                        cizimPaneli1.TumObjeleriGoster();
                    // A merge goes through the panel's change tracking. The new-tab branch clears
                    // the history instead.
                    cizimPaneli1.DegisiklikKaydet();
                }
                cizimPaneli1.Invalidate();
            }
        }

        /// <summary>
        /// The dialog is shown for Save As, and also when the document has no path or a non-CZM
        /// path. A plain Save therefore never writes back to a DXF, DWG or NCZ source without
        /// asking.
        /// </summary>
        private bool AktifBelgeyiKaydet(bool farkliKaydet = false)
        {
            if (!BlokDuzenlemesiniSonlandir("çizimi kaydetmeden")) return false;
            string yol = _aktifBelge?.DosyaYolu;
            bool czmMi = yol != null && string.Equals(Path.GetExtension(yol), ".czm", StringComparison.OrdinalIgnoreCase);
            if (farkliKaydet || !czmMi)
            {
                // Suggested names: `proje/plan.dxf` becomes `proje/plan.czm`. An unsaved document
                // named `Çizim1` becomes `Çizim1.czm` with no folder.
                string onerilen = Path.ChangeExtension(yol ?? _aktifBelge?.Ad ?? "cizim", ".czm");
                using (SaveFileDialog dlg = new SaveFileDialog())
                {
                    dlg.Title = "Çizimi Kaydet";
                    dlg.Filter = "XmlToValnetix Çizimi - sıkıştırılmış, bütün objeler ve ayarlar (*.czm)|*.czm|DXF (*.dxf)|*.dxf|NetCAD 8.5 (*.ncz)|*.ncz";
                    dlg.FileName = Path.GetFileName(onerilen);
                    string klasor = Path.GetDirectoryName(onerilen);
                    // The dialog opens in the suggested folder only if that folder exists.
                    if (!string.IsNullOrEmpty(klasor) && Directory.Exists(klasor)) dlg.InitialDirectory = klasor;
                    if (dlg.ShowDialog(this) != DialogResult.OK) return false;
                    yol = dlg.FileName;
                }
            }

            string uzanti = Path.GetExtension(yol);
            bool dxfMi = string.Equals(uzanti, ".dxf", StringComparison.OrdinalIgnoreCase);
            bool nczMi = string.Equals(uzanti, ".ncz", StringComparison.OrdinalIgnoreCase);
            // Any extension other than .dxf or .ncz is written as CZM.
            string dosyaTuru = dxfMi ? "DXF" : nczMi ? "NCZ" : "CZM";
            Cursor onceki = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            Dictionary<string, int> atlananlar = null;
            NczYazici.Sonuc nczSonuc = null;
            try
            {
                // The DXF and NCZ writers return counts of objects, by type name, that the format
                // could not hold.
                if (dxfMi) atlananlar = DxfDisaAktarici.Kaydet(cizimPaneli1.Nesneler, yol);
                else if (nczMi)
                {
                    nczSonuc = NczYazici.Kaydet(cizimPaneli1.Nesneler, yol);
                    atlananlar = nczSonuc.Yazilamayanlar;
                }
                else CzmDosyasi.Kaydet(yol, CzmIcerigiAl());
            }
            catch (Exception ex)
            {
                Cursor.Current = onceki;
                MessageBox.Show(dosyaTuru + " dosyası kaydedilemedi: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            Cursor.Current = onceki;

            List<string> bildiriler = new List<string>();
            // Each problem becomes one paragraph of a single report. A save with nothing to report
            // shows only the command hint.
            if (atlananlar != null && atlananlar.Count > 0)
                bildiriler.Add("Şu objelerin " + dosyaTuru + " karşılığı olmadığı için yazılamadı:"
                    + Environment.NewLine + string.Join(Environment.NewLine, atlananlar.Select(y => "  " + y.Key + ": " + y.Value)));
            // At most 20 renamed layers are listed. When there are more, a closing line gives the
            // total.
            if (nczSonuc != null && nczSonuc.KisaltilanTabakalar.Count > 0)
                bildiriler.Add("NetCAD'de tabaka adı en çok 20 karakter olduğu için şu tabakalar kısaltıldı:"
                    + Environment.NewLine + string.Join(Environment.NewLine, nczSonuc.KisaltilanTabakalar.Take(20)
                        .Select(t => "  " + t.Key + " → " + t.Value))
                    + (nczSonuc.KisaltilanTabakalar.Count > 20
                        ? Environment.NewLine + "  ... (" + nczSonuc.KisaltilanTabakalar.Count + " tabaka)" : ""));
            if (nczSonuc != null && nczSonuc.SigmayanTabaka > 0)
                bildiriler.Add("NCZ en çok 256 tabaka tutabildiği için " + nczSonuc.SigmayanTabaka + " tabakanın objeleri \"0\" tabakasına yazıldı.");
            if (bildiriler.Count > 0)
                MessageBox.Show(dosyaTuru + " kaydedildi" + (nczSonuc != null ? " (" + nczSonuc.ObjeSayisi + " obje)" : "")
                    + ", ancak:" + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine + Environment.NewLine, bildiriler),
                    dosyaTuru + " Kaydet", MessageBoxButtons.OK, MessageBoxIcon.Information);

            // The path and name are updated even for DXF or NCZ. Because such a path is not CZM,
            // the next plain Save asks for a file again.
            if (_aktifBelge != null)
            {
                _aktifBelge.DosyaYolu = yol;
                _aktifBelge.Ad = Path.GetFileName(yol);
                _aktifBelge.Degisti = false;
                SekmeMetniniGuncelle(_aktifBelge);
            }
            KomutIpucu("Çizim kaydedildi: " + yol);
            return true;
        }

        /// <summary>
        /// Gathers the panel's collections, the view, the projection, the global project scale and
        /// the satellite settings for `CzmDosyasi.Kaydet`. `CzmAc` reads the same fields back.
        /// </summary>
        private CzmIcerik CzmIcerigiAl()
        {
            return new CzmIcerik
            {
                Nesneler = cizimPaneli1.Nesneler,
                Tabakalar = cizimPaneli1.Tabakalar,
                AktifTabaka = cizimPaneli1.AktifTabaka,
                OlcuStilleri = cizimPaneli1.OlcuStilleri,
                AktifOlcuStili = cizimPaneli1.AktifOlcuStili,
                Olcek = cizimPaneli1.Gorunum.Olcek,
                OfsetX = cizimPaneli1.Gorunum.OfsetX,
                OfsetY = cizimPaneli1.Gorunum.OfsetY,
                Sistem = _aktifSistem,
                Dilim = _aktifDilim,
                ProjeOlcegi = CizimAyarlari.ProjeOlcegi,
                YuzeyStilleri = cizimPaneli1.YuzeyStilleri,
                Stiller = cizimPaneli1.Stiller,
                HacimHesaplari = cizimPaneli1.HacimHesaplari,
                UyduAltligi = _uyduAltligi.Acik,
                UyduOpaklik = _uyduAltligi.Opaklik
            };
        }

        private void CzmAc(string yol, bool yeniSekme)
        {
            CzmIcerik icerik;
            Cursor onceki = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try { icerik = CzmDosyasi.Ac(yol); }
            catch (Exception ex)
            {
                Cursor.Current = onceki;
                MessageBox.Show(this, "CZM dosyası açılamadı: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Cursor.Current = onceki;

            // A missing object list or null entries in the file are tolerated and dropped here.
            List<CizimNesnesi> nesneler = (icerik.Nesneler ?? new List<CizimNesnesi>()).Where(n => n != null).ToList();
            foreach (CizimNesnesi n in nesneler)
            {
                // Selection and route highlighting are reset so the drawing opens with nothing
                // selected.
                n.Secili = false;
                GuzergahNesnesi g = n as GuzergahNesnesi;
                if (g != null) g.VurguluParca = -1;
            }

            if (!yeniSekme)
            {
                // Aktif çizime ekle - tabakaları/ölçü stillerini eşleştir.
                TabakalariAktifBelgeyeBagla(nesneler);
                cizimPaneli1.Nesneler.AddRange(nesneler);
                cizimPaneli1.DegisiklikKaydet();
                cizimPaneli1.Invalidate();
                KomutIpucu(nesneler.Count + " obje eklendi: " + Path.GetFileName(yol));
                return;
            }

            // `YeniBelge` runs first so the state loaded below belongs to the new document.
            YeniBelge(Path.GetFileName(yol), yol);
            CizimPaneli.BelgeDurumu durum = new CizimPaneli.BelgeDurumu
            {
                AktifTabaka = icerik.AktifTabaka,
                AktifOlcuStili = icerik.AktifOlcuStili,
                Olcek = icerik.Olcek > 0 ? icerik.Olcek : 1.0,
                OfsetX = icerik.OfsetX,
                OfsetY = icerik.OfsetY
            };
            durum.Nesneler.AddRange(nesneler);
            durum.Tabakalar.AddRange((icerik.Tabakalar ?? new List<Tabaka>()).Where(t => t != null));
            durum.OlcuStilleri.AddRange((icerik.OlcuStilleri ?? new List<OlcuStili>()).Where(s => s != null));
            // When the file has no surface styles, the built-in set is used. The first style takes
            // the file's major/minor grid fields. An interval of zero or less keeps the built-in
            // default.
            if (icerik.YuzeyStilleri != null)
                durum.YuzeyStilleri.AddRange(icerik.YuzeyStilleri.Where(s => s != null));
            else
            {
                durum.YuzeyStilleri.AddRange(YuzeyStili.HazirStiller());
                YuzeyStili varsayilan = durum.YuzeyStilleri[0];
                varsayilan.MajorGoster = icerik.MajorGoster;
                varsayilan.MajorAralik = icerik.MajorAralik > 0 ? icerik.MajorAralik : varsayilan.MajorAralik;
                varsayilan.MajorRenk = icerik.MajorRenk;
                varsayilan.MinorGoster = icerik.MinorGoster;
                varsayilan.MinorAralik = icerik.MinorAralik > 0 ? icerik.MinorAralik : varsayilan.MinorAralik;
                varsayilan.MinorRenk = icerik.MinorRenk;
            }
            durum.Stiller.AddRange((icerik.Stiller ?? new List<CizimStili>()).Where(s => s != null));
            durum.HacimHesaplari.AddRange((icerik.HacimHesaplari ?? new List<HacimHesabi>()).Where(h => h != null));
            cizimPaneli1.BelgeDurumunuYukle(durum);
            _aktifSistem = icerik.Sistem;
            _aktifDilim = icerik.Dilim;
            _uyduAltligi.Acik = icerik.UyduAltligi;
            _uyduAltligi.Opaklik = icerik.UyduOpaklik;
            koordinatSistemiLabel.Text = ProjeksiyonBilgisi.TamAdGetir(_aktifSistem, _aktifDilim);
            // The project scale is a global setting. It changes only when the file stores a
            // positive value.
            if (icerik.ProjeOlcegi > 0) { CizimAyarlari.ProjeOlcegi = icerik.ProjeOlcegi; OlcekEtiketiniGuncelle(); }
            // History is cleared so undo cannot go back past the opened file.
            cizimPaneli1.GecmisiTemizle();
            _aktifBelge.Degisti = false;
            SekmeMetniniGuncelle(_aktifBelge);
            TumPencereleriYenile();
            cizimPaneli1.Invalidate();
        }

        /// <summary>Aktif çizime eklenen objelerin tabaka/stil/blok ağacı aktif
        /// belgedeki tanım örnekleriyle eşleştirilir.</summary>
        private void TabakalariAktifBelgeyeBagla(IEnumerable<CizimNesnesi> nesneler)
        {
            foreach (CizimNesnesi n in nesneler)
            {
                Tabaka t = n.Tabaka;
                // Layers already in the panel are left alone. Any other layer is matched or
                // created by name through `TabakaBulVeyaEkle`.
                if (t != null && !cizimPaneli1.Tabakalar.Contains(t))
                {
                    Tabaka mevcut = cizimPaneli1.TabakaBulVeyaEkle(t.Ad, t.Renk, t.Gorunur, t.Kilitli);
                    // A line weight is copied only when the matched layer has none, so an existing
                    // layer keeps its own.
                    if (mevcut.CizgiKalinligi <= 0) mevcut.CizgiKalinligi = t.CizgiKalinligi;
                    n.Tabaka = mevcut;
                }
                BlokNesnesi blok = n as BlokNesnesi;
                // Block contents are processed recursively so nested items also end up on the
                // active drawing's layers.
                if (blok != null) TabakalariAktifBelgeyeBagla(blok.Ogeler);
                IOlcuStilli stilli = n as IOlcuStilli;
                // Dimension styles not found in the panel are replaced by the panel's matching or
                // newly added style.
                if (stilli != null && stilli.Stil != null && !cizimPaneli1.OlcuStilleri.Contains(stilli.Stil))
                    stilli.Stil = cizimPaneli1.OlcuStiliBulVeyaEkle(stilli.Stil);
            }
        }
    }
}
