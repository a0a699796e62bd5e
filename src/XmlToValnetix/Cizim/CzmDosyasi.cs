/*
 * Saves an object graph rooted at a CzmIcerik to a file and reads it back. The file has a 5-byte
 * ASCII signature and a 4-byte format version, followed by a GZip body. Yazici numbers each
 * reachable reference object once and collects a type table, object headers and object contents,
 * which Bitir writes in that order. Okuyucu reverses this: it resolves the type table, creates
 * every object from its header, fills contents in a second pass, runs deferred dictionary and set
 * insertions, and then fills readonly fields of objects built without a constructor. Izinli is
 * checked on both sides and caches its per-type decision, and fields are matched by a
 * "DeclaringType.Name.FieldName" key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Bir <see cref="CzmIcerik"/>i <c>.czm</c> dosyasına kaydeder ve oradan okur.
    /// </summary>
    public static class CzmDosyasi
    {
        /// <summary>
        /// Ac compares the first bytes of the file with these exact bytes before reading anything
        /// else.
        /// </summary>
        private static readonly byte[] Imza = Encoding.ASCII.GetBytes("XKCZM");
        /// <summary>
        /// Ac accepts files with this version or a lower one and rejects files with a higher stored
        /// version.
        /// </summary>
        private const int BicimSurumu = 1;

        /// <summary>
        /// The whole graph is serialized in memory before any file is opened, so an exception
        /// thrown while walking the objects leaves the target file untouched.
        /// </summary>
        public static void Kaydet(string yol, CzmIcerik icerik)
        {
            // Yaz walks the full graph and records numbers, headers and contents in Yazici's
            // buffers; Bitir later only copies them out.
            var yazici = new Yazici();
            yazici.Yaz(icerik);

            // The data goes to a sibling temporary file first and is swapped in at the end, so a
            // failed write does not truncate an existing drawing.
            string gecici = yol + ".tmp";
            using (var dosya = new FileStream(gecici, FileMode.Create, FileAccess.Write))
            {
                // The signature and version are written uncompressed, so Ac can check them before
                // it creates the GZip stream.
                dosya.Write(Imza, 0, Imza.Length);
                // BitConverter uses the machine's byte order, and Ac reads the value back with
                // BitConverter as well.
                var surum = BitConverter.GetBytes(BicimSurumu);
                dosya.Write(surum, 0, surum.Length);

                // Disposing the writer and the GZip stream writes the compressed trailer before
                // the temporary file is closed.
                using (var gzip = new GZipStream(dosya, CompressionLevel.Optimal))
                using (var w = new BinaryWriter(gzip, Encoding.UTF8))
                    yazici.Bitir(w);
            }
            // File.Replace needs an existing destination and File.Move is used when there is none,
            // which is why the existence check picks between them.
            if (File.Exists(yol)) File.Replace(gecici, yol, null);
            else File.Move(gecici, yol);
        }

        /// <summary>
        /// Reads a file written by Kaydet; the stream layout must match Kaydet and Yazici.Bitir
        /// byte for byte.
        /// </summary>
        public static CzmIcerik Ac(string yol)
        {
            using (var dosya = new FileStream(yol, FileMode.Open, FileAccess.Read))
            {
                byte[] imza = new byte[Imza.Length];
                // A file shorter than the signature or with different leading bytes is rejected
                // with InvalidDataException.
                if (dosya.Read(imza, 0, imza.Length) != imza.Length || !imza.SequenceEqual(Imza))
                    throw new InvalidDataException("Dosya bir XmlToValnetix çizimi (CZM) değil.");
                byte[] surum4 = new byte[sizeof(int)];
                dosya.Read(surum4, 0, surum4.Length);
                // The version is decoded with the same BitConverter byte order that Kaydet used.
                int surum = BitConverter.ToInt32(surum4, 0);
                // Older or equal versions pass, so a version 1 file is read by this code and a
                // version 2 file is refused with its number in the message.
                if (surum > BicimSurumu)
                    throw new InvalidDataException("Dosya programın bu sürümünden daha yeni bir sürümle kaydedilmiş (CZM sürüm " + surum + ").");

                // Everything after the 9 header bytes is decompressed and parsed by Okuyucu.
                using (var gzip = new GZipStream(dosya, CompressionMode.Decompress))
                using (var r = new BinaryReader(gzip, Encoding.UTF8))
                {
                    var okuyucu = new Okuyucu(r);
                    // Oku returns object number 0, which is the root registered first by Yaz. If
                    // that object is missing, was skipped or is not a CzmIcerik, the load fails.
                    return okuyucu.Oku() as CzmIcerik
                        ?? throw new InvalidDataException("Dosyanın içeriği okunamadı.");
                }
            }
        }


        // --- Güvenlik --------------------------------------------------------------

        /// <summary>
        /// Kod çalıştırabilen ya da dosyaya yazılması anlamsız olan tipler
        /// (Delegate, MarshalByRefObject, MemberInfo, <see cref="Assembly"/>, işaretçiler, task'ler ...).
        /// </summary>
        private static bool Atlanacak(Type t) =>
            typeof(Delegate).IsAssignableFrom(t)
            || typeof(MarshalByRefObject).IsAssignableFrom(t)
            || typeof(MemberInfo).IsAssignableFrom(t)
            || typeof(Assembly).IsAssignableFrom(t)
            || t == typeof(IntPtr) || t == typeof(UIntPtr) || t.IsPointer || t.IsByRef
            || typeof(WeakReference).IsAssignableFrom(t)
            || typeof(CriticalFinalizerObject).IsAssignableFrom(t)
            || typeof(System.Threading.Tasks.Task).IsAssignableFrom(t)
            || t.IsCOMObject;

        /// <summary>Bu tip yüklenebilir mi? Her alan için yeniden kontrol etmemek diye önbelleğe alınır.</summary>
        private static readonly Dictionary<Type, bool> IzinOnbellegi = new Dictionary<Type, bool>();
        /// <summary>
        /// Compared case-insensitively with the assembly's simple name. Any type from these
        /// assemblies is allowed regardless of its namespace, before the primitive and namespace
        /// rules in IzinHesapla are applied.
        /// </summary>
        private static readonly HashSet<string> BizimAssembly = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "XmlToValnetix", "Common", "DXFLib", "netDxf",
        };

        /// <summary>
        /// Memoizes IzinHesapla per type under a lock shared by writing and reading. The recursion
        /// from IzinHesapla back into Izinli re-enters the same lock on the same thread, which
        /// Monitor allows.
        /// </summary>
        private static bool Izinli(Type t)
        {
            lock (IzinOnbellegi)
            {
                // A cached answer is returned without recomputing, including cached refusals.
                if (IzinOnbellegi.TryGetValue(t, out bool izin)) return izin;
                izin = IzinHesapla(t);
                IzinOnbellegi[t] = izin;
                return izin;
            }
        }

        /// <summary>
        /// Decides whether a type may be written or created. Arrays follow their element type, and
        /// the skip list wins next.
        /// </summary>
        private static bool IzinHesapla(Type t)
        {
            if (t.IsArray) return Izinli(t.GetElementType());
            if (Atlanacak(t)) return false;
            // A closed generic needs both its definition and every argument to be allowed. For
            // example, List<Point> passes because List<> is in System.Collections.Generic and
            // Point is a System.Drawing value type.
            if (t.IsGenericType && !t.IsGenericTypeDefinition)
                return IzinHesapla(t.GetGenericTypeDefinition())
                    && t.GetGenericArguments().All(Izinli);

            // Uses the simple assembly name, so version and culture do not affect the check.
            var asm = t.Assembly.GetName().Name;
            if (BizimAssembly.Contains(asm)) return true; // bu programın — veri sınıfları buradadır
            // object is allowed so that fields declared as object pass; DegerYaz still checks the
            // runtime type of the actual value.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(object)) return true;
            switch (t.Namespace)
            {
                // Covers List<>, Dictionary<,> and every other type in this namespace; element
                // types are still checked through the generic arguments.
                case "System.Collections.Generic":
                    return true; // List<>, Dictionary<,> ve benzerleri
                case "System":
                    // In System only value types such as DateTime or Guid and types whose name
                    // starts with Tuple pass; reference types like Type or Exception do not.
                    return t.IsValueType || t.Name.StartsWith("Tuple", StringComparison.Ordinal);
                case "System.Drawing":
                    // Only structs from System.Drawing pass, so classes from that namespace are
                    // refused.
                    return t.IsValueType; // Point, RectangleF, Color ...
                default:
                    // Any other namespace is refused, and values of such types are written as
                    // null.
                    return false;
            }
        }

        /// <summary>
        /// Caches the filtered field list per type so reflection runs only once per type in a
        /// process.
        /// </summary>
        private static readonly Dictionary<Type, FieldInfo[]> AlanOnbellegi = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Dosyaya yazılacak alanlar — üst sınıflarınkiler de dâhil.</summary>
        private static FieldInfo[] Alanlar(Type t)
        {
            lock (AlanOnbellegi)
            {
                if (AlanOnbellegi.TryGetValue(t, out var alanlar)) return alanlar;
                // Drops [NonSerialized] fields and fields whose declared type is on the skip list.
                // The resulting order is what the writer emits, and the reader maps fields back by
                // key, not by position.
                alanlar = TumAlanlar(t).Where(f => !f.IsNotSerialized && !Atlanacak(f.FieldType)).ToArray();
                AlanOnbellegi[t] = alanlar;
                return alanlar;
            }
        }

        /// <summary>
        /// Returns instance fields of every class in the inheritance chain, base class first.
        /// </summary>
        private static IEnumerable<FieldInfo> TumAlanlar(Type t)
        {
            var zincir = new List<Type>();
            // Insert(0) reverses the upward walk; for C : B : A the chain becomes A, B, C. The
            // walk stops before object and ValueType, whose fields are not stored.
            for (var x = t; x != null && x != typeof(object) && x != typeof(ValueType); x = x.BaseType)
                zincir.Insert(0, x);
            // DeclaredOnly keeps each field from appearing twice. Walking each level separately
            // also picks up private fields of base classes.
            return zincir.SelectMany(x => x.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
        }

        // Bir alanı dosyada tanımlayan anahtar: tanımlayan tipin adı ve alanın adı.
        private static string AlanAnahtari(FieldInfo f) => f.DeclaringType.Name + "." + f.Name;


        // --- Yazıcı ----------------------------------------------------------------

        private enum Tur : byte
        {
            /// <summary>
            /// These byte values are written in each object header, and Okuyucu casts the byte
            /// straight back. Sinif covers every reference type that is not an array or one of the
            /// recognised collection definitions.
            /// </summary>
            Sinif = 1, Dizi, Liste, Sozluk, Kume,
        }

        /// <summary>Dosyaya sıra numarasıyla yazılabilen karşılaştırıcılar.</summary>
        private static readonly object[] Karsilastiricilar = new object[]
        {
            null, StringComparer.Ordinal, StringComparer.OrdinalIgnoreCase,
            StringComparer.InvariantCulture, StringComparer.InvariantCultureIgnoreCase,
            StringComparer.CurrentCulture, StringComparer.CurrentCultureIgnoreCase,
        };

        /// <summary>
        /// Identity comparer for object numbering. Two distinct objects that override Equals stay
        /// separate, while one shared instance gets one number. RuntimeHelpers.GetHashCode ignores
        /// any overridden GetHashCode.
        /// </summary>
        private sealed class ReferansEsitligi : IEqualityComparer<object>
        {
            public static readonly ReferansEsitligi Ornek = new ReferansEsitligi();
            public bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        /// <summary>
        /// Headers for newly found objects are produced while other objects' contents are being
        /// written. Keeping them in a separate buffer puts every header before every content in the
        /// file, which Okuyucu's first pass needs.
        /// </summary>
        private sealed class Yazici
        {
            private readonly BinaryWriter _bas; // nesne başlıkları
            private readonly BinaryWriter _ic; // içerikler
            /// <summary>
            /// Maps each object to its number, which is also its index in _nesneler and its
            /// position in the header sequence.
            /// </summary>
            private readonly Dictionary<object, int> _no = new Dictionary<object, int>(ReferansEsitligi.Ornek);
            private readonly List<object> _nesneler = new List<object>();
            /// <summary>
            /// Type table: _tipNo gives the index and _tipler keeps insertion order, which is the
            /// order Bitir writes the names.
            /// </summary>
            private readonly Dictionary<Type, int> _tipNo = new Dictionary<Type, int>();
            private readonly List<Type> _tipler = new List<Type>();
            private readonly MemoryStream _basliklarAkisi = new MemoryStream();
            private readonly MemoryStream _iceriklerAkisi = new MemoryStream();

            public Yazici()
            {
                _bas = new BinaryWriter(_basliklarAkisi, Encoding.UTF8);
                _ic = new BinaryWriter(_iceriklerAkisi, Encoding.UTF8);
            }

            /// <summary>
            /// Returns the existing index or appends the type; the first type seen gets 0, the next
            /// new one 1, and so on.
            /// </summary>
            private int TipNo(Type t)
            {
                if (!_tipNo.TryGetValue(t, out var n))
                {
                    n = _tipler.Count;
                    _tipler.Add(t);
                    _tipNo[t] = n;
                }
                return n;
            }

            /// <returns>Nesnenin numarası; nesne ilk kez görülüyorsa başlığı da yazılır.</returns>
            private int NesneNo(object o)
            {
                // An object already seen keeps its number, which is how shared references and
                // cycles are written only once.
                if (_no.TryGetValue(o, out var n)) return n;
                // The number is assigned before the header is written, so header order always
                // equals numbering order.
                n = _nesneler.Count;
                _nesneler.Add(o);
                _no[o] = n;

                var t = o.GetType();
                var tur = TurAl(t);
                // Header layout: kind byte, type number, then kind-specific data.
                _bas.Write((byte)tur);
                _bas.Write(TipNo(t));
                // Arrays record rank and each length; a double[3,4] writes 2, 3, 4, and the reader
                // creates the array from these values before any contents arrive.
                if (tur == Tur.Dizi)
                {
                    var dizi = (Array)o;
                    _bas.Write(dizi.Rank);
                    for (int i = 0; i < dizi.Rank; i++) _bas.Write(dizi.GetLength(i));
                }
                else if (tur == Tur.Sozluk || tur == Tur.Kume)
                    _bas.Write(KarsilastiriciKodu(o));
                return n;
            }

            /// <summary>
            /// Worklist traversal. IcerikYaz can register new objects through NesneNo, which grows
            /// _nesneler during the loop. Re-reading Count each time processes them, and each
            /// object's contents are written exactly once, in number order.
            /// </summary>
            public void Yaz(object kok)
            {
                NesneNo(kok);
                for (int i = 0; i < _nesneler.Count; i++)
                    IcerikYaz(_nesneler[i]);
            }

            /// <summary>Tip tablosunu, nesne başlıklarını ve içerikleri verilen akışa yazar.</summary>
            public void Bitir(BinaryWriter w)
            {
                // Type table layout: count, then for each type its assembly-qualified name and
                // either a field-key list or -1.
                w.Write(_tipler.Count);
                foreach (var t in _tipler)
                {
                    w.Write(t.AssemblyQualifiedName);
                    // Only class and struct types carry field keys; -1 tells the reader that the
                    // type has no field schema (collections, arrays, enums, strings and
                    // primitives).
                    if (SemaliMi(t))
                    {
                        var alanlar = Alanlar(t);
                        w.Write(alanlar.Length);
                        foreach (var f in alanlar) w.Write(AlanAnahtari(f));
                    }
                    else w.Write(-1);
                }
                // The object count comes right before the headers so the reader can size its first
                // pass.
                w.Write(_nesneler.Count);
                // Flushing the inner writers is required before copying; WriteTo copies each
                // memory buffer whole, regardless of its Position.
                _bas.Flush();
                _basliklarAkisi.WriteTo(w.BaseStream);
                _ic.Flush();
                _iceriklerAkisi.WriteTo(w.BaseStream);
            }

            /// <summary>
            /// Writes the body of one numbered object in the layout IcerikOku reads for the same
            /// kind.
            /// </summary>
            private void IcerikYaz(object o)
            {
                var t = o.GetType();
                var tur = TurAl(t);
                switch (tur)
                {
                    // Field values are written as tagged values in Alanlar order without names;
                    // the reader relies on the key list in the type table to map them.
                    case Tur.Sinif:
                        foreach (var f in Alanlar(t))
                            DegerYaz(f.GetValue(o));
                        break;

                    case Tur.Dizi:
                        {
                            var dizi = (Array)o;
                            var eleman = t.GetElementType();
                            // double[] is written as raw 8-byte values. This gives the same bytes
                            // ElemanlariYaz would write for a primitive element type, but without
                            // boxing.
                            if (o is double[] kdizi) { foreach (var v in kdizi) _ic.Write(v); break; }
                            // The exact type test is needed because the runtime lets uint[] and
                            // int-backed enum arrays pass as int[] with is. Enum arrays must go
                            // through the tagged path that the reader expects for non-primitive
                            // elements.
                            if (t == typeof(int[]) && o is int[] kidizi) { foreach (var v in kidizi) _ic.Write(v); break; }
                            ElemanlariYaz(dizi, eleman);
                            break;
                        }

                    case Tur.Liste:
                        {
                            var liste = (IList)o;
                            // Lists carry their count in the contents, while arrays already carry
                            // their lengths in the header.
                            _ic.Write(liste.Count);
                            // Raw values with no tags; IcerikOku has the matching fast paths for
                            // List<double> and List<int>.
                            if (o is List<double> kliste) { foreach (var v in kliste) _ic.Write(v); break; }
                            if (o is List<int> kiliste) { foreach (var v in kiliste) _ic.Write(v); break; }
                            // The generic argument, not each element's runtime type, decides
                            // between raw and tagged elements, as on the reading side.
                            ElemanlariYaz(liste, t.GetGenericArguments()[0]);
                            break;
                        }

                    case Tur.Sozluk:
                        {
                            // Each entry is written as a tagged key followed by a tagged value;
                            // the comparer was already recorded in the header.
                            var sozluk = (IDictionary)o;
                            _ic.Write(sozluk.Count);
                            foreach (DictionaryEntry entry in sozluk)
                            { DegerYaz(entry.Key); DegerYaz(entry.Value); }
                            break;
                        }

                    case Tur.Kume:
                        {
                            // The set is copied to a list first so that the count written and the
                            // elements enumerated are the same.
                            var liste = ((IEnumerable)o).Cast<object>().ToList();
                            _ic.Write(liste.Count);
                            foreach (var v in liste) DegerYaz(v);
                            break;
                        }
                }
            }

            /// <summary>
            /// With a primitive element type every element is written raw with no tag. Otherwise
            /// each element is a tagged value, so object[] elements can hold mixed types.
            /// </summary>
            private void ElemanlariYaz(IEnumerable elemanlar, Type elemanTipi)
            {
                byte kod = elemanTipi.IsPrimitive ? IlkelKod(elemanTipi) : (byte)0;
                foreach (var v in elemanlar)
                {
                    if (kod != 0) IlkelYaz(_ic, kod, v);
                    else DegerYaz(v);
                }
            }

            /// <summary>
            /// Writes one self-describing value: a tag byte followed by its payload.
            /// </summary>
            private void DegerYaz(object v)
            {
                // Null and values whose runtime type is not allowed both become tag 0 and read
                // back as null.
                if (v == null) { _ic.Write((byte)0); return; }
                var t = v.GetType();
                if (!Izinli(t)) { _ic.Write((byte)0); return; }

                // For primitives the tag is the IlkelKod value 1 to 12 itself; an int 5 becomes
                // byte 6 followed by four bytes. IntPtr and UIntPtr never get here because Izinli
                // refuses them.
                if (t.IsPrimitive)
                {
                    byte kod = IlkelKod(t);
                    _ic.Write(kod);
                    IlkelYaz(_ic, kod, v);
                    return;
                }
                if (v is string s)
                {
                    // Tag 20 followed by BinaryWriter's length-prefixed UTF-8 string.
                    _ic.Write(EtiketMetin);
                    _ic.Write(s);
                    return;
                }
                if (t.IsEnum)
                {
                    // Tag 21, then the enum's type number, then its underlying value as a tagged
                    // primitive. A byte-backed value 3 becomes 21, type number, 2, 3.
                    _ic.Write(EtiketEnum);
                    _ic.Write(TipNo(t));
                    DegerYaz(Convert.ChangeType(v, Enum.GetUnderlyingType(t), System.Globalization.CultureInfo.InvariantCulture));
                    return;
                }
                if (t.IsValueType)
                {
                    // Structs are written inline with no number. The same boxed struct reached
                    // twice is written twice and read back as two copies.
                    _ic.Write(EtiketYapi);
                    _ic.Write(TipNo(t));
                    foreach (var f in Alanlar(t))
                        DegerYaz(f.GetValue(v));
                    return;
                }
                // Every other value is a reference object. NesneNo may register it now, and Yaz's
                // loop writes its contents later.
                _ic.Write(EtiketReferans);
                _ic.Write(NesneNo(v));
            }
        }

        /// <summary>
        /// Only these exact generic definitions are treated as collections; a class deriving from
        /// List&lt;T&gt; is Sinif and is written field by field.
        /// </summary>
        private static Tur TurAl(Type t)
        {
            if (t.IsArray) return Tur.Dizi;
            if (t.IsGenericType)
            {
                var g = t.GetGenericTypeDefinition();
                if (g == typeof(List<>)) return Tur.Liste;
                if (g == typeof(Dictionary<,>) || g == typeof(SortedDictionary<,>) || g == typeof(SortedList<,>)) return Tur.Sozluk;
                if (g == typeof(HashSet<>) || g == typeof(SortedSet<>)) return Tur.Kume;
            }
            return Tur.Sinif;
        }

        /// <summary>Bu tipin alan listesi dosyaya yazılır mı? (Enum ve string için yazılmaz.)</summary>
        private static bool SemaliMi(Type t) => !t.IsPrimitive && !t.IsEnum && t != typeof(string) && (t.IsValueType || TurAl(t) == Tur.Sinif);

        /// <summary>
        /// Reads the collection's public Comparer property by reflection and looks it up by
        /// reference in Karsilastiricilar. The table index is the stored code, so reordering the
        /// table changes how existing files are read.
        /// </summary>
        private static byte KarsilastiriciKodu(object koleksiyon)
        {
            var karsilastirici = koleksiyon.GetType().GetProperty("Comparer")?.GetValue(koleksiyon);
            for (int i = 1; i < Karsilastiricilar.Length; i++)
                if (ReferenceEquals(Karsilastiricilar[i], karsilastirici)) return (byte)i;
            return 0;
        }

        // --- Temel tipler ---

        private static byte IlkelKod(Type t)
        {
            // These codes are both the DegerYaz tag and the raw element selector, so they must
            // stay below the tags 20 to 23 and must not be renumbered.
            switch (Type.GetTypeCode(t))
            {
                case System.TypeCode.Boolean: return 1;
                case System.TypeCode.Byte: return 2;
                case System.TypeCode.SByte: return 3;
                case System.TypeCode.Int16: return 4;
                case System.TypeCode.UInt16: return 5;
                case System.TypeCode.Int32: return 6;
                case System.TypeCode.UInt32: return 7;
                case System.TypeCode.Int64: return 8;
                case System.TypeCode.UInt64: return 9;
                case System.TypeCode.Single: return 10;
                case System.TypeCode.Double: return 11;
                case System.TypeCode.Char: return 12;
                default: return 0;
            }
        }

        /// <summary>
        /// Unboxes to the exact type the code names, so v must already be of that type; char is
        /// stored as its 16-bit value.
        /// </summary>
        private static void IlkelYaz(BinaryWriter w, byte kod, object v)
        {
            switch (kod)
            {
                case 1: w.Write((bool)v); break;
                case 2: w.Write((byte)v); break;
                case 3: w.Write((sbyte)v); break;
                case 4: w.Write((short)v); break;
                case 5: w.Write((ushort)v); break;
                case 6: w.Write((int)v); break;
                case 7: w.Write((uint)v); break;
                case 8: w.Write((long)v); break;
                case 9: w.Write((ulong)v); break;
                case 10: w.Write((float)v); break;
                case 11: w.Write((double)v); break;
                case 12: w.Write((ushort)(char)v); break;
            }
        }

        /// <summary>
        /// Mirror of IlkelYaz. DegerOku also sends unknown tags here, so any tag outside 0, 1 to 12
        /// and 20 to 23 ends in InvalidDataException.
        /// </summary>
        private static object IlkelOku(BinaryReader r, byte kod)
        {
            switch (kod)
            {
                case 1: return r.ReadBoolean();
                case 2: return r.ReadByte();
                case 3: return r.ReadSByte();
                case 4: return r.ReadInt16();
                case 5: return r.ReadUInt16();
                case 6: return r.ReadInt32();
                case 7: return r.ReadUInt32();
                case 8: return r.ReadInt64();
                case 9: return r.ReadUInt64();
                case 10: return r.ReadSingle();
                case 11: return r.ReadDouble();
                case 12: return (char)r.ReadUInt16();
                default: throw new InvalidDataException("Bozuk CZM verisi (bilinmeyen temel tip " + kod + ").");
            }
        }


        // --- Okuyucu ---------------------------------------------------------------

        private const byte EtiketYok = 0;
        /// <summary>
        /// Tags 20 to 23 sit above the primitive codes 1 to 12, and 0 marks null, so a single byte
        /// tells DegerOku how to read what follows.
        /// </summary>
        private const byte EtiketMetin = 20;
        private const byte EtiketEnum = 21;
        private const byte EtiketYapi = 22;
        private const byte EtiketReferans = 23;

        /// <summary>
        /// Reads the body in the order Bitir wrote it. The arrays below are filled by Oku before
        /// any contents are read.
        /// </summary>
        private sealed class Okuyucu
        {
            private readonly BinaryReader _r;
            private Type[] _tipler;
            /// <summary>
            /// A null entry means the type had no field schema; a null element means a file field
            /// with no matching field here, whose value is still read and discarded.
            /// </summary>
            private FieldInfo[][] _alanlar; // tip no → dosyadaki sırayla bu programdaki alanlar
            private object[] _nesneler;
            /// <summary>
            /// Marks objects created without a constructor, whose readonly fields may need filling
            /// after reading.
            /// </summary>
            private bool[] _ilklendirilmedi;
            /// <summary>
            /// Remembers each array's element count from its header, for arrays that could not be
            /// created.
            /// </summary>
            private int[] _diziUzunluklari; // nesne no → dizinin toplam eleman sayısı
            /// <summary>
            /// Dictionary and set insertions run only after every object is filled, because keys
            /// may be objects whose fields, and so their hash codes, are not read yet at that
            /// point.
            /// </summary>
            private readonly List<Action> _ertelenenler = new List<Action>();

            public Okuyucu(BinaryReader r) { _r = r; }

            /// <summary>Dosyadan negatif olmaması gereken bir sayı okur.</summary>
            private int SayiOku()
            {
                // Used for counts and lengths, so a negative value is treated as corruption
                // instead of being passed on to a loop or an allocation.
                int n = _r.ReadInt32();
                if (n < 0) throw new InvalidDataException("Bozuk CZM verisi (geçersiz sayı " + n + ").");
                return n;
            }

            /// <summary>Dosyadan 0 ile <paramref name="adet"/> - 1 arasında olması gereken bir numara okur.</summary>
            private int NoOku(int adet)
            {
                // Bounds-checks type and object numbers before they are used as array indexes.
                int no = _r.ReadInt32();
                if (no < 0 || no >= adet) throw new InvalidDataException("Bozuk CZM verisi (geçersiz numara " + no + ").");
                return no;
            }

            /// <summary>
            /// Resolves a type name by simple assembly name only, preferring assemblies already
            /// loaded, so a different version of the same assembly still matches. Any failure gives
            /// null.
            /// </summary>
            private static Type TipCoz(string ad)
            {
                try
                {
                    return Type.GetType(ad, an => AppDomain.CurrentDomain.GetAssemblies()
                        .FirstOrDefault(a => a.GetName().Name == an.Name)
                        ?? Assembly.Load(an.Name), null, false);
                }
                catch { return null; } // çözülemeyen tip aşağıda atlanır
            }

            public object Oku()
            {
                // Type table first; every name and key list is read even for unresolved types so
                // the stream stays aligned.
                int tipSayisi = SayiOku();
                var tipler = new List<Type>();
                var tipAlanlari = new List<FieldInfo[]>();
                for (int i = 0; i < tipSayisi; i++)
                {
                    var t = TipCoz(_r.ReadString());
                    // A resolved but disallowed type is handled exactly like an unknown one: its
                    // objects become null and their contents are read and discarded.
                    if (t != null && !Izinli(t)) t = null;
                    tipler.Add(t);
                    FieldInfo[] alanlar = null;
                    // For file keys A.x and A.y, when this program's A only has x, the map becomes
                    // [field x, null], so y's value is skipped.
                    int fVarMi = _r.ReadInt32();
                    if (fVarMi >= 0)
                    {
                        var anahtarlar = new List<string>();
                        for (int j = 0; j < fVarMi; j++) anahtarlar.Add(_r.ReadString());
                        var bilinen = t != null
                            ? Alanlar(t).ToDictionary(AlanAnahtari)
                            : new Dictionary<string, FieldInfo>();
                        alanlar = anahtarlar.Select(a => bilinen.TryGetValue(a, out var f) ? f : null).ToArray();
                    }
                    tipAlanlari.Add(alanlar);
                }
                _tipler = tipler.ToArray();
                _alanlar = tipAlanlari.ToArray();

                // Objects are created in header order, which is also the numbering order used by
                // references.
                int nesneSayisi = SayiOku();
                var nesneler = new List<object>();
                var ilklendirilmedi = new List<bool>();
                var diziUzunluklari = new List<int>();

                // 1. geçiş: nesneler oluşturulur; içerikleri 2. geçişte okunur.
                var turler = new List<Tur>();
                var tipNolari = new List<int>();
                for (int n = 0; n < nesneSayisi; n++)
                {
                    // Header as written by NesneNo: kind byte, then a checked type number.
                    var tur = (Tur)_r.ReadByte();
                    int tipNo = NoOku(_tipler.Length);
                    var t = _tipler[tipNo];
                    // If the current program classifies the type as a different kind, for example
                    // a class that is now a list, the object is skipped but its header is still
                    // read in full.
                    if (t != null && TurAl(t) != tur) t = null;
                    object nesne = null;
                    bool ilk = false;
                    int uzunluk = 0;

                    switch (tur)
                    {
                        case Tur.Dizi:
                            {
                                int rank = _r.ReadInt32();
                                // 32 is the runtime's maximum array rank.
                                if (rank < 1 || rank > 32)
                                    throw new InvalidDataException("Bozuk CZM verisi (geçersiz dizi boyutu " + rank + ").");
                                var boyutlar = new int[rank];
                                long toplam = 1;
                                for (int i = 0; i < rank; i++)
                                {
                                    boyutlar[i] = SayiOku();
                                    // The running product is checked after every dimension, so
                                    // 100000 by 100000 (about 1e10) is rejected. Each factor is at
                                    // most int.MaxValue, so the long product cannot overflow
                                    // before the check.
                                    toplam *= boyutlar[i];
                                    if (toplam > int.MaxValue)
                                        throw new InvalidDataException("Bozuk CZM verisi (dizi çok büyük).");
                                }
                                uzunluk = (int)toplam;
                                // The element type comes from the current program's type, so the
                                // array is created with the dimensions stored in the file.
                                if (t != null) nesne = Array.CreateInstance(t.GetElementType(), boyutlar);
                                break;
                            }
                        case Tur.Sozluk:
                        case Tur.Kume:
                            {
                                // ElementAtOrDefault gives null both for code 0 and for codes
                                // beyond the table.
                                var karsilastirici = Karsilastiricilar.ElementAtOrDefault(_r.ReadByte());
                                // The comparer is passed only for string-keyed collections. A
                                // Dictionary<string,X> with code 2 is created with
                                // OrdinalIgnoreCase; any other case uses the parameterless
                                // constructor.
                                if (t != null)
                                    nesne = karsilastirici != null && t.GetGenericArguments()[0] == typeof(string)
                                        ? Activator.CreateInstance(t, karsilastirici)
                                        : Activator.CreateInstance(t);
                                break;
                            }
                        case Tur.Liste:
                            // Lists start empty and are filled in the second pass.
                            if (t != null) nesne = Activator.CreateInstance(t);
                            break;
                        default:
                            // Abstract types stay null. A parameterless constructor, public or
                            // not, is preferred so field initializers run.
                            if (t != null && !t.IsAbstract)
                            {
                                var bk = t.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
                                if (bk != null) nesne = bk.Invoke(null);
                                else
                                {
                                    // Without such a constructor the object is created with all
                                    // fields zeroed and flagged for SaltOkunurlariTamamla.
                                    nesne = FormatterServices.GetUninitializedObject(t);
                                    ilk = true;
                                }
                            }
                            break;
                    }

                    // Parallel lists indexed by object number.
                    turler.Add(tur);
                    tipNolari.Add(tipNo);
                    nesneler.Add(nesne);
                    ilklendirilmedi.Add(ilk);
                    diziUzunluklari.Add(uzunluk);
                }
                _nesneler = nesneler.ToArray();
                _ilklendirilmedi = ilklendirilmedi.ToArray();
                _diziUzunluklari = diziUzunluklari.ToArray();

                // 2. geçiş: içerikler.
                for (int n = 0; n < nesneSayisi; n++)
                    IcerikOku(n, turler[n], tipNolari[n]);

                // All contents are read before this point, so hash codes of key objects are final
                // when the deferred insertions run.
                foreach (var ad in _ertelenenler) ad();

                // Runs after the deferred insertions, and only for objects created without a
                // constructor.
                for (int n = 0; n < nesneSayisi; n++)
                    if (_ilklendirilmedi[n] && _nesneler[n] != null)
                        SaltOkunurlariTamamla(_nesneler[n]);

                // Object 0 is the root because Yaz registers it first; a file with no objects
                // gives null.
                return nesneSayisi > 0 ? _nesneler[0] : null;
            }

            /// <summary>Kurucusu çalıştırılmadan oluşturulan bir nesnede boş kalan salt okunur
            /// alanları, parametresiz kurucularıyla doldurur.</summary>
            private static void SaltOkunurlariTamamla(object o)
            {
                // Fills only readonly reference fields still null after reading, such as a
                // readonly list field absent from the file. Only public parameterless constructors
                // are used, and value types, arrays, strings, abstract types and skipped types are
                // left alone.
                foreach (var alan in TumAlanlar(o.GetType()))
                {
                    if (!alan.IsInitOnly) continue;
                    var t = alan.FieldType;
                    if (t.IsValueType || t.IsAbstract || t.IsInterface || t.IsArray || t == typeof(string)) continue;
                    if (Atlanacak(t) || alan.GetValue(o) != null) continue;
                    var bk = t.GetConstructor(Type.EmptyTypes);
                    if (bk == null) continue;
                    alan.SetValue(o, bk.Invoke(null));
                }
            }

            /// <summary>
            /// Reads one object's contents, consuming the same bytes the writer produced for that
            /// kind.
            /// </summary>
            private void IcerikOku(int no, Tur tur, int tipNo)
            {
                var o = _nesneler[no];
                var tTipi = _tipler[tipNo];
                switch (tur)
                {
                    case Tur.Sinif:
                        // Values are read in file-key order; each is read even when the object or
                        // field is missing, so later values stay aligned.
                        foreach (var f in _alanlar[tipNo] ?? new FieldInfo[0])
                        {
                            var deger = DegerOku();
                            if (o != null && f != null) Ata(f, o, deger);
                        }
                        break;

                    case Tur.Dizi:
                        {
                            var dizi = o as Array;
                            if (dizi == null) { for (int i = 0; i < _diziUzunluklari[no]; i++) DegerOku(); break; }
                            // The element type comes from the created array, which matches the
                            // writer's element type for allowed types.
                            var eleman = dizi.GetType().GetElementType();
                            byte kod = eleman.IsPrimitive ? IlkelKod(eleman) : (byte)0;
                            if (dizi.Rank == 1)
                            {
                                for (int i = 0; i < dizi.Length; i++)
                                    dizi.SetValue(kod != 0 ? IlkelOku(_r, kod) : Donustur(DegerOku(), eleman), i);
                            }
                            else
                            {
                                // Flat index k is split row-major with the last dimension varying
                                // fastest, which is the enumeration order the writer used. For
                                // lengths [2,3] and k = 4: 4 % 3 = 1, then 1 % 2 = 1, giving
                                // [1,1].
                                var bas = new int[dizi.Rank];
                                for (int k = 0; k < dizi.Length; k++)
                                {
                                    int kalan = k;
                                    for (int i = dizi.Rank - 1; i >= 0; i--) { bas[i] = kalan % dizi.GetLength(i); kalan /= dizi.GetLength(i); }
                                    dizi.SetValue(kod != 0 ? IlkelOku(_r, kod) : Donustur(DegerOku(), eleman), bas);
                                }
                            }
                            break;
                        }

                    case Tur.Liste:
                        {
                            // Lists always start with their count, whatever the element type.
                            int adet = SayiOku();
                            var liste = o as IList;
                            if (liste == null) { for (int i = 0; i < adet; i++) DegerOku(); break; }
                            var eleman = liste.GetType().GetGenericArguments()[0];
                            // Fast paths mirroring the writer's raw List<double> and List<int>
                            // output.
                            if (liste is List<double> dliste) { for (int i = 0; i < adet; i++) dliste.Add(_r.ReadDouble()); break; }
                            if (liste is List<int> iliste) { for (int i = 0; i < adet; i++) iliste.Add(_r.ReadInt32()); break; }
                            byte kod = eleman.IsPrimitive ? IlkelKod(eleman) : (byte)0;
                            for (int i = 0; i < adet; i++)
                                liste.Add(kod != 0 ? IlkelOku(_r, kod) : Donustur(DegerOku(), eleman));
                            break;
                        }

                    case Tur.Sozluk:
                        {
                            // Pairs are converted to the generic argument types and kept aside;
                            // insertion waits for the deferred step.
                            int adet = SayiOku();
                            var sozluk = o as IDictionary;
                            var tipArgs = tTipi?.GetGenericArguments();
                            var ciftler = new List<KeyValuePair<object, object>>();
                            for (int i = 0; i < adet; i++)
                            {
                                object anahtar = DegerOku();
                                object val = DegerOku();
                                if (sozluk != null) ciftler.Add(new KeyValuePair<object, object>(Donustur(anahtar, tipArgs[0]), Donustur(val, tipArgs[1])));
                            }
                            // The indexer overwrites duplicate keys instead of throwing, and keys
                            // that resolved to null are dropped.
                            if (sozluk != null) _ertelenenler.Add(() =>
                            {
                                foreach (var kp in ciftler)
                                    if (kp.Key != null) sozluk[kp.Key] = kp.Value;
                            });
                            break;
                        }

                    case Tur.Kume:
                        {
                            // Elements are read first regardless of o, so the stream stays
                            // aligned.
                            int adet = SayiOku();
                            var elemanlar = new List<object>();
                            for (int i = 0; i < adet; i++) elemanlar.Add(DegerOku());
                            if (o != null)
                            {
                                var eleman = tTipi.GetGenericArguments()[0];
                                // Add(T) is called by reflection with each converted element once
                                // the deferred step runs; the set ignores duplicates.
                                var ekle = tTipi.GetMethod("Add", new[] { eleman });
                                _ertelenenler.Add(() =>
                                {
                                    foreach (var e in elemanlar)
                                        ekle.Invoke(o, new object[] { Donustur(e, eleman) });
                                });
                            }
                            break;
                        }
                }
            }

            /// <summary>
            /// Reads one tagged value; tags 1 to 12 fall through to IlkelOku as primitives.
            /// </summary>
            private object DegerOku()
            {
                byte etiket = _r.ReadByte();
                switch (etiket)
                {
                    case EtiketYok: return null;
                    case EtiketMetin: return _r.ReadString();
                    case EtiketEnum:
                        {
                            // If the enum type is unknown, the raw underlying number is returned
                            // and Donustur may still convert it for the target field.
                            var t = _tipler[NoOku(_tipler.Length)];
                            var deger = DegerOku();
                            return t != null && deger != null ? Enum.ToObject(t, deger) : deger;
                        }
                    case EtiketYapi:
                        {
                            // Structs are built boxed and uninitialized, so unmapped fields stay
                            // zero. SetValue changes the box itself, and that box is returned.
                            int no = NoOku(_tipler.Length);
                            var t = _tipler[no];
                            object o = t != null ? FormatterServices.GetUninitializedObject(t) : null;
                            foreach (var f in _alanlar[no] ?? new FieldInfo[0])
                            {
                                var deger = DegerOku();
                                if (o != null && f != null) Ata(f, o, deger);
                            }
                            return o;
                        }
                    case EtiketReferans:
                        // Returns the object created in the first pass, which is null if its type
                        // was skipped.
                        return _nesneler[NoOku(_nesneler.Length)];
                    default:
                        return IlkelOku(_r, etiket);
                }
            }

            /// <summary>
            /// Returns v unchanged when it already fits. Otherwise it unwraps Nullable, converts to
            /// enums and to primitive, string or decimal types, and returns null for anything else
            /// or for a failed conversion. For example, int 5 into a long field gives 5L, and "abc"
            /// into an int gives null.
            /// </summary>
            private static object Donustur(object v, Type hedef)
            {
                if (v == null || hedef.IsInstanceOfType(v)) return v;
                var alt = Nullable.GetUnderlyingType(hedef) ?? hedef;
                if (alt.IsInstanceOfType(v)) return v;
                try
                {
                    if (alt.IsEnum) return Enum.ToObject(alt, v);
                    if (v is IConvertible && (alt.IsPrimitive || alt == typeof(string) || alt == typeof(decimal)))
                        return Convert.ChangeType(v, alt, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch { }
                return null;
            }

            /// <summary>Değeri alanın tipine dönüştürüp alana atar.</summary>
            private static void Ata(FieldInfo f, object hedef, object v)
            {
                // Null cannot be stored in a non-nullable value type field, so the field keeps its
                // constructor or zero value instead.
                v = Donustur(v, f.FieldType);
                if (v == null && f.FieldType.IsValueType && Nullable.GetUnderlyingType(f.FieldType) == null)
                    return;
                f.SetValue(hedef, v);
            }
        }
    }
}
