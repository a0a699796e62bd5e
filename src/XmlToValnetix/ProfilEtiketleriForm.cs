/*
 * Edits a working copy of a longitudinal-section view's profile label list in a grid and writes
 * the copy back to the view only when Uygula runs. The constructor copies the labels and builds
 * the controls. Doldur rebuilds every grid row from _etiketler through SatiriYaz.
 * Tablo_CellValueChanged parses each user edit into the matching label and then redraws that row
 * from the label. The _dolduruluyor flag makes the handler ignore cell writes made by the code
 * itself. Add, delete, reorder, style editing and XML import all change _etiketler first and then
 * refill the grid; saving writes copies of the list to an XML file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// Bir boyuna kesit görünümünün profil etiketlerini yönetir: etiket türü ve stili; km aralığı,
    /// başlangıç/bitiş kmleri, konum, seyreltme ve kademe ayarları.
    ///
    /// Her satırda "Oto." seçiliyse başlangıç/bitiş noktası profilin ucundan alınır.
    /// </summary>
    [DesignerCategory("Code")]
    public class ProfilEtiketleriForm : OlcekliForm
    {
        /// <summary>
        /// The order of this array matches the items in _turKutusu, so SeciliTur can map a combo
        /// index straight back to a type.
        /// </summary>
        static readonly ProfilEtiketTuru[] Turler =
            (ProfilEtiketTuru[])Enum.GetValues(typeof(ProfilEtiketTuru));
        static readonly Color GriZemin = Color.FromArgb(244, 244, 244);

        /// <summary>
        /// These indices must follow the order of the Kolon calls in the constructor: type, style,
        /// "..." button, interval, auto/start, auto/end, position, position mm, thinning and
        /// staggered, which is twelve columns.
        /// </summary>
        const int TurKolon = 0, StilKolon = 1, DuzenleKolon = 2;
        const int AralikKolon = 3;
        const int BasOtoKolon = 4, BasKmKolon = 5;
        const int BitOtoKolon = 6, BitKmKolon = 7;
        const int KonumKolon = 8, KonumMmKolon = 9;
        const int SeyreltmeKolon = 10, KademeliKolon = 11;

        readonly BoykesitGorunumNesnesi _gorunum;
        readonly Action _uygulandi;
        readonly List<ProfilEtiketi> _etiketler;   // düzenlenen liste (Uygula/Tamam ile geri yazılır)
        /// <summary>
        /// Set while the code itself writes cells, so Tablo_CellValueChanged does not parse those
        /// writes back into the labels.
        /// </summary>
        bool _dolduruluyor;

        readonly ComboBox _turKutusu = new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDownList,
            Location = new Point(12, 30),
            Size = new Size(230, 21),
        };
        readonly ComboBox _stilKutusu = new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDownList,
            Location = new Point(256, 30),
            Size = new Size(260, 21),
        };
        readonly DataGridView _tablo = new DataGridView
        {
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false,
            RowHeadersWidth = 24,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            MultiSelect = false,
            Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
            BackgroundColor = SystemColors.Window,
        };

        public ProfilEtiketleriForm(BoykesitGorunumNesnesi gorunum, Action uygulandi)
        {
            _gorunum = gorunum;
            _uygulandi = uygulandi;
            // The form edits only this list, made of Kopyala results of the non-null labels. The
            // view's list is replaced only in Uygula. If the view has no list at all, the default
            // set is used.
            _etiketler = gorunum.ProfilEtiketleri?
                .Where(e => e != null).Select(e => e.Kopyala()).ToList()
                ?? ProfilEtiketStilleri.VarsayilanSet();

            Text = "Profil Etiketleri - " + gorunum.Guzergah.Ad +
                (string.IsNullOrWhiteSpace(gorunum.Ad) ? "" : " (" + gorunum.Ad + ")");
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(1020, 430);
            MinimumSize = new Size(760, 320);
            MinimizeBox = false;
            ShowInTaskbar = false;

            Controls.Add(new Label { Text = "Tür:", Location = new Point(12, 12), AutoSize = true });
            Controls.Add(new Label { Text = "Stil:", Location = new Point(256, 12), AutoSize = true });
            foreach (ProfilEtiketTuru t in Turler)
                _turKutusu.Items.Add(ProfilEtiketStilleri.TurAdi(t));
            // The handler is attached before SelectedIndex is set, so setting index 0 also fills
            // the style box for the first type.
            _turKutusu.SelectedIndexChanged += (s, e) => StilleriDoldur();
            _turKutusu.SelectedIndex = 0;
            Controls.Add(_turKutusu);
            Controls.Add(_stilKutusu);

            Button ekle = new Button { Text = "Ekle >>", Location = new Point(530, 28), Size = new Size(90, 25) };
            ekle.Click += (s, e) => Ekle();
            Button sil = new Button { Text = "Sil", Location = new Point(626, 28), Size = new Size(60, 25) };
            sil.Click += (s, e) => Sil();
            Button yukari = new Button { Text = "▲", Location = new Point(700, 28), Size = new Size(30, 25) };
            yukari.Click += (s, e) => SiraDegistir(-1);
            Button asagi = new Button { Text = "▼", Location = new Point(734, 28), Size = new Size(30, 25) };
            asagi.Click += (s, e) => SiraDegistir(+1);
            Controls.AddRange(new Control[] { ekle, sil, yukari, asagi });

            _tablo.Location = new Point(12, 64);
            // The grid leaves 84 px at the bottom for the two button rows placed at Height-74 and
            // Height-38.
            _tablo.Size = new Size(ClientSize.Width - 24, ClientSize.Height - 64 - 84);
            Kolon(new DataGridViewTextBoxColumn { HeaderText = "Tür", ReadOnly = true, Width = 150 });
            DataGridViewComboBoxColumn stilKolon = new DataGridViewComboBoxColumn
            {
                HeaderText = "Stil", Width = 150,
                DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton,
                FlatStyle = FlatStyle.Flat,
            };
            Kolon(stilKolon);
            Kolon(new DataGridViewButtonColumn
            {
                HeaderText = "", Text = "...", UseColumnTextForButtonValue = true,
                Width = 28, ToolTipText = "Stili düzenle",
            });
            Kolon(new DataGridViewTextBoxColumn { HeaderText = "Aralık (m)", Width = 70 });
            Kolon(new DataGridViewCheckBoxColumn { HeaderText = "Oto.", Width = 36, ToolTipText = "Başlangıç: profilin başı" });
            Kolon(new DataGridViewTextBoxColumn { HeaderText = "Başlangıç Km", Width = 90 });
            Kolon(new DataGridViewCheckBoxColumn { HeaderText = "Oto.", Width = 36, ToolTipText = "Bitiş: profilin sonu" });
            Kolon(new DataGridViewTextBoxColumn { HeaderText = "Bitiş Km", Width = 90 });
            DataGridViewComboBoxColumn konumKolon = new DataGridViewComboBoxColumn
            {
                HeaderText = "Konum", Width = 110,
                DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton,
                FlatStyle = FlatStyle.Flat,
            };
            konumKolon.Items.AddRange(ProfilEtiketStilleri.KonumAdlari);
            Kolon(konumKolon);
            Kolon(new DataGridViewTextBoxColumn
            {
                HeaderText = "Konum (mm)", Width = 76,
                ToolTipText = "Profilden: yukarı (eksi: aşağı); ızgaradan: kenardan içeri",
            });
            Kolon(new DataGridViewTextBoxColumn
            {
                HeaderText = "Seyreltme (m)", Width = 84,
                ToolTipText = "Bir öncekine bu mesafeden yakın etiket yazılmaz",
            });
            Kolon(new DataGridViewCheckBoxColumn
            {
                HeaderText = "Kademeli", Width = 60,
                ToolTipText = "Art arda etiketler sırayla kaydırılır",
            });

            // Seçim kutuları tek tıkla açılsın; onay kutusu tek tıkla işaretlensin.
            _tablo.CurrentCellDirtyStateChanged += (s, e) =>
            {
                // Combo and checkbox edits are committed at once, so CellValueChanged fires on the
                // click itself instead of waiting for the cell to lose focus.
                if (_tablo.IsCurrentCellDirty && (_tablo.CurrentCell is DataGridViewComboBoxCell ||
                    _tablo.CurrentCell is DataGridViewCheckBoxCell))
                    _tablo.CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            _tablo.CellValueChanged += Tablo_CellValueChanged;
            _tablo.CellContentClick += (s, e) =>
            {
                // Only the "..." button column opens the style editor; header clicks (row -1) are
                // ignored.
                if (e.RowIndex >= 0 && e.ColumnIndex == DuzenleKolon) StiliDuzenle(e.RowIndex);
            };
            _tablo.DataError += (s, e) => { e.ThrowException = false; };   // geçersiz değer kalıcı diyalog açmasın
            Controls.Add(_tablo);

            Button disaGonder = new Button
            {
                Text = "Etiket Setini İçe Aktar...", Size = new Size(200, 27),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
            };
            Button iceGonder = new Button
            {
                Text = "Etiket Setini Kaydet...", Size = new Size(200, 27),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
            };
            // The left button imports a set and the right one saves it, through the click handlers
            // wired below.
            disaGonder.Location = new Point(ClientSize.Width - 420, ClientSize.Height - 74);
            iceGonder.Location = new Point(ClientSize.Width - 212, ClientSize.Height - 74);
            disaGonder.Click += (s, e) => SetiIceAktar();
            iceGonder.Click += (s, e) => SetiKaydet();

            Button tamam = new Button { Text = "Tamam", Size = new Size(90, 27), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            // İptal closes the dialog without applying, but anything already pushed by Uygula
            // stays in the view.
            Button iptal = new Button { Text = "İptal", Size = new Size(90, 27), Anchor = AnchorStyles.Bottom | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
            Button uygula = new Button { Text = "Uygula", Size = new Size(90, 27), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            tamam.Location = new Point(ClientSize.Width - 300, ClientSize.Height - 38);
            iptal.Location = new Point(ClientSize.Width - 204, ClientSize.Height - 38);
            uygula.Location = new Point(ClientSize.Width - 108, ClientSize.Height - 38);
            // Tamam applies first and then sets DialogResult, which closes the modal form.
            tamam.Click += (s, e) => { Uygula(); DialogResult = DialogResult.OK; };
            uygula.Click += (s, e) => Uygula();
            Controls.AddRange(new Control[] { disaGonder, iceGonder, tamam, iptal, uygula });
            CancelButton = iptal;

            // Filling runs last, once all twelve columns exist for SatiriYaz to write into.
            Doldur(0);
        }

        /// <summary>
        /// Sorting is turned off so each row index keeps matching the position of its label in
        /// _etiketler, which every handler indexes by row. Text columns other than Tür are
        /// right-aligned for numbers.
        /// </summary>
        void Kolon(DataGridViewColumn kolon)
        {
            kolon.SortMode = DataGridViewColumnSortMode.NotSortable;
            if (kolon is DataGridViewTextBoxColumn && kolon.HeaderText != "Tür")
                kolon.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            _tablo.Columns.Add(kolon);
        }

        /// <summary>
        /// Math.Max turns a missing selection (-1) into the first type.
        /// </summary>
        ProfilEtiketTuru SeciliTur => Turler[Math.Max(0, _turKutusu.SelectedIndex)];

        void StilleriDoldur()
        {
            _stilKutusu.Items.Clear();
            foreach (ProfilEtiketStili s in ProfilEtiketStilleri.Hazir(SeciliTur))
                _stilKutusu.Items.Add(s.Ad);
            // Hazir must return at least one style for the current type for index 0 to exist.
            _stilKutusu.SelectedIndex = 0;
        }

        static string Sayi(double d, string bicim = "0.###")
        {
            // The invariant culture always writes '.' as the decimal separator. "0.###" keeps at
            // most three decimals, so 12.5 gives "12.5" and 0.12345 gives "0.123".
            return d.ToString(bicim, CultureInfo.InvariantCulture);
        }

        // ------------------------------------------------------------- Kilometre

        static bool KmMi(ProfilEtiketTuru tur)
        {
            // The interval column can be edited only for these two types; SatiriYaz greys it out
            // for every other type.
            return tur == ProfilEtiketTuru.AnaKm || tur == ProfilEtiketTuru.AraKm;
        }

        /// <summary>"a+bbb", "-a+bbb" ya da düz sayı biçimindeki kilometre değerini okur.</summary>
        internal static bool KmOku(string metin, out double km)
        {
            // A trailing unit letter is removed first, so "1250 m" is read as "1250". Text without
            // '+' is read as a plain number.
            metin = (metin ?? "").Trim().TrimEnd('m', 'M').Trim();
            int artı = metin.IndexOf('+');
            if (artı < 0)
                return NcnDosyasi.SayiOku(metin, out km);
            km = 0;
            bool negatif = metin.StartsWith("-");
            // For "1+250.00", artı is 1, k1 is 1 and k2 is 250, which gives 1250. For "-0+250",
            // the sign comes only from the leading '-', because k1 goes through Math.Abs, so the
            // result is -250.
            if (!NcnDosyasi.SayiOku(metin.Substring(negatif ? 1 : 0, artı - (negatif ? 1 : 0)), out double k1) ||
                !NcnDosyasi.SayiOku(metin.Substring(artı + 1), out double k2))
            {
                return false;
            }
            km = (negatif ? -1 : 1) * (Math.Abs(k1) * 1000 + k2);
            return true;
        }

        /// <summary>"Oto." seçiliyken gösterilen kilometre: profilin (düşey eksenin) kendi ucu.</summary>
        double OtomatikKm(bool baslangic)
        {
            List<DuseyNokta> dusey = _gorunum.Guzergah.Dusey;
            double[] s = _gorunum.IzgaraSinirlari();   // 6=BaslangicKm, 7=BitisKm
            // With no vertical points, the grid limits themselves are used.
            if (dusey.Count == 0) return baslangic ? s[6] : s[7];
            // The profile ends are clamped to the grid range. With a grid of 0..3000 and a profile
            // of 120..2900, the result is 120 and 2900. A profile starting at -50 gives 0.
            return baslangic
                ? Math.Max(s[6], dusey[0].Km)
                : Math.Min(s[7], dusey[dusey.Count - 1].Km);
        }

        // ------------------------------------------------------------- Tablo

        void Doldur(int secilecek)
        {
            // The flag keeps the row additions and cell writes below from reaching
            // Tablo_CellValueChanged.
            _dolduruluyor = true;
            _tablo.Rows.Clear();
            for (int i = 0; i < _etiketler.Count; i++)
            {
                _tablo.Rows.Add();
                SatiriYaz(i);
            }
            if (_tablo.Rows.Count > 0)
            {
                // The requested row is clamped to the new row count. Deleting the last of three
                // rows passes 2, which becomes 1.
                int s = Math.Max(0, Math.Min(secilecek, _tablo.Rows.Count - 1));
                _tablo.CurrentCell = _tablo.Rows[s].Cells[StilKolon];
            }
            _dolduruluyor = false;
        }

        /// <summary>
        /// Writes every cell of row i from _etiketler[i]. It does not set _dolduruluyor itself, so
        /// callers must do it.
        /// </summary>
        void SatiriYaz(int i)
        {
            ProfilEtiketi e = _etiketler[i];
            DataGridViewRow satir = _tablo.Rows[i];
            bool km = KmMi(e.Tur);

            satir.Cells[TurKolon].Value = ProfilEtiketStilleri.TurAdi(e.Tur);

            DataGridViewComboBoxCell stilHücre = (DataGridViewComboBoxCell)satir.Cells[StilKolon];
            // Each row gets its own style list, because the preset styles depend on that row's
            // type.
            stilHücre.Items.Clear();
            foreach (string ad in ProfilEtiketStilleri.Hazir(e.Tur).Select(s => s.Ad))
                stilHücre.Items.Add(ad);
            if (!stilHücre.Items.Contains(e.Stil.Ad)) stilHücre.Items.Add(e.Stil.Ad);   // kopya stil
            stilHücre.Value = e.Stil.Ad;

            // Types that are not km types show a blank, read-only grey interval cell.
            satir.Cells[AralikKolon].Value = km ? Sayi(e.Aralik, "0.###") : "";
            satir.Cells[AralikKolon].ReadOnly = !km;
            satir.Cells[AralikKolon].Style.BackColor = km ? Color.Empty : GriZemin;

            satir.Cells[BasOtoKolon].Value = e.BaslangicOtomatik;
            // With "Oto." on, the cell shows the computed profile end, greyed and read-only. The
            // stored BaslangicKm is kept but not shown.
            satir.Cells[BasKmKolon].Value = GuzergahNesnesi.KmMetni(e.BaslangicOtomatik ? OtomatikKm(true) : e.BaslangicKm, 2);
            satir.Cells[BasKmKolon].ReadOnly = e.BaslangicOtomatik;
            satir.Cells[BasKmKolon].Style.ForeColor = e.BaslangicOtomatik ? SystemColors.GrayText : Color.Empty;
            satir.Cells[BitOtoKolon].Value = e.BitisOtomatik;
            satir.Cells[BitKmKolon].Value = GuzergahNesnesi.KmMetni(e.BitisOtomatik ? OtomatikKm(false) : e.BitisKm, 2);
            satir.Cells[BitKmKolon].ReadOnly = e.BitisOtomatik;
            satir.Cells[BitKmKolon].Style.ForeColor = e.BitisOtomatik ? SystemColors.GrayText : Color.Empty;

            // This index requires KonumAdlari to follow the order of the EtiketKonumTuru values.
            satir.Cells[KonumKolon].Value = ProfilEtiketStilleri.KonumAdlari[(int)e.Konum];
            satir.Cells[KonumMmKolon].Value = Sayi(e.KonumMm, "0.###");
            satir.Cells[SeyreltmeKolon].Value = Sayi(e.Seyreltme, "0.###");
            satir.Cells[KademeliKolon].Value = e.Kademeli;
        }

        void Tablo_CellValueChanged(object sender, DataGridViewCellEventArgs k)
        {
            // Programmatic writes and events for rows outside the list are ignored.
            if (_dolduruluyor || k.RowIndex < 0 || k.RowIndex >= _etiketler.Count) return;
            ProfilEtiketi e = _etiketler[k.RowIndex];
            object deger = _tablo.Rows[k.RowIndex].Cells[k.ColumnIndex].Value;
            // Checkbox values arrive as bool and text as string; the invariant culture keeps this
            // conversion from depending on the user's locale.
            string metin = Convert.ToString(deger, CultureInfo.InvariantCulture) ?? "";
            string hata = null;

            switch (k.ColumnIndex)
            {
                case StilKolon:
                    // Only preset styles are matched by name. Choosing the name of an edited copy
                    // that is not among the presets finds nothing, so the current style is kept.
                    ProfilEtiketStili stil = ProfilEtiketStilleri.Hazir(e.Tur).FirstOrDefault(s => s.Ad == metin);
                    if (stil != null && stil.Ad != e.Stil.Ad) e.Stil = stil;
                    break;
                case AralikKolon:
                    // On invalid input the label is left unchanged, and the deferred redraw below
                    // puts the old value back into the cell.
                    if (NcnDosyasi.SayiOku(metin, out double ar) && ar > 0) e.Aralik = ar;
                    else hata = "Aralık sıfırdan büyük bir sayı olmalıdır.";
                    break;
                case BasOtoKolon:
                    e.BaslangicOtomatik = deger is bool b1 && b1;
                    // Turning "Oto." off seeds the manual km with the current automatic end, so
                    // the shown value does not jump.
                    if (!e.BaslangicOtomatik) e.BaslangicKm = OtomatikKm(true);
                    break;
                case BitOtoKolon:
                    e.BitisOtomatik = deger is bool b2 && b2;
                    if (!e.BitisOtomatik) e.BitisKm = OtomatikKm(false);
                    break;
                case BasKmKolon:
                    if (KmOku(metin, out double bk)) e.BaslangicKm = bk;
                    else hata = "Başlangıç km geçerli değil (ör. 1+250.00 ya da 1250).";
                    break;
                case BitKmKolon:
                    if (KmOku(metin, out double bt)) e.BitisKm = bt;
                    else hata = "Bitiş km geçerli değil (ör. 2+745.00 ya da 2745).";
                    break;
                case KonumKolon:
                    // An unknown name gives IndexOf -1, which Math.Max turns into the first
                    // position type.
                    e.Konum = (EtiketKonumTuru)Math.Max(0, Array.IndexOf(ProfilEtiketStilleri.KonumAdlari, metin));
                    break;
                case KonumMmKolon:
                    if (NcnDosyasi.SayiOku(metin, out double km2)) e.KonumMm = km2;
                    else hata = "Konum mesafesi geçerli bir sayı olmalıdır (mm).";
                    break;
                case SeyreltmeKolon:
                    if (NcnDosyasi.SayiOku(metin, out double sy) && sy >= 0) e.Seyreltme = sy;
                    else hata = "Seyreltme sıfır ya da pozitif bir sayı olmalıdır (m).";
                    break;
                case KademeliKolon:
                    e.Kademeli = deger is bool b4 && b4;
                    break;
                default: return;
            }

            if (hata != null) MessageBox.Show(hata, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            // Düzenleme tamamlandıktan sonra satır, ayardaki değerlerle yeniden yazılır.
            int satir = k.RowIndex;
            // The redraw is queued to run after this event handler returns. The guard below covers
            // a row that was removed in the meantime.
            BeginInvoke(new Action(() =>
            {
                if (satir >= _etiketler.Count) return;
                _dolduruluyor = true; SatiriYaz(satir); _dolduruluyor = false;
            }));
        }

        // ------------------------------------------------------------- Tablo düğmeleri

        /// <summary>Seçili satır; seçili yoksa (liste boş) -1.</summary>
        int SeciliSatir => _tablo.CurrentCell?.RowIndex ?? -1;

        void Ekle()
        {
            // A pending cell edit is committed first, so it is stored in the label at its current
            // index before the list changes.
            _tablo.EndEdit();
            // The new label takes the type and the style name picked in the two combos at the top;
            // the style name can be null if none is selected.
            _etiketler.Add(ProfilEtiketStilleri.Yeni(SeciliTur, _stilKutusu.SelectedItem as string));
            Doldur(_etiketler.Count - 1);
        }

        void Sil()
        {
            _tablo.EndEdit();
            int s = SeciliSatir;
            // With an empty list, SeciliSatir is -1 and nothing is removed.
            if (s < 0 || s >= _etiketler.Count) return;
            _etiketler.RemoveAt(s);
            Doldur(s);
        }

        void SiraDegistir(int yon)
        {
            _tablo.EndEdit();
            int s = SeciliSatir, hedef = s + yon;
            // Moving the first row up or the last row down does nothing.
            if (s < 0 || hedef < 0 || hedef >= _etiketler.Count) return;
            ProfilEtiketi geçici = _etiketler[s];
            _etiketler[s] = _etiketler[hedef];
            _etiketler[hedef] = geçici;
            // The selection follows the moved label to its new row.
            Doldur(hedef);
        }

        // ------------------------------------------------------------- Stil düzenleme

        /// <summary>
        /// Seçili satırın stilinin bir kopyasını özellik tablosunda düzenletir; Tamam ile satıra atanır.
        /// </summary>
        void StiliDuzenle(int i)
        {
            _tablo.EndEdit();
            ProfilEtiketi e = _etiketler[i];
            // The property grid edits a copy, so Cancel leaves the label's style untouched.
            ProfilEtiketStili düz = e.Stil.Kopyala();
            using (OlcekliForm pencere = new OlcekliForm
            {
                Text = "Etiket Stili - " + ProfilEtiketStilleri.TurAdi(e.Tur),
                StartPosition = FormStartPosition.CenterParent,
                ClientSize = new Size(460, 470),
                MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false,
            })
            {
                PropertyGrid ızgara = new PropertyGrid
                {
                    SelectedObject = düz, Dock = DockStyle.Fill,
                    ToolbarVisible = false, PropertySort = PropertySort.NoSort, HelpVisible = true,
                };
                FlowLayoutPanel düğmeler = new FlowLayoutPanel
                {
                    Dock = DockStyle.Bottom, Height = 42, FlowDirection = FlowDirection.RightToLeft,
                    WrapContents = false, Padding = new Padding(8, 7, 8, 0),
                };
                düğmeler.Controls.Add(new Button { Text = "İptal", DialogResult = DialogResult.Cancel, Size = new Size(80, 26) });
                düğmeler.Controls.Add(new Button { Text = "Tamam", DialogResult = DialogResult.OK, Size = new Size(80, 26) });
                pencere.Controls.Add(ızgara);
                pencere.Controls.Add(düğmeler);
                // Index 1 is Tamam and index 0 is İptal, by the order they were added. The
                // right-to-left flow shows İptal at the far right.
                pencere.AcceptButton = düğmeler.Controls[1] as IButtonControl;
                pencere.CancelButton = düğmeler.Controls[0] as IButtonControl;
                // Returning inside using still disposes the editor window.
                if (pencere.ShowDialog(this) != DialogResult.OK) return;
            }
            // A style with an empty name gets a fallback name, because the style cell shows and
            // selects styles by name.
            if (string.IsNullOrWhiteSpace(düz.Ad)) düz.Ad = "Özel Stil";
            e.Stil = düz;
            _dolduruluyor = true; SatiriYaz(i); _dolduruluyor = false;
        }

        void Uygula()
        {
            _tablo.EndEdit();
            // Another copy is handed over, so later edits in this still-open form do not change
            // the view until it is applied again.
            _gorunum.ProfilEtiketleri = _etiketler.Select(e => e.Kopyala()).ToList();
            _uygulandi?.Invoke();
        }

        void SetiIceAktar()
        {
            // The folder is created if needed, so the dialog can open in it; CreateDirectory does
            // nothing when the folder already exists.
            Directory.CreateDirectory(ProfilEtiketSeti.Klasor);
            using (OpenFileDialog a = new OpenFileDialog
            {
                Title = "Etiket Setini İçe Aktar",
                Filter = "Profil etiket seti (*.xml)|*.xml",
                InitialDirectory = ProfilEtiketSeti.Klasor,
            })
            {
                if (a.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    ProfilEtiketSeti set = ProfilEtiketSeti.Oku(a.FileName);
                    // The list is cleared only after Oku has returned, so a file that cannot be
                    // read leaves the current labels in place.
                    _etiketler.Clear();
                    _etiketler.AddRange(set.Etiketler.Where(e => e != null).Select(e =>
                    {
                        // Labels read without a style get the first preset of their type, and
                        // styles without a Gorunum get a new BilesenStili, so SatiriYaz and the
                        // style editor never meet a null there.
                        if (e.Stil == null) e.Stil = ProfilEtiketStilleri.Hazir(e.Tur)[0];
                        if (e.Stil.Gorunum == null) e.Stil.Gorunum = new BilesenStili();
                        return e;
                    }));
                    Doldur(0);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Etiket seti okunamadı: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        void SetiKaydet()
        {
            // A pending cell edit is committed so it is included in the saved set.
            _tablo.EndEdit();
            Directory.CreateDirectory(ProfilEtiketSeti.Klasor);
            using (SaveFileDialog a = new SaveFileDialog
            {
                Title = "Etiket Setini Kaydet",
                Filter = "Profil etiket seti (*.xml)|*.xml",
                InitialDirectory = ProfilEtiketSeti.Klasor,
                FileName = "Etiket Seti.xml",
            })
            {
                if (a.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    // The set is built from copies of the labels rather than the form's own
                    // objects.
                    new ProfilEtiketSeti { Etiketler = _etiketler.Select(e => e.Kopyala()).ToList() }.Kaydet(a.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Etiket seti kaydedilemedi: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
