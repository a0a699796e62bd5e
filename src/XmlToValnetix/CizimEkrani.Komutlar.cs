/*
 * Runs the mouse-driven editing commands of the drawing screen. The active command sits in
 * _duzenKomutu. Each left click goes to DuzenNoktaTiklandi, which either acts at once or collects
 * points in _komutNoktalari. When point taking ends, DuzenNoktaAlmaBitti finishes multi-point
 * commands or cancels through KomutuBitir. KomutIpucunuGuncelle rebuilds the status hint from the
 * command and the number of collected points, so it is called after each step that changes that
 * state. KomutuBitir resets all shared command state, and the helpers build a three-point arc and
 * ask for text settings in a modal dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    public partial class CizimEkrani
    {
        /// <summary>
        /// Picks the hint text for the current command, often from how many points have been
        /// collected, then passes it to KomutIpucu with the command's name as a prefix.
        /// </summary>
        private void KomutIpucunuGuncelle()
        {
            string ipucu;
            switch (_duzenKomutu)
            {
                case DuzenKomutu.ReferansKopyala:
                    ipucu = "Referans (taban) noktasını tıklayın."; break;
                case DuzenKomutu.Yapistir:
                    ipucu = _pano.Count + " obje: yapıştırma noktasını tıklayın (referans noktası buraya gelir)."; break;
                case DuzenKomutu.Uzat:
                    // Uzat has two phases: while no boundary is stored it asks for the boundary
                    // object, and after that it asks for the objects to extend.
                    ipucu = _uzatSinirlari == null
                        ? "önce SINIR objesini tıklayın (objeler buna kadar uzatılacak)."
                        : "şimdi UZATILACAK objeleri tıklayın (tıkladığınız uca yakın taraf uzar). Bitirmek için sağ tık ya da Esc."; break;
                case DuzenKomutu.KoseBirlestir:
                    ipucu = _koseIlkNesne == null
                        ? "1. doğruyu tıklayın (kalacak tarafından). Bitirmek için sağ tık ya da Esc."
                        : "2. doğruyu tıklayın (kalacak tarafından); ikisi kesişimlerine kadar uzatılır ya da kesilir."; break;
                case DuzenKomutu.Paralel:
                    ipucu = "Paralelin alınacağı tarafı tıklayın (mesafe " + _paralelMesafe.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " m)."; break;
                case DuzenKomutu.Aynala:
                    ipucu = _komutNoktalari.Count == 0 ? "Ayna ekseninin 1. noktasını tıklayın." : "Ayna ekseninin 2. noktasını tıklayın."; break;
                case DuzenKomutu.Hizala:
                    // The step index is clamped with Math.Min, so the array is never indexed past
                    // its last entry. For example, two collected points pick the third text, the
                    // second source point.
                    ipucu = new[]
                    {
                        "1. kaynak noktasını tıklayın.",
                        "1. hedef noktasını tıklayın.",
                        "2. kaynak noktasını tıklayın.",
                        "2. hedef noktasını tıklayın."
                    }[Math.Min(3, _komutNoktalari.Count)]; break;
                case DuzenKomutu.PencereYakinlas:
                    ipucu = _komutNoktalari.Count == 0 ? "pencerenin ilk köşesini tıklayın." : "pencerenin karşı köşesini tıklayın (Esc: vazgeç)."; break;
                case DuzenKomutu.YazdirmaPenceresi:
                    ipucu = _komutNoktalari.Count == 0 ? "yazdırılacak pencerenin ilk köşesini tıklayın." : "pencerenin karşı köşesini tıklayın (Esc: Yazdır penceresine dön)."; break;
                case DuzenKomutu.Cit:
                    ipucu = "Çit noktalarını tıklayın; bitirince sağ tık ya da Esc (çitin kestiği objeler seçilir)."; break;
                case DuzenKomutu.NoktaAt:
                    ipucu = "noktanın yerini tıklayın (art arda atılabilir). Bitirmek için sağ tık ya da Esc."; break;
                case DuzenKomutu.YayCiz:
                    ipucu = new[]
                    {
                        "yayın başlangıç noktasını tıklayın.",
                        "yayın üzerinden geçeceği ikinci noktayı tıklayın.",
                        "yayın bitiş noktasını tıklayın."
                    }[Math.Min(2, _komutNoktalari.Count)]; break;
                case DuzenKomutu.YaziYaz:
                    ipucu = "yazının yerini (sol alt köşesini) tıklayın; metin sorulur. Bitirmek için sağ tık ya da Esc."; break;
                case DuzenKomutu.CokluDogruCiz:
                    // The next point is numbered as count + 1, so after two points the hint asks
                    // for point 3; the key and mouse help text is always appended.
                    ipucu = (_komutNoktalari.Count == 0 ? "ilk noktayı tıklayın." : (_komutNoktalari.Count + 1) + ". noktayı tıklayın.") +
                        "  Enter / sağ tık: bitir,  K: kapatarak bitir (ilk noktaya tıklamak da kapatır),  Backspace: son noktayı geri al,  Esc: bitir.";
                    break;
                case DuzenKomutu.FeatureLineCiz:
                    ipucu = FeatureLineIpucu();
                    break;
                case DuzenKomutu.BlokBazNoktasi:
                    ipucu = BlokBazIpucu();
                    break;
                default:
                    // Measurement commands get their hint from OlcuIpucu; any other command not
                    // listed gets an empty hint.
                    ipucu = OlcuKomutuMu(_duzenKomutu) ? OlcuIpucu() : "";
                    break;
            }
            // The prefix comes from KomutAdlari when it has the command. Otherwise Yapistir gets
            // its own label and any other missing command gets the fence label. With no command
            // the hint is cleared completely.
            KomutIpucu(_duzenKomutu == DuzenKomutu.Yok ? "" :
                (KomutAdlari.TryGetValue(_duzenKomutu, out var ad) ? ad :
                 _duzenKomutu == DuzenKomutu.Yapistir ? "Yapıştır" : "Çit ile Seç") + ": " + ipucu);
        }

        /// <summary>Düzenleme komutunu iptal eder (Esc / yapışkan butona tekrar basma).</summary>
        private void KomutuBitir()
        {
            // Computed before the pending flags are cleared below; it is true if a command or any
            // pending selection flow was active, and later decides whether the panel leaves
            // point-taking mode.
            bool secimlerDegisti = _duzenKomutu != DuzenKomutu.Yok || _boykesitProfiliBekleniyor ||
                                   _tipKesitGuzergahiBekleniyor || _koridorBekleniyor;
            _boykesitProfiliBekleniyor = false;
            _tipKesitGuzergahiBekleniyor = false;
            _koridorBekleniyor = false;
            // Açık tip kesit editörlerinin bekleyen seçim akışları da iptal edilir.
            foreach (var editor in _acikTipKesitEditorleri.Values.ToList())
                secimlerDegisti |= editor.KomutuIptalEt();

            // Both the running command and any command waiting for a selection are dropped,
            // together with the collected points and the preview.
            _duzenKomutu = DuzenKomutu.Yok;
            _secimBekleyenKomut = DuzenKomutu.Yok;
            _komutNoktalari.Clear();
            _onizleme = null;
            // Boundary objects were marked Secili only as a highlight during Uzat, so the mark is
            // removed before the list is dropped.
            if (_uzatSinirlari != null)
                foreach (var n in _uzatSinirlari)
                    n.Secili = false;
            _uzatSinirlari = null;
            _uzatPrimitifleri = null;
            _uzatPrimitifKaynagi = null;
            _uzatOnizleme = null;
            // The first Köşe Birleştir object was highlighted the same way and is unmarked here.
            if (_koseIlkNesne != null)
                _koseIlkNesne.Secili = false;
            _koseIlkNesne = null;
            cizimPaneli1.SecimBekleniyor = false;
            // The hint is cleared here, so callers that want to show a result message call
            // KomutIpucu after KomutuBitir.
            KomutIpucu("");
            // Bir komut ya da bekleyen seçim bittiyse panel nokta alma modunda kalmasın, Seç'e döner.
            if (secimlerDegisti && cizimPaneli1.AktifArac == CizimAraci.NoktaAl)
                cizimPaneli1.AktifArac = CizimAraci.Sec;
            // Repaints so previews and highlights drawn for the command disappear.
            cizimPaneli1.Invalidate();
        }

        /// <summary>
        /// Seçim bekleyen komut varsa onu başlatır; seçili nesne yoksa komut başlatılmaz ve ipucu temizlenir.
        /// </summary>
        private void SecimBekleyenKomutuBaslat()
        {
            // Does nothing unless a command was left waiting for the user to select objects.
            if (_secimBekleyenKomut == DuzenKomutu.Yok)
                return;
            // The pending command is read and cleared before anything else, so it is used up even
            // if it ends up not starting.
            var komut = _secimBekleyenKomut;
            _secimBekleyenKomut = DuzenKomutu.Yok;
            cizimPaneli1.SecimBekleniyor = false;

            // With nothing selected the command is dropped silently and only the hint is cleared.
            if (SeciliNesneler().Count == 0)
            {
                KomutIpucu("");
                return;
            }
            // KomutBaslat receives the command that had been waiting.
            KomutBaslat(komut);
        }

        /// <summary>
        /// Handles the end of point taking. Commands that build geometry from collected points
        /// complete here, and all others are ended or cancelled.
        /// </summary>
        private void DuzenNoktaAlmaBitti(object sender, EventArgs e)
        {
            if (_duzenKomutu == DuzenKomutu.Yok)
                return;
            if (_duzenKomutu == DuzenKomutu.CokluDogruCiz)
            {
                // Passing false finishes the polyline as an open one.
                CokluDogruyuTamamla(false);
                return;
            }
            if (_duzenKomutu == DuzenKomutu.FeatureLineCiz)
            {
                FeatureLineTamamla();
                return;
            }
            if (_duzenKomutu == DuzenKomutu.Kilavuz)
            {
                KilavuzuTamamla();
                return;
            }
            // When BlokBazNoktasiIptal returns true, nothing more is done here.
            if (BlokBazNoktasiIptal())
                return;
            // Yazdırma penceresi komutu sağ tıkla bitince Yazdır penceresi yeniden açılır.
            if (_duzenKomutu == DuzenKomutu.YazdirmaPenceresi)
            {
                KomutuBitir();
                // BeginInvoke queues the reopening so it runs after this handler returns and after
                // the reset above is complete.
                BeginInvoke((Action)YazdirmaPenceresiniAc);
                return;
            }

            // Çit: sağ tıkta tamamlanan nokta dizisiyle kesilen objeler seçilir (diğer komutlar
            // sağ tıkta yalnızca bitirilir).
            if (_duzenKomutu == DuzenKomutu.Cit && _komutNoktalari.Count >= 2)
            {
                // Copied so the selection test keeps its own list, independent of _komutNoktalari,
                // which KomutuBitir clears.
                var cit = new List<double[]>(_komutNoktalari);
                // The hit tolerance is 6 divided by the view scale, so it stays the same on
                // screen. For example, a scale of 2 gives a tolerance of 3 drawing units.
                double tolerans = (double)6 / cizimPaneli1.Gorunum.Olcek;
                _duzenKomutu = DuzenKomutu.Yok;
                // Holding Shift adds the objects the fence crosses to the current selection;
                // otherwise they replace it.
                SecimiUygula(n => GeometriIslemleri.CitiKesiyorMu(n, cit, tolerans), ModifierKeys.HasFlag(Keys.Shift) ? SecimBirlesimi.Ekle : SecimBirlesimi.Yeni);
            }
            KomutuBitir();
        }

        /// <summary>Düzenleme komutlarında nokta/nesne tıklaması.</summary>
        private void DuzenNoktaTiklandi(double x, double y)
        {
            // Clicks are ignored when no editing command is active.
            if (_duzenKomutu == DuzenKomutu.Yok)
                return;

            // Measurement commands take their own click path before the switch.
            if (OlcuKomutuMu(_duzenKomutu))   // Ölçü işaretleme; nokta komutlarından ayrıldı
            {
                OlcuNoktaTiklandi(x, y);
                return;
            }

            switch (_duzenKomutu)
            {
                case DuzenKomutu.ReferansKopyala:
                {
                    // The clipboard is replaced with the results of NesneDonusumleri.Klonla for
                    // each command object, together with the clicked reference point.
                    _pano.Clear();
                    _pano.AddRange(_komutNesneleri.Select(NesneDonusumleri.Klonla));
                    _panoX = x;   // referans noktası: yapıştırmada objeleri kaydırmanın çıkarma noktası
                    _panoY = y;
                    KomutuBitir();
                    // The message is set after KomutuBitir because KomutuBitir clears the hint.
                    KomutIpucu(_pano.Count + " obje referans noktasıyla panoya kopyalandı. Yapıştır (Ctrl+V) ile tıklanan yere yapıştırılır.");
                    break;
                }
                case DuzenKomutu.Yapistir:
                {
                    // Each paste clones the clipboard again, so the same content can be pasted
                    // many times. The shift is the click minus the reference point. For example, a
                    // reference of (10,5) and a click at (30,12) move the clones by (20,7).
                    var klonlar = _pano.Select(NesneDonusumleri.Klonla).ToList();
                    foreach (var n in klonlar)
                        NesneDonusumleri.Tasi(n, x - _panoX, y - _panoY);
                    // The clones' layers are linked to the active document before they are added.
                    TabakalariAktifBelgeyeBagla(klonlar);
                    Ekle(klonlar, true);
                    KomutuBitir();
                    KomutIpucu(klonlar.Count + " obje yapıştırıldı.");
                    break;
                }
                case DuzenKomutu.Uzat:
                {
                    // The first hit object becomes the only boundary and is highlighted. Each
                    // later hit object is extended toward it, and a click that hits nothing is
                    // ignored.
                    var hedef = TiklananNesne(x, y);
                    if (hedef == null)
                        return;
                    if (_uzatSinirlari == null)       // ilk tıklama: sınır seçimi
                    {
                        foreach (var n in cizimPaneli1.Nesneler)
                            n.Secili = false;
                        hedef.Secili = true;
                        _uzatSinirlari = new List<CizimNesnesi> { hedef };
                        KomutIpucunuGuncelle();
                        cizimPaneli1.Invalidate();
                        break;
                    }
                    // Clicking the boundary itself does nothing.
                    if (_uzatSinirlari.Contains(hedef))
                        return;
                    _uzatOnizleme = null;
                    // The click position is passed along with the boundary geometry; the hint says
                    // the end nearer the click is the one extended.
                    if (GeometriIslemleri.Uzat(hedef, UzatPrimitifleri(), x, y))
                    {
                        // The change is recorded only when the extension succeeded.
                        cizimPaneli1.DegisiklikKaydet();
                        cizimPaneli1.Invalidate();
                        KomutIpucu("Uzat: obje sınıra uzatıldı. Başka obje tıklayabilir ya da sağ tıkla bitirebilirsiniz.");
                    }
                    else
                    {
                        KomutIpucu("Uzat: bu obje sınıra uzatılamıyor (uzantısı sınırı kesmiyor ya da çizgi/çoklu doğru değil). Başka obje tıklayın.");
                    }
                    break;
                }
                case DuzenKomutu.KoseBirlestir:
                {
                    // The first click stores the object and the click point. That point is passed
                    // with the second pick so GeometriIslemleri.KoseBirlestir knows the side of
                    // each line to keep.
                    var nesne = TiklananNesne(x, y);
                    if (nesne == null)
                        return;
                    if (_koseIlkNesne == null)        // ilk tıklama: ilk doğrunun seçimi
                    {
                        foreach (var n in cizimPaneli1.Nesneler)
                            n.Secili = false;
                        nesne.Secili = true;
                        _koseIlkNesne = nesne;
                        _koseIlkX = x;
                        _koseIlkY = y;
                        KomutIpucunuGuncelle();
                        cizimPaneli1.Invalidate();
                        break;
                    }
                    // Picking the first object again is ignored; a second, different object is
                    // needed.
                    if (ReferenceEquals(nesne, _koseIlkNesne))
                        return;
                    bool tamam = GeometriIslemleri.KoseBirlestir(_koseIlkNesne, _koseIlkX, _koseIlkY, nesne, x, y);
                    _koseIlkNesne.Secili = false;
                    // The stored first object is cleared whether the join worked or not, so the
                    // command stays active and the next click starts a new pair.
                    _koseIlkNesne = null;             // komut sürer: yeni çift için baştan
                    if (tamam)
                        cizimPaneli1.DegisiklikKaydet();
                    cizimPaneli1.Invalidate();
                    KomutIpucu(tamam
                        ? "Köşe Birleştir: doğrular kesişimde birleştirildi. Yeni bir çift için 1. doğruyu tıklayın ya da sağ tıkla bitirin."
                        : "Köşe Birleştir: bu iki obje birleştirilemiyor (paraleller, çizgi/çoklu doğrunun düz ucu değil ya da kesilince boyu sıfıra iniyor). 1. doğruyu yeniden tıklayın.");
                    break;
                }
                case DuzenKomutu.Paralel:   // seçilmiş objelere tıklanan taraftan paralel (seçim değişmez)
                {
                    // Paralel returns null for objects it cannot offset. Those are filtered out
                    // and counted as skipped in the message.
                    var yeniler = _komutNesneleri.Select(n => GeometriIslemleri.Paralel(n, _paralelMesafe, x, y))
                                                 .Where(n => n != null).ToList();
                    Ekle(yeniler, false);
                    int atlanan = _komutNesneleri.Count - yeniler.Count;
                    KomutuBitir();
                    KomutIpucu("Paralel: " + yeniler.Count + " obje oluşturuldu" +
                               (atlanan > 0 ? " (" + atlanan + " obje için paralel alınamadı: tipi desteklenmiyor ya da yarıçap sıfırın altına düşüyor)" : "") + ".");
                    break;
                }
                case DuzenKomutu.Aynala:    // ayna ekseni (2 nokta), sonra kaynak objeler sorulur
                {
                    // The mirror axis needs two clicks, and the dialog appears only after the
                    // second one.
                    _komutNoktalari.Add(new double[] { x, y });
                    if (_komutNoktalari.Count < 2)
                    {
                        KomutIpucunuGuncelle();
                        break;
                    }
                    var a = _komutNoktalari[0];
                    // A second point equal to the first within 1e-9 is removed, so the command
                    // waits for a real second axis point.
                    if (Math.Abs(a[0] - x) < 1e-9 && Math.Abs(a[1] - y) < 1e-9)   // aynı yere iki kez basıldı
                    {
                        _komutNoktalari.RemoveAt(1);
                        break;
                    }
                    // Yes mirrors the originals in place and No adds mirrored copies, so the
                    // second argument is true only for No. Cancel applies nothing, and No is the
                    // default button.
                    var sonuc = MessageBox.Show(
                        "Kaynak objeler silinsin mi?\n\nEvet: objeler aynalanır (yerlerinden kalkar).\nHayır: aynalanmış kopyaları eklenir, kaynaklar yerinde kalır.",
                        "Aynala", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    if (sonuc != DialogResult.Cancel)
                        DonusumUygula(Donusum.Aynalama(a[0], a[1], x, y), sonuc == DialogResult.No);
                    KomutuBitir();
                    break;
                }
                case DuzenKomutu.Hizala:   // 2 Noktadan Dönüşüm: kaynak1 -> hedef1, kaynak2 -> hedef2 (4 tık)
                {
                    // Clicks arrive as source 1, target 1, source 2, target 2, so the sources are
                    // p[0] and p[2] and the targets are p[1] and p[3].
                    _komutNoktalari.Add(new double[] { x, y });
                    if (_komutNoktalari.Count < 4)
                    {
                        KomutIpucunuGuncelle();
                        break;
                    }
                    var p = _komutNoktalari;
                    // Equal source points cannot define a direction or length, so the command ends
                    // with a warning and nothing is transformed.
                    if (Math.Abs(p[0][0] - p[2][0]) < 1e-9 && Math.Abs(p[0][1] - p[2][1]) < 1e-9)
                    {
                        MessageBox.Show("1. ve 2. kaynak noktaları aynı olamaz.", "2 Noktadan Dönüşüm",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        KomutuBitir();
                        break;
                    }
                    var sonuc = MessageBox.Show(
                        "Objeler hizalama noktalarına göre ölçeklensin mi?\n\n(Evet: kaynak noktaları arasındaki uzunluk hedef noktaları arasındaki uzunluğa eşitlenir.)",
                        "2 Noktadan Dönüşüm", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    // Yes passes true as the last argument to Donusum.Hizalama to turn on scaling;
                    // No aligns without scaling, and Cancel does nothing.
                    if (sonuc != DialogResult.Cancel)
                    {
                        DonusumUygula(Donusum.Hizalama(p[0][0], p[0][1], p[1][0], p[1][1],
                                                       p[2][0], p[2][1], p[3][0], p[3][1],
                                                       sonuc == DialogResult.Yes), false);
                    }
                    KomutuBitir();
                    break;
                }
                case DuzenKomutu.Cit:             // çit noktası toplanır; bitince sağ tık/Esc kesilen objeleri seçer
                {
                    // Fence points are only collected here; the selection happens in
                    // DuzenNoktaAlmaBitti.
                    _komutNoktalari.Add(new double[] { x, y });
                    cizimPaneli1.Invalidate();
                    break;
                }
                case DuzenKomutu.PencereYakinlas:   // ilk köşe, sonra karşı köşe; aralık pencereye sığdırılır
                {
                    if (_komutNoktalari.Count == 0)
                    {
                        _komutNoktalari.Add(new double[] { x, y });
                        KomutIpucunuGuncelle();
                        cizimPaneli1.Invalidate();
                        break;
                    }
                    var k = _komutNoktalari[0];
                    // A second corner that shares the X or the Y of the first (a window of zero
                    // width or height) is ignored, and the command keeps waiting.
                    if (Math.Abs(k[0] - x) < 1e-9 || Math.Abs(k[1] - y) < 1e-9)
                        break;
                    // The command ends before zooming, so the first corner is no longer shown.
                    KomutuBitir();
                    cizimPaneli1.PencereyeYakinlastir(k[0], k[1], x, y);
                    break;
                }
                case DuzenKomutu.YazdirmaPenceresi:   // küçük pencerenin iki köşesi
                {
                    YazdirmaPenceresiTiklandi(x, y);
                    break;
                }
                case DuzenKomutu.BlokBazNoktasi:       // “Blok Al” → yeni baz noktası seçimi
                {
                    BlokBazNoktasiTiklandi(x, y);
                    break;
                }
                case DuzenKomutu.NoktaAt:   // tıklanan yere bir sonraki sıralı numaralı nokta (art arda)
                {
                    // The new point's name is the largest whole-number point name plus one, and
                    // names that are not numbers are skipped. For example, names 3, 7 and A give
                    // 8, and a drawing with no points gives 1.
                    int enBuyuk = 0;
                    foreach (var n in cizimPaneli1.Nesneler.OfType<NoktaNesnesi>())
                        if (int.TryParse(n.NoktaAdi, out int no) && no > enBuyuk)
                            enBuyuk = no;
                    var nokta = new NoktaNesnesi { X = x, Y = y, Z = 0, NoktaAdi = (enBuyuk + 1).ToString(System.Globalization.CultureInfo.InvariantCulture) };
                    // If NoktaBilgisiSor returns false the point is not added, but the command
                    // stays active for the next click.
                    if (!NoktaBilgisiSor(nokta)) break;
                    Ekle(new List<CizimNesnesi> { nokta }, false);
                    KomutIpucu("Nokta At: " + nokta.NoktaAdi + " numaralı nokta atıldı. Sıradaki noktayı tıklayın ya da sağ tıkla bitirin.");
                    break;
                }
                case DuzenKomutu.YayCiz:   // başlangıç, üzerinden geçilecek 2. nokta, bitiş
                {
                    // Aynı noktaya iki kez tıklanırsa (çift tıklama / kaza) yok sayılır.
                    var son = _komutNoktalari.LastOrDefault();
                    // A repeat click on the last stored point is skipped so it cannot become a
                    // second arc point.
                    if (son != null && Math.Abs(son[0] - x) < 1e-9 && Math.Abs(son[1] - y) < 1e-9)
                        break;
                    _komutNoktalari.Add(new double[] { x, y });
                    if (_komutNoktalari.Count < 3)
                    {
                        KomutIpucunuGuncelle();
                        cizimPaneli1.Invalidate();
                        break;
                    }
                    // The third click completes the arc. The command ends whether or not the three
                    // points form an arc.
                    var yay = UcNoktadanYay(_komutNoktalari[0], _komutNoktalari[1], _komutNoktalari[2]);
                    KomutuBitir();
                    if (yay == null)
                    {
                        KomutIpucu("Yay Çiz: üç nokta aynı doğru üzerinde; yay oluşmadı.");
                        break;
                    }
                    Ekle(new List<CizimNesnesi> { yay }, false);
                    KomutIpucu(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "Yay çizildi: R = {0:0.###} m, uzunluk {1:0.###} m.", yay.Yaricap, yay.Uzunluk));
                    break;
                }
                case DuzenKomutu.YaziYaz:   // tıklanan nokta yazının SOL ALT köşesi; her seferinde metin sorulur
                {
                    // When the dialog is cancelled or its input is rejected, nothing is added and
                    // the command waits for another click.
                    if (!YaziBilgisiSor(out string metin, out double yukseklik, out double donus))
                        break;
                    // Left/bottom alignment makes the clicked point the text's lower-left corner,
                    // as the hint says.
                    var yazi = new YaziNesnesi
                    {
                        Metin = metin, KonumX = x, KonumY = y, Yukseklik = yukseklik, Donus = donus,
                        HizaYatay = YatayHizalama.Sol, HizaDikey = DikeyHizalama.Alt
                    };
                    Ekle(new List<CizimNesnesi> { yazi }, false);
                    KomutIpucu("Yazı Yaz: yazı eklendi. Sıradaki yazının yerini tıklayın ya da sağ tıkla bitirin.");
                    break;
                }
                case DuzenKomutu.FeatureLineCiz:
                {
                    FeatureLineNoktasi(x, y);
                    break;
                }
                case DuzenKomutu.CokluDogruCiz:
                {
                    // En az üç noktadan sonra ilk noktaya basmak poligonu kapatarak bitirir.
                    if (_komutNoktalari.Count >= 3 &&
                        Math.Abs(_komutNoktalari[0][0] - x) < 1e-6 && Math.Abs(_komutNoktalari[0][1] - y) < 1e-6)
                    {
                        // A click on the first point within 1e-6, after at least three points,
                        // closes the polyline; this tolerance is looser than the 1e-9 repeat check
                        // below.
                        CokluDogruyuTamamla(true);
                        break;
                    }
                    // Çift tıklamayı tek nokta saymak için son noktayla aynı yerdeki tıklama atlanır.
                    var son = _komutNoktalari.LastOrDefault();
                    // A point is added unless it repeats the last one within 1e-9, so a double
                    // click counts once.
                    if (son == null || Math.Abs(son[0] - x) >= 1e-9 || Math.Abs(son[1] - y) >= 1e-9)
                    {
                        _komutNoktalari.Add(new double[] { x, y });
                        KomutIpucunuGuncelle();
                        cizimPaneli1.Invalidate();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Builds the polyline from the collected points. An open line needs at least 2 points and
        /// a closed one at least 3; with fewer, nothing is added and the hint stays cleared by
        /// KomutuBitir.
        /// </summary>
        private void CokluDogruyuTamamla(bool kapali)
        {
            // Copied first because KomutuBitir clears _komutNoktalari.
            var noktalar = new List<double[]>(_komutNoktalari);   // KomutuBitir listeyi temizler
            KomutuBitir();
            if (noktalar.Count < 2 || (kapali && noktalar.Count < 3))
                return;
            var yeni = new CokluDogruNesnesi { Kapali = kapali };
            foreach (var n in noktalar)
                yeni.Koseler.Add(new CokluDogruKosesi { X = n[0], Y = n[1] });
            Ekle(new List<CizimNesnesi> { yeni }, false);
            KomutIpucu("Çoklu doğru çizildi: " + noktalar.Count + " köşe" + (kapali ? ", kapalı" : "") +
                       string.Format(System.Globalization.CultureInfo.InvariantCulture, ", uzunluk {0:0.###} m.", yeni.Uzunluk));
        }

        /// <summary>Üç noktadan geçen çember yayı; noktalar aynı doğru üzerindeyse null.</summary>
        private static YayNesnesi UcNoktadanYay(double[] a, double[] b, double[] c)
        {
            // This is twice the signed area of the triangle abc, and it is zero when the points
            // are collinear. For (0,0), (1,1), (2,0) it is 2*(0*1 + 1*0 + 2*(-1)) = -4.
            double paydasi = 2 * (a[0] * (b[1] - c[1]) + b[0] * (c[1] - a[1]) + c[0] * (a[1] - b[1]));
            if (System.Math.Abs(paydasi) < 1e-12)
                return null;
            // Circumcentre from squared lengths. For the example, k1=0, k2=2 and k3=4 give cx =
            // -4/-4 = 1 and cy = (0 - 4 + 4)/-4 = 0, so the radius from a is 1.
            double k1 = a[0] * a[0] + a[1] * a[1], k2 = b[0] * b[0] + b[1] * b[1], k3 = c[0] * c[0] + c[1] * c[1];
            double cx = (k1 * (b[1] - c[1]) + k2 * (c[1] - a[1]) + k3 * (a[1] - b[1])) / paydasi;
            double cy = (k1 * (c[0] - b[0]) + k2 * (a[0] - c[0]) + k3 * (b[0] - a[0])) / paydasi;
            double r = System.Math.Sqrt((a[0] - cx) * (a[0] - cx) + (a[1] - cy) * (a[1] - cy));
            // Endpoint angles are in degrees from Atan2, in the range -180 to 180. In the example,
            // a is at 180 and c is at 0.
            double aPlan = System.Math.Atan2(a[1] - cy, a[0] - cx) * 180.0 / System.Math.PI;
            double cPlan = System.Math.Atan2(c[1] - cy, c[0] - cx) * 180.0 / System.Math.PI;
            // a'dan b üzerinden c'ye gidiş saat yönünün tersindeyse yay a'dan c'ye, değilse c'den a'ya
            double capraz = (b[0] - a[0]) * (c[1] - b[1]) - (b[1] - a[1]) * (c[0] - b[0]);
            // The cross product of ab and bc is positive for a counterclockwise turn. In the
            // example it is (1)(-1) - (1)(1) = -2, so the start is 0 and the end is 180. Going
            // counterclockwise from start to end then passes b at 90 degrees.
            bool ccw = capraz > 0;
            return new YayNesnesi { MerkezX = cx, MerkezY = cy, Yaricap = r,
                                    BaslangicAcisi = ccw ? aPlan : cPlan, BitisAcisi = ccw ? cPlan : aPlan };
        }

        /// <summary>Metin, yükseklik, derece; varsayılanlar son yazı değerleri (ilk kullanımda proje ölçeğine göre).</summary>
        private bool YaziBilgisiSor(out string metin, out double yukseklik, out double donus)
        {
            // The out values are set first because every return path must assign them, including
            // cancel.
            metin = null;
            yukseklik = donus = 0;
            // On first use the default height is 2.5 times ProjeOlcegi divided by 1000. For
            // example, a scale of 1000 gives 2.5 m and a scale of 500 gives 1.25 m.
            if (_sonYaziYuksekligi <= 0)
                _sonYaziYuksekligi = 2.5 * CizimAyarlari.ProjeOlcegi / 1000.0;   // 2.5 mm kağıt yüksekliği
            using (var form = new OlcekliForm
            {
                Text = "Yazı Yaz", FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, ClientSize = new System.Drawing.Size(360, 150)
            })
            {
                form.Controls.Add(new Label { Text = "Metin:", Location = new System.Drawing.Point(12, 17), AutoSize = true });
                // The fields start with the last accepted values. Numbers use invariant culture,
                // so the decimal separator is always a dot.
                var txtMetin = new TextBox { Text = _sonYaziMetni, Location = new System.Drawing.Point(130, 14), Size = new System.Drawing.Size(218, 20) };
                form.Controls.Add(new Label { Text = "Yükseklik (m):", Location = new System.Drawing.Point(12, 47), AutoSize = true });
                var txtYukseklik = new TextBox { Text = _sonYaziYuksekligi.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture), Location = new System.Drawing.Point(130, 44), Size = new System.Drawing.Size(90, 20) };
                form.Controls.Add(new Label { Text = "Döndürme (derece):", Location = new System.Drawing.Point(12, 77), AutoSize = true });
                var txtDonus = new TextBox { Text = _sonYaziDonusu.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture), Location = new System.Drawing.Point(130, 74), Size = new System.Drawing.Size(90, 20) };
                var btnTamam = new Button { Text = "Tamam", Location = new System.Drawing.Point(192, 112), Size = new System.Drawing.Size(75, 26), DialogResult = DialogResult.OK };
                var btnIptal = new Button { Text = "İptal", Location = new System.Drawing.Point(273, 112), Size = new System.Drawing.Size(75, 26), DialogResult = DialogResult.Cancel };
                form.Controls.AddRange(new Control[] { txtMetin, txtYukseklik, txtDonus, btnTamam, btnIptal });
                // With these buttons, Enter confirms the dialog and Esc cancels it.
                form.AcceptButton = btnTamam;
                form.CancelButton = btnIptal;
                // Cancelling leaves the remembered values unchanged.
                if (form.ShowDialog(this) != DialogResult.OK)
                    return false;
                // The text must not be blank after trimming, the height must parse and be above
                // zero, and the rotation must parse. Otherwise a warning is shown and false is
                // returned.
                if (txtMetin.Text.Trim().Length == 0 || !NcnDosyasi.SayiOku(txtYukseklik.Text, out yukseklik)
                    || yukseklik <= 0 || !NcnDosyasi.SayiOku(txtDonus.Text, out donus))
                {
                    MessageBox.Show("Metin boş olamaz; yükseklik sıfırdan büyük, döndürme bir sayı olmalıdır.",
                        "Yazı Yaz", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                // The untrimmed text is returned. All three values are remembered only after they
                // pass validation.
                metin = txtMetin.Text;
                _sonYaziMetni = metin;
                _sonYaziYuksekligi = yukseklik;
                _sonYaziDonusu = donus;
                return true;
            }
        }
    }
}
