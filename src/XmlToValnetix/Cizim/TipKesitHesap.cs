/*
 * Computes positions of typical cross-section points in list order, each offset from the already
 * placed point its OncekiNo names, with cut or fill geometry chosen from the ground. Hesapla runs
 * Gecis once, or three times when a point depends on other parts, each pass seeing the previous
 * pass's positions for later points. Konumla turns one geometry into a position and direction,
 * using the ray, line and slope-path helpers below. Without ground, or when it is not hit, points
 * become AraziUzunlugu stubs flagged Arazi.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Tip kesit noktalarının konum hesabı. Her nokta önceki noktanın Nokta No'suna
    /// bağlıdır; noktanın konumu türüne göre bulunur. Arazi verildiğinde kesişimler
    /// ve şev dizgisi araziye göre uygulanır.
    /// </summary>
    public static class TipKesitHesap
    {
        /// <summary>
        /// Horizontal length of the stub drawn when no ground is given or none is hit.
        /// </summary>
        public const double AraziUzunlugu = 3.0;

        /// <summary>
        /// Near-zero length gives the zero vector instead of NaN.
        /// </summary>
        private static PointD Birim(double dx, double dy)
        {
            double uz = Math.Sqrt(dx * dx + dy * dy);
            return uz < 1e-12 ? new PointD(0, 0) : new PointD(dx / uz, dy / uz);
        }

        public static List<PointD> YatayArazi(double kot) =>
            new List<PointD> { new PointD(-100000, kot), new PointD(100000, kot) };

        /// <summary>
        /// Linear interpolation, assuming ascending X; outside the line the nearest end's elevation
        /// is used, and a vertical segment gives its higher end. Example: ground (0,10),(10,20) at
        /// x=4 gives 14.
        /// </summary>
        public static double AraziKotu(List<PointD> arazi, double x)
        {
            if (x <= arazi[0].X) return arazi[0].Y;
            for (int i = 0; i + 1 < arazi.Count; i++)
            {
                var a = arazi[i]; var b = arazi[i + 1];
                if (x <= b.X)
                {
                    if (Math.Abs(b.X - a.X) < 1e-12) return Math.Max(a.Y, b.Y);
                    return a.Y + (b.Y - a.Y) * (x - a.X) / (b.X - a.X);
                }
            }
            return arazi[arazi.Count - 1].Y;
        }

        /// <summary>
        /// Platform noktalarının konumlarını hesaplar. Başka parçalara bağlı noktalar
        /// varsa hesap üç geçişte yapılır, yoksa tek geçişte.
        /// </summary>
        public static List<NoktaKonumu> Hesapla(PlatformTanimi platform, SevTanimi sev = null,
            DeverEgimi? deverEgimi = null, KesitNoktasi ek = null, List<PointD> arazi = null)
        {
            // The extra point goes last, so it can refer to any platform point.
            var dizi = ek != null ? platform.Noktalar.Concat(new[] { ek }).ToList() : platform.Noktalar.ToList();
            // Part-dependent points, including a conditional point's fill alternative, may target
            // points later in the list.
            bool geriDon = dizi.Any(n => ParcayaBagli(n) || n.KosulVar && ParcayaBagli(n.Dolgu));
            List<NoktaKonumu> k = null;
            int sinir = geriDon ? 3 : 1;
            // Each pass is fed the previous pass's positions; the first pass gets null.
            for (int s = 0; s < sinir; s++) k = Gecis(dizi, sev, deverEgimi, arazi, k);
            return k;
        }

        private static List<NoktaKonumu> Gecis(List<KesitNoktasi> noktalar, SevTanimi sev,
            DeverEgimi? deverEgimi, List<PointD> arazi, List<NoktaKonumu> oncekiGecis)
        {
            var sonuc = new List<NoktaKonumu>();
            var hedefler = new Dictionary<string, NoktaKonumu>(StringComparer.OrdinalIgnoreCase);
            foreach (var n in noktalar)
            {
                var k = new NoktaKonumu { Nokta = n, Onceki = new PointD(0, 0) };
                NoktaKonumu baglanan = null;
                if (!string.IsNullOrWhiteSpace(n.OncekiNo))
                    hedefler.TryGetValue(n.OncekiNo.Trim(), out baglanan);
                if (baglanan != null)
                    k.Onceki = baglanan.Konum;
                // Cut when the ground at the base's X lies above the base; with no ground the
                // point is always fill.
                k.Yarma = arazi != null && AraziKotu(arazi, k.Onceki.X) > k.Onceki.Y + 1e-9;
                k.Geometri = n.Tanim(k.Yarma);
                // An empty base makes this point empty too, sitting on the base.
                if (baglanan != null && baglanan.Bos)
                {
                    k.Bos = true;
                    k.Konum = k.Onceki;
                }
                else
                {
                    // Earlier points come from this pass, later ones from the previous pass; the
                    // +1 skips the current point's old entry. Example: at index 2 the list holds
                    // this pass's 0 and 1, then the previous pass's 3 onward.
                    var gecisListesi = oncekiGecis != null ? sonuc.Concat(oncekiGecis.Skip(sonuc.Count + 1)).ToList() : sonuc;
                    if (n.KosulVar && n.Dolgu != null && n.KosulaBakilan == KosulNoktasi.Bitis && arazi != null)
                        BitiseGoreKararVer(k, gecisListesi, sev, deverEgimi, arazi);
                    Konumla(k, gecisListesi, sev, deverEgimi, arazi);
                }
                sonuc.Add(k);
                // A repeated number replaces the earlier point in the lookup.
                if (!string.IsNullOrWhiteSpace(n.No)) hedefler[n.No.Trim()] = k;
            }
            return sonuc;
        }

        /// <summary>
        /// Positions a throwaway copy as cut, then as fill; the first whose end lies below the
        /// ground in cut or above it in fill sets k's choice. Otherwise k keeps the choice made
        /// from its base. Gecis then positions k again with that choice.
        /// </summary>
        private static void BitiseGoreKararVer(NoktaKonumu k, IEnumerable<NoktaKonumu> hedefler,
            SevTanimi sev, DeverEgimi? deverEgimi, List<PointD> arazi)
        {
            var n = k.Nokta;
            foreach (bool yarma in new[] { true, false })
            {
                var deneme = new NoktaKonumu { Nokta = n, Onceki = k.Onceki, Yarma = yarma, Geometri = n.Tanim(yarma) };
                Konumla(deneme, hedefler, sev, deverEgimi, arazi);
                if (deneme.Bos) continue;
                double ark = AraziKotu(arazi, deneme.Konum.X) - deneme.Konum.Y;
                bool saglar = yarma ? ark > 0.000001 : ark < -0.000001;
                if (saglar) { k.Yarma = yarma; k.Geometri = deneme.Geometri; return; }
            }
        }

        /// <summary>
        /// Percent slope; applied superelevation replaces Egim with the side for yon.
        /// </summary>
        private static double EgimAl(KesitNoktasi n, DeverEgimi? dever, int yon) =>
            n.DeverUygula && dever != null ? dever.Value.Taraf(yon) : n.Egim;

        private static void Konumla(NoktaKonumu k, IEnumerable<NoktaKonumu> oncekiler,
            SevTanimi sev, DeverEgimi? deverEgimi, List<PointD> arazi)
        {
            var n = k.Geometri;
            var b = k.Onceki;
            double dx = 0, dy = 0;

            switch (n.Tip)
            {
                case NoktaGeometriTipi.DxDy:
                    dx = n.Dx; dy = n.Dy;
                    break;

                case NoktaGeometriTipi.EgimDx:
                    // Example: Dx=-3.5 with slope -2.5 gives dy = 3.5*-2.5/100 = -0.0875.
                    dx = n.Dx; dy = Math.Abs(n.Dx) * EgimAl(n, deverEgimi, Math.Sign(n.Dx)) / 100.0;
                    break;

                case NoktaGeometriTipi.EgimDy:
                    {
                        double e = EgimAl(n, deverEgimi, n.Yon);
                        dy = n.Dy;
                        // Run is height over slope, and a zero slope gives no run. Example: Dy=0.5
                        // at 2% gives 25 toward Yon.
                        dx = Math.Abs(e) < 1e-9 ? 0 : n.Yon * Math.Abs(n.Dy) / Math.Abs(e / 100.0);
                        break;
                    }

                case NoktaGeometriTipi.SevDy:
                    // Sev is run per unit of height: Dy=-2 with Sev 1.5 gives dx = 3 toward Yon.
                    dy = n.Dy; dx = n.Yon * Math.Abs(n.Dy) * Math.Abs(n.Sev);
                    break;

                case NoktaGeometriTipi.AciMesafe:
                    dx = n.Mesafe * Math.Cos(n.Aci * Math.PI / 180.0);
                    dy = n.Mesafe * Math.Sin(n.Aci * Math.PI / 180.0);
                    break;

                case NoktaGeometriTipi.DxArazide:
                    dx = n.Dx;
                    // Without ground dy stays 0 and the point is flagged as a stub.
                    if (arazi != null) dy = AraziKotu(arazi, b.X + dx) - b.Y;
                    else k.Arazi = true;
                    break;

                case NoktaGeometriTipi.EgimleAraziye:
                    {
                        double e = EgimAl(n, deverEgimi, n.Yon);
                        AraziyeEgimle(k, e, n.Yon, arazi);
                        return;
                    }

                case NoktaGeometriTipi.SevUygula:
                    {
                        SevUygula(k, sev, n.Yon, arazi);
                        return;
                    }

                case NoktaGeometriTipi.ParcaKesisimi:
                    {
                        PointD? baslangic = null;
                        // No second number starts the second line at the origin; an unmatched
                        // number leaves baslangic null and the point empty.
                        if (string.IsNullOrWhiteSpace(n.IkinciNoktaNo))
                            baslangic = new PointD(0, 0);
                        else
                        {
                            var hedef = oncekiler.FirstOrDefault(p => !p.Bos && string.Equals(p.Nokta.No, n.IkinciNoktaNo.Trim(), StringComparison.OrdinalIgnoreCase));
                            if (hedef != null) baslangic = hedef.Konum;
                        }
                        PointD d1 = KesitNoktasi.Dogrultu(n.Dogrultu1, n.Egim, n.Sev, n.Aci, n.Sola);
                        PointD d2 = KesitNoktasi.Dogrultu(n.Dogrultu2, n.Egim2, n.Sev2, n.Aci2, n.Sola2);
                        PointD kes;
                        if (baslangic.HasValue && DogrultuKesisimi(b, d1, baslangic.Value, d2, out kes))
                        {
                            k.Konum = kes;
                            k.Dogrultu = d1;
                            k.IkinciOnceki = baslangic.Value;
                        }
                        else
                        {
                            k.Konum = b;
                            k.Bos = true;
                        }
                        return;
                    }

                case NoktaGeometriTipi.ParcayaUzat:
                    {
                        double e = EgimAl(n, deverEgimi, n.Yon);
                        // One unit toward Yon with the percent slope as rise, normalized.
                        var d = Birim(n.Yon, e / 100.0);
                        PointD nok;
                        // Looks for the nearest segment of an earlier part with the target code,
                        // within 200 units.
                        if (IsinKesisimi(b, d, HedefParcalar(oncekiler, n.HedefParcaKodu), 200.0, out nok))
                        {
                            k.Konum = nok;
                            k.Dogrultu = d;
                            k.Uzatildi = true;
                            return;
                        }
                        // With no hit: reach the ground at the same slope, apply the slope path,
                        // or leave the point empty.
                        switch (n.Alternatif)
                        {
                            case UzatmaAlternatifi.EgimleAraziye:
                                AraziyeEgimle(k, e, n.Yon, arazi);
                                return;
                            case UzatmaAlternatifi.SevUygula:
                                SevUygula(k, sev, n.Yon, arazi);
                                return;
                            default:
                                k.Konum = b; k.Bos = true;
                                return;
                        }
                    }
            }
            k.Konum = new PointD(b.X + dx, b.Y + dy);
            // A zero offset yields a zero direction.
            k.Dogrultu = Birim(dx, dy);
        }

        private static void AraziyeEgimle(NoktaKonumu k, double egim, int yon, List<PointD> arazi)
        {
            k.Dogrultu = Birim(yon, egim / 100.0);
            PointD nok;
            // Ground hits are searched up to 1000 units along the slope.
            if (arazi != null && IsinKesisimi(k.Onceki, k.Dogrultu, new[] { arazi }, 1000.0, out nok))
            {
                k.Konum = nok;
                return;
            }
            k.Arazi = true;
            // The stub spans exactly AraziUzunlugu horizontally unless the direction's X falls
            // below 0.2, which caps its length at 15. Example: 2% gives X≈0.9998 and a length of
            // 3.0006.
            double dx = AraziUzunlugu / Math.Max(Math.Abs(k.Dogrultu.X), 0.2);
            k.Konum = new PointD(k.Onceki.X + k.Dogrultu.X * dx, k.Onceki.Y + k.Dogrultu.Y * dx);
        }

        private static void SevUygula(NoktaKonumu k, SevTanimi sev, int yon, List<PointD> arazi)
        {
            var s = sev ?? VarsayilanSev;
            // The path climbs or drops 500 from the base toward yon, rising in cut and falling in
            // fill.
            var yol = SevNoktalari(s, k.Yarma, k.Onceki, yon > 0, 500.0);
            List<PointD> kesik;
            if (arazi != null && YoluAraziyleKes(yol, arazi, out kesik))
            {
                k.Yol = kesik;
                k.Konum = kesik[kesik.Count - 1];
                // The cut path holds at least the start and the hit, so its last segment gives the
                // direction.
                k.Dogrultu = Birim(k.Konum.X - kesik[kesik.Count - 2].X,
                                   k.Konum.Y - kesik[kesik.Count - 2].Y);
                return;
            }
            k.Arazi = true;
            // The stub uses the first fill step's slope (at least 0.1, else 1.5) and heads down
            // even in cut.
            double egim = s.Dolgu.Count > 0 ? Math.Max(0.1, s.Dolgu[0].Egim) : 1.5;
            k.Dogrultu = Birim(yon * egim, -1);
            // The drop is AraziUzunlugu over the slope, at least 1: slope 1.5 moves 3 out and 2
            // down, slope 0.5 moves 1.5 out and 3 down.
            double dx = AraziUzunlugu / Math.Max(egim, 1.0);
            k.Konum = new PointD(k.Onceki.X + yon * egim * dx, k.Onceki.Y - dx);
        }

        // ---------------- geometri ----------------

        public static bool DogrultuKesisimi(PointD a, PointD da, PointD b, PointD db, out PointD kesisim)
        {
            kesisim = a;
            // Solves a + t1*da = b + t2*db with cross products; parallel directions fail with
            // kesisim left at a.
            double payda = da.X * db.Y - da.Y * db.X;
            if (Math.Abs(payda) < 1e-12) return false;
            double ddx = b.X - a.X, ddy = b.Y - a.Y;
            double t1 = (ddx * db.Y - ddy * db.X) / payda;
            double t2 = (ddx * da.Y - ddy * da.X) / payda;
            // Both parameters must lie ahead of their starts and within 1000 direction lengths.
            if (t1 < -1e-6 || t2 < -1e-6 || t1 > 1000 || t2 > 1000) return false;
            kesisim = new PointD(a.X + da.X * t1, a.Y + da.Y * t1);
            return true;
        }

        /// <summary>
        /// Yolu araziyle ilk kesiştiği yerde keser; kesişime kadar olan kısmı döndürür.
        /// </summary>
        public static bool YoluAraziyleKes(List<PointD> yol, List<PointD> arazi, out List<PointD> kesik)
        {
            // Each segment is cast as a ray limited to its own length; the first ground hit ends
            // the copy. On false, kesik holds the whole path.
            kesik = new List<PointD> { yol[0] };
            for (int i = 0; i + 1 < yol.Count; i++)
            {
                var a = yol[i]; var b = yol[i + 1];
                double dx = b.X - a.X, dy = b.Y - a.Y;
                double uz = Math.Sqrt(dx * dx + dy * dy);
                if (uz < 1e-9) continue;
                PointD kes;
                if (IsinKesisimi(a, new PointD(dx / uz, dy / uz), new[] { arazi }, uz, out kes))
                {
                    kesik.Add(kes);
                    return true;
                }
                kesik.Add(b);
            }
            return false;
        }

        /// <summary>Verilen parça koduna ait önceki parçalar çizgi olarak.</summary>
        private static IEnumerable<List<PointD>> HedefParcalar(IEnumerable<NoktaKonumu> oncekiler, string kod)
        {
            if (string.IsNullOrWhiteSpace(kod)) yield break;
            foreach (var p in oncekiler)
            {
                // A second part is the segment from its second start to the position.
                if (p.IkinciParcaVar && string.Equals((p.IkinciParcaKodu ?? "").Trim(), kod.Trim(), StringComparison.OrdinalIgnoreCase))
                    yield return new List<PointD> { p.IkinciOnceki.Value, p.Konum };
                if (p.ParcaVar && string.Equals((p.ParcaKodu ?? "").Trim(), kod.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    // A stub part becomes a 50-unit line along its direction so it can still be
                    // hit.
                    if (p.Arazi)
                        yield return new List<PointD> { p.Onceki, new PointD(p.Onceki.X + p.Dogrultu.X * 50, p.Onceki.Y + p.Dogrultu.Y * 50) };
                    else
                        yield return p.ParcaNoktalari();
                }
            }
        }

        public static bool IsinKesisimi(PointD bas, PointD yon, IEnumerable<List<PointD>> cizgiler,
            double enFazla, out PointD kesisim)
        {
            kesisim = bas;
            double enYakin = enFazla;
            bool bulundu = false;
            foreach (var cizgi in cizgiler)
                for (int i = 0; i + 1 < cizgi.Count; i++)
                {
                    var p1 = cizgi[i]; var p2 = cizgi[i + 1];
                    double dx = p2.X - p1.X, dy = p2.Y - p1.Y;
                    // Solves bas + t*yon = p1 + v*(p2-p1); t is a distance when yon is a unit
                    // vector, and v runs from 0 to 1 along the segment.
                    double payda = yon.X * dy - yon.Y * dx;
                    if (Math.Abs(payda) < 1e-12) continue;
                    double ddx = p1.X - bas.X, ddy = p1.Y - bas.Y;
                    double t = (ddx * dy - ddy * dx) / payda;
                    double v = (ddx * yon.Y - ddy * yon.X) / payda;
                    // Hits at the start, outside the segment or farther than the best so far are
                    // skipped, so the nearest wins.
                    if (t <= 1e-6 || t > enYakin || v < -1e-9 || v > 1 + 1e-9) continue;
                    enYakin = t;
                    kesisim = new PointD(bas.X + yon.X * t, bas.Y + yon.Y * t);
                    bulundu = true;
                }
            return bulundu;
        }

        /// <summary>
        /// Uç noktadan başlayarak şev yolunu kurar: yarmada önce hendek, ardından
        /// kademeler ve bermeler, verilen yüksekliğe ulaşılana kadar.
        /// </summary>
        public static List<PointD> SevNoktalari(SevTanimi sev, bool kazi, PointD uc, bool sag, double yukseklik)
        {
            double yon = sag ? 1 : -1;
            double x = uc.X, y = uc.Y;
            var noktalar = new List<PointD> { uc };
            // In cut a ditch comes first: down its depth, out by depth times the inner slope, then
            // across its base width.
            if (kazi && sev.HendekVar && sev.HendekDerinligi > 0)
            {
                x += yon * sev.HendekDerinligi * Math.Max(0, sev.HendekIcSevi);
                y -= sev.HendekDerinligi;
                noktalar.Add(new PointD(x, y));
                if (sev.HendekTabanGenisligi > 0)
                {
                    x += yon * sev.HendekTabanGenisligi;
                    noktalar.Add(new PointD(x, y));
                }
            }
            var kademeler = kazi ? sev.Kazi : sev.Dolgu;
            if (kademeler.Count == 0) return noktalar;
            double dikey = kazi ? 1 : -1;
            // Measured from uc, so a ditch's depth counts toward the height.
            double hedefY = uc.Y + dikey * yukseklik;
            for (int i = 0; ; i++)
            {
                var kademe = kademeler[Math.Min(i, kademeler.Count - 1)];
                double kalan = Math.Abs(hedefY - y);
                // i > 50 ends the loop even short of the target.
                if (kalan < 1e-6 || i > 50) break;
                // Steps past the list reuse the last one and take all the remaining height.
                // Example: fill from (0,0) rightward, one step of height 5, slope 1.5, flat berm
                // 2, height 500: (7.5,-5), (9.5,-5), then (752,-500).
                double h = kademe.Yukseklik > 0 && i < kademeler.Count ? Math.Min(kademe.Yukseklik, kalan) : kalan;
                x += yon * h * Math.Max(0, kademe.Egim);
                y += dikey * h;
                noktalar.Add(new PointD(x, y));
                if (Math.Abs(hedefY - y) < 1e-6) break;
                if (kademe.BermGenisligi > 0)
                {
                    x += yon * kademe.BermGenisligi;
                    // Berm rise follows its percent slope whatever the cut or fill direction.
                    y += kademe.BermGenisligi * kademe.BermEgimi / 100.0;
                    noktalar.Add(new PointD(x, y));
                }
            }
            return noktalar;
        }

        /// <summary>
        /// One cut step at 1.0 and one fill step at 1.5, with no heights, so each covers the whole
        /// height.
        /// </summary>
        private static readonly SevTanimi VarsayilanSev = new SevTanimi
        {
            Kazi = { new SevKademesi { Egim = 1.0 } },
            Dolgu = { new SevKademesi { Egim = 1.5 } }
        };

        internal static bool ParcayaBagli(KesitNoktasi t) =>
            t != null && (t.Tip == NoktaGeometriTipi.ParcayaUzat || t.Tip == NoktaGeometriTipi.ParcaKesisimi);
    }
}
