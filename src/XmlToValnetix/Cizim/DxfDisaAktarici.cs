/*
 * Converts a sequence of drawing objects into one netDxf document, saves it to the given path, and
 * returns a count by type name of the objects it could not write. Kaydet holds three dictionaries
 * that its local functions share: layers cached per Tabaka, dimension styles cached per OlcuStili,
 * and the tally of unwritten types. CizimNesnesiDonustur chooses a branch by object type and
 * builds netDxf entities. It hands each entity to VarligiEkle, which applies layer, color,
 * lineweight and linetype before adding it to the document. Composite objects recurse, either
 * through ParcalariCiz or straight back into CizimNesnesiDonustur. The layer and dimension helpers
 * turn an ArgumentException into null, so callers can skip the entity or keep the default layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;
using netDxf.Units;

namespace XmlToValnetix.Cizim
{
    /// <summary>Çizim nesnelerini netDxf ile DXF dosyasına yazar. <paramref name="nesneler"/> içinden
    /// DXF karşılığı üretilemeyenleri <c>Dictionary&lt;türAdı, adet&gt;</c> olarak döndürür.</summary>
    public static class DxfDisaAktarici
    {
        /// <summary>
        /// Builds a netDxf Linetype from the dash units that CizgiTipiCizici gives for the type. A
        /// new Linetype is created on every call, because nothing is cached here.
        /// </summary>
        private static Linetype CizgiTipiAl(CizgiTipi tip)
        {
            double[] birimler = CizgiTipiCizici.Birimler(tip);
            // A null unit array is treated as a continuous line, so no custom linetype is created.
            if (birimler == null)
                return Linetype.Continuous;
            // Each unit becomes one simple segment, and the name and description also come from
            // CizgiTipiCizici.
            return new Linetype(CizgiTipiCizici.Ad(tip), birimler
                .Select(d => (LinetypeSegment)new LinetypeSimpleSegment(d)),
                CizgiTipiCizici.Aciklama(tip));
        }

        /// <summary>
        /// Enumerates nesneler once. An empty sequence still saves a document with no entities and
        /// returns an empty dictionary.
        /// </summary>
        public static Dictionary<string, int> Kaydet(IEnumerable<CizimNesnesi> nesneler, string dosyaYolu)
        {
            DxfDocument dxfBelge = new DxfDocument();
            // A null result from KatmanOlustur is cached too, so a rejected layer name is tried
            // only once per Tabaka.
            Dictionary<Tabaka, Layer> katmanlar = new Dictionary<Tabaka, Layer>();
            // Shared by dimensions and leaders, so each OlcuStili maps to a single DimensionStyle
            // across the whole document.
            Dictionary<OlcuStili, DimensionStyle> olcuStilleri = new Dictionary<OlcuStili, DimensionStyle>();
            Dictionary<string, int> yazilamayanlar = new Dictionary<string, int>();

            // The local functions below capture dxfBelge and the dictionaries, so every conversion
            // must finish before Save.
            foreach (CizimNesnesi nesne in nesneler)
                CizimNesnesiDonustur(nesne);

            // There is no catch here, so an exception from Save reaches the caller and no tally is
            // returned.
            dxfBelge.Save(dosyaYolu);
            return yazilamayanlar;

            // Applies layer, custom color, lineweight and linetype in that order, and only then
            // adds the entity to the document.
            void VarligiEkle(EntityObject varlik, CizimNesnesi nesne)
            {
                if (nesne.Tabaka != null)
                {
                    if (!katmanlar.TryGetValue(nesne.Tabaka, out Layer katman))
                    {
                        katman = KatmanOlustur(nesne.Tabaka);
                        katmanlar[nesne.Tabaka] = katman;
                    }
                    // A null layer means the name was rejected, so the entity stays on its default
                    // layer.
                    if (katman != null)
                        varlik.Layer = katman;
                }

                if (nesne.OzelRenk.HasValue)
                    varlik.Color = new AciColor(nesne.OzelRenk.Value);
                // Zero or negative thickness leaves the entity's default lineweight untouched.
                if (nesne.CizgiKalinligi > 0)
                {
                    // Only non-negative members (widths in hundredths of a millimetre) are kept,
                    // and the nearest one is chosen; 0.27 mm gives 27, and if 25 and 30 are its
                    // neighbours then 25 wins (difference 2 against 3). OrderBy is stable, so an
                    // exact tie picks the earlier enum member.
                    double istenenYuzde = nesne.CizgiKalinligi * 100.0; // mm → yüzde mm
                    varlik.Lineweight = ((Lineweight[])Enum.GetValues(typeof(Lineweight))).Where(k => (short)k >= 0)
                        .OrderBy(k => Math.Abs((short)k - istenenYuzde)).First();
                }
                // The scale is set only together with a linetype, so a continuous line never gets
                // a LinetypeScale.
                if (nesne.CizgiTipi != CizgiTipi.Surekli)
                {
                    varlik.Linetype = CizgiTipiAl(nesne.CizgiTipi);
                    varlik.LinetypeScale = CizgiTipiCizici.GecerliOlcek(nesne.CizgiTipiOlcegi);
                }
                // Every property is set before the entity is added. Changes made after this call
                // still reach the added entity, as the surface triangles show.
                dxfBelge.Entities.Add(varlik);
            }

            // Draws the parts of composite objects. Only this path skips parts whose layer is
            // hidden and writes text with alignment. Filled hatch parts are handled here as well.
            // Any other part goes back to CizimNesnesiDonustur.
            void ParcalariCiz(IEnumerable<CizimNesnesi> parcalar)
            {
                foreach (CizimNesnesi parca in parcalar)
                {
                    // A part with no layer is always drawn. Top-level objects are never filtered
                    // this way; they only carry the layer's IsVisible flag.
                    if (parca.Tabaka != null && !parca.Tabaka.Gorunur)
                        continue; // kapalı katmandaki parça atlanır
                    // Empty text drops to the last branch. There it fails the text guard and
                    // reaches the default case, which leaves YaziNesnesi out of the tally, so it
                    // vanishes without a count.
                    if (parca is YaziNesnesi y && !string.IsNullOrEmpty(y.Metin))
                    {
                        // The vertical value Ust maps to Top, Orta to Middle and anything else to
                        // Bottom. The horizontal value Orta maps to Center, Sag to Right and
                        // anything else to Left. For example, Ust with Sag gives TopRight.
                        TextAlignment hizalama = y.HizaDikey == DikeyHizalama.Ust
                            ? y.HizaYatay == YatayHizalama.Orta
                                ? TextAlignment.TopCenter
                                : y.HizaYatay == YatayHizalama.Sag
                                    ? TextAlignment.TopRight
                                    : TextAlignment.TopLeft
                            : y.HizaDikey == DikeyHizalama.Orta
                                ? y.HizaYatay == YatayHizalama.Orta
                                    ? TextAlignment.MiddleCenter
                                    : y.HizaYatay == YatayHizalama.Sag
                                        ? TextAlignment.MiddleRight
                                        : TextAlignment.MiddleLeft
                                : y.HizaYatay == YatayHizalama.Orta
                                    ? TextAlignment.BottomCenter
                                    : y.HizaYatay == YatayHizalama.Sag
                                        ? TextAlignment.BottomRight
                                        : TextAlignment.BottomLeft;
                        // Line breaks become spaces because Text holds a single line. "\r\n" is
                        // replaced first, so a CRLF pair yields one space, not two.
                        VarligiEkle(new Text(y.Metin.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' '),
                            new Vector3(y.KonumX, y.KonumY, y.KonumZ), y.Yukseklik)
                        {
                            Rotation = y.Donus,
                            Alignment = hizalama,
                        }, parca);
                    }
                    else if (parca is TaramaParcasi tp && tp.Koseler.Count >= 3)
                    {
                        // Only k[0] and k[1] are read, so the boundary lies in XY. A hatch part
                        // with fewer than three corners goes to CizimNesnesiDonustur instead.
                        Polyline2D kapali = new Polyline2D(
                            tp.Koseler.Select(k => new Polyline2DVertex(k[0], k[1])), true);
                        // Solid pattern with one closed boundary path; the false argument makes
                        // the hatch non-associative.
                        Hatch hatch = new Hatch(HatchPattern.Solid,
                            new[]
                            {
                                new HatchBoundaryPath(new EntityObject[]
                                {
                                    kapali
                                })
                            }, false) // Şeffaflık DXF'te 0 = opak … 90 = saydam.
                        {
                            // Saydamlik is clamped into 0..90, so 120 becomes 90 and -5 becomes 0.
                            Transparency = new Transparency((short)Math.Max(0, Math.Min(90, tp.Saydamlik))),
                        };
                        VarligiEkle(hatch, parca);
                    }
                    else
                        CizimNesnesiDonustur(parca);
                }
            }

            // The first matching case wins. A guarded case whose condition fails passes the object
            // on to later cases, and often on to default.
            void CizimNesnesiDonustur(CizimNesnesi nesne)
            {
                switch (nesne)
                {
                    case CizgiNesnesi cizgi:
                        VarligiEkle(new Line(new Vector3(cizgi.BaslangicX, cizgi.BaslangicY, cizgi.BaslangicZ),
                            new Vector3(cizgi.BitisX, cizgi.BitisY, cizgi.BitisZ)), nesne);
                        break;
                    // Top-level text keeps netDxf's default alignment and only gets rotation.
                    // Alignment is applied only to parts drawn by ParcalariCiz.
                    case YaziNesnesi yazi when !string.IsNullOrEmpty(yazi.Metin):
                        VarligiEkle(new Text(
                                yazi.Metin.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' '),
                                new Vector3(yazi.KonumX, yazi.KonumY, yazi.KonumZ), yazi.Yukseklik)
                            { Rotation = yazi.Donus }, nesne);
                        break;
                    case NoktaNesnesi nokta:
                        VarligiEkle(new Point(new Vector3(nokta.X, nokta.Y, nokta.Z)), nesne);
                        break;
                    case DaireNesnesi daire:
                        VarligiEkle(new Circle(new Vector3(daire.MerkezX, daire.MerkezY, daire.MerkezZ),
                            daire.Yaricap), nesne);
                        break;
                    case YayNesnesi yay:
                        VarligiEkle(new Arc(new Vector3(yay.MerkezX, yay.MerkezY, yay.MerkezZ), yay.Yaricap,
                            yay.BaslangicAcisi, yay.BitisAcisi), nesne);
                        break;
                    case SpiralNesnesi spiral:
                        // Each returned pair gives X and Y from its first item and Z from its
                        // second. With fewer than two points nothing is written and nothing is
                        // counted.
                        List<Vector3> spiralNoktalar = spiral.OrnekNoktalariVeZGetir(20).Select(p =>
                            new Vector3(p.Item1.X, p.Item1.Y, p.Item2)).ToList();
                        if (spiralNoktalar.Count >= 2)
                            VarligiEkle(new Polyline3D(spiralNoktalar), nesne);
                        break;
                    // The definition uses the pixel size at 72 on both axes with unitless
                    // resolution. It is placed at the lower-left corner, with width SagX − SolX
                    // and height UstY − AltY; SolX 10 and SagX 50 give width 40. A zero pixel size
                    // falls to default and is not counted.
                    case RasterResimNesnesi resim when resim.PikselGenislik > 0 && resim.PikselYukseklik > 0:
                        VarligiEkle(new Image(
                                new netDxf.Objects.ImageDefinition(resim.DosyaYolu, resim.PikselGenislik, 72,
                                    resim.PikselYukseklik, 72, ImageResolutionUnits.Unitless),
                                new Vector2(resim.SolX, resim.AltY), resim.SagX - resim.SolX,
                                resim.UstY - resim.AltY),
                            nesne);
                        break;
                    // The guard counts Noktalar(), while the entity is built from the control
                    // points, their weights, the knots, the degree cast to short and the closed
                    // flag.
                    case SplineNesnesi spline when spline.Noktalar().Count >= 2:
                        VarligiEkle(new Spline(
                            spline.KontrolNoktalari.Select(k => new Vector3(k.X, k.Y, k.Z)),
                            spline.KontrolNoktalari.Select(k => k.Agirlik),
                            spline.Dugumler, (short)spline.Derece, spline.Kapali), nesne);
                        break;
                    // These three composite kinds go through ParcalariCiz, so their parts get the
                    // hidden-layer skip, aligned text and hatch handling.
                    case BoykesitGorunumNesnesi boykesit:
                        ParcalariCiz(boykesit.Parcalar());
                        break;
                    case GuzergahEtiketNesnesi guzergahEtiketi:
                        ParcalariCiz(guzergahEtiketi.Parcalar());
                        break;
                    // This interface case sits after the two concrete composite cases, so those
                    // types are caught first if they also implement it.
                    case IYerlesikParcaliNesne yerlesik:
                        ParcalariCiz(yerlesik.Parcalar());
                        break;
                    case YuzeyNesnesi yuzey:
                        // Görünen üçgenler tek tek Face3D olarak yazılır.
                        if (yuzey.GorunenUcgenRengi is { } yuzeyUcgenRengi)
                            for (int i = 0; i + 2 < yuzey.Ucgenler.Count; i += 3)
                                if (yuzey.Ucgenler[i] >= 0)
                                {
                                    // Ucgenler is read as a flat list of indices into the parallel
                                    // X, Y and Z arrays, three per triangle. A group whose first
                                    // index is negative is skipped, and the i + 2 < Count bound
                                    // ignores a trailing partial group.
                                    Vector3 a = new Vector3(yuzey.X[yuzey.Ucgenler[i]], yuzey.Y[yuzey.Ucgenler[i]],
                                        yuzey.Z[yuzey.Ucgenler[i]]);
                                    Vector3 b = new Vector3(yuzey.X[yuzey.Ucgenler[i + 1]],
                                        yuzey.Y[yuzey.Ucgenler[i + 1]], yuzey.Z[yuzey.Ucgenler[i + 1]]);
                                    Vector3 c = new Vector3(yuzey.X[yuzey.Ucgenler[i + 2]],
                                        yuzey.Y[yuzey.Ucgenler[i + 2]], yuzey.Z[yuzey.Ucgenler[i + 2]]);
                                    // Face3D takes four corners, so repeating the third one makes
                                    // it a triangle.
                                    Face3D ucgenYz = new Face3D(a, b, c, c); // 4. köşe = 3. köşe
                                    VarligiEkle(ucgenYz, nesne);
                                    // Set after VarligiEkle, so this triangle color replaces any
                                    // OzelRenk applied there.
                                    ucgenYz.Color = new AciColor(yuzeyUcgenRengi);
                                }

                        // Parts without a layer take the surface's layer, and that assignment is
                        // not restored afterwards.
                        foreach (CizimNesnesi parca in yuzey.Patlat(false))
                        {
                            if (parca.Tabaka == null)
                                parca.Tabaka = yuzey.Tabaka;
                            CizimNesnesiDonustur(parca);
                        }

                        break;
                    // Corridor parts skip ParcalariCiz, so they get no hidden-layer filter,
                    // aligned text or hatch handling.
                    case KoridorNesnesi koridor:
                        foreach (CizimNesnesi parca in koridor.Parcalar())
                            CizimNesnesiDonustur(parca);
                        break;
                    case GuzergahNesnesi guzergah:
                        foreach (GuzergahParcasi parca in guzergah.Parcalar)
                            switch (parca.Tip)
                            {
                                case GuzergahParcaTipi.Dogru:
                                    // Route geometry is flattened to Z = 0.
                                    VarligiEkle(TipliVarlik(new Line(
                                        new Vector3(parca.BaslangicX, parca.BaslangicY, 0),
                                        new Vector3(parca.BitisX, parca.BitisY, 0)), parca.Tip, guzergah), nesne);
                                    break;
                                case GuzergahParcaTipi.Kurp: // BaslangicAcisi radyan cinsinden
                                    // The centre lies one start radius from the start point,
                                    // perpendicular to the start heading: +90° for a left turn,
                                    // −90° otherwise. Start (0,0), heading 0, radius 10, turning
                                    // left gives arkaAci π/2 and centre (0,10).
                                    bool sol = parca.Yon == DonusYonu.Sol;
                                    double arkaAci = parca.BaslangicAcisi + (sol ? Math.PI / 2 : -Math.PI / 2);
                                    double mx = parca.BaslangicX + parca.YaricapBaslangic * Math.Cos(arkaAci);
                                    double my = parca.BaslangicY + parca.YaricapBaslangic * Math.Sin(arkaAci);
                                    // Continuing the example, a1 = atan2(−10, 0) = −90°, and an
                                    // end point (10,10) gives a2y = 0°.
                                    double a1 = Math.Atan2(parca.BaslangicY - my, parca.BaslangicX - mx) * 180 / Math.PI;
                                    double a2y = Math.Atan2(parca.BitisY - my, parca.BitisX - mx) * 180 / Math.PI;
                                    // DXF arcs run counterclockwise, so a left turn goes from a1
                                    // to a2y and a right turn swaps the two. Only YaricapBaslangic
                                    // is used as the radius.
                                    VarligiEkle(TipliVarlik(new Arc(new Vector3(mx, my, 0), parca.YaricapBaslangic,
                                        sol ? a1 : a2y, sol ? a2y : a1), parca.Tip, guzergah), nesne);
                                    break;
                                default: // diğer parçalar: örneklenmiş XY noktaları, Z = 0
                                    List<Vector3> ornek = new List<Vector3>();
                                    // OrnekY is indexed with OrnekX's length. Fewer than two
                                    // samples write nothing.
                                    for (int i = 0; i < parca.OrnekX.Length; i++)
                                        ornek.Add(new Vector3(parca.OrnekX[i], parca.OrnekY[i], 0));
                                    if (ornek.Count >= 2)
                                        VarligiEkle(TipliVarlik(new Polyline3D(ornek), parca.Tip, guzergah), nesne);
                                    break;
                            }

                        GuzergahEtiketStili stil = guzergah.EtiketStili;
                        if (stil != null)
                        {
                            List<CizimNesnesi> etiketParcalari = stil.Parcalar(guzergah);
                            // An empty style color falls back to the route's own OzelRenk, which
                            // may be null and then leaves the label parts without a custom color.
                            System.Drawing.Color? extRengi = stil.Renk.IsEmpty ? guzergah.OzelRenk : stil.Renk;
                            foreach (CizimNesnesi e in etiketParcalari)
                            {
                                // Every label part takes the route's layer and color, overriding
                                // its own.
                                e.Tabaka = guzergah.Tabaka;
                                e.OzelRenk = extRengi;
                            }

                            // Drawn through ParcalariCiz, so labels disappear when the route's
                            // layer is hidden.
                            ParcalariCiz(etiketParcalari);
                        }

                        break;
                    case CokluDogruNesnesi coklu when coklu.Koseler.Count >= 2:
                        double kot = coklu.Koseler[0].Z;
                        // If every corner's Z is within 1e-9 of the first corner's, a 2D polyline
                        // with bulges at that elevation is written. Otherwise the 3D polyline uses
                        // the points from Noktalar(72). Fewer than two corners fall to default and
                        // are not counted.
                        if (coklu.Koseler.All(k => Math.Abs(k.Z - kot) < 1e-9))
                            VarligiEkle(new Polyline2D(coklu.Koseler.Select(k => new Polyline2DVertex(
                                    new Vector2(k.X, k.Y), k.Bulge)).ToList(),
                                coklu.Kapali) { Elevation = kot }, nesne);
                        else
                            VarligiEkle(new Polyline3D(coklu.Noktalar(72).Select(p => new Vector3(p[0], p[1], p[2]))
                                    .ToList(),
                                coklu.Kapali), nesne);
                        break;
                    case BlokNesnesi blok:
                        foreach (CizimNesnesi oge in blok.Ogeler)
                        {
                            // A block item without a layer borrows the block's layer only while it
                            // is converted, and is then restored, so the block's items keep their
                            // own data. Nested blocks recurse through this same case.
                            Tabaka gecici = oge.Tabaka;
                            if (oge.Tabaka == null)
                                oge.Tabaka = blok.Tabaka;
                            CizimNesnesiDonustur(oge);
                            oge.Tabaka = gecici;
                        }

                        break;
                    case OlcuNesnesi olcu:
                        // A null result (unknown kind or rejected geometry) is skipped without
                        // being counted.
                        Dimension varlik = OlcuVarligi(olcu, olcuStilleri);
                        if (varlik != null)
                            VarligiEkle(varlik, nesne);
                        break;
                    case KilavuzNesnesi kilavuz when kilavuz.Koseler.Count >= 2:
                        // A missing style falls back to OlcuStili.Varsayilan and shares the cache
                        // used by dimensions.
                        OlcuStili kilavuzStili = kilavuz.Stil ?? OlcuStili.Varsayilan;
                        if (!olcuStilleri.TryGetValue(kilavuzStili, out DimensionStyle dxfStil))
                            olcuStilleri[kilavuzStili] = dxfStil = StilOlustur(kilavuzStili);
                        List<Vector2> noktalar = kilavuz.Koseler.Select(k => new Vector2(k[0], k[1]))
                            .ToList();
                        string dxfMetin;
                        if (kilavuz.Inis)
                        {
                            Vector2 son = noktalar[noktalar.Count - 1];
                            // The landing adds a horizontal end segment. A last point of (5,2)
                            // with InisYonu −1 and InisBoyu 3 adds (2,2).
                            noktalar.Add(new Vector2(son.X + kilavuz.InisYonu * kilavuz.InisBoyu, son.Y));
                        }

                        // CRLF is turned into LF first, then each LF into the DXF paragraph code
                        // \P, so the leader text keeps its line breaks.
                        dxfMetin = (kilavuz.Metin ?? "").Replace("\r\n", "\n").Replace("\n", @"\P");
                        try
                        {
                            // Empty text builds a leader with no annotation.
                            Leader lider = dxfMetin.Length > 0
                                ? new Leader(dxfMetin, noktalar, dxfStil)
                                : new Leader(noktalar, dxfStil);
                            lider.HasHookline = false;
                            VarligiEkle(lider, nesne);
                        }
                        catch (ArgumentException)
                        {
                            // Lider kurulamazsa kılavuz parçalarına ayrılarak yazılır.
                            foreach (CizimNesnesi parca in kilavuz.Parcala())
                                CizimNesnesiDonustur(parca);
                        }
                        break;
                    // The excluded types are those whose cases failed a guard, so only types with
                    // no branch of their own are tallied. Two unhandled objects of type X give
                    // {"X": 2}.
                    default:
                        if (!(nesne is YaziNesnesi) && !(nesne is RasterResimNesnesi)
                                                    && !(nesne is SplineNesnesi) && !(nesne is CokluDogruNesnesi)
                                                    && !(nesne is KilavuzNesnesi))
                        {
                            string ad = nesne.GetType().Name;
                            // TryGetValue leaves n at 0 for a new name, so the first occurrence
                            // stores 1.
                            yazilamayanlar.TryGetValue(ad, out int n);
                            yazilamayanlar[ad] = n + 1;
                        }

                        break;
                }
            }

            // Sets the linetype that the route style assigns to this part type. A route with no
            // style stays continuous. VarligiEkle runs later, so a non-continuous CizgiTipi on the
            // route replaces this linetype.
            EntityObject TipliVarlik(EntityObject varlik, GuzergahParcaTipi tip, GuzergahNesnesi guzergah)
            {
                CizgiTipi stil = guzergah.Stil?.CizgiTipiAl(tip) ?? CizgiTipi.Surekli;
                if (stil != CizgiTipi.Surekli)
                {
                    varlik.Linetype = CizgiTipiAl(stil);
                    // Stil cannot be null here, because a non-continuous type can only come from
                    // it.
                    varlik.LinetypeScale = CizgiTipiCizici.GecerliOlcek(guzergah.Stil.CizgiTipiOlcegi);
                }

                return varlik;
            }
        }

        /// <summary>
        /// If netDxf rejects the style name, the style is named "Standart" instead.
        /// </summary>
        private static DimensionStyle StilOlustur(OlcuStili olcuStili)
        {
            DimensionStyle stil;
            try
            {
                stil = new DimensionStyle(olcuStili.Ad);
            }
            catch (ArgumentException)
            {
                stil = new DimensionStyle("Standart");
            }

            // A non-positive overall scale becomes 1.
            stil.DimScaleOverall = olcuStili.GenelOlcek > 0 ? olcuStili.GenelOlcek : 1;
            stil.TextHeight = olcuStili.YaziYuksekligi;
            stil.TextOffset = olcuStili.YaziBoslugu;
            // Ortada gives centred text; every other position puts the text above the line.
            stil.TextVerticalPlacement = olcuStili.YaziKonumu == OlcuYaziKonumu.Ortada
                ? DimensionStyleTextVerticalPlacement.Centered
                : DimensionStyleTextVerticalPlacement.Above;
            // Precision is clamped into 0..8, so 12 becomes 8 and −1 becomes 0.
            stil.LengthPrecision = (short)Math.Max(0, Math.Min(8, olcuStili.OndalikBasamak));
            stil.AngularPrecision = (short)Math.Max(0, Math.Min(8, olcuStili.AciOndalikBasamak));
            stil.DimScaleLinear = olcuStili.UzunlukCarpani;
            stil.DimPrefix = olcuStili.OnEk ?? "";
            stil.DimSuffix = olcuStili.SonEk ?? "";
            stil.DecimalSeparator = olcuStili.OndalikAyraci;
            // YuzGrad selects gradians; every other angle unit gives decimal degrees.
            stil.DimAngularUnits = olcuStili.AciBirimi == OlcuAciBirimi.YuzGrad
                ? AngleUnitType.Gradians
                : AngleUnitType.DecimalDegrees;
            stil.ArrowSize = olcuStili.OkBoyu;
            stil.ExtLineOffset = olcuStili.UzatmaAraligi;
            stil.ExtLineExtend = olcuStili.UzatmaTasmasi;
            stil.DimLineExtend = olcuStili.OlcuCizgisiTasmasi;
            // Any OkTipi not listed leaves ok null, and both arrows are then set to null.
            Block ok = null;
            switch (olcuStili.OkTipi)
            {
                case OlcuOkTipi.EgikCizgi:
                    ok = DimensionArrowhead.ArchitecturalTick;
                    break;
                case OlcuOkTipi.Nokta:
                    ok = DimensionArrowhead.Dot;
                    break;
                case OlcuOkTipi.Acik:
                    ok = DimensionArrowhead.Open;
                    break;
                case OlcuOkTipi.Yok:
                    ok = DimensionArrowhead.None;
                    break;
            }

            stil.DimArrow1 = ok;
            stil.DimArrow2 = ok;
            return stil;
        }

        /// <summary>
        /// Uses A to D according to the kind. Linear and aligned dimensions measure A–B and place
        /// the dimension line through C. Angular dimensions use A as the vertex and take the radius
        /// from the distance A–D. Radial and diametric dimensions use A as the centre and B on the
        /// circle.
        /// </summary>
        private static Dimension OlcuVarligi(OlcuNesnesi olcu, Dictionary<OlcuStili, DimensionStyle> olcuStilleri)
        {
            OlcuStili stil = olcu.Stil ?? OlcuStili.Varsayilan;
            if (!olcuStilleri.TryGetValue(stil, out DimensionStyle dxfStil))
                olcuStilleri[stil] = dxfStil = StilOlustur(stil);

            Vector2 a = new Vector2(olcu.AX, olcu.AY);
            Vector2 b = new Vector2(olcu.BX, olcu.BY);
            Vector2 c = new Vector2(olcu.CX, olcu.CY);
            Vector2 d = new Vector2(olcu.DX, olcu.DY);
            Dimension varlik;
            try
            {
                // An unknown kind, or geometry that makes netDxf throw an ArgumentException,
                // returns null.
                switch (olcu.Tur)
                {
                    case OlcuTuru.Dogrusal:
                        {
                            LinearDimension dogrusal = new LinearDimension(a, b, 0, olcu.Aci, dxfStil);
                            dogrusal.SetDimensionLinePosition(c);
                            varlik = dogrusal;
                            break;
                        }
                    case OlcuTuru.Hizali:
                        {
                            AlignedDimension hizali = new AlignedDimension(a, b, 0, dxfStil);
                            hizali.SetDimensionLinePosition(c);
                            varlik = hizali;
                            break;
                        }
                    case OlcuTuru.Acisal:
                        {
                            // AciB_denBasliyor decides whether the angle runs from B to C or from
                            // C to B. The arc is then placed through D.
                            Angular3PointDimension angular = olcu.AciB_denBasliyor()
                                ? new Angular3PointDimension(a, b, c, Vector2.Distance(a, d), dxfStil)
                                : new Angular3PointDimension(a, c, b, Vector2.Distance(a, d), dxfStil);
                            angular.SetDimensionLinePosition(d);
                            varlik = angular;
                            break;
                        }
                    case OlcuTuru.Yaricap:
                        varlik = new RadialDimension(a, b, dxfStil);
                        break;
                    case OlcuTuru.Cap:
                        varlik = new DiametricDimension(a, b, dxfStil);
                        break;
                    default:
                        return null;
                }
            }
            catch (ArgumentException)
            {
                return null;
            }

            // User text replaces the measured value shown on the dimension.
            if (!string.IsNullOrEmpty(olcu.Metin))
                varlik.UserText = olcu.Metin;
            return varlik;
        }

        /// <summary>
        /// Creates a layer with the Tabaka's color, visibility and lock flag. An ArgumentException
        /// gives null, and Kaydet caches that null for the Tabaka.
        /// </summary>
        private static Layer KatmanOlustur(Tabaka tabaka)
        {
            try
            {
                return new Layer(tabaka.Ad)
                {
                    Color = new AciColor(tabaka.Renk),
                    IsVisible = tabaka.Gorunur,
                    IsLocked = tabaka.Kilitli,
                };
            }
            catch (ArgumentException)
            {
                return null; // DXF'te geçersiz tabaka adı — varlık varsayılan katmanda kalır.
            }
        }
    }
}
