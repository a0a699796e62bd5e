/*
 * Static helpers that copy, move, rotate and scale drawing objects by switching on each object's
 * runtime type. Types with a few fields are edited or rebuilt field by field. Compound types use
 * their own Kopyala/KopyaAl or a Donusum transform applied through Uygula. Types that keep derived
 * data get KoordinatlarDegisti or Hesapla after their coordinates change. The transforms touch
 * only X and Y, and a type with no matching case is left as it is.
 */
using System;
using System.Drawing;

namespace XmlToValnetix.Cizim
{
    public static class NesneDonusumleri
    {
        /// <summary>Derin kopya; tabaka, renk ve çizgi özellikleri de kopyaya taşınır.</summary>
        public static CizimNesnesi Klonla(CizimNesnesi nesne)
        {
            // When no case matched, TipineGoreKlonla returns the input itself, so the shared style
            // fields are copied only onto a new object; for such types the caller gets back the
            // original instance, not a copy.
            CizimNesnesi k = TipineGoreKlonla(nesne);
            if (!ReferenceEquals(k, nesne))
            {
                // The type branches copy geometry only, so these five style properties are set
                // here once for every new object, and a new branch needs no style code of its own.
                k.Tabaka = nesne.Tabaka;
                k.OzelRenk = nesne.OzelRenk;
                k.CizgiKalinligi = nesne.CizgiKalinligi;
                k.CizgiTipi = nesne.CizgiTipi;
                k.CizgiTipiOlcegi = nesne.CizgiTipiOlcegi;
            }
            return k;
        }

        /// <summary>
        /// Simple geometry types are rebuilt with object initializers here, while compound types
        /// delegate to their own copy method.
        /// </summary>
        private static CizimNesnesi TipineGoreKlonla(CizimNesnesi nesne)
        {
            switch (nesne)
            {
                case CizgiNesnesi c:
                    return new CizgiNesnesi
                    {
                        BaslangicX = c.BaslangicX, BaslangicY = c.BaslangicY, BaslangicZ = c.BaslangicZ,
                        BitisX = c.BitisX, BitisY = c.BitisY, BitisZ = c.BitisZ,
                    };
                case YaziNesnesi y:
                    return new YaziNesnesi
                    {
                        KonumX = y.KonumX, KonumY = y.KonumY, KonumZ = y.KonumZ,
                        Metin = y.Metin, Yukseklik = y.Yukseklik, Donus = y.Donus,
                        HizaYatay = y.HizaYatay, HizaDikey = y.HizaDikey,
                    };
                case NoktaNesnesi n:
                    return new NoktaNesnesi
                    {
                        X = n.X, Y = n.Y, Z = n.Z, NoktaAdi = n.NoktaAdi, Kod = n.Kod,
                        Pafta = n.Pafta, Stil = n.Stil, EtiketStili = n.EtiketStili,
                    };
                case DaireNesnesi d:
                    return new DaireNesnesi { MerkezX = d.MerkezX, MerkezY = d.MerkezY, MerkezZ = d.MerkezZ, Yaricap = d.Yaricap };
                case YayNesnesi y:
                    return new YayNesnesi
                    {
                        MerkezX = y.MerkezX, MerkezY = y.MerkezY, MerkezZ = y.MerkezZ, Yaricap = y.Yaricap,
                        BaslangicAcisi = y.BaslangicAcisi, BitisAcisi = y.BitisAcisi,
                    };
                case SpiralNesnesi s:
                    return new SpiralNesnesi
                    {
                        BaslangicX = s.BaslangicX, BaslangicY = s.BaslangicY, BaslangicZ = s.BaslangicZ,
                        BitisX = s.BitisX, BitisY = s.BitisY, BitisZ = s.BitisZ,
                        PiX = s.PiX, PiY = s.PiY, PiZ = s.PiZ,
                        YaricapBaslangic = s.YaricapBaslangic, YaricapBitis = s.YaricapBitis,
                        Uzunluk = s.Uzunluk, Yon = s.Yon,
                    };
                case SplineNesnesi sp:
                    return sp.Kopyala();
                case YuzeyNesnesi yz:
                    return yz.Kopyala();
                case GuzergahNesnesi gz:
                    return gz.Kopyala();
                case GuzergahEtiketNesnesi ge:
                    return ge.Kopyala();
                case BoykesitGorunumNesnesi bfg:
                    return bfg.Kopyala();
                case KoridorNesnesi kr:
                    return kr.Kopyala();
                // Pattern cases are tested top to bottom, so an object that also matched an
                // earlier class case is copied by that earlier branch; moving this interface case
                // higher would change which copy method runs.
                case IYerlesikParcaliNesne par:
                    return par.KopyaAl();
                case CokluDogruNesnesi cd:
                    return cd.Kopyala();
                case BlokNesnesi bl:
                    return bl.Kopyala();
                case OlcuNesnesi ol:
                    return ol.Kopyala();
                case KilavuzNesnesi kl:
                    return kl.Kopyala();
                case RasterResimNesnesi rs:
                    return rs.Kopyala();
                default:
                    // An unhandled type comes back as the same reference, which Klonla detects
                    // with ReferenceEquals.
                    return nesne;
            }
        }

