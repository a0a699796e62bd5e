namespace Common.Enum
{
    /// <summary>Düşey geometri öğesinin tipi.</summary>
    public enum ProfileAlignTip
    {
        /// <summary>Kırık nokta (PVI), kurpsuz.</summary>
        Line = 0,
        /// <summary>Parabolik düşey kurp (ParaCurve).</summary>
        Simple_Curve = 1,
        Parabol = Simple_Curve,
        /// <summary>Dairesel düşey kurp (CircCurve).</summary>
        Circle = 2,
        Curve = Circle
    }
}
