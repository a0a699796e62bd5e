/*
 * Represents an editable polyline in which every vertex carries its own elevation in Z. It builds
 * on CokluDogruNesnesi: derived values such as end elevations, extreme elevations, 3D length and
 * steepest grade are computed from the vertex list each time they are read. Segment length,
 * cumulative distance, grade and sampled path points all go through ParcaUclari and the base point
 * list. GuzergahtanOlustur samples an alignment's chosen profile into one or more feature lines.
 * Drawing adds a marker on the highlighted vertex, and grips move vertices only in plan.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Düzenlenebilir FeatureLine (çok köşeli, köşe başına kot).
    /// Kot: köşelerin Z değeri.
    /// </summary>
    public class FeatureLineNesnesi : CokluDogruNesnesi, ITutamacli
    {
        public FeatureLineNesnesi() { }

        /// <summary>
        /// Fixed type label shown read-only in the property panel.
        /// </summary>
        [DisplayName("Tip"), ReadOnly(true)]
        public override string Tip => "Feature Line";

        [DisplayName("Ad")] public string Ad { get; set; } = "";

        /// <summary>Temel sınıfın kotu; özellikler panelinde gösterilmez.</summary>
        [Browsable(false)]
        public double Kot { get => base.Kot; set => base.Kot = value; }
        [Browsable(false)]
        public string AlanAdi { get => base.AlanAdi; set => base.AlanAdi = value; }

        [DisplayName("Başlangıç Kotu"), TypeConverter(typeof(OndalikDegerConverter))]
        public double BaslangicKotu
        {
            // With no vertices the getter returns 0 and the setter does nothing; with one vertex
            // the start and end elevations are the same Z.
            get => Koseler.Count > 0 ? Koseler[0].Z : 0;
            set { if (Koseler.Count > 0) Koseler[0].Z = value; }
        }

        [DisplayName("Bitiş Kotu"), TypeConverter(typeof(OndalikDegerConverter))]
        public double BitisKotu
        {
            get => Koseler.Count > 0 ? Koseler[Koseler.Count - 1].Z : 0;
            set { if (Koseler.Count > 0) Koseler[Koseler.Count - 1].Z = value; }
        }

        /// <summary>
        /// The Count guard is needed because Min and Max throw on an empty sequence.
        /// </summary>
        [DisplayName("En Düşük Kot"), TypeConverter(typeof(OndalikDegerConverter))]
        public double EnDusukKot => Koseler.Count > 0 ? Koseler.Min(k => k.Z) : 0;

        [DisplayName("En Yüksek Kot"), TypeConverter(typeof(OndalikDegerConverter))]
        public double EnYuksekKot => Koseler.Count > 0 ? Koseler.Max(k => k.Z) : 0;

        [DisplayName("3B Uzunluk"), TypeConverter(typeof(OndalikDegerConverter))]
        public double Uzunluk3B
        {
            get
            {
                // For a closed line the first point is appended again so the closing segment is
                // counted. Each step adds the full 3D distance, e.g. (0,0,0) to (3,4,12) adds 13.
                var n = Noktalar(72);
                if (Kapali && n.Count > 1) n.Add(n[0]);
                double toplam = 0;
                for (int i = 0; i + 1 < n.Count; i++)
                {
                    double dx = n[i + 1][0] - n[i][0], dy = n[i + 1][1] - n[i][1], dz = n[i + 1][2] - n[i][2];
                    toplam += Math.Sqrt(dx * dx + dy * dy + dz * dz);
                }
                return toplam;
            }
        }

        [DisplayName("En Büyük Eğim (%)"), TypeConverter(typeof(OndalikDegerConverter))]
        public double EnBuyukEgim
        {
            get
            {
                // Keeps the signed grade with the largest magnitude, so grades 2 and -5 give -5.
                // Zero-length segments give NaN and are skipped, and an empty line gives 0.
                double en = 0;
                for (int i = 0; i < ParcaSayisi; i++)
                {
                    double e = Egim(i);
                    if (!double.IsNaN(e) && Math.Abs(e) > Math.Abs(en)) en = e;
                }
                return en;
            }
        }

        /// <summary>Ekranda vurgulanacak köşe indeksi + 1 (0 = yok). Kaydedilmez.</summary>
        [NonSerialized] private int _vurguluKoseArti1;
        /// <summary>
        /// The field stores index + 1 so that its default of 0 reads back as -1, meaning no
        /// highlighted vertex.
        /// </summary>
        [Browsable(false)]
        public int VurguluKose { get => _vurguluKoseArti1 - 1; set => _vurguluKoseArti1 = value + 1; }

        #region Coğrafi hesaplar

        /// <summary>Parçanın düzlemsel uzunluğu (bulge varsa yay boyu).</summary>
        public double ParcaUzunlugu(int i)
        {
            // The segment's bulge is read from its start vertex a. A near-zero bulge or a zero
            // chord returns the straight plan distance; otherwise the arc length is radius times
            // the absolute swept angle.
            ParcaUclari(i, out var a, out var b);
            double duz = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
            if (Math.Abs(a.Bulge) < 1e-9 || duz < 1e-12) return duz;
            // yay: r·|θ|
            YayBilgisi(a, b, out _, out _, out double r, out _, out double theta);
            return r * Math.Abs(theta);
        }

        /// <summary>Başlangıçtan her köşeye kadar kümülatif düzlemsel mesafe.</summary>
        public double[] Mesafeler()
        {
            // m[0] stays 0, and each later entry adds the preceding segment, so segments of 3 and
            // 4 give [0, 3, 7]. The closing segment of a closed line is not included, and an empty
            // line gives an empty array.
            var m = new double[Koseler.Count];
            for (int i = 1; i < Koseler.Count; i++) m[i] = m[i - 1] + ParcaUzunlugu(i - 1);
            return m;
        }

        /// <summary>Parçanın eğimi (%) = ΔZ / düzlemsel_uzunluk × 100.</summary>
        public double Egim(int i)
        {
            // Out-of-range indexes and segments shorter than 1e-9 return NaN. A rise of 1.5 over a
            // 50 plan length gives 3.
            if (i < 0 || i >= ParcaSayisi) return double.NaN;
            ParcaUclari(i, out var a, out var b);
            double ll = ParcaUzunlugu(i);
            return ll < 1e-9 ? double.NaN : (b.Z - a.Z) / ll * 100.0;
        }

        /// <summary>
        /// Seçilen yönteme göre kot: eğim (%), kot farkı, yüzey kotu veya doğrudan kot değeri.
        /// </summary>
        public static double KotHesapla(KotYontemi yontem, double oncekiKot, double yatayMesafe, double deger, YuzeyNesnesi yuzey, double x, double y)
        {
            // With Egim, previous 100, grade 2 and distance 50 give 101. Yuzey falls back to the
            // previous elevation when no surface is given. Every other method value returns deger
            // unchanged.
            switch (yontem)
            {
                case KotYontemi.Egim: return oncekiKot + (deger / 100.0) * yatayMesafe;
                case KotYontemi.KotFarki: return oncekiKot + deger;
                case KotYontemi.Yuzey: return yuzey != null ? yuzey.UcgenKotu(x, y) : oncekiKot;
                default: return deger; // KotYontemi.Kot
            }
        }

        /// <summary>Yol örnekleri: (kümülatif mesafe, X, Y, Z).</summary>
        public List<double[]> YolOrnekleri(double adim)
        {
            // Distances are planar and cumulative, but Z is interpolated linearly. A segment of 10
            // with step 3 splits into 4 pieces of 2.5. A step of 0 or less yields only each
            // segment's end point.
            var pl = Noktalar(72);
            if (Kapali && pl.Count > 1) pl.Add(pl[0]);
            var sonuc = new List<double[]>();
            if (pl.Count == 0) return sonuc;
            double toplam = 0;
            sonuc.Add(new[] { 0.0, pl[0][0], pl[0][1], pl[0][2] });
            for (int i = 0; i + 1 < pl.Count; i++)
            {
                var a = pl[i]; var b = pl[i + 1];
                double d = Math.Sqrt((b[0] - a[0]) * (b[0] - a[0]) + (b[1] - a[1]) * (b[1] - a[1]));
                int seg = adim > 0 ? Math.Max(1, (int)Math.Ceiling(d / adim)) : 1;
                for (int j = 1; j <= seg; j++)
                {
                    double t = (double)j / seg;
                    sonuc.Add(new[] { toplam + d * t, a[0] + (b[0] - a[0]) * t, a[1] + (b[1] - a[1]) * t, a[2] + (b[2] - a[2]) * t });
                }
                toplam += d;
            }
            return sonuc;
        }
        #endregion

        #region Güzergahtan otomatik FeatureLine

        /// <summary>
        /// Güzergahın seçilen profilinden FeatureLine'lar üretir: 0 = düşey (proje), sonrakiler yüzey boykesitleri.
        /// Kotu olmayan aralıklarda hat kesilir ve sonrasında yeni bir FeatureLine başlar.
        /// </summary>
        public static List<FeatureLineNesnesi> GuzergahtanOlustur(GuzergahNesnesi guzergah, int profilSirasi, double aralik)
        {
            // The alignment is recalculated first so its parts, vertical and profile data are
            // current. Index 0 means the vertical profile when it has at least two points;
            // otherwise indexes map straight onto Boykesitler. An out-of-range index leaves every
            // elevation at 0.
            guzergah.Hesapla();
            bool duseyVar = guzergah.Dusey.Count >= 2;
            int profilSayisi = (duseyVar ? 1 : 0) + guzergah.Boykesitler.Count;

            YuzeyBoykesiti boykesit = null;
            Func<double, double> kotFonksiyonu = _ => 0;
            if (profilSirasi >= 0 && profilSirasi < profilSayisi)
            {
                if (duseyVar && profilSirasi == 0)
                    kotFonksiyonu = km => DuseyGeometri.KotAl(guzergah.Dusey, km) ?? double.NaN;
                else
                {
                    boykesit = guzergah.Boykesitler[profilSirasi - (duseyVar ? 1 : 0)];
                    kotFonksiyonu = boykesit.KotAl;
                }
            }

            // Örnek km'leri: başlangıç/bitiş, parça sınırları, spiral içi ve eşit adımlı noktalar, profil kırıkları.
            double bas = guzergah.BaslangicKm, bit = guzergah.BitisKm;
            var kma = new List<double> { bas, bit };
            foreach (var p in guzergah.Parcalar)
            {
                kma.Add(p.BaslangicKm); kma.Add(p.BitisKm);
                if (p.Tip == GuzergahParcaTipi.Spiral)
                    for (double k = p.BaslangicKm; k < p.BitisKm; k += Math.Min(aralik, 2.0))
                        kma.Add(k);
            }
            // Adds multiples of aralik inside the range, e.g. start 12 with aralik 5 gives 15, 20
            // and so on.
            for (double k = Math.Ceiling(bas / aralik) * aralik; k < bit; k += aralik) kma.Add(k);
            if (duseyVar && profilSirasi == 0)
                for (int i = 0; i < guzergah.Dusey.Count; i++)
                {
                    kma.Add(guzergah.Dusey[i].Km);
                    // Samples each vertical curve from half its length before the break to half
                    // after. The step is an eighth of the curve length, held between 0.5 and
                    // aralik.
                    double kurpYarisi = DuseyGeometri.KurpBoyu(guzergah.Dusey, i) / 2;
                    if (kurpYarisi > 0) for (double k = guzergah.Dusey[i].Km - kurpYarisi; k <= guzergah.Dusey[i].Km + kurpYarisi + 1e-9; k += Math.Max(0.5, Math.Min(aralik, 2 * kurpYarisi / 8.0)))
                        kma.Add(k);
                }
            else if (boykesit != null) kma.AddRange(boykesit.Noktalar.Select(p => p[0]));

            // Sıralı km'ler; 0.0001'den yakın ardışık noktalar tek sayılır.
            var siraliKm = kma.Where(k => k >= bas - 1e-9 && k <= bit + 1e-9).OrderBy(k => k);
            // Points outside the start–end range, allowing 1e-9, are dropped. A sorted km is kept
            // only if it lies more than 0.0001 past the last kept one.
            var anlikKm = new List<double>();
            foreach (double k in siraliKm)
                if (anlikKm.Count == 0 || k - anlikKm[anlikKm.Count - 1] > 0.0001) anlikKm.Add(k);
            var sonuc = new List<FeatureLineNesnesi>();
            FeatureLineNesnesi aktif = null;
            double oncekiKm = double.NaN;
            foreach (double k in anlikKm)
            {
                // A NaN elevation or a failed position ends the current line. The next valid km
                // then starts a new one.
                double zz = kotFonksiyonu(k);
                if (double.IsNaN(zz) || !guzergah.KonumAl(k, out double kx, out double ky, out _)) { aktif = null; continue; }

                if (aktif == null)
                {
                    aktif = new FeatureLineNesnesi(); sonuc.Add(aktif);
                }
                else
                {
                    // kurp parçasında bulge = tan(θ/4); sola dönüşte +, sağa dönüşte -
                    double orta = (oncekiKm + k) / 2;
                    // The part is found from the midpoint of the step. The bulge goes on the
                    // previous vertex because it shapes the segment leaving that vertex. The angle
                    // is chord km divided by radius, so 10 along R = 200 gives 0.05 and bulge
                    // tan(0.0125) ≈ 0.0125.
                    var parca = guzergah.Parcalar.FirstOrDefault(p => orta >= p.BaslangicKm && orta <= p.BitisKm);
                    if (parca != null && parca.Tip == GuzergahParcaTipi.Kurp && parca.YaricapBaslangic > 0 && !double.IsInfinity(parca.YaricapBaslangic))
                        aktif.Koseler[aktif.Koseler.Count - 1].Bulge = Math.Tan((k - oncekiKm) / parca.YaricapBaslangic / 4) * (parca.Yon == DonusYonu.Sol ? 1 : -1);
                }
                aktif.Koseler.Add(new CokluDogruKosesi { X = kx, Y = ky, Z = zz });
                oncekiKm = k;
            }
            // A valid km isolated between two gaps would create a one-vertex line, which is
            // removed here.
            sonuc.RemoveAll(f => f.Koseler.Count < 2);   // tek köşeli kalıntıları sil
            return sonuc;
        }

        /// <summary>Seçilebilir profiller: düşey (en az 2 nokta varsa) ve yüzey boykesitleri.</summary>
        public static List<string> GuzergahProfilleri(GuzergahNesnesi g)
        {
            // The list order matches the profilSirasi numbering in GuzergahtanOlustur. The surface
            // name is appended only when it differs from the profile name.
            var sonuc = new List<string>();
            if (g.Dusey.Count >= 2) sonuc.Add("Proje Hattı (Düşey)");
            sonuc.AddRange(g.Boykesitler.Select(b => "Boykesit: " + b.Ad + (b.YuzeyAdi != b.Ad ? " (" + b.YuzeyAdi + ")" : "")));
            return sonuc;
        }
        #endregion

        public override CokluDogruNesnesi Kopyala()
        {
            // Only the name, the closed flag and copies of each vertex are carried over. The
            // highlight therefore starts at -1 in the copy.
            var k = new FeatureLineNesnesi { Ad = Ad, Kapali = Kapali };
            k.Koseler.AddRange(Koseler.Select(z => z.Kopyala()));
            return k;
        }

        public override void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            base.Ciz(grafik, gorunum, panelGenislik, panelYukseklik);
            // After the base drawing, a 12-pixel circle is centered on the highlighted vertex's
            // screen position, and only when the index is valid.
            if (VurguluKose >= 0 && VurguluKose < Koseler.Count)
            {
                var nokta = gorunum.DunyadanEkrana(Koseler[VurguluKose].X, Koseler[VurguluKose].Y, panelGenislik, panelYukseklik);
                using (var kalem = new Pen(Color.OrangeRed, 2f))
                    grafik.DrawEllipse(kalem, nokta.X - 6, nokta.Y - 6, 12, 12);
            }
        }

        /// <summary>
        /// Grips exist only while the line is selected. Grip indexes equal vertex indexes, which
        /// TutamacTasi relies on.
        /// </summary>
        public IList<double[]> TutamaclariAl() => Secili ? Koseler.Select(k => new[] { k.X, k.Y }).ToList() : new List<double[]>();
        public bool TutamacTasi(int tutamac, double x, double y)
        {
            // An invalid grip index returns false. A valid one moves only X and Y, so the vertex
            // keeps its elevation.
            if (tutamac < 0 || tutamac >= Koseler.Count) return false;
            Koseler[tutamac].X = x;
            Koseler[tutamac].Y = y;
            return true;
        }
    }
}