        /// <summary>Nesneyi (dx, dy) kadar taşı.</summary>
        public static void Tasi(CizimNesnesi nesne, double dx, double dy)
        {
            // Only X and Y are shifted; Z values, radii, angles and lengths stay unchanged because
            // a translation does not alter them, and a type with no case is silently left
            // untouched.
            switch (nesne)
            {
                case CizgiNesnesi c:
                    c.BaslangicX += dx; c.BaslangicY += dy;
                    c.BitisX += dx; c.BitisY += dy;
                    break;
                case YaziNesnesi y:
                    y.KonumX += dx; y.KonumY += dy;
                    break;
                case NoktaNesnesi n:
                    n.X += dx; n.Y += dy;
                    break;
                case DaireNesnesi d:
                    d.MerkezX += dx; d.MerkezY += dy;
                    break;
                case YayNesnesi y:
                    y.MerkezX += dx; y.MerkezY += dy;
                    break;
                case SpiralNesnesi s:
                    s.BaslangicX += dx; s.BaslangicY += dy;
                    s.BitisX += dx; s.BitisY += dy;
                    s.PiX += dx; s.PiY += dy;
                    break;
                case YuzeyNesnesi yz:
                    // The loop indexes Y with X's count, so the two coordinate lists are expected
                    // to be parallel and of equal length.
                    for (int i = 0; i < yz.X.Count; i++) { yz.X[i] += dx; yz.Y[i] += dy; }
                    // Called once after all vertices have moved, so derived data is rebuilt from
                    // the final coordinates rather than once per vertex.
                    yz.KoordinatlarDegisti();
                    break;
                case BoykesitGorunumNesnesi bfg:
                    bfg.KonumX += dx; bfg.KonumY += dy;
                    break;
                case IYerlesikParcaliNesne par:
                    par.KonumX += dx; par.KonumY += dy;
                    break;
                case RasterResimNesnesi rs:
                    rs.SolX += dx; rs.UstY += dy;
                    break;
                case GuzergahNesnesi gz:
                    gz.BaslangicX += dx; gz.BaslangicY += dy;
                    // The start point and every segment's fixed point move by the same offset,
                    // then Hesapla recomputes the route geometry from those moved anchors.
                    foreach (var p in gz.TumParcalar) { p.SabitX += dx; p.SabitY += dy; }
                    gz.Hesapla();
                    break;
                case CokluDogruNesnesi:
                case SplineNesnesi:
                case BlokNesnesi:
                case OlcuNesnesi:
                case KilavuzNesnesi:
                    // These multi-vertex or composite types are moved by building a translation
                    // transform and applying it to the whole object.
                    Donusum.Oteleme(dx, dy).Uygula(nesne);
                    break;
            }
        }

        /// <summary>Nesneyi verilen merkez etrafında açı (derece) kadar döndür.</summary>
        public static void Dondur(CizimNesnesi nesne, PointF merkez, double aciDerece)
        {
            // The PointF's float coordinates are widened to double before use.
            Dondur(nesne, merkez.X, merkez.Y, aciDerece);
        }

