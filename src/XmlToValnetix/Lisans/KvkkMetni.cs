/*
 * Holds two compile-time text constants for personal-data consent: a one-sentence consent
 * statement and a longer information notice.
 */
namespace XmlToValnetix.Lisans
{
    internal static class KvkkMetni
    {
        /// <summary>
        /// The consent sentence refers to the notice and to storage in the EU, so a change to the
        /// storage location in Aydinlatma needs matching wording here.
        /// </summary>
        public const string Onay =
            "Aydınlatma metnini okudum; verilerimin yurt dışında (AB) saklanmasına açık rıza veriyorum.";

        /// <summary>
        /// The literals are joined with + and folded by the compiler into one constant string.
        /// Lines end in "\r\n", and an extra "\r\n" leaves a blank line between sections, each
        /// section being a heading line followed by its body lines. Bullet items start with "•",
        /// and an indented continuation line keeps a long bullet readable.
        /// </summary>
        public const string Aydinlatma =
            "SolmeMex — Kişisel Verilerin Korunması Aydınlatma Metni\r\n" +
            "\r\n" +
            "Veri sorumlusu: Örnek Sorumlu, e-posta: kvkk@veri-sorumlusu.example\r\n" +
            "\r\n" +
            "İşlenen kişisel veriler\r\n" +
            "• Kimlik ve iletişim: ad-soyad, e-posta adresi, firma bilgisi\r\n" +
            "• Cihaz ve kullanım: bilgisayarınıza ait geri çevrilemez özet cihaz kimliği, bilgisayar adı,\r\n" +
            "  program sürümü, giriş tarih ve saatleri\r\n" +
            "\r\n" +
            "İşleme amaçları\r\n" +
            "Üyeliğinizin doğrulanması, lisans koşullarının (kullanım süresi, cihaz sınırı) uygulanması,\r\n" +
            "programın kötüye kullanımının önlenmesi ve size destek verilmesi.\r\n" +
            "\r\n" +
            "Hukuki sebep\r\n" +
            "Sözleşmenin kurulması ve ifası (KVKK m.5/2-c) ve meşru menfaat (KVKK m.5/2-f).\r\n" +
            "\r\n" +
            "Yurt dışına aktarım\r\n" +
            "Verileriniz hizmet sağlayıcımız Supabase Inc.'in Avrupa Birliği'ndeki (Frankfurt, Almanya)\r\n" +
            "sunucularında saklanır. Bu aktarım için açık rızanız alınmaktadır (KVKK m.9).\r\n" +
            "\r\n" +
            "Saklama süresi\r\n" +
            "Üyeliğiniz süresince ve sona ermesinden itibaren [X] yıl.\r\n" +
            "\r\n" +
            "Haklarınız\r\n" +
            "KVKK m.11 kapsamındaki haklarınız (bilgi talep etme, düzeltme, silme, itiraz vb.) için\r\n" +
            "kvkk@veri-sorumlusu.example adresine başvurabilirsiniz.";
    }
}
