/*
 * Holds public delegate fields over YuzeyNesnesi objects that other code assigns and invokes; the
 * class has no logic and calls none of them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    public class KoridorYuzeyIslemleri
    {
        /// <summary>
        /// Each field stays null until assigned, so invoking an unset one throws
        /// NullReferenceException.
        /// </summary>
        public Func<IEnumerable<YuzeyNesnesi>> Yuzeyler;

        public Func<IWin32Window, string, bool, List<string>, List<double>, YuzeyNesnesi> Olustur;

        public Action<YuzeyNesnesi> Guncelle;

        public Action<YuzeyNesnesi> Sil;

        public Func<YuzeyNesnesi, string> Durum;
    }
}
