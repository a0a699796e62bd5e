/*
 * Part of the main drawing form: it turns a corridor's attribute lines into feature lines through
 * a checklist dialog, builds the status-bar hint for the polyline command, opens one elevation
 * editor per feature line and keeps those editors in step with the drawing, starts quick-profile
 * placement, and adds the geoid and print menu items. Open editors are tracked in
 * _acikYukseklikEditorleri, keyed by feature line. An entry is added when an editor opens and
 * removed when it closes. Quick-profile placement stores a callback in _tabloYerlestir that
 * receives the next picked point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    public partial class CizimEkrani : Form
    {
        /// <summary>Seçili koridordan, öznitelik çizgilerinden feature line üretir (seçtirilir, KRD_ tabakalarına koyulur).</summary>
        private void KoridordanFeatureLine(KoridorNesnesi koridor)
        {
            if (koridor == null) return;
            var cizgiler = koridor.Cizgiler();
            if (cizgiler.Count == 0)
            {
                MessageBox.Show(this, "Koridorda öznitelik çizgisi yok: tip kesit noktalarına kod (ör. RA1, EKS) verin.",
                                "Koridordan Feature Line", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Lines that share an Anahtar are grouped, so a line split into pieces appears as a
            // single checklist entry. Items are added in group order, so a checklist index equals
            // the group's index in gruplar.
            var gruplar = cizgiler.GroupBy(c => c.Anahtar).ToList();

            List<string> secilenler;
            using (var frm = new OlcekliForm
            {
                Text = "Koridordan Feature Line - " + koridor.Ad, FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent, MaximizeBox = false, MinimizeBox = false,
                ShowInTaskbar = false, ClientSize = new Size(320, 330), Font = new Font("Segoe UI", 9f)
            })
            {
                frm.Controls.Add(new Label { Text = "Feature line'a çevrilecek öznitelik çizgileri:",
                                             Location = new Point(10, 10), AutoSize = true });
                var liste = new CheckedListBox { Location = new Point(10, 32), Size = new Size(300, 240), CheckOnClick = true };
                foreach (var g in gruplar)
                    liste.Items.Add(g.First().Etiket + (g.Count() > 1 ? "  [" + g.Count() + " parça]" : ""), koridor.CizgiGorunur(g.First()));
                var tumu = new LinkLabel { Text = "Tümü", Location = new Point(10, 284), AutoSize = true };
                // If any item is unchecked, the link checks all of them. If all are already
                // checked, it unchecks all of them.
                tumu.LinkClicked += (s, e) => { bool durum = liste.CheckedItems.Count < liste.Items.Count;
                                                for (int i = 0; i < liste.Items.Count; i++) liste.SetItemChecked(i, durum); };
                var tamam = new Button { Text = "Tamam", Location = new Point(150, 292), Size = new Size(76, 27), DialogResult = DialogResult.OK };
                var iptal = new Button { Text = "İptal", Location = new Point(234, 292), Size = new Size(76, 27), DialogResult = DialogResult.Cancel };
                frm.Controls.AddRange(new Control[] { liste, tumu, tamam, iptal });
                frm.AcceptButton = tamam;
                frm.CancelButton = iptal;
                if (frm.ShowDialog(this) != DialogResult.OK) return;
                // Checked indices map straight back to group keys because the items were added in
                // the same order as gruplar.
                secilenler = liste.CheckedIndices.Cast<int>().Select(i => gruplar[i].Key).ToList();
            }
            if (secilenler.Count == 0) return;

            var yeniFl = new List<FeatureLineNesnesi>();
            // Every piece of a selected key becomes its own feature line. Pieces with fewer than
            // two points are skipped.
            foreach (var c in cizgiler.Where(c => secilenler.Contains(c.Anahtar) && c.Noktalar.Count >= 2))
            {
                var fl = new FeatureLineNesnesi
                {
                    Ad = YeniFeatureLineAdi(koridor.Ad + " - " + c.Etiket, yeniFl),
                    Tabaka = cizimPaneli1.TabakaBulVeyaEkle("KRD_" + c.Kod, KesitNoktasi.ParcaRengi(c.Kod), true, false)
                };
                // Each point array is read as X, Y, Z from indices 0, 1 and 2.
                fl.Koseler.AddRange(c.Noktalar.Select(p => new CokluDogruKosesi { X = p[0], Y = p[1], Z = p[2] }));
                yeniFl.Add(fl);
            }
            // Nothing is added when every selected piece was too short.
            if (yeniFl.Count == 0) return;
            Ekle(yeniFl.Cast<CizimNesnesi>().ToList(), true);
            KomutIpucu(yeniFl.Count + " feature line koridorun öznitelik çizgilerinden oluşturuldu (KRD_ tabakaları). Koridor değişirse feature line'lar güncellenmez.");
        }

        /// <summary>Çoklu doğru çizim komutunun durum çubuğu metni: bir sonraki tıklamanın ne yapacağını söyler.</summary>
        private string FeatureLineIpucu()
        {
            // With no points yet, the hint asks for the first point.
            if (_komutNoktalari.Count == 0) return "ilk noktayı tıklayın (kotu sorulur).";
            var son = _komutNoktalari[_komutNoktalari.Count - 1];
            // The next point's number is the count plus one, so after two points the hint asks for
            // point 3. The last elevation is shown with up to three decimals in invariant culture,
            // so it always uses a dot.
            return (_komutNoktalari.Count + 1) + ". noktayı tıklayın (son nokta kotu " +
                   son[2].ToString("0.###", CultureInfo.InvariantCulture) +
                   ").  Enter / Esc / sağ tık ya da pencerede İptal: bitir,  Backspace: son noktayı geri al.";
        }

        /// <summary>Feature line'ın yükseklik editörünü açar; o çizgi için zaten açıksa öne getirir.</summary>
        private void YukseklikEditorunuAc(FeatureLineNesnesi nesne)
        {
            if (nesne == null) return;
            // Any running command is ended before the editor opens.
            KomutuBitir();
            FeatureLineYukseklikEditoruForm acik;
            // Only one editor exists per feature line. Asking again brings the existing editor to
            // the front instead of creating a second one.
            if (_acikYukseklikEditorleri.TryGetValue(nesne, out acik))
            {
                acik.Activate();
                return;
            }
            var editor = new FeatureLineYukseklikEditoruForm(cizimPaneli1, nesne);
            // The editor is centred horizontally over the form and sits YapismaMesafesi above its
            // bottom edge. Both coordinates are clamped so it never starts left of or above the
            // form's top-left corner.
            editor.Location = new Point(Math.Max(Left, Left + (Width - editor.Width) / 2),
                                        Math.Max(Top, Bottom - editor.Height - YapismaMesafesi));
            // Each edit records a change and refreshes the property grid.
            editor.Degisti += (s, e) => { cizimPaneli1.DegisiklikKaydet(); ozellikGrid.Refresh(); };
            editor.HizliProfilIstendi += (s, e) => HizliProfilYerlestir(nesne);
            _acikYukseklikEditorleri[nesne] = editor;
            // Closing removes the dictionary entry, so a later open builds a fresh editor, and the
            // change is recorded once more.
            editor.FormClosed += (s, e) =>
            {
                _acikYukseklikEditorleri.Remove(nesne);
                cizimPaneli1.DegisiklikKaydet();
                ozellikGrid.Refresh();
            };
            editor.Show(this);
        }

        /// <summary>Feature line için hızlı profil yerleştirme komutunu başlatır: sonraki tıklama profil ızgarasının sol alt köşesidir.</summary>
        private void HizliProfilYerlestir(FeatureLineNesnesi fl)
        {
            if (fl == null) return;
            // BeginInvoke queues the setup on the form's message loop, so it runs after the
            // current event handler returns.
            BeginInvoke(new Action(() =>
            {
                KomutuBitir();
                // The picked point becomes the profile grid's lower-left corner.
                _tabloYerlestir = (x, y) =>
                {
                    var profil = new HizliProfilNesnesi
                    {
                        FeatureLine = fl, KonumX = x, KonumY = y,
                        YaziYuksekligi = Math.Round(2.5 * CizimAyarlari.ProjeOlcegi / 1000.0, 3),
                        Tabaka = cizimPaneli1.TabakaBulVeyaEkle("HIZLI_PROFIL", Color.White, true, false)
                    };
                    cizimPaneli1.Nesneler.Add(profil);
                    cizimPaneli1.DegisiklikKaydet();
                    cizimPaneli1.Invalidate();
                    string yuzeyAdlari = profil.YuzeyAdlari;
                    // An empty surface-name list means the feature line crosses no surface, and
                    // the message says so.
                    KomutIpucu("Hızlı profil yerleştirildi" +
                               (yuzeyAdlari.Length > 0 ? " (yüzeyler: " + yuzeyAdlari + ")" : " (feature line hiçbir yüzeyin üzerinden geçmiyor)") +
                               ". Feature line ya da yüzey değişince profil kendiliğinden güncellenir.");
                };
                cizimPaneli1.NoktaAlmayaBasla(false);
                cizimPaneli1.Focus();
                KomutIpucu("Hızlı Profil (" + fl.Ad + "): profil ızgarasının sol alt köşesini tıklayın (Esc: vazgeç).");
            }));
        }

        /// <summary>Açık yükseklik editörlerini tazeler; çizimden silinmiş ya da iki köşeden azı kalmış çizgilerinkini kapatır.</summary>
        private void YukseklikEditorleriniTazele()
        {
            // The entries are copied first because Close fires FormClosed, which removes entries
            // from the dictionary during the loop.
            foreach (var kv in _acikYukseklikEditorleri.ToList())
            {
                // An editor is closed when its feature line is no longer among the panel's objects
                // or has fewer than two corners. Any other editor is refreshed.
                if (!cizimPaneli1.Nesneler.Contains(kv.Key) || kv.Key.Koseler.Count < 2)
                    kv.Value.Close();
                else
                    kv.Value.Tazele();
            }
        }

        // ---------- Jeoit kotu dönüşümü (üst menü) ----------

        /// <summary>"h = H + N" ya da "H = h − N" seçeneklerini olan koordinat dönüşüm listesinin altına ekler.</summary>
        private void JeoitMenusunuOlustur(ToolStripMenuItem hesapMenu)
        {
            // A separator sets the two geoid items apart from the entries already in the menu.
            hesapMenu.DropDownItems.Add(new ToolStripSeparator());
            // true selects h = H + N, adding the undulation. The second item passes false to
            // subtract it.
            hesapMenu.DropDownItems.Add(new ToolStripMenuItem("Ortometrik Kottan Elipsoidal Kota...", null, (s, e) => KotlariJeoitleDonustur(true))
            { Tag = "jeoit: elipsoidale", ToolTipText = "h = H + N: çizimdeki objelerin ve yüzeylerin kotlarına her noktadaki ondülasyonu (ondülasyon yüzeyinden ya da TG-20'den) ekler." });
            hesapMenu.DropDownItems.Add(new ToolStripMenuItem("Elipsoidal Kottan Ortometrik Kota...", null, (s, e) => KotlariJeoitleDonustur(false))
            { Tag = "jeoit: ortometriğe", ToolTipText = "H = h − N: çizimdeki objelerin ve yüzeylerin kotlarından her noktadaki ondülasyonu (ondülasyon yüzeyinden ya da TG-20'den) çıkarır." });
        }

        /// <summary>Dosya menüsüne, kaydetten sonraki ilk ayırıcının önüne "Yazdır..." ekler.</summary>
        private void YazdirmaMenusunuOlustur()
        {
            var yazdir = new ToolStripMenuItem("Yazdır...", null, (s, e) => YazdirmaPenceresiniAc())
            {
                ShortcutKeys = Keys.Control | Keys.P,
                ToolTipText = "Çizimi yazıcıya basar: kağıt, alan, ölçek, kalem tablosu (renge göre kalınlık) ve uydu görüntüsü seçilir"
            };
            // The print item goes before the first separator that follows the save item. If the
            // save item is not found, IndexOf returns -1 and the search starts at the top of the
            // menu.
            int kaydetSirasi = dosyaMenuItem.DropDownItems.IndexOf(dosyaKaydetMenuItem);
            var ayirici = dosyaMenuItem.DropDownItems.Cast<ToolStripItem>().Skip(kaydetSirasi + 1)
                                                     .OfType<ToolStripSeparator>().FirstOrDefault();
            // When no separator follows, the item is appended at the end.
            int yer = ayirici != null ? dosyaMenuItem.DropDownItems.IndexOf(ayirici) : dosyaMenuItem.DropDownItems.Count;
            dosyaMenuItem.DropDownItems.Insert(yer, yazdir);
        }
    }
}
