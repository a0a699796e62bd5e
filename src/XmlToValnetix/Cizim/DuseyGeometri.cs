using System;
using System.Collections.Generic;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Düşey geometri (proje hattı) hesapları. Noktalar kilometre sırasındadır; iki nokta arası eğim
    /// doğrusudur. Ara noktalarda parabol kurp PVI'ye göre simetrik L boyundadır; daire kurp R yarıçaplı,
    /// iki eğim doğrusuna teğet gerçek dairedir (teğet boyu T = R·tan(Δ/2)).
    /// </summary>
    public static class DuseyGeometri
    {
        /// <summary>i. noktadan i+1. noktaya eğim (oran; 0.01 = %1).</summary>
        public static double Egim(IList<DuseyNokta> dusey, int i)
        {
            double boy = dusey[i + 1].Km - dusey[i].Km;
            return Math.Abs(boy) < 1e-12 ? 0 : (dusey[i + 1].Kot - dusey[i].Kot) / boy;
        }

        /// <summary>i. noktadaki eğim farkı: çıkış eğimi − giriş eğimi (tepede eksi, çukurda artı); uçlarda 0.</summary>
        public static double EgimFarki(IList<DuseyNokta> dusey, int i)
        {
            return i <= 0 || i >= dusey.Count - 1 ? 0 : Egim(dusey, i) - Egim(dusey, i - 1);
        }

        /// <summary>i. noktadaki kurbun yatay boyu; uçlarda ve kurpsuz noktada 0.</summary>
        public static double KurpBoyu(IList<DuseyNokta> dusey, int i)
        {
            KurpSinirlari(dusey, i, out double bas, out double bit);
            return bit - bas;
        }

        /// <summary>Kurbun başının ve sonunun kilometresi; kurp yoksa ikisi de PVI'nin kilometresi.</summary>
        private static void KurpSinirlari(IList<DuseyNokta> dusey, int i, out double bas, out double bit)
        {
            DuseyNokta n = dusey[i];
            bas = bit = n.Km;
            if (i <= 0 || i >= dusey.Count - 1 || n.Tip == DuseyKurpTipi.Yok) return;
            if (n.Tip == DuseyKurpTipi.Daire && n.Yaricap > 0)
            {
                double a1 = Math.Atan(Egim(dusey, i - 1)), a2 = Math.Atan(Egim(dusey, i));
                double teget = n.Yaricap * Math.Tan(Math.Abs(a2 - a1) / 2);
                bas = n.Km - teget * Math.Cos(a1);
                bit = n.Km + teget * Math.Cos(a2);
            }
            else if (n.Uzunluk > 0)
            {
                bas = n.Km - n.Uzunluk / 2;
                bit = n.Km + n.Uzunluk / 2;
            }
        }

        /// <summary>Km'deki proje kotu; iki noktadan az düşeyde ya da km ilk ve son noktanın dışındaysa null.</summary>
        public static double? KotAl(IList<DuseyNokta> dusey, double km)
        {
            if (dusey == null || dusey.Count < 2 || km < dusey[0].Km - 1e-9 || km > dusey[dusey.Count - 1].Km + 1e-9) return null;
            for (int i = 1; i < dusey.Count - 1; i++)
            {
                KurpSinirlari(dusey, i, out double bas, out double bit);
                if (bit - bas <= 0 || km < bas || km > bit) continue;
                DuseyNokta n = dusey[i];
                double g1 = Egim(dusey, i - 1), g2 = Egim(dusey, i);
                double basKotu = n.Kot - g1 * (n.Km - bas);
                if (n.Tip == DuseyKurpTipi.Daire && n.Yaricap > 0)
                {
                    // Merkez, giriş teğet noktasından teğete dik R ötede: çukurda üstte, tepede altta.
                    double a1 = Math.Atan(g1), yon = g2 > g1 ? 1 : -1;
                    double mx = bas - yon * n.Yaricap * Math.Sin(a1), mz = basKotu + yon * n.Yaricap * Math.Cos(a1);
                    double dx = km - mx;
                    return mz - yon * Math.Sqrt(Math.Max(0, n.Yaricap * n.Yaricap - dx * dx));
                }
                double x = km - bas;
                return basKotu + g1 * x + (g2 - g1) * x * x / (2 * (bit - bas));
            }
            int j = 0;
            while (j < dusey.Count - 2 && km > dusey[j + 1].Km) j++;
            return dusey[j].Kot + Egim(dusey, j) * (km - dusey[j].Km);
        }
    }
}
