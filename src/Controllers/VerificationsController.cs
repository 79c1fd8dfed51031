/*
 * Serves admin-only endpoints for verification records. The main POST takes identity fields from a
 * kiosk, uppercases them into a JSON payload, encrypts it with AES under the HasKey setting, and
 * stores the Base64 cipher text in a new VERIFICATION row with a fresh hex transaction id. The
 * other actions are plain create, read, update and delete on the same table, keyed by the numeric
 * id, and all share the injected database context.
 */
using SignalBroker.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using SignalBroker.ViewModels;
using System.Security.Cryptography;
using System.Text;

namespace SignalBroker.Controllers
{
    /// <summary>
    /// This is narrower than the utilization endpoints: only sa or admin callers reach any action
    /// under svc/Verifications.
    /// </summary>
    [Authorize(Roles = "sa, admin")]
    [Route("svc/[controller]")]
    [ApiController]
    public class VerificationsController : ControllerBase
    {
        private readonly SignalDataContext _context;
        /// <summary>
        /// Read once per controller instance, its HasKey value supplies the AES key.
        /// </summary>
        private readonly AppSettings _options;

        public VerificationsController(SignalDataContext context, IOptions<AppSettings> options)
        {
            _context = context;
            _options = options.Value;
        }
        [HttpPost]
        public async Task<ActionResult<ResponseMessage>> PostVerification(VerificationViewModel content)
        {
            ResponseMessage responseMessage = new ResponseMessage();
            // The kiosk must exist in KIOSKs, but no other kiosk field is used afterwards.
            var kiosk = await _context.KIOSKs.Where(m => m.kd_kiosk == content.kd_kiosk).FirstOrDefaultAsync();
            if (kiosk == null)
            {
                responseMessage.code = 404;
                responseMessage.status = false;
                responseMessage.message = "Kiosk not found";
                return responseMessage;
            }
            // nama, jenis_kelamin and tempat_lahir must be non-null, since ToUpper is called on
            // each and would throw. ToUpper follows the current culture.
            var objJson = new PencetakViewModel
            {
                nik = content.nik,
                nama = content.nama.ToUpper(),
                jenis_kelamin = content.jenis_kelamin.ToUpper(),
                tempat_lahir = content.tempat_lahir.ToUpper(),
                tanggal_lahir = content.tanggal_lahir,
            };
            var _data = JsonConvert.SerializeObject(objJson);

            //Encrypt with AES
            byte[] iv = new byte[16];
            byte[] array;
            // Aes.Create defaults to CBC mode with PKCS7 padding, so a decrypting side needs the
            // same mode, the same key and the same fixed 16-byte IV.
            using (Aes aes = Aes.Create())
            {
                var ShaKey = _options.HasKey.Trim();
                // The key is the UTF-8 bytes of the trimmed setting, so its byte length must be
                // 16, 24 or 32 or the Key setter throws. For example, a 32-character ASCII value
                // gives AES-256.
                aes.Key = Encoding.UTF8.GetBytes(ShaKey);
                aes.IV = iv;

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using MemoryStream memoryStream = new MemoryStream();
                using CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
                // Closing the writer flushes it and closes the CryptoStream, which writes the
                // final padded block. Reading memoryStream before this block ends would miss that
                // block. The writer encodes as UTF-8 without a byte order mark.
                using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                {
                    streamWriter.Write(_data);
                }
                array = memoryStream.ToArray();
            }
            var cipherText = Convert.ToBase64String(array);
            //Create new transactionID
            var transactionId = getNewId();
            VERIFICATION verification = new VERIFICATION();
            verification.transaction_id = transactionId;
            verification.branch_id = "";
            verification.kd_kiosk = content.kd_kiosk;
            verification.client_id = content.client_id;
            verification.source = "KIOSK";
            // pic keeps the name as sent, not the uppercased copy that was encrypted.
            verification.pic = content.nama;
            verification.cipher_text = cipherText;
            verification.status = 1;
            verification.created_at = DateTime.Now;
            verification.closed_at = null;
            _context.VERIFICATIONs.Add(verification);
            await _context.SaveChangesAsync();
            responseMessage.code = 200;
            responseMessage.status = true;
            responseMessage.message = "Verification Sentuh success";
            return responseMessage;
        }
        /// <summary>
        /// Builds a 32-character uppercase hex id from a random GUID. A value like
        /// 1b4e28ba-2fa1-11d2-883f-0016d3cca427 loses its four hyphens, going from 36 to 32
        /// characters, and becomes 1B4E28BA2FA111D2883F0016D3CCA427.
        /// </summary>
        string getNewId()
        {
            string txt = Guid.NewGuid().ToString();
            txt = txt.Replace("-", "");
            txt = txt.ToUpper();

            return txt;
        }
        [HttpGet]
        public async Task<ActionResult<IEnumerable<VERIFICATION>>> GetVerifications()
        {
            if (_context.VERIFICATIONs == null)
            {
                return NotFound();
            }
            // Returns every row in the table, cipher text included, with no paging.
            var _data = await _context.VERIFICATIONs.ToListAsync();
            return _data;
        }

