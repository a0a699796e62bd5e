/*
 * Opens raster images through a GDAL library that is found and loaded at run time instead of being
 * linked at build time. It serves each image as fixed 256-pixel tiles across a chain of halving
 * levels. The static part searches candidate folders and loads the first gdal*.dll that exports
 * every needed function. It binds those exports to delegate fields, sets plugin and data paths,
 * and caches the outcome. Each instance loads the library, opens its dataset and reads size, band
 * type, nodata value and position. KaroyuDosyadanOku then maps a tile back to a base-image window
 * and lets GDAL resample it, with one static lock guarding every native call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// ECW/JP2 (ve GDAL'ın okuduğu tüm ızgara biçimleri) için arka uç.
    ///
    /// GDAL uygulamaya GÖMÜLMEZ — QGIS'in ya da OSGeo4W'nin kendi kurulumundan
    /// (bin\gdal*.dll ve bin\gdalplugins) çalışma anında yüklenir.
    ///
    /// Bulunamazsa uygulama çökmez; ECW açılırken GDAL'ın nereye bakıldığı ve
    /// neden çalışmadığı bir iletiyle söylenir.
    /// </summary>
    public class GdalKaynagi : RasterKaynagi
    {
        /// <summary>
        /// Thrown by the constructor when no GDAL library could be loaded; its message is the
        /// search report built by Yukle.
        /// </summary>
        public class GdalYokException : Exception
        {
            public GdalYokException(string mesaj) : base(mesaj) { }
        }

        /// <summary>
        /// Edge length of every tile at every level, the size at which the level chain stops, and
        /// the stride that turns tile column and row into pixel offsets.
        /// </summary>
        private const int KaroBoyu = 256;

        /// <summary>
        /// Native dataset handle from GDALOpen; Dispose resets it to zero, after which tile reads
        /// throw.
        /// </summary>
        private IntPtr _veriSeti;
        private readonly int _bantSayisi;
        /// <summary>
        /// Band order for colour reads: with three or more bands, bands 3, 2 and 1 land in bytes 0,
        /// 1 and 2 of each pixel, giving B, G, R order; otherwise band 1 fills all three bytes and
        /// gives grey.
        /// </summary>
        private readonly int[] _bantlar;
        /// <summary>
        /// Nodata value of band 1, left as NaN when the band declares none.
        /// </summary>
        private readonly double _veriYok = double.NaN;

        public GdalKaynagi(string dosyaYolu)
        {
            DosyaYolu = dosyaYolu;

            string hata;
            // Loading runs before the lock is taken, so a missing library and an unopenable file
            // reach the caller as different exception types.
            if (!Yukle(out hata))
                throw new GdalYokException(hata);

            lock (Kilit)
            {
                // Access 0 is read-only; the path goes in as null-terminated UTF-8, which matches
                // the GDAL_FILENAME_IS_UTF8 option set during loading.
                _veriSeti = _gdalOpen(Utf8(dosyaYolu), 0);   // salt okunur
                if (_veriSeti == IntPtr.Zero)
                {
                    string son = SonHata();
                    // For a failed .ecw file, asking for an "ECW" driver separates a missing
                    // plugin from a file GDAL could not read.
                    if (Path.GetExtension(dosyaYolu).Equals(".ecw", StringComparison.OrdinalIgnoreCase)
                        && !SurucuVar("ECW"))
                        throw new NotSupportedException(
                            "GDAL bulundu (" + YuklenenDll + ") ama ECW sürücüsü yok. GDAL'ın ECW eklentisini kurun (OSGeo4W: gdal-ecw).");
                    throw new NotSupportedException(
                        "GDAL dosyayı açamadı" + (string.IsNullOrEmpty(son) ? "." : ": " + son));
                }

                int genislik = _gdalGetRasterXSize(_veriSeti);
                int yukseklik = _gdalGetRasterYSize(_veriSeti);
                _bantSayisi = _gdalGetRasterCount(_veriSeti);
                if (genislik <= 0 || yukseklik <= 0 || _bantSayisi <= 0)
                    throw new NotSupportedException("GDAL resmin boyutunu okuyamadı.");

                // 3+ bant: renk; 1 bant: tipi byte değilse sayısal derinlik
                IntPtr b1 = _gdalGetRasterBand(_veriSeti, 1);
                int tip = _gdalGetRasterDataType(b1);
                // Only a single-band image of a non-byte type is numeric depth data; byte images,
                // and any image with two or more bands whatever their type, take the colour path.
                SayisalVeri = _bantSayisi == 1 && tip != GDT_Byte;

                int nodata;
                double v = _gdalGetRasterNoDataValue(b1, out nodata);
                // The out flag tells whether a nodata value exists; the returned double is kept
                // only when the flag is nonzero.
                if (nodata != 0) _veriYok = v;

                _bantlar = _bantSayisi >= 3 ? new[] { 3, 2, 1 } : new[] { 1, 1, 1 };

                // dünya dosyası yoksa veri setinin kendi dönüşümü
                double[] d = new double[6];
                // The geotransform is accepted only on success (0) for a north-up image: positive
                // pixel width, negative pixel height and zero rotation terms. For example,
                // {500000, 0.5, 0, 4200000, 0, -0.5} gives top-left (500000, 4200000) and 0.5 by
                // 0.5 pixels, with PikselY stored positive.
                if (_gdalGetGeoTransform(_veriSeti, d) == 0
                    && d[1] > 0 && d[5] < 0 && d[2] == 0 && d[4] == 0)
                {
                    SolX = d[0]; UstY = d[3];
                    PikselX = d[1]; PikselY = -d[5];
                    KonumVar = true;
                }

                IntPtr surucu = _gdalGetDatasetDriver(_veriSeti);
                // A null driver handle yields an empty name; the name only feeds the Bicim text.
                string surucuAdi = surucu == IntPtr.Zero
                    ? "" : Marshal.PtrToStringAnsi(_gdalGetDriverShortName(surucu));
                Bicim = "GDAL " + surucuAdi + " (" + _bantSayisi + " bant)";

                int g = genislik, y = yukseklik;
                // Halves each side with rounding up, never below 1, until both fit in one tile.
                // For 1000 by 600, the levels are 1000x600, then 500x300, then 250x150, which fits
                // and stops, giving three levels with level 0 at full resolution.
                while (true)
                {
                    Seviyeler.Add(new RasterSeviyesi { Genislik = g, Yukseklik = y, KaroGenislik = KaroBoyu, KaroYukseklik = KaroBoyu });
                    if (g <= KaroBoyu && y <= KaroBoyu) break;
                    g = Math.Max(1, (g + 1) / 2);
                    y = Math.Max(1, (y + 1) / 2);
                }
            }

            // Runs outside the lock, and only when the embedded geotransform was missing or
            // rejected.
            if (!KonumVar) DunyaDosyasiOku();
            Hazirla();
        }

        public override void Dispose()
        {
            // Closing under the shared lock keeps it from overlapping a tile read on another
            // thread; because the handle is zeroed, a second Dispose skips GDALClose.
            lock (Kilit)
            {
                if (_veriSeti != IntPtr.Zero) _gdalClose(_veriSeti);
                _veriSeti = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Reads one tile of a reduced level by asking GDAL to resample the matching
        /// full-resolution window into the tile buffer.
        /// </summary>
        protected override RasterKaro KaroyuDosyadanOku(int seviye, int sutun, int satir)
        {
            RasterSeviyesi s = Seviyeler[seviye];
            RasterSeviyesi temel = Seviyeler[0];
            // For a 1000 by 600 image, level 1 is 500 by 300, so oran = oranY = 2. Column 1, row 1
            // gives x0 = y0 = 256, bu = 244 and bu2 = 44. That reads a 488 by 88 source window at
            // (512, 512) into a 244 by 44 buffer.
            double oran = temel.Genislik / (double)s.Genislik;
            double oranY = temel.Yukseklik / (double)s.Yukseklik;

            int x0 = sutun * KaroBoyu, y0 = satir * KaroBoyu;
            // Edge tiles are narrower than KaroBoyu; a column or row past the level's end makes
            // these zero or negative.
            int bu = Math.Min(KaroBoyu, s.Genislik - x0);
            int bu2 = Math.Min(KaroBoyu, s.Yukseklik - y0);

            int kx0 = (int)Math.Round(x0 * oran);
            int ky0 = (int)Math.Round(y0 * oranY);
            // Clamped because the rounded, scaled edge could step past the base image.
            int kx1 = Math.Min(temel.Genislik, (int)Math.Round((x0 + bu) * oran));
            int ky1 = Math.Min(temel.Yukseklik, (int)Math.Round((y0 + bu2) * oranY));

            RasterKaro k = new RasterKaro { Genislik = KaroBoyu, Yukseklik = KaroBoyu };
            // Empty windows return a blank tile without touching GDAL or the lock; every tile is
            // KaroBoyu square, and reads fill only its top-left bu by bu2 part.
            if (bu <= 0 || bu2 <= 0 || kx1 <= kx0 || ky1 <= ky0) return k;

            lock (Kilit)
            {
                // Checked inside the lock, so Dispose cannot close the handle between this check
                // and the read.
                if (_veriSeti == IntPtr.Zero) throw new ObjectDisposedException("GDAL veri seti kapalı.");

                if (SayisalVeri)
                {
                    // GDAL kendi tipine dönüştürür; istenen daha küçükse (ör.
                    // Float64 → Float32) değer kaybı olmaz, bu yüzden Float32'ye
                    // sorarız (karoluk bellek kullanımı yarıya iner).
                    float[] veri = new float[KaroBoyu * KaroBoyu];
                    // NaN fill makes the unused margin of an edge tile read as no data.
                    for (int i = 0; i < veri.Length; i++) veri[i] = float.NaN;

                    float[] tampon = new float[bu * bu2];
                    GCHandle gc = GCHandle.Alloc(tampon, GCHandleType.Pinned);
                    try
                    {
                        IntPtr b1 = _gdalGetRasterBand(_veriSeti, 1);
                        // Pixel and line spacing of 0 give GDAL's packed layout with row stride
                        // bu, which the copy below relies on; the pin is released in finally even
                        // when the read throws.
                        int h = _gdalRasterIO(b1, 0, kx0, ky0, kx1 - kx0, ky1 - ky0,
                            gc.AddrOfPinnedObject(), bu, bu2, GDT_Float32, 0, 0);
                        if (h != 0) throw new IOException("GDAL okuma hatası: " + SonHata());
                    }
                    finally { gc.Free(); }

                    for (int yy = 0; yy < bu2; yy++)
                        for (int xx = 0; xx < bu; xx++)
                        {
                            float v = tampon[yy * bu + xx];
                            // Copies each row from stride bu into the 256-wide tile and turns
                            // nodata and infinities into NaN. When no nodata is declared, _veriYok
                            // is NaN, which never compares equal, so only infinities are replaced.
                            veri[yy * KaroBoyu + xx] = (v == (float)_veriYok || float.IsInfinity(v)) ? float.NaN : v;
                        }
                    k.Deger = veri;
                }
                else
                {
                    byte[] tampon = new byte[bu * bu2 * 4];
                    // Pixel spacing 4, line spacing bu * 4 and band spacing 1 interleave the three
                    // requested bands into bytes 0 to 2 of each pixel; byte 3 is never written.
                    GCHandle gc = GCHandle.Alloc(tampon, GCHandleType.Pinned);
                    try
                    {
                        // BGRA düzenine doğrudan oku (bantlar: [3,2,1])
                        int h = _gdalDatasetRasterIO(_veriSeti, 0, kx0, ky0, kx1 - kx0, ky1 - ky0,
                            gc.AddrOfPinnedObject(), bu, bu2, GDT_Byte, 3, _bantlar, 4, bu * 4, 1);
                        if (h != 0) throw new IOException("GDAL okuma hatası: " + SonHata());
                    }
                    finally { gc.Free(); }

                    int[] argb = new int[KaroBoyu * KaroBoyu];
                    for (int yy = 0; yy < bu2; yy++)
                        for (int xx = 0; xx < bu; xx++)
                        {
                            int i = (yy * bu + xx) * 4;
                            int b = tampon[i], gn = tampon[i + 1], r = tampon[i + 2];
                            // Alpha is forced to 0xFF; for example, b = 10, g = 20, r = 30 pack to
                            // 0xFF1E140A.
                            argb[yy * KaroBoyu + xx] = unchecked((int)0xFF000000) | (r << 16) | (gn << 8) | b;
                        }
                    k.Argb = argb;
                }
            }
            return k;
        }

        #region Dışarı açık durum

        /// <summary>Yüklenmiş GDAL DLL'inin yolu.</summary>
        public static string YuklenenDll { get; private set; }

        /// <summary>GDAL bulunabilir mi (bir kez dener, sonucu önbelleğe alır).</summary>
        public static bool Kullanilabilir
        {
            // Goes through Yukle, so the first check runs the full search and later checks return
            // the cached result.
            get { string hata; return Yukle(out hata); }
        }

        #endregion
        #region gdal.dll yükleme (dinamik; gömülü değil)

        /// <summary>
        /// One lock for loading, binding and every native GDAL call across all instances.
        /// </summary>
        private static readonly object Kilit = new object();
        /// <summary>
        /// _yuklemeHatasi keeps the first failed search so Yukle never searches again; only a
        /// successful DllYukle clears it.
        /// </summary>
        private static bool _yuklendi;
        private static string _yuklemeHatasi;

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)] private static extern IntPtr LoadLibraryEx(string dosya, IntPtr ayrilmis, uint bayraklar);
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)] private static extern bool SetDllDirectory(string klasor);
        [DllImport("kernel32", SetLastError = true)] private static extern IntPtr GetProcAddress(IntPtr modul, string ad);
        /// <summary>
        /// With a full path, this flag makes Windows resolve the library's dependencies starting
        /// from its own folder.
        /// </summary>
        private const uint LoadWithAlteredSearchPath = 0x00000008;

        /// <summary>
        /// Per-user file under application data that holds the folder saved by KlasorAyarla.
        /// </summary>
        private static string AyarDosyasi
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "XmlToValnetix", "gdal.ini");
            }
        }

        /// <summary>
        /// Loads from a folder the user names, bypassing the failure cached by Yukle. On success
        /// the folder is saved so AdayKlasorler tries it first, and write errors are ignored
        /// because the library is already loaded. If a library is already loaded, the call succeeds
        /// without looking at the folder.
        /// </summary>
        public static bool KlasorAyarla(string klasor, out string hata)
        {
            lock (Kilit)
            {
                if (_yuklendi) { hata = null; return true; }
                if (!DllYukle(klasor, out hata)) return false;
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(AyarDosyasi));
                    File.WriteAllText(AyarDosyasi, klasor, Encoding.UTF8);
                }
                catch (Exception) { }
                return true;
            }
        }

        /// <summary>
        /// Yields folders lazily in priority order, so Yukle's first successful load skips the
        /// remaining scans.
        /// </summary>
        private static IEnumerable<string> AdayKlasorler()
        {
            if (File.Exists(AyarDosyasi))
            {
                string kayitli = File.ReadAllText(AyarDosyasi).Trim();
                if (kayitli.Length > 0) yield return kayitli;
            }
            string uygulama = AppDomain.CurrentDomain.BaseDirectory;
            yield return Path.Combine(uygulama, "gdal");
            yield return uygulama;
            // kurulu QGIS / OSGeo4W
            foreach (string kok in new[] { "C:\\OSGeo4W", "C:\\OSGeo4W64" })
                yield return Path.Combine(kok, "bin");
            // Distinct drops the literal path when it equals the system Program Files folder.
            // Listing errors count as no matches. Installs are tried in descending ordinal name
            // order.
            foreach (string kok in new[] { Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "C:\\Program Files" }.Distinct())
            {
                string[] qgis;
                try { qgis = Directory.Exists(kok) ? Directory.GetDirectories(kok, "QGIS*") : new string[0]; }
                catch (Exception) { qgis = new string[0]; }
                foreach (string klasor in qgis.OrderByDescending(k => k, StringComparer.OrdinalIgnoreCase))
                    yield return Path.Combine(klasor, "bin");
            }
        }

        /// <summary>
        /// Skips folders that do not exist, and folders with no matching DLL add nothing to the
        /// report. The failure text is cached, so later constructors fail at once without searching
        /// again.
        /// </summary>
        private static bool Yukle(out string hata)
        {
            lock (Kilit)
            {
                if (_yuklendi) { hata = null; return true; }
                if (_yuklemeHatasi != null) { hata = _yuklemeHatasi; return false; }

                List<string> denenenler = new List<string>();
                foreach (string klasor in AdayKlasorler())
                {
                    if (!Directory.Exists(klasor)) continue;
                    string dllHata;
                    if (DllYukle(klasor, out dllHata)) { hata = null; return true; }
                    if (dllHata != null) denenenler.Add(klasor + ": " + dllHata);
                }
                _yuklemeHatasi = "GDAL bulunamadı. ECW dosyalarını açmak için ECW sürücülü GDAL gerekir (QGIS ya da OSGeo4W + gdal-ecw)."
                    + (denenenler.Count > 0 ? Environment.NewLine + string.Join(Environment.NewLine, denenenler) : "");
                hata = _yuklemeHatasi;
                return false;
            }
        }

        /// <summary>Klasördeki gdal*.dll'i (sürüm numaralı olan önce) dener.</summary>
        private static bool DllYukle(string klasor, out string hata)
        {
            hata = null;
            // Longer names come first, so gdal310.dll is tried before gdal.dll; names of equal
            // length go in descending order, so gdal311.dll comes before gdal310.dll.
            string[] dller;
            try
            {
                // gdal111.dll, gdal.dll, gdal310.dll...: ad "gdal" ile başlamalı
                // ve ondan sonra yalnız sürüm rakamı gelmeli; "gdal_wrap.dll"
                // gibi İSTEMCİ kütüphaneleri GDAL'ın kendisi değil.
                dller = Directory.GetFiles(klasor, "gdal*.dll")
                    .Where(d => System.Text.RegularExpressions.Regex.IsMatch(Path.GetFileName(d), @"^gdal\d*\.dll$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    .OrderByDescending(d => d.Length)
                    .ThenByDescending(d => d, StringComparer.OrdinalIgnoreCase)
                    .ToArray();
            }
            catch (Exception e) { hata = e.Message; return false; }
            // Here hata is still null, which tells Yukle to leave this folder out of its report.
            if (dller.Length == 0) return false;

            foreach (string dll in dller)
            {
                // Set before each attempt so the libraries that GDAL depends on are found in its
                // folder.
                SetDllDirectory(klasor);     // bağımlı DLL'lerin arandığı yer
                IntPtr modul = LoadLibraryEx(dll, IntPtr.Zero, LoadWithAlteredSearchPath);
                if (modul == IntPtr.Zero)
                {
                    // GetLastWin32Error is meaningful because the import declares SetLastError;
                    // only the last failure in this folder survives the loop.
                    hata = Path.GetFileName(dll) + " yüklenemedi (hata " + Marshal.GetLastWin32Error()
                        + (Environment.Is64BitProcess ? ", 64 bit GDAL gerekir" : "") + ")";
                    continue;
                }

                // A library missing any required export is skipped and the next candidate is
                // tried.
                try { Bagla(modul); }
                catch (EntryPointNotFoundException e) { hata = Path.GetFileName(dll) + ": " + e.Message; continue; }

                // DLL'ler kendi eklentilerini kendi konumundan arar; .ecw için
                // driver klasörünü ve coğrafi veri klasörünü bildiririz.
                string qgis = Path.GetDirectoryName(klasor.TrimEnd('\\', '/')) ?? klasor;
                // The parent of the bin folder is taken as the install root. The first existing
                // plugin folder in this order becomes GDAL_DRIVER_PATH.
                foreach (string aday in new[] { Path.Combine(qgis, "apps", "gdal", "lib", "gdalplugins"),
                                                Path.Combine(klasor, "gdalplugins"),
                                                Path.Combine(qgis, "lib", "gdalplugins") })
                    if (Directory.Exists(aday)) { _cplSetConfigOption(Utf8("GDAL_DRIVER_PATH"), Utf8(aday)); break; }
                // The first existing folder becomes GDAL_DATA; if none exists, the option stays
                // unset.
                foreach (string aday in new[] { Path.Combine(qgis, "apps", "gdal", "share", "gdal"),
                                                Path.Combine(qgis, "share", "gdal") })
                    if (Directory.Exists(aday)) { _cplSetConfigOption(Utf8("GDAL_DATA"), Utf8(aday)); break; }
                _cplSetConfigOption(Utf8("GDAL_FILENAME_IS_UTF8"), Utf8("YES"));

                // Sessiz işleyiciyle GDAL'ın ikaz gürültüsünü kes.
                IntPtr isleyici = GetProcAddress(modul, "CPLQuietErrorHandler");
                // If the quiet handler is not exported, GDAL's default handler stays in place.
                if (isleyici != IntPtr.Zero) _cplSetErrorHandler(isleyici);

                // Runs after the options above, so the driver path is already set when drivers
                // register.
                _gdalAllRegister();
                // Success clears any cached failure, which lets KlasorAyarla recover after Yukle
                // has failed.
                _yuklendi = true; _yuklemeHatasi = null;
                YuklenenDll = dll;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A missing export throws EntryPointNotFoundException, which DllYukle catches.
        /// </summary>
        private static T Islev<T>(IntPtr modul, string ad) where T : class
        {
            IntPtr p = GetProcAddress(modul, ad);
            if (p == IntPtr.Zero) throw new EntryPointNotFoundException(ad + " bulunamadı");
            return Marshal.GetDelegateForFunctionPointer(p, typeof(T)) as T;
        }

        /// <summary>
        /// Binds all eighteen functions into static fields, so every instance shares the one loaded
        /// library.
        /// </summary>
        private static void Bagla(IntPtr m)
        {
            _gdalAllRegister = Islev<GDALAllRegisterD>(m, "GDALAllRegister");
            _gdalOpen = Islev<GDALOpenD>(m, "GDALOpen");
            _gdalClose = Islev<GDALCloseD>(m, "GDALClose");
            _gdalGetRasterXSize = Islev<GDALGetRasterSizeD>(m, "GDALGetRasterXSize");
            _gdalGetRasterYSize = Islev<GDALGetRasterSizeD>(m, "GDALGetRasterYSize");
            _gdalGetRasterCount = Islev<GDALGetRasterSizeD>(m, "GDALGetRasterCount");
            _gdalGetRasterBand = Islev<GDALGetRasterBandD>(m, "GDALGetRasterBand");
            _gdalGetRasterDataType = Islev<GDALGetRasterDataTypeD>(m, "GDALGetRasterDataType");
            _gdalGetRasterNoDataValue = Islev<GDALGetRasterNoDataValueD>(m, "GDALGetRasterNoDataValue");
            _gdalGetGeoTransform = Islev<GDALGetGeoTransformD>(m, "GDALGetGeoTransform");
            _gdalRasterIO = Islev<GDALRasterIOD>(m, "GDALRasterIO");
            _gdalDatasetRasterIO = Islev<GDALDatasetRasterIOD>(m, "GDALDatasetRasterIO");
            _gdalGetDatasetDriver = Islev<GDALGetDatasetDriverD>(m, "GDALGetDatasetDriver");
            _gdalGetDriverShortName = Islev<GDALGetDriverShortNameD>(m, "GDALGetDriverShortName");
            _gdalGetDriverByName = Islev<GDALGetDriverByNameD>(m, "GDALGetDriverByName");
            _cplSetConfigOption = Islev<CPLSetConfigOptionD>(m, "CPLSetConfigOption");
            _cplGetLastErrorMsg = Islev<CPLGetLastErrorMsgD>(m, "CPLGetLastErrorMsg");
            _cplSetErrorHandler = Islev<CPLSetErrorHandlerD>(m, "CPLSetErrorHandler");
        }

        /// <summary>
        /// The element added by Array.Resize is zero, which is the terminator the C API expects;
        /// for example, "é" becomes C3 A9 00.
        /// </summary>
        private static byte[] Utf8(string metin)
        {
            byte[] b = Encoding.UTF8.GetBytes(metin);
            Array.Resize(ref b, b.Length + 1);
            return b;
        }

        /// <summary>
        /// Returns "" before binding or when GDAL has no message, so callers can append the result
        /// directly.
        /// </summary>
        private static string SonHata()
        {
            IntPtr p = _cplGetLastErrorMsg == null ? IntPtr.Zero : _cplGetLastErrorMsg();
            return p == IntPtr.Zero ? "" : Marshal.PtrToStringAnsi(p);
        }

        /// <summary>
        /// Requires a bound library; it is used only after a failed open.
        /// </summary>
        private static bool SurucuVar(string ad)
        {
            return _gdalGetDriverByName(Utf8(ad)) != IntPtr.Zero;
        }

        #region İşlev türleri

        /// <summary>
        /// Text goes in as byte arrays from Utf8, so marshalling never converts a path to ANSI.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate void GDALAllRegisterD();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate IntPtr GDALOpenD(byte[] dosya, int erisim);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate void GDALCloseD(IntPtr veriSeti);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int GDALGetRasterSizeD(IntPtr veriSeti);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate IntPtr GDALGetRasterBandD(IntPtr veriSeti, int bant);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int GDALGetRasterDataTypeD(IntPtr bant);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate double GDALGetRasterNoDataValueD(IntPtr bant, out int var);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int GDALGetGeoTransformD(IntPtr veriSeti, [Out] double[] donusum);
        /// <summary>
        /// yazma 0 means read; x, y, g and h give the source window in base pixels, and tg and th
        /// give the buffer size GDAL resamples into.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int GDALRasterIOD(IntPtr bant, int yazma, int x, int y, int g, int h,
            IntPtr tampon, int tg, int th, int tip, int pikselAdim, int satirAdim);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int GDALDatasetRasterIOD(IntPtr veriSeti, int yazma, int x, int y, int g, int h,
            IntPtr tampon, int tg, int th, int tip, int bantSayisi, [In] int[] bantlar, int pikselAdim, int satirAdim, int bantAdim);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate IntPtr GDALGetDatasetDriverD(IntPtr veriSeti);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate IntPtr GDALGetDriverShortNameD(IntPtr surucu);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate IntPtr GDALGetDriverByNameD(byte[] ad);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate void CPLSetConfigOptionD(byte[] anahtar, byte[] deger);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate IntPtr CPLGetLastErrorMsgD();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate IntPtr CPLSetErrorHandlerD(IntPtr isleyici);

        private static GDALAllRegisterD _gdalAllRegister;
        private static GDALOpenD _gdalOpen;
        private static GDALCloseD _gdalClose;
        private static GDALGetRasterSizeD _gdalGetRasterXSize, _gdalGetRasterYSize, _gdalGetRasterCount;
        private static GDALGetRasterBandD _gdalGetRasterBand;
        private static GDALGetRasterDataTypeD _gdalGetRasterDataType;
        private static GDALGetRasterNoDataValueD _gdalGetRasterNoDataValue;
        private static GDALGetGeoTransformD _gdalGetGeoTransform;
        private static GDALRasterIOD _gdalRasterIO;
        private static GDALDatasetRasterIOD _gdalDatasetRasterIO;
        private static GDALGetDatasetDriverD _gdalGetDatasetDriver;
        private static GDALGetDriverShortNameD _gdalGetDriverShortName;
        private static GDALGetDriverByNameD _gdalGetDriverByName;
        private static CPLSetConfigOptionD _cplSetConfigOption;
        private static CPLGetLastErrorMsgD _cplGetLastErrorMsg;
        private static CPLSetErrorHandlerD _cplSetErrorHandler;

        /// <summary>
        /// GDAL type codes for unsigned byte and 32-bit float, used to classify band 1 and to
        /// request buffer types.
        /// </summary>
        private const int GDT_Byte = 1;
        private const int GDT_Float32 = 6;

        #endregion

        #endregion
    }
}
