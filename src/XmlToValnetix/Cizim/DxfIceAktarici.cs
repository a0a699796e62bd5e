/*
 * Converts an external DXF drawing into the program's drawing objects: lines, arcs, circles,
 * texts, polylines, splines, blocks, dimensions and leaders. Yukle loads the bytes with netDxf,
 * then scans the raw text for rotated linear dimension angles and reads MultiLeader data through
 * ACadSharp, and attaches both to the loaded document through weak tables keyed by that document.
 * Ayikla later reads those tables back, so it must receive the same DxfDocument object that Yukle
 * returned. Ayikla sends every entity through VarlikEkle and VarligiCevir, which recurse into
 * block and dimension contents with a composed Donusum. Depending on a thread-static flag, the
 * result either keeps structure or is exploded into simple pieces. Per-call options live in
 * thread-static fields that the public Ayikla overloads set and then clear in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using netDxf;
using netDxf.Collections;
using netDxf.Entities;
using netDxf.Tables;
using netDxf.Units;
using ACadSharp.IO;
using AciColor = netDxf.AciColor;
using GeoPoint = netDxf.Vector3;
using LineEntity = netDxf.Entities.Line;
using TextEntity = netDxf.Entities.Text;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Harici .dxf cizimini VALNETIX cizim nesnelerine cevirir.
    /// Varliklar cizimdeki konumlariyla okunur; "Yapıyı koru" acikken eklemeler,
    /// cokludogrular, egriler, olculer ve kilavuzlar yapi olarak korunur, kapaliyken
    /// cizgilere parcalanir. netDxf'in okuyamadigi MultiLeader kilavuzlari ACadSharp ile alinir.
    /// </summary>
    public static class DxfIceAktarici
    {
        /// <summary>
        /// Recursion limit for nested inserts and dimension blocks. VarlikEkle returns when the
        /// depth exceeds 8, so levels 0 to 8 are converted and anything deeper is dropped without
        /// notice. The limit also bounds recursion when a block contains an insert of itself.
        /// </summary>
        private const int AzamiDerinlik = 8;
        /// <summary>
        /// ThreadStatic gives each thread its own copy, so Ayikla calls running on different
        /// threads do not share the flag. On every thread the value starts as false, which means
        /// exploding into pieces.
        /// </summary>
        [ThreadStatic] private static bool _yapiyiKoru;
        /// <summary>Dogrusal olculerin tutamac -> donus acisi tablosu.</summary>
        [ThreadStatic] private static Dictionary<string, double> _dogrusalOlculer;
        /// <summary>
        /// Optional callback that swaps a freshly converted style for an entry in a shared pool.
        /// Only the four-argument Ayikla sets it, and that overload clears it in its finally block.
        /// </summary>
        [ThreadStatic] private static Func<OlcuStili, OlcuStili> _olcuStiliBul;
        /// <summary>
        /// Cache from DimensionStyle object to converted OlcuStili, so each style is converted and
        /// pooled only once while a call runs.
        /// </summary>
        [ThreadStatic] private static Dictionary<DimensionStyle, OlcuStili> _olcuStilleri;

        /// <summary>
        /// Harici bir .dxf cizimindeki nesneleri ayiklar. Yapiyi koru acikken
        /// eklemeler, cokludogrular, egriler, olculer ve kilavuzlar yapi olarak
        /// korunur; kapaliysa parcalanarak verilir.
        /// </summary>
        public static List<CizimNesnesi> Ayikla(DxfDocument belge,
                                                Func<Layer, Tabaka> tabakaBul, bool yapiyiKoru)
        {
            // The flag is set before delegating and reset in finally, so it returns to false even
            // when extraction throws. A later call on the same thread therefore does not inherit
            // structure preservation.
            _yapiyiKoru = yapiyiKoru;
            try { return Ayikla(belge, tabakaBul); }
            finally { _yapiyiKoru = false; }
        }

        /// <summary>
        /// With no layer resolver, objects get neither a Tabaka nor an explicit colour, because
        /// VarlikEkle returns before both assignments.
        /// </summary>
        public static List<CizimNesnesi> Ayikla(DxfDocument belge) => Ayikla(belge, null);

        /// <summary>
        /// Core extraction. It converts every top-level entity at depth 0 with the identity
        /// transform, then appends the MultiLeader leaders that Yukle stored for this document.
        /// </summary>
        public static List<CizimNesnesi> Ayikla(DxfDocument belge, Func<Layer, Tabaka> tabakaBul)
        {
            List<CizimNesnesi> sonuc = new List<CizimNesnesi>();
            // Looks up the angle table that Yukle attached to this exact document. A document that
            // did not come through Yukle has no table, and then every aligned dimension stays
            // aligned in OlcuCevir.
            _dogrusalOlculer = DogrusalOlcuTablosu.TryGetValue(belge, out Dictionary<string, double> o) ? o : null;
            try
            {
                // Entities.All holds only the top-level entities. Block contents are reached
                // through recursion in VarligiCevir.
                foreach (EntityObject varlik in belge.Entities.All)
                    VarlikEkle(varlik, Donusum.Kimlik, sonuc, 0, tabakaBul);
                // netDxf'in ayiklayamadigi MultiLeader kilavuzlarini ACadSharp okumasindan al.
                if (MleaderTablosu.TryGetValue(belge, out List<MleaderBilgisi> mleaderler))
                    foreach (MleaderBilgisi bilgi in mleaderler)
                    {
                        // Works on the result of Kopyala instead of the object stored in
                        // MleaderTablosu. The style and layer assignments below are therefore made
                        // on that result, and repeated Ayikla calls on the same document start
                        // from the stored data.
                        KilavuzNesnesi kilavuz = bilgi.Nesne.Kopyala();
                        // Stili ortak stil havuzuna bagla.
                        if (kilavuz.Stil != null && _olcuStiliBul != null)
                            kilavuz.Stil = _olcuStiliBul(kilavuz.Stil) ?? kilavuz.Stil;
                        // The stored value is a layer name from the ACadSharp read, so it is
                        // resolved by name against netDxf's layer table. A name that is missing
                        // from the table gives a null layer, and the leader then gets no Tabaka.
                        Layer katman = bilgi.Katman != null && belge.Layers.Contains(bilgi.Katman) ? belge.Layers[bilgi.Katman] : null;
                        Tabaka karsi = katman != null ? tabakaBul?.Invoke(katman) : null;
                        // When structure is kept, the leader is a single object. Otherwise Parcala
                        // splits it, and every piece gets the same layer below.
                        List<CizimNesnesi> parcalar = _yapiyiKoru
                            ? new List<CizimNesnesi> { kilavuz }
                            : kilavuz.Parcala();
                        foreach (CizimNesnesi parca in parcalar)
                        {
                            // Only pieces without a Tabaka receive the MultiLeader's layer, so a
                            // layer already set on a piece is kept.
                            if (parca.Tabaka == null) parca.Tabaka = karsi;
                            sonuc.Add(parca);
                        }
                    }
            }
            finally
            {
                // Cleared in finally, so a later call for another document on this thread cannot
                // see this document's angle table.
                _dogrusalOlculer = null;
            }
            return sonuc;
        }

        /// <summary>
        /// The whole file is read into memory because Yukle needs the bytes three times: for
        /// netDxf, for the raw dimension scan and for the optional ACadSharp read.
        /// </summary>
        public static DxfDocument Yukle(string dosya) => Yukle(System.IO.File.ReadAllBytes(dosya));

        /// <summary>
        /// Cizimi bellekten yukler; dogrusal olcu acilarini ve varsa MultiLeader
        /// kilavuzlarini belgeye baglar. Yuklenemezse asil okuma hatasiyla durur.
        /// </summary>
        /// <param name="cad">
        /// Kilavuz (MultiLeader) satirlarini ayiklamak icin dosyanin ACadSharp
        /// okunusu. Verilmezse dosyada MultiLeader varsa okunur.
        /// </param>
        public static DxfDocument Yukle(byte[] veri, ACadSharp.CadDocument cad = null)
        {
            // Each reader gets its own MemoryStream over the same byte array, so no stream
            // position has to be rewound between reads.
            DxfDocument belge;
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(veri))
                belge = DxfDocument.Load(ms);
            // netDxf's Load returns null on failure instead of throwing. OkumaHatasi re-runs the
            // reader to get the underlying message for the exception.
            if (belge == null)
                throw new System.IO.InvalidDataException(OkumaHatasi(veri));
            // Runs on the raw bytes because netDxf does not expose the dimension type code and
            // angle that this scan collects. The table is attached only when it is non-empty, so
            // in that case Ayikla finds no entry and keeps aligned dimensions aligned.
            Dictionary<string, double> dogrusal = DogrusalOlculeriTara(veri);
            if (dogrusal.Count > 0) DogrusalOlcuTablosu.Add(belge, dogrusal);
            // netDxf MultiLeader okumadigi icin kilavuzlar ACadSharp ile ayrica okunur.
            try
            {
                // A cheap byte search avoids a second full parse when the file has no MULTILEADER
                // text at all. A cad document passed in by the caller skips both the search and
                // the read.
                if (cad == null && MetinIceriyor(veri, "MULTILEADER"))
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(veri))
                        cad = ACadSharp.IO.DxfReader.Read(ms);
                // Any failure in the ACadSharp read or in MleaderlariAl is swallowed by the catch
                // below. The netDxf geometry is then returned without leaders.
                if (cad != null)
                {
                    // Conversion to KilavuzNesnesi happens here, once per load. Ayikla only copies
                    // the results and assigns layers.
                    List<MleaderBilgisi> mleaderler = MleaderlariAl(cad);
                    if (mleaderler.Count > 0) MleaderTablosu.Add(belge, mleaderler);
                }
            }
            catch (Exception)
            {
                // Kilavuzlar okunamazsa geometri ciziminden vazgecme.
            }
            // The returned document is the key for both weak tables. A copy or a re-created
            // document loses the attached angles and leaders.
            return belge;
        }

        /// <summary>
        /// netDxf yukleme sonucu bos dondugunde okuyucuyu yansima ile yeniden calistirir;
        /// asil hata mesajini ve hatanin ciktigi netDxf yonteminin adini dondurur.
        /// </summary>
        private static string OkumaHatasi(byte[] veri)
        {
            // Re-runs the non-public netDxf.IO.DxfReader.Read(Stream, SupportFolders) through
            // reflection on a fresh stream. Invoke wraps whatever the reader throws in a
            // TargetInvocationException, whose InnerException is the real cause.
            try
            {
                // If the type or method cannot be found, the following calls throw, and the
                // general catch below handles that by falling through to the default message.
                Type okuyucu = typeof(DxfDocument).Assembly.GetType("netDxf.IO.DxfReader");
                System.Reflection.MethodInfo oku = okuyucu.GetMethod("Read",
                    new Type[] { typeof(System.IO.Stream), typeof(SupportFolders) });
                using (System.IO.MemoryStream yay = new System.IO.MemoryStream(veri))
                    oku.Invoke(Activator.CreateInstance(okuyucu, true), new object[] { yay, new SupportFolders() });
            }
            catch (System.Reflection.TargetInvocationException hata) when (hata.InnerException != null)
            {
                // Hatanin ciktigi ilk netDxf yontemi mesaja eklenir.
                System.Reflection.MethodBase yontem = new System.Diagnostics.StackTrace(hata.InnerException)
                    .GetFrames()?.Select(f => f.GetMethod())
                    .FirstOrDefault(m => m?.DeclaringType?.Namespace?.StartsWith("netDxf") == true);
                // The result is the inner message, followed by the name of the first stack frame
                // whose declaring type is in a netDxf namespace, in parentheses. When no such
                // frame exists, only the message is returned.
                return hata.InnerException.Message +
                       (yontem != null ? " (" + yontem.Name + ")" : "");
            }
            catch (Exception)
            {
                // Reflection erisilemedi; mesaj verilmeden gecilir.
            }
            // Returned both when reflection fails and when the re-run read completes without
            // throwing.
            return "Dosya çözümlenemedi.";
        }

        /// <summary>
        /// Cizimdeki dondurulmus dogrusal olculerin (DIMENSION, tur 0) tutamacini
        /// donus acisiyla (kod 50) eslestirir. Ham satirlar kod/deger ciftleri olarak okunur.
        /// </summary>
        /// <param name="veri">Okunabilir (ASCII) cizim.</param>
        private static Dictionary<string, double> DogrusalOlculeriTara(byte[] veri)
        {
            // The comparer ignores case, so a handle such as "1a" in the raw text still matches
            // "1A" when looked up by an entity's Handle.
            Dictionary<string, double> sonuc = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            // Ikili DXF taranmaz.
            if (veri.Length >= 18 && System.Text.Encoding.ASCII.GetString(veri, 0, 18) == "AutoCAD Binary DXF")
                return sonuc;
            // Code page 28591 is ISO-8859-1, which maps every byte to exactly one character, so
            // non-ASCII bytes in text values cannot cause decoding errors.
            using (System.IO.StreamReader sr = new System.IO.StreamReader(
                new System.IO.MemoryStream(veri), System.Text.Encoding.GetEncoding(28591)))
            {
                // State of the entity currently being read. It is reset at every group code 0 and
                // flushed by Bitir.
                bool olcu = false;
                string tutamac = null;
                int tur = -1;
                double donus = 0;
                // Bitir records the current entity only if it is a DIMENSION with a handle and a
                // group 70 value whose low four bits are zero. Flag bits above are ignored, so 32
                // (32 & 15 = 0) is accepted while 33 (type 1) is rejected. A missing group 50
                // leaves the angle at 0.
                void Bitir()
                {
                    // Yalnizca dondurulmus dogrusal olcu turu (0).
                    if (olcu && tutamac != null && tur >= 0 && (tur & 15) == 0) sonuc[tutamac] = donus;
                }
                string kod;
                // ASCII DXF is a sequence of line pairs, a group code line followed by a value
                // line, so each iteration consumes two lines.
                while ((kod = sr.ReadLine()) != null)
                {
                    string deger = sr.ReadLine();
                    // A code line without a value line at the end of the file ends the scan.
                    if (deger == null) break;
                    int k;
                    // A code line that is not numeric is skipped together with its value, so the
                    // reader stays aligned on pairs.
                    if (!int.TryParse(kod.Trim(), out k)) continue;
                    // Group code 0 starts a new entity. The previous entity is flushed first, then
                    // the state is reset for the new one.
                    if (k == 0)
                    {
                        Bitir();
                        olcu = deger.Trim() == "DIMENSION";
                        tutamac = null; tur = -1; donus = 0;
                        continue;
                    }
                    // Codes are collected only while inside a DIMENSION entity: 5 is the handle,
                    // 70 the dimension type and 50 the rotation angle in degrees.
                    if (!olcu) continue;
                    if (k == 5) tutamac = deger.Trim();
                    else if (k == 70) int.TryParse(deger.Trim(), out tur);
                    else if (k == 50) double.TryParse(deger.Trim(), System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out donus);
                }
                // Flushes the last entity, because no further group 0 follows it before the end of
                // the file.
                Bitir();
            }
            return sonuc;
        }

        /// <summary>AciColor'u renge cevirir; beyaza yakin renkler siyah olur.</summary>
        public static Color RenkCevir(AciColor renk)
        {
            // ToColor resolves the index colour to RGB. Near-white colours become black:
            // (255,255,255) returns Black, while (250,240,250) is kept because 240 is not greater
            // than 240. The alpha channel is dropped.
            Color c = renk.ToColor();
            return (c.R > 240 && c.G > 240 && c.B > 240) ? Color.Black : Color.FromArgb(c.R, c.G, c.B);
        }

        private static void VarlikEkle(EntityObject varlik, Donusum donusum,
                                       List<CizimNesnesi> sonuc, int derinlik,
                                       Func<Layer, Tabaka> tabakaBul)
        {
            // Depth guard for recursion through inserts and dimension blocks.
            if (derinlik > AzamiDerinlik) return;
            // Marks where this entity's output begins, so the line weight, layer and colour passes
            // below touch only objects created for it. When an insert is exploded, that range
            // includes everything added by the nested calls.
            int baslangic = sonuc.Count;
            VarligiCevir(varlik, donusum, sonuc, derinlik, tabakaBul);
            // Cizgi kalinligi ByLayer ise tabakanin kalinligi kullanilir.
            short kalinlik = (short)varlik.Lineweight;
            if ((int)varlik.Lineweight == (int)Lineweight.ByLayer && varlik.Layer != null)
                kalinlik = (short)varlik.Layer.Lineweight;
            // Only objects whose weight is still unset (<= 0) get it, so weights set by nested
            // calls for inner entities take precedence over the insert's weight.
            if (kalinlik > 0)
                for (int i = baslangic; i < sonuc.Count; i++)
                    if (sonuc[i].CizgiKalinligi <= 0) sonuc[i].CizgiKalinligi = kalinlik / 100.0;
            // Without a resolver, both layer and colour assignment are skipped.
            if (tabakaBul == null) return;
            // Blok icinde "0" tabakasindaki varliklara burada tabaka verilmez.
            bool blokIci = derinlik > 0 && varlik.Layer != null && varlik.Layer.Name == "0";
            for (int i = baslangic; i < sonuc.Count; i++)
            {
                CizimNesnesi yeni = sonuc[i];
                // Layers and colours are set only where still empty. Inner entities that got their
                // own values in the nested calls keep them, and ByBlock or ByLayer content is
                // filled from the enclosing insert.
                if (yeni.Tabaka == null && !blokIci && varlik.Layer != null)
                    yeni.Tabaka = tabakaBul(varlik.Layer);
                // Only explicit colours are converted. ByLayer and ByBlock leave OzelRenk null for
                // the layer or the enclosing insert to decide.
                if (yeni.OzelRenk == null && varlik.Color != null
                    && !varlik.Color.IsByLayer && !varlik.Color.IsByBlock)
                    yeni.OzelRenk = RenkCevir(varlik.Color);
            }
        }

        private static void VarligiCevir(EntityObject varlik, Donusum donusum,
                                         List<CizimNesnesi> sonuc, int derinlik,
                                         Func<Layer, Tabaka> tabakaBul)
        {
            // Case order matters: the cases guarded by "when _yapiyiKoru" for Polyline2D,
            // Polyline3D and Insert must come before their unguarded forms, which handle the
            // exploding path.
            switch (varlik)
            {
                case LineEntity cizgi:
                {
                    // Line endpoints are taken in world coordinates and passed straight to the
                    // transform, with no OCS conversion.
                    Vector3 bP = cizgi.StartPoint;
                    (double x0, double y0) = donusum.Uygula(bP.X, bP.Y);
                    Vector3 bB = cizgi.EndPoint;
                    (double x1, double y1) = donusum.Uygula(bB.X, bB.Y);
                    sonuc.Add(new CizgiNesnesi
                    {
                        BaslangicX = x0, BaslangicY = y0,
                        BitisX = x1, BitisY = y1,
                        BaslangicZ = donusum.UygulaZ(cizgi.StartPoint.Z),
                        BitisZ = donusum.UygulaZ(cizgi.EndPoint.Z)
                    });
                    break;
                }
                // Text keeps its own rotation. The transform adds its rotation and scales the
                // height in YaziEkle.
                case TextEntity yazi:
                {
                    (YatayHizalama hY, DikeyHizalama hD) = HizaCoz(yazi.Alignment);
                    YaziEkle(yazi.Value, yazi.Position, yazi.Height, yazi.Rotation, hY, hD, donusum, sonuc);
                    break;
                }
                // The MText value is stripped of formatting codes first. A value that becomes
                // empty is then dropped in YaziEkle.
                case MText mtext:
                {
                    (YatayHizalama hY, DikeyHizalama hD) = HizaCoz(mtext.AttachmentPoint);
                    YaziEkle(MTextDuzMetin(mtext.Value), mtext.Position, mtext.Height, mtext.Rotation, hY, hD, donusum, sonuc);
                    break;
                }
                // A point yields a single NoktaNesnesi at its transformed position and Z.
                case netDxf.Entities.Point nokta:
                {
                    (double px, double py) = donusum.Uygula(nokta.Position.X, nokta.Position.Y);
                    sonuc.Add(new NoktaNesnesi { X = px, Y = py, Z = donusum.UygulaZ(nokta.Position.Z) });
                    break;
                }
                // The radius is scaled by the average of the absolute X and Y scales, so
                // non-uniform scaling still gives a circle. For scales 2 and 1, a radius of 10
                // becomes 15.
                case Circle daire:
                {
                    (double mx, double my) = donusum.Uygula(daire.Center.X, daire.Center.Y);
                    sonuc.Add(new DaireNesnesi
                    {
                        MerkezX = mx, MerkezY = my,
                        MerkezZ = donusum.UygulaZ(daire.Center.Z),
                        Yaricap = daire.Radius * donusum.OlcekOrtalama
                    });
                    break;
                }
                // The centre is transformed directly. The arc's angles are first mapped from its
                // OCS into the drawing plane.
                case Arc yay:
                {
                    (double mx, double my) = donusum.Uygula(yay.Center.X, yay.Center.Y);
                    // Yay acilari OCS'ten cizim duzlemine cevrilir; aynali duzlemde
                    // baslangic ve bitis yer degistirir.
                    Ocs yayOcs = Ocs.Olustur(yay.Normal);
                    // A mirrored OCS reverses the direction of travel, so start and end are
                    // swapped to keep the arc counter-clockwise in the drawing plane.
                    double baslangic = yayOcs.Ayna ? yayOcs.Aci(yay.EndAngle) : yayOcs.Aci(yay.StartAngle);
                    double bitis = yayOcs.Ayna ? yayOcs.Aci(yay.StartAngle) : yayOcs.Aci(yay.EndAngle);
                    // A negative product of the scales means the transform mirrors. The angles
                    // then go through DonusumAcisi and are swapped again. With X scale -1, Y scale
                    // 1 and no rotation, an arc from 0 to 90 becomes 90 to 180, its mirror image
                    // about the Y axis.
                    bool yayTers = donusum.OlcekX * donusum.OlcekY < 0;
                    sonuc.Add(new YayNesnesi
                    {
                        MerkezX = mx, MerkezY = my,
                        MerkezZ = donusum.UygulaZ(yay.Center.Z),
                        Yaricap = yay.Radius * donusum.OlcekOrtalama,
                        BaslangicAcisi = yayTers ? DonusumAcisi(donusum, bitis) : baslangic + donusum.DonusDerece,
                        BitisAcisi = yayTers ? DonusumAcisi(donusum, baslangic) : bitis + donusum.DonusDerece
                    });
                    break;
                }
                // tersM flips the bulge sign once per mirror. Because the two mirrors are combined
                // with !=, a mirrored transform together with a mirrored OCS cancel out and give
                // 1.
                case netDxf.Entities.Polyline2D kapaliCiz when _yapiyiKoru:
                    // Yapi korunurken cokludogru kose ve tumsek degerleriyle tasinir.
                    int tersM = donusum.OlcekX * donusum.OlcekY < 0 != Ocs.Olustur(kapaliCiz.Normal).Ayna ? -1 : 1;
                    // The closed flag is carried over. Vertices are mapped from the OCS at the
                    // polyline's Elevation and then through the transform.
                    CokluDogruNesnesi cogul = new CokluDogruNesnesi { Kapali = kapaliCiz.IsClosed };
                    foreach (netDxf.Entities.Polyline2DVertex tepe in kapaliCiz.Vertexes)
                    {
                        Ocs tOcs = Ocs.Olustur(kapaliCiz.Normal);
                        Vector2 tP = tepe.Position;
                        (double ax, double ay, double az) = tOcs.Nokta(tP.X, tP.Y, kapaliCiz.Elevation);
                        (double x, double y) = donusum.Uygula(ax, ay);
                        cogul.Koseler.Add(new CokluDogruKosesi
                        {
                            X = x,
                            Y = y,
                            Z = donusum.UygulaZ(az),
                            // Aynalamada tumsegin isareti ters doner.
                            Bulge = tepe.Bulge * tersM
                        });
                    }
                    // A polyline without vertices adds nothing.
                    if (cogul.Koseler.Count > 0) sonuc.Add(cogul);
                    break;
                // 3D polyline vertices are already in world coordinates, so no OCS mapping is
                // applied. There are no bulges to carry.
                case netDxf.Entities.Polyline3D kapaliUc when _yapiyiKoru:
                    CokluDogruNesnesi cokluUc = new CokluDogruNesnesi { Kapali = kapaliUc.IsClosed };
                    foreach (Vector3 tepe in kapaliUc.Vertexes)
                    {
                        (double x, double y) = donusum.Uygula(tepe.X, tepe.Y);
                        cokluUc.Koseler.Add(new CokluDogruKosesi { X = x, Y = y, Z = donusum.UygulaZ(tepe.Z) });
                    }
                    if (cokluUc.Koseler.Count > 0) sonuc.Add(cokluUc);
                    break;
                // A spline is always converted. When structure is not kept, it is turned into a
                // polyline and exploded through GeometriIslemleri.Patlat.
                case Spline egri:
                    SplineNesnesi spline = SplineCevir(egri, donusum);
                    // SplineCevir returns null for fewer than two control points or too few
                    // evaluated points, and nothing is added in that case.
                    if (spline == null) break;
                    if (_yapiyiKoru) sonuc.Add(spline);
                    else sonuc.AddRange(GeometriIslemleri.Patlat(spline.CokluDogruyaCevir(), false));
                    break;
                // The block is carried as one BlokNesnesi. Its contents are converted with the
                // composed insert transform into blok.Ogeler, not into sonuc.
                case Insert eklenti when _yapiyiKoru:
                    // Blok, ekleme noktasinda tek nesne olarak tasinir; ic varliklar
                    // ekleme donusumuyle cevrilir.
                    Donusum icDonusum = EklemeDonusumu(donusum, eklenti);
                    Vector3 ekP = eklenti.Position;
                    (double ekX, double ekY) = donusum.Uygula(ekP.X, ekP.Y);
                    // The insert position goes through the outer transform, so KonumX and KonumY
                    // are in output coordinates. A null block name becomes an empty string.
                    BlokNesnesi blok = new BlokNesnesi { Ad = eklenti.Block?.Name ?? "", KonumX = ekX, KonumY = ekY };
                    foreach (EntityObject icVarlik in eklenti.Block.Entities)
                        VarlikEkle(icVarlik, icDonusum, blok.Ogeler, derinlik + 1, tabakaBul);
                    // A block whose contents all convert to nothing is not added.
                    if (blok.Ogeler.Count > 0) sonuc.Add(blok);
                    break;
                // On the exploding path, vertices are mapped from the OCS at the polyline's
                // Elevation. Bulge values are not used here, so each segment becomes a straight
                // line.
                case netDxf.Entities.Polyline2D cizgi2:
                    netDxf.Entities.Polyline2D c2 = cizgi2;
                    Ocs ocs = Ocs.Olustur(c2.Normal);
                    var noktalar = new List<(double x, double y, double z)>(c2.Vertexes.Count);
                    foreach (netDxf.Entities.Polyline2DVertex tepe in c2.Vertexes)
                    {
                        noktalar.Add(ocs.Nokta(tepe.Position.X, tepe.Position.Y, c2.Elevation));
                    }
                    CokgenEkle(noktalar, c2.IsClosed, donusum, sonuc);
                    break;
                // 3D polyline vertices are passed through unchanged in world coordinates and then
                // joined into lines.
                case netDxf.Entities.Polyline3D cizgi31:
                    netDxf.Entities.Polyline3D c31 = cizgi31;
                    var noktalar2 = new List<(double x, double y, double z)>(c31.Vertexes.Count);
                    foreach (GeoPoint nokta in c31.Vertexes)
                    {
                        noktalar2.Add((nokta.X, nokta.Y, nokta.Z));
                    }
                    CokgenEkle(noktalar2, c31.IsClosed, donusum, sonuc);
                    break;
                // A 3D face always produces a closed outline of four vertices. A face whose third
                // and fourth vertices coincide yields one zero-length line.
                case netDxf.Entities.Face3D face3D:
                    var noktalar3 = new List<(double x, double y, double z)>();
                    GeoPoint p6 = face3D.FirstVertex;
                    noktalar3.Add((p6.X, p6.Y, p6.Z));
                    p6 = face3D.SecondVertex;
                    noktalar3.Add((p6.X, p6.Y, p6.Z));
                    p6 = face3D.ThirdVertex;
                    noktalar3.Add((p6.X, p6.Y, p6.Z));
                    p6 = face3D.FourthVertex;
                    noktalar3.Add((p6.X, p6.Y, p6.Z));
                    CokgenEkle(noktalar3, true, donusum, sonuc);
                    break;
                // Solid vertices are 2D values in the entity's OCS, placed at its Elevation. They
                // are then joined in the order first, second, third, fourth as a closed outline.
                case netDxf.Entities.Solid solid:
                    Ocs ocs1 = Ocs.Olustur(solid.Normal);
                    var noktalar4 = new List<(double x, double y, double z)>();
                    noktalar4.Add(ocs1.Nokta(solid.FirstVertex.X, solid.FirstVertex.Y, solid.Elevation));
                    noktalar4.Add(ocs1.Nokta(solid.SecondVertex.X, solid.SecondVertex.Y, solid.Elevation));
                    noktalar4.Add(ocs1.Nokta(solid.ThirdVertex.X, solid.ThirdVertex.Y, solid.Elevation));
                    noktalar4.Add(ocs1.Nokta(solid.FourthVertex.X, solid.FourthVertex.Y, solid.Elevation));
                    CokgenEkle(noktalar4, true, donusum, sonuc);
                    break;
                // Only the boundary edges of a hatch are emitted. The fill is not converted.
                case Hatch tarama:
                    Ocs ocs2 = Ocs.Olustur(tarama.Normal);
                    foreach (HatchBoundaryPath yol in tarama.BoundaryPaths)
                        foreach (HatchBoundaryPath.Edge kenar in yol.Edges)
                            HatchKenariEkle(kenar, tarama.Elevation, ocs2, donusum, sonuc);
                    break;
                // On the exploding path, the block's entities are appended straight to sonuc at
                // the next depth with the composed transform. This call's VarlikEkle then gives
                // them the insert's weight, layer and colour where they have none.
                case Insert ekleti1:
                    Insert eklenti2 = ekleti1;
                    Donusum donusum2 = EklemeDonusumu(donusum, eklenti2);
                    foreach (EntityObject varlik2 in eklenti2.Block.Entities)
                    {
                        VarlikEkle(varlik2, donusum2, sonuc, derinlik + 1, tabakaBul);
                    }
                    break;
                // With structure kept, OlcuCevir tries to build a dimension object. For an
                // unsupported type it returns null, and the code falls through to the same
                // block-geometry path that is used when structure is not kept.
                case Dimension boyut:
                    OlcuNesnesi parcaliOlcu = _yapiyiKoru ? OlcuCevir(boyut, donusum) : null;
                    if (parcaliOlcu != null) { sonuc.Add(parcaliOlcu); break; }
                    // The block's entities are converted with the current transform unchanged, not
                    // with an insert transform.
                    if (boyut.Block == null) break;
                    foreach (EntityObject varlik2 in boyut.Block.Entities)
                    {
                        VarlikEkle(varlik2, donusum, sonuc, derinlik + 1, tabakaBul);
                    }
                    break;
                // KilavuzCevir returns null for leaders with fewer than two vertices, and those
                // leaders add nothing.
                case Leader kilavuz1:
                    KilavuzNesnesi kilavuz2 = KilavuzCevir(kilavuz1, donusum);
                    if (kilavuz2 != null)
                    {
                        if (_yapiyiKoru) sonuc.Add(kilavuz2);
                        else sonuc.AddRange(kilavuz2.Parcala());
                    }
                    break;
                // Entity types not listed above produce no output.
                default:
                    break;
            }
        }

        /// <summary>Aciyi donusumun olcegi (aynalama dahil) ve donusuyle cevirir.</summary>
        private static double DonusumAcisi(Donusum donusum, double derece)
        {
            // Rotates a unit direction by the angle, scales its cosine and sine components by the
            // X and Y scales, reads back the angle with Atan2 and then adds the transform's
            // rotation. With X scale -1, 0° becomes 180°.
            double rad = derece * Math.PI / 180.0;
            return Math.Atan2(Math.Sin(rad) * donusum.OlcekY, Math.Cos(rad) * donusum.OlcekX) * 180.0 / Math.PI
                   + donusum.DonusDerece;
        }

        /// <summary>
        /// Ekleme icin ic donusumu kurar; OCS aynaliysa X olcegi ve donus acisi
        /// ters cevrilir, diger egik duzlemlerde donus acisi OCS'ten cevrilir.
        /// </summary>
        private static Donusum EklemeDonusumu(Donusum donusum, Insert eklenti)
        {
            // Three cases: a world-Z normal uses the insert values directly; a mirrored normal
            // such as (0,0,-1), whose OCS X axis is world -X, negates the X scale and the
            // rotation; any other normal maps the rotation from the OCS into the drawing plane
            // with Ocs.Aci.
            Vector3 olcek = EklemeOlcegi(eklenti);
            Ocs ocs = Ocs.Olustur(eklenti.Normal);
            if (ocs.Kimlik) return donusum.IceIceEkle(eklenti.Position, olcek, eklenti.Rotation);
            if (ocs.Ayna) return donusum.IceIceEkle(eklenti.Position, new Vector3(-olcek.X, olcek.Y, olcek.Z), -eklenti.Rotation);
            return donusum.IceIceEkle(eklenti.Position, olcek, ocs.Aci(eklenti.Rotation));
        }

        /// <summary>Ekleme varliginin olcegini blok birimiyle cizim birimine cevirir.</summary>
        private static Vector3 EklemeOlcegi(Insert eklenti)
        {
            // The insert's owning block record is examined. When that record has no layout, the
            // raw Scale is returned without unit conversion.
            netDxf.Blocks.BlockRecord kayit = eklenti.Owner?.Record;
            if (kayit?.Layout == null) return eklenti.Scale;
            // Otherwise the scale is multiplied by the factor from the inserted block's units to
            // the drawing's InsUnits. A factor of 0.001 turns a scale of (1,1,1) into
            // (0.001,0.001,0.001).
            return eklenti.Scale * UnitHelper.ConversionFactor(
                eklenti.Block.Record.Units, kayit.Owner.Owner.DrawingVariables.InsUnits);
        }

        private static SplineNesnesi SplineCevir(Spline egri, Donusum donusum)
        {
            Vector3[] kontrol = egri.ControlPoints;
            // A spline needs at least two control points. Fewer, or a null array, produce no
            // object.
            if (kontrol == null || kontrol.Length < 2) return null;
            // Degree and periodic closure are copied. Control points are transformed one by one,
            // and knots are copied unchanged.
            SplineNesnesi sonuc = new SplineNesnesi { Derece = egri.Degree, Kapali = egri.IsClosedPeriodic };
            for (int i = 0; i < kontrol.Length; i++)
            {
                (double x, double y) = donusum.Uygula(kontrol[i].X, kontrol[i].Y);
                // A missing, too-short or non-positive weight is replaced by 1.0, so every control
                // point gets a usable weight.
                sonuc.KontrolNoktalari.Add(new SplineKontrolNoktasi
                {
                    X = x,
                    Y = y,
                    Z = donusum.UygulaZ(kontrol[i].Z),
                    Agirlik = (egri.Weights != null && i < egri.Weights.Length && egri.Weights[i] > 0)
                        ? egri.Weights[i] : 1.0
                });
            }
            if (egri.Knots != null) sonuc.Dugumler.AddRange(egri.Knots);
            // Keeps the spline only when its Noktalar() result has at least two points.
            return sonuc.Noktalar().Count >= 2 ? sonuc : null;
        }

        private static KilavuzNesnesi KilavuzCevir(Leader lider, Donusum donusum)
        {
            // A leader needs at least two vertices to form a line.
            if (lider.Vertexes == null || lider.Vertexes.Count < 2) return null;
            // Inis starts as false and becomes true only when the last segment is recognised below
            // as a landing.
            KilavuzNesnesi sonuc = new KilavuzNesnesi { Inis = false, Stil = OlcuStiliGetir(lider.Style) };
            foreach (Vector2 v in lider.Vertexes)
            {
                (double x, double y) = donusum.Uygula(v.X, v.Y);
                sonuc.Koseler.Add(new[] { x, y });
            }
            // The annotation text comes from MText, with its formatting stripped, or from plain
            // text. A null value becomes an empty string.
            if (lider.Annotation is MText am) sonuc.Metin = MTextDuzMetin(am.Value) ?? "";
            else if (lider.Annotation is TextEntity at) sonuc.Metin = at.Value ?? "";
            List<double[]> koseler = sonuc.Koseler;
            // With three or more vertices, a last segment that is horizontal within InisBoyu*1e-6
            // and has a length within 0.1% of InisBoyu is treated as the landing. It is removed,
            // and Inis is set. If InisBoyu were 2.5, a last segment from (10,5) to (12.5,5)
            // matches. The check is limited to three or more vertices so that at least one segment
            // remains afterwards.
            if (koseler.Count >= 3)
            {
                double inisUzunluk = koseler[koseler.Count - 1][0] - koseler[koseler.Count - 2][0];
                double inisYatay = koseler[koseler.Count - 1][1] - koseler[koseler.Count - 2][1];
                double inisBoyu = sonuc.InisBoyu;
                if (Math.Abs(inisYatay) <= inisBoyu * 1e-6 && Math.Abs(Math.Abs(inisUzunluk) - inisBoyu) <= inisBoyu * 1e-3)
                {
                    koseler.RemoveAt(koseler.Count - 1);
                    sonuc.Inis = true;
                }
            }
            return sonuc;
        }

        /// <summary>
        /// ACadSharp belgesindeki MultiLeader varliklarini kilavuz nesnelerine cevirir;
        /// her kilavuz cizgisi ayri nesne olur, metin yalnizca ilkine yazilir.
        /// </summary>
        private static List<MleaderBilgisi> MleaderlariAl(ACadSharp.CadDocument cad)
        {
            // The style dictionary lives only for this call and is keyed by "MLeader " plus the
            // style name, so leaders in the same style share one OlcuStili.
            List<MleaderBilgisi> sonuc = new List<MleaderBilgisi>();
            Dictionary<string, OlcuStili> stiller = new Dictionary<string, OlcuStili>();
            foreach (ACadSharp.Entities.MultiLeader ml in cad.Entities.OfType<ACadSharp.Entities.MultiLeader>())
            {
                ACadSharp.Objects.MultiLeaderObjectContextData baglam = ml.ContextData;
                if (baglam?.LeaderRoots == null) continue;
                // Ayni MLeader stilindeki kilavuzlar tek olcu stilini paylasir.
                string ad = "MLeader " + (ml.Style?.Name ?? "Standard");
                // The first MultiLeader seen for a style fixes its values. Later MultiLeaders in
                // that style reuse them even if their own text height or arrow size differs.
                if (!stiller.TryGetValue(ad, out OlcuStili stil))
                {
                    // Non-positive sizes fall back to defaults: text height 2.5, arrow size from
                    // the context, then from the entity, then 2.5, and text gap 0.625.
                    stil = new OlcuStili
                    {
                        Ad = ad,
                        GenelOlcek = 1.0,
                        YaziYuksekligi = baglam.TextHeight > 0 ? baglam.TextHeight : 2.5,
                        OkBoyu = baglam.ArrowheadSize > 0 ? baglam.ArrowheadSize : (ml.ArrowheadSize > 0 ? ml.ArrowheadSize : 2.5),
                        YaziBoslugu = baglam.LandingGap > 0 ? baglam.LandingGap : 0.625,
                        OkTipi = OkTipiCevir(ml.Arrowhead?.Name),
                    };
                    stiller[ad] = stil;
                }
                // The label is stripped like MText. Without text contents, the label is an empty
                // string.
                string metin = baglam.HasTextContents ? MTextDuzMetin(baglam.TextLabel) ?? "" : "";
                // Declared inside the MultiLeader loop, so within each MultiLeader only its first
                // emitted leader line carries the text.
                bool ilkYapraklik = true;
                foreach (ACadSharp.Objects.MultiLeaderObjectContextData.LeaderRoot kok in baglam.LeaderRoots)
                    foreach (ACadSharp.Objects.MultiLeaderObjectContextData.LeaderLine cizgi in kok.Lines)
                    {
                        KilavuzNesnesi kilavuz = new KilavuzNesnesi
                        {
                            Inis = ml.EnableLanding,
                            Stil = stil,
                            Metin = ilkYapraklik ? metin : ""
                        };
                        // The line's points come first and the root's connection point is appended
                        // last, so each leader runs from its tip to the point where it joins the
                        // text.
                        foreach (CSMath.XYZ p in cizgi.Points) kilavuz.Koseler.Add(new[] { p.X, p.Y });
                        kilavuz.Koseler.Add(new[] { kok.ConnectionPoint.X, kok.ConnectionPoint.Y });
                        // Because the connection point is always added, this only skips a line
                        // that has no points of its own.
                        if (kilavuz.Koseler.Count < 2) continue;
                        // The layer is kept as a name because it comes from the ACadSharp
                        // document. Ayikla resolves it against the netDxf layer table.
                        sonuc.Add(new MleaderBilgisi { Katman = ml.Layer?.Name, Nesne = kilavuz });
                        ilkYapraklik = false;
                    }
            }
            return sonuc;
        }

        /// <summary>Ham veride ASCII metni arar.</summary>
        private static bool MetinIceriyor(byte[] veri, string aranan)
        {
            // Plain byte-by-byte search of ASCII bytes: at each start offset it counts matching
            // bytes and succeeds when all of them match. An empty search string matches at offset
            // 0 and returns true.
            byte[] hedef = System.Text.Encoding.ASCII.GetBytes(aranan);
            for (int i = 0; i + hedef.Length <= veri.Length; i++)
            {
                int j = 0;
                while (j < hedef.Length && veri[i + j] == hedef[j]) j++;
                if (j == hedef.Length) return true;
            }
            return false;
        }

        /// <summary>
        /// Olcu stillerini olcuStiliBul ile ortak stil havuzuna baglayarak ayiklar.
        /// </summary>
        public static List<CizimNesnesi> Ayikla(DxfDocument belge, Func<Layer, Tabaka> tabakaBul,
                                                bool yapiyiKoru, Func<OlcuStili, OlcuStili> olcuStiliBul)
        {
            // A fresh style cache is made for each call, so styles converted here are pooled
            // through this call's callback. The cache and callback are cleared in finally after
            // the three-argument overload returns.
            _olcuStiliBul = olcuStiliBul;
            _olcuStilleri = new Dictionary<DimensionStyle, OlcuStili>();
            try { return Ayikla(belge, tabakaBul, yapiyiKoru); }
            finally { _olcuStiliBul = null; _olcuStilleri = null; }
        }

        /// <summary>
        /// Empty values get defaults: an empty name becomes "Standart", a non-positive overall
        /// scale 1.0, a zero linear factor 1.0, a null prefix or suffix "", and a '\0' separator
        /// '.'. The text offset is taken as an absolute value.
        /// </summary>
        public static OlcuStili StilCevir(DimensionStyle ds) => new OlcuStili
        {
            Ad = string.IsNullOrEmpty(ds.Name) ? "Standart" : ds.Name,
            GenelOlcek = ds.DimScaleOverall > 0 ? ds.DimScaleOverall : 1.0,
            YaziYuksekligi = ds.TextHeight,
            YaziBoslugu = Math.Abs(ds.TextOffset),
            YaziKonumu = ds.TextVerticalPlacement == DimensionStyleTextVerticalPlacement.Centered
                ? OlcuYaziKonumu.Ortada : OlcuYaziKonumu.Ustte,
            OndalikBasamak = ds.LengthPrecision,
            AciOndalikBasamak = ds.AngularPrecision,
            UzunlukCarpani = ds.DimScaleLinear != 0 ? ds.DimScaleLinear : 1.0,
            OnEk = ds.DimPrefix ?? "",
            SonEk = ds.DimSuffix ?? "",
            OndalikAyraci = ds.DecimalSeparator == '\0' ? '.' : ds.DecimalSeparator,
            AciBirimi = ds.DimAngularUnits == AngleUnitType.Gradians ? OlcuAciBirimi.Radyan : OlcuAciBirimi.Derece,
            OkBoyu = ds.ArrowSize,
            UzatmaAraligi = ds.ExtLineOffset,
            UzatmaTasmasi = ds.ExtLineExtend,
            OlcuCizgisiTasmasi = ds.DimLineExtend,
            OkTipi = OkTipiCevir(ds.DimArrow1?.Name),
        };

        /// <summary>
        /// Ok blogu adini ok tipine cevirir; bos ve taninmayan adlar kapali dolu sayilir.
        /// </summary>
        private static OlcuOkTipi OkTipiCevir(string blokAdi)
        {
            // A null name becomes empty, and the comparison is case-insensitive through
            // upper-casing.
            string ad = (blokAdi ?? "").ToUpperInvariant();
            // Checks run in order and the first match wins. "_OBLIQUE" gives EgikCizgi, "_ORIGIN2"
            // gives Nokta, "_NONE" gives Yok, a name containing OPEN gives Acik, and anything
            // else, such as "_BOXFILLED", falls back to KapaliDolu.
            if (ad.Length == 0 || ad == "_CLOSEDFILLED") return OlcuOkTipi.KapaliDolu;
            if (ad.Contains("OBLIQUE") || ad.Contains("ARCHTICK") || ad.Contains("INTEGRAL")) return OlcuOkTipi.EgikCizgi;
            if (ad.Contains("DOT") || ad.Contains("ORIGIN")) return OlcuOkTipi.Nokta;
            if (ad.Contains("NONE")) return OlcuOkTipi.Yok;
            if (ad.Contains("OPEN")) return OlcuOkTipi.Acik;
            return OlcuOkTipi.KapaliDolu;
        }

        /// <summary>
        /// Olcu stilini bir kez cevirip onbellekte tutar.
        /// </summary>
        private static OlcuStili OlcuStiliGetir(DimensionStyle ds)
        {
            // A null style yields a null OlcuStili.
            if (ds == null) return null;
            // The cache is created lazily when it is null, so the overloads that do not set it can
            // still cache styles.
            if (_olcuStilleri == null) _olcuStilleri = new Dictionary<DimensionStyle, OlcuStili>();
            // Conversion and pooling happen only on a cache miss. Later dimensions with the same
            // DimensionStyle object get the pooled instance back.
            if (!_olcuStilleri.TryGetValue(ds, out OlcuStili stil))
            {
                stil = StilCevir(ds);
                if (_olcuStiliBul != null) stil = _olcuStiliBul(stil) ?? stil;   // ortak (canli) stil havuzuna bagla
                _olcuStilleri[ds] = stil;
            }
            return stil;
        }

        /// <summary>
        /// Olcu varligini olcu nesnesine cevirir. Taranan tabloda donus acisi bulunan
        /// hizali olculer dogrusal olcu olarak alinir; desteklenmeyen turler icin null doner.
        /// </summary>
        private static OlcuNesnesi OlcuCevir(Dimension olcu, Donusum donusum)
        {
            OlcuNesnesi sonuc;
            switch (olcu)
            {
                // A linear dimension keeps its own rotation plus the transform rotation. The
                // dimension line position fills both C and D.
                case LinearDimension lin:
                    sonuc = new OlcuNesnesi { Tur = OlcuTuru.Dogrusal, Aci = lin.Rotation };
                    Noktalar(sonuc, donusum, lin.FirstReferencePoint, lin.SecondReferencePoint,
                             lin.DimLinePosition, lin.DimLinePosition);
                    sonuc.Aci += donusum.DonusDerece;
                    break;
                // An aligned dimension whose handle was found by the raw scan is treated as
                // linear. The stored table value (named uzunluk here) is the group 50 rotation, to
                // which the transform rotation is added.
                case AlignedDimension hizali when _dogrusalOlculer != null
                    && hizali.Handle != null && _dogrusalOlculer.TryGetValue(hizali.Handle, out double uzunluk):
                    sonuc = new OlcuNesnesi { Tur = OlcuTuru.Dogrusal, Aci = uzunluk + donusum.DonusDerece };
                    Noktalar(sonuc, donusum, hizali.FirstReferencePoint, hizali.SecondReferencePoint,
                             hizali.DimLinePosition, hizali.DimLinePosition);
                    break;
                // Aligned dimensions without a table entry stay aligned, with no explicit angle.
                case AlignedDimension hizali:
                    sonuc = new OlcuNesnesi { Tur = OlcuTuru.Hizali };
                    Noktalar(sonuc, donusum, hizali.FirstReferencePoint, hizali.SecondReferencePoint,
                             hizali.DimLinePosition, hizali.DimLinePosition);
                    break;
                // Point order is centre, start, end, then the arc definition point.
                case Angular3PointDimension acisal3:
                    sonuc = new OlcuNesnesi { Tur = OlcuTuru.Acisal };
                    Noktalar(sonuc, donusum, acisal3.CenterPoint, acisal3.StartPoint,
                             acisal3.EndPoint, acisal3.ArcDefinitionPoint);
                    break;
                // The vertex is the intersection of the two infinite lines. For parallel lines no
                // vertex exists, null is returned, and VarligiCevir falls back to the dimension's
                // block geometry.
                case Angular2LineDimension acisal2:
                {
                    if (!KesisimBul(acisal2.StartFirstLine, acisal2.EndFirstLine,
                                    acisal2.StartSecondLine, acisal2.EndSecondLine, out Vector2 kose))
                        return null;
                    // On each line, Uzak picks the endpoint farther from the vertex. For a line
                    // (0,0)-(5,0) with its vertex at (0,0), it picks (5,0).
                    Vector2 Uzak(Vector2 u, Vector2 v)
                        => Vector2.Distance(u, kose) >= Vector2.Distance(v, kose) ? u : v;
                    sonuc = new OlcuNesnesi { Tur = OlcuTuru.Acisal };
                    Noktalar(sonuc, donusum, kose, Uzak(acisal2.StartFirstLine, acisal2.EndFirstLine),
                             Uzak(acisal2.StartSecondLine, acisal2.EndSecondLine), acisal2.ArcDefinitionPoint);
                    break;
                }
                // Radial and diametric dimensions use the centre and one reference point, repeated
                // in B, C and D.
                case RadialDimension yaricap:
                    sonuc = new OlcuNesnesi { Tur = OlcuTuru.Yaricap };
                    Noktalar(sonuc, donusum, yaricap.CenterPoint, yaricap.ReferencePoint,
                             yaricap.ReferencePoint, yaricap.ReferencePoint);
                    break;
                case DiametricDimension cap:
                    sonuc = new OlcuNesnesi { Tur = OlcuTuru.Cap };
                    Noktalar(sonuc, donusum, cap.CenterPoint, cap.ReferencePoint,
                             cap.ReferencePoint, cap.ReferencePoint);
                    break;
                // Other dimension types return null, so their block geometry is used instead.
                default:
                    return null;
            }
            // An empty override or "<>", the DXF placeholder for the measured value, gives an
            // empty Metin. Any other override text is kept as written.
            sonuc.Metin = string.IsNullOrEmpty(olcu.UserText) || olcu.UserText == "<>" ? "" : olcu.UserText;
            sonuc.Stil = OlcuStiliGetir(olcu.Style);
            return sonuc;
        }

        /// <summary>
        /// Transforms the four defining points and stores them in A, B, C and D in that order.
        /// </summary>
        private static void Noktalar(OlcuNesnesi o, Donusum donusum,
                                       Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            void Coz(Vector2 p, out double px, out double py)
            {
                (px, py) = donusum.Uygula(p.X, p.Y);
            }
            Coz(a, out double x, out double y);
            o.AX = x;
            o.AY = y;
            Coz(b, out x, out y);
            o.BX = x;
            o.BY = y;
            Coz(c, out x, out y);
            o.CX = x;
            o.CY = y;
            Coz(d, out x, out y);
            o.DX = x;
            o.DY = y;
        }

        /// <summary>
        /// Intersects two infinite lines through the 2D cross product of their directions. For a:
        /// (0,0)-(1,0) and b: (2,-1)-(2,1), d1=(1,0), d2=(0,2), cp=2 and t=(2*2)/2=2, which gives
        /// (2,0).
        /// </summary>
        private static bool KesisimBul(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, out Vector2 kesisim)
        {
            kesisim = Vector2.Zero;
            double d1x = a2.X - a1.X, d1y = a2.Y - a1.Y;
            double d2x = b2.X - b1.X, d2y = b2.Y - b1.Y;
            double cp = d1x * d2y - d1y * d2x;
            // Parallel or degenerate lines, with a cross product below 1e-12, report no
            // intersection and leave kesisim at zero.
            if (Math.Abs(cp) < 1e-12) return false;
            double t = ((b1.X - a1.X) * d2y - (b1.Y - a1.Y) * d2x) / cp;
            kesisim = new Vector2(a1.X + t * d1x, a1.Y + t * d1y);
            return true;
        }

        private static void HatchKenariEkle(HatchBoundaryPath.Edge kenar, double elevation, Ocs ocs,
                                             Donusum donusum, List<CizimNesnesi> sonuc)
        {
            switch (kenar)
            {
                // Hatch polyline edges are mapped from the OCS at the hatch elevation and then
                // joined as lines, closed if the edge is closed.
                case HatchBoundaryPath.Polyline cokluca:
                    var noktalar = new List<(double x, double y, double z)>(cokluca.Vertexes.Length);
                    foreach (Vector3 v in cokluca.Vertexes)
                    {
                        noktalar.Add(ocs.Nokta(v.X, v.Y, elevation));
                    }
                    CokgenEkle(noktalar, cokluca.IsClosed, donusum, sonuc);
                    break;
                // A straight edge maps both ends through the OCS and the transform and becomes one
                // line.
                case HatchBoundaryPath.Line dogru:
                    var dogruP = ocs.Nokta(dogru.Start.X, dogru.Start.Y, elevation);
                    var dogruS = ocs.Nokta(dogru.End.X, dogru.End.Y, elevation);
                    (double sx, double sy) = donusum.Uygula(dogruP.x, dogruP.y);
                    (double ex, double ey) = donusum.Uygula(dogruS.x, dogruS.y);
                    sonuc.Add(new CizgiNesnesi
                    {
                        BaslangicX = sx, BaslangicY = sy,
                        BaslangicZ = donusum.UygulaZ(dogruP.z),
                        BitisX = ex, BitisY = ey,
                        BitisZ = donusum.UygulaZ(dogruS.z)
                    });
                    break;
                case HatchBoundaryPath.Arc arc:
                    // Acilar OCS'ten cevrilir; yon ve aynaya gore baslangic/bitis secilir.
                    var arcP = ocs.Nokta(arc.Center.X, arc.Center.Y, elevation);
                    (double mx, double my) = donusum.Uygula(arcP.x, arcP.y);
                    // arcTersim is true for a counter-clockwise arc in an unmirrored OCS, or a
                    // clockwise arc in a mirrored one. In those cases start stays start. Otherwise
                    // the mapped angles are swapped so that the output always runs
                    // counter-clockwise.
                    bool arcTersim = arc.IsCounterclockwise != ocs.Ayna;
                    double arcBaslangic = ocs.Aci(arc.StartAngle), arcBitis = ocs.Aci(arc.EndAngle);
                    double arcBas = arcTersim ? arcBaslangic : arcBitis;
                    double arcSon = arcTersim ? arcBitis : arcBaslangic;
                    // A mirroring transform swaps start and end again and maps the angles through
                    // DonusumAcisi, as in the Arc case of VarligiCevir.
                    bool arcAyna = donusum.OlcekX * donusum.OlcekY < 0;
                    sonuc.Add(new YayNesnesi
                    {
                        MerkezX = mx, MerkezY = my,
                        MerkezZ = donusum.UygulaZ(arcP.z),
                        Yaricap = arc.Radius * donusum.OlcekOrtalama,
                        BaslangicAcisi = arcAyna ? DonusumAcisi(donusum, arcSon) : arcBas + donusum.DonusDerece,
                        BitisAcisi = arcAyna ? DonusumAcisi(donusum, arcBas) : arcSon + donusum.DonusDerece
                    });
                    break;
            }
        }

        private static void YaziEkle(string metin, Vector3 konum, double yukseklik, double donusDerece,
                                      YatayHizalama hizaYatay, DikeyHizalama hizaDikey,
                                      Donusum donusum, List<CizimNesnesi> sonuc)
        {
            // Null or empty text, including MText that becomes empty after stripping, adds
            // nothing.
            if (string.IsNullOrEmpty(metin)) return;
            (double x, double y) = donusum.Uygula(konum.X, konum.Y);
            sonuc.Add(new YaziNesnesi
            {
                KonumX = x, KonumY = y, KonumZ = donusum.UygulaZ(konum.Z),
                Metin = metin,
                Yukseklik = (yukseklik > 0 ? yukseklik : 1.5) * donusum.OlcekOrtalama,
                Donus = donusDerece + donusum.DonusDerece,
                HizaYatay = hizaYatay,
                HizaDikey = hizaDikey
            });
        }

        private static (YatayHizalama, DikeyHizalama) HizaCoz(TextAlignment hiza)
        {
            // The three baseline alignments map to bottom. Any value not listed falls back to
            // middle-centre.
            switch (hiza)
            {
                case TextAlignment.TopLeft: return (YatayHizalama.Sol, DikeyHizalama.Ust);
                case TextAlignment.TopCenter: return (YatayHizalama.Orta, DikeyHizalama.Ust);
                case TextAlignment.TopRight: return (YatayHizalama.Sag, DikeyHizalama.Ust);
                case TextAlignment.MiddleLeft: return (YatayHizalama.Sol, DikeyHizalama.Orta);
                case TextAlignment.MiddleCenter: return (YatayHizalama.Orta, DikeyHizalama.Orta);
                case TextAlignment.MiddleRight: return (YatayHizalama.Sag, DikeyHizalama.Orta);
                case TextAlignment.BottomLeft: return (YatayHizalama.Sol, DikeyHizalama.Alt);
                case TextAlignment.BottomCenter: return (YatayHizalama.Orta, DikeyHizalama.Alt);
                case TextAlignment.BottomRight: return (YatayHizalama.Sag, DikeyHizalama.Alt);
                case TextAlignment.BaselineLeft: return (YatayHizalama.Sol, DikeyHizalama.Alt);
                case TextAlignment.BaselineCenter: return (YatayHizalama.Orta, DikeyHizalama.Alt);
                case TextAlignment.BaselineRight: return (YatayHizalama.Sag, DikeyHizalama.Alt);
                default: return (YatayHizalama.Orta, DikeyHizalama.Orta);
            }
        }

        private static (YatayHizalama, DikeyHizalama) HizaCoz(MTextAttachmentPoint hiza)
        {
            // Any attachment point not listed falls back to top-left.
            switch (hiza)
            {
                case MTextAttachmentPoint.TopLeft: return (YatayHizalama.Sol, DikeyHizalama.Ust);
                case MTextAttachmentPoint.TopCenter: return (YatayHizalama.Orta, DikeyHizalama.Ust);
                case MTextAttachmentPoint.TopRight: return (YatayHizalama.Sag, DikeyHizalama.Ust);
                case MTextAttachmentPoint.MiddleLeft: return (YatayHizalama.Sol, DikeyHizalama.Orta);
                case MTextAttachmentPoint.MiddleCenter: return (YatayHizalama.Orta, DikeyHizalama.Orta);
                case MTextAttachmentPoint.MiddleRight: return (YatayHizalama.Sag, DikeyHizalama.Orta);
                case MTextAttachmentPoint.BottomLeft: return (YatayHizalama.Sol, DikeyHizalama.Alt);
                case MTextAttachmentPoint.BottomCenter: return (YatayHizalama.Orta, DikeyHizalama.Alt);
                case MTextAttachmentPoint.BottomRight: return (YatayHizalama.Sag, DikeyHizalama.Alt);
                default: return (YatayHizalama.Sol, DikeyHizalama.Ust);
            }
        }
        private static void CokgenEkle(IReadOnlyList<(double x, double y, double z)> noktalar, bool kapali, Donusum donusum, List<CizimNesnesi> sonuc)
        {
            // Fewer than two points form no segment.
            if (noktalar.Count < 2) return;
            var temiz = new List<(double x, double y, double z)>(noktalar.Count);
            foreach (var (px, py, pz) in noktalar)
            {
                (double x, double y) = donusum.Uygula(px, py);
                temiz.Add((x, y, donusum.UygulaZ(pz)));
            }
            // A closed outline adds the segment from the last point back to the first through the
            // modulo. Four points give four lines when closed and three when open.
            int son = kapali ? temiz.Count : temiz.Count - 1;
            for (int i = 0; i < son; i++)
            {
                var t1 = temiz[i];
                var t2 = temiz[(i + 1) % temiz.Count];
                sonuc.Add(new CizgiNesnesi
                {
                    BaslangicX = t1.x,
                    BaslangicY = t1.y,
                    BaslangicZ = t1.z,
                    BitisX = t2.x,
                    BitisY = t2.y,
                    BitisZ = t2.z,
                });
            }
        }

        /// <summary>
        /// MText bicim kodlarini ve suslu parantezleri atar, paragraf kodlarini
        /// satir sonuna cevirir; aksi halde ham metin VALNETIX'ye sizardi.
        /// </summary>
        private static string MTextDuzMetin(string mtextDegeri)
        {
            // Null and empty values are returned unchanged.
            if (string.IsNullOrEmpty(mtextDegeri)) return mtextDegeri;
            // \P is turned into a newline first, because otherwise the single-letter rule below
            // would remove it.
            string metin = mtextDegeri.Replace("\\P", "\n");
            // Removes codes with parameters that end in ';', such as \H2.5; or \C1;.
            // "{\H2.5;AB}\PCD" becomes "{AB}\nCD" at this step.
            metin = System.Text.RegularExpressions.Regex.Replace(metin, @"\\[A-Za-z][^\\{}\n;]*;", "");
            // Removes the remaining single-letter switches, those without a ';'-terminated
            // parameter.
            metin = System.Text.RegularExpressions.Regex.Replace(metin, @"\\[A-Za-z]", "");
            // Braces are dropped and the result is trimmed, so the example above ends as "AB\nCD".
            return metin.Replace("{", "").Replace("}", "").Trim();
        }

        /// <summary>Belge -> dogrusal olcu tutamaci / donus acisi tablosu.</summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<DxfDocument, Dictionary<string, double>> DogrusalOlcuTablosu
            = new System.Runtime.CompilerServices.ConditionalWeakTable<DxfDocument, Dictionary<string, double>>();

        /// <summary>Belge -> ACadSharp ile okunan MultiLeader kilavuzlari.</summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<DxfDocument, List<MleaderBilgisi>> MleaderTablosu
            = new System.Runtime.CompilerServices.ConditionalWeakTable<DxfDocument, List<MleaderBilgisi>>();

        /// <summary>
        /// Pairs a converted leader with the name of the layer it came from, as stored per document
        /// in MleaderTablosu.
        /// </summary>
        private sealed class MleaderBilgisi
        {
            public string Katman;
            public KilavuzNesnesi Nesne;
        }

        /// <summary>
        /// Olcek, donus ve otelemeden olusan duzlem donusumu; blok eklemelerinde ic ice birlestirilir.
        /// </summary>
        private struct Donusum
        {
            /// <summary>
            /// A point is scaled, then rotated by DonusDerece about the origin, then shifted by the
            /// offset. Z is only scaled and shifted.
            /// </summary>
            public double OfsetX, OfsetY, OfsetZ;
            public double OlcekX, OlcekY, OlcekZ;
            public double DonusDerece;

            /// <summary>
            /// With scale 2, rotation 90 and offset (10,0), the point (1,0) becomes (2,0), then
            /// (0,2), then (10,2).
            /// </summary>
            public (double x, double y) Uygula(double x, double y)
            {
                double aci = DonusDerece * Math.PI / 180.0;
                double cos = Math.Cos(aci), sin = Math.Sin(aci);
                double ox = x * OlcekX, oy = y * OlcekY;
                double dx = ox * cos - oy * sin;
                double dy = ox * sin + oy * cos;
                return (dx + OfsetX, dy + OfsetY);
            }

            /// <summary>
            /// Rotation about the Z axis leaves Z unchanged, so only scale and offset apply.
            /// </summary>
            public double UygulaZ(double z) => z * OlcekZ + OfsetZ;

            /// <summary>
            /// A single length factor for radii and text heights, taken as the mean of the absolute
            /// X and Y scales.
            /// </summary>
            public double OlcekOrtalama => (Math.Abs(OlcekX) + Math.Abs(OlcekY)) / 2.0;

            /// <summary>Ic ice ekleme: ic dunyadaki nokta once olceklenir, sonra ust donusum uygulanir.</summary>
            public Donusum IceIceEkle(GeoPoint pozisyon, GeoPoint olcek, double donusDerece)
            {
                (double x, double y) = Uygula(pozisyon.X, pozisyon.Y);
                // The insertion point goes through the parent transform and becomes the new
                // offset. Scales multiply and rotations add, so inner coordinates are scaled,
                // rotated and then placed at that point.
                return new Donusum
                {
                    OfsetX = x,
                    OfsetY = y,
                    OfsetZ = UygulaZ(pozisyon.Z),
                    OlcekX = OlcekX * olcek.X,
                    OlcekY = OlcekY * olcek.Y,
                    OlcekZ = OlcekZ * olcek.Z,
                    DonusDerece = DonusDerece + donusDerece
                };
            }

            /// <summary>
            /// Unit scales with zero offset and rotation. A default struct would have zero scales
            /// and collapse every point onto the offset.
            /// </summary>
            public static readonly Donusum Kimlik = new Donusum { OlcekX = 1, OlcekY = 1, OlcekZ = 1 };
        }

        /// <summary>
        /// Varlik normalinden keyfi eksen kuraliyla kurulan nesne koordinat sistemi (OCS);
        /// normal Z'nin ters yonundeyse duzlem aynali sayilir.
        /// </summary>
        private struct Ocs
        {
            /// <summary>
            /// OCS axes expressed in world coordinates: X axis, Y axis and the normal. They stay
            /// zero when Kimlik is set.
            /// </summary>
            private double _axX, _axY, _axZ, _ayX, _ayY, _ayZ, _nX, _nY, _nZ;
            /// <summary>
            /// True for a world-Z normal or a zero-length normal. Nokta and Aci then return their
            /// input unchanged, because the axis fields are not filled.
            /// </summary>
            public bool Kimlik;
            /// <summary>
            /// Set when the normal has a negative Z component. Callers use it to swap arc ends,
            /// flip bulges and mirror inserts.
            /// </summary>
            public bool Ayna;

            public static Ocs Olustur(Vector3 normal)
            {
                double n = Math.Sqrt(normal.X * normal.X + normal.Y * normal.Y + normal.Z * normal.Z);
                // A zero-length normal is treated as world Z rather than being divided by zero.
                if (n < 1e-12 || (Math.Abs(normal.X) < 1e-12 && Math.Abs(normal.Y) < 1e-12 && normal.Z > 0))
                    return new Ocs { Kimlik = true };

                double nx = normal.X / n, ny = normal.Y / n, nz = normal.Z / n;
                double ax, ay, az;
                // DXF arbitrary axis rule: when the normal lies within 1/64 of the world Z axis, X
                // = WorldY × N = (nz, 0, -nx); otherwise X = WorldZ × N = (-ny, nx, 0).
                if (Math.Abs(nx) < (1.0 / 64) && Math.Abs(ny) < (1.0 / 64))
                {
                    ax = nz; ay = 0; az = -nx;
                }
                else
                {
                    ax = -ny; ay = nx; az = 0;
                }
                double an = Math.Sqrt(ax * ax + ay * ay + az * az);
                ax /= an; ay /= an; az /= an;
                // Y = N × X. For the normal (0,0,-1), X is (-1,0,0) and Y is (0,1,0), which is a
                // mirror about the Y axis.
                double bx = ny * az - nz * ay, by = nz * ax - nx * az, bz = nx * ay - ny * ax;
                return new Ocs
                {
                    _axX = ax, _axY = ay, _axZ = az,
                    _ayX = bx, _ayY = by, _ayZ = bz,
                    _nX = nx, _nY = ny, _nZ = nz,
                    Ayna = nz < 0
                };
            }

            /// <summary>
            /// Maps OCS coordinates to world coordinates as x·X + y·Y + z·N.
            /// </summary>
            public (double x, double y, double z) Nokta(double x, double y, double z)
            {
                if (Kimlik) return (x, y, z);
                return (x * _axX + y * _ayX + z * _nX,
                        x * _axY + y * _ayY + z * _nY,
                        x * _axZ + y * _ayZ + z * _nZ);
            }

            /// <summary>OCS'teki aciyi cizim duzlemindeki aciya cevirir.</summary>
            public double Aci(double derece)
            {
                // Turns the angle into a unit direction in the OCS, maps it into world
                // coordinates, projects it onto XY and reads the angle back. With the normal
                // (0,0,-1), 30° gives (-cos30, sin30), which is 150°.
                if (Kimlik) return derece;
                double rad = derece * Math.PI / 180.0;
                double cos = Math.Cos(rad), sin = Math.Sin(rad);
                return Math.Atan2(cos * _axY + sin * _ayY, cos * _axX + sin * _ayX) * 180.0 / Math.PI;
            }
        }
    }
}
