/*
 * Defines the drawable point, circle, arc and spiral shapes plus a spline control-point record,
 * each shape overriding the CizimNesnesi members for culling (EkranKutusundaOlabilir), GDI+
 * rendering (Ciz), world-unit hit testing (IsabetEttiMi) and snap points in float and double
 * precision. Rendering converts world coordinates through CizimGorunum, and the point class also
 * reads the shared static CizimBaglami.Secenekler to decide the scale mode and which labels to
 * draw. Arc angles are degrees measured counterclockwise in world space and are negated before
 * they reach GDI+. The spiral delegates its geometry to SpiralHesaplayici and keeps only the
 * defining points and parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// A single survey point drawn as a style symbol with optional text lines beside it; its symbol
    /// and label sizes are either fixed pixels or paper millimetres, depending on
    /// CizimBaglami.Secenekler.OlcekliNoktalar.
    /// </summary>
    public class NoktaNesnesi : CizimNesnesi, IStilliNesne
    {
        /// <summary>
        /// Style size that maps to exactly NoktaSimgeMm in scaled mode; a style Boyut of 12 draws
        /// the symbol at twice that many millimetres.
        /// </summary>
        private const float VarsayilanSimgeBoyu = 6f;
        /// <summary>
        /// Upper bound, in pixels, on scaled symbol and text sizes, so zooming far in cannot
        /// produce huge sizes.
        /// </summary>
        private const float EnBuyukPiksel = 2000f;

        [DisplayName("Tip"), ReadOnly(true)]
        public override string Tip => "Nokta";

        [DisplayName("X"), TypeConverter(typeof(OndalikDegerConverter))]
        public double X { get; set; }

        [DisplayName("Y"), TypeConverter(typeof(OndalikDegerConverter))]
        public double Y { get; set; }

        [DisplayName("Nokta No")]
        public string NoktaAdi { get; set; } = "0";

        [DisplayName("Kod")]
        public string Kod { get; set; } = "";

        [DisplayName("Pafta")]
        public string Pafta { get; set; } = "";

        [DisplayName("Z"), TypeConverter(typeof(OndalikDegerConverter))]
        public double Z { get; set; }

        [Browsable(false)]
        public NoktaStili Stil { get; set; }

        [Browsable(false)]
        public NoktaEtiketStili EtiketStili { get; set; }

        [DisplayName("Nokta Stili"), TypeConverter(typeof(NoktaStiliAdiConverter))]
        public string StilAdi
        {
            get { return Stil != null ? Stil.Ad : ""; }
            // The lookup uses the list of the current style, or the active list when no style is
            // set yet, so a rename stays within the same style set.
            set { Stil = StilListesi.Bul<NoktaStili>(Stil != null ? Stil.Liste : CizimStili.EtkinListe, value); }
        }

        [DisplayName("Etiket Stili"), TypeConverter(typeof(NoktaEtiketStiliAdiConverter))]
        public string EtiketStiliAdi
        {
            get { return EtiketStili != null ? EtiketStili.Ad : ""; }
            set { EtiketStili = StilListesi.Bul<NoktaEtiketStili>(EtiketStili != null ? EtiketStili.Liste : CizimStili.EtkinListe, value); }
        }

        /// <summary>
        /// The caller's mapping must return the same concrete style type (or null) for each
        /// argument, or the casts throw InvalidCastException.
        /// </summary>
        public void StilleriBagla(Func<CizimStili, CizimStili> bagla)
        {
            Stil = (NoktaStili)bagla(Stil);
            EtiketStili = (NoktaEtiketStili)bagla(EtiketStili);
        }

        private static bool Olcekli
        {
            // False when no options object exists, so callers fall back to fixed pixel sizes.
            get { return CizimBaglami.Secenekler != null && CizimBaglami.Secenekler.OlcekliNoktalar; }
        }

        /// <summary>
        /// Converts millimetres on the plotted sheet into screen pixels as Olcek times ProjeOlcegi
        /// divided by 1000; for example, Olcek 0.5 and ProjeOlcegi 1000 give 0.5 pixels per
        /// millimetre.
        /// </summary>
        private static double MmPiksel(CizimGorunum gorunum)
        {
            return gorunum.Olcek * CizimAyarlari.ProjeOlcegi / 1000.0;
        }

        /// <summary>
        /// In fixed mode the style Boyut is used directly as pixels. In scaled mode the symbol is
        /// NoktaSimgeMm times Boyut/6 millimetres, converted and capped. With NoktaSimgeMm 2, Boyut
        /// 6 and 3 px/mm, that gives 2 mm and 6 px.
        /// </summary>
        private static float SimgeBoyu(NoktaStili stil, CizimGorunum gorunum)
        {
            if (!Olcekli)
            {
                return stil.Boyut;
            }
            float sabit = CizimBaglami.Secenekler.NoktaSimgeMm * stil.Boyut / VarsayilanSimgeBoyu;
            return (float)Math.Min(EnBuyukPiksel, sabit * MmPiksel(gorunum));
        }

        /// <summary>
        /// Requires Secenekler to be non-null; both callers check this first. In fixed mode a point
        /// size (the style's YaziBoyu if positive, else EtiketBoyu) becomes pixels via dpi/72, so 9
        /// pt at 96 dpi gives 12 px. In scaled mode NoktaYaziMm is multiplied by the
        /// style-to-default size ratio, converted with MmPiksel and capped.
        /// </summary>
        private float YaziPikseli(CizimGorunum gorunum, float dpiY)
        {
            GorunumSecenekleri secenek = CizimBaglami.Secenekler;
            float nokta = EtiketStili != null ? EtiketStili.YaziBoyu : 0f;
            if (!secenek.OlcekliNoktalar)
            {
                return (nokta > 0f ? nokta : secenek.EtiketBoyu) * dpiY / 72f;
            }
            // The ratio keeps style sizes relative: a style at 12 pt with EtiketBoyu 8 makes
            // scaled text 1.5 times NoktaYaziMm. A missing or zero size falls back to 1.
            float oran = nokta > 0f && secenek.EtiketBoyu > 0f ? nokta / secenek.EtiketBoyu : 1f;
            return (float)Math.Min(EnBuyukPiksel, secenek.NoktaYaziMm * oran * MmPiksel(gorunum));
        }

        public override bool EkranKutusundaOlabilir(CizimGorunum gorunum, int panelGenislik, int panelYukseklik, RectangleF kutu)
        {
            NoktaStili stil = Stil ?? NoktaStili.Varsayilan;
            bool etiketli = CizimBaglami.Secenekler != null;
            // In scaled mode the margin grows to 25 times the label height measured at 96 dpi, so
            // large multi-line labels are not culled while still partly on screen. It never drops
            // below EtiketPayi.
            float yaziPayi = etiketli && Olcekli ? Math.Max(EtiketPayi, YaziPikseli(gorunum, 96f) * 25f) : EtiketPayi;
            // Without options no labels are drawn, so only a fixed 12 px margin is added to the
            // symbol size.
            float ekrandaBoy = SimgeBoyu(stil, gorunum) + (etiketli ? yaziPayi : 12f);
            return DunyaKutusuDegiyor(gorunum, panelGenislik, panelYukseklik, kutu, X, Y, X, Y, ekrandaBoy);
        }

        public override void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            NoktaStili stil = Stil ?? NoktaStili.Varsayilan;
            PointF ekran = gorunum.DunyadanEkrana(X, Y, panelGenislik, panelYukseklik);
            // Selection always overrides color. An empty style color falls back to the layer
            // color, and any other style color is adjusted against the background.
            Color anaRenk = Secili ? Color.DodgerBlue : CizimRengi(Color.Black);
            Color renk = Secili || stil.Renk.IsEmpty ? anaRenk : CizimBaglami.ZemineUydur(stil.Renk);
            float boy = SimgeBoyu(stil, gorunum);
            // A selected point whose style has no symbol gets a plus sign, so the selection stays
            // visible.
            NoktaStili.SimgeCiz(grafik, ekran, Secili && stil.Simge == NoktaSimgesi.Yok ? NoktaSimgesi.Arti : stil.Simge, boy, renk, stil.Kalinlik);

            GorunumSecenekleri secenek = CizimBaglami.Secenekler;
            if (secenek == null)
            {
                return;
            }
            float punto = YaziPikseli(gorunum, grafik.DpiY);
            // With no options, the symbol is drawn without labels. In scaled mode, text below 3 px
            // is skipped because it would be unreadable when zoomed out.
            if (punto <= 0f || (secenek.OlcekliNoktalar && punto < 3f))
            {
                return;
            }
            // Converts the pixel size back to points, which EtiketYaz and SagaYasliYaz expect; for
            // example, 12 px at 96 dpi gives 9.
            float dpiBasina = punto * 72f / grafik.DpiY;

            List<string> satirlar;
            Color yaziRengi = anaRenk;
            EtiketKonumu konum = EtiketKonumu.Sag;
            // A label style supplies the lines, the color (unless selected) and the position.
            // Without one, the lines come from the option flags in the order name, elevation,
            // code, always placed to the right.
            if (EtiketStili != null)
            {
                satirlar = EtiketStili.Satirlar(this);
                if (!Secili && !EtiketStili.Renk.IsEmpty)
                {
                    yaziRengi = EtiketStili.Renk;
                }
                konum = EtiketStili.Konum;
            }
            else
            {
                satirlar = new List<string>();
                if (secenek.NoktaAdlari && !string.IsNullOrWhiteSpace(NoktaAdi))
                {
                    satirlar.Add(NoktaAdi);
                }
                if (secenek.NoktaKotlari)
                {
                    // The elevation line is added whenever the flag is set, even when Z is zero,
                    // unlike the name and code, which are skipped when blank.
                    satirlar.Add(CizimBaglami.KotMetni(Z));
                }
                if (secenek.NoktaKodlari && !string.IsNullOrWhiteSpace(Kod))
                {
                    satirlar.Add(Kod);
                }
            }
            if (satirlar.Count == 0)
            {
                return;
            }

            // The gap from the point to the text is half the symbol plus 2 px, expressed as a
            // multiple of the text pixel height (the unit of the offsets below) and never less
            // than 0.4. With boy 6 and punto 10: bosluk 5, aded 0.5.
            float bosluk = boy / 2f + 2f;
            float aded = punto <= 0f ? 0.4f : Math.Max(0.4f, bosluk / punto);
            for (int i = 0; i < satirlar.Count; i++)
            {
                switch (konum)
                {
                    case EtiketKonumu.Sol:
                        // Left labels are right-aligned so the text ends at the point; the
                        // negative gap then moves them further left.
                        SagaYasliYaz(grafik, gorunum, satirlar[i], ekran, yaziRengi, dpiBasina, -aded, -0.6f + 1.15f * i);
                        break;
                    case EtiketKonumu.Ust:
                        CizimBaglami.EtiketYaz(grafik, gorunum, satirlar[i], ekran, yaziRengi, 0f, -aded - 0.6f - 1.15f * (satirlar.Count - 1 - i), 0f, true, dpiBasina);
                        break;
                    case EtiketKonumu.Alt:
                        CizimBaglami.EtiketYaz(grafik, gorunum, satirlar[i], ekran, yaziRengi, 0f, aded + 0.6f + 1.15f * i, 0f, true, dpiBasina);
                        break;
                    default:
                        CizimBaglami.EtiketYaz(grafik, gorunum, satirlar[i], ekran, yaziRengi, aded, -0.6f + 1.15f * i, 0f, false, dpiBasina);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds a pixel font of the same size EtiketYaz will use (points back to pixels via
        /// DpiY/72), measures the text width and moves the anchor left by that width before
        /// drawing. Secenekler is read only when punto is not positive.
        /// </summary>
        private static void SagaYasliYaz(Graphics grafik, CizimGorunum gorunum, string metin, PointF ekran, Color renk, float punto, float dx, float dy)
        {
            GorunumSecenekleri secenek = CizimBaglami.Secenekler;
            float boy = (punto > 0f ? punto : secenek.EtiketBoyu) * grafik.DpiY / 72f;
            // The font holds a GDI handle, so it is disposed as soon as the width is measured.
            using (Font font = new Font(FontFamily.GenericSansSerif, boy, GraphicsUnit.Pixel))
            {
                float genislik = grafik.MeasureString(metin, font).Width;
                CizimBaglami.EtiketYaz(grafik, gorunum, metin, new PointF(ekran.X - genislik, ekran.Y), renk, dx, dy, 0f, false, punto);
            }
        }

        /// <summary>
        /// Compares squared distances to avoid a square root; a point exactly at the tolerance
        /// counts as a hit.
        /// </summary>
        public override bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya)
        {
            double dx = dunyaNoktasi.X - X;
            double dy = dunyaNoktasi.Y - Y;
            return dx * dx + dy * dy <= toleransDunya * toleransDunya;
        }

        public override IEnumerable<PointF> UcNoktalariAl()
        {
            // One snap point, the point itself, in float; UcNoktalariTam returns the same point at
            // full double precision.
            yield return new PointF((float)X, (float)Y);
        }

        public override IEnumerable<double[]> UcNoktalariTam()
        {
            yield return new[] { X, Y };
        }
    }

    /// <summary>
    /// A full circle given by its center and radius in world units.
    /// </summary>
    public class DaireNesnesi : CizimNesnesi
    {
        [DisplayName("Tip"), ReadOnly(true)]
        public override string Tip => "Daire";

        [DisplayName("Merkez X"), TypeConverter(typeof(OndalikDegerConverter))]
        public double MerkezX { get; set; }

        [DisplayName("Merkez Y"), TypeConverter(typeof(OndalikDegerConverter))]
        public double MerkezY { get; set; }

        [DisplayName("Yarıçap"), TypeConverter(typeof(OndalikDegerConverter))]
        public double Yaricap { get; set; }

        [DisplayName("Çevre Uzunluğu"), TypeConverter(typeof(OndalikDegerConverter))]
        public double Uzunluk => (2.0 * Math.PI) * Yaricap;

        [DisplayName("Merkez Z"), TypeConverter(typeof(OndalikDegerConverter))]
        public double MerkezZ { get; set; }

        public override bool EkranKutusundaOlabilir(CizimGorunum gorunum, int panelGenislik, int panelYukseklik, RectangleF kutu)
        {
            // Tests the circle's bounding square with a 12 px margin, so a circle whose box
            // touches the view counts as possibly visible.
            return DunyaKutusuDegiyor(gorunum, panelGenislik, panelYukseklik, kutu, MerkezX - Yaricap, MerkezY - Yaricap, MerkezX + Yaricap, MerkezY + Yaricap, 12f);
        }

        public override void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            PointF merkez = gorunum.DunyadanEkrana(MerkezX, MerkezY, panelGenislik, panelYukseklik);
            float ekranYaricap = (float)(Yaricap * gorunum.Olcek);
            // Circles smaller than half a pixel on screen are not drawn.
            if (ekranYaricap < 0.5f)
            {
                return;
            }
            // A selected circle is blue at 2 px; otherwise the layer color and the pen width from
            // KalemKalinligi are used.
            using (Pen kalem = new Pen(Secili ? Color.DodgerBlue : CizimRengi(Color.Black), Secili ? 2f : KalemKalinligi(1f)))
            {
                double ekranMerkezX, ekranMerkezY;
                gorunum.DunyadanEkranaHassas(MerkezX, MerkezY, panelGenislik, panelYukseklik, out ekranMerkezX, out ekranMerkezY);
                double kilavuzYaricap = Yaricap * gorunum.Olcek;
                // When the screen radius plus the center's distance from the origin exceeds 100000
                // on either axis, the circle is drawn as a clipped polyline instead of
                // DrawEllipse.
                if (kilavuzYaricap + Math.Abs(ekranMerkezX) > 100000 || kilavuzYaricap + Math.Abs(ekranMerkezY) > 100000)
                {
                    int parcaSayisi = EkranKirpma.YayParcaSayisi(kilavuzYaricap, 2.0 * Math.PI, 4096);
                    double[] xy = new double[2 * parcaSayisi];
                    for (int i = 0; i < parcaSayisi; i++)
                    {
                        // Screen Y grows downward, so the sine term is subtracted to keep world
                        // angles counterclockwise. The closing flag joins the last vertex back to
                        // the first.
                        double aci = 2.0 * Math.PI * i / parcaSayisi;
                        xy[2 * i] = ekranMerkezX + kilavuzYaricap * Math.Cos(aci);
                        xy[2 * i + 1] = ekranMerkezY - kilavuzYaricap * Math.Sin(aci);
                    }
                    EkranKirpma.KirikCizgiCiz(grafik, kalem, xy, parcaSayisi, true, panelGenislik, panelYukseklik);
                    return;
                }
                grafik.DrawEllipse(kalem, merkez.X - ekranYaricap, merkez.Y - ekranYaricap, ekranYaricap * 2f, ekranYaricap * 2f);
            }
        }

        /// <summary>
        /// Hits only near the circumference: the distance from the center must lie within the
        /// tolerance of the radius. Clicking the center misses unless the radius is within the
        /// tolerance.
        /// </summary>
        public override bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya)
        {
            double dx = dunyaNoktasi.X - MerkezX;
            double dy = dunyaNoktasi.Y - MerkezY;
            return Math.Abs(Math.Sqrt(dx * dx + dy * dy) - Yaricap) <= toleransDunya;
        }

        /// <summary>
        /// Quadrant snap points in the order left, right, below and above the center in world
        /// coordinates.
        /// </summary>
        public override IEnumerable<PointF> UcNoktalariAl()
        {
            yield return new PointF((float)(MerkezX - Yaricap), (float)MerkezY);
            yield return new PointF((float)(MerkezX + Yaricap), (float)MerkezY);
            yield return new PointF((float)MerkezX, (float)(MerkezY - Yaricap));
            yield return new PointF((float)MerkezX, (float)(MerkezY + Yaricap));
        }

        public override IEnumerable<double[]> UcNoktalariTam()
        {
            yield return new[] { MerkezX - Yaricap, MerkezY };
            yield return new[] { MerkezX + Yaricap, MerkezY };
            yield return new[] { MerkezX, MerkezY - Yaricap };
            yield return new[] { MerkezX, MerkezY + Yaricap };
        }

        public override double[] MerkezNoktaTam()
        {
            return new[] { MerkezX, MerkezY };
        }

        public override PointF? MerkezNoktaAl()
        {
            return new PointF((float)MerkezX, (float)MerkezY);
        }
    }

    /// <summary>
    /// A circular arc that runs counterclockwise from BaslangicAcisi to BitisAcisi, in degrees,
    /// about a center.
    /// </summary>
    public class YayNesnesi : CizimNesnesi
    {
        [DisplayName("Tip"), ReadOnly(true)]
        public override string Tip => "Yay";

        [DisplayName("Merkez X"), TypeConverter(typeof(OndalikDegerConverter))]
        public double MerkezX { get; set; }

        [DisplayName("Merkez Y"), TypeConverter(typeof(OndalikDegerConverter))]
        public double MerkezY { get; set; }

        [DisplayName("Yarıçap"), TypeConverter(typeof(OndalikDegerConverter))]
        public double Yaricap { get; set; }

        [DisplayName("Başlangıç Açısı"), TypeConverter(typeof(OndalikDegerConverter))]
        public double BaslangicAcisi { get; set; }

        [DisplayName("Bitiş Açısı"), TypeConverter(typeof(OndalikDegerConverter))]
        public double BitisAcisi { get; set; }

        [DisplayName("Uzunluk"), TypeConverter(typeof(OndalikDegerConverter))]
        public double Uzunluk
        {
            get
            {
                // The C# remainder keeps the dividend's sign, so a negative span is lifted by 360,
                // and equal angles give a full circle. Start 350 and end 10: -340 becomes 20, so
                // the length is r·20·π/180.
                double aciSpan = (BitisAcisi - BaslangicAcisi) % 360.0;
                if (aciSpan <= 0)
                    aciSpan += 360.0;
                return Yaricap * aciSpan * Math.PI / 180.0;
            }
        }

        [DisplayName("Merkez Z"), TypeConverter(typeof(OndalikDegerConverter))]
        public double MerkezZ { get; set; }

        public override bool EkranKutusundaOlabilir(CizimGorunum gorunum, int panelGenislik, int panelYukseklik, RectangleF kutu)
        {
            return DunyaKutusuDegiyor(gorunum, panelGenislik, panelYukseklik, kutu, MerkezX - Yaricap, MerkezY - Yaricap, MerkezX + Yaricap, MerkezY + Yaricap, 12f);
        }

        public override void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            PointF merkez = gorunum.DunyadanEkrana(MerkezX, MerkezY, panelGenislik, panelYukseklik);
            float ekranYaricap = (float)(Yaricap * gorunum.Olcek);
            if (ekranYaricap < 0.5f)
            {
                return;
            }

            // GDI+ measures angles clockwise because screen Y points down, so negating the start
            // and the sweep draws the same counterclockwise world arc.
            double supurme = NormalizeSupurme(BitisAcisi - BaslangicAcisi);
            double baslangicAciGdi = -BaslangicAcisi;
            double supurmeGdi = -supurme;
            using (Pen kalem = new Pen(Secili ? Color.DodgerBlue : CizimRengi(Color.Black), Secili ? 2f : KalemKalinligi(1f)))
            {
                double ekranMerkezX, ekranMerkezY;
                gorunum.DunyadanEkranaHassas(MerkezX, MerkezY, panelGenislik, panelYukseklik, out ekranMerkezX, out ekranMerkezY);
                double kilavuzYaricap = Yaricap * gorunum.Olcek;
                // The normalized sweep is in (0, 360], so this handles only tiny arcs, drawn as a
                // clipped chord between the two end points.
                if (supurme < 0.01)
                {
                    double a1 = BaslangicAcisi * Math.PI / 180.0;
                    double a2 = BitisAcisi * Math.PI / 180.0;
                    EkranKirpma.CizgiCiz(grafik, kalem, ekranMerkezX + kilavuzYaricap * Math.Cos(a1), ekranMerkezY - kilavuzYaricap * Math.Sin(a1),
                        ekranMerkezX + kilavuzYaricap * Math.Cos(a2), ekranMerkezY - kilavuzYaricap * Math.Sin(a2), panelGenislik, panelYukseklik);
                    return;
                }
                // For very large screen extents, the same 100000 threshold as the circle applies.
                // The arc is sampled into parcaSayisi+1 vertices, both ends included, and drawn as
                // an open clipped polyline.
                if (kilavuzYaricap + Math.Abs(ekranMerkezX) > 100000 || kilavuzYaricap + Math.Abs(ekranMerkezY) > 100000)
                {
                    double baslangicRad = BaslangicAcisi * Math.PI / 180.0;
                    double supurmeRad = supurme * Math.PI / 180.0;
                    int parcaSayisi = EkranKirpma.YayParcaSayisi(kilavuzYaricap, supurmeRad, 4096);
                    double[] xy = new double[2 * (parcaSayisi + 1)];
                    for (int i = 0; i <= parcaSayisi; i++)
                    {
                        double aci = baslangicRad + supurmeRad * i / parcaSayisi;
                        xy[2 * i] = ekranMerkezX + kilavuzYaricap * Math.Cos(aci);
                        xy[2 * i + 1] = ekranMerkezY - kilavuzYaricap * Math.Sin(aci);
                    }
                    EkranKirpma.KirikCizgiCiz(grafik, kalem, xy, parcaSayisi + 1, false, panelGenislik, panelYukseklik);
                    return;
                }
                grafik.DrawArc(kalem, merkez.X - ekranYaricap, merkez.Y - ekranYaricap, ekranYaricap * 2f, ekranYaricap * 2f,
                    (float)baslangicAciGdi, (float)supurmeGdi);
            }
        }

        /// <summary>
        /// First rejects points off the ring, then measures the point's angle from the start in [0,
        /// 360) and accepts it if that does not exceed the sweep. Start 350, end 10, point at 5°:
        /// 5-350 gives 15, which is within 20, so it is a hit.
        /// </summary>
        public override bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya)
        {
            double dx = dunyaNoktasi.X - MerkezX;
            double dy = dunyaNoktasi.Y - MerkezY;
            if (Math.Abs(Math.Sqrt(dx * dx + dy * dy) - Yaricap) > toleransDunya)
            {
                return false;
            }
            double aci = NormalizeAci(Math.Atan2(dy, dx) * 180.0 / Math.PI);
            double supurme = NormalizeSupurme(BitisAcisi - BaslangicAcisi);
            return NormalizeAci(aci - BaslangicAcisi) <= supurme;
        }

        /// <summary>
        /// Snap points are the center, both end points and the arc's angular midpoint.
        /// </summary>
        public override IEnumerable<PointF> UcNoktalariAl()
        {
            yield return new PointF((float)MerkezX, (float)MerkezY);
            yield return AcidaNokta(BaslangicAcisi);
            yield return AcidaNokta(BitisAcisi);
            yield return AcidaNokta(BaslangicAcisi + NormalizeSupurme(BitisAcisi - BaslangicAcisi) / 2.0);
        }

        public override IEnumerable<double[]> UcNoktalariTam()
        {
            yield return new[] { MerkezX, MerkezY };
            // The angles are the same as in UcNoktalariAl, but the points are computed in double
            // without float rounding.
            foreach (double aci in new[] { BaslangicAcisi, BitisAcisi, BaslangicAcisi + NormalizeSupurme(BitisAcisi - BaslangicAcisi) / 2.0 })
            {
                double rad = aci * Math.PI / 180.0;
                yield return new[] { MerkezX + Yaricap * Math.Cos(rad), MerkezY + Yaricap * Math.Sin(rad) };
            }
        }

        public override double[] MerkezNoktaTam()
        {
            return new[] { MerkezX, MerkezY };
        }

        /// <summary>
        /// The midpoint lies at the start angle plus half the sweep; start 350 and end 10 give
        /// 360°, which is the positive X direction.
        /// </summary>
        public override IEnumerable<double[]> OrtaNoktalari()
        {
            double aciRad = (BaslangicAcisi + NormalizeSupurme(BitisAcisi - BaslangicAcisi) / 2.0) * Math.PI / 180.0;
            yield return new[] { MerkezX + Yaricap * Math.Cos(aciRad), MerkezY + Yaricap * Math.Sin(aciRad) };
        }

        public override PointF? OrtaNoktaAl()
        {
            // OrtaNoktalari always yields exactly one element, so First cannot throw.
            double[] nokta = OrtaNoktalari().First();
            return new PointF((float)nokta[0], (float)nokta[1]);
        }

        public override PointF? MerkezNoktaAl()
        {
            return new PointF((float)MerkezX, (float)MerkezY);
        }

        private PointF AcidaNokta(double aciDerece)
        {
            double rad = aciDerece * Math.PI / 180.0;
            return new PointF(
                (float)(MerkezX + Yaricap * Math.Cos(rad)),
                (float)(MerkezY + Yaricap * Math.Sin(rad)));
        }

        /// <summary>
        /// Maps any angle into [0, 360), since % keeps a negative sign; for example, -90 becomes
        /// 270 and 720 becomes 0.
        /// </summary>
        private static double NormalizeAci(double aciDerece)
        {
            double deger = aciDerece % 360.0;
            if (deger < 0)
            {
                deger += 360.0;
            }
            return deger;
        }

        /// <summary>
        /// Maps a sweep into (0, 360], so 0 or any multiple of 360 means a full turn instead of an
        /// empty arc.
        /// </summary>
        private static double NormalizeSupurme(double supurmeDerece)
        {
            double deger = NormalizeAci(supurmeDerece);
            return deger <= 0 ? deger + 360.0 : deger;
        }
    }

    /// <summary>
    /// A spiral defined by start, end and PI points, start and end radii, length and turn
    /// direction. Its curve is recomputed from these values by SpiralHesaplayici on every draw and
    /// hit test.
    /// </summary>
    public class SpiralNesnesi : CizimNesnesi
    {
        [DisplayName("Tip"), ReadOnly(true)]
        public override string Tip => "Spiral";

        [DisplayName("Başlangıç X"), Category("Başlangıç Noktası"), TypeConverter(typeof(OndalikDegerConverter))]
        public double BaslangicX { get; set; }

        [DisplayName("Başlangıç Y"), Category("Başlangıç Noktası"), TypeConverter(typeof(OndalikDegerConverter))]
        public double BaslangicY { get; set; }

        [DisplayName("Bitiş X"), Category("Bitiş Noktası"), TypeConverter(typeof(OndalikDegerConverter))]
        public double BitisX { get; set; }

        [DisplayName("Bitiş Y"), Category("Bitiş Noktası"), TypeConverter(typeof(OndalikDegerConverter))]
        public double BitisY { get; set; }

        [DisplayName("PI X"), Category("PI Noktası"), TypeConverter(typeof(OndalikDegerConverter))]
        public double PiX { get; set; }

        [DisplayName("PI Y"), Category("PI Noktası"), TypeConverter(typeof(OndalikDegerConverter))]
        public double PiY { get; set; }

        [DisplayName("Başlangıç Yarıçapı"), TypeConverter(typeof(OndalikDegerConverter))]
        public double YaricapBaslangic { get; set; } = double.PositiveInfinity;

        [DisplayName("Bitiş Yarıçapı"), TypeConverter(typeof(OndalikDegerConverter))]
        public double YaricapBitis { get; set; } = double.PositiveInfinity;

        [DisplayName("Başlangıç Z"), Category("Başlangıç Noktası"), TypeConverter(typeof(OndalikDegerConverter))]
        public double BaslangicZ { get; set; }

        [DisplayName("Bitiş Z"), Category("Bitiş Noktası"), TypeConverter(typeof(OndalikDegerConverter))]
        public double BitisZ { get; set; }

        [DisplayName("PI Z"), Category("PI Noktası"), TypeConverter(typeof(OndalikDegerConverter))]
        public double PiZ { get; set; }

        [DisplayName("Uzunluk"), TypeConverter(typeof(OndalikDegerConverter))]
        public double Uzunluk { get; set; }

        [DisplayName("Yön")]
        public DonusYonu Yon { get; set; }

        /// <summary>
        /// Draws the 20 default samples as a polyline in screen space; with fewer than two samples
        /// nothing is drawn.
        /// </summary>
        public override void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            List<PointF> noktalar = OrnekNoktalariAl();
            if (noktalar.Count < 2) return;
            PointF[] ekranNoktalari = new PointF[noktalar.Count];
            for (int i = 0; i < noktalar.Count; i++)
            {
                ekranNoktalari[i] = gorunum.DunyadanEkrana(noktalar[i].X, noktalar[i].Y, panelGenislik, panelYukseklik);
            }
            using (Pen kalem = new Pen(Secili ? Color.DodgerBlue : CizimRengi(Color.Black), Secili ? 2f : KalemKalinligi(1f)))
            {
                grafik.DrawLines(kalem, ekranNoktalari);
            }
        }

        /// <summary>
        /// Spiral üzerindeki noktaların Z koordinatını interpolate ederek hesaplar.
        /// </summary>
        public List<(PointF nokta, double z)> OrnekNoktalariVeZGetir(int ornekSayisi = 20)
        {
            // Z is interpolated linearly by sample index, not by distance along the curve. With 5
            // samples and Z going from 100 to 104, the values are 100, 101, 102, 103 and 104. A
            // single sample gets BaslangicZ.
            List<PointF> noktalar = OrnekNoktalariAl(ornekSayisi);
            var sonuc = new List<(PointF, double)>(noktalar.Count);
            for (int i = 0; i < noktalar.Count; i++)
            {
                double t = noktalar.Count > 1 ? (double)i / (noktalar.Count - 1) : 0;
                double z = BaslangicZ + t * (BitisZ - BaslangicZ);
                sonuc.Add((noktalar[i], z));
            }
            return sonuc;
        }

        public override bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya)
        {
            // Tests each segment of the 20-sample polyline, so points far between samples on a
            // tight curve can miss.
            List<PointF> ornek = OrnekNoktalariAl();
            for (int i = 0; i < ornek.Count - 1; i++)
            {
                if (NoktaDogruParcasiUzakligi(dunyaNoktasi, ornek[i], ornek[i + 1]) <= toleransDunya)
                    return true;
            }
            return false;
        }

        public override IEnumerable<double[]> OrtaNoktalari()
        {
            // Uses 200 samples and takes the middle one, or the average of the two middle ones for
            // an even count. This is the middle by sample index. With no samples nothing is
            // yielded.
            List<PointF> ornek = OrnekNoktalariGetir(200);
            if (ornek.Count > 0)
            {
                int orta = ornek.Count / 2;
                if (ornek.Count % 2 == 1)
                {
                    yield return new double[] { ornek[orta].X, ornek[orta].Y };
                }
                else
                {
                    yield return new[] { (ornek[orta - 1].X + ornek[orta].X) / 2.0, (ornek[orta - 1].Y + ornek[orta].Y) / 2.0 };
                }
            }
        }

        /// <summary>
        /// Snap points are the start, end and PI points, in that order.
        /// </summary>
        public override IEnumerable<PointF> UcNoktalariAl()
        {
            yield return new PointF((float)BaslangicX, (float)BaslangicY);
            yield return new PointF((float)BitisX, (float)BitisY);
            yield return new PointF((float)PiX, (float)PiY);
        }

        public override IEnumerable<double[]> UcNoktalariTam()
        {
            yield return new[] { BaslangicX, BaslangicY };
            yield return new[] { BitisX, BitisY };
            yield return new[] { PiX, PiY };
        }

        public List<PointF> OrnekNoktalariGetir(int ornekSayisi = 20) => OrnekNoktalariAl(ornekSayisi);

        private List<PointF> OrnekNoktalariAl(int ornekSayisi = 20)
        {
            // Each point is passed to the calculator with Y before X, and the returned points are
            // swapped back into X, Y order below.
            List<PointF> pertTarz = SpiralHesaplayici.NoktalariHesapla(
                BaslangicY, BaslangicX, BitisY, BitisX, PiY, PiX,
                YaricapBaslangic, YaricapBitis, Uzunluk, Yon == DonusYonu.Sol, ornekSayisi);
            var sonuc = new List<PointF>(pertTarz.Count);
            foreach (PointF p in pertTarz)
            {
                sonuc.Add(new PointF(p.Y, p.X));
            }
            return sonuc;
        }

        /// <summary>
        /// Projects the point onto the segment, clamps the parameter to [0, 1] and returns the
        /// distance to that nearest point. Segment (0,0)-(10,0) and point (15,3): t 1.5 clamps to
        /// 1, the nearest point is (10,0) and the distance is √34 ≈ 5.83.
        /// </summary>
        private static double NoktaDogruParcasiUzakligi(PointF nokta, PointF uc1, PointF uc2)
        {
            float dx = uc2.X - uc1.X;
            float dy = uc2.Y - uc1.Y;
            float uzunlukKare = dx * dx + dy * dy;
            // A segment of nearly zero length has no direction, so the distance to its first end
            // is used instead.
            if (uzunlukKare < 1e-12)
            {
                return Math.Sqrt(Math.Pow(nokta.X - uc1.X, 2) + Math.Pow(nokta.Y - uc1.Y, 2));
            }
            float t = ((nokta.X - uc1.X) * dx + (nokta.Y - uc1.Y) * dy) / uzunlukKare;
            t = (float)Math.Max(0, Math.Min(1, t));
            float yakinX = uc1.X + t * dx;
            float yakinY = uc1.Y + t * dy;
            return Math.Sqrt(Math.Pow(nokta.X - yakinX, 2) + Math.Pow(nokta.Y - yakinY, 2));
        }
    }

    /// <summary>
    /// A spline control point with a weight that defaults to 1.0.
    /// </summary>
    public class SplineKontrolNoktasi
    {
        public double X, Y, Z;
        public double Agirlik = 1.0;

        /// <summary>
        /// Returns a new instance with all four fields copied, so edits to the copy leave the
        /// original unchanged.
        /// </summary>
        public SplineKontrolNoktasi Kopyala()
        {
            return new SplineKontrolNoktasi { X = X, Y = Y, Z = Z, Agirlik = Agirlik };
        }
    }
}
