/*
 * A modal dialog that draws Turkey's provinces over vertical central-meridian zone bands and lets
 * the user pick a longitude by clicking. Province outlines are read once from an embedded resource
 * into a static cache that every instance shares. HaritaAlani fixes the map rectangle, and both
 * coordinate conversions and all painting go through it. A mouse press stores the clicked
 * longitude and latitude in fields, refreshes the info label and repaints. After OK, the caller
 * reads SecilenBoylam and AltiDerece.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace XmlToValnetix
{
    /// <summary>
    /// Türkiye üzerinde Dilim Orta Meridyenlerini gösterir. Haritada bir yere tıklayarak seçim
    /// yapılır; seçilen boylam ve dilim genişliği Tamam'a basılınca çağırana bildirilir.
    ///
    /// İl sınırları gömülü "Iller.txt" kaynağından okunur; kaynak şu biçimdedir:
    ///   <il adı>|boylam enlem,boylam enlem,...;boylam enlem,...
    /// Boşluk boylam ile enlemi, virgül noktaları, noktalı virgül ayrı halkaları ayırır.
    /// </summary>
    [DesignerCategory("Code")]
    public class DilimHaritasiForm : OlcekliForm
    {
        // Türkiye kabaca dikdörtgen içine alınır; haritanın en-boy oranı buna göre kurulur.
        private const double BatiBoylam = 25.0, DoguBoylam = 45.5, GuneyEnlem = 35.4, KuzeyEnlem = 42.6;

        /// <summary>
        /// NaN means nothing is selected yet; BilgiyiGuncelle, Harita_Paint and SecilenBoylam all
        /// test for it.
        /// </summary>
        private double _secilenBoylam = double.NaN;

        /// <summary>
        /// Used only to place the crosshair and to look up the province; it is not exposed to the
        /// caller.
        /// </summary>
        private double _secilenEnlem;

        private readonly HaritaPaneli _harita = new HaritaPaneli
        {
            Dock = DockStyle.Fill,
            BackColor = Color.FromArgb(214, 232, 245),
            Cursor = Cursors.Cross
        };

        /// <summary>
        /// Both radios sit in the same top panel, so WinForms treats them as one group and checking
        /// one unchecks the other.
        /// </summary>
        private readonly RadioButton _ucDereceRadio = new RadioButton
        {
            Text = "3° dilimler", AutoSize = true, Location = new Point(12, 9), Checked = true
        };

        private readonly RadioButton _altiDereceRadio = new RadioButton
        {
            Text = "6° dilimler (UTM)", AutoSize = true, Location = new Point(110, 9)
        };

        private readonly Label _bilgiLabel = new Label { AutoSize = true, Location = new Point(250, 11), Text = "Haritada bir yere tıklayın." };

        /// <summary>
        /// Stays disabled until a point exists, either from the constructor argument or from a
        /// click.
        /// </summary>
        private readonly Button _tamamButton = new Button
        {
            Text = "Tamam", Size = new Size(75, 26), Enabled = false, Anchor = AnchorStyles.Top | AnchorStyles.Right
        };

        /// <summary>
        /// An out-of-range start longitude is ignored. For example, 33 selects 33° at mid-latitude
        /// 39.0 and enables Tamam, while 50 leaves the selection as NaN.
        /// </summary>
        public DilimHaritasiForm(bool altiDerece, double? boylam)
        {
            Text = "Dilim Haritası - DOM Bul";
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(1180, 600);
            MinimumSize = new Size(640, 380);

            // The width is set explicitly so the right-anchored buttons keep their offsets: Tamam
            // sits at 1180-170 = 1010 and İptal at 1091.
            var ust = new Panel { Dock = DockStyle.Top, Height = 38, Width = ClientSize.Width };
            var iptal = new Button
            {
                Text = "İptal",
                Size = new Size(75, 26),
                DialogResult = DialogResult.Cancel,
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            _tamamButton.Location = new Point(ClientSize.Width - 170, 6);
            iptal.Location = new Point(ClientSize.Width - 89, 6);
            _tamamButton.DialogResult = DialogResult.OK;
            ust.Controls.AddRange(new Control[] { _ucDereceRadio, _altiDereceRadio, _bilgiLabel, _tamamButton, iptal });
            // ust is added last, so it is docked first and the filling map takes only the space
            // below it.
            Controls.Add(_harita);
            Controls.Add(ust);
            AcceptButton = _tamamButton;
            CancelButton = iptal;

            // This runs before any handlers are attached, so no repaint or label update fires
            // here. If altiDerece is false, the 3° radio keeps its default checked state.
            _altiDereceRadio.Checked = altiDerece;
            if (boylam.HasValue && boylam >= BatiBoylam && boylam <= DoguBoylam)
            {
                _secilenBoylam = boylam.Value;
                _secilenEnlem = (GuneyEnlem + KuzeyEnlem) / 2;
                _tamamButton.Enabled = true;
            }

            // Only one handler is needed because the grouped radios always change together, so the
            // event fires on every switch.
            _ucDereceRadio.CheckedChanged += (s, e) => { BilgiyiGuncelle(); _harita.Invalidate(); };
            _harita.Paint += Harita_Paint;
            _harita.MouseDown += (s, e) =>
            {
                // The out parameters write straight into the selection fields. The values are
                // clamped to the map bounds, so a click in the margin selects an edge.
                EkrandanCografiye(e.Location, out _secilenBoylam, out _secilenEnlem);
                _tamamButton.Enabled = true;
                BilgiyiGuncelle();
                _harita.Invalidate();
            };
            // The first press of a double-click has already set the selection through MouseDown,
            // so closing with OK here always returns a point.
            _harita.MouseDoubleClick += (s, e) => DialogResult = DialogResult.OK;
            BilgiyiGuncelle();
        }

        /// <summary>
        /// Filled on first access and never reloaded, even when loading produced an empty list.
        /// </summary>
        private static List<Il> _iller;

        /// <summary>
        /// Lines that do not split into exactly two parts on '|', or whose coordinate part is
        /// empty, are skipped. Rings with fewer than three points are dropped, and a province left
        /// with no rings is dropped. X holds longitude and Y holds latitude.
        /// </summary>
        private static List<Il> Iller
        {
            get
            {
                if (_iller != null)
                {
                    return _iller;
                }
                var liste = new List<Il>();
                try
                {
                    Assembly aslm = Assembly.GetExecutingAssembly();
                    // Takes the first resource whose name ends with Iller.txt, ignoring case. If
                    // none matches, the result is an empty list.
                    string kayit = aslm.GetManifestResourceNames()
                        .FirstOrDefault(k => k.EndsWith("Iller.txt", StringComparison.OrdinalIgnoreCase));
                    if (kayit != null)
                    {
                        using (var okuyucu = new StreamReader(aslm.GetManifestResourceStream(kayit), Encoding.UTF8))
                        {
                            string satir;
                            while ((satir = okuyucu.ReadLine()) != null)
                            {
                                string[] parcalar = satir.Split('|');
                                if (parcalar.Length != 2 || parcalar[1].Length == 0)
                                {
                                    continue;
                                }
                                var il = new Il { Ad = parcalar[0] };
                                foreach (string halkaMetni in parcalar[1].Split(';'))
                                {
                                    PointF[] halka = halkaMetni.Split(',')
                                        .Select(n =>
                                        {
                                            // The longitude and latitude are split on a single
                                            // space. A malformed point throws, and the catch below
                                            // then empties the whole list.
                                            string[] v = n.Split(' ');
                                            return new PointF(
                                                float.Parse(v[0], CultureInfo.InvariantCulture),
                                                float.Parse(v[1], CultureInfo.InvariantCulture));
                                        })
                                        .ToArray();
                                    if (halka.Length >= 3)
                                    {
                                        il.Halkalar.Add(halka);
                                    }
                                }
                                if (il.Halkalar.Count == 0)
                                {
                                    continue;
                                }
                                // Etiket yerleşimi: en geniş halkanın alan ağırlıklı ağırlık merkezi (shoelace)
                                double enGenis = -1;
                                foreach (PointF[] halka in il.Halkalar)
                                {
                                    // Shoelace sums: each k is twice a signed triangle area, so
                                    // alan is 2A and the centroid is sum/(3·alan). For the unit
                                    // square, alan = 2 and cx = cy = 3, giving (0.5, 0.5). The
                                    // sign cancels, so ring orientation does not matter.
                                    double alan = 0, cx = 0, cy = 0;
                                    for (int i = 0; i < halka.Length; i++)
                                    {
                                        PointF p1 = halka[i];
                                        PointF p2 = halka[(i + 1) % halka.Length];
                                        double k = (double)p1.X * p2.Y - (double)p2.X * p1.Y;
                                        alan += k;
                                        cx += (p1.X + p2.X) * k;
                                        cy += (p1.Y + p2.Y) * k;
                                    }
                                    // The ring with the largest absolute area wins. Near-zero
                                    // rings are never chosen, and if every ring is degenerate,
                                    // Merkez stays at (0,0).
                                    if (Math.Abs(alan) > enGenis && Math.Abs(alan) > 1e-9)
                                    {
                                        enGenis = Math.Abs(alan);
                                        il.Merkez = new PointF((float)(cx / (3 * alan)), (float)(cy / (3 * alan)));
                                    }
                                }
                                List<PointF> noktalar = il.Halkalar.SelectMany(h => h).ToList();
                                // In RectangleF terms, Top is the minimum latitude and Bottom the
                                // maximum, which is how IlBul compares against it.
                                il.Sinir = RectangleF.FromLTRB(
                                    noktalar.Min(p => p.X), noktalar.Min(p => p.Y),
                                    noktalar.Max(p => p.X), noktalar.Max(p => p.Y));
                                liste.Add(il);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // A partially built list is discarded, so the map shows either every province
                    // or none.
                    liste.Clear();
                }
                return _iller = liste;
            }
        }

        /// <summary>Verilen coğrafi noktayı içine alan il; bulunamazsa null.</summary>
        private static Il IlBul(double boylam, double enlem)
        {
            // A cheap bounding-box test comes first, then even-odd ray casting on each ring. The
            // first province with any ring containing the point is returned, with rings tested
            // independently.
            foreach (Il il in Iller)
            {
                if (boylam < il.Sinir.Left || boylam > il.Sinir.Right || enlem < il.Sinir.Top || enlem > il.Sinir.Bottom)
                {
                    continue;
                }
                foreach (PointF[] halka in il.Halkalar)
                {
                    bool icinde = false;
                    for (int i = 0, j = halka.Length - 1; i < halka.Length; j = i++)
                    {
                        // The first test ensures the edge straddles the point's latitude, which
                        // also keeps the divisor non-zero. The second checks whether the crossing
                        // lies east of the point.
                        if ((halka[i].Y > enlem) != (halka[j].Y > enlem) &&
                            boylam < (halka[j].X - halka[i].X) * (enlem - halka[i].Y) / (halka[j].Y - halka[i].Y) + halka[i].X)
                        {
                            icinde = !icinde;
                        }
                    }
                    if (icinde)
                    {
                        return il;
                    }
                }
            }
            return null;
        }

        /// <summary>Haritada seçilen noktadaki boylam; seçim yapılmadıysa NaN.</summary>
        public double SecilenBoylam => _secilenBoylam;

        /// <summary>Kullanıcı 6° dilimleri seçtiyse true.</summary>
        public bool AltiDerece => _altiDereceRadio.Checked;

        #region Harita

        /// <summary>
        /// The label shows the province when one is found, the longitude to two decimals and the
        /// DOM. In 6° mode it adds the UTM zone floor(lon/6)+31, e.g. 33.2 gives 36N. In 3° mode it
        /// adds dom/3 using integer division, e.g. 33 gives dilim 11.
        /// </summary>
        private void BilgiyiGuncelle()
        {
            if (double.IsNaN(_secilenBoylam))
            {
                _bilgiLabel.Text = "Haritada bir yere tıklayın.";
                return;
            }
            int dom = AltiDerece ? KoordinatSistemiForm.AltiDereceDom(_secilenBoylam) : KoordinatSistemiForm.UcDereceDom(_secilenBoylam);
            Il il = IlBul(_secilenBoylam, _secilenEnlem);
            _bilgiLabel.Text = (il != null ? il.Ad + "   " : "") +
                "Boylam " + _secilenBoylam.ToString("0.00", CultureInfo.InvariantCulture) + "°   →   DOM " + dom +
                (AltiDerece ? "  (UTM " + ((int)Math.Floor(_secilenBoylam / 6) + 31) + "N)" : "  (dilim " + dom / 3 + ")");
        }

        /// <summary>Türkiye haritasının çizilebildiği, en-boy oranı korunmuş dikdörtgen.</summary>
        private RectangleF HaritaAlani()
        {
            // The longitude span is shortened by cos 39°, about the middle latitude, giving
            // 20.5·0.777/7.2 ≈ 2.21 as the width-to-height ratio.
            double oran = (DoguBoylam - BatiBoylam) * Math.Cos(39.0 * Math.PI / 180.0) / (KuzeyEnlem - GuneyEnlem);
            // Leaves a 14 px margin on each side.
            float genislik = _harita.Width - 28;
            float yukseklik = _harita.Height - 28;
            // Whichever side is relatively too long is shrunk. A 1000×500 panel gives 972×472
            // (ratio 2.06 < 2.21), so the height becomes 972/2.21 ≈ 439.
            if (genislik / yukseklik > oran)
            {
                genislik = (float)(yukseklik * oran);
            }
            else
            {
                yukseklik = (float)(genislik / oran);
            }
            return new RectangleF((_harita.Width - genislik) / 2, (_harita.Height - yukseklik) / 2, genislik, yukseklik);
        }

        /// <summary>
        /// A linear mapping with north at the top. Longitude 25 maps to alan.Left, and latitude
        /// 42.6 maps to alan.Top.
        /// </summary>
        private PointF CografidenEkrana(RectangleF alan, double boylam, double enlem)
        {
            return new PointF(
                (float)(alan.Left + (boylam - BatiBoylam) / (DoguBoylam - BatiBoylam) * alan.Width),
                (float)(alan.Top + (KuzeyEnlem - enlem) / (KuzeyEnlem - GuneyEnlem) * alan.Height));
        }

        /// <summary>
        /// The exact inverse of CografidenEkrana, recomputing the rectangle so it matches the
        /// current panel size.
        /// </summary>
        private void EkrandanCografiye(Point nokta, out double boylam, out double enlem)
        {
            RectangleF alan = HaritaAlani();
            boylam = BatiBoylam + (nokta.X - alan.Left) / alan.Width * (DoguBoylam - BatiBoylam);
            enlem = KuzeyEnlem - (nokta.Y - alan.Top) / alan.Height * (KuzeyEnlem - GuneyEnlem);
            boylam = Math.Max(BatiBoylam, Math.Min(DoguBoylam, boylam));
            enlem = Math.Max(GuneyEnlem, Math.Min(KuzeyEnlem, enlem));
        }

        #endregion

        #region Çizim

        /// <summary>
        /// Painting is layered in this order: province fills, zone bands with meridians and labels,
        /// province outlines and names, longitude ticks, the frame and the selection marker.
        /// </summary>
        private void Harita_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            RectangleF alan = HaritaAlani();
            // Nothing is drawn when the panel is too small to give a usable map.
            if (alan.Width < 10 || alan.Height < 10)
            {
                return;
            }

            // İl sınırları ekrana çevrilir (harita katmanı)
            var ekranHalkalari = new List<PointF[]>();
            foreach (Il il in Iller)
            {
                foreach (PointF[] halka in il.Halkalar)
                {
                    // Screen rings are computed once per paint and reused for both the fill and
                    // the outline.
                    ekranHalkalari.Add(halka.Select(p => CografidenEkrana(alan, p.X, p.Y)).ToArray());
                }
            }
            using (var dolgu = new SolidBrush(Color.FromArgb(246, 243, 232)))
            {
                foreach (PointF[] hlk in ekranHalkalari)
                {
                    g.FillPolygon(dolgu, hlk);
                }
            }

            // 3° zones span ±1.5° around their meridian, and 6° zones span ±3°.
            double yaris = AltiDerece ? 3.0 : 1.5;   // dilimin ±'si
            double adim = AltiDerece ? 6 : 3;
            // Exact == comparison against dom works because both are whole numbers, which double
            // holds exactly.
            double secili = double.IsNaN(_secilenBoylam) ? double.NaN
                : (AltiDerece ? KoordinatSistemiForm.AltiDereceDom(_secilenBoylam) : KoordinatSistemiForm.UcDereceDom(_secilenBoylam));

            // Clipping is needed because the outer bands extend past the map edges, e.g. the 6°
            // band at 27 starts at 24°.
            g.SetClip(alan);
            using (var etiket = new Font(Font.FontFamily, 9f, FontStyle.Bold))
            using (var dilimPen = new Pen(Color.FromArgb(200, 60, 60), 1.2f) { DashStyle = DashStyle.Dash })
            using (var sinirPen = new Pen(Color.FromArgb(70, 90, 120), 1.4f))
            {
                int sayac = 0;
                // Bands are drawn while their west edge is below 45.5°. That gives 3° meridians
                // 27, 30, …, 45 (7 bands) and 6° meridians 27, 33, 39, 45 (4 bands). sayac
                // alternates the two colours.
                for (double dom = 27; dom - yaris < DoguBoylam; dom += adim, sayac++)
                {
                    // Only the X coordinates are used; the latitudes passed here do not affect the
                    // band.
                    PointF sol = CografidenEkrana(alan, dom - yaris, KuzeyEnlem);
                    PointF sag = CografidenEkrana(alan, dom + yaris, GuneyEnlem);
                    var bant = RectangleF.FromLTRB(sol.X, alan.Top, sag.X, alan.Bottom);
                    using (var arkaPlan = new SolidBrush(dom == secili ? Color.FromArgb(90, 255, 200, 40)
                        : (sayac % 2 == 0 ? Color.FromArgb(38, 60, 120, 200) : Color.FromArgb(38, 60, 180, 90))))
                    {
                        g.FillRectangle(arkaPlan, bant);
                    }
                    g.DrawLine(sinirPen, bant.Left, alan.Top, bant.Left, alan.Bottom);
                    g.DrawLine(sinirPen, bant.Right, alan.Top, bant.Right, alan.Bottom);
                    float orta = CografidenEkrana(alan, dom, KuzeyEnlem).X;
                    g.DrawLine(dilimPen, orta, alan.Top, orta, alan.Bottom);
                    // In 6° mode the meridians 27, 33, 39 and 45 are labelled 35N to 38N. In 3°
                    // mode the labels run from dilim 9 to dilim 15.
                    string yazi = "DOM " + dom.ToString("0") + (AltiDerece ? "\nUTM " + ((int)Math.Floor(dom / 6) + 31) + "N" : "\ndilim " + (dom / 3).ToString("0"));
                    SizeF olcu = g.MeasureString(yazi, etiket);
                    using (var sf = new StringFormat { Alignment = StringAlignment.Center })
                    {
                        g.DrawString(yazi, etiket, Brushes.Firebrick,
                            new RectangleF(orta - olcu.Width / 2 - 2, alan.Top + 4, olcu.Width + 4, olcu.Height), sf);
                    }
                }
            }
            // Outlines and names are drawn unclipped, on top of the bands.
            g.ResetClip();

            // İl sınırları üstten çizilir
            using (var sinir = new Pen(Color.FromArgb(95, 95, 95), 1.0f) { LineJoin = LineJoin.Round })
            {
                foreach (PointF[] hlk in ekranHalkalari)
                {
                    g.DrawPolygon(sinir, hlk);
                }
            }
            // The font scales as width/150, clamped to 5.5–10 pt; a 972 px map gives about 6.5 pt.
            using (var ilEtiketi = new Font(Font.FontFamily, Math.Max(5.5f, Math.Min(10f, alan.Width / 150f))))
            using (var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                foreach (Il il in Iller)
                {
                    // The name is centred on the area-weighted centroid of the province's largest
                    // ring.
                    g.DrawString(il.Ad, ilEtiketi, Brushes.Black, CografidenEkrana(alan, il.Merkez.X, il.Merkez.Y), sf);
                }
            }

            // Boylam çentikleri ve yazıları
            using (var ızgarayazisi = new Font(Font.FontFamily, 7.5f))
            {
                // The loop value is passed as a longitude: ticks run from 26° to 45°, and every
                // third one (27, 30, …) is longer and labelled.
                for (int enlem = 26; enlem <= 45; enlem++)
                {
                    float x = CografidenEkrana(alan, enlem, GuneyEnlem).X;
                    g.DrawLine(Pens.DimGray, x, alan.Bottom - (enlem % 3 == 0 ? 8 : 4), x, alan.Bottom);
                    if (enlem % 3 == 0)
                    {
                        g.DrawString(enlem + "°", ızgarayazisi, Brushes.DimGray, x - 9, alan.Bottom - 21);
                    }
                }
            }
            g.DrawRectangle(Pens.Gray, alan.X, alan.Y, alan.Width, alan.Height);

            // Seçilen nokta
            if (!double.IsNaN(_secilenBoylam))
            {
                // Draws a 16 px cross with a 10 px circle at the stored longitude and latitude.
                PointF hedef = CografidenEkrana(alan, _secilenBoylam, _secilenEnlem);
                using (var kırmızı = new Pen(Color.Red, 2f))
                {
                    g.DrawLine(kırmızı, hedef.X - 8, hedef.Y, hedef.X + 8, hedef.Y);
                    g.DrawLine(kırmızı, hedef.X, hedef.Y - 8, hedef.X, hedef.Y + 8);
                    g.DrawEllipse(kırmızı, hedef.X - 5, hedef.Y - 5, 10, 10);
                }
            }
        }

        #endregion

        /// <summary>
        /// One province: its name, its rings in longitude/latitude, its label point and its
        /// bounding box.
        /// </summary>
        private class Il
        {
            public string Ad;

            public readonly List<PointF[]> Halkalar = new List<PointF[]>();

            public PointF Merkez;

            public RectangleF Sinir;
        }

        /// <summary>
        /// Double buffering prevents flicker when repainting on each click, and ResizeRedraw
        /// repaints the whole map so it refits after a resize.
        /// </summary>
        private class HaritaPaneli : Panel
        {
            public HaritaPaneli()
            {
                DoubleBuffered = true;
                ResizeRedraw = true;
            }
        }
    }
}