        public static void Dondur(CizimNesnesi nesne, double merkezX, double merkezY, double aciDerece)
        {
            // The angle arrives in degrees and is converted once; for example 90 gives π/2, so cos
            // is about 0 and sin is 1.
            double aci = aciDerece * Math.PI / 180.0;
            double cos = Math.Cos(aci), sin = Math.Sin(aci);

            (double X, double Y) Dnot(double x, double y)
            {
                double dx = x - merkezX, dy = y - merkezY;
                // Standard counterclockwise rotation about the centre: with centre (0,0), point
                // (1,0) and 90°, dx=1 and dy=0 give (0·1−0, 1·1+0) = about (0,1).
                return (merkezX + dx * cos - dy * sin, merkezY + dx * sin + dy * cos);
            }

            switch (nesne)
            {
                case CizgiNesnesi c:
                {
                    var p1 = Dnot(c.BaslangicX, c.BaslangicY);
                    var p2 = Dnot(c.BitisX, c.BitisY);
                    c.BaslangicX = p1.X; c.BaslangicY = p1.Y;
                    c.BitisX = p2.X; c.BitisY = p2.Y;
                    break;
                }
                case YaziNesnesi y:
                {
                    var p = Dnot(y.KonumX, y.KonumY);
                    y.KonumX = p.X; y.KonumY = p.Y;
                    // Text rotation is kept in degrees, so it receives aciDerece rather than the
                    // radian value.
                    y.Donus += aciDerece;
                    break;
                }
                case NoktaNesnesi n:
                {
                    var p = Dnot(n.X, n.Y);
                    n.X = p.X; n.Y = p.Y;
                    break;
                }
                case DaireNesnesi d:
                {
                    var p = Dnot(d.MerkezX, d.MerkezY);
                    // A circle is unchanged by rotation apart from where its centre lands, so only
                    // the centre is moved.
                    d.MerkezX = p.X; d.MerkezY = p.Y;
                    break;
                }
                case YayNesnesi y:
                {
                    var p = Dnot(y.MerkezX, y.MerkezY);
                    y.MerkezX = p.X; y.MerkezY = p.Y;
                    // Arc angles are in degrees; both ends shift by the same amount, so the sweep
                    // between them is preserved.
                    y.BaslangicAcisi += aciDerece; y.BitisAcisi += aciDerece;
                    break;
                }
                case SpiralNesnesi s:
                {
                    var p1 = Dnot(s.BaslangicX, s.BaslangicY);
                    var p2 = Dnot(s.BitisX, s.BitisY);
                    // PiX/PiY is rotated like the two end points, while radii and length stay the
                    // same because rotation preserves distances.
                    var p3 = Dnot(s.PiX, s.PiY);
                    s.BaslangicX = p1.X; s.BaslangicY = p1.Y;
                    s.BitisX = p2.X; s.BitisY = p2.Y;
                    s.PiX = p3.X; s.PiY = p3.Y;
                    break;
                }
                case YuzeyNesnesi yz:
                {
                    for (int i = 0; i < yz.X.Count; i++) { var p = Dnot(yz.X[i], yz.Y[i]); yz.X[i] = p.X; yz.Y[i] = p.Y; }
                    yz.KoordinatlarDegisti();
                    break;
                }
                case GuzergahNesnesi gz:
                {
                    var p = Dnot(gz.BaslangicX, gz.BaslangicY);
                    gz.BaslangicX = p.X; gz.BaslangicY = p.Y;
                    // Route angles are stored in radians, unlike text and arc angles, so they
                    // receive aci and not aciDerece.
                    gz.BaslangicAcisi += aci;
                    foreach (var g in gz.TumParcalar)
                    {
                        var q = Dnot(g.SabitX, g.SabitY);
                        g.SabitX = q.X; g.SabitY = q.Y;
                        g.SabitAci += aci;
                    }
                    // Hesapla rebuilds the route after both the anchors and the fixed angles of
                    // all segments have been rotated.
                    gz.Hesapla();
                    break;
                }
                case CokluDogruNesnesi:
                case SplineNesnesi:
                case BlokNesnesi:
                case OlcuNesnesi:
                case KilavuzNesnesi:
                    // Dondurme is passed the angle in radians.
                    Donusum.Dondurme(merkezX, merkezY, aci).Uygula(nesne);
                    break;
            }
        }

        /// <summary>Nesneyi merkez etrafında ölçekle (büyütme/küçültme).</summary>
        public static void Olcekle(CizimNesnesi nesne, PointF merkez, double carpan)
        {
            Olcekle(nesne, merkez.X, merkez.Y, carpan);
        }

