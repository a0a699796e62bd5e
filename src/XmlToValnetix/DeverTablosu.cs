/*
 * Holds a table of cant values (rail) or left/right cross slopes (road) by chainage, plus speed
 * ranges and manually entered cant ranges. Per-km queries interpolate linearly between consecutive
 * rows. GuzergahtanOku fills a table from a parsed alignment's Cant element, and
 * XmlDosyasinaKaydet writes the rows back into the Cant element of an XML file on disk. DeverGetir
 * and EgimGetir feed EksenKotFarki and Uygula, which turn cant into an axis height offset and a
 * rotated, lifted cross-section point. Imza serialises the whole content so that AyniMi can
 * compare two tables.
 */
namespace XmlToValnetix
{
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

/// <summary>
/// Güzergah boyunca km'ye göre dever (demiryolu) veya taraf eğimi (karayolu) tablosu;
/// tip kesidin her kilometrede döndürülmesi ve eksen kot farkının hesaplanması için kullanılır.
/// </summary>
public class DeverTablosu
{
    /// <summary>
    /// The lookups treat each consecutive pair of rows as an interval in list order, so rows are
    /// expected in ascending Km.
    /// </summary>
    public readonly List<DeverSatiri> Satirlar = new List<DeverSatiri>();

    /// <summary>Ray açıklığı (m).</summary>
    public double Ekartman = 1.5;

    /// <summary>
    /// Chooses how rows are read: rail uses Dever in millimetres against Ekartman, and road uses
    /// SolEgim/SagEgim in percent.
    /// </summary>
    public DeverTuru Tur;
    /// <summary>
    /// Percentage used only by the road branch of EksenKotFarki.
    /// </summary>
    public double NormalBombe = 2.5;

    /// <summary>Dönmenin uygulandığı eksen.</summary>
    public DonmeEkseni DonmeEkseni;
    /// <summary>
    /// Multiplied by a slope difference in percent in EksenKotFarki, so the result is a height in
    /// the same unit as this width.
    /// </summary>
    public double DonenGenislik = 3.5;
    public readonly List<LivreHizi> LivreHizlari = new List<LivreHizi>();
    public readonly List<ElleDever> ElleDeverler = new List<ElleDever>();

    public bool Karayolu { get { return Tur == DeverTuru.Karayolu; } }

    public DeverTablosu Kopyala()
    {
        // Scalars are set in the initializer, but the readonly lists are filled with per-item
        // clones, so editing the copy's rows leaves this table untouched.
        var kopya = new DeverTablosu
        {
            Ekartman = Ekartman,
            Tur = Tur,
            NormalBombe = NormalBombe,
            DonmeEkseni = DonmeEkseni,
            DonenGenislik = DonenGenislik
        };
        kopya.Satirlar.AddRange(Satirlar.Select(s => s.Kopyala()));
        kopya.LivreHizlari.AddRange(LivreHizlari.Select(l => l.Kopyala()));
        kopya.ElleDeverler.AddRange(ElleDeverler.Select(d => d.Kopyala()));
        return kopya;
    }

    /// <summary>Km için el ile yazılmış dever varsa onu; yoksa null.</summary>
    public double? ElleDeverAl(double km)
    {
        // Searching from the end lets the last overlapping range win, and the 1E-6 tolerance keeps
        // both ends inclusive despite rounding.
        for (int i = ElleDeverler.Count - 1; i >= 0; i--)
        {
            var aralik = ElleDeverler[i];
            if (km >= aralik.BaslangicKm - 1E-6 && km <= aralik.BitisKm + 1E-6)
                return aralik.Dever;
        }
        return null;
    }

    public double? LivreHiziAl(double km)
    {
        for (int i = LivreHizlari.Count - 1; i >= 0; i--)
        {
            var aralik = LivreHizlari[i];
            // Ranges with zero or negative speed are skipped, so an earlier overlapping range can
            // still answer.
            if (km < aralik.BaslangicKm - 1E-6 || km > aralik.BitisKm + 1E-6 || aralik.Hiz <= 0) continue;
            return aralik.Hiz;
        }
        return null;
    }

