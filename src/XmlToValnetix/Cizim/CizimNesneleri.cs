/*
 * Defines drawable CAD objects: an abstract base and two concrete kinds, a straight segment and a
 * single text item. Each object turns its world coordinates into panel pixels through the passed
 * CizimGorunum, and takes its color and pen width from its own settings, then its layer, then a
 * default. The static CizimBaglami.Yazdirma and CizimBaglami.Secenekler are read during every
 * draw, so printing and the display options change the output without touching the objects.
 * EkranKutusundaOlabilir gives a cheap screen-box test that can be run before Ciz, and GuvenliCiz
 * wraps Ciz so that a GDI+ failure on one object does not stop the others. Hit tests and
 * snap-point getters work purely in world units.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace XmlToValnetix.Cizim
{
    #region CizimNesnesi (temel sınıf)

    /// <summary>
    /// Subclasses provide Tip, Ciz and IsabetEttiMi. The snap-point getters return nothing or null
    /// by default, and a subclass overrides only those it supports.
    /// </summary>
    public abstract class CizimNesnesi
    {
        /// <summary>Kenar teğetine değen yazının çizgi ile çakışmaması için ekran piksel payı.</summary>
        protected const float CizimPayi = 12f;
        /// <summary>Üzerinde yazı olan nesne için, yazı uzunluğunu kestirmeden önce kullanılan sabit pay.</summary>
        protected const float EtiketPayi = 300f;

        [DisplayName("Tip"), ReadOnly(true)]
        public abstract string Tip { get; }

        public abstract void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik);
        public abstract bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya);

        // ---- Ortak alanlar ----
        [Browsable(false)] public bool Secili { get; set; } = false;
        /// <summary>
        /// May be null; every read below goes through ?. and falls back to a default instead.
        /// </summary>
        [Browsable(false)] public Tabaka Tabaka { get; set; }
        [Browsable(false)] public Color? OzelRenk { get; set; } = null;
        [Browsable(false)] public bool Kilitli { get; set; } = false;

        // ---- Özellik penceresi ----
        // Ad atandığında aynı tabaka listesinde bu adı taşıyan tabaka bulunursa nesneye atanır.
        [DisplayName("Tabaka"), TypeConverter(typeof(TabakaAdiConverter))]
        public string TabakaAdi
        {
            // An object without a layer shows an empty layer name.
            get => Tabaka?.Ad ?? "";
            set
            {
                // The search list comes from the current layer, so an object with a null layer
                // can't be given one through this setter, and an unknown name leaves Tabaka
                // unchanged.
                var bulunan = Tabaka?.Liste?.Find(t => t.Ad == value);
                if (bulunan != null) Tabaka = bulunan;
            }
        }

        // ---- Genel.Çizgi ----
        [DisplayName("Çizgi Kalınlığı (mm)")]
        public double CizgiKalinligi { get; set; } = 0;
        [Browsable(false)]
        public CizgiTipi CizgiTipi { get; set; }
        [Browsable(false)]
        public double CizgiTipiOlcegi { get; set; } = 1.0;

        /// <summary>
        /// Precedence is OzelRenk, then the layer color, then varsayilan. While printing, Yazdirma
        /// maps the result; otherwise it goes through ZemineUydur.
        /// </summary>
        protected Color CizimRengi(Color varsayilan)
        {
            Color renk = OzelRenk ?? Tabaka?.Renk ?? varsayilan;
            var yazdirma = CizimBaglami.Yazdirma;
            return yazdirma == null ? CizimBaglami.ZemineUydur(renk) : yazdirma.Renk(renk);
        }

        protected float KalemKalinligi(float varsayilan)
        {
            // The object's own thickness wins only when positive; otherwise the layer's is used,
            // and 0 when there is no layer.
            double cizgi = CizgiKalinligi > 0 ? CizgiKalinligi : Tabaka?.CizgiKalinligi ?? 0;
            var ayar = CizimBaglami.Yazdirma;
            if (ayar != null)
            {
                // The print path receives the raw color with Color.Empty for none, not the
                // varsayilan fallback used by CizimRengi.
                return ayar.Kalinlik(OzelRenk ?? Tabaka?.Renk ?? Color.Empty, cizgi, varsayilan);
            }
            // On screen the default width stays unless a thickness is set and KalinCizim is on.
            // For example, 0.5 mm gives 0.5/25.4·96 ≈ 1.89 px, above a 1.5 default, while 0.25 mm
            // gives ≈ 0.94 px and the default 1.5 is kept.
            if (cizgi <= 0 || CizimBaglami.Secenekler == null || !CizimBaglami.Secenekler.KalinCizim)
                return varsayilan;
            // Kalınlık mm olarak girilir. Ekranda 96 DPI kabul edilerek piksele çevrilir,
            // eski sembolik kalem kalınlıklarının altına düşmez.
            return Math.Max(varsayilan, (float)(cizgi / 25.4 * 96.0));
        }

        /// <summary>
        /// Nesneyi çizer. GDI+ kaynaklı hatalarda (ExternalException, OutOfMemoryException,
        /// OverflowException, ArgumentException) hata yutulur, grafik dönüşümü sıfırlanır ve false döner;
        /// böylece aynı turdaki diğer nesnelerin çizimi yarım kalmaz.
        /// </summary>
        public static bool GuvenliCiz(CizimNesnesi nesne, Graphics grafik,
                                      CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            // Any exception type not listed in the filter still propagates to the caller.
            try
            {
                nesne.Ciz(grafik, gorunum, panelGenislik, panelYukseklik);
                return true;
            }
            catch (Exception ex) when (ex is ExternalException
                                       || ex is OutOfMemoryException
                                       || ex is OverflowException
                                       || ex is ArgumentException)
            {
                // ResetTransform restores the identity matrix, so any transform the caller had set
                // on grafik is dropped too.
                grafik.ResetTransform();   // sonrakiler bozulmasın
                return false;
            }
        }

        /// <summary>Nesne verilen ekran kutusuna düşebilirse true; varsayılan her zaman true.</summary>
        public virtual bool EkranKutusundaOlabilir(CizimGorunum gorunum, int panelGenislik,
                                                   int panelYukseklik, RectangleF kutu) => true;

        /// <summary>Dünya kutusunun ekrandaki karşılığı, pay kadar genişletilmiş ekran kutusuyla kesişiyor mu?</summary>
        protected static bool DunyaKutusuDegiyor(CizimGorunum gorunum, int panelGenislik,
                                                 int panelYukseklik, RectangleF kutu,
                                                 double minX, double minY, double maxX, double maxY,
                                                 float pay = CizimPayi)
        {
            double olcek = gorunum.Olcek;
            double ofsetX = gorunum.OfsetX, ofsetY = gorunum.OfsetY;
            double merkezX = panelGenislik / 2.0, merkezY = panelYukseklik / 2.0;
            double sagEkran = merkezX + (maxX - ofsetX) * olcek;
            double solEkran = merkezX + (minX - ofsetX) * olcek;
            // Screen Y grows downward, so minY maps to the bottom edge. With Olcek 2, zero offsets
            // and an 800×600 panel, y 10..20 gives altEkran 280 and ustEkran 260.
            double altEkran = merkezY - (minY - ofsetY) * olcek;
            double ustEkran = merkezY - (maxY - ofsetY) * olcek;
            // The box is grown by pay on all four sides, and merely touching edges still count as
            // overlap.
            return sagEkran >= kutu.Left - pay && solEkran <= kutu.Right + pay &&
                   altEkran >= kutu.Top - pay && ustEkran <= kutu.Bottom + pay;
        }

        /// <summary>Tutamak ve yakalama için uç noktalar.</summary>
        public virtual IEnumerable<PointF> UcNoktalariAl() { yield break; }

        /// <summary>Uç noktaların double hassasiyetli hâli.</summary>
        public virtual IEnumerable<double[]> UcNoktalariTam()
        {
            // Subclasses without an override get float precision widened to double; CizgiNesnesi
            // overrides this with its exact double fields.
            foreach (var p in UcNoktalariAl()) yield return new[] { (double)p.X, p.Y };
        }

        /// <summary>Merkez noktasının double hâli (merkez yoksa null).</summary>
        public virtual double[] MerkezNoktaTam()
        {
            var nokta = MerkezNoktaAl();
            // Returns null rather than an empty array when the object has no center.
            return nokta.HasValue ? new[] { (double)nokta.Value.X, nokta.Value.Y } : null;
        }
        public virtual PointF? OrtaNoktaAl() => null;

        /// <summary>Nesnenin orta noktaları; varsayılan olarak OrtaNoktaAl'dan alınır.</summary>
        public virtual IEnumerable<double[]> OrtaNoktalari()
        {
            var nokta = OrtaNoktaAl();
            // Yields an empty sequence when OrtaNoktaAl returns null.
            if (nokta.HasValue) yield return new[] { (double)nokta.Value.X, nokta.Value.Y };
        }

        public virtual PointF? DikNoktaAl(PointF referansDunyaNoktasi) => null;
        public virtual PointF? MerkezNoktaAl() => null;
    }

    #endregion

    #region CizgiNesnesi

    /// <summary>
    /// Geometry, hit testing and snapping use only X and Y; the Z values appear only as elevation
    /// labels and in the culling pad.
    /// </summary>
    public class CizgiNesnesi : CizimNesnesi
    {
        [DisplayName("Tip"), ReadOnly(true)]
        public override string Tip => "Çizgi";

        [Category("Başlangıç Noktası"), DisplayName("Başlangıç X"), TypeConverter(typeof(OndalikDegerConverter))] public double BaslangicX { get; set; } = 0;
        [Category("Başlangıç Noktası"), DisplayName("Başlangıç Y"), TypeConverter(typeof(OndalikDegerConverter))] public double BaslangicY { get; set; } = 0;
        [Category("Bitiş Noktası"), DisplayName("Bitiş X"), TypeConverter(typeof(OndalikDegerConverter))] public double BitisX { get; set; } = 0;
        [Category("Bitiş Noktası"), DisplayName("Bitiş Y"), TypeConverter(typeof(OndalikDegerConverter))] public double BitisY { get; set; } = 0;
        [Category("Başlangıç Noktası"), DisplayName("Başlangıç Z"), TypeConverter(typeof(OndalikDegerConverter))] public double BaslangicZ { get; set; } = 0;
        [Category("Bitiş Noktası"), DisplayName("Bitiş Z"), TypeConverter(typeof(OndalikDegerConverter))] public double BitisZ { get; set; } = 0;

        /// <summary>
        /// Used only as the last fallback in CizimRengi, when neither OzelRenk nor a layer color is
        /// set.
        /// </summary>
        [Browsable(false)] public Color Renk { get; set; } = Color.Black;
        [DisplayName("Uzunluk"), TypeConverter(typeof(OndalikDegerConverter))]
        public double Uzunluk
        {
            get
            {
                // Planar length, ignoring Z; for example (0,0)→(3,4) gives 5.
                double dx = BitisX - BaslangicX, dy = BitisY - BaslangicY;
                return Math.Sqrt(dx * dx + dy * dy);
            }
        }

        public override bool EkranKutusundaOlabilir(CizimGorunum gorunum, int panelGenislik,
                                                    int panelYukseklik, RectangleF kutu)
        {
            // When elevation labels will be drawn, the culling box is padded by EtiketPayi so that
            // a label can stay visible after its line has left the screen.
            bool zKotu = (BaslangicZ != 0 || BitisZ != 0) && CizimBaglami.Secenekler != null
                && CizimBaglami.Secenekler.CizgiKotlari;
            return DunyaKutusuDegiyor(gorunum, panelGenislik, panelYukseklik, kutu,
                Math.Min(BaslangicX, BitisX), Math.Min(BaslangicY, BitisY),
                Math.Max(BaslangicX, BitisX), Math.Max(BaslangicY, BitisY),
                zKotu ? EtiketPayi : CizimPayi);
        }

        public override void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            // Endpoints are kept in double precision so that EkranKirpma can clip far-off
            // coordinates; the float copies feed only the dash path, labels and handles.
            gorunum.DunyadanEkranaHassas(BaslangicX, BaslangicY, panelGenislik, panelYukseklik, out var x1, out var y1);
            gorunum.DunyadanEkranaHassas(BitisX, BitisY, panelGenislik, panelYukseklik, out var x2, out var y2);
            var p1 = new PointF((float)x1, (float)y1);
            var p2 = new PointF((float)x2, (float)y2);
            Color renk = Secili ? Color.DodgerBlue : CizimRengi(Renk);

            // A segment shorter than 1 px on both axes, such as x 100.2→100.9 and y 50.1→50.4,
            // becomes a small dot. A selected segment skips this so it still gets its width and
            // handles.
            if (!Secili && Math.Abs(x2 - x1) < 1 && Math.Abs(y2 - y1) < 1)
            {
                CizimBaglami.KucukNoktaCiz(grafik, renk, x1, y1, panelGenislik, panelYukseklik);
            }
            else
            {
                // A selection always draws at a fixed 2.5 px width; otherwise KalemKalinligi
                // resolves the width from a 1.5 px default.
                using (var kalem = new Pen(renk, Secili ? 2.5f : KalemKalinligi(1.5f)))
                {
                    CizgiTipiCizici.KalemeUygula(kalem, CizgiTipi, CizgiTipiOlcegi);
                    // After the line type is applied, a solid pen goes through EkranKirpma's
                    // double-precision clipping, and any dashed style goes to CizgiTipiCizici with
                    // the float points.
                    if (kalem.DashStyle == DashStyle.Solid) EkranKirpma.CizgiCiz(grafik, kalem, x1, y1, x2, y2, panelGenislik, panelYukseklik);
                    else CizgiTipiCizici.Ciz(grafik, kalem, new[] { p1, p2 }, panelGenislik, panelYukseklik);
                }
            }

            // Z kotu: çizimi sadece 2B düzlemde; Z değeri ayrı Z ekseni yazısı olarak gösterilir
            if (CizimBaglami.Secenekler != null && CizimBaglami.Secenekler.CizgiKotlari && (BaslangicZ != 0 || BitisZ != 0))
            {
                float aci = CizimBaglami.OkunurAci(p1, p2);
                // Ends within 0.0005 of each other share one label at the midpoint; for example
                // 10.0002 and 10.0 give a single label, while 10.001 and 10.0 give one label at
                // each end.
                if (Math.Abs(BaslangicZ - BitisZ) < 0.0005)
                    CizimBaglami.EtiketYaz(grafik, gorunum, CizimBaglami.KotMetni(BaslangicZ),
                        new PointF((p1.X + p2.X) / 2f, (p1.Y + p2.Y) / 2f), renk, 0, -0.7f, aci, true);
                else
                {
                    CizimBaglami.EtiketYaz(grafik, gorunum, CizimBaglami.KotMetni(BaslangicZ), p1, renk, 0.3f, -0.7f, aci, false);
                    CizimBaglami.EtiketYaz(grafik, gorunum, CizimBaglami.KotMetni(BitisZ), p2, renk, 0.3f, -0.7f, aci, false);
                }
            }

            if (Secili)
            {
                // An endpoint beyond EkranKirpma.Sinir gets no handle, while the segment itself is
                // still drawn clipped.
                if (!EkranKirpma.SinirDisinda(x1, y1)) DugumNoktasiCiz(grafik, p1);
                if (!EkranKirpma.SinirDisinda(x2, y2)) DugumNoktasiCiz(grafik, p2);
            }
        }

        /// <summary>Seçili nesnelerin uç noktalarına tutamak kutucuğu çizer.</summary>
        private static void DugumNoktasiCiz(Graphics grafik, PointF ekranNoktasi)
        {
            // An 8×8 px box is centered on the endpoint, with a white fill under a blue frame.
            var kutu = new RectangleF(ekranNoktasi.X - 4, ekranNoktasi.Y - 4, 8, 8);
            grafik.FillRectangle(Brushes.White, kutu);
            using (var cerceve = new Pen(Color.DodgerBlue, 1.5f))
                grafik.DrawRectangle(cerceve, kutu.X, kutu.Y, kutu.Width, kutu.Height);
        }

        public override bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya)
        {
            // Hit when the world distance to the segment, not to the infinite line, is within the
            // tolerance.
            return NoktaDogruParcasiUzakligi(dunyaNoktasi.X, dunyaNoktasi.Y,
                                             BaslangicX, BaslangicY, BitisX, BitisY) <= toleransDunya;
        }

        public override IEnumerable<PointF> UcNoktalariAl()
        {
            yield return new PointF((float)BaslangicX, (float)BaslangicY);
            yield return new PointF((float)BitisX, (float)BitisY);
        }

        public override IEnumerable<double[]> UcNoktalariTam()
        {
            // Exact double endpoints, with no float round-off as in UcNoktalariAl.
            yield return new[] { BaslangicX, BaslangicY };
            yield return new[] { BitisX, BitisY };
        }

        public override IEnumerable<double[]> OrtaNoktalari()
        {
            yield return new[] { (BaslangicX + BitisX) / 2.0, (BaslangicY + BitisY) / 2.0 };
        }

        public override PointF? OrtaNoktaAl()
            => new PointF((float)((BaslangicX + BitisX) / 2.0), (float)((BaslangicY + BitisY) / 2.0));

        /// <summary>Referans noktanın doğru parçası üzerindeki dik izdüşümü (parça dışındaysa null).</summary>
        public override PointF? DikNoktaAl(PointF referansDunyaNoktasi)
        {
            double dx = BitisX - BaslangicX, dy = BitisY - BaslangicY;
            double uzSq = dx * dx + dy * dy;
            // A zero-length segment has no direction, so there is no foot point.
            if (uzSq < 1e-12) return null;
            double t = ((referansDunyaNoktasi.X - BaslangicX) * dx +
                        (referansDunyaNoktasi.Y - BaslangicY) * dy) / uzSq;
            // For start (0,0), end (10,0) and reference (4,3), t = 40/100 = 0.4 gives (4,0). The
            // reference (12,3) gives t = 1.2, and the method returns null.
            if (t < 0 || t > 1) return null;
            double pX = BaslangicX + t * dx, py = BaslangicY + t * dy;
            return new PointF((float)pX, (float)py);
        }

        /// <summary>Bir noktadan doğru parçasına en kısa uzaklık.</summary>
        private static double NoktaDogruParcasiUzakligi(double px, double py, double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1, dy = y2 - y1;
            double uzSq = dx * dx + dy * dy;
            // A degenerate segment is treated as a point, so the distance is measured to its
            // start.
            if (uzSq < 1e-12)
                return Math.Sqrt((px - x1) * (px - x1) + (py - y1) * (py - y1));
            double t = ((px - x1) * dx + (py - y1) * dy) / uzSq;
            // Clamping t sends points beyond either end to that endpoint. For (0,0)→(10,0), the
            // point (13,4) clamps to (10,0) and gives distance 5.
            t = Math.Max(0, Math.Min(1, t));
            double projX = x1 + t * dx, projY = y1 + t * dy;
            return Math.Sqrt((px - projX) * (px - projX) + (py - projY) * (py - projY));
        }
    }

    #endregion

    #region YaziNesnesi

    /// <summary>
    /// The position is the anchor, Yukseklik is in world units and Donus is in degrees. The
    /// alignment enums shift the text relative to the anchor in the same way when drawing and when
    /// hit testing.
    /// </summary>
    public class YaziNesnesi : CizimNesnesi
    {
        [DisplayName("Tip"), ReadOnly(true)]
        public override string Tip => "Yazı";

        [DisplayName("Metin")] public string Metin { get; set; } = "";
        [DisplayName("Yükseklik"), TypeConverter(typeof(OndalikDegerConverter))] public double Yukseklik { get; set; } = 1.5;
        [DisplayName("Konum X"), TypeConverter(typeof(OndalikDegerConverter))] public double KonumX { get; set; } = 0;
        [DisplayName("Konum Y"), TypeConverter(typeof(OndalikDegerConverter))] public double KonumY { get; set; } = 0;
        [DisplayName("Konum Z"), TypeConverter(typeof(OndalikDegerConverter))] public double KonumZ { get; set; } = 0;
        [DisplayName("Döndürme"), TypeConverter(typeof(OndalikDegerConverter))] public double Donus { get; set; } = 0;
        [Category("Hizalama"), DisplayName("Yatay Hiza")] public YatayHizalama HizaYatay { get; set; }
        [Category("Hizalama"), DisplayName("Dikey Hiza")] public DikeyHizalama HizaDikey { get; set; }

        // Yazının kaba sınır kutusu: her yönde (harf sayısı · 1.2 + 3) · yükseklik kadar pay alınır.
        public override bool EkranKutusundaOlabilir(CizimGorunum gorunum, int panelGenislik,
                                                    int panelYukseklik, RectangleF kutu)
        {
            if (string.IsNullOrEmpty(Metin)) return false;
            // An empty text never counts as visible. For "ABCD" at height 2, the pad is
            // (4·1.2+3)·2 = 15.6 world units on each side of the anchor.
            double pay = (Metin.Length * 1.2 + 3) * Yukseklik;
            return DunyaKutusuDegiyor(gorunum, panelGenislik, panelYukseklik, kutu,
                KonumX - pay, KonumY - pay, KonumX + pay, KonumY + pay);
        }

        public override void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            if (string.IsNullOrEmpty(Metin)) return;

            PointF ekranNoktasi = gorunum.DunyadanEkrana(KonumX, KonumY, panelGenislik, panelYukseklik);
            // The pixel size is the world height times the scale; for example, 1.5 at Olcek 10
            // gives 15 px.
            float ekranPuntosu = (float)(Yukseklik * gorunum.Olcek);
            // Text is drawn only between 1 px and EnBuyukYaziPikseli. That upper limit is
            // min(20000, 4·max(200, the larger panel side)), which gives 4000 px for a 1000×700
            // panel and 800 px for panels under 200 px.
            if (ekranPuntosu < 1f) return; // 1 pikselden küçük yazı çizilmez

            // Aşırı büyük yazı GDI+ hatasına yol açar; panel boyutuna göre üst sınır uygulanır
            if (ekranPuntosu > YaziNesnesi.EnBuyukYaziPikseli(panelGenislik, panelYukseklik)) return;

            // Yazı konum noktasına taşınır ve döndürme açısı kadar döndürülür
            GraphicsState durum = grafik.Save();
            try
            {
                // Translating first makes the rotation pivot on the anchor. The angle is negated
                // because screen Y points down, so positive Donus turns counterclockwise as in the
                // world.
                grafik.TranslateTransform(ekranNoktasi.X, ekranNoktasi.Y);
                grafik.RotateTransform((float)(-Donus));

                Font font = CizimBaglami.YaziFontu(ekranPuntosu);
                using (var firca = new SolidBrush(Secili ? Color.DodgerBlue : CizimRengi(Color.Black)))
                {
                    // When both alignments are their enum defaults, measuring is skipped and
                    // SizeF.Empty passes zero width and height into the offsets.
                    SizeF olcu = HizaYatay == default(YatayHizalama) && HizaDikey == default(DikeyHizalama)
                        ? SizeF.Empty : grafik.MeasureString(Metin, font);

                    // DrawString starts at the top-left of the text. Shifting the origin left by
                    // the width, or half of it, right- or center-aligns the text on the anchor;
                    // the Alt or Orta offset shifts it up by the full or half height.
                    float xOfset = (float)-YatayOfset(olcu.Width);
                    float yOfset = (float)-DikeyOfset(olcu.Height);
                    var ciziciNoktasi = new PointF(xOfset, yOfset);

                    grafik.DrawString(Metin, font, firca, ciziciNoktasi);
                }
            }
            catch (ExternalException)
            {
                // GDI+ hatasında yazı atlanır
            }
            finally
            {
                // Restore runs even on ExternalException, so the translate and rotate never leak.
                // Other exceptions propagate to GuvenliCiz after the state is restored.
                grafik.Restore(durum);
            }
        }

        /// <summary>Panel boyutuna göre izin verilen en büyük ekran piksel değeri.</summary>
        public static float EnBuyukYaziPikseli(int panelGenislik, int panelYukseklik)
            => Math.Min(20000f, 4f * Math.Max(200, Math.Max(panelGenislik, panelYukseklik)));

        public override bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya)
        {
            if (string.IsNullOrEmpty(Metin)) return false;
            double r = Donus * Math.PI / 180;
            double cos = Math.Cos(r), sin = Math.Sin(r);
            // The offset is turned by -Donus into the text's unrotated frame, where local x runs
            // along the baseline and local y points up as in the world.
            double dx = dunyaNoktasi.X - KonumX, dy = dunyaNoktasi.Y - KonumY;
            double local_x = dx * cos + dy * sin;
            double local_y = -dx * sin + dy * cos;
            // The width is estimated at 0.6·height per character, but never less than one height;
            // for example, "AB" at height 2 gives max(2.4, 2) = 2.4.
            double genislik = Math.Max(Metin.Length * Yukseklik * 0.6, Yukseklik);
            double yatayOfset = YatayOfset(genislik);
            double dikeyOfset = DikeyOfset(Yukseklik);
            double minX = -yatayOfset - toleransDunya, maxX = genislik - yatayOfset + toleransDunya;
            // The box runs from dikeyOfset down by one height. With the default vertical
            // alignment, the text hangs below the anchor in local y ∈ [-Yukseklik, 0], widened by
            // the tolerance, which matches the downward drawing from the top-left.
            double minY = dikeyOfset - Yukseklik - toleransDunya, maxY = dikeyOfset + toleransDunya;
            return local_x >= minX && local_x <= maxX && local_y >= minY && local_y <= maxY;
        }

        public override IEnumerable<PointF> UcNoktalariAl()
        {
            // Only the anchor is offered as a snap or handle point.
            yield return new PointF((float)KonumX, (float)KonumY);
        }

        public override IEnumerable<double[]> UcNoktalariTam()
        {
            yield return new[] { KonumX, KonumY };
        }

        /// <summary>
        /// The result is in the same unit as its argument, which is pixels when called from Ciz and
        /// world units when called from IsabetEttiMi. Any value other than Orta or Sag gives no
        /// shift.
        /// </summary>
        private double YatayOfset(double genislik)
        {
            switch (HizaYatay)
            {
                case YatayHizalama.Orta: return genislik / 2;
                case YatayHizalama.Sag: return genislik;
                default: return 0;
            }
        }

        /// <summary>
        /// Any value other than Orta or Alt gives no shift, and the offset is in the unit of the
        /// height that is passed in.
        /// </summary>
        private double DikeyOfset(double yukseklik)
        {
            switch (HizaDikey)
            {
                case DikeyHizalama.Orta: return yukseklik / 2;
                case DikeyHizalama.Alt: return yukseklik;
                default: return 0;
            }
        }
    }
    #endregion
}