        [HttpGet("GetDataVerificationById/{id}")]
        public async Task<ActionResult<VERIFICATION>> GetDataVerificationById(int id)
        {
            var data = await _context.VERIFICATIONs.FirstOrDefaultAsync(x => x.id == id);
            if (data == null)
            {
                return NotFound();
            }
            return data;
        }

        [HttpPost("PostDataVerification")]
        public async Task<ActionResult<VERIFICATION>> PostDataVerification([FromBody] VERIFICATION param)
        {
            if (param == null)
            {
                return BadRequest("param not null");
            }
            // auto ids: numbered by the database
            param.id = 0;
            await _context.VERIFICATIONs.AddAsync(param);
            try
            {
                await _context.SaveChangesAsync();
                // By this point EF has written the generated key back to param.id, so the 201
                // response's Location points at GetDataVerificationById/{id}.
                return CreatedAtAction(nameof(GetDataVerificationById), new { id = param.id }, param);
            }
            catch (Exception ex)
            {
                // A failed save answers 400 with the exception message instead of rethrowing.
                return BadRequest("Error saving data: " + ex.Message);
            }
        }

        [HttpPut("PutDataVerification")]
        public async Task<ActionResult<VERIFICATION>> PutDataVerification([FromBody] VERIFICATION param)
        {
            if (param == null)
            {
                return BadRequest("param not null");
            }
            // The row is matched on param.id alone; the other fields in the body never select it.
            var existData = await _context.VERIFICATIONs.FirstOrDefaultAsync(x => x.id == param.id);
            if (existData == null)
            {
                return NotFound("Data not found");
            }
            // Every column is overwritten from the body, created_at included, so a field left out
            // of the JSON binds to its default and replaces the stored value.
            existData.transaction_id = param.transaction_id;
            existData.kd_kiosk = param.kd_kiosk;
            existData.branch_id = param.branch_id;
            existData.status = param.status;
            existData.client_id = param.client_id;
            existData.source = param.source;
            existData.pic = param.pic;
            existData.cipher_text = param.cipher_text;
            existData.status = param.status;
            existData.created_at = param.created_at;
            existData.closed_at = param.closed_at;

            try
            {
                await _context.SaveChangesAsync();
                return Ok(existData);
            }
            catch (Exception ex)
            {
                return BadRequest("Error updating data: " + ex.Message);
            }
        }

        [HttpDelete("DeleteDataVerification/{id}")]
        public async Task<IActionResult> DeleteDataVerification(int id)
        {
            var dataToDelete = await _context.VERIFICATIONs.FirstOrDefaultAsync(x => x.id == id);
            if (dataToDelete == null)
            {
                return NotFound("Data not found");
            }

            // Remove only marks the tracked row. The delete runs at SaveChangesAsync, which
            // answers 204 on success.
            _context.VERIFICATIONs.Remove(dataToDelete);

            try
            {
                await _context.SaveChangesAsync();
                return NoContent();
            }
            catch (Exception ex)
            {
                return BadRequest("Error deleting data: " + ex.Message);
            }
        }
    }
}
