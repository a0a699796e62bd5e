using netDxf;
using XmlToValnetix.Cizim;
using XmlToValnetix.Projeksiyon;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace XmlToValnetix
{
    /// <summary>
    /// XML kesit verisi + DWG şablonunun bindirildiği çizim ekranı.
    /// </summary>
    public partial class CizimEkrani : Form
    {
        // ============================================================
        //  Kot çalma: noktalara ondülasyonun uygulanması
        // ============================================================

        private sealed class KotCalmaIslemi
        {
            public EnkesitHesaplayici.UcgenIndeksi nIndeksi;
            public bool modelle;
            public ProjeksiyonSistemi sistem;
            public DilimBilgisi? dilim;
            public JeoitModeli model;
            public bool sifirlariAtla;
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

            internal bool Dene(double z) => !double.IsNaN(z) && !(sifirlariAtla && z == 0);

            internal bool Sayac(double n, bool yuzeyden)
            {
                if (double.IsNaN(n)) { disarida++; return false; }
                noktaSayisi++;
                if (yuzeyden) yuzeydenSayisi++;
                if (n < nEnKucuk) nEnKucuk = n;
                if (n > nEnBuyuk) nEnBuyuk = n;
                return true;
            }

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
                    if (yuzey == nYuzeyi) return false;
                    if (yuzey.HacimKaynagi != null || blokta)
                    {
                        atlanan++;
                        return false;
                    }
                    double[] ondulasyonlar = new double[yuzey.X.Count];
                    bool[] yuzeydenMi = new bool[yuzey.X.Count];
                    Parallel.For(0, ondulasyonlar.Length, i =>
                    {
                        ondulasyonlar[i] = yuzey.Nolar[i] != null && Dene(yuzey.Z[i])
                            ? Elev(yuzey.X[i], yuzey.Y[i], out yuzeydenMi[i])
                            : double.NaN;
                    });
                    for (int i = 0; i < ondulasyonlar.Length; i++)
                    {
                        if (yuzey.Nolar[i] != null && Dene(yuzey.Z[i]) && Sayac(ondulasyonlar[i], yuzeydenMi[i]))
                        {
                            yuzey.Z[i] = yuzey.Z[i] + isaret * ondulasyonlar[i];
                            degisti = true;
                        }
                    }
                    if (degisti)
                    {
                        yuzey.KoordinatlarDegisti();
                        yuzeySayisi++;
                        if (yuzey.Tanim != null) tanimliYuzey++;
                    }
                    return degisti;
                }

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
                    foreach (CizimNesnesi oge in blok.Ogeler)
                    {
                        degisti |= NesneyiCal(oge, true);
                    }
                }
                return degisti;
            }

            internal bool Uygun(CizimNesnesi n) => !ayar.YalnizSecili || n.Secili;
        }

        // ============================================================
        //  Kot çalma penceresi
        // ============================================================

        private sealed class KotCalmaPenceresi
        {
            public bool sistemVar;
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
                if (!yuzeyKutusu.Checked) return null;
                return yuzeyListesi.SelectedItem as YuzeyNesnesi;
            }

            internal void Goster()
            {
                yuzeyListesi.Enabled = disariKutusu.Enabled = yuzeyKutusu.Checked;
                bool modelleAcik = !yuzeyKutusu.Checked || disariKutusu.Checked;
                modelGrubu.Enabled = modelleAcik && sistemVar;
                if (!sistemVar) modelEtiketi.Text = "Koordinat sistemi tanımsız: jeoit modeli kullanılamaz (yalnızca ondülasyon yüzeyi).";
                else if (secilenModel == null) modelEtiketi.Text = modelHatasi ?? "Jeoit modeli yok.";
                else modelEtiketi.Text = secilenModel?.ToString() + "\n" + (secilenModel.Dosya ?? "Yerleşik (HGM, CC BY 4.0)");

                YuzeyNesnesi aday = SeciliYuzey();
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
                    ornek.Text += "\nYüzeydeki N aralığı: " + aday.EnDusukKot.ToString("0.000", inv) + " – " + aday.EnYuksekKot.ToString("0.000", inv) + " m";
                }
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
                        secilenModel = JeoitModeli.DosyaAyarla(ofd.FileName);
                        Goster();
                    }
                    catch (Exception ex) { MessageBox.Show(form, "Dosya okunamadı: " + ex.Message, baslik, MessageBoxButtons.OK, MessageBoxIcon.Error); }
                }
            }

            internal void YerlesikYukle(object s, EventArgs e)
            {
                try { secilenModel = JeoitModeli.DosyaAyarla(null); Goster(); }
                catch (Exception ex) { MessageBox.Show(form, ex.Message, baslik, MessageBoxButtons.OK, MessageBoxIcon.Error); }
            }

            internal void TamamTiklandi(object s, EventArgs e)
            {
                YuzeyNesnesi t = SeciliYuzey();
                if (t != null && (t.EnDusukKot < -120 || t.EnYuksekKot > 120))
                {
                    if (MessageBox.Show(form, "Seçilen yüzeyin kotları (" + t.EnDusukKot.ToString("0.000", inv) + " – " + t.EnYuksekKot.ToString("0.000", inv) +
                        " m) ondülasyon değeri gibi görünmüyor.\n\nYine de bu yüzeyle dönüştürülsün mü?", baslik, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
                }

                form.DialogResult = DialogResult.OK;
            }
        }

        // ============================================================
        //  Renklere göre ad listesi
        // ============================================================

        private sealed class RenkAdlari
        {
            public Dictionary<int, List<string>> adlar;
            public Dictionary<int, Color> renkler;

            internal void Ekle(Color renk, string ad)
            {
                int anahtar = Color.FromArgb(255, renk).ToArgb();
                if (!adlar.TryGetValue(anahtar, out List<string> liste))
                {
                    adlar[anahtar] = liste = new List<string>();
                    renkler[anahtar] = Color.FromArgb(255, renk);
                }
                if (!liste.Contains(ad)) liste.Add(ad);
            }

            internal KeyValuePair<Color, string> Ozetle(KeyValuePair<int, List<string>> k)
            {
                return new KeyValuePair<Color, string>(renkler[k.Key], string.Join(", ", k.Value.Take(6)) + (k.Value.Count > 6 ? ", ..." : ""));
            }
        }

        // ============================================================
        //  Nokta yakalama menüsü
        // ============================================================

        private sealed class YakalamaMenusu
        {
            public ToolStripButton[] dugmeler;
            public ToolStripDropDownButton osec;
            public ToolStripDropDownMenu menu;
            public CizimEkrani ekran;

            internal void DurumuGuncelle()
            {
                List<string> acik = dugmeler.Where(d => d.Checked).Select(d => d.Text).ToList();
                osec.Font = new Font(osec.Font, acik.Count > 0 ? FontStyle.Bold : FontStyle.Regular);
                osec.ToolTipText = "Nokta yakalama: " + (acik.Count > 0 ? string.Join(", ", acik) : "kapalı");
            }

            internal void OgeEkle(ToolStripButton dugme, YakalamaModu mod, string aciklama)
            {
                ToolStripMenuItem oge = new ToolStripMenuItem(aciklama) { Image = CizimPaneli.YakalamaSimgesi(mod), CheckOnClick = true, Checked = dugme.Checked };
                oge.CheckedChanged += delegate { dugme.Checked = oge.Checked; };
                dugme.CheckedChanged += delegate
                {
                    oge.Checked = dugme.Checked;
                    DurumuGuncelle();
                };
                menu.Items.Add(oge);
            }

            internal void TumunuAc(object s, EventArgs e)
            {
                foreach (ToolStripButton d in dugmeler) d.Checked = true;
            }

            internal void TumunuKapat(object s, EventArgs e)
            {
                foreach (ToolStripButton d in dugmeler) d.Checked = false;
            }

            internal void MenuKapandi(object s, ToolStripDropDownClosedEventArgs e)
            {
                if (e.CloseReason == ToolStripDropDownCloseReason.AppClicked
                    && ekran.cizimPaneli1.ClientRectangle.Contains(ekran.cizimPaneli1.PointToClient(Cursor.Position)))
                {
                    ekran.cizimPaneli1.SiradakiTiklamayiYoksay();
                }
            }
        }

        // ============================================================
        //  Dikey mod düğmesi
        // ============================================================

        private sealed class DikeyModDugmesi
        {
            public ToolStripButton dik;
            public EventHandler degisti;

            internal void Guncelle()
            {
                dik.Checked = CizimPaneli.DikeyMod;
                dik.Font = new Font(dik.Font, dik.Checked ? FontStyle.Bold : FontStyle.Regular);
            }

            internal void DugmeDegisti(object s, EventArgs e)
            {
                CizimPaneli.DikeyMod = dik.Checked;
                Guncelle();
            }

            internal void ModDegisti(object s, EventArgs e) => Guncelle();

            internal void FormKapandi(object s, FormClosedEventArgs e)
            {
                CizimPaneli.DikeyModDegisti -= degisti;
            }
        }

        // ============================================================
        //  Yüzey eğri (kontur) paneli
        // ============================================================

        private sealed class EgriPaneli
        {
            public CizimEkrani ekran;
            public Panel panel;

            internal void StilKutusuDegisti(object s, EventArgs e)
            {
                if (ekran._egriPaneliDolduruluyor || ekran._seciliYuzey == null) return;
                YuzeyStili stil = ekran._yuzeyStiliKutusu.SelectedItem as YuzeyStili;
                if (stil == null || stil == ekran._seciliYuzey.Stil) return;
                ekran._seciliYuzey.Stil = stil;
                ekran.EgriPaneliniDoldur();
                ekran.ozellikGrid.Refresh();
                ekran.cizimPaneli1.Invalidate();
            }

            internal void StiliDuzenle(object s, EventArgs e)
            {
                ekran.YuzeyStiliniDuzenle(ekran._seciliYuzey?.Stil);
            }

            internal void OzellikleriAc(object s, EventArgs e)
            {
                ekran.YuzeyOzellikleriniAc(ekran._seciliYuzey, null);
            }

            internal void SatirEkle(string ad, int ust, Func<YuzeyStili, bool> goster, Func<YuzeyStili, double> aralik,
                Func<YuzeyStili, Color> renk, Action<YuzeyStili, bool, double, Color> uygula)
            {
                CheckBox gosterKutusu = new CheckBox { Text = ad, Location = new Point(8, ust + 2), Size = new Size(92, 20) };
                TextBox aralikKutusu = new TextBox { Location = new Point(104, ust), Size = new Size(56, 20), TextAlign = HorizontalAlignment.Right };
                Label birim = new Label { Text = "m", Location = new Point(163, ust + 3), AutoSize = true };
                Button renkDugmesi = new Button { FlatStyle = FlatStyle.Flat, Location = new Point(186, ust - 1), Size = new Size(62, 22) };
                double gecerliAralik = 1;

                void Uygula()
                {
                    if (ekran._egriPaneliDolduruluyor || ekran._seciliYuzey?.Stil == null) return;
                    if (double.TryParse(aralikKutusu.Text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double yeni) && yeni > 0)
                        gecerliAralik = yeni;
                    aralikKutusu.Text = gecerliAralik.ToString("0.###", CultureInfo.InvariantCulture);
                    uygula(ekran._seciliYuzey.Stil, gosterKutusu.Checked, gecerliAralik, renkDugmesi.BackColor);
                    ekran._seciliYuzey.Stil.Degisti();
                    ekran.cizimPaneli1.Invalidate();
                }

                ekran._egriSatirlari.Add(stil =>
                {
                    gosterKutusu.Checked = goster(stil);
                    gecerliAralik = aralik(stil);
                    aralikKutusu.Text = gecerliAralik.ToString("0.###", CultureInfo.InvariantCulture);
                    renkDugmesi.BackColor = renk(stil);
                });
                gosterKutusu.CheckedChanged += delegate { Uygula(); };
                aralikKutusu.Leave += delegate { Uygula(); };
                aralikKutusu.KeyDown += (s, e) =>
                {
                    if (e.KeyCode != Keys.Return) return;
                    Uygula();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                };
                renkDugmesi.Click += delegate
                {
                    using (ColorDialog cd = new ColorDialog { Color = renkDugmesi.BackColor, FullOpen = true })
                    {
                        if (cd.ShowDialog(ekran) != DialogResult.OK) return;
                        renkDugmesi.BackColor = cd.Color;
                        Uygula();
                    }
                };
                panel.Controls.AddRange(new Control[] { gosterKutusu, aralikKutusu, birim, renkDugmesi });
            }
        }

        // ============================================================
        //  Yüzey düzenleme düğmeleri
        // ============================================================

        private sealed class YuzeyDugmeleri
        {
            public TableLayoutPanel dugmeler;
            public CizimEkrani ekran;

            internal void DugmeEkle(string metin, EventHandler tiklama)
            {
                Button dugme = new Button { Text = metin, Dock = DockStyle.Fill, Margin = new Padding(2) };
                dugme.Click += tiklama;
                dugmeler.Controls.Add(dugme);
            }

            internal void GeriAl(object s, EventArgs e)
            {
                if (ekran._seciliYuzey != null) ekran.YuzeyDuzenlemesiniGeriAl(ekran._seciliYuzey);
            }
        }

        private sealed class YuzeyAracDugmesi
        {
            public CizimAraci arac;
            public YuzeyDugmeleri dugmeGrubu;

            internal void Tiklandi(object s, EventArgs e)
            {
                if (dugmeGrubu.ekran._seciliYuzey != null)
                    dugmeGrubu.ekran.YuzeyAraciniBaslat(dugmeGrubu.ekran._seciliYuzey, arac);
            }
        }

        // ============================================================
        //  Koordinat sistemi değişimi
        // ============================================================

        private sealed class SistemDonusumu
        {
            public ProjeksiyonSistemi eskiSistem;
            public DilimBilgisi? eskiDilim;
            public ProjeksiyonSistemi yeniSistem;
            public DilimBilgisi? yeniDilim;
            public List<CizimNesnesi> islenecekler;

            internal bool Donustur(double x, double y, out double yeniX, out double yeniY)
            {
                return KoordinatDonusturucu.Donustur(eskiSistem, eskiDilim, x, y, yeniSistem, yeniDilim, out yeniX, out yeniY);
            }

            internal bool YerelDonustur(double x, double y, out double yeniX, out double yeniY, out double donus, out double olcek)
            {
                return YerelDonusum(eskiSistem, eskiDilim, yeniSistem, yeniDilim, x, y, out yeniX, out yeniY, out donus, out olcek);
            }

            internal void Topla(CizimNesnesi n)
            {
                islenecekler.Add(n);
                if (n is BlokNesnesi blok)
                {
                    foreach (CizimNesnesi oge in blok.Ogeler) Topla(oge);
                }
            }
        }

        // ============================================================
        //  DWG'nin arka planda okunması
        // ============================================================

        private sealed class DwgOkuma
        {
            public string dosya;
            public DxfDocument sonuc;
            public ExceptionDispatchInfo hata;
            public OlcekliForm bekleme;

            internal async void Basla(object s, EventArgs e)
            {
                try
                {
                    sonuc = await Task.Run(() => DwgOkuyucu.Oku(dosya));
                }
                catch (Exception ex)
                {
                    hata = ExceptionDispatchInfo.Capture(ex);
                }
                bekleme.Close();
            }
        }

        // ============================================================
        //  Güzergah stillerinin uygulanması
        // ============================================================

        private sealed class GuzergahStilUygulama
        {
            public List<CizimStili> stiller;
            public List<GuzergahNesnesi> secili;
            public CizimEkrani ekran;

            internal void StilUygula(GuzergahStili stil, IEnumerable<GuzergahNesnesi> guzergahlar)
            {
                List<GuzergahNesnesi> liste = guzergahlar.ToList();
                if (stil == null || liste.Count == 0) return;
                foreach (GuzergahNesnesi g in liste) g.Stil = stil;
                ekran.cizimPaneli1.DegisiklikKaydet();
                ekran.StillerDegisti();
            }
        }
    }
}
