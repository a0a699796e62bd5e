/*
 * Windows Forms handlers on the drawing screen for corridor commands, drawing-style management and
 * design-criteria checks on routes. Corridor entries open a properties dialog that is handed
 * callbacks for listing, creating, updating and deleting surfaces built from that corridor, and
 * they rebuild the corridor under a wait cursor. Style entries all work on the panel's shared
 * style list: usage is counted by walking every styled object's style references, deletion rebinds
 * those references to another style of the same type, and every change ends in StillerDegisti,
 * which redraws and marks the active document as modified. Criteria assignment asks for a design
 * speed, writes it to the selected routes, then shows a text report of violations.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;
using System.Xml.Linq;
using XmlToValnetix.Arayuz;

namespace XmlToValnetix
{
    public partial class CizimEkrani : Form
    {
        /// <summary>
        /// Opens the corridor properties dialog with a callback set for the surfaces this corridor
        /// produced and an update callback that rebuilds it; a null corridor does nothing.
        /// </summary>
        private void KoridorOzellikleriniAc(Cizim.KoridorNesnesi koridor)
        {
            if (koridor == null)
                return;
            // Surfaces are standalone objects in the panel; the list is re-read on each call and
            // keeps only surfaces whose KoridorKaynagi points to this exact corridor reference.
            var yuzeyIslemleri = new KoridorYuzeyIslemleri
            {
                // Yüzeyler artık koridordan bağımsız nesnelerdir; sadece bu koridordan oluşanlar gösterilir.
                Yuzeyler = () => cizimPaneli1.Nesneler.OfType<Cizim.YuzeyNesnesi>()
                    .Where(y => y.KoridorKaynagi?.Koridor == koridor).ToList(),
                Olustur = (sahip, ad, ust, kodlar, kmler) => KoridorYuzeyiEkle(sahip, koridor, ad, ust, kodlar, kmler),
                Guncelle = KoridorYuzeyiniGuncelle,
                Sil = y =>
                {
                    // Deleting a surface records the change and redraws at once, since the dialog
                    // stays open and the panel must reflect the removal.
                    cizimPaneli1.Nesneler.Remove(y);
                    cizimPaneli1.DegisiklikKaydet();
                    cizimPaneli1.Invalidate();
                },
                Durum = KoridorYuzeyiDurumu
            };
            // The second argument is the names of every surface in the drawing, not only this
            // corridor's, taken through YuzeyAdiAl.
            using (var frm = new KoridorOzellikleriForm(koridor,
                cizimPaneli1.Nesneler.OfType<Cizim.YuzeyNesnesi>().Select(Cizim.YuzeyBoykesiti.YuzeyAdiAl),
                yuzeyIslemleri,
                delegate
                {
                    // The wait cursor is reset in finally, so an exception from Guncelle does not
                    // leave the form stuck on the busy cursor.
                    Cursor = Cursors.WaitCursor;
                    try
                    {
                        koridor.Guncelle(false);
                    }
                    finally
                    {
                        Cursor = Cursors.Default;
                    }
                    ozellikGrid.Refresh();
                    cizimPaneli1.Invalidate();
                    TumPencereleriYenile();
                    // The dirty flag and tab text are only touched on the first change, so later
                    // updates do not redo the tab text.
                    if (_aktifBelge != null && !_aktifBelge.Degisti)
                    {
                        _aktifBelge.Degisti = true;
                        SekmeMetniniGuncelle(_aktifBelge);
                    }
                }))
                frm.ShowDialog(this);
            // Runs after the dialog closes, whatever button was used, so edits made inside it are
            // recorded.
            cizimPaneli1.DegisiklikKaydet();
        }

        private void KoridorOzellikleriBaslat()
        {
            // Passes this method itself and KoridorOzellikleriniAc as the two callbacks, together
            // with the command title and prompt text.
            KoridorIsteyenKomutuBaslat("Koridor Özellikleri", "özellikleri gösterilecek",
                KoridorOzellikleriBaslat, KoridorOzellikleriniAc);
        }

        /// <summary>
        /// Calls Guncelle with true, unlike the properties dialog's update callback, which passes
        /// false; the result summary is shown as a command hint.
        /// </summary>
        private void KoridoruYenidenOlustur(Cizim.KoridorNesnesi koridor)
        {
            if (koridor == null)
                return;
            Cursor = Cursors.WaitCursor;
            try
            {
                koridor.Guncelle(true);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            ozellikGrid.Refresh();
            cizimPaneli1.Invalidate();
            KomutIpucu("Koridor yeniden oluşturuldu: " + KoridorOzeti(koridor));
        }

        /// <summary>
        /// Lazy iterator for the corridor's context commands; the first entry is drawn bold, a
        /// separator splits corridor commands from the two editors, and those editors open the
        /// corridor's Guzergah rather than the corridor.
        /// </summary>
        private IEnumerable<AracAlaniKomutu> KoridorKomutlari(Cizim.KoridorNesnesi koridor)
        {
            yield return new AracAlaniKomutu("Koridor Özellikleri...", () => KoridorOzellikleriniAc(koridor)) { Kalin = true };
            yield return new AracAlaniKomutu("Koridor Kesitleri...", () => KoridorKesitleriniAc(koridor));
            yield return new AracAlaniKomutu("Enkesit Paftaları...", () => EnkesitPaftalariAc(koridor));
            yield return new AracAlaniKomutu("Koridor Yüzeyi Oluştur...", () => KoridorYuzeyiOlustur(koridor));
            yield return new AracAlaniKomutu("Öznitelik Çizgilerini Çıkar", () => KoridordanFeatureLine(koridor));
            yield return new AracAlaniKomutu("Koridoru Yeniden Oluştur", () => KoridoruYenidenOlustur(koridor));
            yield return AracAlaniKomutu.Ayrac;
            yield return new AracAlaniKomutu("Tip Kesit Editörü", () => TipKesitEditorunuAc(koridor.Guzergah));
            yield return new AracAlaniKomutu("Düşey Editörü", () => DuseyEditorunuAc(koridor.Guzergah));
        }

        /// <summary>
        /// Ends any running command before opening the style form, so the form's edits do not mix
        /// with a half-finished drawing command; each change the form reports calls StillerDegisti.
        /// </summary>
        private void StiliDuzenle(Cizim.CizimStili stil, IWin32Window sahip = null)
        {
            if (stil == null)
                return;
            KomutuBitir();
            using (var frm = new CizimStiliForm(stil, cizimPaneli1.Stiller, _ => StillerDegisti()))
                frm.ShowDialog(sahip ?? this);
        }

        /// <summary>
        /// Makes the panel's list the active style list and adds the preset route styles before the
        /// dialog reads it, so the list is never missing presets.
        /// </summary>
        private void GuzergahStilleriPenceresi()
        {
            KomutuBitir();
            var stiller = cizimPaneli1.Stiller;
            Cizim.CizimStili.EtkinListe = stiller;
            Cizim.StilListesi.HazirlariEkle<Cizim.GuzergahStili>(stiller);
            // Snapshot of the selected routes taken once at opening; the assign button's enabled
            // state and the info text stay based on this snapshot while the dialog is open.
            var secili = cizimPaneli1.Nesneler.OfType<Cizim.GuzergahNesnesi>().Where(g => g.Secili).ToList();

            // Local helper for the right-hand button column: every button shares x=308 and size
            // 110×27, only the caption and y differ.
            Button Dugme(string metin, int y) => new Button { Text = metin, Location = new Point(308, y), Size = new Size(110, 27) };

            using (var dlg = new OlcekliForm())
            {
                dlg.Text = "Güzergah Stilleri";
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.MaximizeBox = dlg.MinimizeBox = false;
                dlg.ShowInTaskbar = false;
                dlg.ClientSize = new Size(430, 300);

                var bilgi = new Label { Location = new Point(12, 10), Size = new Size(406, 32) };
                var liste = new ListBox { Location = new Point(12, 46), Size = new Size(286, 212), IntegralHeight = false };
                var duzenle = Dugme("Düzenle...", 46);
                var yeni = Dugme("Yeni...", 79);
                var kopyala = Dugme("Kopyala...", 112);
                var sil = Dugme("Sil", 145);
                var ata = Dugme("Seçiliye Ata", 192);
                ata.Enabled = secili.Count > 0;
                var kapat = new Button { Text = "Kapat", Location = new Point(308, 262), Size = new Size(110, 27), DialogResult = DialogResult.Cancel };
                dlg.Controls.AddRange(new Control[] { bilgi, liste, duzenle, yeni, kopyala, sil, ata, kapat });
                dlg.CancelButton = kapat;

                duzenle.Click += (_, __) => DuzenleSecili();
                liste.DoubleClick += (_, __) => DuzenleSecili();
                yeni.Click += (_, __) => { YeniStil(typeof(Cizim.GuzergahStili), null, dlg); Tarama(); };
                kopyala.Click += (_, __) => KopyalaSecili();
                sil.Click += (_, __) => SilSecili();
                ata.Click += (_, __) => UygulaSecili();

                // Rebuilds the list and keeps the selection by creation timestamp, which serves as
                // the style's identity because names can change during editing.
                void Tarama(Cizim.CizimStili onsec = null)
                {
                    int ustIdx = liste.TopIndex;
                    // An explicitly passed style wins over the current list selection.
                    var onceki = onsec?.OlusturmaTarihi ?? (liste.SelectedItem as stilSatiri)?.Stil.OlusturmaTarihi;
                    liste.Items.Clear();
                    int sira = 0;
                    foreach (var st in stiller.OfType<Cizim.GuzergahStili>())
                    {
                        // Presets keep their own name but get a suffix so the user sees they come
                        // from the built-in set.
                        string ad = st.Ad + (Hazirlar.Contains(st) ? " (hazır, değiştirilmiş)" : "");
                        liste.Items.Add(new stilSatiri(st, ad, StilKullanimi(st)));
                        if (onceki != null && st.OlusturmaTarihi == onceki)
                            liste.SelectedIndex = sira;
                        sira++;
                    }
                    // If the previous style is gone, for example after deletion, the old top index
                    // is clamped into range: with 3 items and ustIdx 5 the selection becomes index
                    // 2.
                    if (liste.Items.Count > 0 && liste.SelectedIndex < 0)
                        liste.SelectedIndex = Math.Min(liste.Items.Count - 1, Math.Max(0, ustIdx));
                    Secilisec();
                }

                // Fills the info label by priority: the first selected route and its style, else
                // the highlighted list style, else a hint that no route style exists.
                void Secilisec()
                {
                    var s = liste.SelectedItem as stilSatiri;
                    if (secili.Count > 0)
                    {
                        var ilk = secili[0].Stil;
                        bilgi.Text = "Seçili güzergâh: " + (string.IsNullOrEmpty(secili[0].Ad) ? "(adsız)" : secili[0].Ad)
                            + (ilk == null ? "   Stili: (varsayılan)" : "   Stili: " + ilk.Ad);
                    }
                    else if (s != null)
                    {
                        int kullanan = StilKullanimi(s.Stil);
                        // The shown identifier is the creation time's tick count as 16 uppercase
                        // hex digits after "t=ST", followed by the usage count.
                        bilgi.Text = "t=ST" + s.Stil.OlusturmaTarihi.Ticks.ToString("x16").ToUpperInvariant() + "  kullanan " + kullanan.ToString() + " nesne"
                            + (Hazirlar.Contains(s.Stil) ? "  Hazır HGM stili: silinirse yeniden otomatik eklenir." : "");
                    }
                    else
                        bilgi.Text = "Bu çizimde güzergâh stili yok. \"Yeni\" ile ekleyin.";
                }

                // Both the button and a double-click on the list lead here; after editing, the
                // list is rebuilt with the edited style kept selected.
                void DuzenleSecili()
                {
                    var s = liste.SelectedItem as stilSatiri;
                    if (s == null) { KomutIpucu("Düzenlenecek stili seçin."); return; }
                    StiliDuzenle(s.Stil, dlg);
                    Tarama(s.Stil);
                }

                void KopyalaSecili()
                {
                    var s = liste.SelectedItem as stilSatiri;
                    if (s == null) { KomutIpucu("Kopyalanacak stili seçin."); return; }
                    // Copying reuses YeniStil with the selected style as source, so the copy gets
                    // a free name with a copy suffix and fresh creator and timestamps.
                    YeniStil(s.Stil.GetType(), s.Stil, dlg);
                    Tarama();
                }

                void SilSecili()
                {
                    var s = liste.SelectedItem as stilSatiri;
                    if (s == null) { KomutIpucu("Silinecek stili seçin."); return; }
                    StiliSil(s.Stil, dlg);
                    Tarama();
                }

                void UygulaSecili()
                {
                    var s = liste.SelectedItem as stilSatiri;
                    // Assigning needs both a highlighted style and at least one selected route
                    // from the opening snapshot.
                    if (s == null || secili.Count == 0) return;
                    SeciliGuzergahlaraAta(g => g.Stil = s.Stil);
                    Tarama(s.Stil);
                }

                // Initial selection is the style of the first selected route that has one; if none
                // does, Tarama falls back to the list position.
                Tarama(secili.Select(g => g.Stil).FirstOrDefault(st => st != null));
                dlg.ShowDialog(this);
            }
        }

        /// <summary>Verilen türden yeni stil ekler (ya da <paramref name="kaynak"/>i kopyalar).</summary>
        private void YeniStil(Type tur, Cizim.CizimStili kaynak, IWin32Window sahip = null)
        {
            // When kaynak is null a new instance of tur is created; otherwise the source is copied
            // under the free name.
            KomutuBitir();
            var stiller = cizimPaneli1.Stiller;
            var yeni = kaynak ?? (Cizim.CizimStili)Activator.CreateInstance(tur);
            // BosAd picks a name unused for this type, starting from "Yeni <type name>" or
            // "<source name> [Kopya]".
            string ad = Cizim.StilListesi.BosAd(stiller, tur, kaynak == null ? "Yeni " + yeni.TurAdi : kaynak.Ad + " [Kopya]");
            var deger = kaynak == null ? yeni : kaynak.Kopyala(ad);
            deger.Ad = ad;
            // Liste is cleared and creator, modifier and both timestamps are reset, so the copy
            // does not carry the source's list or history.
            deger.Liste = null;
            deger.Olusturan = deger.Degistiren = Environment.UserName;
            deger.OlusturmaTarihi = deger.DegistirmeTarihi = DateTime.Now;
            using (var frm = new CizimStiliForm(deger, stiller, _ => StillerDegisti()))
                frm.ShowDialog(sahip ?? this);
        }

        /// <summary>O stili kullanan (tam referansla bağlı) nesne sayısı.</summary>
        private int StilKullanimi(Cizim.CizimStili stil)
        {
            // Counts objects, not references: an object using the same style in several slots is
            // counted once.
            int n = 0;
            foreach (var nesne in cizimPaneli1.Nesneler.OfType<Cizim.IStilliNesne>())
            {
                bool kullaniyor = false;
                // StilleriBagla is given an identity mapping, so it only serves to visit each
                // style reference; the comparison is by reference.
                nesne.StilleriBagla(s =>
                {
                    if (s == stil) kullaniyor = true;
                    return s;
                });
                if (kullaniyor)
                    n++;
            }
            return n;
        }

        private void StiliSil(Cizim.CizimStili stil, IWin32Window sahip = null)
        {
            var stiller = cizimPaneli1.Stiller;
            // Ignores null and styles not in the panel's list.
            if (stil == null || !stiller.Contains(stil))
                return;
            sahip = sahip ?? this;
            // The replacement is the first other style of exactly the same runtime type; if there
            // is none, the last style of a type cannot be deleted.
            var yerine = stiller.FirstOrDefault(s => s != stil && s.GetType() == stil.GetType());
            if (yerine == null)
            {
                MessageBox.Show(sahip, "Çizimde en az bir " + stil.TurAdi.ToLowerInvariant() + " kalmalı.", stil.TurAdi,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            int n = StilKullanimi(stil);
            string tamAd = "\"" + stil.Ad + "\" " + stil.TurAdi.ToLowerInvariant();
            // The confirmation mentions the replacement only when some objects use the style; any
            // answer other than Yes cancels.
            if (MessageBox.Show(sahip, tamAd + " silinsin mi?" + (n > 0 ? "\n\nBu stili kullanan " + n.ToString()
                    + " obje \"" + yerine.Ad + "\" stiline geçecek." : ""),
                    stil.TurAdi, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            // References are rebound before removing the style, so no object is left pointing at a
            // style that is no longer in the list.
            foreach (var nesne in cizimPaneli1.Nesneler.OfType<Cizim.IStilliNesne>())
                nesne.StilleriBagla(s => s == stil ? yerine : s);
            stiller.Remove(stil);
            StillerDegisti();
        }

        /// <summary>
        /// Common tail after any style change: refresh the property grid, redraw, and mark the
        /// document modified only on its first change.
        /// </summary>
        private void StillerDegisti()
        {
            ozellikGrid.Refresh();
            cizimPaneli1.Invalidate();
            if (_aktifBelge != null && !_aktifBelge.Degisti)
            {
                _aktifBelge.Degisti = true;
                SekmeMetniniGuncelle(_aktifBelge);
            }
        }

        /// <summary>Stil listesi düğümü: verilen türdeki tüm stiller.
        /// <paramref name="ekSutunlar"/> stile ait ek sütunlardır.</summary>
        private AracAlaniDugumu StilDugumu<T>(string baslik, string anahtar, string aciklama,
            IEnumerable<AracAlaniSutunu> ekSutunlar = null, Func<T, IEnumerable<AracAlaniKomutu>> ekKomutlar = null,
            bool kullanimSutunu = true) where T : Cizim.CizimStili, new()
        {
            // Builds the workspace node for one style type; presets are added first so they appear
            // in both the count and the rows.
            var stiller = cizimPaneli1.Stiller;
            Cizim.CizimStili.EtkinListe = stiller;
            Cizim.StilListesi.HazirlariEkle<T>(stiller);
            var liste = stiller.OfType<T>().ToList();
            var sutunlar = new List<AracAlaniSutunu> { Sutun<T>("Ad", 150, s => s.Ad) };
            if (ekSutunlar != null) sutunlar.AddRange(ekSutunlar);
            // The usage column shows the object count, or "hazır" for an unused preset and "(hiç)"
            // for any other unused style.
            if (kullanimSutunu) sutunlar.Add(Sutun<T>("Kullanan", 55, s => StilKullanimi(s) == 0
                ? (Hazirlar.Contains(s) ? "hazır" : "(hiç)")
                : StilKullanimi(s).ToString(), true));
            // Line breaks in the description, either CRLF or LF, become " · " so it fits a
            // single-line cell.
            sutunlar.Add(Sutun<T>("Açıklama", 180, s => (s.Aciklama ?? "").Replace("\r\n", " · ").Replace("\n", " · ")));
            // The title count and the child nodes come from the list taken above, while Satirlar
            // re-reads the style list on each call.
            var dugum = new AracAlaniDugumu(Adetli(baslik, liste.Count), AyarSimgesi)
            {
                Anahtar = anahtar,
                Aciklama = aciklama,
                Menu = () => StilTuruKomutlari<T>(StilekranTuru.Liste, ekKomutlar),
                Sutunlar = sutunlar,
                Satirlar = () => stiller.OfType<T>().Cast<object>().ToList(),
                SatirCiftTik = satirlar =>
                {
                    // Double-clicking several rows edits only the first style of type T among
                    // them.
                    var s = satirlar.OfType<T>().FirstOrDefault();
                    if (s != null) StiliDuzenle(s, this);
                },
                SatirMenusu = satirlar => StilSatirKomutlari<T>(satirlar.OfType<T>().ToList(), c => StillerDegisti(), true)
            };
            // Each child node's key is the parent key plus ":" and the style name.
            foreach (var s in liste)
                dugum.Ekle(new AracAlaniDugumu(s.Ad, AyarSimgesi)
                {
                    Anahtar = anahtar + ":" + s.Ad,
                    Aciklama = s.Aciklama,
                    CiftTik = () => StiliDuzenle(s, this),
                    Menu = () => StilKomutlari(
                        ekKomutlar == null ? new List<AracAlaniKomutu>() : ekKomutlar(s).ToList(),
                        StilekranTuru.Altdal, y => StillerDegisti(), true, this, s)
                });
            return dugum;
        }

        /// <summary>
        /// A null stil or etiket leaves that part of each selected point unchanged, so one call can
        /// set either or both.
        /// </summary>
        private void SeciliNoktalaraStilAta(Cizim.NoktaStili stil, Cizim.NoktaEtiketStili etiket)
        {
            var noktalar = cizimPaneli1.Nesneler.OfType<Cizim.NoktaNesnesi>().Where(n => n.Secili).ToList();
            foreach (var nokta in noktalar)
            {
                if (stil != null) nokta.Stil = stil;
                if (etiket != null) nokta.EtiketStili = etiket;
            }
            // With no selected points nothing is recorded or reported.
            if (noktalar.Count == 0)
                return;
            cizimPaneli1.DegisiklikKaydet();
            StillerDegisti();
            // The message names the point style if given, otherwise the label style.
            KomutIpucu(noktalar.Count.ToString() + " noktaya \"" + (stil?.Ad ?? etiket?.Ad) + "\" atandı.");
        }

        /// <summary>
        /// Empty colour maps to "Obje", named colours to their name, others to their components:
        /// R=10, G=20, B=30 gives "10,20,30".
        /// </summary>
        private static string RenkAdi(Color renk)
            => renk.IsEmpty ? "Obje" : (renk.IsNamedColor ? renk.Name : renk.R.ToString() + "," + renk.G.ToString() + "," + renk.B.ToString());

        private void SeciliGuzergahlaraAta(Action<Cizim.GuzergahNesnesi> ata)
            => SeciliNesnelereAta(ata);

        /// <summary>
        /// Applies the action to every selected object of type T, then records one change and
        /// redraws; the message uses the first object's Tip as the kind name.
        /// </summary>
        private void SeciliNesnelereAta<T>(Action<T> ata) where T : Cizim.CizimNesnesi
        {
            var nesneler = cizimPaneli1.Nesneler.OfType<T>().Where(n => n.Secili).ToList();
            if (nesneler.Count == 0)
                return;
            foreach (var nesne in nesneler)
                ata(nesne);
            cizimPaneli1.DegisiklikKaydet();
            StillerDegisti();
            KomutIpucu(nesneler.Count.ToString() + " " + nesneler[0].Tip.ToLowerInvariant() + " objesine atandı.");
        }

        private void SeciliGuzergahlaraKriterAta(Cizim.TasarimKriterleri kriterler)
        {
            var guzergahlar = cizimPaneli1.Nesneler.OfType<Cizim.GuzergahNesnesi>().Where(g => g.Secili).ToList();
            if (guzergahlar.Count == 0)
                return;
            // Default speed: the first selected route's own speed if positive, else the
            // upper-middle table speed (speeds 60, 80, 100, 120 give index 2, that is 100), else
            // 100 for an empty table.
            var hizlar = kriterler.Satirlar.Select(s => s.Hiz).OrderBy(h => h).ToList();
            double varsayilanHiz = guzergahlar[0].TasarimHizi > 0
                ? guzergahlar[0].TasarimHizi
                : (hizlar.Count > 0 ? hizlar[hizlar.Count / 2] : 100);
            string girilen;
            using (var frm = new OlcekliForm())
            {
                frm.Text = "Tasarım Kriterleri - " + kriterler.Ad;
                frm.FormBorderStyle = FormBorderStyle.FixedDialog;
                frm.StartPosition = FormStartPosition.CenterParent;
                frm.MaximizeBox = frm.MinimizeBox = false;
                frm.ShowInTaskbar = false;
                frm.ClientSize = new Size(300, 96);
                var hizKutusu = new TextBox { Text = varsayilanHiz.ToString(Inv), Location = new Point(170, 14), Size = new Size(116, 20), TextAlign = HorizontalAlignment.Right };
                var tamam = new Button { Text = "Tamam", Location = new Point(130, 58), Size = new Size(75, 26), DialogResult = DialogResult.OK };
                var iptal = new Button { Text = "İptal", Location = new Point(211, 58), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
                frm.Controls.AddRange(new Control[] { new Label { Text = "Tasarım hızı (km/sa):", Location = new Point(12, 17), AutoSize = true }, hizKutusu, tamam, iptal });
                frm.AcceptButton = tamam;
                frm.CancelButton = iptal;
                // Cancel leaves the routes untouched; the text is read before the form is
                // disposed.
                if (frm.ShowDialog(this) != DialogResult.OK)
                    return;
                girilen = hizKutusu.Text;
            }
            double hiz;
            // Commas are turned into dots before parsing with Inv; unparsable, zero or negative
            // input is rejected with a warning.
            if (!double.TryParse(girilen.Replace(',', '.'), NumberStyles.Float, Inv, out hiz) || hiz <= 0)
            {
                MessageBox.Show(this, "Hız sıfırdan büyük bir sayı olmalı.", "Tasarım Kriterleri",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            SeciliGuzergahlaraAta(g =>
            {
                g.Kriterler = kriterler;
                g.TasarimHizi = hiz;
            });
            // The report is limited to the routes just assigned, using the list taken before the
            // dialog.
            KriterRaporu(kriterler, guzergahlar);
        }

        private void KriterRaporu(Cizim.TasarimKriterleri kriterler, List<Cizim.GuzergahNesnesi> guzergahlar = null)
        {
            // Without a list, the report covers every route whose Kriterler is this exact criteria
            // object.
            guzergahlar = guzergahlar ?? cizimPaneli1.Nesneler.OfType<Cizim.GuzergahNesnesi>().Where(g => g.Kriterler == kriterler).ToList();
            var satirlar = new List<string> { "Tasarım kriterleri: " + kriterler.Ad, "" };
            if (guzergahlar.Count == 0)
                satirlar.Add("Bu kriterleri kullanan güzergah yok. Güzergahı seçip \"Seçili Güzergahlara Ata\" ile ya da Özellikler'den atayın.");
            foreach (var g in guzergahlar)
            {
                // The table row for the route's speed is shown with its minimum radius when Satir
                // returns one.
                var satir = kriterler.Satir(g.TasarimHizi);
                satirlar.Add((string.IsNullOrEmpty(g.Ad) ? "(adsız güzergah)" : g.Ad)
                    + " — tasarım hızı " + g.TasarimHizi.ToString("0.#", Inv) + " km/sa"
                    + (satir == null ? "" : " (tablo satırı " + satir.Hiz.ToString("0", Inv) + " km/sa: R ≥ "
                        + satir.EnKucukYaricap.ToString("0", Inv) + " m)"));
                // Routes without a positive speed are noted and skipped, with no violation check
                // and no blank separator line.
                if (g.TasarimHizi <= 0)
                {
                    satirlar.Add("   Tasarım hızı verilmemiş.");
                    continue;
                }
                var ihlaller = g.KriterIhlalleri();
                if (ihlaller.Count == 0)
                    satirlar.Add("   Kriterlere uyuyor.");
                foreach (var ihlal in ihlaller)
                    satirlar.Add("   Km " + Cizim.GuzergahNesnesi.KmMetni(ihlal.Km, 2) + ": " + ihlal.Metin);
                satirlar.Add("");
            }
            using (var frm = new OlcekliForm())
            {
                frm.Text = "Tasarım Kriteri Denetimi";
                frm.StartPosition = FormStartPosition.CenterParent;
                frm.ClientSize = new Size(620, 420);
                frm.MinimizeBox = false;
                frm.ShowInTaskbar = false;
                // Read-only, unwrapped monospace text box filling the form, so report columns line
                // up and long lines scroll sideways.
                frm.Controls.Add(new TextBox
                {
                    Multiline = true,
                    ReadOnly = true,
                    ScrollBars = ScrollBars.Both,
                    WordWrap = false,
                    Dock = DockStyle.Fill,
                    Font = new Font(FontFamily.GenericMonospace, 9f),
                    Text = string.Join(Environment.NewLine, satirlar)
                });
                frm.ShowDialog(this);
            }
        }
    }
}
