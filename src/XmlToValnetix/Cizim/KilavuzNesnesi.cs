/*
 * Models a leader annotation as an ordered list of corner points plus text, and derives every
 * visible part from GeometriOlustur: line segments, an optional arrow given as a tip point and a
 * unit direction, and text objects. Ciz draws those parts, IsabetEttiMi hit-tests against them,
 * and Parcala turns them into separate line, polyline and text objects, so all three stay in step
 * by going through that one method. Sizes come from the assigned dimension style, or the default
 * style when none is set. Nothing is generated until at least two corners exist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using XmlToValnetix;

namespace XmlToValnetix.Cizim
{
    /// <summary>Kılavuz çizgisi — işaretlenen köşelerden geçen bir çizgi, ilk
    /// köşede bir ok, son köşede isteğe bağlı yatay bir iniş çizgisi ve onun
    /// ucunda bir açıklama yazısı (AutoCAD "QLEADER" tarzı). Tek nesne olarak
    /// yaratılır ve dışarı verilirken çizgi/ok/yazı parçalarına dökülür.</summary>
    public class KilavuzNesnesi : CizimNesnesi, IOlcuStilli
    {
        // ── IOlcuStilli üyeleri (BoyutNesnesi ile aynı kalıp) ──
        [DisplayName("Tip")] [ReadOnly(true)] public override string Tip => "Kılavuz Çizgi";

        [DisplayName("Köşe Sayısı")] [ReadOnly(true)] public int KoseSayisi => Koseler.Count;

        [Browsable(false)] public OlcuStili Stil { get; set; }

        [DisplayName("Ölçü Stili")]
        [TypeConverter(typeof(OlcuStiliAdiConverter))]
        public string StilAdi
        {
            get => Stil?.Ad ?? "";
            // Looks the name up in the current style's Liste, so if no style is assigned yet or no
            // name matches, Stil stays unchanged; this setter cannot pick a first style.
            set { var s = Stil?.Liste?.Find(x => x.Ad == value); if (s != null) Stil = s; }
        }

        /// <summary>
        /// Fallback that lets the geometry and drawing code read sizes without checking for a null
        /// Stil.
        /// </summary>
        private OlcuStili GecerliStil => Stil ?? OlcuStili.Varsayilan;

        public KilavuzNesnesi Kopyala()
        {
            var k = new KilavuzNesnesi { Metin = Metin, Inis = Inis, Stil = Stil };
            // Each corner is rebuilt as a new two-element array, so moving the copy's points
            // leaves the original untouched; only indices 0 and 1 are carried over.
            k.Koseler.AddRange(Koseler.Select(q => new[] { q[0], q[1] }));
            return k;
        }

        [DisplayName("Yazı")]
        [Description("Açıklama yazısı; birden çok satır olabilir.")]
        [Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public string Metin { get; set; } = "";

        [DisplayName("İniş Çizgisi")]
        [Description("Son köşeden yazıya doğru yatay çizgi (AutoCAD landing).")]
        public bool Inis { get; set; } = true;

        /// <summary>İniş çizgisinin boyu: ok boyunun iki katı ile yazı yüksekliğinin
        /// büyüğü — ölçü stilinin mevcut boyutlarına bağlı (sabit değil); stil
        /// değişince otomatik uyarlanır.</summary>
        [Browsable(false)]
        public double InisBoyu => Math.Max(GecerliStil.Boy(GecerliStil.OkBoyu) * 2, GecerliStil.Boy(GecerliStil.YaziYuksekligi));

        /// <summary>İniş çizgisinin hangi yana gittiği — son köşe, sondan bir
        /// öncekinin sağındaysa (veya köşe sayısı yetersizse) sağa, soldaysa sola.</summary>
        [Browsable(false)]
        public int InisYonu => Koseler.Count < 2 || Koseler[Koseler.Count - 1][0] >= Koseler[Koseler.Count - 2][0] ? 1 : -1;

        /// <summary>
        /// Each entry is read as [x, y] in world units; the first entry is the arrow tip and the
        /// last one anchors the landing line and text.
        /// </summary>
        [Browsable(false)] public List<double[]> Koseler { get; } = new List<double[]>();

        /// <summary>Çiziminin geometrisini (çizgi/ok/yazı parçaları) tek yerden üretir —
        /// hem ekranda çizim, hem de parçalama için aynı hesabı kullanmak için.</summary>
        public Geometri GeometriOlustur()
        {
            var g = new Geometri();
            // With fewer than two corners the geometry is empty, so Ciz draws only selection grips
            // and IsabetEttiMi always fails.
            if (Koseler.Count < 2) return g;

            var bb = GecerliStil;

            // One segment per consecutive pair of corners, so n corners give n-1 segments, for
            // example 3 corners give 2.
            for (var i = 0; i + 1 < Koseler.Count; i++)
                g.Cizgiler.Add(new[] { Koseler[i][0], Koseler[i][1], Koseler[i + 1][0], Koseler[i + 1][1] });

            // Ok — ilk köşede, ikinci köşeden ilk köşeye doğru birim yön.
            var fark0x = Koseler[0][0] - Koseler[1][0];
            var fark0y = Koseler[0][1] - Koseler[1][1];
            var uzunluk0 = Math.Sqrt(fark0x * fark0x + fark0y * fark0y);
            // Normalises the direction from the second corner to the first; for (0,0),(3,4) the
            // difference (-3,-4) has length 5, giving (-0.6,-0.8). If the first two corners
            // coincide, Ok stays null and no arrow is produced.
            if (uzunluk0 > 1e-12) g.Ok = new[] { Koseler[0][0], Koseler[0][1], fark0x / uzunluk0, fark0y / uzunluk0 };

            // İniş çizgisi ve yazı (son köşe).
            var son = Koseler[Koseler.Count - 1];
            var onceki = Koseler[Koseler.Count - 2];
            // Same rule as InisYonu: the text goes right when the last corner's x is at least the
            // previous corner's x, otherwise left.
            var yon = (son[0] >= onceki[0]) ? 1 : -1;
            var yaziY = bb.Boy(bb.YaziYuksekligi);
            var aralik = bb.Boy(bb.YaziBoslugu);
            var x = son[0];
            var y = son[1];

            if (Inis)
            {
                var inisB = InisBoyu;
                // The landing is horizontal, and x moves to its far end so the text starts after
                // it; with yon -1, InisBoyu 5 and a last corner at x 10, the line ends at 5 and
                // the text sits at 5 - aralik.
                g.Cizgiler.Add(new[] { x, y, x + yon * inisB, y });
                x += yon * inisB;
            }

            // Yazı — birden çok satırsa (arada yazı yüksekliğinin 1.5 katı
            // boşluk) dikeyde son köşeye göre ortalanır.
            var satirlar = (Metin ?? "").Replace("\r\n", "\n").Split('\n');
            // A null or empty Metin yields lines and possibly an arrow, but no text objects.
            if (satirlar.Length == 1 && satirlar[0].Length == 0) return g;  // tamamen boş
            var satirAralik = yaziY * 1.5;
            // Puts the middle of the block at the last corner's y; with 3 lines and yaziY 2 the
            // spacing is 3, so the lines land at y+3, y and y-3, the first line at the highest y.
            var yOrta = y + (satirlar.Length - 1) * satirAralik / 2;
            for (var i = 0; i < satirlar.Length; i++)
            {
                // Blank lines are skipped but keep their slot, so they leave a gap between the
                // lines around them.
                if (satirlar[i].Length == 0) continue;
                // Each line is anchored on the side away from the leader: left-aligned when the
                // landing goes right, right-aligned when it goes left.
                g.Yazilar.Add(new YaziNesnesi
                {
                    Metin = satirlar[i],
                    KonumX = x + yon * aralik, KonumY = yOrta - i * satirAralik,
                    Yukseklik = yaziY,
                    HizaYatay = yon > 0 ? YatayHizalama.Sol : YatayHizalama.Sag,
                    HizaDikey = DikeyHizalama.Orta,
                });
            }
            return g;
        }

        public override void Ciz(Graphics grafik, Cizim.CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            var g = GeometriOlustur();
            var bb = GecerliStil;
            // A selected leader is drawn in blue with a fixed 2-pixel pen, overriding its own
            // colour and thickness.
            var renk = Secili ? System.Drawing.Color.DodgerBlue : CizimRengi(System.Drawing.Color.Black);
            using (var kalem = new Pen(renk, Secili ? 2f : KalemKalinligi(1)))
            using (var firca = new SolidBrush(renk))
            {
                foreach (var c in g.Cizgiler)
                {
                    gorunum.DunyadanEkranaHassas(c[0], c[1], panelGenislik, panelYukseklik, out var sx, out var sy);
                    gorunum.DunyadanEkranaHassas(c[2], c[3], panelGenislik, panelYukseklik, out var ex, out var ey);
                    // Each segment is projected to screen coordinates and drawn through the
                    // clipping helper.
                    Cizim.EkranKirpma.CizgiCiz(grafik, kalem, sx, sy, ex, ey, panelGenislik, panelYukseklik);
                }

                if (g.Ok != null)
                {
                    gorunum.DunyadanEkranaHassas(g.Ok[0], g.Ok[1], panelGenislik, panelYukseklik, out var okEx, out var okEy);
                    var og = bb.Boy(bb.OkBoyu) * gorunum.Olcek;
                    // The arrow length, scaled to the screen by Olcek, is added to the absolute
                    // tip coordinates so the bounds check covers the arrowhead's extent and not
                    // just its tip.
                    if (!Cizim.EkranKirpma.SinirDisinda((Math.Abs(okEx) + og), (Math.Abs(okEy) + og)))
                        OkCiz(grafik, gorunum, g.Ok, bb, kalem, firca, (x, y) => gorunum.DunyadanEkrana(x, y, panelGenislik, panelYukseklik));
                }
            }

            foreach (var t in g.Yazilar)
            {
                // The text objects are rebuilt on every call, so setting their colour here has no
                // lasting effect on the leader.
                t.OzelRenk = renk;
                t.Ciz(grafik, gorunum, panelGenislik, panelYukseklik);
            }

            if (Secili)
            {
                using (var sb = new SolidBrush(System.Drawing.Color.DodgerBlue))
                {
                    foreach (var k in Koseler)
                    {
                        var ep = gorunum.DunyadanEkrana(k[0], k[1], panelGenislik, panelYukseklik);
                        if (!Cizim.EkranKirpma.SinirDisinda(ep.X, ep.Y))
                            grafik.FillRectangle(sb, (float)(ep.X - 3), (float)(ep.Y - 3), 6, 6);
                    }
                }
            }
        }

        /// <summary>
        /// o holds the tip and the unit direction. The arrowhead shape is computed in world units
        /// and each point is projected through E.
        /// </summary>
        private static void OkCiz(Graphics grafik, Cizim.CizimGorunum gorunum, double[] o, OlcuStili stil, Pen kalem, Brush firca, Func<double, double, PointF> E)
        {
            var ol = stil.Boy(stil.OkBoyu);
            var px = o[0]; var py = o[1];
            var ux = o[2]; var uy = o[3];  // ok yönü (kuyruk→uç)
            // The direction rotated 90 degrees counter-clockwise, used to spread the arrowhead
            // sideways.
            var vx = -uy; var vy = ux;     // ok yönüne dik birim
            switch (stil.OkTipi)
            {
                case OlcuOkTipi.Nokta:
                {
                    var s = E(px, py);
                    // The dot's radius is one fifth of the arrow length on screen, but at least
                    // 1.5 pixels.
                    var r = (float)Math.Max(1.5, ol / 5 * gorunum.Olcek);
                    grafik.FillEllipse(firca, s.X - r, s.Y - r, 2 * r, 2 * r);
                    break;
                }
                case OlcuOkTipi.EgikCizgi:
                {
                    // Adding the direction and its perpendicular, then dividing by the square root
                    // of 2, gives a unit vector at 45 degrees; the tick is centred on the tip and
                    // has the full arrow length.
                    var a = (ux + vx) / Math.Sqrt(2); var b = (uy + vy) / Math.Sqrt(2);  // yönden 45° sapmış, birim
                    var p1 = E(px - a * ol / 2, py - b * ol / 2);
                    var p2 = E(px + a * ol / 2, py + b * ol / 2);
                    grafik.DrawLine(kalem, p1, p2);
                    break;
                }
                case OlcuOkTipi.Yok:
                    break;
                default:
                {
                    var aci = 6.0;  // dar açılı üçgen
                    var h = ol / aci;
                    var tepe = E(px, py);
                    var sol = E(px - ux * ol + vx * h, py - uy * ol + vy * h);
                    // The base of the triangle is centred one arrow length behind the tip, with a
                    // half-width of ol/6; for ol 6 the base is 6 back and 2 wide.
                    var sag = E(px - ux * ol - vx * h, py - uy * ol - vy * h);
                    // Only KapaliDolu is filled; every other type that reaches this branch is
                    // drawn as two open sides.
                    if (stil.OkTipi == OlcuOkTipi.KapaliDolu)
                    {
                        grafik.FillPolygon(firca, new[] { tepe, sol, sag });
                    }
                    else
                    {
                        grafik.DrawLine(kalem, tepe, sol);
                        grafik.DrawLine(kalem, tepe, sag);
                    }
                    break;
                }
            }
        }

        public override bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya)
        {
            // Tests against the same generated segments, including the landing line, and against
            // the text objects; the arrowhead itself is not tested.
            var g = GeometriOlustur();
            var px = dunyaNoktasi.X; var py = dunyaNoktasi.Y;
            foreach (var c in g.Cizgiler)
            {
                var dx = c[2] - c[0]; var dy = c[3] - c[1];
                var ll = dx * dx + dy * dy;
                // Projects the point onto the segment and clamps t to [0,1], so the nearest point
                // is an endpoint when the projection falls outside; zero-length segments use the
                // start point. For (0,0)-(10,0) and the point (12,1), t becomes 1, so the distance
                // squared is 5.
                var t = ll < 1e-18 ? 0 : Math.Max(0, Math.Min(1, ((px - c[0]) * dx + (py - c[1]) * dy) / ll));
                var bx = c[0] + t * dx; var by = c[1] + t * dy;
                // Compares squared distances, which avoids a square root.
                if ((px - bx) * (px - bx) + (py - by) * (py - by) <= toleransDunya * toleransDunya) return true;
            }
            return g.Yazilar.Any(t => t.IsabetEttiMi(dunyaNoktasi, toleransDunya));
        }

        public override IEnumerable<PointF> UcNoktalariAl()
            => Koseler.Select(k => new PointF((float)k[0], (float)k[1]));

        public override IEnumerable<double[]> UcNoktalariTam()
            => Koseler.Select(k => new[] { k[0], k[1] });

        /// <summary>Ekrana çizilen parçalarla aynı geometriyi ayrı çizgi, çoklu doğru
        /// ve yazı nesneleri olarak döndürür.</summary>
        public List<CizimNesnesi> Parcala()
        {
            var g = GeometriOlustur();
            var bb = GecerliStil;
            var sonuc = new List<CizimNesnesi>();

            foreach (var c in g.Cizgiler)
                sonuc.Add(new CizgiNesnesi { BaslangicX = c[0], BaslangicY = c[1], BitisX = c[2], BitisY = c[3] });

            // Only KapaliDolu and Acik arrows become a polyline; any other arrow type adds no
            // arrow part.
            if (g.Ok != null && (bb.OkTipi == OlcuOkTipi.KapaliDolu || bb.OkTipi == OlcuOkTipi.Acik))
            {
                var ol = bb.Boy(bb.OkBoyu);
                var px = g.Ok[0]; var py = g.Ok[1];
                var ux = g.Ok[2]; var uy = g.Ok[3];
                var vx = -uy; var vy = ux;
                var h = ol / 6;
                // The vertices go side, tip, side, matching the triangle in OkCiz, and the
                // polyline is closed only for the filled type.
                sonuc.Add(new CokluDogruNesnesi
                {
                    Kapali = bb.OkTipi == OlcuOkTipi.KapaliDolu,
                    Koseler =
                    {
                        new CokluDogruKosesi { X = px - ux * ol + vx * h, Y = py - uy * ol + vy * h },
                        new CokluDogruKosesi { X = px, Y = py },
                        new CokluDogruKosesi { X = px - ux * ol - vx * h, Y = py - uy * ol - vy * h },
                    },
                });
            }
            sonuc.AddRange(g.Yazilar);

            // Every part inherits the leader's layer, colour override and line thickness.
            foreach (var n in sonuc) { n.Tabaka = Tabaka; n.OzelRenk = OzelRenk; n.CizgiKalinligi = CizgiKalinligi; }
            return sonuc;
        }

        /// <summary>Bir kılavuz çiziminin çizgi, ok ve yazı parçaları.</summary>
        public sealed class Geometri
        {
            /// <summary>
            /// Each entry is [x1, y1, x2, y2] in world units.
            /// </summary>
            public readonly List<double[]> Cizgiler = new List<double[]>();
            /// <summary>
            /// [tipX, tipY, dirX, dirY] with a unit direction, or null when there is no arrow.
            /// </summary>
            public double[] Ok;
            public readonly List<YaziNesnesi> Yazilar = new List<YaziNesnesi>();
        }
    }
}
