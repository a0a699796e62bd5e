/*
 * Creates blocks from drawing objects and edits an existing block in place. Starting an edit
 * snapshots the whole drawing and detaches its undo history. It then puts clones of the block's
 * items on the panel, draws the rest of the drawing as background and adds a strip with save and
 * discard buttons. Closing the edit puts the snapshot back, replaces the block (and matching
 * same-named blocks) when saving, and restores the detached history before recording one change.
 * The open edit lives in _blokDuzenlemesi, which is null when no edit is running; block creation
 * reads its request from _bekleyenBlokOlusturma.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    // Çizim ekranı: blok oluşturma ve bloğun yerinde düzenlenmesi (AutoCAD BLOCK / BEDIT).
    // Düzenleme sırasında çizimde yalnız bloğun objeleri durur; çizimin geri kalanı soluk arka
    // plandır ve kendi geri alma geçmişi ayrılıp saklanır.
    public partial class CizimEkrani : Form
    {
        /// <summary>Bloğu Düzenle komutu: seçimdeki tek bloğun düzenlemesini başlatır.</summary>
        private void BlokDuzenle(List<CizimNesnesi> secili)
        {
            // An edit starts only when the selection is exactly one block. An empty selection,
            // several objects, or a block together with other objects just ends the current
            // command and shows a hint.
            if (secili.Count == 1 && secili[0] is BlokNesnesi blok)
            {
                BlokDuzenlemeyeBasla(blok);
                return;
            }
            KomutuBitir();
            KomutIpucu("Bloğu Düzenle: düzenlenecek tek bir blok seçin.");
        }

        /// <summary>Çizimi bloğun objelerine çevirir; çizimin geri kalanı soluk arka plan olur.</summary>
        private void BlokDuzenlemeyeBasla(BlokNesnesi blok)
        {
            // Starting a second edit while one is open is ignored. Otherwise the first edit's
            // stored drawing and detached history would be overwritten and lost.
            if (blok == null || BlokDuzenleniyor) return;
            KomutuBitir();
            // Snapshot of the full drawing list, put back as it is on close. Objects outside the
            // block are therefore untouched by anything done during the edit.
            List<CizimNesnesi> ana = cizimPaneli1.Nesneler.ToList();
            // The items are cloned so that edits never reach the original block before Save.
            // Discarding just drops the clones.
            List<CizimNesnesi> ogeler = blok.Ogeler.Select(NesneDonusumleri.Klonla).ToList();
            // TabakasizOgeler holds the clones that had no layer, compared by reference. On save
            // their layer is set back to null even if it was assigned during the edit. The base
            // point starts at the block's own position.
            _blokDuzenlemesi = new BlokDuzenlemesi
            {
                Blok = blok,
                AnaNesneler = ana,
                Gecmis = cizimPaneli1.GecmisiAyir(),
                BazX = blok.KonumX,
                BazY = blok.KonumY,
                TabakasizOgeler = new HashSet<CizimNesnesi>(ogeler.Where(o => o.Tabaka == null)),
                Serit = BlokSeridiOlustur(blok)
            };
            // Clears selection on the stored objects so nothing comes back selected when the
            // snapshot is restored.
            foreach (CizimNesnesi n in ana) n.Secili = false;
            cizimPaneli1.Nesneler.Clear();
            cizimPaneli1.Nesneler.AddRange(ogeler);
            // The edited block is left out of the background so its old shape is not drawn
            // underneath the clones being edited.
            cizimPaneli1.ArkaPlanNesneleri = ana.Where(n => !ReferenceEquals(n, blok)).ToList();
            // The panel history is cleared after the old one was detached. Undo during the edit
            // then steps only through block changes, and GeriAlinabilir tells the close method
            // whether anything changed.
            cizimPaneli1.GecmisiTemizle();
            cizimPaneli1.SecimDegistiBildir();
            ozellikGrid.SelectedObject = null;
            cizimPaneli1.Invalidate();
            KomutIpucu("\"" + blok.Ad + "\" bloğu düzenleniyor: objeleri değiştirin, bitince Kaydet ve Kapat.");
        }

        /// <summary>Düzenleme sırasında üstte duran şerit: bloğun adı, baz noktası, kaydet ve vazgeç.</summary>
        private FlowLayoutPanel BlokSeridiOlustur(BlokNesnesi blok)
        {
            FlowLayoutPanel serit = new FlowLayoutPanel
            {
                Dock = DockStyle.Top, Height = 32, Padding = new Padding(4, 3, 4, 0),
                BackColor = Color.FromArgb(255, 244, 206), WrapContents = false
            };
            // Local helper that builds an auto-sized button wired to the given click handler.
            Button Dugme(string metin, EventHandler tiklama)
            {
                Button b = new Button { Text = metin, AutoSize = true, Height = 24 };
                b.Click += tiklama;
                return b;
            }
            serit.Controls.Add(new Label { Text = "Blok düzenleniyor: " + blok.Ad, AutoSize = true, Padding = new Padding(0, 6, 12, 0), Font = new Font(Font, FontStyle.Bold) });
            serit.Controls.Add(Dugme("Baz Noktasını Değiştir", (s, e) => BlokBazNoktasiIste(null)));
            serit.Controls.Add(Dugme("Kaydet ve Kapat", (s, e) => BlokDuzenlemesiniKapat(true, true)));
            serit.Controls.Add(Dugme("Değişikliklerden Vazgeç", (s, e) => BlokDuzenlemesiniKapat(false, true)));
            Controls.Add(serit);
            // Child index 0 is the front of the z-order, which for docked controls also decides
            // the strip's docking order relative to the form's other docked controls.
            Controls.SetChildIndex(serit, 0);
            return serit;
        }

        /// <summary>
        /// Blok düzenlemesini bitirir. Kaydedilirse blok (ve aynı adlı, objeleri bu bloğun dönüştürülmüş
        /// kopyası olan bloklar) yeni objelerle yenilenir; tek adımda geri alınabilir. Vazgeçerken
        /// <paramref name="sor"/> ise değişiklik varsa onay istenir.
        /// </summary>
        private void BlokDuzenlemesiniKapat(bool kaydet, bool sor)
        {
            // Works on a local copy of the edit state, because _blokDuzenlemesi is cleared partway
            // through while d is still needed for the hint text.
            BlokDuzenlemesi d = _blokDuzenlemesi;
            if (d == null) return;
            KomutuBitir();
            List<CizimNesnesi> ogeler = cizimPaneli1.Nesneler.ToList();
            // Discarding asks only when sor is true and something changed, either an undoable step
            // during the edit or a moved base point. Any answer other than Yes returns and keeps
            // the edit open.
            if (!kaydet && sor && (cizimPaneli1.GeriAlinabilir || d.BazDegisti)
                && MessageBox.Show(this, "\"" + d.Blok.Ad + "\" bloğundaki değişikliklerden vazgeçilsin mi?", "Blok Düzenle",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            // An empty block is refused and the edit stays open, so the user can add objects or
            // discard instead.
            if (kaydet && ogeler.Count == 0)
            {
                MessageBox.Show(this, "Blokta obje kalmadı; boş blok kaydedilemez. Obje ekleyin ya da değişikliklerden vazgeçin.",
                    "Blok Düzenle", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            int kopyalar = 0;
            if (kaydet)
            {
                // Saved items lose their selection, and clones that had no layer before editing
                // get a null layer again.
                foreach (CizimNesnesi n in ogeler)
                {
                    n.Secili = false;
                    if (d.TabakasizOgeler.Contains(n)) n.Tabaka = null;
                }
                // The rebuilt block keeps the original name, layer and colour but takes the
                // possibly moved base point. The edited objects go in as they are.
                BlokNesnesi yeni = new BlokNesnesi { Ad = d.Blok.Ad, KonumX = d.BazX, KonumY = d.BazY, Tabaka = d.Blok.Tabaka, OzelRenk = d.Blok.OzelRenk };
                yeni.Ogeler.AddRange(ogeler);
                // Walks the snapshot in place, so replaced blocks keep their drawing order. The
                // edited block itself is swapped directly. Another block is replaced only when its
                // name matches ignoring case and BlokDonusumuBul finds a transform from the edited
                // block to it; same-named blocks without such a transform stay as they were.
                for (int i = 0; i < d.AnaNesneler.Count; i++)
                {
                    if (ReferenceEquals(d.AnaNesneler[i], d.Blok))
                    {
                        d.AnaNesneler[i] = yeni;
                    }
                    else if (d.AnaNesneler[i] is BlokNesnesi diger && string.Equals(diger.Ad, d.Blok.Ad, StringComparison.OrdinalIgnoreCase)
                        && BlokDonusumuBul(d.Blok, diger, out Donusum donusum))
                    {
                        // Each matching block becomes a copy of the rebuilt block moved by that
                        // transform. It keeps its own layer and colour.
                        BlokNesnesi kopya = yeni.Kopyala();
                        donusum.Uygula(kopya);
                        kopya.Tabaka = diger.Tabaka;
                        kopya.OzelRenk = diger.OzelRenk;
                        d.AnaNesneler[i] = kopya;
                        kopyalar++;
                    }
                }
            }
            cizimPaneli1.Nesneler.Clear();
            cizimPaneli1.Nesneler.AddRange(d.AnaNesneler);
            cizimPaneli1.ArkaPlanNesneleri = null;
            // The drawing's own history is restored before DegisiklikKaydet. The save then lands
            // as one step on that history, so a single undo reverts the whole block edit.
            cizimPaneli1.GecmisiGeriYukle(d.Gecmis);
            _blokDuzenlemesi = null;
            // The strip is removed and disposed on every close, whether saving or discarding.
            Controls.Remove(d.Serit);
            d.Serit.Dispose();
            if (kaydet) cizimPaneli1.DegisiklikKaydet();
            cizimPaneli1.SecimDegistiBildir();
            ozellikGrid.SelectedObject = null;
            cizimPaneli1.Invalidate();
            KomutIpucu(kaydet
                ? "\"" + d.Blok.Ad + "\" bloğu kaydedildi (" + ogeler.Count + " obje" + (kopyalar > 0 ? "; aynı bloğun " + kopyalar + " kopyası da güncellendi" : "") + ")."
                : "\"" + d.Blok.Ad + "\" bloğundaki değişikliklerden vazgeçildi.");
        }

        /// <summary>Açık blok düzenlemesi varsa kaydedip kaydetmeyeceğini sorup bitirir; iptal edilirse false.</summary>
        private bool BlokDuzenlemesiniSonlandir(string neden)
        {
            // With no open edit the caller may go on at once.
            if (_blokDuzenlemesi == null) return true;
            DialogResult cevap = MessageBox.Show(this, "\"" + _blokDuzenlemesi.Blok.Ad + "\" bloğu düzenleniyor. " + neden
                + " önce bloktaki değişiklikler kaydedilsin mi?", "Blok Düzenle", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            // Cancel returns false so the caller stops. Yes saves and No discards without asking
            // again, because sor is passed as false.
            if (cevap == DialogResult.Cancel) return false;
            BlokDuzenlemesiniKapat(cevap == DialogResult.Yes, false);
            return true;
        }

        /// <summary>Düzenlenen bloğun baz noktası: nokta verilirse hemen atanır, verilmezse tıklatılır.</summary>
        private void BlokBazNoktasiIste(double[] nokta)
        {
            if (_blokDuzenlemesi == null) return;
            // A given point is applied at once and must hold at least x and y. Without one, the
            // method switches to interactive picking.
            if (nokta != null)
            {
                BlokBazNoktasiTiklandi(nokta[0], nokta[1]);
                return;
            }
            KomutuBitir();
            // Sets the command state that BlokBazNoktasiIptal checks, then starts point picking on
            // the panel and gives it focus.
            _duzenKomutu = DuzenKomutu.BlokBazNoktasi;
            cizimPaneli1.NoktaAlmayaBasla(false);
            cizimPaneli1.Focus();
            KomutIpucunuGuncelle();
        }

        /// <summary>
        /// Only the stored base point changes; the block itself is written on Save and Close.
        /// BazDegisti also makes a later Discard ask for confirmation.
        /// </summary>
        private void BlokBazNoktasiTiklandi(double x, double y)
        {
            BlokDuzenlemesi d = _blokDuzenlemesi;
            if (d == null) return;
            d.BazX = x;
            d.BazY = y;
            d.BazDegisti = true;
            KomutuBitir();
            KomutIpucu("Blok baz noktası " + UcBasamak(x) + ", " + UcBasamak(y) + " oldu; Kaydet ve Kapat ile bloğa yazılır.");
        }

        /// <summary>Baz noktası beklenirken sağ tık / Esc: komut biter, baz noktası değişmez.</summary>
        private bool BlokBazNoktasiIptal()
        {
            // Returns false when the base-point command is not active, so the caller can handle
            // the right-click or Esc in its own way.
            if (_duzenKomutu != DuzenKomutu.BlokBazNoktasi) return false;
            KomutuBitir();
            KomutIpucu("Blok baz noktası değişmedi.");
            return true;
        }

        /// <summary>
        /// Hint text for the base-point command; it shows "-" when no edit is open.
        /// </summary>
        private string BlokBazIpucu()
        {
            BlokDuzenlemesi d = _blokDuzenlemesi;
            return "bloğun yeni baz noktasını tıklayın (şimdiki: " + (d == null ? "-" : UcBasamak(d.BazX) + ", " + UcBasamak(d.BazY)) + "). Esc: vazgeç.";
        }

        /// <summary>Blok düzenlenirken baz noktası artı işaretiyle gösterilir.</summary>
        private void BlokUstCizim(object sender, PaintEventArgs e)
        {
            BlokDuzenlemesi d = _blokDuzenlemesi;
            if (d == null) return;
            // The base point is converted from world to screen coordinates. The cross arms and
            // circle are fixed pixel sizes, so the marker looks the same at any zoom.
            PointF p = cizimPaneli1.Gorunum.DunyadanEkrana(d.BazX, d.BazY, cizimPaneli1.Width, cizimPaneli1.Height);
            using (Pen kalem = new Pen(Color.DodgerBlue, 2f))
            {
                e.Graphics.DrawLine(kalem, p.X - 8, p.Y, p.X + 8, p.Y);
                e.Graphics.DrawLine(kalem, p.X, p.Y - 8, p.X, p.Y + 8);
                e.Graphics.DrawEllipse(kalem, p.X - 4, p.Y - 4, 8, 8);
            }
        }

        /// <summary>Blok Oluştur penceresi: ad, baz noktası ve kaynak objelerin korunup korunmayacağı sorulur,
        /// onaylanınca <see cref="_bekleyenBlokOlusturma"/> ayarıyla blok kurulur.</summary>
        private void BlokOlusturPenceresiniAc()
        {
            // The pending request is read and cleared first. Cancelling the dialog therefore drops
            // it, and each request opens the dialog at most once.
            BlokOlusturmaAyari ayar = _bekleyenBlokOlusturma;
            if (ayar == null) return;
            _bekleyenBlokOlusturma = null;
            using (OlcekliForm form = new OlcekliForm
            {
                Text = "Blok Oluştur", FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, ClientSize = new Size(330, 176)
            })
            {
                TextBox Kutu(string etiket, string deger, int y)
                {
                    form.Controls.Add(new Label { Text = etiket, Location = new Point(12, y + 3), AutoSize = true });
                    TextBox kutu = new TextBox { Name = etiket, Text = deger, Location = new Point(118, y), Size = new Size(200, 20) };
                    form.Controls.Add(kutu);
                    return kutu;
                }
                TextBox ad = Kutu("Blok adı:", ayar.Ad, 12);
                TextBox bazX = Kutu("Baz noktası Y:", UcBasamak(ayar.BazX), 40);
                TextBox bazY = Kutu("Baz noktası X:", UcBasamak(ayar.BazY), 68);
                CheckBox koru = new CheckBox { Text = "Kaynak objeleri de koru (blok ayrıca eklenir)", Location = new Point(12, 100), AutoSize = true, Checked = ayar.Koru };
                Button tamam = new Button { Text = "Oluştur", Location = new Point(162, 138), Size = new Size(75, 26), DialogResult = DialogResult.OK };
                Button iptal = new Button { Text = "İptal", Location = new Point(243, 138), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
                form.Controls.AddRange(new Control[] { koru, tamam, iptal });
                form.AcceptButton = tamam;
                form.CancelButton = iptal;
                // Checks run in FormClosing, so a bad entry cancels the close and keeps the dialog
                // open with the typed values. Only OK closes are checked. The name must be
                // non-empty after trimming and not already used by any block (ignoring case).
                // Coordinates are parsed straight into ayar.
                form.FormClosing += (s, e) =>
                {
                    if (form.DialogResult != DialogResult.OK) return;
                    string hata = null;
                    if (ad.Text.Trim().Length == 0) hata = "Blok adı boş olamaz.";
                    else if (TumBloklar().Any(b => string.Equals(b.Ad, ad.Text.Trim(), StringComparison.OrdinalIgnoreCase)))
                        hata = "Çizimde \"" + ad.Text.Trim() + "\" adlı bir blok zaten var.";
                    else if (!NcnDosyasi.SayiOku(bazX.Text, out ayar.BazX) || !NcnDosyasi.SayiOku(bazY.Text, out ayar.BazY))
                        hata = "Baz noktası koordinatları sayı olmalıdır.";
                    if (hata == null) return;
                    MessageBox.Show(form, hata, "Blok Oluştur", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Cancel = true;
                };
                if (form.ShowDialog(this) != DialogResult.OK) return;
                // Name and the keep option are copied only after OK; the coordinates were already
                // written during validation.
                ayar.Ad = ad.Text.Trim();
                ayar.Koru = koru.Checked;
            }
            BlokNesnesi blok = new BlokNesnesi { Ad = ayar.Ad, KonumX = ayar.BazX, KonumY = ayar.BazY, Tabaka = cizimPaneli1.AktifTabaka };
            // The block goes where the earliest source object was in the drawing, or at the end if
            // none is there. For example, sources at indices 3 and 7 give 3.
            int yer = ayar.Nesneler.Select(n => cizimPaneli1.Nesneler.IndexOf(n)).Where(i => i >= 0).DefaultIfEmpty(cizimPaneli1.Nesneler.Count).Min();
            // With keep on, the block gets clones, the sources stay, and the block is appended at
            // the end.
            if (ayar.Koru)
            {
                blok.Ogeler.AddRange(ayar.Nesneler.Select(NesneDonusumleri.Klonla));
                yer = cizimPaneli1.Nesneler.Count;
            }
            else
            {
                // Otherwise the source objects themselves move into the block and leave the
                // drawing. Nothing before yer is a source, so yer still marks the first source's
                // old slot, and Math.Min keeps it within the shorter list.
                blok.Ogeler.AddRange(ayar.Nesneler);
                cizimPaneli1.Nesneler.RemoveAll(ayar.Nesneler.Contains);
                yer = Math.Min(yer, cizimPaneli1.Nesneler.Count);
            }
            foreach (CizimNesnesi oge in blok.Ogeler) oge.Secili = false;
            cizimPaneli1.Nesneler.Insert(yer, blok);
            // Creation is recorded as one change, which a single undo reverts.
            cizimPaneli1.DegisiklikKaydet();
            cizimPaneli1.SecimDegistiBildir();
            cizimPaneli1.Invalidate();
            KomutIpucu("\"" + blok.Ad + "\" bloğu " + blok.Ogeler.Count + " objeden oluşturuldu (baz noktası " + UcBasamak(blok.KonumX) + ", " + UcBasamak(blok.KonumY) + ").");
        }
    }
}
