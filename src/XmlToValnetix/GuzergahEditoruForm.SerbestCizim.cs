/*
 * Handles clicks on the route editor's drawing panel. Panel_NoktaTiklandi routes each click by the
 * active _komut: some commands go to their own handlers, and the rest go to a switch that edits
 * _guzergah. That switch rebuilds the route from its vertex model (coordinates plus one series per
 * interior vertex), appends a curve after the last segment, inserts spirals, or deletes segments.
 * A copy of the route is taken before an edit and is pushed onto _geriAlListesi only when the edit
 * reports success, after which the table is refilled and the panel redrawn. Free drawing keeps
 * pending clicks in _ilkNokta and _araNokta between calls. SerbestCizimTikla turns those clicks
 * into a line or a three-point curve, ParcayiYerlestir attaches the result to the main or detached
 * segment list, and SerbestCizimOnizleme draws a dashed preview from the same fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    public partial class GuzergahEditoruForm : OlcekliForm
    {
        /// <summary>
        /// Receives a click already in world coordinates. Five command groups are handed to their
        /// own methods and return before any copy is taken here. Every other command falls through
        /// to the switch below.
        /// </summary>
        private void Panel_NoktaTiklandi(double x, double y)
        {
            // With no active command the click has no effect at all, not even a redraw.
            if (_komut == EkranKomutu.Yok) return;
            if (_komut == EkranKomutu.ObjedenOlustur)
            {
                ObjeSecimiTikla(x, y);
                return;
            }
            if (_komut == EkranKomutu.DogrultudanCiz)
            {
                DogrultudanCizTikla(x, y);
                return;
            }
            if (_komut == EkranKomutu.DogruIkiNokta || _komut == EkranKomutu.KurpUcNoktaSerbest)
            {
                SerbestCizimTikla(x, y);
                return;
            }
            if (_komut == EkranKomutu.BoslukSec)
            {
                BoslukSecTikla(x, y);
                return;
            }
            if (_komut == EkranKomutu.TekSpiralBagla)
            {
                TekSpiralBaglaTikla(x, y);
                return;
            }
            // The copy is taken before any change. It is added to the undo list only when tamam
            // ends up true, so an edit that fails or is cancelled leaves no undo entry.
            GuzergahNesnesi onceki = _guzergah.Kopyala();
            string hata = null;
            bool tamam = false;
            // A fixed 8 divided by the view scale, so the hit tolerance shrinks in world units as
            // Olcek grows. For example, Olcek 4 gives 2 and Olcek 0.5 gives 16.
            double duyarlik = 8.0 / _panel.Gorunum.Olcek;

            switch (_komut)
            {
                case EkranKomutu.SomeCiz:
                    {
                        // On an empty route the first click is only stored in _ilkNokta. The
                        // second click builds a two-vertex model with no series, because a
                        // two-point route has no interior vertex.
                        if (_guzergah.Parcalar.Count == 0)
                        {
                            if (_ilkNokta == null)
                            {
                                _ilkNokta = new double[] { x, y };
                            }
                            else
                            {
                                tamam = _guzergah.SomeModelindenKur(new List<double[]> { _ilkNokta, new double[] { x, y } },
                                    new List<List<GuzergahParcasi>>(), out hata);
                                // _ilkNokta is cleared only on success, so after a failed build
                                // the next click retries the second point against the same first
                                // point.
                                if (tamam) _ilkNokta = null;
                            }
                            break;
                        }
                        // A non-empty route must be expressible as a vertex model; otherwise an
                        // error is shown and nothing changes.
                        if (!_guzergah.SomeModeliAl(out List<double[]> eskiKoordinat, out List<List<GuzergahParcasi>> ekSeriler))
                        {
                            hata = "Bu güzergah some noktalarıyla düzenlenemiyor.";
                            break;
                        }
                        // Appending a new end vertex makes the old end vertex interior. It
                        // therefore gets an empty series, which keeps seriler[i] paired with
                        // coordinate i+1 as the other cases below expect.
                        ekSeriler.Add(new List<GuzergahParcasi>());
                        eskiKoordinat.Add(new double[] { x, y });
                        tamam = _guzergah.SomeModelindenKur(eskiKoordinat, ekSeriler, out hata);
                        break;
                    }
                case EkranKomutu.SomeEkle:
                    {
                        // If the route has no vertex model, this command does nothing and shows no
                        // message.
                        if (_guzergah.SomeModeliAl(out List<double[]> koordinatlar, out List<List<GuzergahParcasi>> seriler))
                        {
                            int enIyiSome = -1;
                            double enKucukMesafe = double.MaxValue;
                            // Finds the leg nearest the click by projecting the click onto each
                            // leg, clamping t to [0,1] and comparing squared distances. Example:
                            // for a leg from (0,0) to (10,0) and a click at (4,3), t = 40/100 =
                            // 0.4, the foot is (4,0) and the squared distance is 9; a click at
                            // (-2,1) clamps t to 0 and gives 5.
                            for (int i = 0; i + 1 < koordinatlar.Count; i++)
                            {
                                double px = koordinatlar[i][0], py = koordinatlar[i][1];
                                double dgx = koordinatlar[i + 1][0] - px, dgy = koordinatlar[i + 1][1] - py;
                                double uzunlukKare = dgx * dgx + dgy * dgy;
                                // A leg whose squared length is below 1e-12 uses t = 0, so the
                                // projection never divides by a near-zero length.
                                double t = uzunlukKare < 1e-12
                                    ? 0
                                    : Math.Max(0, Math.Min(1, ((x - px) * dgx + (y - py) * dgy) / uzunlukKare));
                                double mesafe = Math.Pow(px + t * dgx - x, 2) + Math.Pow(py + t * dgy - y, 2);
                                if (mesafe < enKucukMesafe)
                                {
                                    enKucukMesafe = mesafe;
                                    enIyiSome = i;
                                }
                            }
                            if (enIyiSome >= 0)
                            {
                                // The new vertex goes between vertices enIyiSome and enIyiSome+1.
                                // Its empty series is inserted at index enIyiSome because series i
                                // belongs to coordinate i+1, so the new corner starts with no
                                // curve.
                                koordinatlar.Insert(enIyiSome + 1, new double[] { x, y });
                                seriler.Insert(enIyiSome, new List<GuzergahParcasi>());
                                tamam = _guzergah.SomeModelindenKur(koordinatlar, seriler, out hata);
                            }
                        }
                        break;
                    }
                case EkranKomutu.KurpTegetNokta:
                case EkranKomutu.KurpYaricapNokta:
                case EkranKomutu.KurpUcNokta:
                    {
                        // All three curve commands start from the end point and end heading of the
                        // last main segment.
                        GuzergahParcasi son = _guzergah.Parcalar[_guzergah.Parcalar.Count - 1];
                        double bx = son.BitisX, by = son.BitisY, bAcisi = son.BitisAcisi;
                        double dx = x - bx, dy = y - by;
                        double uzunluk = Math.Sqrt(dx * dx + dy * dy);
                        // A click within 1e-6 of the end point gives no direction, so it is
                        // ignored without a message.
                        if (uzunluk < 1e-6) break;
                        if (_komut == EkranKomutu.KurpTegetNokta)
                        {
                            // The chord from the end point to the click makes angle aciFarki with
                            // the heading. For a tangent arc that angle is half the central angle.
                            double aciFarki = AciFarki(Math.Atan2(dy, dx) - bAcisi);
                            // An angle near 0 or near π means the click lies on the heading line,
                            // ahead or behind. Then sin is about 0 and the radius would be
                            // unbounded.
                            if (Math.Abs(aciFarki) < 1e-6 || Math.Abs(aciFarki) > Math.PI - 1e-6)
                            {
                                hata = "Tıklanan nokta güzergahın doğrultusu üzerinde; kurp oluşmuyor.";
                                break;
                            }
                            // Uses chord = 2R·|sin θ|, with arc length R·2|θ|. Example: a chord of
                            // 10 at θ = 30° gives R = 10/(2·0.5) = 10 and length 10·π/3 ≈ 10.47. A
                            // positive θ records a left turn.
                            double yar = uzunluk / (2.0 * Math.Abs(Math.Sin(aciFarki)));
                            tamam = SonaParcaEkle(new GuzergahParcasi
                            {
                                Tip = GuzergahParcaTipi.Kurp,
                                Uzunluk = yar * 2.0 * Math.Abs(aciFarki),
                                YaricapBaslangic = yar,
                                YaricapBitis = yar,
                                Yon = aciFarki > 0 ? DonusYonu.Sol : DonusYonu.Sag
                            });
                        }
                        else if (_komut == EkranKomutu.KurpYaricapNokta)
                        {
                            // The sign of the cross product of the heading (cos, sin) with the
                            // vector to the click picks the side of the centre. When it is
                            // positive, yon is +1 and the turn is recorded as Sol.
                            bool saga = Math.Cos(bAcisi) * dy - Math.Sin(bAcisi) * dx > 0;
                            double yon = saga ? 1 : -1;
                            double yar = _komutYaricapi;
                            // The centre lies _komutYaricapi away along the normal (-sin,
                            // cos)·yon, so the arc stays tangent to the last segment. The click
                            // fixes only the end angle, not the radius.
                            double mx = bx - yon * yar * Math.Sin(bAcisi);
                            double my = by + yon * yar * Math.Cos(bAcisi);
                            // The sweep is measured from the radius through the end point to the
                            // radius through the click, multiplied by yon so it counts in the
                            // turning direction. Non-positive values get 2π added, giving a sweep
                            // in (0, 2π]; a quarter turn yields π/2 and length R·π/2.
                            double aciFarki = yon * AciFarki(Math.Atan2(y - my, x - mx) - Math.Atan2(by - my, bx - mx));
                            if (aciFarki <= 0) aciFarki += 2 * Math.PI;
                            if (aciFarki < 1e-6) break;
                            tamam = SonaParcaEkle(new GuzergahParcasi
                            {
                                Tip = GuzergahParcaTipi.Kurp,
                                Uzunluk = yar * aciFarki,
                                YaricapBaslangic = yar,
                                YaricapBitis = yar,
                                Yon = saga ? DonusYonu.Sol : DonusYonu.Sag
                            });
                        }
                        else
                        {
                            // The first click of this mode is kept in _araNokta as the curve's end
                            // point. The second click is the point the circle passes through.
                            if (_araNokta == null)
                            {
                                _araNokta = new double[] { x, y };
                                _komutLabel.Text = "Şimdi kurbun üzerinden geçeceği noktayı tıklayın.";
                                break;
                            }
                            double nx1 = _araNokta[0], ny1 = _araNokta[1];
                            _araNokta = null;
                            _komutLabel.Text = "Kurbun bitiş noktasını, sonra üzerinden geçeceği noktayı tıklayın. Bitirmek için sağ tık ya da Esc.";
                            // Twice the signed area of the triangle formed by the end point, the
                            // pass-through point and the stored point. Near zero the three are
                            // collinear and no circumcircle exists.
                            double payda = 2.0 * (bx * (y - ny1) + x * (ny1 - by) + nx1 * (by - y));
                            if (Math.Abs(payda) < 1e-9)
                            {
                                hata = "Üç nokta aynı doğru üzerinde; kurp oluşmuyor.";
                                break;
                            }
                            // Circumcentre formula: the squared distances from the origin weighted
                            // by the opposite coordinate differences, divided by payda.
                            double uzBitis = bx * bx + by * by;
                            double uzOrta = x * x + y * y;
                            double uzYeni = nx1 * nx1 + ny1 * ny1;
                            double mx = (uzBitis * (y - ny1) + uzOrta * (ny1 - by) + uzYeni * (by - y)) / payda;
                            double my = (uzBitis * (nx1 - x) + uzOrta * (bx - nx1) + uzYeni * (x - bx)) / payda;
                            double yarcap = Math.Sqrt((bx - mx) * (bx - mx) + (by - my) * (by - my));
                            // The orientation of start → pass-through → end decides which way the
                            // arc turns.
                            bool saga = (x - bx) * (ny1 - y) - (y - by) * (nx1 - x) > 0;
                            double yon = saga ? 1 : -1;
                            // The sweep runs from the start radius to the radius through the
                            // stored end point, then is brought into (0, 2π] as above.
                            double aciFarki = yon * AciFarki(
                                Math.Atan2(ny1 - my, nx1 - mx) - Math.Atan2(by - my, bx - mx));
                            if (aciFarki <= 0) aciFarki += 2 * Math.PI;
                            // This circle need not be tangent to the last segment. The tangent
                            // heading at its start is therefore compared with the end heading, and
                            // the difference is stored as KirikAcisi.
                            double objeAcisi = Math.Atan2(by - my, bx - mx) + yon * Math.PI / 2.0;
                            tamam = SonaParcaEkle(new GuzergahParcasi
                            {
                                Tip = GuzergahParcaTipi.Kurp,
                                Uzunluk = yarcap * aciFarki,
                                YaricapBaslangic = yarcap,
                                YaricapBitis = yarcap,
                                Yon = saga ? DonusYonu.Sol : DonusYonu.Sag,
                                KirikAcisi = AciFarki(objeAcisi - bAcisi)
                            });
                        }
                        break;
                    }
                case EkranKomutu.SpiralKurbaEkle:
                    {
                        // The clicked segment must be a curve listed in some vertex's
                        // ParcaSiralari. That vertex's index selects its entry in seriler.
                        int parcaNo = _guzergah.ParcaBul(x, y, duyarlik);
                        if (parcaNo >= 0)
                        {
                            int someIndis = _guzergah.Someler.FindIndex(s => s.ParcaSiralari.Contains(parcaNo));
                            if (_guzergah.Parcalar[parcaNo].Tip != GuzergahParcaTipi.Kurp || someIndis < 0
                                || !_guzergah.SomeModeliAl(out List<double[]> koordinatlar, out List<List<GuzergahParcasi>> seriler))
                            {
                                hata = "Bir some noktasına bağlı kurbu tıklayın.";
                                break;
                            }
                            GuzergahParcasi kurp = _guzergah.Parcalar[parcaNo];
                            // Existing entry and exit spirals are recognised by an infinite start
                            // or end radius. Their lengths prefill the dialog; otherwise the last
                            // used lengths are offered.
                            GuzergahParcasi mevcutGir = seriler[someIndis].FirstOrDefault(
                                p => p.Tip == GuzergahParcaTipi.Spiral && double.IsInfinity(p.YaricapBaslangic));
                            GuzergahParcasi mevcutCik = seriler[someIndis].LastOrDefault(
                                p => p.Tip == GuzergahParcaTipi.Spiral && double.IsInfinity(p.YaricapBitis));
                            // Cancelling the dialog or entering a negative length ends the command
                            // silently. A zero length means that spiral is left out.
                            if (!DegerleriSor($"Kurba Spiral Ekle (R={Sayi(kurp.YaricapBaslangic)})",
                                    new[] { "Giriş spirali boyu L1 (m, 0: yok):", "Çıkış spirali boyu L2 (m, 0: yok):" },
                                    new[] { mevcutGir?.Uzunluk ?? _sonGirisSpirali, mevcutCik?.Uzunluk ?? _sonCikisSpirali },
                                    out double[] sonuc) || sonuc[0] < 0 || sonuc[1] < 0)
                                break;
                            // Accepted values become the defaults for the next spiral or curve
                            // dialog.
                            _sonGirisSpirali = sonuc[0];
                            _sonCikisSpirali = sonuc[1];
                            double yarcap = kurp.YaricapBaslangic;
                            List<GuzergahParcasi> yeniSeri = new List<GuzergahParcasi>();
                            if (sonuc[0] > 0)
                            {
                                yeniSeri.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Spiral, Uzunluk = sonuc[0],
                                    YaricapBaslangic = double.PositiveInfinity, YaricapBitis = yarcap });
                            }
                            yeniSeri.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Kurp, Uzunluk = 1.0,
                                YaricapBaslangic = yarcap, YaricapBitis = yarcap });
                            if (sonuc[1] > 0)
                            {
                                yeniSeri.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Spiral, Uzunluk = sonuc[1],
                                    YaricapBaslangic = yarcap, YaricapBitis = double.PositiveInfinity });
                            }
                            // The whole series for that vertex is replaced, so it then holds only
                            // the optional entry spiral, the curve and the optional exit spiral.
                            seriler[someIndis] = yeniSeri;
                            tamam = _guzergah.SomeModelindenKur(koordinatlar, seriler, out hata);
                        }
                        break;
                    }
                case EkranKomutu.AraSpiralEkle:
                    {
                        // Segments are looked up first on the main route and then among detached
                        // segments. kopuk records which list matched, because both clicks must
                        // come from the same list.
                        bool kopuk = false;
                        int tiklanan = _guzergah.ParcaBul(x, y, duyarlik);
                        if (tiklanan < 0)
                        {
                            tiklanan = _guzergah.KopukParcaBul(x, y, duyarlik);
                            kopuk = tiklanan >= 0;
                        }
                        if (tiklanan < 0) break;
                        // The first click, or a repeat click on the selected segment, (re)stores
                        // the selection and highlights it in the matching list.
                        if (_araSpiralIlk < 0 || (_araSpiralIlk == tiklanan && _araSpiralKopuk == kopuk))
                        {
                            _araSpiralIlk = tiklanan;
                            _araSpiralKopuk = kopuk;
                            if (kopuk) _guzergah.VurguluKopukParca = tiklanan; else _guzergah.VurguluParca = tiklanan;
                            // Numbers are shown 1-based, with a "K" prefix for detached segments.
                            _komutLabel.Text = (kopuk ? "K" : "") + (tiklanan + 1)
                                + ". parça seçildi. Ona bitişik ikinci parçayı tıklayın.";
                        }
                        else
                        {
                            int otekiIlk = _araSpiralIlk;
                            bool ilkKopuk = _araSpiralKopuk;
                            // The selection is reset before the checks, so after an error the next
                            // click starts a new pair.
                            _araSpiralIlk = -1;
                            _komutLabel.Text = "Spiral eklenecek yerin birinci parçasını tıklayın"
                                + " (doğru ya da kurp). Bitirmek için sağ tık ya da Esc.";
                            // The two segments must be neighbours in the same list. Example: main
                            // segments 3 and 4 give AraSpiralEkle(false, 3); 3 and 5, or detached
                            // 3 with main 4, are rejected.
                            if (ilkKopuk != kopuk || Math.Abs(otekiIlk - tiklanan) != 1)
                            {
                                hata = "Tıklanan iki parça art arda değil; aralarına spiral eklenemez.";
                                break;
                            }
                            tamam = AraSpiralEkle(kopuk, Math.Min(otekiIlk, tiklanan), out hata);
                        }
                        break;
                    }
                case EkranKomutu.SomeSil:
                    {
                        // Deleting vertex someNo removes coordinate someNo+1 and its series, so
                        // the neighbouring legs join directly.
                        int someNo = SomeBul(x, y);
                        if (someNo >= 0 && _guzergah.SomeModeliAl(
                            out List<double[]> eskiKoordinat, out List<List<GuzergahParcasi>> seriler))
                        {
                            eskiKoordinat.RemoveAt(someNo + 1);
                            seriler.RemoveAt(someNo);
                            tamam = _guzergah.SomeModelindenKur(eskiKoordinat, seriler, out hata);
                        }
                        break;
                    }
                case EkranKomutu.KurpYerlestir:
                case EkranKomutu.SpiralliKurpYerlestir:
                    {
                        int someNo = SomeBul(x, y);
                        if (someNo >= 0 && _guzergah.SomeModeliAl(
                            out List<double[]> eskiKoordinat, out List<List<GuzergahParcasi>> seriler))
                        {
                            // An existing curve and spirals at the clicked vertex prefill the
                            // dialog; otherwise the last used radius and lengths are offered.
                            GuzergahParcasi kurp = seriler[someNo].FirstOrDefault(
                                p => p.Tip == GuzergahParcaTipi.Kurp);
                            GuzergahParcasi mevcutGir = seriler[someNo].FirstOrDefault(
                                p => p.Tip == GuzergahParcaTipi.Spiral && double.IsInfinity(p.YaricapBaslangic));
                            GuzergahParcasi mevcutCik = seriler[someNo].LastOrDefault(
                                p => p.Tip == GuzergahParcaTipi.Spiral && double.IsInfinity(p.YaricapBitis));
                            bool spiralli = _komut == EkranKomutu.SpiralliKurpYerlestir;
                            if (KurpDegerleriniSor(spiralli,
                                kurp?.YaricapBaslangic ?? _sonYaricap,
                                mevcutGir?.Uzunluk ?? _sonGirisSpirali,
                                mevcutCik?.Uzunluk ?? _sonCikisSpirali,
                                out double yeniYar, out double yeniGir, out double yeniCik))
                            {
                                // Spiral lengths are remembered only when the spiral variant was
                                // used.
                                _sonYaricap = yeniYar;
                                if (spiralli) { _sonGirisSpirali = yeniGir; _sonCikisSpirali = yeniCik; }
                                List<GuzergahParcasi> yeniSeri = new List<GuzergahParcasi>();
                                if (!spiralli)
                                {
                                    // Spiralsiz yerleştirme var olan spiralleri yok etmez.
                                    yeniGir = mevcutGir?.Uzunluk ?? 0;
                                    yeniCik = mevcutCik?.Uzunluk ?? 0;
                                }
                                if (yeniGir > 0)
                                {
                                    yeniSeri.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Spiral, Uzunluk = yeniGir,
                                        YaricapBaslangic = double.PositiveInfinity, YaricapBitis = yeniYar });
                                }
                                // Every placement writes a series with exactly one curve, plus
                                // entry or exit spirals when their length is positive.
                                yeniSeri.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Kurp, Uzunluk = 1.0,
                                    YaricapBaslangic = yeniYar, YaricapBitis = yeniYar });
                                if (yeniCik > 0)
                                {
                                    yeniSeri.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Spiral, Uzunluk = yeniCik,
                                        YaricapBaslangic = yeniYar, YaricapBitis = double.PositiveInfinity });
                                }
                                seriler[someNo] = yeniSeri;
                                tamam = _guzergah.SomeModelindenKur(eskiKoordinat, seriler, out hata);
                            }
                        }
                        break;
                    }
                case EkranKomutu.ParcaSil:
                    {
                        // Önce spiral olmayan parçalar, bulunamazsa some noktasının parçası, sonra spiraller,
                        // en son kopuk parçalar denenir.
                        int hedef = _guzergah.ParcaBul(x, y, duyarlik,
                            p => p.Tip != GuzergahParcaTipi.Spiral);
                        // When the vertex fallback is used, it takes the first segment listed for
                        // that vertex.
                        int someNo = SomeBul(x, y);
                        if (hedef < 0 && someNo >= 0 && _guzergah.Someler[someNo].ParcaSiralari.Count > 0)
                            hedef = _guzergah.Someler[someNo].ParcaSiralari[0];
                        if (hedef < 0) hedef = _guzergah.ParcaBul(x, y, duyarlik);
                        if (hedef < 0)
                        {
                            // Detached segments are reached only when no main segment or vertex
                            // matched. Deleting one always counts as a change.
                            int kopukHedef = _guzergah.KopukParcaBul(x, y, duyarlik);
                            if (kopukHedef >= 0)
                            {
                                _guzergah.KopukParcalariSil(new int[] { kopukHedef });
                                tamam = true;
                            }
                            break;
                        }
                        // For a non-spiral segment, the curve setup holding it is removed first.
                        // If that succeeds or reports an error the command ends; otherwise the
                        // segment is removed with ParcaSilKopukBirak, which is also the path
                        // spirals always take.
                        if (_guzergah.Parcalar[hedef].Tip != GuzergahParcaTipi.Spiral)
                        {
                            // Kurbu silmek, onu tutan some kurulumunu da kaldırır.
                            tamam = SomeKurplariniKaldir(new int[] { hedef }, out hata);
                            if (tamam || hata != null) break;
                        }
                        _guzergah.ParcaSilKopukBirak(new int[] { hedef });
                        tamam = true;
                        break;
                    }
            }

            // An error is shown even when nothing changed.
            if (hata != null)
                MessageBox.Show(hata, "Güzergah Editörü", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            if (tamam)
            {
                // Runs only after a successful edit: store the undo copy, call SabitleriBirak(0),
                // refill the table keeping the current row (or row 0), and highlight the first
                // segment if nothing is highlighted.
                _geriAlListesi.Add(onceki);
                _guzergah.SabitleriBirak(0);
                Doldur(_tablo.CurrentCell?.RowIndex ?? 0);
                if (_guzergah.VurguluParca < 0) _guzergah.VurguluParca = 0;
                // After the first successful point of SomeCiz, the hint switches to the
                // append-more wording.
                if (_komut == EkranKomutu.SomeCiz)
                    _komutLabel.Text = "Güzergahın sonuna eklenecek noktaları sırayla tıklayın."
                        + " Bitirmek için sağ tık ya da Esc.";
            }
            // Redraws on every click that reaches the switch, so pending-point markers and
            // highlights stay current.
            _panel.Invalidate();
        }

        /// <summary>
        /// Picks the status text from the command and from which of _ilkNokta and _araNokta are
        /// set. Any command other than the straight-line one gets the curve wording.
        /// </summary>
        private string SerbestCizimIpucu()
        {
            if (_komut == EkranKomutu.DogruIkiNokta)
                return _ilkNokta == null
                    ? "Doğrunun başlangıç noktasını tıklayın (güzergahın sonuna yakalanırsa bağlı, başka yerde ise arada boşluk bırakılarak kopuk çizilir). Bitirmek için sağ tık ya da Esc."
                    : "Doğrunun bitiş noktasını tıklayın (art arda tıklayarak devam edilir). Bitirmek için sağ tık ya da Esc.";
            return _ilkNokta == null
                ? "Kurbun başlangıç noktasını tıklayın (güzergahın sonundan uzaktaysa arada boşluk bırakılır). Bitirmek için sağ tık ya da Esc."
                : _araNokta == null ? "Kurbun bitiş noktasını tıklayın."
                    : "Kurbun üzerinden geçeceği noktayı tıklayın (yarıçap hesaplanır).";
        }

        /// <summary>
        /// Çizilen parçayı güzergahın sonuna, olmazsa kopuk parçaların sonuna bitiştirir; ikisine de
        /// yakın değilse parça, başlangıcı sabitlenmiş kopuk parça olarak eklenir.
        /// </summary>
        private bool ParcayiYerlestir(GuzergahParcasi parca, double bx, double by, double baslangicAcisi)
        {
            // A point counts as near when it is within 1e-3 on each axis separately, which makes a
            // square window rather than a circle.
            bool Yakin(double x, double y) => Math.Abs(x - bx) <= 1e-3 && Math.Abs(y - by) <= 1e-3;
            // The kink relative to the previous segment's end heading. Values below 1e-12 are
            // snapped to exactly 0.
            double Kirik(double oncekiAci)
            {
                double d = AciFarki(baslangicAcisi - oncekiAci);
                return Math.Abs(d) < 1e-12 ? 0.0 : d;
            }
            // A segment that is too short or has a NaN length is rejected. The method then returns
            // false, so the caller adds no undo entry.
            if (parca.Uzunluk < 1e-6 || double.IsNaN(parca.Uzunluk)) return false;
            List<GuzergahParcasi> ana = _guzergah.Parcalar;
            List<GuzergahParcasi> kopuk = _guzergah.KopukParcalar;
            // The first segment of an empty route defines the route's start point and heading, so
            // it carries no kink.
            if (ana.Count == 0)
            {
                _guzergah.BaslangicX = bx;
                _guzergah.BaslangicY = by;
                _guzergah.BaslangicAcisi = baslangicAcisi;
                parca.KirikAcisi = 0;
                ana.Add(parca);
            }
            else if (Yakin(ana[ana.Count - 1].BitisX, ana[ana.Count - 1].BitisY))
            {
                parca.KirikAcisi = Kirik(ana[ana.Count - 1].BitisAcisi);
                ana.Add(parca);
            }
            else if (kopuk.Count > 0 && Yakin(kopuk[kopuk.Count - 1].BitisX, kopuk[kopuk.Count - 1].BitisY))
            {
                parca.Sabit = false;
                parca.KirikAcisi = Kirik(kopuk[kopuk.Count - 1].BitisAcisi);
                kopuk.Add(parca);
            }
            else
            {
                // Anywhere else starts a new detached chain, pinned at the click with its own
                // heading.
                parca.Sabit = true;
                parca.SabitX = bx;
                parca.SabitY = by;
                parca.SabitAci = baslangicAcisi;
                parca.KirikAcisi = 0;
                kopuk.Add(parca);
            }
            // Geometry is recomputed after whichever of the four cases applied.
            _guzergah.Hesapla();
            return true;
        }

        /// <summary>
        /// Fits the circle through start s, pass-through point o and end b, and returns a curve
        /// from s to b with the tangent heading at s in baslangicAcisi. Example: s=(0,0), o=(1,1),
        /// b=(2,0) gives payda -4, centre (1,0), radius 1, a right turn, sweep π, length π and
        /// start heading π/2. The method returns null when the points are collinear.
        /// </summary>
        private static GuzergahParcasi UcNoktaliKurp(double sx, double sy, double ox, double oy, double bx, double by,
            out double baslangicAcisi)
        {
            baslangicAcisi = 0;
            double payda = 2.0 * (sx * (oy - by) + ox * (by - sy) + bx * (sy - oy));
            if (Math.Abs(payda) < 1e-9) return null;
            double uz1 = sx * sx + sy * sy, uz2 = ox * ox + oy * oy, uz3 = bx * bx + by * by;
            double mx = (uz1 * (oy - by) + uz2 * (by - sy) + uz3 * (sy - oy)) / payda;
            double my = (uz1 * (bx - ox) + uz2 * (sx - bx) + uz3 * (ox - sx)) / payda;
            double yarcap = Math.Sqrt((sx - mx) * (sx - mx) + (sy - my) * (sy - my));
            // The orientation of s → o → b gives the turn direction; the sweep is then brought
            // into (0, 2π].
            bool saga = (ox - sx) * (by - oy) - (oy - sy) * (bx - ox) > 0;
            double yon = saga ? 1 : -1;
            double aciFarki = yon * AciFarki(Math.Atan2(by - my, bx - mx) - Math.Atan2(sy - my, sx - mx));
            if (aciFarki <= 0) aciFarki += 2 * Math.PI;
            baslangicAcisi = AciFarki(Math.Atan2(sy - my, sx - mx) + yon * Math.PI / 2.0);
            return new GuzergahParcasi
            {
                Tip = GuzergahParcaTipi.Kurp,
                Uzunluk = yarcap * aciFarki,
                YaricapBaslangic = yarcap,
                YaricapBitis = yarcap,
                Yon = saga ? DonusYonu.Sol : DonusYonu.Sag
            };
        }

        /// <summary>
        /// The first click always stores the start. In line mode each further click draws a line
        /// from the stored start. In curve mode the second click is the end point and the third is
        /// the pass-through point.
        /// </summary>
        private void SerbestCizimTikla(double x, double y)
        {
            if (_ilkNokta == null)
            {
                _ilkNokta = new double[] { x, y };
                _komutLabel.Text = SerbestCizimIpucu();
                _panel.Invalidate();
                return;
            }
            GuzergahNesnesi onceki = _guzergah.Kopyala();
            bool tamam = false;
            if (_komut == EkranKomutu.DogruIkiNokta)
            {
                double dx = x - _ilkNokta[0], dy = y - _ilkNokta[1];
                double uzunluk = Math.Sqrt(dx * dx + dy * dy);
                // A click on the start point itself changes nothing.
                if (uzunluk < 1e-6) return;
                tamam = ParcayiYerlestir(new GuzergahParcasi { Tip = GuzergahParcaTipi.Dogru, Uzunluk = uzunluk },
                    _ilkNokta[0], _ilkNokta[1], Math.Atan2(dy, dx));
                if (tamam) _ilkNokta = new[] { x, y }; // art arda tıklayınca doğru devam eder
            }
            else
            {
                if (_araNokta == null)
                {
                    _araNokta = new double[] { x, y };
                    _komutLabel.Text = SerbestCizimIpucu();
                    _panel.Invalidate();
                    return;
                }
                GuzergahParcasi kurp = UcNoktaliKurp(_ilkNokta[0], _ilkNokta[1], x, y, _araNokta[0], _araNokta[1],
                    out double baslangicAcisi);
                // For collinear points both pending points are kept, so the user can click another
                // pass-through point.
                if (kurp == null)
                {
                    MessageBox.Show("Üç nokta aynı doğru üzerinde; kurp oluşmuyor.", "Güzergah Editörü",
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                tamam = ParcayiYerlestir(kurp, _ilkNokta[0], _ilkNokta[1], baslangicAcisi);
                // Both points are cleared whether or not placing the curve succeeded, so the next
                // curve starts fresh.
                _ilkNokta = null;
                _araNokta = null;
            }
            _komutLabel.Text = SerbestCizimIpucu();
            // Without a placed segment there is no undo entry and the table is not refilled.
            if (!tamam) { _panel.Invalidate(); return; }
            _geriAlListesi.Add(onceki);
            // The table is refilled with its last row selected.
            Doldur(TabloSatirSayisi - 1);
            if (_guzergah.VurguluParca < 0) _guzergah.VurguluParca = 0;
            _panel.Invalidate();
        }

        /// <summary>
        /// Draws the pending free-drawing state: a marker at the start and a dashed line to the
        /// cursor. Once an end point exists, it draws the curve that would result if the cursor
        /// were the pass-through point.
        /// </summary>
        private void SerbestCizimOnizleme(System.Drawing.Graphics grafik)
        {
            if (_ilkNokta == null) return;
            int w = _panel.Width, h = _panel.Height;
            System.Drawing.Point fareEkran = System.Drawing.Point.Round(_panel.EtkinFareEkranNoktasi);
            // The cursor is converted to world units for the curve fit, while the rounded screen
            // point is used for drawing.
            _panel.Gorunum.EkrandanDunyayaHassas(fareEkran, w, h, out double fareX, out double fareY);
            System.Drawing.PointF basEkran = _panel.Gorunum.DunyadanEkrana(_ilkNokta[0], _ilkNokta[1], w, h);
            using (System.Drawing.Pen ipucu = new System.Drawing.Pen(System.Drawing.Color.Firebrick, 1.4f)
            { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
            {
                grafik.DrawRectangle(ipucu, basEkran.X - 4, basEkran.Y - 4, 8, 8);
                if (_komut == EkranKomutu.DogruIkiNokta || _araNokta == null)
                {
                    grafik.DrawLine(ipucu, basEkran, fareEkran);
                    return;
                }
                System.Drawing.PointF araEkran = _panel.Gorunum.DunyadanEkrana(_araNokta[0], _araNokta[1], w, h);
                grafik.DrawRectangle(ipucu, araEkran.X - 4, araEkran.Y - 4, 8, 8);
                GuzergahParcasi kurp = UcNoktaliKurp(_ilkNokta[0], _ilkNokta[1], fareX, fareY,
                    _araNokta[0], _araNokta[1], out double baslangicAcisi);
                // A collinear cursor gives no circle, so a straight dashed line from start to end
                // is drawn instead.
                if (kurp == null) { grafik.DrawLine(ipucu, basEkran, araEkran); return; }
                // A separate GuzergahNesnesi holds the trial curve, so Hesapla fills its sample
                // points without touching _guzergah.
                GuzergahNesnesi onizleme = new GuzergahNesnesi
                {
                    BaslangicX = _ilkNokta[0],
                    BaslangicY = _ilkNokta[1],
                    BaslangicAcisi = baslangicAcisi
                };
                onizleme.Parcalar.Add(kurp);
                onizleme.Hesapla();
                // OrnekX and OrnekY are read as parallel arrays by index to build the screen
                // polyline.
                System.Drawing.PointF[] noktalar = kurp.OrnekX.Select((px, i) =>
                    _panel.Gorunum.DunyadanEkrana(px, kurp.OrnekY[i], w, h)).ToArray();
                if (noktalar.Length >= 2) grafik.DrawLines(ipucu, noktalar);
                // The radius and length of the trial curve are written next to the cursor.
                using (System.Drawing.Font font = new System.Drawing.Font("Segoe UI", 8.5f))
                using (System.Drawing.Brush kalem = new System.Drawing.SolidBrush(System.Drawing.Color.Firebrick))
                    grafik.DrawString("R=" + Sayi(kurp.YaricapBaslangic) + "  L=" + Sayi(kurp.Uzunluk),
                        font, kalem, fareEkran.X + BitYKolon, fareEkran.Y + 6);
            }
        }

        /// <summary>
        /// Has two phases. Before a direction is taken, it asks for the object to take it from.
        /// Afterwards, it shows the direction via SemtGrad with four decimals in invariant culture,
        /// and its wording depends on whether the route already has segments.
        /// </summary>
        private string DogrultudanCizIpucu()
        {
            if (_dogrultuAci.HasValue)
                return "Doğrultu " + SemtGrad(_dogrultuAci.Value).ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture)
                    + "g. Doğrunun biteceği yeri tıklayın" + (_guzergah.Parcalar.Count > 0
                        ? " (güzergahın sonundan bu doğrultuda eklenir)." : " (doğru, objenin ucundan başlar).")
                    + " Bitirmek için sağ tık ya da Esc.";
            return "Doğrultusu alınacak objeyi, doğrultusu alınacak ucuna yakın yerinden tıklayın"
                + " (çizgi, çoklu doğru, yay ya da güzergah). Bitirmek için sağ tık ya da Esc.";
        }
    }
}
