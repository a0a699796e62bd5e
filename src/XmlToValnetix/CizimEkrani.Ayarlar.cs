/*
 * Supplies the commands and dialogs behind the screen's settings tree. The nested command builder
 * creates menu commands for display options, layers and style types. Each command pairs a label
 * with an action that calls back into the screen later, plus a flag computed once when the command
 * is built. The screen methods below change the panel's layers, the display options or the profile
 * templates. After changing layers they notify the panel first and then mark the document changed.
 * Whole-drawing operations such as merging layers or deleting them ask for confirmation first and
 * report the result as a command hint.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Arayuz;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    // Çizim ekranı: Araç Alanı > Ayarlar ağacının komutları (etiket seçenekleri, tabakalar, stil türleri).
    public partial class CizimEkrani : Form
    {
        /// <summary>Ayarlar ağacındaki düğüm ve satır menülerinin komutları.</summary>
        private AyarKomutlari KomutEvreni => new AyarKomutlari(this);

        /// <summary>
        /// Builds commands only; nothing runs until a command's action is invoked, so every flag it
        /// passes reflects the drawing as it was when the menu was built.
        /// </summary>
        private sealed class AyarKomutlari
        {
            private readonly CizimEkrani _ekran;

            public AyarKomutlari(CizimEkrani ekran)
            {
                _ekran = ekran;
            }

            /// <summary>
            /// True when at least one object of type T in the panel is selected; for example, with
            /// no selected surface, SeciliVar&lt;YuzeyNesnesi&gt;() is false for the "assign to
            /// selected surfaces" commands.
            /// </summary>
            private bool SeciliVar<T>() where T : CizimNesnesi => _ekran.cizimPaneli1.Nesneler.OfType<T>().Any(n => n.Secili);

            /// <summary>
            /// Shared shape for the simple "assign to selected" commands: the setter runs through
            /// SeciliNesnelereAta and the flag comes from SeciliVar&lt;T&gt;.
            /// </summary>
            private AracAlaniKomutu Ata<T>(string metin, Action<T> ata) where T : CizimNesnesi
                => new AracAlaniKomutu(metin, () => _ekran.SeciliNesnelereAta(ata), SeciliVar<T>());

            /// <summary>
            /// Isaretli reads the option's current state once, at build time; the action passes the
            /// same pair to SecenekAcKapat, which reads the state again and inverts it.
            /// </summary>
            public AracAlaniKomutu EtiketAyariAcKapat(KeyValuePair<string, Func<bool>> secenek)
                => new AracAlaniKomutu(secenek.Key, () => _ekran.SecenekAcKapat(secenek)) { Isaretli = secenek.Value() };

            public AracAlaniKomutu TabakaEkleKomutu() => new AracAlaniKomutu("Yeni Tabaka...", () =>
            {
                // MetinSor trims the input, so a name made only of spaces arrives empty and, like
                // a cancelled dialog, leaves the layers untouched.
                if (!_ekran.MetinSor("Yeni Tabaka", "Tabaka adı:", "", out string ad) || ad.Length == 0) return;
                _ekran.cizimPaneli1.TabakaBulVeyaEkle(ad, Color.White, true, false);
                _ekran.cizimPaneli1.TabakalarDegisti();
                _ekran.BelgeyiDegisti();
            }) { Kalin = true };

            /// <summary>
            /// Iterator method: the commands are produced lazily and each one acts on the given
            /// layer instance.
            /// </summary>
            public IEnumerable<AracAlaniKomutu> TabakaKomutlari(Tabaka tabaka)
            {
                // Every state change below goes through here, so the layer view is refreshed and
                // the document marked changed after each toggle.
                void Uygula(Action<Tabaka> islem)
                {
                    islem(tabaka);
                    _ekran.cizimPaneli1.TabakalarDegisti();
                    _ekran.BelgeyiDegisti();
                }
                // Each Aç/Kapat and Kilitle/Kilidi Aç pair takes opposite flags, so of each pair
                // only the command that would change the state gets true.
                yield return new AracAlaniKomutu("Aç", () => Uygula(t => t.Gorunur = true), !tabaka.Gorunur);
                yield return new AracAlaniKomutu("Kapat", () => Uygula(t => t.Gorunur = false), tabaka.Gorunur);
                yield return new AracAlaniKomutu("Kilitle", () => Uygula(t => t.Kilitli = true), !tabaka.Kilitli);
                yield return new AracAlaniKomutu("Kilidi Aç", () => Uygula(t => t.Kilitli = false), tabaka.Kilitli);
                yield return AracAlaniKomutu.Ayrac;
                // Matches objects by reference to this layer instance, and builds the list when
                // the command runs, not when the menu is built.
                yield return new AracAlaniKomutu("Objelerini Seç", () =>
                    _ekran.AracAlaniSec(_ekran.cizimPaneli1.Nesneler.Where(n => ReferenceEquals(n.Tabaka, tabaka)).ToList(), false));
            }

            public IEnumerable<AracAlaniKomutu> NoktaStiliKomutlari(NoktaStili s)
            {
                yield return new AracAlaniKomutu("Seçili Noktalara Ata", () => _ekran.SeciliNoktalaraStilAta(s, null), SeciliVar<NoktaNesnesi>());
            }

            public IEnumerable<AracAlaniKomutu> NoktaEtiketStiliKomutlari(NoktaEtiketStili s)
            {
                yield return new AracAlaniKomutu("Seçili Noktalara Ata", () => _ekran.SeciliNoktalaraStilAta(null, s), SeciliVar<NoktaNesnesi>());
            }

            public IEnumerable<AracAlaniKomutu> TanimAnahtariKomutlari(TanimAnahtariSeti s)
            {
                yield return new AracAlaniKomutu("Çizimdeki Noktalara Uygula", () => _ekran.TanimAnahtarlariniUygula(s));
            }

            public IEnumerable<AracAlaniKomutu> YuzeyStiliEkleKomutlari()
            {
                yield return new AracAlaniKomutu("Yeni Yüzey Stili...", () => _ekran.YeniYuzeyStili(null)) { Kalin = true };
            }

            public IEnumerable<AracAlaniKomutu> YuzeyStiliKomutlari(YuzeyStili s)
            {
                yield return new AracAlaniKomutu("Düzenle...", () => _ekran.YuzeyStiliniDuzenle(s)) { Kalin = true };
                yield return new AracAlaniKomutu("Kopyala...", () => _ekran.YeniYuzeyStili(s));
                // The flag is false when only one surface style remains.
                yield return new AracAlaniKomutu("Sil", () => _ekran.YuzeyStiliniSil(s), _ekran.cizimPaneli1.YuzeyStilleri.Count > 1);
                yield return AracAlaniKomutu.Ayrac;
                yield return new AracAlaniKomutu("Seçili Yüzeylere Ata", () =>
                {
                    // Unlike the Ata helper, this also calls YuzeyStilleriDegisti after assigning,
                    // so surfaces using the style are notified.
                    _ekran.SeciliNesnelereAta<YuzeyNesnesi>(y => y.Stil = s);
                    _ekran.YuzeyStilleriDegisti();
                }, SeciliVar<YuzeyNesnesi>());
            }

            public IEnumerable<AracAlaniKomutu> YuzeyEtiketStiliKomutlari(YuzeyEtiketStili s)
            {
                yield return Ata<YuzeyNesnesi>("Seçili Yüzeylere Ata", y => y.EtiketStili = s);
            }

            public IEnumerable<AracAlaniKomutu> GuzergahStiliKomutlari(GuzergahStili s)
            {
                yield return Ata<GuzergahNesnesi>("Seçili Güzergahlara Ata", g => g.Stil = s);
            }

            public IEnumerable<AracAlaniKomutu> GuzergahEtiketStiliKomutlari(GuzergahEtiketStili s)
            {
                yield return Ata<GuzergahNesnesi>("Seçili Güzergahlara Ata", g => g.EtiketStili = s);
            }

            public IEnumerable<AracAlaniKomutu> TasarimKriterleriKomutlari(TasarimKriterleri s)
            {
                yield return new AracAlaniKomutu("Seçili Güzergahlara Ata...", () => _ekran.SeciliGuzergahlaraKriterAta(s), SeciliVar<GuzergahNesnesi>());
                yield return new AracAlaniKomutu("Kriter Raporu...", () => _ekran.KriterRaporu(s, null));
            }

            public IEnumerable<AracAlaniKomutu> BoyKesitCizgiStiliKomutlari(BoyKesitCizgiStili s)
            {
                yield return new AracAlaniKomutu("Profillere Ata...", () => _ekran.ProfillereCizgiStiliAta(s));
            }

            public IEnumerable<AracAlaniKomutu> KesitStiliKomutlari(KesitStili s)
            {
                // Sets the style inside each sheet's Ayar object rather than on the sheet itself.
                yield return Ata<KesitPaftalariNesnesi>("Seçili Enkesit Paftalarına Ata", p => p.Ayar.KesitStili = s);
            }

            public IEnumerable<AracAlaniKomutu> KesitGorunumStiliKomutlari(KesitGorunumStili s)
            {
                yield return Ata<KesitPaftalariNesnesi>("Seçili Enkesit Paftalarına Ata", p => p.Ayar.GorunumStili = s);
            }

            public IEnumerable<AracAlaniKomutu> HacimTablosuStiliKomutlari(HacimTablosuStili s)
            {
                yield return Ata<HacimTablosuNesnesi>("Seçili Hacim Tablolarına Ata", t => t.Stil = s);
            }

            public IEnumerable<AracAlaniKomutu> KoridorStiliKomutlari(KoridorStili s)
            {
                yield return Ata<KoridorNesnesi>("Seçili Koridorlara Ata", k => k.Stil = s);
            }

            public IEnumerable<AracAlaniKomutu> KodSetiStiliKomutlari(KodSetiStili s)
            {
                yield return Ata<KoridorNesnesi>("Seçili Koridorlara Ata", k => k.KodSeti = s);
            }
        }

        /// <summary>Ayarlar > Etiket Ayarları: adı verilen görünüm seçeneğini açar ya da kapatır.</summary>
        private void SecenekAcKapat(KeyValuePair<string, Func<bool>> secenek)
        {
            GorunumSecenekleri o = _gorunumSecenekleri;
            // The new value is the inverse of the current state as reported by the option's own
            // getter.
            bool acik = !secenek.Value();
            // The key is the option's display text; an unknown key returns before saving or
            // refreshing, so nothing changes.
            switch (secenek.Key)
            {
                case "Nokta Adları": o.NoktaAdlari = acik; break;
                case "Nokta Kotları": o.NoktaKotlari = acik; break;
                case "Nokta Kodları": o.NoktaKodlari = acik; break;
                case "Alan Adları": o.AlanAdlari = acik; break;
                case "Çizgi Kotları": o.CizgiKotlari = acik; break;
                case "Kalın Obje Çizimleri": o.KalinCizim = acik; break;
                // This option also affects the cursor, so the panel's cursor settings are
                // refreshed as well.
                case "Yüzey Kotu İpucu": o.YuzeyKotIpucu = acik; cizimPaneli1.ImlecAyarlariDegisti(); break;
                default: return;
            }
            // Saving comes before the refresh, so every window redraws with the stored settings.
            GorunumAyarlariniKaydet();
            TumPencereleriYenile();
        }

        /// <summary>Tek satırlık metin sorar; Tamam'da kırpılmış metin döner.</summary>
        private bool MetinSor(string baslik, string etiket, string oneri, out string metin)
        {
            // Stays null when the dialog is cancelled.
            metin = null;
            // The using block disposes the form and its controls once the answer is read.
            using (OlcekliForm form = new OlcekliForm
            {
                Text = baslik, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, ClientSize = new Size(320, 106)
            })
            {
                TextBox kutu = new TextBox { Text = oneri ?? "", Location = new Point(12, 34), Size = new Size(296, 20) };
                Button tamam = new Button { Text = "Tamam", Location = new Point(152, 70), Size = new Size(75, 26), DialogResult = DialogResult.OK };
                Button iptal = new Button { Text = "İptal", Location = new Point(233, 70), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
                form.Controls.AddRange(new Control[] { new Label { Text = etiket, Location = new Point(12, 12), AutoSize = true }, kutu, tamam, iptal });
                // Enter confirms and Esc cancels, because the two buttons carry the OK and Cancel
                // results that close the dialog.
                form.AcceptButton = tamam;
                form.CancelButton = iptal;
                if (form.ShowDialog(this) != DialogResult.OK) return false;
                metin = kutu.Text.Trim();
                return true;
            }
        }

        /// <summary>Kendi rengi olan objeleri renklerine ve çizgi tiplerine göre tabakalara toplar
        /// (renk tabakadan gelir, obje rengi kaldırılır).</summary>
        private void TabakalariRenkVeCizgiTipineGoreEsle()
        {
            // Only objects with their own colour take part; objects that already take their colour
            // from their layer are left where they are.
            List<CizimNesnesi> renkliler = cizimPaneli1.Nesneler.Where(n => n.OzelRenk.HasValue).ToList();
            if (renkliler.Count == 0)
            {
                KomutIpucu("Renk/Çizgi Tipi Eşle: kendi rengi olan obje yok; bütün objeler rengini tabakasından alıyor.");
                return;
            }
            // Groups by ARGB colour together with line type, so two red objects with different
            // line types go to two different layers.
            var gruplar = renkliler.GroupBy(n => new { Renk = n.OzelRenk.Value.ToArgb(), n.CizgiTipi }).ToList();
            if (MessageBox.Show(this, renkliler.Count + " obje renk ve çizgi tipine göre " + gruplar.Count + " tabakaya taşınacak; renkleri tabakadan gelecek. Devam edilsin mi?",
                "Renk/Çizgi Tipi Eşle", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            foreach (var grup in gruplar)
            {
                Color renk = Color.FromArgb(grup.Key.Renk);
                // The layer name is built from RGB and the line type; for example colour (255,0,0)
                // gives "RENK_255_0_0_" followed by the line type.
                Tabaka tabaka = cizimPaneli1.TabakaBulVeyaEkle("RENK_" + renk.R + "_" + renk.G + "_" + renk.B + "_" + grup.Key.CizgiTipi, renk, true, false);
                foreach (CizimNesnesi n in grup)
                {
                    n.Tabaka = tabaka;
                    // Clearing the object's own colour makes it take the colour of the layer it
                    // has just moved to.
                    n.OzelRenk = null;
                }
            }
            // The layer view is refreshed first, then the change is recorded and the document
            // marked changed.
            cizimPaneli1.TabakalarDegisti();
            cizimPaneli1.DegisiklikKaydet();
            BelgeyiDegisti();
            KomutIpucu(renkliler.Count + " obje " + gruplar.Count + " tabakaya eşlendi.");
        }

        /// <summary>Hiçbir objenin (blok içindekiler dahil) kullanmadığı tabakaları, aktif tabaka hariç, onayla siler.</summary>
        private void KullanilmayanTabakalariTemizle()
        {
            // Collects layers used both by top-level objects and by items inside any block found
            // by TumBloklar; objects without a layer are ignored.
            HashSet<Tabaka> kullanilan = new HashSet<Tabaka>(cizimPaneli1.Nesneler.Select(n => n.Tabaka)
                .Concat(TumBloklar(cizimPaneli1.Nesneler).SelectMany(b => b.Ogeler).Select(n => n.Tabaka)).Where(t => t != null));
            Tabaka aktif = cizimPaneli1.AktifTabaka;
            // The active layer is kept even when no object uses it.
            List<Tabaka> silinecek = cizimPaneli1.Tabakalar.Where(t => !kullanilan.Contains(t) && !ReferenceEquals(t, aktif)).ToList();
            if (silinecek.Count == 0)
            {
                KomutIpucu("Kullanılmayan tabaka yok.");
                return;
            }
            // Lists at most 30 names and appends ", ..." when more are to be removed, which keeps
            // the message box readable.
            if (MessageBox.Show(this, silinecek.Count + " tabaka hiçbir objede kullanılmıyor:\n\n" + string.Join(", ", silinecek.Take(30).Select(t => t.Ad))
                + (silinecek.Count > 30 ? ", ..." : "") + "\n\nSilinsin mi?", "Kullanılmayan Tabakalar", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            // Removes every layer found in the list built above; the list is checked once for each
            // layer.
            cizimPaneli1.Tabakalar.RemoveAll(silinecek.Contains);
            cizimPaneli1.TabakalarDegisti();
            BelgeyiDegisti();
            KomutIpucu(silinecek.Count + " kullanılmayan tabaka silindi.");
        }

        /// <summary>Seçili yüzeyin stilinden profil şablonu üretir: kot ızgarası yüzeyin ana/ara eğri aralıkları,
        /// ilk profil rengi ana eğri rengi; orta görselleştirmede ara ızgara ve ordinatlar çizilmez.</summary>
        private void SecilenYuzeydenProfilSablonuUret(string gorsellestirme)
        {
            // Stops here when KomutYuzeyi returns no surface.
            YuzeyNesnesi yuzey = KomutYuzeyi("Profil Şablonu Üret");
            if (yuzey == null) return;
            YuzeyStili stil = cizimPaneli1.YuzeyStiliBulVeyaEkle(yuzey.Stil);
            // Only a name beginning with "Yüksek" (case-insensitive) keeps the intermediate grid
            // and ordinates; any other value hides both.
            bool yuksek = gorsellestirme.StartsWith("Yüksek", StringComparison.OrdinalIgnoreCase);
            // Starts from the template returned by Kopyala for the default name, and all the edits
            // below apply to that returned template.
            ProfilSablonu sablon = ProfilSablonlari.Bul(ProfilSablonlari.VarsayilanAd).Kopyala();
            sablon.Ad = stil.Ad + " - " + gorsellestirme;
            // Lowercases with Turkish casing rules, so an uppercase "I" in the name becomes "ı".
            sablon.Aciklama = "\"" + stil.Ad + "\" yüzey stilinden üretildi (" + gorsellestirme.ToLower(new CultureInfo("tr-TR")) + ").";
            // Only a positive interval replaces the template's value; zero or negative intervals
            // keep its default.
            if (stil.MajorAralik > 0) sablon.KotAnaAralik = stil.MajorAralik;
            if (stil.MinorAralik > 0) sablon.KotAraAralik = stil.MinorAralik;
            sablon.AraIzgara.Gorunur = yuksek;
            sablon.Ordinat.Gorunur = yuksek;
            // The major contour colour is made opaque and prepended in HTML form, so it becomes
            // the first entry of the semicolon-separated terrain colour list.
            if (!stil.MajorRenk.IsEmpty) sablon.AraziRenkleri = ColorTranslator.ToHtml(Color.FromArgb(255, stil.MajorRenk)) + ";" + sablon.AraziRenkleri;
            ProfilSablonlari.Kaydet(sablon);
            KomutIpucu("\"" + sablon.Ad + "\" profil şablonu üretildi.");
            // Saves the template, reports it, then opens the template window on the new template
            // by name.
            ProfilSablonlariniAc(sablon.Ad);
        }
    }
}
