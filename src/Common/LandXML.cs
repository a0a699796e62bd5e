// LandXML-1.2 modeli (xsd.exe biçiminde): yalnızca dönüştürücülerin okuduğu öğe ve nitelikler.
// Dönüştürücü dosyalarının bir kısmı bu sınıfları "using Common;" yazmadan kullanır.
global using Common;

using System.Xml.Serialization;

namespace Common
{
    [XmlType(AnonymousType = true, Namespace = "http://www.landxml.org/schema/LandXML-1.2")]
    [XmlRoot(Namespace = "http://www.landxml.org/schema/LandXML-1.2", IsNullable = false)]
    public partial class LandXML
    {
        /// <summary>
        /// If the CgPoints or Alignments element is absent, this property stays null, so readers
        /// must check before using it.
        /// </summary>
        [XmlElement("CgPoints")]
        public LandXMLCgPoints CgPoints { get; set; }

        [XmlElement("Alignments")]
        public LandXMLAlignments Alignments { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.landxml.org/schema/LandXML-1.2")]
    public partial class LandXMLCgPoints
    {
        /// <summary>
        /// With no wrapper element, each repeated CgPoint child becomes one array entry; the array
        /// is null when none appear.
        /// </summary>
        [XmlElement("CgPoint")]
        public LandXMLCgPoint[] CgPoint { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.landxml.org/schema/LandXML-1.2")]
    public partial class LandXMLCgPoint
    {
        /// <summary>
        /// Optional attribute; it stays null when missing.
        /// </summary>
        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public string code { get; set; }

        /// <summary>"Kuzey Doğu Kot" metni.</summary>
        [XmlText]
        public string value { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.landxml.org/schema/LandXML-1.2")]
    public partial class LandXMLAlignments
    {
        /// <summary>Dosyadaki ilk güzergah.</summary>
        [XmlElement("Alignment")]
        public LandXMLAlignmentsAlignment Alignment { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.landxml.org/schema/LandXML-1.2")]
    public partial class LandXMLAlignmentsAlignment
    {
        [XmlElement("CoordGeom")]
        public LandXMLAlignmentsAlignmentCoordGeom CoordGeom { get; set; }

        /// <summary>
        /// One entry per StaEquation child, or null when the alignment has none.
        /// </summary>
        [XmlElement("StaEquation")]
        public LandXMLAlignmentsAlignmentStaEquation[] StaEquation { get; set; }

        [XmlElement("Profile")]
        public LandXMLAlignmentsAlignmentProfile Profile { get; set; }

        [XmlElement("Cant")]
        public LandXMLAlignmentsAlignmentCant Cant { get; set; }

        [XmlAttribute]
        public string name { get; set; }

        /// <summary>
        /// A missing decimal attribute stays 0, so a staStart of 0 cannot be told apart from an
        /// absent one.
        /// </summary>
        [XmlAttribute]
        public decimal staStart { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.landxml.org/schema/LandXML-1.2")]
    public partial class LandXMLAlignmentsAlignmentCoordGeom
    {
        /// <summary>
        /// The element name chooses the runtime type of each entry, and entries keep their document
        /// order. Lines, arcs and spirals therefore stay in their sequence along the alignment, and
        /// consumers switch on the entry type.
        /// </summary>
        [XmlElement("Line", typeof(LandXMLAlignmentsAlignmentCoordGeomLine))]
        [XmlElement("Curve", typeof(LandXMLAlignmentsAlignmentCoordGeomCurve))]
        [XmlElement("Spiral", typeof(LandXMLAlignmentsAlignmentCoordGeomSpiral))]
        public object[] Items { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.landxml.org/schema/LandXML-1.2")]
    public partial class LandXMLAlignmentsAlignmentCoordGeomLine
    {
        /// <summary>"Kuzey Doğu"</summary>
        public string Start { get; set; }

        /// <summary>
        /// Like Start, this is a space-separated coordinate pair kept as raw text; the caller does
        /// the parsing.
        /// </summary>
        public string End { get; set; }

        [XmlAttribute]
        public decimal length { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.landxml.org/schema/LandXML-1.2")]
    public partial class LandXMLAlignmentsAlignmentCoordGeomCurve
    {
        public string Start { get; set; }

        public string Center { get; set; }

        public string End { get; set; }

        [XmlAttribute]
        public decimal radius { get; set; }

        [XmlAttribute]
        public decimal length { get; set; }

        /// <summary>"cw" sağa, "ccw" sola dönüş.</summary>
        [XmlAttribute]
        public string rot { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.landxml.org/schema/LandXML-1.2")]
    public partial class LandXMLAlignmentsAlignmentCoordGeomSpiral
    {
        public string Start { get; set; }

        public string PI { get; set; }

        public string End { get; set; }

        [XmlAttribute]
        public decimal length { get; set; }

        /// <summary>Sayı ya da sonsuz için "INF".</summary>
        [XmlAttribute]
        public string radiusStart { get; set; }

        /// <summary>
        /// Kept as text like radiusStart, because a value such as "INF" would fail decimal parsing.
        /// </summary>
        [XmlAttribute]
        public string radiusEnd { get; set; }

        [XmlAttribute]
        public string rot { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.landxml.org/schema/LandXML-1.2")]
    public partial class LandXMLAlignmentsAlignmentStaEquation
    {
        /// <summary>
        /// The internal station where the equation applies; staBack and staAhead give the station
        /// values on either side of it.
        /// </summary>
        [XmlAttribute]
        public decimal staInternal { get; set; }

        [XmlAttribute]
        public decimal staBack { get; set; }

        [XmlAttribute]
        public decimal staAhead { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.landxml.org/schema/LandXML-1.2")]
    public partial class LandXMLAlignmentsAlignmentProfile
    {
        /// <summary>
        /// One entry per surface profile; each entry's PntList2D holds its points as a single block
        /// of text.
        /// </summary>
        [XmlElement("ProfSurf")]
        public LandXMLAlignmentsAlignmentProfileProfSurf[] ProfSurf { get; set; }

        [XmlElement("ProfAlign")]
        public LandXMLAlignmentsAlignmentProfileProfAlign ProfAlign { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.landxml.org/schema/LandXML-1.2")]
    public partial class LandXMLAlignmentsAlignmentProfileProfSurf
    {
        public string PntList2D { get; set; }

        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public string state { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.landxml.org/schema/LandXML-1.2")]
    public partial class LandXMLAlignmentsAlignmentProfileProfAlign
    {
        /// <summary>
        /// Follows the same pattern as CoordGeom.Items: entries are PVI, ParaCurve or CircCurve
        /// objects in document order. Yardimci.GetirProfilAlignDetaylar switches on exactly these
        /// three types and throws for anything else.
        /// </summary>
        [XmlElement("PVI", typeof(LandXMLAlignmentsAlignmentProfileProfAlignPVI))]
        [XmlElement("ParaCurve", typeof(LandXMLAlignmentsAlignmentProfileProfAlignParaCurve))]
        [XmlElement("CircCurve", typeof(LandXMLAlignmentsAlignmentProfileProfAlignCircCurve))]
        public object[] Items { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.landxml.org/schema/LandXML-1.2")]
    public partial class LandXMLAlignmentsAlignmentProfileProfAlignPVI
    {
        /// <summary>"Km Kot"</summary>
        [XmlText]
        public string Value { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.landxml.org/schema/LandXML-1.2")]
    public partial class LandXMLAlignmentsAlignmentProfileProfAlignParaCurve
    {
        /// <summary>
        /// GetirProfilAlignDetaylar copies this into the package's Length; a PVI leaves Length at
        /// 0.
        /// </summary>
        [XmlAttribute]
        public decimal length { get; set; }

        /// <summary>
        /// Holds "station elevation" text. GetirProfilAlignDetaylar splits it on whitespace and
        /// parses the first two tokens with the invariant culture.
        /// </summary>
        [XmlText]
        public string Value { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.landxml.org/schema/LandXML-1.2")]
    public partial class LandXMLAlignmentsAlignmentProfileProfAlignCircCurve
    {
        [XmlAttribute]
        public decimal length { get; set; }

        /// <summary>
        /// Copied into the package's Radius only for circular curves; parabolic curves and PVIs
        /// leave Radius at 0.
        /// </summary>
        [XmlAttribute]
        public decimal radius { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.landxml.org/schema/LandXML-1.2")]
    public partial class LandXMLAlignmentsAlignmentCant
    {
        /// <summary>
        /// Cant stations in document order; Yardimci.GetirCantDetaylar turns each one into a
        /// CantPackage.
        /// </summary>
        [XmlElement("CantStation")]
        public LandXMLAlignmentsAlignmentCantCantStation[] CantStation { get; set; }

        /// <summary>Ray açıklığı (m).</summary>
        [XmlAttribute]
        public decimal gauge { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.landxml.org/schema/LandXML-1.2")]
    public partial class LandXMLAlignmentsAlignmentCantCantStation
    {
        [XmlAttribute]
        public decimal station { get; set; }

        /// <summary>Uygulanan dever (mm).</summary>
        [XmlAttribute]
        public decimal appliedCant { get; set; }

        /// <summary>
        /// Set only when the attribute is present; the serializer pairs it with speedSpecified
        /// below.
        /// </summary>
        [XmlAttribute]
        public decimal speed { get; set; }

        /// <summary>
        /// Follows the XmlSerializer "Specified" convention. Reading sets it true when the speed
        /// attribute exists, and writing omits the attribute while it is false. This lets a speed
        /// of 0 be told apart from no speed.
        /// </summary>
        [XmlIgnore]
        public bool speedSpecified { get; set; }

        /// <summary>"cw" ya da "ccw".</summary>
        [XmlAttribute]
        public string curvature { get; set; }
    }
}
