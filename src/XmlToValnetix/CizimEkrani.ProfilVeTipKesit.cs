/*
 * Adds the road menu's profile view, vertical design and typical section commands, and routes
 * drawing canvas clicks to them. Drawing a profile view goes through a dialog, after which the new
 * BoykesitGorunumNesnesi is added to the canvas and follows the mouse until a click fixes its
 * position. If point taking ends before that click, the preview is removed. Commands that act on
 * an existing profile view use the single selected one directly; otherwise they store a name and
 * action and wait for a click, which picks the profile view under the point. The typical section
 * editor picks its alignment the same way. ProfilKomutlariniKur and TipKesitKomutlariniKur both
 * insert menu items and subscribe canvas events, so a second call would duplicate items and
 * handlers.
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
    /// <summary>
    /// Ana çizim formu: menü, çizim paneli ve özellik paneli.
    /// </summary>
    public partial class CizimEkrani : Form
    {
        /// <summary>
        /// Profile view being placed by the mouse: set in ProfilYerlestir and cleared by the fixing
        /// click or when point taking ends.
        /// </summary>
        private BoykesitGorunumNesnesi _yerlestirilenProfil;
        /// <summary>
        /// Template name last confirmed in ProfilGorunumuCiz; it seeds the next dialog and is the
        /// fallback selection in ProfilSablonlariniAc.
        /// </summary>
        private string _sonProfilSablonu;
        /// <summary>
        /// True while a profile view command waits for a click; set together with _profilKomutAdi
        /// and _profilKomutu in ProfilIsteyenKomutuBaslat.
        /// </summary>
        private bool _boykesitProfiliBekleniyor;
        private string _profilKomutAdi;
        /// <summary>
        /// Action to run on the clicked profile view; BoykesitProfiliTiklandi copies it before
        /// clearing the waiting flag.
        /// </summary>
        private Action<BoykesitGorunumNesnesi> _profilKomutu;
        /// <summary>
        /// True while the typical section editor waits for an alignment click; cleared by a hit or
        /// by the end of point taking.
        /// </summary>
        private bool _tipKesitGuzergahiBekleniyor;
        private bool _koridorBekleniyor;
        private string _koridorKomutAdi;
        private Action<KoridorNesnesi> _koridorKomutu;
        private Action<GuzergahNesnesi> _koridorGuzergahKomutu;
        private static string _sonKmEtiketStili;
        private YuzeyNesnesi _tanimHedefi;
        private YuzeyVeriTuru _tanimTuru;
        private HacimPaneliForm _hacimPaneli;
        private Action<double, double> _tabloYerlestir;
        private const string HacimYuzeyStiliAdi = "Kazı/Dolgu";
        private BlokDuzenlemesi _blokDuzenlemesi;
        private BlokOlusturmaAyari _bekleyenBlokOlusturma;
        private AracAlaniPaneli _aracAlani;
        private YuzenPanel _aracAlaniPaleti;
        private string _aracAlaniImzasi;
        private bool _aracAlaniListesiKirli;
        private RibbonCubugu _ribbon;
        private ToolStripMenuItem _klasikMenuOgesi;
        private CizimNesnesi _baglamNesnesi;
        private const int YapismaMesafesi = 40;
        private Form _ozellikPenceresi;
        private bool _ozellikYapisik;
        private int _ozellikGenisligi;
        private Point _baslikBasilanYer;
        private bool _baslikBasili;
        private bool _sagTikUygun;
        private CizimBelgesi _aktifBelge;
        private TabControl _belgeSekmeleri;
        private int _yeniSayaci;
        private bool _belgeDegistiriliyor;
        private TableLayoutPanel _pencereTablosu;
        private bool _pencerelerYenilenecek;
        private UyduAltligi _uyduAltligiNesnesi;
        private int _uyduYenilemeBekliyor;
        private DuzenKomutu _duzenKomutu;
        private DuzenKomutu _secimBekleyenKomut;
        private List<CizimNesnesi> _uzatSinirlari;
        private List<Primitif> _uzatPrimitifleri;
        private List<CizimNesnesi> _uzatPrimitifKaynagi;
        private CizimNesnesi _uzatOnizleme;
        private CizimNesnesi _koseIlkNesne;
        private double _koseIlkX;
        private double _koseIlkY;
        private double _panoX;
        private double _panoY;
        private List<CizimNesnesi> _onizleme;
        private double _onizlemeX;
        private double _onizlemeY;
        private ToolStripStatusLabel _komutDurumLabel;
        private ToolStripStatusLabel _seciliSayisiLabel;
        private Action _sonKomut;
        private string _sonKomutAdi;
        private bool _tekrarUygun;
        private ToolStripMenuItem _geriAlOgesi;
        private ToolStripMenuItem _ileriAlOgesi;
        private double _sonYaziYuksekligi;
        private double _sonYaziDonusu;
        private PoligonHesabiForm _poligonHesabi;
        private KotYontemi _flYontem;
        private double? _flIlkKot;
        private string _flYuzeyAdi;
        private YazdirmaAyari _yazdirmaAyari;
        private ProjeksiyonSistemi _aktifSistem;
        private DilimBilgisi? _aktifDilim;
        private ToolStripStatusLabel _olcekDurumLabel;
        private ToolStripButton _kesisimYakalaButton;
        private bool _noktaSecimiBekleniyor;
        private ToolStripStatusLabel _ipucuDurumLabel;
        private bool _tabakaKapatiliyor;
        private Panel _egriPaneli;
        private ComboBox _yuzeyStiliKutusu;
        private bool _egriPaneliDolduruluyor;
        private Panel _yuzeyDuzenlePaneli;
        private Label _yuzeyDuzenleIpucuLabel;
        private YuzeyNesnesi _seciliYuzey;

        private System.ComponentModel.IContainer components;
        private MenuStrip anaMenuStrip;
        private ToolStripMenuItem dosyaMenuItem;
        private ToolStripMenuItem dosyaAcMenuItem;
        private ToolStripMenuItem dosyaKaydetMenuItem;
        private ToolStripMenuItem iceAktarMenuItem;
        private ToolStripMenuItem landXmlIceAktarMenuItem;
        private ToolStripMenuItem jsonIceAktarMenuItem;
        private ToolStripMenuItem googleEarthIceAktarMenuItem;
        private ToolStripMenuItem disaAktarMenuItem;
        private ToolStripMenuItem googleEarthAktarMenuItem;
        private ToolStripMenuItem duzenleMenuItem;
        private ToolStripMenuItem kaydirMenuItem;
        private ToolStripMenuItem dondurMenuItem;
        private ToolStripMenuItem kesMenuItem;
        private ToolStripMenuItem kopyalaMenuItem;
        private ToolStripMenuItem olcekleMenuItem;
        private ToolStripMenuItem noktaEditoruMenuItem;
        private ToolStripMenuItem cizimMenuItem;
        private ToolStripMenuItem cizgiCizMenuItem;
        private ToolStripMenuItem daireCizMenuItem;
        private ToolStripMenuItem daireMerkezYaricapMenuItem;
        private ToolStripMenuItem daire3NoktaMenuItem;
        private ToolStripMenuItem daire2NoktaYaricapMenuItem;
        private ToolStripMenuItem daireTegetIkiObjeMenuItem;
        private ToolStripMenuItem daireTegetUcObjeMenuItem;
        private ToolStripMenuItem yolMenuItem;
        private ToolStripMenuItem guzergahXmlCizMenuItem;
        private ToolStripMenuItem guzergahEditoruMenuItem;
        private ToolStripMenuItem yuzeyMenuItem;
        private ToolStripMenuItem yuzeyNoktalariniKaydetMenuItem;
        private ToolStripMenuItem yuzeyOlusturMenuItem;
        private ToolStripMenuItem yuzeyXmldenMenuItem;
        private ToolStripMenuItem yuzeyDxftenMenuItem;
        private ToolStripMenuItem yuzeyNoktalardanMenuItem;
        private ToolStripMenuItem kesitEditoruMenuItem;
        private ToolStripMenuItem ekranMenuItem;
        private ToolStripMenuItem girisEkraniMenuItem;
        private ToolStripMenuItem ayarlarMenuItem;
        private ToolStripMenuItem gorunumHassasiyetiMenuItem;
        private ToolStripMenuItem tabakaAyarlariMenuItem;
        private ToolStrip toolStrip1;
        private ToolStripSeparator yakalamaAyraci;
        private ToolStripButton noktaYakalaButton;
        private ToolStripButton ucYakalaButton;
        private ToolStripButton ortaYakalaButton;
        private ToolStripButton dikYakalaButton;
        private ToolStripButton merkezYakalaButton;
        private StatusStrip durumStrip;
        private ToolStripStatusLabel konumDurumLabel;
        private ToolStripStatusLabel koordinatSistemiLabel;
        private Panel ozelliklerPaneli;
        private PropertyGrid ozellikGrid;
        private Label ozelliklerBaslikLabel;
        private CizimPaneli cizimPaneli1;

        /// <summary>
        /// Win32 imports: ReleaseCapture releases the mouse capture and SendMessage sends a window
        /// message to the given handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern bool ReleaseCapture();
        [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        // ------------------ Profil görünümü komutları --------------------

        /// <summary>Yüzeyden Boykesit › altına profil görünümü komutlarını ekler.</summary>
        private void ProfilKomutlariniKur()
        {
            // Finds the first road submenu item whose text starts with "Yüzeyden Boykesit", so the
            // new commands are grouped directly after it.
            ToolStripMenuItem boykesitOgesi = yolMenuItem.DropDownItems.OfType<ToolStripMenuItem>()
                .FirstOrDefault(m => m.Text.StartsWith("Yüzeyden Boykesit"));
            // Insert position is just after that item, or the end of the menu if it is missing;
            // for example, an item at index 3 puts the six new items at indexes 4 to 9.
            int sira = boykesitOgesi != null ? yolMenuItem.DropDownItems.IndexOf(boykesitOgesi) + 1 : yolMenuItem.DropDownItems.Count;

            // SeciliGuzergah is evaluated on each click, not at setup; a null result is handled
            // inside ProfilGorunumuCiz.
            yolMenuItem.DropDownItems.Insert(sira, new ToolStripMenuItem("Profil Görünümü Çiz...", null, (s, e) => ProfilGorunumuCiz(SeciliGuzergah()))
            {
                ToolTipText = "Güzergahın yüzey boykesitlerini ve proje hattını seçilen şablonla ızgara ve bantlarıyla çizer"
            });
            // Passing null lets ProfilSablonlariniAc choose the template to preselect from the
            // selection or the last used one.
            yolMenuItem.DropDownItems.Insert(sira + 1, new ToolStripMenuItem("Profil Şablonları...", null, (s, e) => ProfilSablonlariniAc(null)));
            yolMenuItem.DropDownItems.Insert(sira + 2, new ToolStripMenuItem("Profil Görünümü Özellikleri...", null, (s, e) => ProfilGorunumuOzellikleriBaslat())
            {
                ToolTipText = "Seçilen profil görünümünün adı, stili, km/kot aralığı, çizilecek profilleri, bantları ve kazı/dolgu taraması"
            });
            yolMenuItem.DropDownItems.Insert(sira + 3, new ToolStripMenuItem("Profil Görünümü Stili...", null, (s, e) => ProfilGorunumuStiliBaslat())
            {
                ToolTipText = "Seçilen profil görünümünün şablonunu (ölçek, ızgara, başlık, eksenler, bantlar, bileşen görünümü) sekmeli pencerede düzenler"
            });
            yolMenuItem.DropDownItems.Insert(sira + 4, new ToolStripMenuItem("Boykesit Oluştur...", null, (s, e) => BoykesitOlusturBaslat())
            {
                ToolTipText = "Ekrandan seçilen profil görünümünün güzergahına kırmızı kot (proje hattı) çizer: düşey editörü açılır, some noktaları profil görünümü üzerine tıklanır"
            });
            yolMenuItem.DropDownItems.Insert(sira + 5, new ToolStripMenuItem("Profil Etiketleri...", null, (s, e) => ProfilEtiketleriBaslat())
            {
                ToolTipText = "Seçilen profil görünümündeki kırmızı kotun etiketlerini (km, PVI, eğim, düşey kurp...) ayarlar"
            });

            // Each NoktaTiklandi handler receives every canvas click and returns early unless its
            // own waiting state is set, so several commands can share the event.
            cizimPaneli1.NoktaTiklandi += BoykesitProfiliTiklandi;
            // When point taking ends without a profile view being clicked, the waiting flag is
            // dropped so later clicks do not run the stored command.
            cizimPaneli1.NoktaAlmaBitti += (s, e) =>
            {
                if (!_boykesitProfiliBekleniyor) return;
                _boykesitProfiliBekleniyor = false;
                KomutIpucu("");
            };

            // While a profile view is being placed, its anchor tracks the mouse in world
            // coordinates, giving a live preview on every move.
            cizimPaneli1.FareKonumuDegisti += (s, p) =>
            {
                if (_yerlestirilenProfil == null) return;
                _yerlestirilenProfil.KonumX = p.X;
                _yerlestirilenProfil.KonumY = p.Y;
                cizimPaneli1.Invalidate();
            };
            // The click fixes the anchor. The field is cleared first, so the NoktaAlmaBitti
            // handler below no longer treats the object as an unfinished preview.
            cizimPaneli1.NoktaTiklandi += (x, y) =>
            {
                if (_yerlestirilenProfil == null) return;
                BoykesitGorunumNesnesi profil = _yerlestirilenProfil;
                _yerlestirilenProfil = null;
                profil.KonumX = x;
                profil.KonumY = y;
                cizimPaneli1.AktifArac = CizimAraci.Sec;
                // DegisiklikKaydet is called only after the final position is set, so the saved
                // state holds the placed view and not a preview position.
                cizimPaneli1.DegisiklikKaydet();
                cizimPaneli1.Invalidate();
                KomutIpucu("Profil görünümü çizildi. Seçip Özellikler'den şablonunu değiştirebilirsiniz.");
            };
            // If point taking ends while the view is still following the mouse, the preview object
            // is taken out of the canvas, which cancels the placement.
            cizimPaneli1.NoktaAlmaBitti += (s, e) =>
            {
                if (_yerlestirilenProfil == null) return;
                cizimPaneli1.Nesneler.Remove(_yerlestirilenProfil);
                _yerlestirilenProfil = null;
                cizimPaneli1.Invalidate();
            };
        }

        /// <summary>
        /// Opens the profile view dialog and, on OK, builds the view object and hands it to
        /// ProfilYerlestir for mouse placement.
        /// </summary>
        private void ProfilGorunumuCiz(GuzergahNesnesi guzergah)
        {
            // KomutuBitir runs before anything else, ahead of the dialog.
            KomutuBitir();
            // With no alignment given, the only alignment in the drawing is used when there is
            // exactly one; with zero or several, the dialog opens with null.
            if (guzergah == null)
            {
                List<GuzergahNesnesi> guzergahlar = cizimPaneli1.Nesneler.OfType<GuzergahNesnesi>().ToList();
                if (guzergahlar.Count == 1)
                    guzergah = guzergahlar[0];
            }
            using (ProfilGorunumuForm form = new ProfilGorunumuForm(cizimPaneli1.Nesneler, guzergah, _sonProfilSablonu))
            {
                // A cancelled dialog, or one that returns no alignment, adds nothing and leaves
                // the last template unchanged.
                if (form.ShowDialog(this) != DialogResult.OK || form.Guzergah == null)
                    return;
                _sonProfilSablonu = form.SablonAdi;
                BoykesitGorunumNesnesi gorunum = new BoykesitGorunumNesnesi(form.Guzergah)
                {
                    Ad = form.GorunumAdi,
                    SablonAdi = form.SablonAdi,
                    Boykesitler = form.Boykesitler,
                    ProjeHatti = form.ProjeHatti,
                    Tabaka = cizimPaneli1.TabakaBulVeyaEkle("PROFIL", Color.White, true, false)
                };
                ProfilYerlestir(gorunum);
            }
        }

        /// <summary>
        /// Adds the view to the canvas at the current cursor position and starts point taking, so
        /// the view follows the mouse until the user clicks.
        /// </summary>
        private void ProfilYerlestir(BoykesitGorunumNesnesi gorunum)
        {
            // The start position is the cursor converted to world coordinates, so the preview
            // appears under the mouse before the first move event.
            Point ekranNoktasi = cizimPaneli1.PointToClient(Cursor.Position);
            PointF dunyaNoktasi = cizimPaneli1.Gorunum.EkrandanDunyaya(ekranNoktasi, cizimPaneli1.Width, cizimPaneli1.Height);
            gorunum.KonumX = dunyaNoktasi.X;
            gorunum.KonumY = dunyaNoktasi.Y;
            cizimPaneli1.Nesneler.Add(gorunum);
            // Setting this field activates the FareKonumuDegisti, NoktaTiklandi and NoktaAlmaBitti
            // placement handlers registered in ProfilKomutlariniKur.
            _yerlestirilenProfil = gorunum;
            cizimPaneli1.NoktaAlmayaBasla(false);
            cizimPaneli1.Focus();
            KomutIpucu("Profil Görünümü: ızgaranın sol alt köşesini tıklayın (Esc: vazgeç).");
            cizimPaneli1.Invalidate();
        }

        // ------------------ Boykesit üzerinden düşey (proje hattı) düzenleme --------------------

        private void BoykesitOlusturBaslat()
        {
            // The method passes itself as the repeat action, so repeating the last command
            // restarts the same profile view selection.
            ProfilIsteyenKomutuBaslat("Boykesit Oluştur", "kırmızı kot çizilecek", BoykesitOlusturBaslat, BoykesitDuseyEditorunuAc);
        }

        private void ProfilEtiketleriBaslat()
        {
            ProfilIsteyenKomutuBaslat("Profil Etiketleri", "etiketleri ayarlanacak", ProfilEtiketleriBaslat, ProfilEtiketleriniAc);
        }

        /// <summary>
        /// Shared entry for the commands that need one profile view. ad is the prompt title, ne is
        /// the prompt text, tekrar is saved as the last command, and islem runs on the chosen view.
        /// </summary>
        private void ProfilIsteyenKomutuBaslat(string ad, string ne, Action tekrar, Action<BoykesitGorunumNesnesi> islem)
        {
            KomutuBitir();
            // The command is recorded for repeat before the checks below, so it is recorded even
            // when no profile view exists.
            SonKomutuKaydet(ad, tekrar);
            // With no profile view in the drawing, the user gets a message and no click mode
            // starts.
            if (!cizimPaneli1.Nesneler.OfType<BoykesitGorunumNesnesi>().Any())
            {
                MessageBox.Show("Çizimde profil görünümü yok. Önce \"Profil Görünümü Çiz\" ile bir güzergahın profil görünümünü çizin.",
                    ad, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Take(2) is enough to tell whether exactly one object is selected without counting
            // the whole selection.
            List<CizimNesnesi> seciliNesneler = cizimPaneli1.Nesneler.Where(n => n.Secili).Take(2).ToList();
            // Exactly one selected object that is a profile view runs the action at once. Any
            // other selection, including none or two, falls through to click selection.
            if (seciliNesneler.Count == 1)
            {
                BoykesitGorunumNesnesi secili = seciliNesneler[0] as BoykesitGorunumNesnesi;
                if (secili != null)
                {
                    islem(secili);
                    return;
                }
            }
            // Every open vertical editor in _acikDuseyEditorleri gets KomutuIptalEt before the
            // canvas starts waiting for a profile view click.
            foreach (DuseyEditoruForm editor in _acikDuseyEditorleri.Values)
                editor.KomutuIptalEt();
            _boykesitProfiliBekleniyor = true;
            _profilKomutAdi = ad;
            _profilKomutu = islem;
            cizimPaneli1.NoktaAlmayaBasla(true);
            cizimPaneli1.Focus();
            KomutIpucu(ad + ": " + ne + " profil görünümünü tıklayın (Esc: vazgeç).");
        }

        /// <summary>
        /// Returns the profile view at a world point, or null. A view matches when its layer is
        /// missing or visible and the point maps to a km/elevation inside it or lies near its
        /// outline.
        /// </summary>
        private BoykesitGorunumNesnesi NoktadakiProfilGorunumu(double x, double y)
        {
            // The tolerance is 6 screen pixels expressed in world units; for example, with Olcek 2
            // it is 3 world units.
            double tolerans = 6d / cizimPaneli1.Gorunum.Olcek;
            PointF nokta = new PointF((float)x, (float)y);
            // LastOrDefault returns the last matching view in canvas list order when several
            // overlap.
            return cizimPaneli1.Nesneler.OfType<BoykesitGorunumNesnesi>().LastOrDefault(g =>
            {
                double km, kot;
                return (g.Tabaka == null || g.Tabaka.Gorunur)
                    && (g.KmKotAl(x, y, out km, out kot) || g.IsabetEttiMi(nokta, tolerans));
            });
        }

        /// <summary>
        /// Click handler for profile view selection. A miss keeps waiting and repeats the prompt; a
        /// hit ends the wait and runs the stored action on the view.
        /// </summary>
        private void BoykesitProfiliTiklandi(double x, double y)
        {
            if (!_boykesitProfiliBekleniyor) return;
            BoykesitGorunumNesnesi gorunum = NoktadakiProfilGorunumu(x, y);
            if (gorunum == null)
            {
                KomutIpucu(_profilKomutAdi + ": tıklanan yerde profil görünümü yok. Profil görünümünü tıklayın (Esc: vazgeç).");
                return;
            }
            // The action is copied before the flag is cleared and the tool switched to selection,
            // so it runs after the waiting state is fully reset.
            Action<BoykesitGorunumNesnesi> komut = _profilKomutu;
            _boykesitProfiliBekleniyor = false;
            cizimPaneli1.AktifArac = CizimAraci.Sec;
            KomutIpucu("");
            komut?.Invoke(gorunum);
        }

        private void ProfilGorunumuOzellikleriBaslat()
        {
            ProfilIsteyenKomutuBaslat("Profil Görünümü Özellikleri", "özellikleri düzenlenecek", ProfilGorunumuOzellikleriBaslat, ProfilGorunumuOzellikleriniAc);
        }

        /// <summary>
        /// Opens the properties dialog for one profile view. The callback refreshes the property
        /// grid, all windows and the canvas while the dialog is open.
        /// </summary>
        private void ProfilGorunumuOzellikleriniAc(BoykesitGorunumNesnesi gorunum)
        {
            if (gorunum == null) return;
            using (ProfilGorunumuOzellikleriForm form = new ProfilGorunumuOzellikleriForm(gorunum, () =>
            {
                ozellikGrid.Refresh();
                TumPencereleriYenile();
                cizimPaneli1.Invalidate();
            }))
            {
                form.ShowDialog(this);
            }
            // DegisiklikKaydet runs after the dialog closes whatever its result, since the
            // callback may already have applied changes.
            cizimPaneli1.DegisiklikKaydet();
            ozellikGrid.Refresh();
            cizimPaneli1.Invalidate();
        }

        private void ProfilGorunumuStiliBaslat()
        {
            ProfilIsteyenKomutuBaslat("Profil Görünümü Stili", "stili düzenlenecek", ProfilGorunumuStiliBaslat, ProfilGorunumuStiliniAc);
        }

        /// <summary>
        /// Opens the style dialog with the view's template name; each template the dialog reports
        /// is assigned to the view immediately and redrawn.
        /// </summary>
        private void ProfilGorunumuStiliniAc(BoykesitGorunumNesnesi gorunum)
        {
            if (gorunum == null) return;
            using (ProfilGorunumuStiliForm form = new ProfilGorunumuStiliForm(gorunum.SablonAdi, ad =>
            {
                gorunum.SablonAdi = ad;
                ozellikGrid.Refresh();
                TumPencereleriYenile();
                cizimPaneli1.Invalidate();
            }))
            {
                form.ShowDialog(this);
            }
            cizimPaneli1.DegisiklikKaydet();
            cizimPaneli1.Invalidate();
        }

        /// <summary>
        /// Opens the label settings dialog for the view's project line labels, redrawing the canvas
        /// through its callback and saving after it closes.
        /// </summary>
        private void ProfilEtiketleriniAc(BoykesitGorunumNesnesi gorunum)
        {
            if (gorunum == null) return;
            using (ProfilEtiketleriForm form = new ProfilEtiketleriForm(gorunum, () => cizimPaneli1.Invalidate()))
            {
                form.ShowDialog(this);
            }
            cizimPaneli1.DegisiklikKaydet();
            cizimPaneli1.Invalidate();
        }

        /// <summary>
        /// Turns on the project line for the view and opens the vertical editor for its alignment,
        /// tied to this view.
        /// </summary>
        private void BoykesitDuseyEditorunuAc(BoykesitGorunumNesnesi gorunum)
        {
            gorunum.ProjeHatti = true;
            DuseyEditoruForm editor = DuseyEditorunuAc(gorunum.Guzergah, gorunum);
            // When the alignment has no vertical points yet, the editor starts drawing right away,
            // so the user can click the points on the profile view.
            if (editor != null && gorunum.Guzergah.Dusey.Count == 0)
                editor.CizimeBasla();
        }

        /// <summary>
        /// Opens the template library. The template to preselect is the given name, else the first
        /// selected profile view's template, else the last used one, which may still be null.
        /// </summary>
        private void ProfilSablonlariniAc(string secilecek = null)
        {
            if (secilecek == null)
            {
                secilecek = cizimPaneli1.Nesneler.OfType<BoykesitGorunumNesnesi>().FirstOrDefault(g => g.Secili)?.SablonAdi
                    ?? _sonProfilSablonu;
            }
            using (ProfilSablonlariForm form = new ProfilSablonlariForm(secilecek))
            {
                form.ShowDialog(this);
            }
            // After the library closes, the property grid and all windows are refreshed, since
            // templates used by existing views may have changed.
            ozellikGrid.Refresh();
            TumPencereleriYenile();
        }

        // -------- Tip kesit / Platform / Şev tanımları --------

        private void TipKesitKomutlariniKur()
        {
            yolMenuItem.DropDownItems.Add(new ToolStripSeparator());
            yolMenuItem.DropDownItems.Add(new ToolStripMenuItem("Tip Kesit Editörü...", null, (s, e) => TipKesitEditoruBaslat())
            {
                ToolTipText = "Güzergahın kilometre aralıklarına platform ve şev tanımları atar (koridor için tip kesit)"
            });
            yolMenuItem.DropDownItems.Add(new ToolStripMenuItem("Platform Tanımları...", null, (s, e) =>
            {
                // The platform and slope forms open here with null as their first arguments, as
                // standalone library editors.
                using (PlatformTanimlariForm form = new PlatformTanimlariForm(null, "Platform Tanımları Editörü"))
                    form.ShowDialog(this);
            })
            {
                ToolTipText = "Platform kütüphanesi: şerit, banket, refüj, balast... elemanları ve üst yapı tabakaları"
            });
            yolMenuItem.DropDownItems.Add(new ToolStripMenuItem("Şev Tanımları...", null, (s, e) =>
            {
                using (SevTanimlariForm form = new SevTanimlariForm(null, null, "Şev Tanımları Editörü"))
                    form.ShowDialog(this);
            })
            {
                ToolTipText = "Şev kütüphanesi: kazı hendeği, kazı ve dolgu şev kademeleri"
            });

            cizimPaneli1.NoktaTiklandi += TipKesitGuzergahiTiklandi;
            // Ending point taking drops the alignment wait, so a later click does not open the
            // editor.
            cizimPaneli1.NoktaAlmaBitti += (s, e) =>
            {
                if (!_tipKesitGuzergahiBekleniyor) return;
                _tipKesitGuzergahiBekleniyor = false;
                KomutIpucu("");
            };
        }

        /// <summary>
        /// Chooses an alignment for the typical section editor and opens it, or starts waiting for
        /// an alignment click when the choice is ambiguous.
        /// </summary>
        private void TipKesitEditoruBaslat()
        {
            KomutuBitir();
            SonKomutuKaydet("Tip Kesit Editörü", TipKesitEditoruBaslat);
            // Only alignments with at least one part (Parcalar) count; an empty alignment can
            // neither be chosen here nor clicked later.
            List<GuzergahNesnesi> guzergahlar = cizimPaneli1.Nesneler.OfType<GuzergahNesnesi>()
                .Where(g => g.Parcalar.Count > 0).ToList();
            if (guzergahlar.Count == 0)
            {
                MessageBox.Show("Çizimde güzergah yok. Önce bir güzergah çizin ya da dosyadan yükleyin.",
                    "Tip Kesit Editörü", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The selected alignment wins; otherwise the only valid alignment is used. With two or
            // more and none selected, the command waits for a click.
            GuzergahNesnesi guzergah = SeciliGuzergah() ?? (guzergahlar.Count == 1 ? guzergahlar[0] : null);
            if (guzergah != null)
            {
                TipKesitEditorunuAc(guzergah);
                return;
            }
            _tipKesitGuzergahiBekleniyor = true;
            cizimPaneli1.NoktaAlmayaBasla(true);
            cizimPaneli1.Focus();
            KomutIpucu("Tip Kesit Editörü: tip kesiti tanımlanacak güzergahı tıklayın (Esc: vazgeç).");
        }

        /// <summary>
        /// Click handler for alignment selection; the KaredekiNesne predicate accepts only
        /// alignments that have parts.
        /// </summary>
        private void TipKesitGuzergahiTiklandi(double x, double y)
        {
            if (!_tipKesitGuzergahiBekleniyor) return;
            GuzergahNesnesi guzergah = cizimPaneli1.KaredekiNesne(x, y, n =>
            {
                GuzergahNesnesi g = n as GuzergahNesnesi;
                return g != null && g.Parcalar.Count > 0;
            }) as GuzergahNesnesi;
            // A miss keeps the wait active and repeats the prompt, so the user can click again or
            // press Esc.
            if (guzergah == null)
            {
                KomutIpucu("Tip Kesit Editörü: tıklanan yerde güzergah yok. Güzergahı tıklayın (Esc: vazgeç).");
                return;
            }
            _tipKesitGuzergahiBekleniyor = false;
            cizimPaneli1.AktifArac = CizimAraci.Sec;
            KomutIpucu("");
            TipKesitEditorunuAc(guzergah);
        }
    } // class CizimEkrani
} // namespace XmlToValnetix
