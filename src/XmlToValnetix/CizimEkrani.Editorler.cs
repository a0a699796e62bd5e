/*
 * Partial of the main drawing form that opens the route, point, layer and surface editors and
 * wires their results back into the drawing panel, property grid and status bar. Modal dialogs
 * usually commit only on OK, then record a change, refresh the grid and redraw. The Düşey editor
 * is modeless and tracked per route in _acikDuseyEditorleri. Point picking and layer hiding are
 * click modes gated by _noktaSecimiBekleniyor and _tabakaKapatiliyor. The surface style panel and
 * the Yüzey Düzenle commands share _seciliYuzey, which is set by CizimPaneli1_SecimDegisti.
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
        /// Returns the existing editor for this route or creates one, so each route has at most one
        /// open Düşey editor. A null route returns null. A null view is passed on unchanged.
        /// </summary>
        private DuseyEditoruForm DuseyEditorunuAc(GuzergahNesnesi guzergah, BoykesitGorunumNesnesi gorunum = null)
        {
            if (guzergah == null) return null;
            // Aynı güzergâh için açık bir editör varsa onu öne getir (üzerine açıp kilitlememek için).
            if (_acikDuseyEditorleri.TryGetValue(guzergah, out var acik))
            {
                // A reused editor is switched to the newly requested view (possibly null) before
                // it is brought forward.
                acik.GorunumuAyarla(gorunum);
                acik.Activate();
                return acik;
            }
            // Example for the placement that follows: main window Left=100, Width=1200, editor
            // Width=600 gives x = max(100, 100+300) = 400. An editor wider than the window gets a
            // negative offset, and Max pins it to Left.
            var editor = new DuseyEditoruForm(cizimPaneli1, guzergah, gorunum);
            // Ana pencerenin alt ortasına yerleşir; pencerenin sol ve üst kenarının dışına taşmaz.
            editor.Location = new Point(
                Math.Max(Left, Left + (Width - editor.Width) / 2),
                Math.Max(Top, Bottom - editor.Height - YapismaMesafesi));
            // Registered before Show so a second request for the same route finds this instance.
            _acikDuseyEditorleri[guzergah] = editor;
            // On close the entry is removed so the next request builds a fresh editor. The change
            // is then recorded and the grid and canvas are refreshed, whether or not anything was
            // edited.
            editor.FormClosed += (s, e) =>
            {
                _acikDuseyEditorleri.Remove(guzergah);
                cizimPaneli1.DegisiklikKaydet();
                ozellikGrid.Refresh();
                cizimPaneli1.Invalidate();
            };
            // Ana pencereye ait, modelsiz pencere olarak gösterilir.
            editor.Show(this);
            return editor;
        }

        /// <summary>
        /// Modal list editor. Cancel leaves the route's rows untouched and records no change.
        /// </summary>
        private void DeverEditorunuAc(GuzergahNesnesi guzergah)
        {
            if (guzergah == null) return;
            using (var editor = new DeverListesiForm(guzergah.Dever,
                "Dever Editörü - " + guzergah.Ad))
            {
                if (editor.ShowDialog(this) != DialogResult.OK) return;
                // The rows are cleared and refilled, so the route keeps its existing Dever object
                // and row list. DeverHesapla replaces the whole object instead.
                guzergah.Dever.Satirlar.Clear();
                guzergah.Dever.Satirlar.AddRange(editor.Satirlar);
            }
            cizimPaneli1.DegisiklikKaydet();
            ozellikGrid.Refresh();
            cizimPaneli1.Invalidate();
        }

        /// <summary>
        /// Ends the running command and registers itself as the last command so it can be repeated.
        /// Only routes with at least one part are offered, along with the current selection.
        /// </summary>
        private void VinAlcAc()
        {
            KomutuBitir();
            SonKomutuKaydet("Buraj Hesapları", VinAlcAc);
            using (var form = new VinAlcForm(cizimPaneli1.Nesneler.OfType<GuzergahNesnesi>()
                .Where(g => g.Parcalar.Count > 0).ToList(), SeciliGuzergah()))
                form.ShowDialog(this);
        }

        /// <summary>
        /// Güzergahtaki kurplardan dever tablosunu hesaplar; güzergahın tasarım hızı yoksa formdaki hızı yazar.
        /// </summary>
        private void DeverHesapla(GuzergahNesnesi guzergah)
        {
            if (guzergah == null) return;
            // A route with no Kurp part only gets an information message, and the form is never
            // opened.
            if (!guzergah.Parcalar.Any(p => p.Tip == GuzergahParcaTipi.Kurp))
            { MessageBox.Show(this, "Güzergahta kurp yok; dever hesaplanacak bir şey bulunmadı.", "Dever Hesabı", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            using (var form = new DeverHesapForm(guzergah, cizimPaneli1.Stiller))
            {
                if (form.ShowDialog(this) != DialogResult.OK) return;
                // On OK the computed table replaces the route's Dever object wholesale.
                guzergah.Dever = form.Tablo;
                // A design speed already set above zero is kept. Only zero or negative values take
                // the speed entered in the form.
                if (guzergah.TasarimHizi <= 0) guzergah.TasarimHizi = form.Hiz;
            }
            cizimPaneli1.DegisiklikKaydet();
            ozellikGrid.Refresh();
            cizimPaneli1.Invalidate();
            // Reports the new row count and points to the Dever editor for manual corrections.
            KomutIpucu("Dever tablosu hesaplandı: " + guzergah.Dever.Satirlar.Count + " satır. Düzeltmek için Dever Editörü'nü kullanın.");
        }

        private void GuzergahiFarkliKaydet(GuzergahNesnesi guzergah)
        {
            GuzergahDosyasi.GuzergahiKaydet(this, guzergah, null);
        }

        private void guzergahEditoruMenuItem_Click(object sender, EventArgs e)
        {
            // Seçili bir güzergah varsa onun editörünü açar, yoksa yeni güzergah çizimine başlar.
            var guzergahSec = SeciliGuzergah();
            if (guzergahSec == null) YeniGuzergahCiz();
            else GuzergahEditorunuAc(guzergahSec);
        }

        /// <summary>
        /// Boy kesiti oluşturma formunu açar; değişiklikler çizime kaydedilir.
        /// </summary>
        private void BoykesitOlustur(GuzergahNesnesi guzergah)
        {
            // Ends any active command before the modal form. The form gets a callback so it
            // records its own changes, which is why only the grid is refreshed here.
            KomutuBitir();
            using (var form = new BoykesitOlusturForm(cizimPaneli1.Nesneler, guzergah, () => cizimPaneli1.DegisiklikKaydet()))
            {
                form.ShowDialog(this);
            }
            ozellikGrid.Refresh();
        }

        private void YeniGuzergahCiz()
        {
            // Numbering counts routes before this one is added. For example, two existing routes
            // give "Güzergah 3".
            var guzergah = new GuzergahNesnesi { Ad = "Güzergah " + (cizimPaneli1.Nesneler.OfType<GuzergahNesnesi>().Count() + 1) };
            cizimPaneli1.Nesneler.Add(guzergah);
            GuzergahEditorunuAc(guzergah);
            // Drawing starts only if GuzergahEditorunuAc registered an editor for the new route.
            if (_acikGuzergahEditorleri.TryGetValue(guzergah, out var editor)) editor.CizimeBasla();
        }

        private void noktaEditoruMenuItem_Click(object sender, EventArgs e)
        {
            // The selection dialog either returns points directly or asks for them to be picked on
            // the canvas.
            using (var secim = new NoktaSecimForm(cizimPaneli1.Nesneler))
            {
                if (secim.ShowDialog(this) != DialogResult.OK) return;
                // Returning inside the using block still disposes the dialog.
                if (!secim.GrafiktenSecilecek) { NoktaEditorunuAc(secim.Secilenler); return; }
            }
            // Clears any previous selection and the grid so that only points picked in this mode
            // count.
            cizimPaneli1.AktifArac = CizimAraci.Sec;
            foreach (var nesne in cizimPaneli1.Nesneler) nesne.Secili = false;
            ozellikGrid.SelectedObject = null;
            cizimPaneli1.Invalidate();
            // The hint label and both panel event handlers are created only once, on first use.
            // Later entries into the mode reuse them and do not subscribe twice.
            if (_ipucuDurumLabel == null)
            {
                _ipucuDurumLabel = new ToolStripStatusLabel { ForeColor = Color.Firebrick };
                durumStrip.Items.Insert(1, _ipucuDurumLabel);
                cizimPaneli1.SecimOnaylandi += CizimPaneli1_SecimOnaylandi;
                cizimPaneli1.SecimIptalEdildi += (s, a) => NoktaSeciminiBitir();
            }
            _ipucuDurumLabel.Text = "   Nokta Editörü: noktaları seçin (tıklayın ya da pencere çekin; Shift ile ekleyin). Bitirmek için Enter ya da sağ tık, vazgeçmek için Esc.";
            // Arms the flag that CizimPaneli1_SecimOnaylandi checks, so confirmations made outside
            // this mode are ignored.
            _noktaSecimiBekleniyor = true;
            cizimPaneli1.AktifArac = CizimAraci.Sec;
            cizimPaneli1.SecimBekleniyor = true;
            cizimPaneli1.Focus();
        }

        private void CizimPaneli1_SecimOnaylandi(object sender, EventArgs e)
        {
            // Confirmations while the point mode is not active are ignored.
            if (!_noktaSecimiBekleniyor) return;
            var secilen = cizimPaneli1.Nesneler.OfType<NoktaNesnesi>().Where(n => n.Secili).ToList();
            // An empty selection keeps the mode active so the user can pick again or cancel with
            // Esc.
            if (secilen.Count == 0)
            {
                MessageBox.Show("Seçimde nokta yok. Noktaları seçip tekrar Enter'a basın ya da Esc ile vazgeçin.",
                    "Nokta Editörü", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The mode is ended and the hint cleared before the modal editor opens.
            NoktaSeciminiBitir();
            NoktaEditorunuAc(secilen);
        }

        /// <summary>
        /// Shared by the confirm path and by the panel's cancel event. It resets the flag, the
        /// panel's waiting state and the hint text.
        /// </summary>
        private void NoktaSeciminiBitir()
        {
            _noktaSecimiBekleniyor = false;
            cizimPaneli1.SecimBekleniyor = false;
            if (_ipucuDurumLabel != null) _ipucuDurumLabel.Text = "";
        }

        private void NoktaEditorunuAc(System.Collections.Generic.List<NoktaNesnesi> noktalar)
        {
            using (var editor = new NoktaEditoruForm(cizimPaneli1, noktalar))
            {
                // On cancel the method returns before the grid refresh and redraw.
                if (editor.ShowDialog(this) != DialogResult.OK) return;
                // When points were added, the view is fitted to all objects and definition keys
                // are assigned across the whole object list.
                if (editor.YeniNoktaEklendi)
                {
                    cizimPaneli1.TumObjeleriGoster();
                    YeniNoktalaraTanimAnahtarlari(cizimPaneli1.Nesneler);
                }
            }
            ozellikGrid.Refresh();
            cizimPaneli1.Invalidate();
        }

        private void TabakaKapatmayiBaslat()
        {
            // Registers itself as the repeatable last command, then starts point picking with the
            // layer-hiding flag set.
            SonKomutuKaydet("Tıklanan Objenin Tabakasını Kapat", TabakaKapatmayiBaslat);
            _tabakaKapatiliyor = true;
            cizimPaneli1.NoktaAlmayaBasla(true);
            cizimPaneli1.Focus();
            konumDurumLabel.Text = "Tabakası kapatılacak objeyi tıklayın. Bitirmek için sağ tık ya da Esc.";
        }

        private void TabakaKapatTiklandi(double x, double y)
        {
            // Clicks outside layer-hiding mode are ignored. Clicks on empty space are ignored
            // silently, and the mode stays active for further clicks.
            if (!_tabakaKapatiliyor) return;
            var nesne = cizimPaneli1.KaredekiNesne(x, y);
            if (nesne == null) return;
            if (nesne.Tabaka == null)
            {
                MessageBox.Show("Bu obje bir tabakaya bağlı değil.", "Tabaka Kapat", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Hiding the layer hides every object on it, not just the clicked one. The panel is
            // told the layers changed before it redraws.
            nesne.Tabaka.Gorunur = false;
            cizimPaneli1.TabakalarDegisti();
            cizimPaneli1.Invalidate();
            konumDurumLabel.Text = "\"" + nesne.Tabaka.Ad + "\" tabakası kapatıldı. Başka obje tıklayın ya da sağ tık / Esc ile bitirin.";
        }

        private void ButunTabakalariAc()
        {
            // Makes every layer visible, including those hidden by click mode, then notifies the
            // panel and redraws.
            foreach (var tabaka in cizimPaneli1.Tabakalar) tabaka.Gorunur = true;
            cizimPaneli1.TabakalarDegisti();
            cizimPaneli1.Invalidate();
        }

        private void tabakaAyarlariMenuItem_Click(object sender, EventArgs e)
        {
            // The settings form edits the panel directly. Afterwards only the grid is refreshed.
            using (var form = new TabakaAyarlariForm(cizimPaneli1))
                form.ShowDialog(this);
            ozellikGrid.Refresh();
        }

        /// <summary>
        /// Özellikler panelinin altına eğri (ana ve ara eğri) ayarları bölümü ekler: seçili yüzeye tek tıkla
        /// uygulanan yüzey stili ve stil düzenleme. Yüzey seçilince doldurulur (CizimPaneli1_SecimDegisti).
        /// </summary>
        private void EsYukseklikPaneliniOlustur()
        {
            // Starts hidden. CizimPaneli1_SecimDegisti shows it only while a surface is selected.
            // Children use fixed positions inside the 140-pixel height: title to 24, combo at 28,
            // buttons at 54, curve rows at 84 and 112.
            var panel = new Panel { Dock = DockStyle.Bottom, Height = 140, Visible = false };
            _egriPaneli = panel;
            var baslik = new Label
            {
                Text = "Yüzey Stili", Dock = DockStyle.Top, Height = 24,
                Padding = new Padding(6, 4, 0, 4), Font = ozelliklerBaslikLabel.Font
            };
            panel.Controls.Add(baslik);
            _yuzeyStiliKutusu = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new Point(8, 28), Size = new Size(240, 21)
            };
            // The _egriPaneliDolduruluyor guard stops EgriPaneliniDoldur's Items.Clear and
            // SelectedItem writes from assigning a style back to the surface. Non-style items and
            // a missing surface are also ignored.
            _yuzeyStiliKutusu.SelectedIndexChanged += (s, a) =>
            {
                if (_egriPaneliDolduruluyor || _seciliYuzey == null || !(_yuzeyStiliKutusu.SelectedItem is YuzeyStili stil)) return;
                _seciliYuzey.Stil = stil;
                // The style change is reported to the panel under the property name "Stil".
                cizimPaneli1.OzellikDegisti(_seciliYuzey, "Stil", null);
            };
            var stilDuzenleButonu = new Button
            {
                Text = "Stili Düzenle...", Location = new Point(8, 54), Size = new Size(118, 24)
            };
            // Both buttons do nothing when no surface is selected.
            stilDuzenleButonu.Click += (s, a) =>
            {
                if (_seciliYuzey == null) return;
                YuzeyStiliniDuzenle(_seciliYuzey.Stil);
            };
            var yuzeyDuzenleButonu = new Button
            {
                Text = "Yüzey Özellikleri...", Location = new Point(130, 54), Size = new Size(118, 24)
            };
            yuzeyDuzenleButonu.Click += (s, a) =>
            {
                if (_seciliYuzey == null) return;
                YuzeyOzellikleriniAc(_seciliYuzey, null);
                ozellikGrid.Refresh();
            };
            panel.Controls.AddRange(new Control[] { _yuzeyStiliKutusu, stilDuzenleButonu, yuzeyDuzenleButonu });
            // Each row gets getters and a setter for one level of the style: Major at y=84 and
            // Minor at y=112. The setter writes all three values into the style together.
            EgriSatiriEkle("Ana eğri", 84,
                s => s.MajorGoster, s => s.MajorAralik, s => s.MajorRenk,
                (s, goster, aralik, renk) => { s.MajorGoster = goster; s.MajorAralik = aralik; s.MajorRenk = renk; });
            EgriSatiriEkle("Ara eğri", 112,
                s => s.MinorGoster, s => s.MinorAralik, s => s.MinorRenk,
                (s, goster, aralik, renk) => { s.MinorGoster = goster; s.MinorAralik = aralik; s.MinorRenk = renk; });
            ozelliklerPaneli.Controls.Add(panel);
            // Düzenle satırının (Dock = Bottom) üstüne otursun diye sırayı düzenle panelinden bir önce kur.
            ozelliklerPaneli.Controls.SetChildIndex(panel, ozelliklerPaneli.Controls.GetChildIndex(_yuzeyDuzenlePaneli));
        }

        /// <summary>
        /// Ana menüye Hesap menüsü ekler: hesabım / güncellemeleri denetle; durum çubuğunda oturum özeti gösterilir
        /// ve her oturum güncellemesinde yenilenir.
        /// </summary>
        private void HesapArayuzunuEkle()
        {
            // Builds the account menu with two items and adds the session summary label to the
            // status bar.
            var hesapMenu = new ToolStripMenuItem("Hesabım");
            hesapMenu.DropDownItems.Add("Hesabım...", null, (s, e) =>
            {
                using (var hesabim = new Lisans.HesabimFormu()) hesabim.ShowDialog(this);
            });
            hesapMenu.DropDownItems.Add("Güncellemeleri denetle", null, (s, e) => Lisans.GuncellemeDenetleyici.ElleDenetle(this));
            anaMenuStrip.Items.Add(hesapMenu);
            durumStrip.Items.Add(oturumDurumLabel);
            // Shows the summary at once, so it does not wait for the first session update.
            OturumOzetiniGoster();
            // The static event is unsubscribed when the form closes, so the session manager no
            // longer calls into a closed form.
            Lisans.OturumYoneticisi.OturumGuncellendi += OturumYoneticisi_OturumGuncellendi;
            FormClosed += (s, e) => Lisans.OturumYoneticisi.OturumGuncellendi -= OturumYoneticisi_OturumGuncellendi;
        }

        private void OturumYoneticisi_OturumGuncellendi(object sender, EventArgs e)
        {
            // The refresh goes through OturumYoneticisi.ArayuzdeCalistir with this form instead of
            // setting the label directly from the event.
            Lisans.OturumYoneticisi.ArayuzdeCalistir(this, OturumOzetiniGoster);
        }

        private void OturumOzetiniGoster()
        {
            oturumDurumLabel.Text = Lisans.OturumYoneticisi.Ozet();
        }

        private void CizimPaneli1_SecimDegisti(object sender, CizimNesnesi secilenNesne)
        {
            // The grid shows any selected object. The surface panels react only to YuzeyNesnesi.
            ozellikGrid.SelectedObject = secilenNesne;
            // Eğri ayarları paneli yalnız yüzey nesnesi seçiliyken görünür; ayarlar seçili yüzeye TEK tıkla uygulanır.
            _seciliYuzey = secilenNesne as YuzeyNesnesi;
            // _seciliYuzey must be set before EgriPaneliniDoldur, which reads it.
            _egriPaneli.Visible = _seciliYuzey != null;
            _yuzeyDuzenlePaneli.Visible = _seciliYuzey != null;
            EgriPaneliniDoldur();
            DuzenSecimDegisti();
            BaglamsalSekmeyiGuncelle();
        }

        /// <summary>
        /// Seçili yüzeyin stilini paneldeki kutulara yükler; stil çizimin stil listesinde yoksa listeye eklenir.
        /// </summary>
        private void EgriPaneliniDoldur()
        {
            // Without a selected surface the panel keeps its previous contents.
            if (_seciliYuzey == null) return;
            // A surface whose style is null or not in the drawing's list is given one from
            // YuzeyStiliBulVeyaEkle, so the combo below can select it.
            if (_seciliYuzey.Stil == null || !cizimPaneli1.YuzeyStilleri.Contains(_seciliYuzey.Stil))
                _seciliYuzey.Stil = cizimPaneli1.YuzeyStiliBulVeyaEkle(_seciliYuzey.Stil);
            // The flag is cleared in finally so an exception cannot leave the combo's change
            // handler disabled.
            _egriPaneliDolduruluyor = true;
            try
            {
                _yuzeyStiliKutusu.Items.Clear();
                _yuzeyStiliKutusu.Items.AddRange(cizimPaneli1.YuzeyStilleri.Cast<object>().ToArray());
                _yuzeyStiliKutusu.SelectedItem = _seciliYuzey.Stil;
                // Each delegate in _egriSatirlari loads one curve row from the style.
                foreach (var formata in _egriSatirlari) formata(_seciliYuzey.Stil);
            }
            finally
            {
                _egriPaneliDolduruluyor = false;
            }
        }

        /// <summary>
        /// Yüzey Düzenle menüsündeki bir komutu çalıştırır: araç komutları aracı başlatır, "geri al" son yüzey
        /// düzenlemesini geri alır, diğerleri yüzey yapıştırır. Yüzey verilmezse seçimden bulunur.
        /// </summary>
        private void YuzeyDuzenleKomutunuCalistir(YuzeyDuzenleKomutu komut, YuzeyNesnesi yuzey)
        {
            // With no surface given, the command text without trailing dots becomes the title of
            // any warning KomutYuzeyi shows.
            yuzey = yuzey ?? KomutYuzeyi(KisaKomutAdi(komut.Metin));
            if (yuzey == null) return;
            // Priority: a command with a tool starts it, Simge "geri al" undoes, and every other
            // command pastes a surface.
            if (komut.Arac.HasValue) YuzeyAraciniBaslat(yuzey, komut.Arac.Value);
            else if (komut.Simge == "geri al") YuzeyDuzenlemesiniGeriAl(yuzey);
            else YuzeyYapistir(yuzey);
        }

        private static string KisaKomutAdi(string metin)
        {
            // Removes every trailing dot, so "Kes..." becomes "Kes".
            return metin.TrimEnd('.');
        }

        /// <summary>
        /// Tek seçili nesne yüzeyse onu, yoksa panelde seçili yüzeyi, o da yoksa çizimdeki tek yüzeyi döndürür;
        /// bulunamazsa kullanıcıyı uyarır.
        /// </summary>
        private YuzeyNesnesi KomutYuzeyi(string baslik)
        {
            // Taking two items is enough to tell exactly one selected object from several.
            var secililer = cizimPaneli1.Nesneler.Where(n => n.Secili).Take(2).ToList();
            if (secililer.Count == 1 && secililer[0] is YuzeyNesnesi secili) return secili;
            // The panel's surface is used only if it is still in the drawing.
            if (_seciliYuzey != null && cizimPaneli1.Nesneler.Contains(_seciliYuzey)) return _seciliYuzey;
            var yuzeyler = cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>().Take(2).ToList();
            // The fallback works only when the drawing holds exactly one surface.
            if (yuzeyler.Count == 1) return yuzeyler[0];
            // The message separates an empty drawing from one with several surfaces and none
            // chosen.
            MessageBox.Show(this, yuzeyler.Count == 0 ? "Çizimde yüzey yok." : "Önce düzenlenecek yüzeyi seçin.",
                baslik, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return null;
        }

        /// <summary>Yüzey düzenleme aracını başlatırken düzenlenecek yüzeyi de bağlar; kilitli yüzeyde uyarır.</summary>
        private void YuzeyAraciniBaslat(YuzeyNesnesi yuzey, CizimAraci arac)
        {
            // A locked surface is rejected before the panel is changed, so the current tool stays
            // as it was.
            if (yuzey.Kilitli)
            {
                MessageBox.Show(this, "\"" + yuzey.Ad + "\" yüzeyi kilitli; düzenlemek için Yüzey Özellikleri'nden kilidi açın.",
                    "Yüzey Düzenle", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The surface is bound first, then the tool is switched.
            cizimPaneli1.DuzenlenenYuzey = yuzey;
            cizimPaneli1.AktifArac = arac;
            cizimPaneli1.Focus();
        }

        private void YuzeyDuzenlemesiniGeriAl(YuzeyNesnesi yuzey)
        {
            // With nothing to undo, the user is told and the tool is left alone.
            if (!yuzey.GeriAlinabilir)
            {
                MessageBox.Show(this, "Geri alınacak bir yüzey düzenlemesi yok.", "Yüzey Düzenle",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            yuzey.GeriAl();
            var oncekiArac = cizimPaneli1.AktifArac;
            // Etkin yüzey aracı, Sec üzerinden yeniden kurularak geri alınan yüzeyle yeniden başlatılır.
            cizimPaneli1.AktifArac = CizimAraci.Sec;
            // The tool is restored only if the previous one was a surface tool. Otherwise the
            // panel stays on Sec.
            if (CizimPaneli.YuzeyAraciMi(oncekiArac)) cizimPaneli1.AktifArac = oncekiArac;
            // The panel is told the surface changed before the grid and canvas refresh.
            cizimPaneli1.YuzeyDegistiBildir();
            ozellikGrid.Refresh();
            cizimPaneli1.Invalidate();
        }

        private void YuzeyDuzenleMenusunuKur()
        {
            // Builds one item per entry of YuzeyDuzenleKomutlari. Each item passes a null surface,
            // so KomutYuzeyi resolves it at click time.
            var menu = new ToolStripMenuItem("Yüzey Düzenle") { Image = RibbonSimgeleri.Al("", 16) };
            foreach (var komut in YuzeyDuzenleKomutlari)
            {
                // Each lambda captures its own command. Tag holds the command's Simge.
                var k = komut;
                menu.DropDownItems.Add(new ToolStripMenuItem(k.Metin, RibbonSimgeleri.Al(k.Simge, 16),
                        (s, a) => YuzeyDuzenleKomutunuCalistir(k, null))
                    { Tag = k.Simge, ToolTipText = k.Simge == "yüzey: yapıştır" ? "Seçili yüzeye (A) listeden seçilen başka bir yüzeyi (B) yapıştırır: B'nin kapladığı yerde A'nın üçgenleri B'ninkilerle değişir" : null });
            }
            // The separator and submenu go at the end of the Yüzey menu.
            yuzeyMenuItem.DropDownItems.Add(new ToolStripSeparator());
            yuzeyMenuItem.DropDownItems.Add(menu);
            // The LandXML item is inserted right after yuzeyNoktalariniKaydetMenuItem. If that
            // item is missing, IndexOf gives -1 and the item lands at index 0.
            yuzeyMenuItem.DropDownItems.Insert(
                yuzeyMenuItem.DropDownItems.IndexOf(yuzeyNoktalariniKaydetMenuItem) + 1,
                new ToolStripMenuItem("Yüzeyleri LandXML Olarak Kaydet...", RibbonSimgeleri.Al("", 16), (s, a) => YuzeyleriLandXmlKaydet(null))
                { Tag = "kaydet", ToolTipText = "Çizimdeki yüzeyleri (seçilenleri) LandXML TIN yüzeyi olarak tek dosyaya kaydeder (Civil 3D içe aktarabilir)" });
        }
    }
}
