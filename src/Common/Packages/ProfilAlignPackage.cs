using Common.Enum;

namespace Common.Packages
{
    /// <summary>Düşey geometri öğesinin ayrıntıları; boş paket (başta/sonda komşu yoksa) sıfırlardır.</summary>
    public class ProfilAlignPackage
    {
        public decimal KM { get; set; }
        public decimal Kot { get; set; }
        /// <summary>Düşey kurp boyu; kırık noktada (PVI) 0.</summary>
        public decimal Length { get; set; }
        public decimal Radius { get; set; }
        public ProfileAlignTip ProfilAlignTip { get; set; }
    }

    /// <summary>Dever istasyonunun km, dever (mm) ve yönü ("cw"/"ccw").</summary>
    public class CantPackage
    {
        public decimal KM { get; set; }
        public decimal Cant { get; set; }
        public string Yon { get; set; }
    }
}
