using System.Security.Cryptography;
using System.Text;

namespace SignalBroker.Controllers
{
    /// <summary>
    /// Undoes the kiosks' cipher_text: base64 of AES-CBC with a zero IV and PKCS7, the key being
    /// the UTF-8 bytes of AppSettings.HasKey (as PrintsController and VerificationsController
    /// encrypt it).
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Returns the plain text (the person's JSON), or null for text that is not such a cipher.
        /// </summary>
        public static string Decrypt(string text, string key)
        {
            try
            {
                using Aes aes = Aes.Create();
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = new byte[16];
                byte[] cipher = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException || e is ArgumentNullException)
            {
                return null;
            }
        }
    }
}
