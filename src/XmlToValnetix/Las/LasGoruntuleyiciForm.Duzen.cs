/*
 * Turns mouse input over a point cloud view into polyline drawing and editing: picking, snapping,
 * grip dragging, measuring, and the vertex insert, vertex delete, split and parallel-offset
 * commands. Screen positions become world points through Yakala, which tries a nearby polyline
 * vertex first, then a nearby cloud point, then a point on a horizontal plane found by Duzleme.
 * The press, drag and release handlers share _basilanYer, _suruklemeBasladi and the grip fields,
 * so a press must come before the drag and the release; a release with no drag goes to Tikla,
 * which acts on the active _komut. Edits call DegisiklikOncesi before changing the geometry and
 * CizimDegisti afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace XmlToValnetix.Las
{
    public partial class LasGoruntuleyiciForm
    {
        #region Çizim / seçim (AutoCAD benzeri)

        /// <summary>
        /// Inverts the Izdusum projection for a horizontal plane at height z. The screen offset is
        /// scaled back by _olcek, the height term sz*z is removed from the vertical part, and the
        /// 2x2 system a*u+b*v=px, c*u+d*v=py is solved by Cramer's rule. Below a determinant of
        /// 0.05 the plane maps to an almost degenerate screen area, so null is returned. The cloud
        /// origin is added back, giving absolute coordinates.
        /// </summary>
        private double[] Duzleme(Point e, double z)
        {
            Izdusum(out var a, out var b, out var c, out var d, out var sz, out var ox, out var oy);
            double px = (e.X - ox) / _olcek, py = (oy - e.Y) / _olcek - sz * z;
            double det = a * d - b * c;
            if (Math.Abs(det) < 0.05) return null;

            double u = (px * d - py * b) / det, v = (a * py - px * c) / det;
            return new[] { u + _bulut.OrijinX, v + _bulut.OrijinY, z };
        }

        /// <summary>
        /// Cloud arrays hold X and Y relative to OrijinX/OrijinY; this returns absolute X and Y
        /// with Z unchanged, the same frame the polyline vertices use.
        /// </summary>
        private double[] BulutNoktasi(int i) =>
            new[] { _bulut.X[i] + _bulut.OrijinX, _bulut.Y[i] + _bulut.OrijinY, _bulut.Z[i] };

        private IEnumerable<LasHalihazirCizgisi> GorunenCizgiler() => _cizgiler.Where(c => TabakaGorunur(c.Tabaka));

        /// <summary>
        /// Horizontal distance only: two points with the same X and Y but different Z count as
        /// coincident in the duplicate checks below.
        /// </summary>
        private static double Mesafe2B(double[] a, double[] b) =>
            Math.Sqrt((a[0] - b[0]) * (a[0] - b[0]) + (a[1] - b[1]) * (a[1] - b[1]));

        /// <summary>
        /// Returns the polyline whose vertex lies nearest to e in screen pixels within yaricap,
        /// comparing squared distances (a radius of 10 gives a limit of 100). The test is &lt;=, so
        /// of two vertices at equal distance the later one wins. haric/haricSira skip one vertex,
        /// so a dragged vertex cannot snap to itself. Returns null, with sira -1, when nothing is
        /// close enough.
        /// </summary>
        private LasHalihazirCizgisi KoseBul(Point e, IEnumerable<LasHalihazirCizgisi> cizgiler, int yaricap,
            out int sira, LasHalihazirCizgisi haric = null, int haricSira = -1)
        {
            LasHalihazirCizgisi bulunan = null;
            sira = -1;
            double enIyi = yaricap * (double)yaricap;
            foreach (var c in cizgiler)
                for (int i = 0; i < c.Noktalar.Count; i++)
                {
                    if (c == haric && i == haricSira) continue;
                    var s = Ekrana(c.Noktalar[i]);
                    double d = (s.X - e.X) * (s.X - e.X) + (s.Y - e.Y) * (s.Y - e.Y);
                    if (d <= enIyi)
                    {
                        enIyi = d;
                        bulunan = c;
                        sira = i;
                    }
                }

            return bulunan;
        }

        /// <summary>Fareye en yakın parça ve o parçadaki orantı t (0-1).</summary>
        private LasHalihazirCizgisi CizgiBul(Point e, out int parca, out double t)
        {
            LasHalihazirCizgisi bulunan = null;
            parca = -1;
            t = 0;
            // Pick tolerance of 6 pixels, kept squared; a segment is found only if its closest
            // point lies within 6 pixels of the cursor.
            double enIyi = 6 * 6.0;
            foreach (var c in GorunenCizgiler())
            {
                int say = c.Noktalar.Count;
                // A closed line with more than two vertices also has the segment from the last
                // vertex back to vertex 0, which the % say index reaches.
                int parcaSay = c.Kapali && say > 2 ? say : say - 1;
                var A = Ekrana(c.Noktalar[0]);
                for (int i = 0; i < parcaSay; i++)
                {
                    var B = Ekrana(c.Noktalar[(i + 1) % say]);
                    double vx = B.X - A.X, vy = B.Y - A.Y;
                    double kl = vx * vx + vy * vy;
                    // Projects the cursor onto the segment and clamps the result to 0-1. Example:
                    // A=(0,0), B=(10,0), cursor (4,3) gives tt=0.4 and a squared distance of 9,
                    // within 36, so parca=i and t=0.4. A zero-length segment uses tt=0.
                    double tt = kl < 1e-9 ? 0 : Math.Max(0, Math.Min(1, ((e.X - A.X) * vx + (e.Y - A.Y) * vy) / kl));
                    double px = A.X + tt * vx - e.X, py = A.Y + tt * vy - e.Y;
                    double d = px * px + py * py;
                    if (d <= enIyi)
                    {
                        enIyi = d;
                        bulunan = c;
                        parca = i;
                        t = tt;
                    }

                    A = B;
                }
            }

            return bulunan;
        }

        /// <summary>Bulut, köşe veya serbest düzlem — hangisi yakalandıysa.</summary>
        private double[] Yakala(Point e, out YakalamaTuru tur,
            LasHalihazirCizgisi haric = null, int haricSira = -1, double? referansZ = null)
        {
            // Vertex snapping wins over cloud snapping, and the free plane is used only when
            // neither finds anything within range.
            if (_koseYakala)
            {
                // The line being drawn is added as a temporary object, so a new vertex can snap
                // onto an earlier vertex of the same line.
                var hedefler = GorunenCizgiler().Concat(_yeniCizgi.Count > 0 ? new[] { YeniCizgiNesnesi() } : new LasHalihazirCizgisi[0]);
                var kose = KoseBul(e, hedefler, 10, out int s, haric, haricSira);
                if (kose != null)
                {
                    tur = YakalamaTuru.Kose;
                    // Cloned so that the caller can later change the returned point without moving
                    // the vertex it was snapped to.
                    return (double[])kose.Noktalar[s].Clone();
                }
            }

            if (_bulutYakala)
            {
                int dizin = PikseldekiNokta(e.X, e.Y, 6);
                if (dizin >= 0)
                {
                    tur = YakalamaTuru.Bulut;
                    return BulutNoktasi(dizin);
                }
            }

            // Plane height, in order: the caller's referansZ, the last vertex of the line being
            // drawn, the first measuring point, and finally _pivotZ.
            double z = referansZ ?? (_yeniCizgi.Count > 0 ? _yeniCizgi[_yeniCizgi.Count - 1][2] : _olcIlk?[2] ?? _pivotZ);
            var nokta = Duzleme(e, z);
            tur = nokta == null ? YakalamaTuru.Yok : YakalamaTuru.Serbest;
            return nokta;
        }

        /// <summary>
        /// Wraps the in-progress vertices in a polyline on the active layer; AddRange puts the same
        /// point arrays into the new list rather than copies.
        /// </summary>
        private LasHalihazirCizgisi YeniCizgiNesnesi()
        {
            var nesne = new LasHalihazirCizgisi { Tabaka = _aktifTabaka };
            nesne.Noktalar.AddRange(_yeniCizgi);
            return nesne;
        }

        /// <summary>
        /// The first coordinate is shown as Y and the second as X, each with three decimals and a
        /// tag for the kind of snap.
        /// </summary>
        private string NoktaMetni(double[] p, YakalamaTuru tur) =>
            (tur == YakalamaTuru.Serbest ? "[serbest] " : tur == YakalamaTuru.Bulut ? "[bulut] " : tur == YakalamaTuru.Kose ? "[köşe] " : "") +
            "Y: " + Sayi(p[0], "0.000") + "   X: " + Sayi(p[1], "0.000") + "   Z: " + Sayi(p[2], "0.000");

        /// <summary>
        /// Only a left press in the select command with something selected can grab a grip: a
        /// vertex of a visible selected line within 7 pixels. The return tells whether a grip was
        /// grabbed; the press position is kept for the drag threshold either way.
        /// </summary>
        private bool DuzenFareBasildi(MouseEventArgs e)
        {
            _basilanYer = e.Location;
            _suruklemeBasladi = false;
            if (e.Button != MouseButtons.Left || _komut != DuzenKomutu.Sec || _secili.Count == 0) return false;
            var c = KoseBul(e.Location, _secili.Where(x => TabakaGorunur(x.Tabaka)), 7, out int s);
            if (c == null) return false;
            _tutamacCizgisi = c;
            _tutamacSirasi = s;
            _tutamacTasindi = false;
            return true;
        }

        private bool DuzenFareSurukle(MouseEventArgs e)
        {
            if (_tutamacCizgisi != null)
            {
                if (!_tutamacTasindi)
                {
                    // Movement under 4 pixels (|dx|+|dy|) is ignored, so a plain click on a grip
                    // neither moves the vertex nor calls DegisiklikOncesi. The call is made once,
                    // on the first real move.
                    if (Math.Abs(e.X - _basilanYer.X) + Math.Abs(e.Y - _basilanYer.Y) < 4) return true;
                    DegisiklikOncesi();
                    _tutamacTasindi = true;
                }

                // The dragged vertex is excluded from vertex snapping, and its own Z is the
                // reference height, so a free-plane drag keeps the vertex height.
                var p = Yakala(e.Location, out var t, _tutamacCizgisi, _tutamacSirasi, _tutamacCizgisi.Noktalar[_tutamacSirasi][2]);
                if (p != null)
                {
                    _tutamacCizgisi.Noktalar[_tutamacSirasi] = p;
                    _imlecNoktasi = p;
                    _imlecYakalama = t;
                    _konumLabel.Text = "Köşe taşınıyor: " + NoktaMetni(p, t);
                }

                _alan.Invalidate();
                return true;
            }

            // Without a grip, true is returned while the press stays inside the 4-pixel threshold;
            // once it is crossed the drag is marked and false is returned from then on.
            if (!_suruklemeBasladi && Math.Abs(e.X - _basilanYer.X) + Math.Abs(e.Y - _basilanYer.Y) < 4) return true;
            _suruklemeBasladi = true;
            return false;
        }

        /// <summary>
        /// Ends a grip drag, or treats a release without a drag as a click.
        /// </summary>
        private void DuzenFareBirakildi(MouseEventArgs e)
        {
            if (_tutamacCizgisi != null)
            {
                _tutamacCizgisi = null;
                _imlecNoktasi = null;
                // CizimDegisti runs only if the grip actually moved, matching the single
                // DegisiklikOncesi call in the drag handler.
                if (_tutamacTasindi) CizimDegisti();
                return;
            }

            if (_suruklemeBasladi) return;
            Tikla(e);
        }

        /// <summary>Çizim komutlarında imleci takip eder. İşlediyse true döner; seçim komutunda false döner.</summary>
        private bool DuzenFareHareket(MouseEventArgs e)
        {
            if (_komut == DuzenKomutu.Sec)
            {
                if (_imlecNoktasi != null) { _imlecNoktasi = null; _alan.Invalidate(); }
                // The cursor shows SizeAll over a vertex of any selected line within 7 pixels.
                bool tutamac = _secili.Count > 0 && KoseBul(e.Location, _secili, 7, out _) != null;
                _alan.Cursor = tutamac ? Cursors.SizeAll : Cursors.Default;
                return false;
            }

            // In the parallel command the plane height is the first vertex Z of the source line,
            // so the cursor point lies on the source level.
            _imlecNoktasi = Yakala(e.Location, out _imlecYakalama, referansZ:
                _komut == DuzenKomutu.Paralel ? _paralelKaynak?.Noktalar[0][2] : null);

            if (_komut == DuzenKomutu.Paralel)
                _paralelOnizleme = ParalelHesapla(_imlecNoktasi);

            _konumLabel.Text = KomutIpucu() + (_imlecNoktasi != null
                ? "      " + NoktaMetni(_imlecNoktasi, _imlecYakalama) + OlcuMetni()
                : "");
            _alan.Invalidate();
            return true;
        }

        /// <summary>İmleçten son köşeye olan mesafe — ölçü komutu (Ölç) değilken de sürekli gösterilir.</summary>
        private string OlcuMetni()
        {
            // Positive _paralelUzakligi is shown as left (solda), negative as right (sağda).
            if (_komut == DuzenKomutu.Paralel)
                return _paralelOnizleme == null ? ""
                    : "   Paralel: " + Math.Abs(_paralelUzakligi).ToString("0.000") + " m " + (_paralelUzakligi > 0 ? "solda" : "sağda");

            // The start point is the first measuring click in the measure command and the last
            // vertex in the polyline command; in other commands no length is shown.
            double[] baslangic = _komut == DuzenKomutu.Olc
                ? _olcIlk
                : _komut == DuzenKomutu.CokluDogru && _yeniCizgi.Count > 0
                    ? _yeniCizgi[_yeniCizgi.Count - 1]
                    : null;
            if (baslangic == null || _imlecNoktasi == null) return "";
            double yatay = Mesafe2B(baslangic, _imlecNoktasi);
            double dz = _imlecNoktasi[2] - baslangic[2];
            return "   Uzunluk: " + yatay.ToString("0.000") + " m   ΔZ: " + dz.ToString("0.000") + " m";
        }
        /// <summary>Tek tıklama işlemi.</summary>
        private void Tikla(MouseEventArgs e)
        {
            // Nothing is done until a cloud is loaded.
            if (_bulut == null) return;
            // Shift or Ctrl makes a left click add to or toggle the selection instead of replacing
            // it.
            bool ekle = (ModifierKeys & (Keys.Shift | Keys.Control)) != 0;
            switch (_komut)
            {
                case DuzenKomutu.Sec:
                {
                    var bulunan = CizgiBul(e.Location, out int parca, out double t);
                    // Lines take priority: a cloud point is searched for only when no line is
                    // within 6 pixels.
                    int nokta = bulunan == null ? PikseldekiNokta(e.X, e.Y, 6) : -1;

                    // Sağ tık: üzerinde olan şeyi seç (orası değilse seçili olanlar kalır), menüyü aç.
                    if (e.Button == MouseButtons.Right)
                    {
                        // The selection is replaced only if the item under the cursor is not yet
                        // selected; right-clicking an already selected item keeps a multiple
                        // selection.
                        if (bulunan != null && !_secili.Contains(bulunan)) { _secili.Clear(); _seciliNoktalar.Clear(); _secili.Add(bulunan); }
                        else if (nokta >= 0 && !_seciliNoktalar.Contains(nokta)) { _secili.Clear(); _seciliNoktalar.Clear(); _seciliNoktalar.Add(nokta); }
                        SeciliPaneliGuncelle();
                        _alan.Invalidate();
                        // The line menu opens when a line was hit or, with no point under the
                        // cursor, when lines are still selected; otherwise the point menu opens if
                        // points are selected.
                        if (bulunan != null || (nokta < 0 && _secili.Count > 0)) _seciliMenusu.Show(_alan, e.Location);
                        else if (_seciliNoktalar.Count > 0) _noktaMenusu.Show(_alan, e.Location);
                        return;
                    }

                    if (e.Button != MouseButtons.Left) return;
                    if (!ekle) { _secili.Clear(); _seciliNoktalar.Clear(); }
                    // Remove returns false when the item was not selected, so this toggles: a
                    // selected item is dropped, an unselected one added.
                    if (bulunan != null && !_secili.Remove(bulunan)) _secili.Add(bulunan);
                    if (nokta >= 0 && !_seciliNoktalar.Remove(nokta)) _seciliNoktalar.Add(nokta);
                    SeciliPaneliGuncelle();
                    _alan.Invalidate();
                    if (bulunan != null)
                        _konumLabel.Text = "Seçili: " + bulunan.Tabaka + ", " + bulunan.Noktalar.Count + " köşe, " +
                                           bulunan.Boy().ToString("0.00") + " m" + (bulunan.Kapali ? ", kapalı" : "");
                    else if (nokta >= 0) _konumLabel.Text = "Seçili nokta: " + NoktaOzeti(nokta) + (_seciliNoktalar.Count > 1 ? "   (" + _seciliNoktalar.Count + " nokta seçili)" : "") + "   Sağ tık: özellikler";
                    return;
                }

                case DuzenKomutu.CokluDogru:
                    // Right click finishes the line; CizgiyiBitir discards it if it has fewer than
                    // two vertices.
                    if (e.Button == MouseButtons.Right) { CizgiyiBitir(); return; }
                    if (e.Button != MouseButtons.Left) return;
                    var p = Yakala(e.Location, out _);
                    if (p == null) return;
                    if (_yeniCizgi.Count > 0)
                    {
                        var son = _yeniCizgi[_yeniCizgi.Count - 1];
                        if (Mesafe2B(son, p) < 1e-6) return; // aynı noktaya ard arda iki köşe olmasın
                    }

                    _yeniCizgi.Add(p);
                    _alan.Invalidate();
                    return;

                case DuzenKomutu.Olc:
                    if (e.Button != MouseButtons.Left) return;
                    var nokta2 = Yakala(e.Location, out _);
                    if (nokta2 == null) return;
                    // The first click only stores the start point; the second click reports and
                    // clears it, so measurements come in pairs.
                    if (_olcIlk == null)
                    {
                        _olcIlk = nokta2;
                        _konumLabel.Text = KomutIpucu();
                        return;
                    }

                    double yatay = Mesafe2B(_olcIlk, nokta2);
                    double dz = nokta2[2] - _olcIlk[2];
                    // Example: horizontal 10 m and ΔZ 0.5 m give a slope length of about 10.012 m
                    // and a grade of %5.00; the grade is left out when the horizontal distance is
                    // under 1e-6.
                    double eğik = Math.Sqrt(yatay * yatay + dz * dz);
                    string sonuc = "Yatay: " + yatay.ToString("0.000") + " m   Eğik: " + eğik.ToString("0.000") + " m   ΔZ: " + dz.ToString("0.000") +
                                   " m" + (yatay > 1e-6 ? "   Eğim: %" + (100 * dz / yatay).ToString("0.00") : "") + "   Açıklık: " + Aciklik(_olcIlk, nokta2);
                    _olcIlk = null;
                    _konumLabel.Text = "Ölçü — " + sonuc;
                    // Each three-space separator becomes a line break in the message box.
                    MessageBox.Show(this, sonuc.Replace("   ", Environment.NewLine), "Ölç", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    _alan.Invalidate();
                    return;

                case DuzenKomutu.KoseEkle:
                    if (e.Button == MouseButtons.Left) KoseEkle(e.Location);
                    return;
                case DuzenKomutu.KoseSil:
                    if (e.Button == MouseButtons.Left) KoseSil(e.Location);
                    return;
                case DuzenKomutu.Bol:
                    if (e.Button == MouseButtons.Left) Bol(e.Location);
                    return;
                case DuzenKomutu.Paralel:
                    if (e.Button == MouseButtons.Right)
                    {
                        // Right click first drops a chosen source line; with no source it returns
                        // to the select command.
                        if (_paralelKaynak != null) ParalelKaynaginiBirak();
                        else KomutuSec(DuzenKomutu.Sec);
                        return;
                    }

                    if (e.Button == MouseButtons.Left) ParalelTikla(e.Location);
                    return;
            }
        }

        /// <summary>
        /// Returns the bearing in grads, clockwise from north (Y+), in 0-400. Atan2(dx, dy): east
        /// (1,0) gives 100 g, south (0,-1) gives 200 g, and west (-1,0) gives -100, which becomes
        /// 300 g.
        /// </summary>
        private static string Aciklik(double[] a, double[] b)
        {
            double dx = b[0] - a[0], dy = b[1] - a[1];
            double gon = Math.Atan2(dx, dy) * 200 / Math.PI; // kuzeyden (Y+) saat yönünde, grad
            if (gon < 0) gon += 400;
            return gon.ToString("0.0000") + " g";
        }

        #endregion

        #region Düzen düzenlemesi

        /// <summary>Çizilen çizgiyi bitirir; en az iki köşesi varsa aktif tabakaya eklenir.</summary>
        private void CizgiyiBitir()
        {
            // A line needs at least two vertices; shorter in-progress input is dropped without any
            // change being recorded.
            if (_yeniCizgi.Count >= 2)
            {
                DegisiklikOncesi();
                // Makes sure the active layer exists before the line is added to it.
                TabakaBulVeyaEkle(_aktifTabaka, null);
                var nesne = YeniCizgiNesnesi();
                _cizgiler.Add(nesne);
                _yeniCizgi.Clear();
                _konumLabel.Text = "Çizgi eklendi (" + nesne.Tabaka + ", " + nesne.Noktalar.Count + " köşe, " + nesne.Boy().ToString("0.00") + " m). " + KomutIpucu();
                CizimDegisti();
            }
            else
            {
                _yeniCizgi.Clear();
                _alan.Invalidate();
            }
        }

        /// <summary>İki köşe arasına yeni köşe — yükseklik iki köşeden ara değerlenir, bulut yakalanırsa o nokta olur.</summary>
        private void KoseEkle(Point e)
        {
            // The new vertex goes on the segment nearest to the cursor, at the ratio t along it.
            var cizgi = CizgiBul(e, out int parca, out double t);
            if (cizgi == null) return;
            int n = cizgi.Noktalar.Count;
            var A = cizgi.Noktalar[parca];
            // For the closing segment of a closed line B is vertex 0; inserting at parca+1 = n
            // then appends at the end, between the last vertex and the first.
            var B = cizgi.Noktalar[(parca + 1) % n];
            int dizin = _bulutYakala ? PikseldekiNokta(e.X, e.Y, 6) : -1;
            // A snapped cloud point is used as it is; otherwise X, Y and Z are interpolated.
            // Example: t=0.25 between Z 100 and Z 104 gives Z 101.
            var yeni = dizin >= 0
                ? BulutNoktasi(dizin)
                : new[] { A[0] + t * (B[0] - A[0]), A[1] + t * (B[1] - A[1]), A[2] + t * (B[2] - A[2]) };
            DegisiklikOncesi();
            cizgi.Noktalar.Insert(parca + 1, yeni);
            CizimDegisti();
        }

        /// <summary>İmlecin yakınındaki köşe silinir; iki köşeden az kalan çizgi de silinir.</summary>
        private void KoseSil(Point e)
        {
            var cizgi = KoseBul(e, GorunenCizgiler(), 10, out int sira);
            if (cizgi == null) return;
            DegisiklikOncesi();
            cizgi.Noktalar.RemoveAt(sira);
            // A line with fewer than three vertices can no longer be closed, and one with fewer
            // than two is removed from the drawing.
            if (cizgi.Noktalar.Count < 3) cizgi.Kapali = false;
            if (cizgi.Noktalar.Count < 2) _cizgiler.Remove(cizgi);
            CizimDegisti();
        }

        /// <summary>Bir çizgiyi aynı tabakada iki çizgiye böler; kapalı çizgiyi o noktadan açar.</summary>
        private void Bol(Point e)
        {
            // A vertex within 10 pixels is used as the split point; otherwise a vertex is inserted
            // on the nearest segment and that is used.
            var cizgi = KoseBul(e, GorunenCizgiler(), 10, out int sira);
            if (cizgi == null)
            {
                // Köşeye değil, çizgiye tıklandı — orada yeni köşe ekleyip oradan böl.
                cizgi = CizgiBul(e, out int parca, out double t);
                if (cizgi == null) return;
                DegisiklikOncesi();
                var A = cizgi.Noktalar[parca];
                var B = cizgi.Noktalar[(parca + 1) % cizgi.Noktalar.Count];
                cizgi.Noktalar.Insert(parca + 1, new[] { A[0] + t * (B[0] - A[0]), A[1] + t * (B[1] - A[1]), A[2] + t * (B[2] - A[2]) });
                sira = parca + 1;
            }
            else
            {
                DegisiklikOncesi();
            }

            int n = cizgi.Noktalar.Count;
            if (cizgi.Kapali)
            {
                var dizi = new List<double[]>();
                // A closed line is rotated to start and end at the split vertex, with n+1 cloned
                // points so the two ends are separate arrays. Example: n=4, sira=2 gives order
                // 2,3,0,1,2.
                for (int i = 0; i <= n; i++) dizi.Add((double[])cizgi.Noktalar[(sira + i) % n].Clone());
                cizgi.Noktalar.Clear();
                cizgi.Noktalar.AddRange(dizi);
                cizgi.Kapali = false;
                _konumLabel.Text = "Kapalı çizgi açıldı.";
            }
            else if (sira > 0 && sira < n - 1)
            {
                var ikinci = new LasHalihazirCizgisi { Tabaka = cizgi.Tabaka };
                ikinci.Noktalar.AddRange(cizgi.Noktalar.Skip(sira).Select(p => (double[])p.Clone()));
                cizgi.Noktalar.RemoveRange(sira + 1, n - sira - 1);
                _cizgiler.Insert(_cizgiler.IndexOf(cizgi) + 1, ikinci);
                _secili.Remove(cizgi);
                _konumLabel.Text = "Çizgi ikiye bölündü.";
            }
            else
            {
                // The first or last vertex of an open line has nothing on one side, so no split
                // happens there.
                _konumLabel.Text = "Çizginin ucundan bölünmez.";
            }

            CizimDegisti();
        }

        /// <summary>Solda pozitif, sağda negatif.</summary>
        private bool ParalelMesafesi(out double d)
        {
            d = 0;
            // A comma is accepted as the decimal separator, and parsing uses the invariant
            // culture. An empty, unparsable or zero value gives false, and the cursor distance is
            // used instead.
            string metin = _paralelMesafeKutusu?.Text.Trim().Replace(',', '.') ?? "";
            return metin.Length > 0 && double.TryParse(metin, System.Globalization.NumberStyles.Float,
                       System.Globalization.CultureInfo.InvariantCulture, out d) && Math.Abs(d) > 1e-6;
        }

        /// <summary>Paralel mesafesi kutusunda Enter: ipucu ve önizleme yeni mesafeyle yenilenir.</summary>
        private void ParalelMesafeUygula()
        {
            if (_komut == DuzenKomutu.Paralel) _paralelOnizleme = ParalelHesapla(_imlecNoktasi);
            _konumLabel.Text = KomutIpucu();
            _alan.Invalidate();
        }

        private void ParalelKaynaginiBirak()
        {
            _paralelKaynak = null;
            _paralelOnizleme = null;
            _konumLabel.Text = KomutIpucu();
            _alan.Invalidate();
        }

        /// <summary>İlk tıklama kaynak çizgi (hiçbir şekil değişmez), ikinci hangi tarafa olacağı.</summary>
        private void ParalelTikla(Point e)
        {
            if (_paralelKaynak == null)
            {
                // The first click only chooses the source; if it hits no line the source stays
                // null and the next click tries again.
                _paralelKaynak = CizgiBul(e, out _, out _);
                _paralelOnizleme = null;
                _konumLabel.Text = KomutIpucu();
                _alan.Invalidate();
                return;
            }

            // The second click takes its side from the snapped point at the source height; if that
            // yields no offset line nothing is added.
            var cizgi = ParalelHesapla(Yakala(e, out _, referansZ: _paralelKaynak.Noktalar[0][2]));
            if (cizgi == null) return;
            DegisiklikOncesi();
            _cizgiler.Add(cizgi);
            _paralelKaynak = null;
            _paralelOnizleme = null;
            _konumLabel.Text = "Paralel çizgi eklendi (" + cizgi.Tabaka + ", " + Math.Abs(_paralelUzakligi).ToString("0.000") +
                               " m). " + KomutIpucu();
            CizimDegisti();
        }

        private LasHalihazirCizgisi ParalelHesapla(double[] imlec)
        {
            var kaynak = _paralelKaynak;
            // Needs a source, a cursor point and at least two vertices.
            if (kaynak == null || imlec == null || kaynak.Noktalar.Count < 2) return null;
            int n = kaynak.Noktalar.Count;
            int parcaSay = kaynak.Kapali && n > 2 ? n : n - 1;

            // İmlecin yeni tarafı: kaynak çizginin imlece en yakın parçasına olan işaretli mesafesi.
            double enKisa = double.MaxValue, isaret = 0;
            for (int i = 0; i < parcaSay; i++)
            {
                var A = kaynak.Noktalar[i];
                var B = kaynak.Noktalar[(i + 1) % n];
                double vx = B[0] - A[0], vy = B[1] - A[1];
                double kl = vx * vx + vy * vy;
                if (kl < 1e-12) continue;
                double t = Math.Max(0, Math.Min(1, ((imlec[0] - A[0]) * vx + (imlec[1] - A[1]) * vy) / kl));
                double ex = imlec[0] - A[0] - t * vx, ey = imlec[1] - A[1] - t * vy;
                double uzak = ex * ex + ey * ey;
                if (uzak < enKisa)
                {
                    enKisa = uzak;
                    // The cross product gives the side: positive means left of the direction A to
                    // B. Example: A=(0,0), B=(10,0), cursor (3,2): t=0.3, squared distance 4, sign
                    // +1, so isaret=+2, 2 m to the left.
                    isaret = Math.Sign(vx * (imlec[1] - A[1]) - vy * (imlec[0] - A[0])) * Math.Sqrt(uzak);
                }
            }

            // A typed distance sets the size and the cursor only the side; if the cursor lies
            // exactly on the line the sign is 0 and no line results.
            double d = ParalelMesafesi(out double sabit) ? Math.Sign(isaret) * Math.Abs(sabit) : isaret;
            if (Math.Abs(d) < 1e-6) return null;
            var noktalar = ParalelNoktalar(kaynak.Noktalar, kaynak.Kapali, d);
            if (noktalar == null) return null;
            // Stored for the status text and the label written when the line is added.
            _paralelUzakligi = d;
            var sonuc = new LasHalihazirCizgisi { Tabaka = kaynak.Tabaka };
            // The copy stays closed only if it still has more than two vertices after duplicates
            // are removed.
            sonuc.Kapali = kaynak.Kapali && noktalar.Count > 2;
            sonuc.Noktalar.AddRange(noktalar);
            return sonuc;
        }

        /// <summary>Ardışık aynı köşeler atlanır; ilk ve son açık çizgide yalnız kendi parçasının diklisi.</summary>
        private static List<double[]> ParalelNoktalar(IList<double[]> kaynak, bool kapali, double d)
        {
            // Consecutive vertices with the same X and Y are dropped, because a zero-length
            // segment has no normal.
            var noktalar = new List<double[]>();
            foreach (var p in kaynak)
                if (noktalar.Count == 0 || Mesafe2B(noktalar[noktalar.Count - 1], p) > 1e-6) noktalar.Add(p);
            // A closed line whose last vertex repeats the first loses that copy, so the closing
            // segment is not counted twice.
            if (kapali && noktalar.Count > 2 && Mesafe2B(noktalar[0], noktalar[noktalar.Count - 1]) < 1e-6)
                noktalar.RemoveAt(noktalar.Count - 1);
            int n = noktalar.Count;
            if (n < 2) return null;
            kapali = kapali && n > 2;
            int parcaSay = kapali ? n : n - 1;

            var norm = new double[parcaSay][];
            for (int i = 0; i < parcaSay; i++)
            {
                var A = noktalar[i];
                var B = noktalar[(i + 1) % n];
                double uz = Mesafe2B(A, B);
                // Unit left normal of each segment. Example: (0,0) to (10,0) gives (0,1), and d=2
                // moves both ends to Y=2.
                norm[i] = new[] { -(B[1] - A[1]) / uz, (B[0] - A[0]) / uz };
            }

            var sonuc = new List<double[]>(n);
            for (int i = 0; i < n; i++)
            {
                // Vertex i lies between segments i-1 and i; an open line has no segment before its
                // first vertex or after its last, so those use a single normal.
                int once = kapali ? (i - 1 + n) % n : i - 1;
                int sonra = kapali || i < n - 1 ? i : -1;
                double nx, ny;
                if (once < 0)
                {
                    nx = norm[sonra][0];
                    ny = norm[sonra][1];
                }
                else if (sonra < 0)
                {
                    nx = norm[once][0];
                    ny = norm[once][1];
                }
                else
                {
                    // Miter ofseti: iki normalin toplamı (1 + n1·n2) ile bölünür;
                    // çok keskin köşede uzama 4 katla sınırlanır.
                    double sx = norm[once][0] + norm[sonra][0], sy = norm[once][1] + norm[sonra][1];
                    // For normals at angle θ the sum has length 2cos(θ/2) and 1+n1·n2 is
                    // 2cos²(θ/2), so the offset vector has length 1/cos(θ/2) and both offset
                    // segments stay at distance d. Example: a right-angle turn from (0,1) to
                    // (-1,0) gives (-1,1), length √2.
                    double nokta = 1 + norm[once][0] * norm[sonra][0] + norm[once][1] * norm[sonra][1];
                    // 0.125 is where 1/cos(θ/2) reaches 4; sharper corners are clamped to 4 along
                    // the bisector.
                    if (nokta >= 0.125)
                    {
                        nx = sx / nokta;
                        ny = sy / nokta;
                    }
                    else
                    {
                        double len = Math.Sqrt(sx * sx + sy * sy);
                        // Opposite normals, a full reversal, have no bisector, so the previous
                        // normal is used.
                        if (len < 1e-9)
                        {
                            nx = norm[once][0];
                            ny = norm[once][1];
                        }
                        else
                        {
                            nx = sx / len * 4;
                            ny = sy / len * 4;
                        }
                    }
                }

                // Only X and Y are offset; each new vertex keeps the Z of its source vertex.
                sonuc.Add(new[] { noktalar[i][0] + d * nx, noktalar[i][1] + d * ny, noktalar[i][2] });
            }

            return sonuc;
        }

        /// <summary>Seçili çizgiler silinir.</summary>
        private void SeciliSil()
        {
            // Only selected lines are removed; selected cloud points stay.
            if (_secili.Count == 0) return;
            DegisiklikOncesi();
            _cizgiler.RemoveAll(c => _secili.Contains(c));
            _secili.Clear();
            CizimDegisti();
        }

        #endregion
    }
}
