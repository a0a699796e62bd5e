/*
 * Builds a design cross-section file from a reference cross-section file, shown as a modal dialog.
 * The user picks an alignment file and draws a typical section, and both choices are stored in the
 * caller-supplied settings object. A .valnetix file is converted to LandXML; any other file is
 * deserialized as LandXML, and if that fails with an XML parse error, lines cut off before their
 * closing '>' are patched and parsing is retried. On create, the profile elevation is computed at
 * each reference section's km. The typical-section points, with optional superelevation from the
 * dever table, are lifted to that elevation and collected into Sonuc, and the dialog then closes
 * with OK.
 */
namespace XmlToValnetix
{
    using Cizim;
    using Common;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Proje kesiti (enkesit) üretim ekranı. Kullanıcı bir güzergah (XML/VALNETIX) ve
    /// bir tip enkesit (<see cref="TipKesitEkrani"/> içinde çizilir) seçer; referans
    /// kesit dosyasındaki her kilometre için güzergahın düşey geometrisinden yol kotu
    /// alınır ve tip enkesit o kota taşınarak proje kesiti oluşturulur.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class ProjeKesitiForm : OlcekliForm
    {
        /// <summary>
        /// Only the Km and Kilometre values of its sections are read; its own points are not used.
        /// </summary>
        private readonly KseDosyasi _referansDosya;
        private readonly ProjeKesitiAyarlari _ayarlar;
        /// <summary>
        /// Parsed alignment, null until a load succeeds. Only its path is kept in the settings, so
        /// the constructor re-reads the file.
        /// </summary>
        private LandXML _guzergah;

        /// <summary>
        /// Seçilen güzergah dosyasının yolu (ayarlarda saklanır).
        /// </summary>
        public string GuzergahYolu
        {
            // Reads and writes go straight to the shared settings object, so the choice outlives
            // this dialog instance.
            get { return _ayarlar.GuzergahYolu; }
            private set { _ayarlar.GuzergahYolu = value; }
        }

        /// <summary>
        /// Kullanıcının çizdiği tip enkesit nesneleri (ayarlarda saklanır).
        /// </summary>
        public List<CizimNesnesi> TipKesitNesneleri
        {
            get { return _ayarlar.TipKesitNesneleri; }
            private set { _ayarlar.TipKesitNesneleri = value; }
        }

        /// <summary>
        /// Üretilen proje kesiti dosyası.
        /// </summary>
        public KseDosyasi Sonuc { get; private set; }

        /// <summary>
        /// Kept as fields because GorunumuGuncelle rewrites their text; AutoEllipsis shortens long
        /// file names to fit.
        /// </summary>
        private readonly Label _guzergahLabel = new Label { Location = new Point(170, 23), Size = new Size(290, 17), AutoEllipsis = true };
        private readonly Label _tipKesitLabel = new Label { Location = new Point(170, 63), Size = new Size(290, 17), AutoEllipsis = true };
        /// <summary>
        /// A field so GorunumuGuncelle can enable it only when both inputs are ready.
        /// </summary>
        private readonly Button _olusturButton = new Button { Text = "Proje Enkesiti Oluştur", Location = new Point(12, 104), Size = new Size(150, 30) };

        /// <summary>
        /// <see cref="ProjeKesitiForm"/> sınıfı için yapıcı metot.
        /// </summary>
        /// <param name="referansDosya">Proje kesiti üretilecek referans kesit dosyası.</param>
        /// <param name="ayarlar">Güzergah ve tip kesit seçimlerinin saklandığı ayarlar.</param>
        public ProjeKesitiForm(KseDosyasi referansDosya, ProjeKesitiAyarlari ayarlar)
        {
            _referansDosya = referansDosya;
            _ayarlar = ayarlar;

            this.Text = "Proje Kesiti Oluştur";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.ClientSize = new Size(472, 148);

            var guzergahButton = new Button { Text = "Güzergah Seçimi", Location = new Point(12, 16), Size = new Size(150, 30) };
            var tipKesitButton = new Button { Text = "Tip Kesit Seçimi", Location = new Point(12, 56), Size = new Size(150, 30) };
            // Its DialogResult closes the dialog without a click handler, and as CancelButton it
            // also answers Esc.
            var kapatButton = new Button { Text = "Kapat", Location = new Point(385, 104), Size = new Size(75, 30), DialogResult = DialogResult.Cancel };

            guzergahButton.Click += GuzergahButton_Click;
            tipKesitButton.Click += TipKesitButton_Click;
            _olusturButton.Click += OlusturButton_Click;

            this.Controls.AddRange(new Control[] { guzergahButton, _guzergahLabel, tipKesitButton, _tipKesitLabel, _olusturButton, kapatButton });
            this.CancelButton = kapatButton;

            // Daha önce seçilmiş bir güzergah varsa onu yükle.
            if (GuzergahYolu != null)
                try { int _; _guzergah = GuzergahOku(GuzergahYolu, out _); } catch { GuzergahYolu = null; }

            // Runs after the attempt to reload the saved path, which clears GuzergahYolu on any
            // error, so the labels and button reflect whether that reload worked.
            GorunumuGuncelle();
        }

        private void GorunumuGuncelle()
        {
            _guzergahLabel.Text = GuzergahYolu != null ? Path.GetFileName(GuzergahYolu) : "(seçilmedi)";

            // A typical section counts as chosen only if TipKesitNoktalariniGetir accepts its
            // objects; OlusturButton_Click repeats the same check.
            bool tipKesitTamam = TipKesitNesneleri != null
                && TipKesitEkrani.TipKesitNoktalariniGetir(TipKesitNesneleri, out _, out _);
            _tipKesitLabel.Text = tipKesitTamam
                ? TipKesitNesneleri.OfType<CizgiNesnesi>().Count() + " çizgili tip kesit" + (_ayarlar.DeverUygula ? " (dever uygulanacak)" : "")
                : "(seçilmedi)";

            // OlusturButton_Click reads _guzergah without a null check and relies on this
            // condition.
            _olusturButton.Enabled = _guzergah != null && tipKesitTamam;
        }

        /// <summary>
        /// Güzergah dosyasını okur; XML hatası veren dosyalarda yarıda kesilmiş satırlar
        /// (bkz. <see cref="KesikEtiketleriOnar"/>) onarıldıktan sonra tekrar dener.
        /// </summary>
        internal static LandXML GuzergahOku(string dosyaYolu, out int onarilanSatirSayisi)
        {
            // Set before the first attempt so an unrepaired success reports zero repaired lines.
            onarilanSatirSayisi = 0;
            // Only an InvalidOperationException whose inner exception is an XmlException leads to
            // the repair path; every other error propagates unchanged.
            try { return GuzergahOku(dosyaYolu); }
            catch (InvalidOperationException e) when (e.InnerException is System.Xml.XmlException)
            {
                string onarilmis = KesikEtiketleriOnar(File.ReadAllLines(dosyaYolu), out onarilanSatirSayisi);
                // If no line looked truncated, the original parse error is rethrown rather than a
                // second, less useful failure.
                if (onarilanSatirSayisi == 0) throw;

                // The repaired text is parsed from memory as UTF-8 bytes, and the file on disk is
                // left unchanged.
                using (var akis = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(onarilmis)))
                    return new DosyaDeserializer().XmlDeserializer<LandXML>(akis);
            }
        }

