/*
 * Builds a route object from a deserialized LandXML alignment. Horizontal CoordGeom items become
 * chained parts, ProfAlign items become vertical points, the cant block becomes a cant table and
 * each ProfSurf point list becomes a surface long-section. Parts are chained through a running end
 * point and heading, so each part starts where GuzergahNesnesi.ParcaKonumu puts the previous one's
 * end. The file's own start coordinates are used for the first part, for the part's heading and
 * for parts that begin away from that end. Hesapla runs once every list is filled.
 */
using System;
using System.Globalization;
using System.Linq;
using Common;
using Common.Enum;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// LandXML güzergahından (yatay geometri, düşey profil, dever ve profil yüzeyleri) güzergah nesnesi kurar.
    /// Koordinatlar LandXML'deki gibi "Kuzey Doğu" sırasındadır; nesnede X doğu, Y kuzeydir.
    /// </summary>
    public static class GuzergahCizici
    {
        /// <summary>Ardışık iki öğe arasında bundan küçük doğrultu farkı koordinat yuvarlamasıdır: öğeler teğet sayılır (rad).</summary>
        internal const double TegetToleransi = 1e-4;

        /// <summary>Bir öğenin başı önceki öğenin sonundan bundan fazla uzaksa güzergah orada kopuktur (m).</summary>
        private const double KopuklukToleransi = 0.01;

        /// <summary>Dosyadaki güzergahı nesneye çevirir; dosyada güzergah yoksa null.</summary>
        public static GuzergahNesnesi GuzergahOlustur(LandXML xml)
        {
            // A null document, a missing Alignments block or no alignment all give null rather
            // than throwing.
            var alignment = xml?.Alignments?.Alignment;
            if (alignment == null) return null;

            var guzergah = new GuzergahNesnesi { Ad = alignment.name ?? "", BaslangicKm = (double)alignment.staStart };
            // Running end point and end heading of the last added part; they give the fallback
            // heading for the next file item and the start of the next contiguous part.
            double x = 0, y = 0, aci = 0;
            foreach (object oge in alignment.CoordGeom?.Items ?? new object[0])
            {
                var parca = ParcaOlustur(oge, aci, out double[] bas, out double basAcisi);
                if (parca == null) continue;
                // A part whose start coordinates can't be read begins at the previous end, so it
                // is never taken for a gap.
                bas = bas ?? new[] { x, y };
                // The first kept part fixes the alignment's start point and heading straight from
                // the file.
                if (guzergah.Parcalar.Count == 0)
                {
                    guzergah.BaslangicX = bas[0]; guzergah.BaslangicY = bas[1]; guzergah.BaslangicAcisi = basAcisi;
                    x = bas[0]; y = bas[1];
                }
                else if (Math.Abs(bas[0] - x) > KopuklukToleransi || Math.Abs(bas[1] - y) > KopuklukToleransi)
                {
                    // Kopuk güzergah: parça dosyadaki yerinde sabitlenir (ara bağlantı).
                    parca.Sabit = true; parca.AraBaglanti = true;
                    // The running end jumps to the file position, so following parts chain from
                    // here and not from the far side of the gap.
                    parca.SabitX = bas[0]; parca.SabitY = bas[1]; parca.SabitAci = basAcisi;
                    x = bas[0]; y = bas[1];
                }
                else
                {
                    // The kink is the file heading minus the previous end heading, wrapped by
                    // AciyiSar; for example 0.00005 rad counts as rounding and becomes 0, so the
                    // part is tangent. The start heading is then rebuilt as previous end plus
                    // kink, so file rounding does not build up along the chain.
                    double kirik = GuzergahNesnesi.AciyiSar(basAcisi - aci);
                    parca.KirikAcisi = Math.Abs(kirik) < TegetToleransi ? 0 : kirik;
                    basAcisi = aci + parca.KirikAcisi;
                }
                // Contiguous parts start at the computed end point, not at the file's start
                // coordinates, which lie within 0.01 m of it on each axis.
                parca.BaslangicX = x; parca.BaslangicY = y; parca.BaslangicAcisi = basAcisi;
                GuzergahNesnesi.ParcaKonumu(parca, parca.Uzunluk, out x, out y, out aci, out _);
                guzergah.Parcalar.Add(parca);
            }

            var profil = alignment.Profile;
            foreach (object oge in profil?.ProfAlign?.Items ?? new object[0])
            {
                var detay = Yardimci.GetirProfilAlignDetaylar(oge);
                // Line maps to no curve, Circle to a circular curve and every other profile type
                // to a parabola.
                guzergah.Dusey.Add(new DuseyNokta
                {
                    Km = (double)detay.KM,
                    Kot = (double)detay.Kot,
                    Tip = detay.ProfilAlignTip == ProfileAlignTip.Line ? DuseyKurpTipi.Yok
                        : detay.ProfilAlignTip == ProfileAlignTip.Circle ? DuseyKurpTipi.Daire : DuseyKurpTipi.Parabol,
                    Uzunluk = (double)detay.Length,
                    Yaricap = (double)detay.Radius
                });
            }

            guzergah.Dever = DeverTablosu.GuzergahtanOku(alignment);

            foreach (var yuzey in profil?.ProfSurf ?? new LandXMLAlignmentsAlignmentProfileProfSurf[0])
            {
                // PntList2D is a flat list of km and elevation pairs; a trailing unpaired number
                // is dropped and surfaces with no pairs are skipped.
                double[] sayilar = Sayilar(yuzey.PntList2D);
                var boykesit = new YuzeyBoykesiti { Ad = yuzey.name ?? "", TumGuzergah = false };
                for (int i = 0; i + 1 < sayilar.Length; i += 2) boykesit.Noktalar.Add(new[] { sayilar[i], sayilar[i + 1] });
                if (boykesit.Noktalar.Count == 0) continue;
                // Start and end km are the first and last pairs in file order, with no sorting.
                boykesit.BaslangicKm = boykesit.Noktalar[0][0];
                boykesit.BitisKm = boykesit.Noktalar[boykesit.Noktalar.Count - 1][0];
                guzergah.Boykesitler.Add(boykesit);
            }

            guzergah.Hesapla();
            return guzergah;
        }

        /// <summary>
        /// CoordGeom öğesinden (Line, Curve, Spiral) parça; başlangıç noktası {x, y} ve doğrultusu dosyadan okunur.
        /// Doğrultusu okunamayan öğe önceki öğenin bitiş doğrultusuyla başlar.
        /// </summary>
        private static GuzergahParcasi ParcaOlustur(object oge, double oncekiAci, out double[] bas, out double basAcisi)
        {
            // The previous end heading is the default; each case overwrites it only when its
            // points are readable.
            basAcisi = oncekiAci;
            switch (oge)
            {
                case LandXMLAlignmentsAlignmentCoordGeomLine line:
                    bas = Nokta(line.Start);
                    basAcisi = Dogrultu(bas, Nokta(line.End), oncekiAci);
                    return new GuzergahParcasi { Tip = GuzergahParcaTipi.Dogru, Uzunluk = (double)line.length };
                case LandXMLAlignmentsAlignmentCoordGeomCurve curve:
                    bas = Nokta(curve.Start);
                    var yon = Yon(curve.rot);
                    double[] merkez = Nokta(curve.Center);
                    // A curve's heading is the radius direction from centre to start turned a
                    // quarter turn, +90° for a left turn and −90° for a right one. E.g. centre (0,
                    // 0), start (10, 0), left: radius angle 0, heading π/2.
                    if (bas != null && merkez != null)
                        basAcisi = Math.Atan2(bas[1] - merkez[1], bas[0] - merkez[0]) + (yon == DonusYonu.Sol ? Math.PI / 2 : -Math.PI / 2);
                    double r = (double)curve.radius;
                    return new GuzergahParcasi { Tip = GuzergahParcaTipi.Kurp, Uzunluk = (double)curve.length, YaricapBaslangic = r, YaricapBitis = r, Yon = yon };
                case LandXMLAlignmentsAlignmentCoordGeomSpiral spiral:
                    bas = Nokta(spiral.Start);
                    // A spiral's heading points from its start toward its PI, which lies on the
                    // start tangent.
                    basAcisi = Dogrultu(bas, Nokta(spiral.PI), oncekiAci);
                    return new GuzergahParcasi
                    {
                        Tip = GuzergahParcaTipi.Spiral, Uzunluk = (double)spiral.length,
                        YaricapBaslangic = Yaricap(spiral.radiusStart), YaricapBitis = Yaricap(spiral.radiusEnd), Yon = Yon(spiral.rot)
                    };
                default:
                    // Other item types give no part and a null start; the caller skips them.
                    bas = null;
                    return null;
            }
        }

        /// <summary>"cw" sağa, diğerleri ("ccw") sola dönüş.</summary>
        private static DonusYonu Yon(string rot) => rot == "cw" ? DonusYonu.Sag : DonusYonu.Sol;

        /// <summary>Sayı ya da sonsuz ("INF").</summary>
        private static double Yaricap(string metin) =>
            double.TryParse(metin, NumberStyles.Float, CultureInfo.InvariantCulture, out double r) && r > 0 ? r : double.PositiveInfinity;

        /// <summary>
        /// Missing or identical points give no direction, so the previous heading is kept instead
        /// of Atan2(0, 0).
        /// </summary>
        private static double Dogrultu(double[] a, double[] b, double oncekiAci) =>
            a == null || b == null || (a[0] == b[0] && a[1] == b[1]) ? oncekiAci : Math.Atan2(b[1] - a[1], b[0] - a[0]);

        /// <summary>"Kuzey Doğu" metninden {doğu, kuzey}; okunamazsa null.</summary>
        private static double[] Nokta(string metin)
        {
            double[] s = Sayilar(metin);
            // Fewer than two numbers gives null and extra numbers are ignored. E.g. "4500 300"
            // becomes {300, 4500}.
            return s.Length < 2 ? null : new[] { s[1], s[0] };
        }

        /// <summary>
        /// Splits on any whitespace; null or empty text gives an empty array, while a non-numeric
        /// token makes double.Parse throw.
        /// </summary>
        private static double[] Sayilar(string metin) =>
            (metin ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => double.Parse(p, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
    }
}
