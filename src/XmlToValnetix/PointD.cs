namespace XmlToValnetix
{
    /// <summary>
    /// Immutable X/Y pair in double precision. The readonly fields mean the coordinates are fixed
    /// when it is constructed.
    /// </summary>
    public struct PointD
    {
        public readonly double X;
        public readonly double Y;
        public PointD(double x, double y) { X = x; Y = y; }
    }
}
