/*
 * Computes and caches the cut and fill volumes between two surfaces picked by name from a shared
 * static provider. Each call to Sonuc compares a signature of the current surfaces with the one
 * stored at the last computation, and reruns YuzeyHacimHesap.Hesapla only when it changed. The
 * same run also builds a difference surface, which FarkYuzeyiAl hands out once. The factored Kazi,
 * Dolgu and Net values and SonucImzasi all go through Sonuc, so reading any of them brings the
 * cache up to date.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace XmlToValnetix.Cizim
{
    /// <summary>İki isimli yüzey arasındaki kazı/dolgu hacim hesabı. Yüzeyler ada göre bulunur; adlar benzersiz
    /// olmadığı için aynı addaki ilk yüzey alınır.</summary>
    public class HacimHesabi
    {
        /// <summary>Hesapların baktığı yüzeyler.</summary>
        public static Func<IEnumerable<YuzeyNesnesi>> Yuzeyler;

        [DisplayName("Ad")]
        public string Ad { get; set; } = "Hacim";
        [DisplayName("Açıklama")]
        public string Aciklama { get; set; } = "";
        /// <summary>Mevcut durum yüzeyinin adı (ör. arazi/altyapı).</summary>
        [DisplayName("Taban Yüzey")] [Description("Mevcut durum (ör. arazi).")]
        public string TabanYuzey { get; set; } = "";
        /// <summary>Karşılaştırılan yüzeyin adı (ör. proje/koridor yüzeyi).</summary>
        [DisplayName("Karşılaştırma Yüzeyi")]
        [Description("Yeni durum (ör. proje/koridor yüzeyi). Tabanın altında kalan kısmı kazı, üstünde kalanı dolgudur.")]
        public string KarsilastirmaYuzeyi { get; set; } = "";
        [DisplayName("Kazı Faktörü")] [Description("Kabarma katsayısı: kazı hacmi bununla çarpılır.")]
        public double KaziFaktoru { get; set; } = 1.0;
        [DisplayName("Dolgu Faktörü")] [Description("Sıkışma katsayısı: dolgu hacmi bununla çarpılır.")]
        public double DolguFaktoru { get; set; } = 1.0;

        /// <summary>
        /// Cached result and the Imza value it was computed for; Sonuc reuses the result while the
        /// two match.
        /// </summary>
        [NonSerialized] private HacimSonucu _sonuc;
        [NonSerialized] private string _imza;

        /// <summary>
        /// Difference surface from the last computation and the KaynakImzasi value taken at that
        /// time; FarkYuzeyiAl gives the surface away and clears it.
        /// </summary>
        [NonSerialized] private FarkYuzeyiVerisi _fark;
        [NonSerialized] private string _farkImzasi;

        public YuzeyNesnesi TabanAl() => YuzeyBul(TabanYuzey);
        public YuzeyNesnesi KarsilastirmaAl() => YuzeyBul(KarsilastirmaYuzeyi);

        /// <summary>
        /// A blank or null name finds nothing. Otherwise the first provider surface whose name
        /// matches, ignoring case, is returned. A missing provider counts as no surfaces.
        /// </summary>
        private static YuzeyNesnesi YuzeyBul(string ad)
        {
            ad = (ad ?? "").Trim();
            if (ad.Length == 0) return null;
            return (Yuzeyler?.Invoke() ?? Enumerable.Empty<YuzeyNesnesi>())
                .FirstOrDefault(y => string.Equals(YuzeyBoykesiti.YuzeyAdiAl(y), ad, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Ties the cache to the exact surface objects: the identity hash changes when a different
        /// object with the same name is found, and Surum changes when the same object is edited.
        /// </summary>
        private string Imza()
        {
            string Y(YuzeyNesnesi y) => y == null ? "-" : RuntimeHelpers.GetHashCode(y) + "," + y.Surum;
            return Y(TabanAl()) + "|" + Y(KarsilastirmaAl());
        }

        public HacimSonucu Sonuc()
        {
            string imza = Imza();
            if (_sonuc != null && imza == _imza) return _sonuc;
            _imza = imza;
            var t = TabanAl();
            var k = KarsilastirmaAl();
            // The old difference surface is dropped before recomputing. Its signature is taken now
            // so FarkVerisiVar and FarkYuzeyiAl can later tell whether the sources changed since.
            _fark = null;
            _farkImzasi = KaynakImzasi();
            // Comparing a surface with itself is reported as an error without computing anything.
            if (t != null && ReferenceEquals(t, k)) return _sonuc = new HacimSonucu { Hata = "Taban ve karşılaştırma aynı yüzey." };
            _sonuc = YuzeyHacimHesap.Hesapla(t, k, out _fark, true);
            // Hesapla already reports a missing surface generically; this replaces the message
            // with which one is missing, naming the base when both are.
            if (t == null || k == null) _sonuc.Hata = (t == null ? "Taban" : "Karşılaştırma") + " yüzeyi çizimde yok.";
            return _sonuc;
        }

        /// <summary>Fark yüzeyinin kaynağı: yüzey adları ile bulunan yüzeylerin sürüm, üçgen ve nokta sayısı.
        /// Bunlardan biri değişince önbellek bayatlar.</summary>
        public string KaynakImzasi()
        {
            string Y(string ad, YuzeyNesnesi y) => (ad ?? "").Trim() + ":" + (y == null ? "-" : y.Surum + "," + y.UcgenSayisi + "," + y.NoktaSayisi);
            return Y(TabanYuzey, TabanAl()) + "|" + Y(KarsilastirmaYuzeyi, KarsilastirmaAl());
        }

        public FarkYuzeyiVerisi FarkYuzeyiAl(bool zorla, out string imza)
        {
            // Recomputes when nothing is cached or the names or surface counts changed. It also
            // recomputes when zorla is set, the surface was already taken and the last result had
            // no error. Clearing _sonuc makes Sonuc bypass its cache.
            if (_sonuc == null || _farkImzasi != KaynakImzasi() || (zorla && _fark == null && _sonuc.Hata == null)) { _sonuc = null; Sonuc(); }
            imza = _farkImzasi;
            var f = _fark;
            // The surface is handed over once: a later call returns null unless something triggers
            // a recomputation.
            _fark = null;
            return f;
        }

        public bool FarkVerisiVar => _fark != null && _farkImzasi == KaynakImzasi();

        /// <summary>
        /// Reports freshness without triggering a computation.
        /// </summary>
        public bool Guncel => _sonuc != null && _imza == Imza();

        /// <summary>
        /// Raw volumes are scaled by the factors. For example, cut 100 with factor 1.2 gives 120
        /// and fill 80 with factor 0.9 gives 72, so Net is 48.
        /// </summary>
        public double Kazi => Sonuc().Kazi * KaziFaktoru;
        public double Dolgu => Sonuc().Dolgu * DolguFaktoru;
        public double Net => Kazi - Dolgu;

        public string SonucImzasi()
        {
            var s = Sonuc();
            // Sonuc runs first, so _imza reflects the current surfaces.
            return Ad + "|" + TabanYuzey + "|" + KarsilastirmaYuzeyi + "|" + KaziFaktoru + "|" + DolguFaktoru + "|" + _imza + "|" + s.Hata;
        }

        public HacimHesabi Kopyala()
        {
            // MemberwiseClone copies the settings; the caches are cleared so the copy computes its
            // own result instead of sharing this one's difference surface.
            var k = (HacimHesabi)MemberwiseClone();
            k._sonuc = null; k._imza = null;
            k._fark = null; k._farkImzasi = null;
            return k;
        }
    }
}
