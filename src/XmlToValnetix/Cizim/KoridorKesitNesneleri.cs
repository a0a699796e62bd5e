/*
 * Holds corridor cross-section data and what is derived from it. KoridorKesiti stores one
 * station's axis position and direction, its platform and slope, point positions, terrain line and
 * cut/fill areas. It also converts section offsets to world coordinates, and its Parcalar and
 * Uclar read only positions that Kullanilir accepts. The other classes carry corridor lines keyed
 * by code, side and order, volume rows, extracted parts, surface sources and cut/fill polygons.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Koridorun bir kilometresindeki kesit: eksenin konumu ve doğrultusu, uygulanan platform ve şev,
    /// nokta konumları, arazi çizgisi ve kazı/dolgu alanları.
    /// </summary>
    public class KoridorKesiti
    {
        /// <summary>
        /// NaN until set, so world z and EksenAraziKotu stay NaN before a project elevation is
        /// assigned.
        /// </summary>
        public double ProjeKotu = double.NaN;
        public double Km;
        public double X, Y, Aci;
        public DeverEgimi? DeverEgimi;
        public double EksenKotFarki;
        public PlatformTanimi Platform;
        public SevTanimi Sev;
        public List<NoktaKonumu> Konumlar = new List<NoktaKonumu>();
        public List<PointD> Arazi;
        public string Hata;
        public bool Yaklasik;

        /// <summary>Kesitteki kazı ve dolgu alanları (m²).</summary>
        public double KaziAlani;
        public double DolguAlani;

        public bool Gecerli => Hata == null;

        /// <summary>Kesit üzerindeki bir noktanın (eksenden yatay uzaklık, proje kotuna göre yükseklik)
        /// dünya koordinatları.</summary>
        public void Dunya(PointD p, out double x, out double y, out double z)
        {
            // Positive offsets go along (sin Aci, -cos Aci), to the right of the heading (cos Aci,
            // sin Aci) with Aci in radians: Aci 0 and offset 2 give (X, Y-2).
            x = X + Math.Sin(Aci) * p.X;
            y = Y - Math.Cos(Aci) * p.X;
            z = ProjeKotu + p.Y;
        }

        /// <summary>
        /// Empty positions are never used, and terrain-bound positions are used only while no
        /// terrain line is present.
        /// </summary>
        public bool Kullanilir(NoktaKonumu k) => !k.Bos && !(k.Arazi && Arazi != null);

        /// <summary>Kullanılan noktaların oluşturduğu kesit parçaları</summary>
        public IEnumerable<KesitParcasi> Parcalar()
        {
            foreach (NoktaKonumu k in Konumlar)
            {
                if (!Kullanilir(k)) continue;

                // Each used position can yield up to two parts: its main part from ParcaNoktalari
                // and a second one from IkinciOnceki to its own position. Codes are trimmed, and
                // null becomes empty.
                if (k.ParcaVar)
                    yield return new KesitParcasi
                    {
                        Kod = (k.ParcaKodu ?? "").Trim(),
                        Noktalar = k.ParcaNoktalari()
                    };
                if (k.IkinciParcaVar)
                    yield return new KesitParcasi
                    {
                        Kod = (k.IkinciParcaKodu ?? "").Trim(),
                        Noktalar = new List<PointD> { k.IkinciOnceki.Value, k.Konum }
                    };
            }
        }

        public bool Uclar(out PointD sol, out PointD sag)
        {
            // Gives (0,0) and false when nothing is used. Otherwise it gives the smallest and
            // largest x, taking the first and last respectively among equal x.
            sol = sag = new PointD(0, 0);
            var tum = Konumlar.Where(Kullanilir)
                .Select(k => k.Konum).ToList();
            if (tum.Count == 0) return false;
            sol = tum.OrderBy(p => p.X).First();
            sag = tum.OrderBy(p => p.X).Last();
            return true;
        }

        /// <summary>Eksendeki arazi kotu; arazi çizgisi yoksa NaN.</summary>
        public double EksenAraziKotu => Arazi == null ? double.NaN : ProjeKotu + TipKesitHesap.AraziKotu(Arazi, 0);
    }

    /// <summary>Koridor boyunca bir koda, tarafa ve sıraya ait çizgi noktaları.
    /// Anahtar, kodu büyük harfe çevirerek oluşturulur.</summary>
    public class KoridorCizgisi
    {
        public List<double[]> Noktalar = new List<double[]>();
        public string Kod;
        public int Taraf;
        public int Sira;

        /// <summary>
        /// Codes differing only in case share a key: ra and RA on side 1, order 0 both give RA|1|0.
        /// </summary>
        public string Anahtar => (Kod ?? "").ToUpperInvariant() + "|" + Taraf + "|" + Sira;
        /// <summary>
        /// Order 0 shows no number and later orders are shown one-based: RA, side 1, order 1 gives
        /// RA (Sağ 2).
        /// </summary>
        public string Etiket => Kod + " (" + (Taraf < 0 ? "Sol" : Taraf > 0 ? "Sağ" : "Eksen") + (Sira > 0 ? " " + (Sira + 1) : "") + ")";
    }

    public class KoridorHacimSatiri
    {
        public double Km;
        public string Platform;
        public double KaziAlani, DolguAlani;
        public double KaziHacmi, DolguHacmi;
        public double ToplamKazi, ToplamDolgu;
    }

    public class KesitParcasi
    {
        public string Kod;
        public List<PointD> Noktalar;
    }

    public class KoridorYuzeyKaynagi
    {
        public KoridorNesnesi Koridor;
        public List<string> Kodlar;
        public List<double> Kilometreler;
        public long KoridorImzasi;
        public bool Ust = true;
        /// <summary>
        /// Empty without a corridor, and a placeholder when the corridor name is blank.
        /// </summary>
        public string KoridorAdi => Koridor != null ? (string.IsNullOrWhiteSpace(Koridor.Ad) ? "(adsız koridor)" : Koridor.Ad) : "";
    }

    public class AlanParcasi
    {
        public bool Kazi; // false ise dolgu
        public PointD[] Koseler;
    }
}
