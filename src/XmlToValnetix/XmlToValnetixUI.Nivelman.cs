/*
 * Adds the levelling tab: choosing a file splits its lines into fields and records whether it was
 * GSI, and the CSV button uses that flag to pick the GSI or MDT list builder. The tab is built
 * through the form's shared helpers and is called from the constructor before the first button
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace XmlToValnetix
{
    // Giriş Ekranı'nın Nivelman sekmesi: MDT ya da Leica GSI nivelman kaydından nivelman listesi (CSV).
    public partial class XmlToValnetixUI
    {
        private readonly TextBox _nivelmanKutusu = DosyaKutusu();
        /// <summary>
        /// Stays null until a file loads, which keeps the CSV button disabled.
        /// </summary>
        private List<Array> _nivelman;
        /// <summary>
        /// Set together with _nivelman and read by the output lambda at save time, so both always
        /// describe the last loaded file.
        /// </summary>
        private bool _gsi;

        partial void NivelmanSekmesiEkle()
        {
            var nivelman = Sekme("Nivelman");
            var satir = Tablo(DockStyle.None);
            DosyaSatiri(satir, "Nivelman:", _nivelmanKutusu, "Nivelman|*.mdt;*.gsi|MDT|*.mdt|GSI|*.gsi|Tüm dosyalar|*.*", NivelmanYukle);
            nivelman.Controls.Add(satir);
            nivelman.SetFlowBreak(satir, true);
            CiktiEkle(nivelman, "Nivelman Listesi", "CSV (*.csv)|*.csv", () => _nivelman != null,
                ad => _gsi ? GsiIcerigi.Excellistesi(_nivelman) : MDT_icerigi.Excellistesi(_nivelman));
        }

        /// <summary>Nivelman kaydı: .gsi boşluk/sekme, diğerleri (MDT) sekme ayrımlı okunur.</summary>
        internal void NivelmanYukle(string yol)
        {
            // The extension is lowercased first, so ".GSI" counts as GSI; any other extension is
            // read as MDT.
            _gsi = Path.GetExtension(yol).ToLowerInvariant() == ".gsi";
            _nivelman = _gsi ? SatirlariOku(yol, ' ', '\t') : SatirlariOku(yol, '\t');
            _nivelmanKutusu.Text = yol;
            DugmeleriGuncelle();
        }
    }
}
