using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using XmlToValnetix.Arayuz;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    // Çizim ekranı: stil listeleri (Araç Alanı > Ayarlar, Güzergah Stilleri penceresi) için ortak komutlar.
    public partial class CizimEkrani : Form
    {
        /// <summary>Stil komutlarının açıldığı yer: stil türünün listesi ya da tek stilin alt düğümü.</summary>
        private enum StilekranTuru { Liste, Altdal }

        /// <summary>Stil listesi satırı: stil, listede görünen metin ve onu kullanan obje sayısı.</summary>
        private sealed class stilSatiri
        {
            public readonly GuzergahStili Stil;
            private readonly string _metin;
            private readonly int _adet;

            public stilSatiri(GuzergahStili stil, string metin, int adet)
            {
                Stil = stil;
                _metin = metin;
                _adet = adet;
            }

            /// <summary>
            /// For example, "Ray" used by 3 objects reads "Ray   (3 obje)". A count of 0 shows the
            /// text alone.
            /// </summary>
            public override string ToString() => _metin + (_adet > 0 ? "   (" + _adet + " obje)" : "");
        }

        /// <summary>Çizimdeki stillerden programın hazır şablonlarından gelenler (adı, türü ve oluşturma tarihi hazır şablonla aynı).</summary>
        private List<CizimStili> Hazirlar
        {
            get
            {
                // A style counts as built-in only if a template matches it on type,
                // case-insensitive name and creation date. A style with the same name but a
                // different creation date is left out.
                return cizimPaneli1.Stiller.Where(s => s.HazirStiller().Any(h => h.GetType() == s.GetType()
                    && string.Equals(h.Ad, s.Ad, StringComparison.OrdinalIgnoreCase) && h.OlusturmaTarihi == s.OlusturmaTarihi)).ToList();
            }
        }

        /// <summary>Stil, verilen adlı hazır şablonun değerlerini değiştirmeden taşıyor mu?</summary>
        private static bool StileEsitlemeBak(string ad, CizimStili stil)
        {
            // The template is found by type plus a case-insensitive name. If no template has that
            // name, the style is never treated as unchanged.
            CizimStili hazir = stil.HazirStiller().FirstOrDefault(h => h.GetType() == stil.GetType() && string.Equals(h.Ad, ad, StringComparison.OrdinalIgnoreCase));
            if (hazir == null) return false;
            foreach (PropertyInfo p in stil.GetType().GetProperties())
            {
                // Only readable and writable non-indexer properties are compared. Liste, Surum,
                // Degistiren and DegistirmeTarihi are skipped, so a style still matches the
                // template after those change.
                if (!p.CanRead || !p.CanWrite || p.GetIndexParameters().Length > 0 || p.Name == "Liste" || p.Name == "Surum"
                    || p.Name == "Degistiren" || p.Name == "DegistirmeTarihi")
                    continue;
                // Equals(object, object) treats two nulls as equal. Values without their own
                // equality match only when they are the same instance.
                if (!Equals(p.GetValue(stil), p.GetValue(hazir))) return false;
            }
            return true;
        }

        /// <summary>Stil türü listesinin komutları: yeni stil ve türe özel (varsayılan stile uygulanan) komutlar.</summary>
        private IEnumerable<AracAlaniKomutu> StilTuruKomutlari<T>(StilekranTuru tur, Func<T, IEnumerable<AracAlaniKomutu>> ekKomutlar)
            where T : CizimStili, new()
        {
            yield return new AracAlaniKomutu("Yeni " + new T().TurAdi + "...", () => YeniStil(typeof(T), null, this)) { Kalin = true };
            // Type-level extra commands are built with a null style, and a list node has no style
            // of its own, so only those extras and a separator follow "Yeni".
            foreach (AracAlaniKomutu komut in StilKomutlari(ekKomutlar == null ? new List<AracAlaniKomutu>() : ekKomutlar(null).ToList(),
                tur, _ => StillerDegisti(), true, this, null))
                yield return komut;
        }

        /// <summary>Listede seçili stil satırlarının komutları: ilkini düzenle/kopyala, hepsini sil.</summary>
        private IEnumerable<AracAlaniKomutu> StilSatirKomutlari<T>(List<T> secili, Action<CizimStili> degisti, bool silinebilir)
            where T : CizimStili
        {
            if (secili.Count == 0) yield break;
            T ilk = secili[0];
            // Edit and copy act on the first selected style only, while delete walks the whole
            // selection. In every case the callback runs once, with the first style.
            yield return new AracAlaniKomutu("Düzenle...", () => { StiliDuzenle(ilk, this); degisti(ilk); }) { Kalin = true };
            yield return new AracAlaniKomutu("Kopyala...", () => { YeniStil(ilk.GetType(), ilk, this); degisti(ilk); });
            yield return new AracAlaniKomutu(secili.Count > 1 ? "Sil (" + secili.Count + ")" : "Sil", () =>
            {
                foreach (T stil in secili) StiliSil(stil, this);
                degisti(ilk);
            }, silinebilir);
        }

        /// <summary>Tek bir stilin (alt düğümde) düzenle/kopyala/sil komutları ve türe özel ek komutlar;
        /// liste düğümünde yalnız ek komutlar verilir.</summary>
        private IEnumerable<AracAlaniKomutu> StilKomutlari(List<AracAlaniKomutu> ekKomutlar, StilekranTuru tur,
            Action<CizimStili> degisti, bool silinebilir, IWin32Window sahip, CizimStili stil)
        {
            if (tur == StilekranTuru.Altdal && stil != null)
            {
                yield return new AracAlaniKomutu("Düzenle...", () => { StiliDuzenle(stil, sahip); degisti(stil); }) { Kalin = true };
                yield return new AracAlaniKomutu("Kopyala...", () => { YeniStil(stil.GetType(), stil, sahip); degisti(stil); });
                yield return new AracAlaniKomutu("Sil", () => { StiliSil(stil, sahip); degisti(stil); }, silinebilir);
            }
            // The separator is emitted only when extra commands follow it, so the menu never ends
            // on a separator.
            if (ekKomutlar.Count == 0) yield break;
            yield return AracAlaniKomutu.Ayrac;
            foreach (AracAlaniKomutu komut in ekKomutlar) yield return komut;
        }
    }
}
