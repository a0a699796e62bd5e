/*
 * Adds a right-click menu and Ctrl shortcuts to a drawing panel, and keeps a private clipboard of
 * cloned objects together with a reference point. Every command goes through Calistir, which files
 * it in a most-recent-first list of at most ten, so that Space or Enter and the menu can replay
 * it. Copy-with-base-point and paste do not finish at once. They set _istek and start point
 * picking on the panel; the panel's NoktaTiklandi event then completes the request, and
 * NoktaAlmaBitti clears it. The menu is rebuilt on each right-button release, and it and the Ctrl
 * shortcuts work only while the select tool is active, no point is pending and MesgulMu does not
 * report busy.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Çizim paneli için sağ tık menüsü ve klavye kısayolları (Ctrl+C/X/V ile panoya kopyala, "Orijinal
    /// Yerine Yapıştır", "Baz Noktasıyla Kopyala", en fazla 10 maddelik "Son Komutlar", Ctrl+A
    /// "Tümünü Seç", Ctrl+F "Bul/Değiştir", Boşlukla son komutu tekrarla). Nokta gerektiren komutlarda
    /// (baz noktasıyla kopyala / yapıştır) tıklanan noktayı panelden alır (CizimPaneli.NoktaTiklandi).
    /// <see cref="MesgulMu"/> true döndürdüğü sürece menü ve kısayollar devre dışıdır.
    /// </summary>
    public sealed class PanelKomutMenusu
    {
        /// <summary>
        /// Names the operation that the next clicked point completes; Yok means no point is
        /// awaited, and EkranBos requires Yok.
        /// </summary>
        private enum NoktaIstegi { Yok, BazNoktasi, Yapistir }

        private readonly CizimPaneli _panel;
        private readonly Control _sahip;
        /// <summary>
        /// The same menu instance is reused, and MenuyuDoldur clears and refills it before each
        /// Show.
        /// </summary>
        private readonly ContextMenuStrip _menu = new ContextMenuStrip { ShowImageMargin = true };
        /// <summary>
        /// Each entry holds a display name and its replay action; index 0 is the newest and the one
        /// that Space, Enter and the bold menu item replay.
        /// </summary>
        private readonly List<KeyValuePair<string, Action>> _sonKomutlar = new List<KeyValuePair<string, Action>>();
        /// <summary>
        /// Holds results of NesneDonusumleri.Klonla rather than the panel's own objects, and every
        /// paste clones again, so repeated pastes each add new objects.
        /// </summary>
        private readonly List<CizimNesnesi> _pano = new List<CizimNesnesi>();
        /// <summary>
        /// _panoX/_panoY form the clipboard reference point. A paste moves its clones by the
        /// clicked point minus this point. Kopyala sets it to the smallest X and smallest Y over
        /// all end points, while a base-point copy sets it to the clicked point.
        /// </summary>
        private double _panoX;
        private double _panoY;
        private NoktaIstegi _istek;
        /// <summary>
        /// The selection captured when a base-point copy starts, kept until the point arrives,
        /// because PanoyaAl needs the objects and the point together.
        /// </summary>
        private List<CizimNesnesi> _bazNesneleri;
        /// <summary>
        /// Set on right-button press and consumed on release, so the menu opens only if the screen
        /// was idle when the button went down, and only once per press.
        /// </summary>
        private bool _sagTikUygun;
        /// <summary>
        /// Evaluated in PreviewKeyDown, which runs before KeyDown; the first Space or Enter
        /// consumes it, so one press replays at most once.
        /// </summary>
        private bool _tekrarUygun;

        /// <summary>
        /// When this is null, the panel counts as not busy.
        /// </summary>
        public Func<bool> MesgulMu { get; set; }

        /// <summary>
        /// Called at the end of every menu rebuild, after a separator, so the owner can append
        /// items of its own.
        /// </summary>
        public Action<ToolStripItemCollection> EkOgeler { get; set; }

        /// <summary>
        /// Invoked after commands that change objects or the selection, so the owner can refresh
        /// dependent views.
        /// </summary>
        public Action Degisti { get; set; }

        /// <summary>
        /// Receives status hint text; Bilgi("") is used to clear the hint.
        /// </summary>
        public Action<string> Ipucu { get; set; }

        public PanelKomutMenusu(CizimPaneli panel, Control sahip)
        {
            _panel = panel;
            _sahip = sahip;
            panel.MouseDown += delegate(object s, MouseEventArgs e)
            {
                // Only the right button is checked; the idle state is sampled at press time and
                // read on release.
                if (e.Button == MouseButtons.Right)
                    _sagTikUygun = EkranBos();
            };
            panel.MouseUp += delegate(object s, MouseEventArgs e)
            {
                // A release whose press was not idle, or a second release, opens nothing.
                if (e.Button != MouseButtons.Right || !_sagTikUygun) return;
                _sagTikUygun = false;
                MenuyuDoldur();
                _menu.Show(panel, e.Location);
            };
            panel.PreviewKeyDown += delegate { _tekrarUygun = EkranBos(); };
            panel.KeyDown += KlavyeKomutlari;
            // Tool changes are recorded but not run here; replaying the entry just makes that tool
            // active again. Select and point-pick are not worth recording.
            panel.AracDegisti += delegate(object s, CizimAraci arac)
            {
                if (arac != CizimAraci.Sec && arac != CizimAraci.NoktaAl)
                    KomutKaydet(AracAdi(arac), delegate
                    {
                        _panel.AktifArac = arac;
                    });
            };
            panel.NoktaTiklandi += NoktaTiklandi;
            // Point picking ending without a click cancels a pending copy or paste; the hint is
            // cleared only if something was actually pending.
            panel.NoktaAlmaBitti += delegate
            {
                if (_istek != NoktaIstegi.Yok) Bilgi("");
                _istek = NoktaIstegi.Yok;
            };
        }

        /// <summary>Seçim aracı aktifse, nokta beklenmiyorsa ve meşgul değilse true.</summary>
        private bool EkranBos()
        {
            // A null MesgulMu yields false through ?? false, so the panel counts as not busy.
            return _panel.AktifArac == CizimAraci.Sec && _istek == NoktaIstegi.Yok && !(MesgulMu?.Invoke() ?? false);
        }

        private void Bilgi(string metin)
        {
            if (Ipucu != null) Ipucu(metin);
        }

        /// <summary>
        /// komutu "Son Komutlar" listesine en başa (en son) ekler; listede aynı ada sahip olanı varsa
        /// eskisini sildikten sonra en başa alır; liste en fazla 10 eleman olacak şekilde budanır.
        /// <see cref="CizimPaneli"/> araç olaylarından gelir; sağ tık menüsü komutları da buradan geçer.
        /// </summary>
        public void KomutKaydet(string ad, Action eylem)
        {
            // Example: with the list [Kopyala, Çizgi], KomutKaydet("Çizgi", …) removes the old
            // Çizgi and gives [Çizgi, Kopyala]. An eleventh distinct name pushes the oldest entry
            // off the end.
            _sonKomutlar.RemoveAll(k => k.Key == ad);
            _sonKomutlar.Insert(0, new KeyValuePair<string, Action>(ad, eylem));
            if (_sonKomutlar.Count > 10)
                _sonKomutlar.RemoveRange(10, _sonKomutlar.Count - 10);
        }

        private void Calistir(string ad, Action eylem)
        {
            // The recorded action calls Calistir again, so a replayed command also moves back to
            // the top. Recording happens before eylem runs, so the command is listed even if it
            // stops early, for example when there is no selection.
            KomutKaydet(ad, delegate { Calistir(ad, eylem); });
            eylem();
        }

        private void KlavyeKomutlari(object sender, KeyEventArgs e)
        {
            // Space or Enter without Ctrl replays the newest command. The key is marked handled
            // even when the list is empty, so it never reaches the panel as ordinary input.
            if ((e.KeyCode == Keys.Space || e.KeyCode == Keys.Enter) && !e.Control && _tekrarUygun)
            {
                _tekrarUygun = false;
                if (_sonKomutlar.Count > 0)
                {
                    Bilgi("Son komut tekrarlanıyor: " + _sonKomutlar[0].Key);
                    _sonKomutlar[0].Value();
                }
                e.Handled = e.SuppressKeyPress = true;
                return;
            }
            // The remaining shortcuts need Ctrl and an idle screen; otherwise the key is left to
            // other handlers.
            if (!e.Control || !EkranBos()) return;
            switch (e.KeyCode)
            {
                case Keys.C: if (e.Shift) BazNoktasiylaKopyala(); else Kopyala(false); break;
                case Keys.X: Kopyala(true); break;
                case Keys.V: if (e.Shift) OrijinalYerineYapistir(); else Yapistir(); break;
                case Keys.A: TumunuSec(); break;
                case Keys.F: BulDegistir(); break;
                // Unlisted Ctrl keys return before the key is marked handled, so they still pass
                // through.
                default: return;
            }
            e.Handled = e.SuppressKeyPress = true;
        }

        private List<CizimNesnesi> Seciliker()
        {
            return _panel.Nesneler.Where(n => n.Secili).ToList();
        }

        private void MenuyuDoldur()
        {
            _menu.Items.Clear();
            // Counted once per rebuild and used to enable the clipboard items and show the
            // selection-only items.
            int secili = _panel.Nesneler.Count(n => n.Secili);

            // The submenu is disabled when no command has been recorded. Simge may return null, in
            // which case items simply show no image.
            ToolStripMenuItem son = new ToolStripMenuItem("Son Komutlar", Simge('\uE81C')) { Enabled = _sonKomutlar.Count > 0 };
            for (int i = 0; i < _sonKomutlar.Count; i++)
            {
                // Declared inside the loop body, so each menu item's delegate captures its own
                // entry.
                KeyValuePair<string, Action> komut = _sonKomutlar[i];
                ToolStripMenuItem oge = new ToolStripMenuItem(komut.Key, i == 0 ? Simge('\uE8EE') : null,
                    delegate { komut.Value(); });
                if (i == 0)
                {
                    // Only the first entry gets the bold font and the Space label, because it is
                    // the one that Space replays.
                    oge.ShortcutKeyDisplayString = "Boşluk";
                    oge.Font = new Font(oge.Font, FontStyle.Bold);
                }
                son.DropDownItems.Add(oge);
            }
            _menu.Items.Add(son);

            ToolStripMenuItem pano = new ToolStripMenuItem("Pano", Simge('\uE77F'));
            // Cut and copy are enabled only when something is selected; the paste items are
            // enabled only when the clipboard is not empty.
            pano.DropDownItems.Add(caj("Kes", '\uE8C6', "Ctrl+X", delegate { Kopyala(true); }, secili > 0));
            pano.DropDownItems.Add(caj("Kopyala", '\uE8C8', "Ctrl+C", delegate { Kopyala(false); }, secili > 0));
            pano.DropDownItems.Add(caj("Baz Noktasıyla Kopyala", '\uE707', "Ctrl+Shift+C", BazNoktasiylaKopyala, secili > 0));
            pano.DropDownItems.Add(new ToolStripSeparator());
            pano.DropDownItems.Add(caj("Yapıştır", '\uE77F', "Ctrl+V", Yapistir, _pano.Count > 0));
            pano.DropDownItems.Add(caj("Orijinal Yerine Yapıştır", '\uE7C1', "Ctrl+Shift+V", OrijinalYerineYapistir, _pano.Count > 0));
            _menu.Items.Add(pano);
            _menu.Items.Add(new ToolStripSeparator());

            _menu.Items.Add(caj("Hızlı Seçim...", '\uE71C', null, HizliSecim));
            _menu.Items.Add(caj("Bul / Değiştir...", '\uE721', "Ctrl+F", BulDegistir));
            _menu.Items.Add(new ToolStripSeparator());
            // Undo and redo call the panel directly and are not recorded in Son Komutlar; their
            // enabled state comes from the panel.
            _menu.Items.Add(caj("Geri Al", '\uE7A7', "Ctrl+Z", delegate { _panel.GeriAl(); if (Degisti != null) Degisti(); }, _panel.GeriAlinabilir));
            _menu.Items.Add(caj("İleri Al", '\uE7A6', "Ctrl+Y", delegate { _panel.Ilerle(); if (Degisti != null) Degisti(); }, _panel.Ilerlenebilir));
            _menu.Items.Add(new ToolStripSeparator());

            _menu.Items.Add(caj("Tümünü Seç", '\uE8B3', "Ctrl+A", TumunuSec));
            // Selection-dependent items appear only when at least one object is selected.
            if (secili > 0)
            {
                ToolStripMenuItem benzer = caj("Benzerlerini Seç", '\uE8B3', null, BenzerleriniSec);
                benzer.ToolTipText = "Seçili objelerle aynı " + BenzerSecim.Ozet(BenzerSecimAyari.Gecerli) + " olan objeleri seçer.";
                _menu.Items.Add(benzer);
                _menu.Items.Add(caj("Benzerlerini Seç Ayarları...", '\uE713', null, delegate
                {
                    using (BenzerSecimAyarlariForm f = new BenzerSecimAyarlariForm()) f.ShowDialog(_sahip);
                }));
                _menu.Items.Add(caj("Seçimi Kaldır (" + secili + ")", '\uE8E6', "Esc",
                    delegate { SecimiUygula(delegate { return false; }, 0); }));
                _menu.Items.Add(caj("Seçilenleri Sil", '\uE74D', "Del", delegate
                {
                    _panel.SeciliNesneleriSil();
                    // DegisiklikKaydet runs after the deletion, so the recorded state already
                    // excludes the deleted objects.
                    _panel.DegisiklikKaydet();
                    if (Degisti != null) Degisti();
                }));
            }
            _menu.Items.Add(new ToolStripSeparator());
            _menu.Items.Add(caj("Tümünü Göster", '\uE740', null, delegate { _panel.TumObjeleriGoster(); _panel.Invalidate(); }));

            if (EkOgeler != null)
            {
                _menu.Items.Add(new ToolStripSeparator());
                EkOgeler(_menu.Items);
            }
        }

        private bool SecimVarMi(string komut)
        {
            // Shows a notice titled with the command name and returns false when nothing is
            // selected.
            if (_panel.Nesneler.Any(n => n.Secili)) return true;
            MessageBox.Show(_sahip, "Önce objeleri seçin.", komut, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }

        private void PanoyaAl(List<CizimNesnesi> nesneler, double x, double y)
        {
            _pano.Clear();
            // Clones are stored, so the clipboard holds separate objects and not references to
            // objects on the panel.
            _pano.AddRange(nesneler.Select(NesneDonusumleri.Klonla));
            _panoX = x;
            _panoY = y;
        }

        public void Kopyala(bool kes)
        {
            Calistir(kes ? "Kes" : "Kopyala", delegate
            {
                // The check runs inside the recorded action, so a replay checks the selection at
                // replay time.
                if (!SecimVarMi(kes ? "Kes" : "Kopyala")) return;
                List<CizimNesnesi> secili = Seciliker();
                List<PointF> noktalar = secili.SelectMany(n => n.UcNoktalariAl()).ToList();
                // Example: one selected line from (2,5) to (8,1) gives the reference point (2,1).
                // If no end points are returned, (0,0) is used.
                PanoyaAl(secili, noktalar.Count > 0 ? noktalar.Min(p => p.X) : 0, noktalar.Count > 0 ? noktalar.Min(p => p.Y) : 0);
                if (kes)
                {
                    _panel.SeciliNesneleriSil();
                    _panel.DegisiklikKaydet();
                    if (Degisti != null) Degisti();
                }
                // The count comes from the clipboard after PanoyaAl has filled it.
                Bilgi(_pano.Count + " obje panoya " + (kes ? "kesildi" : "kopyalandı") + ".");
            });
        }

        private void BazNoktasiylaKopyala()
        {
            Calistir("Baz Noktasıyla Kopyala", delegate
            {
                if (!SecimVarMi("Baz Noktasıyla Kopyala")) return;
                // Only the selection is taken here; the clipboard is filled later in
                // NoktaTiklandi, once the base point is known.
                _bazNesneleri = Seciliker();
                NoktaIste(NoktaIstegi.BazNoktasi, "Baz Noktasıyla Kopyala: baz (referans) noktasını tıklayın.");
            });
        }

        public void Yapistir()
        {
            Calistir("Yapıştır", delegate
            {
                if (_pano.Count == 0)
                {
                    MessageBox.Show(_sahip, "Pano boş. Önce objeleri kopyalayın.", "Yapıştır", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // Does not paste yet: it waits for a click, and NoktaTiklandi does the paste.
                NoktaIste(NoktaIstegi.Yapistir, "Yapıştır: " + _pano.Count + " obje; yapıştırma noktasını tıklayın (referans noktası buraya gelir).");
            });
        }

        private void OrijinalYerineYapistir()
        {
            Calistir("Orijinal Yerine Yapıştır", delegate
            {
                if (_pano.Count == 0)
                {
                    MessageBox.Show(_sahip, "Pano boş. Önce objeleri kopyalayın.", "Orijinal Yerine Yapıştır", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // The clones are added without being moved, so they keep the coordinates they had
                // when copied.
                Ekle(_pano.Select(NesneDonusumleri.Klonla).ToList());
                Bilgi(_pano.Count + " obje kopyalandıkları yere yapıştırıldı.");
            });
        }

        private void NoktaIste(NoktaIstegi istek, string ipucu)
        {
            _istek = istek;
            _panel.NoktaAlmayaBasla(false);
            // Focus goes to the panel so that keys, including the Esc mentioned in the hint, reach
            // it.
            _panel.Focus();
            Bilgi(ipucu + " Vazgeçmek için sağ tık ya da Esc.");
        }

        private void NoktaTiklandi(double x, double y)
        {
            // The request is copied and reset before the work starts, so later clicks do nothing
            // until a new request is made. The tool is also set back to select.
            NoktaIstegi istek = _istek;
            if (istek == NoktaIstegi.Yok) return;
            _istek = NoktaIstegi.Yok;
            _panel.AktifArac = CizimAraci.Sec;
            if (istek == NoktaIstegi.BazNoktasi)
            {
                // Base point copy: the clipboard gets the objects captured at request time, with
                // the clicked point as its reference point.
                PanoyaAl(_bazNesneleri, x, y);
                Bilgi(_pano.Count + " obje baz noktasıyla panoya kopyalandı. Yapıştır (Ctrl+V) ile tıklanan yere yapıştırılır.");
            }
            else
            {
                List<CizimNesnesi> yeniler = _pano.Select(NesneDonusumleri.Klonla).ToList();
                // Example: reference point (2,1) and a click at (10,4) move each clone by (8,3),
                // so the reference point lands on the click.
                foreach (CizimNesnesi n in yeniler) NesneDonusumleri.Tasi(n, x - _panoX, y - _panoY);
                Ekle(yeniler);
                Bilgi(yeniler.Count + " obje yapıştırıldı.");
            }
        }

        private void Ekle(List<CizimNesnesi> yeniler)
        {
            // Afterwards exactly the newly added objects are selected, so a paste can be moved or
            // deleted right away.
            foreach (CizimNesnesi n in _panel.Nesneler) n.Secili = false;
            foreach (CizimNesnesi n in yeniler) n.Secili = true;
            _panel.Nesneler.AddRange(yeniler);
            _panel.SecimDegistiBildir();
            // Records the change after adding, so the pasted state is the one that gets saved.
            _panel.DegisiklikKaydet();
            _panel.Invalidate();
            if (Degisti != null) Degisti();
        }

        private static bool Secilebilir(CizimNesnesi n)
        {
            // An object on no layer needs only to be unlocked; otherwise its layer must also be
            // visible and unlocked.
            return !n.Kilitli && (n.Tabaka == null || (n.Tabaka.Gorunur && !n.Tabaka.Kilitli));
        }

        /// <summary>
        /// <paramref name="kosul"/> ile eşleşen objeleri <paramref name="birlesim"/>e göre seçer:
        /// 0=yeni seçim (diğerlerinin seçimi kalkar), 1=mevcut seçime ek, 2=seçimden düş, 3=kesişim.
        /// Kilitli / görünmeyen / kilitli tabakadaki objeler hiçbir zaman seçilmez.
        /// </summary>
        private void SecimiUygula(Func<CizimNesnesi, bool> kosul, int birlesim)
        {
            foreach (CizimNesnesi n in _panel.Nesneler)
            {
                // Objects that cannot be selected count as non-matching in every mode, so mode 0
                // and mode 3 deselect them as well.
                bool e = Secilebilir(n) && kosul(n);
                switch (birlesim)
                {
                    case 0: n.Secili = e; break;
                    case 1: if (e) n.Secili = true; break;
                    case 2: if (e) n.Secili = false; break;
                    // Example for mode 3: an object that is selected and matches stays selected,
                    // while a selected non-match is cleared. Any other mode value changes nothing,
                    // but the notifications below still fire.
                    case 3: n.Secili = n.Secili && e; break;
                }
            }
            _panel.SecimDegistiBildir();
            _panel.Invalidate();
            if (Degisti != null) Degisti();
        }

        private void TumunuSec()
        {
            // An always-true condition with mode 0 selects every selectable object and deselects
            // the rest.
            SecimiUygula(delegate { return true; }, 0);
        }

        /// <summary>Seçili objelere Benzer Seçim Ayarları'na göre benzeyen objeleri seçer;
        /// Hızlı Seçim penceresi açılmaz.</summary>
        private void BenzerleriniSec()
        {
            Calistir("Benzerlerini Seç", delegate
            {
                List<CizimNesnesi> secili = _panel.Nesneler.Where(n => n.Secili).ToList();
                // A null condition from BenzerSecim leaves the selection untouched.
                Func<CizimNesnesi, bool> kosul = BenzerSecim.Kosul(secili, BenzerSecimAyari.Gecerli);
                if (kosul != null) SecimiUygula(kosul, 0);
            });
        }

        private void HizliSecim()
        {
            Calistir("Hızlı Seçim", delegate
            {
                using (HizliSecimForm f = new HizliSecimForm(_panel.Nesneler, _panel.Tabakalar))
                {
                    // A cancelled dialog leaves the selection unchanged; on OK the dialog supplies
                    // the condition and the combine mode.
                    if (f.ShowDialog(_sahip) != DialogResult.OK) return;
                    SecimiUygula(f.Uyar, f.BirlesimSirasi);
                }
            });
        }

        private void BulDegistir()
        {
            Calistir("Bul / Değiştir", delegate
            {
                // The dialog works on the panel directly, so the panel is redrawn and Degisti is
                // raised whatever the result.
                using (BulDegistirForm f = new BulDegistirForm(_panel)) f.ShowDialog(_sahip);
                _panel.Invalidate();
                if (Degisti != null) Degisti();
            });
        }

        public static string AracAdi(CizimAraci arac)
        {
            switch (arac)
            {
                case CizimAraci.Cizgi: return "Çizgi";
                case CizimAraci.Kaydir: return "Kaydır";
                case CizimAraci.Kopyala: return "Kopyala (taşıyarak)";
                case CizimAraci.Dondur: return "Döndür";
                case CizimAraci.Olcekle: return "Ölçekle";
                case CizimAraci.Kes: return "Kırp";
                case CizimAraci.DaireMerkezYaricap: return "Daire (merkez, yarıçap)";
                case CizimAraci.Daire3Nokta: return "Daire (3 nokta)";
                case CizimAraci.Daire2NoktaYaricap: return "Daire (2 nokta, yarıçap)";
                case CizimAraci.DaireTegetIkiObje: return "Daire (2 objeye teğet)";
                case CizimAraci.DaireTegetUcObje: return "Daire (3 objeye teğet)";
                // Tools without a listed name fall back to the enum member's name.
                default: return arac.ToString();
            }
        }

        /// <summary>
        /// Glyph bitmaps are cached per character and shared by all instances, so each icon is
        /// drawn only once.
        /// </summary>
        private static readonly Dictionary<char, Bitmap> _simgeler = new Dictionary<char, Bitmap>();
        /// <summary>
        /// Stays null until the first call; the installed-fonts scan then runs once and its result
        /// is reused.
        /// </summary>
        private static bool? _simgeYaziTipiVar;

        /// <summary>
        /// Segoe MDL2 Assets yazı tipindeki bir glifi 16x16 bitmap olarak üretir (ToolStripMenuItem.Image
        /// için). Bu yazı tipi yüklü değilse null döndürür — menü simgesi olmadan normal çalışır.
        /// </summary>
        public static Bitmap Simge(char kod)
        {
            if (_simgeYaziTipiVar == null)
            {
                using (InstalledFontCollection yazilar = new InstalledFontCollection())
                    _simgeYaziTipiVar = yazilar.Families.Any(delegate(FontFamily f) { return f.Name == "Segoe MDL2 Assets"; });
            }
            // Without the font no bitmap is made or cached, and callers receive null.
            if (_simgeYaziTipiVar != true) return null;
            Bitmap bulunan;
            if (_simgeler.TryGetValue(kod, out bulunan)) return bulunan;
            Bitmap bmp = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font f = new Font("Segoe MDL2 Assets", 11, GraphicsUnit.Pixel))
            using (StringFormat bicim = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            using (Brush firca = new SolidBrush(Color.FromArgb(40, 70, 120)))
            {
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                // The glyph is centred in the 16×16 cell with an 11-pixel font at a fixed colour.
                g.DrawString(kod.ToString(), f, firca, new RectangleF(0, 0, 16, 16), bicim);
            }
            _simgeler[kod] = bmp;
            return bmp;
        }

        /// <summary>
        /// The kisayol text is only displayed and does not register a key. Items are enabled unless
        /// etkin is false.
        /// </summary>
        internal static ToolStripMenuItem caj(string metin, char simge, string kisayol, Action eylem, bool etkin = true)
        {
            ToolStripMenuItem oge = new ToolStripMenuItem(metin, Simge(simge), delegate { eylem(); });
            oge.Enabled = etkin;
            if (kisayol != null) oge.ShortcutKeyDisplayString = kisayol;
            return oge;
        }
    }
}
