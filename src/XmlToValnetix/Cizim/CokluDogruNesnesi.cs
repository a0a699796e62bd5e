/*
 * Models a polyline whose vertices can carry a bulge, which turns the segment leaving that vertex
 * into a circular arc, and provides its geometry, drawing and picking. YayBilgisi converts a
 * vertex pair and its bulge into centre, radius, start angle and sweep. Length, area, sample
 * points, screen points and midpoints are all built on that, segment by segment through
 * ParcaSayisi and ParcaUclari. Ciz first projects the vertices with EkranNoktalari, then draws the
 * lines, labels and selection grips. Picking works on the sampled world points from Noktalar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
namespace XmlToValnetix.Cizim
{
    /// <summary>Bulge destekli, kapali/acik coklu dogru. Koseler tek list, ic ice tip yok.</summary>
    public class CokluDogruNesnesi : CizimNesnesi
    {
        /// <summary>
        /// Each vertex's Bulge describes the segment from that vertex to the next one. On an open
        /// polyline the last vertex's bulge never forms a segment.
        /// </summary>
        [Browsable(false)] public List<CokluDogruKosesi> Koseler { get; } = new List<CokluDogruKosesi>();
        [DisplayName("Kapalı")] public bool Kapali { get; set; }
        [DisplayName("Alan Adı")] public string AlanAdi { get; set; } = "";

        [DisplayName("Tip")]
        [System.ComponentModel.ReadOnly(true)]
        public override string Tip => "Çoklu Doğru";
        [DisplayName("Köşe Sayısı")] public int KoseSayisi => Koseler.Count;
        [DisplayName("Uzunluk")]
        [TypeConverter(typeof(OndalikDegerConverter))]
        public double Uzunluk
        {
            get
            {
                // Each segment adds either its chord length or its arc length r·|sweep|. For
                // example, the chord (0,0)-(2,0) with bulge 1 gives sweep π and r 1, so the
                // segment adds π instead of 2.
                double T = 0;
                for (int i = 0; i < ParcaSayisi; i++)
                {
                    ParcaUclari(i, out var a, out var b);
                    double d = Math.Sqrt((b.X - a.X)*(b.X - a.X) + (b.Y - a.Y)*(b.Y - a.Y));
                    // A near-zero bulge or a zero-length chord is treated as straight, which also
                    // keeps YayBilgisi from dividing by zero.
                    if (Math.Abs(a.Bulge) < 1e-9 || d < 1e-12) T += d;
                    else { YayBilgisi(a, b, out _, out _, out var r, out _, out var s); T += r*Math.Abs(s); }
                }
                return T;
            }
        }

        [DisplayName("Alan")]
        [TypeConverter(typeof(OndalikDegerConverter))]
        public double Alan
        {
            get
            {
                // Open polylines report no area, even when their vertices enclose a region.
                if (!Kapali || Koseler.Count < 2) return 0;
                double A = 0; int n = Koseler.Count;
                for (int i = 0; i < n; i++)  // poligon alani (shoelace)
                {
                    var a = Koseler[i]; var b = Koseler[(i + 1) % n];
                    // Shoelace term: half the cross product of consecutive vertices, including the
                    // closing pair from the last vertex back to the first.
                    A += (a.X * b.Y - b.X * a.Y) / 2;
                }
                for (int i = 0; i < ParcaSayisi; i++)  // bulge segment duzeltmesi
                {
                    ParcaUclari(i, out var a, out var b);
                    if (Math.Abs(a.Bulge) < 1e-9) continue;
                    YayBilgisi(a, b, out _, out _, out var r, out var _, out var s);
                    double ac = Math.Abs(s);
                    // Adds or removes the circular segment between the chord and the arc, (r²/2)(θ
                    // − sin θ), with the side chosen by the sign of the bulge. For the chord
                    // (0,0)-(2,0) with bulge 1 this adds π/2.
                    A += Math.Sign(a.Bulge) * (r * r / 2) * (ac - Math.Sin(ac));
                }
                // The absolute value makes the result the same for clockwise and counter-clockwise
                // vertex order.
                return Math.Abs(A);
            }
        }

        [DisplayName("Kot")]
        [TypeConverter(typeof(OndalikDegerConverter))]
        public double Kot
        {
            get => Koseler.Count > 0 ? Koseler[0].Z : 0; // kot ilk koseden okunur
            // Setting the elevation overwrites Z on every vertex, so the per-vertex Z values are
            // lost.
            set { foreach (var k in Koseler) k.Z = value; }
        }

        [Browsable(false)]
        public int ParcaSayisi => Koseler.Count < 2 ? 0 : (Kapali ? Koseler.Count : Koseler.Count - 1);

        public void ParcaUclari(int i, out CokluDogruKosesi a, out CokluDogruKosesi b)
        {
            a = Koseler[i];
            // The modulo wraps the closing segment of a closed polyline back to vertex 0. The
            // index i must be below Koseler.Count.
            b = Koseler[(i + 1) % Koseler.Count];
        }

        /// <summary>A'dan B'ye bulge'lu yayin merkez, yaricap, baslangic acisi ve supurme (radyan, +CCW) bilgisi.</summary>
        public static void YayBilgisi(CokluDogruKosesi a, CokluDogruKosesi b,
            out double mx, out double my, out double r, out double baslangicAcisi, out double supurme)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double L = Math.Sqrt(dx * dx + dy * dy);
            // Bulge is the tangent of a quarter of the included angle, so the sweep is
            // 4·atan(bulge). Positive values run counter-clockwise.
            supurme = 4 * Math.Atan(a.Bulge);
            r = L * (1 + a.Bulge * a.Bulge) / (4 * Math.Abs(a.Bulge));
            // k is the signed distance from the chord midpoint to the centre, measured along the
            // chord's left normal (−dy/L, dx/L). For (0,0)-(2,0) with bulge 1: L=2, r=1, k=0,
            // centre (1,0), start angle π. The sweep of π then passes through (1,−1).
            double k = L * (1 - a.Bulge * a.Bulge) / (4 * a.Bulge);
            mx = (a.X + b.X) / 2 - dy / L * k;
            my = (a.Y + b.Y) / 2 + dx / L * k;
            baslangicAcisi = Math.Atan2(a.Y - my, a.X - mx);
        }

        /// <summary>Tek parcanin ornek noktalari (bulge ise yay ornekleri), uclar dahil.</summary>
        public List<double[]> ParcaNoktalari(int i, int yayOrnekSayisi)
        {
            ParcaUclari(i, out var a, out var b);
            var nokta = new List<double[]>();
            // Straight or zero-length segments return just their two endpoints. This also keeps
            // YayBilgisi away from L=0.
            if (Math.Abs(a.Bulge) < 1e-9 || (Math.Abs(b.X - a.X) < 1e-12 && Math.Abs(b.Y - a.Y) < 1e-12))
            {
                nokta.Add(new[] { a.X, a.Y, a.Z }); nokta.Add(new[] { b.X, b.Y, b.Z });
                return nokta;
            }
            YayBilgisi(a, b, out double mx, out double my, out double r, out double baslangic, out double supurme);
            // yayOrnekSayisi is the number of samples for a full circle, scaled by the sweep, with
            // at least 2 pieces. With 72 samples and a sweep of π this gives 36 pieces and 37
            // points.
            int seg = Math.Max(2, (int)Math.Ceiling(yayOrnekSayisi * Math.Abs(supurme) / (2 * Math.PI)));
            for (int k = 0; k <= seg; k++)
            {
                double t = k / (double)seg, ao = baslangic + supurme * t;
                // Z is interpolated linearly along the arc parameter, not along the chord.
                nokta.Add(new[] { mx + r * Math.Cos(ao), my + r * Math.Sin(ao), a.Z + (b.Z - a.Z) * t });
            }
            // The ends are replaced by the exact vertices so that rounding in cos/sin cannot leave
            // gaps between neighbouring segments.
            nokta[0] = new[] { a.X, a.Y, a.Z }; nokta[nokta.Count - 1] = new[] { b.X, b.Y, b.Z };
            return nokta;
        }

        public List<double[]> Noktalar(int yayOrnekSayisi = 72)
        {
            var nokta = new List<double[]>();
            for (int i = 0; i < ParcaSayisi; i++)
            {
                var p = ParcaNoktalari(i, yayOrnekSayisi);
                // Every segment after the first skips its first point, because that point
                // duplicates the previous segment's end.
                nokta.AddRange(nokta.Count == 0 ? p : p.Skip(1));
            }
            if (Kapali && nokta.Count > 1) nokta.RemoveAt(nokta.Count - 1); // son nokta ilkiyle ayni, tekrari at (Ciz kapatir)
            // A single vertex has no segments, so it is returned as one point. An empty polyline
            // returns an empty list.
            if (nokta.Count == 0 && Koseler.Count == 1) nokta.Add(new[] { Koseler[0].X, Koseler[0].Y, Koseler[0].Z }); // tek koseli coklu dogru
            return nokta;
        }

        public virtual CokluDogruNesnesi Kopyala()
        {
            // Only Kapali, AlanAdi and copies of the vertices are set on the new object.
            var y = new CokluDogruNesnesi { Kapali = Kapali, AlanAdi = AlanAdi };
            y.Koseler.AddRange(Koseler.Select(k => k.Kopyala()));
            return y;
        }

        public override bool EkranKutusundaOlabilir(CizimGorunum gorunum, int panelGenislik, int panelYukseklik, RectangleF kutu)
        {
            if (Koseler.Count == 0) return false;
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            double maxYay = 0;
            for (int i = 0; i < Koseler.Count; i++)
            {
                var k = Koseler[i];
                if (k.X < minX) minX = k.X; if (k.X > maxX) maxX = k.X;
                if (k.Y < minY) minY = k.Y; if (k.Y > maxY) maxY = k.Y;
                if (k.Bulge != 0 && i < ParcaSayisi)
                {
                    var b = Koseler[(i + 1) % Koseler.Count];
                    double L = Math.Sqrt((b.X - k.X) * (b.X - k.X) + (b.Y - k.Y) * (b.Y - k.Y));
                    // Half the chord times |bulge| is the sagitta, the arc's bulge height away
                    // from the chord. It is used as a uniform margin on the vertex bounding box.
                    double yayYari = L / 2 * Math.Abs(k.Bulge); // yayin kiristen disari tasma payi
                    if (yayYari > maxYay) maxYay = yayYari;
                }
            }
            var secenek = CizimBaglami.Secenekler;
            bool etiketVar = secenek != null && (secenek.CizgiKotlari || (secenek.AlanAdlari && Kapali));
            // Labels need the wider EtiketPayi margin; otherwise a fixed 12f is used.
            return DunyaKutusuDegiyor(gorunum, panelGenislik, panelYukseklik, kutu,
                minX - maxYay, minY - maxYay, maxX + maxYay, maxY + maxYay, etiketVar ? EtiketPayi : 12f);
        }

        public override void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            var pts = EkranNoktalari(gorunum, panelGenislik, panelYukseklik, out int sayi, out bool kucuk);
            if (sayi < 2) return;
            // Sinirlar siyah cizilir; secili ise mavi.
            Color renk = Secili ? Color.DodgerBlue : CizimRengi(Color.Black);
            var secenek = CizimBaglami.Secenekler;
            bool etiketGoster = secenek != null && (secenek.CizgiKotlari || secenek.AlanAdlari);
            // Cok kucuk nesne (<1 px) + etiket yok + secili degil: karistirilamayacak bir nokta olarak ciz
            if (kucuk && !Secili && !etiketGoster)
            {
                // When the whole shape fits within one pixel, a single dot at its first screen
                // point is drawn instead of a degenerate line.
                CizimBaglami.KucukNoktaCiz(grafik, renk, pts[0], pts[1], panelGenislik, panelYukseklik);
                return;
            }
            using (var kalem = new Pen(renk, Secili ? 2f : KalemKalinligi(1f)))
            {
                CizgiTipiCizici.KalemeUygula(kalem, CizgiTipi, CizgiTipiOlcegi);
                if (kalem.DashStyle != System.Drawing.Drawing2D.DashStyle.Solid) // kesikli cizgi tipi
                {
                    var P = new PointF[Kapali ? sayi + 1 : sayi];
                    // i % sayi wraps the extra last entry of a closed shape back to the first
                    // point, so the dashed path is explicitly closed.
                    for (int i = 0; i < P.Length; i++) P[i] = new PointF((float)pts[2 * (i % sayi)], (float)pts[2 * (i % sayi) + 1]);
                    CizgiTipiCizici.Ciz(grafik, kalem, P, panelGenislik, panelYukseklik);
                }
                else EkranKirpma.KirikCizgiCiz(grafik, kalem, pts, sayi, Kapali, panelGenislik, panelYukseklik);
            }

            if (etiketGoster)
            {
                var ekranDizi = new PointF[sayi];
                for (int i = 0; i < sayi; i++) ekranDizi[i] = new PointF((float)pts[2 * i], (float)pts[2 * i + 1]);
                EtiketleriCiz(grafik, gorunum, panelGenislik, panelYukseklik, ekranDizi, renk);
            }

            if (Secili)
            {
                using (var firca = new SolidBrush(Color.DodgerBlue))
                    foreach (var k in Koseler)
                    {
                        gorunum.DunyadanEkranaHassas(k.X, k.Y, panelGenislik, panelYukseklik, out double x, out double y);
                        // Grips are only drawn for vertices within 10 units of the panel, which
                        // skips far-off vertices.
                        if (x > -10 && y > -10 && x < panelGenislik + 10 && y < panelYukseklik + 10)
                            grafik.FillRectangle(firca, (float)x - 3, (float)y - 3, 6, 6);
                    }
            }
        }

        /// <summary>Ekran koordinat dizisi (cift sayi: x,y), bulge egrileri yay orneklenerek gercek yay seklinde.</summary>
        private double[] EkranNoktalari(CizimGorunum gorunum, int panelGenislik, int panelYukseklik, out int sayi, out bool kucuk)
        {
            double cx = panelGenislik / 2.0, cy = panelYukseklik / 2.0, olcek = gorunum.Olcek, ox = gorunum.OfsetX, oy = gorunum.OfsetY;
            bool yayVar = false;
            // If no vertex has a bulge, the cheaper path below is used, with exactly one screen
            // point per vertex.
            for (int i = 0; i < Koseler.Count && !yayVar; i++) yayVar = Math.Abs(Koseler[i].Bulge) >= 1e-9;
            double[] e;
            if (!yayVar)
            {
                // Bulge'suz: her kose tam bir ekran noktasi
                sayi = Koseler.Count;
                e = new double[2 * sayi];
                // Screen Y is flipped. With an 800x600 panel, scale 2 and offset (100,50), the
                // vertex (110,40) maps to (420,320).
                for (int i = 0; i < sayi; i++) { e[2 * i] = cx + (Koseler[i].X - ox) * olcek; e[2 * i + 1] = cy - (Koseler[i].Y - oy) * olcek; }
            }
            else
            {
                // Bulge'lu: yaylar ekran yaricapina gore parcalara bolunerek orneklenir.
                var liste = new List<double>(Koseler.Count * 4);
                void Ekle2(double z, double y) { liste.Add(cx + (z - ox) * olcek); liste.Add(cy - (y - oy) * olcek); }
                for (int i = 0; i < ParcaSayisi; i++)
                {
                    ParcaUclari(i, out var a, out var b);
                    if (i == 0) Ekle2(a.X, a.Y);
                    if (Math.Abs(a.Bulge) >= 1e-9 && !(Math.Abs(b.X - a.X) < 1e-12 && Math.Abs(b.Y - a.Y) < 1e-12))
                    {
                        YayBilgisi(a, b, out double mx, out double my, out double r, out double bas, out double sup);
                        // The number of arc pieces depends on the arc's radius in screen units, so
                        // zooming in gives more pieces.
                        int parcaSayisi = EkranKirpma.YayParcaSayisi(r * olcek, sup, 4096); // ekran yaricapina gore
                        // Only interior samples are added here, since the start point is already
                        // in the list and the end point is added right after.
                        for (int k = 1; k < parcaSayisi; k++)
                        {
                            double t = bas + sup * k / parcaSayisi;
                            Ekle2(mx + r * Math.Cos(t), my + r * Math.Sin(t));
                        }
                    }
                    Ekle2(b.X, b.Y);
                }
                // More than two points in a closed shape means the final point repeats the first
                // one, so it is dropped.
                if (Kapali && liste.Count > 4) liste.RemoveRange(liste.Count - 2, 2);
                if (liste.Count == 0 && Koseler.Count == 1) Ekle2(Koseler[0].X, Koseler[0].Y);
                e = liste.ToArray();
                sayi = e.Length / 2;
            }
            // Ekran sinir kutusu
            double kmX = double.MaxValue, kmY = double.MaxValue, kxX = double.MinValue, kmY2 = double.MinValue;
            for (int i = 0; i < sayi; i++)
            {
                double x = e[2 * i], z = e[2 * i + 1];
                if (x < kmX) kmX = x; if (x > kxX) kxX = x;
                if (z < kmY) kmY = z; if (z > kmY2) kmY2 = z;
            }
            // The shape counts as small when its screen extent is below 1 in both directions. With
            // no points the min/max sentinels also make this true.
            kucuk = kxX - kmX < 1 && kmY2 - kmY < 1;
            return e;
        }

        /// <summary>Kot (tum koselerde ayni ise en uzun kenarin ortasinda) ve alan adi (kapali nesnenin agirlik merkezinde) etiketleri.</summary>
        private void EtiketleriCiz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik, PointF[] ekran, Color renk)
        {
            var s = CizimBaglami.Secenekler;
            if (s == null) return;
            // The elevation label is shown only when the elevation is non-zero and all vertex Z
            // values are within 0.0005 of the first one.
            if (s.CizgiKotlari && Koseler.Count > 1 && Koseler[0].Z != 0 && Koseler.All(k => Math.Abs(k.Z - Koseler[0].Z) < 0.0005))
            {
                // En uzun ekran kenari
                int enUzun = 0; float enUzunKareMesafe = -1;
                // Only consecutive screen points are compared, so the closing edge of a closed
                // shape is never chosen.
                for (int i = 0; i + 1 < ekran.Length; i++)
                {
                    float dx = ekran[i + 1].X - ekran[i].X, dy = ekran[i + 1].Y - ekran[i].Y;
                    float km = dx * dx + dy * dy;
                    if (km > enUzunKareMesafe) { enUzunKareMesafe = km; enUzun = i; }
                }
                var p1 = ekran[enUzun]; var p2 = ekran[enUzun + 1];
                var orta = new PointF((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
                CizimBaglami.EtiketYaz(grafik, gorunum, CizimBaglami.KotMetni(Koseler[0].Z), orta, renk, 0, -0.7f, CizimBaglami.OkunurAci(p1, p2), true, 0f);
            }
            if (s.AlanAdlari && Kapali && !string.IsNullOrWhiteSpace(AlanAdi) && Koseler.Count >= 3)
            {
                // Ilk kose referansli (buyuk cografi koordinatta floating-point katastrofik iptal yapmasin)
                double cAlan = 0, cMerkezX = 0, cMerkezY = 0;
                for (int i = 0; i < Koseler.Count; i++)
                {
                    var a = Koseler[i];
                    var b = Koseler[(i + 1) % Koseler.Count];
                    double origXa = a.X - Koseler[0].X, origYa = a.Y - Koseler[0].Y;
                    double origXb = b.X - Koseler[0].X, origYb = b.Y - Koseler[0].Y;
                    // Cross product of the two vertices taken relative to vertex 0. cAlan ends up
                    // as twice the signed area, so the centroid divides by 3·cAlan.
                    double sifir = origXa * origYb - origXb * origYa;
                    cAlan += sifir;
                    cMerkezX += (origXa + origXb) * sifir;
                    cMerkezY += (origYa + origYb) * sifir;
                }
                double merkezX, merkezY;
                if (Math.Abs(cAlan) > 1e-12)
                {
                    merkezX = Koseler[0].X + cMerkezX / (3 * cAlan);
                    // For the square (0,0),(2,0),(2,2),(0,2): cAlan=8 and cMerkezX=cMerkezY=24,
                    // giving the centroid (1,1). Bulges are ignored here.
                    merkezY = Koseler[0].Y + cMerkezY / (3 * cAlan);
                }
                else
                {
                    // A zero-area (collinear) outline falls back to the vertex average.
                    merkezX = Koseler.Average(k1 => k1.X);
                    merkezY = Koseler.Average(k1 => k1.Y);
                }
                CizimBaglami.EtiketYaz(grafik, gorunum, AlanAdi, gorunum.DunyadanEkrana(merkezX, merkezY, panelGenislik, panelYukseklik), renk, 0, 0, 0, true, 0f);
            }
        }

        /// <summary>Tam isabet (segment uzerine degme) testi — secim icin.</summary>
        public override bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya)
            => EnYakinNokta(dunyaNoktasi.X, dunyaNoktasi.Y, out _, out _) <= toleransDunya;

        /// <summary>
        /// (x, y) noktasina en yakin cizgi noktasini bulur, uzakligini da dondurur.
        /// </summary>
        public double EnYakinNokta(double x, double y, out double px, out double py)
        {
            px = py = 0;
            double en = double.MaxValue;
            // Distances are measured to the default 72-per-circle samples, so arcs are
            // approximated by chords.
            var nokta = Noktalar();
            // Appending the first point adds the closing segment of a closed shape.
            if (Kapali && nokta.Count > 1) nokta.Add(nokta[0]);
            for (int i = 0; i + 1 < nokta.Count; i++)
            {
                double ax = nokta[i][0], ay = nokta[i][1], bx = nokta[i + 1][0], by = nokta[i + 1][1];
                double dx = bx - ax, dy = by - ay, km = dx * dx + dy * dy;
                // t is the projection parameter clamped to [0,1], so the nearest point stays on
                // the segment. Degenerate segments use their start point.
                double t = km < 1e-18 ? 0 : Math.Max(0, Math.Min(1, ((x - ax) * dx + (y - ay) * dy) / km));
                double nx = ax + t * dx, ny = ay + t * dy;
                double d = Math.Sqrt((x - nx) * (x - nx) + (y - ny) * (y - ny));
                if (d < en) { en = d; px = nx; py = ny; }
            }
            // A single point has no segments, so the distance is taken to that point directly.
            // With no points the result stays double.MaxValue and px/py stay 0.
            if (nokta.Count == 1) { px = nokta[0][0]; py = nokta[0][1]; en = Math.Sqrt((x - px) * (x - px) + (y - py) * (y - py)); }
            return en;
        }

        /// <summary>Kose noktalari (float).</summary>
        public override IEnumerable<PointF> UcNoktalariAl() => Koseler.Select(k => new PointF((float)k.X, (float)k.Y));

        /// <summary>Kose noktalari, tam (double) hassasiyetle.</summary>
        public override IEnumerable<double[]> UcNoktalariTam() => Koseler.Select(k => new[] { k.X, k.Y });

        /// <summary>Parca ortanoktalari — bulge'lu parcalarda yayin GERCEK orta noktasi (segment ortasi degil).</summary>
        public override IEnumerable<double[]> OrtaNoktalari()
        {
            for (int i = 0; i < ParcaSayisi; i++)
            {
                // Bulge'suz parcalarda segment ortasi dondur.
                ParcaUclari(i, out var a, out var b);
                if (Math.Abs(a.Bulge) < 1e-9) { yield return new[] { (a.X + b.X) / 2, (a.Y + b.Y) / 2 }; continue; }
                YayBilgisi(a, b, out double cx, out double cy, out double r, out double baslangic, out double supurme);
                // The point halfway through the sweep is the true arc midpoint. For (0,0)-(2,0)
                // with bulge 1 it is (1,−1).
                double ma = baslangic + supurme / 2;
                yield return new[] { cx + r * Math.Cos(ma), cy + r * Math.Sin(ma) };
            }
        }

        /// <summary>Verilen dunya noktasina en yakin cokgen kenari noktasini dondurur - noktaya cok secenegi icin.</summary>
        public override PointF? DikNoktaAl(PointF referansDunyaNoktasi)
        {
            // Fewer than 2 vertices give no point; otherwise the nearest point from EnYakinNokta
            // is converted to float.
            if (Koseler.Count < 2) return null;
            EnYakinNokta(referansDunyaNoktasi.X, referansDunyaNoktasi.Y, out double bx, out double by);
            return new PointF((float)bx, (float)by);
        }
    }
}
