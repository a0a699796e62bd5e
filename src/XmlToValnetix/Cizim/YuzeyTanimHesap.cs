/*
 * Turns drawing objects into surface input and builds a triangulated surface from an ordered list
 * of definition items. Drawing objects become either polylines (Hatlar) or point items
 * (CizimObjelerindenOge), and a DEM raster is sampled on an aligned grid. Olustur walks the
 * enabled items in order and collects points and constraint edges. It inserts them into a Tin in
 * local coordinates, then filters the resulting triangles by origin, edge length and boundaries
 * before renumbering the output. GuncelDegil compares the signature stored on point-group items
 * during Olustur with a freshly computed one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using XmlToValnetix.Las;

namespace XmlToValnetix.Cizim
{
    public static class YuzeyTanimHesap
    {
        /// <summary>
        /// Number of samples passed to ParcaNoktalari for each segment of a polyline.
        /// </summary>
        private const int YayOrnekSayisi = 64;

        /// <summary>
        /// Blocks are expanded recursively. Object types that match no case contribute nothing, so
        /// the result can be shorter than the input.
        /// </summary>
        public static List<YuzeyHatti> Hatlar(IEnumerable<CizimNesnesi> nesneler)
        {
            var sonuc = new List<YuzeyHatti>();
            foreach (var n in nesneler)
                HatEkle(n, sonuc, 0);
            return sonuc;
        }

        /// <summary>
        /// derinlik counts block nesting. Once it reaches 16, the guarded block case no longer
        /// matches, so deeper blocks are silently skipped instead of recursing further.
        /// </summary>
        static void HatEkle(CizimNesnesi n, List<YuzeyHatti> sonuc, int derinlik)
        {
            switch (n)
            {
                case CizgiNesnesi c:
                    sonuc.Add(new YuzeyHatti
                    {
                        X = new[] { c.BaslangicX, c.BitisX },
                        Y = new[] { c.BaslangicY, c.BitisY },
                        Z = new[] { c.BaslangicZ, c.BitisZ }
                    });
                    break;
                case CokluDogruNesnesi p:
                    var cd = CokluDogruHatti(p);
                    if (cd != null) sonuc.Add(cd);
                    break;
                case DaireNesnesi d:
                    // A circle is approximated by a closed ring of 72 vertices at a constant Z
                    // equal to the centre's Z.
                    var daire = new YuzeyHatti { X = new double[72], Y = new double[72], Z = new double[72], Kapali = true };
                    for (int i = 0; i < 72; i++)
                    {
                        // Each step is 2π/72, i.e. 5 degrees, so i = 18 gives a = π/2, which is
                        // the point straight above the centre.
                        var a = 2 * System.Math.PI * i / 72;
                        daire.X[i] = d.MerkezX + d.Yaricap * System.Math.Cos(a);
                        daire.Y[i] = d.MerkezY + d.Yaricap * System.Math.Sin(a);
                        daire.Z[i] = d.MerkezZ;
                    }
                    sonuc.Add(daire);
                    break;
                case SplineNesnesi s:
                    var cs = CokluDogruHatti(s.CokluDogruyaCevir());
                    if (cs != null) sonuc.Add(cs);
                    break;
                case BlokNesnesi b when derinlik < 16:
                    foreach (var oge in b.Ogeler) HatEkle(oge, sonuc, derinlik + 1);
                    break;
            }
        }

        /// <summary>
        /// Returns null when there are fewer than two vertices. Otherwise it joins the sampled
        /// points of every segment into one line.
        /// </summary>
        static YuzeyHatti CokluDogruHatti(CokluDogruNesnesi p)
        {
            if (p == null || p.Koseler.Count < 2) return null;
            var pts = new List<double[]>();
            for (int i = 0; i < p.ParcaSayisi; i++)
            {
                var parca = p.ParcaNoktalari(i, YayOrnekSayisi);
                // From the second part on, index 0 of each part is skipped so the joint shared
                // with the previous part is not added twice.
                for (int k = pts.Count > 0 ? 1 : 0; k < parca.Count; k++)
                    pts.Add(parca[k]);
            }
            // For a closed polyline the last collected point is removed and closure is carried by
            // Kapali instead. Lines with two or fewer points keep all of them.
            if (p.Kapali && pts.Count > 2) pts.RemoveAt(pts.Count - 1);
            return new YuzeyHatti
            {
                X = pts.Select(k => k[0]).ToArray(),
                Y = pts.Select(k => k[1]).ToArray(),
                Z = pts.Select(k => k[2]).ToArray(),
                Kapali = p.Kapali
            };
        }

        /// <summary>Yalnız nesne tipine bakarak karar verir.</summary>
        public static bool HatOlabilir(CizimNesnesi n)
            => n is CizgiNesnesi || n is CokluDogruNesnesi || n is DaireNesnesi || n is SplineNesnesi || n is BlokNesnesi;

        /// <summary>
        /// Mirrors the type cases of CizimObjelerindenOge, but ignores the option flags that those
        /// cases also check.
        /// </summary>
        public static bool NoktaOlabilir(CizimNesnesi n)
            => n is NoktaNesnesi || n is YaziNesnesi || n is CizgiNesnesi || n is CokluDogruNesnesi || n is BlokNesnesi;

        /// <summary>
        /// Collects points from the objects according to the options and returns null if none
        /// survive. Kaynak records per-type object counts, e.g. "3 nokta, 1 blok".
        /// </summary>
        public static YuzeyTanimOgesi CizimObjelerindenOge(IEnumerable<CizimNesnesi> nesneler, CizimObjesiSecenekleri sec)
        {
            var nolar = new List<string>();
            var x = new List<double>(); var y = new List<double>(); var z = new List<double>();
            var sayilar = new Dictionary<string, int>();
            void Ekle(string no, double nx, double ny, double nz)
            {
                // Points with a NaN or infinite Z are dropped. When SifirKotluAtla is set, Z
                // values within 1e-9 of zero are dropped too.
                if (double.IsNaN(nz) || double.IsInfinity(nz) || (sec.SifirKotluAtla && System.Math.Abs(nz) < 1e-9)) return;
                nolar.Add(no); x.Add(nx); y.Add(ny); z.Add(nz);
            }
            // Counts are per object, not per point, and are incremented even when Ekle rejected
            // every point of that object.
            void Say(string tip) { sayilar.TryGetValue(tip, out var s); sayilar[tip] = s + 1; }
            void Al(CizimNesnesi n, int derinlik)
            {
                switch (n)
                {
                    case NoktaNesnesi nk when sec.Noktalar:
                        // A blank point name or the name "0" is stored as null, so a number is
                        // generated for it at output time.
                        Ekle(string.IsNullOrWhiteSpace(nk.NoktaAdi) || nk.NoktaAdi == "0" ? null : nk.NoktaAdi, nk.X, nk.Y, nk.Z);
                        Say("nokta");
                        break;
                    case YaziNesnesi yz when sec.Yazilar:
                        double kot = yz.KonumZ;
                        if (sec.YaziKotu == YaziKotuKaynagi.Metin)
                        {
                            // With Metin as the source, the elevation is the first number found in
                            // the text, and a comma decimal is accepted. For "Kot 12,5 m" the
                            // match is "12,5", which parses as 12.5.
                            var m = SayiDeseni.Match(yz.Metin ?? "");
                            // If the text has no number or the number fails to parse, the break
                            // leaves the case early. The label then adds no point and is not
                            // counted.
                            if (!m.Success || !double.TryParse(m.Value.Replace(',', '.'),
                                System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out kot))
                                break;
                        }
                        Ekle(null, yz.KonumX, yz.KonumY, kot); Say("yazı");
                        break;
                    case CizgiNesnesi c when sec.CizgiUclari:
                        Ekle(null, c.BaslangicX, c.BaslangicY, c.BaslangicZ);
                        Ekle(null, c.BitisX, c.BitisY, c.BitisZ);
                        Say("çizgi");
                        break;
                    case CokluDogruNesnesi p when sec.CokluDogruKoseleri:
                        foreach (var k in p.Koseler) Ekle(null, k.X, k.Y, k.Z);
                        // Feature lines are matched by this polyline case and are only counted
                        // under their own label.
                        Say(p is FeatureLineNesnesi ? "feature line" : "çoklu doğru");
                        break;
                    // Children are visited before the block itself is counted, and blocks beyond
                    // depth 16 are ignored.
                    case BlokNesnesi b when derinlik < 16:
                        foreach (var oge in b.Ogeler) Al(oge, derinlik + 1);
                        Say("blok");
                        break;
                }
            }
            foreach (var n in nesneler) Al(n, 0);
            if (x.Count == 0) return null;
            return new YuzeyTanimOgesi
            {
                Tur = YuzeyVeriTuru.CizimObjeleri,
                Kaynak = string.Join(", ", sayilar.Select(s => s.Value + " " + s.Key)),
                Tarih = DateTime.Now,
                Nolar = nolar, X = x.ToArray(), Y = y.ToArray(), Z = z.ToArray()
            };
        }

        /// <summary>
        /// Captures the surface's current points and triangle indices as a base-data item. Olustur
        /// later reads Ucgenler as consecutive index triples into these point arrays.
        /// </summary>
        public static YuzeyTanimOgesi BaslangicVerisi(YuzeyNesnesi yuzey)
        {
            var nolar = new List<string>(); var x = new List<double>();
            var y = new List<double>(); var z = new List<double>();
            var idx = new List<int>();
            yuzey.CanliVeriAl(nolar, x, y, z, idx);
            return new YuzeyTanimOgesi
            {
                Tur = YuzeyVeriTuru.BaslangicVerisi,
                Aciklama = "Yüzeyin tanımdan önceki verisi",
                Kaynak = yuzey.Ad,
                Tarih = DateTime.Now,
                Nolar = nolar, X = x.ToArray(), Y = y.ToArray(), Z = z.ToArray(),
                Ucgenler = idx.ToArray()
            };
        }

        /// <summary>
        /// An empty or null code list matches every point. Otherwise the point's code, with null
        /// treated as "", must equal one of the listed codes, ignoring case.
        /// </summary>
        private static bool KodUyar(NoktaNesnesi n, List<string> kodlar)
            => kodlar == null || kodlar.Count == 0 || kodlar.Any(k => string.Equals(k, n.Kod ?? "", StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// A null drawing yields no points, and only NoktaNesnesi objects are considered.
        /// </summary>
        private static IEnumerable<NoktaNesnesi> GrupNoktalari(YuzeyTanimOgesi oge, IEnumerable<CizimNesnesi> cizim)
            => (cizim ?? Enumerable.Empty<CizimNesnesi>()).OfType<NoktaNesnesi>().Where(n => KodUyar(n, oge.Kodlar));

        /// <summary>Nokta sayısı ile konumların toplamından oluşan desen imzası; eklenen/silinen/kayan noktaları yakalar.</summary>
        private static string GrupImzasi(IEnumerable<NoktaNesnesi> noktalar)
        {
            // The signature is the point count plus a weighted sum of coordinates and a small name
            // term, so it depends on which points are present and where they are.
            long n = 0; double d = 0;
            // The name term is the string hash modulo 1000 scaled by 0.001. Because % keeps the
            // sign, it lies between −0.999 and 0.999.
            foreach (var nk in noktalar) { n++; d += nk.X * 1.3 + nk.Y * 0.7 + nk.Z * 1.9 + (nk.NoktaAdi?.GetHashCode() ?? 0) % 1000 * 0.001; }
            // The "R" round-trip format keeps the sum exact in text, so any change in the double
            // shows up as a different string.
            return n + ":" + d.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns a message for the first enabled point-group item whose stored Imza differs from
        /// the current points, or null when all match or there is no definition. Imza is written by
        /// Olustur.
        /// </summary>
        public static string GuncelDegil(YuzeyNesnesi yuzey, IEnumerable<CizimNesnesi> cizim)
        {
            var tanim = yuzey.Tanim;
            if (tanim == null) return null;
            foreach (var oge in tanim.Ogeler)
            {
                if (!oge.Etkin || oge.Tur != YuzeyVeriTuru.NoktaGrubu) continue;
                if (oge.Imza != GrupImzasi(GrupNoktalari(oge, cizim)))
                    return "Nokta grubunun noktaları değişti; yüzeyi yeniden oluşturun.";
            }
            return null;
        }

        // ---------------------------------------------------- DEM / raster

        /// <summary>Aralığa uyan bir piramit seviyesi seçer; gerçek aralık o seviyenin piksel boyutunun katına yuvarlanır.</summary>
        public static long DemNoktaTahmini(RasterKaynagi kaynak, double aralik, out double gercekAralik)
        {
            // Example: with base pixel 1, a level at half width (pixel 2) and an interval of 3,
            // adim = Round(1.5) = 2, giving a real interval of 4.
            DemSeviyesi(kaynak, aralik, out int seviye, out int adim, out double px, out double py);
            gercekAralik = px * adim;
            var s = kaynak.Seviyeler[seviye];
            // Ceiling division on each axis counts the sampled columns and rows. A 501-pixel width
            // with adim 2 gives 251 columns.
            return (long)((s.Genislik + adim - 1) / adim) * (long)((s.Yukseklik + adim - 1) / adim);
        }

        /// <summary>
        /// Selects the highest-index level whose pixel size is still at most the requested
        /// interval. Level 0 is used when none qualifies.
        /// </summary>
        private static void DemSeviyesi(RasterKaynagi k, double aralik, out int seviye, out int adim, out double px, out double py)
        {
            seviye = 0;
            // Every level is checked and the last one that qualifies wins, so the choice of the
            // coarsest suitable level relies on levels being stored from fine to coarse.
            for (int i = 1; i < k.Seviyeler.Count; i++)
            {
                double ol = (double)k.Genislik / k.Seviyeler[i].Genislik;
                // A level's pixel size is the base pixel times the base-to-level width ratio. The
                // 1.000001 factor lets an interval equal to that size qualify despite rounding.
                if (k.PikselX * ol <= aralik * 1.000001) seviye = i;
            }
            var s = k.Seviyeler[seviye];
            // px and py are the pixel sizes of the chosen level in world units.
            px = k.PikselX * k.Genislik / s.Genislik;
            py = k.PikselY * k.Yukseklik / s.Yukseklik;
            // adim is how many level pixels lie between samples, and it is at least 1. A zero or
            // negative interval samples every pixel.
            adim = aralik > 0 ? Math.Max(1, (int)Math.Round(aralik / px)) : 1;
        }

        /// <summary>Raster karolarını sırayla okuyup seçilen aralıkta noktaları üretir.</summary>
        private static void DemNoktalari(YuzeyTanimOgesi oge, Action<double, double, double> ekle)
        {
            // Any failure to open or read the file propagates as an exception. Olustur turns it
            // into a warning.
            var k = RasterKaynagi.Ac(oge.Kaynak);
            if (!k.SayisalVeri) throw new NotSupportedException("dosya tek bantlı sayısal yükseklik verisi (DEM) değil");
            if (!k.KonumVar) throw new NotSupportedException("dosyada coğrafi konum bilgisi yok");

            DemSeviyesi(k, oge.DemAraligi, out int seviye, out int adim, out double px, out double py);
            var s = k.Seviyeler[seviye];
            for (int sy = 0; sy < s.KaroSatiri; sy++)
                for (int sx = 0; sx < s.KaroSutunu; sx++)
                {
                    int x0 = sx * s.KaroGenislik, y0 = sy * s.KaroYukseklik;
                    // i0 and j0 are the first multiples of adim at or after the tile origin, so
                    // the sample grid is global and stays aligned across tile borders.
                    int i0 = (x0 + adim - 1) / adim * adim, j0 = (y0 + adim - 1) / adim * adim;
                    // A tile containing no sample position is skipped before it is read.
                    if (i0 >= Math.Min(s.Genislik, x0 + s.KaroGenislik) || j0 >= Math.Min(s.Yukseklik, y0 + s.KaroYukseklik)) continue;
                    var karo = k.KaroOku(seviye, sx, sy);
                    if (karo?.Deger == null) continue;
                    // The sample range is also clamped to the size of the tile actually read, in
                    // case that tile is smaller than the nominal tile size.
                    int i1 = Math.Min(s.Genislik, x0 + Math.Min(s.KaroGenislik, karo.Genislik));
                    int j1 = Math.Min(s.Yukseklik, y0 + Math.Min(s.KaroYukseklik, karo.Yukseklik));
                    for (int j = j0; j < j1; j += adim)
                        for (int i = i0; i < i1; i += adim)
                        {
                            float deger = karo.Deger[(j - y0) * karo.Genislik + (i - x0)];
                            // NaN marks missing data. Samples are placed at pixel centres, with Y
                            // decreasing downward from UstY.
                            if (!float.IsNaN(deger)) ekle(k.SolX + (i + 0.5) * px, k.UstY - (j + 0.5) * py, deger);
                        }
                }
        }

        /// <summary>
        /// Lines with fewer than three vertices cannot enclose an area and are dropped.
        /// </summary>
        private static List<Halka> Halkalar(YuzeyTanimOgesi oge)
            => (oge.Hatlar ?? new List<YuzeyHatti>()).Where(h => h.Sayi >= 3).Select(h => new Halka(h)).ToList();

        /// <summary>Hattı ayıklama mesafesine göre seyreltir, ara nokta mesafesine göre sıklaştırır.</summary>
        private static List<double[]> HatNoktalari(YuzeyHatti hat, double ayiklama, double araNokta)
        {
            // Coordinates are copied into triples. For a closed line the first point is appended
            // again so the closing segment is also processed.
            var ham = new List<double[]>();
            for (int i = 0; i < hat.Sayi; i++) ham.Add(new[] { hat.X[i], hat.Y[i], hat.Z[i] });
            if (hat.Kapali && ham.Count > 2) ham.Add(ham[0]);
            var ayiklanmis = new List<double[]>();
            for (int i = 0; i < ham.Count; i++)
            {
                // Interior points closer than ayiklama to the last kept point are dropped, while
                // the first and last points are always kept. Distances are planar.
                if (i > 0 && i < ham.Count - 1 && ayiklama > 0 && Uzaklik(ayiklanmis[ayiklanmis.Count - 1], ham[i]) < ayiklama)
                    continue;
                ayiklanmis.Add(ham[i]);
            }
            if (araNokta <= 0) return ayiklanmis;
            var sonuc = new List<double[]>();
            for (int i = 0; i < ayiklanmis.Count; i++)
            {
                if (i > 0)
                {
                    var a = ayiklanmis[i - 1]; var b = ayiklanmis[i];
                    // Example: a segment of length 10 with araNokta 3 gives araAdim 4, so points
                    // are inserted at t = 0.25, 0.5 and 0.75.
                    int araAdim = (int)Math.Ceiling(Uzaklik(a, b) / araNokta);
                    for (int k = 1; k < araAdim; k++)
                    {
                        double t = (double)k / araAdim;
                        sonuc.Add(new[] { a[0] + (b[0] - a[0]) * t, a[1] + (b[1] - a[1]) * t, a[2] + (b[2] - a[2]) * t });
                    }
                }
                sonuc.Add(ayiklanmis[i]);
            }
            return sonuc;
        }

        /// <summary>
        /// Planar distance: Z is ignored.
        /// </summary>
        private static double Uzaklik(double[] a, double[] b) => Math.Sqrt((b[0] - a[0]) * (b[0] - a[0]) + (b[1] - a[1]) * (b[1] - a[1]));

        /// <summary>Öğeleri sırayla uygular, noktaları üçgenler ve kırpar.</summary>
        public static YuzeyTanimSonucu Olustur(YuzeyTanimi tanim, string ad, IEnumerable<CizimNesnesi> cizim)
        {
            // Items are applied in list order. A data-clip boundary only affects points added
            // after it, because Uygun checks kirpma at the moment each point is added.
            var sonuc = new YuzeyTanimSonucu();
            var px = new List<double>(); var py = new List<double>(); var pz = new List<double>();
            var pNo = new List<string>(); var pTaban = new List<bool>();
            var kisitlar = new List<int>();
            var egKirpmalar = new List<List<double[]>>();
            var sinirlar = new List<YuzeyTanimOgesi>();
            var tabanNoktalari = new List<int>();
            Halka kirpma = null;
            int kotDisi = 0;

            // Rejects NaN coordinates and infinite Z, then out-of-range elevations (which are
            // counted in kotDisi), then points outside the current clip ring.
            bool Uygun(double x, double y, double z)
            {
                if (double.IsNaN(x) || double.IsNaN(y) || double.IsNaN(z) || double.IsInfinity(z)) return false;
                if (tanim.KotSiniriKullan && (z < tanim.EnDusukKot || z > tanim.EnYuksekKot)) { kotDisi++; return false; }
                return kirpma == null || kirpma.Icinde(x, y);
            }
            int Ekle(double x, double y, double z, string no, bool taban)
            {
                if (!Uygun(x, y, z)) return -1;
                px.Add(x); py.Add(y); pz.Add(z); pNo.Add(no); pTaban.Add(taban);
                return px.Count - 1;
            }
            // Consecutive accepted points are joined by constraint edges. A rejected point returns
            // -1 and so breaks the chain at that spot.
            void EkleHat(List<double[]> noktalar)
            {
                int onceki = -1;
                foreach (var n in noktalar)
                {
                    int simdiki = Ekle(n[0], n[1], n[2], null, false);
                    // kisitlar holds flat pairs of indices into px, which are translated to Tin
                    // indices after insertion.
                    if (simdiki >= 0 && onceki >= 0) { kisitlar.Add(onceki); kisitlar.Add(simdiki); }
                    onceki = simdiki;
                }
            }
            void Dem(double x, double y, double z) => Ekle(x, y, z, null, false);

            foreach (var oge in tanim.Ogeler)
            {
                if (!oge.Etkin) continue;
                switch (oge.Tur)
                {
                    case YuzeyVeriTuru.BaslangicVerisi:
                        // baslangicIdx maps each vertex of the item to its index in px, or to -1
                        // if Uygun rejected it.
                        var baslangicIdx = new int[oge.NoktaSayisi];
                        for (int i = 0; i < baslangicIdx.Length; i++)
                            baslangicIdx[i] = Ekle(oge.X[i], oge.Y[i], oge.Z[i], oge.Nolar?[i], true);
                        var ayrilanlar = new HashSet<long>(YuzeyNesnesi.KenarKarsilastirici);
                        for (int u = 0; oge.Ucgenler != null && u + 2 < oge.Ucgenler.Length; u += 3)
                        {
                            int a = baslangicIdx[oge.Ucgenler[u]];
                            int b = baslangicIdx[oge.Ucgenler[u + 1]];
                            int c = baslangicIdx[oge.Ucgenler[u + 2]];
                            // A triangle that lost any vertex is skipped, so neither its edges nor
                            // its vertices enter the base set.
                            if (a < 0 || b < 0 || c < 0) continue;
                            tabanNoktalari.AddRange(new[] { a, b, c });
                            foreach (var (p, q) in new[] { (a, b), (b, c), (c, a) })
                            {
                                // The edge key packs the smaller index into the high 32 bits and
                                // the larger into the low 32 bits. Each shared edge is therefore
                                // constrained only once, e.g. (7,3) and (3,7) both give 3<<32|7.
                                long anahtar = (long)Math.Min(p, q) << 32 | (uint)Math.Max(p, q);
                                if (ayrilanlar.Add(anahtar)) { kisitlar.Add(p); kisitlar.Add(q); }
                            }
                        }
                        break;

                    case YuzeyVeriTuru.CizimObjeleri:
                    case YuzeyVeriTuru.NoktaDosyasi:
                        for (int i = 0; i < oge.NoktaSayisi; i++)
                            Ekle(oge.X[i], oge.Y[i], oge.Z[i], oge.Nolar?[i], false);
                        break;

                    case YuzeyVeriTuru.NoktaGrubu:
                        var noktalar = GrupNoktalari(oge, cizim).ToList();
                        // The signature is stored on the item here, and GuncelDegil later compares
                        // against it.
                        oge.Imza = GrupImzasi(noktalar);
                        foreach (var n in noktalar)
                            Ekle(n.X, n.Y, n.Z, string.IsNullOrWhiteSpace(n.NoktaAdi) || n.NoktaAdi == "0" ? null : n.NoktaAdi, false);
                        break;

                    case YuzeyVeriTuru.DemDosyasi:
                        // A DEM read failure becomes a warning, and any points already added from
                        // that file stay in.
                        try { DemNoktalari(oge, Dem); }
                        catch (Exception ex) { sonuc.Uyarilar.Add("DEM dosyası okunamadı (" + oge.Kaynak + "): " + ex.Message); }
                        break;

                    case YuzeyVeriTuru.KirikHat:
                    case YuzeyVeriTuru.EsYukseklik:
                        foreach (var hat in oge.Hatlar ?? new List<YuzeyHatti>())
                        {
                            var nok = HatNoktalari(hat, oge.AyiklamaMesafesi, oge.AraNoktaMesafesi);
                            // Lines that take their elevation from the surface are held back until
                            // after triangulation, when EgKirp can read Z from the Tin. All other
                            // lines are added now as constrained points.
                            if (oge.Tur == YuzeyVeriTuru.KirikHat && oge.KirikHatTuru == KirikHatTuru.YuzeydenKot)
                                egKirpmalar.Add(nok);
                            else
                                EkleHat(nok);
                        }
                        break;

                    case YuzeyVeriTuru.Sinir:
                        // Only the first ring of a data-clip boundary is used, and a later
                        // data-clip item replaces it. All other boundary types are applied to
                        // triangles afterwards.
                        if (oge.SinirTuru == SinirTuru.VeriKirpma)
                            kirpma = Halkalar(oge).FirstOrDefault();
                        else
                            sinirlar.Add(oge);
                        break;
                }
            }
            // "N0" formats the count with group separators.
            if (kotDisi > 0) sonuc.Uyarilar.Add(kotDisi.ToString("N0") + " nokta kot sınırlarının dışında kaldığı için alınmadı.");

            int temel = px.Count;
            if (temel == 0)
            {
                sonuc.Veri = new YuzeyNesnesi(ad, new List<string>(), new List<double>(), new List<double>(), new List<double>(), new List<int>());
                return sonuc;
            }

            // Yerel koordinatlara çevrilir (hassasiyet kaybı olmasın diye)
            double ox = px.Min(), oy = py.Min();
            double genislik = px.Max() - ox, yukseklik = py.Max() - oy;
            // Coordinates are shifted so the minimum point sits at the origin, and the Tin is
            // given the resulting extent.
            var tin = new Las.LasModelYuzeyi.Tin(new float[0], new float[0], new float[0], (qx, qy) => false, 0, 0, genislik, yukseklik, 0);

            // Noktalar ızgara hücrelerine göre, satır satır yön değiştirerek sıralanıp eklenir
            int bolme = Math.Max(1, (int)Math.Sqrt(temel / 4.0));
            // bolme is about sqrt(n/4), so each grid cell holds roughly four points. Points are
            // inserted in snake order, with odd rows reversed, so consecutive inserts stay close
            // together.
            var sira = Enumerable.Range(0, temel).ToArray();
            var anahtarlar = new long[temel];
            for (int i = 0; i < temel; i++)
            {
                int ix = Math.Min(bolme - 1, (int)((px[i] - ox) / Math.Max(genislik, 1e-9) * bolme));
                int iy = Math.Min(bolme - 1, (int)((py[i] - oy) / Math.Max(yukseklik, 1e-9) * bolme));
                // Example: with bolme 3, a point in row 1, column 0 gets key 1*3 + (3-1-0) = 5.
                anahtarlar[i] = (long)iy * bolme + (iy % 2 == 0 ? ix : bolme - 1 - ix);
            }
            // Sorts sira by the keys, which gives the order in which points are inserted.
            Array.Sort(anahtarlar, sira);

            // tinIndeks maps each px index to its Tin vertex. kaynak maps each Tin vertex back to
            // the first px point that produced it, because coinciding points can resolve to the
            // same vertex.
            var tinIndeks = new int[temel];
            var kaynak = new Dictionary<int, int>();
            foreach (int i in sira)
            {
                int t = tin.NoktaEkle(px[i] - ox, py[i] - oy, pz[i]);
                tinIndeks[i] = t;
                if (!kaynak.ContainsKey(t)) kaynak[t] = i;
            }
            for (int k = 0; k + 1 < kisitlar.Count; k += 2)
            {
                int a = tinIndeks[kisitlar[k]], b = tinIndeks[kisitlar[k + 1]];
                // Constraints whose ends merged into one vertex are skipped.
                if (a != b) tin.KisitEkle(a, b);
            }
            // Surface-elevation lines are added only after every point and constraint is in.
            foreach (var hat in egKirpmalar) EgKirp(hat);

            // aralikMin is the average point spacing sqrt(area/n), with a floor of 0.5. For
            // example, 10000 m² with 100 points gives 10.
            double aralikMin = Math.Max(0.5, Math.Sqrt(Math.Max(genislik * yukseklik, 1) / temel));
            foreach (var s in sinirlar.Where(o => o.KenarlardanKes))
                foreach (var hat in s.Hatlar ?? new List<YuzeyHatti>())
                {
                    if (hat.Sayi < 3) continue;
                    // Boundaries that cut along their edges are densified to aralikMin and
                    // inserted with zero Z. EgKirp replaces that Z with the surface elevation.
                    EgKirp(HatNoktalari(new YuzeyHatti { X = hat.X, Y = hat.Y, Z = new double[hat.Sayi], Kapali = true }, 0, aralikMin));
                }

            // Copied from the Tin after every constraint has been added, including those from
            // EgKirp.
            sonuc.KisitHatasi = tin.KisitHatasi;
            var ucgenler = new List<int>();
            for (int u = 0; u < tin.NT; u++)
            {
                int a = tin.V[3 * u], b = tin.V[3 * u + 1], c = tin.V[3 * u + 2];
                // ilk dört köşeye bağlı ve alansız üçgenler ayıklanır
                if (a >= 4 && b >= 4 && c >= 4 && !(Math.Abs(tin.Yon(a, b, c)) < 1e-9))
                {
                    ucgenler.Add(a); ucgenler.Add(b); ucgenler.Add(c);
                }
            }

            // gecerli marks the triangles kept so far. Each filter below can only clear flags,
            // except a Goster boundary, which can set them again.
            int adet = ucgenler.Count / 3;
            var gecerli = Enumerable.Repeat(true, adet).ToArray();

            // Yalnız başlangıç noktalarından kurulup başlangıç üçgenlerinin dışında kalan üçgenler atılır
            if (tabanNoktalari.Count > 0)
            {
                // The grid is built in world coordinates from the base triangles, since
                // tabanNoktalari holds px indices as triples.
                var izgara = new UcgenIzgarasi(px, py, tabanNoktalari);
                for (int u = 0; u < adet; u++)
                {
                    // Triangles made only of base points whose centroid lies in no base triangle
                    // are dropped, so hollows of the base surface are not filled in.
                    if (TabanMi(ucgenler[3 * u]) && TabanMi(ucgenler[3 * u + 1]) && TabanMi(ucgenler[3 * u + 2])
                        && !izgara.Icinde(MerkezX(u), MerkezY(u)))
                        gecerli[u] = false;
                }
            }
            if (tanim.EnUzunKenarKullan && tanim.EnUzunKenar > 0)
            {
                // Edge lengths are compared squared in plan, so no square root is needed.
                double amKuadrat = tanim.EnUzunKenar * tanim.EnUzunKenar;
                for (int u = 0; u < adet; u++)
                    for (int k = 0; k < 3 && gecerli[u]; k++)
                    {
                        int a = ucgenler[3 * u + k], b = ucgenler[3 * u + (k + 1) % 3];
                        double dx = tin.VX[b] - tin.VX[a], dy = tin.VY[b] - tin.VY[a];
                        if (dx * dx + dy * dy > amKuadrat) { gecerli[u] = false; break; }
                    }
            }

            if (sinirlar.Count > 0)
            {
                // Karar üçgenin ağırlık merkezine göre verilir
                bool[] ozgun = (bool[])gecerli.Clone();
                // ozgun is a snapshot taken before boundaries apply, so a triangle rejected by an
                // earlier filter is never brought back.
                bool[] kapsanan = Enumerable.Repeat(true, adet).ToArray(); // dış sınırların içinde kalan üçgenler
                foreach (var s in sinirlar)
                {
                    var halkalar = Halkalar(s);
                    if (halkalar.Count == 0) continue;
                    for (int u = 0; u < adet; u++)
                    {
                        // Order matters. Dis clears a triangle and marks it uncovered, Gizle
                        // clears triangles inside it, and Goster restores a triangle only if it is
                        // inside and not already excluded by an outer boundary processed earlier.
                        if (!ozgun[u]) continue;
                        double cx = MerkezX(u), cy = MerkezY(u);
                        bool kapsiyor = halkalar.Any(r => r.Icinde(cx, cy));
                        if (s.SinirTuru == SinirTuru.Dis) { if (!kapsiyor) { kapsanan[u] = false; gecerli[u] = false; } continue; }
                        if (s.SinirTuru == SinirTuru.Gizle) { if (kapsiyor) gecerli[u] = false; continue; }
                        if (s.SinirTuru == SinirTuru.Goster && kapsiyor && kapsanan[u]) gecerli[u] = true;
                    }
                }
            }

            // This is true when at least one triangle survived. If none did, every Tin vertex from
            // index 4 on is exported below so the points are not lost.
            bool tumGecerli = gecerli.Any(v => v);
            var yeniIndeks = new Dictionary<int, int>();
            var nolar = new List<string>(); var xs = new List<double>(); var ys = new List<double>(); var zs = new List<double>();
            long sonrakiNo = 1;
            // The next generated number is one more than the largest purely numeric input name.
            // NumberStyles.None accepts digits only, so names such as "A5" or "-3" are ignored
            // here.
            foreach (var s in pNo) if (s != null && long.TryParse(s, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out long no) && no >= sonrakiNo) sonrakiNo = no + 1;
            var kullanilan = new HashSet<string>();
            var yeniUcgenler = new List<int>();
            for (int u = 0; u < adet; u++)
                if (gecerli[u])
                {
                    yeniUcgenler.Add(Aktar(ucgenler[3 * u]));
                    yeniUcgenler.Add(Aktar(ucgenler[3 * u + 1]));
                    yeniUcgenler.Add(Aktar(ucgenler[3 * u + 2]));
                }
            // Vertices are exported only when they are used by a kept triangle, unless no triangle
            // was kept.
            if (!tumGecerli)
                for (int i = 4; i < tin.NV; i++) Aktar(i);

            sonuc.Veri = new YuzeyNesnesi(ad, nolar, xs, ys, zs, yeniUcgenler);
            return sonuc;

            // A run of points whose surface elevation is NaN breaks the constraint chain, so a
            // line crossing a gap becomes separate pieces.
            void EgKirp(List<double[]> noktalar)
            {
                int onceki = -1;
                foreach (var n in noktalar)
                {
                    double z = tin.KotAl(n[0] - ox, n[1] - oy);
                    // Points where the Tin returns no elevation are skipped.
                    if (double.IsNaN(z)) { onceki = -1; continue; }
                    int simdiki = tin.NoktaEkle(n[0] - ox, n[1] - oy, z);
                    if (onceki >= 0 && onceki != simdiki) tin.KisitEkle(onceki, simdiki);
                    onceki = simdiki;
                }
            }
            double MerkezX(int u) => (tin.VX[ucgenler[3 * u]] + tin.VX[ucgenler[3 * u + 1]] + tin.VX[ucgenler[3 * u + 2]]) / 3 + ox;
            double MerkezY(int u) => (tin.VY[ucgenler[3 * u]] + tin.VY[ucgenler[3 * u + 1]] + tin.VY[ucgenler[3 * u + 2]]) / 3 + oy;
            // Vertices added by EgKirp have no kaynak entry, so they never count as base points.
            bool TabanMi(int v) => kaynak.TryGetValue(v, out int j) && pTaban[j];
            // Gives each Tin vertex one output index the first time it is used and converts it
            // back to world X and Y.
            int Aktar(int v)
            {
                if (yeniIndeks.TryGetValue(v, out int mevcut)) return mevcut;
                int yeni = xs.Count;
                yeniIndeks[v] = yeni;
                string no = kaynak.TryGetValue(v, out int s) ? pNo[s] : null;
                // A missing or already used name is replaced by the next free number. Example:
                // with names "5", "7" and a null, sonrakiNo starts at 8, so the null vertex
                // becomes "8" and a second "7" becomes "9".
                if (no == null || !kullanilan.Add(no))
                    do { no = (sonrakiNo++).ToString(System.Globalization.CultureInfo.InvariantCulture); } while (!kullanilan.Add(no));
                nolar.Add(no); xs.Add(tin.VX[v] + ox); ys.Add(tin.VY[v] + oy); zs.Add(tin.VZ[v]);
                return yeni;
            }
        }

        private static readonly Regex SayiDeseni = new Regex(@"[-+]?\d+(?:[.,]\d+)?", RegexOptions.Compiled);

        /// <summary>Işın geçirme yöntemiyle çokgen içi testi.</summary>
        private sealed class Halka
        {
            public double[] X, Y;
            public double MinX, MinY, MaxX, MaxY;
            /// <summary>
            /// The ring keeps the line's own arrays and adds a bounding box for quick rejection.
            /// </summary>
            public Halka(YuzeyHatti h)
            {
                X = h.X; Y = h.Y;
                MinX = X.Min(); MaxX = X.Max(); MinY = Y.Min(); MaxY = Y.Max();
            }
            public bool Icinde(double x, double y)
            {
                if (x < MinX || x > MaxX || y < MinY || y > MaxY) return false;
                bool icinde = false;
                // j trails i as the previous vertex, starting at the last one, so the ring is
                // closed implicitly. Each edge that straddles y and lies to the right of x toggles
                // the result.
                for (int i = 0, j = X.Length - 1; i < X.Length; j = i++)
                    if ((Y[i] > y) != (Y[j] > y) && x < (X[j] - X[i]) * (y - Y[i]) / (Y[j] - Y[i]) + X[i]) icinde = !icinde;
                return icinde;
            }
        }

        /// <summary>Bir noktanın üçgenlerden birinin içinde olup olmadığını hızlıca bulmak için ızgara.</summary>
        private sealed class UcgenIzgarasi
        {
            private readonly List<double> _x, _y;
            private readonly List<int> _u;
            private readonly double _x0, _y0, _boy; private readonly int _nx, _ny;
            private readonly List<int>[] _hucreler;

            /// <summary>
            /// Cell size is the larger extent divided by sqrt(triangles/2), with a minimum of 1e-6.
            /// Each triangle is listed in every cell its bounding box overlaps.
            /// </summary>
            public UcgenIzgarasi(List<double> x, List<double> y, List<int> ucgenler)
            {
                _x = x; _y = y; _u = ucgenler;
                double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
                foreach (int v in ucgenler) { minX = Math.Min(minX, x[v]); minY = Math.Min(minY, y[v]); maxX = Math.Max(maxX, x[v]); maxY = Math.Max(maxY, y[v]); }
                int adet = ucgenler.Count / 3;
                int adayNx = Math.Max(1, (int)Math.Sqrt(adet / 2.0));
                _x0 = minX; _y0 = minY;
                _boy = Math.Max(Math.Max(maxX - minX, maxY - minY) / adayNx, 1e-6);
                _nx = (int)((maxX - minX) / _boy) + 1;
                _ny = (int)((maxY - minY) / _boy) + 1;
                _hucreler = new List<int>[_nx * _ny];
                for (int u = 0; u < adet; u++)
                {
                    double ux1 = double.MaxValue, uy1 = double.MaxValue, ux2 = double.MinValue, uy2 = double.MinValue;
                    for (int k = 0; k < 3; k++) { int v = ucgenler[3 * u + k]; ux1 = Math.Min(ux1, x[v]); uy1 = Math.Min(uy1, y[v]); ux2 = Math.Max(ux2, x[v]); uy2 = Math.Max(uy2, y[v]); }
                    for (int i = Hucre(uy1, _y0, _ny); i <= Hucre(uy2, _y0, _ny); i++)
                        for (int j = Hucre(ux1, _x0, _nx); j <= Hucre(ux2, _x0, _nx); j++)
                            (_hucreler[i * _nx + j] ?? (_hucreler[i * _nx + j] = new List<int>())).Add(u);
                }
            }
            /// <summary>
            /// Clamps the cell index into 0..n-1, so values on the far edge land in the last cell.
            /// </summary>
            private int Hucre(double d, double d0, int n) => Math.Max(0, Math.Min(n - 1, (int)((d - d0) / _boy)));
            public bool Icinde(double x, double y)
            {
                // Points outside the grid extent are rejected before any cell lookup.
                if (x < _x0 || y < _y0 || x > _x0 + _nx * _boy || y > _y0 + _ny * _boy) return false;
                var hucre = _hucreler[Hucre(y, _y0, _ny) * _nx + Hucre(x, _x0, _nx)];
                if (hucre == null) return false;
                foreach (int u in hucre)
                {
                    int a = _u[3 * u], b = _u[3 * u + 1], c = _u[3 * u + 2];
                    double t1 = (_x[b] - _x[a]) * (y - _y[a]) - (_y[b] - _y[a]) * (x - _x[a]);
                    double t2 = (_x[c] - _x[b]) * (y - _y[b]) - (_y[c] - _y[b]) * (x - _x[b]);
                    double t3 = (_x[a] - _x[c]) * (y - _y[c]) - (_y[a] - _y[c]) * (x - _x[c]);
                    // The three edge cross products must all share a sign, which accepts triangles
                    // of either winding. Points on an edge count as inside.
                    if ((t1 >= 0 && t2 >= 0 && t3 >= 0) || (t1 <= 0 && t2 <= 0 && t3 <= 0)) return true;
                }
                return false;
            }
        }
    }
}
