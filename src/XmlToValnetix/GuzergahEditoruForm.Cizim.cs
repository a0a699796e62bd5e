/*
 * Runs the route editor's on-screen commands. KomutuBaslat checks a command's preconditions,
 * clears the click state left by earlier commands, sets the prompt label and switches the panel
 * into point capture; KomutuBitir undoes this, and a right click or Esc reaches it through
 * Panel_NoktaAlmaBitti. Building a route from drawing objects either uses the objects already
 * selected or enters the ObjedenOlustur mode, where clicks toggle objects and the first click is
 * remembered. A right click then merges the objects into one chain, oriented by that click, and
 * can replace the route. The overlay painter draws the rubber-band preview and ends a command when
 * the panel leaves the NoktaAl tool.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    // Güzergah editörünün ekran komutları: komut başlatma/bitirme, objelerden güzergah oluşturma
    // ve komut önizlemeleri.
    public partial class GuzergahEditoruForm
    {
        // Ekran komutunu başlatır; komut sağ tık ya da Esc ile biter.
        private void KomutuBaslat(EkranKomutu komut)
        {
            // Closes any edit still open in the table before a command starts working on the
            // route.
            _tablo.EndEdit();
            // These two free-drawing commands need no existing route, so they are exempt from both
            // checks below.
            bool serbestCizim = komut == EkranKomutu.DogruIkiNokta || komut == EkranKomutu.KurpUcNoktaSerbest;
            // SomeCiz and DogrultudanCiz can start on an empty route; every other non-free command
            // needs at least one part.
            switch (komut)
            {
                case EkranKomutu.SomeCiz:
                    break;
                case EkranKomutu.DogrultudanCiz:
                    break;
                default:
                    if (!serbestCizim && _guzergah.Parcalar.Count == 0)
                    {
                        MessageBox.Show("Güzergah boş. Önce Doğru menüsündeki \"Some Noktalarıyla Çiz\" ile güzergahı çizin.",
                                        "Güzergah Editörü", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    break;
            }

            // The three curve-appending commands also skip the some-model validity check below.
            bool uclu=komut==EkranKomutu.KurpTegetNokta || komut==EkranKomutu.KurpYaricapNokta || komut==EkranKomutu.KurpUcNokta;
            if (komut == EkranKomutu.KurpYaricapNokta)
            {
                // R yarıçaplı kurbun biteceği yön sonraki tıklamayla alınır. Yarıçap bir kez sorulur; dialog
                // önerisi son girilen değerdir. İptal = komut yok.
                if (!DegerleriSor("Sona Kurp Ekle", new[] { "Yarıçap R (m):" }, new[] { _sonYaricap }, out double[] d)
                    || d[0] <= 0)
                    return;
                // Stored in both fields: _komutYaricapi drives this command, and _sonYaricap
                // becomes the next dialog's suggestion.
                _komutYaricapi = _sonYaricap = d[0];
            }
            // Commands in this set also bypass the some-model check.
            bool numarasiz = komut == EkranKomutu.AraSpiralEkle || komut == EkranKomutu.BoslukSec
                             || komut == EkranKomutu.TekSpiralBagla || komut == EkranKomutu.SomeCiz || komut == EkranKomutu.ParcaSil || komut == EkranKomutu.DogrultudanCiz;
            // This leaves commands that edit through some points, such as SomeEkle, SomeSil,
            // KurpYerlestir and SpiralliKurpYerlestir; they are refused when the route's some
            // model is not valid.
            if (!uclu && !numarasiz && !serbestCizim
                && !_guzergah.SomeModeliGecerli)
            {
                MessageBox.Show("Bu güzergahta doğrultuları kesişmeyen (paralel ya da 180°'den fazla dönen) bir kurp grubu var; some noktalarıyla düzenlenemiyor. Tablodan düzenleyin.",
                                "Güzergah Editörü", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Partial input from an earlier command is cleared so the first click of this one does
            // not continue it.
            _komut = komut;
            _ilkNokta=null;
            _araNokta = null;
            _dogrultuAci = null; _dogrultuNoktasi = null;
            switch (komut)
            {
                case EkranKomutu.DogrultudanCiz:
                    _komutLabel.Text = DogrultudanCizIpucu();
                    break;
                case EkranKomutu.SomeCiz:
                    _komutLabel.Text = _guzergah.Parcalar.Count == 0
                        ? "Güzergahın başlangıç noktasını, sonra sırayla some noktalarını tıklayın. Bitirmek için sağ tık ya da Esc."
                        : "Güzergahın sonuna eklenecek noktaları sırayla tıklayın. Bitirmek için sağ tık ya da Esc.";
                    break;
                case EkranKomutu.SomeEkle:
                    _komutLabel.Text = "Yeni somenin yerini tıklayın (en yakın kenara eklenir). Bitirmek için sağ tık ya da Esc.";
                    break;
                case EkranKomutu.KurpTegetNokta:
                    _komutLabel.Text = "Kurbun bitiş noktasını tıklayın (güzergahın sonuna teğet eklenir). Bitirmek için sağ tık ya da Esc.";
                    break;
                case EkranKomutu.KurpYaricapNokta:
                    _komutLabel.Text = "R=" + Sayi(_komutYaricapi) + " kurbun biteceği yönü tıklayın. Bitirmek için sağ tık ya da Esc.";
                    break;
                case EkranKomutu.KurpUcNokta:
                    _komutLabel.Text = "Kurbun bitiş noktasını, sonra üzerinden geçeceği noktayı tıklayın. Bitirmek için sağ tık ya da Esc.";
                    break;
                case EkranKomutu.SpiralKurbaEkle:
                    _komutLabel.Text = "Spiral eklenecek kurbu tıklayın. Bitirmek için sağ tık ya da Esc.";
                    break;
                case EkranKomutu.SomeSil:
                    _komutLabel.Text = "Silinecek some noktasını (üçgen) tıklayın. Bitirmek için sağ tık ya da Esc.";
                    break;
                case EkranKomutu.KurpYerlestir:
                    _komutLabel.Text = "Kurp yerleştirilecek some noktasını (üçgen) tıklayın. Bitirmek için sağ tık ya da Esc.";
                    break;
                case EkranKomutu.SpiralliKurpYerlestir:
                    _komutLabel.Text = "Geçiş eğrili kurp yerleştirilecek some noktasını (üçgen) tıklayın. Bitirmek için sağ tık ya da Esc.";
                    break;
                case EkranKomutu.ParcaSil:
                    _komutLabel.Text = "Silinecek parçayı tıklayın (kurp/spiral tıklanırsa o somenin kurbu kaldırılır). Bitirmek için sağ tık ya da Esc.";
                    break;
                case EkranKomutu.DogruIkiNokta:
                case EkranKomutu.KurpUcNoktaSerbest:
                    _komutLabel.Text = SerbestCizimIpucu();
                    break;
                case EkranKomutu.AraSpiralEkle:
                    // -1 means the first part of the pair has not been clicked yet.
                    _araSpiralIlk = -1;
                    _komutLabel.Text = "Spiral eklenecek yerin birinci parçasını tıklayın (doğru ya da kurp). Bitirmek için sağ tık ya da Esc.";
                    break;
                case EkranKomutu.BoslukSec:
                    _komutLabel.Text = "Kapatılacak boşluğun yanına tıklayın. Vazgeçmek için sağ tık ya da Esc.";
                    break;
                case EkranKomutu.TekSpiralBagla:
                    // The rear part of the gap is unset until the first click.
                    _tekSpiralGeri = null;
                    _komutLabel.Text = "Boşluğun gerisindeki parçayı tıklayın (doğru ya da kurp/spiral). Bitirmek için sağ tık ya da Esc.";
                    break;
            }
            _komutLabel.Visible = true;
            _ozetLabel.Visible = false;
            // Something must be highlighted during a command; the current table row is used, and
            // Math.Max turns a -1 row index or a missing cell into part 0.
            if (_guzergah.VurguluParca < 0) _guzergah.VurguluParca = Math.Max(0, _tablo.CurrentCell?.RowIndex ?? 0);
            // The flag is true for commands that pick existing somes, parts or curves, and false
            // for those that take free points.
            _panel.NoktaAlmayaBasla(komut == EkranKomutu.SomeSil || komut == EkranKomutu.KurpYerlestir
                                    || komut == EkranKomutu.SpiralliKurpYerlestir || komut == EkranKomutu.ParcaSil || komut == EkranKomutu.SpiralKurbaEkle || komut == EkranKomutu.DogrultudanCiz
                                    || komut == EkranKomutu.AraSpiralEkle || komut == EkranKomutu.TekSpiralBagla);
            // Focus moves to the panel so that the Esc key, which ends the command, is received
            // there.
            _panel.Focus();
            _panel.Invalidate();
        }

        // Etkin komutu bitirir; seçimleri temizler ve özet satırına döner.
        private void KomutuBitir()
        {
            // Returns early when no command is running, so the several callers can call it more
            // than once without harm.
            if (_komut == EkranKomutu.Yok) return;
            foreach (CizimNesnesi o in _secilenObjeler) o.Secili = false;
            _secilenObjeler.Clear();
            _komut = EkranKomutu.Yok;
            _ilkNokta = null;
            _araNokta = null;
            _dogrultuAci = null; _dogrultuNoktasi = null;
            _komutLabel.Visible = false;
            _ozetLabel.Visible = true;
            _panel.Invalidate();
        }

        // Nokta alma bitti (sağ tık ya da Esc). Obje seçimi komutunda sağ tık "tamamla" demektir.
        private void Panel_NoktaAlmaBitti(object sender, EventArgs e)
        {
            // The selection and first click are copied before KomutuBitir, which clears
            // _secilenObjeler; without the copy the builder would get an empty list.
            if (_komut == EkranKomutu.ObjedenOlustur && _secilenObjeler.Count > 0)
            {
                var objeler = new List<CizimNesnesi>(_secilenObjeler);
                double[] tiklama = _ilkTiklama;
                KomutuBitir();
                if (_otomatikOlustur)
                    OtomatikOlustur(objeler, tiklama);
                else
                    ObjelerdenOlustur(objeler, tiklama);
                return;
            }
            KomutuBitir();
        }

        /// <summary>
        /// The same filter is used for pre-selected objects and for click picking, so only lines,
        /// arcs and polylines can become a route.
        /// </summary>
        private static bool GuzergahaCevrilebilir(CizimNesnesi n)
            => n is CizgiNesnesi || n is YayNesnesi || n is CokluDogruNesnesi;

        // Menü girdisi: seçili objeler varsa hemen oluşturur, yoksa seçim komutu açılır.
        private void ObjedenOlusturBaslat(bool otomatik)
        {
            _tablo.EndEdit();
            KomutuBitir();
            _otomatikOlustur = otomatik;
            // Objects selected before the command are used directly. The route itself is excluded
            // by reference, using the object casts, because it is also one of the panel's objects.
            var objeler = _panel.Nesneler.Where(n => n.Secili && (object)n != (object)_guzergah && GuzergahaCevrilebilir(n)).ToList();
            if (objeler.Count > 0)
            {
                if (otomatik) OtomatikOlustur(objeler, null); else ObjelerdenOlustur(objeler, null);
                return;
            }
            // With nothing pre-selected, the form enters click-selection mode, and the build waits
            // for the right click in Panel_NoktaAlmaBitti.
            _komut = EkranKomutu.ObjedenOlustur;
            _secilenObjeler.Clear();
            _ilkTiklama = null;
            _komutLabel.Text = (otomatik
                ? "Güzergahın uydurulacağı izi (çoklu doğru, çizgi, yay) tıklayın"
                : "Güzergah olacak çizgi, yay ya da çoklu doğruları tıklayın")
                + " (güzergah ilk tıkladığınız uca yakın taraftan başlar). Bitirince sağ tık; vazgeçmek için Esc.";
            _komutLabel.Visible = true;
            _ozetLabel.Visible = false;
            _panel.NoktaAlmayaBasla(true);
            _panel.Focus();
        }

        // Obje seçim komutunda tıklanan yerdeki nesneyi seçime ekler ya da seçimden çıkarır.
        private void ObjeSecimiTikla(double x, double y)
        {
            CizimNesnesi bulunan = _panel.KaredekiNesne(x, y, GuzergahaCevrilebilir);
            if (bulunan == null) return;        // tıklanan yerde seçilebilecek nesne yok
            // Remove returning true means the object was already selected, so this click deselects
            // it. _ilkTiklama is set only on the first add and is kept even if that object is
            // later removed.
            if (_secilenObjeler.Remove(bulunan))
                bulunan.Secili = false;
            else
            {
                _secilenObjeler.Add(bulunan);
                bulunan.Secili = true;
                if (_ilkTiklama == null) _ilkTiklama = new[] { x, y };
            }
            _komutLabel.Text = _secilenObjeler.Count + " obje seçildi. Başka obje tıklayın (tekrar tıklamak seçimden çıkarır) ya da sağ tıkla güzergahı oluşturun.";
            _panel.Invalidate();
        }

        // Seçilen objeleri tek uç uca zincire çevirip doğrular; sorunda null döner (mesajla). Zincir açıksa
        // ilk tıklamaya yakın ucu güzergahın başlangıcına alınır.
        private CokluDogruNesnesi ZincirHazirla(List<CizimNesnesi> objeler, double[] ilkTiklama)
        {
            // The objects are deselected before any message box, so failed attempts also leave no
            // highlight.
            foreach (CizimNesnesi o in objeler) o.Secili = false;       // obje seçim çizgileri kalmasın
            _panel.Invalidate();
            List<CokluDogruNesnesi> z = GeometriIslemleri.CokluDogruyaBirlestir(objeler, out _);
            if (z.Count == 0)
            {
                MessageBox.Show("Seçimde güzergaha çevrilebilecek obje yok (çizgi, yay ya da açık/kapalı çoklu doğru seçin).",
                                "Güzergah Editörü", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
            // More than one chain means some selected ends do not meet, and the route must be a
            // single continuous path.
            if (z.Count > 1)
            {
                MessageBox.Show("Seçilen objeler uç uca tek bir zincir oluşturmuyor (" + z.Count + " ayrı parça çıktı). Uçları birleşen objeleri seçin.",
                                "Güzergah Editörü", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
            CokluDogruNesnesi ch = z[0];
            // A closed chain keeps its order. For an open chain, squared distances from the click
            // to both ends are compared: a click at (0,0) with start (10,0) gives 100 and end
            // (3,4) gives 25, so the chain is reversed and the route starts near the click.
            if (ilkTiklama != null && !ch.Kapali)
            {
                CokluDogruKosesi bas = ch.Koseler[0], son = ch.Koseler[ch.Koseler.Count - 1];
                double dBas = (bas.X - ilkTiklama[0]) * (bas.X - ilkTiklama[0]) + (bas.Y - ilkTiklama[1]) * (bas.Y - ilkTiklama[1]);
                double dSon = (son.X - ilkTiklama[0]) * (son.X - ilkTiklama[0]) + (son.Y - ilkTiklama[1]) * (son.Y - ilkTiklama[1]);
                if (dSon < dBas) GeometriIslemleri.CokluDogruyuTersCevir(ch);
            }
            return ch;
        }

        /// <summary>
        /// An empty route needs no confirmation; otherwise only a Yes answer allows the existing
        /// parts to be replaced.
        /// </summary>
        private bool UzerineYazilsinMi()
        {
            if (_guzergah.Parcalar.Count == 0) return true;
            return MessageBox.Show("Güzergahın mevcut " + _guzergah.Parcalar.Count + " parçası silinip seçilen objelerden yeniden oluşturulsun mu?",
                                   "Güzergah Editörü", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        private void ObjelerdenOlustur(List<CizimNesnesi> objeler, double[] ilkTiklama)
        {
            CokluDogruNesnesi ch = ZincirHazirla(objeler, ilkTiklama);
            if (ch == null) return;
            if (!UzerineYazilsinMi()) return;
            // The undo snapshot is taken only after both checks pass, so a failed chain or a No
            // answer adds no undo entry.
            GeriAlKaydet();
            // Teğet olmayan birleşimler kurpsuz some olarak kalır.
            GeometriIslemleri.CokluDogruyuGuzergahaCevir(ch, _guzergah);
            _guzergah.SabitleriBirak(0);
            Doldur(0);
            if (_guzergah.VurguluParca < 0) _guzergah.VurguluParca = 0;
            _panel.Invalidate();
            // A kink angle larger than 1e-9 in absolute value marks a join that is not tangent, a
            // bare some with no curve.
            int kurpsuz = _guzergah.Parcalar.Count(p => Math.Abs(p.KirikAcisi) > 1e-9);
            _ozetLabel.Text = _guzergah.Parcalar.Count + " parçalı güzergah oluşturuldu" + (kurpsuz > 0 ? " (" + kurpsuz + " birleşim teğet değil; kurpsuz some olarak kaldı)" : "") + ". Uzunluk: " + Sayi(_guzergah.ToplamUzunluk) + " m";
        }

        private void Panel_MouseMove(object sender, MouseEventArgs e)
        {
            // SomeCiz redraws on every move so the dashed line follows the cursor; DogrultudanCiz
            // does the same only after its direction is set.
            if (_komut == EkranKomutu.SomeCiz || (_komut == EkranKomutu.DogrultudanCiz && _dogrultuAci.HasValue))
                _panel.Invalidate();        // çizim sırasında beklenti çizgisi takip eder
            else if (_komut == EkranKomutu.DogruIkiNokta || _komut == EkranKomutu.KurpUcNoktaSerbest)
            {
                // Free drawing refreshes only the top layer, and only once the first point exists.
                if (_ilkNokta != null) _panel.UstKatmaniYenile();
            }
        }

        // Çizim komutlarında ekran beklentisi: Some Çiz için son noktadan (ya da girilen başlangıç
        // noktasından) imlece kırmızı tireli çizgi.
        private void Panel_UstCizim(object sender, PaintEventArgs e)
        {
            BoslukOnizlemesiCiz(e.Graphics);
            // Aktif komut varken NoktaAl aracından çıkılırsa komut da biter (İmleç'e ya da başka araca
            // basınca takılıp kalmasın).
            if (_komut != EkranKomutu.Yok && _panel.AktifArac != CizimAraci.NoktaAl)
            {
                // Deferred with BeginInvoke so that KomutuBitir, which invalidates the panel, runs
                // after this paint has finished.
                BeginInvoke(new Action(KomutuBitir));
                return;
            }
            if (_komut == EkranKomutu.DogrultudanCiz) { DogrultudanCizOnizleme(e.Graphics); return; }
            if (_komut == EkranKomutu.DogruIkiNokta || _komut == EkranKomutu.KurpUcNoktaSerbest)
            { SerbestCizimOnizleme(e.Graphics); return; }
            if (_komut != EkranKomutu.SomeCiz) return;
            // The preview starts at the route's last end point; on an empty route it starts at the
            // first clicked point, and nothing is drawn before that click.
            double[] baslangic = null;
            if (_guzergah.Parcalar.Count > 0)
            {
                GuzergahParcasi son = _guzergah.Parcalar[_guzergah.Parcalar.Count - 1];
                baslangic = new[] { son.BitisX, son.BitisY };
            }
            else if (_ilkNokta != null)
                baslangic = _ilkNokta;
            if (baslangic == null) return;
            // The start is mapped from world to screen coordinates, and the cursor is converted to
            // panel client coordinates, so both ends of the line share one space.
            PointF b = _panel.Gorunum.DunyadanEkrana(baslangic[0], baslangic[1], _panel.Width, _panel.Height);
            using (var p = new Pen(Color.Firebrick, 1.2f) { DashStyle = DashStyle.Dash })
            {
                e.Graphics.DrawLine(p, b, _panel.PointToClient(Cursor.Position));
                // An 8-pixel square centred on the start point marks where the next segment will
                // begin.
                e.Graphics.DrawRectangle(p, b.X - 4f, b.Y - 4f, 8f, 8f);
            }
        }

        /// <summary>
        /// Returns the index of the nearest some within a radius of 10 divided by the view scale,
        /// or -1 if none is that close. With Olcek 2 the radius is 5 and the limit 25; a some at
        /// squared distance 16 is taken, then one at 9 replaces it. Because the test is &lt;= and
        /// the limit shrinks, a later some at an equal distance wins.
        /// </summary>
        private int SomeBul(double x, double y)
        {
            double tol = 10.0 / _panel.Gorunum.Olcek;
            int en = -1; double enD = tol * tol;
            for (int i = 0; i < _guzergah.Someler.Count; i++)
            {
                double dx = _guzergah.Someler[i].X - x, dy = _guzergah.Someler[i].Y - y;
                if (dx * dx + dy * dy <= enD) { enD = dx * dx + dy * dy; en = i; }
            }
            return en;
        }

    }
}
