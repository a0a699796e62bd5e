/*
 * Declares the option enums used by the drawing code, from tools and editing stages to line types,
 * labels, paper sizes, surface data and print areas. Many members carry a DescriptionAttribute
 * whose Turkish or linetype-name text can be read back by reflection for display. A few enums also
 * attach TurkceEnumConverter through TypeConverterAttribute. Apart from YakalamaModu, no member
 * has an explicit value, so each takes 0, 1, 2 in declaration order. The first member is therefore
 * what an unassigned field of that type holds, and inserting a member shifts the numbers of every
 * later one.
 */
using System;
using System.ComponentModel;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Kazi and Dolgu share numbers 0 and 1 with TaramaAlaniTuru, which lacks Malzeme, so casting
    /// AlanTuru.Malzeme (2) to TaramaAlaniTuru by number gives an undefined value.
    /// </summary>
    public enum AlanTuru
    {
        [Description("Kazı")]
        Kazi,
        [Description("Dolgu")]
        Dolgu,
        [Description("Malzeme")]
        Malzeme,
    }

    public enum AralikEtiketBicimi
    {
        Tck,
        TamKilometre,
    }

    /// <summary>
    /// The KotFarki label fixes the sign as Profil1 minus Profil2: profile 1 at 105.20 over profile
    /// 2 at 104.70 gives 0.50, and the reverse gives -0.50. Bos, the empty row, is last at 7.
    /// </summary>
    public enum BantTuru
    {
        [Description("Kilometre")]
        Kilometre,
        [Description("Arazi Kotu")]
        AraziKotu,
        [Description("Proje Kotu")]
        ProjeKotu,
        [Description("Kot Farkı (Profil1 - Profil2)")]
        KotFarki,
        [Description("Ara Mesafe")]
        AraMesafe,
        [Description("Yatay Geometri")]
        YatayGeometri,
        [Description("Düşey Geometri (eğim)")]
        DuseyGeometri,
        [Description("Boş Satır")]
        Bos,
    }

    /// <summary>
    /// Same linetype names as CizgiTipi but with Sablondan inserted first, so every shared name
    /// sits one higher here: Kesikli is 2 in this enum and 1 in CizgiTipi. Converting between the
    /// two by casting the number would pick the wrong linetype, while going by name or Description
    /// keeps them matched.
    /// </summary>
    public enum BoyKesitCizgiTipi
    {
        [Description("Şablondaki")]
        Sablondan,
        [Description("Continuous")]
        Surekli,
        [Description("DASHED")]
        Kesikli,
        [Description("DOT")]
        Noktali,
        [Description("DASHDOT")]
        KesikNoktali,
        [Description("CENTER")]
        Eksen,
        [Description("HIDDEN")]
        Gizli,
        [Description("PHANTOM")]
        Hayalet,
        [Description("DIVIDE")]
        Bolme,
        [Description("BORDER")]
        Sinir,
        [Description("DASHED2")]
        Kesikli2,
        [Description("DASHEDX2")]
        KesikliX2,
        [Description("DOT2")]
        Noktali2,
        [Description("DOTX2")]
        NoktaliX2,
        [Description("DASHDOT2")]
        KesikNoktali2,
        [Description("DASHDOTX2")]
        KesikNoktaliX2,
        [Description("CENTER2")]
        Eksen2,
        [Description("CENTERX2")]
        EksenX2,
        [Description("HIDDEN2")]
        Gizli2,
        [Description("HIDDENX2")]
        GizliX2,
        [Description("PHANTOM2")]
        Hayalet2,
        [Description("PHANTOMX2")]
        HayaletX2,
        [Description("DIVIDE2")]
        Bolme2,
        [Description("DIVIDEX2")]
        BolmeX2,
        [Description("BORDER2")]
        Sinir2,
        [Description("BORDERX2")]
        SinirX2,
    }

    /// <summary>
    /// Description values are linetype name strings rather than Turkish text; Surekli is zero, so
    /// an unset line type reads as Continuous.
    /// </summary>
    public enum CizgiTipi
    {
        [Description("Continuous")]
        Surekli,
        [Description("DASHED")]
        Kesikli,
        [Description("DOT")]
        Noktali,
        [Description("DASHDOT")]
        KesikNoktali,
        [Description("CENTER")]
        Eksen,
        [Description("HIDDEN")]
        Gizli,
        [Description("PHANTOM")]
        Hayalet,
        [Description("DIVIDE")]
        Bolme,
        [Description("BORDER")]
        Sinir,
        [Description("DASHED2")]
        Kesikli2,
        [Description("DASHEDX2")]
        KesikliX2,
        [Description("DOT2")]
        Noktali2,
        [Description("DOTX2")]
        NoktaliX2,
        [Description("DASHDOT2")]
        KesikNoktali2,
        [Description("DASHDOTX2")]
        KesikNoktaliX2,
        [Description("CENTER2")]
        Eksen2,
        [Description("CENTERX2")]
        EksenX2,
        [Description("HIDDEN2")]
        Gizli2,
        [Description("HIDDENX2")]
        GizliX2,
        [Description("PHANTOM2")]
        Hayalet2,
        [Description("PHANTOMX2")]
        HayaletX2,
        [Description("DIVIDE2")]
        Bolme2,
        [Description("DIVIDEX2")]
        BolmeX2,
        [Description("BORDER2")]
        Sinir2,
        [Description("BORDERX2")]
        SinirX2,
    }

    /// <summary>
    /// Twenty tools, with Sec at zero as the value of an unset tool field. The circle tools occupy
    /// 7 to 11 and the surface editing tools 12 to 18, ahead of NoktaAl at 19.
    /// </summary>
    public enum CizimAraci
    {
        Sec,
        Cizgi,
        Kaydir,
        Kopyala,
        Dondur,
        Olcekle,
        Kes,
        DaireMerkezYaricap,
        Daire3Nokta,
        Daire2NoktaYaricap,
        DaireTegetIkiObje,
        DaireTegetUcObje,
        YuzeyCizgiEkle,
        YuzeyCizgiSil,
        YuzeyUcgenDondur,
        YuzeyNoktaEkle,
        YuzeyNoktaSil,
        YuzeyNoktaDuzelt,
        YuzeyNoktaTasi,
        NoktaAl,
    }

    /// <summary>
    /// GirdiBekleniyor is zero, so a fresh stage field starts in the waiting-for-input stage.
    /// </summary>
    public enum DaireAsamasi
    {
        GirdiBekleniyor,
        CozumSeciliyor,
    }

    /// <summary>
    /// Labels describe the basis of each cant value; DengeOrani, the ratio of equilibrium cant, is
    /// the zero default.
    /// </summary>
    public enum DemiryoluDeverYontemi
    {
        [Description("Denge deverinin oranı")]
        DengeOrani,
        [Description("Ortalama hızın denge deveri")]
        OrtalamaHiz,
        [Description("En az dever (eksiklik sınırında)")]
        EnAz,
        [Description("En çok dever")]
        EnCok,
    }

    /// <summary>
    /// Milimetre (0) and Yuzde (1) line up in order with DeverTuru's Demiryolu and Karayolu
    /// members, whose labels carry the same units.
    /// </summary>
    public enum DeverBirimi
    {
        [Description("mm")]
        Milimetre,
        [Description("%")]
        Yuzde,
    }

    public enum DikeyHizalama
    {
        Ust,
        Orta,
        Alt,
    }

    /// <summary>
    /// The two slope members are labelled horizontal over vertical, so a value of 1.5 means 1.5
    /// units across for each unit of height, whereas Egim is labelled as a percentage and Aci in
    /// degrees.
    /// </summary>
    public enum DogrultuTipi
    {
        [Description("Eğim (%)")]
        Egim,
        [Description("Şev aşağı (yatay/düşey)")]
        SevAsagi,
        [Description("Şev yukarı (yatay/düşey)")]
        SevYukari,
        [Description("Açı (°)")]
        Aci,
    }

    public enum DonusYonu
    {
        Sag,
        Sol,
    }

    /// <summary>
    /// Yok is zero, so a vertical curve type left unset means no curve.
    /// </summary>
    public enum DuseyKurpTipi
    {
        Yok,
        Parabol,
        Daire,
    }

    /// <summary>
    /// Three stages numbered 0 to 2 in the order listed: object selection, waiting for a base
    /// point, waiting for a second point.
    /// </summary>
    public enum DuzenlemeAsamasi
    {
        ObjeSeciliyor,
        TabanNoktasiBekleniyor,
        IkinciNoktaBekleniyor,
    }

    /// <summary>
    /// Kullanma is zero, so a layer role left unset is the not-used role.
    /// </summary>
    public enum DxfKatmanRolu
    {
        Kullanma,
        AnaTanim,
        AltTanim,
    }

    public enum EnkesitKaynagi
    {
        Yuzey,
        TabakaObjeleri,
        Noktalar,
    }

    public enum EtiketKonumTuru
    {
        ProfilUzerinden,
        IzgaraUstunden,
        IzgaraAltindan,
    }

    /// <summary>
    /// Sag is 0 and Sol is 1 here, the same order as DonusYonu, while Ust and Alt follow at 2 and
    /// 3.
    /// </summary>
    public enum EtiketKonumu
    {
        [Description("Sağda")]
        Sag,
        [Description("Solda")]
        Sol,
        [Description("Üstte")]
        Ust,
        [Description("Altta")]
        Alt,
    }

    /// <summary>
    /// Sol is 0 and Sag is 1 here, the reverse of EtiketKonumu and DonusYonu, so a numeric cast
    /// between them swaps the sides.
    /// </summary>
    public enum EtiketTarafi
    {
        [Description("Sol")]
        Sol,
        [Description("Sağ")]
        Sag,
    }

    public enum EtiketYaziYonu
    {
        EkseneParalel,
        EkseneDik,
    }

    public enum GuzergahDosyaTuru
    {
        Xml,
        Valnetix,
        AlnPrf,
    }

    public enum GuzergahParcaTipi
    {
        Dogru,
        Kurp,
        Spiral,
    }

    public enum ImlecStili
    {
        Ok,
        Kare,
        KareVeArti,
    }

    /// <summary>
    /// Labels give long side by short side in millimetres; each size's long side is the next larger
    /// size's short side, e.g. A3 is 420 x 297 and A2 is 594 x 420. Ozel carries no size in its
    /// label.
    /// </summary>
    public enum KagitBoyutu
    {
        [Description("A4 (297 x 210)")]
        A4,
        [Description("A3 (420 x 297)")]
        A3,
        [Description("A2 (594 x 420)")]
        A2,
        [Description("A1 (841 x 594)")]
        A1,
        [Description("A0 (1189 x 841)")]
        A0,
        [Description("Özel")]
        Ozel,
    }

    public enum KalemRenkModu
    {
        Renkli,
        SiyahBeyaz,
        GriTonlama,
    }

    public enum KarayoluDeverYontemi
    {
        [Description("Parabolik dağılım (AASHTO yöntem 5)")]
        Parabolik,
        [Description("Eğriliğe doğrusal (AASHTO yöntem 1)")]
        Dogrusal,
    }

    /// <summary>
    /// The zero default lays sections out in columns from the bottom up; the other fills rows from
    /// left to right.
    /// </summary>
    public enum KesitDizilimi
    {
        [Description("Sütunlar, aşağıdan yukarı")]
        SutunlarAsagidanYukari,
        [Description("Satırlar, soldan sağa")]
        SatirlarSoldanSaga,
    }

    /// <summary>
    /// TypeConverterAttribute makes TypeDescriptor.GetConverter for this type return
    /// TurkceEnumConverter in place of the standard EnumConverter, which affects property grids and
    /// other code that converts through that descriptor.
    /// </summary>
    [TypeConverter(typeof(TurkceEnumConverter))]
    public enum KirikHatTuru
    {
        [Description("Standart (köşe kotlarıyla)")]
        Standart,
        [Description("Yüzeyden kotlu")]
        YuzeydenKot,
    }

    /// <summary>
    /// Labels tie Baslangic to the previous point and Bitis to the current point.
    /// </summary>
    public enum KosulNoktasi
    {
        [Description("Başlangıç noktası (önceki nokta)")]
        Baslangic,
        [Description("Bitiş noktası (bu nokta)")]
        Bitis,
    }

    public enum KotYontemi
    {
        Egim,
        Kot,
        KotFarki,
        Yuzey,
    }

    /// <summary>
    /// Ten ways to place a point, numbered 0 (DxDy) to 9 (ParcaKesisimi). The labels of
    /// EgimleAraziye (6) and SevUygula (7) recur in UzatmaAlternatifi at 1 and 2, so the two enums
    /// cannot be converted by number.
    /// </summary>
    public enum NoktaGeometriTipi
    {
        [Description("Delta X ve Delta Y")]
        DxDy,
        [Description("Eğim ve Delta X")]
        EgimDx,
        [Description("Eğim ve Delta Y")]
        EgimDy,
        [Description("Şev (y/d) ve Delta Y")]
        SevDy,
        [Description("Açı ve Mesafe")]
        AciMesafe,
        [Description("Delta X Arazide")]
        DxArazide,
        [Description("Eğimle Araziye")]
        EgimleAraziye,
        [Description("Şev Uygula (şev tanımıyla araziye)")]
        SevUygula,
        [Description("Eğimle Parçaya Uzat")]
        ParcayaUzat,
        [Description("İki Doğrultunun Kesişimi")]
        ParcaKesisimi,
    }

    /// <summary>
    /// Kare is 5 here but 0 in YuzeyNoktaSimgesi, and Nokta is labelled as a filled circle. Yok,
    /// the no-symbol choice, is last at 9 rather than zero, so an unset field holds Arti, not Yok.
    /// </summary>
    public enum NoktaSimgesi
    {
        [Description("Artı")]
        Arti,
        [Description("Çarpı")]
        Carpi,
        [Description("Daire")]
        Daire,
        [Description("Daire ve artı")]
        DaireArti,
        [Description("Daire ve çarpı")]
        DaireCarpi,
        [Description("Kare")]
        Kare,
        [Description("Kare ve artı")]
        KareArti,
        [Description("Üçgen")]
        Ucgen,
        [Description("Dolu daire")]
        Nokta,
        [Description("Yok")]
        Yok,
    }

    /// <summary>
    /// Gizle is zero and labelled as not shown; the three Cizimde members split distance to the
    /// axis, elevation, and both.
    /// </summary>
    public enum OgeGosterimi
    {
        [Description("Gösterme")]
        Gizle,
        [Description("Bant (Kot + Ara Mesafe)")]
        Bant,
        [Description("Çizimde: Eksene Mesafe")]
        CizimdeMesafe,
        [Description("Çizimde: Kot")]
        CizimdeKot,
        [Description("Çizimde: Mesafe ve Kot")]
        CizimdeHepsi,
    }

    public enum OlcuTuru
    {
        Dogrusal,
        Hizali,
        Acisal,
        Yaricap,
        Cap,
    }

    /// <summary>
    /// Otomatik is zero here and in OtomatikYontem, so both default to the automatic choice.
    /// </summary>
    public enum OtomatikSpiralModu
    {
        [Description("Otomatik (izden)")]
        Otomatik,
        [Description("Sabit boy")]
        Sabit,
        [Description("Spiral yok")]
        Yok,
    }

    public enum OtomatikYontem
    {
        [Description("Otomatik (veriden algıla)")]
        Otomatik,
        [Description("Köşe tabanlı (patlatılmış güzergah)")]
        KoseTabanli,
        [Description("İz uydurma (ölçülmüş / elle çizilmiş iz)")]
        Iz,
    }

    public enum ProfilEtiketTuru
    {
        AnaKm,
        AraKm,
        KirilmaNoktalari,
        Dogrultular,
        TepeKurplari,
        CukurKurplari,
        YatayGeometriNoktalari,
    }

    /// <summary>
    /// Yok is labelled as no hiding; Siyah and Beyaz name the edge colour to hide.
    /// </summary>
    public enum RasterKenarGizleme
    {
        [Description("Gizleme")]
        Yok,
        [Description("Siyah")]
        Siyah,
        [Description("Beyaz")]
        Beyaz,
    }

    /// <summary>
    /// The combined colour-and-shading mode is zero and so the default.
    /// </summary>
    public enum RasterYukseklikGosterimi
    {
        [Description("Renkli + Gölgeli")]
        RenkliGolgeli,
        [Description("Renkli")]
        Renkli,
        [Description("Gölgeli")]
        Golgeli,
        [Description("Gri")]
        Gri,
    }

    public enum SevDeseni
    {
        [Description("Uzun - kısa")]
        UzunKisa,
        [Description("Uzun - iki kısa")]
        UzunIkiKisa,
        [Description("Hepsi uzun")]
        HepsiUzun,
    }

    /// <summary>
    /// Bound to TurkceEnumConverter in the same way as KirikHatTuru.
    /// </summary>
    [TypeConverter(typeof(TurkceEnumConverter))]
    public enum SinirTuru
    {
        [Description("Dış")]
        Dis,
        [Description("Gizle")]
        Gizle,
        [Description("Göster")]
        Goster,
        [Description("Veri Kırpma")]
        VeriKirpma,
    }

    public enum TaramaAlaniTuru
    {
        Kazi,
        Dolgu,
    }

    /// <summary>
    /// Three handle drag phases numbered 0 to 2 in the order listed: started, dragging, finished.
    /// </summary>
    public enum TutamacAsamasi
    {
        Basladi,
        Surukleniyor,
        Bitti,
    }

    /// <summary>
    /// Yok at 0 means no extension action.
    /// </summary>
    public enum UzatmaAlternatifi
    {
        [Description("Hiçbir şey yapma")]
        Yok,
        [Description("Eğimle Araziye")]
        EgimleAraziye,
        [Description("Şev Uygula")]
        SevUygula,
    }

    /// <summary>
    /// Members are single bits so snap modes combine with bitwise OR, e.g. Uc | Orta | Kesisim = 2
    /// + 4 + 32 = 38; test one with (mod &amp; Orta) != 0. Yok is 0, so HasFlag(Yok) is true for
    /// every value, and a new mode must take the next free bit, 64.
    /// </summary>
    [Flags]
    public enum YakalamaModu
    {
        Yok = 0,
        Nokta = 1,
        Uc = 2,
        Orta = 4,
        Dik = 8,
        Merkez = 16,
        Kesisim = 32,
    }

    /// <summary>
    /// Orta is 1 here as in DikeyHizalama, with Sol sharing 0 with Ust and Sag sharing 2 with Alt.
    /// </summary>
    public enum YatayHizalama
    {
        Sol,
        Orta,
        Sag,
    }

    public enum YazdirmaAlani
    {
        Ekran,
        Kapsam,
        Pencere,
    }

    /// <summary>
    /// Chooses whether an elevation comes from the number written in a text or from the text
    /// object's Z; bound to TurkceEnumConverter like KirikHatTuru.
    /// </summary>
    [TypeConverter(typeof(TurkceEnumConverter))]
    public enum YaziKotuKaynagi
    {
        [Description("Metindeki sayı")]
        Metin,
        [Description("Yazının Z'si")]
        KonumZ,
    }

    public enum YuzeyAnalizSemasi
    {
        [Description("Yeşilden kahverengiye")]
        YesilKahverengi,
        [Description("Maviden kırmızıya")]
        MaviKirmizi,
        [Description("Gri tonları")]
        Gri,
    }

    /// <summary>
    /// EsitAralik, equal intervals, is the zero default; the other uses user-defined elevation
    /// ranges.
    /// </summary>
    public enum YuzeyAnalizYontemi
    {
        [Description("Eşit aralık")]
        EsitAralik,
        [Description("Kullanıcı tanımlı kot aralıkları")]
        KullaniciTanimli,
    }

    public enum YuzeyNoktaSimgesi
    {
        [Description("Kare")]
        Kare,
        [Description("Daire")]
        Daire,
        [Description("Artı")]
        Arti,
        [Description("Çarpı")]
        Carpi,
    }

    /// <summary>
    /// Eight surface data sources with BaslangicVerisi at zero, bound to TurkceEnumConverter like
    /// KirikHatTuru.
    /// </summary>
    [TypeConverter(typeof(TurkceEnumConverter))]
    public enum YuzeyVeriTuru
    {
        [Description("Başlangıç Verisi")]
        BaslangicVerisi,
        [Description("Sınır")]
        Sinir,
        [Description("Kırıklı Hat")]
        KirikHat,
        [Description("Eş Yükseklik Eğrisi")]
        EsYukseklik,
        [Description("DEM Dosyası")]
        DemDosyasi,
        [Description("Çizim Objeleri")]
        CizimObjeleri,
        [Description("Nokta Dosyası")]
        NoktaDosyasi,
        [Description("Nokta Grubu")]
        NoktaGrubu,
    }
}
