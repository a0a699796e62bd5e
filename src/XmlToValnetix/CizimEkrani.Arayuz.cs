using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using XmlToValnetix.Arayuz;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    public partial class CizimEkrani
    {
        /// <summary>Zengin arayüz (Dwg Tools tarzı): nokta/yüzey/güzergah/kesit stilleri tabloda düzenlenir.</summary>
        private IEnumerable<AracAlaniDugumu> AyarDugumleri()
        {
            var aktifBelge = _aktifBelge;
            var cizimDugumu = new AracAlaniDugumu(aktifBelge?.Ad ?? "Çizim", CizimSimgesi) { Anahtar = "aktif", Kalin = true, Acik = true };

            // ---------------- Çizim ----------------
            var cizimBaslik = cizimDugumu.Ekle(new AracAlaniDugumu("Çizim Ayarları", AyarSimgesi) { Anahtar = "genel", Acik = true });
            cizimBaslik.Ekle(new AracAlaniDugumu($"Proje Ölçeği: 1/{CizimAyarlari.ProjeOlcegi.ToString("0.###", Inv)}", AyarSimgesi)
            {
                Anahtar = "olcek",
                CiftTik = ProjeOlceginiDegistir,
                Aciklama = "Kağıtta sabit boylu yazıların ölçeği. Değiştirmek için çift tıklayın."
            });
            cizimBaslik.Ekle(new AracAlaniDugumu($"Koordinat Sistemi: {koordinatSistemiLabel.Text}", AyarSimgesi)
            {
                Anahtar = "koordinat",
                CiftTik = KoordinatSistemiSec
            });
            cizimBaslik.Ekle(new AracAlaniDugumu("Görünüm Hassasiyeti", AyarSimgesi)
            {
                Anahtar = "hassasiyet",
                CiftTik = DetayDuzeyiniDegistir
            });
            cizimBaslik.Ekle(new AracAlaniDugumu("Arka Plan Rengi", AyarSimgesi)
            {
                Anahtar = "arkaplan",
                CiftTik = ArkaPlanRengiSec
            });
            var gorunum = _gorunumSecenekleri;
            var secenekler = new List<KeyValuePair<string, Func<bool>>>
            {
                new KeyValuePair<string, Func<bool>>("Nokta Adları", () => gorunum.NoktaAdlari),
                new KeyValuePair<string, Func<bool>>("Nokta Kotları", () => gorunum.NoktaKotlari),
                new KeyValuePair<string, Func<bool>>("Nokta Kodları", () => gorunum.NoktaKodlari),
                new KeyValuePair<string, Func<bool>>("Alan Adları", () => gorunum.AlanAdlari),
                new KeyValuePair<string, Func<bool>>("Çizgi Kotları", () => gorunum.CizgiKotlari),
                new KeyValuePair<string, Func<bool>>("Kalın Obje Çizimleri", () => _aktifBelge?.GorunumKalinligiUygula == true),
                new KeyValuePair<string, Func<bool>>("Yüzey Kotu İpucu", () => yuzeyKotIpucuToolStripMenuItem.Checked)
            };
            cizimBaslik.Ekle(new AracAlaniDugumu("Etiket Ayarları", AyarSimgesi)
            {
                Anahtar = "etiket",
                Aciklama = "Çift tıkla açıp kapatın.",
                Sutunlar = new List<AracAlaniSutunu>
                {
                    Sutun<KeyValuePair<string, Func<bool>>>("Ayar", 150, s => s.Key),
                    Sutun<KeyValuePair<string, Func<bool>>>("Durum", 60, s => s.Value() ? "Açık" : "Kapalı")
                },
                Satirlar = () => secenekler,
                SatirCiftTik = s => SecenekAcKapat((KeyValuePair<string, Func<bool>>)s[0]),
                Menu = () => secenekler.Select(s => KomutEvreni.EtiketAyariAcKapat(s)).ToList()
            });

            // ---------------- Tabakalar ----------------
            var tabakalar = cizimPaneli1.Tabakalar;
            var objeSayilari = new Dictionary<Tabaka, int>();
            cizimDugumu.Ekle(new AracAlaniDugumu(Adetli("Tabakalar", tabakalar.Count), KomutSimgesi("Tabaka"))
            {
                Anahtar = "tabakalar",
                CiftTik = TabakaSecPenceresi,
                Menu = () => new List<AracAlaniKomutu>
                {
                    KomutEvreni.TabakaEkleKomutu(),
                    new AracAlaniKomutu("Renk/Çizgi Tipi Eşle", TabakalariRenkVeCizgiTipineGoreEsle),
                    new AracAlaniKomutu("Hiç Kullanılmayan Tabakaları Sil…", KullanilmayanTabakalariTemizle)
                },
                Sutunlar = new List<AracAlaniSutunu>
                {
                    Sutun<Tabaka>("Ad", 120, t => t.Ad),
                    Sutun<Tabaka>("Açık", 40, t => t.Gorunur ? "✓" : ""),
                    Sutun<Tabaka>("Kilitli", 45, t => t.Kilitli ? "✓" : ""),
                    Sutun<Tabaka>("Renk", 70, t => t.Renk.IsNamedColor ? t.Renk.Name : $"{t.Renk.R},{t.Renk.G},{t.Renk.B}"),
                    Sutun<Tabaka>("Kalınlık", 55, t => t.CizgiKalinligi > 0 ? Sayi(t.CizgiKalinligi, "0.##") : "", ozel: true),
                    Sutun<Tabaka>("Obje", 50, t => objeSayilari.TryGetValue(t, out var say) ? say.ToString() : "0", ozel: true)
                },
                Satirlar = () =>
                {
                    objeSayilari.Clear();
                    foreach (var t in tabakalar) objeSayilari[t] = 0;
                    foreach (var nesne in cizimPaneli1.Nesneler)
                    {
                        if (objeSayilari.ContainsKey(nesne.Tabaka)) objeSayilari[nesne.Tabaka]++;
                    }
                    return tabakalar.ToList();
                },
                SatirCiftTik = s => TabakaAyariAc((Tabaka)s[0]),
                SatirMenusu = s => KomutEvreni.TabakaKomutlari((Tabaka)s[0])
            });

            // ---------------- Ölçü Stilleri ----------------
            cizimDugumu.Ekle(new AracAlaniDugumu(Adetli("Ölçü Stilleri", cizimPaneli1.OlcuStilleri.Count), KomutSimgesi("Ölçü Stil"))
            {
                Anahtar = "olcustilleri",
                CiftTik = OlcuStilleriniAc,
                Sutunlar = new List<AracAlaniSutunu>
                {
                    Sutun<OlcuStili>("Ad", 110, s => s.Ad),
                    Sutun<OlcuStili>("Yazı Yük.", 60, s => Sayi(s.YaziYuksekligi, "0.###"), ozel: true),
                    Sutun<OlcuStili>("Ondalık", 50, s => s.OndalikBasamak.ToString(), ozel: true),
                    Sutun<OlcuStili>("Açı", 50, s => s.AciBirimi.ToString()),
                    Sutun<OlcuStili>("Ölçek", 50, s => Sayi(s.GenelOlcek, "0.###"), ozel: true)
                },
                Satirlar = () => cizimPaneli1.OlcuStilleri.ToList(),
                SatirCiftTik = s => OlcuStilleriniAc()
            });

            // ---------------- Nokta ----------------
            var noktaDugumu = cizimDugumu.Ekle(new AracAlaniDugumu("Nokta", KomutSimgesi("Nokta")) { Anahtar = "s:nokta" });
            noktaDugumu.Ekle(StilDugumu<NoktaStili>("Nokta Stilleri", "noktastilleri", "Noktaların simgesi, boyutu, rengi ve kalınlığı.",
                new AracAlaniSutunu[]
                {
                    Sutun<NoktaStili>("Simge", 90, s => new TurkceEnumConverter(typeof(NoktaSimgesi)).ConvertToString(s.Simge)),
                    Sutun<NoktaStili>("Boyut", 45, s => Sayi(s.Boyut, "0.#"), ozel: true)
                },
                s => KomutEvreni.NoktaStiliKomutlari(s as NoktaStili ?? cizimPaneli1.NoktaStili), secimendeyse: true));
            noktaDugumu.Ekle(StilDugumu<NoktaEtiketStili>("Nokta Etiket Stilleri", "noktaetiketstilleri", "Noktaların yanına yazılan numara, kot, kod ve pafta.",
                new AracAlaniSutunu[]
                {
                    Sutun<NoktaEtiketStili>("İçerik", 120, s => string.Join(", ", new[]
                    {
                        s.AdGoster ? "No" : null, s.KotGoster ? "Kot" : null, s.KodGoster ? "Kod" : null, s.PaftaGoster ? "Pafta" : null
                    }.Where(x => x != null)))
                },
                s => KomutEvreni.NoktaEtiketStiliKomutlari(s as NoktaEtiketStili ?? cizimPaneli1.NoktaEtiketStili), secimendeyse: true));
            noktaDugumu.Ekle(StilDugumu<TanimAnahtariSeti>("Tanım Anahtarları", "tanimanahtarlari", "Nokta koduna göre nokta stili, etiket stili ve tabaka atama (Description Keys).",
                new AracAlaniSutunu[]
                {
                    Sutun<TanimAnahtariSeti>("Anahtar", 50, s => s.Anahtarlar.Count.ToString(), ozel: true),
                    Sutun<TanimAnahtariSeti>("Otomatik", 55, s => s.Otomatik ? "Evet" : "Hayır")
                },
                s => KomutEvreni.TanimAnahtariKomutlari(s as TanimAnahtariSeti ?? cizimPaneli1.TanimAnahtarlari), secimendeyse: false));

            // ---------------- Yüzey ----------------
            var yuzeyDugumu = cizimDugumu.Ekle(new AracAlaniDugumu("Yüzey", KomutSimgesi("Yüzey")) { Anahtar = "s:yuzey" });
            var yuzeyStilleri = cizimPaneli1.YuzeyStilleri;
            if (yuzeyStilleri.Count == 0)
            {
                _ = cizimPaneli1.VarsayilanYuzeyStili;
            }
            var yuzeyStiliDugumu = yuzeyDugumu.Ekle(new AracAlaniDugumu(Adetli("Yüzey Stilleri", yuzeyStilleri.Count), AyarSimgesi)
            {
                Anahtar = "yuzeystilleri",
                Acik = true,
                Aciklama = "Yüzeylerin nokta, üçgen, sınır, eş yükseklik eğrisi ve analiz gösterimi.",
                Menu = () => KomutEvreni.YuzeyStiliEkleKomutlari(),
                Sutunlar = new List<AracAlaniSutunu>
                {
                    Sutun<YuzeyStili>("Ad", 150, s => s.Ad),
                    Sutun<YuzeyStili>("Ana / Ara (m)", 80, s => Sayi(s.MajorAralik, "0.###") + " / " + Sayi(s.MinorAralik, "0.###")),
                    Sutun<YuzeyStili>("Yüzey", 45, s => yuzeyAyarlari.TryGetValue(s.Ad, out var ay) && ay.Gorunur ? "Açık" : "Kapalı", ozel: true),
                    Sutun<YuzeyStili>("Açıklama", 160, s => (s.Aciklama ?? "").Replace("\r\n", " · ").Replace("\n", " · "))
                },
                Satirlar = () => yuzeyStilleri.ToList(),
                SatirCiftTik = s => YuzeyStiliDuzenle((YuzeyStili)s[0]),
                SatirMenusu = s => KomutEvreni.YuzeyStiliKomutlari((YuzeyStili)s[0])
            });
            foreach (var s in yuzeyStilleri)
            {
                yuzeyStiliDugumu.Ekle(new AracAlaniDugumu(s.Ad, AyarSimgesi)
                {
                    Anahtar = "ys:" + s.Ad,
                    Aciklama = s.Aciklama,
                    CiftTik = () => YuzeyStiliDuzenle(s),
                    Menu = () => KomutEvreni.YuzeyStiliKomutlari(s)
                });
            }
            yuzeyDugumu.Ekle(StilDugumu<YuzeyEtiketStili>("Yüzey Etiket Stilleri", "yuzeyetiketstilleri", "Eş yükseklik eğrisi kotları ve yüzey noktalarının numara/kotları.",
                new AracAlaniSutunu[]
                {
                    Sutun<YuzeyEtiketStili>("İçerik", 130, s => string.Join(", ", new[]
                    {
                        s.AnaEgriKotlari ? "Ana eğri" : null, s.AraEgriKotlari ? "Ara eğri" : null, s.NoktaNumaralari ? "No" : null, s.NoktaKotlari ? "Kot" : null
                    }.Where(x => x != null)))
                },
                s => KomutEvreni.YuzeyEtiketStiliKomutlari(s as YuzeyEtiketStili ?? cizimPaneli1.YuzeyEtiketStili), secimendeyse: true));

            // ---------------- Güzergah ----------------
            var guzergahDugumu = cizimDugumu.Ekle(new AracAlaniDugumu("Güzergah", KomutSimgesi("Güzergah")) { Anahtar = "s:guzergah" });
            var seciliGuzergahVar = cizimPaneli1.Nesneler.OfType<GuzergahNesnesi>().Any(g => g.Secili);
            guzergahDugumu.Ekle(StilDugumu<GuzergahStili>("Güzergah Stilleri", "guzergahstilleri",
                "Doğru, kurp ve spiral renk/kalınlık/çizgi tipleri, geometri noktaları, yön okları, kriter ihlalleri.",
                new AracAlaniSutunu[]
                {
                    Sutun<GuzergahStili>("Doğru / Kurp / Spiral", 130, s => RenkAdi(s.DogruRenk) + " / " + RenkAdi(s.KurpRenk) + " / " + RenkAdi(s.SpiralRenk))
                },
                s => KomutEvreni.GuzergahStiliKomutlari(s as GuzergahStili ?? cizimPaneli1.VarsayilanGuzergahStili), secimendeyse: true));
            guzergahDugumu.Ekle(StilDugumu<GuzergahEtiketStili>("Güzergah Etiket Stilleri", "guzergahetiketstilleri", "Kilometre çentikleri ve yazıları, geometri noktası etiketleri.",
                new AracAlaniSutunu[]
                {
                    Sutun<GuzergahEtiketStili>("Ana / Ara (m)", 80, s => Sayi(s.AnaAralik, "0.##") + " / " + Sayi(s.AraAralik, "0.##"))
                },
                s => KomutEvreni.GuzergahEtiketStiliKomutlari(s as GuzergahEtiketStili ?? cizimPaneli1.GuzergahEtiketStili), secimendeyse: true));
            guzergahDugumu.Ekle(StilDugumu<TasarimKriterleri>("Tasarım Kriterleri", "tasarimkriterleri", "Hıza göre en küçük yarıçap, spiral ve doğru boyu, en büyük dever.",
                new AracAlaniSutunu[]
                {
                    Sutun<TasarimKriterleri>("Hızlar (km/sa)", 120, s => string.Join(", ", s.Satirlar.Select(r => Sayi(r.Hiz, "0"))))
                },
                s => KomutEvreni.TasarimKriterleriKomutlari(s as TasarimKriterleri ?? cizimPaneli1.TasarimKriterleri), secimendeyse: true));

            // ---------------- Boy Kesit ----------------
            var boyKesitDugumu = cizimDugumu.Ekle(new AracAlaniDugumu("Boy Kesit", KomutSimgesi("Kesit")) { Anahtar = "s:boykesit" });
            boyKesitDugumu.Ekle(new AracAlaniDugumu(Adetli("Profil Şablonları", ProfilSablonlari.Liste.Count), AyarSimgesi)
            {
                Anahtar = "profilsablonlari",
                Acik = true,
                CiftTik = ProfilSablonlariAc,
                Aciklama = "Profil görünümü şablonları (ölçek, ızgara, yazılar, bantlar). Düzenlemek için çift tıklayın.",
                Menu = () => new List<AracAlaniKomutu>
                {
                    new AracAlaniKomutu("Seçili Stile Göre Şablon Üret: Yüksek Görselleştirme", () => SecilenYuzeydenProfilSablonuUret("Yüksek Görselleştirme")),
                    new AracAlaniKomutu("Seçili Stile Göre Şablon Üret: Orta Görselleştirme", () => SecilenYuzeydenProfilSablonuUret("Orta Görselleştirme")),
                    AracAlaniKomutu.Ayrac,
                    new AracAlaniKomutu("Şablonlar…", ProfilSablonlariAc)
                },
                Sutunlar = new List<AracAlaniSutunu>
                {
                    Sutun<ProfilSablonu>("Ad", 170, s => s.Ad),
                    Sutun<ProfilSablonu>("Ölçek", 85, s => "1/" + s.YatayOlcek.ToString("0", Inv) + " - 1/" + s.DuseyOlcek.ToString("0", Inv)),
                    Sutun<ProfilSablonu>("Bant", 40, s => (s.Bantlar?.Count ?? 0).ToString(), ozel: true),
                    Sutun<ProfilSablonu>("Tür", 70, s => ProfilSablonlari.KullaniciSablonuMu(s.Ad) ? "Kullanıcı" : "Hazır")
                },
                Satirlar = () => ProfilSablonlari.Liste.ToList(),
                SatirCiftTik = s => ProfilSablonlariAc()
            });
            boyKesitDugumu.Ekle(StilDugumu<BoyKesitCizgiStili>("Boy Kesit Çizgi Stilleri", "boykesitcizgistilleri", "Profil görünümlerinde yüzey profillerinin ve proje hattının çizgisi (şablondakinin yerine).",
                new AracAlaniSutunu[]
                {
                    Sutun<BoyKesitCizgiStili>("Renk / Kalınlık", 110, s => RenkAdi(s.Renk) + " / " + (s.Kalinlik > 0 ? Sayi(s.Kalinlik, "0.##") : "şablon")),
                    Sutun<BoyKesitCizgiStili>("Çizgi Tipi", 90, s => new TurkceEnumConverter(typeof(BoyKesitCizgiTipi)).ConvertToString(s.CizgiTipi))
                },
                s => KomutEvreni.BoyKesitCizgiStiliKomutlari(s as BoyKesitCizgiStili ?? cizimPaneli1.BoyKesitCizgiStili), secimendeyse: true));

            // ---------------- Enkesit ----------------
            var enkesitDugumu = cizimDugumu.Ekle(new AracAlaniDugumu("Enkesit", KomutSimgesi("Enkesit")) { Anahtar = "s:enkesit" });
            enkesitDugumu.Ekle(StilDugumu<KesitStili>("Kesit Stilleri", "kesitstilleri", "Enkesit paftasında arazi, eksen ve kazı/dolgu görünüşü.",
                new AracAlaniSutunu[]
                {
                    Sutun<KesitStili>("Arazi / Eksen", 110, s => RenkAdi(s.AraziRenk) + " / " + RenkAdi(s.EksenRenk))
                },
                s => KomutEvreni.KesitStiliKomutlari(s as KesitStili ?? cizimPaneli1.KesitStili), secimendeyse: true));
            enkesitDugumu.Ekle(StilDugumu<KesitGorunumStili>("Kesit Görünüm Stilleri", "kesitgorunumstilleri", "Enkesit paftasındaki kesit görünümlerinin ölçeği, ızgarası, yazı boyu ve içeriği.",
                new AracAlaniSutunu[]
                {
                    Sutun<KesitGorunumStili>("Ölçek", 90, s => "1/" + Sayi(s.YatayOlcek, "0") + (Math.Abs(s.YatayOlcek - s.DuseyOlcek) > 1e-9 ? " - 1/" + Sayi(s.DuseyOlcek, "0") : ""))
                },
                s => KomutEvreni.KesitGorunumStiliKomutlari(s as KesitGorunumStili ?? cizimPaneli1.KesitGorunumStili), secimendeyse: true));
            enkesitDugumu.Ekle(StilDugumu<HacimTablosuStili>("Hacim Tablosu Stilleri", "hacimtablosustilleri", "Hacim tablolarının yazı boyu, satır yüksekliği, ondalık ve renkleri.",
                new AracAlaniSutunu[]
                {
                    Sutun<HacimTablosuStili>("Yazı (m)", 55, s => Sayi(s.YaziYuksekligi, "0.##"), ozel: true)
                },
                s => KomutEvreni.HacimTablosuStiliKomutlari(s as HacimTablosuStili ?? cizimPaneli1.HacimTablosuStili), secimendeyse: true));

            // ---------------- Koridor ve Kod Seti ----------------
            var koridorDugumu = cizimDugumu.Ekle(new AracAlaniDugumu("Koridor", KlasorSimgesi) { Anahtar = "s:koridor" });
            koridorDugumu.Ekle(StilDugumu<KoridorStili>("Koridor Stilleri", "koridorstilleri", "Koridorun plan görünüşü: kesit, öznitelik ve şev çizgileri.", null,
                s => KomutEvreni.KoridorStiliKomutlari(s as KoridorStili ?? cizimPaneli1.KoridorStili), secimendeyse: true));
            koridorDugumu.Ekle(StilDugumu<KodSetiStili>("Kod Seti Stilleri", "kodsetistilleri", "Parça kodlarının planda, kesit gezgininde ve enkesit paftalarında rengi ve kalınlığı.",
                new AracAlaniSutunu[]
                {
                    Sutun<KodSetiStili>("Kod", 40, s => s.Kodlar.Count.ToString(), ozel: true)
                },
                s => KomutEvreni.KodSetiStiliKomutlari(s as KodSetiStili ?? cizimPaneli1.KodSetiStili), secimendeyse: true));
            yield return cizimDugumu;
        }
    }
}