        /// <summary>
        /// Yarıda kesilmiş açılış etiketlerini (satırda kapanış '&gt;' yok) onarır: kesilen
        /// son nitelik atılır ve satır sonuna '&gt;' eklenir. XML bildirimi satırı atlanır.
        ///
        /// Satırda tek sayıda çift tırnak varsa kesik son niteliğin değeri içindedir ve
        /// o nitelik bütünüyle silinir; aksi halde yarım kalan son nitelik adı silinir.
        /// </summary>
        private static string KesikEtiketleriOnar(string[] satirlar, out int onarilanSatirSayisi)
        {
            onarilanSatirSayisi = 0;
            var sb = new System.Text.StringBuilder();
            foreach (var ham in satirlar)
            {
                // Trailing whitespace is trimmed so the regex '$' anchors at the last real
                // character; leading indentation is kept in the output.
                string satir = ham.TrimEnd();
                string junk = satir.TrimStart();

                // XML declaration lines are dropped, so the repaired text is parsed without a
                // declaration.
                if (junk.StartsWith("<?xml")) continue;
                // A line is treated as a truncated opening tag only if it starts with '<', has no
                // '>' anywhere, and is not a closing tag, '<!' construct or processing
                // instruction.
                if (junk.StartsWith("<") && !junk.StartsWith("</") && !junk.StartsWith("<!") && !junk.StartsWith("<?") && !junk.Contains(">"))
                {
                    // Example: '<Curve rot="cw" length="12.3' has three quotes, so ' length="12.3'
                    // is removed. '<Curve rot="cw" len' has two quotes, so ' len' is removed. With
                    // '<Curve rot="cw"' the quoted last token does not match, and only '>' is
                    // added.
                    satir = satir.Count(c => c == '"') % 2 == 1
                        ? System.Text.RegularExpressions.Regex.Replace(satir, @"\s+[^\s=""]+=""[^""]*$", "")
                        : System.Text.RegularExpressions.Regex.Replace(satir, @"\s+[^\s=""<]+=?$", "");
                    satir += ">";
                    // This count decides whether the caller rethrows and whether a warning is
                    // shown.
                    onarilanSatirSayisi++;
                }
                sb.AppendLine(satir);
            }
            return sb.ToString();
        }

