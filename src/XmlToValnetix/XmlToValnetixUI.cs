/*
 * Builds the main input form: a top row loads a LandXML alignment, and tabs hold one button per
 * output format plus pickers for point, section-list, typical-section DXF and levelling files.
 * Each loader stores its parsed data in a field and calls DugmeleriGuncelle, which enables every
 * output whose Hazir check now passes. A button press runs Kaydet, which asks for a path and calls
 * CiktiyiYaz; that runs the generator under the invariant culture and writes the text as bytes in
 * the output's encoding. Failures while loading or generating are shown in a warning box instead
 * of propagating.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using DXFLib;

namespace XmlToValnetix
{
    // Giriş Ekranı: LandXML güzergahından (ve nokta, enkesit listesi, tip kesit DXF'i, nivelman
    // dosyalarından) dönüştürücülerin metin çıktılarını üretip kaydeder.
    //   Güzergah : VALNETIX, LIS, ALN, PRF, GEO; km'deki eksen kaydırması.
    //   Noktalar : GZG, TCDD GZG tablosu ve dever profili, ofset-kot, KSE ve enkesit listesi (NCN'den).
    //   Enkesitler: tip kesitten ve gabariden KSE, km'den koordinat (enkesit listesinden).
    //   Nivelman : MDT / GSI listeleri (XmlToValnetixUI.Nivelman.cs).
    [DesignerCategory("Code")]
    public partial class XmlToValnetixUI : OlcekliForm
    {
        /// <summary>
        /// One output button; Ad is both the caption and the key CiktiyiYaz searches by, and Filtre
        /// also supplies the default extension in Kaydet.
        /// </summary>
        private sealed class Cikti
        {
            public string Ad;
            public string Filtre;
            public Func<bool> Hazir;
            /// <summary>Kaydedilecek dosyanın uzantısız adı → içerik.</summary>
            public Func<string, string> Uret;
            /// <summary>
            /// Encoding.Default unless replaced after CiktiEkle, as the cant profile does with
            /// UTF-8 without a byte-order mark.
            /// </summary>
            public Encoding Kodlama = Encoding.Default;
            public Button Dugme;
        }

        /// <summary>
        /// Kept in creation order, the order DugmeleriGuncelle walks and CiktiyiYaz searches.
        /// </summary>
        private readonly List<Cikti> _ciktilar = new List<Cikti>();

        /// <summary>
        /// Loaded data; each field is null until its file loads, and null means the dependent
        /// outputs are not ready.
        /// </summary>
        private LandXML _landXml;
        private string _xmlYolu;
        private List<Array> _noktalar;
        private List<Array> _kmListesi;
        private DXFDocument _tipKesit;

        private readonly TextBox _xmlKutusu = DosyaKutusu();
        private readonly TextBox _ncnKutusu = DosyaKutusu();
        private readonly TextBox _kmKutusu = DosyaKutusu();
        private readonly TextBox _dxfKutusu = DosyaKutusu();
        private readonly Label _guzergahBilgi = new Label { AutoSize = true, ForeColor = SystemColors.GrayText, Margin = new Padding(3, 6, 3, 6) };
        private readonly CheckBox _araNokta = new CheckBox { Text = "Ara noktalar", AutoSize = true, Margin = new Padding(3, 6, 3, 3) };
        private readonly NumericUpDown _eksenKm = new NumericUpDown { Minimum = -10000000, Maximum = 10000000, DecimalPlaces = 3, Width = 110 };
        private readonly Button _eksenDugmesi = new Button { Text = "Eksen Kaydırma", AutoSize = true };
        private readonly Label _eksenSonuc = new Label { AutoSize = true, Margin = new Padding(6, 6, 3, 3) };
        private readonly TabControl _sekmeler = new TabControl { Dock = DockStyle.Fill };

        public XmlToValnetixUI()
        {
            Text = "Giriş Ekranı";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(640, 330);
            MinimumSize = new Size(560, 330);

            var ust = Tablo(DockStyle.Top);
            DosyaSatiri(ust, "LandXML:", _xmlKutusu, "LandXML (*.xml)|*.xml|Tüm dosyalar (*.*)|*.*", LandXmlYukle);
            // The summary label goes in a new row under the file row, in the stretching middle
            // column.
            ust.Controls.Add(_guzergahBilgi, 1, ust.RowCount++);

            // The readiness lambdas read the fields when called, so each refresh reflects the
            // latest loads.
            Func<bool> xmlVar = () => _landXml != null;
            var guzergah = Sekme("Güzergah");
            CiktiEkle(guzergah, "VALNETIX", "VALNETIX (*.valnetix)|*.valnetix", xmlVar, ad => VALNETIXIcerigi.Duzenleyici(_landXml));
            CiktiEkle(guzergah, "LIS", "LIS (*.lis)|*.lis", xmlVar, ad => LISIcerigi.Duzenleyici(_landXml, ad));
            CiktiEkle(guzergah, "ALN (Leica)", "Leica ALN (*.aln)|*.aln", xmlVar, ad => ALNIcerigi.Duzenleyici(_landXml, ad));
            CiktiEkle(guzergah, "PRF (Leica)", "Leica PRF (*.prf)|*.prf", xmlVar, ad => PrfIcerigi.Duzenleyici(_landXml.Alignments.Alignment, ad));
            CiktiEkle(guzergah, "GEO (SollGeom)", "GEO dosyası (*.geo)|*.geo", xmlVar, ad => GeoCevir.Duzenleyici(_landXml));
            var eksen = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0, 12, 0, 0) };
            _eksenDugmesi.Click += (s, e) => EksenKaydirmaHesapla();
            eksen.Controls.Add(new Label { Text = "Km:", AutoSize = true, Margin = new Padding(3, 6, 3, 3) });
            eksen.Controls.Add(_eksenKm);
            eksen.Controls.Add(_eksenDugmesi);
            eksen.Controls.Add(_eksenSonuc);
            // Breaks the flow after the last output button so the axis-shift panel starts on its
            // own line; this must come after all of this tab's CiktiEkle calls.
            guzergah.SetFlowBreak(guzergah.Controls[guzergah.Controls.Count - 1], true);
            guzergah.Controls.Add(eksen);

            var noktalar = Sekme("Noktalar");
            var ncnSatiri = Tablo(DockStyle.None);
            DosyaSatiri(ncnSatiri, "Nokta (NCN):", _ncnKutusu, "NCN (*.ncn)|*.ncn|Tüm dosyalar (*.*)|*.*", NoktaDosyasiYukle);
            noktalar.Controls.Add(ncnSatiri);
            noktalar.SetFlowBreak(ncnSatiri, true);
            // Point outputs need both the alignment and the point list.
            Func<bool> ncnVar = () => _landXml != null && _noktalar != null;
            CiktiEkle(noktalar, "GZG", "GZG (*.gzg)|*.gzg", ncnVar, ad => GzgIcerigi.NoktalardanTabloOlustur(GzgIcerigi.GzgGetir(_landXml, _noktalar)));
            CiktiEkle(noktalar, "TCDD GZG Tablosu", "CSV (*.csv)|*.csv", ncnVar, ad => TcddteknikIcerigi.NoktalardanTabloOlustur(TcddteknikIcerigi.GzgGetir(_landXml, _noktalar)));
            var deverProfili = CiktiEkle(noktalar, "TCDD Dever Profili", "LandXML (*.xml)|*.xml", ncnVar, ad => LandXmlMetni(TcddteknikIcerigi.deverprofil(_landXml, TcddteknikIcerigi.GzgGetir(_landXml, _noktalar))));
            // Replaces the default encoding for this one output only; the object is returned by
            // CiktiEkle for this purpose.
            deverProfili.Kodlama = new UTF8Encoding(false);
            CiktiEkle(noktalar, "Ofset ve Kot", "Metin (*.txt)|*.txt", ncnVar, ad => OfsetVeKoticerigi.OfsetVeKotGetir(_landXml, _noktalar));
            // The intermediate-points checkbox is read when saving, not when loading, so it can be
            // changed between saves.
            CiktiEkle(noktalar, "KSE", "NetCAD enkesit (*.kse)|*.kse", ncnVar, ad => KSEIcerigi.NoktalardanEnkesitOlustur(KSEIcerigi.KseGetir(_landXml, _noktalar, _araNokta.Checked)));
            CiktiEkle(noktalar, "Enkesit Listesi", "Enkesit listesi (*.txt)|*.txt", ncnVar, ad => KSEIcerigi.EnkesitListesiOlustur(KSEIcerigi.KseGetir(_landXml, _noktalar, _araNokta.Checked)));
            noktalar.Controls.Add(_araNokta);

            var enkesitler = Sekme("Enkesitler");
            var enkesitSatirlari = Tablo(DockStyle.None);
            DosyaSatiri(enkesitSatirlari, "Enkesit listesi:", _kmKutusu, "Enkesit listesi (*.txt)|*.txt|Tüm dosyalar (*.*)|*.*", KmListesiYukle);
            DosyaSatiri(enkesitSatirlari, "Tip kesit (DXF):", _dxfKutusu, "DXF (*.dxf)|*.dxf", TipKesitYukle);
            enkesitler.Controls.Add(enkesitSatirlari);
            enkesitler.SetFlowBreak(enkesitSatirlari, true);
            Func<bool> kmVar = () => _landXml != null && _kmListesi != null;
            // The typical-section output additionally needs the DXF document loaded.
            CiktiEkle(enkesitler, "Tip Kesitten KSE", "NetCAD enkesit (*.kse)|*.kse", () => kmVar() && _tipKesit != null, ad => KSEIcerigi.TipkesittenEnkesitOlustur(_tipKesit, _kmListesi, _landXml));
            CiktiEkle(enkesitler, "Gabari Kesitleri (KSE)", "NetCAD enkesit (*.kse)|*.kse", kmVar, ad => KSEIcerigi.GabariKesitleriOlustur(_kmListesi, _landXml));
            CiktiEkle(enkesitler, "Km'den Koordinat", "NCN (*.ncn)|*.ncn", kmVar, ad => KmdenKoorHesapla.KoordinatHesabi(_kmListesi, _landXml));

            NivelmanSekmesiEkle();

            // WinForms docks controls from the end of the collection first, so adding the top
            // panel last lets it take the top edge and the tabs fill the rest.
            Controls.Add(_sekmeler);
            Controls.Add(ust);
            // Disables every output button at start, since no file is loaded yet.
            DugmeleriGuncelle();
        }

        partial void NivelmanSekmesiEkle();

        /// <summary>
        /// Static because it is called from field initializers, before the instance exists.
        /// </summary>
        private static TextBox DosyaKutusu()
        {
            return new TextBox { ReadOnly = true, Width = 420, Anchor = AnchorStyles.Left | AnchorStyles.Right };
        }

        /// <summary>
        /// Three columns: an auto-sized label, a box stretching to fill the width, and an
        /// auto-sized button.
        /// </summary>
        private static TableLayoutPanel Tablo(DockStyle yerlesim)
        {
            var tablo = new TableLayoutPanel { Dock = yerlesim, AutoSize = true, ColumnCount = 3, Padding = new Padding(6) };
            tablo.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tablo.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            tablo.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            return tablo;
        }

        private FlowLayoutPanel Sekme(string baslik)
        {
            var sekme = new TabPage(baslik);
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(6), AutoScroll = true };
            sekme.Controls.Add(panel);
            _sekmeler.TabPages.Add(sekme);
            return panel;
        }

        private void DosyaSatiri(TableLayoutPanel tablo, string etiket, TextBox kutu, string filtre, Action<string> yukle)
        {
            // RowCount++ returns the old count, so each call fills the next free row.
            int satir = tablo.RowCount++;
            var sec = new Button { Text = "Seç...", AutoSize = true };
            sec.Click += (s, e) =>
            {
                using (var dialog = new OpenFileDialog { Filter = filtre })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK) return;
                    try
                    {
                        // Every loader assigns its fields only after reading succeeds, so a failed
                        // read keeps the previously loaded data.
                        yukle(dialog.FileName);
                    }
                    catch (Exception ex)
                    {
                        // The inner exception's message is preferred when there is one, because
                        // wrapping exceptions carry the underlying cause there.
                        MessageBox.Show(this, "Dosya okunamadı: " + (ex.InnerException ?? ex).Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            };
            tablo.Controls.Add(new Label { Text = etiket, AutoSize = true, Margin = new Padding(3, 7, 3, 3) }, 0, satir);
            tablo.Controls.Add(kutu, 1, satir);
            tablo.Controls.Add(sec, 2, satir);
        }

        private Cikti CiktiEkle(FlowLayoutPanel panel, string ad, string filtre, Func<bool> hazir, Func<string, string> uret)
        {
            var cikti = new Cikti { Ad = ad, Filtre = filtre, Hazir = hazir, Uret = uret };
            // MinimumSize keeps buttons with short captions the same size as the rest.
            cikti.Dugme = new Button { Text = ad, AutoSize = true, MinimumSize = new Size(130, 28) };
            // The closure captures this output, so each button saves its own format.
            cikti.Dugme.Click += (s, e) => Kaydet(cikti);
            panel.Controls.Add(cikti.Dugme);
            _ciktilar.Add(cikti);
            return cikti;
        }

        private void DugmeleriGuncelle()
        {
            foreach (var cikti in _ciktilar)
                cikti.Dugme.Enabled = cikti.Hazir();
            // Axis shift depends on the alignment alone, not on the other files.
            _eksenDugmesi.Enabled = _landXml != null;
        }

        /// <summary>LandXML güzergahını okur (ilk güzergah alınır).</summary>
        internal void LandXmlYukle(string yol)
        {
            // If the file cannot be parsed this throws before any field is touched.
            _landXml = new DosyaDeserializer().XmlDeserializer<LandXML>(yol);
            _xmlYolu = yol;
            _xmlKutusu.Text = yol;
            var alignment = _landXml.Alignments?.Alignment;
            // Without horizontal geometry the model is cleared, which disables every
            // alignment-dependent output; the path stays in _xmlYolu for default save names.
            if (alignment?.CoordGeom?.Items == null)
            {
                _landXml = null;
                _guzergahBilgi.Text = "Dosyada güzergah (Alignment) yok.";
            }
            else
            {
                // Invariant formatting keeps the point decimal; a file with a profile but no cant
                // gives text like "name: km 0, 12 yatay eleman, 5 düşey eleman, dever yok".
                _guzergahBilgi.Text = alignment.name + ": km " + alignment.staStart.ToString(CultureInfo.InvariantCulture)
                    + ", " + alignment.CoordGeom.Items.Length + " yatay eleman"
                    + (alignment.Profile?.ProfAlign?.Items != null ? ", " + alignment.Profile.ProfAlign.Items.Length + " düşey eleman" : ", düşey yok")
                    + (alignment.Cant?.CantStation != null ? ", " + alignment.Cant.CantStation.Length + " dever istasyonu" : ", dever yok");
                // Seeds the km box with the alignment's start station.
                _eksenKm.Value = alignment.staStart;
            }
            // Clears a shift result that belonged to the previous alignment.
            _eksenSonuc.Text = "";
            DugmeleriGuncelle();
        }

        /// <summary>NCN nokta listesi: her satır "ad Y X Z ...".</summary>
        internal void NoktaDosyasiYukle(string yol)
        {
            _noktalar = SatirlariOku(yol, ' ', '\t', ';');
            _ncnKutusu.Text = yol;
            DugmeleriGuncelle();
        }

        /// <summary>Enkesit listesi: "$ENKLIST", her satırda km ve ad, "$SON".</summary>
        internal void KmListesiYukle(string yol)
        {
            _kmListesi = SatirlariOku(yol, ' ', '\t');
            _kmKutusu.Text = yol;
            DugmeleriGuncelle();
        }

        /// <summary>Tip kesit: DXF'teki LWPOLYLINE köşeleri (ofset, kırmızı kota göre yükseklik).</summary>
        internal void TipKesitYukle(string yol)
        {
            var dxf = new DXFDocument();
            dxf.Load(yol);
            _tipKesit = dxf;
            _dxfKutusu.Text = yol;
            DugmeleriGuncelle();
        }

        /// <summary>
        /// Each line becomes a string[] stored as Array, with runs of separators collapsed: "P1
        /// 100.5\t200" with space and tab gives ["P1","100.5","200"]. Lines that are blank or hold
        /// only separators are dropped, so list indexes can differ from file line numbers.
        /// </summary>
        private static List<Array> SatirlariOku(string yol, params char[] ayiricilar)
        {
            var satirlar = new List<Array>();
            foreach (string satir in File.ReadLines(yol, Encoding.Default))
            {
                string[] alanlar = satir.Split(ayiricilar, StringSplitOptions.RemoveEmptyEntries);
                if (alanlar.Length > 0) satirlar.Add(alanlar);
            }
            return satirlar;
        }

        private static string LandXmlMetni(LandXML landXml)
        {
            using (var yazici = new Utf8StringWriter())
            {
                // The serializer writes into the string writer, and ToString returns the whole XML
                // text.
                new XmlSerializer(typeof(LandXML)).Serialize(yazici, landXml);
                return yazici.ToString();
            }
        }

        /// <summary>
        /// Dönüştürücüler sayıları geçerli kültürle okuyup yazar; LandXML ve çıktılar nokta ondalıklı
        /// olduğundan dönüşüm değişmez kültürde yapılır.
        /// </summary>
        private static T DegismezKulturde<T>(Func<T> islem)
        {
            // Swaps the thread culture and restores it in finally, even when the operation throws.
            // Under a culture with a decimal comma, 12.5 formats as "12,5"; under the invariant
            // culture it is "12.5".
            var kultur = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                return islem();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = kultur;
            }
        }

        private void EksenKaydirmaHesapla()
        {
            double kaydirma = DegismezKulturde(() => EKSENkaydir.eksenkaydirGetir(_landXml, _eksenKm.Value));
            // Shown with four decimals, e.g. 1.23456 becomes "1.2346".
            _eksenSonuc.Text = "Eksen kaydırma: " + kaydirma.ToString("0.0000", CultureInfo.InvariantCulture) + " m";
        }

        /// <summary>Adı verilen çıktıyı üretip dosyaya yazar.</summary>
        internal void CiktiyiYaz(string ad, string dosyaYolu)
        {
            // First throws if no output has this name; Kaydet only passes names of existing
            // outputs.
            var cikti = _ciktilar.First(c => c.Ad == ad);
            // The generator gets the file name without folder or extension, e.g. "hat1" for a path
            // ending in "hat1.lis".
            string icerik = DegismezKulturde(() => cikti.Uret(Path.GetFileNameWithoutExtension(dosyaYolu)));
            // WriteAllBytes replaces any existing file, and GetBytes emits no byte-order mark, so
            // the file holds only the encoded text.
            File.WriteAllBytes(dosyaYolu, cikti.Kodlama.GetBytes(icerik));
        }

        private void Kaydet(Cikti cikti)
        {
            // The extension is taken from the last "*." in the filter: "Leica ALN (*.aln)|*.aln"
            // yields ".aln".
            string uzanti = cikti.Filtre.Substring(cikti.Filtre.LastIndexOf("*.", StringComparison.Ordinal) + 1);
            // The default name reuses the LandXML base name; with no LandXML ever chosen,
            // GetFileNameWithoutExtension(null) returns null and the default name is only the
            // extension.
            using (var dialog = new SaveFileDialog { Filter = cikti.Filtre, FileName = Path.GetFileNameWithoutExtension(_xmlYolu) + uzanti })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    CiktiyiYaz(cikti.Ad, dialog.FileName);
                }
                catch (Exception ex)
                {
                    // Errors thrown by the generator or the write are reported with the output's
                    // name, and the dialog stays open for another try.
                    MessageBox.Show(this, cikti.Ad + " oluşturulamadı: " + (ex.InnerException ?? ex).Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }
    }
}
