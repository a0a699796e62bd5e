/*
 * Holds tunable defaults, in metres per the class summary, as public mutable fields with
 * initializers; no logic runs here, so any code reading an instance sees these values unless the
 * caller overwrites them before use.
 */
namespace XmlToValnetix.Las
{
    /// <summary>
    /// LAS noktalarından zemin ve ray çıkarımı için ayarlar (metre).
    /// </summary>
    public class LasRayAyarlari
    {
        public double Hucre = 0.02;
        public double ZeminPenceresi = 0.3;
        public double AltKatman = 0.6;
        public double EnAzRayYuksekligi = 0.07;
        public double YanFarki = 0.05;
        public double KarsiYanFarki = 0.015;
        public double YanMesafesiEnAz = 0.08;
        public double YanMesafesiEnFazla = 0.14;
        public double EnAzBoy = 1.0;
        public double EnFazlaGenislik = 0.12;
        public double RayYuksekligi = 0.18;
        /// <summary>
        /// The bool flag here and the byte below are the only fields not measured in metres.
        /// </summary>
        public bool EsAra = true;
        public double HatAcikligi = 1.435;
        public double RayBasiGenisligi = 0.072;
        public double EsToleransi = 0.06;
        public double EsDuzgunlugu = 0.012;
        public double EsKotFarki = 0.2;
        public byte RaySinifi = 10;
    }
}
