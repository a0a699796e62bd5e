using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

using XmlToValnetix.Projeksiyon;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Çizim objelerini Google Earth KML metnine yazar (<see cref="GoogleEarthIceAktarici"/>'nin karşılığı):
    /// her tabaka bir Folder, her obje bir Placemark, her renk bir Style olur. Koordinatlar çizimin sisteminden
    /// coğrafiye çevrilir; KML sırası "boylam,enlem,kot".
    /// </summary>
    public static class GoogleEarthAktarici
    {
        private static readonly XNamespace Kml = "http://www.opengis.net/kml/2.2";

        /// <summary>KML metnini döndürür; dönüştürülebilen hiç obje yoksa null.</summary>
        public static string KmlOlustur(IList<CizimNesnesi> nesneler, ProjeksiyonSistemi sistem, DilimBilgisi? dilim)
        {
            var stiller = new Dictionary<string, XElement>();
            var klasorler = new Dictionary<string, XElement>();
            var belge = new XElement(Kml + "Document", new XElement(Kml + "name", "SolmeMex"));
            int sayac = 0;

            foreach (CizimNesnesi nesne in nesneler)
            {
                string ad = null;
                XElement geometri = null;
                switch (nesne)
                {
                    case NoktaNesnesi n:
                        ad = n.NoktaAdi;
                        geometri = Geometri("Point", sistem, dilim, false, new[] { n.X, n.Y, n.Z });
                        break;
                    case YaziNesnesi y:
                        ad = y.Metin;
                        geometri = Geometri("Point", sistem, dilim, false, new[] { y.KonumX, y.KonumY, y.KonumZ });
                        break;
                    case CizgiNesnesi c:
                        geometri = Geometri("LineString", sistem, dilim, false,
                            new[] { c.BaslangicX, c.BaslangicY, c.BaslangicZ }, new[] { c.BitisX, c.BitisY, c.BitisZ });
                        break;
                    case CokluDogruNesnesi cd:
                        ad = cd.AlanAdi;
                        geometri = Geometri(cd.Kapali ? "Polygon" : "LineString", sistem, dilim, cd.Kapali, cd.Noktalar().ToArray());
                        break;
                    case DaireNesnesi d:
                        geometri = Geometri("Polygon", sistem, dilim, true, YayNoktalari(d.MerkezX, d.MerkezY, d.MerkezZ, d.Yaricap, 0, 360, false));
                        break;
                    case YayNesnesi yay:
                        // C# % keeps the sign of the dividend, so a negative remainder is lifted
                        // into (0,360]. Start 350 and end 10 give -340, then 20. Equal angles give
                        // 360, a full turn.
                        double supurme = (yay.BitisAcisi - yay.BaslangicAcisi) % 360.0;
                        if (supurme <= 0) supurme += 360.0;
                        geometri = Geometri("LineString", sistem, dilim, false,
                            YayNoktalari(yay.MerkezX, yay.MerkezY, yay.MerkezZ, yay.Yaricap, yay.BaslangicAcisi, supurme, true));
                        break;
                    case GuzergahNesnesi g:
                        ad = g.Ad;
                        geometri = Geometri("LineString", sistem, dilim, false, GuzergahNoktalari(g));
                        break;
                }
                if (geometri == null) continue;

                // The object's own colour wins, then its layer's, then black.
                Color renk = nesne.OzelRenk ?? nesne.Tabaka?.Renk ?? Color.Black;
                string stilAdi = "renk" + KmlRengi(renk);
                // Each distinct colour gets one Style, shared by every placemark that uses it.
                if (!stiller.ContainsKey(stilAdi))
                {
                    stiller[stilAdi] = new XElement(Kml + "Style", new XAttribute("id", stilAdi),
                        new XElement(Kml + "IconStyle", new XElement(Kml + "color", KmlRengi(renk))),
                        new XElement(Kml + "LineStyle", new XElement(Kml + "color", KmlRengi(renk)), new XElement(Kml + "width", 2)),
                        new XElement(Kml + "PolyStyle", new XElement(Kml + "color", KmlRengi(renk)), new XElement(Kml + "fill", 0)));
                }

                var yer = new XElement(Kml + "Placemark");
                if (!string.IsNullOrWhiteSpace(ad)) yer.Add(new XElement(Kml + "name", ad));
                yer.Add(new XElement(Kml + "styleUrl", "#" + stilAdi), geometri);
                sayac++;

                string tabaka = nesne.Tabaka?.Ad;
                // Placemarks without a layer name go straight into the Document, ahead of the
                // folders.
                if (string.IsNullOrEmpty(tabaka))
                {
                    belge.Add(yer);
                    continue;
                }
                if (!klasorler.TryGetValue(tabaka, out XElement klasor))
                {
                    klasor = new XElement(Kml + "Folder", new XElement(Kml + "name", tabaka));
                    klasorler[tabaka] = klasor;
                }
                klasor.Add(yer);
            }
            // If every object failed or was of an unhandled type, the result is null, not an empty
            // document.
            if (sayac == 0) return null;

            // Stiller belgenin başında, klasörler objelerin ardında durur.
            belge.Element(Kml + "name").AddAfterSelf(stiller.Values);
            belge.Add(klasorler.Values);
            var kml = new XDocument(new XDeclaration("1.0", "UTF-8", null), new XElement(Kml + "kml", belge));
            // XDocument.ToString leaves out the declaration, so it is prepended by hand.
            return kml.Declaration + Environment.NewLine + kml.Root;
        }

        /// <summary>Noktalar coğrafiye çevrilir; biri çevrilemezse obje aktarılmaz (null). Halkanın ilk noktası sona eklenir.</summary>
        private static XElement Geometri(string tur, ProjeksiyonSistemi sistem, DilimBilgisi? dilim, bool halka, params double[][] noktalar)
        {
            // A line or polygon needs at least two points. Anything shorter makes the object be
            // skipped.
            if (noktalar.Length == 0 || (tur != "Point" && noktalar.Length < 2)) return null;
            var metin = new List<string>();
            foreach (double[] p in halka ? noktalar.Concat(new[] { noktalar[0] }) : noktalar)
            {
                // Only x and y are projected; z is written through unchanged. One failing point
                // drops the whole object.
                if (!KoordinatDonusturucu.Donustur(sistem, dilim, p[0], p[1], ProjeksiyonSistemi.Cografi, null, out double boylam, out double enlem))
                    return null;
                metin.Add(boylam.ToString("0.#########", CultureInfo.InvariantCulture) + "," + enlem.ToString("0.#########", CultureInfo.InvariantCulture)
                    + "," + p[2].ToString("0.###", CultureInfo.InvariantCulture));
            }
            var koordinatlar = new XElement(Kml + "coordinates", string.Join(" ", metin));
            if (tur != "Polygon") return new XElement(Kml + tur, koordinatlar);
            return new XElement(Kml + "Polygon",
                new XElement(Kml + "outerBoundaryIs", new XElement(Kml + "LinearRing", koordinatlar)));
        }

        /// <summary>Yay ya da daire 5°'lik adımlarla örneklenir (açılar derece, saat yönünün tersine).</summary>
        private static double[][] YayNoktalari(double mx, double my, double mz, double r, double baslangic, double supurme, bool sonDahil)
        {
            // Steps are at most 5° and never fewer than 2. A 20° arc gives 4 steps, a full circle
            // 72.
            int adim = Math.Max(2, (int)Math.Ceiling(supurme / 5.0));
            var noktalar = new List<double[]>();
            // A circle leaves out the closing point because Geometri repeats the first point to
            // close the ring. An open arc includes its end, giving adim+1 points.
            for (int i = 0; i < (sonDahil ? adim + 1 : adim); i++)
            {
                double aci = (baslangic + supurme * i / adim) * Math.PI / 180.0;
                noktalar.Add(new[] { mx + r * Math.Cos(aci), my + r * Math.Sin(aci), mz });
            }
            return noktalar.ToArray();
        }

        /// <summary>Güzergah eksenini 5 m aralıkla (ve sonunu) örnekler.</summary>
        private static double[][] GuzergahNoktalari(GuzergahNesnesi g)
        {
            var noktalar = new List<double[]>();
            double bas = g.BaslangicKm, son = g.BaslangicKm + g.ToplamUzunluk;
            // The step is clamped to the end, so the last sample always falls on it. Length 12
            // from km 0 samples 0, 5, 10 and 12; zero length samples once.
            for (double km = bas; ; km = Math.Min(km + 5.0, son))
            {
                // A km where KonumAl fails is skipped rather than ending the list.
                if (g.KonumAl(km, out double x, out double y, out _)) noktalar.Add(new[] { x, y, 0.0 });
                if (km >= son) break;
            }
            return noktalar.ToArray();
        }

        /// <summary>
        /// KML colours are aabbggrr hex, so the channels are written in reverse after an opaque
        /// "ff" alpha. Pure red (255,0,0) becomes "ff0000ff".
        /// </summary>
        private static string KmlRengi(Color renk) => "ff" + renk.B.ToString("x2") + renk.G.ToString("x2") + renk.R.ToString("x2");
    }
}
