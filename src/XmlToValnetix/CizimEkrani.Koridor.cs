/*
 * Adds the corridor commands to the road menu and carries them out: building a corridor from a
 * route, choosing which corridor a command works on, the cross-section window, corridor surfaces
 * and the typical section editor. A command that needs a corridor runs at once when exactly one
 * corridor is selected. Otherwise it stores its name and action in the `_koridor*` fields and
 * starts point picking. `KoridorTiklandi` then reads those fields and clears them on the next hit.
 * Section windows are kept in one dictionary keyed by corridor, and editor windows in one keyed by
 * route. Each entry is removed when its window closes, so every object has at most one open window
 * of each kind.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    // Çizim ekranı: koridor komutları (Yol > Koridor), koridor isteyen komutların koridor seçimi,
    // koridor kesitleri, koridor yüzeyleri ve tip kesit editörü.
    public partial class CizimEkrani : Form
    {
        /// <summary>Yol menüsüne koridor komutlarını ekler; koridor isteyen komutların tıklamasını bağlar.</summary>
        private void KoridorKomutlariniKur()
        {
            // Corridors read surfaces through this delegate, so on every call they see what the
            // drawing's object list holds at that moment.
            KoridorNesnesi.Yuzeyler = () => cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>();
            yolMenuItem.DropDownItems.Add(new ToolStripSeparator());
            yolMenuItem.DropDownItems.Add(new ToolStripMenuItem("Koridor Oluştur...", null, (s, e) => KoridorOlustur())
            {
                ToolTipText = "Güzergah, düşey geometri ve tip kesitten kesit kesit 3B yol modeli (koridor) oluşturur"
            });
            yolMenuItem.DropDownItems.Add(new ToolStripMenuItem("Koridor Özellikleri...", null, (s, e) => KoridorOzellikleriBaslat())
            {
                ToolTipText = "Seçilen koridorun arazi yüzeyi, kesit sıklığı, şev taraması ve koridor yüzeyleri"
            });

            // During point picking, clicks go to `KoridorTiklandi`. The end-of-picking handler
            // clears the prompt only while a corridor request is pending, so it leaves the prompts
            // of other commands alone.
            cizimPaneli1.NoktaTiklandi += KoridorTiklandi;
            cizimPaneli1.NoktaAlmaBitti += (s, e) =>
            {
                if (!_koridorBekleniyor) return;
                _koridorBekleniyor = false;
                KomutIpucu("");
            };
        }

        /// <summary>Koridor Oluştur penceresiyle seçilen güzergahtan koridor kurar ve çizime ekler.</summary>
        private void KoridorOlustur()
        {
            KomutuBitir();
            // Registering this method itself as the last command lets it be repeated.
            SonKomutuKaydet("Koridor Oluştur", KoridorOlustur);
            GuzergahNesnesi guzergah;
            KoridorNesnesi koridor;
            using (KoridorOlusturForm form = new KoridorOlusturForm(cizimPaneli1.Nesneler, SeciliGuzergah()))
            {
                // Cancelling, or closing without a route, ends the command without changing the
                // drawing.
                if (form.ShowDialog(this) != DialogResult.OK || form.Guzergah == null)
                    return;
                guzergah = form.Guzergah;
                // When the typical section editor is requested, no corridor is built: the editor
                // opens for the chosen route and the command ends.
                if (form.TipKesitEditoruIstendi)
                {
                    TipKesitEditorunuAc(guzergah);
                    return;
                }
                koridor = new KoridorNesnesi(guzergah)
                {
                    Ad = form.KoridorAdi,
                    KmOtomatik = form.KmOtomatik,
                    BaslangicKm = form.BaslangicKm,
                    BitisKm = form.BitisKm,
                    Tabaka = cizimPaneli1.TabakaBulVeyaEkle("KORIDOR", Color.Orange, true, false)
                };
            }
            // `Guncelle(true)` builds the sections. If it throws, `finally` still restores the
            // cursor and the corridor is never added to the drawing.
            Cursor = Cursors.WaitCursor;
            try
            {
                koridor.Guncelle(true);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            // The corridor joins the object list only after a successful build. `DegisiklikKaydet`
            // then records the addition.
            cizimPaneli1.Nesneler.Add(koridor);
            cizimPaneli1.DegisiklikKaydet();
            cizimPaneli1.Invalidate();
            AracAlaniniGuncelle(true);
            KomutIpucu("\"" + koridor.Ad + "\" koridoru oluşturuldu: " + KoridorOzeti(koridor));
        }

        /// <summary>Koridor isteyen komut: tek koridor seçiliyse hemen, değilse tıklanan koridorla çalışır.</summary>
        private void KoridorIsteyenKomutuBaslat(string ad, string ne, Action tekrar, Action<KoridorNesnesi> islem)
        {
            KomutuBitir();
            SonKomutuKaydet(ad, tekrar);
            if (!cizimPaneli1.Nesneler.OfType<KoridorNesnesi>().Any())
            {
                MessageBox.Show("Çizimde koridor yok. Önce \"Koridor Oluştur\" ile bir güzergahın koridorunu oluşturun.",
                    ad, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // `Take(2)` is enough to tell "exactly one selected" apart from "several selected"
            // without walking the whole list.
            List<CizimNesnesi> secili = cizimPaneli1.Nesneler.Where(n => n.Secili).Take(2).ToList();
            // Only a single selected corridor runs the action at once. No selection, several
            // selected objects, or one object that is not a corridor all fall through to picking
            // by click.
            if (secili.Count == 1 && secili[0] is KoridorNesnesi seciliKoridor)
            {
                islem(seciliKoridor);
                return;
            }
            // This pending state is consumed by `KoridorTiklandi`. Clearing the route action makes
            // this request accept only corridors.
            _koridorBekleniyor = true;
            _koridorKomutAdi = ad;
            _koridorKomutu = islem;
            _koridorGuzergahKomutu = null;
            cizimPaneli1.NoktaAlmayaBasla(true);
            cizimPaneli1.Focus();
            KomutIpucu(ad + ": " + ne + " koridoru tıklayın (Esc: vazgeç).");
        }

        /// <summary>Koridor bekleyen komutta tıklanan koridor (ya da komut güzergah da kabul ediyorsa güzergah).</summary>
        private void KoridorTiklandi(double x, double y)
        {
            if (!_koridorBekleniyor) return;
            KoridorNesnesi koridor = NoktadakiKoridor(x, y);
            // A route is looked up only when no corridor was hit and the pending command also
            // accepts routes. Routes whose `Parcalar` list is empty are not matched.
            GuzergahNesnesi guzergah = koridor == null && _koridorGuzergahKomutu != null
                ? cizimPaneli1.KaredekiNesne(x, y, n => n is GuzergahNesnesi g && g.Parcalar.Count > 0) as GuzergahNesnesi
                : null;
            // A miss keeps the request pending and repeats the prompt with what may be clicked.
            if (koridor == null && guzergah == null)
            {
                KomutIpucu(_koridorKomutAdi + ": tıklanan yerde " + (_koridorGuzergahKomutu != null ? "koridor ya da güzergah" : "koridor")
                    + " yok (Esc: vazgeç).");
                return;
            }
            // The actions are copied and the flag is cleared before invoking. An action that
            // starts another corridor command can therefore set new pending state without having
            // it cleared afterwards.
            Action<KoridorNesnesi> komut = _koridorKomutu;
            Action<GuzergahNesnesi> guzergahKomutu = _koridorGuzergahKomutu;
            _koridorBekleniyor = false;
            cizimPaneli1.AktifArac = CizimAraci.Sec;
            KomutIpucu("");
            // The route branch is reached only when a route was found, and a route is searched for
            // only when `guzergahKomutu` is set, so the call has a target.
            if (koridor != null) komut?.Invoke(koridor);
            else guzergahKomutu(guzergah);
        }

        /// <summary>Dünya noktasındaki (görünür tabakadaki) en üstteki koridor.</summary>
        private KoridorNesnesi NoktadakiKoridor(double x, double y)
        {
            return cizimPaneli1.KaredekiNesne(x, y, n => n is KoridorNesnesi) as KoridorNesnesi;
        }

        /// <summary>Koridorun kesit penceresini açar (açıksa öne getirir); km verilmişse o kesite gider.</summary>
        private void KoridorKesitleriniAc(KoridorNesnesi koridor, double? km = null)
        {
            if (koridor == null) return;
            // A second request for the same corridor activates the existing window instead of
            // opening another.
            if (!_acikKoridorKesitleri.TryGetValue(koridor, out KoridorKesitleriForm form))
            {
                // The callbacks supply the current surfaces, refresh the grid and the drawing
                // after changes, and highlight a chosen section's km and zoom the route to it.
                form = new KoridorKesitleriForm(koridor, () => cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>(),
                    () => { ozellikGrid.Refresh(); cizimPaneli1.Invalidate(); },
                    kesit =>
                    {
                        koridor.VurguluKm = kesit.Km;
                        KmlereYakinlas(koridor.Guzergah, 0, new[] { kesit.Km });
                    });
                // The window is centred horizontally on this form but never left of its left edge,
                // and it sits `YapismaMesafesi` above the bottom but never above the top. Example:
                // Left 100, Width 1200, form width 800 gives x = 100 + 200 = 300; a form wider
                // than this one gets x = Left.
                form.Location = new Point(Math.Max(Left, Left + (Width - form.Width) / 2),
                    Math.Max(Top, Bottom - form.Height - YapismaMesafesi));
                _acikKoridorKesitleri[koridor] = form;
                // Closing drops the dictionary entry and the km highlight, so the next request
                // creates a fresh window.
                form.FormClosed += (s, e) =>
                {
                    _acikKoridorKesitleri.Remove(koridor);
                    koridor.VurguluKm = null;
                    cizimPaneli1.Invalidate();
                };
                form.Show(this);
            }
            else
            {
                form.Activate();
            }
            // The km jump applies to both new and reused windows.
            if (km.HasValue) form.KmSec(km.Value);
        }

        /// <summary>Koridorun kısa özeti: kesit sayısı, hatalı kesitler ve kazı/dolgu toplamı.</summary>
        private static string KoridorOzeti(KoridorNesnesi koridor)
        {
            string ozet = koridor.KesitSayisi + " kesit";
            if (koridor.HataliKesitSayisi > 0) ozet += " (" + koridor.HataliKesitSayisi + " kesit oluşmadı)";
            // Without a terrain surface the cut and fill totals are left out. Otherwise they are
            // written with group separators of the current culture, e.g. "120 kesit (3 kesit
            // oluşmadı), kazı 12.345 m³, …".
            if (koridor.AraziYuzeyiAl() == null) return ozet + ", arazi yüzeyi yok.";
            return ozet + ", kazı " + koridor.ToplamKazi.ToString("N0", CultureInfo.CurrentCulture) + " m³, dolgu "
                + koridor.ToplamDolgu.ToString("N0", CultureInfo.CurrentCulture) + " m³.";
        }

        /// <summary>Koridor yüzeyinin güncelliği: güncelse (ya da koridor yüzeyi değilse) null, değilse nedeni.</summary>
        private string KoridorYuzeyiDurumu(YuzeyNesnesi yuzey)
        {
            // The source corridor counts as present only while it is still in the drawing's object
            // list. A null result means the surface is current or is not a corridor surface.
            return KoridorHesap.YuzeyDurumu(yuzey, k => cizimPaneli1.Nesneler.Contains(k));
        }

        /// <summary>Koridordan yeni bir yüzey üretip çizime ekler.</summary>
        private YuzeyNesnesi KoridorYuzeyiEkle(IWin32Window sahip, KoridorNesnesi koridor, string ad, bool ust, List<string> kodlar, List<double> kilometreler)
        {
            YuzeyNesnesi yuzey = KoridorHesap.YuzeyOlustur(BenzersizYuzeyAdi(ad, null), koridor, ust, kodlar, kilometreler);
            // With zero triangles, nothing is added and null is returned, after the user is told.
            if (yuzey.UcgenSayisi == 0)
            {
                MessageBox.Show(sahip, "Seçilen kesit ve parçalardan yüzey oluşmadı (en az iki ardışık geçerli kesit gerekir).",
                    "Koridor Yüzeyi", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
            // Colours cycle by the number of surfaces already in the drawing, counted before this
            // one is added. Example: with 5 colours and 7 surfaces, index 7 % 5 = 2 is used.
            yuzey.Renk = YuzeyRenkleri[cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>().Count() % YuzeyRenkleri.Length];
            yuzey.Aciklama = "Koridor yüzeyi: " + koridor.Ad;
            cizimPaneli1.Nesneler.Add(yuzey);
            cizimPaneli1.DegisiklikKaydet();
            cizimPaneli1.Invalidate();
            AracAlaniniGuncelle(true);
            KomutIpucu("\"" + yuzey.Ad + "\" koridor yüzeyi oluşturuldu: " + yuzey.NoktaSayisi + " nokta, " + yuzey.UcgenSayisi + " üçgen.");
            return yuzey;
        }

        /// <summary>Koridor Yüzeyi Oluştur penceresinden (ad, üst/taban zarf, parça kodları) yüzey üretir.</summary>
        private void KoridorYuzeyiOlustur(KoridorNesnesi koridor)
        {
            if (koridor == null) return;
            KomutuBitir();
            using (KoridorYuzeyForm form = new KoridorYuzeyForm(koridor.Ad, koridor.ParcaKodlari()))
            {
                if (form.ShowDialog(this) != DialogResult.OK) return;
                // Passing null km restricts nothing by station. The returned surface is not needed
                // here.
                KoridorYuzeyiEkle(this, koridor, form.YuzeyAdi, form.Ust, form.Kodlar, null);
            }
        }

        /// <summary>Koridor yüzeyini kaynak koridorun şimdiki haline göre yeniden kurar.</summary>
        private void KoridorYuzeyiniGuncelle(YuzeyNesnesi yuzey)
        {
            // The status is computed first so the message can give the specific reason. The
            // generic text is used when the status is null.
            string durum = KoridorYuzeyiDurumu(yuzey);
            // Updating is refused when the surface has no source corridor or that corridor is no
            // longer in the drawing.
            if (yuzey?.KoridorKaynagi?.Koridor == null || !cizimPaneli1.Nesneler.Contains(yuzey.KoridorKaynagi.Koridor))
            {
                MessageBox.Show(this, durum ?? "Yüzeyin kaynak koridoru yok.", "Koridor Yüzeyi", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            KoridorHesap.YuzeyiGuncelle(yuzey);
            TanimSonrasi(yuzey);
            KomutIpucu("\"" + yuzey.Ad + "\" koridor yüzeyi güncellendi: " + yuzey.NoktaSayisi + " nokta, " + yuzey.UcgenSayisi + " üçgen.");
        }

        /// <summary>Güncel olmayan bütün koridor yüzeylerini günceller.</summary>
        private void KoridorYuzeyleriniGuncelle()
        {
            // Only surfaces whose source corridor is still in the drawing and whose status is
            // non-null (out of date) are collected.
            List<YuzeyNesnesi> eskiler = cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>()
                .Where(y => y.KoridorKaynagi?.Koridor != null && cizimPaneli1.Nesneler.Contains(y.KoridorKaynagi.Koridor)
                    && KoridorYuzeyiDurumu(y) != null).ToList();
            foreach (YuzeyNesnesi yuzey in eskiler)
                KoridorHesap.YuzeyiGuncelle(yuzey);
            // When nothing was out of date, no follow-up or prompt is shown.
            if (eskiler.Count == 0) return;
            // `TanimSonrasi` runs once, with the first updated surface.
            TanimSonrasi(eskiler[0]);
            KomutIpucu(eskiler.Count + " koridor yüzeyi güncellendi.");
        }

        /// <summary>Güzergahın tip kesit editörünü modelsiz açar (açıksa öne getirir).</summary>
        private void TipKesitEditorunuAc(GuzergahNesnesi guzergah)
        {
            if (guzergah == null) return;
            if (_acikTipKesitEditorleri.TryGetValue(guzergah, out TipKesitEditoruForm acik))
            {
                acik.Activate();
                return;
            }
            // `KomutuBitir` is handed to the editor as a callback.
            TipKesitEditoruForm editor = new TipKesitEditoruForm(cizimPaneli1, guzergah, KomutuBitir);
            editor.Location = new Point(Math.Max(Left, Left + (Width - editor.Width) / 2),
                Math.Max(Top, Bottom - editor.Height - YapismaMesafesi));
            _acikTipKesitEditorleri[guzergah] = editor;
            // On close, a change is always recorded and the grid and drawing are refreshed,
            // whether or not anything was edited.
            editor.FormClosed += (s, e) =>
            {
                _acikTipKesitEditorleri.Remove(guzergah);
                cizimPaneli1.DegisiklikKaydet();
                ozellikGrid.Refresh();
                cizimPaneli1.Invalidate();
            };
            editor.Show(this);
        }
    }
}
