namespace XmlToValnetix.Arayuz
{
    /// <summary>Açıklaması olan araç alanı komutu; açıklama menüde ipucu olarak gösterilir.</summary>
    public sealed class KomutSecenegi : AracAlaniKomutu
    {
        public readonly string Aciklama;

        public KomutSecenegi(string metin, System.Action eylem, string aciklama = null)
            : base(metin, eylem)
        {
            Aciklama = aciklama;
        }
    }
}
