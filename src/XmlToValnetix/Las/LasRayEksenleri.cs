/*
 * Extracts railway track lines from a classified point cloud. Points of the given rail class are
 * clustered into rail pieces, paired across the track into coarse axis samples, grouped into
 * continuous runs and resampled into evenly spaced frames. At each frame station, a narrow window
 * of points on each side is searched for the rail head profile. The head centre, gauge-side face
 * and height are smoothed along the run and checked against the expected gauge. Accepted runs
 * become left, right and axis polylines in absolute coordinates, which DxfKaydet can write to a
 * DXF file; when ayar.SiniflariDuzelt is set, point classes are rewritten after all frames are
 * processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using netDxf.Collections;

namespace XmlToValnetix.Las
{
    public static class LasRayEksenleri
    {
        /// <summary>
        /// Slice length along the track, in metres, used for the height-profile grid in BasBul.
        /// </summary>
        private const double HucreM = 0.05;
        /// <summary>
        /// Height above a station's coarse rail height that bounds the point window; BasBul also
        /// rejects head lines within 0.05 m of this limit.
        /// </summary>
        private const double PencereUstu = 0.5;

        /// <summary>
        /// Returns one LasRayHatti per frame whose rails are both found and whose mean gauge
        /// matches ayar, or an empty list when no coarse axis samples exist. referansYon, when
        /// given, maps an (X, Y) position to a direction vector that fixes which way each run is
        /// oriented, and so which rail counts as left.
        /// </summary>
        public static List<LasRayHatti> Hesapla(LasBulutu b, byte raySinifi, LasRayEksenAyarlari ayar,
            Func<double, double, double[]> referansYon = null)
        {
            var hatlar = new List<LasRayHatti>();
            var kabalar = KabaEksenler(b, raySinifi, ayar);
            if (kabalar.Count == 0)
                return hatlar;

            // The 0.5 m grid index is built once over points of every class and shared by every
            // station window.
            var dizin = new NoktaDizini(b, 0.5);
            // Both flags span all frames: dokunuldu marks points that fell in any searched window,
            // mantarMi those matched to a head or foot in any frame. Nothing resets mantarMi, so a
            // point matched by one frame stays matched.
            var mantarMi = ayar.SiniflariDuzelt ? new bool[b.Sayi] : null;
            var dokunuldu = ayar.SiniflariDuzelt ? new bool[b.Sayi] : null;

            // Gruplar links samples up to EnFazlaBosluk apart and at most 0.3 m across the local
            // normal, so neighbouring parallel tracks stay in separate groups; each group may
            // still split into several frames at longitudinal gaps.
            foreach (var grup in Gruplar(kabalar, ayar.EnFazlaBosluk, 0.3))
            foreach (var cer in Cerceveler(grup, ayar, referansYon))
            {
                var hat = HatHesapla(b, dizin, cer, ayar, mantarMi, dokunuldu);
                if (hat != null)
                    hatlar.Add(hat);
            }

            // Reclassification runs once after every frame. Marked points get the rail class,
            // unmarked rail-class points get the class CikinceSinifi returns, and touched points
            // of other classes keep their class.
            if (ayar.SiniflariDuzelt)
                for (int i = 0; i < b.Sayi; i++)
                    if (dokunuldu![i] || b.Sinif[i] == raySinifi)
                        b.SinifiDegistir(i, mantarMi![i] ? raySinifi
                            : b.Sinif[i] == raySinifi ? b.CikinceSinifi(i, raySinifi, true) : b.Sinif[i]);

            return hatlar;
        }

        /// <summary>
        /// Packs two grid cell indices into one dictionary key, cx in the upper 32 bits and the low
        /// 32 bits of cy below it.
        /// </summary>
        private static long Anahtar(long cx, long cy) => (cx << 32) ^ (cy & 0xFFFFFFFFL);

        /// <summary>
        /// One coarse sample on a single rail piece: a slice centre, a high height percentile, the
        /// piece's principal direction (Ux, Uy) and the index of the connected piece it came from.
        /// </summary>
        private sealed class RayOrnegi
        {
            public double X, Y, Z, Ux, Uy;
            public int Parca;
        }

        /// <summary>
        /// A point midway between two paired rail samples, with the height seen on each rail, the
        /// unit normal pointing from the first sample toward the projected partner, and their
        /// lateral spacing.
        /// </summary>
        private sealed class EksenOrnegi
        {
            public double X, Y, ZSol, ZSag, Nx, Ny, Aralik;
        }

        /// <summary>
        /// Produces coarse track-axis samples in four stages. It bins rail-class points into 0.05 m
        /// cells and joins the cells into connected pieces. It then reduces each piece to slice
        /// samples and pairs each sample with the nearest roughly parallel sample of another piece
        /// on each side.
        /// </summary>
        private static List<EksenOrnegi> KabaEksenler(LasBulutu b, byte raySinifi, LasRayEksenAyarlari ayar)
        {
            var ornekler = new List<EksenOrnegi>();
            var ray = new Dictionary<long, List<int>>();
            for (int i = 0; i < b.Sayi; i++)
            {
                if (b.Sinif[i] != raySinifi) continue;
                long anahtar = Anahtar((long)Math.Floor(b.X[i] / 0.05), (long)Math.Floor(b.Y[i] / 0.05));
                if (!ray.TryGetValue(anahtar, out var grup))
                    ray[anahtar] = grup = new List<int>();
                grup.Add(i);
            }
            if (ray.Count == 0) return ornekler;

            // Breadth-first flood fill over occupied cells. A cell joins a piece when it lies
            // within 3 cells (0.15 m) in both directions of a cell already in it, so small gaps in
            // the rail points do not split a rail.
            const int komsu = 3;
            var bilesen = new Dictionary<long, int>();
            var parcalar = new List<List<int>>();
            var kuyruk = new Queue<long>();
            foreach (var anahtar in ray.Keys)
            {
                if (bilesen.ContainsKey(anahtar)) continue;
                int numara = parcalar.Count;
                var parca = new List<int>();
                parcalar.Add(parca);
                bilesen[anahtar] = numara;
                kuyruk.Enqueue(anahtar);
                while (kuyruk.Count > 0)
                {
                    long a = kuyruk.Dequeue();
                    parca.AddRange(ray[a]);
                    // Reverses Anahtar: the shift recovers cx, and the cast to int turns the low
                    // half back into a signed value, restoring a negative cy.
                    long cx = a >> 32, cy = (int)(a & 0xFFFFFFFFL);
                    for (int dy = -komsu; dy <= komsu; dy++)
                    for (int dx = -komsu; dx <= komsu; dx++)
                    {
                        long k = Anahtar(cx + dx, cy + dy);
                        if (ray.ContainsKey(k) && !bilesen.ContainsKey(k))
                        {
                            bilesen[k] = numara;
                            kuyruk.Enqueue(k);
                        }
                    }
                }
            }

            var rayOrnekleri = new List<RayOrnegi>();
            for (int i = 0; i < parcalar.Count; i++)
                rayOrnekleri.AddRange(KabaRayOrnekleri(b, parcalar[i], i, ayar.Aralik));

            // Samples are hashed into 2 m cells so that each pairing search only scans the 3 × 3
            // cells around a sample.
            var hucreler = new Dictionary<long, List<RayOrnegi>>();
            foreach (var o in rayOrnekleri)
            {
                long anahtar = Anahtar((long)Math.Floor(o.X / 2), (long)Math.Floor(o.Y / 2));
                if (!hucreler.TryGetValue(anahtar, out var grup))
                    hucreler[anahtar] = grup = new List<RayOrnegi>();
                grup.Add(o);
            }

            foreach (var a in rayOrnekleri)
            {
                // Index 0 holds the best partner with a positive lateral offset (left of a's
                // direction), index 1 the best on the negative side. Among valid partners, the one
                // nearest along the track wins.
                var enIyi = new RayOrnegi[2];
                var enIyiMesafe = new double[] { double.MaxValue, double.MaxValue };
                long ax = (long)Math.Floor(a.X / 2);
                long ay = (long)Math.Floor(a.Y / 2);
                for (int dy = -1; dy <= 1; dy++)
                for (int dx = -1; dx <= 1; dx++)
                {
                    if (!hucreler.TryGetValue(Anahtar(ax + dx, ay + dy), out var adaylar)) continue;
                    foreach (var c in adaylar)
                    {
                        if (c.Parca == a.Parca) continue;
                        // The cross product of two unit directions is the sine of the angle
                        // between them, so pieces more than about 5.7 degrees apart are not
                        // paired.
                        if (Math.Abs(a.Ux * c.Uy - a.Uy * c.Ux) > 0.1) continue;
                        double ux = c.X - a.X, uy = c.Y - a.Y;
                        double boyuna = Math.Abs(ux * a.Ux + uy * a.Uy);
                        double yanal = -ux * a.Uy + uy * a.Ux;
                        double mutlakYanal = Math.Abs(yanal);
                        // A partner must sit between EsEnAz and EsEnFazla across a's direction and
                        // no more than one slice spacing along it.
                        if (mutlakYanal < ayar.EsEnAz || mutlakYanal > ayar.EsEnFazla || boyuna > ayar.Aralik) continue;
                        int taraf = yanal > 0 ? 0 : 1;
                        if (boyuna < enIyiMesafe[taraf])
                        {
                            enIyiMesafe[taraf] = boyuna;
                            enIyi[taraf] = c;
                        }
                    }
                }
                foreach (var c in enIyi)
                {
                    if (c == null) continue;
                    // The partner is projected onto the line through a perpendicular to a's
                    // direction, so the midpoint and spacing ignore any along-track offset.
                    // Example: a at (0, 0) heading (1, 0) and c at (0.4, 1.5) give tanjant 0.4 and
                    // the projection (0, 1.5). The resulting sample lies at (0, 0.75) with normal
                    // (0, 1) and Aralik 1.5.
                    double cx = c.X, cy = c.Y;
                    double tanjant = (cx - a.X) * a.Ux + (cy - a.Y) * a.Uy;
                    cx -= tanjant * a.Ux;
                    cy -= tanjant * a.Uy;
                    double dx = cx - a.X, dy = cy - a.Y;
                    double uzunluk = Math.Sqrt(dx * dx + dy * dy);
                    // When two samples pick each other, two axis samples arise at the same spot
                    // with opposite normals; Cerceveler uses the normal's sign to put each height
                    // on the correct side.
                    ornekler.Add(new EksenOrnegi
                    {
                        X = (a.X + cx) / 2, Y = (a.Y + cy) / 2,
                        ZSol = a.Z, ZSag = c.Z,
                        Nx = dx / uzunluk, Ny = dy / uzunluk,
                        Aralik = uzunluk,
                    });
                }
            }
            return ornekler;
        }

        /// <summary>
        /// Turns one connected piece into samples spaced by aralik along its principal axis. Pieces
        /// with fewer than 30 points, or shorter than aralik along that axis, give nothing.
        /// </summary>
        private static IEnumerable<RayOrnegi> KabaRayOrnekleri(LasBulutu b, List<int> noktalar, int parca, double aralik)
        {
            if (noktalar.Count < 30) yield break;
            double mx = 0, my = 0;
            foreach (int i in noktalar) { mx += b.X[i]; my += b.Y[i]; }
            mx /= noktalar.Count;
            my /= noktalar.Count;
            double k11 = 0, k22 = 0, k12 = 0;
            foreach (int i in noktalar)
            {
                double dx = b.X[i] - mx, dy = b.Y[i] - my;
                k11 += dx * dx; k22 += dy * dy; k12 += dx * dy;
            }
            // Principal direction from the 2 × 2 covariance: half of atan2(2·k12, k11 − k22) is
            // the angle of the eigenvector with the largest spread. The sign of the resulting
            // direction is arbitrary.
            double aci = 0.5 * Math.Atan2(2 * k12, k11 - k22);
            double ux = Math.Cos(aci), uy = Math.Sin(aci);
            var boyunlar = new double[noktalar.Count];
            double min = double.MaxValue, max = double.MinValue;
            for (int k = 0; k < noktalar.Count; k++)
            {
                int i = noktalar[k];
                boyunlar[k] = (b.X[i] - mx) * ux + (b.Y[i] - my) * uy;
                min = Math.Min(min, boyunlar[k]);
                max = Math.Max(max, boyunlar[k]);
            }
            if (max - min < aralik) yield break;
            // With an extent of exactly 3 m and aralik 1 there are 3 slices. The point at max
            // would compute index 3, so Math.Min puts it in the last slice.
            int dilim = (int)Math.Ceiling((max - min) / aralik);
            var gruplar = new List<int>[dilim];
            for (int k = 0; k < noktalar.Count; k++)
            {
                int d = Math.Min(dilim - 1, (int)((boyunlar[k] - min) / aralik));
                (gruplar[d] ??= new List<int>()).Add(k);
            }
            for (int d = 0; d < dilim; d++)
            {
                var g = gruplar[d];
                // Slices with fewer than 8 points are skipped, which leaves gaps in the sample
                // sequence.
                if (g == null || g.Count < 8) continue;
                var yanlar = g.Select(k => -(b.X[noktalar[k]] - mx) * uy + (b.Y[noktalar[k]] - my) * ux)
                    .OrderBy(v => v).ToList();
                var yukseklikler = g.Select(k => (double)b.Z[noktalar[k]]).OrderBy(z => z).ToList();
                // The median lateral offset places the sample across the piece with little effect
                // from stray points. The along-axis position is the slice mean, and Z is the
                // 98th-percentile height, close to the highest points of the slice.
                double yanal = yanlar[yanlar.Count / 2];
                double boyuna = g.Average(k => boyunlar[k]);
                yield return new RayOrnegi
                {
                    X = mx + boyuna * ux - yanal * uy,
                    Y = my + boyuna * uy + yanal * ux,
                    Z = yukseklikler[Math.Min(yukseklikler.Count - 1, (int)(yukseklikler.Count * 0.98))],
                    Ux = ux, Uy = uy, Parca = parca
                };
            }
        }

        /// <summary>
        /// Breadth-first grouping of axis samples. A sample joins when it is within mesafe of a
        /// sample already in the group and its offset along that sample's normal is at most
        /// yanalMesafe. Cells of size mesafe make the 3 × 3 neighbourhood cover the whole search
        /// radius, and each sample ends up in exactly one group.
        /// </summary>
        private static List<List<EksenOrnegi>> Gruplar(List<EksenOrnegi> ornekler, double mesafe, double yanalMesafe)
        {
            var gruplar = new List<List<EksenOrnegi>>();
            var kullanildi = new bool[ornekler.Count];
            var hucreler = new Dictionary<long, List<int>>();
            for (int i = 0; i < ornekler.Count; i++)
            {
                long anahtar = Anahtar((long)Math.Floor(ornekler[i].X / mesafe), (long)Math.Floor(ornekler[i].Y / mesafe));
                if (!hucreler.TryGetValue(anahtar, out var liste))
                    hucreler[anahtar] = liste = new List<int>();
                liste.Add(i);
            }
            var kuyruk = new Queue<int>();
            for (int baslangic = 0; baslangic < ornekler.Count; baslangic++)
            {
                if (kullanildi[baslangic]) continue;
                var grup = new List<EksenOrnegi>();
                kullanildi[baslangic] = true;
                kuyruk.Enqueue(baslangic);
                while (kuyruk.Count > 0)
                {
                    int i = kuyruk.Dequeue();
                    var ornek = ornekler[i];
                    grup.Add(ornek);
                    long cx = (long)Math.Floor(ornek.X / mesafe), cy = (long)Math.Floor(ornek.Y / mesafe);
                    for (int dy = -1; dy <= 1; dy++)
                    for (int dx = -1; dx <= 1; dx++)
                    {
                        if (!hucreler.TryGetValue(Anahtar(cx + dx, cy + dy), out var adaylar)) continue;
                        foreach (int j in adaylar)
                        {
                            if (kullanildi[j]) continue;
                            double fx = ornekler[j].X - ornek.X, fy = ornekler[j].Y - ornek.Y;
                            if (fx * fx + fy * fy > mesafe * mesafe) continue;
                            // The offset along the current sample's normal is its cross-track
                            // distance; capping it at yanalMesafe stops a group from spreading to
                            // a parallel track.
                            if (Math.Abs(fx * ornek.Nx + fy * ornek.Ny) > yanalMesafe) continue;
                            kullanildi[j] = true;
                            kuyruk.Enqueue(j);
                        }
                    }
                }
                gruplar.Add(grup);
            }
            return gruplar;
        }

        /// <summary>
        /// A resampled track run. It holds per-station centre position, unit tangent, arc length S
        /// and coarse left and right rail heights, plus half the mean rail spacing used to place
        /// each side's window.
        /// </summary>
        private sealed class Cerceve
        {
            public double[] X, Y, Tx, Ty, S, ZSol, ZSag;
            public double YariAralik;
            public int Sayi => X.Length;
        }

        /// <summary>
        /// Orients a group, bins its samples into along-track slices of ayar.Aralik, and yields one
        /// frame per stretch with no gap larger than ayar.EnFazlaBosluk. Groups with fewer than 2
        /// samples yield nothing.
        /// </summary>
        private static IEnumerable<Cerceve> Cerceveler(List<EksenOrnegi> grup,
            LasRayEksenAyarlari ayar, Func<double, double, double[]> referansYon)
        {
            if (grup.Count < 2) yield break;
            double ortalamaX = grup.Average(o => o.X), ortalamaY = grup.Average(o => o.Y);
            double sxx = 0, syy = 0, sxy = 0;
            foreach (var o in grup)
            {
                double x = o.X - ortalamaX, y = o.Y - ortalamaY;
                sxx += x * x; syy += y * y; sxy += x * y;
            }
            double aci = 0.5 * Math.Atan2(2 * sxy, sxx - syy);
            double tx = Math.Cos(aci), ty = Math.Sin(aci);
            var referans = referansYon?.Invoke(ortalamaX, ortalamaY);
            // With no reference direction, the tangent is flipped toward +Y when the run is closer
            // to north-south and toward +X otherwise, so left and right come out the same for a
            // given run.
            bool ileri = referans != null
                ? tx * referans[0] + ty * referans[1] >= 0
                : (Math.Abs(ty) >= Math.Abs(tx) ? ty >= 0 : tx >= 0);
            if (!ileri)
            {
                tx = -tx;
                ty = -ty;
            }

            var dilimler = new SortedDictionary<long, double[]>();
            foreach (var o in grup)
            {
                double boyuna = (o.X - ortalamaX) * tx + (o.Y - ortalamaY) * ty;
                // The sign of tangent × normal shows which side the partner lies on: positive
                // means the normal points left, so the partner's height (the ZSag field) becomes
                // the left rail height. This undoes the arbitrary pairing order from KabaEksenler.
                bool sinifZSagda = tx * o.Ny - ty * o.Nx > 0;
                double zSol = sinifZSagda ? o.ZSag : o.ZSol;
                double zSag = sinifZSagda ? o.ZSol : o.ZSag;
                // Each slice accumulates sums of X, Y, left Z, right Z and spacing plus a count;
                // the sums are averaged when the slices are read in ascending key order.
                long d = (long)Math.Floor(boyuna / ayar.Aralik);
                if (!dilimler.TryGetValue(d, out var biriken))
                    dilimler[d] = biriken = new double[6];
                biriken[0] += o.X; biriken[1] += o.Y; biriken[2] += zSol; biriken[3] += zSag; biriken[4] += o.Aralik; biriken[5]++;
            }
            var parca = new List<double[]>();
            long oncekiAnahtar = long.MinValue;
            foreach (var dilim in dilimler)
            {
                // Key differences include skipped slices. With Aralik 1 and EnFazlaBosluk 3, keys
                // 4 and 8 are 4 m apart and start a new frame, while keys 4 and 7 stay together.
                if (parca.Count > 0 && (dilim.Key - oncekiAnahtar) * ayar.Aralik > ayar.EnFazlaBosluk)
                {
                    var c = CerceveKur(parca, tx, ty, ayar);
                    if (c != null) yield return c;
                    parca.Clear();
                }
                oncekiAnahtar = dilim.Key;
                double sayi = dilim.Value[5];
                parca.Add(new[] { dilim.Value[0] / sayi, dilim.Value[1] / sayi,
                    dilim.Value[2] / sayi, dilim.Value[3] / sayi, dilim.Value[4] / sayi });
            }
            var son = CerceveKur(parca, tx, ty, ayar);
            if (son != null) yield return son;
        }

        /// <summary>
        /// Resamples averaged slice rows into n evenly spaced stations and fits a local line at
        /// each one; returns null for fewer than 2 rows.
        /// </summary>
        private static Cerceve CerceveKur(List<double[]> parca, double tx, double ty, LasRayEksenAyarlari ayar)
        {
            if (parca.Count < 2) return null;
            double x0 = parca[0][0], y0 = parca[0][1];
            // Rows are expressed in a local frame anchored at the first row: tler along the group
            // direction, nler across it to the left.
            double[] tler = parca.Select(p => (p[0] - x0) * tx + (p[1] - y0) * ty).ToArray();
            double[] nler = parca.Select(p => -(p[0] - x0) * ty + (p[1] - y0) * tx).ToArray();
            double[] zSol = parca.Select(p => p[2]).ToArray();
            double[] zSag = parca.Select(p => p[3]).ToArray();
            var secim = Enumerable.Range(0, parca.Count).ToList();

            double min = tler.Min(), max = tler.Max();
            // The station count follows the span. A 10 m span with Aralik 1 gives n = 11 and a 1 m
            // step, while a span under half a step still gives 2 stations.
            int n = Math.Max(2, (int)Math.Round((max - min) / ayar.Aralik) + 1);
            double adim = (max - min) / (n - 1);
            var cer = new Cerceve
            {
                X = new double[n], Y = new double[n], Tx = new double[n],
                Ty = new double[n], S = new double[n],
                ZSol = new double[n], ZSag = new double[n]
            };
            for (int k = 0; k < n; k++)
            {
                double t = min + k * adim;
                // Rows within 3 m along the track feed the local fit; if fewer than 4 qualify, the
                // 8 nearest rows are used, so sparse ends still get a fit.
                var secili = secim.Where(j => Math.Abs(tler[j] - t) <= 3).ToList();
                if (secili.Count < 4)
                    secili = secim.OrderBy(j => Math.Abs(tler[j] - t)).Take(8).ToList();
                // Uydur returns the fitted value at t and the slope. The lateral slope tilts the
                // tangent, so each station's direction follows curvature rather than the single
                // group direction.
                Uydur(secili, tler, nler, t, out double sapma, out double egim);
                Uydur(secili, tler, zSol, t, out double zSolSeviye, out _);
                Uydur(secili, tler, zSag, t, out double zSagSeviye, out _);
                cer.X[k] = x0 + t * tx - sapma * ty;
                cer.Y[k] = y0 + t * ty + sapma * tx;
                // The vector is the group direction plus egim times its left normal, normalised;
                // for example, egim 0.1 turns the tangent about 5.7 degrees to the left.
                double dx = tx - egim * ty, dy = ty + egim * tx;
                double boy = Math.Sqrt(dx * dx + dy * dy);
                cer.Tx[k] = dx / boy; cer.Ty[k] = dy / boy;
                cer.ZSol[k] = zSolSeviye;
                cer.ZSag[k] = zSagSeviye;
                // S is the cumulative chord length between station centres and serves as the
                // coordinate for smoothing in HatHesapla.
                cer.S[k] = k == 0 ? 0 : cer.S[k - 1] + Math.Sqrt(
                    Math.Pow(cer.X[k] - cer.X[k - 1], 2) + Math.Pow(cer.Y[k] - cer.Y[k - 1], 2));
            }
            // YariAralik is half the mean rail spacing of the rows, so each side's window is
            // centred on the expected rail.
            cer.YariAralik = parca.Average(p => p[4]) / 2;
            return cer;
        }

        /// <summary>
        /// Points collected for one side at one station: their point indices, along-track offset T,
        /// outward lateral offset U from the expected rail position, height Z, and the coarse
        /// height the window was built around.
        /// </summary>
        private sealed class Pencere
        {
            public int[] Sira;
            public float[] T, U, Z;
            public double KabaZ;
        }

        /// <summary>
        /// Collects points for side taraf (0 left, 1 right) at station k. The window is
        /// ayar.Pencere long along the tangent and 0.15 m wide on either side of the expected rail.
        /// It spans heights from 0.32 m below the coarse height to PencereUstu above it.
        /// </summary>
        private static Pencere PencereTopla(LasBulutu b, NoktaDizini dizin, Cerceve cer, int k, int taraf, LasRayEksenAyarlari ayar)
        {
            double mx = cer.X[k], my = cer.Y[k], tx = cer.Tx[k], ty = cer.Ty[k];
            double nx = -ty, ny = tx;
            // isaret makes U positive away from the track centre on both sides: on the right,
            // offset is −YariAralik, and the sign flip turns a more negative lateral offset into a
            // larger U. BasBul and YanYuzu can then treat both rails alike, with negative U toward
            // the gauge side.
            int isaret = taraf == 0 ? 1 : -1;
            double offset = isaret * cer.YariAralik;
            double kabaZ = taraf == 0 ? cer.ZSol[k] : cer.ZSag[k];
            double cx = mx + nx * offset, cy = my + ny * offset;
            var sira = new List<int>();
            var tler = new List<float>(); var ulerListesi = new List<float>(); var zler = new List<float>();
            double yariPencere = ayar.Pencere / 2;
            // The grid query returns every point in cells overlapping the square; the tests below
            // keep only those inside the rotated window.
            foreach (int i in dizin.Kare(cx, cy, yariPencere + 0.2))
            {
                double dx = b.X[i] - mx, dy = b.Y[i] - my;
                double t = dx * tx + dy * ty;
                if (Math.Abs(t) > yariPencere) continue;
                double u = isaret * (dx * nx + dy * ny - offset);
                if (Math.Abs(u) > 0.15) continue;
                float z = b.Z[i];
                if (z < kabaZ - 0.32 || z > kabaZ + PencereUstu) continue;
                sira.Add(i); tler.Add((float)t); ulerListesi.Add((float)u); zler.Add(z);
            }
            return new Pencere { Sira = sira.ToArray(), T = tler.ToArray(), U = ulerListesi.ToArray(), Z = zler.ToArray(), KabaZ = kabaZ };
        }

        /// <summary>
        /// Result of the head search on one window: whether a head was found, its centre U and its
        /// height Z at T = 0. It also holds the height slope along T and the U of the gauge-side
        /// face.
        /// </summary>
        private sealed class RayBasi
        {
            public bool Gecerli;
            public double U, Z, Egim, IcYuz;
        }

        /// <summary>
        /// Finds the rail head in a window by scanning candidate head centres across U. Heights are
        /// reduced to a grid of top heights per 0.05 m slice in T and 0.002 m bin in U. For each
        /// candidate, a line is fitted through per-slice top heights near it and scored by how many
        /// slices lie within 4 mm, provided one side is at least 10 mm lower. Windows with fewer
        /// than 50 points give an invalid result.
        /// </summary>
        private static RayBasi BasBul(Pencere p, LasRayEksenAyarlari ayar)
        {
            var sonuc = new RayBasi();
            if (p == null || p.U.Length < 50) return sonuc;
            double yariPencere = ayar.Pencere / 2;
            int dilimSayisi = Math.Max(4, (int)Math.Ceiling(ayar.Pencere / HucreM));
            const int UdilimMetre = 150;
            var enUst = new float[UdilimMetre * dilimSayisi];
            for (int i = 0; i < enUst.Length; i++) enUst[i] = float.NaN;
            for (int i = 0; i < p.U.Length; i++)
            {
                // U bins run from −0.15 to 0.15 in 2 mm steps, 150 bins in all, matching the
                // window width from PencereTopla; values at the limits are clamped into the end
                // bins.
                int iu = Math.Min(UdilimMetre - 1, Math.Max(0, (int)((p.U[i] - -0.15) / 0.002)));
                int it = Math.Min(dilimSayisi - 1, Math.Max(0, (int)((p.T[i] + yariPencere) / HucreM)));
                int hedef = it * UdilimMetre + iu;
                if (float.IsNaN(enUst[hedef]) || p.Z[i] > enUst[hedef]) enUst[hedef] = p.Z[i];
            }
            var dilimT = new double[dilimSayisi];
            for (int i = 0; i < dilimSayisi; i++) dilimT[i] = -yariPencere + (i + 0.5) * HucreM;
            // Highest top height over U bins c0 to c1 of slice d, clipped to the grid, or NaN if
            // all of them are empty.
            float Gid(int d, int c0, int c1)
            {
                float enyuksek = float.NaN;
                for (int c = Math.Max(0, c0); c <= Math.Min(UdilimMetre - 1, c1); c++)
                {
                    float v = enUst[d * UdilimMetre + c];
                    if (float.IsNaN(v)) continue;
                    if (float.IsNaN(enyuksek) || v > enyuksek) enyuksek = v;
                }
                return enyuksek;
            }
            // Candidate centres are bins 24 to 125, which gives 102 candidates, each at least 24
            // bins (48 mm) from either edge of the grid.
            int gerilim = 24;
            int degerSayisi = (125 - gerilim) / 1 + 1;
            var puan = new double[degerSayisi];
            var z0 = new double[degerSayisi];
            var egim = new double[degerSayisi];
            var secim = new List<int>();
            var degerler = new double[dilimSayisi];
            var gecerli = new bool[dilimSayisi];
            int? enIyi = null;
            // Neighbouring candidates count as the same head when their score is within 0.1 of the
            // best and their line height within 4 mm. Candidates skipped in the loop keep score 0
            // and so end the run.
            bool EnIyiyleAyni(int a) => puan[a] >= puan[enIyi.Value] - 0.1 && Math.Abs(z0[a] - z0[enIyi.Value]) <= 0.004;
            for (int s = 0; s < degerSayisi; s++)
            {
                int c0 = gerilim + s;
                secim.Clear();
                for (int d = 0; d < dilimSayisi; d++)
                {
                    // Each candidate takes the highest point within ±3 bins (±6 mm) of its centre
                    // in every slice, a 14 mm wide band.
                    float v = Gid(d, c0 - 3, c0 + 3);
                    gecerli[d] = !float.IsNaN(v);
                    degerler[d] = v;
                    if (gecerli[d]) secim.Add(d);
                }
                // A line needs data in at least half the slices. The first fit is then refined
                // using only slices within 4 mm of it, and at least 3 are required.
                if (secim.Count < dilimSayisi / 2) continue;
                Uydur(secim, dilimT, degerler, 0, out double a0As, out double a1As);
                var kesin = secim.Where(d => Math.Abs(degerler[d] - (a0As + a1As * dilimT[d])) <= 0.004).ToList();
                if (kesin.Count < 3) continue;
                Uydur(kesin, dilimT, degerler, 0, out double a0, out double a1);
                if (a0 > p.KabaZ + PencereUstu - 0.05) continue;
                int eslesen = secim.Count(d => Math.Abs(degerler[d] - (a0 + a1 * dilimT[d])) <= 0.004);
                bool aciklikKontrolu = false;
                // The side check looks 25 to 45 bins (50–90 mm) to each side of the candidate. It
                // passes on the first side where the median residual to the head line is 10 mm or
                // more below it, or where fewer than half the slices have data.
                for (int yon = -1; yon <= 1 && !aciklikKontrolu; yon += 2)
                {
                    var artik = new List<double>();
                    for (int d = 0; d < dilimSayisi; d++)
                    {
                        float v = yon < 0 ? Gid(d, c0 - 45, c0 - 25) : Gid(d, c0 + 25, c0 + 45);
                        if (!float.IsNaN(v)) artik.Add(v - (a0 + a1 * dilimT[d]));
                    }
                    if (artik.Count < dilimSayisi / 2) { aciklikKontrolu = true; continue; }
                    artik.Sort();
                    aciklikKontrolu = artik[artik.Count / 2] <= -0.01;
                }
                if (!aciklikKontrolu) continue;
                puan[s] = eslesen / (double)dilimSayisi; z0[s] = a0; egim[s] = a1;
                // Ties in score go to the higher line.
                if (enIyi == null || puan[s] > puan[enIyi.Value] + 1e-9
                    || (Math.Abs(puan[s] - puan[enIyi.Value]) < 1e-9 && a0 > z0[enIyi.Value])) enIyi = s;
            }
            if (enIyi == null || puan[enIyi.Value] < 0.5) return sonuc;

            int basla = enIyi.Value, son = enIyi.Value;
            while (basla > 0 && EnIyiyleAyni(basla - 1)) basla--;
            while (son < degerSayisi - 1 && EnIyiyleAyni(son + 1)) son++;

            sonuc.Gecerli = true;
            // The head centre is the middle of the run of equivalent candidates, converted back to
            // metres. With basla = son = 26, the centre bin is 50 and U = −0.15 + 50.5 · 0.002 =
            // −0.049.
            sonuc.U = -0.15 + (gerilim + (basla + son) / 2.0 * 1 + 0.5) * 0.002;
            sonuc.Z = z0[enIyi.Value];
            sonuc.Egim = egim[enIyi.Value];
            double mantarYari = ayar.MantarYariGenisligi;
            // Each measured face must lie within 12 mm of U ∓ MantarYariGenisligi, or it is
            // discarded. If both faces pass and their distance is between 10 mm under and 8 mm
            // over the full head width, U becomes their midpoint. Otherwise the closer single face
            // sets U and the other face is dropped.
            double sol = YanYuzu(p, sonuc, -1, ayar), sag = YanYuzu(p, sonuc, +1, ayar);
            double solAnlaşm = Math.Abs(sonuc.U - sol - mantarYari);
            double sagAnlaşm = Math.Abs(sag - sonuc.U - mantarYari);
            if (solAnlaşm > 0.012) sol = double.NaN;
            if (sagAnlaşm > 0.012) sag = double.NaN;
            if (!double.IsNaN(sol) && !double.IsNaN(sag)
                && sag - sol >= 2 * mantarYari - 0.01 && sag - sol <= 2 * mantarYari + 0.008)
                sonuc.U = (sol + sag) / 2;
            else if (!double.IsNaN(sol) && (double.IsNaN(sag) || solAnlaşm <= sagAnlaşm)) { sonuc.U = sol + mantarYari; sag = double.NaN; }
            else if (!double.IsNaN(sag)) { sonuc.U = sag - mantarYari; sol = double.NaN; }
            // Without a measured gauge-side face, IcYuz falls back to the head centre minus half
            // the head width.
            sonuc.IcYuz = !double.IsNaN(sol) ? sol : sonuc.U - mantarYari;
            return sonuc;
        }

        /// <summary>
        /// Measures one side face of the head, where yon −1 is the gauge side and +1 the outer
        /// side. For a depth below the head line, Konum takes points within 3 mm of that depth
        /// lying 18 to 58 mm from the centre on that side. It needs at least 8 such points and
        /// returns their near-outermost lateral position.
        /// </summary>
        private static double YanYuzu(Pencere p, RayBasi bas, int yon, LasRayEksenAyarlari ayar)
        {
            double Konum(double derinlik)
            {
                var adaylar = new List<float>();
                for (int i = 0; i < p.U.Length; i++)
                {
                    double taban = bas.Z + bas.Egim * p.T[i];
                    double y = p.Z[i] - taban;
                    double d = yon * (p.U[i] - bas.U);
                    if (Math.Abs(y + derinlik) <= 0.003 && d >= 0.018 && d <= 0.058) adaylar.Add((float)(yon * p.U[i]));
                }
                if (adaylar.Count < 8) return double.NaN;
                adaylar.Sort();
                // Candidates are sorted by outward distance and roughly the 95th percentile is
                // taken, so the outermost 5 % are ignored; with 40 candidates, index 37 is used.
                // Multiplying by yon restores the signed U.
                return yon * adaylar[adaylar.Count - 1 - adaylar.Count / 20];
            }
            // The face must be found at both ayar.AciklikDerinligi and 0.03 m below the head, with
            // the two positions agreeing within 5 mm; otherwise NaN is returned.
            double yuzey25 = Konum(ayar.AciklikDerinligi), yuzey30 = Konum(0.03);
            if (double.IsNaN(yuzey25) || double.IsNaN(yuzey30) || Math.Abs(yuzey25 - yuzey30) > 0.005)
                return double.NaN;
            return yuzey25;
        }

        /// <summary>
        /// Builds one track line from a frame. It finds the head on both sides at every station,
        /// converts window offsets into lateral offsets from the frame centre and smooths them
        /// along S. It then checks the mean gauge, optionally marks head and foot points, and emits
        /// the left, right and axis polylines. Returns null when a side has fewer than 2 valid
        /// stations, the gauge check fails, or fewer than 2 stations have both rails.
        /// </summary>
        private static LasRayHatti HatHesapla(LasBulutu b, NoktaDizini dizin, Cerceve cer, LasRayEksenAyarlari ayar,
            bool[] mantarMi, bool[] dokunuldu)
        {
            int n = cer.Sayi;
            var pencere = new Pencere[2][];
            var baslar = new RayBasi[2][];
            for (int t = 0; t < 2; t++)
            {
                int taraf = t;
                pencere[t] = new Pencere[n];
                baslar[t] = new RayBasi[n];
                // Stations run in parallel; each iteration writes only its own slot k of this
                // side's arrays.
                System.Threading.Tasks.Parallel.For(0, n, k =>
                {
                    pencere[taraf][k] = PencereTopla(b, dizin, cer, k, taraf, ayar);
                    baslar[taraf][k] = BasBul(pencere[taraf][k], ayar);
                });
                if (baslar[t].Count(o => o.Gecerli) < 2) return null;
            }

            var mantar = new double[2][]; var icYuz = new double[2][]; var z = new double[2][];
            for (int taraf = 0; taraf < 2; taraf++)
            {
                mantar[taraf] = new double[n]; icYuz[taraf] = new double[n]; z[taraf] = new double[n];
                int isaret = taraf == 0 ? 1 : -1;
                double offset = isaret * cer.YariAralik;
                for (int k = 0; k < n; k++)
                {
                    var rb = baslar[taraf][k];
                    if (!rb.Gecerli)
                    {
                        mantar[taraf][k] = icYuz[taraf][k] = z[taraf][k] = double.NaN;
                        continue;
                    }
                    // Inverts the window mapping U = isaret · (lateral − offset), giving a lateral
                    // offset from the frame centre that is positive to the left. Example: on the
                    // right, with YariAralik 0.75 and U −0.02, the head centre lies at −0.75 +
                    // 0.02 = −0.73.
                    mantar[taraf][k] = offset + isaret * rb.U;
                    icYuz[taraf][k] = offset + isaret * rb.IcYuz;
                    z[taraf][k] = rb.Z;
                }
                // Duzgunlestir also fills NaN stations wherever a valid value lies within
                // ayar.Duzeltme along S, so stations without a detected head can still be used
                // below.
                mantar[taraf] = Duzgunlestir(cer.S, mantar[taraf], ayar.Duzeltme, 0.003);
                icYuz[taraf] = Duzgunlestir(cer.S, icYuz[taraf], ayar.Duzeltme, 0.003);
                z[taraf] = Duzgunlestir(cer.S, z[taraf], ayar.Duzeltme, 0.004);
            }

            var sapmalar = Enumerable.Range(0, n)
                .Where(k => !double.IsNaN(mantar[0][k]) && !double.IsNaN(mantar[1][k]))
                .Select(k => mantar[0][k] - mantar[1][k]).ToList();
            // mantar[0] − mantar[1] is the distance between head centres, since left offsets are
            // positive and right ones negative. Its mean over stations with both sides must be
            // within RayAraligiToleransi of RayAraligi.
            if (sapmalar.Count < 2 || Math.Abs(sapmalar.Average() - ayar.RayAraligi) > ayar.RayAraligiToleransi)
                return null;

            // Every point of every window is flagged as touched, whether or not it gets marked.
            // Hesapla can therefore reclassify touched rail-class points that were not matched.
            if (mantarMi != null)
                for (int taraf = 0; taraf < 2; taraf++)
                {
                    int isaret = taraf == 0 ? 1 : -1;
                    double offset = isaret * cer.YariAralik;
                    for (int k = 0; k < n; k++)
                    {
                        var p = pencere[taraf][k];
                        if (p == null || double.IsNaN(mantar[taraf][k]) || double.IsNaN(z[taraf][k])) continue;
                        // Converts the smoothed lateral offset back to the window's U coordinate.
                        double u = isaret * (mantar[taraf][k] - offset);
                        // The slope comes from the raw head result and the height from the
                        // smoothed value; stations with an invalid raw head use a flat line.
                        double egim = baslar[taraf][k].Gecerli ? baslar[taraf][k].Egim : 0;
                        for (int j = 0; j < p.Sira.Length; j++)
                        {
                            int i = p.Sira[j];
                            dokunuldu[i] = true;
                            double enlemesi = Math.Abs(p.U[j] - u);
                            double yukseklik = p.Z[j] - (z[taraf][k] + egim * p.T[j]);
                            // Points more than 12 mm above the head line, or deeper than
                            // RayYuksekligi below it, are ignored. The rest count as rail when
                            // they are within the head half-width plus 8 mm of the centre. They
                            // also count when they lie in the bottom 30 mm and within the foot
                            // half-width plus 3 mm.
                            if (yukseklik > 0.012 || yukseklik < -ayar.RayYuksekligi) continue;
                            bool mantarSinifi = enlemesi <= ayar.MantarYariGenisligi + 0.008;
                            if (mantarSinifi || (yukseklik <= -ayar.RayYuksekligi + 0.03
                                && enlemesi <= ayar.AyakYariGenisligi + 0.003)) mantarMi[i] = true;
                        }
                    }
                }

            var hat = new LasRayHatti();
            double toplami = 0, toplamiAralik = 0, enAz = double.MaxValue, enCok = double.MinValue;
            int say = 0;
            // EksenMesafesi sets how far the left and right output lines are placed from the
            // centre along the station normal.
            double m = ayar.EksenMesafesi;
            for (int k = 0; k < n; k++)
            {
                if (double.IsNaN(mantar[0][k]) || double.IsNaN(mantar[1][k]) ||
                    double.IsNaN(z[0][k]) || double.IsNaN(z[1][k])) continue;
                double nx = -cer.Ty[k], ny = cer.Tx[k];
                // The centre lies midway between the two gauge-side faces when both exist,
                // otherwise midway between the head centres.
                double uzayAraligi = !double.IsNaN(icYuz[0][k]) && !double.IsNaN(icYuz[1][k])
                    ? (icYuz[0][k] + icYuz[1][k]) / 2 : (mantar[0][k] + mantar[1][k]) / 2;
                // Frame coordinates are relative to the cloud origin; adding OrijinX and OrijinY
                // gives absolute output coordinates.
                double ex = cer.X[k] + b.OrijinX, ey = cer.Y[k] + b.OrijinY;
                hat.Sol.Add(new[] { ex + nx * (uzayAraligi + m), ey + ny * (uzayAraligi + m), z[0][k] });
                hat.Sag.Add(new[] { ex + nx * (uzayAraligi - m), ey + ny * (uzayAraligi - m), z[1][k] });
                // The axis height is the lower of the two rail heights.
                hat.Eksen.Add(new[] { ex + nx * uzayAraligi, ey + ny * uzayAraligi, Math.Min(z[0][k], z[1][k]) });
                toplami += mantar[0][k] - mantar[1][k];
                if (!double.IsNaN(icYuz[0][k]) && !double.IsNaN(icYuz[1][k]))
                {
                    double aralik = icYuz[0][k] - icYuz[1][k];
                    toplamiAralik += aralik;
                    enAz = Math.Min(enAz, aralik); enCok = Math.Max(enCok, aralik);
                }
                say++;
            }
            if (say < 2) return null;
            hat.OrtalamaRayAraligi = toplami / say;
            hat.OrtalamaHatAcikligi = toplamiAralik / say;
            // When no station had both gauge-side faces, EnAzHatAcikligi and EnFazlaHatAcikligi
            // stay at double.MaxValue and double.MinValue.
            hat.EnAzHatAcikligi = enAz; hat.EnFazlaHatAcikligi = enCok;
            // Boy is the horizontal length of the axis polyline; heights are not included.
            for (int k = 1; k < hat.Eksen.Count; k++)
                hat.Boy += Math.Sqrt(Math.Pow(hat.Eksen[k][0] - hat.Eksen[k - 1][0], 2) + Math.Pow(hat.Eksen[k][1] - hat.Eksen[k - 1][1], 2));
            return hat;
        }

        /// <summary>
        /// Robust local linear smoothing along s. At each station, valid values within yariPencere
        /// are fitted by a line centred there. With at least 4 values, those whose residual exceeds
        /// max(enAzTolerans, 3 × median residual) are dropped and the line is refitted once. The
        /// intercept is the result, which is NaN only when the window holds no valid value.
        /// </summary>
        private static double[] Duzgunlestir(double[] s, double[] deger, double yariPencere, double enAzTolerans)
        {
            int n = s.Length;
            var sonuc = new double[n];
            for (int k = 0; k < n; k++)
            {
                var secim = new List<int>();
                for (int i = 0; i < n; i++)
                    if (!double.IsNaN(deger[i]) && Math.Abs(s[i] - s[k]) <= yariPencere) secim.Add(i);
                if (secim.Count == 0) { sonuc[k] = double.NaN; continue; }
                for (int iterasyon = 0; iterasyon < 2; iterasyon++)
                {
                    Uydur(secim, s, deger, s[k], out double a0, out double a1);
                    if (iterasyon == 1 || secim.Count < 4) { sonuc[k] = a0; break; }
                    var artiklar = secim.Select(j => Math.Abs(deger[j] - (a0 + a1 * (s[j] - s[k])))).OrderBy(x => x).ToList();
                    double tolerans = Math.Max(enAzTolerans, 3 * artiklar[artiklar.Count / 2]);
                    var yeniSecim = secim.Where(j => Math.Abs(deger[j] - (a0 + a1 * (s[j] - s[k]))) <= tolerans).ToList();
                    // Outlier removal is skipped when it would leave fewer than 2 values, and the
                    // second pass then refits the unchanged selection.
                    if (yeniSecim.Count >= 2) secim = yeniSecim;
                    sonuc[k] = a0;
                }
            }
            return sonuc;
        }

        /// <summary>
        /// Least-squares line through (s[j] − s0, deger[j]) for the selected indices: a0 is the
        /// value at s0 and a1 the slope. With fewer than 2 points, or all s equal, the mean is
        /// returned with zero slope. Example: points (0, 1) and (2, 3) with s0 = 1 give a0 = 2 and
        /// a1 = 1.
        /// </summary>
        private static void Uydur(List<int> secim, double[] s, double[] deger, double s0, out double a0, out double a1)
        {
            double t = 0, o = 0, t2 = 0, to = 0;
            foreach (int j in secim)
            {
                double ds = s[j] - s0;
                t += ds; o += deger[j]; t2 += ds * ds; to += ds * deger[j];
            }
            int say = secim.Count;
            double det = say * t2 - t * t;
            if (say < 2 || Math.Abs(det) < 1e-12) { a0 = o / say; a1 = 0; return; }
            a1 = (say * to - t * o) / det;
            a0 = (o - a1 * t) / say;
        }

        /// <summary>
        /// Writes each line's left and right rails, plus the axis if eksenDeYaz is set, as 3D
        /// polylines on three coloured layers. Point lists with fewer than 2 points are skipped,
        /// and netDxf's Save writes the document to dosya.
        /// </summary>
        public static void DxfKaydet(List<LasRayHatti> hatlar, string dosya, bool eksenDeYaz)
        {
            var belge = new DxfDocument();
            void Yaz(List<double[]> noktalar, Layer tabaka)
            {
                if (noktalar.Count < 2) return;
                var liste = belge.Entities;
                var poly = new Polyline3D(noktalar.Select(p => new Vector3(p[0], p[1], p[2])).ToList());
                poly.Layer = tabaka;
                liste.Add(poly);
            }
            var sol = new Layer("RAY_SOL") { Color = AciColor.Red };
            var sag = new Layer("RAY_SAG") { Color = AciColor.Blue };
            var eksen = new Layer("HAT_EKSENI") { Color = AciColor.Green };
            foreach (var h in hatlar)
            {
                Yaz(h.Sol, sol);
                Yaz(h.Sag, sag);
                if (eksenDeYaz) Yaz(h.Eksen, eksen);
            }
            belge.Save(dosya);
        }

        /// <summary>
        /// Grid index over all points in compressed form: _bas[h] to _bas[h + 1] delimits the part
        /// of _sira holding the point indices of cell h, filled by a counting sort. Bounds are
        /// shifted by the origin to match the origin-relative point coordinates.
        /// </summary>
        private sealed class NoktaDizini
        {
            private readonly double _hucre, _minX, _minY;
            private readonly int _nx, _ny;
            private readonly int[] _bas, _sira;

            public NoktaDizini(LasBulutu b, double hucre)
            {
                _hucre = hucre; _minX = b.MinX - b.OrijinX; _minY = b.MinY - b.OrijinY;
                _nx = (int)((b.MaxX - b.MinX) / hucre) + 1;
                _ny = (int)((b.MaxY - b.MinY) / hucre) + 1;
                var sayac = new int[_nx * _ny];
                var hucresi = new int[b.Sayi];
                for (int i = 0; i < b.Sayi; i++)
                {
                    int h = Hucre(b.X[i], b.Y[i]);
                    hucresi[i] = h; sayac[h]++;
                }
                _bas = new int[_nx * _ny + 1];
                for (int h = 0; h < sayac.Length; h++) _bas[h + 1] = _bas[h] + sayac[h];
                _sira = new int[b.Sayi];
                var sayacKopya = (int[])_bas.Clone();
                // Second pass of the counting sort: sayacKopya starts at each cell's first slot
                // and advances as points are placed, so points keep their original order within a
                // cell.
                for (int i = 0; i < b.Sayi; i++) _sira[sayacKopya[hucresi[i]]++] = i;
            }

            private int Hucre(double x, double y)
            {
                // Coordinates outside the bounds are clamped into the edge cells.
                int cx = Math.Min(_nx - 1, Math.Max(0, (int)((x - _minX) / _hucre)));
                int cy = Math.Min(_ny - 1, Math.Max(0, (int)((y - _minY) / _hucre)));
                return cy * _nx + cx;
            }

            /// <summary>
            /// Yields every point in the cells overlapping the axis-aligned square of half-side
            /// yaricap around (x, y); callers must filter by exact position themselves.
            /// </summary>
            public IEnumerable<int> Kare(double x, double y, double yaricap)
            {
                int x0 = Math.Max(0, (int)((x - yaricap - _minX) / _hucre));
                int x1 = Math.Min(_nx - 1, (int)((x + yaricap - _minX) / _hucre));
                int y0 = Math.Max(0, (int)((y - yaricap - _minY) / _hucre));
                int y1 = Math.Min(_ny - 1, (int)((y + yaricap - _minY) / _hucre));
                for (int cy = y0; cy <= y1; cy++)
                    for (int cx = x0; cx <= x1; cx++)
                    {
                        int h = cy * _nx + cx;
                        for (int j = _bas[h]; j < _bas[h + 1]; j++) yield return _sira[j];
                    }
            }
        }
    }
}
