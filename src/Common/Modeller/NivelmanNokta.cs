namespace Common.Modeller
{
    /// <summary>MDT nivelman listesinin bir satırı.</summary>
    public class NivelmanNokta
    {
        public string NokNo { get; set; }
        /// <summary>"Geri", "Orta" ya da "ileri" okuma.</summary>
        public string NokBilgi { get; set; }
        public decimal Okuma { get; set; }
        public decimal Mesafe { get; set; }
        public decimal Kot { get; set; }
        public string Not { get; set; }
    }
}
