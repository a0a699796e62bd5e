/*
 * Handles the route editor's table-side work: it turns the table selection into highlighted parts,
 * loads a route file, keeps undo snapshots, writes edited cells back into parts, and runs the
 * insert, copy, cut, paste, lengthen and reorder commands. Table rows list the main parts first
 * and the detached parts after them, so a row index is split by comparing it with Parcalar.Count
 * and is mapped through KopukSirasi. Commands that change the route first push a snapshot of the
 * whole route onto _geriAlListesi (at most 100 are kept). Most of them then release fixed values
 * from the first affected part with SabitleriBirak, and they refresh with Doldur or
 * DegerlerDegisti.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    public partial class GuzergahEditoruForm : OlcekliForm
    {
        /// <summary>Tablodaki seçimi ana parçaya veya kopuk parçaya vurgu olarak uygular; vurgu
        /// değişmediyse çizim yenilenmez.</summary>
        private void VurguyuGuncelle()
        {
            // Selection changes fired while the table is being filled are ignored, so the
            // highlight is not changed by a half-built table.
            if (_dolduruluyor) return;
            int tabloSira = _tablo.CurrentCell?.RowIndex ?? -1;
            // A row past the main parts gives Parcalar.Count, a value after the last main part.
            // With 3 main parts, row 4 gives ana = 3. With no current cell the row is -1, and -1
            // is kept as is.
            int ana = tabloSira < _guzergah.Parcalar.Count ? tabloSira : _guzergah.Parcalar.Count;
            int kopuk = KopukSirasi(tabloSira);
            // Redrawing is skipped when both highlight indices are already the same.
            if (_guzergah.VurguluParca == ana && _guzergah.VurguluKopukParca == kopuk) return;
            _guzergah.VurguluParca = ana;
            _guzergah.VurguluKopukParca = kopuk;
            _panel.Invalidate();
        }

        private List<int> SeciliTabloSatirlari()
        {
            // Only fully selected rows count here. If none are selected, the current cell's row is
            // used instead.
            var satirlar = _tablo.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).ToList();
            if (satirlar.Count == 0 && _tablo.CurrentCell != null) satirlar.Add(_tablo.CurrentCell.RowIndex);
            // The list is sorted ascending, so callers can use the first and last items as the
            // lowest and highest selected rows.
            satirlar.Sort();
            return satirlar;
        }

        /// <summary>Seçili tablo satırlarındaki ana (düzgü) parça sıraları; kopuk parçalar
        /// (indeksi Parcalar.Count ve üstü) ayrı ele alınır.</summary>
        private List<int> SeciliSatirlar() =>
            SeciliTabloSatirlari().Where(i => i < _guzergah.Parcalar.Count).ToList();

        /// <summary>
        /// Rows for which KopukSirasi gives a negative value are dropped, so only rows that map to
        /// detached parts remain.
        /// </summary>
        private List<int> SeciliKopukSiralari() =>
            SeciliTabloSatirlari().Select(KopukSirasi).Where(k => k >= 0).ToList();

        private void DosyaAc()
        {
            GuzergahNesnesi okunan;
            using (var dlg = new OpenFileDialog
            {
                Title = "Güzergah Dosyası Aç",
                Filter = "Güzergah Dosyaları (*.xml;*.valnetix;*.gsi;*.aln)|*.xml;*.valnetix;*.gsi;*.aln|LandXML (*.xml)|*.xml|NetCAD VALNETIX (*.valnetix)|*.valnetix|Leica ALN (*.gsi;*.aln)|*.gsi;*.aln"
            })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                // Any exception from reading is shown to the user and stops the load, and the
                // current route is left as it was.
                try { okunan = GuzergahDosyasi.Oku(dlg.FileName); }
                catch (Exception ex)
                {
                    MessageBox.Show("Dosya okunamadı: " + ex.Message, "Güzergah Editörü", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // An empty result is rejected before any undo snapshot is taken.
                if (okunan == null || okunan.Parcalar.Count == 0)
                {
                    MessageBox.Show("Dosyada bir güzergah ekseni bulunamadı.", "Güzergah Editörü", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // The user is asked to confirm only when the route already has parts. Saying no
                // leaves everything unchanged.
                if (_guzergah.Parcalar.Count > 0 && MessageBox.Show("Güzergahın mevcut " + _guzergah.Parcalar.Count + " parçası silinip dosyadaki eksen yüklensin mi?",
                        "Güzergah Editörü", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    return;
            }
            // Any pending cell edit is dropped before the route is replaced, so it cannot be
            // written back over the loaded data.
            _tablo.CancelEdit();
            GeriAlKaydet();
            // A non-blank current name survives the load. The file's name is used only when the
            // route has none.
            string ad = string.IsNullOrWhiteSpace(_guzergah.Ad) ? okunan.Ad : _guzergah.Ad;
            HaleDon(okunan);
            _guzergah.Ad = ad;
            // Düşey dosyada varsa düşey some de güncellenir; yoksa eskisi korunur.
            if (okunan.Dusey.Count > 0)
            {
                _guzergah.Dusey.Clear();
                _guzergah.Dusey.AddRange(okunan.Dusey);
            }
            // Superelevation data is replaced only when the file has rows for it. Otherwise the
            // existing data stays.
            if (okunan.Dever.Satirlar.Count > 0) _guzergah.Dever = okunan.Dever;
            Doldur(0);
            _panel.Invalidate();
            // The summary mentions vertical vertices only when the file supplied some.
            _ozetLabel.Text = _guzergah.Parcalar.Count + " parça yüklendi" +
                              (okunan.Dusey.Count > 0 ? ", " + okunan.Dusey.Count + " düşey some" : "") +
                              ". Uzunluk: " + Sayi(_guzergah.ToplamUzunluk) + " m";
        }

        private void GeriAlKaydet()
        {
            // The snapshot is taken with Kopyala before the change. Once there are more than 100,
            // the oldest snapshot is dropped first.
            _geriAlListesi.Add(_guzergah.Kopyala());
            if (_geriAlListesi.Count > 100) _geriAlListesi.RemoveAt(0);
        }

        private void HaleDon(GuzergahNesnesi hal)
        {
            // Restores the name, the start chainage and coordinates, the start angle, and both
            // part lists. Dusey and Dever are not assigned here.
            _guzergah.Ad = hal.Ad;
            _guzergah.BaslangicKm = hal.BaslangicKm;
            _guzergah.BaslangicX = hal.BaslangicX;
            _guzergah.BaslangicY = hal.BaslangicY;
            _guzergah.BaslangicAcisi = hal.BaslangicAcisi;
            _guzergah.Parcalar.Clear();
            // Parts are added as Kopyala(true) results rather than the snapshot's own part
            // objects.
            _guzergah.Parcalar.AddRange(hal.Parcalar.Select(p => p.Kopyala(true)));
            _guzergah.KopukParcalar.Clear();
            _guzergah.KopukParcalar.AddRange(hal.KopukParcalar.Select(p => p.Kopyala(true)));
        }

        private void GeriAl()
        {
            if (_geriAlListesi.Count == 0) return;
            _tablo.CancelEdit();
            // The current row is remembered so that Doldur can reselect the same position after
            // the restore.
            int secim = _tablo.CurrentCell?.RowIndex ?? 0;
            // Undo is last-in, first-out: the newest snapshot is applied and then removed.
            HaleDon(_geriAlListesi[_geriAlListesi.Count - 1]);
            _geriAlListesi.RemoveAt(_geriAlListesi.Count - 1);
            Doldur(secim);
        }

        /// <summary>Yalnız düzenlenebilir alanlar (tip, uzunluk, yarıçaplar, yön) kaynaktan hedefe kopyalanır.</summary>
        private static void TanimiAl(GuzergahParcasi hedef, GuzergahParcasi kaynak)
        {
            hedef.Tip = kaynak.Tip;
            hedef.Uzunluk = kaynak.Uzunluk;
            hedef.YaricapBaslangic = kaynak.YaricapBaslangic;
            hedef.YaricapBitis = kaynak.YaricapBitis;
            hedef.Yon = kaynak.Yon;
        }

        private void KopukHucresiDegisti(int satir, int kolon, string metin)
        {
            // Rows that KopukSirasi does not map to a detached part are ignored.
            int k = KopukSirasi(satir);
            if (k < 0) return;
            var parca = _guzergah.KopukParcalar[k];
            // The whole route is copied before the write, so the undo entry holds the state from
            // before the edit.
            var gecerli = _guzergah.Kopyala();
            var oncesi = parca.Kopyala(false);
            if (!HucreyiParcayaYaz(parca, kolon, metin, out string hata))
            {
                // False with no error means nothing changed, either because the type was the same
                // or because the column cannot be edited.
                if (hata == null) return;
            }
            if (hata != null)
            {
                TanimiAl(parca, oncesi);
                MessageBox.Show(hata, "Güzergah Editörü", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // The table is refilled through BeginInvoke, so it happens after the current
                // cell-change event has finished.
                BeginInvoke(new Action(() => Doldur(satir)));
                return;
            }
            // The undo entry is pushed by hand here, using the pre-edit copy, instead of through
            // GeriAlKaydet.
            _geriAlListesi.Add(gecerli);
            if (_geriAlListesi.Count > 100) _geriAlListesi.RemoveAt(0);
            _guzergah.Hesapla();
            _panel.Invalidate();
            BeginInvoke(new Action(() => Doldur(satir)));
        }

        /// <summary>Tablodaki tek bir hücrenin metnini parçaya yazar. Değer geçersizse parça eski
        /// haline döndürülür ve hata metni verilir; tip değişmediyse ya da kolon düzenlenemiyorsa
        /// false döner.</summary>
        private static bool HucreyiParcayaYaz(GuzergahParcasi parca, int kolon, string metin, out string hata)
        {
            hata = null;
            var oncesi = parca.Kopyala(false);
            switch (kolon)
            {
                case 1:
                    // Text that is not found in TipAdlari gives index -1, which Math.Max turns
                    // into 0, the first part type.
                    var yeniTip = (GuzergahParcaTipi)Math.Max(0, Array.IndexOf(TipAdlari, metin));
                    if (yeniTip == parca.Tip) return false;
                    parca.Tip = yeniTip;
                    // The old radius carries over. The start radius is used if finite, else the
                    // end radius, else 500. For example, a spiral with INF/300 that becomes a
                    // curve gets 300/300.
                    double onceki = !double.IsInfinity(oncesi.YaricapBaslangic) ? oncesi.YaricapBaslangic
                        : (!double.IsInfinity(oncesi.YaricapBitis) ? oncesi.YaricapBitis : 500);
                    // A new straight keeps its radius fields unchanged.
                    if (yeniTip == GuzergahParcaTipi.Kurp)
                        parca.YaricapBaslangic = parca.YaricapBitis = onceki;
                    else if (yeniTip == GuzergahParcaTipi.Spiral)
                    {
                        parca.YaricapBaslangic = double.PositiveInfinity;
                        parca.YaricapBitis = onceki;
                    }
                    break;
                case 2:
                    if (NcnDosyasi.SayiOku(metin, out double uz) && uz > 0) parca.Uzunluk = uz;
                    else hata = "Uzunluk sıfırdan büyük bir sayı olmalıdır.";
                    break;
                case 3:
                    // The second argument is true only for spirals, which matches the message
                    // saying INF is allowed on a spiral end. A curve copies the start radius to
                    // its end as well.
                    if (YaricapOku(metin, parca.Tip == GuzergahParcaTipi.Spiral, out double r)) { parca.YaricapBaslangic = r; if (parca.Tip == GuzergahParcaTipi.Kurp) parca.YaricapBitis = r; }
                    else hata = "Yarıçap sıfırdan büyük bir sayı olmalıdır" + (parca.Tip == GuzergahParcaTipi.Spiral ? " (doğruya bağlanan uç için INF)." : ".");
                    break;
                case 4:
                    if (YaricapOku(metin, true, out double r2)) parca.YaricapBitis = r2;
                    else hata = "Yarıçap sıfırdan büyük bir sayı olmalıdır (doğruya bağlanan uç için INF).";
                    break;
                case 5:
                    // Any text other than SolMetni gives a right turn.
                    parca.Yon = metin == SolMetni ? DonusYonu.Sol : DonusYonu.Sag;
                    break;
                default: return false;
            }
            // A spiral whose ends are both infinite is rejected, even when each single value
            // parsed correctly.
            if (hata == null && parca.Tip == GuzergahParcaTipi.Spiral && double.IsInfinity(parca.YaricapBaslangic) && double.IsInfinity(parca.YaricapBitis))
                hata = "Spiralin iki ucu da sonsuz (INF) yarıçaplı olamaz; en az bir ucuna yarıçap verin.";
            // On an error only the editable fields are restored. The method still returns true, so
            // callers must check hata.
            if (hata != null) TanimiAl(parca, oncesi);
            return true;
        }

        private void Tablo_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (_dolduruluyor || e.RowIndex < 0) return;
            string metin = Convert.ToString(_tablo.Rows[e.RowIndex].Cells[e.ColumnIndex].Value) ?? "";
            // Rows past the main parts belong to detached parts and take their own path.
            if (e.RowIndex >= _guzergah.Parcalar.Count)
            {
                KopukHucresiDegisti(e.RowIndex, e.ColumnIndex, metin);
                return;
            }
            var parca = _guzergah.Parcalar[e.RowIndex];
            var oncesi = parca.Kopyala(false);
            if (!HucreyiParcayaYaz(parca, e.ColumnIndex, metin, out string hata))
            {
                if (hata == null) return;
            }
            if (hata != null)
            {
                MessageBox.Show(hata, "Güzergah Editörü", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                BeginInvoke(new Action(DegerlerDegisti));
                return;
            }
            // The new values are kept aside while the part is briefly set back, so that
            // GeriAlKaydet records the pre-edit state. The new values are then applied again.
            var yeni = parca.Kopyala(false);
            // Geri alma kaydı değişiklikten önceki hal ile alınır.
            parca.Tip = oncesi.Tip; parca.Uzunluk = oncesi.Uzunluk;
            parca.YaricapBaslangic = oncesi.YaricapBaslangic; parca.YaricapBitis = oncesi.YaricapBitis;
            parca.Yon = oncesi.Yon;
            GeriAlKaydet();
            parca.Tip = yeni.Tip; parca.Uzunluk = yeni.Uzunluk;
            parca.YaricapBaslangic = yeni.YaricapBaslangic; parca.YaricapBitis = yeni.YaricapBitis;
            parca.Yon = yeni.Yon;

            // Finds the first vertex group, if any, that contains the edited part.
            var some = _guzergah.Someler.FirstOrDefault(s => s.ParcaSiralari.Contains(e.RowIndex));
            bool sonSomeninSonParcasi = some != null && some.ParcaSiralari.Contains(_guzergah.Parcalar.Count - 1);
            // A length or radius edit on a non-straight part of a group goes to
            // SomeParcasiniDegistir, unless that group also holds the last main part. Its flag is
            // true only for the length column.
            if ((e.ColumnIndex == 2 || e.ColumnIndex == 3 || e.ColumnIndex == 4)
                && parca.Tip != GuzergahParcaTipi.Dogru
                && some != null
                && !sonSomeninSonParcasi)
            {
                int satir = e.RowIndex;
                if (_guzergah.SomeParcasiniDegistir(satir, yeni, e.ColumnIndex == 2, out string someHata))
                {
                    _panel.Invalidate();
                    BeginInvoke(new Action(() => Doldur(satir)));
                    return;
                }
                // Başarısızlıkta parça ve geri alma listesi önceki haline döndürülür.
                parca.Tip = oncesi.Tip; parca.Uzunluk = oncesi.Uzunluk;
                parca.YaricapBaslangic = oncesi.YaricapBaslangic; parca.YaricapBitis = oncesi.YaricapBitis;
                parca.Yon = oncesi.Yon;
                // The snapshot pushed above is removed, because the part was restored and nothing
                // is applied.
                _geriAlListesi.RemoveAt(_geriAlListesi.Count - 1);
                MessageBox.Show(someHata + "\n\nDeğişiklik doğrultular korunarak yapılamadığı için uygulanmadı.",
                    "Güzergah Editörü", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                BeginInvoke(new Action(DegerlerDegisti));
                return;
            }
            // By default, fixed values are released from the part after the edited one.
            int sabitlenen = e.RowIndex + 1;
            if (parca.Tip == GuzergahParcaTipi.Kurp && (e.ColumnIndex == 3 || e.ColumnIndex == 5))
            {
                // Kurbun yarıçapı veya yönü değişince bitişik spirallerin kurba bağlanan uçları da uyarlanır.
                var evvel = e.RowIndex > 0 ? _guzergah.Parcalar[e.RowIndex - 1] : null;
                var sonra = e.RowIndex + 1 < _guzergah.Parcalar.Count ? _guzergah.Parcalar[e.RowIndex + 1] : null;
                // Only a spiral end with a finite radius, the end joined to the curve, follows the
                // curve. For example, if the curve radius changes to 400, the previous spiral's
                // end of 300 becomes 400 and takes the curve's direction. Release then starts from
                // the edited part itself.
                if (evvel != null && evvel.Tip == GuzergahParcaTipi.Spiral && !double.IsInfinity(evvel.YaricapBitis))
                {
                    evvel.YaricapBitis = parca.YaricapBaslangic;
                    evvel.Yon = parca.Yon;
                    sabitlenen = e.RowIndex;
                }
                // The same applies to the start of the following spiral. Here the release point
                // stays unchanged.
                if (sonra != null && sonra.Tip == GuzergahParcaTipi.Spiral && !double.IsInfinity(sonra.YaricapBaslangic))
                {
                    sonra.YaricapBaslangic = parca.YaricapBaslangic;
                    sonra.Yon = parca.Yon;
                }
            }
            _guzergah.SabitleriBirak(sabitlenen);
            _guzergah.Hesapla();
            _panel.Invalidate();
            BeginInvoke(new Action(DegerlerDegisti));
        }

        private void BaslangiciUygula()
        {
            if (_dolduruluyor) return;
            // If any start box does not parse, the table is refilled, which puts the shown values
            // back in place of the bad text.
            if (!NcnDosyasi.SayiOku(_kmKutusu.Text, out double km) || !NcnDosyasi.SayiOku(_yKutusu.Text, out double ys) || !NcnDosyasi.SayiOku(_xKutusu.Text, out double xs) || !NcnDosyasi.SayiOku(_semtKutusu.Text, out double semtG))
            {
                Doldur(_tablo.CurrentCell?.RowIndex ?? 0);
                return;
            }
            double semt = AciRadyan(semtG);
            // Nothing is recorded when every value matches. The angle is compared through SemtGrad
            // with a tolerance of 5e-5, and the other values with 1e-9.
            if (_adKutusu.Text == _guzergah.Ad && Math.Abs(km - _guzergah.BaslangicKm) <= 1e-9
                && Math.Abs(ys - _guzergah.BaslangicX) <= 1e-9 && Math.Abs(xs - _guzergah.BaslangicY) <= 1e-9
                && Math.Abs(semtG - SemtGrad(_guzergah.BaslangicAcisi)) <= 5e-5)
                return;
            GeriAlKaydet();
            // Başlangıç koordinatı veya açısı değişirse tüm parçaların sabitleri bırakılır.
            if (Math.Abs(ys - _guzergah.BaslangicX) > 1e-9 || Math.Abs(xs - _guzergah.BaslangicY) > 1e-9
                || Math.Abs(semtG - SemtGrad(_guzergah.BaslangicAcisi)) > 5e-5)
                _guzergah.SabitleriBirak(0);
            _guzergah.Ad = _adKutusu.Text;
            _guzergah.BaslangicKm = km;
            // The Y box feeds BaslangicX and the X box feeds BaslangicY.
            _guzergah.BaslangicX = ys;
            _guzergah.BaslangicY = xs;
            // The stored angle is overwritten only when the change is beyond the tolerance, so
            // converting the shown text back does not shift an unchanged value.
            if (Math.Abs(semtG - SemtGrad(_guzergah.BaslangicAcisi)) > 5e-5) _guzergah.BaslangicAcisi = semt;
            DegerlerDegisti();
        }

        /// <summary>Seçili parçalardan (yoksa sondan) sonra, yarıçapı önceki parçadan alınan yeni bir parça ekler.
        /// Kurp eklenirse bitiş yarıçapı da başlangıç yarıçapıyla aynı olur.</summary>
        private void ParcaEkle(GuzergahParcaTipi tip)
        {
            _tablo.EndEdit();
            GeriAlKaydet();
            var secili = SeciliSatirlar();
            // The new part goes after the last selected main row, or at the end when no main row
            // is selected.
            int konum = secili.Count > 0 ? secili[secili.Count - 1] + 1 : _guzergah.Parcalar.Count;
            var onceki = konum > 0 ? _guzergah.Parcalar[konum - 1] : null;
            // The reference radius comes from the previous non-straight part: its end if finite,
            // else its start, else 500. A straight or missing previous part gives 500.
            double ref_ = onceki != null && !double.IsInfinity(onceki.YaricapBitis) && onceki.Tip != GuzergahParcaTipi.Dogru ? onceki.YaricapBitis
                : (onceki != null && !double.IsInfinity(onceki.YaricapBaslangic) && onceki.Tip != GuzergahParcaTipi.Dogru ? onceki.YaricapBaslangic : 500d);
            var parca = new GuzergahParcasi
            {
                Tip = tip, Uzunluk = tip == GuzergahParcaTipi.Spiral ? 50 : 100,
                Yon = onceki?.Yon ?? DonusYonu.Sag
            };
            if (tip == GuzergahParcaTipi.Kurp) parca.YaricapBaslangic = parca.YaricapBitis = ref_;
            else if (tip == GuzergahParcaTipi.Spiral)
            {
                // A spiral after a curve starts at the curve's radius and ends at INF. Otherwise
                // it starts at INF and ends at the reference radius.
                bool ardindaKurp = onceki != null && onceki.Tip == GuzergahParcaTipi.Kurp;
                parca.YaricapBaslangic = ardindaKurp ? ref_ : double.PositiveInfinity;
                parca.YaricapBitis     = ardindaKurp ? double.PositiveInfinity : ref_;
            }
            // Fixed values are released before the insert, from the position the new part takes.
            _guzergah.SabitleriBirak(konum);
            _guzergah.Parcalar.Insert(konum, parca);
            Doldur(konum);
        }

        private void SecilenleriKopyala()
        {
            _tablo.EndEdit();
            var secili = SeciliSatirlar();
            if (secili.Count == 0) return;
            _pano.Clear();
            // Only main parts are copied. Detached rows in the selection are ignored here.
            _pano.AddRange(secili.Select(i => _guzergah.Parcalar[i].Kopyala(false)));
            DurumuGuncelle();
        }

        private void SecilenleriCikar(bool panoyaAl)
        {
            _tablo.EndEdit();
            var secili = SeciliSatirlar();
            var kopuklar = SeciliKopukSiralari();
            if (secili.Count == 0 && kopuklar.Count == 0) return;
            // With panoyaAl this is cut. Without it, the selection is deleted and the clipboard is
            // left alone.
            if (panoyaAl)
            {
                _pano.Clear();
                _pano.AddRange(secili.Select(i => _guzergah.Parcalar[i].Kopyala(false)));
                _pano.AddRange(kopuklar.Select(i => _guzergah.KopukParcalar[i].Kopyala(false)));
            }
            // Kopuk parçalar ana parçalardan ayrı silinir.
            if (kopuklar.Count > 0)
            {
                GeriAlKaydet();
                _guzergah.KopukParcalariSil(kopuklar);
                // When only detached parts were selected, the work ends after deleting them.
                if (secili.Count == 0) { Doldur(_tablo.CurrentCell?.RowIndex ?? 0); return; }
            }
            // Seçimde doğru yoksa önce somelerin kurpları kaldırılarak silme denenir.
            if (secili.All(i => _guzergah.Parcalar[i].Tip != GuzergahParcaTipi.Dogru))
            {
                // The route is copied before the attempt, and this copy becomes the undo entry
                // only if removal through the group model succeeds.
                var geriAl = _guzergah.Kopyala();
                if (SomeKurplariniKaldir(secili, out string hata))
                {
                    _geriAlListesi.Add(geriAl);
                    Doldur(secili[0]);
                    return;
                }
                // False with no error means the group path did not apply, and normal deletion
                // follows below.
                if (hata != null)
                {
                    MessageBox.Show(hata, "Güzergah Editörü", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            GeriAlKaydet();
            // Deleting main parts goes through ParcaSilKopukBirak, and the table reselects the
            // lowest deleted position.
            _guzergah.ParcaSilKopukBirak(secili);
            Doldur(secili[0]);
        }

        private void KopuklariBagla()
        {
            if (_guzergah.KopukParcalar.Count == 0)
            {
                MessageBox.Show("Kopuk parça yok.", "Güzergah Editörü", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            double acik = _guzergah.KopuklukAcikligi;
            // A gap over 0.001 m needs confirmation. A smaller gap joins without asking.
            if (acik > 1e-3 && MessageBox.Show("Güzergahın sonu ile kopuk parçaların başı arasında " + Sayi(acik) + " m açıklık var.\n\n" +
                "Kopuk parçalar yerlerinde kalarak güzergaha katılsın mı? Kilometre güzergahın sonundan devam eder (açıklık kilometreye katılmaz).",
                "Güzergah Editörü", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            GeriAlKaydet();
            _guzergah.KopuklariBagla();
            Doldur(_guzergah.Parcalar.Count - 1);
        }

        private void KopuklariSil()
        {
            // With no detached parts, no undo entry is made.
            if (_guzergah.KopukParcalar.Count == 0) return;
            GeriAlKaydet();
            _guzergah.KopuklariSil();
            Doldur(_tablo.CurrentCell?.RowIndex ?? 0);
        }

        /// <summary>Verilen parçaların ait olduğu somelerin parçalarını some modelinden boşaltıp
        /// güzergahı yeniden kurar. Parçalardan biri bir someye ait değilse ya da model alınamazsa false döner.</summary>
        private bool SomeKurplariniKaldir(IEnumerable<int> parcaSiralari, out string hata)
        {
            hata = null;
            // Each part is mapped to the index of the group that contains it, or -1 if none does.
            // Duplicates are removed.
            var someSirasi = parcaSiralari.Select(p => _guzergah.Someler.FindIndex(s => s.ParcaSiralari.Contains(p))).Distinct().ToList();
            // No parts, or any part outside a group, gives false with a null error, so the caller
            // falls back to plain deletion.
            if (someSirasi.Count == 0 || someSirasi.Contains(-1)) return false;
            if (!_guzergah.SomeModeliAl(out var halkalar, out var uclar)) return false;
            // Each affected group's entry in uclar is replaced with an empty list before the route
            // is rebuilt from the model.
            foreach (int s in someSirasi) uclar[s] = new List<GuzergahParcasi>();
            return _guzergah.SomeModelindenKur(halkalar, uclar, out hata);
        }

        private void Yapistir()
        {
            _tablo.EndEdit();
            if (_pano.Count == 0) return;
            GeriAlKaydet();
            var secili = SeciliSatirlar();
            int konum = secili.Count > 0 ? secili[secili.Count - 1] + 1 : _guzergah.Parcalar.Count;
            _guzergah.SabitleriBirak(konum);
            // Each paste inserts new Kopyala copies, so the clipboard can be pasted repeatedly
            // without inserting its own objects.
            _guzergah.Parcalar.InsertRange(konum, _pano.Select(p => p.Kopyala(false)));
            Doldur(konum);
        }

        /// <summary>Seçili parçaların uzunluğuna verilen değer kadar ekler/çıkarır.</summary>
        private void Uzat()
        {
            _tablo.EndEdit();
            var secili = SeciliSatirlar();
            if (secili.Count == 0) return;
            double artis;
            using (var dlg = new OlcekliForm { Text = "Uzat", FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, ClientSize = new Size(300, 90) })
            {
                dlg.Controls.Add(new Label { Text = "Uzatma miktarı (m):", Location = new Point(12, 17), AutoSize = true });
                TextBox kutu = new TextBox { Text = "10", Location = new Point(150, 14), Size = new Size(138, 20) };
                Button tam = new Button { Text = "Tamam", Location = new Point(132, 52), Size = new Size(75, 26), DialogResult = DialogResult.OK };
                Button iptal = new Button { Text = "İptal", Location = new Point(213, 52), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
                dlg.Controls.AddRange(new Control[] { kutu, tam, iptal }); dlg.AcceptButton = tam; dlg.CancelButton = iptal;
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                // Negative amounts are accepted and shorten the selected parts.
                if (!NcnDosyasi.SayiOku(kutu.Text, out artis)) { MessageBox.Show("Lütfen geçerli bir sayı girin.", "Uzat", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            }
            // Any part that would end at zero or below stops the whole operation. For example,
            // length 8 with -10 gives -2 and is refused.
            if (secili.Any(i => _guzergah.Parcalar[i].Uzunluk + artis <= 0)) { MessageBox.Show("Bu kadar kısaltılınca parçanın uzunluğu sıfırın altına düşüyor.", "Uzat", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            GeriAlKaydet();
            // Fixed values are released after the first selected part, which is the lowest because
            // the selection list is sorted.
            _guzergah.SabitleriBirak(secili[0] + 1);
            foreach (int satir in secili) _guzergah.Parcalar[satir].Uzunluk += artis;
            DegerlerDegisti();
        }

        private void SiraDegistir(int yon)
        {
            _tablo.EndEdit();
            // The target is the current row moved by yon.
            int satir = _tablo.CurrentCell?.RowIndex ?? -1, hedef = satir + yon;
            // Only main rows that stay within the main parts can move. Detached rows and moves
            // past either end are ignored.
            if (satir < 0 || satir >= _guzergah.Parcalar.Count || hedef < 0 || hedef >= _guzergah.Parcalar.Count) return;
            GeriAlKaydet();
            // Release starts at the lower of the two positions, since both positions change.
            _guzergah.SabitleriBirak(Math.Min(satir, hedef));
            var parca = _guzergah.Parcalar[satir];
            _guzergah.Parcalar.RemoveAt(satir);
            _guzergah.Parcalar.Insert(hedef, parca);
            Doldur(hedef);
        }

        /// <summary>
        /// Starts the SomeCiz screen command.
        /// </summary>
        public void CizimeBasla() => KomutuBaslat(EkranKomutu.SomeCiz);
    }
}
