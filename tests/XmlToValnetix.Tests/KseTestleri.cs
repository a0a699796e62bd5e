/*
 * Tests the .kse cross-section file: a write and read round trip of sections, stations, points and
 * lines, and a station lookup. It also covers rebuilding a section from unordered, reversed and
 * branching editor lines, and the property window's number converter reading comma and dot
 * decimals alike.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using XmlToValnetix.Cizim;
using Xunit;

namespace XmlToValnetix.Tests
{
    public class KseTestleri
    {
        private static KseKesit Kesit(string no, string km, double kmDeger, params KseNokta[] noktalar)
        {
            // The title is the number, two spaces and the station text. The point array becomes
            // the section's point list.
            return new KseKesit { No = no, Kilometre = km, Km = kmDeger, Baslik = no + "  " + km, Noktalar = noktalar.ToList() };
        }

        // İki kesit yazılıp okunur: sıra, km ("1+250.500" = 1250.5 m), nokta mesafe/kot/kodları ve
        // kesit başına (nokta sayısı - 1) çizgi geri gelir; km ile kesit bulunur.
        [Fact]
        public void KseYazilanKesitlerAyniSiraVeNoktalarlaOkunur()
        {
            var dosya = new KseDosyasi();
            // The codes cover a text code, an empty one and a numeric one, and the empty code must
            // come back as an empty string.
            dosya.Kesitler.Add(Kesit("1", "100.000", 100,
                new KseNokta { Mesafe = -10, Kot = 101.25, Kod = "SEV" },
                new KseNokta { Mesafe = 0, Kot = 100.5, Kod = "" },
                new KseNokta { Mesafe = 7.5, Kot = 100.125, Kod = "3" }));
            dosya.Kesitler.Add(Kesit("2", "1+250.500", 1250.5,
                new KseNokta { Mesafe = -4, Kot = 98 },
                new KseNokta { Mesafe = 4, Kot = 97.75 }));

            string yol = Path.Combine(Path.GetTempPath(), "deneme_" + Guid.NewGuid().ToString("N") + ".kse");
            // Written with Encoding.Default, matching the encoding the cross-section tests write
            // with.
            File.WriteAllText(yol, dosya.Yaz(), Encoding.Default);
            try
            {
                KseDosyasi okunan = KseDosyasi.Oku(yol);
                Assert.Equal(new[] { "1", "2" }, okunan.Kesitler.Select(k => k.No));
                Assert.Equal(new[] { 100.0, 1250.5 }, okunan.Kesitler.Select(k => k.Km));
                Assert.Equal("1+250.500", okunan.Kesitler[1].Kilometre);

                KseKesit ilk = okunan.Kesitler[0];
                Assert.Equal(new[] { -10.0, 0.0, 7.5 }, ilk.Noktalar.Select(n => n.Mesafe));
                Assert.Equal(new[] { 101.25, 100.5, 100.125 }, ilk.Noktalar.Select(n => n.Kot));
                Assert.Equal(new[] { "SEV", "", "3" }, ilk.Noktalar.Select(n => n.Kod));
                // Lines join neighbouring points, so three points give two lines, and the second
                // line ends at the last offset, 7.5.
                Assert.Equal(2, ilk.Cizgiler.Count);
                Assert.Equal(7.5, ilk.Cizgiler[1].BitisX);

                // An exact station returns the same section instance. Station 110 matches no
                // section and gives null.
                Assert.Same(okunan.Kesitler[1], okunan.KmdenBul(1250.5));
                Assert.Null(okunan.KmdenBul(110));
            }
            finally { File.Delete(yol); }
        }

        // Editörde sıraları karışmış, biri ters çizilmiş çizgiler soldan sağa tek zincir olarak
        // kesite yazılır; noktanın kodu aynı yerdeki eski noktadan gelir. Dallanan çizgi kabul edilmez.
        [Fact]
        public void KesitCizgilerdenSoldanSagaGuncellenir()
        {
            var kesit = Kesit("1", "0.000", 0,
                new KseNokta { Mesafe = -5, Kot = 10, Kod = "A" },
                new KseNokta { Mesafe = 0, Kot = 11, Kod = "EKS" },
                new KseNokta { Mesafe = 5, Kot = 10, Kod = "B" });
            // The lines are built from the starting points before the editor-style update replaces
            // them.
            kesit.CizgileriOlustur();

            // (0,11)-(5,10) önce; (-5,10)-(0,11) ters: (0,11)→(-5,10); araya (5,10)-(8,9) eklenmiş.
            var cizgiler = new List<CizimNesnesi>
            {
                new CizgiNesnesi { BaslangicX = 0, BaslangicY = 11, BitisX = 5, BitisY = 10 },
                new CizgiNesnesi { BaslangicX = 8, BaslangicY = 9, BitisX = 5, BitisY = 10 },
                new CizgiNesnesi { BaslangicX = 0, BaslangicY = 11, BitisX = -5, BitisY = 10 },
            };
            Assert.True(kesit.CizimdenGuncelle(cizgiler));
            Assert.Equal(new[] { -5.0, 0, 5, 8 }, kesit.Noktalar.Select(n => n.Mesafe));
            Assert.Equal(new[] { 10.0, 11, 10, 9 }, kesit.Noktalar.Select(n => n.Kot));
            // The point at 8 has no earlier point at the same place, so its code is null.
            Assert.Equal(new[] { "A", "EKS", "B", null }, kesit.Noktalar.Select(n => n.Kod));
            // Four chained points give three lines.
            Assert.Equal(3, kesit.Cizgiler.Count);

            // (0,11)'den üçüncü bir çizgi: dallanma.
            cizgiler.Add(new CizgiNesnesi { BaslangicX = 0, BaslangicY = 11, BitisX = 0, BitisY = 15 });
            // A third line meeting (0,11) makes a branch, so the update returns false.
            Assert.False(kesit.CizimdenGuncelle(cizgiler));
            // The failed update leaves the four points from the previous successful update in
            // place.
            Assert.Equal(4, kesit.Noktalar.Count);
        }

        // Özellik penceresi çizgi koordinatına "," ya da "." ile girilen sayıyı aynı okur.
        [Fact]
        public void OzellikPenceresiVirgulVeNoktayiAyniOkur()
        {
            // The converter is the one attached to the BaslangicX property descriptor, which is
            // what the property window uses.
            TypeConverter donusturucu = TypeDescriptor.GetProperties(typeof(CizgiNesnesi))["BaslangicX"].Converter;
            // Under the invariant culture, where dot is the decimal mark, a comma is still read as
            // the decimal mark. Under tr-TR, where comma is the decimal mark, a dot is read the
            // same way.
            Assert.Equal(12345.675, (double)donusturucu.ConvertFrom(null, CultureInfo.InvariantCulture, "12345,675"));
            Assert.Equal(12345.675, (double)donusturucu.ConvertFrom(null, new CultureInfo("tr-TR"), "12345.675"));
        }
    }
}
