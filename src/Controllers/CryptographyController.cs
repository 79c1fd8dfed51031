/*
 * Exposes authenticated HTTP endpoints that AES-encrypt and decrypt text. The generic pair takes
 * the key from the request. The kiosk pair uses a key from application settings and only serves
 * active clients. EncryptKiosk wraps identity fields in a QR payload with a two-minute expiry,
 * stores the resulting ciphertext as a VERIFICATION row, and returns it. DecryptKiosk turns that
 * ciphertext back into the payload. Every path uses Aes defaults with a fresh 16-byte IV, so a
 * ciphertext decrypts only with the same key and IV.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using SignalBroker.Models;
using SignalBroker.ViewModels;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace SignalBroker.Controllers
{
    [Route("svc/[controller]")]
    [ApiController]
    [Microsoft.AspNetCore.Authorization.Authorize(Roles = "sa,admin,user")]
    public class CryptographyController : ControllerBase
    {
        private IConfiguration _config;
        private readonly SignalDataContext _db;
        /// <summary>
        /// Supplies HasKey, the trimmed string whose UTF-8 bytes become the AES key shared by
        /// EncryptKiosk and DecryptKiosk.
        /// </summary>
        private readonly AppSettings _options;

        public CryptographyController(IConfiguration config, SignalDataContext context, IOptions<AppSettings> options)
        {
            _config = config;
            _db = context;
            _options = options.Value;
        }

        [Route("EncryptString")]
        [HttpPost]
        public IActionResult EncryptString(EncryptViewModel content)
        {
            byte[] iv = new byte[16];
            byte[] array;

            using (Aes aes = Aes.Create())
            {
                // AES accepts only 16, 24 or 32 key bytes, and any other length throws on
                // assignment. A 32-character ASCII key gives 32 bytes (AES-256), but each
                // non-ASCII character adds more than one byte.
                aes.Key = System.Text.Encoding.UTF8.GetBytes(content.key);
                // Encrypt and decrypt must both build this same 16-byte array, or the first
                // decrypted block comes out wrong.
                aes.IV = iv;

                var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                        {
                            streamWriter.Write(content.plain_text);
                        }

                        // This runs only after the writer's using block ends. Disposing the writer
                        // closes the CryptoStream, which writes the final padded block. ToArray
                        // still works on the closed MemoryStream. Read earlier, the last block
                        // would be missing.
                        array = memoryStream.ToArray();
                    }
                }
            }

            // With default padding, output rounds up to the next 16 bytes. A 20-byte plaintext
            // becomes 32 bytes, or 44 Base64 characters.
            string encryptedString = Convert.ToBase64String(array);

            return Ok(encryptedString);
        }

        [Route("EncryptKiosk")]
        [HttpPost]
        public async Task<ActionResult<ResponseCrypto>> EncryptKiosk(EncryptKioskViewModel content)
        {
            ResponseCrypto res = new ResponseCrypto();

            // Only a client row with status 1 can get a kiosk ciphertext. Otherwise the response
            // is HTTP 404 carrying code 401 in its body.
            var client = await _db.CLIENTs.Where(m => m.client_id == content.client_id && m.status == 1).FirstOrDefaultAsync();
            if (client == null)
            {
                res.code = 401;
                res.message = "Client Notfound";
                res.text = "";
                return NotFound(res);
            }

            byte[] iv = new byte[16];

            QRViewModel qr = new QRViewModel();
            // A fresh 32-character uppercase hex id ties the encrypted payload to the VERIFICATION
            // row saved below.
            qr.transaction_id = getNewId();
            // Trim throws if any of these identity fields is null.
            qr.nik = content.plain_text.nik.Trim();
            qr.nama = content.plain_text.nama.Trim();
            qr.jenis_kelamin = content.plain_text.jenis_kelamin.Trim();
            qr.tempat_lahir = content.plain_text.tempat_lahir.Trim();
            qr.tanggal_lahir = content.plain_text.tanggal_lahir.Trim();
            qr.created_at = System.DateTime.Now;
            // The payload carries its own expiry, two minutes after creation, in server local
            // time.
            qr.expired = System.DateTime.Now.AddMinutes(2);

            // Compact JSON keeps the ciphertext short. DecryptKiosk deserializes this exact shape
            // back into QRViewModel.
            string jsonQR = JsonConvert.SerializeObject(qr, Newtonsoft.Json.Formatting.None);

            byte[] array;

            using (Aes aes = Aes.Create())
            {
                string passwordKey = _options.HasKey.Trim();

                aes.Key = System.Text.Encoding.UTF8.GetBytes(passwordKey);
                aes.IV = iv;

                var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                        {
                            streamWriter.Write(jsonQR);
                        }

                        array = memoryStream.ToArray();
                    }
                }
            }

            // This string is both the response text and the stored cipher_text, so a later lookup
            // can match what the kiosk received.
            string cipherText = Convert.ToBase64String(array);

            VERIFICATION verification = new VERIFICATION();
            verification.transaction_id = qr.transaction_id;
            verification.branch_id = client.branch_id;
            verification.client_id = client.client_id;
            verification.pic = content.plain_text.nama.Trim();
            verification.cipher_text = cipherText;
            verification.status = 1;
            verification.created_at = System.DateTime.Now;
            _db.VERIFICATIONs.Add(verification);
            // Saving before the response means the row exists whenever a ciphertext is returned. A
            // save failure throws and returns no ciphertext.
            await _db.SaveChangesAsync();

            res.code = 200;
            res.message = "Success";
            res.text = cipherText;
            return Ok(res);
        }

        [Route("DecryptString")]
        [HttpPost]
        public IActionResult DecryptString(DecryptViewModel content)
        {
            byte[] iv = new byte[16];
            // Text that is not valid Base64 throws FormatException here, before any decryption.
            byte[] buffer = Convert.FromBase64String(content.cipher_text);

            using (Aes aes = Aes.Create())
            {
                aes.Key = System.Text.Encoding.UTF8.GetBytes(content.key);
                aes.IV = iv;

                var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream(buffer))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader streamReader = new StreamReader(cryptoStream))
                        {
                            // A wrong key, wrong IV or altered ciphertext usually fails the
                            // padding check and throws CryptographicException while ReadToEnd
                            // runs.
                            return Ok(streamReader.ReadToEnd());
                        }
                    }
                }
            }
        }

        [Route("DecryptKiosk")]
        [HttpPost]
        public async Task<ActionResult<ResponseCrypto>> DecryptKiosk(DecryptKioskViewModel content)
        {
            ResponseCrypto res = new ResponseCrypto();
            
            // Same active-client check as EncryptKiosk, with the same 404 response carrying code
            // 401.
            var client = await _db.CLIENTs.Where(m => m.client_id == content.client_id && m.status == 1).FirstOrDefaultAsync();
            if (client == null)
            {
                res.code = 401;
                res.message = "Client Notfound";
                res.text = "";
                return NotFound(res);
            }
            
            byte[] iv = new byte[16];
            byte[] buffer = Convert.FromBase64String(content.cipher_text);

            using (Aes aes = Aes.Create())
            {
                string passwordKey = _options.HasKey.Trim();

                // This must be the same trimmed HasKey bytes that EncryptKiosk used, or padding
                // removal fails.
                aes.Key = System.Text.Encoding.UTF8.GetBytes(passwordKey);
                aes.IV = iv;

                var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream(buffer))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader streamReader = new StreamReader(cryptoStream))
                        {
                            string jsonQR = streamReader.ReadToEnd();

                            QRViewModel qr = new QRViewModel();
                            // The decrypted JSON is returned as data without further checks.
                            // Fields missing from the JSON keep their default values.
                            qr = JsonConvert.DeserializeObject<QRViewModel>(jsonQR);

                            res.code = 200;
                            res.message = "Success";
                            res.text = "";
                            res.data = qr;
                            return Ok(res);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Guid.ToString gives 36 characters. Removing the four hyphens leaves 32 hex digits, which
        /// are then uppercased.
        /// </summary>
        private string getNewId()
        {
            var uuid = Guid.NewGuid().ToString();
            uuid = uuid.Replace("-", "");
            uuid = uuid.ToUpper();
            return uuid;
        }
    }
}