    /// <summary>Tablonun tüm içeriğini karşılaştırmak için içerik imzası.</summary>
    public string Imza()
    {
        var ci = CultureInfo.InvariantCulture;
        var sb = new StringBuilder();
        // The "R" format with invariant culture gives identical text for identical doubles on any
        // machine, and the "|l" and "|m" prefixes keep the speed and manual lists apart.
        sb.Append((int)Tur).Append(',')
          .Append(Ekartman.ToString("R", ci)).Append(',')
          .Append(NormalBombe.ToString("R", ci)).Append(',')
          .Append((int)DonmeEkseni).Append(',')
          .Append(DonenGenislik.ToString("R", ci));
        foreach (var satir in Satirlar)
            sb.Append('|')
              .Append(satir.Km.ToString("R", ci)).Append(',')
              .Append(satir.Dever.ToString("R", ci)).Append(',')
              .Append(satir.SolEgim.ToString("R", ci)).Append(',')
              .Append(satir.SagEgim.ToString("R", ci))
              .Append(satir.Yon);
        foreach (var aralik in LivreHizlari)
            sb.Append("|l").Append(aralik.BaslangicKm.ToString("R", ci)).Append(',')
              .Append(aralik.BitisKm.ToString("R", ci)).Append(',')
              .Append(aralik.Hiz.ToString("R", ci));
        foreach (var aralik in ElleDeverler)
            sb.Append("|m").Append(aralik.BaslangicKm.ToString("R", ci)).Append(',')
              .Append(aralik.BitisKm.ToString("R", ci)).Append(',')
              .Append(aralik.Dever.ToString("R", ci));
        return sb.ToString();
    }

    /// <summary>
    /// Km'deki sol/sağ taraf eğimlerini (%) getirir.
    /// </summary>
    /// <param name="km">Kilometre</param>
    /// <param name="egim">Taraf eğimleri (%)</param>
    /// <param name="yon">Dönme yönü (cw/ccw)</param>
    /// <returns>Varsa, true</returns>
    public bool EgimGetir(double km, out DeverEgimi egim, out string yon)
    {
        // These defaults are what callers receive whenever false is returned.
        egim = default(DeverEgimi);
        yon = "cw";
        if (Satirlar.Count == 0) return false;

        if (!Karayolu)
        {
            // Rail: cant in mm over gauge in m times 10 gives percent, for example 150 / (10 ×
            // 1.5) = 10, so ccw yields (-10, +10) and cw yields (+10, -10). Max guards against a
            // zero gauge.
            DeverGetir(km, out double dever, out yon);
            if (Math.Abs(dever) < 1e-9) return false;
            double egimYuzde = (yon == "ccw" ? 1.0 : -1.0) * Math.Abs(dever) / (10.0 * Math.Max(0.1, Ekartman));
            egim = new DeverEgimi(-egimYuzde, egimYuzde);
            return true;
        }

        // Road: outside the first and last Km there is no value; inside, intervals are half-open,
        // so a zero-length interval is skipped without dividing by zero.
        if (km < Satirlar[0].Km - 1e-9 || km > Satirlar[Satirlar.Count - 1].Km + 1e-9) return false;
        for (int i = 0; i < Satirlar.Count - 1; i++)
        {
            var a = Satirlar[i];
            var b = Satirlar[i + 1];
            if (km < a.Km || km >= b.Km) continue;
            // Example: rows at 100 (2, -2) and 200 (-2, 2) give t = 0.5 and (0, 0) at km 150; the
            // direction comes from the interval's start row.
            double t = (km - a.Km) / (b.Km - a.Km);
            egim = new DeverEgimi(a.SolEgim + (b.SolEgim - a.SolEgim) * t, a.SagEgim + (b.SagEgim - a.SagEgim) * t);
            yon = a.Yon;
            return true;
        }

        // Reached only when km equals the last row's Km within tolerance, which the half-open loop
        // cannot match.
        var son = Satirlar[Satirlar.Count - 1];
        egim = new DeverEgimi(son.SolEgim, son.SagEgim);
        yon = son.Yon;
        return true;
    }

    /// <summary>
    /// Rail returns half the cant in metres (150 mm gives 0.075). Road with rotation about the axis
    /// gives 0.
    /// </summary>
    public double EksenKotFarki(double km)
    {
        if (!Karayolu)
        {
            DeverGetir(km, out double dever, out _);
            return Math.Abs(dever) / 2000.0;
        }
        if (DonmeEkseni == DonmeEkseni.Eksen) return 0.0;
        if (!EgimGetir(km, out var egim, out string yon)) return 0.0;
        bool solIcte = yon != "ccw";
        // "cw" or any value other than "ccw" puts the left side inside. Example: width 3.5,
        // NormalBombe 2.5, chosen slope -6 gives 3.5 × (-2.5 + 6) / 100 = 0.1225.
        double ikinciKotFarki = (DonmeEkseni == DonmeEkseni.IcKenar ? solIcte : !solIcte) ? egim.Sag : egim.Sol;
        return DonenGenislik * (-NormalBombe - ikinciKotFarki) / 100.0;
    }

