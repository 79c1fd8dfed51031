/*
 * Two POST endpoints load print or verification rows from the unit of work, decrypt each row's
 * Base64 cipher_text with AES under a key derived from _options.HasKey, and read the JSON inside
 * into view models with a masked NIK. Both run the same steps in order: fetch rows, decrypt them
 * all through Task.WhenAll, sort newest first, narrow by date window and free-text search in
 * memory, then attach the full kiosk list and return one object. Apart from _options and
 * _unitOfWork, the two methods share no state.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Hubs;
using SignalBroker.Models;
using SignalBroker.Repositories;
using SignalBroker.ViewModels;
using System;
using System.ComponentModel.Design;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Reflection.Metadata;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace SignalBroker.Controllers
{
    public partial class ReportsController : ControllerBase
    {
        /// <summary>
        /// Returns print rows as one unpaged list; BadRequest is returned only when the body is
        /// missing.
        /// </summary>
        [HttpPost]
        [Route("get-by-transaction-cetak")]
        public async Task<IActionResult> GetByTransactionCetak([FromBody] DataTableTransPagingVM param)
        {
            if (param == null)
                return BadRequest(new CommonResponse(false, "Please send param"));

            // Trimmed before conversion to bytes, so whitespace around the configured value does
            // not change the derived key.
            string key = _options.HasKey.Trim();

            // The repository call receives the date range, print type and kiosk code; everything
            // after it works on the returned rows in memory.
            var data = await _unitOfWork.TrCetak.GetDataPrint(param.start_date, param.end_date, param.jenis_print, param.kd_kiosk);

            // Proses dekripsi secara paralel menggunakan Task.WhenAll
            var tasks = data.Select(async g =>
            {
                string decrypt_nama = string.Empty;
                string decrypt_nik = string.Empty;
                string decrypt_jenis_kelamin = string.Empty;
                string decrypt_tempat_lahir = string.Empty;
                string decrypt_tanggal_lahir = string.Empty;

                // Rows without cipher text skip decryption and keep empty strings in the decrypted
                // fields. Rows whose JSON fails to parse end up with nulls there instead.
                if (!string.IsNullOrWhiteSpace(g.cipher_text))
                {
                    byte[] iv = new byte[16];
                    byte[] cipherTextBytes = Convert.FromBase64String(g.cipher_text);
                    byte[] keyBytes = new byte[32];
                    byte[] passwordKey = System.Text.Encoding.UTF8.GetBytes(key);

                    // The key is the first 32 UTF-8 bytes of the configured string, padded with
                    // zero bytes when the string is shorter. A 20-byte string fills bytes 0–19 and
                    // leaves 20–31 zero, and a 40-byte string loses its last 8 bytes; 32 bytes
                    // selects AES-256.
                    Array.Copy(passwordKey, keyBytes, Math.Min(passwordKey.Length, keyBytes.Length));

                    string decryptedJson = string.Empty;

                    using (Aes aes = Aes.Create())
                    {
                        aes.Key = keyBytes;
                        aes.IV = iv;
                        aes.Mode = CipherMode.CBC;
                        aes.Padding = PaddingMode.PKCS7;

                        using (var decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                        using (var ms = new MemoryStream(cipherTextBytes))
                        using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                        using (var reader = new StreamReader(cs))
                        {
                            // Neither the Base64 decoding above nor this decryption is inside a
                            // try/catch. A malformed Base64 string or a failed padding check
                            // throws out of this lambda, faults Task.WhenAll and ends the whole
                            // request.
                            decryptedJson = await reader.ReadToEndAsync();
                        }
                    }

                    QRViewModel decryptedData = null;
                    if (!string.IsNullOrEmpty(decryptedJson))
                    {
                        try
                        {
                            // Only JSON errors are caught, and they are written to the console;
                            // the row is still returned, with its decrypted fields left null.
                            decryptedData = Newtonsoft.Json.JsonConvert.DeserializeObject<QRViewModel>(decryptedJson);
                        }
                        catch (Newtonsoft.Json.JsonException jsonEx)
                        {
                            Console.WriteLine("Error parsing JSON: " + jsonEx.Message);
                        }
                    }

                    decrypt_nama = decryptedData?.nama;
                    // The NIK is cut to its first 11 characters plus four asterisks, so
                    // 1234567890123456 becomes 12345678901****. The search further down matches
                    // against this masked form only.
                    decrypt_nik = decryptedData?.nik != null ? decryptedData.nik.Substring(0, 11) + "****" : null;
                    decrypt_tempat_lahir = decryptedData?.tempat_lahir;
                    decrypt_jenis_kelamin = decryptedData?.jenis_kelamin;
                }

                // cipher_text passes through unchanged. jenis_cetak becomes "" when it is blank or
                // the literal text null in any letter case, and "Ada" for any other value, so the
                // stored value is never returned. created_at_formatted is null when created_at is
                // null.
                return new DetailCetakTransactionViewModel()
                {
                    kd_kiosk = g.kd_kiosk,
                    no_certificate = g.no_certificate,
                    no_blangko = g.no_blangko,
                    cipher_text = g.cipher_text,
                    jenis_cetak = string.IsNullOrWhiteSpace(g.jenis_cetak) || g.jenis_cetak.ToLower() == "null" ? "" : "Ada",
                    nama_pencetak = g.nama_pencetak,
                    source_print = g.source_print,
                    created_at = g.created_at,
                    decrypt_nama = decrypt_nama,
                    decrypt_nik = decrypt_nik,
                    decrypt_jenis_kelamin = decrypt_jenis_kelamin,
                    decrypt_tempat_lahir = decrypt_tempat_lahir,
                    decrypt_tanggal_lahir = decrypt_tanggal_lahir,
                    created_at_formatted = g.created_at?.ToString("dd MMM yyyy HH:mm:ss"),
                };
            });

            // Task.WhenAll keeps the results in the order of data, so this descending sort is what
            // sets the output order; rows with a null created_at sort last.
            var list = (await Task.WhenAll(tasks)).OrderByDescending(o => o.created_at).ToList();

            // The date window is applied again here, in memory, and only when both dates are set.
            // The start is cut to midnight and the end is stretched to 23:59:59.999 of its day, so
            // an end time of 10:00 still includes rows from 22:00 that day. Rows with a null
            // created_at fail both comparisons and are dropped.
            if (param.start_date != default && param.end_date != default)
            {
                DateTime startDate = param.start_date;
                DateTime endDate = param.end_date.Date.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(999);

                list = list.Where(x => x.created_at >= startDate.Date && x.created_at <= endDate).ToList();
            }
            // Search lowercases both sides and keeps a row when any listed field contains the
            // text; null fields never match. Because created_at_formatted is included, text such
            // as a month abbreviation can match rows by their date.
            if (param != null && !string.IsNullOrWhiteSpace(param.search))
            {
                var search = param.search.ToLower();

                list = list
                    .Where(x =>
                        (x.no_certificate?.ToString().ToLower().Contains(search) ?? false) ||
                        (x.no_blangko?.ToString().ToLower().Contains(search) ?? false) ||
                        (x.nama_pencetak?.ToString().ToLower().Contains(search) ?? false) ||
                        (x.source_print?.ToString().ToLower().Contains(search) ?? false) ||
                        (x.jenis_cetak?.ToString().ToLower().Contains(search) ?? false) ||
                        (x.decrypt_nama?.ToString().ToLower().Contains(search) ?? false) ||
                        (x.decrypt_nik?.ToString().ToLower().Contains(search) ?? false) ||
                        (x.created_at_formatted?.ToString().ToLower().Contains(search) ?? false)
                    )
                    .ToList();
            }
            // draw is echoed back as sent, and is 0 when absent.
            string draw = (param?.draw ?? 0).ToString();
            // recordsTotal and recordsFiltered both hold the count after filtering, and data
            // carries the whole filtered list with no page slicing.
            int totRecord = list.Count();
            // The kiosk list is loaded in full on every call, regardless of the kd_kiosk filter,
            // and is returned alongside the rows.
            var kiosk = await _unitOfWork.Kiosk.SelectAllAsync();
            var response = new
            {
                draw = Convert.ToInt32(draw),
                recordsTotal = list.Count(),
                recordsFiltered = totRecord,
                data = list,
                kiosk = kiosk,
            };
            return Ok(response);
        }

        /// <summary>
        /// Runs the same pipeline as GetByTransactionCetak over verification rows from
        /// TrVerif.GetDataVerif, with the same key derivation, NIK masking, date window and error
        /// behaviour.
        /// </summary>
        [HttpPost]
        [Route("get-by-transaction-verif")]
        public async Task<IActionResult> GetByTransactionVerif([FromBody] DataTableTransPagingVM param)
        {
            if (param == null)
                return BadRequest(new CommonResponse(false, "Please send param"));

            string key = _options.HasKey.Trim();

            var data = await _unitOfWork.TrVerif.GetDataVerif(param.start_date, param.end_date, param.jenis_print, param.kd_kiosk);

            // Proses dekripsi secara paralel menggunakan Task.WhenAll
            var tasks = data.Select(async g =>
            {
                string decrypt_nama = string.Empty;
                string decrypt_nik = string.Empty;
                string decrypt_jenis_kelamin = string.Empty;
                string decrypt_tempat_lahir = string.Empty;
                string decrypt_tanggal_lahir = string.Empty;

                if (!string.IsNullOrWhiteSpace(g.cipher_text))
                {
                    byte[] iv = new byte[16];
                    byte[] cipherTextBytes = Convert.FromBase64String(g.cipher_text);
                    byte[] keyBytes = new byte[32];
                    byte[] passwordKey = System.Text.Encoding.UTF8.GetBytes(key);

                    Array.Copy(passwordKey, keyBytes, Math.Min(passwordKey.Length, keyBytes.Length));

                    string decryptedJson = string.Empty;

                    using (Aes aes = Aes.Create())
                    {
                        aes.Key = keyBytes;
                        aes.IV = iv;
                        aes.Mode = CipherMode.CBC;
                        aes.Padding = PaddingMode.PKCS7;

                        using (var decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                        using (var ms = new MemoryStream(cipherTextBytes))
                        using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                        using (var reader = new StreamReader(cs))
                        {
                            decryptedJson = await reader.ReadToEndAsync();
                        }
                    }

                    QRViewModel decryptedData = null;
                    if (!string.IsNullOrEmpty(decryptedJson))
                    {
                        try
                        {
                            decryptedData = Newtonsoft.Json.JsonConvert.DeserializeObject<QRViewModel>(decryptedJson);
                        }
                        catch (Newtonsoft.Json.JsonException jsonEx)
                        {
                            Console.WriteLine("Error parsing JSON: " + jsonEx.Message);
                        }
                    }

                    decrypt_nama = decryptedData?.nama;
                    decrypt_nik = decryptedData?.nik != null ? decryptedData.nik.Substring(0, 11) + "****" : null;
                    decrypt_tempat_lahir = decryptedData?.tempat_lahir;
                    decrypt_jenis_kelamin = decryptedData?.jenis_kelamin;
                }

                // source becomes "" when it is empty or the literal text null in any letter case,
                // and is otherwise kept as stored, unlike jenis_cetak above, which is replaced.
                return new DetailVerifTransactionViewModel()
                {
                    kd_kiosk = g.kd_kiosk,
                    source = string.IsNullOrEmpty(g.source) || g.source.ToLower() == "null" ? "" : g.source,
                    pic = g.pic,
                    cipher_text = g.cipher_text,
                    created_at = g.created_at,
                    decrypt_nama = decrypt_nama,
                    decrypt_nik = decrypt_nik,
                    decrypt_jenis_kelamin = decrypt_jenis_kelamin,
                    decrypt_tempat_lahir = decrypt_tempat_lahir,
                    decrypt_tanggal_lahir = decrypt_tanggal_lahir,
                    created_at_formatted = g.created_at?.ToString("dd MMM yyyy HH:mm:ss"),
                };
            });

            var list = (await Task.WhenAll(tasks)).OrderByDescending(o => o.created_at).ToList();

            if (param.start_date != default && param.end_date != default)
            {
                DateTime startDate = param.start_date;
                DateTime endDate = param.end_date.Date.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(999);

                list = list.Where(x => x.created_at >= startDate.Date && x.created_at <= endDate).ToList();
            }
            if (param != null && !string.IsNullOrWhiteSpace(param.search))
            {
                var search = param.search.ToLower();

                // Search here covers fewer fields: source, pic, decrypted name, formatted date and
                // masked NIK.
                list = list
                    .Where(x =>
                        (x.source?.ToString().ToLower().Contains(search) ?? false) ||
                        (x.pic?.ToString().ToLower().Contains(search) ?? false) ||
                        (x.decrypt_nama?.ToString().ToLower().Contains(search) ?? false) ||
                        (x.created_at_formatted?.ToString().ToLower().Contains(search) ?? false) ||
                        (x.decrypt_nik?.ToString().ToLower().Contains(search) ?? false)
                    )
                    .ToList();
            }
            string draw = (param?.draw ?? 0).ToString();
            int totRecord = list.Count();
            // The same kiosk list, unaffected by the filters, is attached here as well.
            var kiosk = await _unitOfWork.Kiosk.SelectAllAsync();
            var response = new
            {
                draw = Convert.ToInt32(draw),
                recordsTotal = list.Count(),
                recordsFiltered = totRecord,
                data = list,
                kiosk = kiosk,
            };
            return Ok(response);
        }
    }
}
