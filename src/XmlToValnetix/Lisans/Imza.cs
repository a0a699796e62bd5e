/*
 * Verifies a session document against an embedded RSA public key and decodes the document's Base64
 * body into text. Callers are expected to decode only after Dogrula has returned true.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace XmlToValnetix.Lisans
{
    internal static class Imza
    {
        // Açık anahtar (Base64).
        private const string ModulusTabani64 = "05vwmpGwB+v5F05Au3KrJ/zBW84F6pMIfEke2Qh7msa1Fqdgu6YEIJNcizbUNRA0Ps4kMmleLrPT8FvfpUE4YTOK66wxoYy+EJH0wqpXCqClvb8gGaeUQHmAWLG9TjUrs+Aj48nRzs8tv4gtaWM+Cr6bXwEqYSr0HAA9T4HrTOAf/MRZ9D2D3qGm8AowZ9QLd2r31JFAPGT8UZWPqDueCwhA1Cfyevazm1+fI8045HCy47yh63tY3m0QalUCIGy+aaN0bCXpv7BDg+Aeof+aZ2BFtQgsaeQbG5ajJJGPrGgepGE22BVMRoBzYJY3GRAk8VWOl+42MfZkDZIHNRMbkw==";
        private const string ExponentTabani64 = "AQAB";

        /// <summary>
        /// Returns false for empty input, a signature that is not valid Base64, a key import
        /// failure, or a signature that does not match. It does not throw for any of these.
        /// </summary>
        public static bool Dogrula(string belge, string imzaBase64)
        {
            if (string.IsNullOrEmpty(belge) || string.IsNullOrEmpty(imzaBase64)) return false;

            byte[] imza;
            try { imza = Convert.FromBase64String(imzaBase64); }
            catch (FormatException) { return false; }

            try
            {
                using (RSA rsa = RSA.Create())
                {
                    rsa.ImportParameters(new RSAParameters
                    {
                        Modulus = Convert.FromBase64String(ModulusTabani64),
                        Exponent = Convert.FromBase64String(ExponentTabani64)
                    });
                    // The signed bytes are the UTF-8 bytes of the document string exactly as
                    // received, still in Base64 form. VerifyData computes the SHA-256 hash itself
                    // and checks it with PKCS#1 v1.5 padding.
                    byte[] ozet = Encoding.UTF8.GetBytes(belge);
                    return rsa.VerifyData(ozet, imza, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (CryptographicException) { return false; }
        }

        // Doğrulanmış gövdeyi okur. Belge bozuksa null.
        public static string BelgeyiCoz(string belge)
        {
            // A null document raises ArgumentNullException and bad Base64 raises FormatException;
            // both return null.
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(belge)); }
            catch (FormatException) { return null; }
            catch (ArgumentNullException) { return null; }
        }
    }
}