        internal static LandXML GuzergahOku(string dosyaYolu)
        {
            // The extension check ignores case; every other extension, and a missing one, goes to
            // plain LandXML deserialization.
            string dosyaTipi = Path.GetExtension(dosyaYolu);
            if (dosyaTipi != null && dosyaTipi.ToLower().Equals(".valnetix"))
            {
                using (var fs = new StreamReader(dosyaYolu))
                {
                    // The .valnetix coordinates are wrapped into a LandXML object named after the
                    // file.
                    var kordinatlar = KTBtoXML.GetirXmlData(fs);
                    return KTBtoXML.LandXmlOlustur(Path.GetFileNameWithoutExtension(dosyaYolu), kordinatlar);
                }
            }
            return new DosyaDeserializer().XmlDeserializer<LandXML>(dosyaYolu);
        }

        private void GuzergahButton_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Title = "Güzergah Dosyasını Seçin";
                dialog.Filter = "Güzergah (*.xml;*.valnetix)|*.xml;*.valnetix|XML (*.xml)|*.xml|VALNETIX (*.valnetix)|*.valnetix";
                // Cancelling leaves the current alignment and path untouched.
                if (dialog.ShowDialog(this) != DialogResult.OK) return;

                LandXML guzergah;
                int onarilan;
                try { guzergah = GuzergahOku(dialog.FileName, out onarilan); }
                catch (Exception ex)
                {
                    MessageBox.Show("Güzergah dosyası okunamadı: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Both checks run before any assignment, so a file without an alignment or profile
                // never replaces the current selection.
                if (guzergah?.Alignments?.Alignment == null)
                {
                    MessageBox.Show("Dosyada bir güzergah ekseni (Alignment) bulunamadı.", "Güzergah Seçimi", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // The profile items are needed because Prfhesap.Duzenleyici derives the elevation
                // at each km from this alignment.
                if (guzergah.Alignments.Alignment.Profile?.ProfAlign?.Items == null)
                {
                    MessageBox.Show("Güzergah dosyasında düşey geometri (profil) yok; kilometredeki kot hesaplanamaz.", "Güzergah Seçimi", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // A repaired file is still accepted, with a warning that some horizontal geometry
                // may be missing.
                if (onarilan > 0)
                    MessageBox.Show("Dosya bozuk: " + onarilan + " satırda etiket yarıda kesilmiş (satırlar 255 karakterde kırpılmış olabilir).\n\n" +
                        "Kesilen kısımlar yok sayılarak dosya okundu. Kot hesabında kullanılan profil bilgisi okunabildi, ancak yatay geometrideki " +
                        "bazı değerler eksik olabilir.", "Güzergah Seçimi", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                // Path and parsed alignment are updated together, and the dever table is rebuilt
                // from the new alignment, replacing any table held in the settings.
                _guzergah = guzergah;
                GuzergahYolu = dialog.FileName;
                _ayarlar.DeverTablosu = DeverTablosu.GuzergahtanOku(guzergah.Alignments.Alignment);
                GorunumuGuncelle();
            }
        }

        private void TipKesitButton_Click(object sender, EventArgs e)
        {
            // The dialog receives the current settings values; settings change only when the
            // results are copied back below.
            using (var tipKesitForm = new TipKesitEkrani(TipKesitNesneleri, _ayarlar.DeverUygula, _ayarlar.DeverTablosu, GuzergahYolu))
            {
                var sonuc = tipKesitForm.ShowDialog(this);
                // Dever tablosu dosyaya kaydedildiyse, pencere iptal edilse bile
                // kaydedilen tablo kullanılsın.
                if (tipKesitForm.DosyayaKaydedilenDeverTablosu != null)
                    _ayarlar.DeverTablosu = tipKesitForm.DosyayaKaydedilenDeverTablosu;
                // On anything other than OK, the drawn objects and the dever flag keep their
                // previous values.
                if (sonuc != DialogResult.OK) return;

                TipKesitNesneleri = tipKesitForm.Nesneler;
                _ayarlar.DeverUygula = tipKesitForm.DeverUygula;
                // On OK, this replaces any saved table assigned just above with the dialog's
                // current table.
                _ayarlar.DeverTablosu = tipKesitForm.DeverTablosu;
                GorunumuGuncelle();
            }
        }

        /// <summary>
        /// Proje kesiti üretir; seçilen güzergahın kotu referans kesitlerin her
        /// kilometresinde hesaplanıp tip enkesite eklenir.
        /// </summary>
        private void OlusturButton_Click(object sender, EventArgs e)
        {
            // Validated again at click time. The X of each point becomes the offset, and its Y is
            // added to the elevation.
            if (!TipKesitEkrani.TipKesitNoktalariniGetir(TipKesitNesneleri, out var noktalar, out string hata))
            {
                MessageBox.Show(hata, "Proje Kesiti", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var alignment = _guzergah.Alignments.Alignment;
            var kseDosyasi = new KseDosyasi();
            // Counts sections skipped for an unreadable km or a zero elevation; these are only
            // reported, not fatal.
            int atlananKilometre = 0;

            foreach (var referansKesit in _referansDosya.Kesitler)
            {
                // Kilometresi okunamamış kesit atlanır.
                if (double.IsNaN(referansKesit.Km))
                {
                    atlananKilometre++;
                    continue;
                }
                double kot;
                try
                {
                    // Any exception while converting the km or computing the elevation aborts the
                    // whole run with no result, unlike the skip cases.
                    var alignKot = Prfhesap.Duzenleyici(alignment, Convert.ToDecimal(referansKesit.Km));
                    kot = Convert.ToDouble(alignKot);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Km " + referansKesit.Kilometre + " için kot hesaplanamadı: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // A zero elevation is taken to mean the km lies outside the profile, so a section
                // whose computed elevation is exactly zero is skipped.
                if (kot == 0)
                {
                    atlananKilometre++;
                    continue;
                }

                // Numaralar yalnızca üretme sırasını gösterir.
                var yeniKesit = new KseKesit
                {
                    No = (kseDosyasi.Kesitler.Count + 1).ToString(),
                    Kilometre = referansKesit.Kilometre,
                    Km = referansKesit.Km,
                    Aciklama = ""
                };
                yeniKesit.Baslik = yeniKesit.No + "  " + yeniKesit.Kilometre;

                // Defaults are used when superelevation is off, and they still flow into Uygula
                // for every point.
                double dever = 0.0;
                string deverYonu = "cw";
                if (_ayarlar.DeverUygula)
                    _ayarlar.DeverTablosu.DeverGetir(referansKesit.Km, out dever, out deverYonu);

                for (int i = 0; i < noktalar.Count; i++)
                {
                    // Uygula is called even when DeverUygula is false, so DeverTablosu must be
                    // non-null here. Example: if it returns (3.5, -0.07) and kot is 812.4561, the
                    // point becomes Mesafe 3.5, Kot 812.386.
                    var p = _ayarlar.DeverTablosu.Uygula(noktalar[i], dever, deverYonu);
                    yeniKesit.Noktalar.Add(new KseNokta
                    {
                        Mesafe = Math.Round(p.X, 3),
                        Kot = Math.Round(kot + p.Y, 3),
                        Kod = i.ToString()
                    });
                }

                // Lines are built only after every point has been added, and Kod is the point
                // index, so it matches across sections.
                yeniKesit.CizgileriOlustur();
                kseDosyasi.Kesitler.Add(yeniKesit);
            }

            // With no sections produced, the dialog stays open and Sonuc keeps its previous value.
            if (kseDosyasi.Kesitler.Count == 0)
            {
                MessageBox.Show("Hiçbir kilometrede kot hesaplanamadı. Güzergah dosyasının profili, kesit kilometrelerini kapsamıyor olabilir.", "Proje Kesiti", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // This message is informational only; the partial result is still returned.
            if (atlananKilometre > 0)
                MessageBox.Show(kseDosyasi.Kesitler.Count + " kilometrede proje kesiti oluşturuldu.\n" +
                    atlananKilometre + " kilometrede güzergah kotu hesaplanamadığı için kesit oluşturulmadı.", "Proje Kesiti", MessageBoxButtons.OK, MessageBoxIcon.Information);

            Sonuc = kseDosyasi;
            // Setting DialogResult closes the modal dialog, and the caller then reads Sonuc.
            this.DialogResult = DialogResult.OK;
        }
    }
}
