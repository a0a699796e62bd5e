/*
 * Converts object heights between orthometric and ellipsoidal by adding or subtracting a geoid
 * undulation N at each point. A dialog backed by KotCalmaPenceresi lets the user pick an
 * undulation surface, a fallback to a geoid model outside it, and which model to load, and it
 * previews N at the view centre. The choices become a JeoitDonusumAyari, from which a
 * KotCalmaIslemi is built. It walks the eligible objects, rewrites their Z values in place, and
 * counts converted points, misses and skipped surfaces for the closing report. Undo is recorded
 * only when something changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using XmlToValnetix.Cizim;
using XmlToValnetix.Projeksiyon;

namespace XmlToValnetix
{
    // Çizim ekranı: Hesap > Ortometrik Kottan Elipsoidal Kota / Elipsoidal Kottan Ortometrik Kota.
    // Her noktanın ondülasyonu (N) bir ondülasyon yüzeyinden ya da jeoit modelinden (TG-20, ISG) alınır:
    // h = H + N, H = h − N.
    public partial class CizimEkrani : Form
    {
        /// <summary>Çizimdeki (ya da seçili) objelerin ve yüzeylerin kotlarına ondülasyonu ekler (elipsoidale)
        /// ya da çıkarır (ortometriğe). Ondülasyon kaynağı pencerede seçilir.</summary>
        private void KotlariJeoitleDonustur(bool elipsoidale)
        {
            KomutuBitir();
            string baslik = elipsoidale ? "Ortometrik Kottan Elipsoidal Kota" : "Elipsoidal Kottan Ortometrik Kota";
            // Only surfaces that have triangles are offered as undulation surfaces, since N is
            // read from their triangles.
            List<YuzeyNesnesi> yuzeyler = cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>().Where(y => y.UcgenSayisi > 0).ToList();
            KotCalmaPenceresi pencere = new KotCalmaPenceresi
            {
                sistemVar = _aktifSistem != ProjeksiyonSistemi.Tanimsiz, sistem = _aktifSistem, dilim = _aktifDilim,
                merkezX = cizimPaneli1.Gorunum.OfsetX, merkezY = cizimPaneli1.Gorunum.OfsetY,
                inv = CultureInfo.InvariantCulture, baslik = baslik
            };
            // The active model is fetched up front. A failure only becomes text shown in the
            // dialog, so a conversion can still run from a surface alone.
            try { pencere.secilenModel = JeoitModeli.Etkin(out pencere.modelHatasi); }
            catch (Exception ex) { pencere.modelHatasi = ex.Message; }
            JeoitDonusumAyari ayar;
            using (OlcekliForm form = new OlcekliForm
            {
                Text = baslik, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, ClientSize = new Size(404, 324)
            })
            {
                pencere.form = form;
                pencere.yuzeyKutusu = new CheckBox { Text = "Ondülasyon yüzeyi (kotları N olan yüzey):", Location = new Point(12, 12), AutoSize = true, Enabled = yuzeyler.Count > 0 };
                pencere.yuzeyListesi = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(32, 36), Size = new Size(360, 21), DisplayMember = "Ad" };
                pencere.yuzeyListesi.Items.AddRange(yuzeyler.Cast<object>().ToArray());
                if (yuzeyler.Count > 0) pencere.yuzeyListesi.SelectedIndex = 0;
                pencere.disariKutusu = new CheckBox { Text = "Yüzeyin dışında jeoit modelini kullan", Location = new Point(32, 62), AutoSize = true, Checked = true };
                pencere.modelGrubu = new GroupBox { Text = "Jeoit modeli", Location = new Point(12, 88), Size = new Size(380, 98) };
                pencere.modelEtiketi = new Label { Location = new Point(10, 20), Size = new Size(360, 40) };
                Button dosyadan = new Button { Text = "ISG Dosyası Seç...", Location = new Point(10, 64), Size = new Size(130, 26) };
                Button yerlesik = new Button { Text = "Yerleşik TG-20", Location = new Point(146, 64), Size = new Size(110, 26) };
                pencere.modelGrubu.Controls.AddRange(new Control[] { pencere.modelEtiketi, dosyadan, yerlesik });
                // Selected-only is on by default only when something is selected. Skipping zero
                // heights is on by default.
                CheckBox yalnizSecili = new CheckBox { Text = "Yalnız seçili objeler", Location = new Point(12, 194), AutoSize = true, Checked = SeciliNesneler().Count > 0 };
                CheckBox sifirlariAtla = new CheckBox { Text = "Kotu 0 olan (kotsuz) noktaları atla", Location = new Point(12, 216), AutoSize = true, Checked = true };
                pencere.ornek = new Label { Location = new Point(12, 242), Size = new Size(380, 36) };
                // The OK button has no DialogResult. TamamTiklandi sets it after its check, so
                // pressing Enter through AcceptButton passes the same check.
                pencere.tamam = new Button { Text = "Dönüştür", Location = new Point(236, 286), Size = new Size(75, 26) };
                Button iptal = new Button { Text = "İptal", Location = new Point(317, 286), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
                form.Controls.AddRange(new Control[] { pencere.yuzeyKutusu, pencere.yuzeyListesi, pencere.disariKutusu, pencere.modelGrubu,
                    yalnizSecili, sifirlariAtla, pencere.ornek, pencere.tamam, iptal });
                form.AcceptButton = pencere.tamam;
                form.CancelButton = iptal;
                pencere.yuzeyKutusu.CheckedChanged += pencere.YuzeyKutusuDegisti;
                pencere.yuzeyListesi.SelectedIndexChanged += pencere.YuzeyListesiDegisti;
                pencere.disariKutusu.CheckedChanged += pencere.DisariKutusuDegisti;
                dosyadan.Click += pencere.DosyadanAc;
                yerlesik.Click += pencere.YerlesikYukle;
                pencere.tamam.Click += pencere.TamamTiklandi;
                // First refresh of enabled states, model text and preview before the dialog is
                // shown.
                pencere.Goster();
                if (form.ShowDialog(this) != DialogResult.OK) return;
                // The settings are read while the dialog's controls still exist, inside the using
                // block.
                ayar = new JeoitDonusumAyari
                {
                    OndulasyonYuzeyi = pencere.SeciliYuzey(), DisariModelle = pencere.disariKutusu.Checked, Model = pencere.secilenModel,
                    YalnizSecili = yalnizSecili.Checked, SifirlariAtla = sifirlariAtla.Checked
                };
            }

            KotCalmaIslemi islem = new KotCalmaIslemi
            {
                nIndeksi = ayar.OndulasyonYuzeyi != null ? BoykesitHesaplayici.Indeks(ayar.OndulasyonYuzeyi) : null,
                modelle = ayar.ModelKullanilir && ayar.Model != null && _aktifSistem != ProjeksiyonSistemi.Tanimsiz,
                sistem = _aktifSistem, dilim = _aktifDilim, model = ayar.Model, sifirlariAtla = ayar.SifirlariAtla,
                isaret = elipsoidale ? 1 : -1, nYuzeyi = ayar.OndulasyonYuzeyi, ayar = ayar,
                nEnKucuk = double.MaxValue, nEnBuyuk = double.MinValue
            };
            int degisen = 0;
            Cursor = Cursors.WaitCursor;
            try
            {
                // ToList fixes the list of eligible objects first; objects are changed in place,
                // and none are added or removed.
                foreach (CizimNesnesi nesne in cizimPaneli1.Nesneler.Where(islem.Uygun).ToList())
                    if (islem.NesneyiCal(nesne, false)) degisen++;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            // Notifications and undo happen only when something changed, so a run that converts
            // nothing leaves no empty undo step.
            if (degisen > 0)
            {
                cizimPaneli1.YuzeyDegistiBildir();
                cizimPaneli1.DegisiklikKaydet();
                ozellikGrid.Refresh();
                cizimPaneli1.Invalidate();
                BelgeyiDegisti();
            }
            List<string> rapor = new List<string>
            {
                degisen + " objede " + islem.noktaSayisi + " noktanın kotu " + (elipsoidale ? "elipsoidal" : "ortometrik") + " kota çevrildi ("
                    + islem.yuzeydenSayisi + " ondülasyon yüzeyinden, " + (islem.noktaSayisi - islem.yuzeydenSayisi) + " jeoit modelinden)."
            };
            // The N range is reported only when points were counted; otherwise it would still hold
            // the seed values.
            if (islem.noktaSayisi > 0)
                rapor.Add("N = " + islem.nEnKucuk.ToString("0.000", CultureInfo.InvariantCulture) + " – " + islem.nEnBuyuk.ToString("0.000", CultureInfo.InvariantCulture) + " m");
            if (islem.disarida > 0)
                rapor.Add(islem.disarida + " noktada ondülasyon bulunamadı (kaynakların kapsamı dışında); kotu değişmedi.");
            if (islem.tanimliYuzey > 0)
                rapor.Add(islem.tanimliYuzey + " yüzey tanımından yeniden oluşturulursa bu dönüşüm kaybolur.");
            if (islem.atlanan > 0)
                rapor.Add(islem.atlanan + " yüzey atlandı (hacim yüzeyi ya da blok içindeki yüzey).");
            MessageBox.Show(this, string.Join("\n\n", rapor), baslik, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        // ============================================================
        //  Kot çalma: noktalara ondülasyonun uygulanması
        // ============================================================

        private sealed class KotCalmaIslemi
        {
            /// <summary>
            /// Null when no undulation surface is chosen; Elev then goes straight to the model.
            /// </summary>
            public EnkesitHesaplayici.UcgenIndeksi nIndeksi;
            public bool modelle;
            public ProjeksiyonSistemi sistem;
            public DilimBilgisi? dilim;
            public JeoitModeli model;
            public bool sifirlariAtla;
            /// <summary>
            /// Counters for the report: points with no N found, converted points, points converted
            /// from the surface, skipped surfaces, changed surfaces, and changed surfaces that have
            /// a definition.
            /// </summary>
            public int disarida;
            public int noktaSayisi;
            public int yuzeydenSayisi;
            public double nEnKucuk;
            public double nEnBuyuk;
            public double isaret;
            public YuzeyNesnesi nYuzeyi;
            public int atlanan;
            public int yuzeySayisi;
            public int tanimliYuzey;
            public JeoitDonusumAyari ayar;

            // Bir x, y için ondülasyon: önce ondülasyon yüzeyi, sonra (izin varsa) jeoit modeli denenir.
            internal double Elev(double x, double y, out bool yuzeyden)
            {
                // The surface is tried first, and NaN from it means the point is outside the
                // surface. The model is used only if allowed and the point converts to geographic
                // coordinates; it takes longitude before latitude. NaN is returned when neither
                // source gives a value.
                yuzeyden = false;
                if (nIndeksi != null)
                {
                    double kot = nIndeksi.KotAl(x, y);
                    if (!double.IsNaN(kot)) { yuzeyden = true; return kot; }
                }
                if (!modelle || !KoordinatDonusturucu.Donustur(sistem, dilim, x, y, ProjeksiyonSistemi.Cografi, null, out double lat, out double lon))
                    return double.NaN;
                return model.Ondulasyon(lon, lat);
            }

            /// <summary>
            /// A NaN height is never converted. With sifirlariAtla, an exact 0 counts as having no
            /// height.
            /// </summary>
            internal bool Dene(double z) => !double.IsNaN(z) && !(sifirlariAtla && z == 0);

            /// <summary>
            /// NaN counts as outside and returns false. Any other value counts as a converted point
            /// and widens the N range.
            /// </summary>
            internal bool Sayac(double n, bool yuzeyden)
            {
                if (double.IsNaN(n)) { disarida++; return false; }
                noktaSayisi++;
                if (yuzeyden) yuzeydenSayisi++;
                if (n < nEnKucuk) nEnKucuk = n;
                if (n > nEnBuyuk) nEnBuyuk = n;
                return true;
            }

            /// <summary>
            /// yeni stays equal to z whenever the point is not converted.
            /// </summary>
            internal bool Kontrol(double x, double y, double z, out double yeni)
            {
                yeni = z;
                if (!Dene(z)) return false;
                double n = Elev(x, y, out bool yuzeyden);
                if (!Sayac(n, yuzeyden)) return false;
                yeni = z + isaret * n;
                return true;
            }

            internal bool NesneyiCal(CizimNesnesi nesne, bool blokta)
            {
                bool degisti = false;
                YuzeyNesnesi yuzey = nesne as YuzeyNesnesi;
                if (yuzey != null)
                {
                    // The undulation surface itself is never converted. Volume-source surfaces and
                    // surfaces inside blocks are counted as skipped.
                    if (yuzey == nYuzeyi) return false;
                    if (yuzey.HacimKaynagi != null || blokta)
                    {
                        atlanan++;
                        return false;
                    }
                    double[] ondulasyonlar = new double[yuzey.X.Count];
                    bool[] yuzeydenMi = new bool[yuzey.X.Count];
                    // The parallel loop only fills per-index arrays. Counters and Z are updated
                    // afterwards in a single-threaded loop, so the shared counters are never
                    // written concurrently.
                    Parallel.For(0, ondulasyonlar.Length, i =>
                    {
                        // Vertices with a null Nolar entry or a height that fails Dene get NaN
                        // without calling Elev.
                        ondulasyonlar[i] = yuzey.Nolar[i] != null && Dene(yuzey.Z[i])
                            ? Elev(yuzey.X[i], yuzey.Y[i], out yuzeydenMi[i])
                            : double.NaN;
                    });
                    for (int i = 0; i < ondulasyonlar.Length; i++)
                    {
                        // The same test is repeated here so that skipped vertices are not passed
                        // to Sayac, where their NaN would be counted as outside.
                        if (yuzey.Nolar[i] != null && Dene(yuzey.Z[i]) && Sayac(ondulasyonlar[i], yuzeydenMi[i]))
                        {
                            yuzey.Z[i] = yuzey.Z[i] + isaret * ondulasyonlar[i];
                            degisti = true;
                        }
                    }
                    if (degisti)
                    {
                        // KoordinatlarDegisti is called once, after all Z values are updated.
                        // Surfaces with a definition are counted because rebuilding them from that
                        // definition loses the conversion.
                        yuzey.KoordinatlarDegisti();
                        yuzeySayisi++;
                        if (yuzey.Tanim != null) tanimliYuzey++;
                    }
                    return degisti;
                }

                // Only the stored defining points of each object are converted. For example, a
                // circle and an arc move only their centre height, and a spiral moves its start,
                // end and PI heights.
                if (nesne is NoktaNesnesi nokta)
                {
                    if (Kontrol(nokta.X, nokta.Y, nokta.Z, out double z)) { nokta.Z = z; degisti = true; }
                }
                else if (nesne is CizgiNesnesi cizgi)
                {
                    if (Kontrol(cizgi.BaslangicX, cizgi.BaslangicY, cizgi.BaslangicZ, out double z1)) { cizgi.BaslangicZ = z1; degisti = true; }
                    if (Kontrol(cizgi.BitisX, cizgi.BitisY, cizgi.BitisZ, out double z2)) { cizgi.BitisZ = z2; degisti = true; }
                }
                else if (nesne is CokluDogruNesnesi coklu)
                {
                    foreach (CokluDogruKosesi kose in coklu.Koseler)
                    {
                        if (Kontrol(kose.X, kose.Y, kose.Z, out double z)) { kose.Z = z; degisti = true; }
                    }
                }
                else if (nesne is SplineNesnesi spline)
                {
                    foreach (SplineKontrolNoktasi k in spline.KontrolNoktalari)
                    {
                        if (Kontrol(k.X, k.Y, k.Z, out double z)) { k.Z = z; degisti = true; }
                    }
                    // Spline geometry is recomputed only if some control point changed.
                    if (degisti) spline.GeometriDegisti();
                }
                else if (nesne is DaireNesnesi daire)
                {
                    if (Kontrol(daire.MerkezX, daire.MerkezY, daire.MerkezZ, out double z)) { daire.MerkezZ = z; degisti = true; }
                }
                else if (nesne is YayNesnesi yay)
                {
                    if (Kontrol(yay.MerkezX, yay.MerkezY, yay.MerkezZ, out double z)) { yay.MerkezZ = z; degisti = true; }
                }
                else if (nesne is SpiralNesnesi spiral)
                {
                    if (Kontrol(spiral.BaslangicX, spiral.BaslangicY, spiral.BaslangicZ, out double z1)) { spiral.BaslangicZ = z1; degisti = true; }
                    if (Kontrol(spiral.BitisX, spiral.BitisY, spiral.BitisZ, out double z2)) { spiral.BitisZ = z2; degisti = true; }
                    if (Kontrol(spiral.PiX, spiral.PiY, spiral.PiZ, out double z3)) { spiral.PiZ = z3; degisti = true; }
                }
                else if (nesne is YaziNesnesi yazi)
                {
                    if (Kontrol(yazi.KonumX, yazi.KonumY, yazi.KonumZ, out double z)) { yazi.KonumZ = z; degisti = true; }
                }
                else if (nesne is BlokNesnesi blok)
                {
                    // Block items are converted recursively with blokta set, so any surface inside
                    // a block is skipped while other items are converted.
                    foreach (CizimNesnesi oge in blok.Ogeler)
                    {
                        degisti |= NesneyiCal(oge, true);
                    }
                }
                return degisti;
            }

            /// <summary>
            /// Every object qualifies unless YalnizSecili is set; then only selected ones do. Items
            /// inside a block follow their block.
            /// </summary>
            internal bool Uygun(CizimNesnesi n) => !ayar.YalnizSecili || n.Secili;
        }

        // ============================================================
        //  Kot çalma penceresi
        // ============================================================

        private sealed class KotCalmaPenceresi
        {
            public bool sistemVar;
            /// <summary>
            /// State shared by the dialog's event handlers. secilenModel is replaced by the file
            /// and built-in buttons, and its final value becomes the settings' model.
            /// </summary>
            public JeoitModeli secilenModel;
            public string modelHatasi;
            public double merkezX;
            public double merkezY;
            public ProjeksiyonSistemi sistem;
            public DilimBilgisi? dilim;
            public CultureInfo inv;
            public string baslik;
            public OlcekliForm form;
            public CheckBox yuzeyKutusu;
            public ComboBox yuzeyListesi;
            public CheckBox disariKutusu;
            public GroupBox modelGrubu;
            public Label modelEtiketi;
            public Label ornek;
            public Button tamam;

            internal YuzeyNesnesi SeciliYuzey()
            {
                // An unchecked surface box means no surface, even if the list still has one
                // selected.
                if (!yuzeyKutusu.Checked) return null;
                return yuzeyListesi.SelectedItem as YuzeyNesnesi;
            }

            internal void Goster()
            {
                // The surface list and the outside option work only with the surface box checked.
                // The model group is enabled when the model may be used (no surface, or the
                // outside fallback on) and a projection is set.
                yuzeyListesi.Enabled = disariKutusu.Enabled = yuzeyKutusu.Checked;
                bool modelleAcik = !yuzeyKutusu.Checked || disariKutusu.Checked;
                modelGrubu.Enabled = modelleAcik && sistemVar;
                if (!sistemVar) modelEtiketi.Text = "Koordinat sistemi tanımsız: jeoit modeli kullanılamaz (yalnızca ondülasyon yüzeyi).";
                else if (secilenModel == null) modelEtiketi.Text = modelHatasi ?? "Jeoit modeli yok.";
                else modelEtiketi.Text = secilenModel?.ToString() + "\n" + (secilenModel.Dosya ?? "Yerleşik (HGM, CC BY 4.0)");

                YuzeyNesnesi aday = SeciliYuzey();
                // The preview follows the same order as Elev: the surface first, then the model if
                // allowed and the view centre converts to geographic coordinates.
                double v = aday != null ? BoykesitHesaplayici.Indeks(aday).KotAl(merkezX, merkezY) : double.NaN;
                string kaynak = "ondülasyon yüzeyinden";
                if (double.IsNaN(v) && modelleAcik && sistemVar && secilenModel != null
                    && KoordinatDonusturucu.Donustur(sistem, dilim, merkezX, merkezY, ProjeksiyonSistemi.Cografi, null, out double lat, out double lon))
                {
                    v = secilenModel.Ondulasyon(lon, lat);
                    kaynak = secilenModel.Ad + " modelinden";
                }
                ornek.Text = double.IsNaN(v)
                    ? "Görünümün ortasında ondülasyon bulunamadı (seçilen kaynakların kapsamı dışında)."
                    : "Görünümün ortasında N = " + v.ToString("0.000", inv) + " m (" + kaynak + ")";
                if (aday != null)
                {
                    // The surface's own height range is shown because its heights are meant to be
                    // N values.
                    ornek.Text += "\nYüzeydeki N aralığı: " + aday.EnDusukKot.ToString("0.000", inv) + " – " + aday.EnYuksekKot.ToString("0.000", inv) + " m";
                }
                // Conversion is possible with a surface, or with a projection and a loaded model.
                tamam.Enabled = aday != null || (sistemVar && secilenModel != null);
            }

            internal void YuzeyKutusuDegisti(object s, EventArgs e) => Goster();

            internal void YuzeyListesiDegisti(object s, EventArgs e) => Goster();

            internal void DisariKutusuDegisti(object s, EventArgs e) => Goster();

            internal void DosyadanAc(object s, EventArgs e)
            {
                using (OpenFileDialog ofd = new OpenFileDialog { Title = "Jeoit Grid Dosyası (ISG 2.0)", Filter = "ISG jeoit ızgarası (*.isg)|*.isg|Bütün dosyalar (*.*)|*.*" })
                {
                    if (ofd.ShowDialog(form) != DialogResult.OK) return;
                    try
                    {
                        // A file that fails to load leaves the previous model in place and shows
                        // the error.
                        secilenModel = JeoitModeli.DosyaAyarla(ofd.FileName);
                        Goster();
                    }
                    catch (Exception ex) { MessageBox.Show(form, "Dosya okunamadı: " + ex.Message, baslik, MessageBoxButtons.OK, MessageBoxIcon.Error); }
                }
            }

            internal void YerlesikYukle(object s, EventArgs e)
            {
                // A null path is this button's built-in choice; on failure the previous model is
                // kept.
                try { secilenModel = JeoitModeli.DosyaAyarla(null); Goster(); }
                catch (Exception ex) { MessageBox.Show(form, ex.Message, baslik, MessageBoxButtons.OK, MessageBoxIcon.Error); }
            }

            internal void TamamTiklandi(object s, EventArgs e)
            {
                YuzeyNesnesi t = SeciliYuzey();
                // A surface with any height below −120 m or above 120 m is queried as unlikely to
                // hold N values. For example, a terrain surface at 850 m triggers the question,
                // and answering No keeps the dialog open.
                if (t != null && (t.EnDusukKot < -120 || t.EnYuksekKot > 120))
                {
                    if (MessageBox.Show(form, "Seçilen yüzeyin kotları (" + t.EnDusukKot.ToString("0.000", inv) + " – " + t.EnYuksekKot.ToString("0.000", inv) +
                        " m) ondülasyon değeri gibi görünmüyor.\n\nYine de bu yüzeyle dönüştürülsün mü?", baslik, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
                }

                // Setting DialogResult closes the modal dialog with OK.
                form.DialogResult = DialogResult.OK;
            }
        }
    }
}
