/*
 * Derives a stable machine identifier as a lowercase 64-character SHA-256 hex string and caches it
 * for the process. The seed is the Windows MachineGuid when it can be read. Otherwise it is a
 * per-user GUID stored in cihaz.id under OturumDeposu.Klasor, and the machine name is used if that
 * file cannot be read or written.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace XmlToValnetix.Lisans
{
    internal static class MakineKimligi
    {
        private static string _onbellek;

        // Aynı Windows kurulumu için değişmeyen 64 heksa değer.
        public static string Hesapla()
        {
            // The first computed value is kept in _onbellek for the rest of the process, so later
            // calls skip the registry and file access.
            if (_onbellek != null) return _onbellek;

            string tohum = MachineGuidOku();
            // The "yedek:" prefix keeps a fallback seed from hashing like a MachineGuid with the
            // same text.
            if (string.IsNullOrEmpty(tohum)) tohum = "yedek:" + YedekKimlikOku();

            using (SHA256 sha = SHA256.Create())
            {
                // The 32 hash bytes become 64 lowercase hex characters. OturumBelgesi.Kontrol
                // compares this value with the document's makine_id.
                byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes("SolmeMex|" + tohum));
                StringBuilder sb = new StringBuilder(64);
                foreach (byte b in h) sb.Append(b.ToString("x2"));
                _onbellek = sb.ToString();
            }
            return _onbellek;
        }

        private static string MachineGuidOku()
        {
            try
            {
                // Opening the 64-bit view lets a 32-bit process read the same MachineGuid as a
                // 64-bit one. A missing key or value, or any exception, yields "" and triggers the
                // fallback.
                using (RegistryKey taban = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey anahtar = taban.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                    return ((anahtar?.GetValue("MachineGuid") as string) ?? "").Trim().ToLowerInvariant();
            }
            catch (Exception) { return ""; }
        }

        // MachineGuid alınamazsa kullanıcı başına dosyada saklanan bir kimlik kullanılır.
        private static string YedekKimlikOku()
        {
            string yol = System.IO.Path.Combine(OturumDeposu.Klasor, "cihaz.id");
            try
            {
                // An existing non-empty id is reused. Otherwise a new GUID is written, so later
                // runs for this user get the same seed.
                if (System.IO.File.Exists(yol))
                {
                    string iceri = System.IO.File.ReadAllText(yol).Trim();
                    if (iceri.Length > 0) return iceri;
                }
                System.IO.Directory.CreateDirectory(OturumDeposu.Klasor);
                string yeni = Guid.NewGuid().ToString("N");
                System.IO.File.WriteAllText(yol, yeni);
                return yeni;
            }
            catch (Exception) { return Environment.MachineName; }
        }
    }
}
