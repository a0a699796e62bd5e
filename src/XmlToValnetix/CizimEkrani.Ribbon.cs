/*
 * Builds the ribbon interface and the tool-area trees from the form's existing classic menu strip.
 * Each command is looked up in the menu by name, so every ribbon button and tree node ends up
 * running the original menu item's click handler. RibbonKur hides the menu strip, and
 * ProcessCmdKey then dispatches its keyboard shortcuts by searching the menu tree. The ribbon's
 * state-check event drives BaglamsalSekmeyiGuncelle, which opens, replaces or closes a contextual
 * tab depending on which drawing object is selected. Both ribbon commands and shortcuts queue
 * cizimPaneli1.DegisiklikKaydet with BeginInvoke, so it runs after the command's handler has
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Arayuz;
using XmlToValnetix.Cizim;
namespace XmlToValnetix
{
    public partial class CizimEkrani : Form
    {
        /// <summary>Ölçme Hesapları ve Ölçme Veritabanları ağacı (Poligon hesabı, jeoit kot dönüşümleri, LAS...).</summary>
        private IEnumerable<AracAlaniDugumu> OlcmeDugumleri()
        {
            // This is an iterator, so the nodes are created only when the caller enumerates the
            // result, and a fresh set of nodes is built on each enumeration.
            var hesap = new AracAlaniDugumu("Ölçme Hesapları", KlasorSimgesi) { Anahtar = "hesap", Acik = true };
            hesap.Ekle(new AracAlaniDugumu("Poligon Hesabı", KomutSimgesi("Poligon")) { Anahtar = "poligon", CiftTik = PoligonHesabiniAc, Aciklama = "Poligon hesabı penceresini açar." });
            // The lambda passes true here and false on the next node, so one conversion method
            // serves both directions.
            hesap.Ekle(new AracAlaniDugumu("Ortometrik Kottan Elipsoidal Kota", KomutSimgesi("jeoit: elipsoidale")) { Anahtar = "jeoitelipsoidal", CiftTik = () => KotlariJeoitleDonustur(true), Aciklama = "h = H + N (TG-20 jeoit modeli)." });
            hesap.Ekle(new AracAlaniDugumu("Elipsoidal Kottan Ortometrik Kota", KomutSimgesi("jeoit: ortometriğe")) { Anahtar = "jeoitortometrik", CiftTik = () => KotlariJeoitleDonustur(false), Aciklama = "H = h − N (TG-20 jeoit modeli)." });
            hesap.Ekle(new AracAlaniDugumu("Nokta Bulutu (LAS)", KomutSimgesi("Nokta Bulutu")) { Anahtar = "las", CiftTik = () => new Las.LasGoruntuleyiciForm().Show(), Aciklama = "LAS nokta bulutu görüntüleyicisini açar." });
            // Reuses the menu's click handler directly, passing the form as sender and empty event
            // args.
            hesap.Ekle(new AracAlaniDugumu("Nokta Editörü", KomutSimgesi("Nokta Editörü")) { Anahtar = "noktaeditoru", CiftTik = () => noktaEditoruMenuItem_Click(this, EventArgs.Empty) });
            hesap.Yakinda("Nivelman (MDT / GSI)", null, "Şimdilik Giriş Ekranı > Nivelman sekmesinde.");
            yield return hesap;
            var vt = new AracAlaniDugumu("Ölçme Veritabanları", KlasorSimgesi) { Anahtar = "veritabani", Hazir = false };
            vt.Yakinda("Ağlar (Networks)");
            vt.Yakinda("Gözlemler");
            vt.Yakinda("Şekiller (Figures)");
            yield return vt;
            yield return new AracAlaniDugumu("Ekipman Veritabanları", KlasorSimgesi) { Anahtar = "ekipman", Hazir = false, Aciklama = "Alet sabitleri ve hata değerleri." };
            yield return new AracAlaniDugumu("Şekil Önek Veritabanları", KlasorSimgesi) { Anahtar = "sekil", Hazir = false, Aciklama = "Ölçü kodlarından otomatik çizim kuralları." };
        }
        /// <summary>Araç Kutusu ağacı: tüm komutlar (uygulama menülerinden, devre dışı komutlar dahil) + raporlar.</summary>
        private IEnumerable<AracAlaniDugumu> AracKutusuDugumleri()
        {
            // Reads the top-level menu items even while the menu strip is hidden by RibbonKur, so
            // the command tree always mirrors the classic menu.
            var komutlar = new AracAlaniDugumu("Komutlar", KlasorSimgesi) { Anahtar = "komutlar", Acik = true };
            foreach (var ust in anaMenuStrip.Items.OfType<ToolStripMenuItem>())
            {
                var dugum = MenuDugumu(ust);
                if (dugum != null) komutlar.Ekle(dugum);
            }
            yield return komutlar;
            var raporlar = new AracAlaniDugumu("Raporlar", KlasorSimgesi) { Anahtar = "raporlar", Hazir = false, Aciklama = "Şimdilik Giriş Ekranı > Tablo sekmesinde." };
            raporlar.Yakinda("Güzergah Raporları");
            raporlar.Yakinda("Nokta Raporları");
            raporlar.Yakinda("Yüzey / Hacim Raporları");
            raporlar.Yakinda("Enkesit Raporları");
            yield return raporlar;
        }
        /// <summary>Menü öğesini, alt menüsü varsa bir klasör, yoksa çalıştırılabilir bir komut olarak
        /// araç kutusu ağacı düğümüne çevirir; adı boş olan öğeler düşer. Devre dışı komutlar da
        /// listelenir (uzun metinli devre dışı bilgi satırları hariç): gösterilir ama çalıştırılamaz.</summary>
        private AracAlaniDugumu MenuDugumu(ToolStripMenuItem oge)
        {
            // An item whose shortened text comes back null or empty yields null, and the callers
            // skip null results.
            var ad = RibbonGrubu.KisaMetin(oge.Text);
            if (string.IsNullOrEmpty(ad)) return null;
            // Enabled items are always kept, while disabled items are kept only when their text is
            // shorter than 60 characters; a disabled item with a 75-character text is dropped.
            var altOgeler = oge.DropDownItems.OfType<ToolStripMenuItem>()
                .Where(m => m.Enabled || m.Text.Length < 60).ToList();
            // A folder is returned even when every child recursion returns null, so an item whose
            // submenu children all have empty names becomes an empty folder.
            if (altOgeler.Count > 0)
            {
                var klasor = new AracAlaniDugumu(ad, KlasorSimgesi) { Anahtar = ad };
                foreach (var alt in altOgeler)
                {
                    var dugum = MenuDugumu(alt);
                    if (dugum != null) klasor.Ekle(dugum);
                }
                return klasor;
            }
            // Falls back to an icon looked up by name when the menu item has no image. Anahtar is
            // the display name, so two leaves with the same name in different folders share a key.
            return new AracAlaniDugumu(ad, oge.Image ?? KomutSimgesi(ad))
            {
                Anahtar = ad,
                Aciklama = string.IsNullOrEmpty(oge.ToolTipText) ? "Çalıştırmak için çift tıklayın." : oge.ToolTipText,
                CiftTik = () => { if (oge.Enabled) oge.PerformClick(); }
            };
        }

        /// <summary>
        /// When the ribbon exists and the classic menu is hidden, shortcuts are matched against the
        /// menu tree here. A match returns true, which marks the key as handled, and the save of
        /// changes is queued so that it runs after the click handler. In every other case the key
        /// goes to the base handling.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (_ribbon != null && !anaMenuStrip.Visible)
            {
                var oge = KisayolOgesi(anaMenuStrip.Items, keyData);
                if (oge != null && oge.Enabled)
                {
                    oge.PerformClick();
                    BeginInvoke(new Action(cizimPaneli1.DegisiklikKaydet));
                    return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Depth-first search in menu order, so the first matching item wins. Only the matching
        /// item itself is tested for Available, and the search still descends into submenus of
        /// items that are not Available.
        /// </summary>
        private static ToolStripMenuItem KisayolOgesi(ToolStripItemCollection ogeler, Keys tus)
        {
            foreach (var m in ogeler.OfType<ToolStripMenuItem>())
            {
                if (m.ShortcutKeys == tus && m.Available) return m;
                var alt = KisayolOgesi(m.DropDownItems, tus);
                if (alt != null) return alt;
            }
            return null;
        }

        // İlk seviyedeki ana menüyü (Dosya, Düzenle, Çizim...) sekme adıyla bulur.
        private ToolStripMenuItem UstMenu(string ad) =>
            anaMenuStrip.Items.OfType<ToolStripMenuItem>().FirstOrDefault(m => string.Equals(RibbonGrubu.KisaMetin(m.Text), ad, StringComparison.OrdinalIgnoreCase));

        // "Çizim" > "Ölçülendirme" > "Doğrusal" gibi bir yoldan öğe bulur; her adımda önce tam eşleşen,
        // yoksa verilen adla başlayan ilk öğe alınır.
        private ToolStripMenuItem Bul(params string[] yol)
        {
            // yol must contain at least one name, because an empty array makes yol[0] throw. For
            // example, Bul("Çizim", "Ölçülendirme", "Doğrusal") finds the top menu Çizim, then its
            // Ölçülendirme child, then Doğrusal.
            var geçerli = UstMenu(yol[0]);
            foreach (var ad in yol.Skip(1))
            {
                // Checked at the start of each step, so a failed middle step stops the walk, and a
                // failed last step leaves null to be returned.
                if (geçerli == null) return null;
                var alt = geçerli.DropDownItems.OfType<ToolStripMenuItem>().ToList();
                // An exact match beats a prefix match. For "Kopyala", an item named exactly
                // "Kopyala" is chosen over an earlier "Kopyala..."; without an exact match, the
                // first item whose name starts with "Kopyala" is used.
                geçerli = alt.FirstOrDefault(m => string.Equals(RibbonGrubu.KisaMetin(m.Text), ad, StringComparison.OrdinalIgnoreCase))
                    ?? alt.FirstOrDefault(m => RibbonGrubu.KisaMetin(m.Text).StartsWith(ad, StringComparison.OrdinalIgnoreCase));
            }
            return geçerli;
        }

        private void RibbonKur()
        {
            // Görünüm menüsüne klasik menüye geri dönüş öğesi eklenir.
            var gorunum = UstMenu("Görünüm");
            // The toggle is added before the tabs are built, so the separator starts a new group
            // and the toggle itself appears on the ribbon tab that MenudenSekmeKur builds from
            // this menu.
            if (gorunum != null)
            {
                _klasikMenuOgesi = new ToolStripMenuItem("Klasik Menüyü Göster") { CheckOnClick = true };
                // Checking the item shows the classic menu again, and from then on ProcessCmdKey
                // stops intercepting shortcuts.
                _klasikMenuOgesi.CheckedChanged += (s, e) => anaMenuStrip.Visible = _klasikMenuOgesi.Checked;
                gorunum.DropDownItems.Add(new ToolStripSeparator());
                gorunum.DropDownItems.Add(_klasikMenuOgesi);
            }
            _ribbon = new RibbonCubugu();
            // Every ribbon command queues DegisiklikKaydet behind its own handler, in the same way
            // as the keyboard path.
            _ribbon.KomutCalisti += () => BeginInvoke(new Action(cizimPaneli1.DegisiklikKaydet));
            // Each ribbon state check re-evaluates the selection for the contextual tab.
            _ribbon.DurumDenetleniyor += BaglamsalSekmeyiGuncelle;
            var dosya = UstMenu("Dosya");
            if (dosya != null) _ribbon.UygulamaDugmesiEkle("Dosya", dosya);
            // Bul returns null when a path is not found, and that result is passed on as is.
            _ribbon.HizliErisimEkle("Yeni", Bul("Dosya", "Yeni"));
            _ribbon.HizliErisimEkle("Aç", Bul("Dosya", "Aç"));
            _ribbon.HizliErisimEkle("Kaydet", Bul("Dosya", "Kaydet"));
            _ribbon.HizliErisimEkle("Geri Al", Bul("Düzenle", "Geri Al"));
            _ribbon.HizliErisimEkle("İleri Al", Bul("Düzenle", "İleri Al"));
            // The Giriş tab is created before any menu-derived tab.
            GirisSekmesiniKur();
            var diger = new List<ToolStripMenuItem>();
            foreach (ToolStripMenuItem oge in anaMenuStrip.Items.OfType<ToolStripMenuItem>())
            {
                // The Dosya menu was already attached to the application button, so it gets no tab
                // of its own.
                if (ReferenceEquals(oge, dosya)) continue;
                // A top-level item without a dropdown is a direct command, so it is collected and
                // later placed as a large button in the single Araçlar group.
                if (oge.DropDownItems.Count == 0) { diger.Add(oge); continue; } // doğrudan komut → Araçlar grubunda
                // Each remaining menu becomes a tab named by its shortened text.
                MenudenSekmeKur(GrupAdi(oge.Text), oge);
            }
            if (diger.Count > 0)
            {
                var arac = _ribbon.SekmeEkle("Araçlar").GrupEkle("Araçlar");
                foreach (var oge in diger) arac.DugmeEkle(oge, DugmeBoyu.Buyuk);
            }
            Controls.Add(_ribbon);
            // Puts the ribbon at the menu strip's index in the control collection, which WinForms
            // also uses as docking order, so the ribbon docks in the menu's place.
            Controls.SetChildIndex(_ribbon, Controls.GetChildIndex(anaMenuStrip));
            anaMenuStrip.Visible = false;
            // The toolbar is hidden only when none of its available items has text.
            if (!toolStrip1.Items.Cast<ToolStripItem>().Any(i => i.Available && !string.IsNullOrEmpty(i.Text)))
                toolStrip1.Visible = false;
        }

        private static string GrupAdi(string metin) => RibbonGrubu.KisaMetin(metin);

        // Giriş sekmesi: sık kullanılan çizim, değiştirme, ölçülendirme, pano, seçim ve tabaka komutları.
        private void GirisSekmesiniKur()
        {
            var giris = _ribbon.SekmeEkle("Giriş");
            foreach (var ad in new[] { "Çizim", "Düzenle", "Ayarlar" })
            {
                var menu = UstMenu(ad);
                if (menu != null) giris.GuncellenecekMenuler.Add(menu);
            }

            // The optional third argument is the button label. Without it, the label presumably
            // comes from the menu item text.
            var cizim = giris.GrupEkle("Çizim");
            cizim.DugmeEkle(Bul("Çizim", "Çizgi Çiz"), DugmeBoyu.Buyuk, "Çizgi");
            cizim.DugmeEkle(Bul("Çizim", "Çoklu Doğru"), DugmeBoyu.Buyuk, "Çoklu Doğru");
            cizim.DugmeEkle(Bul("Çizim", "Daire Çiz"), DugmeBoyu.Buyuk, "Daire");
            cizim.DugmeEkle(Bul("Çizim", "Yay Çiz"), DugmeBoyu.Kucuk, "Yay");
            cizim.DugmeEkle(Bul("Çizim", "Nokta At"), DugmeBoyu.Kucuk);
            cizim.DugmeEkle(Bul("Çizim", "Yazı Yaz"), DugmeBoyu.Kucuk);

            var degistir = giris.GrupEkle("Değiştir");
            // Each command is looked up under Düzenle by its own name and labelled with that same
            // name.
            foreach (var komut in new[] { "Kaydır", "Döndür", "Kırp", "Kopyala", "Ölçekle", "Uzat", "Köşe Birleştir", "Aynala", "Paralel", "Patlat", "Sil" })
                degistir.DugmeEkle(Bul("Düzenle", komut), DugmeBoyu.Kucuk, komut);

            var olcu = giris.GrupEkle("Ölçülendirme");
            olcu.DugmeEkle(Bul("Çizim", "Ölçülendirme", "Doğrusal"), DugmeBoyu.Buyuk, "Doğrusal");
            olcu.DugmeEkle(Bul("Çizim", "Ölçülendirme", "Hizalı"), DugmeBoyu.Kucuk);
            olcu.DugmeEkle(Bul("Çizim", "Ölçülendirme", "Açısal"), DugmeBoyu.Kucuk);
            olcu.DugmeEkle(Bul("Çizim", "Ölçülendirme", "Yarıçap"), DugmeBoyu.Kucuk);
            olcu.DugmeEkle(Bul("Çizim", "Ölçülendirme", "Çap"), DugmeBoyu.Kucuk);
            olcu.DugmeEkle(Bul("Çizim", "Ölçülendirme", "Kılavuz Çizgi"), DugmeBoyu.Buyuk, "Kılavuz");
            olcu.DugmeEkle(Bul("Çizim", "Ölçülendirme", "Ölçü Stilleri"), DugmeBoyu.Kucuk, "Stiller");
            olcu.DugmeEkle(Bul("Çizim", "Ölçülendirme", "Aktif Ölçü Stili"), DugmeBoyu.Kucuk, "Aktif Stil");

            var pano = giris.GrupEkle("Pano");
            pano.DugmeEkle(Bul("Düzenle", "Yapıştır"), DugmeBoyu.Buyuk);
            pano.DugmeEkle(Bul("Düzenle", "Panoya Kes"), DugmeBoyu.Kucuk, "Kes");
            pano.DugmeEkle(Bul("Düzenle", "Panoya Kopyala"), DugmeBoyu.Kucuk, "Kopyala");
            pano.DugmeEkle(Bul("Düzenle", "Referans Noktası ile Kopyala"), DugmeBoyu.Kucuk, "Baz Noktasıyla");
            pano.DugmeEkle(Bul("Düzenle", "Koordinatlı Yerine Yapıştır"), DugmeBoyu.Kucuk, "Yerine Yapıştır");

            var secim = giris.GrupEkle("Seçim");
            secim.DugmeEkle(Bul("Seçim", "Tümünü Seç"), DugmeBoyu.Kucuk);
            secim.DugmeEkle(Bul("Seçim", "Hızlı Seçim"), DugmeBoyu.Kucuk);
            secim.DugmeEkle(Bul("Düzenle", "Bul / Değiştir"), DugmeBoyu.Kucuk);

            var tabakalar = giris.GrupEkle("Tabakalar");
            // A three-step path that reaches into the Tabaka Ayarları submenu of Ayarlar.
            tabakalar.DugmeEkle(Bul("Ayarlar", "Tabaka Ayarları", "Tabaka Ayarları Penceresi"), DugmeBoyu.Buyuk, "Tabaka Ayarları");
            tabakalar.DugmeEkle(Bul("Ayarlar", "Tabaka Ayarları", "Tıklanan Objenin Tabakasını Kapat"), DugmeBoyu.Kucuk, "Tabakayı Kapat");
            tabakalar.DugmeEkle(Bul("Ayarlar", "Tabaka Ayarları", "Bütün Tabakaları Aç"), DugmeBoyu.Kucuk, "Hepsini Aç");
        }

        // Bir ana menüden sekme kurar: ayıraçlar menüyü gruplara böler; tek başına duran küçük bir
        // alt menü kendi adıyla ayrı bir grup olur.
        private void MenudenSekmeKur(string sekmeAdi, ToolStripMenuItem menu)
        {
            var sekme = _ribbon.SekmeEkle(sekmeAdi);
            sekme.GuncellenecekMenuler.Add(menu);
            // Starts with one empty group, and a separator opens a new group only when the current
            // one already has items. Items A, separator, separator, B, C, separator give [A], [B,
            // C] and a trailing empty group, which the filter below discards.
            var gruplar = new List<List<ToolStripMenuItem>> { new List<ToolStripMenuItem>() };
            foreach (ToolStripItem oge in menu.DropDownItems)
            {
                if (oge is ToolStripSeparator)
                {
                    if (gruplar[gruplar.Count - 1].Count > 0) gruplar.Add(new List<ToolStripMenuItem>());
                }
                else if (oge is ToolStripMenuItem menuOgesi && (menuOgesi.Enabled || menuOgesi.Text.Length < 60))
                {
                    gruplar[gruplar.Count - 1].Add(menuOgesi);
                }
            }
            foreach (var grup in gruplar.Where(g => g.Count > 0))
            {
                // A group holding a single submenu with 1 to 12 children becomes a ribbon group
                // named after that submenu. A submenu with 13 or more children, or a plain single
                // command, falls through to the generic path.
                if (grup.Count == 1 && grup[0].DropDownItems.Count > 0 && grup[0].DropDownItems.Count <= 12)
                {
                    var altMenu = grup[0];
                    // The nested submenu is registered on the tab alongside its parent menu.
                    sekme.GuncellenecekMenuler.Add(altMenu);
                    var altGrup = sekme.GrupEkle(GrupAdi(altMenu.Text));
                    var altOgeler = altMenu.DropDownItems.OfType<ToolStripMenuItem>()
                        .Where(m => m.Enabled || m.Text.Length < 60).ToList();
                    // Three or fewer buttons are drawn large and more are drawn small; a submenu
                    // with 2 children gets large buttons, one with 5 gets small ones.
                    var altBoy = altOgeler.Count <= 3 ? DugmeBoyu.Buyuk : DugmeBoyu.Kucuk;
                    foreach (var alt in altOgeler) altGrup.DugmeEkle(alt, altBoy);
                    continue;
                }
                var ilkAd = GrupAdi(grup[0].Text);
                // The group's name is looked up in GrupAdlari by the shortened text of its first
                // item, and the tab name is used when there is no entry, so several groups can
                // share the tab's name.
                var ribbonGrubu = sekme.GrupEkle(GrupAdlari.TryGetValue(ilkAd, out var grupAdi) ? grupAdi : sekmeAdi);
                var boy = grup.Count <= 3 ? DugmeBoyu.Buyuk : DugmeBoyu.Kucuk;
                foreach (var komut in grup) ribbonGrubu.DugmeEkle(komut, boy);
            }
        }

        /// <summary>Bağlamsal sekmeler: seçili nesneye uygun sekmenin adını verir; uygun sekme yoksa null.</summary>
        private static string BaglamsalSekmeAdi(CizimNesnesi nesne)
        {
            // Type patterns are tested in order and the first match wins. A null object matches
            // none of them and falls to default, returning null.
            switch (nesne)
            {
                case GuzergahNesnesi _: return "Güzergah";
                case BoykesitGorunumNesnesi _: return "Profil Görünümü";
                case YuzeyNesnesi _: return "Yüzey";
                case KoridorNesnesi _: return "Koridor";
                case FeatureLineNesnesi _: return "Feature Line";
                case KesitPaftalariNesnesi _: return "Enkesit Paftaları";
                case HacimTablosuNesnesi _: return "Hacim Tablosu";
                case HizliProfilNesnesi _: return "Hızlı Profil";
                case NoktaNesnesi _: return "Nokta";
                default: return null;
            }
        }
        private void BaglamsalSekmeyiGuncelle()
        {
            if (_ribbon == null) return;
            // Bağlamsal sekme yalnız tam olarak tek nesne seçiliyken açılır.
            var secili = cizimPaneli1.Nesneler.Where(n => n.Secili).Take(2).ToList();
            var nesne = secili.Count == 1 && BaglamsalSekmeAdi(secili[0]) != null ? secili[0] : null;
            // A newly selected object is ignored while EkranBosBekliyor() returns false, which
            // closes any open contextual tab. The object already shown keeps its tab regardless.
            if (nesne != null && !ReferenceEquals(nesne, _baglamNesnesi) && !EkranBosBekliyor()) nesne = null;
            // Returning here keeps the tab from being rebuilt on every state check while the
            // selection is unchanged.
            if (ReferenceEquals(nesne, _baglamNesnesi)) return; // sekme zaten bu nesne için açık
            _baglamNesnesi = nesne;
            if (nesne == null) { _ribbon.BaglamsalSekmeyiKapat(); return; }
            // The tab name is built from the same lookup, so a selected YuzeyNesnesi opens "Seçili
            // Yüzey".
            var sekme = _ribbon.BaglamsalSekmeEkle("Seçili " + BaglamsalSekmeAdi(nesne));
            BaglamsalSekmeyiDoldur(sekme, nesne);
            _ribbon.SekmeSec(sekme);
        }
        private void BaglamsalSekmeyiDoldur(RibbonSekmesi sekme, CizimNesnesi nesne)
        {
            // This switch handles the same types as BaglamsalSekmeAdi. A type listed there but not
            // here would get only the common groups.
            switch (nesne)
            {
                case GuzergahNesnesi g: GuzergahSekmesi(sekme, g); break;
                case BoykesitGorunumNesnesi b: ProfilSekmesi(sekme, b); break;
                case YuzeyNesnesi y: YuzeySekmesi(sekme, y); break;
                case KoridorNesnesi k: KoridorSekmesi(sekme, k); break;
                case FeatureLineNesnesi f: FeatureLineSekmesi(sekme, f); break;
                case KesitPaftalariNesnesi p: PaftaSekmesi(sekme, p); break;
                case HacimTablosuNesnesi h: HacimTablosuSekmesi(sekme, h); break;
                case HizliProfilNesnesi h: HizliProfilSekmesi(sekme, h); break;
                case NoktaNesnesi np:
                    // Narrows the selection to this point alone before calling the Point Editor's
                    // menu handler.
                    sekme.GrupEkle("Nokta").DugmeEkle("Nokta Editöründe Aç...", () => { foreach (var n in cizimPaneli1.Nesneler) n.Secili = ReferenceEquals(n, np); noktaEditoruMenuItem_Click(this, EventArgs.Empty); }, DugmeBoyu.Buyuk, "Nokta Editörü");
                    break;
            }
            // Common groups are added after the type-specific ones, so they end up last on every
            // contextual tab.
            OrtakGruplariEkle(sekme, nesne);
        }
    }
}
