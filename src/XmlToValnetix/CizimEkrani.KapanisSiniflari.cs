/*
 * Holds the small closure classes behind the drawing window's menu and tool-area commands. Each
 * class keeps a style, object or control plus a link back to the fn helper or the CizimEkrani
 * form, and its methods are the command actions, enable checks or event handlers for that captured
 * state. Many classes create their Action or Func on the first call, keep it in a field and hand
 * the same delegate to later calls. The ht class serves the view menu: it adds items, keeps their
 * check marks in step with the view options, saves those options and refreshes the windows, with
 * hv, hw and hx made per item. The ij and ik classes lay out a point-entry dialog and check its
 * fields before it may close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Arayuz = XmlToValnetix.Arayuz;

using System.Globalization;
using Cizim = XmlToValnetix.Cizim;
namespace XmlToValnetix
{
    public partial class CizimEkrani : Form
    {
        private sealed partial class fn
        {
            /// <summary>
            /// Returns one command that assigns style s to the selected volume-table objects; an fw
            /// instance captures this and s so the action can reach both when it runs later. dzh is
            /// evaluated once, when the list is built, not each time the command runs.
            /// </summary>
            internal IEnumerable<Arayuz.AracAlaniKomutu> dzk(Cizim.HacimTablosuStili s)
            {
                fw kapsam = new fw { eak = this, s = s };
                return new Arayuz.AracAlaniKomutu[]
                {
                    new Arayuz.AracAlaniKomutu("Seçili Hacim Tablolarına Ata",
                        kapsam.eam, dzh<Cizim.HacimTablosuNesnesi>())
                };
            }

            /// <summary>
            /// Same pattern as dzk for corridor styles, with fz as the captured state.
            /// </summary>
            internal IEnumerable<Arayuz.AracAlaniKomutu> dzl(Cizim.KoridorStili s)
            {
                fz kapsam = new fz { eao = this, s = s };
                return new Arayuz.AracAlaniKomutu[]
                {
                    new Arayuz.AracAlaniKomutu("Seçili Koridorlara Ata",
                        kapsam.eaq, dzh<Cizim.KoridorNesnesi>())
                };
            }

            /// <summary>
            /// Uses the same caption and target type as dzl; only the property written differs,
            /// KodSeti rather than Stil.
            /// </summary>
            internal IEnumerable<Arayuz.AracAlaniKomutu> dzm(Cizim.KodSetiStili s)
            {
                ga kapsam = new ga { eas = this, s = s };
                return new Arayuz.AracAlaniKomutu[]
                {
                    new Arayuz.AracAlaniKomutu("Seçili Koridorlara Ata",
                        kapsam.eau, dzh<Cizim.KoridorNesnesi>())
                };
            }
        }

        /// <summary>
        /// Ties one key/value pair to fn; dzo passes only the key on to dxz.
        /// </summary>
        private sealed class fo
        {
            public KeyValuePair<string, Func<bool>> s;
            public CizimEkrani.fn dzn;

            public fo()
            {
            }

            internal void dzo()
            {
                dzn.dxz(s.Key);
            }
        }

        /// <summary>
        /// Assigns a route style to the selected routes.
        /// </summary>
        private sealed class fp
        {
            public Cizim.GuzergahStili s;
            public CizimEkrani.fn dzp;
            public Action<Cizim.GuzergahNesnesi> dzq;

            public fp()
            {
            }

            internal void dzr()
            {
                // On the first call dzq is null, so the dzs method group is wrapped into a
                // delegate and stored; later calls pass that same stored delegate.
                dzp.dxj.SeciliGuzergahlaraAta(dzq ?? (dzq = dzs));
            }

            internal void dzs(Cizim.GuzergahNesnesi g)
            {
                g.Stil = s;
            }
        }

        /// <summary>
        /// Same as fp, but writes the route's label style instead of its line style.
        /// </summary>
        private sealed class fr
        {
            public Cizim.GuzergahEtiketStili s;
            public CizimEkrani.fn dzt;
            public Action<Cizim.GuzergahNesnesi> dzu;

            public fr()
            {
            }

            internal void dzv()
            {
                dzt.dxj.SeciliGuzergahlaraAta(dzu ?? (dzu = dzw));
            }

            internal void dzw(Cizim.GuzergahNesnesi g)
            {
                g.EtiketStili = s;
            }
        }

        /// <summary>
        /// Shares one set of design criteria between two actions: dzy assigns it to the selected
        /// routes and dzz reports against it.
        /// </summary>
        private sealed class fs
        {
            public Cizim.TasarimKriterleri s;
            public CizimEkrani.fn dzx;

            public fs()
            {
            }

            internal void dzy()
            {
                dzx.dxj.SeciliGuzergahlaraKriterAta(s);
            }

            internal void dzz()
            {
                dzx.dxj.KriterRaporu(s, null);
            }
        }

        /// <summary>
        /// Applies one long-section line style to the profiles through dxj.
        /// </summary>
        private sealed class ft
        {
            public Cizim.BoyKesitCizgiStili s;
            public CizimEkrani.fn eaa;

            public ft()
            {
            }

            internal void eab()
            {
                eaa.dxj.ProfillereCizgiStiliAta(s);
            }
        }

        /// <summary>
        /// Sets the section style of each selected section-sheet object; eaf reads p.Ayar, so every
        /// selected sheet needs a non-null Ayar or the assignment throws.
        /// </summary>
        private sealed class fu
        {
            public Cizim.KesitStili s;
            public CizimEkrani.fn eac;
            public Action<Cizim.KesitPaftalariNesnesi> ead;

            public fu()
            {
            }

            internal void eae()
            {
                eac.dxj.SeciliNesnelereAta<Cizim.KesitPaftalariNesnesi>(ead ?? (ead = eaf));
            }

            internal void eaf(Cizim.KesitPaftalariNesnesi p)
            {
                p.Ayar.KesitStili = s;
            }
        }

        /// <summary>
        /// Same as fu, but writes the view style in Ayar rather than the section style.
        /// </summary>
        private sealed class fv
        {
            public Cizim.KesitGorunumStili s;
            public CizimEkrani.fn eag;
            public Action<Cizim.KesitPaftalariNesnesi> eah;

            public fv()
            {
            }

            internal void eai()
            {
                eag.dxj.SeciliNesnelereAta<Cizim.KesitPaftalariNesnesi>(eah ?? (eah = eaj));
            }

            internal void eaj(Cizim.KesitPaftalariNesnesi p)
            {
                p.Ayar.GorunumStili = s;
            }
        }

        /// <summary>
        /// Captured state for dzk; eam hands the cached ean delegate to the generic selected-object
        /// assigner.
        /// </summary>
        private sealed class fw
        {
            public Cizim.HacimTablosuStili s;
            public CizimEkrani.fn eak;
            public Action<Cizim.HacimTablosuNesnesi> eal;

            public fw()
            {
            }

            internal void eam()
            {
                eak.dxj.SeciliNesnelereAta<Cizim.HacimTablosuNesnesi>(eal ?? (eal = ean));
            }

            internal void ean(Cizim.HacimTablosuNesnesi t)
            {
                t.Stil = s;
            }
        }

        /// <summary>
        /// Captured state for dzl; writes Stil on each selected corridor.
        /// </summary>
        private sealed class fz
        {
            public Cizim.KoridorStili s;
            public CizimEkrani.fn eao;
            public Action<Cizim.KoridorNesnesi> eap;

            public fz()
            {
            }

            internal void eaq()
            {
                eao.dxj.SeciliNesnelereAta<Cizim.KoridorNesnesi>(eap ?? (eap = ear));
            }

            internal void ear(Cizim.KoridorNesnesi k)
            {
                k.Stil = s;
            }
        }

        /// <summary>
        /// Captured state for dzm; writes KodSeti on each selected corridor.
        /// </summary>
        private sealed class ga
        {
            public Cizim.KodSetiStili s;
            public CizimEkrani.fn eas;
            public Action<Cizim.KoridorNesnesi> eat;

            public ga()
            {
            }

            internal void eau()
            {
                eas.dxj.SeciliNesnelereAta<Cizim.KoridorNesnesi>(eat ?? (eat = eav));
            }

            internal void eav(Cizim.KoridorNesnesi k)
            {
                k.KodSeti = s;
            }
        }

        /// <summary>
        /// Acts on a fixed list of layers: show, hide, lock and unlock go through fn.dye with a
        /// setter lambda, and ebc selects every object on those layers.
        /// </summary>
        private sealed class gb
        {
            public List<Cizim.Tabaka> secili;
            public CizimEkrani.fn eaw;
            public Func<Cizim.CizimNesnesi, bool> eax;

            public gb()
            {
            }

            internal void eay()
            {
                eaw.dye(secili, t => t.Gorunur = true);
            }

            internal void eaz()
            {
                eaw.dye(secili, t => t.Gorunur = false);
            }

            internal void eba()
            {
                eaw.dye(secili, t => t.Kilitli = true);
            }

            internal void ebb()
            {
                eaw.dye(secili, t => t.Kilitli = false);
            }

            internal void ebc()
            {
                // The filter delegate is cached in eax on the first call, and Where runs it lazily
                // over the panel's objects when AracAlaniSec enumerates them.
                eaw.dxj.AracAlaniSec(eaw.dxj.cizimPaneli1.Nesneler.Where(eax ?? (eax = ebd)), normaller: false);
            }

            /// <summary>
            /// Uses List.Contains, a linear scan, so the work grows with objects times layers; 1000
            /// objects against 3 selected layers is up to 3000 comparisons.
            /// </summary>
            internal bool ebd(Cizim.CizimNesnesi n)
            {
                return secili.Contains(n.Tabaka);
            }
        }

        /// <summary>
        /// Passes the point style in the first argument and null in the second; gd does the reverse
        /// with a label style, so each command fills just one of the two.
        /// </summary>
        private sealed class gc
        {
            public Cizim.NoktaStili s;
            public CizimEkrani.fn ebe;

            public gc()
            {
            }

            internal void ebf()
            {
                ebe.dxj.SeciliNoktalaraStilAta(s, null);
            }
        }

        private sealed class gd
        {
            public Cizim.NoktaEtiketStili s;
            public CizimEkrani.fn ebg;

            public gd()
            {
            }

            internal void ebh()
            {
                ebg.dxj.SeciliNoktalaraStilAta(null, s);
            }
        }

        /// <summary>
        /// Applies a definition key set with null as the second argument and secileneUygula set to
        /// false.
        /// </summary>
        private sealed class ge
        {
            public Cizim.TanimAnahtariSeti s;
            public CizimEkrani.fn ebi;

            public ge()
            {
            }

            internal void ebj()
            {
                ebi.dxj.TanimAnahtarlariniUygula(s, null, secileneUygula: false);
            }
        }

        /// <summary>
        /// Edits, copies into a new style, or deletes the surface style that was selected when this
        /// instance was filled.
        /// </summary>
        private sealed class gg
        {
            public Cizim.YuzeyStili secili;
            public CizimEkrani.fn ebl;

            public gg()
            {
            }

            internal void ebm()
            {
                ebl.dxj.YuzeyStiliniDuzenle(secili);
            }

            internal void ebn()
            {
                ebl.dxj.YeniYuzeyStili(secili);
            }

            internal void ebo()
            {
                ebl.dxj.YuzeyStiliniSil(secili);
            }
        }

        /// <summary>
        /// Builds the context commands for one surface style; the Sil entry is enabled only when
        /// yuzeyStilleri holds more than one style, so with exactly 1 style it is shown greyed out.
        /// </summary>
        private sealed class gh
        {
            public Cizim.YuzeyStili s;
            public CizimEkrani.fn ebp;
            public Action ebq;
            public Action ebr;
            public Action ebs;

            public gh()
            {
            }

            internal void ebt()
            {
                ebp.dxj.YuzeyStiliniDuzenle(s);
            }

            /// <summary>
            /// The style count is read when this list is built, so the Sil entry's enabled state
            /// does not change while the menu stays open.
            /// </summary>
            internal IEnumerable<Arayuz.AracAlaniKomutu> ebu()
            {
                return new Arayuz.AracAlaniKomutu[]
                {
                    new Arayuz.AracAlaniKomutu("Düzenle...", ebq ?? (ebq = ebv), true) { Kalin = true },
                    new Arayuz.AracAlaniKomutu("Kopyala...", ebr ?? (ebr = ebw), true),
                    new Arayuz.AracAlaniKomutu("Sil", ebs ?? (ebs = ebx),
                        ebp.yuzeyStilleri.Count > 1)
                };
            }

            internal void ebv()
            {
                ebp.dxj.YuzeyStiliniDuzenle(s);
            }

            internal void ebw()
            {
                ebp.dxj.YeniYuzeyStili(s);
            }

            internal void ebx()
            {
                ebp.dxj.YuzeyStiliniSil(s);
            }
        }

        /// <summary>
        /// Sets the label style of each selected surface.
        /// </summary>
        private sealed class gi
        {
            public Cizim.YuzeyEtiketStili s;
            public CizimEkrani.fn eby;
            public Action<Cizim.YuzeyNesnesi> ebz;

            public gi()
            {
            }

            internal void eca()
            {
                eby.dxj.SeciliNesnelereAta<Cizim.YuzeyNesnesi>(ebz ?? (ebz = ecb));
            }

            internal void ecb(Cizim.YuzeyNesnesi y)
            {
                y.EtiketStili = s;
            }
        }

        private sealed class gm
        {
            public CizimEkrani ecg;
            public Cizim.NoktaNesnesi ech;

            public gm()
            {
            }

            /// <summary>
            /// Wraps the single point in a new one-element list because the editor takes a list of
            /// points.
            /// </summary>
            internal void eci()
            {
                ecg.NoktaEditorunuAc(new List<Cizim.NoktaNesnesi> { ech });
            }
        }

        /// <summary>
        /// Gathers the commands and enable checks for one surface: the void methods run actions on
        /// the form and the bool methods decide whether an action is offered.
        /// </summary>
        private sealed class gp
        {
            public CizimEkrani edi;
            public Cizim.YuzeyNesnesi yuzey;
            public Func<bool> edj;

            public gp()
            {
            }

            internal void edk()
            {
                edi.YuzeyOzellikleriniAc(yuzey);
            }

            internal void edl()
            {
                edi.YuzeyStiliniDuzenle(edi.cizimPaneli1.YuzeyStiliBulVeyaEkle(yuzey.Stil));
            }

            internal void edm()
            {
                edi.HacimYuzeyiniGuncelle(yuzey);
            }

            /// <summary>
            /// True only when HacimYuzeyiDurumu gives a non-null result and the surface's volume
            /// calculation is still in the panel's HacimHesaplari.
            /// </summary>
            internal bool edn()
            {
                if (edi.HacimYuzeyiDurumu(yuzey) != null)
                {
                    return edi.cizimPaneli1.HacimHesaplari.Contains(yuzey.HacimKaynagi?.Hesap);
                }
                return false;
            }

            internal void edo()
            {
                edi.KoridorYuzeyiniGuncelle(yuzey);
            }

            /// <summary>
            /// False when the surface has no corridor source; otherwise true only while that
            /// corridor is still among the panel's objects.
            /// </summary>
            internal bool edp()
            {
                if (yuzey.KoridorKaynagi?.Koridor != null)
                {
                    return edi.cizimPaneli1.Nesneler.Contains(yuzey.KoridorKaynagi.Koridor);
                }
                return false;
            }

            internal IEnumerable<Arayuz.AracAlaniKomutu> edq()
            {
                // Keeps only the definition commands whose caption ends with "Ekle..."; the Metin
                // null check drops separator entries before EndsWith is called.
                return edi.TanimMenuKomutlari(yuzey).Where(k => k.Metin != null && k.Metin.EndsWith("Ekle..."));
            }

            internal void edr()
            {
                edi.YuzeyiYenidenOlustur(yuzey);
            }

            internal bool eds()
            {
                return yuzey.Tanim != null;
            }

            internal void edt()
            {
                edi.YuzeyOzellikleriniAc(yuzey, "Tanım");
            }

            internal bool edu()
            {
                return yuzey.GeriAlinabilir;
            }

            internal void edv()
            {
                edi.YuzeyleriLandXmlKaydet(new List<Cizim.YuzeyNesnesi> { yuzey });
            }

            /// <summary>
            /// Triggers the existing menu item's click, so this action runs that item's handler and
            /// passes no surface of its own.
            /// </summary>
            internal void edw()
            {
                edi.yuzeyNoktalariniKaydetMenuItem.PerformClick();
            }
        }

        /// <summary>
        /// Binds one surface-edit command k to the surface held by the gp instance.
        /// </summary>
        private sealed class gq
        {
            public YuzeyDuzenleKomutu k;
            public CizimEkrani.gp edx;

            public gq()
            {
            }

            internal void edy()
            {
                edx.edi.YuzeyDuzenleKomutunuCalistir(k, edx.yuzey);
            }
        }

        private sealed class ha
        {
            public ToolStripMenuItem menu;
            public Func<IEnumerable<Arayuz.AracAlaniKomutu>> komutlar;

            public ha()
            {
            }

            /// <summary>
            /// Rebuilds the dropdown from scratch each time: the old items are cleared first so
            /// repeated calls do not pile up duplicates, and komutlar() is called anew, so Etkin
            /// and Isaretli reflect the current state.
            /// </summary>
            internal void eet()
            {
                menu.DropDownItems.Clear();
                using (IEnumerator<Arayuz.AracAlaniKomutu> enumerator = komutlar().GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        // komut is declared inside the loop body, so each click lambda captures
                        // its own command rather than the last one.
                        Arayuz.AracAlaniKomutu komut = enumerator.Current;
                        // A command with null Metin becomes a separator.
                        if (komut.Metin == null)
                        {
                            menu.DropDownItems.Add(new ToolStripSeparator());
                        }
                        else
                        {
                            // A null Eylem makes the click do nothing, and a null Isaretli shows
                            // as unchecked through GetValueOrDefault.
                            menu.DropDownItems.Add(new ToolStripMenuItem(komut.Metin, null, (s, e) => { komut.Eylem?.Invoke(); })
                            {
                                Enabled = komut.Etkin,
                                Checked = komut.Isaretli.GetValueOrDefault()
                            });
                        }
                    }
                }
            }

            internal void eeu(object s, System.EventArgs e)
            {
                eet();
            }
        }

        /// <summary>
        /// Shared state of the view menu: the items it creates, the view options o and the form
        /// ehq, used by the handlers below.
        /// </summary>
        private sealed class ht
        {
            public ToolStripMenuItem menu;
            public CizimEkrani ehq;
            public List<ToolStripMenuItem> pencereOgeleri;
            public ToolStripMenuItem ozellikOgesi;
            public ToolStripMenuItem izgaraOgesi;
            public ToolStripMenuItem dikeyOgesi;
            public EventHandler dikeyDegisti;
            public ToolStripMenuItem kotIpucuOgesi;
            public ToolStripMenuItem etiket;
            public Cizim.GorunumSecenekleri o;
            public ToolStripMenuItem boyOgesi;
            public ToolStripDropDownMenu etiketMenusu;
            public Action ehr;

            public ht()
            {
            }

            /// <summary>
            /// Adds an item with a 16-size ribbon icon; the icon key is kept in Tag next to the
            /// tooltip.
            /// </summary>
            internal void ehs(string metin, string simge, Action eylem, string ipucu)
            {
                menu.DropDownItems.Add(new ToolStripMenuItem(metin, Arayuz.RibbonSimgeleri.Al(simge, 16),
                    (s, e) => eylem())
                { Tag = simge, ToolTipText = ipucu });
            }

            internal void eht()
            {
                ehq.cizimPaneli1.TumObjeleriGoster();
            }

            internal void ehu()
            {
                ehq.KomutBaslat(DuzenKomutu.PencereYakinlas);
            }

            internal void ehv()
            {
                ehq.KomutBaslat(DuzenKomutu.SecilenlereYakinlas);
            }

            /// <summary>
            /// ehw zooms about the centre by 2.0 and ehx by its reciprocal 0.5.
            /// </summary>
            internal void ehw()
            {
                ehq.cizimPaneli1.MerkezdenYakinlastir(2.0);
            }

            internal void ehx()
            {
                ehq.cizimPaneli1.MerkezdenYakinlastir(0.5);
            }

            /// <summary>
            /// OncekiGorunumeDon returns false when there is no saved view, and the user then gets
            /// a hint instead of a silent no-op.
            /// </summary>
            internal void ehy()
            {
                if (!ehq.cizimPaneli1.OncekiGorunumeDon())
                {
                    ehq.KomutIpucu("Önceki Görünüm: geri dönülecek görünüm yok.");
                }
            }

            internal void ehz(object s, System.EventArgs e)
            {
                ehq.OzellikleriAcKapat();
            }

            /// <summary>
            /// Checks only the window-count item whose one-based position equals _pencereSayisi;
            /// with _pencereSayisi 2 the item at index 1 is checked, and a count outside 1..Count
            /// leaves none checked.
            /// </summary>
            internal void eia(object s, System.EventArgs e)
            {
                for (int i = 0; i < pencereOgeleri.Count; i++)
                {
                    pencereOgeleri[i].Checked = (i + 1 == ehq._pencereSayisi);
                }
                ozellikOgesi.Checked = ehq.OzelliklerAcik;
            }

            internal void eib(object s, System.EventArgs e)
            {
                ehq.GorunumSecenekleriniAc();
            }

            internal void eic(object s, System.EventArgs e)
            {
                ehq.ArkaPlanRengiSec();
            }

            internal void eid(object s, System.EventArgs e)
            {
                // Reads the item's own check state, so the item is what decides whether the grid
                // is shown.
                ehq.cizimPaneli1.IzgaraGorunur = izgaraOgesi.Checked;
                ehq.TumPencereleriYenile();
            }

            internal void eie(object s, System.EventArgs e)
            {
                // DikeyMod is static on CizimPaneli, so this setting applies to every panel, not
                // just this form's.
                Cizim.CizimPaneli.DikeyMod = dikeyOgesi.Checked;
            }

            internal void eif(object s, System.EventArgs e)
            {
                dikeyOgesi.Checked = Cizim.CizimPaneli.DikeyMod;
            }

            /// <summary>
            /// Removes dikeyDegisti from the static DikeyModDegisti event; a static event keeps its
            /// handlers' targets reachable, so without this the closed form would stay in memory
            /// and keep getting notices.
            /// </summary>
            internal void eig(object s, System.Windows.Forms.FormClosedEventArgs e)
            {
                Cizim.CizimPaneli.DikeyModDegisti -= dikeyDegisti;
            }

            internal void eih(object s, System.EventArgs e)
            {
                // The option change is saved at once and then every window is redrawn with it.
                ehq._gorunumSecenekleri.YuzeyKotIpucu = kotIpucuOgesi.Checked;
                ehq.GorunumAyarlariniKaydet();
                ehq.TumPencereleriYenile();
            }

            internal void eii(object s, System.EventArgs e)
            {
                kotIpucuOgesi.Checked = ehq._gorunumSecenekleri.YuzeyKotIpucu;
            }

            /// <summary>
            /// Adds a check item to the label submenu: its state comes from oku(), and an hw
            /// instance writes changes back through yaz, then saves and refreshes.
            /// </summary>
            internal void eij(string metin, Func<bool> oku, Action<bool> yaz)
            {
                hw kapsam = new hw { ejm = this, yaz = yaz };
                // Checked is set in the initializer before CheckedChanged is hooked, so filling in
                // the first value does not trigger a save.
                kapsam.oge = new ToolStripMenuItem(metin)
                {
                    CheckOnClick = true,
                    Checked = oku()
                };
                kapsam.oge.CheckedChanged += kapsam.ejn;
                etiket.DropDownItems.Add(kapsam.oge);
            }

            /// <summary>
            /// Getter and setter pairs over single view-option flags, passed to eij as its oku and
            /// yaz arguments.
            /// </summary>
            internal bool eik()
            {
                return o.NoktaAdlari;
            }

            internal void eil(bool v)
            {
                o.NoktaAdlari = v;
            }

            internal bool eim()
            {
                return o.NoktaKotlari;
            }

            internal void ein(bool v)
            {
                o.NoktaKotlari = v;
            }

            internal bool eio()
            {
                return o.NoktaKodlari;
            }

            internal void eip(bool v)
            {
                o.NoktaKodlari = v;
            }

            internal bool eiq()
            {
                return o.AlanAdlari;
            }

            internal void eir(bool v)
            {
                o.AlanAdlari = v;
            }

            internal bool eis()
            {
                return o.CizgiKotlari;
            }

            internal void eit(bool v)
            {
                o.CizgiKotlari = v;
            }

            internal bool eiu()
            {
                return o.KalinCizim;
            }

            internal void eiv(bool v)
            {
                o.KalinCizim = v;
            }

            internal void eiw()
            {
                // Invariant culture keeps a dot as the decimal mark and "0.#" shows at most one
                // decimal: 12 shows as "(12)" and 9.5 as "(9.5)".
                boyOgesi.Text = "Etiket Yazı Büyüklüğü (" + o.EtiketBoyu.ToString("0.#", CultureInfo.InvariantCulture) + ")...";
            }

            /// <summary>
            /// Closes the submenu and posts the dialog with BeginInvoke, so it opens after the
            /// current click has been handled rather than from inside the open menu.
            /// </summary>
            internal void eix(object s, System.EventArgs e)
            {
                etiketMenusu.Close();
                ehq.BeginInvoke(new Action(() =>
                {
                    using (OlcekFaktoruForm dlg = new OlcekFaktoruForm(
                        "Etiket Yazı Büyüklüğü", "Büyüklük (punto):", o.EtiketBoyu))
                    {
                        // Cancel or a value of zero or less leaves the setting untouched.
                        if (dlg.ShowDialog(ehq) != DialogResult.OK || dlg.Deger <= 0)
                        {
                            return;
                        }
                        // Caps the size at 200: an entry of 350 is stored as 200, after which the
                        // caption is updated, the setting saved and the windows redrawn.
                        o.EtiketBoyu = (float)Math.Min(dlg.Deger, 200);
                        eiw();
                        ehq.GorunumAyarlariniKaydet();
                        ehq.TumPencereleriYenile();
                    }
                }));
            }

            internal bool eiz()
            {
                return o.OlcekliNoktalar;
            }

            internal void eja(bool v)
            {
                o.OlcekliNoktalar = v;
            }

            /// <summary>
            /// Adds a millimetre-valued item whose caption shows the current value; the item is
            /// returned so the caller can keep a reference to it.
            /// </summary>
            internal ToolStripMenuItem ejb(string baslik, Func<float> oku, Action<float> yaz)
            {
                hx kapsam = new hx { ejo = this, baslik = baslik, oku = oku, yaz = yaz };
                kapsam.oge = new ToolStripMenuItem();
                kapsam.ejq();
                kapsam.oge.Click += kapsam.ejr;
                etiket.DropDownItems.Add(kapsam.oge);
                return kapsam.oge;
            }

            internal float ejc()
            {
                return o.NoktaYaziMm;
            }

            internal void ejd(float v)
            {
                o.NoktaYaziMm = v;
            }

            internal float eje()
            {
                return o.NoktaSimgeMm;
            }

            internal void ejf(float v)
            {
                o.NoktaSimgeMm = v;
            }

            /// <summary>
            /// Paint only sets a flag; ejh clears it and invalidates each secondary window, so
            /// several paints between two runs of ejh cause only one redraw of those windows.
            /// </summary>
            internal void ejg(object s, System.Windows.Forms.PaintEventArgs e)
            {
                ehq._pencerelerYenilenecek = true;
            }

            internal void ejh(object s, System.EventArgs e)
            {
                if (!ehq._pencerelerYenilenecek)
                {
                    return;
                }
                ehq._pencerelerYenilenecek = false;
                foreach (Cizim.GorunumPenceresi pencere in ehq._ikincilPencereler)
                {
                    pencere.Invalidate();
                }
            }

            /// <summary>
            /// Stops the _pencereYenileme refresher when the form closes.
            /// </summary>
            internal void eji(object s, System.Windows.Forms.FormClosedEventArgs e)
            {
                ehq._pencereYenileme.Stop();
            }
        }

        /// <summary>
        /// Holds the window count for one layout item, so each item sets up its own number of
        /// windows.
        /// </summary>
        private sealed class hv
        {
            public int adet;
            public CizimEkrani.ht ejk;

            public hv()
            {
            }

            internal void ejl(object s, System.EventArgs e)
            {
                ejk.ehq.PencereDuzeniKur(adet);
            }
        }

        /// <summary>
        /// Per-item state made by eij; ejn writes the new check state, saves the settings and
        /// redraws.
        /// </summary>
        private sealed class hw
        {
            public Action<bool> yaz;
            public ToolStripMenuItem oge;
            public CizimEkrani.ht ejm;

            public hw()
            {
            }

            internal void ejn(object s, System.EventArgs e)
            {
                yaz(oge.Checked);
                ejm.ehq.GorunumAyarlariniKaydet();
                ejm.ehq.TumPencereleriYenile();
            }
        }

        private sealed class hx
        {
            public ToolStripMenuItem oge;
            public string baslik;
            public Func<float> oku;
            public Action<float> yaz;
            public CizimEkrani.ht ejo;
            public Action ejp;

            public hx()
            {
            }

            internal void ejq()
            {
                // Formats with up to two decimals in invariant culture: a value of 2.5 gives
                // baslik followed by " (2.5 mm)...".
                oge.Text = baslik + " (" + oku().ToString("0.##", CultureInfo.InvariantCulture) + " mm)...";
            }

            internal void ejr(object s, System.EventArgs e)
            {
                ejo.etiketMenusu.Close();
                ejo.ehq.BeginInvoke(new Action(() =>
                {
                    using (OlcekFaktoruForm dlg = new OlcekFaktoruForm(
                        baslik, "Kağıt üzerinde (mm):", oku()))
                    {
                        if (dlg.ShowDialog(ejo.ehq) != DialogResult.OK || dlg.Deger <= 0)
                        {
                            return;
                        }
                        // Same flow as eix but capped at 100 mm: an entry of 150 is stored as 100,
                        // and cancel or a value of zero or less changes nothing.
                        yaz((float)Math.Min(dlg.Deger, 100));
                        ejq();
                        ejo.ehq.GorunumAyarlariniKaydet();
                        ejo.ehq.TumPencereleriYenile();
                    }
                }));
            }
        }

        private sealed class hz
        {
            public Cizim.UyduAltligi altlik;
            public CizimEkrani ejx;

            public hz()
            {
            }

            /// <summary>
            /// Returns early when the opacity is already the given value, so when both linked
            /// controls report the same value the windows are redrawn only once.
            /// </summary>
            internal void ejy(int deger)
            {
                if (altlik.Opaklik == deger)
                {
                    return;
                }
                altlik.Opaklik = deger;
                ejx.TumPencereleriYenile();
            }
        }

        /// <summary>
        /// Keeps a numeric box and a slider in step, each pushing its value to the other and to the
        /// overlay's opacity.
        /// </summary>
        private sealed class ia
        {
            public NumericUpDown sayi;
            public TrackBar cubuk;
            public CizimEkrani.hz ejz;

            public ia()
            {
            }

            internal void eka(object s, System.EventArgs e)
            {
                // NumericUpDown.Value and TrackBar.Value throw when set outside Minimum..Maximum,
                // so both controls need matching ranges.
                sayi.Value = cubuk.Value;
                ejz.ejy(cubuk.Value);
            }

            internal void ekb(object s, System.EventArgs e)
            {
                // The decimal-to-int cast drops any fraction, so 42.7 becomes 42.
                cubuk.Value = (int)sayi.Value;
                ejz.ejy((int)sayi.Value);
            }
        }

        private sealed class ij
        {
            public OlcekliForm dlg;

            public ij()
            {
            }

            /// <summary>
            /// Adds a label at x 12 and a right-aligned box at x 110 on row ust; the label sits 3
            /// pixels lower to line up with the box text, so ust 40 puts the label at 43 and the
            /// box at 40.
            /// </summary>
            internal TextBox ekl(string etiket, string deger, int ust)
            {
                dlg.Controls.Add(new Label
                {
                    Text = etiket,
                    Location = new Point(12, ust + 3),
                    AutoSize = true
                });
                TextBox kutu = new TextBox
                {
                    Text = deger,
                    Location = new Point(110, ust),
                    Size = new Size(178, 20),
                    TextAlign = HorizontalAlignment.Right
                };
                dlg.Controls.Add(kutu);
                return kutu;
            }
        }

        private sealed class ik
        {
            public TextBox noKutu;
            public TextBox yKutu;
            public double yeniY;
            public TextBox xKutu;
            public double yeniX;
            public TextBox zKutu;
            public double yeniZ;
            public CizimEkrani.ij ekm;

            public ik()
            {
            }

            /// <summary>
            /// Selects all of the point number so that typing replaces it.
            /// </summary>
            internal void ekn(object s, System.EventArgs e)
            {
                noKutu.SelectAll();
            }

            /// <summary>
            /// Checks the input only when the dialog is closing with OK; other results close it
            /// without checks.
            /// </summary>
            internal void eko(object s, FormClosingEventArgs e)
            {
                if (ekm.dlg.DialogResult != DialogResult.OK)
                {
                    return;
                }
                // The checks stop at the first failure, so the fields after an invalid Y are not
                // parsed; when all pass, yeniY, yeniX and yeniZ hold the parsed values.
                if (noKutu.Text.Trim().Length == 0
                    || !NcnDosyasi.SayiOku(yKutu.Text, out yeniY)
                    || !NcnDosyasi.SayiOku(xKutu.Text, out yeniX)
                    || !NcnDosyasi.SayiOku(zKutu.Text, out yeniZ))
                {
                    MessageBox.Show(ekm.dlg, "Nokta numarası boş olamaz; Y, X ve Z sayı olmalıdır.",
                        "Nokta At", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // Cancelling the close keeps the dialog open with the entries in place so they
                    // can be corrected.
                    e.Cancel = true;
                }
            }
        }
    }
}
