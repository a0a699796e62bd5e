/*
 * Partial form code that finds a similarity transform between two blocks and adds raster images
 * through a GDAL-backed loader. It also starts and places cross-section sheet objects, writes
 * those sheets to PDF, and builds the tool area palette. BlokDonusumuBul works only on its two
 * arguments. The other methods act on cizimPaneli1's object list and on form fields. Cross-section
 * sheets take several steps: the start command picks a corridor or alignment, either at once or
 * through a later click. A settings dialog follows, then a deferred callback in _tabloYerlestir
 * creates the object at the clicked point. The tool area is refreshed by a timer that reads a
 * dirty flag raised by panel events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Arayuz;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    public partial class CizimEkrani : Form
    {
        /// <summary>
        /// kaynak'taki her şekil, hedef'teki aynı sırayla eşleşiyorsa ve aralarında döndürme+taşıma+
        /// eşit ölçek ile (istenirse aynalamayla) geçiş varsa o dönüşüm döner. Öğe sayısı ve türleri
        /// birebir tutmadan eşleşme sayılmaz.
        /// </summary>
        private static bool BlokDonusumuBul(BlokNesnesi kaynak, BlokNesnesi hedef, out Donusum donusum)
        {
            // Set to null first so every false return leaves the out value null.
            donusum = null;
            if (kaynak.Ogeler.Count != hedef.Ogeler.Count)
                return false;
            // Types are compared by position, so the same shapes listed in a different order do
            // not match.
            for (int i = 0; i < kaynak.Ogeler.Count; i++)
                if (kaynak.Ogeler[i].GetType() != hedef.Ogeler[i].GetType())
                    return false;

            // Points are paired by index; a block with no end points, or lists of different
            // length, cannot match.
            var nk = kaynak.UcNoktalariTam().ToList();
            var ng = hedef.UcNoktalariTam().ToList();
            if (nk.Count == 0 || nk.Count != ng.Count)
                return false;

            // Centroids of both point sets; for example source points (0,0) and (2,0) give (1,0).
            double ax = 0, ay = 0, bx = 0, by = 0;
            for (int i = 0; i < nk.Count; i++)
            {
                ax += nk[i][0]; ay += nk[i][1];
                bx += ng[i][0]; by += ng[i][1];
            }
            ax /= nk.Count; ay /= nk.Count; bx /= ng.Count; by /= ng.Count;

            // Ağırlık merkezine göre dönüştürülen kaynak noktalarının hedeften en büyük sapması
            // (ayna halinde y ekseni ters çevrilir)
            double EnBuyukSapma(double re, double im, bool ayna)
            {
                // Treats (re, im) as a complex factor: each centred source point is multiplied by
                // it (rotation by atan2(im, re) and scaling by its magnitude) and compared to the
                // centred target point. The error is |dx|+|dy|, and the largest over all points is
                // returned.
                double en = 0;
                for (int i = 0; i < nk.Count; i++)
                {
                    double vx = nk[i][0] - ax;
                    double vy = (nk[i][1] - ay) * (ayna ? -1 : 1);
                    double rx = re * vx - im * vy;
                    double ry = re * vy + im * vx;
                    en = Math.Max(en, Math.Abs(rx - (ng[i][0] - bx)) + Math.Abs(ry - (ng[i][1] - by)));
                }
                return en;
            }

            // En küçük kareler benzerlik dönüşümü (p,q): düz ve aynalı hal için ayrı ayrı
            double snk = 0, cd = 0, sd = 0, cax = 0, cfar = 0, daTop = 0;
            // Least-squares factors. Direct case: p+iq = Σ b·conj(a) / Σ|a|². Mirrored case: a's y
            // is negated first, giving cax and cfar. daTop is the largest centred target
            // coordinate and scales the tolerance.
            for (int i = 0; i < nk.Count; i++)
            {
                double ax2 = nk[i][0] - ax, ay2 = nk[i][1] - ay;
                double bx2 = ng[i][0] - bx, by2 = ng[i][1] - by;
                snk += ax2 * ax2 + ay2 * ay2;
                cd += bx2 * ax2 + by2 * ay2;
                sd += by2 * ax2 - bx2 * ay2;
                cax += bx2 * ax2 - by2 * ay2;
                cfar += bx2 * ay2 + by2 * ax2;
                daTop = Math.Max(daTop, Math.Max(Math.Abs(bx2), Math.Abs(by2)));
            }

            double p = 1, q = 0, p2 = 1, q2 = 0;
            // If every source point sits at its centroid, snk is about zero: the factor stays
            // identity and the mirrored case is ruled out with MaxValue.
            if (snk > 1e-18)
            {
                p = cd / snk;
                q = sd / snk;
                p2 = cax / snk;
                q2 = cfar / snk;
            }
            // Example: source (0,0),(2,0) and target (10,10),(10,14) give p=0, q=2 and zero error
            // in both cases. With the tie the direct transform is kept, at 90° and scale 2.
            double dogru = EnBuyukSapma(p, q, false);
            double ayna0 = snk > 1e-18 ? EnBuyukSapma(p2, q2, true) : double.MaxValue;
            // Mirroring is chosen only when it is strictly better.
            bool aynali = ayna0 < dogru;
            double pb = aynali ? p2 : p, qb = aynali ? q2 : q;
            double cap = Math.Sqrt(pb * pb + qb * qb);
            // A near-zero scale would collapse the block to a point, so it is rejected.
            if (cap < 1e-12)
                return false;
            double sapma = Math.Min(dogru, ayna0);
            // Tolerance grows with the target extent: daTop=500 gives 0.005, and anything under 1
            // gives 1e-5.
            double tol = 1e-5 * Math.Max(1, daTop);
            if (sapma > tol)
                return false;
            // The mirror is the y negation used in EnBuyukSapma, applied before rotation, so
            // AynaAcisi is 0.
            donusum = new Donusum
            {
                KaynakX = ax, KaynakY = ay, HedefX = bx, HedefY = by,
                Aci = Math.Atan2(qb, pb), Olcek = cap, Aynali = aynali, AynaAcisi = 0
            };
            return true;
        }

        /// <summary>
        /// Adds a separator and the raster import item to the import menu.
        /// </summary>
        private void RasterKomutlariniKur()
        {
            iceAktarMenuItem.DropDownItems.Add(new ToolStripSeparator());
            iceAktarMenuItem.DropDownItems.Add(new ToolStripMenuItem("Raster Resim Ekle (TIF/ECW)...", null, (s, e) => RasterResimEkle())
            {
                ToolTipText = "GeoTIFF, ECW ya da JPEG2000 ortofoto/yükseklik modelini koordinatına göre çizime ekler (resim dosyaya gömülmez, yolu saklanır)"
            });
        }

        private void RasterResimEkle()
        {
            string[] dosyalar;
            using (var dlg = new OpenFileDialog
            {
                Title = "Raster Resim Seçin",
                Filter = "Raster Resimler (*.tif;*.tiff;*.ecw;*.jp2)|*.tif;*.tiff;*.ecw;*.jp2|GeoTIFF (*.tif;*.tiff)|*.tif;*.tiff|ECW (*.ecw)|*.ecw|JPEG2000 (*.jp2)|*.jp2|Tüm Dosyalar (*.*)|*.*",
                Multiselect = true
            })
            {
                // Cancelling the dialog leaves the drawing unchanged.
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                dosyalar = dlg.FileNames;
            }

            var yeni = new System.Collections.Generic.List<RasterResimNesnesi>();
            var uyarilar = new System.Collections.Generic.List<string>();
            // Each file is opened separately. A failed file only adds a warning and is skipped, so
            // the others are still added.
            foreach (var dosya in dosyalar)
            {
                XmlToValnetix.Cizim.RasterKaynagi kaynak = RasterKaynaginiAc(dosya, uyarilar);
                if (kaynak == null)
                    continue;
                var resim = RasterResimNesnesi.Olustur(kaynak);
                // An image with no location is still added, at the origin, and a warning is
                // recorded.
                if (!kaynak.KonumVar)
                    uyarilar.Add(Path.GetFileName(dosya) + ": koordinat bilgisi yok (GeoTIFF etiketi ya da dünya dosyası bulunamadı); 0,0'a, piksel boyu 1 olarak yerleştirildi.");
                yeni.Add(resim);
            }

            if (yeni.Count > 0)
            {
                // Resimler en alta, var olan resimlerin ardına eklenir; tabaka yönetimi açıksa
                // RESIM katmanına konur
                Tabaka tabaka = cizimPaneli1.TabakalarAcik ? cizimPaneli1.TabakaBulVeyaEkle("RESIM", Color.Gray, gorunur: true, kilitli: false) : null;
                int ekle = 0;
                // Finds the end of the leading run of raster objects. For [R, R, Line, R] the
                // insert index is 2, so new images follow the existing leading rasters in
                // selection order.
                while (ekle < cizimPaneli1.Nesneler.Count && cizimPaneli1.Nesneler[ekle] is RasterResimNesnesi)
                    ekle++;
                foreach (var r in yeni)
                {
                    r.Tabaka = tabaka;
                    cizimPaneli1.Nesneler.Insert(ekle++, r);
                }
                // Zooms to the new images, records the change and redraws.
                cizimPaneli1.Yakinlastir(yeni, 1);
                cizimPaneli1.DegisiklikKaydet();
                cizimPaneli1.Invalidate();
            }

            if (uyarilar.Count > 0)
            {
                var ileti = new System.Text.StringBuilder();
                // The count line appears only if something was added. The icon is Information in
                // that case and Warning when every file failed.
                if (yeni.Count > 0)
                    ileti.AppendLine(yeni.Count + " resim eklendi.").AppendLine();
                foreach (var u in uyarilar)
                    ileti.AppendLine(u);
                MessageBox.Show(this, ileti.ToString(), "Raster Resim Ekle", MessageBoxButtons.OK, yeni.Count > 0 ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Raster dosyasını açar. GDAL bulunamazsa kullanıcıya GDAL klasörünü seçtirip yeniden dener;
        /// açılamayan dosya için uyarilar'a bir satır eklenir ve null döner.
        /// </summary>
        private XmlToValnetix.Cizim.RasterKaynagi RasterKaynaginiAc(string dosya, List<string> uyarilar)
        {
            // Repeats the open after the user chooses a GDAL folder; the loop ends only through a
            // return.
            while (true)
            {
                try
                {
                    Cursor = Cursors.WaitCursor;
                    // The finally block restores the cursor on every exit, including each retry
                    // pass.
                    return XmlToValnetix.Cizim.RasterKaynagi.Ac(dosya);
                }
                catch (GdalKaynagi.GdalYokException ex)
                {
                    Cursor = Cursors.Default;
                    // Declining the folder prompt records a warning and gives up on this file.
                    if (MessageBox.Show(this, Path.GetFileName(dosya) + " GDAL ile açılır." + Environment.NewLine + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + "GDAL'ın bulunduğu klasörü (gdal*.dll; ör. C:\\OSGeo4W\\bin ya da QGIS'in bin klasörü) seçmek ister misiniz?", "Raster Resim Ekle", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    {
                        uyarilar.Add(Path.GetFileName(dosya) + ": GDAL bulunamadığı için açılamadı.");
                        return null;
                    }
                    using (var dlg = new FolderBrowserDialog { Description = "GDAL DLL'inin (gdal*.dll) bulunduğu klasörü seçin" })
                    {
                        if (dlg.ShowDialog(this) != DialogResult.OK)
                        {
                            uyarilar.Add(Path.GetFileName(dosya) + ": GDAL bulunamadığı için açılamadı.");
                            return null;
                        }
                        // If the folder is rejected, an explanation is shown and the loop tries
                        // again, which leads back to the same prompt.
                        if (!GdalKaynagi.KlasorAyarla(dlg.SelectedPath, out string hata))
                            MessageBox.Show(this, "Seçilen klasörde kullanılabilir GDAL bulunamadı." + (string.IsNullOrEmpty(hata) ? "" : Environment.NewLine + hata), "Raster Resim Ekle", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure becomes a "file: message" warning line.
                    uyarilar.Add(Path.GetFileName(dosya) + ": " + ex.Message);
                    return null;
                }
                finally
                {
                    Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Adds the cross-section sheet command to the alignment menu.
        /// </summary>
        private void PaftaKomutlariniKur()
        {
            yolMenuItem.DropDownItems.Add(new ToolStripMenuItem("Enkesit Paftaları...", null, (s, e) => EnkesitPaftalariBaslat())
            {
                ToolTipText = "Koridor kesitlerini (koridor yoksa güzergah boyunca yüzeylerin kesitlerini) kağıt boyutu ve ölçeğe göre paftalara dizer; çizime yerleştirir ya da sayfa sayfa PDF'e yazar"
            });
        }

        private void EnkesitPaftalariBaslat()
        {
            KomutuBitir();
            SonKomutuKaydet("Enkesit Paftaları", EnkesitPaftalariBaslat);

            var koridorlar = cizimPaneli1.Nesneler.OfType<KoridorNesnesi>().ToList();
            // Alignments with no Parcalar are ignored throughout this command.
            var guzergahlar = cizimPaneli1.Nesneler.OfType<GuzergahNesnesi>().Where(g => g.Parcalar.Count > 0).ToList();
            if (koridorlar.Count == 0 && guzergahlar.Count == 0)
            {
                MessageBox.Show(this, "Çizimde koridor ya da güzergah yok. Enkesit paftaları koridorun kesitlerinden ya da güzergah boyunca yüzeylerin kesitlerinden üretilir.", "Enkesit Paftaları", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Seçili tek koridor / güzergah varsa hiç sormadan onunla çalışılır
            var secili = cizimPaneli1.Nesneler.Where(n => n.Secili).Take(2).ToList();
            if (secili.Count == 1 && secili[0] is KoridorNesnesi sk)
            {
                EnkesitPaftalariAc(sk);
                return;
            }
            if (secili.Count == 1 && secili[0] is GuzergahNesnesi sg && sg.Parcalar.Count > 0)
            {
                EnkesitPaftalariniGuzergahlaAc(sg);
                return;
            }
            // A lone corridor is used when every non-empty alignment is that corridor's own
            // Guzergah; this also holds when there are no alignments.
            if (koridorlar.Count == 1 && guzergahlar.All(g => g == koridorlar[0].Guzergah))
            {
                // Çizimde tek koridor varsa sormadan onun kesitleri paftalanır
                EnkesitPaftalariAc(koridorlar[0]);
                return;
            }
            if (koridorlar.Count == 0 && guzergahlar.Count == 1)
            {
                // Koridor yoksa ve tek güzergah varsa sormadan onunla çalışılır
                EnkesitPaftalariniGuzergahlaAc(guzergahlar[0]);
                return;
            }

            // Otherwise the form waits for a pick. These fields hold the command name and the
            // callbacks for a picked corridor or alignment.
            _koridorBekleniyor = true;
            _koridorKomutAdi = "Enkesit Paftaları";
            _koridorKomutu = EnkesitPaftalariAc;
            _koridorGuzergahKomutu = EnkesitPaftalariniGuzergahlaAc;
            cizimPaneli1.NoktaAlmayaBasla(true);
            cizimPaneli1.Focus();
            KomutIpucu("Enkesit Paftaları: kesitleri paftalanacak koridoru ya da yüzey kesitleri alınacak güzergahı tıklayın (Esc: vazgeç).");
        }

        /// <summary>
        /// Paftalarda kullanılabilecek yüzeyler: çizimde hacim kaynağı olmayan bütün yüzeyler.
        /// </summary>
        private List<YuzeyNesnesi> PaftaYuzeyleri()
        {
            // Surfaces with a HacimKaynagi are left out.
            return cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>().Where(y => y.HacimKaynagi == null).ToList();
        }

        private void EnkesitPaftalariAc(KoridorNesnesi koridor)
        {
            if (koridor == null) return;
            // Starts from a copy of the last settings so dialog edits cannot change the remembered
            // defaults.
            var baslangic = _sonPaftaAyari.Kopyala();
            var simdikiYuzeyler = PaftaYuzeyleri().Select(YuzeyBoykesiti.YuzeyAdiAl).ToList();
            // Keeps only those surface names from the last settings that still exist in the
            // drawing, compared ignoring case.
            baslangic.YuzeyleriAyarla(baslangic.YuzeyAdlari().Where(a => simdikiYuzeyler.Contains(a, System.StringComparer.OrdinalIgnoreCase)), OgeGosterimi.Gizle);
            EnkesitPaftalariniAc(koridor, null, baslangic, "Enkesitler - " + koridor.Ad);
        }

        /// <summary>
        /// Koridorsuz, doğrudan güzergah üzerinden paftalama: seçili yüzeyler (seçili yoksa hepsi)
        /// kesitlere alınır; hiçbir yüzey görünür değilse ilki bant olarak gösterilir.
        /// </summary>
        private void EnkesitPaftalariniGuzergahlaAc(GuzergahNesnesi guzergah)
        {
            if (guzergah == null) return;
            var yuzeyler = PaftaYuzeyleri();
            var secili = yuzeyler.Where(y => y.Secili).ToList();
            var baslangic = _sonPaftaAyari.Kopyala();
            // Selected surfaces are used if any exist, otherwise all of them.
            baslangic.YuzeyleriAyarla((secili.Count > 0 ? secili : yuzeyler).Select(YuzeyBoykesiti.YuzeyAdiAl), OgeGosterimi.Gizle);
            // The first surface entry in Ogeler order is the one switched to Bant.
            var ilkYuzey = baslangic.Ogeler.FirstOrDefault(o => o.YuzeyMi);
            if (ilkYuzey != null && !baslangic.Ogeler.Any(o => o.YuzeyMi && o.Gosterim != OgeGosterimi.Gizle))
                ilkYuzey.Gosterim = OgeGosterimi.Bant;
            EnkesitPaftalariniAc(null, guzergah, baslangic, "Enkesitler - " + guzergah.Ad);
        }

        private void EnkesitPaftalariniAc(KoridorNesnesi koridor, GuzergahNesnesi guzergah, KesitPaftaAyari baslangic, string paftaAdi)
        {
            KesitPaftaAyari ayar;
            // The fourth argument is false here and true when existing sheets are edited.
            using (var form = new KesitPaftaForm(koridor, guzergah, baslangic, false, PaftaYuzeyleri()))
            {
                if (form.ShowDialog(this) != DialogResult.OK)
                    return;
                ayar = form.Ayar;
            }
            // A copy is remembered so the next run starts from these settings.
            _sonPaftaAyari = ayar.Kopyala();
            // Deferred with BeginInvoke so the placement step starts after the dialog has closed
            // and the current message is handled.
            BeginInvoke(new Action(() =>
            {
                KomutuBitir();
                // Runs with the clicked point and creates the sheet object there. Guzergah is set
                // only when there is no corridor.
                _tabloYerlestir = (x, y) =>
                {
                    var paftalar = new KesitPaftalariNesnesi
                    {
                        Koridor = koridor,
                        Guzergah = koridor == null ? guzergah : null,
                        Ayar = ayar,
                        KonumX = x,
                        KonumY = y,
                        Ad = paftaAdi,
                        Tabaka = cizimPaneli1.TabakaBulVeyaEkle("ENKESIT_PAFTA", Color.White, true, false)
                    };
                    cizimPaneli1.Nesneler.Add(paftalar);
                    cizimPaneli1.DegisiklikKaydet();
                    // Zooms to the new object with a margin of 20.
                    cizimPaneli1.Yakinlastir(new CizimNesnesi[] { paftalar }, 20);
                    cizimPaneli1.Invalidate();
                    KomutIpucu(paftalar.PaftaSayisi + " enkesit paftası yerleştirildi (" + paftalar.KesitSayisi + " kesit). " + (koridor != null ? "Koridor" : "Güzergah") + " ya da yüzeyler değişince enkesit paftaları kendiliğinden güncellenir.");
                };
                cizimPaneli1.NoktaAlmayaBasla(false);
                cizimPaneli1.Focus();
                KomutIpucu("Enkesit Paftaları: ilk enkesit paftasının sol alt köşesini tıklayın (Esc: vazgeç).");
            }));
        }

        private void PaftaAyarlariniAc(KesitPaftalariNesnesi paftalar)
        {
            // Does nothing without sheets or a Kaynak.
            if (paftalar?.Kaynak == null) return;
            using (var form = new KesitPaftaForm(paftalar.Koridor, paftalar.Guzergah, paftalar.Ayar, true, PaftaYuzeyleri()))
            {
                if (form.ShowDialog(this) != DialogResult.OK)
                    return;
                // The new settings replace those on the object, and a copy becomes the default for
                // later runs.
                paftalar.Ayar = form.Ayar;
                _sonPaftaAyari = form.Ayar.Kopyala();
            }
            ozellikGrid.Refresh();
            cizimPaneli1.Invalidate();
            // Refreshes the property grid and the drawing, then marks the document as changed.
            BelgeyiDegisti();
        }

        /// <summary>
        /// Enkesit paftalarını sayfa sayfa bir PDF dosyasına yazar; istenirse dosyayı açar.
        /// </summary>
        private void PaftalariPdfeYaz(KesitPaftalariNesnesi paftalar)
        {
            // Does nothing when there is no sheet list or it is empty.
            var paftaListesi = paftalar?.Paftalar();
            if (paftaListesi == null || paftaListesi.Count == 0)
                return;
            // Each invalid file-name character splits the name and the parts are joined with "_",
            // so "A:/B" becomes "A__B". A null name becomes "Enkesitler".
            string ad = string.Join("_", (paftalar.Ad ?? "Enkesitler").Split(Path.GetInvalidFileNameChars()));
            using (var dlg = new SaveFileDialog
            {
                Title = "Enkesit Paftalarını PDF Olarak Kaydet",
                Filter = "PDF (*.pdf)|*.pdf",
                FileName = ad + ".pdf"
            })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                try
                {
                    Cursor = Cursors.WaitCursor;
                    // On failure an error message is shown and the method returns before offering
                    // to open the file.
                    PdfYazici.Yaz(dlg.FileName, paftaListesi, paftalar.Ad);
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(this, "PDF yazılamadı: " + ex.Message, "Enkesit Paftaları", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                finally
                {
                    Cursor = Cursors.Default;
                }
                KomutIpucu(paftaListesi.Count + " sayfalık PDF kaydedildi: " + dlg.FileName);
                if (MessageBox.Show(this, paftaListesi.Count + " sayfalık PDF kaydedildi. Açılsın mı?", "Enkesit Paftaları", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                {
                    try
                    {
                        // Shell execute opens the PDF with the program associated with .pdf.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dlg.FileName) { UseShellExecute = true });
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show(this, "PDF açılamadı: " + ex.Message, "Enkesit Paftaları", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Solda duran araç alanı paletini kurar: Gezgin, Ayarlar, Ölçme ve Araç Kutusu sekmeleri;
        /// Görünüm menüsüne aç/kapat öğesi eklenir ve liste zamanlayıcıyla tazelenir.
        /// </summary>
        private void AracAlaniniKur()
        {
            // Each tab receives a method that supplies its nodes.
            _aracAlani = new AracAlaniPaneli { Width = 290 };
            _aracAlani.SekmeEkle("Gezgin", GezginDugumleri);
            _aracAlani.SekmeEkle("Ayarlar", AyarDugumleri);
            _aracAlani.SekmeEkle("Ölçme", OlcmeDugumleri);
            _aracAlani.SekmeEkle("Araç Kutusu", AracKutusuDugumleri);

            // AracAlaniSirasi is passed so the palette can compute its position among the form's
            // controls.
            _aracAlaniPaleti = new YuzenPanel(this, _aracAlani, _aracAlani.Baslik, "Araç Alanı", DockStyle.Left, AracAlaniSirasi);
            _aracAlani.KapatTiklandi += (s, e) => _aracAlaniPaleti.Kapat();
            _aracAlaniPaleti.Kapandi += (s, e) => cizimPaneli1.Focus();

            // Görünüm menüsüne "Araç Alanı" ekle (Özellikler Penceresi'nden hemen sonra)
            var gorunumMenu = UstMenu("Görünüm");
            if (gorunumMenu != null)
            {
                var aracMenuOgesi = new ToolStripMenuItem("Araç Alanı (Toolspace)", null, (s, e) => _aracAlaniPaleti.AcKapat())
                {
                    ToolTipText = "Noktalar, yüzeyler, güzergahlar, ayarlar ve komutlar paleti"
                };
                // The check mark is synced each time the menu opens.
                gorunumMenu.DropDownOpening += (s, e) => aracMenuOgesi.Checked = _aracAlaniPaleti.Acik;
                var ozellik = gorunumMenu.DropDownItems.OfType<ToolStripMenuItem>().FirstOrDefault(m => m.Text == "Özellikler Penceresi");
                // Inserted right after "Özellikler Penceresi" if found, otherwise at the end.
                int at = ozellik != null ? gorunumMenu.DropDownItems.IndexOf(ozellik) + 1 : gorunumMenu.DropDownItems.Count;
                gorunumMenu.DropDownItems.Insert(at, aracMenuOgesi);
            }

            // Geçmiş/nesne listesi değişince liste bir sonraki yoklamada tazelenir
            cizimPaneli1.GecmisDegisti += (s, e) => _aracAlaniListesiKirli = true;
            cizimPaneli1.NesnelerGuncellendi += (s, e) => _aracAlaniListesiKirli = true;
            _aracAlaniZamanlayici.Tick += (s, e) => AracAlaniniGuncelle(false);
            _aracAlaniZamanlayici.Start();
            // Form kapanınca yoklama durur
            FormClosed += (s, e) => _aracAlaniZamanlayici.Stop();

            _aracAlaniPaleti.Yapistir();
        }

        /// <summary>
        /// Araç alanının <see cref="Control.Controls"/> sırasındaki yeri: Fill ile yerleşen denetimlerin
        /// ve özellikler panelinin hemen ardı.
        /// </summary>
        private int AracAlaniSirasi()
        {
            // Example: a Fill control at index 3 and ozelliklerPaneli at index 5 give 6. Splitters
            // and the tool area itself are skipped, and with no match the result is 1.
            int yer = 0;
            foreach (Control kontrol in Controls)
                if (kontrol != _aracAlani && !(kontrol is Splitter) &&
                    (kontrol.Dock == DockStyle.Fill || kontrol == ozelliklerPaneli))
                    yer = Math.Max(yer, Controls.GetChildIndex(kontrol));
            return yer + 1;
        }

        /// <summary>
        /// Araç alanındaki ağacın içeriğini günceller. <paramref name="zorla"/> verilmediğinde ağaç
        /// yalnızca imzası değişince yeniden kurulur; imza aynıysa ve liste kirliyse yalnızca liste
        /// tazelenir. Palet kapalıyken ya da form gizli/simge durumundayken bir şey yapılmaz.
        /// </summary>
        private void AracAlaniniGuncelle(bool zorla)
        {
            if (_aracAlani == null || !_aracAlaniPaleti.Acik || !Visible || WindowState == FormWindowState.Minimized)
                return;
            // A full rebuild also clears the dirty flag, because it covers the list refresh.
            string imza = AracAlaniImzasi();
            if (zorla || imza != _aracAlaniImzasi)
            {
                _aracAlaniImzasi = imza;
                _aracAlaniListesiKirli = false;
                _aracAlani.Yenile();
                return;
            }
            if (_aracAlaniListesiKirli)
            {
                // İmza değişmese de liste kirliyse tazele
                _aracAlaniListesiKirli = false;
                _aracAlani.ListeyiTazele();
            }
        }
    }
}
