using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    // Çizim ekranı: Araç Alanı > Yüzeyler > (yüzey) > Tanım > Düzenlemeler düğümünün komutları.
    public partial class CizimEkrani : Form
    {
        /// <summary>Düzenleme Ekle: yüzey seçilir, Özellikler'de Yüzey Düzenle komutları açılır.</summary>
        private void DuzenlemeEklemeyiBaslat()
        {
            YuzeyNesnesi yuzey = KomutYuzeyi("Düzenleme Ekle");
            if (yuzey == null) return;
            AracAlaniSec(new[] { yuzey }, true);
            OzellikleriGoster();
            KomutIpucu("Düzenleme Ekle: Özellikler'in altındaki Yüzey Düzenle komutlarından birini seçin.");
        }

        /// <summary>Düzenleme Sil: yüzeyin son düzenlemesi geri alınır.</summary>
        private void DuzenlemeSilmeyiBaslat()
        {
            YuzeyNesnesi yuzey = KomutYuzeyi("Düzenleme Sil");
            if (yuzey != null) YuzeyDuzenlemesiniGeriAl(yuzey);
        }

        /// <summary>Araç Alanı listesinde seçili düzenleme satırı (yoksa null).</summary>
        private DuzenlemeSatiri SeciliDugum()
        {
            // Returns null when there is no Araç Alanı; with several rows selected, only the first
            // editing row counts.
            return _aracAlani?.SeciliSatirlar().OfType<DuzenlemeSatiri>().FirstOrDefault();
        }

        /// <summary>Sıra numarası verilen düzenlemenin açıklamasını sorar.</summary>
        private void TanimAciklamaSor(YuzeyNesnesi yuzey, List<YuzeyDuzenlemesi> liste, int sira)
        {
            YuzeyDuzenlemesi duzenleme = liste.FirstOrDefault(d => d.Sira == sira);
            // If no item has this number, or the user cancels, nothing changes and the document is
            // not marked modified.
            if (duzenleme == null || !MetinSor("Açıklama Ver - " + yuzey.Ad, "Düzenlemenin açıklaması:", duzenleme.Tanim, out string metin))
                return;
            duzenleme.Tanim = metin;
            BelgeyiDegisti();
            AracAlaniniGuncelle(true);
        }

        /// <summary>Düzenlemelerin sıra numaralarını liste sırasıyla 1'den başlayarak yeniden verir.</summary>
        private void TanimSirasiniDuzelt(YuzeyNesnesi yuzey, List<YuzeyDuzenlemesi> liste)
        {
            int duzeltilen = 0;
            for (int i = 0; i < liste.Count; i++)
            {
                // Only numbers that differ are counted and rewritten. For example, 1, 3, 4 becomes
                // 1, 2, 3 with two corrections; an already correct list leaves the document
                // unmodified.
                if (liste[i].Sira == i + 1) continue;
                liste[i].Sira = i + 1;
                duzeltilen++;
            }
            if (duzeltilen > 0)
            {
                BelgeyiDegisti();
                AracAlaniniGuncelle(true);
            }
            KomutIpucu("\"" + yuzey.Ad + "\" düzenlemeleri: " + (duzeltilen > 0 ? duzeltilen + " sıra numarası düzeltildi." : "sıralama doğru."));
        }
    }
}
