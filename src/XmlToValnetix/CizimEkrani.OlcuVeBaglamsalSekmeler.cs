/*
 * Runs the dimension and leader commands and builds the context ribbon tabs for selected objects.
 * During a dimension command, each click is stored in _komutNoktalari, and _duzenKomutu decides
 * how many clicks are needed. Once enough clicks are in, OlcuOlustur builds an OlcuNesnesi from
 * them and it is added through Ekle. The ribbon tab methods bind each button to the object that
 * was selected when the tab was built. KomutMenusu and the Ölçülendirme menu rebuild their
 * dropdown items every time they open, so they always show the current commands and styles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MsForm = System.Windows.Forms.Form;
using MsLabel = System.Windows.Forms.Label;
using MsTextBox = System.Windows.Forms.TextBox;
using XmlToValnetix.Arayuz;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    public partial class CizimEkrani : MsForm
    {
        #region Ölçülendirme

        /// <summary>Ölçü (çizgisi + yazı) komutlarından birine başlayınca komut çubuğuna verilen ipucu.</summary>
        private string OlcuIpucu()
        {
            // n is how many points the current command has collected so far, and it picks which
            // hint is shown.
            int n = _komutNoktalari.Count;
            switch (_duzenKomutu)
            {
                case DuzenKomutu.OlcuDogrusal:
                case DuzenKomutu.OlcuHizali:
                    string[] likErler = { "1. noktayı tıklayın.", "2. noktayı tıklayın.",
                        "ölçü çizgisinin yerini tıklayın" + (_duzenKomutu == DuzenKomutu.OlcuDogrusal
                            ? " (fareyi yukarı/aşağı çekince yatay, sağa/sola çekince düşey ölçü)." : ".") };
                    // Math.Min(2, n) keeps the index in range: n=0 asks for the first point, n=1
                    // for the second, and n of 2 or more keeps asking for the dimension line
                    // position.
                    return likErler[Math.Min(2, n)];
                case DuzenKomutu.OlcuAcisal:
                    // The angular dimension is clamped the same way at 3: vertex, a point on the
                    // first arm, a point on the second arm, then the arc position.
                    return new[] { "açının köşesini tıklayın.", "1. kolun üzerindeki bir noktayı tıklayın.",
                        "2. kolun üzerindeki bir noktayı tıklayın.", "ölçü yayının yerini tıklayın (yayın olduğu taraftaki açı ölçülür)." }[Math.Min(3, n)];
                case DuzenKomutu.Kilavuz:
                    if (n == 0) return "okun ucunu (gösterilecek noktayı) tıklayın.";
                    // A leader has no fixed number of corners, so the count is shown instead: with
                    // n=1 the hint asks for the 2nd corner.
                    return (n + 1) + ". köşeyi tıklayın.  Enter / Boşluk / sağ tık: bitir ve yazıyı gir,  Backspace: son köşeyi geri al.";
                default:
                    // The default case covers the radius and diameter commands: with no stored
                    // point the first click must pick a circle or arc.
                    return n == 0 ? "daire ya da yayı tıklayın." : "ölçünün yerini tıklayın.";
            }
        }

        /// <summary>Ölçü (çizgisi + yazı) komutlarından birindeyken bir çizim noktasına tıklanınca oluşur
        /// — gerekirse önce kılavuzlara/nesne tutuklarına (<see cref="CizimPaneli.NoktaAlmayaBasla"/>)
        /// bir nokta daha alınır (MouseDown/MouseUp'taki gibi) ve birkaç tıklama bir araya toplanır,
        /// sonra hepsi birden <see cref="Ekle"/> aracılığıyla eklenir (geri alınabilsin).</summary>
        private void OlcuNoktaTiklandi(double x, double y)
        {
            DuzenKomutu komut = _duzenKomutu;
            // Leader clicks are only collected and the hint refreshed; this branch never builds an
            // OlcuNesnesi.
            if (komut == DuzenKomutu.Kilavuz)
            {
                double[] son = _komutNoktalari.LastOrDefault();
                // A click within 1e-9 of the previous point in both x and y is not added, so a
                // double click does not create a zero-length leader segment.
                if (son == null || Math.Abs(son[0] - x) > 1e-9 || Math.Abs(son[1] - y) > 1e-9)
                    _komutNoktalari.Add(new[] { x, y });                                   // art arda aynı noktaya 2 kez tıklanmasın
                KomutIpucunuGuncelle();
                cizimPaneli1.Invalidate();
                return;
            }
            // For radius and diameter the first entry in _komutNoktalari is a triple {centerX,
            // centerY, radius}, not an {x, y} pair; OlcuOlustur reads index 2 of it.
            if (komut == DuzenKomutu.OlcuYaricap || komut == DuzenKomutu.OlcuCap)
            {
                if (_komutNoktalari.Count == 0)
                {
                    // Önce bir daire/yay seçilir (tek bir tıklama) — sonraki tıklama ölçünün yerini belirler.
                    CizimNesnesi n = cizimPaneli1.KaredekiNesne(x, y, nn => nn is DaireNesnesi || nn is YayNesnesi);
                    double mx, my, r;
                    if (n is DaireNesnesi d) { mx = d.MerkezX; my = d.MerkezY; r = d.Yaricap; }
                    else if (n is YayNesnesi ya) { mx = ya.MerkezX; my = ya.MerkezY; r = ya.Yaricap; }
                    else { KomutIpucu(KomutAdlari[komut] + ": daire ya da yay bulunamadı; bir daire ya da yay tıklayın."); return; }
                    _komutNoktalari.Add(new[] { mx, my, r });
                    // Point taking is restarted on the panel so the placement click can use it, as
                    // the summary describes.
                    cizimPaneli1.NoktaAlmayaBasla(false);
                    KomutIpucunuGuncelle();
                    cizimPaneli1.Invalidate();
                    return;
                }
            }
            else
            {
                // For linear, aligned and angular dimensions, a click on the same spot as the
                // previous point is silently ignored; the hint is not updated.
                double[] son = _komutNoktalari.LastOrDefault();
                if (son != null && Math.Abs(son[0] - x) < 1e-9 && Math.Abs(son[1] - y) < 1e-9)
                    return;
                // Angular needs three defining points (vertex and two arms), the others two; the
                // click after these is the placement. For a linear dimension, clicks 1 and 2 are
                // stored and click 3 reaches OlcuOlustur as (x, y).
                int gerekli = komut == DuzenKomutu.OlcuAcisal ? 3 : 2;
                if (_komutNoktalari.Count < gerekli)
                {
                    _komutNoktalari.Add(new[] { x, y });
                    KomutIpucunuGuncelle();
                    cizimPaneli1.Invalidate();
                    return;
                }
            }

            // Only the placement click gets here: the second click for radius/diameter, or the
            // click after the required points for the others.
            OlcuNesnesi o = OlcuOlustur(x, y);
            // The dimension is built before KomutuBitir, so OlcuOlustur still reads the points and
            // command of this run. The command ends even when the result is null.
            KomutuBitir();
            if (o == null)
            {
                KomutIpucu("Ölçü oluşmadı: noktalar çakışıyor.");
                return;
            }
            Ekle(new List<CizimNesnesi> { o }, false);
            KomutIpucu("Ölçü eklendi: " + o.YaziMetni() + ". Yeni ölçü için Boşluk.");
        }

        /// <summary>Komut boyunca tıklanan noktalardan ve yazı yerinden tamamlanmış ölçüyü kurar.</summary>
        private OlcuNesnesi OlcuOlustur(double x, double y)
        {
            // p is the same list as _komutNoktalari, not a copy.
            List<double[]> p = _komutNoktalari;
            // The style active at creation time is stored on the dimension.
            OlcuStili stil = cizimPaneli1.AktifOlcuStili;
            switch (_duzenKomutu)
            {
                case DuzenKomutu.OlcuDogrusal:
                case DuzenKomutu.OlcuHizali:
                    {
                        // Two coincident measured points give no dimension, and null is returned
                        // so the caller reports overlapping points.
                        if (p.Count < 2 || (Math.Abs(p[0][0] - p[1][0]) < 1e-9 && Math.Abs(p[0][1] - p[1][1]) < 1e-9))
                            return null;
                        // The click position is used for both C and D, the dimension line
                        // position.
                        OlcuNesnesi o = new OlcuNesnesi
                        {
                            Tur = _duzenKomutu == DuzenKomutu.OlcuDogrusal ? OlcuTuru.Dogrusal : OlcuTuru.Hizali,
                            AX = p[0][0], AY = p[0][1], BX = p[1][0], BY = p[1][1],
                            CX = x, CY = y, DX = x, DY = y, Stil = stil
                        };
                        if (o.Tur == OlcuTuru.Dogrusal)
                        {
                            // orX/orY is the midpoint of the two points. yatay and dusey measure
                            // how far the cursor is outside the points' half-extent along each
                            // axis.
                            double orX = (p[0][0] + p[1][0]) / 2, orY = (p[0][1] + p[1][1]) / 2;
                            double yatay = Math.Abs(x - orX) - Math.Abs(p[1][0] - p[0][0]) / 2;
                            double dusey = Math.Abs(y - orY) - Math.Abs(p[1][1] - p[0][1]) / 2;
                            // Example: points (0,0) and (10,0) with cursor (5,8) give yatay = 0-5
                            // = -5 and dusey = 8-0 = 8, so Aci = 0, a horizontal dimension. Cursor
                            // (20,1) gives yatay = 15-5 = 10 and dusey = 1, so Aci = 90, a
                            // vertical one.
                            o.Aci = yatay > dusey ? 90 : 0;
                        }
                        return o;
                    }
                case DuzenKomutu.OlcuAcisal:
                    // Fewer than three stored points gives null; coincident points are not checked
                    // here.
                    if (p.Count < 3) return null;
                    return new OlcuNesnesi
                    {
                        Tur = OlcuTuru.Acisal,
                        AX = p[0][0], AY = p[0][1], BX = p[1][0], BY = p[1][1], CX = p[2][0], CY = p[2][1],
                        DX = x, DY = y, Stil = stil
                    };
                case DuzenKomutu.OlcuYaricap:
                case DuzenKomutu.OlcuCap:
                // Any other command also falls into this branch, and it reads p[0][2], which only
                // the circle/arc pick stores.
                default:
                    {
                        if (p.Count < 1) return null;
                        double mx = p[0][0], my = p[0][1], r = p[0][2];
                        double dx = x - mx, dy = y - my;
                        // m is the distance from the center to the placement click.
                        double m = Math.Sqrt(dx * dx + dy * dy);
                        // A click exactly on the center gives no direction, and a zero radius
                        // gives no size, so both return null.
                        if (m < 1e-9 || r < 1e-9) return null;
                        // The click direction is scaled to the radius. Example: center (0,0), r=5,
                        // click (6,8) gives m=10 and the point (3,4) on the circle.
                        double yazix = mx + dx / m * r, yaziy = my + dy / m * r;       // daire üzerindeki en yakın nokta
                        // A is the center; B, C and D all sit on the circle point in the click's
                        // direction.
                        return new OlcuNesnesi
                        {
                            Tur = _duzenKomutu == DuzenKomutu.OlcuYaricap ? OlcuTuru.Yaricap : OlcuTuru.Cap,
                            AX = mx, AY = my, BX = yazix, BY = yaziy, CX = yazix, CY = yaziy, DX = yazix, DY = yaziy, Stil = stil
                        };
                    }
            }
        }
        #endregion
        #region İlk yayın sekmeleri (seçime göre açılanlar)

        /// <summary>Seçili güzergah için sekmedeki Editörler, Oluştur, Stil ve Dosya grupları.</summary>
        private void GuzergahSekmesi(RibbonSekmesi sekme, GuzergahNesnesi guzergah)
        {
            RibbonGrubu goruntu = sekme.GrupEkle("Editörler");
            // Each lambda captures guzergah, so the buttons act on the route that was selected
            // when this tab was built, even if the selection later changes.
            goruntu.DugmeEkle("Güzergah Editörü",
                () => GuzergahEditorunuAc(guzergah), DugmeBoyu.Buyuk);
            goruntu.DugmeEkle("Düşey Editörü",
                () => DuseyEditorunuAc(guzergah), DugmeBoyu.Buyuk, "Kesit");
            goruntu.DugmeEkle("Dever Editörü",
                () => DeverEditorunuAc(guzergah), DugmeBoyu.Buyuk);
            // The strings after the button size are passed as the icon name and the tooltip text,
            // as the other calls in this file also use them.
            goruntu.DugmeEkle("Dever Hesapla", () => DeverHesapla(guzergah), DugmeBoyu.Buyuk,
                "Dever Editörü", "Dever Hesapla: yarıçap ve hızdan dever tablosu (demiryolu / karayolu)");
            goruntu.DugmeEkle("Tip Kesit Editörü",
                () => TipKesitEditorunuAc(guzergah), DugmeBoyu.Buyuk);
            RibbonGrubu uret = sekme.GrupEkle("Oluştur");
            // The corridor and cross-section buttons take no route argument, unlike the other
            // buttons in this group.
            uret.DugmeEkle("Koridor Oluştur...",
                () => KoridorOlustur(), DugmeBoyu.Buyuk);
            uret.DugmeEkle("Yüzeyden Boykesit...",
                () => BoykesitOlustur(guzergah), DugmeBoyu.Kucuk, "Yüzey");
            uret.DugmeEkle("Profil Görünümü Çiz...",
                () => ProfilGorunumuCiz(guzergah), DugmeBoyu.Kucuk, "Kesit");
            uret.DugmeEkle("Enkesit Oluştur...",
                () => EnkesitOlustur(), DugmeBoyu.Kucuk);
            uret.DugmeEkle("Kilometre Etiketi Ekle",
                () => KmEtiketiEkle(guzergah), DugmeBoyu.Kucuk, "Etiket");
            uret.DugmeEkle("Feature Line Oluştur...",
                () => GuzergahtanFeatureLine(), DugmeBoyu.Kucuk, "Güzergah");
            RibbonGrubu stil = sekme.GrupEkle("Stil");
            stil.DugmeEkle("Güzergah Stilleri...",
                () => GuzergahStilleriPenceresi(), DugmeBoyu.Buyuk);
            RibbonGrubu dosya = sekme.GrupEkle("Dosya");
            // The Kaydet dropdown comes from KomutMenusu, so its four save entries are rebuilt
            // each time it opens. Three of them save the same route in different file types.
            dosya.DugmeEkle(KomutMenusu("Kaydet", () => new[]
            {
                new AracAlaniKomutu("XML Olarak Kaydet...", () => GuzergahDosyasi.GuzergahiKaydet(this, guzergah, GuzergahDosyaTuru.Xml), true),
                new AracAlaniKomutu("VALNETIX Olarak Kaydet...", () => GuzergahDosyasi.GuzergahiKaydet(this, guzergah, GuzergahDosyaTuru.Valnetix), true),
                new AracAlaniKomutu("ALN + PRF Olarak Kaydet...", () => GuzergahDosyasi.GuzergahiKaydet(this, guzergah, GuzergahDosyaTuru.AlnPrf), true),
                new AracAlaniKomutu("Farklı Kaydet...", () => GuzergahiFarkliKaydet(guzergah), true)
            }), DugmeBoyu.Buyuk);
        }

        /// <summary>Seçili boykesit görünümü için sekmedeki Profil Görünümü, Proje Hattı ve Şablon grupları.</summary>
        private void ProfilSekmesi(RibbonSekmesi sekme, BoykesitGorunumNesnesi profil)
        {
            RibbonGrubu gorunum = sekme.GrupEkle("Profil Görünümü");
            gorunum.DugmeEkle("Görünüm Özellikleri...", () => ProfilGorunumuOzellikleriniAc(profil),
                DugmeBoyu.Buyuk, "Özellikler", "Profil Görünümü Özellikleri");
            gorunum.DugmeEkle("Stil...", () => ProfilGorunumuStiliniAc(profil), DugmeBoyu.Buyuk,
                "Ayar", "Profil Görünümü Stili");
            gorunum.DugmeEkle("Etiketler...", () => ProfilEtiketleriniAc(profil), DugmeBoyu.Buyuk,
                "Etiket", "Profil Etiketleri");
            RibbonGrubu duzenle = sekme.GrupEkle("Proje Hattı");
            duzenle.DugmeEkle("Kırmızı Kot Çiz / Düzenle...",
                () => BoykesitDuseyEditorunuAc(profil), DugmeBoyu.Buyuk, "Kesit", "Düşey Editörü");
            RibbonGrubu sablon = sekme.GrupEkle("Şablon");
            // The template list is produced by ProfilSablonKomutlari(profil) on every opening, so
            // changes to templates show without rebuilding the tab.
            sablon.DugmeEkle(KomutMenusu("Şablon", () => ProfilSablonKomutlari(profil)),
                DugmeBoyu.Buyuk, null, "Kesit");
            // Only the profile's template name is passed to the template window.
            sablon.DugmeEkle("Profil Şablonları...", () => ProfilSablonlariniAc(profil.SablonAdi),
                DugmeBoyu.Kucuk, "Ayar");
        }

        /// <summary>Seçili yüzey için "yüzey (surfaces)" sekmesi: tanıma ekle menüsü, sadece üçgenleri yeniden üret.</summary>
        private void YuzeySekmesi(RibbonSekmesi sekme, YuzeyNesnesi yuzey)
        {
            RibbonGrubu ozellikler = sekme.GrupEkle("Yüzey");
            ozellikler.DugmeEkle("Yüzey Özellikleri...", () => YuzeyOzellikleriniAc(yuzey, null),
                DugmeBoyu.Buyuk);
            // The style is looked up, or added, when the button is clicked, not when the tab is
            // built.
            ozellikler.DugmeEkle("Yüzey Stilini Düzenle...", () => YuzeyStiliniDuzenle(cizimPaneli1.YuzeyStiliBulVeyaEkle(yuzey.Stil)),
                DugmeBoyu.Buyuk);
            ozellikler.DugmeEkle("Yüzeyi Düzenle", () => OzellikleriGoster(), DugmeBoyu.Buyuk,
                null, "Yüzey Düzenle ve Eş Yükseklik bölümleri Özellikler panelinde açılır");
            // The volume buttons appear only on surfaces produced from a volume calculation.
            // Update stays enabled only while that calculation still has a Hesap that is listed in
            // HacimHesaplari.
            if (yuzey.HacimKaynagi != null)
            {
                ozellikler.DugmeEkle("Hacim Yüzeyini Güncelle", () => HacimYuzeyiniGuncelle(yuzey),
                    DugmeBoyu.Buyuk, "Yüzey", "Hacim yüzeyini (karşılaştırma − taban) yüzeylerin şimdiki haline göre yeniden üretir",
                    () => yuzey.HacimKaynagi.Hesap != null && cizimPaneli1.HacimHesaplari.Contains(yuzey.HacimKaynagi.Hesap));
                ozellikler.DugmeEkle("Hacim Paneli...", () => HacimPaneliniAc(), DugmeBoyu.Buyuk, "Yüzey");
            }
            if (yuzey.KoridorKaynagi != null)
            {
                // The ?. guards a KoridorKaynagi that has become null since the tab was built. The
                // button is enabled only while the source corridor is still among the panel's
                // objects.
                ozellikler.DugmeEkle("Koridor Yüzeyini Güncelle", () => KoridorYuzeyiniGuncelle(yuzey),
                    DugmeBoyu.Buyuk, "Yüzey", null, () => yuzey.KoridorKaynagi?.Koridor != null && cizimPaneli1.Nesneler.Contains(yuzey.KoridorKaynagi.Koridor));
            }
            // The definition group is shown only for surfaces not derived from a volume or a
            // corridor.
            if (yuzey.KoridorKaynagi == null && yuzey.HacimKaynagi == null)
            {
                RibbonGrubu tanim = sekme.GrupEkle("Yüzey Tanımı");
                // Only definition entries whose text ends in "Ekle..." are kept. Entries with null
                // text, such as group headers, are dropped too.
                tanim.DugmeEkle(KomutMenusu("Tanıma Ekle", () => TanimMenuKomutlari(yuzey).Where(k => k.Metin != null && k.Metin.EndsWith("Ekle..."))),
                    DugmeBoyu.Buyuk, null, "yüzey: tanım");
                tanim.DugmeEkle("Yeniden Oluştur", () => YuzeyiYenidenOlustur(yuzey),
                    DugmeBoyu.Kucuk, "yüzey: yeniden oluştur", "Yüzeyi tanımındaki verilerden yeniden üçgenler",
                    () => yuzey.Tanim != null);
                tanim.DugmeEkle("Tanımı Düzenle...", () => YuzeyOzellikleriniAc(yuzey, "Tanım"),
                    DugmeBoyu.Kucuk, "yüzey: tanım");
            }

            RibbonGrubu duzenle = sekme.GrupEkle("Yüzey Düzenle");
            // One small button per surface edit command. The undo entry (no Arac, icon "geri al")
            // also gets a tooltip and is enabled only while yuzey.GeriAlinabilir is true.
            foreach (YuzeyDuzenleKomutu komut in YuzeyDuzenleKomutlari)
            {
                duzenle.DugmeEkle(komut.Metin,
                    () => YuzeyDuzenleKomutunuCalistir(komut, yuzey), DugmeBoyu.Kucuk,
                    komut.Simge,
                    komut.Arac == null && komut.Simge == "geri al" ? "Bu yüzeyin son düzenlemesini geri alır" : null,
                    komut.Arac == null && komut.Simge == "geri al" ? new Func<bool>(() => yuzey.GeriAlinabilir) : null);
            }
            RibbonGrubu veri = sekme.GrupEkle("Veri");
            veri.DugmeEkle("Hacim Paneli...", () => HacimPaneliniAc(), DugmeBoyu.Kucuk, "Yüzey");
            veri.DugmeEkle("LandXML Olarak Kaydet...", () => YuzeyleriLandXmlKaydet(new List<YuzeyNesnesi> { yuzey }), DugmeBoyu.Kucuk, "kaydet",
                "Bu yüzeyi LandXML TIN yüzeyi olarak kaydeder");
            // This button just triggers the existing menu item, so both share one code path.
            veri.DugmeEkle("Noktalarını Farklı Kaydet...", () => yuzeyNoktalariniKaydetMenuItem.PerformClick(), DugmeBoyu.Kucuk);
        }

        /// <summary>Seçili koridor için "koridor" (corridor) + "hacimler" sekmeleri.</summary>
        private void KoridorSekmesi(RibbonSekmesi sekme, KoridorNesnesi koridor)
        {
            RibbonGrubu duzenle = sekme.GrupEkle("Koridor");
            foreach (AracAlaniKomutu kk in KoridorKomutlari(koridor))
            {
                // A command with null text works as a separator: every one starts a new group
                // named "Editörler" for the buttons that follow.
                if (kk.Metin == null)
                {
                    duzenle = sekme.GrupEkle("Editörler");      // boşluk işareti: sonraki düğmeler ayrı bir grupta
                    continue;
                }
                // Kalin commands become large buttons and the rest small ones.
                duzenle.DugmeEkle(kk.Metin, kk.Eylem, kk.Kalin ? DugmeBoyu.Buyuk : DugmeBoyu.Kucuk);
            }
            RibbonGrubu hacim = sekme.GrupEkle("Hacimler");
            hacim.DugmeEkle("Kübaj Tablosu...", () => KubajTablosuYerlestir(koridor), DugmeBoyu.Kucuk, "Tablo");
            hacim.DugmeEkle("Malzeme Kübaj Tabloları...", () => MalzemeTablolariYerlestir(koridor), DugmeBoyu.Kucuk, "Tablo");
        }

        /// <summary>Seçili feature line için "feature line" + "hızlı profil" sekmeleri.</summary>
        private void FeatureLineSekmesi(RibbonSekmesi sekme, FeatureLineNesnesi featureLine)
        {
            RibbonGrubu duzenle = sekme.GrupEkle("Feature Line");
            duzenle.DugmeEkle("Yükseklik Editörü...", () => YukseklikEditorunuAc(featureLine),
                DugmeBoyu.Buyuk, "Kesit");
            duzenle.DugmeEkle("Hızlı Profil Oluştur", () => HizliProfilYerlestir(featureLine),
                DugmeBoyu.Buyuk, "Kesit");
        }

        /// <summary>Seçili enkesit paftası grubu için "enkesit paftaları" sekmesi — Ayar + PDF'e
        /// Yazdır.</summary>
        private void PaftaSekmesi(RibbonSekmesi sekme, KesitPaftalariNesnesi paftalar)
        {
            RibbonGrubu pafta = sekme.GrupEkle("Enkesit Paftaları");
            // Settings are enabled only while the sheet group still has a Kaynak.
            pafta.DugmeEkle("Pafta Ayarları...", () => PaftaAyarlariniAc(paftalar), DugmeBoyu.Buyuk, "Ayar",
                null, () => paftalar.Kaynak != null);
            pafta.DugmeEkle("PDF'e Yazdır...", () => PaftalariPdfeYaz(paftalar), DugmeBoyu.Buyuk, "Dışa Aktar",
                "Enkesit paftalarını sayfa sayfa PDF'e yazar");
        }

        /// <summary>Seçili hacim tablosu için "hacim tablosu" sekmesi: kaynak koridordaki kübaj
        /// hesabını (Hacim Paneli) ve kaynak nesnenin hesap özelliklerini (Koridor Özellikleri) açar.</summary>
        private void HacimTablosuSekmesi(RibbonSekmesi sekme, HacimTablosuNesnesi tablo)
        {
            RibbonGrubu goster = sekme.GrupEkle("Hacim Tablosu");
            goster.DugmeEkle("Hacim Paneli...", () => HacimPaneliniAc(), DugmeBoyu.Buyuk, "Yüzey");
            // The enable check guards against a table whose Koridor is null.
            goster.DugmeEkle("Koridor Özellikleri...", () => KoridorOzellikleriniAc(tablo.Koridor),
                DugmeBoyu.Buyuk, "Özellikler", null, () => tablo.Koridor != null);
        }

        /// <summary>Seçili hızlı profil tablosu için "hızlı profil" sekmesi: kaynak feature line'ın
        /// yükseklik editörü.</summary>
        private void HizliProfilSekmesi(RibbonSekmesi sekme, HizliProfilNesnesi hizliProfil)
        {
            // Enabled only while the quick profile still has its source FeatureLine.
            sekme.GrupEkle("Hızlı Profil").DugmeEkle("Yükseklik Editörü...",
                () => YukseklikEditorunuAc(hizliProfil.FeatureLine), DugmeBoyu.Buyuk, "Kesit",
                null, () => hizliProfil.FeatureLine != null);
        }
        #endregion
        #region Bağlam sekmeleri

        /// <summary>Her bağlam sekmesinde (çizgi/metin/daire/nokta dahil) bulunan, yakınlaşma ve
        /// düzenleme komutlarını tek kez ekleyen gruplar.</summary>
        private void OrtakGruplariEkle(RibbonSekmesi sekme, CizimNesnesi nesne)
        {
            RibbonGrubu degistir = sekme.GrupEkle("Değiştir");
            foreach (string ad in new[] { "Kaydır", "Kopyala", "Döndür" })
                degistir.DugmeEkle(Bul("Düzenle", ad), DugmeBoyu.Kucuk, ad);
            RibbonGrubu obje = sekme.GrupEkle("Obje");
            obje.DugmeEkle("Özellikler", () => OzellikleriGoster(), DugmeBoyu.Buyuk);
            obje.DugmeEkle("Yakınlaş", () =>
            {
                // Zooms to the object this tab was built for, not to the whole selection.
                cizimPaneli1.Yakinlastir(new[] { nesne }, 20);
                cizimPaneli1.Invalidate();
            }, DugmeBoyu.Kucuk);
            obje.DugmeEkle("Sil", () =>
            {
                // Deletes the current selection, which may hold more than the tab's object, then
                // records the change.
                cizimPaneli1.SeciliNesneleriSil();
                cizimPaneli1.DegisiklikKaydet();
            }, DugmeBoyu.Kucuk);
            // A predicate that is false for every object combined with Yeni replaces the selection
            // with nothing.
            obje.DugmeEkle("Seçimi Kaldır", () => SecimiUygula(n => false, SecimBirlesimi.Yeni), DugmeBoyu.Kucuk, null,
                "Seçimi kaldırır ve geçici sekmeyi kapatır (Esc)");
        }
        #endregion
        #region Yardımcı araçlar

        /// <summary>Verilen komutları listeleyen bir menü girdisi kurar; liste hem hemen hem de menü
        /// her açılırken yeniden doldurulur.</summary>
        private static ToolStripMenuItem KomutMenusu(string metin, Func<IEnumerable<AracAlaniKomutu>> komutlar)
        {
            ToolStripMenuItem menu = new ToolStripMenuItem(metin);
            Action doldur = () =>
            {
                // The items are cleared first so that refilling on each opening does not duplicate
                // entries.
                menu.DropDownItems.Clear();
                foreach (AracAlaniKomutu komut in komutlar())
                {
                    // A command with a Grup becomes a header item plus a separator. The header has
                    // no click handler and is enabled only when Eylem is set.
                    if (komut.Grup != null)
                    {
                        menu.DropDownItems.Add(new ToolStripMenuItem(komut.Grup) { Enabled = komut.Eylem != null });
                        menu.DropDownItems.Add(new ToolStripSeparator());
                        continue;
                    }
                    // The handler checks Eylem again at click time. Each item captures its own
                    // komut, because the foreach variable is fresh per iteration.
                    menu.DropDownItems.Add(new ToolStripMenuItem(komut.Metin, null, (gonderen2, e2) => { if (komut.Eylem != null) komut.Eylem(); })
                    {
                        Enabled = komut.Eylem != null,
                        Font = komut.Kalin ? new Font(menu.Font, FontStyle.Bold) : menu.Font
                    });
                }
            };
            // The menu is filled right away so it has items before its first opening, then
            // refilled on every opening to reflect current state.
            doldur();
            menu.DropDownOpening += (gonderen, e) => doldur();
            return menu;
        }

        /// <summary>Ölçüleri oluşturan komutlardan biri mi?</summary>
        private static bool OlcuKomutuMu(DuzenKomutu komut)
        {
            // Kilavuz counts as a dimension command here too, so leaders are treated like the
            // other dimension commands.
            return komut == DuzenKomutu.OlcuDogrusal || komut == DuzenKomutu.OlcuHizali
                || komut == DuzenKomutu.OlcuAcisal || komut == DuzenKomutu.OlcuYaricap
                || komut == DuzenKomutu.OlcuCap || komut == DuzenKomutu.Kilavuz;
        }

        /// <summary>"Çizim" menüsüne ölçü komutlarının menüsünü ekler (bir kez, yapıcıdan).</summary>
        private void OlcuMenusunuOlustur()
        {
            ToolStripMenuItem olcu = new ToolStripMenuItem("Ölçülendirme");
            olcu.DropDownItems.Add("Doğrusal (Yatay / Düşey)", null, (gonderen, e) => KomutBaslat(DuzenKomutu.OlcuDogrusal));
            olcu.DropDownItems.Add("Hizalı", null, (gonderen, e) => KomutBaslat(DuzenKomutu.OlcuHizali));
            olcu.DropDownItems.Add("Açısal", null, (gonderen, e) => KomutBaslat(DuzenKomutu.OlcuAcisal));
            olcu.DropDownItems.Add("Yarıçap", null, (gonderen, e) => KomutBaslat(DuzenKomutu.OlcuYaricap));
            olcu.DropDownItems.Add("Çap", null, (gonderen, e) => KomutBaslat(DuzenKomutu.OlcuCap));
            olcu.DropDownItems.Add(new ToolStripSeparator());
            olcu.DropDownItems.Add(new ToolStripMenuItem("Kılavuz Çizgi (Leader / MLeader)", null, (gonderen, e) => KomutBaslat(DuzenKomutu.Kilavuz))
            {
                ToolTipText = "Ok ucundan başlayan, köşelerden geçen çizgi ve açıklama yazısı (AutoCAD LEADER / MLEADER)."
            });
            olcu.DropDownItems.Add(new ToolStripSeparator());
            ToolStripMenuItem aktifStil = new ToolStripMenuItem("Aktif Ölçü Stili");
            olcu.DropDownItems.Add(aktifStil);
            olcu.DropDownItems.Add("Ölçü Stilleri...", null, (gonderen, e) => OlcuStilleriniAc());
            // The active style submenu is rebuilt on every opening, so added, removed or renamed
            // styles show up.
            olcu.DropDownOpening += (gonderen, e) =>
            {
                aktifStil.DropDownItems.Clear();
                OlcuStili aktif = cizimPaneli1.AktifOlcuStili;
                foreach (OlcuStili stil in cizimPaneli1.OlcuStilleri)
                {
                    OlcuStili secilen = stil;
                    aktifStil.DropDownItems.Add(new ToolStripMenuItem(stil.Ad, null, (gonderen2, e2) => cizimPaneli1.AktifOlcuStili = secilen)
                    {
                        Checked = (object)stil == aktif
                    });
                }
            };
            cizimMenuItem.DropDownItems.Add(new ToolStripSeparator());
            cizimMenuItem.DropDownItems.Add(olcu);
        }

        /// <summary>Ölçü stilleri penceresini açar; kapanınca çizimi ve Özellikler panelini yeniler.</summary>
        private void OlcuStilleriniAc()
        {
            // The running command is ended before the modal dialog opens.
            KomutuBitir();
            using (OlcuStiliForm form = new OlcuStiliForm(cizimPaneli1))
                form.ShowDialog(this);
            // After the dialog closes, the drawing is redrawn and the property grid refreshed,
            // since style edits can change how dimensions look and what the grid shows.
            cizimPaneli1.Invalidate();
            ozellikGrid.Refresh();
        }
        #endregion
    }
}
