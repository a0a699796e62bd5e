/*
 * Handles three groups of drawing-screen commands: placing volume tables, changing draw order, and
 * the block menu with its editing entry points. Table commands build a factory for a
 * HacimTablosuNesnesi and queue the placement step with BeginInvoke. That step calls KomutuBitir,
 * stores a _tabloYerlestir callback that takes the picked x and y, and starts point picking on
 * cizimPaneli1. Draw-order commands map a DuzenKomutu to a CizimPaneli.CizimSirasi value and
 * record the change. Block commands filter which objects may go into a block, pick a unique name
 * and a base point into _bekleyenBlokOlusturma, and open block editing on double-click or from the
 * context menu.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows.Forms;
using System.Xml.Linq;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    public partial class CizimEkrani : Form
    {
      private XmlToValnetix.Cizim.YuzeyStili HacimYuzeyStili()
      {
          // Passes a template style to the panel's YuzeyStiliBulVeyaEkle and returns whatever that
          // call returns. The template hides triangles and minor contours, draws major contours
          // every 1.0 unit in DimGray, and colours the analysis with the MaviKirmizi scheme in 8
          // intervals.
          return this.cizimPaneli1.YuzeyStiliBulVeyaEkle(new XmlToValnetix.Cizim.YuzeyStili
          {
              Ad = "Kaz\u0131/Dolgu",
              Aciklama = "Hacim y\u00fczeyleri i\u00e7in: kot fark\u0131 (kar\u015f\u0131la\u015ft\u0131rma \u2212 taban) renkli; 0 e\u011frisi kaz\u0131 ile dolgunun s\u0131n\u0131r\u0131, ana e\u011friler 1 m'de bir.",
              UcgenGoster = false,
              MinorGoster = false,
              MajorAralik = 1.0,
              MajorRenk = Color.DimGray,
              AnalizGoster = true,
              AnalizSemasi = XmlToValnetix.Cizim.YuzeyAnalizSemasi.MaviKirmizi,
              AnalizAralikSayisi = 8
          });
      }

      private void HacimYuzeyiniGuncelle(XmlToValnetix.Cizim.YuzeyNesnesi yuzey)
      {
          // h is null when the surface is null or has no HacimKaynagi; the nested conditional
          // avoids dereferencing either.
          XmlToValnetix.Cizim.HacimHesabi h = yuzey != null ? yuzey.HacimKaynagi == null ? null : yuzey.HacimKaynagi.Hesap : null;
          // Checking the panel's HacimHesaplari list also rejects a calculation the surface still
          // points to but that is no longer in that list.
          if (h == null || !this.cizimPaneli1.HacimHesaplari.Contains(h))
          {
              MessageBox.Show(this, "Y\u00fczeyin hacim hesab\u0131 Hacim Paneli'nde yok; y\u00fczey g\u00fcncellenemez.", "Hacim Y\u00fczeyi", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
          }
          else
          {
              // The result is computed first so that a failing calculation only shows its Hata
              // text. On success every volume surface is resynced with
              // HacimYuzeyleriniEsitle(true), not just this one.
              XmlToValnetix.Cizim.HacimSonucu hacimSonucu = h.Sonuc();
              if (hacimSonucu.Hata != null)
                  MessageBox.Show(this, "\"" + h.Ad + "\" hesaplanamad\u0131: " + hacimSonucu.Hata, "Hacim Y\u00fczeyi", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
              else
                  this.HacimYuzeyleriniEsitle(true);
          }
      }

      private void HacimYuzeyiniSil(XmlToValnetix.Cizim.HacimHesabi h)
      {
          XmlToValnetix.Cizim.YuzeyNesnesi yuzey = this.HacimYuzeyi(h);
          // With no surface for this calculation the method returns before recording a change, so
          // nothing is saved or repainted.
          if (yuzey == null)
              return;
          this.cizimPaneli1.Nesneler.Remove(yuzey);
          this.cizimPaneli1.DegisiklikKaydet();
          this.cizimPaneli1.Invalidate();
          // Order matters: remove the object, record the change, repaint, then refresh the tool
          // area so it no longer shows the removed surface.
          this.AracAlaniniGuncelle(true);
      }

      private void BelgeyiDegisti()
      {
          // Only the first change of a clean document does work. Once Degisti is true, later calls
          // return early and the tab text is not rebuilt on every edit. A null document is
          // ignored.
          if (this._aktifBelge == null || this._aktifBelge.Degisti)
              return;
          this._aktifBelge.Degisti = true;
          this.SekmeMetniniGuncelle(this._aktifBelge);
      }

      private void KubajTablosuBaslat()
      {
          // Passes itself as the action to rerun and KubajTablosuYerlestir as the step that
          // receives the corridor the user picks.
          this.KoridorIsteyenKomutuBaslat("Koridor Kübaj Tablosu", "kübaj tablosu oluşturulacak", new Action(this.KubajTablosuBaslat), new Action<XmlToValnetix.Cizim.KoridorNesnesi>(this.KubajTablosuYerlestir));
      }

      private void KubajTablosuYerlestir(XmlToValnetix.Cizim.KoridorNesnesi koridor)
      {
          if (koridor == null)
              return;
          // A missing terrain surface only warns. The table is still placed and, per the message,
          // fills in once terrain is chosen.
          if (koridor.AraziYuzeyiAl() == null)
              MessageBox.Show(this, "Koridorun arazi yüzeyi yok; kazı/dolgu hesaplanamaz. Koridor Özellikleri > Bilgi'den arazi yüzeyini seçin.\nTablo yine de yerleştirilecek; arazi seçilince dolar.", "Kübaj Tablosu", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
          // The lambda captures the corridor and runs only at click time, so each placement
          // creates a fresh table bound to that corridor.
          this.TabloYerlestirmeyeBasla("Koridor Kübaj Tablosu", () => new XmlToValnetix.Cizim.HacimTablosuNesnesi
          {
              Koridor = koridor
          });
      }

      private void MalzemeTablolariBaslat()
      {
          this.KoridorIsteyenKomutuBaslat("Malzeme Kübaj Tabloları", "malzeme kübajı alınacak", new Action(this.MalzemeTablolariBaslat), new Action<XmlToValnetix.Cizim.KoridorNesnesi>(this.MalzemeTablolariYerlestir));
      }

      private void MalzemeTablolariYerlestir(XmlToValnetix.Cizim.KoridorNesnesi koridor)
      {
          if (koridor == null)
              return;
          // Material names come from the keys of MalzemeTablolari, sorted culture-aware and
          // ignoring case. For example, {"subbalast", "Balast"} becomes Balast, subbalast.
          List<string> malzemeler = koridor.MalzemeTablolari().Keys.OrderBy(a => a, StringComparer.CurrentCultureIgnoreCase).ToList();
          if (malzemeler.Count == 0)
          {
              MessageBox.Show(this, "Koridorun platformlarında malzeme tanımlı değil.\nTip Kesit Editörü'nde platformu açıp sağdaki Malzeme Listesi'nden malzemeleri (subbalast, balast...) tanımlayın.", "Malzeme Kübaj Tabloları", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
          }
          else
          {
              using (OlcekliForm olcekliForm = new OlcekliForm()
              {
                  Text = "Malzeme Kübaj Tabloları",
                  ClientSize = new Size(320, 300),
                  FormBorderStyle = FormBorderStyle.FixedDialog,
                  StartPosition = FormStartPosition.CenterParent,
                  MinimizeBox = false,
                  MaximizeBox = false,
                  ShowInTaskbar = false
              })
              {
                  CheckedListBox checkedListBox = new CheckedListBox()
                  {
                      Dock = DockStyle.Fill,
                      CheckOnClick = true,
                      IntegralHeight = false
                  };
                  // Every material starts checked, so pressing Tamam at once places a table for
                  // each one.
                  foreach (string malzeme in malzemeler)
                      checkedListBox.Items.Add(malzeme, true);
                  // The panel flows right to left, so iptalButonu, added first, sits at the right
                  // edge and tamamButonu sits to its left.
                  FlowLayoutPanel flowLayoutPanel = new FlowLayoutPanel()
                  {
                      Dock = DockStyle.Bottom,
                      Height = YapismaMesafesi,
                      FlowDirection = FlowDirection.RightToLeft,
                      Padding = new Padding(6)
                  };
                  Button tamamButonu = new Button()
                  {
                      Text = "Tamam",
                      DialogResult = DialogResult.OK,
                      Width = 80
                  };
                  Button iptalButonu = new Button()
                  {
                      Text = "\u0130ptal",
                      DialogResult = DialogResult.Cancel,
                      Width = 80
                  };
                  flowLayoutPanel.Controls.AddRange(new Control[2]
                  {
          iptalButonu,
          tamamButonu
                  });
                  // The Fill list is added first and the label and button panel after it, so the
                  // docked edges take their space and the list fills what remains.
                  olcekliForm.Controls.Add(checkedListBox);
                  olcekliForm.Controls.Add(new Label()
                  {
                      Text = "Ayr\u0131 tablo yerle\u015ftirilecek malzemeler:",
                      Dock = DockStyle.Top,
                      Height = 22,
                      Padding = new Padding(4, 5, 0, 0)
                  });
                  olcekliForm.Controls.Add(flowLayoutPanel);
                  olcekliForm.AcceptButton = tamamButonu;
                  olcekliForm.CancelButton = iptalButonu;
                  // Cancel, Esc or closing the window leaves the drawing untouched.
                  if (olcekliForm.ShowDialog(this) != DialogResult.OK)
                      return;
                  // The checked names are copied into a list here, so the placement callback still
                  // has them after the dialog is disposed.
                  List<string> secilenler = checkedListBox.CheckedItems.Cast<string>().ToList();
                  if (secilenler.Count == 0)
                      return;
                  // The rest is queued on the UI thread and runs after the current handler returns
                  // and the dialog's using block has ended.
                  this.BeginInvoke(new Action(() =>
                  {
                      this.KomutuBitir();
                      // One click places every selected table in a row at the same Y. Each next
                      // table starts at the previous table's SagKenar plus six text heights. With
                      // a text height of 2.5, each gap is 15 units.
                      this._tabloYerlestir = (x, y) =>
                      {
                          XmlToValnetix.Cizim.Tabaka tabaka = this.cizimPaneli1.TabakaBulVeyaEkle("HACIM_TABLOSU", Color.White, true, false);
                          // Text height is 2.5 scaled by ProjeOlcegi / 1000 and rounded to 3
                          // decimals. A scale of 500 gives 1.25; a scale of 1000 gives 2.5.
                          double yaziYuksekligi = Math.Round(2.5 * XmlToValnetix.Cizim.CizimAyarlari.ProjeOlcegi / 1000.0, 3);
                          foreach (string malzemeAdi in secilenler)
                          {
                              XmlToValnetix.Cizim.HacimTablosuNesnesi tablo = new XmlToValnetix.Cizim.HacimTablosuNesnesi()
                              {
                                  Koridor = koridor,
                                  MalzemeAdi = malzemeAdi,
                                  KonumX = x,
                                  KonumY = y,
                                  YaziYuksekligi = yaziYuksekligi,
                                  Tabaka = tabaka
                              };
                              this.cizimPaneli1.Nesneler.Add(tablo);
                              x = tablo.SagKenar + yaziYuksekligi * 6.0;
                          }
                          // The change is recorded once, after all tables are added, rather than
                          // once per table.
                          this.cizimPaneli1.DegisiklikKaydet();
                          this.cizimPaneli1.Invalidate();
                          this.KomutIpucu(secilenler.Count.ToString() + " malzeme kübaj tablosu yerleştirildi: " + string.Join(", ", secilenler) + ".");
                      };
                      // Starts point picking on the panel. The prompt asks for the top-left corner
                      // of the first table, with Esc to abort.
                      this.cizimPaneli1.NoktaAlmayaBasla(false);
                      this.cizimPaneli1.Focus();
                      this.KomutIpucu("Malzeme Kübaj Tabloları: ilk tablonun sol üst köşesini tıklayın (Esc: vazgeç).");
                  }));
              }
          }
      }

      private void YuzeyHacimTablosuBaslat()
      {
          this.KomutuBitir();
          // With no volume calculations there is nothing to tabulate. The user may open the volume
          // panel, but no table is placed this time and the command must be started again.
          if (this.cizimPaneli1.HacimHesaplari.Count == 0)
          {
              if (MessageBox.Show(this, "Çizimde hacim hesabı yok. Hacim Paneli açılsın mı?", "Yüzey Hacim Tablosu", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                  return;
              this.HacimPaneliniAc();
          }
          else
              this.TabloYerlestirmeyeBasla("Yüzey Hacim Tablosu", () => new XmlToValnetix.Cizim.HacimTablosuNesnesi());
      }

      private void TabloYerlestirmeyeBasla(string ad, Func<XmlToValnetix.Cizim.HacimTablosuNesnesi> olustur)
      {
          // Like the material command, the setup is deferred with BeginInvoke so it runs after the
          // current menu or command handler returns.
          this.BeginInvoke(new Action(() => this.TabloYerlestirmeyiAc(ad, olustur)));
      }

      private void TabloYerlestirmeyiAc(string ad, Func<XmlToValnetix.Cizim.HacimTablosuNesnesi> olustur)
      {
          this.KomutuBitir();
          // The callback runs the factory, then fills in position, scaled text height and the
          // HACIM_TABLOSU layer. It adds, records and repaints, then reports the row count from
          // SatirSayisi.
          this._tabloYerlestir = (x, y) =>
          {
              XmlToValnetix.Cizim.HacimTablosuNesnesi tablo = olustur();
              tablo.KonumX = x;
              tablo.KonumY = y;
              tablo.YaziYuksekligi = Math.Round(2.5 * XmlToValnetix.Cizim.CizimAyarlari.ProjeOlcegi / 1000.0, 3);
              tablo.Tabaka = this.cizimPaneli1.TabakaBulVeyaEkle("HACIM_TABLOSU", Color.White, true, false);
              this.cizimPaneli1.Nesneler.Add(tablo);
              this.cizimPaneli1.DegisiklikKaydet();
              this.cizimPaneli1.Invalidate();
              this.KomutIpucu(ad + " yerle\u015ftirildi (" + tablo.SatirSayisi.ToString() + " sat\u0131r). Kaynak de\u011fi\u015fince tablo kendili\u011finden g\u00fcncellenir.");
          };
          this.cizimPaneli1.NoktaAlmayaBasla(false);
          this.cizimPaneli1.Focus();
          this.KomutIpucu(ad + ": tablonun sol üst köşesini tıklayın (Esc: vazgeç).");
      }

      // -----------------------------------------------------------------
      // Çizim sırası (Düzenle > Çizim Sırası). "Resimleri En Arkaya
      // Gönder" çizimdeki bütün raster resimleri objelerin tamamının
      // altına alır.
      // -----------------------------------------------------------------

      private void CizimSirasiMenusunuKur()
      {
          ToolStripMenuItem cizimSirasiMenusu = new ToolStripMenuItem("Çizim Sırası");
          // The Edit menu passes true, so its submenu also gets the "send all images to back"
          // item.
          cizimSirasiMenusu.DropDownItems.AddRange(this.CizimSirasiOgeleri(true));
          this.duzenleMenuItem.DropDownItems.Add(new ToolStripSeparator());
          this.duzenleMenuItem.DropDownItems.Add(cizimSirasiMenusu);
      }

      private ToolStripItem[] CizimSirasiOgeleri(bool resimler)
      {
          // The local helper builds items that all go through KomutBaslat, so draw-order changes
          // use the same command path as other editing commands.
          ToolStripMenuItem oge(string metin, CizimEkrani.DuzenKomutu komut, string ipucu)
          {
              return new ToolStripMenuItem(metin, null, (s, e) => this.KomutBaslat(komut)) { ToolTipText = ipucu };
          }

          List<ToolStripItem> ogeler = new List<ToolStripItem>()
          {
              oge("En Öne Getir", CizimEkrani.DuzenKomutu.EnOneGetir, "Seçili objeleri bütün objelerin üstüne getirir."),
              oge("En Arkaya Gönder", CizimEkrani.DuzenKomutu.EnArkayaGonder, "Seçili objeleri bütün objelerin altına gönderir."),
              oge("Bir Kademe Öne", CizimEkrani.DuzenKomutu.BirOne, "Seçili objeleri bir üstlerindeki objenin üstüne alır."),
              oge("Bir Kademe Arkaya", CizimEkrani.DuzenKomutu.BirArkaya, "Seçili objeleri bir altlarındaki objenin altına alır.")
          };
          // The image item works without a selection and calls ResimleriArkayaGonder directly
          // instead of going through KomutBaslat.
          if (resimler)
          {
              ogeler.Add(new ToolStripSeparator());
              ogeler.Add(new ToolStripMenuItem("Resimleri En Arkaya Gönder", null, (s, e) => this.ResimleriArkayaGonder())
              {
                  ToolTipText = "Çizimdeki bütün raster resimleri (TIF, ECW) objelerin altına gönderir; seçim gerekmez."
              });
          }
          return ogeler.ToArray();
      }

      private void CizimSirasiUygula(List<XmlToValnetix.Cizim.CizimNesnesi> nesneler, CizimEkrani.DuzenKomutu komut)
      {
          XmlToValnetix.Cizim.CizimPaneli.CizimSirasi sira;
          // Mapping: BirOne becomes BirOne, EnArkayaGonder becomes EnArkaya, EnOneGetir becomes
          // EnOne, and any other command falls through to BirArkaya.
          if (komut != CizimEkrani.DuzenKomutu.BirOne)
          {
              if (komut != CizimEkrani.DuzenKomutu.EnArkayaGonder)
              {
                  sira = komut == CizimEkrani.DuzenKomutu.EnOneGetir ? XmlToValnetix.Cizim.CizimPaneli.CizimSirasi.EnOne : XmlToValnetix.Cizim.CizimPaneli.CizimSirasi.BirArkaya;
              }
              else
                  sira = XmlToValnetix.Cizim.CizimPaneli.CizimSirasi.EnArkaya;
          }
          else
              sira = XmlToValnetix.Cizim.CizimPaneli.CizimSirasi.BirOne;
          bool degisti = this.cizimPaneli1.CizimSirasiniDegistir(nesneler, sira);
          // The change is recorded even when CizimSirasiniDegistir reports nothing moved; only the
          // hint text differs.
          this.cizimPaneli1.DegisiklikKaydet();
          // The hint gives the object count when the order changed, or says the order was already
          // like that.
          this.KomutIpucu(CizimEkrani.KomutAdlari[komut] + ": " + (degisti ? nesneler.Count.ToString() + " obje (geri almak için Ctrl+Z)." : "sıra zaten öyle."));
      }

      private void ResimleriArkayaGonder()
      {
          // OfType keeps only raster image objects, in list order. Cast widens them to the base
          // type that CizimSirasiniDegistir takes.
          List<XmlToValnetix.Cizim.CizimNesnesi> resimler = this.cizimPaneli1.Nesneler.OfType<XmlToValnetix.Cizim.RasterResimNesnesi>().Cast<XmlToValnetix.Cizim.CizimNesnesi>().ToList();
          // With no images, the method only shows a hint and records nothing.
          if (resimler.Count == 0)
          {
              this.KomutIpucu("Resimleri En Arkaya Gönder: çizimde raster resim yok.");
          }
          else
          {
              bool degisti = this.cizimPaneli1.CizimSirasiniDegistir(resimler, XmlToValnetix.Cizim.CizimPaneli.CizimSirasi.EnArkaya);
              this.cizimPaneli1.DegisiklikKaydet();
              this.KomutIpucu("Resimleri En Arkaya Gönder: " + (degisti ? resimler.Count.ToString() + " resim objelerin altına gönderildi." : "resimler zaten en arkada."));
          }
      }

      /// <summary>
      /// Block editing is active exactly while _blokDuzenlemesi holds a session. Menus,
      /// double-click and TumBloklar all read it.
      /// </summary>
      private bool BlokDuzenleniyor => this._blokDuzenlemesi != null;

      private void BlokMenusunuOlustur()
      {
          ToolStripMenuItem blokMenusu = new ToolStripMenuItem("Blok");
          ToolStripMenuItem olustur = new ToolStripMenuItem("Blok Oluştur...", null, (s, e) => this.KomutBaslat(CizimEkrani.DuzenKomutu.BlokOlustur)) { ToolTipText = "Seçilen objelerden baz noktalı bir blok oluşturur (AutoCAD BLOCK)." };
          ToolStripMenuItem duzenle = new ToolStripMenuItem("Bloğu Düzenle", null, (s, e) => this.KomutBaslat(CizimEkrani.DuzenKomutu.BlokDuzenle)) { ToolTipText = "Seçilen bloğun objelerini yerinde düzenler; çizimin geri kalanı soluk gösterilir (AutoCAD BEDIT). Bloğa çift tıklamak da açar." };
          ToolStripMenuItem baz = new ToolStripMenuItem("Baz Noktasını Değiştir", null, (s, e) => this.BlokBazNoktasiIste(null));
          ToolStripMenuItem kaydet = new ToolStripMenuItem("Kaydet ve Kapat", null, (s, e) => this.BlokDuzenlemesiniKapat(true, true));
          ToolStripMenuItem vazgec = new ToolStripMenuItem("Değişikliklerden Vazgeç", null, (s, e) => this.BlokDuzenlemesiniKapat(false, true));
          blokMenusu.DropDownItems.AddRange(new ToolStripItem[6]
          {
        olustur,
        duzenle,
        new ToolStripSeparator(),
        baz,
        kaydet,
        vazgec
          });
          // Enabled states are recomputed each time the menu opens. Bloğu Düzenle works only
          // outside a session; base point, save and discard work only inside one. Blok Oluştur is
          // always enabled.
          blokMenusu.DropDownOpening += (s, e) =>
          {
              duzenle.Enabled = !this.BlokDuzenleniyor;
              vazgec.Enabled = kaydet.Enabled = baz.Enabled = this.BlokDuzenleniyor;
          };
          this.cizimMenuItem.DropDownItems.Add(new ToolStripSeparator());
          this.cizimMenuItem.DropDownItems.Add(blokMenusu);
          // BlokUstCizim is hooked to the panel's UstCizim paint event, so it draws over the
          // drawing on each repaint.
          this.cizimPaneli1.UstCizim += new PaintEventHandler(this.BlokUstCizim);
          this.cizimPaneli1.MouseDoubleClick += (s, e) =>
          {
              // Double-click opens a block only for the left button, outside an editing session,
              // and when EkranBosBekliyor returns true.
              if (e.Button != MouseButtons.Left || this.BlokDuzenleniyor || !this.EkranBosBekliyor())
                  return;
              double dunyaX;
              double dunyaY;
              // The click point is converted to world coordinates and the object there is looked
              // up. Only a BlokNesnesi starts editing; anything else is ignored.
              this.cizimPaneli1.Gorunum.EkrandanDunyayaHassas(e.Location, this.cizimPaneli1.Width, this.cizimPaneli1.Height, out dunyaX, out dunyaY);
              if (!(this.cizimPaneli1.KaredekiNesne(dunyaX, dunyaY, null) is XmlToValnetix.Cizim.BlokNesnesi blok))
                  return;
              this.BlokDuzenlemeyeBasla(blok);
          };
      }

      private void BlokSagTikOgeleri(ContextMenuStrip menu, List<XmlToValnetix.Cizim.CizimNesnesi> secililer)
      {
          // During a session the context menu offers save and close (in bold), discard, and
          // base-point change, followed by a separator.
          if (this.BlokDuzenleniyor)
          {
              ToolStripMenuItem kaydetOgesi = new ToolStripMenuItem("Blok Düzenlemesini Kaydet ve Kapat", null, (s, e) => this.BlokDuzenlemesiniKapat(true, true));
              kaydetOgesi.Font = new Font(kaydetOgesi.Font, FontStyle.Bold);
              menu.Items.Add(kaydetOgesi);
              menu.Items.Add(new ToolStripMenuItem("Blok Düzenlemesinden Vazgeç", null, (s, e) => this.BlokDuzenlemesiniKapat(false, true)));
              menu.Items.Add(new ToolStripMenuItem("Blok Baz Noktasını Değiştir", null, (s, e) => this.BlokBazNoktasiIste(null)));
              menu.Items.Add(new ToolStripSeparator());
          }
          else
          {
              XmlToValnetix.Cizim.BlokNesnesi blokNesnesi;
              // A single selected block gets a bold edit item and the method returns, so no create
              // item is shown for it. Any other non-empty selection gets the create item.
              if (secililer.Count == 1 && (blokNesnesi = secililer[0] as XmlToValnetix.Cizim.BlokNesnesi) != null)
              {
                  ToolStripMenuItem duzenleOgesi = new ToolStripMenuItem("Bloğu Düzenle", null, (s, e) => this.BlokDuzenlemeyeBasla(blokNesnesi));
                  duzenleOgesi.Font = new Font(duzenleOgesi.Font, FontStyle.Bold);
                  menu.Items.Add(duzenleOgesi);
                  menu.Items.Add(new ToolStripSeparator());
                  return;
              }
              if (secililer.Count <= 0)
                  return;
              menu.Items.Add(new ToolStripMenuItem("Seçilenlerden Blok Oluştur...", null, (s, e) => this.KomutBaslat(CizimEkrani.DuzenKomutu.BlokOlustur)));
              menu.Items.Add(new ToolStripSeparator());
          }
      }

      private static bool BlogaGirebilir(XmlToValnetix.Cizim.CizimNesnesi n)
      {
          // Alignments, surfaces, corridors, profile views, alignment labels and
          // IYerlesikParcaliNesne objects are excluded. An object is also excluded when Klonla
          // returns the same instance, since it cannot be copied into a block.
          return !(n is XmlToValnetix.Cizim.GuzergahNesnesi || n is XmlToValnetix.Cizim.YuzeyNesnesi || n is XmlToValnetix.Cizim.KoridorNesnesi || n is XmlToValnetix.Cizim.BoykesitGorunumNesnesi || n is XmlToValnetix.Cizim.GuzergahEtiketNesnesi || n is XmlToValnetix.Cizim.IYerlesikParcaliNesne) && !object.ReferenceEquals(XmlToValnetix.Cizim.NesneDonusumleri.Klonla(n), n);
      }

      private string YeniBlokAdi()
      {
          // Names are compared ignoring case, and a null name counts as empty. If Blok1 and blok2
          // exist, the loop tries 1 and 2 and returns Blok3.
          HashSet<string> adlar = new HashSet<string>(this.TumBloklar().Select(b => b.Ad ?? ""), StringComparer.OrdinalIgnoreCase);
          int no = 1;
          while (adlar.Contains("Blok" + no.ToString()))
              ++no;
          return "Blok" + no.ToString();
      }

      /// <summary>Çizimdeki (ve varsa düzenlenen bloğun geçici çizimindeki) bütün bloklar.</summary>
      private IEnumerable<XmlToValnetix.Cizim.BlokNesnesi> TumBloklar()
      {
          // The blocks of the editing session's AnaNesneler are included, so a new name cannot
          // clash with a block that is out of the panel list while editing.
          IEnumerable<XmlToValnetix.Cizim.CizimNesnesi> nesneler = this.cizimPaneli1.Nesneler.AsEnumerable();
          if (this._blokDuzenlemesi != null)
              nesneler = nesneler.Concat(this._blokDuzenlemesi.AnaNesneler);
          // Passes the combined sequence to the static TumBloklar overload, which gathers the
          // blocks.
          return CizimEkrani.TumBloklar(nesneler);
      }

      private void BlokOlustur(List<XmlToValnetix.Cizim.CizimNesnesi> secili)
      {
          // Ineligible objects are dropped silently. Only an empty result shows the hint that
          // names the excluded kinds.
          List<XmlToValnetix.Cizim.CizimNesnesi> uygunlar = secili.Where(CizimEkrani.BlogaGirebilir).ToList();
          if (uygunlar.Count == 0)
          {
              this.KomutIpucu("Blok Oluştur: seçimde bloğa konabilecek obje yok (güzergah, yüzey, koridor, profil görünümü, tablo gibi objeler bloğa konmaz).");
          }
          else
          {
              // The base point is the lowest X and lowest Y over all end points, which is the
              // lower-left corner of their bounding box. For example, points (10,5) and (3,8) give
              // (3,5). With no points it is (0,0).
              List<double[]> noktalar = uygunlar.SelectMany(n => n.UcNoktalariTam()).ToList();
              this._bekleyenBlokOlusturma = new XmlToValnetix.CizimEkrani.BlokOlusturmaAyari()
              {
                  Nesneler = uygunlar,
                  Ad = this.YeniBlokAdi(),
                  BazX = noktalar.Count > 0 ? noktalar.Min(p => p[0]) : 0.0,
                  BazY = noktalar.Count > 0 ? noktalar.Min(p => p[1]) : 0.0
              };
              // The pending settings must be stored before BlokOlusturPenceresiniAc is called,
              // which opens the block creation window.
              this.BlokOlusturPenceresiniAc();
          }
      }
    }
}
