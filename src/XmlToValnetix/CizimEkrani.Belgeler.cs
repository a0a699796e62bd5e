/*
 * Builds the drawing form's multi-document tab strip and rebuilds its right-click context menu.
 * BelgeleriKur creates the tab control and wires tab switching, tab closing, the extra File menu
 * items, dirty tracking from panel history and surface edits, and the close prompt, then opens an
 * empty document. Each tab's Tag holds its CizimBelgesi, and tab lookups compare that Tag by
 * reference. The _belgeDegistiriliyor flag mutes the tab-selection and dirty handlers while tabs
 * are being switched or added. BelgeDurumunuSakla copies the panel and projection state into the
 * active document before that state is read, for example by the close prompt.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Arayuz;
using XmlToValnetix.Cizim;
using XmlToValnetix.Projeksiyon;

namespace XmlToValnetix
{
    public partial class CizimEkrani : Form
    {
        /// <summary>
        /// Bir çizim sekmesinin belge durumu: ad, kayıtlı dosya yolu, kendi çizimi ve değişiklik bayrağı.
        /// </summary>
        private sealed class CizimBelgesi
        {
            /// <summary>
            /// Shown as the tab text and in the window title; YeniBelge fills it with "Yeni" plus a
            /// counter when no name is given.
            /// </summary>
            public string Ad;
            /// <summary>
            /// Null means the document has never been saved, and the tab tooltip then shows the
            /// name with "(kaydedilmedi)" instead of a path.
            /// </summary>
            public string DosyaYolu;
            /// <summary>
            /// Snapshot of the panel's drawing, replaced by BelgeDurumunuSakla; its NesneSayisi
            /// decides whether a dirty document appears in the close prompt.
            /// </summary>
            public XmlToValnetix.Cizim.CizimPaneli.BelgeDurumu Durum = new XmlToValnetix.Cizim.CizimPaneli.BelgeDurumu();
            /// <summary>
            /// Set by the history and surface-edit handlers, and shown as a trailing " *" on the
            /// tab. A dirty document whose snapshot has zero objects is left out of the close
            /// prompt.
            /// </summary>
            public bool Degisti;
            /// <summary>
            /// Projection system, zone and satellite-underlay settings are stored per document, so
            /// each tab can keep its own; BelgeDurumunuSakla fills them from the form's current
            /// values.
            /// </summary>
            public XmlToValnetix.Projeksiyon.ProjeksiyonSistemi Sistem;
            public XmlToValnetix.Projeksiyon.DilimBilgisi? Dilim;
            public bool UyduAltligi;
            public int UyduOpaklik = 100;
        }

        /// <summary>
        /// Clears and refills the shared context menu on each call. konum is in panel screen
        /// coordinates and is converted to world coordinates for the hit tests. Sections for the
        /// object under the cursor come first, then the generic clipboard, selection and view
        /// items.
        /// </summary>
        private void SagTikMenusunuDoldur(Point konum)
        {
            ContextMenuStrip menu = _sagTikMenusu;
            menu.Items.Clear();
            int n = cizimPaneli1.Nesneler.Count(x => x.Secili);
            // Take(2) makes Count == 1 mean exactly one object is selected: with three selected, n
            // is 3 and secili.Count is 2, so the single-object sections below are skipped.
            List<CizimNesnesi> secili = cizimPaneli1.Nesneler.Where(x => x.Secili).Take(2).ToList();
            BlokSagTikOgeleri(menu, secili);

            // Seçili profil görünümü yoksa imlecin altındaki profil görünümü
            BoykesitGorunumNesnesi boy = secili.Count == 1 ? secili[0] as BoykesitGorunumNesnesi : null;
            // When the selection is not a single profile view, the profile view under the cursor
            // is used instead.
            if (boy == null)
            {
                double dunyaX, dunyaY;
                cizimPaneli1.Gorunum.EkrandanDunyayaHassas(konum, cizimPaneli1.Width, cizimPaneli1.Height, out dunyaX, out dunyaY);
                boy = NoktadakiProfilGorunumu(dunyaX, dunyaY);
            }
            if (boy != null)
            {
                BoykesitGorunumNesnesi b = boy;
                ToolStripMenuItem ozBoy = MenuOgesi("Profil Görünümü Özellikleri...", '\uE713', null, () => ProfilGorunumuOzellikleriniAc(b));
                ozBoy.Font = new Font(ozBoy.Font, FontStyle.Bold);
                menu.Items.Add(ozBoy);
                menu.Items.Add(MenuOgesi("Profil Etiketleri...", '\uE8EC', null, () => ProfilEtiketleriniAc(b)));
                menu.Items.Add(MenuOgesi("Profil Görünümü Stili...", '\uE771', null, () => ProfilGorunumuStiliniAc(b)));
                menu.Items.Add(MenuOgesi("Kırmızı Kot Çiz / Düzenle (Düşey Editörü)...", '\uE70F', null, () => BoykesitDuseyEditorunuAc(b)));
                menu.Items.Add(MenuOgesi("Profil Şablonları...", '\uE8A5', null, () => ProfilSablonlariniAc(b.SablonAdi)));
                menu.Items.Add(new ToolStripSeparator());
            }
            // Seçili koridor yoksa imlecin altındaki koridorun en yakın kesiti için Km'li öğe
            KoridorNesnesi kor = secili.Count == 1 ? secili[0] as KoridorNesnesi : null;
            // The corridor under the cursor is only looked up when no profile view was found, so a
            // profile view takes precedence over a corridor section item.
            if (kor == null && boy == null)
            {
                double kx, ky;
                cizimPaneli1.Gorunum.EkrandanDunyayaHassas(konum, cizimPaneli1.Width, cizimPaneli1.Height, out kx, out ky);
                kor = NoktadakiKoridor(kx, ky);
                if (kor != null)
                {
                    // The bold section item only appears when the corridor has a nearest section.
                    // Its Km value is captured for the handler and formatted with three decimals
                    // in the label.
                    KoridorKesiti yakin = kor.EnYakinKesit(kx, ky);
                    if (yakin != null)
                    {
                        KoridorNesnesi kors = kor;
                        double km = yakin.Km;
                        ToolStripMenuItem ozel = new ToolStripMenuItem("Koridor Kesiti (" + GuzergahNesnesi.KmMetni(km, 3) + ")...",
                            null, (s, e) => KoridorKesitleriniAc(kors, km));
                        ozel.Font = new Font(ozel.Font, FontStyle.Bold);
                        menu.Items.Add(ozel);
                    }
                }
            }
            // Corridor commands are added for a selected corridor as well as one found under the
            // cursor.
            if (kor != null)
            {
                foreach (AracAlaniKomutu ar in KoridorKomutlari(kor))
                {
                    // A command with null Metin marks a separator, not a clickable item.
                    if (ar.Metin == null) { menu.Items.Add(new ToolStripSeparator()); continue; }
                    AracAlaniKomutu komut = ar;
                    menu.Items.Add(new ToolStripMenuItem(komut.Metin, null, (s, e) => komut.Eylem())
                    {
                        Enabled = komut.Etkin,
                        Font = komut.Kalin ? new Font(menu.Font, FontStyle.Bold) : menu.Font
                    });
                }
                menu.Items.Add(new ToolStripSeparator());
            }

            if (secili.Count == 1 && secili[0] is KesitPaftalariNesnesi seciliPaftalar)
            {
                ToolStripMenuItem pAyar = new ToolStripMenuItem("Enkesit Paftası Ayarları...", null,
                    (s, e) => PaftaAyarlariniAc(seciliPaftalar));
                pAyar.Font = new Font(pAyar.Font, FontStyle.Bold);
                menu.Items.Add(pAyar);
                menu.Items.Add(new ToolStripMenuItem("PDF'e Yazdır (sayfa sayfa)...", null,
                    (s, e) => PaftalariPdfeYaz(seciliPaftalar)));
                menu.Items.Add(new ToolStripSeparator());
            }
            if (secili.Count == 1 && secili[0] is FeatureLineNesnesi seciliFl)
            {
                ToolStripMenuItem ozel = new ToolStripMenuItem("Yükseklik Editörü...", null,
                    (s, e) => YukseklikEditorunuAc(seciliFl));
                ozel.Font = new Font(ozel.Font, FontStyle.Bold);
                menu.Items.Add(ozel);
                menu.Items.Add(new ToolStripMenuItem("Hızlı Profil Oluştur", null,
                    (s, e) => HizliProfilYerlestir(seciliFl)));
                menu.Items.Add(new ToolStripMenuItem("Feature Line Özellikleri", null,
                    (s, e) => OzellikleriGoster()));
                menu.Items.Add(new ToolStripSeparator());
            }
            if (secili.Count == 1 && secili[0] is YuzeyNesnesi seciliYuzey)
            {
                ToolStripMenuItem ozel = new ToolStripMenuItem("Yüzey Özellikleri...", null,
                    (s, e) => YuzeyOzellikleriniAc(seciliYuzey, null));
                ozel.Font = new Font(ozel.Font, FontStyle.Bold);
                menu.Items.Add(ozel);
                menu.Items.Add(new ToolStripMenuItem("Yüzey Stilini Düzenle...", null,
                    (s, e) => YuzeyStiliniDuzenle(cizimPaneli1.YuzeyStiliBulVeyaEkle(seciliYuzey.Stil))));
                menu.Items.Add(new ToolStripMenuItem("LandXML Olarak Kaydet...", null,
                    (s, e) => YuzeyleriLandXmlKaydet(new List<YuzeyNesnesi> { seciliYuzey })));
                // The definition submenu is offered only for surfaces built neither from a
                // corridor nor from a volume. Corridor surfaces skip the separator here because
                // the next block adds its own after the update item.
                if (seciliYuzey.KoridorKaynagi == null && seciliYuzey.HacimKaynagi == null)
                    menu.Items.Add(TanimAltMenusu(seciliYuzey));
                if (seciliYuzey.KoridorKaynagi == null) menu.Items.Add(new ToolStripSeparator());
            }
            // A non-null status string means the corridor surface needs attention; the item then
            // gets a warning mark, bold text and the status as its tooltip.
            if (secili.Count == 1 && secili[0] is YuzeyNesnesi kaynakliYuzey && kaynakliYuzey.KoridorKaynagi != null)
            {
                string durum = KoridorYuzeyiDurumu(kaynakliYuzey);
                ToolStripMenuItem guncelle = new ToolStripMenuItem("Koridor Yüzeyini Güncelle" + (durum != null ? "  ⚠" : ""),
                    null, (s, e) => KoridorYuzeyiniGuncelle(kaynakliYuzey)) { ToolTipText = durum ?? "Yüzey koridoruna göre güncel." };
                if (durum != null) guncelle.Font = new Font(guncelle.Font, FontStyle.Bold);
                menu.Items.Add(guncelle);
                menu.Items.Add(new ToolStripSeparator());
            }
            if (SeciliGuzergah() != null)
            {
                // Güzergah alanı açılır menüde (Ribbon'daki açılır simgeli düğme gibi)
                menu.Items.Add(new ToolStripMenuItem("Güzergah", Simge('\uE81D')) { DropDown = _guzergahMenusu });
                menu.Items.Add(new ToolStripSeparator());
            }

            // Son komutlar — en sonuncusu üstte ve kalın
            ToolStripMenuItem sonKomutlar = new ToolStripMenuItem("Son Komutlar", Simge('\uE81C')) { Enabled = _sonKomutlar.Count > 0 };
            // Entry 0 of _sonKomutlar is treated as the most recent command: it gets an icon, bold
            // text and the "Boşluk" label. ShortcutKeyDisplayString only displays that text and
            // binds no key here.
            for (int i = 0; i < _sonKomutlar.Count; i++)
            {
                // son is declared inside the loop body, so each handler captures its own command
                // rather than the shared loop index.
                KeyValuePair<string, Action> son = _sonKomutlar[i];
                ToolStripMenuItem komut = new ToolStripMenuItem(son.Key, i == 0 ? Simge('\uE8EE') : null, (s, e) => son.Value());
                if (i == 0) { komut.ShortcutKeyDisplayString = "Boşluk"; komut.Font = new Font(komut.Font, FontStyle.Bold); }
                sonKomutlar.DropDownItems.Add(komut);
            }
            menu.Items.Add(sonKomutlar);

            // Pano alanı — açılır simgeli düğme (Kes/Kopyala/Yapıştır)
            ToolStripMenuItem pano = new ToolStripMenuItem("Pano", Simge('\uE77F'));
            pano.DropDownItems.Add(MenuOgesi("Kes", '\uE8C6', "Ctrl+X", () => KomutBaslat(DuzenKomutu.PanoyaKes)));
            pano.DropDownItems.Add(MenuOgesi("Kopyala", '\uE8C8', "Ctrl+C", () => KomutBaslat(DuzenKomutu.PanoyaKopyala)));
            pano.DropDownItems.Add(MenuOgesi("Baz Noktasıyla Kopyala", '\uE707', "Ctrl+Shift+C", () => KomutBaslat(DuzenKomutu.ReferansKopyala)));
            pano.DropDownItems.Add(new ToolStripSeparator());
            // Both paste items are disabled while the clipboard list _pano is empty.
            pano.DropDownItems.Add(MenuOgesi("Yapıştır", '\uE77F', "Ctrl+V", () => KomutBaslat(DuzenKomutu.Yapistir), _pano.Count > 0));
            pano.DropDownItems.Add(MenuOgesi("Orijinal Yerine Yapıştır", '\uE7C1', "Ctrl+Shift+V", KoordinatliYapistir, _pano.Count > 0));
            menu.Items.Add(pano);

            menu.Items.Add(new ToolStripSeparator());
            ToolStripMenuItem ozellikler = MenuOgesi("Özellikler", '\uE8FD', null, OzellikleriAcKapat);
            ozellikler.Checked = OzelliklerAcik;
            menu.Items.Add(ozellikler);
            menu.Items.Add(MenuOgesi("Hızlı Seçim...", '\uE71C', null, HizliSecim));
            menu.Items.Add(MenuOgesi("Bul / Değiştir...", '\uE721', "Ctrl+F", BulDegistir));

            menu.Items.Add(new ToolStripSeparator());
            // Undo and redo are enabled from the panel's current history flags.
            menu.Items.Add(MenuOgesi("Geri Al", '\uE7A7', "Ctrl+Z", GeriAl, cizimPaneli1.GeriAlinabilir));
            menu.Items.Add(MenuOgesi("İleri Al", '\uE7A6', "Ctrl+Y", IleriAl, cizimPaneli1.Ilerlenebilir));
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(MenuOgesi("Tümünü Seç", '\uE8B3', "Ctrl+A", () => SecimiUygula(_ => true, SecimBirlesimi.Yeni)));
            // Selection-dependent items appear only when at least one object is selected. The
            // deselect label shows the count, for example "Seçimi Kaldır (3)".
            if (n > 0)
            {
                ToolStripMenuItem benzerSecMn = MenuOgesi("Benzerlerini Seç", '\uE8B3', null, BenzerleriniSec);
                benzerSecMn.ToolTipText = "Seçili objelerle aynı " + BenzerSecim.Ozet(BenzerSecimAyari.Gecerli) + " olan objeleri seçer.";
                menu.Items.Add(benzerSecMn);
                menu.Items.Add(MenuOgesi("Benzerlerini Seç Ayarları...", '\uE713', null, BenzerSecimAyarlari));
                menu.Items.Add(MenuOgesi("Seçimi Kaldır (" + n + ")", '\uE8E6', "Esc", () => SecimiUygula(_ => false, SecimBirlesimi.Yeni)));
                menu.Items.Add(MenuOgesi("Seçilenleri Sil", '\uE74D', "Del", () => { cizimPaneli1.SeciliNesneleriSil(); cizimPaneli1.DegisiklikKaydet(); }));
                ToolStripMenuItem cizimSirasimn = new ToolStripMenuItem("Çizim Sırası");
                cizimSirasimn.DropDownItems.AddRange(CizimSirasiOgeleri(false));
                menu.Items.Add(cizimSirasimn);
            }
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(MenuOgesi("Tümünü Göster", '\uE740', null, () => { cizimPaneli1.TumObjeleriGoster(); cizimPaneli1.Invalidate(); }));
            // The view options item is offered only when nothing is selected.
            if (n == 0)
            {
                menu.Items.Add(new ToolStripSeparator());
                // Görünüm seçenekleri (akıllı ipucu) — sol araç çubuğu Görünüm alanının özeti (#376)
                menu.Items.Add(MenuOgesi("Görünüm Seçenekleri...", '\uE713', null, GorunumSecenekleriniAc));
            }
        }

        /// <summary>Menü öğeleri için simge.</summary>
        private static Bitmap Simge(char kod) { return PanelKomutMenusu.Simge(kod); }

        /// <summary>
        /// Runs once to set up multi-document handling and ends by opening an empty document, so an
        /// active document exists after setup. The dirty handlers and the close prompt depend on
        /// _aktifBelge being set.
        /// </summary>
        private void BelgeleriKur()
        {
            _belgeSekmeleri = new TabControl {
                Dock = DockStyle.Top,
                Height = 24,
                Padding = new Point(10, 3),
                ShowToolTips = true
            };
            Controls.Add(_belgeSekmeleri);
            // Dock layout follows child order. Giving the tab control the toolstrip's index moves
            // the toolstrip after it, so the toolstrip docks at the top first and the tabs dock
            // directly below it.
            Controls.SetChildIndex(_belgeSekmeleri, Controls.GetChildIndex(toolStrip1)); // şeridin altında
            _belgeSekmeleri.SelectedIndexChanged += (s, e) =>
            {
                // Ignores selection changes caused by code that is currently adding or switching
                // tabs.
                if (_belgeDegistiriliyor) return;
                if (_belgeSekmeleri.SelectedTab?.Tag is CizimBelgesi belge) BelgeyeGec(belge);
            };

            // Sekme sağ tık menüsü: Kapat / Diğerlerini Kapat
            ContextMenuStrip sekmeMenusu = new ContextMenuStrip();
            // Set by the right-click handler so the menu's commands act on the tab that was
            // clicked, which may not be the selected tab.
            TabPage menuSekmesi = null;
            sekmeMenusu.Items.Add("Kapat", null, (s, e) =>
            {
                if (menuSekmesi?.Tag is CizimBelgesi belge) BelgeyiKapat(belge);
            });
            sekmeMenusu.Items.Add("Diğerlerini Kapat", null, (s, e) =>
            {
                if (!(menuSekmesi?.Tag is CizimBelgesi korunan)) return;
                // The list of other documents is copied before closing starts, and the loop stops
                // at the first close that is cancelled, leaving the rest open.
                foreach (CizimBelgesi belge in _belgeler.Where(x => !ReferenceEquals(x, korunan)).ToList())
                    if (!BelgeyiKapat(belge)) return; // iptal edilince dur
            });
            _belgeSekmeleri.MouseUp += (s, e) =>
            {
                // Hit-tests every tab header, because a right or middle click does not select the
                // tab under the mouse.
                TabPage tiklanan = TiklananSekme(e.Location);
                if (tiklanan == null) return;
                if (e.Button == MouseButtons.Right)
                {
                    menuSekmesi = tiklanan;
                    sekmeMenusu.Show(_belgeSekmeleri, e.Location);
                }
                else if (e.Button == MouseButtons.Middle && tiklanan.Tag is CizimBelgesi belge)
                {
                    BelgeyiKapat(belge);
                }
            };

            dosyaAcMenuItem.Text = "Aç...";
            dosyaAcMenuItem.ShortcutKeys = Keys.Control | Keys.O;
            dosyaAcMenuItem.ToolTipText = "Dosyayı (CZM/DXF/DWG/NCZ) yeni bir sekmede açar";
            dosyaKaydetMenuItem.Text = "Kaydet";
            dosyaKaydetMenuItem.ShortcutKeys = Keys.Control | Keys.S;
            dosyaKaydetMenuItem.ToolTipText = "Çizimi bütün objeleri ve ayarlarıyla sıkıştırılmış CZM dosyası olarak kaydeder";
            ToolStripMenuItem yeniMenuItem = new ToolStripMenuItem("Yeni", null, (s, e) => YeniBelge()) { ShortcutKeys = Keys.Control | Keys.N, ToolTipText = "Boş bir çizim sekmesi açar" };
            ToolStripMenuItem ekleMenuItem = new ToolStripMenuItem("Ekle...", null, (s, e) => DosyaAc(false)) { ToolTipText = "Dosyadaki (CZM/DXF/DWG/NCZ) objeleri aktif çizime ekler" };
            ToolStripMenuItem farkliKaydetMenuItem = new ToolStripMenuItem("Farklı Kaydet...", null, (s, e) => AktifBelgeyiKaydet(true)) { ShortcutKeys = Keys.Control | Keys.Shift | Keys.S, ToolTipText = "Çizimi yeni bir adla CZM ya da DXF olarak kaydeder" };
            ToolStripMenuItem kapatMenuItem = new ToolStripMenuItem("Kapat", null, (s, e) => { if (_aktifBelge != null) BelgeyiKapat(_aktifBelge); }) { ShortcutKeys = Keys.Control | Keys.F4 };
            // Each insert looks up the index of its anchor item again, which places Yeni first,
            // Ekle after Aç, Farklı Kaydet after Kaydet, then Kapat and a separator after it.
            dosyaMenuItem.DropDownItems.Insert(0, yeniMenuItem);
            dosyaMenuItem.DropDownItems.Insert(dosyaMenuItem.DropDownItems.IndexOf(dosyaAcMenuItem) + 1, ekleMenuItem);
            dosyaMenuItem.DropDownItems.Insert(dosyaMenuItem.DropDownItems.IndexOf(dosyaKaydetMenuItem) + 1, farkliKaydetMenuItem);
            dosyaMenuItem.DropDownItems.Insert(dosyaMenuItem.DropDownItems.IndexOf(farkliKaydetMenuItem) + 1, kapatMenuItem);
            dosyaMenuItem.DropDownItems.Insert(dosyaMenuItem.DropDownItems.IndexOf(kapatMenuItem) + 1, new ToolStripSeparator());

            YazdirmaMenusunuOlustur();
            cizimPaneli1.GecmisDegisti += (s, e) => {
                // Only the change from clean to dirty is handled; events during document
                // switching, or while the document is already dirty, are ignored.
                if (_belgeDegistiriliyor || _aktifBelge == null || _aktifBelge.Degisti) return;
                // Geri alınacak bir adım yoksa belge kirli sayılmaz.
                if (!cizimPaneli1.GeriAlinabilir) return;
                _aktifBelge.Degisti = true;
                SekmeMetniniGuncelle(_aktifBelge);
            };
            cizimPaneli1.YuzeyDuzenlendi += (s, e) => {
                // Surface edits mark the document dirty without the undo check used for history
                // changes.
                if (_belgeDegistiriliyor || _aktifBelge == null || _aktifBelge.Degisti) return;
                // Yüzey düzenlemesi de belge kirliliği sayılır.
                _aktifBelge.Degisti = true;
                SekmeMetniniGuncelle(_aktifBelge);
            };

            FormClosing += (s, e) =>
            {
                // Leaves a close that an earlier handler has already cancelled untouched.
                if (e.Cancel) return;
                // An open block edit must be finished first; if it is not ended, the form stays
                // open.
                if (!BlokDuzenlemesiniSonlandir("ekranı kapatmadan")) { e.Cancel = true; return; }
                // Refreshes the active document's snapshot so its object count reflects the
                // panel's current drawing before the dirty list is built.
                BelgeDurumunuSakla();
                List<string> kirli = _belgeler.Where(b => b.Degisti && b.Durum.NesneSayisi > 0)
                    .Select(b => b.Ad).ToList();
                if (kirli.Count == 0) return;
                // The default button is No, so pressing Enter keeps the form open.
                if (MessageBox.Show(this, "Kaydedilmemiş değişiklikleri olan çizimler var:\n\n" +
                    string.Join("\n", kirli) + "\n\nYine de kapatılsın mı?", "Çizim Ekranı",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                    e.Cancel = true;
            };

            // Boş bir belgeyle başlanır; dosyalar Dosya > Aç ile açılır.
            YeniBelge();
        }

        /// <summary>
        /// Returns the tab whose header rectangle contains the point, or null when the point is
        /// outside every header.
        /// </summary>
        private TabPage TiklananSekme(Point konum)
        {
            for (int i = 0; i < _belgeSekmeleri.TabCount; i++)
                if (_belgeSekmeleri.GetTabRect(i).Contains(konum)) return _belgeSekmeleri.TabPages[i];
            return null;
        }

        private TabPage BelgeSekmesi(CizimBelgesi belge)
        {
            // Matches by reference on the Tag, so two documents with the same name or path still
            // map to their own tabs.
            return _belgeSekmeleri.TabPages.Cast<TabPage>().FirstOrDefault(t => ReferenceEquals(t.Tag, belge));
        }

        private void SekmeMetniniGuncelle(CizimBelgesi belge)
        {
            TabPage sekme = BelgeSekmesi(belge);
            if (sekme == null) return;
            // A dirty document named Yeni1 is shown as "Yeni1 *".
            sekme.Text = belge.Ad + (belge.Degisti ? " *" : "");
            sekme.ToolTipText = belge.DosyaYolu ?? (belge.Ad + " (kaydedilmedi)");
            // The window title follows only the active document.
            if (ReferenceEquals(belge, _aktifBelge)) Text = "Çizim Ekranı - " + belge.Ad;
        }

        /// <summary>
        /// Yeni çizim sekmesi açar, ona geçer ve oluşturulan belgeyi döndürür.
        /// </summary>
        private CizimBelgesi YeniBelge(string ad = null, string dosyaYolu = null)
        {
            // The counter is pre-incremented, so the first unnamed document is "Yeni1", the next
            // "Yeni2". Each new document gets its own fresh state object.
            CizimBelgesi belge = new CizimBelgesi { Ad = ad ?? "Yeni" + (++_yeniSayaci), DosyaYolu = dosyaYolu, Durum = new XmlToValnetix.Cizim.CizimPaneli.BelgeDurumu() };
            _belgeler.Add(belge);
            // The flag is raised while the tab is added so a selection change fired by the add
            // does not switch documents early. The finally block clears it even if the add throws.
            _belgeDegistiriliyor = true;
            try { _belgeSekmeleri.TabPages.Add(new TabPage { Tag = belge }); }
            finally { _belgeDegistiriliyor = false; }
            SekmeMetniniGuncelle(belge);
            // Switching is done explicitly here, because the selection handler was muted during
            // the add.
            BelgeyeGec(belge);
            return belge;
        }

        private void BelgeDurumunuSakla()
        {
            // Does nothing when there is no active document, for example before the first
            // YeniBelge call.
            if (_aktifBelge == null) return;
            _aktifBelge.Durum = cizimPaneli1.BelgeDurumunuAl();
            _aktifBelge.Sistem = _aktifSistem;
            _aktifBelge.Dilim = _aktifDilim;
            _aktifBelge.UyduAltligi = _uyduAltligi.Acik;
            _aktifBelge.UyduOpaklik = _uyduAltligi.Opaklik;
        }

    }
}
