using System.Runtime.CompilerServices;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Boy kesit, koridor kesiti ve kot okumalarında kullanılan yüzey üçgen ızgaraları. Her yüzeyin ızgarası
    /// bir kez kurulur; yüzeyin sürümü değişince (düzenleme, taşıma, yeniden oluşturma) yeniden kurulur.
    /// Yüzey çizimden çıkınca ızgarası da bırakılır.
    /// </summary>
    internal static class BoykesitHesaplayici
    {
        private sealed class Kayit
        {
            public int Surum;
            public EnkesitHesaplayici.UcgenIndeksi Indeks;
        }

        private static readonly ConditionalWeakTable<YuzeyNesnesi, Kayit> _kayitlar = new ConditionalWeakTable<YuzeyNesnesi, Kayit>();

        internal static EnkesitHesaplayici.UcgenIndeksi Indeks(YuzeyNesnesi yuzey)
        {
            var kayit = _kayitlar.GetOrCreateValue(yuzey);
            lock (kayit)
            {
                if (kayit.Indeks == null || kayit.Surum != yuzey.Surum)
                {
                    kayit.Indeks = new EnkesitHesaplayici.UcgenIndeksi(yuzey);
                    kayit.Surum = yuzey.Surum;
                }
                return kayit.Indeks;
            }
        }
    }
}
