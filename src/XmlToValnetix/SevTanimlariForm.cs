/*
 * A library editor for slope definitions has three parts: a top bar of ditch settings, cut and
 * fill bench grids side by side, and a preview of a sample platform. IcerigiDoldur copies the
 * selected definition into the controls while Dolduruluyor is set, which stops the change handlers
 * from writing back. User edits flow the other way: HendegiOku and KademeDegisti write straight
 * into Secili, and the bench buttons change the list and then rebuild the grid. Every change ends
 * in IcerikDegisti, which refits the preview. The constructor builds all controls before calling
 * Baslat.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    [DesignerCategory("Code")]
    public class SevTanimlariForm : KutuphaneEditoruForm<SevTanimi>
    {
        /// <summary>
        /// Platform drawn under each slope in the preview. When the caller supplies none, the
        /// library's sample platform named "Platform" is used.
        /// </summary>
        readonly PlatformTanimi _ornekPlatform;
        /// <summary>
        /// Grid column indices in the order KademeGrubu adds the columns. KademeDegisti switches on
        /// them, so reordering columns requires changing these too.
        /// </summary>
        const int EgimK = 0, YukK = 1, BermK = 2, BermEgimK = 3;

        /// <summary>
        /// Both grids start without columns; KademeGrubu adds the four numeric columns.
        /// </summary>
        readonly DataGridView _kaziTablosu = Tablo();
        readonly DataGridView _dolguTablosu = Tablo();
        readonly CheckBox _hendekKutu = new CheckBox { Text = "Kazıda hendek aç", AutoSize = true };
        /// <summary>
        /// Plain text boxes whose text HendegiOku parses with NcnDosyasi.SayiOku.
        /// </summary>
        readonly TextBox _derinlikKutu = SayiKutusu();
        readonly TextBox _tabanKutu = SayiKutusu();
        readonly TextBox _icSevKutu = SayiKutusu();
        readonly TipKesitOnizleme _onizleme = new TipKesitOnizleme
        {
            Dock = DockStyle.Fill,
            BosMetin = "Şev tanımını ağaçta seçin."
        };

        static TextBox SayiKutusu()
        {
            return new TextBox { Width = 60, TextAlign = HorizontalAlignment.Right };
        }

        public SevTanimlariForm(SevTanimi tanim, PlatformTanimi ornekPlatform = null,
                                string baslik = "Şev Tanımları Editörü")
            : base(tanim, baslik, "Şev")
        {
            _ornekPlatform = ornekPlatform ?? TipKesitKutuphanesi.OrnekPlatform("Platform");

            // --- üst çubuk: hendek ayarları
            Panel ust = new Panel { Dock = DockStyle.Top, Height = 34 };
            _hendekKutu.Location = new Point(6, 8);
            ust.Controls.Add(_hendekKutu);
            // Running x position for the top bar. Each field advances it by the label's measured
            // width plus 4, by 64 for the 60 px box and a gap, by 20 for a unit label when
            // present, and by 12 between fields. Example: a 50 px label at 140 puts the box at
            // 194, "m" at 258, and the next field at 290.
            int x = 140;
            foreach (var alan in new[]
                     {
                         Tuple.Create("Derinlik:", _derinlikKutu, "m"),
                         Tuple.Create("Taban genişliği:", _tabanKutu, "m"),
                         Tuple.Create("İç şev (y/d):", _icSevKutu, "")
                     })
            {
                Label lbl = new Label { Text = alan.Item1, Location = new Point(x, 9), AutoSize = true };
                ust.Controls.Add(lbl);
                x += TextRenderer.MeasureText(alan.Item1, Font).Width + 4;
                alan.Item2.Location = new Point(x, 6);
                ust.Controls.Add(alan.Item2);
                x += 64;
                if (alan.Item3.Length > 0)
                {
                    ust.Controls.Add(new Label { Text = alan.Item3, Location = new Point(x, 9), AutoSize = true });
                    x += 20;
                }
                x += 12;
                // Any keystroke in any of the three boxes re-reads all three boxes and the
                // checkbox.
                alan.Item2.TextChanged += (s, e) => HendegiOku();
            }
            _hendekKutu.CheckedChanged += (s, e) => HendegiOku();

            // --- kazı (sol) - dolgu (sağ) kademe tabloları
            TableLayoutPanel iki = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1 };
            iki.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            iki.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            iki.Controls.Add(KademeGrubu(_kaziTablosu, true), 0, 0);
            iki.Controls.Add(KademeGrubu(_dolguTablosu, false), 1, 0);

            // --- önizleme (alt); alttaki ipucu satırı sığması için önce eklenir
            Panel onAlan = new Panel { Dock = DockStyle.Fill, BorderStyle = BorderStyle.FixedSingle };
            onAlan.Controls.Add(_onizleme);
            onAlan.Controls.Add(new Label
            {
                Dock = DockStyle.Bottom,
                Height = 18,
                ForeColor = SystemColors.GrayText,
                Text = "  Kazı (kahverengi) ve dolgu (yeşil) şevleri platform uçlarından örnek " +
                       "yüksekliğe kadar gösterilir. Çift tık: ekrana sığdır"
            });

            SplitContainer dikey = new SplitContainer
            {
                Dock = DockStyle.Fill,
                Orientation = Orientation.Horizontal
            };
            // The table panel is added before the top bar so the Top bar docks first and the Fill
            // panel gets the remaining height.
            dikey.Panel1.Controls.Add(iki);
            dikey.Panel1.Controls.Add(ust);
            dikey.Panel2.Controls.Add(onAlan);
            IcerikPaneli.Controls.Add(dikey);
            // Set on Load, when the container's final height is known: 42% of the height, but at
            // least 150. A height of 600 gives 252; a height of 300 gives 126, which is raised to
            // 150.
            Load += (s, e) => dikey.SplitterDistance = Math.Max(150, (int)(dikey.Height * 0.42));

            // Runs last, because every control it may fill already exists at this point.
            Baslat();
        }

        /// <summary>
        /// Edits act directly on the library's own Sevler list, not on a copy.
        /// </summary>
        protected override List<SevTanimi> Liste => Kutuphane.Sevler;

        protected override SevTanimi YeniOge()
        {
            // Starts with one cut bench and one fill bench, so a new item passes Denetle
            // immediately.
            return new SevTanimi
            {
                Ad = "Yeni Şev",
                Kazi = { new SevKademesi { Egim = 1.0 } },
                Dolgu = { new SevKademesi { Egim = 1.5 } }
            };
        }

        protected override SevTanimi Kopya(SevTanimi oge)
        {
            return oge.Kopyala();
        }

        protected override IEnumerable<SevTanimi> HazirOgeler(TipKesitKutuphanesi hazir)
        {
            return hazir.Sevler;
        }

        protected override string Denetle(SevTanimi oge)
        {
            // Returns a message when either list is empty and null when the item is acceptable.
            // KademeSil can empty a list, so this check is what catches that state.
            return oge.Kazi.Count == 0 || oge.Dolgu.Count == 0
                ? "Kazı ve dolgu için en az birer şev kademesi tanımlayın." : null;
        }

        // ---------------- panel içeriği

        protected override void IcerigiDoldur()
        {
            SevTanimi sev = Secili;
            IcerikPaneli.Enabled = sev != null;
            // Setting the checkbox and text boxes below fires their change handlers. The flag
            // makes HendegiOku return without writing into the item.
            Dolduruluyor = true;
            _hendekKutu.Checked = sev?.HendekVar ?? false;
            _derinlikKutu.Text = sev != null ? Sayi(sev.HendekDerinligi, "0.###") : "";
            _tabanKutu.Text = sev != null ? Sayi(sev.HendekTabanGenisligi, "0.###") : "";
            _icSevKutu.Text = sev != null ? Sayi(sev.HendekIcSevi, "0.###") : "";
            // The ditch fields are editable only while the ditch is on, and disabled when nothing
            // is selected.
            _derinlikKutu.Enabled = _tabanKutu.Enabled = _icSevKutu.Enabled = sev?.HendekVar ?? false;
            Dolduruluyor = false;
            // KademeleriDoldur sets and clears the flag itself, so it is called after the flag is
            // cleared here. A null list leaves the grid empty.
            KademeleriDoldur(_kaziTablosu, sev?.Kazi, 0);
            KademeleriDoldur(_dolguTablosu, sev?.Dolgu, 0);
            _onizleme.Platform = sev != null ? _ornekPlatform : null;
            _onizleme.Sev = sev;
        }

        protected override void IcerikDegisti()
        {
            _onizleme.Sigdir();
        }

        // ---------------- hendek

        void HendegiOku()
        {
            // Skips programmatic fills and the no-selection state.
            if (Dolduruluyor || Secili == null) return;
            Secili.HendekVar = _hendekKutu.Checked;
            _derinlikKutu.Enabled = _tabanKutu.Enabled = _icSevKutu.Enabled = _hendekKutu.Checked;
            double d;
            // Each box is parsed on its own. Unparsable text keeps the previous value, and a
            // negative entry is stored as its magnitude, so "-0.5" becomes 0.5.
            if (NcnDosyasi.SayiOku(_derinlikKutu.Text, out d)) Secili.HendekDerinligi = Math.Abs(d);
            if (NcnDosyasi.SayiOku(_tabanKutu.Text, out d)) Secili.HendekTabanGenisligi = Math.Abs(d);
            if (NcnDosyasi.SayiOku(_icSevKutu.Text, out d)) Secili.HendekIcSevi = Math.Abs(d);
            IcerikDegisti();
        }

        // ---------------- kademe tabloları

        Control KademeGrubu(DataGridView tablo, bool kazi)
        {
            // Column order must match EgimK, YukK, BermK and BermEgimK.
            tablo.Columns.Add(SayiKolonu("Şev (yatay/düşey)", 25f));
            tablo.Columns.Add(SayiKolonu("Yükseklik (0: sınırsız)", 25f));
            tablo.Columns.Add(SayiKolonu("Berm Genişliği", 25f));
            tablo.Columns.Add(SayiKolonu("Berm Eğimi %", 25f));
            TabloyuHazirla(tablo);
            // The handler captures which grid it serves and whether that grid is cut or fill, so
            // one method serves both grids.
            tablo.CellValueChanged += (s, e) => KademeDegisti(tablo, kazi, e);

            GroupBox grup = new GroupBox
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(4, 4, 4, 2),
                Text = kazi ? "Kazı Şevi (arazi platformun üstünde)  ↑"
                            : "Dolgu Şevi (arazi platformun altında)  ↓"
            };
            grup.Controls.Add(tablo);
            grup.Controls.Add(DugmeCubugu(new[]
            {
                Dugme("Ekle", "Seçili kademeden sonra yeni kademe ekler", () => KademeEkle(kazi)),
                Dugme("Sil", "Seçili kademeyi siler", () => KademeSil(kazi)),
                null,
                Dugme("Yukarı", "Kademeyi bir öne alır", () => KademeTasi(kazi, -1)),
                Dugme("Aşağı", "Kademeyi bir sonraya alır", () => KademeTasi(kazi, 1))
            }));
            grup.Controls.Add(new Label
            {
                Dock = DockStyle.Top,
                Height = 30,
                ForeColor = SystemColors.GrayText,
                Text = "Kademeler sırayla uygulanır; yüksekliği 0 olan ya da son kademe araziye ulaşana kadar sürer. " +
                       "1.5 = 3/2, 1 = 1/1, 0.5 = 1/2."
            });
            return grup;
        }

        /// <summary>
        /// Null when nothing is selected; every caller checks for this.
        /// </summary>
        List<SevKademesi> Kademeler(bool kazi)
        {
            return Secili == null ? null : (kazi ? Secili.Kazi : Secili.Dolgu);
        }

        /// <summary>
        /// Rebuilds the rows from the list and numbers the row headers from 1. The requested
        /// selection is clamped into range: after the third of three rows is deleted, index 2
        /// becomes 1.
        /// </summary>
        void KademeleriDoldur(DataGridView tablo, List<SevKademesi> liste, int secilecek)
        {
            // Suppresses KademeDegisti while Rows.Add and Clear raise cell events.
            Dolduruluyor = true;
            tablo.Rows.Clear();
            for (int i = 0; liste != null && i < liste.Count; i++)
            {
                SevKademesi k = liste[i];
                int satir = tablo.Rows.Add(Sayi(k.Egim, "0.###"), Sayi(k.Yukseklik, "0.###"),
                    Sayi(k.BermGenisligi, "0.###"), Sayi(k.BermEgimi, "0.###"));
                tablo.Rows[satir].HeaderCell.Value = (i + 1).ToString();
            }
            Dolduruluyor = false;
            if (tablo.Rows.Count > 0)
                SatiriSec(tablo, Math.Max(0, Math.Min(secilecek, tablo.Rows.Count - 1)), 0);
        }

        void KademeDegisti(DataGridView tablo, bool kazi, DataGridViewCellEventArgs e)
        {
            List<SevKademesi> liste = Kademeler(kazi);
            // Ignores programmatic fills, no selection, and header or out-of-range rows.
            if (Dolduruluyor || liste == null || e.RowIndex < 0 || e.RowIndex >= liste.Count) return;
            double sayi;
            object deger = tablo.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
            // A value that does not parse leaves the bench unchanged.
            if (!NcnDosyasi.SayiOku(deger == null ? null : deger.ToString(), out sayi)) return;
            SevKademesi k = liste[e.RowIndex];
            switch (e.ColumnIndex)
            {
                // Slope, height and berm width are stored as magnitudes. Berm slope keeps its
                // sign, so it can fall in either direction.
                case EgimK: k.Egim = Math.Abs(sayi); break;
                case YukK: k.Yukseklik = Math.Abs(sayi); break;
                case BermK: k.BermGenisligi = Math.Abs(sayi); break;
                case BermEgimK: k.BermEgimi = sayi; break;
            }
            IcerikDegisti();
        }

        void KademeEkle(bool kazi)
        {
            List<SevKademesi> liste = Kademeler(kazi);
            if (liste == null) return;
            DataGridView tablo = kazi ? _kaziTablosu : _dolguTablosu;
            int secili = SeciliSatir(tablo);
            // A new bench copies the selected one and goes directly after it. With no selection, a
            // default bench (1.0 cut, 1.5 fill) is appended. Example: with row 1 of 3 selected,
            // the copy lands at index 2 and becomes the selected row.
            SevKademesi yeni = secili >= 0 && secili < liste.Count
                ? liste[secili].Kopyala()
                : new SevKademesi { Egim = kazi ? 1.0 : 1.5 };
            int ekle = secili >= 0 ? secili + 1 : liste.Count;
            liste.Insert(ekle, yeni);
            KademeleriDoldur(tablo, liste, ekle);
            IcerikDegisti();
        }

        void KademeSil(bool kazi)
        {
            List<SevKademesi> liste = Kademeler(kazi);
            DataGridView tablo = kazi ? _kaziTablosu : _dolguTablosu;
            int secili = SeciliSatir(tablo);
            if (liste == null || secili < 0 || secili >= liste.Count) return;
            liste.RemoveAt(secili);
            // Reselecting the same index highlights the bench that moved up into the removed one's
            // place, or the new last bench when the last was removed.
            KademeleriDoldur(tablo, liste, secili);
            IcerikDegisti();
        }

        void KademeTasi(bool kazi, int yon)
        {
            List<SevKademesi> liste = Kademeler(kazi);
            if (liste == null) return;
            DataGridView tablo = kazi ? _kaziTablosu : _dolguTablosu;
            // Tasi's return value is the row selected after the grid is rebuilt.
            KademeleriDoldur(tablo, liste, Tasi(liste, SeciliSatir(tablo), yon));
            IcerikDegisti();
        }
    }
}
