/*
 * Builds the surface-editing panel and connects the drawing form's menu, toolbar and property-grid
 * handlers to cizimPaneli1. Most handlers either set its active tool, or add loaded objects to its
 * Nesneler list and then refit the view and repaint. Changing the coordinate system can rewrite
 * every object in place: CizimiDonustur moves anchor points with KesitKoordinatDonusturucu and
 * uses the local rotation and scale from YerelDonusum to adjust angles, radii, lengths and text
 * heights. Surface loaders read LandXML, DXF or point files, drop unusable results and pass the
 * rest to YuzeyleriCizimeEkle. The form keeps _aktifSistem and _aktifDilim as the current system,
 * and the conversion reads them as its source before they are overwritten.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;
using XmlToValnetix.Projeksiyon;
using KesitKoordinatDonusturucu = XmlToValnetix.Projeksiyon.KoordinatDonusturucu;

namespace XmlToValnetix
{
    public partial class CizimEkrani : Form
    {
        /// <summary>
        /// Özellikler panelinin altına ayrı bir Yüzey Düzenle paneli ekler. Her düğme
        /// ilgili düzenleme komutunu başlatır.
        /// </summary>
        private void YuzeyDuzenlePaneliniOlustur()
        {
            // The panel starts hidden; its height of 196 leaves 48 pixels for the hint label below
            // the 24-pixel title and the 124-pixel button grid.
            _yuzeyDuzenlePaneli = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 196,
                Visible = false,
            };

            // Reusing the font of the properties title keeps both panel headings alike.
            Label baslik = new Label
            {
                Text = "Yüzey Düzenle",
                Dock = DockStyle.Top,
                Height = 24,
                Padding = new Padding(6, 4, 0, 4),
                Font = ozelliklerBaslikLabel.Font,
            };

            TableLayoutPanel dugmeler = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = 124,
                ColumnCount = 2,
                RowCount = 4,
                Padding = new Padding(4, 0, 4, 0),
            };
            // Two equal columns and four equal rows give eight cells, and the buttons fill them in
            // the order they are added.
            dugmeler.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            dugmeler.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            for (int i = 0; i < 4; i++)
            {
                dugmeler.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            }

            // Only commands that carry a tool become buttons; each click starts that tool on the
            // selected surface, and with no surface selected the click does nothing.
            foreach (YuzeyDuzenleKomutu komut in YuzeyDuzenleKomutlari.Where(k => k.Arac != null))
            {
                // Copying the tool into a local declared inside the loop gives each lambda its own
                // value rather than a shared one.
                CizimAraci arac = komut.Arac.Value;
                YuzeyDuzenleDugmesiEkle(dugmeler, komut.Metin,
                    (sender, e) => { if (_seciliYuzey != null) YuzeyAraciniBaslat(_seciliYuzey, arac); });
            }

            // Undo is added after the command buttons, so it takes the next free cell.
            YuzeyDuzenleDugmesiEkle(dugmeler, "Geri Al",
                (sender, e) => { if (_seciliYuzey != null) YuzeyDuzenlemesiniGeriAl(_seciliYuzey); });

            _yuzeyDuzenleIpucuLabel = new Label
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(6, 4, 6, 0),
                ForeColor = SystemColors.GrayText,
            };

            // Docking is resolved from the last-added control back, so the Fill hint label is
            // added first and the title, added last, ends up at the very top with the grid beneath
            // it.
            _yuzeyDuzenlePaneli.Controls.Add(_yuzeyDuzenleIpucuLabel);
            _yuzeyDuzenlePaneli.Controls.Add(dugmeler);
            _yuzeyDuzenlePaneli.Controls.Add(baslik);

            ozelliklerPaneli.Controls.Add(_yuzeyDuzenlePaneli);

            // Starting from the select tool shows the general hint until a command is chosen.
            YuzeyDuzenleIpucunuGuncelle(CizimAraci.Sec);
        }

        private void YuzeyDuzenleDugmesiEkle(TableLayoutPanel dugmeler, string metin, EventHandler tiklandi)
        {
            Button dugme = new Button
            {
                Text = metin,
                Dock = DockStyle.Fill,
                Margin = new Padding(2),
            };
            dugme.Click += tiklandi;
            dugmeler.Controls.Add(dugme);
        }

        /// <summary>
        /// Any tool without its own case, including the select tool, falls through to the default
        /// text about choosing a surface and leaving a command.
        /// </summary>
        private void YuzeyDuzenleIpucunuGuncelle(CizimAraci arac)
        {
            switch (arac)
            {
                case CizimAraci.YuzeyCizgiEkle:
                    _yuzeyDuzenleIpucuLabel.Text = "Çizgi Ekle: çizginin iki ucundaki noktaları sırayla tıklayın.";
                    break;
                case CizimAraci.YuzeyCizgiSil:
                    _yuzeyDuzenleIpucuLabel.Text = "Çizgi Sil: silinecek çizgiyi tıklayın.";
                    break;
                case CizimAraci.YuzeyUcgenDondur:
                    _yuzeyDuzenleIpucuLabel.Text = "Üçgen Döndür: iki üçgenin ortak kenarını tıklayın.";
                    break;
                case CizimAraci.YuzeyNoktaEkle:
                    _yuzeyDuzenleIpucuLabel.Text = "Nokta Ekle: noktanın yerini tıklayın.";
                    break;
                case CizimAraci.YuzeyNoktaSil:
                    _yuzeyDuzenleIpucuLabel.Text = "Nokta Sil: silinecek noktayı tıklayın.";
                    break;
                case CizimAraci.YuzeyNoktaDuzelt:
                    _yuzeyDuzenleIpucuLabel.Text = "Nokta Düzelt: düzeltilecek noktayı tıklayın.";
                    break;
                case CizimAraci.YuzeyNoktaTasi:
                    _yuzeyDuzenleIpucuLabel.Text = "Nokta Taşı: önce noktayı, sonra yeni yerini tıklayın.";
                    break;
                default:
                    _yuzeyDuzenleIpucuLabel.Text = "Bir yüzey seçip komut verin. Sağ tık ya da Esc komuttan çıkar.";
                    break;
            }
        }

        private void CizimPaneli1_FareKonumuDegisti(object? sender, PointF dunyaKonumu)
        {
            // World coordinates are shown to three decimals, so an X of 1234.5 appears as
            // 1234.500.
            konumDurumLabel!.Text = $"X: {dunyaKonumu.X:0.000}   Y: {dunyaKonumu.Y:0.000}";
        }

        private void koordinatSistemiLabel_Click(object? sender, EventArgs e)
        {
            using KoordinatSistemiForm form = new KoordinatSistemiForm(_aktifSistem, _aktifDilim);
            // Cancelling the dialog leaves the system, the zone and the drawing untouched.
            if (form.ShowDialog(this) != DialogResult.OK)
                return;

            ProjeksiyonSistemi yeniSistem = form.SecilenSistem;
            DilimBilgisi? yeniDilim = form.SecilenDilim;

            // Daha önce bir sistem seçilmişse kullanıcıya
            // "dönüştür mü, etiketi mi değiştir mi" sor.
            bool sistemDegisti = yeniSistem != _aktifSistem || !Equals(yeniDilim, _aktifDilim);
            // The convert-or-relabel question is asked only when the system or zone actually
            // changed and neither side is Tanimsiz; a move to or from Tanimsiz only relabels.
            // Equals on the nullable zones treats two nulls as equal.
            if (sistemDegisti
                && _aktifSistem != ProjeksiyonSistemi.Tanimsiz
                && yeniSistem != ProjeksiyonSistemi.Tanimsiz)
            {
                DialogResult cevap = MessageBox.Show(
                    "Koordinat sistemi değişti.\n\n" +
                    "Evet: çizimdeki mevcut koordinatlar yeni sisteme dönüştürülür.\n" +
                    "Hayır: koordinatlar aynı kalır, sadece sistem etiketi değişir.",
                    "Koordinat Sistemi Değişti",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);

                // Conversion runs before the fields below are overwritten, with the old system and
                // zone as its source; answering No keeps every coordinate as it is.
                if (cevap == DialogResult.Yes)
                    CizimiDonustur(_aktifSistem, _aktifDilim, yeniSistem, yeniDilim);
            }

            // Whenever the dialog was confirmed, the new system becomes active, whether or not any
            // geometry was converted.
            _aktifSistem = yeniSistem;
            _aktifDilim = yeniDilim;
            koordinatSistemiLabel!.Text = ProjeksiyonBilgisi.TamAdGetir(_aktifSistem, _aktifDilim);
        }

        /// <summary>
        /// Bir noktayı eski sistemden yeni sisteme dönüştürür; o noktadaki yerel
        /// dönüş açısını (radyan) ve ölçeği de verir.
        /// </summary>
        private static bool YerelDonusum(ProjeksiyonSistemi eskiSistem, DilimBilgisi? eskiDilim,
            ProjeksiyonSistemi yeniSistem, DilimBilgisi? yeniDilim,
            double x, double y, out double yeniX, out double yeniY,
            out double donus, out double olcek)
        {
            // These defaults of zero rotation and unit scale stay in force if the probe below
            // fails, so the call still succeeds on the main point alone.
            donus = 0;
            olcek = 1;
            // If the point itself cannot be converted, the method returns false and every caller
            // in this file leaves that value unchanged.
            if (!KesitKoordinatDonusturucu.Donustur(eskiSistem, eskiDilim, x, y,
                    yeniSistem, yeniDilim, out yeniX, out yeniY))
                return false;

            // The probe step is 0.0001 when ProjeksiyonBilgisi.CografiMi reports the old system as
            // geographic and 10 otherwise, and the scale below is divided by this same step.
            double h = ProjeksiyonBilgisi.CografiMi(eskiSistem) ? 0.0001 : 10.0;
            if (KesitKoordinatDonusturucu.Donustur(eskiSistem, eskiDilim, x + h, y,
                    yeniSistem, yeniDilim, out double ileriX, out double ileriY))
            {
                // Rotation and scale come from where a point one step h further along old X lands:
                // with h = 10 and a displacement of (6, 8), rotation is atan2(8, 6) ≈ 0.927 rad
                // and scale is 10 / 10 = 1.
                donus = Math.Atan2(ileriY - yeniY, ileriX - yeniX);
                olcek = Math.Sqrt((ileriX - yeniX) * (ileriX - yeniX)
                    + (ileriY - yeniY) * (ileriY - yeniY)) / h;
            }
            return true;
        }

        /// <summary>
        /// Çizimdeki tüm geometri objelerini eski sistemden yeni sisteme dönüştürür.
        /// Çizgi/daire/spline kontrol noktaları ve noktalar dünya koordinatı üzerinden
        /// (X/Y) çevrilir; yazıların döndürme/ölçeği değişimin ölçeğinden türetilir.
        /// </summary>
        private void CizimiDonustur(ProjeksiyonSistemi eskiSistem, DilimBilgisi? eskiDilim,
            ProjeksiyonSistemi yeniSistem, DilimBilgisi? yeniDilim)
        {
            // These local functions fix the old and new systems so every case below passes only
            // coordinates; YerelDonusumIslevi also serves as the per-point callback for routes.
            bool YerelDonusumIslevi(double x, double y, out double yX, out double yY, out double donus, out double olcek)
                => YerelDonusum(eskiSistem, eskiDilim, yeniSistem, yeniDilim, x, y, out yX, out yY, out donus, out olcek);

            bool TekNoktaIslevi(double x, double y, out double yX, out double yY)
                => KesitKoordinatDonusturucu.Donustur(eskiSistem, eskiDilim, x, y,
                    yeniSistem, yeniDilim, out yX, out yY);

            // basarisiz counts only routes that fail and objects of unhandled types; in the other
            // cases a single failed point conversion leaves that point where it was and is not
            // counted.
            int basarisiz = 0;
            // Objeler önce bir listeye toplanır, sonra dönüştürülür.
            List<CizimNesnesi> islenecekler = new List<CizimNesnesi>();
            // TopluTara fills islenecekler from each object in the drawing before any coordinate
            // is changed.
            foreach (CizimNesnesi nesne in cizimPaneli1.Nesneler)
                TopluTara(nesne, islenecekler);

            foreach (CizimNesnesi nesne in islenecekler)
            {
                // Cases are matched in order, so an object that fits an earlier type pattern never
                // reaches a later one.
                switch (nesne)
                {
                    case CokluDogruNesnesi cokgen:
                        // Each vertex is converted on its own, so a vertex that fails stays in the
                        // old system while its neighbours move.
                        foreach (CokluDogruKosesi kose in cokgen.Koseler)
                        {
                            if (TekNoktaIslevi(kose.X, kose.Y, out double kX, out double kY))
                            {
                                kose.X = kX;
                                kose.Y = kY;
                            }
                        }
                        break;
                    case SplineNesnesi spline:
                        foreach (SplineKontrolNoktasi kontrol in spline.KontrolNoktalari)
                        {
                            if (TekNoktaIslevi(kontrol.X, kontrol.Y, out double pX, out double pY))
                            {
                                kontrol.X = pX;
                                kontrol.Y = pY;
                            }
                        }
                        // GeometriDegisti is called after all control points are set, even when
                        // some of them could not be converted.
                        spline.GeometriDegisti();
                        break;
                    case BlokNesnesi blok:
                        if (TekNoktaIslevi(blok.KonumX, blok.KonumY, out double bX, out double bY))
                        {
                            blok.KonumX = bX;
                            blok.KonumY = bY;
                        }
                        break;
                    case CizgiNesnesi cizgi:
                        if (TekNoktaIslevi(cizgi.BaslangicX, cizgi.BaslangicY, out double cX, out double cY))
                        {
                            cizgi.BaslangicX = cX;
                            cizgi.BaslangicY = cY;
                        }
                        if (TekNoktaIslevi(cizgi.BitisX, cizgi.BitisY, out double cX2, out double cY2))
                        {
                            cizgi.BitisX = cX2;
                            cizgi.BitisY = cY2;
                        }
                        break;
                    // Text moves with its anchor. Its angle gains the local rotation turned from
                    // radians to degrees, so 0.01 rad adds about 0.573°, and its height is
                    // multiplied by the local scale.
                    case YaziNesnesi yazi:
                        if (YerelDonusumIslevi(yazi.KonumX, yazi.KonumY, out double yX, out double yY,
                                out double yDonus, out double yOlcek))
                        {
                            yazi.KonumX = yX;
                            yazi.KonumY = yY;
                            yazi.Donus = yazi.Donus + yDonus * (180.0 / Math.PI);
                            yazi.Yukseklik = yazi.Yukseklik * yOlcek;
                        }
                        break;
                    case NoktaNesnesi nokta:
                        if (TekNoktaIslevi(nokta.X, nokta.Y, out double nX, out double nY))
                        {
                            nokta.X = nX;
                            nokta.Y = nY;
                        }
                        break;
                    // A circle has no angle, so the local rotation is discarded and only the
                    // radius is rescaled.
                    case DaireNesnesi daire:
                        if (YerelDonusumIslevi(daire.MerkezX, daire.MerkezY, out double dX, out double dY,
                                out double _, out double dOlcek))
                        {
                            daire.MerkezX = dX;
                            daire.MerkezY = dY;
                            daire.Yaricap = daire.Yaricap * dOlcek;
                        }
                        break;
                    // Both arc angles get the same rotation in degrees, so the sweep between them
                    // is unchanged while the radius follows the local scale.
                    case YayNesnesi yay:
                        if (YerelDonusumIslevi(yay.MerkezX, yay.MerkezY, out double yMX, out double yMY,
                                out double yAci, out double yYOlcek))
                        {
                            yay.MerkezX = yMX;
                            yay.MerkezY = yMY;
                            yay.Yaricap = yay.Yaricap * yYOlcek;
                            yay.BaslangicAcisi = yay.BaslangicAcisi + yAci * (180.0 / Math.PI);
                            yay.BitisAcisi = yay.BitisAcisi + yAci * (180.0 / Math.PI);
                        }
                        break;
                    // The spiral changes only when its start, end and PI points all convert;
                    // otherwise it stays wholly in the old system. Its length and both radii share
                    // the scale measured at the start point, and the rotation is not used.
                    case SpiralNesnesi spiral:
                        if (YerelDonusumIslevi(spiral.BaslangicX, spiral.BaslangicY, out double sbX, out double sbY,
                                out double sAci, out double sOlcek))
                        {
                            if (TekNoktaIslevi(spiral.BitisX, spiral.BitisY, out double sbX2, out double sbY2)
                                && TekNoktaIslevi(spiral.PiX, spiral.PiY, out double sPX, out double sPY))
                            {
                                spiral.BaslangicX = sbX;
                                spiral.BaslangicY = sbY;
                                spiral.BitisX = sbX2;
                                spiral.BitisY = sbY2;
                                spiral.PiX = sPX;
                                spiral.PiY = sPY;
                                spiral.Uzunluk = spiral.Uzunluk * sOlcek;
                                spiral.YaricapBaslangic = spiral.YaricapBaslangic * sOlcek;
                                spiral.YaricapBitis = spiral.YaricapBitis * sOlcek;
                            }
                        }
                        break;
                    // X and Y are parallel lists indexed together, and KoordinatlarDegisti runs
                    // once after the loop, when every coordinate holds its final value.
                    case YuzeyNesnesi surface:
                        for (int i = 0; i < surface.X.Count; i++)
                        {
                            if (KesitKoordinatDonusturucu.Donustur(eskiSistem, eskiDilim,
                                    surface.X[i], surface.Y[i],
                                    yeniSistem, yeniDilim, out double sX, out double sY))
                            {
                                surface.X[i] = sX;
                                surface.Y[i] = sY;
                            }
                        }
                        surface.KoordinatlarDegisti();
                        break;
                    // A route that cannot be converted counts as a failure, and by then it may
                    // already have been partly rewritten.
                    case GuzergahNesnesi guzergah:
                        if (!GuzergahiDonustur(guzergah, YerelDonusumIslevi))
                            basarisiz++;
                        break;
                    case BoykesitGorunumNesnesi boykesit:
                        if (TekNoktaIslevi(boykesit.KonumX, boykesit.KonumY, out double boyX, out double boyY))
                        {
                            boykesit.KonumX = boyX;
                            boykesit.KonumY = boyY;
                        }
                        break;
                    case IYerlesikParcaliNesne lineTypeObj:
                        if (TekNoktaIslevi(lineTypeObj.KonumX, lineTypeObj.KonumY, out double ltX, out double ltY))
                        {
                            lineTypeObj.KonumX = ltX;
                            lineTypeObj.KonumY = ltY;
                        }
                        break;
                    // Route labels are skipped without being counted as failures.
                    case GuzergahEtiketNesnesi _:
                        break;
                    // Any other type is left unchanged and counted, so the warning below includes
                    // it.
                    default:
                        basarisiz++;
                        break;
                }
            }

            // The warning appears only for a nonzero count; the objects that did convert keep
            // their new coordinates either way.
            if (basarisiz > 0)
            {
                MessageBox.Show(
                    $"{basarisiz} obje yeni sisteme dönüştürülemedi ve eski koordinatlarında kaldı.",
                    "Koordinat Sistemi",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }

            // The view is refitted to all objects because the converted coordinates can lie in a
            // different range.
            cizimPaneli1.TumObjeleriGoster();
            cizimPaneli1.Invalidate();
        }

        /// <summary>
        /// Bir güzergahın başlangıcını ve tüm parçalarını yerel dönüşüm işleviyle
        /// dönüştürür. Başarısız olursa false.
        /// </summary>
        private static bool GuzergahiDonustur(GuzergahNesnesi guzergah, YerelDonusumIslevi yerel)
        {
            // The start point is converted first; its rotation is later added to BaslangicAcisi,
            // and its scale is not used.
            if (!yerel(guzergah.BaslangicX, guzergah.BaslangicY, out double sbx, out double sby, out double sdeg, out _))
                return false;

            foreach (var p in guzergah.TumParcalar)
            {
                // Only the local scale at the start of each part is kept, and the converted
                // position there is discarded.
                if (!yerel(p.BaslangicX, p.BaslangicY, out _, out _, out _, out double olcek))
                    return false;
                // A fixed part also moves its fixed point and adds the local rotation at that
                // point to SabitAci; if that conversion fails, the fixed point stays put while the
                // sizes are still scaled.
                if (p.Sabit && yerel(p.SabitX, p.SabitY, out double sX, out double sY, out double sabitDonus, out _))
                {
                    p.SabitX = sX;
                    p.SabitY = sY;
                    p.SabitAci += sabitDonus;
                }
                // Length and both radii are scaled together, so with a scale of 1.0004 a part 250
                // long becomes 250.1.
                p.Uzunluk *= olcek;
                p.YaricapBaslangic *= olcek;
                p.YaricapBitis *= olcek;
            }

            // The start and angle of the route are written only after every part has passed, so an
            // early false leaves them unchanged even though earlier parts were already rescaled.
            guzergah.BaslangicX = sbx;
            guzergah.BaslangicY = sby;
            guzergah.BaslangicAcisi += sdeg;

            // Hesapla runs last, once the start, the angle and every part hold their new values.
            guzergah.Hesapla();
            return true;
        }

        /// <summary>
        /// Each menu handler of this kind only sets cizimPaneli1.AktifArac to the matching tool.
        /// </summary>
        private void cizgiCizMenuItem_Click(object? sender, EventArgs e)
        {
            cizimPaneli1.AktifArac = CizimAraci.Cizgi;
        }

        private void daireMerkezYaricapMenuItem_Click(object? sender, EventArgs e)
        {
            cizimPaneli1.AktifArac = CizimAraci.DaireMerkezYaricap;
        }

        private void daire3NoktaMenuItem_Click(object? sender, EventArgs e)
        {
            cizimPaneli1.AktifArac = CizimAraci.Daire3Nokta;
        }

        private void daire2NoktaYaricapMenuItem_Click(object? sender, EventArgs e)
        {
            cizimPaneli1.AktifArac = CizimAraci.Daire2NoktaYaricap;
        }

        private void daireTegetIkiObjeMenuItem_Click(object? sender, EventArgs e)
        {
            cizimPaneli1.AktifArac = CizimAraci.DaireTegetIkiObje;
        }

        private void daireTegetUcObjeMenuItem_Click(object? sender, EventArgs e)
        {
            cizimPaneli1.AktifArac = CizimAraci.DaireTegetUcObje;
        }

        private void guzergahXmlCizMenuItem_Click(object? sender, EventArgs e)
        {
            using OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "Güzergah XML Dosyası Seçin",
                Filter = "XML (*.xml)|*.xml",
            };
            // Cancelling the dialog returns before anything is read.
            if (dialog.ShowDialog() != DialogResult.OK)
                return;

            LandXML xml;
            try
            {
                Common.DosyaDeserializer deserializer = new Common.DosyaDeserializer();
                // Any read or deserialization error is reported and nothing is added.
                xml = deserializer.XmlDeserializer<LandXML>(dialog.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show("XML dosyası okunamadı: " + ex.Message, "Hata",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            GuzergahNesnesi? guzergah = GuzergahCizici.GuzergahOlustur(xml);
            // A file whose route is missing or has no parts adds nothing, not even a label.
            if (guzergah == null || guzergah.Parcalar.Count == 0)
            {
                MessageBox.Show("Dosyada bir güzergah ekseni (Alignment) bulunamadı.",
                    "Güzergah Çiz", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            cizimPaneli1.Nesneler.Add(guzergah);
            // The label built by YeniKmEtiketi is added right after its route.
            cizimPaneli1.Nesneler.Add(YeniKmEtiketi(guzergah));
            cizimPaneli1.TumObjeleriGoster();
            cizimPaneli1.Invalidate();
        }

        private void kaydirMenuItem_Click(object? sender, EventArgs e)
        {
            cizimPaneli1.AktifArac = CizimAraci.Kaydir;
        }

        private void dondurMenuItem_Click(object? sender, EventArgs e)
        {
            cizimPaneli1.AktifArac = CizimAraci.Dondur;
        }

        private void kesMenuItem_Click(object? sender, EventArgs e)
        {
            cizimPaneli1.AktifArac = CizimAraci.Kes;
        }

        private void kopyalaMenuItem_Click(object? sender, EventArgs e)
        {
            cizimPaneli1.AktifArac = CizimAraci.Kopyala;
        }

        private void olcekleMenuItem_Click(object? sender, EventArgs e)
        {
            cizimPaneli1.AktifArac = CizimAraci.Olcekle;
        }

        private void ozellikGrid_PropertyValueChanged(object? sender, PropertyValueChangedEventArgs e)
        {
            // The selected object is refreshed before the change is saved.
            cizimPaneli1.SeciliNesneGuncellendi();
            cizimPaneli1.DegisiklikKaydet();

            // A null PropertyDescriptor makes this comparison false, so surface styles are
            // refreshed only when StilAdi itself was edited.
            if (e.ChangedItem.PropertyDescriptor?.Name == nameof(YuzeyNesnesi.StilAdi))
                YuzeyStilleriDegisti();
        }

        private void yakalamaButonu_CheckedChanged(object? sender, EventArgs e)
        {
            // The mode is rebuilt from every button on each change, so one handler can serve all
            // snap buttons: with Nokta and Uc checked the result is Nokta | Uc, and with none
            // checked it stays Yok.
            YakalamaModu yeni = YakalamaModu.Yok;
            if (noktaYakalaButton!.Checked)
                yeni |= YakalamaModu.Nokta;
            if (ucYakalaButton!.Checked)
                yeni |= YakalamaModu.Uc;
            if (ortaYakalaButton!.Checked)
                yeni |= YakalamaModu.Orta;
            if (dikYakalaButton!.Checked)
                yeni |= YakalamaModu.Dik;
            if (merkezYakalaButton!.Checked)
                yeni |= YakalamaModu.Merkez;
            // Unlike the other buttons, _kesisimYakalaButton is checked for null before its state
            // is read.
            if (_kesisimYakalaButton != null && _kesisimYakalaButton.Checked)
                yeni |= YakalamaModu.Kesisim;

            cizimPaneli1.AktifYakalamaModu = yeni;
        }

        private void YuzeyleriCizimeEkle(IEnumerable<Yuzey> yuzeyler)
        {
            // Counting the surfaces already drawn continues the colour cycle: with 2 existing
            // surfaces and 5 colours, new surfaces take colours 2, 3 and 4, then wrap back to 0.
            int sira = cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>().Count();
            foreach (Yuzey yuzey in yuzeyler)
            {
                YuzeyNesnesi nesne = YuzeyNoktalari.NesneyeCevir(yuzey);
                nesne.Renk = YuzeyRenkleri[sira % YuzeyRenkleri.Length];
                cizimPaneli1.Nesneler.Add(nesne);
                sira++;
            }
            cizimPaneli1.TumObjeleriGoster();
            cizimPaneli1.Invalidate();
        }

        private void yuzeyXmldenMenuItem_Click(object? sender, EventArgs e)
        {
            using OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "Yüzey (LandXML) Dosyası Seçin",
                Filter = "XML (*.xml)|*.xml",
            };

            if (dialog.ShowDialog() != DialogResult.OK)
                return;

            List<Yuzey> yuzeyler;
            try
            {
                // The finally block restores the cursor both on success and on the error return.
                Cursor = Cursors.WaitCursor;
                yuzeyler = YuzeyNoktalari.Oku(dialog.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Yüzey dosyası okunamadı: " + ex.Message, "Hata",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                Cursor = Cursors.Default;
            }

            // Noktası olmayan yüzeyleri atlıyoruz.
            yuzeyler.RemoveAll(y => y.Noktalar.Count == 0);

            // When only empty surfaces were found, a warning is shown and nothing is added.
            if (yuzeyler.Count == 0)
            {
                MessageBox.Show("Dosyada noktası olan bir yüzey (Surface) bulunamadı.",
                    "Yüzey Oluştur", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            YuzeyleriCizimeEkle(yuzeyler);
        }

        private void yuzeyDxftenMenuItem_Click(object? sender, EventArgs e)
        {
            using OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "Üçgen Model DXF Dosyası Seçin",
                Filter = "DXF (*.dxf)|*.dxf",
            };

            if (dialog.ShowDialog() != DialogResult.OK)
                return;

            Yuzey yuzey;
            try
            {
                Cursor = Cursors.WaitCursor;
                yuzey = YuzeyNoktalari.DxftenOku(dialog.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show("DXF dosyası okunamadı: " + ex.Message, "Hata",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                Cursor = Cursors.Default;
            }

            // A DXF that yields no triangles is rejected, and the message names the entity kinds a
            // surface is read from.
            if (yuzey.Ucgenler.Count == 0)
            {
                MessageBox.Show(
                    "DXF dosyasında üçgen bulunamadı. Yüzey; 3DFACE, üç köşeli kapalı 3B polyline ya da polyface mesh objelerinden okunur.",
                    "Yüzey Oluştur", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            YuzeyleriCizimeEkle(new[] { yuzey });
        }

        private void yuzeyNoktalardanMenuItem_Click(object? sender, EventArgs e)
        {
            using OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "Nokta Dosyası Seçin",
                Filter = "Nokta dosyası (*.ncn;*.txt;*.csv)|*.ncn;*.txt;*.csv|Tüm dosyalar (*.*)|*.*",
            };

            if (dialog.ShowDialog() != DialogResult.OK)
                return;

            Yuzey yuzey;
            try
            {
                Cursor = Cursors.WaitCursor;
                yuzey = YuzeyNoktalari.NoktaDosyasindanOlustur(dialog.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Nokta dosyası okunamadı: " + ex.Message, "Hata",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                Cursor = Cursors.Default;
            }

            // Fewer than three points cannot form a triangle, so such a file is rejected before
            // anything is added.
            if (yuzey.Noktalar.Count < 3)
            {
                MessageBox.Show(
                    "Dosyada üçgen oluşturmaya yetecek nokta bulunamadı. Satırlar \"nokta no, Y, X, Z\" sırasında olmalıdır.",
                    "Yüzey Oluştur", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            YuzeyleriCizimeEkle(new[] { yuzey });
        }

        /// <summary>
        /// Noktaları kaydedilecek yüzeyi verir. Çizimde yüzey varsa seçili olanı ya da
        /// tek olanı alır; yoksa yüzeyi bir LandXML dosyasından okur. Vazgeçilirse ya da
        /// uygun yüzey yoksa null döner.
        /// </summary>
        private Yuzey? KaydedilecekYuzeyiGetir(out string? varsayilanDosyaYolu)
        {
            // The default path stays null unless the surface comes from a file chosen below.
            varsayilanDosyaYolu = null;
            List<YuzeyNesnesi> mevcutlar = cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>().ToList();

            if (mevcutlar.Count > 0)
            {
                // Tek bir yüzey seçiliyse yalnız onu kaydet, yoksa çizimde tek
                // yüzey ise (hiç seçim yapılmamış olsa bile) onu al.
                List<YuzeyNesnesi> secilenler = mevcutlar.Where(y => y.Secili).ToList();
                if (secilenler.Count == 1)
                    return YuzeyNoktalari.NesnedenAl(secilenler[0]);
                if (secilenler.Count == 0 && mevcutlar.Count == 1)
                    return YuzeyNoktalari.NesnedenAl(mevcutlar[0]);

                // This point is reached when two or more surfaces are selected, or when several
                // exist and none is selected; the user must pick exactly one.
                MessageBox.Show(
                    "Çizimde birden fazla yüzey var. Noktaları kaydedilecek yüzeyi (yalnızca birini) seçip komutu tekrar çalıştırın.",
                    "Yüzey", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }

            using OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "Yüzey (LandXML) Dosyası Seçin",
                Filter = "XML (*.xml)|*.xml",
            };

            // Cancelling returns null without setting the path.
            if (dialog.ShowDialog() != DialogResult.OK)
                return null;

            // The chosen file becomes the default path even if reading it fails below.
            varsayilanDosyaYolu = dialog.FileName;

            List<Yuzey> yuzeyler;
            try
            {
                yuzeyler = YuzeyNoktalari.Oku(dialog.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Yüzey dosyası okunamadı: " + ex.Message, "Hata",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            // Empty surfaces are dropped here in the same way as in the LandXML loader.
            yuzeyler.RemoveAll(y => y.Noktalar.Count == 0);

            if (yuzeyler.Count == 0)
            {
                MessageBox.Show("Dosyada noktası olan bir yüzey (Surface) bulunamadı.",
                    "Yüzey", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            // A single usable surface is returned directly, and several are passed to YuzeySec.
            return yuzeyler.Count == 1 ? yuzeyler[0] : YuzeySec(yuzeyler);
        }
    }
}
