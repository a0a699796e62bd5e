/*
 * Computes track superelevation for railway alignments and cross-slope superelevation for road
 * alignments, from a list of alignment parts: straights, spirals and curves. The railway path
 * resolves a local speed and an optional manual value for each curve through callbacks. It
 * computes each curve's value through a cached KurpDeveri call, splits ramp lengths onto
 * neighbouring straights, emits rows cleaned by Temizle, then builds per-curve results with Rampa
 * checks and EnYuksekHiz speed limits, plus speed-profile rows carrying grades. The road path
 * classifies each curve, builds NB/DB/TB/TD transition points at both curve ends, and stitches
 * consecutive curves into edge-slope rows that are then clamped and pruned. Both paths sort their
 * collected warnings by km before returning.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>Demiryolu ve karayolu dever hesabı. Ayarlar <see cref="DemiryoluDeverAyarlari"/> ve
    /// <see cref="KarayoluDeverAyarlari"/> ile gelir; sonuç <see cref="DeverHesapSonucu"/>.</summary>
    public static class DeverHesap
    {
        /// <summary>Denge deveri ⟨mm⟩ = 11,8·V²/R – V km/sa, R m. Sonsuz ya da sıfır yarıçap ⇒ 0.</summary>
        public static double DengeDeveri(double hiz, double yaricap)
        {
            // A straight reports infinite radius and a non-positive radius is not a curve, so both
            // get zero instead of a division by zero or a negative value.
            if (double.IsInfinity(yaricap) || yaricap <= 0) return 0;
            // Example: V = 100 km/h and R = 1000 m give 11.8·10000/1000 = 118 mm.
            return 11.8 * hiz * hiz / yaricap;
        }

        /// <summary>
        /// Formats with the invariant culture so warning numbers always use a dot decimal
        /// separator; the default pattern keeps at most one decimal.
        /// </summary>
        private static string S(double d, string bicim = "0.#") => d.ToString(bicim, Inv);

        /// <summary>
        /// Only Sol maps to "ccw"; every other direction value, including Sag, yields "cw".
        /// </summary>
        private static string YonMetni(DonusYonu y) => y == DonusYonu.Sol ? "ccw" : "cw";

        /// <summary>Tek kurbun (yarıçap ⟨m⟩) deveri. <paramref name="elleDever"/> verilince o değer aynen kullanılır;
        /// izin dışındaysa <see cref="DeverKurpSonucu.Uyarilar"/>'a yazılır.</summary>
        public static DeverKurpSonucu KurpDeveri(double yaricap, DemiryoluDeverAyarlari a, double? elleDever = null)
        {
            var s = new DeverKurpSonucu { Yaricap = yaricap };
            // Without a real radius the result keeps only Yaricap, with no cant and no warnings.
            if (double.IsInfinity(yaricap) || yaricap <= 0) return s;

            s.DengeDeveri = DengeDeveri(a.Hiz, yaricap);
            // Equilibrium cant at the lowest train speed; NaN means no lowest speed is configured,
            // which disables the excess bound and the Fazlalik value below.
            double deverEksiklikHizi = a.EnDusukHiz > 0 ? DengeDeveri(a.EnDusukHiz, yaricap) : double.NaN;     // en düşük hıza göre denge deveri

            // The lower bound is equilibrium minus allowed deficiency, floored at zero. Example:
            // 118 − 100 gives 18 mm.
            s.EnAz = Math.Max(0, s.DengeDeveri - a.DeverEksikligi);
            // With no maximum cant configured, the upper bound starts unbounded.
            s.EnCok = a.EnBuyukDever > 0 ? a.EnBuyukDever : double.PositiveInfinity;
            // The upper bound is also capped at the lowest-speed equilibrium plus the allowed
            // excess. Example: 60 km/h on R 1000 gives 42.48 mm; with an excess of 110 mm, EnCok
            // becomes 152.48 mm unless the maximum is lower.
            if (!double.IsNaN(deverEksiklikHizi) && a.DeverFazlaligi > 0) s.EnCok = Math.Min(s.EnCok, deverEksiklikHizi + a.DeverFazlaligi);

            double ham;
            switch (a.Yontem)
            {
                // The raw target depends on the method; it is clamped to [EnAz, EnCok] afterwards,
                // unless the value is manual or the range is empty.
                case DemiryoluDeverYontemi.OrtalamaHiz: ham = DengeDeveri(a.OrtalamaHiz, yaricap); break;
                case DemiryoluDeverYontemi.EnAz: ham = s.EnAz; break;
                // If EnCok stayed infinite, meaning neither a maximum nor an excess limit is set,
                // the target falls back to plain equilibrium.
                case DemiryoluDeverYontemi.EnCok: ham = double.IsInfinity(s.EnCok) ? s.DengeDeveri : s.EnCok; break;
                // Any other method scales equilibrium by DengeOrani; for example, a ratio of 0.6
                // on 118 mm gives 70.8 mm.
                default: ham = a.DengeOrani * s.DengeDeveri; break;
            }

            double dever;
            // A manual value is never clamped. It is also skipped by the rounding step below, so
            // it only produces warnings.
            if (elleDever != null)                                  // dever elle girilmiş: o değer esas
            {
                dever = elleDever.Value;
                s.ElleDever = true;
                // Exceeding the absolute maximum is reported first; the range warning is given
                // only when the maximum is not exceeded. The 1e-6 slack avoids warnings caused by
                // floating-point noise.
                if (a.EnBuyukDever > 0 && dever > a.EnBuyukDever + 1e-6)
                    s.Uyarilar.Add("Elle girilen dever " + S(dever) + " mm > en büyük dever " + S(a.EnBuyukDever) + " mm");
                else if (dever < s.EnAz - 1e-6 || dever > s.EnCok + 1e-6)
                    s.Uyarilar.Add("Elle girilen dever " + S(dever) + " mm izin aralığının (" + S(s.EnAz) + " – " + S(s.EnCok) + " mm) dışında");
            }
            else if (s.EnAz > s.EnCok + 1e-9)                       // dar kurp: izin aralığı boş
            {
                // When the allowed range is empty, the lower bound wins, but it is still capped by
                // the absolute maximum if one is set. Example: EnAz 180, EnCok 150 and maximum 160
                // give 160 mm.
                dever = Math.Min(s.EnAz, a.EnBuyukDever > 0 ? a.EnBuyukDever : s.EnAz);
                s.Uyarilar.Add("R " + S(yaricap, "0.##") + " m bu hızlar için küçük: gereken en az dever " + S(s.EnAz) + " mm, izin verilen en çok " + S(s.EnCok) + " mm");
            }
            else dever = Math.Max(s.EnAz, Math.Min(s.EnCok, ham));

            // Yuvarlama adımına yukarı; en çok deveri aşarsa aşağı.
            if (a.YuvarlamaAdimi > 0 && elleDever == null)
            {
                // The epsilons stop exact multiples from being pushed a whole step. Example: 47.3
                // mm with a 5 mm step gives yukari 50 and asagi 45; if EnCok is 48, the value
                // drops to 45.
                double yukari = Math.Ceiling(dever / a.YuvarlamaAdimi - 1e-9) * a.YuvarlamaAdimi;
                double asagi = Math.Floor(dever / a.YuvarlamaAdimi + 1e-9) * a.YuvarlamaAdimi;
                dever = yukari <= s.EnCok + 1e-9 ? yukari : asagi;
            }

            // Eksiklik and Fazlalik are measured against this final, rounded value, not against
            // the raw target.
            s.Dever = Math.Max(0, dever);
            s.Eksiklik = s.DengeDeveri - s.Dever;
            // Fazlalik is only set when a lowest speed exists; otherwise it keeps its initial
            // value, and the NaN check below skips its warning.
            if (!double.IsNaN(deverEksiklikHizi)) s.Fazlalik = s.Dever - deverEksiklikHizi;
            if (a.DeverEksikligi > 0 && s.Eksiklik > a.DeverEksikligi + 1e-6)
                s.Uyarilar.Add("Dever eksikliği " + S(s.Eksiklik) + " mm > " + S(a.DeverEksikligi) + " mm");
            if (a.DeverFazlaligi > 0 && !double.IsNaN(s.Fazlalik) && s.Fazlalik > a.DeverFazlaligi + 1e-6)
                s.Uyarilar.Add("Dever fazlalığı " + S(s.Fazlalik) + " mm > " + S(a.DeverFazlaligi) + " mm");
            return s;
        }

        /// <summary>Rampa boyu ⟨m⟩ – eğim ve dever değişim hızından büyük olanı.</summary>
        public static double GerekenRampaBoyu(double fark, DemiryoluDeverAyarlari a)
        {
            // Two optional criteria: a ramp gradient limit in mm/m, and a cant change rate limit
            // in mm/s at speed Hiz. The longer requirement wins, and zero means no requirement.
            double boy = 0;
            if (a.EnBuyukRampaEgimi > 0) boy = fark / a.EnBuyukRampaEgimi;
            // Speed is converted to m/s. Example: 100 mm at 100 km/h (27.78 m/s) and 50 mm/s needs
            // 55.6 m; with a 2 mm/m gradient the first bound is only 50 m, so 55.6 m is returned.
            if (a.EnBuyukDeverDegisimi > 0) boy = Math.Max(boy, fark * a.Hiz / 3.6 / a.EnBuyukDeverDegisimi);
            return boy;                                                  // sınır verilmemişse şart yok
        }

        /// <summary>Kurbun deveri ile izin verilen en yüksek hız: dever eksikliğinden
        /// V = √((DV+e)·R/11,8), rampadaki dever değişim hızından ve eksiklik değişim hızından; adıma aşağı yuvarlanır.</summary>
        public static double EnYuksekHiz(double yaricap, double dever, double rampa, double eksiklik, double deverDegisimi, double eksiklikDegisimi, double adim)
        {
            // h times the deficiency at speed h, floored at zero. It never decreases as h grows,
            // which is what lets the bisection below find the largest speed that stays within the
            // limit.
            double DeverOnerilen(double h) => h * Math.Max(0, 11.8 * h * h / yaricap - dever);
            // A straight imposes no speed limit, so an infinite speed is returned and not rounded.
            if (double.IsInfinity(yaricap) || yaricap <= 0) return double.PositiveInfinity;

            double v = double.PositiveInfinity;
            // Inverts the equilibrium formula at cant plus allowed deficiency. Example: 100 + 130
            // mm on R 1000 gives √(230·1000/11.8) ≈ 139.6 km/h, which a 5 km/h step floors to 135.
            if (eksiklik > 0) v = Math.Sqrt((dever + eksiklik) * yaricap / 11.8);
            // Cant change rate limit over the ramp. Example: a 60 m ramp, 50 mm/s and 100 mm give
            // 3.6·60·50/100 = 108 km/h.
            if (rampa > 0 && dever > 0 && deverDegisimi > 0) v = Math.Min(v, 3.6 * rampa * deverDegisimi / dever);
            if (rampa > 0 && eksiklikDegisimi > 0)
            {
                double sinir = 3.6 * rampa * eksiklikDegisimi;
                double lo = 0, hi = 1000;
                // The search only runs if the limit is actually crossed below 1000 km/h. Sixty
                // halvings of [0, 1000] leave lo as the largest speed whose value stays within the
                // limit.
                if (DeverOnerilen(hi) > sinir)
                {
                    for (int i = 0; i < 60; i++) { double mid = (lo + hi) / 2; if (DeverOnerilen(mid) > sinir) hi = mid; else lo = mid; }
                    v = Math.Min(v, lo);
                }
            }

            // Rounds down to the speed step, with an epsilon so that exact multiples are kept; an
            // unbounded speed is left infinite.
            if (adim > 0 && !double.IsInfinity(v)) v = Math.Floor(v / adim + 1e-9) * adim;
            return v;
        }

        /// <summary>Demiryolu dever hesabı: her kurbun deveri, giriş/çıkış rampaları ve uyarıları, dever satırları
        /// ve livre satırları. <paramref name="livre"/> km → yerel hız ⟨km/sa⟩, <paramref name="elleDever"/> km → elle girilen dever.</summary>
        public static DeverHesapSonucu Demiryolu(GuzergahNesnesi g, DemiryoluDeverAyarlari a, Func<double, double?> livre = null, Func<double, double?> elleDever = null)
        {
            var sonuc = new DeverHesapSonucu();
            var p = g?.Parcalar;
            // An empty result is returned without touching the callbacks.
            if (p == null || p.Count == 0) return sonuc;

            // Per-part arrays are filled only at curve indices; the other entries stay zero or
            // null and are read through Kan and Elle.
            double[] po1 = new double[p.Count], po2 = new double[p.Count], yerelHiz = new double[p.Count];
            bool[] yerelGirdi = new bool[p.Count];
            double?[] parcaElleDever = new double?[p.Count];
            var ayarlar = new DemiryoluDeverAyarlari[p.Count];
            for (int i = 0; i < p.Count; i++)
            {
                if (p[i].Tip != GuzergahParcaTipi.Kurp) continue;
                // PO1 and PO2 extend the curve over an adjacent spiral: the start of the preceding
                // spiral and the end of the following one, otherwise the curve's own ends.
                po1[i] = i > 0 && p[i - 1].Tip == GuzergahParcaTipi.Spiral ? p[i - 1].BaslangicKm : p[i].BaslangicKm;
                po2[i] = i < p.Count - 1 && p[i + 1].Tip == GuzergahParcaTipi.Spiral ? p[i + 1].BitisKm : p[i].BitisKm;
                // Both callbacks are queried at the midpoint of PO1–PO2. A missing or non-positive
                // speed falls back to the global Hiz and is not marked as entered.
                double? h = livre?.Invoke((po1[i] + po2[i]) / 2);
                yerelGirdi[i] = h != null && h.Value > 0;
                yerelHiz[i] = yerelGirdi[i] ? h.Value : a.Hiz;
                // Each curve gets its own settings copy produced by a.Hizla for its local speed;
                // Kan falls back to the global settings for other parts.
                ayarlar[i] = a.Hizla(yerelHiz[i]);
                double? cetelDever = elleDever?.Invoke((po1[i] + po2[i]) / 2);
                // Negative manual values are ignored, leaving the curve to be computed.
                if (cetelDever != null && cetelDever.Value >= 0) parcaElleDever[i] = cetelDever.Value;
            }
            DemiryoluDeverAyarlari Kan(int i) => i >= 0 && i < p.Count && ayarlar[i] != null ? ayarlar[i] : a;  // doğrular/spiraller genel ayarlardan
            double? Elle(int i) => i >= 0 && i < p.Count ? parcaElleDever[i] : null;
            // The key holds radius, speed and manual value. NaN stands for "no manual value" and
            // still matches itself, because tuple equality uses double.Equals, which treats NaN as
            // equal to NaN.
            var onbellek = new Dictionary<(double, double, double), DeverKurpSonucu>();   // aynı (yarıçap, hız, elle dever) için yeniden hesaplanmasın
            DeverKurpSonucu Kurp(double r, DemiryoluDeverAyarlari ay, double? elleD = null)
            {
                if (double.IsInfinity(r) || r <= 0) return null;
                // Only ay.Hiz from the settings enters the key, so two curves sharing radius,
                // speed and manual value reuse one result object.
                var key = (r, ay.Hiz, elleD ?? double.NaN);
                if (!onbellek.TryGetValue(key, out var k)) onbellek[key] = k = KurpDeveri(r, ay, elleD);
                return k;
            }
            // Parçanın başındaki/sonundaki dever: kurpta kurbun deveri, spiralde uçtaki yarıçapa göre.
            double UcDeveri(GuzergahParcasi parca, bool giris)
            {
                // IndexOf compares by reference, so the part must be an element of p itself.
                int sira = p.IndexOf(parca);
                switch (parca.Tip)
                {
                    case GuzergahParcaTipi.Kurp:
                        return Kurp(parca.YaricapBaslangic, Kan(sira), Elle(sira))?.Dever ?? 0;
                    case GuzergahParcaTipi.Spiral:
                        // For a spiral, the radius at the requested end decides. The tangent end
                        // (infinite radius) has zero cant.
                        double ucYaricap = giris ? parca.YaricapBaslangic : parca.YaricapBitis;
                        if (double.IsInfinity(ucYaricap)) return 0;
                        int komsu = sira + (giris ? -1 : 1);
                        // If the adjacent curve's radius is within 1% of the spiral's end radius
                        // (5 m at R 500), that curve's own settings and manual value are used, so
                        // spiral and curve agree.
                        if (komsu >= 0 && komsu < p.Count && p[komsu].Tip == GuzergahParcaTipi.Kurp && Math.Abs(p[komsu].YaricapBaslangic - ucYaricap) < 0.01 * ucYaricap)
                            return Kurp(p[komsu].YaricapBaslangic, Kan(komsu), Elle(komsu))?.Dever ?? 0;
                        // Otherwise the spiral end is evaluated with the global settings and no
                        // manual value.
                        return Kurp(ucYaricap, a)?.Dever ?? 0;
                    default:
                        return 0;
                }
            }
            LivreSatiri LkSatir(double bas, double son)
            {
                // Rows between curves take their speed from the callback at their midpoint,
                // falling back to the global Hiz.
                var e = livre?.Invoke((bas + son) / 2);
                bool y = e != null && e.Value > 0;
                return new LivreSatiri { PO1 = bas, PO2 = son, Hiz = y ? e.Value : a.Hiz, ElleGirildi = y };
            }

            // Spiralsiz kurbun rampası komşu doğruyla kurp arasında SpiralsizKurptaOrani'na göre bölünür.
            double spoOran = Math.Max(0, Math.Min(1, a.SpiralsizKurptaOrani));
            // These four arrays hold the length each ramp takes inside a straight or a curve. Only
            // curves next to straights fill them; curves next to spirals ramp along the spiral
            // instead.
            var giden = new double[p.Count];                                                // doğrunun başındaki rampa payı
            var gelen = new double[p.Count];                                                // doğrunun sonundaki rampa payı
            var girisKurptaki = new double[p.Count];                                        // kurbun başındaki rampa payı
            var cikisKurptaki = new double[p.Count];                                        // kurbun sonundaki rampa payı
            for (int i = 0; i < p.Count; i++)
            {
                if (p[i].Tip != GuzergahParcaTipi.Kurp) continue;
                double dev = UcDeveri(p[i], giris: true);
                if (dev <= 0) continue;
                // The required length comes from the curve's own cant and its local settings.
                double gereken = GerekenRampaBoyu(dev, Kan(i));
                // The required length is split by the clamped ratio. Example: 60 m with a ratio of
                // 0.5 puts 30 m on the straight and 30 m inside the curve.
                if (i > 0 && p[i - 1].Tip == GuzergahParcaTipi.Dogru) { gelen[i - 1] = gereken * (1 - spoOran); girisKurptaki[i] = gereken * spoOran; }
                if (i < p.Count - 1 && p[i + 1].Tip == GuzergahParcaTipi.Dogru) { giden[i + 1] = gereken * (1 - spoOran); cikisKurptaki[i] = gereken * spoOran; }
            }
            for (int i = 0; i < p.Count; i++)
            {
                if (p[i].Tip == GuzergahParcaTipi.Dogru)
                {
                    // One straight can carry the exit ramp of the previous curve (giden) and the
                    // entry ramp of the next one (gelen).
                    double hepsi = giden[i] + gelen[i];
                    if (hepsi > p[i].Uzunluk + 1e-9 && hepsi > 0)
                    {
                        // Both shares shrink proportionally. Example: an 80 m straight needing 60
                        // + 40 m gives a factor of 0.8, so 48 m and 32 m.
                        double oran = p[i].Uzunluk / hepsi;
                        sonuc.Uyarilar.Add(new DeverUyarisi { Km = p[i].BaslangicKm, Metin = "Ara doğru (" + S(p[i].Uzunluk, "0.##") + " m) iki dever rampasına yetmiyor (gereken " + S(hepsi, "0.##") + " m); rampalar kısaltıldı" });
                        giden[i] *= oran; gelen[i] *= oran;
                    }
                }
                else if (p[i].Tip == GuzergahParcaTipi.Kurp)
                {
                    // Despite its name, this is the summed in-curve ramp length, not a ratio; it
                    // is scaled to fit the curve the same way.
                    double oran = girisKurptaki[i] + cikisKurptaki[i];
                    if (oran > p[i].Uzunluk + 1e-9)
                    {
                        sonuc.Uyarilar.Add(new DeverUyarisi { Km = p[i].BaslangicKm, Metin = "Kurp (" + S(p[i].Uzunluk, "0.##") + " m) içindeki rampalara yetmiyor; rampalar kısaltıldı" });
                        double o = p[i].Uzunluk / oran; girisKurptaki[i] *= o; cikisKurptaki[i] *= o;
                    }
                }
            }

            // Dever satırları
            var satirlar = sonuc.Satirlar;
            // Cant is rounded to 3 decimals so that Temizle's equality tests catch rows that
            // differ only by float noise.
            void Satir(double km, double dever, string yon) => satirlar.Add(new DeverSatiri { Km = km, Dever = Math.Round(dever, 3), Yon = yon });
            for (int i = 0; i < p.Count; i++)
            {
                var par = p[i];
                string yon = YonMetni(par.Yon);
                switch (par.Tip)
                {
                    case GuzergahParcaTipi.Dogru:
                        // Straights emit zero rows where their ramp shares end. Their "cw" is
                        // provisional, because Temizle later copies the direction from the
                        // following row.
                        Satir(par.BaslangicKm + giden[i], 0, "cw");
                        Satir(par.BitisKm - gelen[i], 0, "cw");
                        break;
                    case GuzergahParcaTipi.Spiral:
                        // Spirals emit their two end values, so cant varies along the spiral
                        // between them.
                        Satir(par.BaslangicKm, UcDeveri(par, giris: true), yon);
                        Satir(par.BitisKm, UcDeveri(par, giris: false), yon);
                        break;
                    default:                                                 // kurp
                        // A curve holds its full cant between the inset points where its in-curve
                        // ramp shares end.
                        double d = UcDeveri(par, giris: true);
                        Satir(par.BaslangicKm + girisKurptaki[i], d, yon);
                        Satir(par.BitisKm - cikisKurptaki[i], d, yon);
                        break;
                }
            }
            // Cleanup runs once, after every part has emitted its rows, because it compares
            // neighbouring rows.
            Temizle(satirlar);

            // Kurp sonuçları, rampa kontrolleri ve en yüksek hızlar
            for (int i = 0; i < p.Count; i++)
            {
                if (p[i].Tip != GuzergahParcaTipi.Kurp || double.IsInfinity(p[i].YaricapBaslangic)) continue;
                var ay = Kan(i);
                var s = Kurp(p[i].YaricapBaslangic, ay, Elle(i));
                // Copies the cached computation into a fresh object, so curves that share a cache
                // entry still get their own location, speed and warning list. L1 and L2 are the
                // adjacent spiral lengths, and TO and TF are their midpoints.
                var k = new DeverKurpSonucu
                {
                    Parca = i,
                    BaslangicKm = p[i].BaslangicKm, BitisKm = p[i].BitisKm,
                    Yaricap = s.Yaricap, Yon = p[i].Yon,
                    DengeDeveri = s.DengeDeveri, EnAz = s.EnAz, EnCok = s.EnCok,
                    Dever = s.Dever, Eksiklik = s.Eksiklik, Fazlalik = s.Fazlalik,
                    Hiz = yerelHiz[i], ElleGirildi = yerelGirdi[i], ElleDever = s.ElleDever,
                    PO1 = po1[i], PF1 = p[i].BaslangicKm, PF2 = p[i].BitisKm, PO2 = po2[i],
                    L1 = p[i].BaslangicKm - po1[i], L2 = po2[i] - p[i].BitisKm,
                    TO = po1[i] + (p[i].BaslangicKm - po1[i]) / 2,
                    TF = po2[i] - (po2[i] - p[i].BitisKm) / 2
                };
                k.Uyarilar.AddRange(s.Uyarilar);
                // Ramps use the in-curve shares and the neighbouring straight shares after the
                // shrinking above.
                k.Giris = Rampa(p, i, true, k.Dever, girisKurptaki[i], i > 0 ? gelen[i - 1] : 0, UcDeveri);
                k.Cikis = Rampa(p, i, false, k.Dever, cikisKurptaki[i], i < p.Count - 1 ? giden[i + 1] : 0, UcDeveri);
                foreach (var (r, ad) in new[] { (k.Giris, "Giriş"), (k.Cikis, "Çıkış") })
                {
                    // Missing ramps, at the ends of the alignment, and ramps with no cant change
                    // are not checked.
                    if (r == null || r.Fark <= 1e-9) continue;
                    // The checks are exclusive: an infinite gradient means an abrupt change;
                    // otherwise gradient is reported before change rate.
                    if (double.IsInfinity(r.Egim)) k.Uyarilar.Add(ad + ": dever " + S(r.Fark) + " mm ani değişiyor (kurplar arasında geçiş eğrisi yok)");
                    else if (ay.EnBuyukRampaEgimi > 0 && r.Egim > ay.EnBuyukRampaEgimi + 1e-6)
                        k.Uyarilar.Add(ad + " rampası eğimi " + S(r.Egim, "0.###") + " mm/m > " + S(ay.EnBuyukRampaEgimi, "0.###") + " mm/m (gereken boy " + S(GerekenRampaBoyu(r.Fark, ay)) + " m)");
                    else if (ay.EnBuyukDeverDegisimi > 0 && r.DegisimHizi(ay.Hiz) > ay.EnBuyukDeverDegisimi + 1e-6)
                        k.Uyarilar.Add(ad + " rampasında değişim hızı " + S(r.DegisimHizi(ay.Hiz)) + " mm/sn > " + S(ay.EnBuyukDeverDegisimi) + " mm/sn (gereken boy " + S(GerekenRampaBoyu(r.Fark, ay)) + " m)");
                }
                // Etkili rampa: rampaların en kısası, rampa yoksa kurbun komşu spiral boylarından kısası.
                var bit = new[] { k.Giris, k.Cikis }.Where(r => r != null && r.Fark > 1e-9 && r.Boy > 1e-9).Select(r => r.Boy).ToList();
                // Ramps of zero length or zero change are skipped. Without any usable ramp, the
                // shorter positive spiral length is used, and 0 if neither exists, which disables
                // both rate limits in EnYuksekHiz.
                double etkiliRampa = bit.Count > 0 ? bit.Min() : Math.Min(k.L1 > 0 ? k.L1 : double.PositiveInfinity, k.L2 > 0 ? k.L2 : double.PositiveInfinity);
                if (double.IsInfinity(etkiliRampa)) etkiliRampa = 0;
                // Both speed limits use the limit values from the global settings, not the curve's
                // local settings.
                k.VmaxUic = EnYuksekHiz(k.Yaricap, k.Dever, etkiliRampa, a.UicEksiklik, a.UicDeverDegisimi, a.UicEksiklikDegisimi, a.HizAdimi);
                k.VmaxEn = EnYuksekHiz(k.Yaricap, k.Dever, etkiliRampa, a.EnEksiklik, a.EnDeverDegisimi, a.EnEksiklikDegisimi, a.HizAdimi);
                // Only the limit from the second parameter set produces a warning against the
                // local speed.
                if (k.Hiz > k.VmaxEn + 1e-6)
                    k.Uyarilar.Add("Livre hızı " + S(k.Hiz, "0") + " km/sa > EN'e göre en yüksek hız " + S(k.VmaxEn, "0") + " km/sa");
                sonuc.Kurplar.Add(k);
                sonuc.Uyarilar.AddRange(k.Uyarilar.Select(m => new DeverUyarisi { Km = k.BaslangicKm, Metin = m }));
            }

            // Ters kurplar arada doğru ya da spiral olmadan birleşiyorsa uyarı
            for (int i = 1; i < p.Count; i++)
            {
                // Adjacent curves turning opposite ways produce a warning at the joint.
                if (p[i - 1].Tip == GuzergahParcaTipi.Kurp && p[i].Tip == GuzergahParcaTipi.Kurp && p[i - 1].Yon != p[i].Yon)
                    sonuc.Uyarilar.Add(new DeverUyarisi { Km = p[i].BaslangicKm, Metin = "Ters kurplar arada doğru ya da spiral olmadan birleşiyor; dever yönü ani değişiyor" });
            }

            // Livre satırları: kurplar ve aralarındaki bölümler, düşey geometriden eğimleriyle
            {
                // Despite its name, this holds a km cursor that walks from the alignment start
                // through the curves.
                double ayYaricap = g.BaslangicKm;
                foreach (var k in sonuc.Kurplar)
                {
                    // Gaps longer than 1 mm between the cursor and the next curve's PO1 become
                    // plain speed rows.
                    if (k.PO1 - ayYaricap > 0.001) sonuc.LivreSatirlari.Add(LkSatir(ayYaricap, k.PO1));
                    sonuc.LivreSatirlari.Add(new LivreSatiri { Kurp = k, PO1 = k.PO1, PO2 = k.PO2, Hiz = k.Hiz, ElleGirildi = k.ElleGirildi });
                    // Max keeps the cursor from moving backwards when PO ranges overlap.
                    ayYaricap = Math.Max(ayYaricap, k.PO2);
                }
                if (g.BitisKm - ayYaricap > 0.001) sonuc.LivreSatirlari.Add(LkSatir(ayYaricap, g.BitisKm));
                foreach (var l in sonuc.LivreSatirlari)
                {
                    double? kota1 = DuseyGeometri.KotAl(g.Dusey, l.PO1), kota2 = DuseyGeometri.KotAl(g.Dusey, l.PO2);
                    // Grade in per mille between the row ends. Example: levels 100.0 and 101.5 m
                    // over 500 m give 3‰. The distance guard avoids dividing by zero.
                    if (kota1 != null && kota2 != null && l.Mesafe > 1e-6) l.Egim = (kota2.Value - kota1.Value) / l.Mesafe * 1000;
                }
                // OrderBy is stable, so warnings at the same km keep their insertion order.
                var kurpUyarilari = sonuc.Uyarilar.OrderBy(u => u.Km).ToList();                 // uyarılar km sırasına
                sonuc.Uyarilar.Clear();
                sonuc.Uyarilar.AddRange(kurpUyarilari);
            }
            return sonuc;
        }

        // ==========================================================================================  KARAYOLU  ==

        /// <summary>Karayolu hesap deveri: en küçük yarıçapa oranla doğrusal ya da parabolik.</summary>
        public static double KarayoluHesapDeveri(double yaricap, KarayoluDeverAyarlari a)
        {
            if (double.IsInfinity(yaricap) || yaricap <= 0) return 0;
            // The ratio is capped at 1, so radii below the minimum still get at most EnBuyukDever.
            // Example: Rmin 200 and R 400 give 0.5, so a maximum of 8 yields 4 when linear and
            // 8·(1 − 0.25) = 6 when parabolic.
            double oran = Math.Min(1, a.EnKucukYaricap / yaricap);
            if (a.Yontem == KarayoluDeverYontemi.Dogrusal) return a.EnBuyukDever * oran;
            return a.EnBuyukDever * (2 * oran - oran * oran);
        }

        /// <summary>
        /// The outer edge is the left side on a right turn and the right side on a left turn;
        /// slopes are rounded to 4 decimals.
        /// </summary>
        private static DeverSatiri KSatir(KNokta n, KarayoluKurpSonucu k)
        {
            bool sag = k.Yon == DonusYonu.Sag;
            return new DeverSatiri { Km = n.Km, SolEgim = Math.Round(sag ? n.Dis : n.Ic, 4), SagEgim = Math.Round(sag ? n.Ic : n.Dis, 4), Yon = YonMetni(k.Yon), Nokta = n.Ad };
        }

        /// <summary>Karayolu dever hesabı: her kurbun deveri, NB/DB/TB/TD geçiş noktaları ve kenar eğimi satırları.</summary>
        public static DeverHesapSonucu Karayolu(GuzergahNesnesi g, KarayoluDeverAyarlari a)
        {
            var sonuc = new DeverHesapSonucu();
            var p = g?.Parcalar;
            if (p == null || p.Count == 0) return sonuc;

            // The absolute value is used, so the sign of the configured crown does not matter;
            // crown slopes appear as −nb.
            double nb = Math.Abs(a.NormalBombe);
            double dogrudaOran = Math.Max(0, Math.Min(1, a.SpiralsizDogrudaOrani));
            // Pairs each part with its index so that curve results can find their neighbours
            // again.
            foreach (var (par, i) in p.Select((x, sira) => (x, sira)))
            {
                if (par.Tip != GuzergahParcaTipi.Kurp || double.IsInfinity(par.YaricapBaslangic)) continue;
                var k = new KarayoluKurpSonucu { Parca = i, BaslangicKm = par.BaslangicKm, BitisKm = par.BitisKm, Yaricap = par.YaricapBaslangic, Yon = par.Yon, HesapDeveri = KarayoluHesapDeveri(par.YaricapBaslangic, a) };
                if (par.YaricapBaslangic < a.EnKucukYaricap - 1e-6)
                    k.Uyarilar.Add("R " + S(k.Yaricap, "0.##") + " m < en küçük yarıçap " + S(a.EnKucukYaricap, "0") + " m");
                // Below the crown threshold the curve stays at normal crown with no
                // superelevation. Below the crown value, the whole section is tilted to reverse
                // crown, so Dever equals nb.
                if (k.HesapDeveri < a.NormalBombeSiniri) k.Durum = "NB";
                else if (k.HesapDeveri < nb) { k.Durum = "TB"; k.Dever = nb; }
                else
                {
                    k.Durum = "Dever";
                    // Rounds up to the step, then clamps to [nb, EnBuyukDever]. Example: 5.3 with
                    // a 0.5 step gives 5.5.
                    double yuvarlak = a.YuvarlamaAdimi > 0 ? Math.Ceiling(k.HesapDeveri / a.YuvarlamaAdimi - 1e-9) * a.YuvarlamaAdimi : k.HesapDeveri;
                    k.Dever = Math.Max(nb, Math.Min(a.EnBuyukDever, yuvarlak));
                }
                // Only curves with superelevation get a required runoff length; normal-crown
                // curves keep Dever unset and are skipped below.
                if (k.Dever > 0) k.GerekenRampa = a.GerekenRampaBoyu(k.Dever);
                sonuc.KarayoluKurplari.Add(k);
            }

            var deverli = sonuc.KarayoluKurplari.Where(k => k.Dever > 0).ToList();
            var giris = new Dictionary<KarayoluKurpSonucu, KNokta[]>();
            var cikis = new Dictionary<KarayoluKurpSonucu, KNokta[]>();
            var dogrudanGiris = new HashSet<KarayoluKurpSonucu>();
            var dogrudanCikis = new HashSet<KarayoluKurpSonucu>();
            foreach (var t in deverli)
            {
                // The arrays built below are always in increasing km order: entry NB, DB, TB, TD,
                // and exit reversed as TD, TB, DB, NB.
                double tamDever = t.Dever;
                // NB → DB → TB → TD noktaları (çıkışta ters sırada)
                KNokta[] Noktalar(double db, double boy, bool girisMi)
                {
                    // The outer edge rotates linearly from 0 at DB to the full value at TD,
                    // reaching nb at distance c. Example: nb 2.5, full 7 and length 70 give c =
                    // 25, so NB is 25 before DB and TB is 25 after.
                    double c = nb / tamDever * boy;
                    int yon = girisMi ? 1 : -1;
                    var dizi = new[]
                    {
                        new KNokta { Ad = "NB", Km = db - yon * c, Dis = -nb, Ic = -nb },
                        new KNokta { Ad = "DB", Km = db, Dis = 0, Ic = -nb },
                        new KNokta { Ad = "TB", Km = db + yon * c, Dis = nb, Ic = -nb },
                        new KNokta { Ad = "TD", Km = db + yon * boy, Dis = tamDever, Ic = -tamDever }
                    };
                    return girisMi ? dizi : Enumerable.Reverse(dizi).ToArray();
                }

                foreach (bool girisMi in new[] { true, false })
                {
                    // Each end looks at its immediate neighbour part.
                    int komsu = girisMi ? t.Parca - 1 : t.Parca + 1;
                    var an = komsu >= 0 && komsu < p.Count ? p[komsu] : null;
                    double uc = girisMi ? t.BaslangicKm : t.BitisKm;
                    int isaret = girisMi ? 1 : -1;
                    KNokta[] noktalar;
                    string tur;
                    double boy;
                    // A spiral that meets a straight at its far end carries the whole runoff from
                    // DB at the spiral's far end to TD at the curve end. A spiral shorter than
                    // required only causes a warning.
                    if (an != null && an.Tip == GuzergahParcaTipi.Spiral && double.IsInfinity(girisMi ? an.YaricapBaslangic : an.YaricapBitis))
                    {
                        tur = "Spiral";
                        boy = an.Uzunluk;
                        noktalar = Noktalar(uc - isaret * boy, boy, girisMi);
                        if (boy < t.GerekenRampa - 1e-6)
                            t.Uyarilar.Add((girisMi ? "Giriş" : "Çıkış") + " spirali (" + S(boy, "0.##") + " m) rampaya kısa: göreli eğim %" + S(a.GercekGoreliEgim(tamDever, boy), "0.###") + " > %" + S(a.GoreliEgim, "0.###") + " (gereken " + S(t.GerekenRampa, "0.#") + " m)");
                    }
                    else if (an == null || an.Tip == GuzergahParcaTipi.Dogru)
                    {
                        // On a straight, or at the alignment end, the required length is placed
                        // with a fraction dogrudaOran before the curve end and the rest inside the
                        // curve.
                        tur = "Doğruda";
                        boy = t.GerekenRampa;
                        noktalar = Noktalar(uc - isaret * boy * dogrudaOran, boy, girisMi);
                    }
                    else
                    {
                        // Next to another curve or a curve-to-curve spiral, only a TD point sits
                        // at the curve end, and the curve is marked so that the joining logic
                        // below connects TD to TD directly.
                        tur = "Doğrudan";
                        boy = 0;
                        noktalar = new[] { new KNokta { Ad = "TD", Km = uc, Dis = tamDever, Ic = -tamDever } };
                        (girisMi ? dogrudanGiris : dogrudanCikis).Add(t);
                    }

                    if (girisMi) { giris[t] = noktalar; t.GirisTuru = tur; t.GirisRampasi = boy; }
                    else { cikis[t] = noktalar; t.CikisTuru = tur; t.CikisRampasi = boy; }
                }

                // Full superelevation spans from the entry's last point to the exit's first point.
                double tamBas = giris[t][giris[t].Length - 1].Km, tamSon = cikis[t][0].Km;
                if (tamBas > tamSon + 1e-6)
                {
                    double orta = (t.BaslangicKm + t.BitisKm) / 2;
                    t.Uyarilar.Add("Kurp (" + S(t.BitisKm - t.BaslangicKm, "0.##") + " m) tam dever bölümüne yetmiyor; tam dever kurp ortasında");
                    // If the inner runoffs overlap, both TD points move to the curve midpoint.
                    // These are array elements, so the stored structs change.
                    giris[t][giris[t].Length - 1].Km = orta;
                    cikis[t][0].Km = orta;
                }
                // Only the km values are published on the result; the slopes stay internal.
                t.GirisNoktalari = giris[t].Select(n => n.Km).ToArray();
                t.CikisNoktalari = cikis[t].Select(n => n.Km).ToArray();
            }

            var satirlar = sonuc.Satirlar;
            void Ekle(KNokta n, KarayoluKurpSonucu k) => satirlar.Add(KSatir(n, k));
            void Uyar(double km, string metin) => sonuc.Uyarilar.Add(new DeverUyarisi { Km = km, Metin = metin });
            // KNokta is a struct, so this returns a copy; changing it does not alter the stored
            // arrays.
            KNokta TamDeverUcu(KarayoluKurpSonucu k, bool girisMi) => girisMi ? giris[k][giris[k].Length - 1] : cikis[k][0];
            // True when both edges sit at normal crown (−nb).
            bool NormalBombede(DeverSatiri s) => Math.Abs(s.SolEgim + nb) < 1e-9 && Math.Abs(s.SagEgim + nb) < 1e-9;

            // Rows open at the alignment start at normal crown, taking the direction of the first
            // superelevated curve, or "cw" if there is none.
            satirlar.Add(new DeverSatiri { Km = g.BaslangicKm, SolEgim = -nb, SagEgim = -nb, Yon = deverli.Count > 0 ? YonMetni(deverli[0].Yon) : "cw", Nokta = "NB" });
            for (int sira = 0; sira < deverli.Count; sira++)
            {
                var k = deverli[sira];
                var onceki = sira > 0 ? deverli[sira - 1] : null;
                if (onceki == null)
                {
                    foreach (var n in giris[k]) Ekle(n, k);
                }
                else
                {
                    bool arada = false;                                       // arada doğru ya da kurp var mı
                    // Scans only the parts strictly between the two curves; spirals alone do not
                    // count.
                    for (int x = onceki.Parca + 1; x < k.Parca; x++)
                        if (p[x].Tip == GuzergahParcaTipi.Dogru || p[x].Tip == GuzergahParcaTipi.Kurp) arada = true;
                    var oCikis = cikis[onceki];
                    var kGiris = giris[k];
                    bool ayniYon = onceki.Yon == k.Yon;
                    // Full return to crown: there is a straight or curve between, neither side
                    // joins directly, and the previous exit's NB (index 3) lies no later than the
                    // next entry's NB.
                    if (arada && !dogrudanCikis.Contains(onceki) && !dogrudanGiris.Contains(k) && oCikis[3].Km <= kGiris[0].Km + 1e-6)
                    {
                        foreach (var n in oCikis) Ekle(n, onceki);
                        foreach (var n in kGiris) Ekle(n, k);
                    }
                    else if (arada && ayniYon && oCikis.Length == 4 && kGiris.Length == 4)
                    {
                        // Same direction with too little room: crown is not restored. Only the
                        // exit TD, the TB points and the entry TD are kept, so the section stays
                        // at reverse crown in between.
                        Ekle(oCikis[0], onceki);
                        if (oCikis[1].Km <= kGiris[2].Km + 1e-6)
                        {
                            Ekle(oCikis[1], onceki);
                            Ekle(kGiris[2], k);
                        }
                        else
                        {
                            // The struct copy is moved to the midpoint of the two TB kms, clamped
                            // between the exit TD and the entry TD, and is emitted with the next
                            // curve's direction.
                            var orta = oCikis[1];
                            orta.Km = Math.Max(oCikis[0].Km, Math.Min(kGiris[3].Km, (oCikis[1].Km + kGiris[2].Km) / 2));
                            Ekle(orta, k);
                        }
                        Ekle(kGiris[3], k);
                        Uyar(oCikis[0].Km, "Aynı yönlü kurplar arasındaki doğru normal bombeye dönmeye yetmiyor; ters bombe korundu");
                    }
                    else
                    {
                        // Direct joint between the two full-superelevation ends. If the ends
                        // overlap, both copies meet at their midpoint; the stored arrays are not
                        // changed.
                        var bitis = TamDeverUcu(onceki, false);
                        var baslangic = TamDeverUcu(k, true);
                        if (bitis.Km > baslangic.Km)
                        {
                            double orta = (bitis.Km + baslangic.Km) / 2;
                            bitis.Km = baslangic.Km = orta;
                        }
                        Ekle(bitis, onceki);
                        if (!ayniYon)
                        {
                            double d1 = onceki.Yon == DonusYonu.Sol ? -onceki.Dever : onceki.Dever;
                            double d2 = k.Yon == DonusYonu.Sol ? -k.Dever : k.Dever;
                            // Signed values, with left negative, give a linear zero crossing.
                            // Example: ends at 100 and 160 with +6 and −4 give 100 + 60·6/10 =
                            // 136. The denominator is not zero, because every curve here has Dever
                            // above 0 and the signs differ.
                            double sifirKm = bitis.Km + (baslangic.Km - bitis.Km) * d1 / (d1 - d2);
                            satirlar.Add(new DeverSatiri { Km = sifirKm, SolEgim = 0, SagEgim = 0, Yon = YonMetni(k.Yon), Nokta = "0" });
                            if (arada) Uyar(bitis.Km, "Ters kurplar arasındaki doğru normal bombeye dönmeye yetmiyor; kesit doğrudan döndürüldü");
                        }
                        Ekle(baslangic, k);
                        // The change across the joint is the difference for same-direction curves
                        // and the sum for reversing curves.
                        double fark = ayniYon ? Math.Abs(onceki.Dever - k.Dever) : onceki.Dever + k.Dever;
                        // The relative edge slope comes from the settings for this change over the
                        // joint length. An infinite value means a zero-length joint and is
                        // reported as an abrupt change.
                        double goreli = a.GercekGoreliEgim(fark, baslangic.Km - bitis.Km);
                        if (a.GoreliEgim > 0 && fark > 1e-9 && goreli > a.GoreliEgim + 1e-6)
                            Uyar(bitis.Km, "Kurplar arası geçişte göreli kenar eğimi " + (double.IsInfinity(goreli) ? "sonsuz (ani değişim)" : "%" + S(goreli, "0.###")) + " > %" + S(a.GoreliEgim, "0.###"));
                    }
                }
            }
            // The last superelevated curve always returns to crown through its full exit sequence.
            if (deverli.Count > 0)
            {
                var son = deverli[deverli.Count - 1];
                foreach (var n in cikis[son]) Ekle(n, son);
            }
            // Rows close at the alignment end at normal crown, with the last curve's direction.
            satirlar.Add(new DeverSatiri { Km = g.BitisKm, SolEgim = -nb, SagEgim = -nb, Yon = deverli.Count > 0 ? YonMetni(deverli[deverli.Count - 1].Yon) : "cw", Nokta = "NB" });

            // Güzergah dışına taşanlar uca çekilir, km'ler artan sırada tutulur.
            for (int x = 0; x < satirlar.Count; x++)
            {
                // Rows outside the alignment are clamped to the nearest end with a warning.
                if (satirlar[x].Km < g.BaslangicKm || satirlar[x].Km > g.BitisKm)
                {
                    Uyar(satirlar[x].Km, "Dever geçişi güzergahın dışına taşıyor (" + satirlar[x].Nokta + "); uca çekildi");
                    satirlar[x].Km = Math.Max(g.BaslangicKm, Math.Min(g.BitisKm, satirlar[x].Km));
                }
                // Any row lying before its predecessor is pulled forward to it, so kms never
                // decrease.
                if (x > 0 && satirlar[x].Km < satirlar[x - 1].Km) satirlar[x].Km = satirlar[x - 1].Km;
            }
            // Aynı yerdeki aynı satırlar ve normal bombe arasındaki normal bombe satırları atılır.
            for (int x = satirlar.Count - 1; x > 0; x--)
            {
                var s1 = satirlar[x];
                var s0 = satirlar[x - 1];
                // Runs backwards so that removals do not shift the rows still to be checked; a row
                // is dropped when its km and both slopes match the previous row.
                if (Math.Abs(s1.Km - s0.Km) < 1e-6 && Math.Abs(s1.SolEgim - s0.SolEgim) < 1e-9 && Math.Abs(s1.SagEgim - s0.SagEgim) < 1e-9)
                    satirlar.RemoveAt(x);
            }
            // A normal-crown row with normal-crown neighbours on both sides is dropped. The first
            // and last rows are always kept.
            for (int x = satirlar.Count - 2; x > 0; x--)
                if (NormalBombede(satirlar[x - 1]) && NormalBombede(satirlar[x]) && NormalBombede(satirlar[x + 1])) satirlar.RemoveAt(x);

            // Curve warnings are attached at their curve start before the stable km sort.
            foreach (var k in sonuc.KarayoluKurplari)
                sonuc.Uyarilar.AddRange(k.Uyarilar.Select(m => new DeverUyarisi { Km = k.BaslangicKm, Metin = m }));
            var sirali = sonuc.Uyarilar.OrderBy(u => u.Km).ToList();
            sonuc.Uyarilar.Clear();
            sonuc.Uyarilar.AddRange(sirali);
            return sonuc;
        }

        /// <summary>Kurbun giriş ya da çıkış rampası: komşu doğruysa doğrudaki ve kurptaki paylarla,
        /// spiralse spiral boyunca, kurpsa kurplar arasında ani değişim.</summary>
        private static DeverRampasi Rampa(List<GuzergahParcasi> p, int i, bool giris, double h, double kurptaki, double dogrudaki, Func<GuzergahParcasi, bool, double> ucDeveri)
        {
            // Returns null at the alignment ends. Fark is the absolute change in superelevation
            // across the ramp; for the other curve, a different direction flips the sign.
            var el = p[i];
            int komsu = giris ? i - 1 : i + 1;
            var qk = komsu >= 0 && komsu < p.Count ? p[komsu] : null;
            if (qk == null) return null;
            switch (qk.Tip)
            {
                case GuzergahParcaTipi.Dogru:
                    if (!giris) return new DeverRampasi { Tur = "Doğruda", BaslangicKm = el.BitisKm - kurptaki, BitisKm = el.BitisKm + dogrudaki, Fark = h };
                    return new DeverRampasi { Tur = "Doğruda", BaslangicKm = el.BaslangicKm - dogrudaki, BitisKm = el.BaslangicKm + kurptaki, Fark = h };
                case GuzergahParcaTipi.Spiral:
                    double d = ucDeveri.Invoke(qk, giris);
                    // The spiral spans its whole length. Example: h 100 with a same-direction end
                    // value of 40 gives 60; an opposite direction gives 140.
                    return new DeverRampasi { Tur = "Spiral", BaslangicKm = qk.BaslangicKm, BitisKm = qk.BitisKm, Fark = Math.Abs(h - (qk.Yon == el.Yon ? d : -d)) };
                default:                                                       // kurp
                    double q = ucDeveri.Invoke(qk, !giris);
                    double km = giris ? el.BaslangicKm : el.BitisKm;
                    // The curve-to-curve case has zero length at the joint, which the caller
                    // reports as abrupt.
                    return new DeverRampasi { Tur = "Ani", BaslangicKm = km, BitisKm = km, Fark = Math.Abs(h - (qk.Yon == el.Yon ? q : -q)) };
            }
        }

        /// <summary>Yinelenen ve sıfır dever arasında kalan satırları atar; sıfır satırların yönü sonrakinden alınır.</summary>
        private static void Temizle(List<DeverSatiri> s)
        {
            // aynı km ve deverdeki satırlar
            for (int i = s.Count - 1; i > 0; i--)
                if (Math.Abs(s[i].Km - s[i - 1].Km) < 1e-9 && Math.Abs(s[i].Dever - s[i - 1].Dever) < 1e-9)
                    if (s[i].Yon == s[i - 1].Yon || s[i].Dever == 0)
                    {
                        // Runs backwards over rows at the same km and value. Same direction: the
                        // later duplicate is dropped. Zero value: the earlier row takes the later
                        // direction, and the later row is dropped. Rows between two zero rows are
                        // removed next, and any remaining zero row finally takes the direction of
                        // the row after it, which replaces the provisional "cw" from straights.
                        if (s[i].Dever == 0) s[i - 1].Yon = s[i].Yon;
                        s.RemoveAt(i);
                    }
            // iki sıfır arasında kalan sıfır noktalar
            for (int i = s.Count - 2; i > 0; i--)
                if (s[i].Dever == 0 && s[i - 1].Dever == 0 && s[i + 1].Dever == 0) s.RemoveAt(i);
            // sıfır noktanın yönü sonrakinden
            for (int i = 0; i < s.Count - 1; i++)
                if (s[i].Dever == 0) s[i].Yon = s[i + 1].Yon;
        }

        /// <summary>
        /// Shared by S so that every formatted number ignores the current culture.
        /// </summary>
        private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>
        /// Transition point on a road curve. Dis and Ic are the outer and inner edge slopes. As a
        /// value type, copies taken from the arrays must be written back to change them.
        /// </summary>
        private struct KNokta
        {
            public string Ad;
            public double Km;
            public double Dis;
            public double Ic;
        }
    }
}
