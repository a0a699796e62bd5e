/*
 * Small helpers of the drawing screen: hover hints, repainting the active-window frame, collecting
 * block items, wrapping tooltip text and building contour rows in the surface style panel. Each
 * contour row registers a filler in `_egriSatirlari` that copies style values into its controls.
 * The row's `Uygula` writes control values back to the selected surface's style, but writes
 * nothing while `_egriPaneliDolduruluyor` is set or no style is selected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    // Çizim ekranı: durum çubuğu, pencere düzeni, eğri paneli ve koordinat dönüşümünün küçük yardımcıları.
    public partial class CizimEkrani : Form
    {
        /// <summary>Fare öğenin üzerindeyken kılavuz metnini komut satırında gösterir.</summary>
        private void KilavuzEkle(ToolStripItem oge, string metin)
        {
            oge.MouseEnter += (s, e) => KomutIpucu(metin);
            oge.MouseLeave += (s, e) => KomutIpucu("");
        }

        /// <summary>Çoklu pencere düzeninde ana panel yeniden çizilince çevresindeki aktif pencere vurgusu da yenilenir.</summary>
        private void PencereVurgusuCiz(CizimPaneli panel)
        {
            // Repainting is needed only with two or more windows, and only for a panel that sits
            // directly in the window table.
            if (_pencereSayisi < 2 || _pencereTablosu == null || panel.Parent != _pencereTablosu) return;
            Rectangle cerceve = panel.Bounds;
            // The rectangle is widened by the panel margins so the frame drawn in the margin is
            // repainted. `false` leaves child controls out of the invalidation.
            cerceve.Inflate(panel.Margin.Horizontal, panel.Margin.Vertical);
            _pencereTablosu.Invalidate(cerceve, false);
        }

        /// <summary>Koordinatı dönüştürülecek objeleri toplar; bloklar öğeleriyle birlikte alınır.</summary>
        private static void TopluTara(CizimNesnesi nesne, List<CizimNesnesi> islenecekler)
        {
            // Each object is added before its items and nested blocks are walked recursively,
            // giving depth-first order.
            islenecekler.Add(nesne);
            if (nesne is BlokNesnesi blok)
            {
                foreach (CizimNesnesi oge in blok.Ogeler) TopluTara(oge, islenecekler);
            }
        }

        /// <summary>Komut açıklamasını menü ipucu için en çok 60 karakterlik satırlara böler.</summary>
        private static string KomutAciklamasi(string metin)
        {
            StringBuilder sonuc = new StringBuilder();
            int satir = 0;
            foreach (string kelime in metin.Split(' '))
            {
                // A word that would push the line past 60 characters starts a new line. Example: a
                // line of 55 plus a space and a 5-letter word gives 61, so it wraps. The first
                // word of a line is never wrapped, so a word longer than 60 stays whole.
                if (satir > 0 && satir + 1 + kelime.Length > 60)
                {
                    sonuc.Append('\n');
                    satir = 0;
                }
                else if (satir > 0)
                {
                    sonuc.Append(' ');
                    satir++;
                }
                sonuc.Append(kelime);
                satir += kelime.Length;
            }
            return sonuc.ToString();
        }

        /// <summary>
        /// Yüzey stili panelinde bir eğri satırı (göster, aralık, renk) kurar. Değerler seçili yüzeyin
        /// stilinden doldurulur; değişiklik stile hemen uygulanır.
        /// </summary>
        private void EgriSatiriEkle(string ad, int ust, Func<YuzeyStili, bool> goster, Func<YuzeyStili, double> aralik,
            Func<YuzeyStili, Color> renk, Action<YuzeyStili, bool, double, Color> uygula)
        {
            CheckBox gosterKutusu = new CheckBox { Text = ad, Location = new Point(8, ust + 2), Size = new Size(92, 20) };
            TextBox aralikKutusu = new TextBox { Location = new Point(104, ust), Size = new Size(56, 20), TextAlign = HorizontalAlignment.Right };
            Label birim = new Label { Text = "m", Location = new Point(163, ust + 3), AutoSize = true };
            Button renkDugmesi = new Button { FlatStyle = FlatStyle.Flat, Location = new Point(186, ust - 1), Size = new Size(62, 22) };
            // Holds the last valid interval; bad input is replaced by it.
            double gecerliAralik = 1;

            void Uygula()
            {
                if (_egriPaneliDolduruluyor || _seciliYuzey?.Stil == null) return;
                // A comma is accepted as the decimal point, so "2,5" becomes 2.5. Non-numeric,
                // zero or negative input keeps the previous value. The box then shows at most
                // three decimals, e.g. 1.23456 is shown as "1.235".
                if (double.TryParse(aralikKutusu.Text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double yeni) && yeni > 0)
                    gecerliAralik = yeni;
                aralikKutusu.Text = gecerliAralik.ToString("0.###", CultureInfo.InvariantCulture);
                uygula(_seciliYuzey.Stil, gosterKutusu.Checked, gecerliAralik, renkDugmesi.BackColor);
                _seciliYuzey.Stil.Degisti();
                cizimPaneli1.Invalidate();
            }

            // Setting `Checked` here raises `CheckedChanged` and therefore `Uygula`, which writes
            // nothing back while the filling flag is set.
            _egriSatirlari.Add(stil =>
            {
                gosterKutusu.Checked = goster(stil);
                gecerliAralik = aralik(stil);
                aralikKutusu.Text = gecerliAralik.ToString("0.###", CultureInfo.InvariantCulture);
                renkDugmesi.BackColor = renk(stil);
            });
            gosterKutusu.CheckedChanged += delegate { Uygula(); };
            aralikKutusu.Leave += delegate { Uygula(); };
            aralikKutusu.KeyDown += (s, e) =>
            {
                // Enter applies the value, and the key is suppressed so it is not processed
                // further.
                if (e.KeyCode != Keys.Return) return;
                Uygula();
                e.Handled = true;
                e.SuppressKeyPress = true;
            };
            renkDugmesi.Click += delegate
            {
                using (ColorDialog cd = new ColorDialog { Color = renkDugmesi.BackColor, FullOpen = true })
                {
                    // Cancelling the colour dialog leaves the button and the style unchanged.
                    if (cd.ShowDialog(this) != DialogResult.OK) return;
                    renkDugmesi.BackColor = cd.Color;
                    Uygula();
                }
            };
            _egriPaneli.Controls.AddRange(new Control[] { gosterKutusu, aralikKutusu, birim, renkDugmesi });
        }
    }
}
