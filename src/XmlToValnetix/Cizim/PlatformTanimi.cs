/*
 * Holds one platform cross-section as a list of section points and material areas, serialised to
 * XML as Nokta and Malzeme elements. Points refer to one another by number through OncekiNo.
 * NoktaBul resolves those references, BagimlilikSirasinaKoy reorders the list so each point comes
 * after the point it refers to, and YeniNo gives an unused number for a new point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace XmlToValnetix.Cizim
{
    /// <summary>Platform tanımı: kesit noktaları ve malzeme alanları</summary>
    public class PlatformTanimi : IKutuphaneOgesi
    {
        public string Ad { get; set; } = "Yeni Platform";
        public string Kategori { get; set; } = "";
        public string Aciklama { get; set; } = "";

        [XmlArrayItem("Nokta")]
        public List<KesitNoktasi> Noktalar { get; set; } = new List<KesitNoktasi>();

        [XmlArrayItem("Malzeme")]
        public List<MalzemeAlani> Malzemeler { get; set; } = new List<MalzemeAlani>();

        /// <summary>
        /// Makes a deep copy: each point and material is copied through its own Kopyala, and a null
        /// Malzemeler list becomes an empty one.
        /// </summary>
        public PlatformTanimi Kopyala()
        {
            return new PlatformTanimi
            {
                Ad = Ad, Kategori = Kategori, Aciklama = Aciklama,
                Noktalar = Noktalar.Select(n => n.Kopyala()).ToList(),
                Malzemeler = (Malzemeler ?? new List<MalzemeAlani>()).Select(m => m.Kopyala()).ToList()
            };
        }

        public KesitNoktasi NoktaBul(string no)
        {
            // Blank input gives null; otherwise the trimmed number is matched ignoring case, and
            // the first match wins.
            return string.IsNullOrWhiteSpace(no) ? null : Noktalar.FirstOrDefault(n => string.Equals(n.No, no.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Noktaları hesaplamaya uygun sıraya sokar: bir nokta, başvurduğu Önceki noktadan sonra gelir.</summary>
        public void BagimlilikSirasinaKoy()
        {
            var sirali = new List<KesitNoktasi>();
            var yerlesen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var kalan = Noktalar.ToList();
            bool degisti;
            // Each pass places a point once its reference is blank, names no existing point, or is
            // already placed. A point placed in a pass lets later points in the same pass follow
            // it. E.g. [B→A, A]: the first pass places A and the second places B. Points in a
            // cycle, or referring to themselves, are never placed and go last in their old order.
            do
            {
                degisti = false;
                foreach (var n in kalan.ToList())
                {
                    string baslangic = (n.OncekiNo ?? "").Trim();
                    if (baslangic.Length == 0 || NoktaBul(baslangic) == null || yerlesen.Contains(baslangic))
                    {
                        sirali.Add(n); yerlesen.Add(n.No ?? ""); kalan.Remove(n); degisti = true;
                    }
                }
            }
            while (degisti && kalan.Count > 0); // döngü varsa kalanlar olduğu gibi eklenir
            sirali.AddRange(kalan);
            Noktalar.Clear();
            Noktalar.AddRange(sirali);
        }

        public string YeniNo()
        {
            // Starts at count+1 and steps past numbers already taken: with P1, P2 and P4 it tries
            // P4, then returns P5.
            int i = Noktalar.Count + 1;
            while (NoktaBul("P" + i) != null) i++;
            return "P" + i;
        }

        [XmlIgnore]
        public double ToplamGenislik
        {
            get
            {
                // Arazi and Bos results are dropped. The width is the spread of the remaining X
                // values, or 0 when none remain.
                var xs = TipKesitHesap.Hesapla(this, null, null, null, null).Where(k => !k.Arazi && !k.Bos).Select(k => k.Konum.X).ToList();
                return xs.Count == 0 ? 0 : xs.Max() - xs.Min();
            }
        }

        /// <summary>Platformda tanımlı parça kodları (tekrarsız)</summary>
        public List<string> ParcaKodlari()
        {
            // A KosulVar point with a Dolgu variant adds both. The second code counts only for
            // ParcaKesisimi points, and codes are trimmed and de-duplicated ignoring case.
            return Noktalar.SelectMany(n => n.KosulVar && n.Dolgu != null ? new[] { n, n.Dolgu } : new[] { n })
                .SelectMany(n => new[] { n.ParcaEkle ? n.ParcaKodu : null, n.Tip == NoktaGeometriTipi.ParcaKesisimi && n.IkinciParcaEkle ? n.IkinciParcaKodu : null })
                .Where(k => !string.IsNullOrWhiteSpace(k)).Select(k => k.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        public override string ToString() { return Ad; }
    }
}
