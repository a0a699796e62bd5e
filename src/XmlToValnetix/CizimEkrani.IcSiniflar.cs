/*
 * Nested helper classes of the drawing form, each holding the fields and event handlers for one
 * part of its interface: grouping names by colour, the point snap dropdown, the vertical mode
 * toggle, the surface contour panel, the surface edit buttons, coordinate system conversion,
 * reading a DWG in the background and applying route styles. Most of them keep a reference back to
 * the owning CizimEkrani and work on its drawing panel, property grid and selected surface. The
 * form must fill their public fields before wiring their methods to control events, because none
 * of the classes creates or checks its own collections or references.
 */
using netDxf;
using XmlToValnetix.Cizim;
using XmlToValnetix.Projeksiyon;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace XmlToValnetix
{
    /// <summary>
    /// XML kesit verisi + DWG şablonunun bindirildiği çizim ekranı.
    /// </summary>
    public partial class CizimEkrani : Form
    {
        // ============================================================
        //  Renklere göre ad listesi
        // ============================================================

        private sealed class RenkAdlari
        {
            /// <summary>
            /// Maps an opaque ARGB key to the names seen in that colour; renkler keeps the Color
            /// for the same key. The caller must create both dictionaries before the first Ekle.
            /// </summary>
            public Dictionary<int, List<string>> adlar;
            public Dictionary<int, Color> renkler;

            internal void Ekle(Color renk, string ad)
            {
                // Alpha is forced to 255, so a half-transparent red and an opaque red share one
                // key and one list.
                int anahtar = Color.FromArgb(255, renk).ToArgb();
                if (!adlar.TryGetValue(anahtar, out List<string> liste))
                {
                    adlar[anahtar] = liste = new List<string>();
                    renkler[anahtar] = Color.FromArgb(255, renk);
                }
                // Repeated names are skipped, and first-seen order is kept.
                if (!liste.Contains(ad)) liste.Add(ad);
            }

            internal KeyValuePair<Color, string> Ozetle(KeyValuePair<int, List<string>> k)
            {
                // Joins at most six names. With eight names, the first six are joined and ", ..."
                // is appended. The key always exists in renkler because Ekle adds both
                // dictionaries together.
                return new KeyValuePair<Color, string>(renkler[k.Key], string.Join(", ", k.Value.Take(6)) + (k.Value.Count > 6 ? ", ..." : ""));
            }
        }

        // ============================================================
        //  Nokta yakalama menüsü
        // ============================================================

        private sealed class YakalamaMenusu
        {
            public ToolStripButton[] dugmeler;
            public ToolStripDropDownButton osec;
            public ToolStripDropDownMenu menu;
            public CizimEkrani ekran;

            internal void DurumuGuncelle()
            {
                // The dropdown text goes bold while any snap mode is on, and its tooltip lists the
                // checked buttons' texts.
                List<string> acik = dugmeler.Where(d => d.Checked).Select(d => d.Text).ToList();
                osec.Font = new Font(osec.Font, acik.Count > 0 ? FontStyle.Bold : FontStyle.Regular);
                osec.ToolTipText = "Nokta yakalama: " + (acik.Count > 0 ? string.Join(", ", acik) : "kapalı");
            }

            internal void OgeEkle(ToolStripButton dugme, YakalamaModu mod, string aciklama)
            {
                // The menu item starts in the same checked state as its toolbar button. The two
                // handlers below mirror each other. The second assignment sets a value that is
                // already in place, so the back-and-forth stops.
                ToolStripMenuItem oge = new ToolStripMenuItem(aciklama) { Image = CizimPaneli.YakalamaSimgesi(mod), CheckOnClick = true, Checked = dugme.Checked };
                oge.CheckedChanged += delegate { dugme.Checked = oge.Checked; };
                dugme.CheckedChanged += delegate
                {
                    oge.Checked = dugme.Checked;
                    // The summary is refreshed only from the button side. A menu click reaches it
                    // through the mirrored button change.
                    DurumuGuncelle();
                };
                menu.Items.Add(oge);
            }

            internal void TumunuAc(object s, EventArgs e)
            {
                // Each button change fires its own handler, which syncs the matching menu item and
                // refreshes the summary.
                foreach (ToolStripButton d in dugmeler) d.Checked = true;
            }

            internal void TumunuKapat(object s, EventArgs e)
            {
                foreach (ToolStripButton d in dugmeler) d.Checked = false;
            }

            internal void MenuKapandi(object s, ToolStripDropDownClosedEventArgs e)
            {
                // When the dropdown is closed by a click inside the application that lands on the
                // drawing panel, that click only dismissed the menu. It is told to skip it so
                // nothing is drawn or selected.
                if (e.CloseReason == ToolStripDropDownCloseReason.AppClicked
                    && ekran.cizimPaneli1.ClientRectangle.Contains(ekran.cizimPaneli1.PointToClient(Cursor.Position)))
                {
                    ekran.cizimPaneli1.SiradakiTiklamayiYoksay();
                }
            }
        }

        // ============================================================
        //  Dikey mod düğmesi
        // ============================================================

        private sealed class DikeyModDugmesi
        {
            /// <summary>
            /// The dik button mirrors the static CizimPaneli.DikeyMod flag. degisti is the handler
            /// the form subscribed to the static change event, kept here so it can be removed.
            /// </summary>
            public ToolStripButton dik;
            public EventHandler degisti;

            internal void Guncelle()
            {
                dik.Checked = CizimPaneli.DikeyMod;
                dik.Font = new Font(dik.Font, dik.Checked ? FontStyle.Bold : FontStyle.Regular);
            }

            internal void DugmeDegisti(object s, EventArgs e)
            {
                // The flag is written first, then read back by Guncelle, so the button and its
                // font always reflect the stored value.
                CizimPaneli.DikeyMod = dik.Checked;
                Guncelle();
            }

            internal void ModDegisti(object s, EventArgs e) => Guncelle();

            internal void FormKapandi(object s, FormClosedEventArgs e)
            {
                // The event is static and would otherwise keep referencing this closed form's
                // handler.
                CizimPaneli.DikeyModDegisti -= degisti;
            }
        }

        // ============================================================
        //  Yüzey eğri (kontur) paneli
        // ============================================================

        private sealed class EgriPaneli
        {
            public CizimEkrani ekran;
            public Panel panel;

            internal void StilKutusuDegisti(object s, EventArgs e)
            {
                // Changes are ignored while the panel is being filled from code, and also when the
                // same style is reselected, so refilling does not loop back into itself.
                if (ekran._egriPaneliDolduruluyor || ekran._seciliYuzey == null) return;
                YuzeyStili stil = ekran._yuzeyStiliKutusu.SelectedItem as YuzeyStili;
                if (stil == null || stil == ekran._seciliYuzey.Stil) return;
                ekran._seciliYuzey.Stil = stil;
                // After the style is swapped, the panel, the property grid and the drawing are all
                // refreshed to show it.
                ekran.EgriPaneliniDoldur();
                ekran.ozellikGrid.Refresh();
                ekran.cizimPaneli1.Invalidate();
            }

            internal void StiliDuzenle(object s, EventArgs e)
            {
                ekran.YuzeyStiliniDuzenle(ekran._seciliYuzey?.Stil);
            }

            internal void OzellikleriAc(object s, EventArgs e)
            {
                ekran.YuzeyOzellikleriniAc(ekran._seciliYuzey, null);
            }

            /// <summary>
            /// Builds one row at vertical offset ust: a show checkbox, an interval box in metres
            /// and a colour button. The three getters read the row's values from a style, and
            /// uygula writes all of them back at once.
            /// </summary>
            internal void SatirEkle(string ad, int ust, Func<YuzeyStili, bool> goster, Func<YuzeyStili, double> aralik,
                Func<YuzeyStili, Color> renk, Action<YuzeyStili, bool, double, Color> uygula)
            {
                CheckBox gosterKutusu = new CheckBox { Text = ad, Location = new Point(8, ust + 2), Size = new Size(92, 20) };
                TextBox aralikKutusu = new TextBox { Location = new Point(104, ust), Size = new Size(56, 20), TextAlign = HorizontalAlignment.Right };
                Label birim = new Label { Text = "m", Location = new Point(163, ust + 3), AutoSize = true };
                Button renkDugmesi = new Button { FlatStyle = FlatStyle.Flat, Location = new Point(186, ust - 1), Size = new Size(62, 22) };
                // Last accepted interval. It is restored into the box whenever the typed text is
                // rejected.
                double gecerliAralik = 1;

                void Uygula()
                {
                    if (ekran._egriPaneliDolduruluyor || ekran._seciliYuzey?.Stil == null) return;
                    // A comma is accepted as the decimal separator, so "2,5" becomes 2.5.
                    // Unparseable or non-positive input such as "-3" keeps the previous value, and
                    // the box is rewritten with it.
                    if (double.TryParse(aralikKutusu.Text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double yeni) && yeni > 0)
                        gecerliAralik = yeni;
                    // Formats with up to three decimals: 2.5000 shows as "2.5" and 1 shows as "1".
                    aralikKutusu.Text = gecerliAralik.ToString("0.###", CultureInfo.InvariantCulture);
                    uygula(ekran._seciliYuzey.Stil, gosterKutusu.Checked, gecerliAralik, renkDugmesi.BackColor);
                    // The style is notified after every applied row change, then the drawing is
                    // redrawn.
                    ekran._seciliYuzey.Stil.Degisti();
                    ekran.cizimPaneli1.Invalidate();
                }

                // Registers a refresh action for this row in the form's list, so filling the panel
                // for a style can push that style's values into these controls.
                ekran._egriSatirlari.Add(stil =>
                {
                    gosterKutusu.Checked = goster(stil);
                    gecerliAralik = aralik(stil);
                    aralikKutusu.Text = gecerliAralik.ToString("0.###", CultureInfo.InvariantCulture);
                    renkDugmesi.BackColor = renk(stil);
                });
                gosterKutusu.CheckedChanged += delegate { Uygula(); };
                aralikKutusu.Leave += delegate { Uygula(); };
                // Enter applies the value and the key press is suppressed so it is not processed
                // any further.
                aralikKutusu.KeyDown += (s, e) =>
                {
                    if (e.KeyCode != Keys.Return) return;
                    Uygula();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                };
                renkDugmesi.Click += delegate
                {
                    using (ColorDialog cd = new ColorDialog { Color = renkDugmesi.BackColor, FullOpen = true })
                    {
                        // A cancelled dialog leaves both the colour and the style untouched.
                        if (cd.ShowDialog(ekran) != DialogResult.OK) return;
                        renkDugmesi.BackColor = cd.Color;
                        Uygula();
                    }
                };
                panel.Controls.AddRange(new Control[] { gosterKutusu, aralikKutusu, birim, renkDugmesi });
            }
        }

        // ============================================================
        //  Yüzey düzenleme düğmeleri
        // ============================================================

        private sealed class YuzeyDugmeleri
        {
            public TableLayoutPanel dugmeler;
            public CizimEkrani ekran;

            internal void DugmeEkle(string metin, EventHandler tiklama)
            {
                // Each button fills its table cell and runs the given click handler.
                Button dugme = new Button { Text = metin, Dock = DockStyle.Fill, Margin = new Padding(2) };
                dugme.Click += tiklama;
                dugmeler.Controls.Add(dugme);
            }

            internal void GeriAl(object s, EventArgs e)
            {
                // Undo only acts when a surface is selected.
                if (ekran._seciliYuzey != null) ekran.YuzeyDuzenlemesiniGeriAl(ekran._seciliYuzey);
            }
        }

        private sealed class YuzeyAracDugmesi
        {
            /// <summary>
            /// Pairs one drawing tool with the button group so the click can reach the form and its
            /// selected surface.
            /// </summary>
            public CizimAraci arac;
            public YuzeyDugmeleri dugmeGrubu;

            internal void Tiklandi(object s, EventArgs e)
            {
                if (dugmeGrubu.ekran._seciliYuzey != null)
                    dugmeGrubu.ekran.YuzeyAraciniBaslat(dugmeGrubu.ekran._seciliYuzey, arac);
            }
        }

        // ============================================================
        //  Koordinat sistemi değişimi
        // ============================================================

        private sealed class SistemDonusumu
        {
            /// <summary>
            /// Holds the old and new projection systems, each with an optional zone, plus the list
            /// of objects to convert.
            /// </summary>
            public ProjeksiyonSistemi eskiSistem;
            public DilimBilgisi? eskiDilim;
            public ProjeksiyonSistemi yeniSistem;
            public DilimBilgisi? yeniDilim;
            public List<CizimNesnesi> islenecekler;

            internal bool Donustur(double x, double y, out double yeniX, out double yeniY)
            {
                // Returns the converter's success flag; the out values are whatever the converter
                // produced.
                return KoordinatDonusturucu.Donustur(eskiSistem, eskiDilim, x, y, yeniSistem, yeniDilim, out yeniX, out yeniY);
            }

            /// <summary>
            /// Also returns the local rotation and scale at the point, computed by the form's
            /// YerelDonusum.
            /// </summary>
            internal bool YerelDonustur(double x, double y, out double yeniX, out double yeniY, out double donus, out double olcek)
            {
                return YerelDonusum(eskiSistem, eskiDilim, yeniSistem, yeniDilim, x, y, out yeniX, out yeniY, out donus, out olcek);
            }

            internal void Topla(CizimNesnesi n)
            {
                // Adds the object before recursing into a block's items, so nested blocks are
                // collected depth-first with each parent ahead of its children.
                islenecekler.Add(n);
                if (n is BlokNesnesi blok)
                {
                    foreach (CizimNesnesi oge in blok.Ogeler) Topla(oge);
                }
            }
        }

        // ============================================================
        //  DWG'nin arka planda okunması
        // ============================================================

        private sealed class DwgOkuma
        {
            public string dosya;
            public DxfDocument sonuc;
            public ExceptionDispatchInfo hata;
            public OlcekliForm bekleme;

            /// <summary>
            /// Async void so it can act as an event handler. The read runs on the thread pool, and
            /// the waiting form is closed whether the read succeeds or fails.
            /// </summary>
            internal async void Basla(object s, EventArgs e)
            {
                try
                {
                    sonuc = await Task.Run(() => DwgOkuyucu.Oku(dosya));
                }
                catch (Exception ex)
                {
                    // The exception is kept rather than thrown here, so it can be rethrown later
                    // with its original stack trace; sonuc stays unset in that case.
                    hata = ExceptionDispatchInfo.Capture(ex);
                }
                bekleme.Close();
            }
        }

        // ============================================================
        //  Güzergah stillerinin uygulanması
        // ============================================================

        private sealed class GuzergahStilUygulama
        {
            public List<CizimStili> stiller;
            public List<GuzergahNesnesi> secili;
            public CizimEkrani ekran;

            /// <summary>
            /// The sequence is materialised once. A null style or an empty selection returns before
            /// any change is recorded, otherwise the change is saved on the panel and the form is
            /// told that the styles changed.
            /// </summary>
            internal void StilUygula(GuzergahStili stil, IEnumerable<GuzergahNesnesi> guzergahlar)
            {
                List<GuzergahNesnesi> liste = guzergahlar.ToList();
                if (stil == null || liste.Count == 0) return;
                foreach (GuzergahNesnesi g in liste) g.Stil = stil;
                ekran.cizimPaneli1.DegisiklikKaydet();
                ekran.StillerDegisti();
            }
        }
    }
}
