using System;
using System.Collections.Generic;
using System.Drawing;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Yazdırma sırasında nesnelerin kalem rengini ve kalınlığını kalem tablosuna göre veren bağlam.
    /// CizimBaglami.YazdirmaKur ile kurulur; kurulu olduğu sürece nesneler ekran rengi ve
    /// ekran kalınlığı yerine buradaki eşlemeyi kullanır.
    /// </summary>
    public sealed class YazdirmaBaglami
    {
        private readonly KalemRenkModu _mod;
        private readonly Dictionary<int, KalemTablosuSatiri> _kalemler = new Dictionary<int, KalemTablosuSatiri>();
        private readonly bool _nesneKalinliklari;
        private readonly double _varsayilanKalinlikMm;
        private readonly double _mmBasinaPiksel;

        /// <param name="tablo">Kalem tablosu: renk modu (renkli, siyah-beyaz ya da gri tonlama) ve satırları.</param>
        /// <param name="nesneKalinliklari">Obje / tabaka çizgi kalınlıkları kullanılsın mı?</param>
        /// <param name="varsayilanKalinlikMm">Kalınlığı belirsiz çizgilerin kalınlığı (mm).</param>
        /// <param name="mmBasinaPiksel">Yazdırma yüzeyinde 1 mm'nin piksel karşılığı (ör. dpi / 25.4).</param>
        public YazdirmaBaglami(KalemTablosu tablo, bool nesneKalinliklari, double varsayilanKalinlikMm, double mmBasinaPiksel)
        {
            _mod = tablo.Mod;
            foreach (KalemTablosuSatiri k in tablo.Satirlar)
                _kalemler[Anahtar(Color.FromArgb(k.Renk))] = k;
            _nesneKalinliklari = nesneKalinliklari;
            _varsayilanKalinlikMm = varsayilanKalinlikMm;
            _mmBasinaPiksel = mmBasinaPiksel;
        }

        /// <summary>Tablo, saydamlığı dikkate almadan rengin kendisine göre eşlenir.</summary>
        private static int Anahtar(Color renk) => Color.FromArgb(255, renk).ToArgb();

        private bool KalemBul(Color renk, out KalemTablosuSatiri kalem)
        {
            kalem = null;
            return !renk.IsEmpty && _kalemler.TryGetValue(Anahtar(renk), out kalem);
        }

        /// <summary>Çizim renginin kağıttaki karşılığı: önce kalem tablosu, sonra renk modu.
        /// Nesne renginin saydamlığı korunur.</summary>
        public Color Renk(Color renk)
        {
            Color cikis = KalemBul(renk, out KalemTablosuSatiri kalem) && kalem.Cikis.HasValue
                ? Color.FromArgb(renk.A, kalem.Cikis.Value)
                : renk;
            switch (_mod)
            {
                case KalemRenkModu.SiyahBeyaz:
                    return Color.FromArgb(cikis.A, 0, 0, 0);
                case KalemRenkModu.GriTonlama:
                    int gri = (cikis.R * 299 + cikis.G * 587 + cikis.B * 114) / 1000;
                    return Color.FromArgb(cikis.A, gri, gri, gri);
                default:
                    return cikis;
            }
        }

        /// <summary>
        /// Kalem kalınlığı (yazdırma yüzeyinin pikseli). Sıra: kalem tablosundaki kalınlık; o yoksa,
        /// istenmişse obje/tabaka kalınlığı (mm); o da yoksa varsayılan kalınlık. Varsayılan kalınlık
        /// nesnenin ekrandaki sembolik kalınlığıyla (1 piksel = 1 kat) çarpılır.
        /// </summary>
        /// <param name="renk">Obje ya da tabaka rengi (kalem tablosu anahtarı).</param>
        /// <param name="mm">Obje / tabaka çizgi kalınlığı (mm); 0 = tanımsız.</param>
        /// <param name="varsayilan">Nesnenin ekrandaki kalem kalınlığı (piksel).</param>
        public float Kalinlik(Color renk, double mm, float varsayilan)
        {
            double kalinlik;
            if (KalemBul(renk, out KalemTablosuSatiri kalem) && kalem.KalinlikMm > 0)
                kalinlik = kalem.KalinlikMm;
            else if (_nesneKalinliklari && mm > 0)
                kalinlik = mm;
            else
                kalinlik = _varsayilanKalinlikMm * varsayilan;
            return (float)(kalinlik * _mmBasinaPiksel);
        }
    }
}
