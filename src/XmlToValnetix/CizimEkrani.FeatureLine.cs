/*
 * Builds the Feature Line commands of the drawing screen: the menu, picking which feature line the
 * height editor and quick profile act on, and four ways to create feature lines. Interactive
 * drawing works one click at a time. Each click in FeatureLineNoktasi opens an elevation dialog
 * and appends an [x, y, z] point to _komutNoktalari. Cancelling that dialog calls
 * FeatureLineTamamla, which turns the collected points into one feature line. The _fl fields hold
 * the last choices across clicks and runs. Conversion from objects or from an alignment can yield
 * several lines at once, named through YeniFeatureLineAdi so that names in the same batch do not
 * clash.
 */
using System;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.PropertyGridInternal;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Policy;
using System.Security.Principal;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    public partial class CizimEkrani
    {
        /// <summary>
        /// Adds the Feature Line submenu and also wires the shared hooks: the surface provider for
        /// quick profiles, and refreshing open height editors whenever history or the object list
        /// changes.
        /// </summary>
        private void FeatureLineMenuleriniOlustur(ToolStripMenuItem cokluDogruOgesi)
        {
            ToolStripMenuItem feature = new ToolStripMenuItem("Feature Line");
            feature.DropDownItems.Add(new ToolStripMenuItem("Feature Line Oluştur", null, (s, e) => KomutBaslat(DuzenKomutu.FeatureLineCiz))
            {
                ToolTipText = "Kotlu 3B hat çizer: ilk noktanın kotu, sonrakilerin eğimi / kotu / kot farkı ya da yüzeyden kotu sorulur."
            });
            feature.DropDownItems.Add(new ToolStripMenuItem("Objelerden Oluştur", null, (s, e) => KomutBaslat(DuzenKomutu.FeatureLineObjeden))
            {
                ToolTipText = "Seçili çizgi, yay ve çoklu doğrulardan; uç uca bağlı olanlar tek feature line olur, kotlar korunur."
            });
            feature.DropDownItems.Add(new ToolStripMenuItem("Güzergahtan Oluştur...", null, (s, e) => GuzergahtanFeatureLine())
            {
                ToolTipText = "Güzergahın yatay geometrisinden; kotlar seçilen profilden (proje hattı ya da yüzey boykesiti)."
            });
            feature.DropDownItems.Add(new ToolStripMenuItem("Koridordan Oluştur...", null, (s, e) => KoridordanFeatureLineBaslat())
            {
                ToolTipText = "Koridorun seçilen öznitelik çizgilerinden."
            });
            feature.DropDownItems.Add(new ToolStripSeparator());
            feature.DropDownItems.Add(new ToolStripMenuItem("Yükseklik Editörü...", null, (s, e) => YukseklikEditorunuAc(SeciliFeatureLine(true))));
            feature.DropDownItems.Add(new ToolStripMenuItem("Hızlı Profil Oluştur", null, (s, e) => HizliProfilYerlestir(SeciliFeatureLine(true))));
            // Inserts the submenu directly after the polyline item; if that item is not in the
            // menu, IndexOf gives -1 and the submenu goes to position 0.
            cizimMenuItem.DropDownItems.Insert(cizimMenuItem.DropDownItems.IndexOf(cokluDogruOgesi) + 1, feature);
            // The delegate enumerates the panel's surfaces each time it is called, so surfaces
            // added later are included.
            HizliProfilNesnesi.CizimYuzeyleri = () => cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>();
            cizimPaneli1.GecmisDegisti += (s, e) => YukseklikEditorleriniTazele();
            cizimPaneli1.NesnelerGuncellendi += (s, e) => YukseklikEditorleriniTazele();
        }
        private FeatureLineNesnesi SeciliFeatureLine(bool uyar)
        {
            // Two items are enough to tell none, exactly one and several apart, without scanning
            // the whole selection.
            List<CizimNesnesi> secili = cizimPaneli1.Nesneler.Where(n => n.Secili).Take(2).ToList();
            FeatureLineNesnesi fl;
            if (secili.Count == 1)
            {
                fl = secili[0] as FeatureLineNesnesi;
                if (fl != null) return fl;
            }
            List<FeatureLineNesnesi> tumu = cizimPaneli1.Nesneler.OfType<FeatureLineNesnesi>().Take(2).ToList();
            // Falls back to the only feature line in the drawing only when nothing is selected; a
            // single selected non-feature-line object still leads to null.
            if (secili.Count == 0 && tumu.Count == 1) return tumu[0];
            if (uyar)
            {
                // The message depends on whether the drawing has any feature line at all.
                MessageBox.Show(this, tumu.Count == 0 ? "Çizimde feature line yok. Önce Çizim > Feature Line Oluştur ile çizin."
                                                    : "Önce bir feature line seçin.", "Yükseklik Editörü",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            return null;
        }

        /// <summary>Feature line = üzerindeki her noktanın kotu önceden bilinir; kot soran kutu her noktada çıkar.</summary>
        private void FeatureLineNoktasi(double x, double y)
        {
            // Each stored point is { x, y, z }; a null last point means this click is the first
            // point of the line.
            double[] son = _komutNoktalari.LastOrDefault();
            // A click on the same spot as the previous point is ignored, so no zero-length segment
            // or extra dialog appears.
            if (son != null && Math.Abs(son[0] - x) < 1e-9 && Math.Abs(son[1] - y) < 1e-9) return; // boş tıklama
            bool ilk = son == null;
            // Plan distance to the previous point, passed to the dialog; for example, (0,0) to
            // (3,4) gives 5.
            double uzaklik = ilk ? 0 : Math.Sqrt((x - son[0]) * (x - son[0]) + (y - son[1]) * (y - son[1]));
            // Only surfaces that contain triangles are offered for reading an elevation.
            List<YuzeyNesnesi> yuzeyler = cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>().Where(s => s.UcgenSayisi > 0).ToList();
            // Works on a copy of the remembered method values, leaving _flDegerler unchanged if
            // the dialog is cancelled.
            Dictionary<KotYontemi, double> degerler = new Dictionary<KotYontemi, double>(_flDegerler);
            // An absolute elevation is never carried over between points; only the first point
            // gets back its own remembered elevation.
            degerler.Remove(KotYontemi.Kot);
            if (ilk && _flIlkKot.HasValue) degerler[KotYontemi.Kot] = _flIlkKot.Value;

            // The point number is 1-based. The base elevation is the remembered first elevation (0
            // if there is none) for the first point, and the previous point's Z after that.
            using (FeatureLineKotForm kotForm = new FeatureLineKotForm(ilk, _komutNoktalari.Count + 1, ilk ? _flIlkKot.GetValueOrDefault() : son[2],
                uzaklik, x, y, yuzeyler, ilk ? _flIlkYontem : _flYontem, degerler, _flYuzeyAdi))
            {
                // Cancel is how the user finishes: the command ends and the line is built from the
                // points collected so far.
                if (kotForm.ShowDialog(this) != DialogResult.OK) { FeatureLineTamamla(); return; }
                // The first point keeps its method and elevation apart from the later points, so
                // the next line starts with the same first-point choice.
                if (ilk) { _flIlkYontem = kotForm.Yontem; _flIlkKot = kotForm.Kot; }
                else
                {
                    _flYontem = kotForm.Yontem;
                    // Only relative inputs such as slope or difference are remembered per method;
                    // surface and absolute elevation values are not stored here.
                    if (kotForm.Yontem != KotYontemi.Yuzey && kotForm.Yontem != KotYontemi.Kot) _flDegerler[kotForm.Yontem] = kotForm.Deger;
                }
                if (kotForm.Yontem == KotYontemi.Yuzey) _flYuzeyAdi = kotForm.YuzeyAdi;
                // Whatever the method, the Z computed by the dialog is what gets stored.
                _komutNoktalari.Add(new[] { x, y, kotForm.Kot });
            }
            // Returns focus to the panel so the next click goes to the drawing.
            cizimPaneli1.Focus();
            KomutIpucunuGuncelle();
            cizimPaneli1.Invalidate();
        }
        private void FeatureLineTamamla()
        {
            // Copies the points before KomutuBitir is called, so that call cannot change the list
            // the line is built from.
            List<double[]> noktalar = new List<double[]>(_komutNoktalari);
            KomutuBitir();
            // Cancelling at the first point leaves fewer than two points, so no object is created.
            if (noktalar.Count < 2) { KomutIpucu("Feature Line: en az iki nokta gerekli; feature line oluşturulmadı."); return; }
            FeatureLineNesnesi fl = new FeatureLineNesnesi { Ad = YeniFeatureLineAdi("Feature Line") };
            foreach (double[] p in noktalar) fl.Koseler.Add(new CokluDogruKosesi { X = p[0], Y = p[1], Z = p[2] });
            Ekle(new List<CizimNesnesi> { fl }, false);
            // The invariant culture keeps the decimal point in the message the same in every
            // locale.
            KomutIpucu(string.Format(CultureInfo.InvariantCulture, "{0} oluşturuldu: {1} nokta, uzunluk {2:0.###} m, kot {3:0.###} – {4:0.###}.",
                fl.Ad, noktalar.Count, fl.Uzunluk, fl.EnDusukKot, fl.EnYuksekKot));
        }
        private string YeniFeatureLineAdi(string onek, IEnumerable<FeatureLineNesnesi> eklenecekler = null)
        {
            HashSet<string> adlar = new HashSet<string>(cizimPaneli1.Nesneler.OfType<FeatureLineNesnesi>()
                .Concat(eklenecekler ?? Enumerable.Empty<FeatureLineNesnesi>()).Select(f => f.Ad));
            int sayi = 1;
            while (adlar.Contains(onek + " " + sayi)) sayi++;
            return onek + " " + sayi;
        }
        private void ObjelerdenFeatureLine(List<CizimNesnesi> secili)
        {
            List<CizimNesnesi> uygun = secili.Where(n => n is CizgiNesnesi || n is YayNesnesi || n is CokluDogruNesnesi).ToList();
            if (uygun.Count == 0)
            {
                MessageBox.Show(this, "Seçimde feature line'a çevrilebilecek obje yok (çizgi, yay ya da çoklu doğru seçin).",
                    "Objelerden Feature Line", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Closed polylines skip the joining step and are added unchanged as separate lines.
            List<CokluDogruNesnesi> kapali = uygun.OfType<CokluDogruNesnesi>().Where(c => c.Kapali).ToList();
            List<CizimNesnesi> kullanilan;
            // The open pieces are joined end to end; kullanilan receives the source objects that
            // went into the results.
            List<CokluDogruNesnesi> hatlar = GeometriIslemleri.CokluDogruyaBirlestir(uygun.Except(kapali).ToList(), out kullanilan);
            hatlar.AddRange(kapali);
            kullanilan.AddRange(kapali);
            List<FeatureLineNesnesi> yeniler = new List<FeatureLineNesnesi>();
            // Results with fewer than two vertices cannot form a line and are dropped.
            foreach (CokluDogruNesnesi h in hatlar.Where(h => h.Koseler.Count >= 2))
            {
                FeatureLineNesnesi fl = new FeatureLineNesnesi { Kapali = h.Kapali, Tabaka = h.Tabaka, OzelRenk = h.OzelRenk };
                fl.Ad = YeniFeatureLineAdi("Feature Line", yeniler);
                fl.Koseler.AddRange(h.Koseler.Select(k => k.Kopyala()));
                yeniler.Add(fl);
            }
            if (yeniler.Count == 0) return;
            // Yes deletes the sources, No keeps them, and Cancel leaves the drawing untouched.
            DialogResult silmeSecimi = MessageBox.Show(this, kullanilan.Count + " objeden " + yeniler.Count + " feature line oluşturulacak" +
                ".\n\nSeçilen objeler silinsin mi?", "Objelerden Feature Line", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (silmeSecimi == DialogResult.Cancel) return;
            if (silmeSecimi == DialogResult.Yes)
                foreach (CizimNesnesi n in kullanilan) cizimPaneli1.Nesneler.Remove(n);
            Ekle(new List<CizimNesnesi>(yeniler.Cast<CizimNesnesi>()), true);
            ozellikGrid.Refresh();
            KomutIpucu(yeniler.Count + " feature line oluşturuldu" + (silmeSecimi == DialogResult.Yes ? ", " + kullanilan.Count + " obje silindi." : "; seçilen objeler korundu."));
        }
        /// <summary>Güzergahın yatay geometrisi boyunca 3B feature line üretir.
        /// Kotlar güzergahtaki proje hattından ya da bir yüzeyin boykesitinden okunur.</summary>
        private void GuzergahtanFeatureLine()
        {
            // Any running command is ended before the dialog opens.
            KomutuBitir();
            // Only alignments with at least one segment can be used.
            List<GuzergahNesnesi> gzler = cizimPaneli1.Nesneler.OfType<GuzergahNesnesi>().Where(g => g.Parcalar.Count > 0).ToList();
            if (gzler.Count == 0) { MessageBox.Show(this, "Çizimde güzergah yok.", "Güzergahtan Feature Line", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            GuzergahNesnesi onceki = SeciliGuzergah();
            GuzergahNesnesi gz; int profilSira; double aralik;
            using (OlcekliForm f = new OlcekliForm
            {
                Text = "Güzergahtan Feature Line", FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, ClientSize = new Size(380, 170), Font = new Font("Segoe UI", 9f)
            })
            {
                ComboBox gzKutu = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(130, 12), Width = 236, DisplayMember = "Ad" };
                ComboBox profil = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(130, 46), Width = 236 };
                // The interval box starts with the last accepted interval.
                TextBox aralikKutu = new TextBox { Location = new Point(130, 80), Width = 80, Text = _flGuzergahAraligi.ToString("0.###", CultureInfo.InvariantCulture) };
                f.Controls.Add(new Label { Text = "Güzergah:", Location = new Point(12, 15), AutoSize = true });
                f.Controls.Add(new Label { Text = "Kotların profili:", Location = new Point(12, 49), AutoSize = true });
                f.Controls.Add(new Label { Text = "Nokta aralığı (m):", Location = new Point(12, 83), AutoSize = true });
                f.Controls.Add(new Label { Text = "(geometri noktaları ve düşey kurplar ayrıca eklenir)", Location = new Point(214, 83), AutoSize = true,
                    ForeColor = SystemColors.GrayText, Font = new Font("Segoe UI", 7.5f) });
                foreach (GuzergahNesnesi g in gzler) gzKutu.Items.Add(g);
                // Refills the profile list on each alignment change; when there is no profile, a
                // placeholder is added so that index 0 is always valid.
                gzKutu.SelectedIndexChanged += (s, e) =>
                {
                    profil.Items.Clear();
                    List<string> pr = FeatureLineNesnesi.GuzergahProfilleri((GuzergahNesnesi)gzKutu.SelectedItem);
                    foreach (string p in pr) profil.Items.Add(p);
                    if (pr.Count == 0) profil.Items.Add("(profil yok: kotlar 0)");
                    profil.SelectedIndex = 0;
                };
                // Set after the handler is attached, so the profile list is filled for the initial
                // choice. The current alignment is preferred when it is in the list.
                gzKutu.SelectedItem = onceki != null && gzler.Contains(onceki) ? onceki : gzler[0];
                Button tamam = new Button { Text = "Tamam", Location = new Point(204, 130), Size = new Size(78, 27), DialogResult = DialogResult.OK };
                Button iptal = new Button { Text = "İptal", Location = new Point(288, 130), Size = new Size(78, 27), DialogResult = DialogResult.Cancel };
                f.Controls.AddRange(new Control[] { gzKutu, profil, aralikKutu, tamam, iptal });
                f.AcceptButton = tamam; f.CancelButton = iptal;
                // Invalid input keeps the dialog open instead of returning a bad interval; only OK
                // is checked.
                f.FormClosing += (s, e) =>
                {
                    if (f.DialogResult != DialogResult.OK) return;
                    double a;
                    // The interval must parse and be greater than 0; for example, 0 or -5 is
                    // rejected.
                    if (!NcnDosyasi.SayiOku(aralikKutu.Text, out a) || a <= 0)
                    {
                        MessageBox.Show(f, "Nokta aralığı için sıfırdan büyük bir sayı girin.", f.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        e.Cancel = true;
                    }
                };
                if (f.ShowDialog(this) != DialogResult.OK) return;
                // The interval is parsed again here after validation, and kept for the next run.
                gz = (GuzergahNesnesi)gzKutu.SelectedItem; profilSira = profil.SelectedIndex; NcnDosyasi.SayiOku(aralikKutu.Text, out aralik); _flGuzergahAraligi = aralik;
            }
            // For the placeholder entry there is no profile at index 0, so ElementAtOrDefault
            // yields null and the name becomes "kotsuz".
            string profilAdi = FeatureLineNesnesi.GuzergahProfilleri(gz).ElementAtOrDefault(profilSira) ?? "kotsuz";
            List<FeatureLineNesnesi> yeniler = new List<FeatureLineNesnesi>();
            // One alignment can yield several lines, because the line is split where the profile
            // is undefined (see the message below).
            foreach (FeatureLineNesnesi fl in FeatureLineNesnesi.GuzergahtanOlustur(gz, profilSira, aralik))
            {
                // Names follow "alignment - profile n", numbered across this batch.
                fl.Ad = YeniFeatureLineAdi(gz.Ad + " - " + profilAdi, yeniler);
                yeniler.Add(fl);
            }
            // No result means the chosen profile covers no part of the alignment.
            if (yeniler.Count == 0) { MessageBox.Show(this, "Seçilen profil güzergah boyunca tanımlı değil; feature line oluşturulmadı.", "Güzergahtan Feature Line", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            Ekle(new List<CizimNesnesi>(yeniler.Cast<CizimNesnesi>()), true);
            KomutIpucu(yeniler.Count + " feature line oluşturuldu (" + gz.Ad + ", kotlar: " + profilAdi + ", " + yeniler.Sum(f => f.KoseSayisi) + " nokta)." +
                       (yeniler.Count > 1 ? " Profilin tanımsız olduğu yerlerde hat bölündü." : ""));
        }
        private void KoridordanFeatureLineBaslat()
        {
            // Passes this method itself and KoridordanFeatureLine as the two callbacks, along with
            // the title and the action text.
            KoridorIsteyenKomutuBaslat("Koridordan Feature Line", "feature line oluşturulacak",
                KoridordanFeatureLineBaslat, KoridordanFeatureLine);
        }
    }
}
