/*
 * Builds the drawing form's editing, drawing, selection and calculation menu entries at runtime by
 * inserting them into the existing menus. It also wires the drawing panel's events and keys to
 * this form's command state. Menu clicks, Ctrl shortcuts and repeat keys all go through
 * KomutBaslat. KomutBaslat records the command for repeat, then runs it at once, parks it until
 * objects are selected, or switches the panel into point picking. Fields such as _duzenKomutu,
 * _secimBekleyenKomut, _komutNoktalari and the recent-command list are shared by the handlers
 * below. Undo snapshots come from DegisiklikKaydet, which is deferred with BeginInvoke so it runs
 * only after the current click or mouse event has been handled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    public partial class CizimEkrani : Form
    {
        private void DuzenlemeMenuleriniOlustur()
        {
            // Local factory for menu items whose click runs the given action.
            // ShortcutKeyDisplayString only shows the key text in the menu; the actual Ctrl
            // shortcuts are handled in DuzenKisayollari.
            ToolStripMenuItem Oge(string metin, string kisayol, Action eylem)
            {
                var m = new ToolStripMenuItem(metin, null, (s, e) => eylem()); if (kisayol != null) m.ShortcutKeyDisplayString = kisayol; return m;
            }
            _komutDurumLabel = new ToolStripStatusLabel { ForeColor = Color.Firebrick };
            _seciliSayisiLabel = new ToolStripStatusLabel { ForeColor = Color.DarkBlue };
            // Index 1 puts the command hint label right after the first status item, and the
            // selection-count label goes just before the scale label.
            durumStrip.Items.Insert(1, _komutDurumLabel);
            durumStrip.Items.Insert(durumStrip.Items.IndexOf(_olcekDurumLabel), _seciliSayisiLabel);
            kesMenuItem.Text = "Kırp";
            kesMenuItem.ToolTipText = "Seçili objeler (seçim yoksa bütün objeler) kesici kabul edilir; tıklanan parçayı keser.";

            var duzenleOgeleri = new ToolStripItem[]
            {
                Oge("Panoya Kopyala", "Ctrl+C", () => KomutBaslat(DuzenKomutu.PanoyaKopyala)),
                Oge("Referans Noktası ile Kopyala", "Ctrl+Shift+C", () => KomutBaslat(DuzenKomutu.ReferansKopyala)),
                Oge("Panoya Kes", "Ctrl+X", () => KomutBaslat(DuzenKomutu.PanoyaKes)),
                Oge("Yapıştır", "Ctrl+V", () => KomutBaslat(DuzenKomutu.Yapistir)),
                Oge("Koordinatlı Yerine Yapıştır", "Ctrl+Shift+V", KoordinatliYapistir),
                new ToolStripSeparator()
            };
            // Inserting from the last element to the first at index 0 keeps the array's order at
            // the top of the menu.
            for (int i = duzenleOgeleri.Length - 1; i >= 0; i--) duzenleMenuItem.DropDownItems.Insert(0, duzenleOgeleri[i]);
            // Geri Al / İleri Al menü maddeleri.
            _geriAlOgesi = Oge("Geri Al", "Ctrl+Z", GeriAl);
            _ileriAlOgesi = Oge("İleri Al", "Ctrl+Y", IleriAl);
            // These three inserts at index 0 run after the clipboard items, so the menu starts
            // Geri Al, İleri Al, separator, then Panoya Kopyala and the rest.
            duzenleMenuItem.DropDownItems.Insert(0, new ToolStripSeparator());
            duzenleMenuItem.DropDownItems.Insert(0, _ileriAlOgesi);
            duzenleMenuItem.DropDownItems.Insert(0, _geriAlOgesi);
            cizimPaneli1.GeriAlAcik = true;
            // The limit of 10 matches the text GeriAl shows when there is nothing left to undo.
            cizimPaneli1.GeriAlSiniri = 10;
            // The handler is attached before the history is cleared, so the undo and redo items
            // follow every later history change.
            cizimPaneli1.GecmisDegisti += (s, e) => GeriAlMenusunuGuncelle();
            cizimPaneli1.GecmisiTemizle();
            // The snapshot is queued rather than called directly, so it runs after the clicked
            // command has changed the drawing and captures the finished state.
            anaMenuStrip.ItemClicked += (s, e) => BeginInvoke(new Action(cizimPaneli1.DegisiklikKaydet));
            foreach (var menu in anaMenuStrip.Items.OfType<ToolStripMenuItem>())
                menu.DropDownItemClicked += (s, e) => BeginInvoke(new Action(cizimPaneli1.DegisiklikKaydet));
            cizimPaneli1.MouseUp += (s, e) => BeginInvoke(new Action(cizimPaneli1.DegisiklikKaydet));

            // IndexOf returns -1 when the point-editor item is absent, and Math.Max then inserts
            // the block at the top instead.
            int noktaEditoruIndeksi = duzenleMenuItem.DropDownItems.IndexOf(noktaEditoruMenuItem);
            var ekOgeler = new ToolStripItem[]
            {
                new ToolStripSeparator(),
                Oge("Uzat", null, () => KomutBaslat(DuzenKomutu.Uzat)),
                Oge("Köşe Birleştir", null, () => KomutBaslat(DuzenKomutu.KoseBirlestir)),
                Oge("Paralel...", null, () => KomutBaslat(DuzenKomutu.Paralel)),
                Oge("Aynala", null, () => KomutBaslat(DuzenKomutu.Aynala)),
                Oge("2 Noktadan Dönüşüm (Hizala)", null, () => KomutBaslat(DuzenKomutu.Hizala)),
                Oge("Patlat", null, () => KomutBaslat(DuzenKomutu.Patlat)),
                Oge("Çoklu Doğruya Dönüştür", null, () => KomutBaslat(DuzenKomutu.CokluDogru)),
                new ToolStripSeparator(),
                Oge("Toplu Obje Değiştir", null, () => KomutBaslat(DuzenKomutu.TopluDegistir)),
                Oge("Bul / Değiştir...", "Ctrl+F", BulDegistir),
                new ToolStripSeparator()
            };
            // Each insert at the growing index pushes the point-editor item down, so the whole
            // block lands in order just above it. For example, with the point editor at index 8,
            // the items fill 8 to 20 and the point editor moves to 21.
            for (int i = 0; i < ekOgeler.Length; i++) duzenleMenuItem.DropDownItems.Insert(Math.Max(0, noktaEditoruIndeksi) + i, ekOgeler[i]);
            // Sil goes directly below the scale item; if that item is absent, IndexOf gives -1 and
            // the +1 puts Sil at the top.
            duzenleMenuItem.DropDownItems.Insert(duzenleMenuItem.DropDownItems.IndexOf(olcekleMenuItem) + 1, Oge("Sil", "Del", () => KomutBaslat(DuzenKomutu.Sil)));

            var cokluDogruOgesi = Oge("Çoklu Doğru (Polyline) Çiz", null, () => KomutBaslat(DuzenKomutu.CokluDogruCiz));
            // The polyline item goes right after the line-drawing item, and the feature-line menus
            // are placed relative to it.
            cizimMenuItem.DropDownItems.Insert(cizimMenuItem.DropDownItems.IndexOf(cizgiCizMenuItem) + 1, cokluDogruOgesi);
            FeatureLineMenuleriniOlustur(cokluDogruOgesi);
            cizimMenuItem.DropDownItems.Add(Oge("Yay Çiz (3 nokta)", null, () => KomutBaslat(DuzenKomutu.YayCiz)));
            cizimMenuItem.DropDownItems.Add(new ToolStripSeparator());
            cizimMenuItem.DropDownItems.Add(Oge("Nokta At", null, () => KomutBaslat(DuzenKomutu.NoktaAt)));
            cizimMenuItem.DropDownItems.Add(Oge("Yazı Yaz", null, () => KomutBaslat(DuzenKomutu.YaziYaz)));
            BlokMenusunuOlustur();

            var hesapMenusu = new ToolStripMenuItem("Hesap");
            hesapMenusu.DropDownItems.Add(Oge("Poligon Hesabı...", null, PoligonHesabiniAc));
            JeoitMenusunuOlustur(hesapMenusu);
            // The calculation menu is matched by the visible text "Yol"; if no top-level item has
            // that text, the menu is appended at the end.
            int yolIndeksi = anaMenuStrip.Items.Cast<ToolStripItem>().ToList().FindIndex(i => i.Text == "Yol");
            anaMenuStrip.Items.Insert(yolIndeksi >= 0 ? yolIndeksi + 1 : anaMenuStrip.Items.Count, hesapMenusu);

            var secimMenusu = new ToolStripMenuItem("Seçim");
            secimMenusu.DropDownItems.AddRange(new ToolStripItem[]
            {
                Oge("Tümünü Seç", "Ctrl+A", () => SecimiUygula(n => true, SecimBirlesimi.Yeni)),
                Oge("Seçimi Kaldır", "Esc", () => SecimiUygula(n => false, SecimBirlesimi.Yeni)),
                Oge("Seçimi Tersine Çevir", null, SecimiTersCevir),
                Oge("Benzerlerini Seç", null, BenzerleriniSec),
                Oge("Benzerlerini Seç Ayarları...", null, BenzerSecimAyarlari),
                Oge("Önceki Seçim", null, OncekiSecim),
                new ToolStripSeparator(),
                Oge("Çit ile Seç (kestiği objeler)", null, () => KomutBaslat(DuzenKomutu.Cit)),
                Oge("Hızlı Seçim (tip, tabaka, metin, kot)...", null, HizliSecim),
                new ToolStripSeparator(),
                new ToolStripMenuItem("Pencere: soldan sağa çekilen pencere içindekileri, sağdan sola çekilen değenleri seçer; Shift ile eklenir/çıkarılır.") { Enabled = false }
            });
            // The selection menu sits directly to the right of the edit menu.
            anaMenuStrip.Items.Insert(anaMenuStrip.Items.IndexOf(duzenleMenuItem) + 1, secimMenusu);

            cizimPaneli1.NoktaTiklandi += DuzenNoktaTiklandi;
            cizimPaneli1.NoktaAlmaBitti += DuzenNoktaAlmaBitti;
            // When the user confirms a selection, a command parked by KomutBaslat is started. A
            // cancel ends the command only if one was actually waiting for that selection.
            cizimPaneli1.SecimOnaylandi += (s, e) => SecimBekleyenKomutuBaslat();
            cizimPaneli1.SecimIptalEdildi += (s, e) => { if (_secimBekleyenKomut != DuzenKomutu.Yok) KomutuBitir(); };
            cizimPaneli1.UstCizim += DuzenUstCizim;
            cizimPaneli1.DikeyTabaniAl = KomutTabani;
            cizimPaneli1.MouseMove += DuzenFareHareketi;
            cizimPaneli1.KeyDown += DuzenKisayollari;
            // Repeat eligibility is sampled in PreviewKeyDown, before any KeyDown handler runs.
            // Otherwise an Enter that DuzenKisayollari uses to finish a polyline could return the
            // screen to idle and then also trigger a repeat.
            cizimPaneli1.PreviewKeyDown += (s, e) => _tekrarUygun = EkranBosBekliyor();
            cizimPaneli1.KeyDown += (s, e) =>
            {
                if ((e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space) && !e.Control && _tekrarUygun)
                {
                    // Clearing the flag makes one key press repeat the last command at most once.
                    _tekrarUygun = false;
                    SonKomutuTekrarla();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            };
            SagTikMenusunuKur();
            cizimPaneli1.AracDegisti += (s, arac) =>
            {
                // Every tool change except Sec and NoktaAl is stored as a repeatable command that
                // simply reselects the same tool.
                if (arac != CizimAraci.Sec && arac != CizimAraci.NoktaAl)
                    SonKomutuKaydet(AracAdi(arac), () => cizimPaneli1.AktifArac = arac);
            };
        }

        /// <summary>
        /// The screen counts as idle only when the select tool is active, no command is running or
        /// waiting for a selection, and no point pick, layer-off pass or long-section profile is
        /// pending.
        /// </summary>
        private bool EkranBosBekliyor()
        {
            return cizimPaneli1.AktifArac == CizimAraci.Sec && _duzenKomutu == DuzenKomutu.Yok && _secimBekleyenKomut == DuzenKomutu.Yok
                && !_noktaSecimiBekleniyor && !_tabakaKapatiliyor && !_boykesitProfiliBekleniyor;
        }

        /// <summary>
        /// Keeps a most-recent-first list of up to 10 commands with no duplicate names. For
        /// example, recording B on [A, B, C] gives [B, A, C]; an eleventh distinct name drops the
        /// oldest entry.
        /// </summary>
        private void SonKomutuKaydet(string ad, Action eylem)
        {
            _sonKomutAdi = ad;
            _sonKomut = eylem;
            _sonKomutlar.RemoveAll(k => k.Key == ad);
            _sonKomutlar.Insert(0, new KeyValuePair<string, Action>(ad, eylem));
            if (_sonKomutlar.Count > 10) _sonKomutlar.RemoveRange(10, _sonKomutlar.Count - 10);
        }

        private void SonKomutuTekrarla()
        {
            // Before anything has been recorded, Enter or Space at idle does nothing.
            if (_sonKomut == null) return;
            KomutIpucu("Son komut tekrarlanıyor: " + _sonKomutAdi);
            _sonKomut();
        }

        /// <summary>
        /// Enum members without a case here fall back to their enum name.
        /// </summary>
        private static string AracAdi(CizimAraci arac)
        {
            switch (arac)
            {
                case CizimAraci.Cizgi: return "Çizgi";
                case CizimAraci.Kaydir: return "Kaydır";
                case CizimAraci.Kopyala: return "Kopyala";
                case CizimAraci.Dondur: return "Döndür";
                case CizimAraci.Olcekle: return "Ölçekle";
                case CizimAraci.Kes: return "Kırp";
                case CizimAraci.DaireMerkezYaricap: return "Daire (merkez, yarıçap)";
                case CizimAraci.Daire3Nokta: return "Daire (3 nokta)";
                case CizimAraci.Daire2NoktaYaricap: return "Daire (2 nokta, yarıçap)";
                case CizimAraci.DaireTegetIkiObje: return "Daire (2 objeye teğet)";
                case CizimAraci.DaireTegetUcObje: return "Daire (3 objeye teğet)";
                default: return arac.ToString();
            }
        }

        private void DuzenKisayollari(object sender, KeyEventArgs e)
        {
            // While a guide, feature line or polyline is being drawn, Enter or Space finishes it
            // and Backspace removes the last picked point. Other non-Ctrl keys return without
            // being marked handled.
            if (_duzenKomutu == DuzenKomutu.Kilavuz && !e.Control)
            {
                if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space)
                    KilavuzuTamamla();
                else if (e.KeyCode == Keys.Back && _komutNoktalari.Count > 0)
                {
                    _komutNoktalari.RemoveAt(_komutNoktalari.Count - 1);
                    KomutIpucunuGuncelle();
                    cizimPaneli1.Invalidate();
                }
                else return;
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }
            if (_duzenKomutu == DuzenKomutu.FeatureLineCiz && !e.Control)
            {
                if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space)
                    FeatureLineTamamla();
                else if (e.KeyCode == Keys.Back && _komutNoktalari.Count > 0)
                {
                    _komutNoktalari.RemoveAt(_komutNoktalari.Count - 1);
                    KomutIpucunuGuncelle();
                    cizimPaneli1.Invalidate();
                }
                else return;
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }
            if (_duzenKomutu == DuzenKomutu.CokluDogruCiz && !e.Control)
            {
                switch (e.KeyCode)
                {
                    case Keys.Enter:
                    case Keys.Space:
                        CokluDogruyuTamamla(false);
                        break;
                    // C or K finish the polyline as closed, while Enter or Space finish it open.
                    case Keys.C:
                    case Keys.K:
                        CokluDogruyuTamamla(true);
                        break;
                    case Keys.Back:
                        // Unlike the two modes above, Backspace is consumed here even when there
                        // are no points to remove.
                        if (_komutNoktalari.Count > 0) _komutNoktalari.RemoveAt(_komutNoktalari.Count - 1);
                        KomutIpucunuGuncelle();
                        cizimPaneli1.Invalidate();
                        break;
                    default:
                        return;
                }
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }
            if (!e.Control) return;
            var komut = DuzenKomutu.Yok;
            switch (e.KeyCode)
            {
                case Keys.C:
                    komut = e.Shift ? DuzenKomutu.ReferansKopyala : DuzenKomutu.PanoyaKopyala;
                    break;
                case Keys.X:
                    komut = DuzenKomutu.PanoyaKes;
                    break;
                case Keys.V:
                    // Ctrl+Shift+V pastes at its coordinates directly, bypassing KomutBaslat, so
                    // it is not recorded for repeat.
                    if (e.Shift) KoordinatliYapistir();
                    else komut = DuzenKomutu.Yapistir;
                    break;
                case Keys.A:
                    SecimiUygula(n => true, SecimBirlesimi.Yeni);
                    break;
                case Keys.Z:
                    GeriAl();
                    break;
                case Keys.Y:
                    IleriAl();
                    break;
                case Keys.F:
                    BulDegistir();
                    break;
                default:
                    return;
            }
            // Ctrl+A, Z, Y and F act directly and leave komut at Yok, so only the clipboard and
            // paste keys start a command. Every recognized Ctrl key is consumed.
            if (komut != DuzenKomutu.Yok) KomutBaslat(komut);
            e.Handled = true;
            e.SuppressKeyPress = true;
        }

        private List<CizimNesnesi> SeciliNesneler()
        {
            // Returns a new list, so later changes to selection or deletion do not alter the
            // caller's snapshot.
            return cizimPaneli1.Nesneler.Where(n => n.Secili).ToList();
        }

        private void GeriAlMenusunuGuncelle()
        {
            _geriAlOgesi.Enabled = cizimPaneli1.GeriAlinabilir;
            _ileriAlOgesi.Enabled = cizimPaneli1.Ilerlenebilir;
        }

        private void GeriAl()
        {
            // Any running command is ended before the history changes, so its picked points and
            // preview do not carry over onto the restored drawing.
            KomutuBitir();
            if (!cizimPaneli1.GeriAlinabilir)
            {
                KomutIpucu("Geri alınacak adım yok (en fazla 10 adım geri alınabilir).");
                return;
            }
            cizimPaneli1.GeriAl();
            // The property grid is refreshed because undo can change the objects it shows.
            ozellikGrid.Refresh();
            KomutIpucu("Geri alındı.");
        }

        private void IleriAl()
        {
            KomutuBitir();
            if (!cizimPaneli1.Ilerlenebilir) return;
            cizimPaneli1.Ilerle();
            ozellikGrid.Refresh();
            KomutIpucu("İleri alındı.");
        }

        private void KomutIpucu(string metin)
        {
            // Null or empty clears the hint; other text is padded with three spaces to separate it
            // from the neighbouring status item.
            _komutDurumLabel.Text = string.IsNullOrEmpty(metin) ? "" : "   " + metin;
        }

        private void KomutBaslat(DuzenKomutu komut)
        {
            KomutuBitir();
            // The command is recorded before the selection check, so a repeat re-enters
            // KomutBaslat and asks for a selection again if nothing is selected. Names missing
            // from KomutAdlari fall back to "Yapıştır" for Yapistir and to "Çit ile Seç" for every
            // other command.
            SonKomutuKaydet(KomutAdlari.TryGetValue(komut, out var ad) ? ad : komut == DuzenKomutu.Yapistir ? "Yapıştır" : "Çit ile Seç",
                () => KomutBaslat(komut));
            _tabakaKapatiliyor = false;
            var secili = SeciliNesneler();
            // Commands not listed here work on existing objects. With an empty selection they are
            // parked in _secimBekleyenKomut, and the panel switches to selection until
            // SecimOnaylandi restarts them.
            if (komut != DuzenKomutu.Yapistir && komut != DuzenKomutu.Cit && komut != DuzenKomutu.Uzat && komut != DuzenKomutu.KoseBirlestir
                && komut != DuzenKomutu.CokluDogruCiz && komut != DuzenKomutu.FeatureLineCiz && komut != DuzenKomutu.NoktaAt
                && komut != DuzenKomutu.YayCiz && komut != DuzenKomutu.YaziYaz && komut != DuzenKomutu.PencereYakinlas
                && komut != DuzenKomutu.YazdirmaPenceresi && !OlcuKomutuMu(komut) && secili.Count == 0)
            {
                _secimBekleyenKomut = komut;
                cizimPaneli1.AktifArac = CizimAraci.Sec;
                cizimPaneli1.SecimBekleniyor = true;
                cizimPaneli1.Focus();
                KomutIpucu(KomutAdlari[komut] + ": objeleri seçin (tıklayın ya da pencere çekin), bitirince Enter ya da sağ tık. Vazgeçmek için Esc.");
                return;
            }
            // The selection is captured here, so later steps of the command use the objects that
            // were selected when it started.
            _komutNesneleri = secili;
            switch (komut)
            {
                case DuzenKomutu.PanoyaKopyala:
                case DuzenKomutu.PanoyaKes:
                    // These immediate cases return before _duzenKomutu is set, so they never put
                    // the panel into point picking.
                    PanoyaAl(secili, komut == DuzenKomutu.PanoyaKes);
                    return;
                case DuzenKomutu.Patlat:
                    Patlat(secili);
                    return;
                case DuzenKomutu.BlokOlustur:
                    BlokOlustur(secili);
                    return;
                case DuzenKomutu.BlokDuzenle:
                    BlokDuzenle(secili);
                    return;
                case DuzenKomutu.Sil:
                    cizimPaneli1.SeciliNesneleriSil();
                    // The snapshot is taken here directly, so the deletion becomes its own undo
                    // step. The count in the message comes from the list captured before deletion.
                    cizimPaneli1.DegisiklikKaydet();
                    KomutIpucu("Sil: " + secili.Count + " obje silindi (geri almak için Ctrl+Z).");
                    return;
                case DuzenKomutu.EnOneGetir:
                case DuzenKomutu.EnArkayaGonder:
                case DuzenKomutu.BirOne:
                case DuzenKomutu.BirArkaya:
                    CizimSirasiUygula(secili, komut);
                    return;
                case DuzenKomutu.CokluDogru:
                    CokluDogruyaDonustur(secili);
                    return;
                case DuzenKomutu.FeatureLineObjeden:
                    ObjelerdenFeatureLine(secili);
                    return;
                case DuzenKomutu.YuzeyTanimiEkle:
                    YuzeyTanimiObjelerdenEkle(secili);
                    return;
                case DuzenKomutu.SecilenlereYakinlas:
                    cizimPaneli1.Yakinlastir(secili, 1d);
                    KomutIpucu("Seçilenlere Yakınlaş: " + secili.Count + " obje ekrana sığdırıldı (Önceki Görünüm ile geri dönülür).");
                    return;
                case DuzenKomutu.TopluDegistir:
                    ozellikGrid.SelectedObjects = secili.Cast<object>().ToArray();
                    OzellikleriGoster();
                    ozellikGrid.Focus();
                    KomutIpucu(secili.Count + " obje: özellikler panelinde ortak özellikler gösteriliyor; değiştirilen değer hepsine uygulanır.");
                    return;
                case DuzenKomutu.Yapistir:
                    if (_pano.Count == 0)
                    {
                        MessageBox.Show("Pano boş. Önce objeleri Panoya Kopyala ya da Referans Noktası ile Kopyala ile kopyalayın.", "Yapıştır",
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    // The clipboard objects are cloned, so the same clipboard can be pasted again.
                    // The preview starts at the clipboard's reference point.
                    _onizleme = _pano.Select(NesneDonusumleri.Klonla).ToList();
                    foreach (var n in _onizleme) n.Secili = true;
                    _onizlemeX = _panoX;
                    _onizlemeY = _panoY;
                    break;
                case DuzenKomutu.Uzat:
                    // The selected objects become the extend boundaries; with nothing selected the
                    // field is null.
                    _uzatSinirlari = secili.Count > 0 ? secili : null;
                    break;
                case DuzenKomutu.Paralel:
                    // On cancel or a distance of zero or less, the command stops here. By this
                    // point the previous command has already ended and this one is recorded. An
                    // accepted distance becomes the default for the next prompt.
                    if (!SayiSor("Paralel", "Paralel mesafesi (m):", _paralelMesafe, out double mesafe) || mesafe <= 0d) return;
                    _paralelMesafe = mesafe;
                    break;
            }
            _duzenKomutu = komut;
            _komutNoktalari.Clear();
            // The flag is true only for Uzat, KoseBirlestir, OlcuYaricap and OlcuCap; every other
            // interactive command starts point picking with false.
            cizimPaneli1.NoktaAlmayaBasla(komut == DuzenKomutu.Uzat || komut == DuzenKomutu.KoseBirlestir
                || komut == DuzenKomutu.OlcuYaricap || komut == DuzenKomutu.OlcuCap);
            cizimPaneli1.Focus();
            KomutIpucunuGuncelle();
        }
    }
}