    /// <summary>
    /// Rail shows cant with up to three decimals, and road shows "left / right" with two, both in
    /// invariant culture.
    /// </summary>
    public string Metin(DeverSatiri s)
    {
        if (!Karayolu) return s.Dever.ToString("0.###", CultureInfo.InvariantCulture);
        return s.SolEgim.ToString("0.00", CultureInfo.InvariantCulture) + " / " + s.SagEgim.ToString("0.00", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Güzergahın Cant öğesinden dever tablosunu okur; istasyonlardaki hızlardan,
    /// eşit hızlı bitişik aralıkları birleştirerek hız aralıklarını oluşturur.
    /// </summary>
    public static DeverTablosu GuzergahtanOku(LandXMLAlignmentsAlignment alignment)
    {
        // A missing alignment, Cant or station list yields a table with default settings, and
        // gauge overrides Ekartman only when positive.
        var tablo = new DeverTablosu();
        var cant = alignment?.Cant;
        if (cant == null) return tablo;

        if (cant.gauge > 0) tablo.Ekartman = Convert.ToDouble(cant.gauge);
        if (cant.CantStation == null) return tablo;

        // Rows keep the file's order, while speed ranges below use a station-sorted copy. A
        // curvature other than "ccw", including null, becomes "cw".
        foreach (var istasyon in cant.CantStation)
            tablo.Satirlar.Add(new DeverSatiri
            {
                Km = Convert.ToDouble(istasyon.station),
                Dever = Convert.ToDouble(istasyon.appliedCant),
                Yon = istasyon.curvature == "ccw" ? "ccw" : "cw"
            });

        // A station's speed runs to the next station, so the last station's speed is never used.
        // Example: 0@80, 100@80, 250@60, 400 gives [0, 250]@80 and [250, 400]@60.
        var siradaki = cant.CantStation.OrderBy(s => s.station).ToList();
        for (int i = 0; i + 1 < siradaki.Count; i++)
        {
            if (!siradaki[i].speedSpecified || siradaki[i].speed <= 0) continue;
            double hiz = Convert.ToDouble(siradaki[i].speed);
            double baslangic = Convert.ToDouble(siradaki[i].station);
            double bitis = Convert.ToDouble(siradaki[i + 1].station);
            var son = tablo.LivreHizlari.Count > 0 ? tablo.LivreHizlari[tablo.LivreHizlari.Count - 1] : null;
            if (son != null && son.Hiz == hiz && Math.Abs(son.BitisKm - baslangic) < 1E-6)
            {
                son.BitisKm = bitis;
                continue;
            }
            // Drops zero-length ranges from duplicate stations.
            if (bitis > baslangic)
                tablo.LivreHizlari.Add(new LivreHizi { BaslangicKm = baslangic, BitisKm = bitis, Hiz = hiz });
        }
        return tablo;
    }

    public bool AyniMi(DeverTablosu diger) { return diger != null && diger.Imza() == Imza(); }

    /// <summary>
    /// Cant öğesini (gauge/dever istasyonları) XML dosyasına işler; belgenin geri kalanı
    /// olduğu gibi korunur.
    /// </summary>
    public void XmlDosyasinaKaydet(string dosyaYolu)
    {
        // PreserveWhitespace keeps the untouched parts of the file formatted as they were.
        // local-name() matches regardless of namespace prefix, and only the first Alignment is
        // used.
        var doc = new XmlDocument { PreserveWhitespace = true };
        doc.Load(dosyaYolu);
        var alignment = doc.SelectSingleNode("//*[local-name()='Alignments']/*[local-name()='Alignment']") as XmlElement;
        if (alignment == null) throw new InvalidOperationException("Dosyada bir güzergah ekseni (Alignment) bulunamadı.");

        var cant = alignment.SelectSingleNode("*[local-name()='Cant']") as XmlElement;
        if (cant == null)
        {
            // The new element takes the alignment's namespace, and whitespace nodes around it keep
            // the indentation.
            cant = doc.CreateElement("Cant", alignment.NamespaceURI);
            cant.SetAttribute("name", alignment.GetAttribute("name"));
            cant.SetAttribute("gauge", Ekartman.ToString("R", CultureInfo.InvariantCulture));
            cant.SetAttribute("rotationPoint", "insideRail");
            alignment.AppendChild(doc.CreateWhitespace("\t"));
            alignment.AppendChild(cant);
            alignment.AppendChild(doc.CreateWhitespace(Environment.NewLine + "\t\t"));
        }
        else cant.SetAttribute("gauge", Ekartman.ToString("R", CultureInfo.InvariantCulture));

        // Existing stations are pooled for reuse and other children are set aside, then every
        // child, including whitespace, is removed before rebuilding.
        var satirlar = new List<XmlElement>();
        var digerCocuklar = new List<XmlElement>();
        foreach (XmlNode cocuk in cant.ChildNodes)
        {
            if (!(cocuk is XmlElement element)) continue;
            if (element.LocalName == "CantStation") satirlar.Add(element);
            else digerCocuklar.Add(element);
        }
        while (cant.HasChildNodes) cant.RemoveChild(cant.FirstChild);

        string girinti = Environment.NewLine + "\t\t\t\t";
        foreach (var satir in Satirlar)
        {
            // A station within 1e-6 km is reused with its other attributes kept, and removed from
            // the pool so it cannot match twice. Stations matching no row are not re-added.
            var element = satirlar.FirstOrDefault(e => double.TryParse(e.GetAttribute("station"), NumberStyles.Float, CultureInfo.InvariantCulture, out double km) && Math.Abs(km - satir.Km) < 1e-6);
            if (element != null) satirlar.Remove(element);
            else
            {
                element = doc.CreateElement("CantStation", cant.NamespaceURI);
                element.SetAttribute("station", satir.Km.ToString("R", CultureInfo.InvariantCulture));
            }
            element.SetAttribute("appliedCant", satir.Dever.ToString("R", CultureInfo.InvariantCulture));
            element.SetAttribute("curvature", satir.Yon);
            cant.AppendChild(doc.CreateWhitespace(girinti));
            cant.AppendChild(element);
        }
        // Non-station children are re-appended after all stations.
        foreach (var element in digerCocuklar)
        {
            cant.AppendChild(doc.CreateWhitespace(girinti));
            cant.AppendChild(element);
        }
        cant.AppendChild(doc.CreateWhitespace(Environment.NewLine + "\t\t\t"));

        doc.Save(dosyaYolu);
    }

    /// <summary>
    /// No range check: with fewer than two rows, km outside the table or km exactly at the last
    /// row, it returns 0 and "cw". Example: 100 @ 0 and 200 @ 120 give 60 at km 150.
    /// </summary>
    public void DeverGetir(double km, out double dever, out string yon)
    {
        dever = 0.0;
        yon = "cw";
        for (int i = 0; i < Satirlar.Count - 1; i++)
        {
            var a = Satirlar[i];
            var b = Satirlar[i + 1];
            if (km < a.Km || km >= b.Km) continue;
            dever = b.Km > a.Km ? a.Dever + (b.Dever - a.Dever) / (b.Km - a.Km) * (km - a.Km) : a.Dever;
            yon = a.Yon;
            return;
        }
    }

    /// <summary>
    /// The angle is atan(cant / gauge), for example atan(0.1) for 150 mm on 1.5 m. A positive angle
    /// turns the point clockwise and "ccw" reverses it. The lift equals the rail EksenKotFarki
    /// value.
    /// </summary>
    public PointD Uygula(PointD nokta, double deverMm, string yon)
    {
        if (deverMm == 0) return nokta;
        double aci = Math.Atan(deverMm / 1000.0 / Ekartman);
        if (yon == "ccw") aci = -aci;
        double x = nokta.X * Math.Cos(aci) + nokta.Y * Math.Sin(aci);
        double y = -nokta.X * Math.Sin(aci) + nokta.Y * Math.Cos(aci);
        return new PointD(x, y + Math.Abs(deverMm) / 2000.0);
    }
}

/// <summary>
/// Rail reads Dever, and road reads SolEgim/SagEgim. Yon is only ever compared with "ccw".
/// </summary>
public class DeverSatiri
{
    public double Km;
    public double Dever;
    public double SolEgim;
    public double SagEgim;
    public string Nokta;
    public string Yon = "cw";

    public DeverSatiri Kopyala()
    {
        // A shallow clone suffices because every field is a value type or an immutable string.
        return (DeverSatiri)MemberwiseClone();
    }
}

/// <summary>
/// A speed valid over a km range whose ends LivreHiziAl treats as inclusive.
/// </summary>
public class LivreHizi
{
    public double BaslangicKm;
    public double BitisKm;
    public double Hiz;

    public LivreHizi Kopyala()
    {
        return (LivreHizi)MemberwiseClone();
    }
}

/// <summary>
/// A cant entered by hand for a km range; ElleDeverAl returns it for any km inside.
/// </summary>
public class ElleDever
{
    public double BaslangicKm;
    public double BitisKm;
    public double Dever;

    public ElleDever Kopyala()
    {
        return (ElleDever)MemberwiseClone();
    }
}

/// <summary>
/// <see cref="DeverTablosu.EgimGetir"/> sonucu sol/sağ taraf eğimleri (%).
/// </summary>
public struct DeverEgimi
{
    public double Sol;
    public double Sag;

    public DeverEgimi(double sol, double sag) { Sol = sol; Sag = sag; }

    /// <summary>yon: -1 sol, 1 sağ, 0 için 0.</summary>
    public double Taraf(int yon) { return yon > 0 ? Sag : yon < 0 ? Sol : 0.0; }
}


}
