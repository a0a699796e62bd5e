namespace XmlToValnetix.Cizim
{
    /// <summary>Güzergah üzerinde tasarım kriterlerine uymayan bir yer.</summary>
    public class KriterIhlali
    {
        /// <summary>Parça sırası (-1: belli bir parçaya bağlı değil).</summary>
        public int Parca = -1;

        /// <summary>
        /// Location of this violation along the route, independent of Parca.
        /// </summary>
        public double Km;
        public string Metin;
    }
}
