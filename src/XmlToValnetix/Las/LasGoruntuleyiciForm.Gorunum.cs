/*
 * Handles the display side of the point cloud viewer: per-point colouring, the camera, drawing
 * points into a cached bitmap with a depth test, screen overlays, mouse interaction, saving
 * classes, coordinate conversion and loading an alignment. Any change to colour mode or classes
 * goes through RenkleriHesapla, which fills _renkler, and then Yenile, which marks the cached
 * image stale. Alan_Paint rebuilds the image with ResmiCiz only when it is stale or the size has
 * changed, then draws the overlays on top. ResmiCiz also fills _pikselNoktasi, so hover picking
 * always reflects the last rendered frame. The camera state (_azimut, _egim, _olcek, _kayX/_kayY,
 * pivot) is shared by Eksenler, TumunuGoster, ResmiCiz and the mouse handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix.Las
{
    /// <summary>Nokta bulutunu döndürülebilir/kaydırılabilir/yakınlaştırılabilir olarak gösteren pencere.</summary>
    public partial class LasGoruntuleyiciForm : OlcekliForm
    {
        /// <summary>
        /// Resets every point's class to the value stored in DosyaSinifi and clears _rayHatlari. It
        /// then refreshes the class list, menus and colours, in that order, so the repaint
        /// triggered by Yenile uses the recomputed colours. It does nothing while _isleniyor is
        /// set.
        /// </summary>
        private void DosyaSiniflarinaDon()
        {
            LasBulutu b = _bulut;
            if (b == null || _isleniyor) return;
            for (int i = 0; i < b.Sayi; i++) b.SinifiDegistir(i, b.DosyaSinifi[i]);
            _rayHatlari = null;
            SinifListesiniDoldur();
            MenuleriGuncelle();
            RenkleriHesapla();
            Yenile();
            _konumLabel.Text = "Noktalar dosyadaki sınıflarına döndürüldü.";
        }

        /// <summary>
        /// async void handler: the LAS write runs on the thread pool through Task.Run while the
        /// form stays responsive. IslemBasladi and IslemBitti bracket the work. IslemBitti is
        /// called on both the failure path and the success path before any further UI update.
        /// </summary>
        private async void SiniflariKaydet()
        {
            LasBulutu b = _bulut;
            if (b == null || _isleniyor) return;
            // An Adim other than 1 means only every Adim-th point is in memory, so writing classes
            // back to the LAS file is refused.
            if (b.Adim != 1)
            {
                MessageBox.Show("Dosya bellek sınırı nedeniyle örneklenerek yüklendi (her " + b.Adim
                    + " noktadan biri). Sınıflar yalnızca bütün noktalar yüklendiğinde LAS dosyasına yazılabilir. Görünen noktaları Dosya > Dışa Aktar (NCN) ile sınıf koduyla alabilirsiniz.",
                    "Nokta Bulutu", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            // Lists the classes that the file's current point format cannot hold. An empty list
            // means the file can be written in its original format.
            List<int> siniflari = b.EskiBicimdeSaklanamayanSiniflar();
            bool yukselt = false;
            if (siniflari.Count > 0)
            {
                string liste = string.Join(", ", siniflari.Select(s => s + " " + LasBulutu.SinifAdi(s)));
                // Point formats above 3 are rejected outright when some classes do not fit. The
                // user is told which classes cannot be written.
                if (b.NoktaBicimi > 3)
                {
                    MessageBox.Show("Dosyanın nokta biçimi (" + b.NoktaBicimi + ") yalnızca 0-31 arası sınıfları saklayabiliyor ve dalga biçimli olduğu için LAS 1.4'e yükseltilemiyor. Şu sınıflar yazılamaz: " + liste + ".",
                        "Nokta Bulutu", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // Formats 0–3 can be upgraded with the user's consent. Formats 0 and 1 become
                // format 6, and formats 2 and 3 become format 7, as the message states. Any answer
                // other than Yes cancels the save.
                if (MessageBox.Show("Dosya LAS " + b.Surum + ", nokta biçimi " + b.NoktaBicimi + ": bu biçim yalnızca 0-31 arası sınıfları saklayabilir. Şu sınıflar sığmıyor: "
                        + liste + "." + Environment.NewLine + Environment.NewLine + "Dosya LAS 1.4'e (nokta biçimi "
                        + (b.NoktaBicimi <= 1 ? 6 : 7) + ") yükseltilerek kaydedilsin mi? Koordinatlar, renkler ve diğer alanlar korunur; çok eski yazılımlar LAS 1.4'ü açamayabilir.",
                        "Nokta Bulutu", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
                yukselt = true;
            }
            string hedef;
            using (SaveFileDialog d = new SaveFileDialog())
            {
                d.Title = "Sınıflandırılmış Bulutu Kaydet";
                d.Filter = "LAS nokta bulutu (*.las)|*.las";
                // The suggested target sits beside the source file, with "_sinifli" appended to
                // its name, so the original is not overwritten by default.
                d.InitialDirectory = Path.GetDirectoryName(b.DosyaYolu);
                d.FileName = Path.GetFileNameWithoutExtension(b.DosyaYolu) + "_sinifli.las";
                if (d.ShowDialog(this) != DialogResult.OK) return;
                hedef = d.FileName;
            }
            IslemBasladi("Kaydediliyor...");
            try
            {
                // Resets the last reported progress to -1 before IlerlemeBildir starts receiving
                // updates from the background save.
                _sonIlerleme = -1;
                await Task.Run(() => b.SiniflariKaydet(hedef, IlerlemeBildir, yukselt));
            }
            catch (Exception ex)
            {
                IslemBitti();
                MessageBox.Show("Kaydedilemedi: " + ex.Message, "Nokta Bulutu", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            IslemBitti();
            _konumLabel.Text = "Kaydedildi: " + hedef;
        }

        /// <summary>
        /// Stores the new mode first, because MenuleriGuncelle and RenkleriHesapla both read
        /// _renklendirme.
        /// </summary>
        private void RenklendirmeyiSec(Renklendirme tur)
        {
            _renklendirme = tur;
            MenuleriGuncelle();
            RenkleriHesapla();
            Yenile();
        }

        /// <summary>LAS sınıf kodu (ASPRS standart tablosu) renkleri; standart dışı kodlar türetilmiş bir renk alır.</summary>
        private static int SinifRengi(int sinif)
        {
            // Returns a packed 0xRRGGBB integer. Codes 7 and 18 share magenta, and 13 and 14 share
            // turquoise. Codes 64, 65 and 66 get fixed colours.
            switch (sinif)
            {
                case 0: return 0x808080;       // 0 Oluşturulmamış - gri
                case 1: return 0xC8C8C8;       // 1 İşlenmemiş/Sınıflandırılmamış
                case 2: return 0xB07840;       // 2 Zemin - kahve
                case 3: return 0x90EE90;       // 3 Alçak bitki örtüsü - açık yeşil
                case 4: return 0x32CD32;       // 4 Orta bitki örtüsü
                case 5: return 0x1E8B1E;       // 5 Yüksek bitki örtüsü
                case 6: return 0xFF8C28;       // 6 Yapı - turuncu
                case 7: case 18: return 0xFF00FF; // 7 Gürültü - magenta
                case 9: return 0x3C78FF;       // 9 Su - mavi
                case 10: return 0xFF2828;      // 10 Demiryolu
                case 11: return 0x9A9A9A;      // 11 Yol yüzeyi
                case 13: case 14: return 0x00E5FF; // 13/14 Tel - turkuaz
                case 15: return 0xFFEB00;      // 15 İletim direği - sarı
                case 16: return 0x8A2BE2;      // 16 Tel bağlantısı
                case 17: return 0xFFD700;      // 17 Köprü
                case 64: return 0x8FA8C8;
                case 65: return 0xFF8C00;
                case 66: return 0x9B7BD8;
                default:
                {
                    // Colour for any other code, built from multiplicative hashes kept in the
                    // 55–254 range per channel. Example: class 8 gives r = 776 % 200 + 55 = 231, g
                    // = 456 % 200 + 55 = 111, b = 1208 % 200 + 55 = 63, which is 0xE76F3F.
                    int r = (sinif * 97) % 200 + 55, g = (sinif * 57) % 200 + 55, bl = (sinif * 151) % 200 + 55;
                    return (r << 16) | (g << 8) | bl;
                }
            }
        }

        /// <summary>0..1 aralığını mavi→yeşil→sarı→kırmızı renk skalasına dönüştürür.</summary>
        private static int SkalaRengi(double t)
        {
            // Clamps t to 0..1 and stretches it to 0..4, splitting it into four linear segments:
            // blue→cyan, cyan→green, green→yellow, yellow→red. Example: t = 0.625 becomes 2.5, so
            // r = 127, g = 255, b = 0. A t of exactly 1 becomes 4 and lands in the last branch as
            // pure red.
            t = Math.Max(0, Math.Min(1, t)) * 4;
            int r, g, b;
            if (t < 1) { r = 0; g = (int)(255 * t); b = 255; }
            else if (t < 2) { r = 0; g = 255; b = (int)(255 * (2 - t)); }
            else if (t < 3) { r = (int)(255 * (t - 2)); g = 255; b = 0; }
            else { r = 255; g = (int)(255 * (4 - t)); b = 0; }
            return (r << 16) | (g << 8) | b;
        }

        /// <summary>Renk skalası için, uçlardaki aykırı noktaların etkisini kırpan gerçek aralık (%1-%99 yüzdelikleri).</summary>
        private static void Aralik(Func<int, double> deger, int sayi, out double alt, out double ust)
        {
            // Expects at least one point, because index 0 of the sorted sample is always read. The
            // sample is capped near 200,000 values. Example: 1,000,000 points gives a stride of 5,
            // so 200,000 values are sampled.
            List<double> ornek = new List<double>();
            int adim = Math.Max(1, sayi / 200000);
            for (int i = 0; i < sayi; i += adim) ornek.Add(deger(i));
            ornek.Sort();
            // Example: with 200,000 samples, alt is the value at sorted index 2,000 and ust the
            // value at index 198,000. The Min guards the upper index for very small samples.
            alt = ornek[(int)(ornek.Count * 0.01)];
            ust = ornek[Math.Min(ornek.Count - 1, (int)(ornek.Count * 0.99))];
            // A nearly constant field would give a zero range. Widening it to 1 keeps the callers'
            // division (v - alt) / (ust - alt) finite.
            if (ust - alt < 1e-9) ust = alt + 1;
        }

        private void RenkleriHesapla()
        {
            LasBulutu b = _bulut;
            if (b == null) return;
            switch (_renklendirme)
            {
                // The when guard matters: if the cloud has no RGB, Renk mode falls through to
                // default and is coloured by elevation. _renkler must hold at least Sayi entries.
                case Renklendirme.Renk when b.Rgb != null:
                    Array.Copy(b.Rgb, _renkler, b.Sayi);
                    break;
                case Renklendirme.Sinif:
                    Paralel(b.Sayi, (bas, son) =>
                    {
                        for (int i = bas; i < son; i++) _renkler[i] = SinifRengi(b.Sinif[i]);
                    });
                    break;
                case Renklendirme.Yogunluk:
                {
                    double alt, ust;
                    // Intensity and Z are normalised against the 1%–99% range. Values beyond it
                    // are clamped by SkalaRengi to the end colours, so outliers do not squash the
                    // scale.
                    Aralik(i => b.Yogunluk[i], b.Sayi, out alt, out ust);
                    Paralel(b.Sayi, (bas, son) =>
                    {
                        for (int i = bas; i < son; i++) _renkler[i] = SkalaRengi((b.Yogunluk[i] - alt) / (ust - alt));
                    });
                    break;
                }
                default:
                {
                    double alt, ust;
                    Aralik(i => b.Z[i], b.Sayi, out alt, out ust);
                    Paralel(b.Sayi, (bas, son) =>
                    {
                        for (int i = bas; i < son; i++) _renkler[i] = SkalaRengi((b.Z[i] - alt) / (ust - alt));
                    });
                    break;
                }
            }
        }

        /// <summary>Kameranın ekran +x, +y ve ileri yönlerindeki (döndürülmüş) birim vektörler.</summary>
        private void Eksenler(out double sx, out double sy, out double ux, out double uy, out double uz, out double dx, out double dy, out double dz)
        {
            // The screen-right vector (sx, sy) lies in the horizontal plane and depends only on
            // azimuth. The up and depth vectors tilt with _egim. Example: azimuth 0 and tilt 90°
            // give right = (1, 0), up = (0, 1, 0) and d = (0, 0, 1), a plan view with +y up.
            // ResmiCiz treats a larger projection on d as nearer, so in plan view higher points
            // hide lower ones.
            double ca = Math.Cos(_azimut), sa = Math.Sin(_azimut), ce = Math.Cos(_egim), se = Math.Sin(_egim);
            sx = ca; sy = sa;
            ux = -sa * se; uy = ca * se; uz = ce;
            dx = sa * ce; dy = -ca * ce; dz = se;
        }

        /// <summary>Verilen azimut ve eğime (derece) göre izdüşüm yönünü değiştirir, görünüme sığdırır.</summary>
        private void Bakis(double azimutDerece, double egimDerece)
        {
            // Converts degrees to radians, then refits the whole cloud to the new direction.
            _azimut = azimutDerece * Math.PI / 180;
            _egim = egimDerece * Math.PI / 180;
            TumunuGoster();
        }

        /// <summary>Bulutun tamamı görünümde olacak şekilde ölçek ve kaydırmayı ayarlar.</summary>
        private void TumunuGoster()
        {
            LasBulutu b = _bulut;
            // Skips fitting while the drawing area is smaller than KoseYakinligi in either
            // dimension.
            if (b == null || (_alan.Width < KoseYakinligi || _alan.Height < KoseYakinligi)) return;
            // X and Y pivots are taken relative to OrijinX/OrijinY, because the X/Y arrays are
            // stored relative to that origin (the hover label adds it back). Z stays absolute.
            _pivotX = (b.MinX + b.MaxX) / 2 - b.OrijinX;
            _pivotY = (b.MinY + b.MaxY) / 2 - b.OrijinY;
            _pivotZ = (b.MinZ + b.MaxZ) / 2;
            _kayY = _kayX = _kayY = 0;
            double sx, sy, ux, uy, uz, dx, dy, dz;
            Eksenler(out sx, out sy, out ux, out uy, out uz, out dx, out dy, out dz);
            // The half extents are projected onto the screen axes to get the half width (gx) and
            // half height (gy) the box occupies on screen. The 1e-3 floor avoids dividing by zero
            // for flat or single-point clouds.
            double rx = (b.MaxX - b.MinX) / 2, ry = (b.MaxY - b.MinY) / 2, rz = (b.MaxZ - b.MinZ) / 2;
            double gx = Math.Max(Math.Abs(sx) * rx + Math.Abs(sy) * ry, 1e-3);
            double gy = Math.Max(Math.Abs(ux) * rx + Math.Abs(uy) * ry + Math.Abs(uz) * rz, 1e-3);
            // Example: an 800×600 area, rx = 100, ry = 50, rz = 10 in plan view gives gx = 100 and
            // gy = 50. The scale is min(4, 6) × 0.95 = 3.8 pixels per unit, with a 5% margin.
            _olcek = Math.Min(_alan.Width / (2 * gx), _alan.Height / (2 * gy)) * 0.95;
            Yenile();
        }

        private void Yenile()
        {
            // Invalidates only the cached bitmap. The actual rebuild happens lazily in Alan_Paint.
            _resimGecerli = false;
            _alan.Invalidate();
        }

        private int PikseldekiNokta(int x, int y, int yaricap = 3)
        {
            // Reads the point index buffer left by the last ResmiCiz and searches a (2r+1)²
            // window, 7×7 by default, for the hit nearest the cursor by squared distance. Ties
            // keep the first pixel found. The result is -1 when nothing was drawn there. The n <
            // Sayi check rejects indices that no longer fit the current cloud.
            if (_pikselNoktasi == null || _resim == null || _bulut == null) return -1;
            int en = -1, enKucuk = int.MaxValue;
            for (int dy = -yaricap; dy <= yaricap; dy++)
            {
                int py = y + dy;
                if (py < 0 || py >= _resim.Height) continue;
                for (int dx = -yaricap; dx <= yaricap; dx++)
                {
                    int px = x + dx;
                    if (px < 0 || px >= _resim.Width) continue;
                    int n = _pikselNoktasi[py * _resim.Width + px];
                    int kare = dx * dx + dy * dy;
                    if (n >= 0 && n < _bulut.Sayi && kare < enKucuk) { en = n; enKucuk = kare; }
                }
            }
            return en;
        }

        #region Olaylar

        private void Alan_MouseWheel(object sender, MouseEventArgs e)
        {
            if (_bulut == null) return;
            // Each wheel notch zooms by 1.25 or 0.8, clamped to 1e-6..100000.
            double yeni = Math.Max(1e-6, Math.Min(100000, _olcek * (e.Delta > 0 ? 1.25 : 0.8)));
            double oran = yeni / _olcek;
            double dx = e.X - _alan.Width / 2.0, dy = e.Y - _alan.Height / 2.0;
            // Rescales the pan offset about the cursor so the content under the mouse stays put.
            // Example: cursor 100 px right of centre, _kayX = 0, zoom in gives _kayX = 100 - 100 ×
            // 1.25 = -25.
            _kayX = dx - (dx - _kayX) * oran;
            _kayY = dy - (dy - _kayY) * oran;
            _olcek = yeni;
            Yenile();
        }

        private void Alan_MouseMove(object sender, MouseEventArgs e)
        {
            LasBulutu b = _bulut;
            if (b == null) return;
            if (_surukDugme != MouseButtons.None)
            {
                // Edit commands get the drag first. If they consume it, only the last mouse
                // position is updated.
                if (DuzenFareSurukle(e)) { _surukSon = e.Location; return; }
                int dx = e.X - _surukSon.X, dy = e.Y - _surukSon.Y;
                if (dx == 0 && dy == 0) return;
                _surukSon = e.Location;
                if (_surukDugme == MouseButtons.Left)
                {
                    // Left drag rotates by 0.008 rad per pixel. Tilt is clamped to ±90° so the
                    // view cannot flip over the top. Any other button pans in pixels.
                    _azimut -= dx * 0.008;
                    _egim = Math.Max(-Math.PI / 2, Math.Min(Math.PI / 2, _egim + dy * 0.008));
                }
                else { _kayX += dx; _kayY += dy; }
                // Requests the faster, sampled redraw while the view is being dragged.
                _hizliCizim = true;
                Yenile();
                return;
            }
            if (KuzeyIsaretinde(e.Location))
            {
                _alan.Cursor = Cursors.Hand;
                _konumLabel.Text = "Kuzey işareti: tıklayınca üstten bakışa (plan) geçer.";
                return;
            }
            // Restores the cursor after leaving the north marker: the arrow in selection mode, a
            // crosshair for other commands.
            if (_alan.Cursor == Cursors.Hand) _alan.Cursor = _komut == DuzenKomutu.Sec ? Cursors.Default : Cursors.Cross;
            if (DuzenFareHareket(e)) return;
            int n = PikseldekiNokta(e.X, e.Y);
            // Shows OrijinX + X as "Y" and OrijinY + Y as "X", matching the axis legend, which
            // labels east Y and north X.
            _konumLabel.Text = n < 0 ? Ipucu
                : "Y: " + Sayi(b.OrijinX + b.X[n], "0.000") + "   X: " + Sayi(b.OrijinY + b.Y[n], "0.000")
                + "   Z: " + Sayi(b.Z[n], "0.000") + "   Sınıf: " + b.Sinif[n] + " (" + LasBulutu.SinifAdi(b.Sinif[n])
                + ")   Yoğunluk: " + b.Yogunluk[n];
        }

        private void Alan_Paint(object sender, PaintEventArgs e)
        {
            if (_bulut == null || _alan.Width < 2 || _alan.Height < 2) return;
            // Rebuilds the bitmap only when it is stale, missing, or the area size has changed.
            // The overlays are then drawn in order, so later ones appear on top.
            if (!_resimGecerli || _resim == null || _resim.Width != _alan.Width || _resim.Height != _alan.Height)
                ResmiCiz();
            e.Graphics.DrawImageUnscaled(_resim, 0, 0);
            GuzergahiCiz(e.Graphics);
            RayHatlariniCiz(e.Graphics);
            CizimiCiz(e.Graphics);
            SeciliNoktalariCiz(e.Graphics);
            EksenGostergesiniCiz(e.Graphics);
            KuzeyIsaretiniCiz(e.Graphics);
        }

        /// <summary>Kamera kuzeyi yönünde bir pusula; tıklanınca üstten bakışa (plan) geçilir.</summary>
        private void KuzeyIsaretiniCiz(Graphics g)
        {
            // The marker diameter is about 1.1 cm at the control's DPI (DeviceDpi / 2.54 is pixels
            // per centimetre), with a 30 px minimum. Example: 96 DPI gives about 41.6 px.
            float cap = Math.Max(30, _alan.DeviceDpi / 2.54f * 1.1f);
            // Also records the marker bounds that KuzeyIsaretinde uses for hit testing, so the
            // marker is clickable only after it has been painted once.
            _kuzeyIsareti = new RectangleF(_alan.Width - cap - 14, 10 + cap * 0.4f, cap, cap);
            PointF merkez = new PointF(_kuzeyIsareti.X + cap / 2, _kuzeyIsareti.Y + cap / 2);
            float r = cap / 2;
            // Kuzey (+y) yönünün ekrana izdüşümü
            double sx, sy, ux, uy, uz, dx, dy, dz;
            Eksenler(out sx, out sy, out ux, out uy, out uz, out dx, out dy, out dz);
            // World +y projects onto the screen as (sy, uy). When that projection is shorter than
            // 0.05, for example at tilt 0 with azimuth 0 where both are zero, the needle falls
            // back to pointing straight up.
            double gx = sy, gy = uy;
            double uzun = Math.Sqrt(gx * gx + gy * gy);
            if (uzun < 0.05) { gx = 0; gy = 1; uzun = 1; }
            float nx = (float)(gx / uzun), ny = (float)(-gy / uzun); // ekran dikeyi ters olduğundan
            float txL = -ny, tyL = nx; // kuzeye dik birim vektör
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (SolidBrush arka = new SolidBrush(Color.FromArgb(55, 255, 255, 255)))
            using (Pen cerceve = new Pen(Color.FromArgb(110, 255, 255, 255), 1.2f))
            {
                g.FillEllipse(arka, _kuzeyIsareti);
                g.DrawEllipse(cerceve, _kuzeyIsareti);
            }
            // The needle is a diamond: its tip reaches 0.78 r toward north and its tail 0.55 r the
            // other way. It is split along its axis into a light half and a dark half.
            PointF ucK = new PointF(merkez.X + nx * r * 0.78f, merkez.Y + ny * r * 0.78f);
            PointF ucG = new PointF(merkez.X - nx * r * 0.55f, merkez.Y - ny * r * 0.55f);
            PointF ortaSol = new PointF(merkez.X - txL * r * 0.32f - nx * r * 0.2f, merkez.Y - tyL * r * 0.32f - ny * r * 0.2f);
            PointF ortaSag = new PointF(merkez.X + txL * r * 0.32f - nx * r * 0.2f, merkez.Y + tyL * r * 0.32f - ny * r * 0.2f);
            using (SolidBrush beyaz = new SolidBrush(Color.FromArgb(190, 255, 255, 255)))
            using (SolidBrush koyu = new SolidBrush(Color.FromArgb(150, 40, 40, 40)))
            using (Pen cerceve = new Pen(Color.FromArgb(170, 255, 255, 255), 1))
            {
                g.FillPolygon(beyaz, new[] { ucK, ortaSol, ucG });
                g.FillPolygon(koyu, new[] { ucK, ortaSag, ucG });
                g.DrawPolygon(cerceve, new[] { ucK, ortaSol, ucG, ortaSag });
            }
            using (Font yaz = new Font(Font.FontFamily, Math.Max(7, cap * 0.22f), FontStyle.Bold))
            using (SolidBrush beyaz = new SolidBrush(Color.FromArgb(200, 255, 255, 255)))
            {
                SizeF boyut = g.MeasureString("K", yaz);
                PointF konum = new PointF(merkez.X + nx * (r + boyut.Height * 0.45f), merkez.Y + ny * (r + boyut.Height * 0.45f));
                // The "K" label normally sits beyond the needle tip. If it would cross the right
                // edge or the top, it moves beside the needle.
                if (konum.X + boyut.Width / 2 > _alan.Width - 2 || konum.Y - boyut.Height / 2 < 2)
                    konum = new PointF(merkez.X - txL * r * 0.55f, merkez.Y - tyL * r * 0.55f);
                g.DrawString("K", yaz, beyaz, konum.X - boyut.Width / 2, konum.Y - boyut.Height / 2);
            }
        }

        /// <summary>Fare kuzey işaretinin üzerinde mi?</summary>
        private bool KuzeyIsaretinde(Point p)
        {
            // Returns false until the marker has been drawn. The hit circle is 3 px larger than
            // the drawn one.
            if (_kuzeyIsareti.Width <= 0) return false;
            float mx = _kuzeyIsareti.X + _kuzeyIsareti.Width / 2, my = _kuzeyIsareti.Y + _kuzeyIsareti.Height / 2;
            float r = _kuzeyIsareti.Width / 2 + 3;
            return (p.X - mx) * (p.X - mx) + (p.Y - my) * (p.Y - my) <= r * r;
        }

        /// <summary>Sol alt köşeye doğu (Y), kuzey (X) ve yukarı (Z) eksen oklarını ve adlarını çizer.</summary>
        private void EksenGostergesiniCiz(Graphics g)
        {
            double sx, sy, ux, uy, uz, dx, dy, dz;
            Eksenler(out sx, out sy, out ux, out uy, out uz, out dx, out dy, out dz);
            // The legend origin is fixed 50 px from the bottom-left corner. Each arrow is 34 px
            // long, and screen y is negated because it grows downward. East uses (sx, ux), north
            // (sy, uy), and up (0, uz).
            PointF merkez = new PointF(50, _alan.Height - 50);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Eksen(sx, ux, Color.FromArgb(255, 90, 90), "Y");   // doğu: kırmızı
            Eksen(sy, uy, Color.FromArgb(90, 220, 90), "X");   // kuzey: yeşil
            Eksen(0, uz, Color.FromArgb(110, 160, 255), "Z");  // yukarı: mavi
            void Eksen(double ex, double ey, Color renk, string ad)
            {
                PointF uc = new PointF(merkez.X + (float)ex * 34, merkez.Y - (float)ey * 34);
                using (Pen kalem = new Pen(renk, 2))
                using (SolidBrush firca = new SolidBrush(renk))
                {
                    g.DrawLine(kalem, merkez, uc);
                    g.DrawString(ad, Font, firca, uc.X + (float)ex * 8 - 5, uc.Y - (float)ey * 8 - 7);
                }
            }
        }

        #endregion

        private void ResmiCiz()
        {
            LasBulutu b = _bulut;
            int genislik = _alan.Width, yukseklik = _alan.Height;
            // The bitmap and the three whole-frame buffers are reallocated together only when the
            // size changes, so they always share the size width × height.
            if (_resim == null || _resim.Width != genislik || _resim.Height != yukseklik)
            {
                _resim?.Dispose();
                _resim = new Bitmap(genislik, yukseklik, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                _pikselNoktasi = new int[genislik * yukseklik];
                _pikseller = new int[genislik * yukseklik];
                _derinlik = new float[genislik * yukseklik];
            }
            int[] pikseller = _pikseller, pikselNoktasi = _pikselNoktasi;
            float[] derinlik = _derinlik;
            int pikselSayisi = genislik * yukseklik;
            double sx, sy, ux, uy, uz, dx, dy, dz;
            Eksenler(out sx, out sy, out ux, out uy, out uz, out dx, out dy, out dz);
            // Projection coefficients are pre-multiplied by the scale. The depth vector is not
            // scaled, since it is only compared.
            float fsx = (float)(sx * _olcek), fsy = (float)(sy * _olcek);
            float fux = (float)(ux * _olcek), fuy = (float)(uy * _olcek), fuz = (float)(uz * _olcek);
            float fdx = (float)dx, fdy = (float)dy, fdz = (float)dz;
            // These offsets place the pivot at the area centre plus the pan offset.
            float kaydirX = (float)(genislik / 2.0 + _kayX - (sx * _pivotX + sy * _pivotY) * _olcek);
            float kaydirY = (float)(yukseklik / 2.0 + _kayY + (ux * _pivotX + uy * _pivotY + uz * _pivotZ) * _olcek);
            int boyut = _noktaBoyutu;
            // A fast redraw draws every adim-th point, keeping roughly 1.2 million at most.
            // Example: 6,000,000 points gives adim 5.
            int adim = _hizliCizim ? Math.Max(1, b.Sayi / 1200000) : 1;
            float[] xs = b.X, ys = b.Y, zs = b.Z;
            byte[] siniflar = b.Sinif;
            int[] renkler = _renkler;
            bool[] gorunur = _sinifGorunur;
            // Noktalar parçalara bölünür: her parça kendi derinlik tamponuna izdüşürülür (kilitsiz),
            // ardından satır satır birleştirilir. Derinliği en büyük olan görünür.
            int parcaSayisi = b.Sayi / adim >= 1500000 ? Environment.ProcessorCount : 1;
            // The per-part depth and index buffers are kept between frames. They are reallocated
            // only when a part is new or the pixel count has changed.
            while (_parcaDerinlikleri.Count < parcaSayisi) { _parcaDerinlikleri.Add(null); _parcaNoktalari.Add(null); }
            for (int p = 0; p < parcaSayisi; p++)
            {
                if (_parcaDerinlikleri[p] == null || _parcaDerinlikleri[p].Length != pikselSayisi)
                { _parcaDerinlikleri[p] = new float[pikselSayisi]; _parcaNoktalari[p] = new int[pikselSayisi]; }
            }
            Parallel.For(0, parcaSayisi, (p) =>
            {
                float[] d = _parcaDerinlikleri[p];
                int[] no = _parcaNoktalari[p];
                // Each part starts empty: the lowest possible depth and no point.
                for (int i = 0; i < pikselSayisi; i++) { d[i] = float.MinValue; no[i] = -1; }
                // Rounds the part's start up to a multiple of adim, so the sampled indices match a
                // single global stride. The long cast keeps Sayi × p from overflowing. Example:
                // Sayi = 10, 3 parts, adim = 2 gives parts drawing {0, 2}, {4} and {6, 8}.
                int baslangic = ((int)((long)b.Sayi * p / parcaSayisi) + adim - 1) / adim * adim;
                int bitis = (int)((long)b.Sayi * (p + 1) / parcaSayisi);
                for (int i = baslangic; i < bitis; i += adim)
                {
                    // Points whose class is hidden are skipped. The visibility array is indexed by
                    // the raw class byte.
                    if (!gorunur[siniflar[i]]) continue;
                    float x = xs[i], y = ys[i], z = zs[i];
                    float px = fsx * x + fsy * y + kaydirX;
                    // The up component is subtracted because screen y grows downward.
                    float py = kaydirY - (fux * x + fuy * y + fuz * z);
                    // Only the anchor pixel must lie inside the area. The boyut × boyut square
                    // grows right and down and is clipped by the loop bounds.
                    if (px < 0 || py < 0 || px >= genislik || py >= yukseklik) continue;
                    int xb = (int)px, yb = (int)py;
                    float zd = fdx * x + fdy * y + fdz * z; // kameraya göre derinlik
                    for (int satir = 0; satir < boyut && yb + satir < yukseklik; satir++)
                    {
                        int temel = (yb + satir) * genislik;
                        for (int sutun = 0; sutun < boyut && xb + sutun < genislik; sutun++)
                        {
                            int ofset = temel + xb + sutun;
                            // A depth test within this part: the larger depth wins, and on equal
                            // depth the earlier point stays.
                            if (zd <= d[ofset]) continue;
                            d[ofset] = zd;
                            no[ofset] = i;
                        }
                    }
                }
            });
            // Merges the parts row by row, keeping the largest depth of any part. Empty pixels get
            // index -1 and colour 0, which is black.
            Parallel.For(0, yukseklik, (satirNo) =>
            {
                int temel = satirNo * genislik;
                int son = temel + genislik;
                for (int p = temel; p < son; p++)
                {
                    float d = float.MinValue; int no = -1;
                    for (int k = 0; k < parcaSayisi; k++)
                    {
                        float dk = _parcaDerinlikleri[k][p];
                        if (dk > d) { d = dk; no = _parcaNoktalari[k][p]; }
                    }
                    derinlik[p] = d;
                    pikselNoktasi[p] = no;
                    pikseller[p] = no >= 0 ? renkler[no] : 0;
                }
            });
            BitmapData veri = _resim.LockBits(new Rectangle(0, 0, genislik, yukseklik),
                System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            try
            {
                // A single bulk copy is possible when the rows have no padding. Otherwise each row
                // is copied to its own stride offset.
                if (veri.Stride == genislik * 4) Marshal.Copy(pikseller, 0, veri.Scan0, pikseller.Length);
                else for (int satir = 0; satir < yukseklik; satir++)
                        Marshal.Copy(pikseller, satir * genislik, IntPtr.Add(veri.Scan0, satir * veri.Stride), genislik);
            }
            finally { _resim.UnlockBits(veri); }
            _resimGecerli = true;
        }

        private string DosyadakiSistemMetni()
        {
            LasBulutu b = _bulut;
            // An EPSG value of 0 means the file defines no system; only the stored name, if any,
            // is shown. Codes that KoordinatSistemi.Bul does not recognise are labelled as
            // unsupported. Callers must ensure _bulut is set.
            if (b.Epsg == 0) return "tanımlı değil" + (string.IsNullOrWhiteSpace(b.KoordinatSistemiAdi) ? "" : " (" + b.KoordinatSistemiAdi + ")");
            KoordinatSistemi s = KoordinatSistemi.Bul(b.Epsg);
            return (s != null ? s.ToString() : "EPSG:" + b.Epsg + (string.IsNullOrWhiteSpace(b.KoordinatSistemiAdi) ? "" : " - " + b.KoordinatSistemiAdi) + " (desteklenmiyor)");
        }

        private void SistemEtiketiniGuncelle()
        {
            if (_bulut == null) { _sistemLabel.Text = ""; return; }
            // Priority order: a system chosen by the user or produced by conversion, then the
            // file's EPSG code, then "not defined".
            if (_sistem != null) _sistemLabel.Text = "Koordinat sistemi: " + _sistem + " (" + _sistemKaynagi + ")";
            else if (_bulut.Epsg != 0) _sistemLabel.Text = "Koordinat sistemi: " + DosyadakiSistemMetni();
            else _sistemLabel.Text = "Koordinat sistemi: dosyada tanımlı değil";
        }

        private void KoordinatSisteminiAyarla()
        {
            LasBulutu b = _bulut;
            if (b == null) return;
            KoordinatSistemi kaynak, hedef;
            using (KoordinatSistemiForm f = new KoordinatSistemiForm(_sistem, DosyadakiSistemMetni(), _datum))
            {
                if (f.ShowDialog(this) != DialogResult.OK) return;
                kaynak = f.Kaynak;
                hedef = f.Hedef;
            }
            // With no target chosen, only the source system is recorded. Its origin reads
            // "dosyadan" when its EPSG matches the file, otherwise "elle tanımlandı".
            if (hedef == null)
            {
                if (!ReferenceEquals(kaynak, _sistem)) { _sistem = kaynak; _sistemKaynagi = kaynak == null ? null : (kaynak.Epsg == b.Epsg ? "dosyadan" : "elle tanımlandı"); }
                SistemEtiketiniGuncelle();
                return;
            }
            // Bulutun orta noktasına göre Türkiye kontrolü
            if (!kaynak.TurkiyeIcindeMi((b.MinX + b.MaxX) / 2, (b.MinY + b.MaxY) / 2)
                && MessageBox.Show("Bulutun koordinatları (Y " + Sayi((b.MinX + b.MaxX) / 2, "0.000") + ", X " + Sayi((b.MinY + b.MaxY) / 2, "0.000")
                    + ") seçilen mevcut sistemde (" + kaynak + ") Türkiye içine düşmüyor. Mevcut sistem yanlış seçilmiş ya da dosya yerel koordinatlarda olabilir; dönüşüm sonucu anlamsız olur.\n\nYine de dönüştürülsün mü?",
                    "Koordinat Sistemi", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
            Cursor = Cursors.WaitCursor;
            // Converts the coordinates synchronously on the UI thread with a wait cursor. The
            // finally block restores the cursor on both success and failure.
            try { b.KoordinatlariDonustur(new KoordinatDonusturucu(kaynak, hedef, _datum)); }
            catch (Exception ex)
            {
                MessageBox.Show("Koordinatlar dönüştürülemedi: " + ex.Message, "Koordinat Sistemi", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally { Cursor = Cursors.Default; }
            // After a successful conversion, the target becomes the current system. The alignment
            // line, info text and view fit are then recomputed for the new coordinates.
            _sistem = hedef;
            _sistemKaynagi = "EPSG:" + kaynak.Epsg + " sisteminden dönüştürüldü";
            SistemEtiketiniGuncelle();
            GuzergahCizgisiniHazirla();
            BilgiyiYaz();
            TumunuGoster();
        }

        #region Güzergah

        private void GuzergahSec()
        {
            using (OpenFileDialog d = new OpenFileDialog())
            {
                d.Title = "Güzergah Dosyası Seçin";
                d.Filter = "Güzergah (*.xml;*.valnetix)|*.xml;*.valnetix|Tüm dosyalar (*.*)|*.*";
                if (d.ShowDialog(this) == DialogResult.OK) GuzergahiYukle(d.FileName);
            }
        }

        /// <summary>Güzergah dosyasını okur, yatay geometriden güzergah nesnesini oluşturur ve bulut üzerinde gösterir.</summary>
        public void GuzergahiYukle(string dosyaYolu)
        {
            try
            {
                int geometriSon;
                // Reads the alignment list, builds the object from its horizontal geometry, and
                // treats a missing or empty result as an error. A blank name falls back to the
                // file name.
                var liste = ProjeKesitiForm.GuzergahOku(dosyaYolu, out geometriSon);
                GuzergahNesnesi g = GuzergahCizici.GuzergahOlustur(liste);
                if (g == null || g.Parcalar.Count == 0) throw new InvalidDataException("Dosyada güzergah (yatay geometri) bulunamadı.");
                if (string.IsNullOrWhiteSpace(g.Ad)) g.Ad = Path.GetFileNameWithoutExtension(dosyaYolu);
                _guzergah = g;
            }
            catch (Exception ex)
            {
                // Shows the inner exception's message when there is one, otherwise the exception's
                // own message.
                MessageBox.Show("Güzergah okunamadı: " + (ex.InnerException ?? ex).Message, "Nokta Bulutu",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            GuzergahCizgisiniHazirla();
            MenuleriGuncelle();
            // Güzergah bulutun kapsadığı alandan geçmiyorsa uyar
            if (_bulut != null)
            {
                BilgiyiYaz();
                // After the alignment line is prepared, a NaN _gzBasKm is taken to mean the
                // alignment does not cross the cloud's extent, and the user is warned to check the
                // coordinate systems.
                if (double.IsNaN(_gzBasKm))
                    MessageBox.Show("Güzergah yüklendi ancak nokta bulutunun kapsadığı alandan geçmiyor. Güzergah ile LAS dosyasının aynı koordinat sisteminde olduğunu kontrol edin.",
                        "Nokta Bulutu", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            _alan.Invalidate();
        }
        #endregion
    }
}