        public static void Olcekle(CizimNesnesi nesne, double merkezX, double merkezY, double carpan)
        {
            (double X, double Y) Snot(double x, double y)
            {
                // Each point moves to centre + (point − centre) × carpan; with centre (10,10),
                // point (12,10) and carpan 3 the result is (16,10), and a negative factor reflects
                // the point through the centre.
                return (merkezX + (x - merkezX) * carpan, merkezY + (y - merkezY) * carpan);
            }

            switch (nesne)
            {
                case CizgiNesnesi c:
                {
                    var p1 = Snot(c.BaslangicX, c.BaslangicY);
                    var p2 = Snot(c.BitisX, c.BitisY);
                    c.BaslangicX = p1.X; c.BaslangicY = p1.Y;
                    c.BitisX = p2.X; c.BitisY = p2.Y;
                    break;
                }
                case YaziNesnesi y:
                {
                    var p = Snot(y.KonumX, y.KonumY);
                    y.KonumX = p.X; y.KonumY = p.Y;
                    // Sizes use the absolute factor, so a negative carpan still yields a positive
                    // height; the text's rotation is not changed.
                    y.Yukseklik *= Math.Abs(carpan);
                    break;
                }
                case NoktaNesnesi n:
                {
                    var p = Snot(n.X, n.Y);
                    n.X = p.X; n.Y = p.Y;
                    break;
                }
                case DaireNesnesi d:
                {
                    var p = Snot(d.MerkezX, d.MerkezY);
                    d.MerkezX = p.X; d.MerkezY = p.Y;
                    // With carpan −2 a radius of 5 becomes 10, never −10.
                    d.Yaricap *= Math.Abs(carpan);
                    break;
                }
                case YayNesnesi y:
                {
                    var p = Snot(y.MerkezX, y.MerkezY);
                    y.MerkezX = p.X; y.MerkezY = p.Y;
                    y.Yaricap *= Math.Abs(carpan);
                    break;
                }
                case SpiralNesnesi s:
                {
                    var p1 = Snot(s.BaslangicX, s.BaslangicY);
                    var p2 = Snot(s.BitisX, s.BitisY);
                    var p3 = Snot(s.PiX, s.PiY);
                    s.BaslangicX = p1.X; s.BaslangicY = p1.Y;
                    s.BitisX = p2.X; s.BitisY = p2.Y;
                    s.PiX = p3.X; s.PiY = p3.Y;
                    // The spiral's radii and length are scaled by the same absolute factor as its
                    // points.
                    double k = Math.Abs(carpan);
                    s.YaricapBaslangic *= k; s.YaricapBitis *= k; s.Uzunluk *= k;
                    break;
                }
                case YuzeyNesnesi yz:
                {
                    for (int i = 0; i < yz.X.Count; i++) { var p = Snot(yz.X[i], yz.Y[i]); yz.X[i] = p.X; yz.Y[i] = p.Y; }
                    // Only the surface vertices are scaled, and the change notice follows the
                    // whole loop.
                    yz.KoordinatlarDegisti();
                    break;
                }
                case GuzergahNesnesi gz:
                {
                    var p = Snot(gz.BaslangicX, gz.BaslangicY);
                    gz.BaslangicX = p.X; gz.BaslangicY = p.Y;
                    double k = Math.Abs(carpan);
                    foreach (var g in gz.TumParcalar)
                    {
                        var q = Snot(g.SabitX, g.SabitY);
                        g.SabitX = q.X; g.SabitY = q.Y;
                        // Each segment's length grows by the same factor as the distance between
                        // anchors, keeping Hesapla's input consistent.
                        g.Uzunluk *= k;
                        // An infinite radius is left as it is; without this check a zero factor
                        // would turn it into NaN, since infinity times zero is NaN.
                        if (!double.IsInfinity(g.YaricapBaslangic)) g.YaricapBaslangic *= k;
                        if (!double.IsInfinity(g.YaricapBitis)) g.YaricapBitis *= k;
                    }
                    gz.Hesapla();
                    break;
                }
                case RasterResimNesnesi rs:
                {
                    // Piksel boyutu artırılmalı; aksi halde DXF'e yazılan görsel genişliği değişmez.
                    double k = Math.Abs(carpan);
                    // Only the top-left anchor is moved through Snot; the image's extent follows
                    // from the pixel sizes below.
                    var sol = Snot(rs.SolX, rs.UstY);
                    rs.SolX = sol.X; rs.UstY = sol.Y;
                    // Both pixel sizes take the absolute factor, so a negative carpan moves the
                    // anchor to the reflected side but does not mirror the image itself.
                    rs.PikselX *= k; rs.PikselY *= k;
                    break;
                }
                case CokluDogruNesnesi:
                case SplineNesnesi:
                case BlokNesnesi:
                case OlcuNesnesi:
                case KilavuzNesnesi:
                    // The transform receives the signed carpan, unlike the branches above that
                    // scale sizes by its absolute value.
                    Donusum.Olcekleme(merkezX, merkezY, carpan).Uygula(nesne);
                    break;
            }
        }
    }
}
