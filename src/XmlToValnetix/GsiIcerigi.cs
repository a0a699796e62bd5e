/*
 * Turns rows of GSI words into levelling stations and returns them either as name/elevation pairs
 * or as a comma-separated table. Both public methods call Istasyonlar, which reads each row's
 * words through KelimeyiCoz. It keeps adding back and fore readings to one open station until a
 * row carries both a point word and an elevation word; that row closes the station and a new one
 * opens. Excellistesi then averages each station's readings with Ortalama and formats them with
 * Bicimlendir.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace XmlToValnetix
{
    public static class GsiIcerigi
    {
        /// <summary>
        /// KelimeyiCoz compares these codes with the first two characters of each word: 11 words
        /// give point text, and 33, 32 and 83 words give a number.
        /// </summary>
        private const string NoktaKodu = "11";
        private const string OkumaKodu = "33";
        private const string MesafeKodu = "32";
        private const string KotKodu = "83";

        /// <summary>
        /// Stations come back in the order they were closed, and a point number that closes several
        /// stations appears once for each of them.
        /// </summary>
        public static List<KeyValuePair<string, double>> NoktaKotlari(List<Array> gsiData)
        {
            List<KeyValuePair<string, double>> result = new List<KeyValuePair<string, double>>();
            foreach (Istasyon istasyon in Istasyonlar(gsiData))
            {
                result.Add(new KeyValuePair<string, double>(istasyon.Ad, istasyon.Kot));
            }
            return result;
        }

        /// <summary>
        /// Back distance and back reading on each row come from the following station's lists,
        /// because readings recorded after a station's elevation row are gathered into the next
        /// open station; the last row therefore shows 0 in both back columns.
        /// </summary>
        public static string Excellistesi(List<Array> gsiData)
        {
            List<Istasyon> istasyonlar = Istasyonlar(gsiData);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Nokta No,Geri Mesafe,İleri Mesafe,Geri Okuma,İleri Okuma,Kot");

            for (int i = 0; i < istasyonlar.Count; i++)
            {
                Istasyon istasyon = istasyonlar[i];
                Istasyon sonraki = i + 1 < istasyonlar.Count ? istasyonlar[i + 1] : null;

                sb.AppendLine(string.Join(",",
                    istasyon.Ad,
                    Bicimlendir(Ortalama(sonraki == null ? null : sonraki.GeriMesafe)),
                    Bicimlendir(Ortalama(istasyon.IleriMesafe)),
                    Bicimlendir(Ortalama(sonraki == null ? null : sonraki.GeriOkuma)),
                    Bicimlendir(Ortalama(istasyon.IleriOkuma)),
                    istasyon.Kot.ToString("F6", CultureInfo.InvariantCulture)));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Rows after the last row with an elevation word are dropped, because the open station is
        /// only added when it closes. Within a row, a later word with the same code overwrites an
        /// earlier one.
        /// </summary>
        private static List<Istasyon> Istasyonlar(List<Array> gsiData)
        {
            List<Istasyon> result = new List<Istasyon>();
            Istasyon istasyon = new Istasyon();

            foreach (Array row in gsiData)
            {
                string nokta = null;
                double? okuma = null;
                double? mesafe = null;
                char bilgiIlkKarakter = '\0';
                double? kot = null;
                bool kotVar = false;

                foreach (object item in row)
                {
                    if (!KelimeyiCoz(Convert.ToString(item), out string woi, out char bilgiIlk, out double deger, out string noktaMetni))
                        continue;

                    switch (woi)
                    {
                        case NoktaKodu:
                            nokta = noktaMetni; break;
                        case OkumaKodu:
                            okuma = deger; bilgiIlkKarakter = bilgiIlk; break;
                        case MesafeKodu:
                            mesafe = deger; break;
                        case KotKodu:
                            kot = deger; kotVar = true; break;
                    }
                }

                // A reading counts only when the same row also has point and distance words. The
                // first character of the reading word's info block picks the side: 1 or 5 for
                // back, 2 or 6 for fore, and any other character drops the pair.
                if (nokta != null && okuma != null && mesafe != null)
                {
                    if (bilgiIlkKarakter == '1' || bilgiIlkKarakter == '5')
                    {
                        istasyon.GeriOkuma.Add(okuma.Value);
                        istasyon.GeriMesafe.Add(mesafe.Value);
                    }
                    else if (bilgiIlkKarakter == '2' || bilgiIlkKarakter == '6')
                    {
                        istasyon.IleriOkuma.Add(okuma.Value);
                        istasyon.IleriMesafe.Add(mesafe.Value);
                    }
                }

                // Readings on this row were already added above, so the closing row's own
                // measurements belong to the station it closes.
                if (kotVar && nokta != null)
                {
                    istasyon.Ad = nokta;
                    istasyon.Kot = kot.Value;
                    result.Add(istasyon);
                    istasyon = new Istasyon();
                }
            }

            return result;
        }

        private static string Bicimlendir(double? deger)
        {
            return deger == null ? "0" : deger.Value.ToString("F6", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Arithmetic mean; a null or empty list gives null, which Bicimlendir writes as 0. For
        /// example, 1.2 and 1.4 give 1.3, written as 1.300000.
        /// </summary>
        private static double? Ortalama(List<double> degerler)
        {
            if (degerler == null || degerler.Count == 0)
                return null;

            double toplam = 0;
            foreach (double deger in degerler)
                toplam += deger;

            return toplam / degerler.Count;
        }

        /// <summary>
        /// Word layout is characters 0-1 code, 2-5 info block, 6 sign and 7 onward digits, and
        /// words shorter than 15 characters are rejected; for example 331800+00012345 gives code
        /// 33, info first character 1 and value 12345 / 10^4 = 1.2345.
        /// </summary>
        private static bool KelimeyiCoz(string kelime, out string wi, out char bilgiIlkKarakter, out double deger, out string noktaMetni)
        {
            wi = null;
            bilgiIlkKarakter = '\0';
            deger = 0;
            noktaMetni = null;

            if (string.IsNullOrEmpty(kelime) || kelime.Length < 15)
                return false;

            wi = kelime.Substring(0, 2);
            string bilgi = kelime.Substring(2, 4);
            bilgiIlkKarakter = bilgi.Length > 0 ? bilgi[0] : '\0';
            char isaret = kelime[6];
            string sayi = kelime.Substring(7);

            if (wi == NoktaKodu)
            {
                // Leading zeros are dropped from the point text, and an all-zero field becomes 0.
                noktaMetni = sayi.TrimStart('0');
                if (noktaMetni.Length == 0)
                    noktaMetni = "0";
                return true;
            }

            if (wi != OkumaKodu && wi != MesafeKodu && wi != KotKodu)
                return false;

            // NumberStyles.None accepts digits only, so a sign, space or decimal point inside the
            // digit field rejects the word.
            if (!long.TryParse(sayi, NumberStyles.None, CultureInfo.InvariantCulture, out long ham))
                return false;

            // Elevation words carry six implied decimals; reading and distance words carry four.
            int ondalik = wi == KotKodu ? 6 : 4;
            deger = ham / Math.Pow(10, ondalik);
            if (isaret == '-')
                deger = -deger;

            return true;
        }

        /// <summary>
        /// One station: name and elevation from the closing row, plus every back and fore reading
        /// and distance collected while it was open.
        /// </summary>
        private class Istasyon
        {
            public string Ad;
            public double Kot;
            public readonly List<double> GeriOkuma = new List<double>();
            public readonly List<double> GeriMesafe = new List<double>();
            public readonly List<double> IleriOkuma = new List<double>();
            public readonly List<double> IleriMesafe = new List<double>();
        }
    }
}
