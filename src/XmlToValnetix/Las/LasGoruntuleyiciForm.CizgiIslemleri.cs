/*
 * Provides the editing commands, rendering and keyboard handling for the polyline drawing laid
 * over the point cloud in this form. Each command that changes the drawing calls
 * DegisiklikOncesi() before it touches _cizgiler or vertex data, and CizimDegisti() afterwards.
 * The commands work on the shared state: the line list _cizgiler, the selection set _secili, the
 * loaded cloud _bulut and the current command _komut. CizimiCiz reads that same state to paint
 * ordinary lines first, selected lines on top, then previews and the snap marker. ProcessCmdKey
 * maps keys to these commands while the drawing panel has focus. Small nested types hold legend
 * rows, layer data and a native memory-status layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace XmlToValnetix.Las
{
    public partial class LasGoruntuleyiciForm : OlcekliForm
    {
        private static readonly Color[] TabakaPaleti =
        {
            Color.White, Color.Gold, Color.Tomato, Color.DeepSkyBlue, Color.LimeGreen,
            Color.Violet, Color.Orange, Color.Cyan, Color.HotPink, Color.YellowGreen
        };

        /// <summary>
        /// Greedily joins the selected open lines into one new line: starting from a copy of the
        /// earliest one, each pass attaches whichever remaining line has an endpoint nearest to
        /// either end of the growing line.
        /// </summary>
        private void Birlestir()
        {
            // Closed lines are left out. The rest are taken in drawing order, so the line with the
            // lowest index in _cizgiler becomes the seed.
            var cizgiler = _secili.Where(c => !c.Kapali).OrderBy(c => _cizgiler.IndexOf(c)).ToList();
            // With fewer than two open lines the method only reports this, so no undo snapshot is
            // taken and nothing changes.
            if (cizgiler.Count < 2) { _konumLabel.Text = "Birleştirmek için en az iki açık çizgi seçin."; return; }
            DegisiklikOncesi();
            // A copy is used so the originals are untouched until they are removed below.
            var anaCizgi = Kopya(cizgiler[0]);
            cizgiler.RemoveAt(0);
            while (cizgiler.Count > 0)
            {
                double enKucuk = double.MaxValue;
                LasHalihazirCizgisi enIyi = null;
                bool basa = false, ters = false;
                foreach (var aday in cizgiler)
                {
                    // The ends are read again on every candidate because the growing line changes
                    // after each attached piece.
                    double[] baslangic = anaCizgi.Noktalar[0], bitis = anaCizgi.Noktalar[anaCizgi.Noktalar.Count - 1];
                    double[] adayBas = aday.Noktalar[0], adayBitis = aday.Noktalar[aday.Noktalar.Count - 1];
                    void Dene(double d, bool ba, bool te)
                    {
                        if (d < enKucuk) { enKucuk = d; enIyi = aday; basa = ba; ters = te; }
                    }
                    // Four pairings are tried. End to start is appended as is, end to end is
                    // appended reversed, start to end is prepended as is, and start to start is
                    // prepended reversed. Ties keep the first pairing found, because the test is a
                    // strict less-than.
                    Dene(Mesafe2B(bitis, adayBas), false, false);
                    Dene(Mesafe2B(bitis, adayBitis), false, true);
                    Dene(Mesafe2B(baslangic, adayBitis), true, false);
                    Dene(Mesafe2B(baslangic, adayBas), true, true);
                }
                // Each point array is cloned so the merged line does not share vertex arrays with
                // the lines being removed. ZemineOturt writes into those arrays in place.
                var parca = enIyi.Noktalar.Select(p => (double[])p.Clone()).ToList();
                if (ters) parca.Reverse();
                if (basa)
                {
                    // A shared vertex closer than 0.001 in plan is not stored twice. For example,
                    // if the seed starts at (10, 5) and the piece ends at (10, 5.0004), that last
                    // piece vertex is dropped before prepending.
                    if (Mesafe2B(parca[parca.Count - 1], anaCizgi.Noktalar[0]) < 0.001) parca.RemoveAt(parca.Count - 1);
                    anaCizgi.Noktalar.InsertRange(0, parca);
                }
                else
                {
                    if (Mesafe2B(parca[0], anaCizgi.Noktalar[anaCizgi.Noktalar.Count - 1]) < 0.001) parca.RemoveAt(0);
                    anaCizgi.Noktalar.AddRange(parca);
                }
                cizgiler.Remove(enIyi);
            }
            // _secili has not changed yet, so this query gives the same seed line. Its index is
            // where the merged line is inserted.
            var sonuncuGirdi = _secili.Where(c => !c.Kapali).OrderBy(c => _cizgiler.IndexOf(c)).First();
            int goreceli = _cizgiler.IndexOf(sonuncuGirdi);
            // The seed has the lowest index of the removed lines, so every line before it keeps
            // its position. The merged line therefore takes the seed's place, and Math.Min only
            // keeps the index within the list.
            _cizgiler.RemoveAll(c => _secili.Contains(c) && !c.Kapali);
            _cizgiler.Insert(Math.Min(goreceli, _cizgiler.Count), anaCizgi);
            _secili.Clear();
            _secili.Add(anaCizgi);
            _konumLabel.Text = "Çizgiler birleştirildi: " + anaCizgi.Noktalar.Count + " köşe, " + anaCizgi.Boy().ToString("0.00") + " m.";
            CizimDegisti();
        }

        private void TersCevir()
        {
            if (_secili.Count == 0) return;
            DegisiklikOncesi();
            // The vertex order is reversed in place. This moves the green start marker that
            // CizimiCiz draws to the other end.
            foreach (var cizgi in _secili) cizgi.Noktalar.Reverse();
            CizimDegisti();
        }

        private void KapatAc()
        {
            if (_secili.Count == 0) return;
            DegisiklikOncesi();
            // If any selected line is open, all of them are closed; otherwise all are opened. A
            // line with fewer than three vertices always ends up open.
            bool yeniDurum = _secili.Any(c => !c.Kapali);
            foreach (var cizgi in _secili) cizgi.Kapali = yeniDurum && cizgi.Noktalar.Count >= 3;
            CizimDegisti();
        }

        private void ZemineOturt()
        {
            if (_secili.Count == 0 || _bulut == null)
            {
                _konumLabel.Text = "Kotları zemine oturtmak için çizgi seçin.";
                return;
            }
            // The ground model is built lazily. It is rebuilt only when it is missing or belongs
            // to a different cloud object, which is checked by reference and not by file.
            if (_zeminModeli == null || !ReferenceEquals(_zeminModeliBulutu, _bulut))
            {
                Cursor = Cursors.WaitCursor;
                _konumLabel.Text = "Zemin modeli kuruluyor...";
                // Refresh paints the wait label at once, before the long model build blocks the UI
                // thread.
                Refresh();
                try
                {
                    // If the build throws, the finally block restores the cursor and the exception
                    // propagates before any snapshot or vertex change.
                    _zeminModeli = LasSiniflandirici.ZeminModeli(_bulut, new LasSiniflandirmaAyarlari { ZeminHucresi = 0.5 });
                    _zeminModeliBulutu = _bulut;
                }
                finally
                {
                    Cursor = Cursors.Default;
                }
            }
            DegisiklikOncesi();
            int sayi = 0;
            foreach (var cizgi in _secili)
                foreach (var nokta in cizgi.Noktalar)
                {
                    // The model is queried in coordinates relative to the cloud origin. Only the Z
                    // value of each vertex is overwritten.
                    nokta[2] = _zeminModeli.Kot(nokta[0] - _bulut.OrijinX, nokta[1] - _bulut.OrijinY);
                    sayi++;
                }
            _konumLabel.Text = sayi + " köşenin kotu zemin modelinden alındı.";
            CizimDegisti();
        }

        private void TumunuSec()
        {
            _secili.Clear();
            // Only lines that are currently visible are selected; hidden layers are skipped.
            foreach (var cizgi in GorunenCizgiler()) _secili.Add(cizgi);
            SeciliPaneliGuncelle();
            _alan.Invalidate();
        }

        private void SecimiKaldir()
        {
            _secili.Clear();
            _seciliNoktalar.Clear();
            SeciliPaneliGuncelle();
            _alan.Invalidate();
        }

        /// <summary>Çizgileri çizime ekler; verilen tabakalardaki eski çizgiler önce silinir, her çizginin tabakası
        /// gerekirse verilen renkle oluşturulur ve görünür yapılır.</summary>
        private void CizimeEkle(IEnumerable<LasHalihazirCizgisi> cizgiler, ICollection<string> yenilenecekTabakalar = null, Dictionary<string, Color> renkler = null)
        {
            DegisiklikOncesi();
            // Lines on the named layers are removed inside the same undo step, so re-importing a
            // layer replaces it rather than duplicating it.
            if (yenilenecekTabakalar != null) _cizgiler.RemoveAll(c => yenilenecekTabakalar.Contains(c.Tabaka));
            foreach (var cizgi in cizgiler)
            {
                string tabaka = cizgi.Tabaka;
                Color renk;
                // A supplied color is used only when the dictionary has an entry for the layer;
                // otherwise null lets TabakaBulVeyaEkle choose. The layer is made visible even if
                // it was hidden.
                TabakaBulVeyaEkle(tabaka, renkler != null && renkler.TryGetValue(cizgi.Tabaka, out renk) ? (Color?)renk : null).Gorunur = true;
                _cizgiler.Add(cizgi);
            }
            CizimDegisti();
        }

        private void DxfAc()
        {
            using (var dlg = new OpenFileDialog { Title = "DXF Aç (Çizgiler)", Filter = "DXF çizimi (*.dxf)|*.dxf" })
            {
                // The dialog opens in the loaded cloud's folder when there is one.
                if (_bulut != null) dlg.InitialDirectory = Path.GetDirectoryName(_bulut.DosyaYolu);
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    var cizgiRenkleri = new Dictionary<string, Color>();
                    var cizgiler = LasHalihazir.DxfOku(dlg.FileName, cizgiRenkleri);
                    // No layers are passed for replacement, so imported lines are added alongside
                    // the existing ones. If DxfOku throws, CizimeEkle is never reached and the
                    // drawing is unchanged.
                    CizimeEkle(cizgiler, renkler: cizgiRenkleri);
                    _konumLabel.Text = Path.GetFileName(dlg.FileName) + ": " + cizgiler.Count + " çizgi eklendi.";
                }
                catch (Exception ex)
                {
                    MessageBox.Show("DXF okunamadı: " + ex.Message, "DXF Aç", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void CizimiKaydet()
        {
            if (_cizgiler.Count == 0) { _konumLabel.Text = "Kaydedilecek çizgi yok."; return; }
            using (var dlg = new SaveFileDialog
            {
                Title = "Çizimi Kaydet (DXF)",
                Filter = "DXF çizimi (*.dxf)|*.dxf",
                FileName = _bulut != null ? Path.GetFileNameWithoutExtension(_bulut.DosyaYolu) + "_halihazir.dxf" : "halihazir.dxf"
            })
            {
                if (_bulut != null) dlg.InitialDirectory = Path.GetDirectoryName(_bulut.DosyaYolu);
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    // TabakaRengi is passed as a method so the writer can look up each layer's
                    // current color.
                    LasHalihazir.DxfKaydet(_cizgiler, dlg.FileName, TabakaRengi);
                    _konumLabel.Text = _cizgiler.Count + " çizgi kaydedildi: " + dlg.FileName;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Kaydedilemedi: " + ex.Message, "Çizimi Kaydet", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void CizimiTemizle()
        {
            if (_cizgiler.Count == 0) return;
            if (MessageBox.Show("Bütün çizgiler silinsin mi? (Geri al ile geri getirilebilir.)", "Çizimi Temizle",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            // The snapshot is taken after confirmation, so the whole clear can be undone in one
            // step.
            DegisiklikOncesi();
            _cizgiler.Clear();
            _secili.Clear();
            CizimDegisti();
        }

        private void CizimiCiz(Graphics g)
        {
            if (_bulut == null) return;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Pens are created once per layer for this paint pass and disposed in the finally
            // block.
            var kalemler = new Dictionary<string, Pen>();
            // Çizgi kapalıysa çokgen, değilse açık çoklu doğru olarak çizilir
            void CizgiyiCiz(Pen kalem, LasHalihazirCizgisi cizgi)
            {
                var ekran = EkranNoktalari(cizgi.Noktalar);
                if (cizgi.Kapali && ekran.Length >= 3) g.DrawPolygon(kalem, ekran);
                else if (ekran.Length >= 2) g.DrawLines(kalem, ekran);
            }
            try
            {
                // Önce sıradan çizgiler
                foreach (var cizgi in GorunenCizgiler())
                {
                    // Selected lines are skipped here and drawn in the next loop, so they appear
                    // on top.
                    if (_secili.Contains(cizgi)) continue;
                    Pen kalem;
                    if (!kalemler.TryGetValue(cizgi.Tabaka, out kalem))
                        kalemler[cizgi.Tabaka] = kalem = new Pen(TabakaRengi(cizgi.Tabaka), cizgi.Tabaka == "HAT_EKSENI" ? 1f : 1.6f);
                    CizgiyiCiz(kalem, cizgi);
                }

                // Seçili çizgiler üstte, teşhis renginde
                foreach (var cizgi in _secili.Where(GorunenCizgiler().Contains))
                {
                    var ekran = EkranNoktalari(cizgi.Noktalar);
                    using (var kalem = new Pen(TabakaRengi(cizgi.Tabaka), 3.5f))
                    using (var ince = new Pen(Color.White, 1f) { DashStyle = DashStyle.Dash })
                    {
                        // A thick pen in the layer color is drawn first, then a thin white dashed
                        // pen over it, so selected lines stand out on any layer color.
                        if (cizgi.Kapali && ekran.Length >= 3) { g.DrawPolygon(kalem, ekran); g.DrawPolygon(ince, ekran); }
                        else if (ekran.Length >= 2) { g.DrawLines(kalem, ekran); g.DrawLines(ince, ekran); }
                    }
                    // Başlangıç yeşil, diğer köşeler mavi
                    using (var bs = new SolidBrush(Color.FromArgb(40, 120, 255)))
                        for (int i = 0; i < ekran.Length; i++)
                        {
                            // Each vertex gets a 7-pixel square centered on it. Only the first
                            // vertex is green, which shows the line's direction.
                            g.FillRectangle(i == 0 ? Brushes.LimeGreen : bs, ekran[i].X - 3.5f, ekran[i].Y - 3.5f, 7f, 7f);
                            g.DrawRectangle(Pens.White, ekran[i].X - 3.5f, ekran[i].Y - 3.5f, 7f, 7f);
                        }
                }

                // Devam eden çok noktalı çizgi
                if (_komut == DuzenKomutu.CokluDogru && _yeniCizgi.Count > 0)
                {
                    var ekran = EkranNoktalari(_yeniCizgi);
                    using (var kalem = new Pen(TabakaRengi(_aktifTabaka), 2f))
                    {
                        // The polyline being drawn needs two vertices before a segment shows, but
                        // every vertex gets a small white square.
                        if (ekran.Length >= 2) g.DrawLines(kalem, ekran);
                        foreach (var p in ekran) g.FillRectangle(Brushes.White, p.X - 2f, p.Y - 2f, 4f, 4f);
                    }
                    if (_imlecNoktasi != null && ekran.Length > 0)
                    {
                        // A dashed rubber-band segment runs from the last placed vertex to the
                        // cursor.
                        using (var kalem = new Pen(TabakaRengi(_aktifTabaka), 1f) { DashStyle = DashStyle.Dash })
                            g.DrawLine(kalem, ekran[ekran.Length - 1], Ekrana(_imlecNoktasi));
                    }
                }

                if (_komut == DuzenKomutu.Olc && _olcIlk != null && _imlecNoktasi != null)
                    using (var kalem = new Pen(Color.Yellow, 1.5f) { DashStyle = DashStyle.DashDot })
                        g.DrawLine(kalem, Ekrana(_olcIlk), Ekrana(_imlecNoktasi));

                if (_komut == DuzenKomutu.Paralel && _paralelKaynak != null)
                {
                    // The source line is highlighted in cyan, and the offset preview is drawn
                    // dashed in its own layer color.
                    using (var kalem = new Pen(Color.Cyan, 3f) { DashStyle = DashStyle.Dash })
                        CizgiyiCiz(kalem, _paralelKaynak);
                    if (_paralelOnizleme != null)
                        using (var kalem = new Pen(TabakaRengi(_paralelOnizleme.Tabaka), 1.6f) { DashStyle = DashStyle.Dash })
                            CizgiyiCiz(kalem, _paralelOnizleme);
                }

                if (_imlecNoktasi != null)
                {
                    var p = Ekrana(_imlecNoktasi);
                    // The marker shape shows what the cursor snapped to: a square, a cross or a
                    // circle.
                    switch (_imlecYakalama)
                    {
                        case YakalamaTuru.Kose:
                            using (var kalem = new Pen(Color.Lime, 2f)) g.DrawRectangle(kalem, p.X - 6, p.Y - 6, 12, 12);
                            break;
                        case YakalamaTuru.Bulut:
                            using (var kalem = new Pen(Color.Gold, 2f)) { g.DrawLine(kalem, p.X - 6, p.Y - 6, p.X + 6, p.Y + 6); g.DrawLine(kalem, p.X + 6, p.Y - 6, p.X - 6, p.Y + 6); }
                            break;
                        case YakalamaTuru.Serbest:
                            using (var kalem = new Pen(Color.OrangeRed, 1.5f)) g.DrawEllipse(kalem, p.X - 5, p.Y - 5, 10, 10);
                            break;
                    }
                }
            }
            finally
            {
                foreach (var kalem in kalemler.Values) kalem.Dispose();
            }
        }

        /// <summary>
        /// A panel that can take keyboard focus, so ProcessCmdKey sees it as ActiveControl.
        /// </summary>
        private class CizimAlani : Panel
        {
            // Mono'nun WinForms'unda DeviceDpi yoktur; pencereler sistem ölçeğinde kalır (OlcekliForm).
            public new int DeviceDpi => (int)Math.Round(96 * OlcekliForm.SistemDpiOrani);

            public CizimAlani()
            {
                // Double buffering avoids flicker, and ResizeRedraw repaints the whole area when
                // its size changes.
                DoubleBuffered = true;
                ResizeRedraw = true;
                SetStyle(ControlStyles.Selectable, true);
                TabStop = true;
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Shortcuts act only while the drawing area has focus and a cloud is loaded; otherwise
            // keys go to the base form.
            if (ActiveControl == _alan && _bulut != null)
            {
                switch (keyData)
                {
                    case Keys.Escape:
                        // Escape undoes one level per press. It first cancels the polyline in
                        // progress, then releases the parallel source, then returns to the select
                        // command, and finally clears the selection.
                        if (_komut == DuzenKomutu.CokluDogru && _yeniCizgi.Count > 0) { _yeniCizgi.Clear(); _alan.Invalidate(); }
                        else if (_komut == DuzenKomutu.Paralel && _paralelKaynak != null) ParalelKaynaginiBirak();
                        else if (_komut != DuzenKomutu.Sec) KomutuSec(DuzenKomutu.Sec);
                        else SecimiKaldir();
                        return true;
                    case Keys.Enter:
                        // Enter is consumed only in polyline mode; in other modes it falls through
                        // to the base handler.
                        if (_komut == DuzenKomutu.CokluDogru) { CizgiyiBitir(); return true; }
                        break;
                    case Keys.Back:
                        // Backspace removes the last placed vertex of the polyline in progress.
                        if (_komut == DuzenKomutu.CokluDogru && _yeniCizgi.Count > 0)
                        {
                            _yeniCizgi.RemoveAt(_yeniCizgi.Count - 1);
                            _alan.Invalidate();
                            return true;
                        }
                        break;
                    case Keys.Delete:
                        SeciliSil();
                        return true;
                    case Keys.Control | Keys.Z:
                        GeriAl();
                        return true;
                    case Keys.Control | Keys.Y:
                        IleriAl();
                        return true;
                    case Keys.Control | Keys.A:
                        TumunuSec();
                        return true;
                    case Keys.Control | Keys.S:
                        CizimiKaydet();
                        return true;
                    // These single-letter keys match only without modifiers, because keyData must
                    // equal the bare key.
                    case Keys.P:
                        KomutuSec(DuzenKomutu.CokluDogru);
                        return true;
                    case Keys.M:
                        KomutuSec(DuzenKomutu.Olc);
                        return true;
                    case Keys.O:
                        KomutuSec(DuzenKomutu.Paralel);
                        return true;
                    case Keys.J:
                        Birlestir();
                        return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private class SinifSatiri : ILejantSatiri
        {
            public int Sinif;
            public int Sayi;
            public bool Tikli { get; set; }
            /// <summary>
            /// ORing with 0xFF000000 sets the alpha byte to 255, so the legend color is always
            /// fully opaque.
            /// </summary>
            public Color Renk { get { return Color.FromArgb(SinifRengi(Sinif) | unchecked((int)0xFF000000)); } }
            public override string ToString()
            {
                return Sinif + " - " + LasBulutu.SinifAdi(Sinif) + "  (" + Sayi.ToString("N0") + ")";
            }
        }
        /// <summary>
        /// Sequential layout keeps the fields in declared order for marshaling. Boyut starts as the
        /// marshaled size of this class.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class BellekDurumu
        {
            public uint Boyut = (uint)Marshal.SizeOf(typeof(BellekDurumu));
            public uint KullanimYuzdesi;
            public ulong ToplamFiziksel, BosFiziksel, ToplamSayfa, BosSayfa, ToplamSanal, BosSanal, BosGenisletilmisSanal;
        }
        private sealed class LasTabaka
        {
            public string Ad;
            public Color Renk;
            public bool Gorunur = true;
            /// <summary>
            /// Copies all three fields into a new object, so later changes to one do not affect the
            /// other.
            /// </summary>
            public LasTabaka Kopya() { return new LasTabaka { Ad = Ad, Renk = Renk, Gorunur = Gorunur }; }
        }
        private sealed class TabakaSatiri : ILejantSatiri
        {
            public LasTabaka Tabaka;
            public bool Aktif;
            public int Sayi;
            public Color Renk { get { return Tabaka.Renk; } }
            /// <summary>
            /// Ticking the legend row writes straight through to the layer's visibility.
            /// </summary>
            public bool Tikli { get { return Tabaka.Gorunur; } set { Tabaka.Gorunur = value; } }
            /// <summary>
            /// The active layer is marked with an arrow. Other rows are padded with spaces so the
            /// names line up.
            /// </summary>
            public override string ToString() { return (Aktif ? "► " : "   ") + Tabaka.Ad + "  (" + Sayi + ")"; }
        }
        private sealed class SayiKutusu : NumericUpDown
        {
            /// <summary>
            /// Converts the control's decimal Value to double.
            /// </summary>
            public double Deger() { return (double)Value; }
        }
        private sealed class CizimDurumu
        {
            public List<LasHalihazirCizgisi> Cizgiler;
            public List<LasTabaka> Tabakalar;
            public string Aktif;
        }
    }
}
