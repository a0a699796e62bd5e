/*
 * Turns a view definition and a template into a flat list of drawing objects for a longitudinal
 * profile. Uret is the single entry point: it fixes the km and elevation window and the offset and
 * scale fields, then draws in this order: grid, cut/fill hatches, surface profiles, project line
 * and its labels, legend, title and bands. Every other method reads those fields, so none of them
 * is meaningful before Uret has set them. Chainage maps one-to-one to drawing X, elevation is
 * stretched by the vertical exaggeration, and every size given in paper millimetres goes through
 * the template's Mm. All output passes through Cizgi, Hat or Yazi into Stille, which resolves a
 * layer and appends the object to _sonuc.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Boyuna profil görünümünü çizer: ızgara, yüzey boykesitleri, proje hattı,
    /// kazı/dolgu taramaları, ordinat çizgileri, profil etiketleri ve bantlar.
    ///
    /// KM aralığı güzergahtan, kot aralığı boykesit ve proje kotlarından otomatik alınabilir.
    /// </summary>
    internal class ProfilCizici
    {
        /// <summary>
        /// The view being drawn: its route, window settings, label definitions, hatch definitions,
        /// band set and base layer.
        /// </summary>
        private readonly BoykesitGorunumNesnesi _g;
        /// <summary>
        /// Template that supplies the scales, grid intervals, text sizes and component styles.
        /// </summary>
        private readonly ProfilSablonu _s;
        /// <summary>
        /// Invariant culture keeps a dot as the decimal separator in every number written to the
        /// drawing, whatever the machine's culture.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Collects every object Stille creates, in creation order; Uret returns this list.
        /// </summary>
        private readonly List<CizimNesnesi> _sonuc = new List<CizimNesnesi>();
        /// <summary>
        /// Resolved layers keyed by style layer name, ignoring case, so each name is looked up or
        /// created only once per instance.
        /// </summary>
        private readonly Dictionary<string, Tabaka> _tabakalar = new Dictionary<string, Tabaka>(StringComparer.OrdinalIgnoreCase);

        // Uret'te belirlenen ızgara penceresi ve dönüşüm değerleri
        private double _bas, _bit, _alt, _ust, _abartma, _x0, _y0;

        /// <summary>
        /// Only stores its inputs; all computation happens in Uret.
        /// </summary>
        public ProfilCizici(BoykesitGorunumNesnesi gorunum, ProfilSablonu sablon)
        {
            _g = gorunum;
            _s = sablon;
        }

        // ==================== Dönüşüm + yardımcılar ====================
        private double X(double km) { return _x0 + (km - _bas); }
        /// <summary>
        /// One drawing unit per metre along X, while elevation above the window bottom is
        /// multiplied by the exaggeration. Example: _y0 = 0, _alt = 100, exaggeration 10, elevation
        /// 102.5 gives Y = 25.
        /// </summary>
        private double Y(double kot) { return _y0 + (kot - _alt) * _abartma; }
        /// <summary>
        /// Paper millimetres to drawing units through the template scale; at 1/1000, 2 mm becomes 2
        /// units.
        /// </summary>
        private double Mm(double mm) { return _s.Mm(mm); }
        /// <summary>
        /// Fixed number of decimals, clamped to 0–6; S(3.14159, 2) gives "3.14".
        /// </summary>
        private static string S(double d, int basamak)
        { return d.ToString("0." + new string('0', Math.Max(0, Math.Min(6, basamak))), Inv); }

        // --------- Etiket şablonu ---------
        //   {Km} {Kot} {L} {R} {K} {A} {GirisEgim} {CikisEgim}
        //   {PviKm} {PviKot} {GirisKm} {CikisKm} {GirisKot} {CikisKot} {T}
        private static string Doldur(string sablon, Dictionary<string, string> degerler)
        {
            // A null template behaves as empty text.
            string m = sablon ?? "";
            foreach (KeyValuePair<string, string> kv in degerler)
            {
                // Plain text replacement, so a placeholder with no entry in the dictionary stays
                // in the output as written.
                m = m.Replace("{" + kv.Key + "}", kv.Value);
            }
            return m;
        }

        /// <summary>
        /// Null means the label is hidden and the caller skips it. A visible style with neither a
        /// layer nor a colour borrows a copy of the template's PVI label style, made visible, and
        /// keeps only its own thickness when that is positive; copying leaves the template style
        /// unchanged.
        /// </summary>
        private BilesenStili EtiketStili(ProfilEtiketStili s)
        {
            BilesenStili g = s.Gorunum ?? new BilesenStili();
            if (!g.Gorunur) { return null; }
            if (string.IsNullOrEmpty(g.Tabaka) && g.Renk.IsEmpty)
            {
                BilesenStili sablon = _s.SomeEtiketi ?? new BilesenStili();
                BilesenStili r = sablon.Kopyala();
                r.Gorunur = true;
                if (g.Kalinlik > 0) { r.Kalinlik = g.Kalinlik; }
                return r;
            }
            return g;
        }

        /// <summary>
        /// Dispatches every label definition to its drawing routine after clipping its km range to
        /// the grid window. Uret calls this only when the project line has at least two points, so
        /// the first and last elements used for automatic start and end exist.
        /// </summary>
        private void ProfilEtiketleriniCiz(IList<DuseyNokta> dusey, double gy0, double gy1)
        {
            foreach (ProfilEtiketi e in _g.ProfilEtiketleri)
            {
                // Definitions without a style are skipped along with null entries.
                if (e?.Stil == null) { continue; }
                BilesenStili stil = EtiketStili(e.Stil);
                if (stil == null) { continue; }
                // Automatic start and end take the first and last PVI chainage; either way the
                // range never goes beyond the grid window.
                double bas = Math.Max(_bas, e.BaslangicOtomatik ? dusey[0].Km : e.BaslangicKm);
                double bit = Math.Min(_bit, e.BitisOtomatik ? dusey[dusey.Count - 1].Km : e.BitisKm);
                // An empty intersection with the window, allowing a tiny tolerance, draws nothing
                // for this definition.
                if (bit < bas - 1e-9) { continue; }
                switch (e.Tur)
                {
                    case ProfilEtiketTuru.AnaKm:
                    case ProfilEtiketTuru.AraKm:
                        KmEtiketleri(e, stil, dusey, bas, bit, gy0, gy1);
                        break;
                    case ProfilEtiketTuru.KirilmaNoktalari:
                        PviEtiketleri(e, stil, dusey, bas, bit, gy0, gy1);
                        break;
                    case ProfilEtiketTuru.Dogrultular:
                        DogrultuEtiketleri(e, stil, dusey, bas, bit, gy0, gy1);
                        break;
                    case ProfilEtiketTuru.TepeKurplari:
                    case ProfilEtiketTuru.CukurKurplari:
                        KurpEtiketleri(e, stil, dusey, bas, bit, gy0, gy1);
                        break;
                    case ProfilEtiketTuru.YatayGeometriNoktalari:
                        YatayGeometriEtiketleri(e, stil, dusey, bas, bit, gy0, gy1);
                        break;
                }
            }
        }

        /// <summary>
        /// True when text should hang below its anchor: measured down from the grid top, or placed
        /// on the profile with a negative offset.
        /// </summary>
        private static bool AsagiDogru(ProfilEtiketi e)
        {
            return e.Konum == EtiketKonumTuru.IzgaraUstunden ||
                   (e.Konum == EtiketKonumTuru.ProfilUzerinden && e.KonumMm < 0);
        }

        /// <summary>Etiket metninin taban çizgisinin dünya Y'si. Goreli konumda
        /// mm değeri artı yönde yukarıdır.</summary>
        private double EtiketY(ProfilEtiketi e, double py, double gy0, double gy1, int sira)
        {
            // Offsets measured from the grid top go downward, from the grid bottom go upward, and
            // any other placement is measured from the profile point.
            double y;
            switch (e.Konum)
            {
                case EtiketKonumTuru.IzgaraUstunden: y = gy1 - Mm(e.KonumMm); break;
                case EtiketKonumTuru.IzgaraAltindan: y = gy0 + Mm(e.KonumMm); break;
                default: y = py + Mm(e.KonumMm); break;
            }
            // With staggering on, every odd-numbered label moves a further 1.8 text heights in the
            // direction its text grows; at 1/1000 with 2 mm text that is 3.6 units.
            if (e.Kademeli && sira % 2 == 1)
            {
                y += (AsagiDogru(e) ? -1 : 1) * Mm(e.Stil.YaziMm * 1.8);
            }
            return y;
        }

        /// <summary>
        /// Base values shared by every label type; callers add their own keys afterwards.
        /// </summary>
        private Dictionary<string, string> Degerler(ProfilEtiketStili s, double km, double kot)
        {
            return new Dictionary<string, string>
            {
                {"Km", GuzergahNesnesi.KmMetni(km, s.KmOndalik)}, {"Kot", S(kot, s.KotOndalik)}
            };
        }

        /// <summary>Kaçışlı yazılmış satır sonunu gerçek satır sonuna çevirip
        /// metni satırlara böler.</summary>
        private static string[] Satirlar(string metin)
        {
            // Turns a literal backslash-n into a real line break and drops carriage returns, so
            // "A\nB" typed with a backslash splits into "A" and "B".
            return (metin ?? "").Replace("\\n", "\n").Replace("\r", "").Split('\n');
        }

        /// <summary>Çok satırlı metni satır satır yazar; dikeyse 90° döndürülmüş
        /// satırlar yan yana dizilir.</summary>
        private void CokSatirliYazi(string metin, double x, double y, double yaziMm,
            BilesenStili stil, bool dikey, bool asagi)
        {
            // Empty lines are not drawn but still hold their slot, so the spacing of the remaining
            // lines does not change.
            string[] satirlar = Satirlar(metin);
            int adet = satirlar.Length;
            // Line pitch is 1.45 text heights.
            double aralik = Mm(yaziMm * 1.45);
            for (int i = 0; i < adet; i++)
            {
                if (string.IsNullOrEmpty(satirlar[i])) { continue; }
                // Rotated lines sit side by side to the left of the anchor, the last line nearest
                // to it, each nudged half a millimetre along the leader.
                if (dikey)
                {
                    Yazi(satirlar[i], x - Mm(yaziMm * 0.3) - (adet - 1 - i) * aralik,
                         y + (asagi ? -Mm(0.5) : Mm(0.5)), yaziMm, stil,
                         asagi ? YatayHizalama.Sag : YatayHizalama.Sol, DikeyHizalama.Alt, 90);
                }
                else
                {
                    // Upward text stacks so the last line is just above the anchor and the first
                    // line on top; downward text starts just below the anchor and continues down.
                    Yazi(satirlar[i], x, asagi ? y - Mm(0.5) - i * aralik
                                               : y + Mm(0.5) + (adet - 1 - i) * aralik,
                         yaziMm, stil, YatayHizalama.Orta,
                         asagi ? DikeyHizalama.Ust : DikeyHizalama.Alt, 0);
                }
            }
        }

        /// <summary>
        /// Draws a dashed segment as separate short lines: 1.5 mm dash, 1 mm gap, the last dash cut
        /// at the end point.
        /// </summary>
        private void KesikCizgi(double x1, double y1, double x2, double y2, BilesenStili stil, Color? renk)
        {
            double dx = x2 - x1, dy = y2 - y1;
            double boy = Math.Sqrt(dx * dx + dy * dy);
            double boya = Mm(1.5), bosluk = Mm(1.0);
            // Zero length, a non-positive dash or more than 2000 dash cycles draws nothing.
            if (boy < 1e-9 || boya <= 0 || boy / (boya + bosluk) > 2000) { return; }
            double d = 0;
            // Example at 1/1000 with length 10: dashes 0–1.5, 2.5–4, 5–6.5 and 7.5–9; the loop
            // stops at d = 10.
            while (d < boy)
            {
                double e = Math.Min(boy, d + boya);
                Cizgi(x1 + dx * d / boy, y1 + dy * d / boy,
                      x1 + dx * e / boy, y1 + dy * e / boy, stil, renk);
                d += boya + bosluk;
            }
        }

        /// <summary>Bir nokta etiketi: isteğe bağlı kılavuz çizgisi
        /// ve tek bir çok satırlı metin.</summary>
        private void NoktaEtiketi(ProfilEtiketi e, BilesenStili stil, double km, double kot,
            string metin, double gy0, double gy1, int sira)
        {
            ProfilEtiketStili s = e.Stil;
            // The anchor elevation is clamped into the window so the leader always starts on the
            // grid.
            double x = X(km), py = Y(Math.Max(_alt, Math.Min(_ust, kot)));
            double ty = EtiketY(e, py, gy0, gy1, sira);
            // The leader is drawn only when the text baseline differs from the anchor.
            if (s.Kilavuz && Math.Abs(ty - py) > 1e-9)
            {
                Cizgi(x, py, x, ty, stil, null);
            }
            if (!string.IsNullOrEmpty(metin))
            {
                CokSatirliYazi(metin, x, ty, s.YaziMm, stil, s.Dikey, AsagiDogru(e));
            }
        }

        // --------- KM etiketi (Km + proje kotu) ---------
        private void KmEtiketleri(ProfilEtiketi e, BilesenStili stil, IList<DuseyNokta> dusey,
            double bas, double bit, double gy0, double gy1)
        {
            // A non-positive step or more than 20000 labels in the range draws nothing.
            if (e.Aralik <= 0 || (bit - bas) / e.Aralik > 20000) { return; }
            double? son = null;
            int sira = 0;
            // Starts at the first multiple of the step at or after the range start; with start 13
            // and step 20 the first label is at 20.
            for (double km = Tavan(bas, e.Aralik); km <= bit + 1e-9; km += e.Aralik)
            {
                // Rounding removes drift from repeated addition, so values like 40.000000000001
                // are looked up and printed as 40.
                double k = Math.Round(km, 6);
                double? kot = DuseyGeometri.KotAl(dusey, k);
                // Stations with no project elevation are skipped and do not count for thinning.
                if (kot == null) { continue; }
                // Thinning drops any label closer than Seyreltme to the last label actually
                // placed.
                if (e.Seyreltme > 0 && son != null && k - son.Value < e.Seyreltme - 1e-9) { continue; }
                son = k;
                NoktaEtiketi(e, stil, k, kot.Value,
                    Doldur(e.Stil.Metin, Degerler(e.Stil, k, kot.Value)), gy0, gy1, sira++);
            }
        }

        // --------- PVI / kırılma noktası etiketi ---------
        private void PviEtiketleri(ProfilEtiketi e, BilesenStili stil, IList<DuseyNokta> dusey,
            double bas, double bit, double gy0, double gy1)
        {
            // One label per PVI inside the clipped range, with incoming and outgoing grades and
            // the curve values.
            double? son = null;
            int sira = 0;
            for (int i = 0; i < dusey.Count; i++)
            {
                DuseyNokta n = dusey[i];
                if (n.Km < bas - 1e-6 || n.Km > bit + 1e-6) { continue; }
                if (e.Seyreltme > 0 && son != null && n.Km - son.Value < e.Seyreltme - 1e-9) { continue; }
                son = n.Km;
                Dictionary<string, string> d = Degerler(e.Stil, n.Km, n.Kot);
                // Grades are written in percent; the first PVI has no incoming grade and the last
                // none outgoing, so those placeholders become empty.
                d["GirisEgim"] = i > 0 ? S(DuseyGeometri.Egim(dusey, i - 1) * 100, e.Stil.EgimOndalik) : "";
                d["CikisEgim"] = i < dusey.Count - 1 ? S(DuseyGeometri.Egim(dusey, i) * 100, e.Stil.EgimOndalik) : "";
                KurpDegerleri(d, e.Stil, dusey, i);
                NoktaEtiketi(e, stil, n.Km, n.Kot, Doldur(e.Stil.Metin, d), gy0, gy1, sira++);
            }
        }

        // --------- PVI / giriş ve çıkış değerleri ---------
        private void KurpDegerleri(Dictionary<string, string> degerler, ProfilEtiketStili s,
            IList<DuseyNokta> dusey, int i)
        {
            // Fills the curve placeholders for PVI i. Only an interior PVI with a curve type and a
            // positive length counts as a curve; otherwise L, R, K and T are empty and start and
            // end collapse to the PVI itself.
            DuseyNokta n = dusey[i];
            // Absolute grade change as a fraction; A is this value in percent.
            double g2 = Math.Abs(DuseyGeometri.EgimFarki(dusey, i));
            bool kurp = i > 0 && i < dusey.Count - 1 && n.Tip != DuseyKurpTipi.Yok && n.Uzunluk > 0;
            double uzunluk = kurp ? n.Uzunluk : 0;
            // A circular curve with a given radius keeps it, otherwise R = L / A. If the grade
            // change is 0.03 and L = 200, R = 6666.67, K = 200 / 3 = 66.67 and T = 100.
            double yaricap = !kurp ? 0
                : n.Tip == DuseyKurpTipi.Daire && n.Yaricap > 0 ? n.Yaricap
                : (g2 > 1e-12 ? uzunluk / g2 : 0);
            degerler["L"] = kurp ? S(uzunluk, s.BoyOndalik) : "";
            degerler["R"] = kurp ? S(yaricap, s.YaricapOndalik) : "";
            degerler["K"] = kurp && g2 > 1e-12 ? S(uzunluk / (g2 * 100), s.BoyOndalik) : "";
            degerler["A"] = S(g2 * 100, s.EgimOndalik);
            degerler["T"] = kurp ? S(uzunluk / 2, s.BoyOndalik) : "";
            degerler["PviKm"] = GuzergahNesnesi.KmMetni(n.Km, s.KmOndalik);
            degerler["PviKot"] = S(n.Kot, s.KotOndalik);
            // Kurp başı / sonu ve bu noktalardaki proje kotu
            double giris = n.Km - uzunluk / 2;
            // Curve start and end lie half the curve length before and after the PVI.
            double cikis = n.Km + uzunluk / 2;
            degerler["GirisKm"] = GuzergahNesnesi.KmMetni(giris, s.KmOndalik);
            degerler["CikisKm"] = GuzergahNesnesi.KmMetni(cikis, s.KmOndalik);
            // If KotAl gives no elevation at a curve end, the PVI elevation is written instead.
            degerler["GirisKot"] = S(DuseyGeometri.KotAl(dusey, giris) ?? n.Kot, s.KotOndalik);
            degerler["CikisKot"] = S(DuseyGeometri.KotAl(dusey, cikis) ?? n.Kot, s.KotOndalik);
        }

        /// <summary>
        /// Half curve length for interior PVIs with a curve type, with negative lengths treated as
        /// zero; end points always give zero.
        /// </summary>
        private static double KurpYariBoyu(IList<DuseyNokta> dusey, int i)
        {
            return i > 0 && i < dusey.Count - 1 && dusey[i].Tip != DuseyKurpTipi.Yok
                ? Math.Max(0, dusey[i].Uzunluk) / 2 : 0;
        }

        // --------- Doğrultu (düşey düz bölüm) etiketi ---------
        private void DogrultuEtiketleri(ProfilEtiketi e, BilesenStili stil, IList<DuseyNokta> dusey,
            double bas, double bit, double gy0, double gy1)
        {
            // Labels each straight grade between consecutive PVIs at the midpoint of the part left
            // after removing half of each neighbouring curve.
            ProfilEtiketStili s = e.Stil;
            int sira = 0;
            for (int i = 0; i + 1 < dusey.Count; i++)
            {
                // Example: PVIs at 100 and 300 with curve lengths 40 and 60 give a = 120 and f =
                // 270, so the label sits at 195.
                double a = dusey[i].Km + KurpYariBoyu(dusey, i);
                double f = dusey[i + 1].Km - KurpYariBoyu(dusey, i + 1);
                // Straight parts shorter than Seyreltme, or practically zero, get no label.
                if (f - a < Math.Max(e.Seyreltme, 1e-6)) { continue; }
                double km = (a + f) / 2;
                if (km < bas - 1e-6 || km > bit + 1e-6) { continue; }
                double egim = DuseyGeometri.Egim(dusey, i);
                // Elevation on the straight grade line through PVI i, not through the curve.
                double kot = dusey[i].Kot + egim * (km - dusey[i].Km);
                Dictionary<string, string> d = Degerler(s, km, kot);
                d["Egim"] = S(egim * 100, s.EgimOndalik);
                // Grade per mille, written with one decimal fewer than the percent value.
                d["EgimBinde"] = S(egim * 1000, Math.Max(0, s.EgimOndalik - 1));
                // Length is the full PVI-to-PVI distance, not the trimmed straight part.
                d["Boy"] = S(dusey[i + 1].Km - dusey[i].Km, s.BoyOndalik);
                string metin = Doldur(s.Metin, d);
                // An empty result skips the label without advancing the stagger counter.
                if (string.IsNullOrEmpty(metin)) { continue; }
                double x = X(km), py = Y(Math.Max(_alt, Math.Min(_ust, kot)));
                if (e.Konum == EtiketKonumTuru.ProfilUzerinden)
                {
                    // Along the profile the text is rotated to the drawn slope, which is the grade
                    // times the exaggeration; a 2% grade at exaggeration 10 gives a slope of 0.2,
                    // about 11.31°.
                    double aci = Math.Atan2(egim * _abartma, 1);
                    // The offset, plus the stagger step on odd labels, is applied perpendicular to
                    // the line; a zero offset staggers upward.
                    double uzak = Mm(e.KonumMm) + (e.Kademeli && sira % 2 == 1
                        ? Mm(s.YaziMm * 1.8) * Math.Sign(e.KonumMm == 0 ? 1 : e.KonumMm) : 0);
                    Yazi(metin, x - Math.Sin(aci) * uzak, py + Math.Cos(aci) * uzak,
                        s.YaziMm, stil, YatayHizalama.Orta,
                        e.KonumMm >= 0 ? DikeyHizalama.Alt : DikeyHizalama.Ust, aci * 180 / Math.PI);
                }
                else
                {
                    // Other placements use the common baseline rule with horizontal text.
                    double ty = EtiketY(e, py, gy0, gy1, sira);
                    Yazi(metin, x, ty, s.YaziMm, stil, YatayHizalama.Orta,
                        AsagiDogru(e) ? DikeyHizalama.Ust : DikeyHizalama.Alt, 0);
                }
                sira++;
            }
        }

        // --------- Tepe / çukur kurp etiketi ---------
        private void KurpEtiketleri(ProfilEtiketi e, BilesenStili stil, IList<DuseyNokta> dusey,
            double bas, double bit, double gy0, double gy1)
        {
            // Elevation to Y with clamping into the window.
            double YKot(double bk) { return Y(Math.Max(_alt, Math.Min(_ust, bk))); }
            ProfilEtiketStili s = e.Stil;
            // One routine serves both crests and sags; the definition type selects which.
            bool tepe = e.Tur == ProfilEtiketTuru.TepeKurplari;
            int sira = 0;
            for (int i = 1; i + 1 < dusey.Count; i++)
            {
                DuseyNokta n = dusey[i];
                // Only PVIs with a curve type and a positive length are labelled.
                if (n.Tip == DuseyKurpTipi.Yok || n.Uzunluk <= 0) { continue; }
                if (n.Km < bas - 1e-6 || n.Km > bit + 1e-6) { continue; }
                double fark = DuseyGeometri.EgimFarki(dusey, i);
                // A negative grade change is taken as a crest and a positive one as a sag; a zero
                // change fits neither.
                if (Math.Abs(fark) < 1e-12 || (fark < 0) != tepe) { continue; }
                double kot = DuseyGeometri.KotAl(dusey, n.Km) ?? n.Kot;
                Dictionary<string, string> degerler = Degerler(s, n.Km, kot);
                KurpDegerleri(degerler, s, dusey, i);
                string metin = Doldur(s.Metin, degerler);

                // Curve start and end are clipped to the grid window before any drawing.
                double giris = Math.Max(_bas, n.Km - n.Uzunluk / 2);
                double cikis = Math.Min(_bit, n.Km + n.Uzunluk / 2);
                // An empty colour gives no override, so the style colour applies.
                Color? izRenk = s.IsaretRengi.IsEmpty ? (Color?)null : s.IsaretRengi;
                Color? temRenk = s.TegetRengi.IsEmpty ? (Color?)null : s.TegetRengi;
                double kx = X(n.Km), py = YKot(n.Kot);

                if (s.TegetUzantilari)
                {
                    // Tangent extensions: the incoming grade line from curve start to the PVI and
                    // the outgoing one on to the curve end, both dashed.
                    double gk = n.Kot - DuseyGeometri.Egim(dusey, i - 1) * (n.Km - giris);
                    double ck = n.Kot + DuseyGeometri.Egim(dusey, i) * (cikis - n.Km);
                    KesikCizgi(X(giris), YKot(gk), kx, py, stil, temRenk);
                    KesikCizgi(kx, py, X(cikis), YKot(ck), stil, temRenk);
                }

                // PVI işareti (üçgen)
                if (s.PviIsareti)
                {
                    // Triangle half-base is 0.6 text heights, at least 0.6 mm; its apex is 1.6
                    // half-bases above the PVI point.
                    double b = Mm(Math.Max(0.6, s.YaziMm * 0.6));
                    Hat(new List<double[]>
                    {
                        new double[]{kx - b, py}, new double[]{kx + b, py},
                        new double[]{kx, py + b * 1.6}, new double[]{kx - b, py}
                    }, stil, izRenk);
                }

                // Kurp başı / sonu etiketleri
                if (s.UcEtiketleri)
                {
                    // Start and end labels each get a vertical leader of UcKilavuzMm; a negative
                    // length points down and the text then hangs below.
                    foreach (bool basta in new bool[] { true, false })
                    {
                        double k = basta ? giris : cikis;
                        double? kotu = DuseyGeometri.KotAl(dusey, k);
                        // A curve end with no project elevation gets no end label.
                        if (kotu == null) { continue; }
                        double ex = X(k), ey = YKot(kotu.Value);
                        double tk = ey + Mm(s.UcKilavuzMm);
                        Cizgi(ex, ey, ex, tk, stil, null);
                        CokSatirliYazi(Doldur(basta ? s.BasMetni : s.SonMetni, degerler), ex, tk,
                            s.YaziMm, stil, s.UcYaziDikey, s.UcKilavuzMm < 0);
                    }
                }

                // Ana bilgi metni
                double py2 = s.PviIsareti ? py + Mm(Math.Max(0.6, s.YaziMm * 0.6)) * 1.6 : YKot(kot);
                double ty = EtiketY(e, py2, gy0, gy1, sira++);
                // Text hangs down when its baseline ends below the anchor as well as in downward
                // placements.
                bool asagi = ty < py2 || AsagiDogru(e);
                // The leader is a bracket: verticals at curve start and end up to the text level
                // and a horizontal bar between them.
                if (s.Kilavuz)
                {
                    foreach (double k in new[] { giris, cikis })
                    {
                        double? kotu = DuseyGeometri.KotAl(dusey, k);
                        if (kotu != null)
                        {
                            Cizgi(X(k), YKot(kotu.Value), X(k), ty, stil, null);
                        }
                    }
                    Cizgi(X(giris), ty, X(cikis), ty, stil, null);
                }
                if (!string.IsNullOrEmpty(metin))
                {
                    CokSatirliYazi(metin, kx, ty, s.YaziMm, stil, s.Dikey, asagi);
                }
            }
        }

        // --------- Yatay geometri noktaları ---------
        private static string ParcaKisaAdi(GuzergahParcaTipi tip)
        {
            // One-letter code for each route segment type; types other than curve and straight use
            // the third code.
            switch (tip)
            {
                case GuzergahParcaTipi.Kurp: return "K";
                case GuzergahParcaTipi.Dogru: return "D";
                default: return "S";
            }
        }

        /// <summary>
        /// Labels horizontal geometry points: the start of every route segment plus the end of the
        /// last one, so N segments give N + 1 points.
        /// </summary>
        private void YatayGeometriEtiketleri(ProfilEtiketi e, BilesenStili stil, IList<DuseyNokta> dusey,
            double bas, double bit, double gy0, double gy1)
        {
            List<GuzergahParcasi> parcalar = _g.Guzergah.Parcalar;
            // A route without segments gets no labels.
            if (parcalar == null || parcalar.Count == 0) { return; }
            double? son = null;
            int sira = 0;
            // Geometri noktaları: her parçanın başlangıcı ve son parçanın sonu
            for (int i = 0; i <= parcalar.Count; i++)
            {
                double km = i < parcalar.Count ? parcalar[i].BaslangicKm : parcalar[i - 1].BitisKm;
                // First point "BŞ", last "SN", and each joint is named by the types on either
                // side; a straight followed by a curve gives "D-K".
                string etiket = i == 0 ? "BŞ" : i == parcalar.Count ? "SN"
                    : ParcaKisaAdi(parcalar[i - 1].Tip) + "-" + ParcaKisaAdi(parcalar[i].Tip);
                if (km < bas - 1e-6 || km > bit + 1e-6) { continue; }
                // Thinning keeps only points at least Seyreltme past the last placed point.
                if (e.Seyreltme > 0 && son != null && km - son.Value < e.Seyreltme - 1e-9) { continue; }
                double? kot = DuseyGeometri.KotAl(dusey, km);
                if (kot == null) { continue; }
                son = km;
                Dictionary<string, string> degerler = Degerler(e.Stil, km, kot.Value);
                // Adds the point name, on top of km and elevation, for the template text.
                degerler["Nokta"] = etiket;
                NoktaEtiketi(e, stil, km, kot.Value, Doldur(e.Stil.Metin, degerler), gy0, gy1, sira++);
            }
        }

        /// <summary>Arazi ile proje hattı arasındaki kazı / dolgu alanlarını tarar.</summary>
        private void TaramalariCiz(List<YuzeyBoykesiti> boykesitler, IList<DuseyNokta> dusey)
        {
            // Nothing is hatched without a project line of two points or without a surface
            // profile.
            if (_g.Taramalar == null || dusey.Count < 2 || boykesitler.Count == 0) { return; }
            foreach (ProfilTaramasi t in _g.Taramalar)
            {
                // Transparency of 100 or more counts as fully transparent and is not drawn.
                if (t == null || t.Saydamlik >= 100) { continue; }   // tam saydam = yok
                // A blank profile name uses the first drawn profile; an unknown name skips this
                // hatch.
                YuzeyBoykesiti b = string.IsNullOrWhiteSpace(t.Boykesit)
                    ? boykesitler[0] : boykesitler.FirstOrDefault(x => x.Ad == t.Boykesit);
                if (b == null) { continue; }
                // Kesim noktaları: proje noktalarının ve boykesit noktalarının KM'leri
                SortedSet<double> kesim = new SortedSet<double>(
                    ProjeNoktalari(dusey).Select(p => p[0]));
                // Surface breakpoints inside the window join the project breakpoints, so both
                // boundaries keep their corners.
                foreach (double[] np in b.Noktalar)
                {
                    if (!double.IsNaN(np[1]) && np[0] >= _bas - 1e-6 && np[0] <= _bit + 1e-6)
                    {
                        kesim.Add(np[0]);
                    }
                }
                bool kazi = t.Tur == TaramaAlaniTuru.Kazi;
                List<double[]> ust = new List<double[]>(), alt = new List<double[]>();
                // Emits the collected polygon: the upper boundary left to right, then the lower
                // boundary right to left, giving a closed ring. Fewer than two upper points emits
                // nothing, and both buffers are always cleared.
                void Gonder()
                {
                    if (ust.Count >= 2)
                    {
                        TaramaParcasi par = new TaramaParcasi { Saydamlik = t.Saydamlik };
                        foreach (double[] p in ust)
                        {
                            par.Koseler.Add(new double[]
                            {
                                X(p[0]), Y(Math.Max(_alt, Math.Min(_ust, p[1])))
                            });
                        }
                        for (int k = alt.Count - 1; k >= 0; k--)
                        {
                            par.Koseler.Add(new double[]
                            {
                                X(alt[k][0]), Y(Math.Max(_alt, Math.Min(_ust, alt[k][1])))
                            });
                        }
                        // Layer name depends on cut or fill; thickness 0, visible.
                        Stille(par, new BilesenStili(
                            kazi ? "PROFIL-TARAMA-KAZI" : "PROFIL-TARAMA-DOLGU", t.GecerliRenk, 0, true));
                    }
                    ust.Clear();
                    alt.Clear();
                }
                double? onceki = null;
                double? farkOnceki = null;
                foreach (double km in kesim)
                {
                    double arazi = b.KotAl(km);
                    double? proje = DuseyGeometri.KotAl(dusey, km);
                    // A station with no surface or project elevation ends the current polygon and
                    // clears the crossing memory, so no interpolation reaches across the gap.
                    if (double.IsNaN(arazi) || proje == null)
                    {
                        Gonder();                       // sınır dışı veri: parça kırılır
                        onceki = farkOnceki = null;
                        continue;
                    }
                    double fark = arazi - proje.Value;  // kazıda >0, dolguda <0
                    // Cut is filled where ground is above the project line, fill where it is
                    // below; values within 1e-9 of zero count as neither.
                    bool dolu = kazi ? fark > 1e-9 : fark < -1e-9;
                    // Proje-arazi kesişmesi: farkın sıfır olduğu nokta doğrusal enterpolasyonla bulunur.
                    if (onceki != null && farkOnceki != null &&
                        Math.Sign(farkOnceki.Value) != Math.Sign(fark) &&
                        Math.Abs(fark - farkOnceki.Value) > 1e-12)
                    {
                        // Linear interpolation of the zero crossing: a previous difference of +0.4
                        // at 100 and −0.6 at 110 gives a = 0.4 and a crossing at 104.
                        double a = farkOnceki.Value / (farkOnceki.Value - fark);
                        double km0 = onceki.Value + (km - onceki.Value) * a;
                        double ok = DuseyGeometri.KotAl(dusey, km0) ?? proje.Value;
                        // The crossing point goes into both boundaries so the polygon narrows to a
                        // point there; if the new station is outside the fill, the polygon is
                        // closed at the crossing.
                        ust.Add(new double[] { km0, ok });
                        alt.Add(new double[] { km0, ok });
                        if (!dolu) { Gonder(); }
                    }
                    if (dolu)
                    {
                        // For cut the ground is the upper edge; for fill the project line is.
                        ust.Add(new double[] { km, kazi ? arazi : proje.Value });
                        alt.Add(new double[] { km, kazi ? proje.Value : arazi });
                    }
                    onceki = km;
                    farkOnceki = fark;
                }
                // Emits whatever remains open after the last station.
                Gonder();
            }
        }

        // ==================== Tabaka + çizim yardımcıları ====================

        private Tabaka TabakaAl(BilesenStili stil)
        {
            // A style with no layer name uses the view's own layer.
            if (stil == null || string.IsNullOrWhiteSpace(stil.Tabaka)) { return _g.Tabaka; }
            if (_tabakalar.TryGetValue(stil.Tabaka, out Tabaka t)) { return t; }
            List<Tabaka> liste = _g.Tabaka?.Liste;
            Tabaka yeniTabaka = null;
            if (liste != null)
            {
                // An existing layer with the same name, ignoring case, is reused.
                yeniTabaka = liste.Find(x => string.Equals(x.Ad, stil.Tabaka, StringComparison.OrdinalIgnoreCase));
                if (yeniTabaka == null)
                {
                    // A missing layer is created with the style's layer colour, else its own
                    // colour, else white, and added to the view's shared list.
                    Color renk = !stil.TabakaRengi.IsEmpty ? stil.TabakaRengi
                        : !stil.Renk.IsEmpty ? stil.Renk : Color.White;
                    yeniTabaka = new Tabaka { Ad = stil.Tabaka, Renk = renk, Liste = liste };
                    liste.Add(yeniTabaka);
                }
            }
            // Without a layer list the view layer is used; either result is cached for later
            // calls.
            _tabakalar[stil.Tabaka] = yeniTabaka ?? _g.Tabaka;
            return _tabakalar[stil.Tabaka];
        }

        /// <summary>
        /// Applies layer, colour, thickness and line type from the style and records the object. An
        /// explicit colour wins over the style colour; an empty result leaves no colour override.
        /// </summary>
        private T Stille<T>(T nesne, BilesenStili stil, Color? renk = null) where T : CizimNesnesi
        {
            nesne.Tabaka = TabakaAl(stil);
            Color r = renk ?? stil?.Renk ?? Color.Empty;
            nesne.OzelRenk = r.IsEmpty ? (Color?)null : (Color?)r;
            nesne.CizgiKalinligi = stil?.Kalinlik ?? 0;
            nesne.CizgiTipi = stil?.CizgiTipi ?? CizgiTipi.Surekli;
            nesne.CizgiTipiOlcegi = stil?.CizgiTipiOlcegi ?? 1;
            _sonuc.Add(nesne);
            return nesne;
        }

        private void Cizgi(double x1, double y1, double x2, double y2, BilesenStili stil, Color? renk = null)
        {
            // A null or hidden style draws nothing; every drawing helper relies on this check.
            if (stil == null || !stil.Gorunur) { return; }
            Stille(new CizgiNesnesi { BaslangicX = x1, BaslangicY = y1, BitisX = x2, BitisY = y2 }, stil, renk);
        }

        private void Hat(List<double[]> noktalar, BilesenStili stil, Color? renk = null)
        {
            // Fewer than two points draws nothing, which lets callers flush empty pieces without
            // checking.
            if (stil == null || !stil.Gorunur || noktalar.Count < 2) { return; }
            CokluDogruNesnesi nesne = new CokluDogruNesnesi();
            foreach (double[] p in noktalar)
            {
                nesne.Koseler.Add(new CokluDogruKosesi { X = p[0], Y = p[1] });
            }
            Stille(nesne, stil, renk);
        }

        private void Yazi(string metin, double x, double y, double mm, BilesenStili stil,
            YatayHizalama yatay, DikeyHizalama dikey, double donus = 0, Color? renk = null)
        {
            // Empty text or a non-positive height draws nothing; the height is given in paper
            // millimetres.
            if (stil == null || !stil.Gorunur || string.IsNullOrEmpty(metin) || mm <= 0) { return; }
            Stille(new YaziNesnesi
            {
                Metin = metin, KonumX = x, KonumY = y, Yukseklik = Mm(mm),
                Donus = donus, HizaYatay = yatay, HizaDikey = dikey
            }, stil, renk);
        }

        private void Dikdortgen(double x0, double y0, double x1, double y1, BilesenStili stil)
        {
            // Closed outline as a five-point polyline returning to its start.
            Hat(new List<double[]>
            {
                new[] { x0, y0 }, new[] { x1, y0 }, new[] { x1, y1 }, new[] { x0, y1 }, new[] { x0, y0 }
            }, stil);
        }

        /// <summary>
        /// Floors to a multiple of the step with a small tolerance, so a value that is a multiple
        /// up to rounding stays where it is; a non-positive step returns the value unchanged.
        /// </summary>
        private static double Taban(double d, double adim)
        { return adim > 0 ? Math.Floor(d / adim + 1e-9) * adim : d; }
        /// <summary>
        /// Ceiling counterpart: Tavan(100, 20) stays at 100 even if 100 / 20 comes out slightly
        /// above 5.
        /// </summary>
        private static double Tavan(double d, double adim)
        { return adim > 0 ? Math.Ceiling(d / adim - 1e-9) * adim : d; }

        /// <summary>Görünümü çizer. gx0/gy0–gx1/gy1 ızgara, tx0/ty0–tx1/ty1 tablo kutusu.</summary>
        public List<CizimNesnesi> Uret(out double gx0, out double gy0, out double gx1, out double gy1,
            out double tx0, out double ty0, out double tx1, out double ty1,
            out double altKot, out double ustKot, out double bas, out double bit)
        {
            GuzergahNesnesi guz = _g.Guzergah;
            // Exaggeration from the template, for example 1000 / 100 = 10.
            _abartma = _s.DuseyAbartma;
            _x0 = _g.KonumX;
            _y0 = _g.KonumY;

            // ===== Izgara KM penceresi =====
            if (_g.KmOtomatik && guz.Parcalar.Count > 0)
            {
                // The automatic km window is taken from the route only when it has segments;
                // otherwise the view's own values apply.
                _bas = guz.BaslangicKm;
                _bit = guz.BitisKm;
            }
            else
            {
                _bas = _g.BaslangicKm;
                _bit = _g.BitisKm;
            }
            // The window is at least one metre wide.
            if (_bit - _bas < 1) { _bit = _bas + 1; }

            List<YuzeyBoykesiti> boykesitler = _g.CizilenBoykesitler();
            // With the project line turned off an empty list is used, which also turns off
            // hatches, labels and the project bands' values.
            List<DuseyNokta> dusey = _g.ProjeHatti ? guz.Dusey : new List<DuseyNokta>();

            // ===== Izgara kot penceresi =====
            if (_g.KotOtomatik)
            {
                // Automatic elevation window: minimum and maximum over surface points inside the
                // km window and over the project polyline.
                double kucuk = double.MaxValue, buyuk = double.MinValue;
                foreach (YuzeyBoykesiti b in boykesitler)
                {
                    foreach (double[] p in b.Noktalar)
                    {
                        if (double.IsNaN(p[1]) || p[0] < _bas - 1e-6 || p[0] > _bit + 1e-6) { continue; }
                        kucuk = Math.Min(kucuk, p[1]);
                        buyuk = Math.Max(buyuk, p[1]);
                    }
                }
                foreach (double[] p in ProjeNoktalari(dusey))
                {
                    kucuk = Math.Min(kucuk, p[1]);
                    buyuk = Math.Max(buyuk, p[1]);
                }
                // No usable points gives a default window of 0 to 10.
                if (kucuk > buyuk) { kucuk = 0; buyuk = 10; }
                // Padding is added, then the range is rounded outward to the major step, or the
                // minor step when no major step is set. Example: 103.4 to 118.2, padding 2, step 5
                // gives 100 to 125.
                double adim = _s.KotAnaAralik > 0 ? _s.KotAnaAralik : _s.KotAraAralik;
                _alt = Taban(kucuk - _s.KotPayi, adim);
                _ust = Tavan(buyuk + _s.KotPayi, adim);
            }
            else
            {
                _alt = _g.AltKot;
                _ust = _g.UstKot;
            }
            // The elevation window is at least 0.1 m high; otherwise it becomes one metre.
            if (_ust - _alt < 0.1) { _ust = _alt + 1; }

            // The out values return the grid rectangle and the chosen windows so the caller can
            // place further items.
            gx0 = _x0;
            gy0 = _y0;
            gx1 = X(_bit);
            gy1 = Y(_ust);
            altKot = _alt;
            ustKot = _ust;
            bas = _bas;
            bit = _bit;

            // Objects are appended in this order, so grid and hatches come before the profile
            // lines in the returned list.
            IzgaraCiz(gx0, gy0, gx1, gy1);
            TaramalariCiz(boykesitler, dusey);

            // ===== Arazi boykesitleri =====
            List<Color> araziRenkleri = _s.AraziRenkListesi();
            List<KeyValuePair<string, KeyValuePair<BilesenStili, Color?>>> lejant =
                new List<KeyValuePair<string, KeyValuePair<BilesenStili, Color?>>>();
            for (int idx = 0; idx < boykesitler.Count; idx++)
            {
                YuzeyBoykesiti b = boykesitler[idx];
                // A profile's own line style is applied over the template's surface style.
                BilesenStili stil = b.CizgiStili != null ? b.CizgiStili.Uygula(_s.AraziCizgisi) : _s.AraziCizgisi;
                // Without a style colour the colours cycle through the template list; with five
                // colours the sixth profile takes the first one again.
                Color? renk = stil.Renk.IsEmpty ? (Color?)araziRenkleri[idx % araziRenkleri.Count] : null;
                // A single profile whose style names a layer with a layer colour takes that layer
                // colour instead of the list colour.
                if (stil.Renk.IsEmpty && !string.IsNullOrEmpty(stil.Tabaka) && !stil.TabakaRengi.IsEmpty && boykesitler.Count == 1)
                {
                    renk = null;   // tabaka rengi verilmişse tek arazi çizgisi onu kullanır
                }
                List<double[]> parca = new List<double[]>();
                foreach (double[] p in b.Noktalar)
                {
                    // Points outside the km window are dropped without splitting the line.
                    if (p[0] < _bas - 1e-6 || p[0] > _bit + 1e-6) { continue; }
                    // A point without elevation ends the current piece, so gaps in the surface
                    // stay open.
                    if (double.IsNaN(p[1])) { Hat(parca, stil, renk); parca = new List<double[]>(); continue; }
                    parca.Add(new[] { X(p[0]), Y(Math.Max(_alt, Math.Min(_ust, p[1]))) });
                }
                Hat(parca, stil, renk);
                lejant.Add(new KeyValuePair<string, KeyValuePair<BilesenStili, Color?>>(
                    b.Ad, new KeyValuePair<BilesenStili, Color?>(stil, renk)));
            }

            // ===== Proje hattı =====
            if (dusey.Count >= 2)
            {
                // The route's own project line style is applied over the template's.
                BilesenStili stil = guz.ProjeCizgiStili != null ? guz.ProjeCizgiStili.Uygula(_s.ProjeCizgisi) : _s.ProjeCizgisi;
                Hat(ProjeNoktalari(dusey).Select(p => new[] { X(p[0]), Y(Math.Max(_alt, Math.Min(_ust, p[1]))) }).ToList(), stil);
                lejant.Add(new KeyValuePair<string, KeyValuePair<BilesenStili, Color?>>(
                    "Proje Hattı", new KeyValuePair<BilesenStili, Color?>(stil, null)));
                // Custom label definitions, even an empty list, replace the default PVI labels.
                if (_g.ProfilEtiketleri != null)
                {
                    ProfilEtiketleriniCiz(dusey, gy0, gy1);
                }
                else
                {
                    SomeEtiketleri(dusey);
                }
            }

            // ===== Lejant =====
            if (_s.Lejant && lejant.Count > 0)
            {
                // Legend rows start 1.5 text heights below the grid top and step down 1.8 text
                // heights; each row is a 3–12 mm line sample and its name at 14 mm.
                double y = gy1 - Mm(_s.YaziMm * 1.5);
                foreach (KeyValuePair<string, KeyValuePair<BilesenStili, Color?>> l in lejant)
                {
                    // Rows whose style is missing or hidden are skipped without leaving a gap.
                    if (l.Value.Key == null || !l.Value.Key.Gorunur) { continue; }
                    Cizgi(gx0 + Mm(3), y, gx0 + Mm(12), y, l.Value.Key, l.Value.Value);
                    Yazi(l.Key, gx0 + Mm(14), y, _s.YaziMm, _s.Yazi, YatayHizalama.Sol, DikeyHizalama.Orta);
                    y -= Mm(_s.YaziMm * 1.8);
                }
            }

            // Başlık
            string baslik = ProfilSablonlari.BaslikDoldur(_s.BaslikMetni, guz.Ad, _s, _bas, _bit);
            // The table top is the grid top unless a title is drawn, which raises it by two title
            // heights.
            double ustY = gy1;   // tablo kutusunun üst sınırı
            if (!string.IsNullOrWhiteSpace(baslik) && _s.Baslik != null && _s.Baslik.Gorunur)
            {
                Yazi(baslik, (gx0 + gx1) / 2, gy1 + Mm(_s.BaslikMm * 0.8), _s.BaslikMm, _s.Baslik,
                    YatayHizalama.Orta, DikeyHizalama.Alt);
                ustY = gy1 + Mm(_s.BaslikMm * 2);
            }

            // ===== Bantlar =====
            double bantAlt = BantlariCiz(boykesitler, dusey, gx0, gy0, gx1);

            // The table box reaches left by the band header column or eight text heights,
            // whichever is wider, and right by eight text heights; its bottom is the lowest band.
            tx0 = gx0 - Mm(Math.Max(_s.BantBaslikGenisligiMm, _s.YaziMm * 8));
            tx1 = gx1 + Mm(_s.YaziMm * 8);
            ty0 = bantAlt;
            ty1 = ustY;
            return _sonuc;
        }

        /// <summary>Proje hattının kurpları ara düğümlere ayrılmış nokta dizisi.</summary>
        private IEnumerable<double[]> ProjeNoktalari(IList<DuseyNokta> dusey)
        {
            // Project line as points, with each curve sampled densely so the line and hatches
            // follow the curve rather than the tangents.
            if (dusey.Count < 2) { yield break; }
            SortedSet<double> km = new SortedSet<double>();
            for (int i = 0; i < dusey.Count; i++)
            {
                km.Add(dusey[i].Km);
                if (i > 0 && i < dusey.Count - 1 && dusey[i].Tip != DuseyKurpTipi.Yok && dusey[i].Uzunluk > 0)
                {
                    double uzunluk = dusey[i].Uzunluk;
                    // Sampling step is L / 40 clamped to 0.5–2 m: a 200 m curve is sampled every 2
                    // m, a 10 m curve every 0.5 m.
                    double a = Math.Max(0.5, Math.Min(2, uzunluk / 40));
                    for (double k = dusey[i].Km - uzunluk / 2; k <= dusey[i].Km + uzunluk / 2 + 1e-9; k += a)
                    {
                        km.Add(Math.Round(k, 6));
                    }
                }
            }
            // The window ends are added so the line reaches the grid edges.
            km.Add(_bas);
            km.Add(_bit);
            foreach (double k in km)
            {
                if (k < _bas - 1e-6 || k > _bit + 1e-6) { continue; }
                // Lazy sequence: each enumeration recomputes the points, and stations without a
                // project elevation are skipped.
                double? kot = DuseyGeometri.KotAl(dusey, k);
                if (kot != null) { yield return new[] { k, kot.Value }; }
            }
        }

        private void IzgaraCiz(double gx0, double gy0, double gx1, double gy1)
        {
            // Düşey (KM) çizgileri
            if (_s.KmAraAralik > 0 && (_bit - _bas) / _s.KmAraAralik < 5000)
            {
                // Vertical lines at every minor station from the first multiple at or after the
                // window start; the guard above limits this to fewer than 5000 lines.
                for (double km = Tavan(_bas, _s.KmAraAralik); km <= _bit + 1e-9; km += _s.KmAraAralik)
                {
                    // A station is major when it is a whole multiple of the major step within
                    // 1e-6.
                    bool ana = _s.KmAnaAralik > 0 && Math.Abs(km / _s.KmAnaAralik - Math.Round(km / _s.KmAnaAralik)) < 1e-6;
                    // Lines on the window edges are left to the frame.
                    if (km > _bas + 1e-6 && km < _bit - 1e-6)
                    {
                        Cizgi(X(km), gy0, X(km), gy1, ana ? _s.AnaIzgara : _s.AraIzgara);
                    }
                    // Km text under the grid appears only at major stations and only when enabled.
                    if (ana && _s.KmYazilari)
                    {
                        Yazi(GuzergahNesnesi.KmMetni(km, 0), X(km), gy0 - Mm(_s.YaziMm * 0.6),
                            _s.YaziMm, _s.Yazi, YatayHizalama.Orta, DikeyHizalama.Ust);
                    }
                }
            }

            // Yatay (kot) çizgileri
            if (_s.KotAraAralik > 0 && (_ust - _alt) / _s.KotAraAralik < 5000)
            {
                for (double kot = Tavan(_alt, _s.KotAraAralik); kot <= _ust + 1e-9; kot += _s.KotAraAralik)
                {
                    bool ana = _s.KotAnaAralik > 0 && Math.Abs(kot / _s.KotAnaAralik - Math.Round(kot / _s.KotAnaAralik)) < 1e-6;
                    if (kot > _alt + 1e-6 && kot < _ust - 1e-6)
                    {
                        Cizgi(gx0, Y(kot), gx1, Y(kot), ana ? _s.AnaIzgara : _s.AraIzgara);
                    }
                    // Elevation text at major lines, or at every line when no major step is set.
                    if (ana || _s.KotAnaAralik <= 0)
                    {
                        string etiket = S(kot, _s.KotOndalik);
                        if (_s.KotSolda)
                        {
                            Yazi(etiket, gx0 - Mm(_s.YaziMm * 0.6), Y(kot), _s.YaziMm, _s.Yazi,
                                YatayHizalama.Sag, DikeyHizalama.Orta);
                        }
                        if (_s.KotSagda)
                        {
                            Yazi(etiket, gx1 + Mm(_s.YaziMm * 0.6), Y(kot), _s.YaziMm, _s.Yazi,
                                YatayHizalama.Sol, DikeyHizalama.Orta);
                        }
                    }
                }
            }

            Dikdortgen(gx0, gy0, gx1, gy1, _s.Cerceve);
            if (_s.MukayeseKotu)
            {
                // The datum text shows the window bottom elevation.
                Yazi("M.K.= " + S(_alt, _s.KotOndalik), gx0 + Mm(1.5), gy0 + Mm(1.5),
                    _s.YaziMm, _s.Yazi, YatayHizalama.Sol, DikeyHizalama.Alt);
            }
        }

        /// <summary>
        /// Default PVI labels used when the view defines no labels of its own.
        /// </summary>
        private void SomeEtiketleri(IList<DuseyNokta> dusey)
        {
            BilesenStili stil = _s.SomeEtiketi;
            if (stil == null || !stil.Gorunur) { return; }
            for (int i = 0; i < dusey.Count; i++)
            {
                DuseyNokta n = dusey[i];
                if (n.Km < _bas - 1e-6 || n.Km > _bit + 1e-6) { continue; }
                double x = X(n.Km);
                double py = Y(Math.Max(_alt, Math.Min(_ust, n.Kot)));
                // Every default label ends half a text height below the grid top, whatever the PVI
                // elevation.
                double ty = Y(_ust) - Mm(_s.YaziMm * 0.5);   // üstte
                Cizgi(x, py, x, ty, stil);
                // Km with two decimals and elevation; interior curve PVIs add their length, and
                // circular curves with a radius add it too.
                string bilgi = "PVI " + GuzergahNesnesi.KmMetni(n.Km, 2) + "  " + S(n.Kot, _s.KotOndalik);
                if (i > 0 && i < dusey.Count - 1 && n.Tip != DuseyKurpTipi.Yok && n.Uzunluk > 0)
                {
                    bilgi += "  L=" + S(n.Uzunluk, 2) + (n.Tip == DuseyKurpTipi.Daire && n.Yaricap > 0 ? " R=" + S(n.Yaricap, 0) : "");
                }
                // The text is rotated 90° and right-aligned so it reads downward from the top.
                Yazi(bilgi, x - Mm(_s.YaziMm * 0.3), ty, _s.YaziMm * 0.9, stil,
                    YatayHizalama.Sag, DikeyHizalama.Alt, 90);
            }
        }

        /// <summary>
        /// Band stations: window ends, multiples of the interval (at most 20000), and optionally
        /// route segment ends and PVIs.
        /// </summary>
        private List<double> Istasyonlar(IList<DuseyNokta> dusey, double aralik)
        {
            HashSet<double> kumeler = new HashSet<double> { _bas, _bit };
            if (aralik > 0 && (_bit - _bas) / aralik < 20000)
            {
                for (double km = Tavan(_bas, aralik); km <= _bit + 1e-9; km += aralik)
                {
                    kumeler.Add(Math.Round(km, 6));
                }
            }
            if (_s.BantGeometriNoktalari)
            {
                foreach (GuzergahParcasi parca in _g.Guzergah.Parcalar)
                {
                    kumeler.Add(parca.BaslangicKm);
                    kumeler.Add(parca.BitisKm);
                }
                foreach (DuseyNokta d in dusey)
                {
                    kumeler.Add(d.Km);
                }
            }
            List<double> sonuc = new List<double>();
            // Only stations inside the window are kept, in ascending order.
            foreach (double k in kumeler.Where(k => k >= _bas - 1e-6 && k <= _bit + 1e-6).OrderBy(k => k))
            {
                // A station within 0.001 m of the previous one is dropped, so 120 and 120.0004
                // give a single station.
                if (sonuc.Count == 0 || k - sonuc[sonuc.Count - 1] > 0.001) { sonuc.Add(k); }
            }
            return sonuc;
        }

        private double BantlariCiz(List<YuzeyBoykesiti> boykesitler, IList<DuseyNokta> dusey,
            double gx0, double gy0, double gx1)
        {
            // The view's band set overrides the template's; with neither, no bands are drawn.
            List<BantTanimi> bantlar = _g.BantSeti ?? _s.Bantlar ?? new List<BantTanimi>();
            List<double> istasyonlar = Istasyonlar(dusey, _s.BantAraligi);

            // Ordinatlar: ızgara tabanından ilk boykesitin kotuna kadar
            YuzeyBoykesiti ilkBoykesit = boykesitler.FirstOrDefault();
            // Ordinates rise from the grid bottom to the first drawn surface at every station
            // where it has an elevation.
            if (_s.Ordinat != null && _s.Ordinat.Gorunur && ilkBoykesit != null)
            {
                foreach (double km in istasyonlar)
                {
                    double kot = ilkBoykesit.KotAl(km);
                    if (!double.IsNaN(kot))
                    {
                        Cizgi(X(km), gy0, X(km), Y(Math.Max(_alt, Math.Min(_ust, kot))), _s.Ordinat);
                    }
                }
            }

            if (bantlar.Count == 0)
            {
                // Without bands the table bottom leaves room for the km text, two text heights
                // when it is shown and one otherwise.
                return gy0 - Mm(_s.KmYazilari ? _s.YaziMm * 2 : _s.YaziMm);
            }

            // Bands stack downward from the grid bottom; each is at least 3 mm high and has a
            // header column to the left of the grid.
            double solX = gx0 - Mm(_s.BantBaslikGenisligiMm);
            double ustY = gy0;
            foreach (BantTanimi b in bantlar)
            {
                if (b == null) { continue; }
                // A band with its own interval computes its own stations; otherwise the shared
                // ones are used.
                List<double> kullanilan = b.Aralik > 0 ? Istasyonlar(dusey, b.Aralik) : istasyonlar;
                double yukseklik = Mm(Math.Max(3, b.YukseklikMm));
                double altY = ustY - yukseklik;
                double yaziMm = b.YaziMm > 0 ? b.YaziMm : _s.BantYaziMm;
                Dikdortgen(solX, altY, gx1, ustY, _s.BantCizgisi);
                Cizgi(gx0, altY, gx0, ustY, _s.BantCizgisi);
                Yazi(b.Baslik, solX + Mm(1.5), (altY + ustY) / 2, yaziMm, _s.BantYazisi,
                    YatayHizalama.Sol, DikeyHizalama.Orta);
                string kot1 = b.GecerliProfil1();
                Func<double, double> kot = KotOkuyucu(kot1);
                double yaziY = (altY + ustY) / 2;
                switch (b.Tur)
                {
                    case BantTuru.Kilometre:
                        foreach (double km in kullanilan)
                        {
                            Yazi(GuzergahNesnesi.KmMetni(km, b.Ondalik), X(km), yaziY, yaziMm, _s.BantYazisi,
                                YatayHizalama.Orta, DikeyHizalama.Orta, 90);
                        }
                        break;
                    case BantTuru.AraziKotu:
                    case BantTuru.ProjeKotu:
                    {
                        // Values read from the project line take the project line colour when it
                        // has one.
                        Color? renk = kot1 == "Kırmızı kot (proje)" && _s.ProjeCizgisi?.Renk.IsEmpty == false
                            ? (Color?)_s.ProjeCizgisi.Renk : null;
                        foreach (double km in kullanilan)
                        {
                            // Stations without a value leave the cell empty.
                            double deger = kot(km);
                            if (!double.IsNaN(deger))
                            {
                                Yazi(S(deger, b.Ondalik), X(km), yaziY, yaziMm, _s.BantYazisi,
                                    YatayHizalama.Orta, DikeyHizalama.Orta, 90, renk);
                            }
                        }
                        break;
                    }
                    case BantTuru.KotFarki:
                    {
                        Func<double, double> kot2 = KotOkuyucu(b.GecerliProfil2());
                        foreach (double km in kullanilan)
                        {
                            // Difference is first profile minus second; non-negative values get a
                            // plus sign, so 105.30 − 103.10 shows "+2.20".
                            double fark = kot(km), ikinci = kot2(km);
                            if (double.IsNaN(fark) || double.IsNaN(ikinci)) { continue; }
                            double f = fark - ikinci;
                            Yazi((f >= 0 ? "+" : "") + S(f, b.Ondalik), X(km), yaziY, yaziMm, _s.BantYazisi,
                                YatayHizalama.Orta, DikeyHizalama.Orta, 90);
                        }
                        break;
                    }
                    case BantTuru.AraMesafe:
                        for (int i = 0; i < kullanilan.Count; i++)
                        {
                            // Every station gets a tick at 30% of the band height.
                            Cizgi(X(kullanilan[i]), altY, X(kullanilan[i]), altY + yukseklik * 0.3, _s.BantCizgisi);
                            if (i + 1 < kullanilan.Count)
                            {
                                double d = kullanilan[i + 1] - kullanilan[i];
                                // The distance is written only when the gap is wider than two text
                                // heights.
                                if (X(kullanilan[i + 1]) - X(kullanilan[i]) > Mm(yaziMm * 2))
                                {
                                    Yazi(S(d, b.Ondalik), (X(kullanilan[i]) + X(kullanilan[i + 1])) / 2, yaziY,
                                        yaziMm, _s.BantYazisi, YatayHizalama.Orta, DikeyHizalama.Orta);
                                }
                            }
                        }
                        break;
                    case BantTuru.YatayGeometri:
                        YatayGeometriBandi(altY, ustY, yaziMm, b.Ondalik);
                        break;
                    case BantTuru.DuseyGeometri:
                        DuseyGeometriBandi(dusey, altY, ustY, yaziMm, b.Ondalik);
                        break;
                }
                // The next band starts at this band's bottom; the final bottom goes back to Uret.
                ustY = altY;
            }
            return ustY;

            // Bant profil seçimi: "Kırmızı kot (proje)" ya da boykesit adı; boşsa ilk boykesit.
            Func<double, double> KotOkuyucu(string ad)
            {
                // The fixed project name reads the project line, giving NaN where it has no
                // elevation.
                if (ad == "Kırmızı kot (proje)")
                {
                    return km => DuseyGeometri.KotAl(dusey, km) ?? double.NaN;
                }
                // A blank name uses the first drawn profile or the route's first; a name matches
                // route profiles exactly, and no match gives NaN everywhere.
                YuzeyBoykesiti bk = !string.IsNullOrWhiteSpace(ad)
                    ? _g.Guzergah.Boykesitler.FirstOrDefault(x => x.Ad == ad)
                    : (ilkBoykesit ?? _g.Guzergah.Boykesitler.FirstOrDefault());
                return km => bk?.KotAl(km) ?? double.NaN;
            }
        }

        /// <summary>
        /// Diagram of the horizontal alignment: straights on the middle line, curves shifted a
        /// quarter of the band height up for left turns and down for others, and spirals sloping
        /// between the levels of their start and end radii.
        /// </summary>
        private void YatayGeometriBandi(double y0, double y1, double yaziMm, int ondalik)
        {
            double orta = (y0 + y1) / 2;
            double kayma = (y1 - y0) * 0.25;
            double Seviye(double yaricap, DonusYonu yon)
            {
                // An infinite or non-positive radius means straight, so it stays on the middle
                // line.
                if (double.IsInfinity(yaricap) || yaricap <= 0) { return orta; }
                return orta + (yon == DonusYonu.Sol ? kayma : -kayma);
            }
            foreach (GuzergahParcasi parca in _g.Guzergah.Parcalar)
            {
                // Segments are clipped to the window; nothing is left of a segment fully outside
                // it.
                double a = Math.Max(_bas, parca.BaslangicKm), b = Math.Min(_bit, parca.BitisKm);
                if (b <= a) { continue; }
                double s1, s2;
                if (parca.Tip == GuzergahParcaTipi.Dogru)
                {
                    s1 = s2 = orta;
                }
                else if (parca.Tip == GuzergahParcaTipi.Kurp)
                {
                    s1 = s2 = Seviye(parca.YaricapBaslangic, parca.Yon);
                }
                else
                {
                    s1 = Seviye(parca.YaricapBaslangic, parca.Yon);
                    s2 = Seviye(parca.YaricapBitis, parca.Yon);
                }
                Cizgi(X(a), s1, X(b), s2, _s.GeometriCizgisi);
                // Vertical connectors to the middle line are drawn only at real segment ends, not
                // at ends created by clipping.
                if (Math.Abs(s1 - orta) > 1e-9 && parca.BaslangicKm >= _bas) { Cizgi(X(a), orta, X(a), s1, _s.GeometriCizgisi); }
                if (Math.Abs(s2 - orta) > 1e-9 && parca.BitisKm <= _bit) { Cizgi(X(b), orta, X(b), s2, _s.GeometriCizgisi); }
                string metin;
                if (parca.Tip == GuzergahParcaTipi.Dogru)
                {
                    metin = "L=" + S(parca.Uzunluk, ondalik);
                }
                else if (parca.Tip == GuzergahParcaTipi.Kurp)
                {
                    // L yalnız sığarsa R'ye eklenir.
                    metin = "R=" + S(parca.YaricapBaslangic, ondalik);
                    // Width is estimated as 0.6 text heights per character; the length is added to
                    // the radius only when the combined text fits.
                    string ikinci = metin + "  L=" + S(parca.Uzunluk, ondalik);
                    // For a curve the check compares the segment width on the drawing with that
                    // estimate.
                    if (X(b) - X(a) > ikinci.Length * Mm(yaziMm) * 0.6) { metin = ikinci; }
                }
                else
                {
                    metin = "Sp L=" + S(parca.Uzunluk, ondalik);
                }
                // Kurp metni her zaman, diğerleri yalnız sığarsa yazılır.
                if (parca.Tip == GuzergahParcaTipi.Kurp || X(b) - X(a) > metin.Length * Mm(yaziMm) * 0.6)
                {
                    // Curve text goes on the side opposite the curve offset so it does not sit on
                    // the diagram line.
                    double yaziY = parca.Tip == GuzergahParcaTipi.Dogru ? orta + kayma * 0.6
                        : (s1 + s2) / 2 > orta ? orta - kayma * 0.6 : orta + kayma * 0.6;
                    Yazi(metin, (X(a) + X(b)) / 2, yaziY, yaziMm, _s.BantYazisi,
                        YatayHizalama.Orta, DikeyHizalama.Orta);
                }
            }
        }

        /// <summary>
        /// Diagram of the vertical alignment: straight grades as rising, falling or flat lines,
        /// curve ends marked with km and elevation, and each curve drawn as an arc with its radius
        /// and length.
        /// </summary>
        private void DuseyGeometriBandi(IList<DuseyNokta> dusey, double y0, double y1, double yaziMm, int ondalik)
        {
            double YariBoy(int i)
            {
                // Same half-length rule as KurpYariBoyu.
                return i > 0 && i < dusey.Count - 1 && dusey[i].Tip != DuseyKurpTipi.Yok
                    ? Math.Max(0, dusey[i].Uzunluk) / 2 : 0;
            }
            bool Icinde(double km) { return km >= _bas - 1e-6 && km <= _bit + 1e-6; }
            // Sloped lines use 15% margins from the band top and bottom.
            double kayma = (y1 - y0) * 0.15, orta = (y0 + y1) / 2;

            // Doğrultular: eğime göre yükselen, alçalan ya da yatay çizgi ve eğim/boy metni
            for (int i = 0; i + 1 < dusey.Count; i++)
            {
                // Each straight part runs from the end of one curve to the start of the next,
                // clipped to the window.
                double a = Math.Max(_bas, dusey[i].Km + YariBoy(i)), f = Math.Min(_bit, dusey[i + 1].Km - YariBoy(i + 1));
                if (f <= a) { continue; }
                double egim = DuseyGeometri.Egim(dusey, i);
                if (Math.Abs(egim) < 1e-9) { Cizgi(X(a), orta, X(f), orta, _s.GeometriCizgisi); }
                else if (egim > 0) { Cizgi(X(a), y0 + kayma, X(f), y1 - kayma, _s.GeometriCizgisi); }
                else { Cizgi(X(a), y1 - kayma, X(f), y0 + kayma, _s.GeometriCizgisi); }
                // Grade in percent with at least two decimals, and the full PVI-to-PVI length.
                string hesap = "%" + S(egim * 100, Math.Max(2, ondalik)) + "  L=" + S(dusey[i + 1].Km - dusey[i].Km, ondalik);
                if (X(f) - X(a) > hesap.Length * Mm(yaziMm) * 0.6)
                {
                    // Rising grades put their text under the upper end, falling ones above the
                    // lower end.
                    Yazi(hesap, (X(a) + X(f)) / 2, egim >= 0 ? y1 - kayma : y0 + kayma, yaziMm, _s.BantYazisi,
                        YatayHizalama.Orta, egim >= 0 ? DikeyHizalama.Ust : DikeyHizalama.Alt);
                }
            }

            // Kırılma noktaları ve kurplar: sınır çizgileri, Km / kot yazıları, yay ve R / L metni
            for (int i = 0; i < dusey.Count; i++)
            {
                DuseyNokta n = dusey[i];
                double y = YariBoy(i);
                // A PVI without a curve gets only a vertical line across the band.
                if (y <= 0)
                {
                    if (Icinde(n.Km)) { Cizgi(X(n.Km), y0, X(n.Km), y1, _s.BantCizgisi); }
                    continue;
                }
                double m = n.Km - y, p = n.Km + y;
                foreach (double km in new[] { m, p })
                {
                    if (!Icinde(km)) { continue; }
                    double x = X(km);
                    Cizgi(x, y0, x, y1, _s.BantCizgisi);
                    // Km goes on one side of the boundary line and elevation on the other, both
                    // rotated.
                    double t = Mm(yaziMm * 0.25);
                    Yazi(GuzergahNesnesi.KmMetni(km, ondalik), x + t, orta, yaziMm, _s.BantYazisi,
                        YatayHizalama.Orta, DikeyHizalama.Ust, 90);
                    double? ky = DuseyGeometri.KotAl(dusey, km);
                    if (ky != null)
                    {
                        Yazi(S(ky.Value, ondalik), x - t, orta, yaziMm, _s.BantYazisi,
                            YatayHizalama.Orta, DikeyHizalama.Alt, 90);
                    }
                }
                double fark = DuseyGeometri.EgimFarki(dusey, i);
                // A negative grade change is taken as a crest, as in the profile labels.
                bool tepe = fark < 0;
                double a = Math.Max(_bas, m), b = Math.Min(_bit, p);
                if (b <= a) { continue; }
                // A crest arc rises from the low level at its ends to the high level at the
                // middle; a sag does the reverse.
                double d1Y = tepe ? y0 + kayma : y1 - kayma, d2Y = tepe ? y1 - kayma : y0 + kayma;
                List<double[]> yay = new List<double[]>();
                for (int k = 0; k <= 32; k++)
                {
                    double km = a + (b - a) * k / 32;
                    double u = (km - m) / (p - m);
                    // The curve 4u(1−u) is 0 at both ends and 1 at u = 0.5, so the arc peaks at
                    // the PVI; 33 samples are drawn.
                    yay.Add(new[] { X(km), d1Y + (d2Y - d1Y) * 4 * u * (1 - u) });
                }
                Hat(yay, _s.GeometriCizgisi);
                double g = Math.Abs(fark);
                // Radius as in KurpDegerleri: the given circular radius, otherwise length divided
                // by the grade change.
                double yaricap = n.Tip == DuseyKurpTipi.Daire && n.Yaricap > 0 ? n.Yaricap
                    : g > 1e-12 ? n.Uzunluk / g : 0;
                string metin = "R=" + S(yaricap, ondalik) + "  L=" + S(n.Uzunluk, ondalik);
                // Three text heights are kept free; the length is dropped when the full text does
                // not fit, and nothing is written when the radius alone still does not fit.
                double yer = X(b) - X(a) - Mm(yaziMm * 3);
                if (yer < metin.Length * Mm(yaziMm) * 0.6) { metin = "R=" + S(yaricap, ondalik); }
                if (yer >= metin.Length * Mm(yaziMm) * 0.6)
                {
                    Yazi(metin, X(n.Km), (d1Y + d2Y) / 2, yaziMm, _s.BantYazisi,
                        YatayHizalama.Orta, DikeyHizalama.Orta);
                }
            }
        }
    }
}
