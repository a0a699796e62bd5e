/*
 * Holds the drawing form's commands for assigning line styles to profiles, applying definition-key
 * sets to points, adding kilometre labels, opening surface properties and saving surfaces to
 * LandXML. Every command reads and changes the shared cizimPaneli1: its object list (Nesneler) and
 * its style lists. Commands that change the drawing call cizimPaneli1.DegisiklikKaydet afterwards,
 * and those that touch styles also call StillerDegisti. YeniNoktalaraTanimAnahtarlari narrows new
 * objects to points without any style and hands them to TanimAnahtarlariniUygula once per
 * automatic set. KmEtiketiEkle stores the chosen style's name in _sonKmEtiketStili, which
 * VarsayilanKmEtiketStili reads to preselect that style next time.
 */
#nullable disable
namespace XmlToValnetix;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

public partial class CizimEkrani : Form
{
    /// <summary>
    /// Each profile becomes a (label, getter, setter) triple, so the dialog never needs to know
    /// whether it is a route's project line or one of its sections. The checked list is filled in
    /// the same order as profiller, which lets the loop after the dialog use one index i for both.
    /// </summary>
    private void ProfillereCizgiStiliAta(BoyKesitCizgiStili stil)
    {
        //Önce bu çizimdeki TÜM profilleri topla (her güzergahın proje hattı + boykesitleri)
        var profiller = new List<Tuple<string, Func<BoyKesitCizgiStili>, Action<BoyKesitCizgiStili>>>();
        foreach (var guz in cizimPaneli1.Nesneler.OfType<GuzergahNesnesi>())
        {
            var g = guz;
            var guzAdi = string.IsNullOrEmpty(guz.Ad) ? "(adsız güzergah)" : guz.Ad;
            // A route's project line is offered only when Dusey has at least two entries. A route
            // with zero or one entry still contributes its sections below.
            if (guz.Dusey.Count >= 2)
            {
                profiller.Add(Tuple.Create<string, Func<BoyKesitCizgiStili>, Action<BoyKesitCizgiStili>>(
                    guzAdi + " / Proje Hattı",
                    () => g.ProjeCizgiStili, s => g.ProjeCizgiStili = s));
            }
            foreach (var kes in guz.Boykesitler)
            {
                var bk = kes;
                profiller.Add(Tuple.Create<string, Func<BoyKesitCizgiStili>, Action<BoyKesitCizgiStili>>(
                    guzAdi + " / " + kes.Ad, () => bk.CizgiStili, s => bk.CizgiStili = s));
            }
        }
        // If no route contributes anything, nothing is shown or changed apart from an information
        // box titled with the style's TurAdi.
        if (profiller.Count == 0)
        {
            MessageBox.Show(this, "Çizimde boykesiti ya da düşey geometrisi olan güzergah yok.",
                stil.TurAdi, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        //Çok seçimli liste: mevcut durum işaretli gelir; işareti kaldırılanlar bu stilden
        //çıkarılır (şablondaki çizgi stiline döner).
        using var f = new OlcekliForm
        {
            Text = "Profillere Ata - " + stil.Ad,
            StartPosition = FormStartPosition.CenterParent,
            ClientSize = new Size(440, 360),
            MinimizeBox = false, ShowInTaskbar = false
        };
        var liste = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
        foreach (var p in profiller)
        {
            var mevcut = p.Item2();
            // The current style's name is shown in brackets, and the item starts checked only when
            // the profile holds this exact stil object by reference. A different style object with
            // the same name starts unchecked.
            liste.Items.Add(p.Item1 + (mevcut == null ? "" : "   [" + mevcut.Ad + "]"), ReferenceEquals(mevcut, stil));
        }
        var alt = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom, Height = 42,
            FlowDirection = FlowDirection.RightToLeft,
            Padding = new Padding(6, 7, 6, 0)
        };
        var tmm = new Button { Text = "Tamam", Size = new Size(85, 26), DialogResult = DialogResult.OK };
        var iptal = new Button { Text = "İptal", Size = new Size(85, 26), DialogResult = DialogResult.Cancel };
        alt.Controls.AddRange(new Control[] { iptal, tmm });
        f.Controls.Add(liste);
        f.Controls.Add(new Label
        {
            Text = "İşaretli profillere atanır; işareti kaldırılan profil bu stilden çıkar (şablondaki çizgiye döner).",
            Dock = DockStyle.Top, Height = 34,
            Padding = new Padding(6, 6, 6, 0)
        });
        f.Controls.Add(alt);
        f.AcceptButton = tmm;
        f.CancelButton = iptal;
        // Cancel or closing the dialog leaves every profile untouched.
        if (f.ShowDialog(this) != DialogResult.OK) return;
        // Checked profiles receive stil, even if they already had it. Unchecked profiles are
        // cleared to null only when they currently hold exactly stil, so a profile that had some
        // other style and stays unchecked keeps that style.
        for (int i = 0; i < profiller.Count; i++)
        {
            if (liste.GetItemChecked(i))
                profiller[i].Item3(stil);
            else if (ReferenceEquals(profiller[i].Item2(), stil))
                profiller[i].Item3(null);  //işareti kaldırıldı → stilden çıkar
        }
        cizimPaneli1.DegisiklikKaydet();
        StillerDegisti();
    }

    /// <summary>Tanım anahtarlarını verilen noktalara (ya da boş geçilirse tüm çizim
    /// noktalarına) uygular ve çizimi onaylar. sessiz=true iken ilerleme yazmaz.</summary>
    private void TanimAnahtarlariniUygula(TanimAnahtariSeti set, IEnumerable<NoktaNesnesi> noktalar = null, bool sessiz = false)
    {
        // A null set is ignored. Only a null noktalar falls back to every point in the drawing, so
        // an empty list that is passed in ends at the "no points" message.
        if (set == null) return;
        var hedef = (noktalar ?? cizimPaneli1.Nesneler.OfType<NoktaNesnesi>()).ToList();
        if (hedef.Count == 0)
        {
            if (!sessiz) KomutIpucu("Çizimde nokta yok.");
            return;
        }
        // The ready-made point styles and point label styles are added to the panel's style list
        // before the set runs against it.
        StilListesi.HazirlariEkle<NoktaStili>(cizimPaneli1.Stiller);
        StilListesi.HazirlariEkle<NoktaEtiketStili>(cizimPaneli1.Stiller);
        // Uygula returns n, the number of points it changed. The layer callback looks up or
        // creates a layer by name with black as its colour argument.
        int n = set.Uygula(hedef, cizimPaneli1.Stiller,
            ad => cizimPaneli1.TabakaBulVeyaEkle(ad, System.Drawing.Color.Black, true, false));
        // The change is recorded and the style refresh runs only when at least one point changed.
        // The message that follows still reports, for example, "0 / 120" when nothing changed.
        if (n > 0)
        {
            cizimPaneli1.DegisiklikKaydet();
            StillerDegisti();
        }
        if (!sessiz)
            KomutIpucu("\"" + set.Ad + "\" tanım anahtarları uygulandı: " + n + " / " + hedef.Count + " nokta değişti.");
    }

    /// <summary>Yeni eklenen, stili henüz atanmamış noktalara tanım anahtarlarını uygular
    /// (import sonrası ve benzeri çağrı noktaları için).</summary>
    private void YeniNoktalaraTanimAnahtarlari(IEnumerable<CizimNesnesi> yeniler)
    {
        //Stili önceden elle atanmış noktalara dokunmayız (kullanıcının seçimi kutsal)
        var noktalar = yeniler.OfType<NoktaNesnesi>()
            .Where(n => n.Stil == null && n.EtiketStili == null).ToList();
        // Only points with neither Stil nor EtiketStili set pass this filter. With none left, no
        // set is consulted.
        if (noktalar.Count == 0) return;
        // Every automatic set runs in list order on the same point list, which is fixed before the
        // loop. A later set can therefore change points that an earlier set already styled.
        foreach (var set in cizimPaneli1.Stiller.OfType<TanimAnahtariSeti>().Where(s => s.Otomatik))
            TanimAnahtarlariniUygula(set, noktalar, sessiz: true);
    }

    /// <summary>Son kullanılan kilometre etiket stili adına göre stil, yoksa varsayılan.</summary>
    private GuzergahEtiketStili VarsayilanKmEtiketStili()
    {
        var stiller = cizimPaneli1.Stiller;
        // The lookup uses the remembered name. When it returns null, for example because the style
        // with that name was removed, the panel's default route label style is used.
        return StilListesi.Bul<GuzergahEtiketStili>(stiller, _sonKmEtiketStili) ?? StilListesi.Varsayilan<GuzergahEtiketStili>(stiller);
    }

    /// <summary>Varsayılan kilometre etiket stiliyle yeni kilometre etiketi oluşturur.</summary>
    private GuzergahEtiketNesnesi YeniKmEtiketi(GuzergahNesnesi guzergah)
        => new GuzergahEtiketNesnesi(guzergah) { Stil = VarsayilanKmEtiketStili() };

    /// <summary>Kilometre etiketi ekleme penceresi: hangi güzergah — başlıkta; hangi stil
    /// — listeden; listedeki stiller düzenlenip yenisi eklenebilir ya da kopyalanabilir.</summary>
    private void KmEtiketiEkle(GuzergahNesnesi guzergah)
    {
        // A null route does nothing. KomutuBitir runs before the dialog opens.
        if (guzergah == null) return;
        KomutuBitir();
        var stiller = new List<GuzergahEtiketStili>();
        CizimStili.EtkinListe = cizimPaneli1.Stiller;
        var baslangic = VarsayilanKmEtiketStili();
        // stiller starts empty and is passed to StilListesi.Sirala together with the panel's style
        // list. The dialog lists whatever stiller holds afterwards, and it is re-sorted the same
        // way after each add.
        StilListesi.Sirala(stiller, cizimPaneli1.Stiller);

        // Builds the right-hand column of buttons at x=338, placed 33 px apart at y=54, 87 and
        // 120.
        Button Dugme(string metin, int y) => new Button
        {
            Text = metin,
            Location = new System.Drawing.Point(338, y),
            Size = new System.Drawing.Size(110, 27)
        };

        using var dlg = new OlcekliForm
        {
            Text = "Kilometre Etiketi Ekle",
            FormBorderStyle = FormBorderStyle.FixedDialog,
            StartPosition = FormStartPosition.CenterParent,
            MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false,
            ClientSize = new System.Drawing.Size(460, 330)
        };
        var lblGuzergah = new Label
        {
            Text = "Güzergah: " + (string.IsNullOrEmpty(guzergah.Ad) ? "(adsız güzergah)" : guzergah.Ad),
            Location = new System.Drawing.Point(12, 10),
            Size = new System.Drawing.Size(436, 18)
        };
        var lblStil = new Label
        {
            Text = "Güzergah etiket stili:",
            Location = new System.Drawing.Point(12, 34), AutoSize = true
        };
        var liste = new ListBox
        {
            Location = new System.Drawing.Point(12, 54),
            Size = new System.Drawing.Size(316, 160),
            IntegralHeight = false
        };
        var duzenle = Dugme("Düzenle...", 54);
        var yeni = Dugme("Yeni...", 87);
        var kopyala = Dugme("Kopyala...", 120);
        var ozet = new Label
        {
            Location = new System.Drawing.Point(12, 222),
            Size = new System.Drawing.Size(436, 64)
        };
        var tamam = new Button
        {
            Text = "Ekle", Location = new System.Drawing.Point(292, 293),
            Size = new System.Drawing.Size(75, 27), DialogResult = DialogResult.OK
        };
        var iptal = new Button
        {
            Text = "İptal", Location = new System.Drawing.Point(373, 293),
            Size = new System.Drawing.Size(75, 27), DialogResult = DialogResult.Cancel
        };
        dlg.Controls.AddRange(new Control[] { lblGuzergah, lblStil, liste, duzenle, yeni, kopyala, ozet, tamam, iptal });
        dlg.AcceptButton = tamam;
        dlg.CancelButton = iptal;

        // Reselects the given style by reference. If that style is missing, the first item is
        // selected. An empty list leaves no selection, which OzetiGuncelle turns into disabled
        // buttons.
        void ListeyiDoldur(GuzergahEtiketStili secilen)
        {
            liste.Items.Clear();
            for (int i = 0; i < stiller.Count; i++)
            {
                liste.Items.Add(stiller[i]);
                if (ReferenceEquals(stiller[i], secilen)) liste.SelectedIndex = i;
            }
            if (liste.SelectedIndex < 0 && liste.Items.Count > 0) liste.SelectedIndex = 0;
        }
        GuzergahEtiketStili Secili() => liste.SelectedItem as GuzergahEtiketStili;
        // With no selection, the summary is blank and Ekle, Düzenle... and Kopyala... are all
        // disabled.
        void OzetiGuncelle()
        {
            var s = Secili();
            ozet.Text = s == null ? "" : KmEtiketStiliOzeti(s);
            tamam.Enabled = s != null;
            duzenle.Enabled = kopyala.Enabled = s != null;
        }
        liste.SelectedIndexChanged += (_, __) => OzetiGuncelle();
        duzenle.Click += (_, __) =>
        {
            var s = Secili();
            if (s == null) return;
            // A read-only (Salt) style is refused when StileEsitlemeBak matches it against its
            // name. Read-only styles that are not refused open with the two-argument form
            // constructor.
            if (s.Salt && StileEsitlemeBak(s.Ad, s))
            {
                MessageBox.Show(this, "Bu stil şablondaki \"" + s.Ad + "\" stili ile aynı — çizimi bozmamak icin duzenlenemez. Farklı bir stil icin \"Kopyala\"yı kullanin.",
                    "Kilometre Etiketi Ekle", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            //Düzenleme kaydet+kapa olur: listedeki bu nesne değişmiş olarak güncellenir
            using var f = s.Salt ? new GuzergahEtiketStiliForm(s, true) : new GuzergahEtiketStiliForm(s);
            f.Text = "Kilometre Etiketi Stilini Düzenle" + (s.Salt ? " — " + s.Ad : "");
            if (f.ShowDialog(this) == DialogResult.OK) { StillerDegisti(); OzetiGuncelle(); }
        };
        liste.DoubleClick += (_, __) =>
        {
            // A double-click closes the dialog through the same path as Ekle, but only when an
            // item is selected.
            if (Secili() != null) dlg.DialogResult = DialogResult.OK;
        };
        yeni.Click += (_, __) =>
        {
            using var f = new GuzergahEtiketStiliForm();
            f.Text = "Yeni Kilometre Etiketi Stili";
            if (f.ShowDialog(this) == DialogResult.OK && f.SonucStil != null)
            {
                // The object returned by StilEkle, not f.SonucStil, is the one reselected after
                // the list is rebuilt.
                var eklenen = cizimPaneli1.StilEkle(f.SonucStil);
                StilListesi.Sirala(stiller, cizimPaneli1.Stiller);
                StillerDegisti();
                ListeyiDoldur(eklenen);
                OzetiGuncelle();
            }
        };
        kopyala.Click += (_, __) =>
        {
            var s = Secili();
            if (s == null) return;
            // Picks the first free suffix starting at 2, compared case-insensitively. Example:
            // copying "Ana" when "Ana (2)" exists gives "Ana (3)".
            int no = 2;
            while (stiller.Any(x => string.Equals(x.Ad, s.Ad + " (" + no + ")", StringComparison.OrdinalIgnoreCase))) no++;
            var kopya = (GuzergahEtiketStili)s.Kopyala(s.Ad);
            kopya.Ad = s.Ad + " (" + no + ")";
            // The copy is marked not read-only, so it opens with the single-argument form like any
            // editable style.
            kopya.Salt = false;
            using var f = new GuzergahEtiketStiliForm(kopya);
            f.Text = "Kilometre Etiketi Stilini Kopyala";
            if (f.ShowDialog(this) == DialogResult.OK && f.SonucStil != null)
            {
                var eklenen = cizimPaneli1.StilEkle(f.SonucStil);
                StilListesi.Sirala(stiller, cizimPaneli1.Stiller);
                StillerDegisti();
                ListeyiDoldur(eklenen);
                OzetiGuncelle();
            }
        };

        // The initial selection is the default style from VarsayilanKmEtiketStili, or the first
        // item if that style is not in the list.
        ListeyiDoldur(baslangic);
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        var secili = Secili();
        if (secili == null) return;
        // Remembering the name makes VarsayilanKmEtiketStili preselect this style on the next
        // call.
        _sonKmEtiketStili = secili.Ad;
        // One label object is added for the route, the change is recorded, and the panel is
        // repainted.
        cizimPaneli1.Nesneler.Add(new GuzergahEtiketNesnesi(guzergah) { Stil = secili });
        cizimPaneli1.DegisiklikKaydet();
        cizimPaneli1.Invalidate();
        KomutIpucu("Kilometre etiketleri \"" + secili.Ad + "\" stiliyle eklendi. Stili Özellikler'den değiştirebilirsiniz.");
    }

    /// <summary>Seçili kilometre etiket stilinin kısa özeti: etiketleme aralıkları,
    /// geometri/parça bilgisi ve yazı yüksekliği.</summary>
    private static string KmEtiketStiliOzeti(GuzergahEtiketStili s)
    {
        // Formats with at most three decimals using Inv. Example: 20 gives "20", 12.5 gives
        // "12.5", 0.12345 gives "0.123".
        string M(double m) => m.ToString("0.###", Inv);
        var satirlar = new List<string>();
        // Example: AnaAralik 1000, AraAralik 100, KmYazisi true, Taraf Sag gives "Çentikler: ana
        // 1000 m (yazılı), ara 100 m; sağda". Any side other than Sag reads "solda".
        if (s.AnaAralik > 0 || s.AraAralik > 0)
            satirlar.Add("Çentikler: " + (s.AnaAralik > 0 ? "ana " + M(s.AnaAralik) + " m" + (s.KmYazisi ? " (yazılı)" : "") : "ana yok") + ", "
                + (s.AraAralik > 0 ? "ara " + M(s.AraAralik) + " m" : "ara yok") + "; "
                + (s.Taraf == EtiketTarafi.Sag ? "sağda" : "solda"));
        else
            satirlar.Add("Kilometre çentiği yok.");
        // The four combinations of GeometriEtiketleri and ParcaBilgisi each produce one line. With
        // both off, the line reads "Geometri noktası etiketi yok".
        satirlar.Add(s.GeometriEtiketleri ? "Geometri noktaları (KB/KS/SB/SS)" + (s.ParcaBilgisi ? ", yarıçap ve boy" : "") : s.ParcaBilgisi ? "Yarıçap ve boy" : "Geometri noktası etiketi yok");
        double o = CizimAyarlari.ProjeOlcegi;
        // The ground height comes from GuzergahEtiketStili.Arazide applied to the millimetre
        // height, and it is shown next to the current CizimAyarlari.ProjeOlcegi.
        satirlar.Add("Yazı " + M(s.YaziYuksekligiMm) + " mm → 1/" + o.ToString("0.###", Inv)
            + " ölçekte " + M(GuzergahEtiketStili.Arazide(s.YaziYuksekligiMm)) + " m (ölçek değişince boylar da değişir).");
        // A non-blank description becomes the first line, above the interval line.
        if (!string.IsNullOrWhiteSpace(s.Aciklama)) satirlar.Insert(0, s.Aciklama);
        return string.Join("\n", satirlar);
    }

    /// <summary>Yüzey özellikleri penceresini (istenirse verilen sekmeyle) açar.</summary>
    private void YuzeyOzellikleriniAc(YuzeyNesnesi yuzey, string sekme = null)
    {
        if (yuzey == null) return;
        KomutuBitir();
        // A surface whose style is null or not in the panel's surface style list gets the result
        // of YuzeyStiliBulVeyaEkle for its old style before the form sees the list.
        if (yuzey.Stil == null || !cizimPaneli1.YuzeyStilleri.Contains(yuzey.Stil))
            yuzey.Stil = cizimPaneli1.YuzeyStiliBulVeyaEkle(yuzey.Stil);
        using (var f = new YuzeyOzellikleriForm(yuzey, cizimPaneli1.YuzeyStilleri, () =>
        {
            // After a style change, a locked surface re-applies the selection using the objects'
            // Secili flag with SecimIcinde, and then the surface style refresh runs.
            if (yuzey.Kilitli) SecimiUygula(n => n.Secili, SecimBirlesimi.SecimIcinde);
            YuzeyStilleriDegisti();
        }, tanim =>
        {
            // The definition callback returns false when TanimDuzenlenebilir refuses. A surface
            // that has points but no Tanim gets BaslangicVerisi inserted at index 0 of the new
            // definition before it is applied.
            if (!TanimDuzenlenebilir(yuzey, "Yüzey Tanımı")) return false;
            if (yuzey.Tanim == null && yuzey.NoktaSayisi > 0)
                tanim.Ogeler.Insert(0, XmlToValnetix.Cizim.YuzeyTanimHesap.BaslangicVerisi(yuzey));
            return YuzeyTaniminiUygula(yuzey, tanim, "Yüzey Tanımı");
        }))
        {
            // The tab is set before ShowDialog. A null sekme is passed through as null.
            f.AcilisSekmesi = sekme;
            f.ShowDialog(this);
        }
    }

    /// <summary>Verilen (ya da boş geçilirse seçtirilen) yüzeyleri tek bir LandXML
    /// dosyasına kaydeder.</summary>
    private void YuzeyleriLandXmlKaydet(System.Collections.Generic.IList<YuzeyNesnesi> yuzeyler)
    {
        KomutuBitir();
        // Only surfaces with at least one point are candidates when the caller passes null.
        var tumu = cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>().Where(y => y.NoktaSayisi > 0).ToList();
        if (yuzeyler == null)
        {
            if (tumu.Count == 0)
            {
                MessageBox.Show(this, "Çizimde kaydedilecek yüzey yok.", "Yüzeyleri LandXML Olarak Kaydet",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // A single candidate is saved without asking. A cancelled picker (null) or one with
            // nothing checked (empty) ends the command. A list passed in by the caller is used as
            // given.
            yuzeyler = tumu.Count == 1 ? tumu : YuzeySecimi(tumu, "Yüzeyleri LandXML Olarak Kaydet");
            if (yuzeyler == null || yuzeyler.Count == 0) return;
        }
        using var d = new SaveFileDialog
        {
            Title = "Yüzeyleri LandXML Olarak Kaydet",
            Filter = "LandXML (*.xml)|*.xml|Tüm dosyalar (*.*)|*.*",
            FileName = DosyaAdi(yuzeyler.Count == 1 ? yuzeyler[0].Ad : "Yuzeyler") + ".xml",
            OverwritePrompt = true
        };
        if (d.ShowDialog(this) != DialogResult.OK) return;
        // The wait cursor is restored whether the save succeeds or throws. A failure shows the
        // exception message and returns before any summary.
        var onceki = Cursor.Current; Cursor.Current = Cursors.WaitCursor;
        XmlToValnetix.Cizim.YuzeyKayitOzeti ozet;
        try { ozet = YuzeyLandXml.Kaydet(d.FileName, yuzeyler); }
        catch (Exception ex) { Cursor.Current = onceki;
            MessageBox.Show(this, "Dosya kaydedilemedi: " + ex.Message, "Yüzeyleri LandXML Olarak Kaydet",
                MessageBoxButtons.OK, MessageBoxIcon.Error); return; }
        finally { Cursor.Current = onceki; }
        // The counts shown come from the summary returned by YuzeyLandXml.Kaydet.
        KomutIpucu(ozet.Yuzey + " yüzey LandXML olarak kaydedildi: " + d.FileName);
        MessageBox.Show(this, ozet.Yuzey + " yüzey kaydedildi (" + ozet.Nokta.ToString("N0") + " nokta, "
            + ozet.Ucgen.ToString("N0") + " üçgen):\n" + d.FileName, "Yüzeyleri LandXML Olarak Kaydet",
            MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    private static string DosyaAdi(string ad)
    {
        // Each invalid file-name character becomes '_' and the result is trimmed. Example: "A/B"
        // gives "A_B". Null, empty or all-blank names give "Yuzey".
        string temiz = new string((ad ?? "").Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray()).Trim();
        return temiz.Length == 0 ? "Yuzey" : temiz;
    }

    /// <summary>Yüzeylerin arasından kaydedilecekleri işaretletir (hepsi tek dosyaya).
    /// Seçili yüzey varsa yalnız onlar, yoksa hepsi işaretli gelir.</summary>
    private List<YuzeyNesnesi> YuzeySecimi(List<YuzeyNesnesi> yuzeyler, string baslik)
    {
        // The flag is true when any surface is selected. In that case only selected surfaces start
        // checked, otherwise all do. Example: with 3 surfaces and only the second selected, only
        // the second starts checked.
        bool varsayilanHepsi = yuzeyler.Any(y => y.Secili);
        using var f = new OlcekliForm
        {
            Text = baslik, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent,
            MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, ClientSize = new Size(420, 330)
        };
        var lbl = new Label { Text = "Kaydedilecek yüzeyleri işaretleyin (hepsi tek dosyaya yazılır):", Location = new Point(12, 10), Size = new Size(396, 20) };
        var liste = new CheckedListBox { Location = new Point(12, 34), Size = new Size(396, 240), CheckOnClick = true, HorizontalScrollbar = true };
        foreach (var y in yuzeyler)
            liste.Items.Add(y.Ad + "   (" + y.NoktaSayisi.ToString("N0") + " nokta, " + y.UcgenSayisi.ToString("N0") + " üçgen)",
                !varsayilanHepsi || y.Secili);
        var hepsi = new Button { Text = "Tümünü Seç", Location = new Point(12, 290), Size = new Size(85, 26) };
        var hicbiri = new Button { Text = "Hiçbiri", Location = new Point(103, 290), Size = new Size(75, 26) };
        hepsi.Click += (_, __) => { for (int i = 0; i < liste.Items.Count; i++) liste.SetItemChecked(i, true); };
        hicbiri.Click += (_, __) => { for (int i = 0; i < liste.Items.Count; i++) liste.SetItemChecked(i, false); };
        var tmm = new Button { Text = "Kaydet...", Location = new Point(252, 290), Size = new Size(75, 26), DialogResult = DialogResult.OK };
        var iptal = new Button { Text = "İptal", Location = new Point(333, 290), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
        f.Controls.AddRange(new Control[] { lbl, liste, hepsi, hicbiri, tmm, iptal });
        f.AcceptButton = tmm; f.CancelButton = iptal;
        if (f.ShowDialog(this) != DialogResult.OK) return null;
        // Items were added in the same order as yuzeyler, so checked indices map straight back to
        // surfaces. Nothing checked returns an empty list, not null.
        return liste.CheckedIndices.Cast<int>().Select(i => yuzeyler[i]).ToList();
    }
}
