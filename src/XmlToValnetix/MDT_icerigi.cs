/*
 * Reads MDT rows whose first cell holds fields separated by spaces or # signs. After a row that
 * starts with Nokta, it uses six-field rows either as point/elevation pairs or to build
 * comma-separated levelling lines. Both methods apply the same start flag and field count.
 * Excellistesi first copies the usable rows into arrays, then makes a second pass that looks one
 * record ahead to pair a fore sight with the next back sight.
 */
using Common.Modeller;
using System;
using System.Collections.Generic;
using System.Text;

namespace XmlToValnetix
{
    public static class MDT_icerigi
    {
        static public List<KeyValuePair<string, double>> NoktaKotlari(List<Array> mdtdata)
        {
            List<KeyValuePair<string, double>> noktaKotlari = new List<KeyValuePair<string, double>>();
            // Once a row's first field is Nokta, the flag stays set for every later row, so rows
            // before it are ignored.
            bool ekle = false;
            char[] delimiters = { '#', ' ' };

            foreach (Array data in mdtdata)
            {
                if (data != null && data.Length > 0)
                {
                    string[] parcalar = Convert.ToString(data.GetValue(0)).Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                    if (parcalar.Length > 0 && parcalar[0] == "Nokta")
                        ekle = true;

                    if (ekle && parcalar.Length == 6)
                    {
                        // Field 0 is the point number and field 4 the elevation; rows whose
                        // elevation NcnDosyasi.SayiOku does not accept are skipped.
                        if (NcnDosyasi.SayiOku(parcalar[4], out double kot))
                            noktaKotlari.Add(new KeyValuePair<string, double>(parcalar[0], kot));
                    }
                }
            }

            return noktaKotlari;
        }

        static public string Excellistesi(List<Array> mdtdata)
        {
            List<Array> mdt = new List<Array>();
            StringBuilder stringBuilder = new StringBuilder();
            NivelmanNokta _nivelmanNokta = new NivelmanNokta();

            bool ekle = false;
            foreach (Array item in mdtdata)
            {
                char[] delimiters = { '#', ' ' };
                string[] parcalar = Convert.ToString(item.GetValue(0)).Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                if (parcalar.Length > 0 && Convert.ToString(parcalar.GetValue(0)) == "Nokta")
                    ekle = true;

                // decimal.TryParse without a culture argument uses the current culture, so fields
                // 2 to 4 must use its decimal separator or the row is left out.
                if (ekle && parcalar.Length == 6
                    && decimal.TryParse(parcalar[2], out decimal okuma)
                    && decimal.TryParse(parcalar[3], out decimal mesafe)
                    && decimal.TryParse(parcalar[4], out decimal kot))
                {
                    _nivelmanNokta.NokNo = Convert.ToString(parcalar.GetValue(0));
                    _nivelmanNokta.NokBilgi = Convert.ToString(parcalar.GetValue(1));
                    _nivelmanNokta.Okuma = okuma;
                    _nivelmanNokta.Mesafe = mesafe;
                    _nivelmanNokta.Kot = kot;
                    _nivelmanNokta.Not = Convert.ToString(parcalar.GetValue(5));
                    // The single NivelmanNokta instance is reused for every row, so its values are
                    // copied into a new array for each row.
                    Array dizi = new object[] { _nivelmanNokta.NokNo, _nivelmanNokta.NokBilgi, _nivelmanNokta.Okuma, _nivelmanNokta.Mesafe, _nivelmanNokta.Kot, _nivelmanNokta.Not };
                    mdt.Add(dizi);
                }
            }

            for (int i = 0; i < mdt.Count; i++)
            {
                _nivelmanNokta.NokNo = mdt[i].GetValue(0).ToString();
                _nivelmanNokta.NokBilgi = mdt[i].GetValue(1).ToString();
                _nivelmanNokta.Okuma = Convert.ToDecimal(mdt[i].GetValue(2));
                _nivelmanNokta.Mesafe = Convert.ToDecimal(mdt[i].GetValue(3));

                // Only the first record, and only if its info field is exactly Geri, gets a line
                // of its own; later back records reach the output only through the ileri record
                // before them.
                if (mdt[i].GetValue(1).ToString() == "Geri" && i == 0)
                    stringBuilder.AppendLine(_nivelmanNokta.NokNo + ", ," + mdt[i].GetValue(2) + ",,," + mdt[i].GetValue(3) + ",,");

                if (_nivelmanNokta.NokBilgi == "Orta")
                {
                    string geriOkuma = " ";
                    string geriMesafe = " ";
                    decimal ortaOkuma = _nivelmanNokta.Okuma;
                    stringBuilder.AppendLine(_nivelmanNokta.NokNo + ", ," + geriOkuma + "," + ortaOkuma.ToString() + "," + geriMesafe);
                }

                // The match on ileri is case-sensitive. Back reading and distance come from the
                // next record whatever its type, and the last record leaves them blank.
                if (mdt[i].GetValue(1).ToString() == "ileri")
                {
                    string geriOkuma = " ";
                    string geriMesafe = " ";
                    string ileriOkuma = " ";

                    if (i < mdt.Count - 1)
                    {
                        geriOkuma = mdt[i + 1].GetValue(2).ToString();
                        geriMesafe = mdt[i + 1].GetValue(3).ToString();
                    }

                    stringBuilder.AppendLine(_nivelmanNokta.NokNo + ", ," + geriOkuma + "," + ileriOkuma + "," + _nivelmanNokta.Okuma.ToString() + "," + geriMesafe + "," + _nivelmanNokta.Mesafe.ToString());
                }
            }

            return stringBuilder.ToString();
        }
    }
}
