namespace XmlToValnetix.Las
{
    /// <summary>Sınıfların üçgen modele katkısı.</summary>
    public static class LasModelSiniflari
    {
        /// <summary>Sınıfın noktalarının model planına (sınırına ve yüzeyine) katkısı: gürültü ve havada kalan
        /// sınıflar (tel, direk, tel bağlantısı, tünel kaplaması, kablo tavası) 0, diğerleri 1.</summary>
        public static int ModelePlanKatkisi(byte sinif)
        {
            switch (sinif)
            {
                case 7: case 13: case 14: case 15: case 16: case 18: case 64: case 65: return 0;
                default: return 1;
            }
        }
    }
}
