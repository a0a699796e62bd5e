/*
 * Describes one cross-section point as an XML-serializable record and derives from it a readable
 * summary, a unit direction vector and a display color. KesitNoktasi carries fields for every
 * geometry type at once, and DegerMetni reads only those that Tip selects. For ParcaKesisimi,
 * Dogrultu1 and Dogrultu2 pick how the first and second direction fields are read. A conditional
 * row keeps its fill variant in Dolgu, and Tanim chooses between the two rows. MalzemeAlani names
 * the point numbers bounding a filled material area and stores its color as an ARGB integer for
 * serialization.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;

namespace XmlToValnetix.Cizim
{
    /// <summary>Bir kesit noktası: her biri önceki nokta üzerinden bir uzatma yapar.</summary>
    public class KesitNoktasi
    {
        public string No { get; set; } = "P1";
        public string Kod { get; set; } = "";
        public string OncekiNo { get; set; } = "";
        public NoktaGeometriTipi Tip { get; set; }
        public double Dx { get; set; }
        public double Dy { get; set; }
        /// <summary>
        /// Grade in percent: Dogrultu divides it by 100, so -2 gives a drop of 0.02 per unit run.
        /// </summary>
        public double Egim { get; set; } = -2;
        /// <summary>
        /// Slope ratio as horizontal run per unit of rise: Dogrultu uses (±Sev, ±1) before
        /// normalizing.
        /// </summary>
        public double Sev { get; set; } = 1.5;
        public double Aci { get; set; }
        public double Mesafe { get; set; }
        public bool Sola { get; set; }
        public bool DeverUygula { get; set; }
        public string HedefParcaKodu { get; set; } = "";
        public UzatmaAlternatifi Alternatif { get; set; } = UzatmaAlternatifi.EgimleAraziye;

        public string IkinciNoktaNo { get; set; } = "";
        /// <summary>2'nci doğrultu yönü: true=sol (-1), false=sağ (+1).</summary>
        public bool Sola2 { get; set; } = true;
        /// <summary>İkinci tipe özel doğrultu değerleri (birincininkilerle aynı anlamda).</summary>
        public double Egim2 { get; set; } = -2;
        public double Sev2 { get; set; } = 1.5;
        /// <summary>
        /// Used only by ParcaKesisimi: direction 1 reads Egim/Sev/Aci/Sola and direction 2 reads
        /// Egim2/Sev2/Aci2/Sola2.
        /// </summary>
        public DogrultuTipi Dogrultu1 { get; set; }
        public DogrultuTipi Dogrultu2 { get; set; }
        public double Aci2 { get; set; }
        /// <summary>İkinci noktadan türeyen parça da kesite eklensin mi.</summary>
        public bool IkinciParcaEkle { get; set; } = true;
        public string IkinciParcaKodu { get; set; } = "";
        /// <summary>Bu işlemden türeyen parça kesite eklensin mi (true=eklenir).</summary>
        public bool ParcaEkle { get; set; } = true;
        /// <summary>Bu uzatmadan türeyen parçanın kodu.</summary>
        public string ParcaKodu { get; set; } = "";
        public string Aciklama { get; set; } = "";

        public bool KosulVar { get; set; }
        public KosulNoktasi KosulaBakilan { get; set; }
        public KesitNoktasi Dolgu { get; set; }

        /// <summary>Koşullu satırlarda aktif kolu seçer (yarma/dolgu).</summary>
        public KesitNoktasi Tanim(bool yarma) => KosulVar && Dolgu != null && !yarma ? Dolgu : this;
        /// <summary>
        /// MemberwiseClone copies fields shallowly, so Dolgu is copied again recursively and edits
        /// to the copy's fill row leave the source alone; KosulaBakilan stays a shared reference.
        /// </summary>
        public KesitNoktasi Kopyala()
        {
            var k = (KesitNoktasi)MemberwiseClone();
            k.Dolgu = Dolgu?.Kopyala();
            return k;
        }

        /// <summary>
        /// Sign multiplier for horizontal offsets; derived from Sola, so it is not serialized.
        /// </summary>
        [XmlIgnore] public int Yon => Sola ? -1 : 1;
        /// <summary>
        /// True for the three types whose end point is resolved against terrain.
        /// </summary>
        [XmlIgnore] public bool AraziyeBagli => Tip == NoktaGeometriTipi.DxArazide || Tip == NoktaGeometriTipi.EgimleAraziye ||
                                                Tip == NoktaGeometriTipi.SevUygula;

        /// <summary>Bu noktadaki etkin veri alanlarının özeti (tabloya yazılır).</summary>
        public string DegerMetni()
        {
            // Up to three decimals with a dot separator and no trailing zeros: 1.5 → "1.5", 2.0 →
            // "2", 0.12345 → "0.123".
            string S(double d) => d.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            string yon = Sola ? " sola" : " sağa";
            switch (Tip)
            {
                case NoktaGeometriTipi.DxDy: return "dx=" + S(Dx) + "  dy=" + S(Dy);
                case NoktaGeometriTipi.EgimDx: return "%" + S(Egim) + "  dx=" + S(Dx) + (DeverUygula ? "  (dever)" : "");
                case NoktaGeometriTipi.EgimDy: return "%" + S(Egim) + "  dy=" + S(Dy) + yon + (DeverUygula ? "  (dever)" : "");
                case NoktaGeometriTipi.SevDy: return "şev " + S(Sev) + "  dy=" + S(Dy) + yon;
                case NoktaGeometriTipi.AciMesafe: return S(Aci) + "°  L=" + S(Mesafe);
                case NoktaGeometriTipi.DxArazide: return "dx=" + S(Dx) + " arazide";
                case NoktaGeometriTipi.EgimleAraziye: return "%" + S(Egim) + yon + " araziye";
                case NoktaGeometriTipi.SevUygula: return "şev tanımı" + yon;
                case NoktaGeometriTipi.ParcayaUzat: return "%" + S(Egim) + yon + " → " + HedefParcaKodu;
                // A blank second point number is shown as "EKS".
                case NoktaGeometriTipi.ParcaKesisimi: return "1: " + DogrultuMetni(Dogrultu1, Egim, Sev, Aci, Sola) +
                        "  ×  2: " + (string.IsNullOrWhiteSpace(IkinciNoktaNo) ? "EKS" : IkinciNoktaNo) + " " + DogrultuMetni(Dogrultu2, Egim2, Sev2, Aci2, Sola2);
                // Types without a case produce empty text.
                default: return "";
            }
        }

        private static string DogrultuMetni(DogrultuTipi tip, double egim, double sev, double aci, bool sola)
        {
            string S(double d) => d.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            string yon = sola ? " sola" : " sağa";
            switch (tip)
            {
                case DogrultuTipi.SevAsagi: return "şev " + S(sev) + " aşağı" + yon;
                case DogrultuTipi.SevYukari: return "şev " + S(sev) + " yukarı" + yon;
                case DogrultuTipi.Aci: return S(aci) + "°";
                // Any type other than the three above is shown as a grade.
                default: return "%" + S(egim) + yon;
            }
        }

        /// <summary>Doğrultu birim vektörü (şev yukarı +, aşağı −; sola x yönünü çevirir).</summary>
        public static PointD Dogrultu(DogrultuTipi tip, double egim, double sev, double aci, bool sola)
        {
            double yon = sola ? -1 : 1;
            double dx, dy;
            switch (tip)
            {
                case DogrultuTipi.SevAsagi: dx = yon * Math.Abs(sev); dy = -1; break;
                case DogrultuTipi.SevYukari: dx = yon * Math.Abs(sev); dy = 1; break;
                // Angle in degrees from +x, counterclockwise; Sola has no effect here.
                case DogrultuTipi.Aci:
                    dx = Math.Cos(aci * Math.PI / 180);
                    dy = Math.Sin(aci * Math.PI / 180);
                    break;
                // Example: egim -2 to the right gives (1, -0.02), which normalizes to about
                // (0.9998, -0.02).
                default: dx = yon; dy = egim / 100; break;
            }
            // m is never zero: each branch has a component of magnitude 1 or lies on the unit
            // circle. Example: a slope of 1.5 downward to the left gives (-1.5, -1), so m ≈ 1.803
            // and the result is ≈ (-0.832, -0.555).
            double m = Math.Sqrt(dx * dx + dy * dy);
            return new PointD(dx / m, dy / m);
        }

        /// <summary>Parçanın renk kodu: etkin kod stilindeki özel renk önceliklidir;
        /// yoksa kod adına göre renk verir.</summary>
        public static Color ParcaRengi(string kod)
        {
            // Color.Empty when no style is active or the code has no entry, which passes control
            // to the name rules.
            var stilRenk = KodSetiStili.Etkin?.Bul(kod)?.Renk ?? Color.Empty;
            if (!stilRenk.IsEmpty) return stilRenk;
            // A null code becomes empty and yields Gray.
            string k = (kod ?? "").Trim().ToLowerInvariant();
            if (k.Length == 0) return Color.Gray;
            if (k.Contains("kaplama") || k.Contains("aşınma") || k.Contains("asinma")) return Color.FromArgb(40, 40, 40);
            if (k.Contains("binder")) return Color.FromArgb(110, 110, 110);
            if (k.Contains("banket")) return Color.Olive;
            // Order matters: "alt balast" must be tested before "balast", and "alt temel" before
            // "temel", since the shorter word also matches the longer one.
            if (k.Contains("alt balast") || k.Contains("subbalast")) return Color.SteelBlue;
            if (k.Contains("balast")) return Color.SaddleBrown;
            if (k.Contains("şev") || k.Contains("sev")) return Color.Sienna;
            if (k.Contains("alt temel") || k.Contains("alttemel")) return Color.SeaGreen;
            if (k.Contains("temel")) return Color.DarkOrange;
            if (k.Contains("pss") || k.Contains("koruyucu")) return Color.Chocolate;
            if (k.Contains("refüj") || k.Contains("refuj")) return Color.ForestGreen;
            if (k.Contains("kaldırım") || k.Contains("kaldirim")) return Color.DimGray;
            var paket = new[] { Color.RoyalBlue, Color.Crimson, Color.DarkCyan, Color.MediumPurple, Color.Goldenrod, Color.Teal, Color.IndianRed, Color.DarkSlateBlue };
            // Fallback color from a hash of the lowercased code, so the same code always gets the
            // same color. Masking with int.MaxValue clears the sign bit so the index is never
            // negative. Example: "ab" → 97·31+98 = 3105, and 3105 % 8 = 1 → Crimson.
            int sum = 0; foreach (char ch in k) sum = sum * 31 + ch;
            return paket[(sum & int.MaxValue) % paket.Length];
        }
    }

    /// <summary>Malzeme dolgu alanı: ad, renk ve alanı oluşturan nokta numaraları.</summary>
    public class MalzemeAlani
    {
        public string Ad { get; set; } = "Malzeme";
        /// <summary>
        /// Serialized as the "Renk" element holding ARGB including alpha, while the Color property
        /// itself is ignored.
        /// </summary>
        [XmlElement("Renk")] public int RenkArgb { get => Renk.ToArgb(); set => Renk = Color.FromArgb(value); }
        [XmlIgnore] public Color Renk { get; set; } = Color.SteelBlue;
        [XmlArrayItem("No")] public List<string> NoktaNolari { get; set; } = new List<string>();
        /// <summary>
        /// Copies the number list so edits to it stay separate; a null list becomes empty.
        /// </summary>
        public MalzemeAlani Kopyala() => new MalzemeAlani { Ad = Ad, Renk = Renk, NoktaNolari = new List<string>(NoktaNolari ?? new List<string>()) };
        public override string ToString() => Ad;
    }
}
