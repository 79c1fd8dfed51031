/*
 * Serves the print-record endpoints behind a role check: listing, looking up, creating, soft- and
 * hard-deleting, and reporting rows of the PRINTs set. PostPRINT is the main write path: it
 * validates the kiosk and blank, encrypts the holder's identity as AES ciphertext, decrements the
 * kiosk printer's paper count, marks the blank used and then inserts the print row, each step
 * saved separately. The two paging endpoints build the same report: the latest non-deleted print
 * per kiosk and blank number, joined to kiosk details and narrowed by role, type, date and kiosk.
 * Search, sorting and paging then run in memory. Every action shares the injected
 * SignalDataContext, and PostPRINT alone reads the AES key from the bound AppSettings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Npgsql;
using SignalBroker.Models;
using SignalBroker.ViewModels;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Options;
using System.Data;
using Microsoft.AspNetCore.Authorization;

namespace SignalBroker.Controllers
{
    /// <summary>
    /// Only callers in the sa or admin role reach any action here, and routes resolve under
    /// svc/Prints because [controller] drops the Controller suffix.
    /// </summary>
    [Authorize(Roles = "sa, admin")]
    [Route("svc/[controller]")]
    [ApiController]
    public class PrintsController : ControllerBase
    {
        /// <summary>
        /// Request-scoped database context shared by every action, so changes tracked in one action
        /// are written by that action's own SaveChangesAsync calls.
        /// </summary>
        private readonly SignalDataContext _context;
        /// <summary>
        /// Settings captured once from IOptions at construction; PostPRINT reads HasKey from it as
        /// the AES key text.
        /// </summary>
        private readonly AppSettings _options;

        public PrintsController(SignalDataContext context, IOptions<AppSettings> options)
        {
            _context = context;
            _options = options.Value;
        }

        // GET: svc/Prints
        [HttpGet]
        public async Task<ActionResult<IEnumerable<PRINT>>> GetPRINTs()
        {
            // Returns every row, soft-deleted ones included; callers wanting only live rows must
            // filter on is_deleted themselves.
            if (_context.PRINTs == null)
            {
                return NotFound();
            }
            // Loads the whole table in one round trip with no paging.
            return await _context.PRINTs.ToListAsync();
        }

        // GET: svc/Prints/5
        [HttpGet("{id}")]
        public async Task<ActionResult<PRINT>> GetPRINT(int id)
        {
            if (_context.PRINTs == null)
            {
                return NotFound();
            }
            // FindAsync looks up by primary key and may answer from rows already tracked by this
            // context, and it does not check is_deleted, so soft-deleted rows are still returned.
            var pRINT = await _context.PRINTs.FindAsync(id);
           
            if (pRINT == null)
            {
                return NotFound();
            }

            return pRINT;
        }

        // GET: svc/Prints/Sertifikat/{no_certificate}
        [HttpGet("Sertifikat/{no_certificate}")]
        public async Task<ActionResult<PRINT>> GetSertifikat(string no_certificate)
        {
            // Looks up a print by certificate number and ignores rows flagged is_deleted.
            if (_context.PRINTs == null)
            {
                return NotFound();
            }
            // No ordering is applied, so if several live rows share a certificate number, which
            // one comes back is up to the database.
            var pRINT = await _context.PRINTs.Where(m => 
                m.no_certificate == no_certificate && m.is_deleted == false).FirstOrDefaultAsync();

            if (pRINT == null)
            {
                return NotFound();
            }

            return pRINT;
        }

        // POST: svc/Prints
        // To protect from overposting attacks, enable the specific properties you want to bind to, for
        // more details, see https://go.microsoft.com/fwlink/?linkid=2123754.
        [HttpPost]
        public async Task<ActionResult<ResponseMessage>> PostPRINT(PrintViewModel pRINT)
        {
            // Every outcome, success or failure, is returned as a ResponseMessage body, so the
            // HTTP status stays 200 and callers must read code and status instead.
            var responseMessage = new ResponseMessage();

            // When the set is missing, the body still carries code 200 but with status false.
            if (_context.PRINTs == null)
            {
                responseMessage.code = 200;
                responseMessage.status = false;
                responseMessage.message = "Entity set 'SignalDataContext.PRINTs'  is null.";

                return responseMessage;
            }

            //validasi blangko
            var foundBlangko = await _context.PRINTs.Where(m =>
                m.kd_kiosk == pRINT.kd_kiosk && m.no_blangko == pRINT.no_blangko  && m.no_certificate == pRINT.no_certificate && m.is_deleted == false).FirstOrDefaultAsync();
            // A live print with the same kiosk, blank and certificate numbers already exists, so
            // nothing is encrypted or changed and code 500 is returned. The same blank with a
            // different certificate number passes this check.
            if (foundBlangko != null)
            {
                responseMessage.code = 500;
                responseMessage.status = false;
                responseMessage.message = "Blangko sudah pernah di cetak.";

                return responseMessage;
            }

            // The kiosk must exist before any work is done; the printer and blank checks come
            // later, after encryption.
            var kiosk = await _context.KIOSKs.Where(m =>
                m.kd_kiosk == pRINT.kd_kiosk).FirstOrDefaultAsync();

            if (kiosk == null)
            {
                responseMessage.code = 404;
                responseMessage.status = false;
                responseMessage.message = "Kiosk not found";

                return responseMessage;
            }
            //end

            var pencetak = new PencetakViewModel();

            // nama, jenis_kelamin and tempat_lahir must be non-null, because ToUpper is called on
            // each; a null value throws before anything is saved. nik and tanggal_lahir are copied
            // unchanged.
            pencetak.nik = pRINT.nik;
            pencetak.nama = pRINT.nama.ToUpper();
            pencetak.jenis_kelamin = pRINT.jenis_kelamin.ToUpper(); ;
            pencetak.tempat_lahir = pRINT.tempat_lahir.ToUpper();
            pencetak.tanggal_lahir = pRINT.tanggal_lahir;

            // Serializes the upper-cased holder fields to JSON, and that JSON is the plaintext
            // that gets encrypted.
            string jsonString = JsonConvert.SerializeObject(pencetak);


            byte[] cipherText;

            // A new 16-byte array, all zeros as created, sized to the AES block; every call uses
            // these same IV bytes.
            byte[] IV = new byte[16];

            ICryptoTransform encryptor;

            string key;
            // Encrypts with the platform Aes defaults, which are CBC mode with PKCS7 padding, and
            // disposes the algorithm object when done.
            using (Aes aes = Aes.Create())
            {
                // Trimming removes stray whitespace from the configured text, so the key is
                // exactly the remaining characters.
                key = _options.HasKey.Trim();

                // The key is the UTF-8 bytes of the text, so it must come to 16, 24 or 32 bytes;
                // any other length makes this setter throw and the request fails before any data
                // is changed.
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = IV;
                // Creates the transform from the key and IV already set on the algorithm; the
                // stream writes below all go through it.
                encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                // Data flows from StreamWriter into CryptoStream and then into MemoryStream.
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        // Disposing the writer also closes the CryptoStream, which flushes the
                        // final padded block, so the buffer is only complete after this block
                        // ends.
                        using (var sw = new StreamWriter(cs))
                        {
                            sw.Write(jsonString);
                        }

                        // Read only after the writer is disposed; reading earlier would miss the
                        // final block. ToArray still works once the memory stream is closed.
                        cipherText = ms.ToArray();
                    }
                }
            }


            // Base64 turns the ciphertext bytes into text so it fits the string column
            // cipher_text.
            string base64String = Convert.ToBase64String(cipherText);

            //UPDATE PRINTER
            var printer = await _context.PRINTERs.Where(m =>
                m.kd_kiosk == pRINT.kd_kiosk).FirstOrDefaultAsync();

            // Encryption has already run by this point, but nothing has been saved yet, so failing
            // here or at the blank check leaves the database unchanged.
            if (printer == null)
            {
                responseMessage.code = 404;
                responseMessage.status = false;
                responseMessage.message = "Printer not found";

                return responseMessage;
            }
            // Only a blank in status 2 for this kiosk can be used; its kd_blangko must equal the
            // request's no_blangko.
            var blangko = await _context.BLANGKOs.Where(m =>
                m.kd_kiosk == pRINT.kd_kiosk && m.kd_blangko == pRINT.no_blangko && m.status == 2).FirstOrDefaultAsync();

            if (blangko == null)
            {
                responseMessage.code = 404;
                responseMessage.status = false;
                responseMessage.message = "Blangko not found";

                return responseMessage;
            }

            // Each of the three writes that follow is saved on its own, so a failure at a later
            // save leaves the earlier changes stored. For example, the paper count can already be
            // reduced when the blank or print save fails.
            printer.papers_qty = printer.papers_qty - 1;
            await _context.SaveChangesAsync();

            // Moves the blank from status 2 to 3 and records the time and kiosk that used it, so
            // the same blank no longer passes the check above.
            blangko.status = 3;
            blangko.description = "Sudah di gunakan";
            blangko.used_at = DateTime.Now;
            blangko.used_by = pRINT.kd_kiosk;
            await _context.SaveChangesAsync();

            // The new print row copies the printer's name, version, serials and toner levels as
            // they stand at print time.
            PRINT pRINT_ = new PRINT();
            // The transaction id comes from getNewId rather than from the request.
            pRINT_.transaction_id = getNewId();
            pRINT_.kd_kiosk = pRINT.kd_kiosk;
            pRINT_.client_id = pRINT.client_id;
            pRINT_.printer_name = printer.printer_name;
            pRINT_.printer_version = printer.printer_version;
            pRINT_.print_id = pRINT.print_id;
            pRINT_.no_certificate = pRINT.no_certificate;
            pRINT_.no_blangko = pRINT.no_blangko;
            pRINT_.cipher_text = base64String;
            pRINT_.nama_pencetak = pRINT.nama.ToUpper();
            pRINT_.status_pencetak = pRINT.status_pencetak;
            pRINT_.source_print = pRINT.source_print;
            // Taken after the decrement above, so it records the remaining count. For example, a
            // printer holding 50 sheets stores 49 both on the printer and on this row.
            pRINT_.papers_qty = printer.papers_qty;
            pRINT_.sn_black = printer.sn_black;
            pRINT_.toner_black = printer.toner_black;
            pRINT_.sn_cyan = printer.sn_cyan;
            pRINT_.toner_cyan = printer.toner_cyan;
            pRINT_.sn_magenta = printer.sn_magenta;
            pRINT_.toner_magenta = printer.toner_magenta;
            pRINT_.sn_yellow = printer.sn_yellow;
            pRINT_.toner_yellow = printer.toner_yellow;
            // created_at and the blank's used_at both use local server time, not UTC.
            pRINT_.created_at = DateTime.Now;
            pRINT_.jenis_cetak = pRINT.jenis_cetak;
            pRINT_.is_deleted = false;

            // The numeric id is left unset here and is assigned when the row is saved.
            _context.PRINTs.Add(pRINT_);
            await _context.SaveChangesAsync();

            // Reached only when all three saves have succeeded.
            responseMessage.code = 200;
            responseMessage.status = true;
            responseMessage.message = "Creaate Cetak Sertifikat success";

            return responseMessage;
        }

        /// <summary>
        /// Formats a fresh Guid as text, removes the four dashes and upper-cases it, so 36
        /// characters become 32 uppercase hex digits.
        /// </summary>
        private string getNewId()
        {
            string newId = Guid.NewGuid().ToString();

            newId = newId.Replace("-", "");
            newId = newId.ToUpper();

            return newId;
        }

        /// <summary>
        /// Serves a server-side table: it returns draw, two counts and one page of
        /// ReportPrintViewModel rows, and it needs a non-null body with a paging object.
        /// </summary>
        [HttpPost("GetDataPaging")]
        public async Task<IActionResult> GetDataPaging([FromBody] ReportPagingViewModel param)
        {
            try
            {
                if (param == null)
                {
                    return BadRequest("Invalid request.");
                }

                // The user is looked up only to read their role. The query that follows keeps, for
                // each kiosk and blank pair among live rows, the latest created_at, then joins
                // back to PRINTs to get the full row or rows with that timestamp. Two rows sharing
                // that timestamp both come through. The inner join to KIOSKs drops prints whose
                // kiosk code has no kiosk row.
                var user = await _context.USERs.FirstOrDefaultAsync(x => x.user_id == param.user_id);

                // Update query to group data properly
                var query = _context.PRINTs
                    .Where(p => p.is_deleted == false)
                    .GroupBy(p => new { p.kd_kiosk, p.no_blangko })  // Group by kd_kiosk & no_blangko
                    .Select(g => new
                    {
                        g.Key.kd_kiosk,
                        g.Key.no_blangko,
                        LastCreatedAt = g.Max(x => x.created_at) // Ambil created_at terakhir per kombinasi (kd_kiosk, no_blangko)
                    })
                    .Join(
                        _context.PRINTs,
                        latest => new { latest.kd_kiosk, latest.no_blangko, created_at = latest.LastCreatedAt },
                        p => new { p.kd_kiosk, p.no_blangko, p.created_at },
                        (latest, p) => new { p, latest }
                    )
                    .Join(
                        _context.KIOSKs,
                        joined => joined.p.kd_kiosk,  // kiosk_id dari hasil join sebelumnya
                        kiosk => kiosk.kd_kiosk,              // KIOSK_ID dari tabel KIOSK
                        (joined, kiosk) => new
                        {
                            joined.p.no_blangko,
                            joined.p.created_at,
                            joined.p.id,
                            joined.p.transaction_id,
                            joined.p.kd_kiosk,
                            joined.p.client_id,
                            kiosk.province,
                            kiosk.location,
                            kiosk.address,
                            joined.p.print_id,
                            joined.p.no_certificate,
                            joined.p.nama_pencetak,
                            joined.p.source_print,
                            joined.p.jenis_cetak
                        }
                    );

                // The role comparison ignores case, and an engineer sees only kiosks listed for
                // them in ACCESS_GROUP_KIOSKs. An unknown user_id gives a null user, so no
                // restriction applies.
                if(user?.role?.ToLower() == "engineer")
                {
                    var ids = user.user_id;
                    query = query
                     .Where(p => _context.ACCESS_GROUP_KIOSKs
                         .Where(x =>
                             x.user_id == ids)
                         .Select(x => x.kd_kiosk)
                         .Contains(p.kd_kiosk));
                }

                // Counted after the role restriction but before the type, date, kiosk and search
                // filters, and returned as recordsTotal.
                int filteredData = await query.CountAsync();

                // Compares the stored jenis_cetak, not the "Ada" substitute applied later in the
                // projection, ignoring case.
                if (param.jenis_cetak != null)
                {
                    query = query.Where(x => x.jenis_cetak.ToLower() == param.jenis_cetak.ToLower());

                }

                // The date range applies only when both dates are given; a start date alone or an
                // end date alone is ignored. The start is compared with its time as sent.
                if (param.start_date != null)
                {
                    if (param.end_date != null)
                    {
                        // Extends the end to the last second of its day, so an end of 14:30 on
                        // some day becomes 23:59:59 that same day and includes the whole day.
                        var endDates = param.end_date.Value.Date.AddDays(1).AddSeconds(-1);

                        query = query.Where(x =>
                            x.created_at.HasValue && // Periksa apakah CreatedDate memiliki nilai
                            x.created_at.Value >= param.start_date && // Bandingkan dengan StartDate
                            x.created_at.Value <= endDates // Bandingkan dengan EndDate yang telah disesuaikan
                        );
                    }
                }

                // An empty or null kiosk code means all kiosks the role allows.
                if (!string.IsNullOrEmpty(param.kd_kiosk))
                {
                    query = query.Where(x => x.kd_kiosk == param.kd_kiosk);

                }


                // Gives the database query a stable id order; the in-memory sort below orders the
                // rows again.
                query = query.OrderBy(x => x.id);

                // Runs the query here; the search, sorting and paging after this run in memory on
                // the full result list. A blank jenis_cetak or the literal text "null" becomes
                // "Ada", and the date is also formatted as text so that search can match it.
                var report = await query.Select(x => new ReportPrintViewModel
                {
                    id = x.id,

                    transaction_id = x.transaction_id,
                    kd_kiosk = x.kd_kiosk,
                    client_id = x.client_id,
                    province = x.province,
                    location = x.location,
                    address = x.address,
                    created_at = x.created_at,
                    print_id = x.print_id,
                    no_certificate = x.no_certificate,
                    no_blangko = x.no_blangko,
                    nama_pencetak = x.nama_pencetak,
                    source_print = x.source_print,

                    jenis_cetak = string.IsNullOrWhiteSpace(x.jenis_cetak) || x.jenis_cetak.ToLower() == "null"
                            ? "Ada"
                            : x.jenis_cetak,

                    created_at_formatted = x.created_at.HasValue
                            ? x.created_at.Value.ToString("dd MMM yyyy HH:mm:ss")
                            : null

                }).ToListAsync();

                // Search is a case-insensitive substring match across the text columns and the
                // formatted date; the literal "null" sent by the client means no search.
                if (!string.IsNullOrEmpty(param.paging.searchValue) && param.paging.searchValue != "null")
                {
                    string search = param.paging.searchValue.ToLower();
                    report = report.Where(x =>
                        (x.transaction_id ?? "").ToLower().Contains(search) ||
                        (x.no_certificate ?? "").ToLower().Contains(search) || 
                        (x.no_blangko ?? "").ToLower().Contains(search) ||
                        (x.source_print ?? "").ToLower().Contains(search) ||
                        (x.nama_pencetak ?? "").ToLower().Contains(search) ||

                        (x.kd_kiosk ?? "").ToLower().Contains(search) ||
                        (x.province ?? "").ToLower().Contains(search) ||
                        (x.location ?? "").ToLower().Contains(search) ||
                        (x.address ?? "").ToLower().Contains(search) ||
                        (x.jenis_cetak ?? "").ToLower().Contains(search) ||
                        (x.created_at_formatted ?? "").ToLower().Contains(search)).ToList();
                }

                // Counted after every filter, including search, and returned as recordsFiltered.
                int totalRecords = report.Count;

                // Any direction other than "asc", ignoring case, sorts descending.
                bool isAscending = param.paging.sortDirection.ToLower() == "asc";

                //SORTING
                report = param.paging.sortColumn switch
                {
                    "transaction_id" => isAscending ? report.OrderBy(d => d.transaction_id).ToList() : report.OrderByDescending(d => d.transaction_id).ToList(),
                    "no_certificate" => isAscending ? report.OrderBy(d => d.no_certificate).ToList() : report.OrderByDescending(d => d.no_certificate).ToList(),
                    "kd_kiosk" => isAscending ? report.OrderBy(d => d.kd_kiosk).ToList() : report.OrderByDescending(d => d.kd_kiosk).ToList(),
                    "province" => isAscending ? report.OrderBy(d => d.province).ToList() : report.OrderByDescending(d => d.province).ToList(),
                    "location" => isAscending ? report.OrderBy(d => d.location).ToList() : report.OrderByDescending(d => d.location).ToList(),
                    "no_blangko" => isAscending ? report.OrderBy(d => d.no_blangko).ToList() : report.OrderByDescending(d => d.no_blangko).ToList(),
                    "source_print" => isAscending ? report.OrderBy(d => d.source_print).ToList() : report.OrderByDescending(d => d.source_print).ToList(),
                    "nama_pencetak" => isAscending ? report.OrderBy(d => d.nama_pencetak).ToList() : report.OrderByDescending(d => d.nama_pencetak).ToList(),

                    "jenis_cetak" => isAscending ? report.OrderBy(d => d.jenis_cetak).ToList() : report.OrderByDescending(d => d.jenis_cetak).ToList(),
                    "address" => isAscending ? report.OrderBy(d => d.address).ToList() : report.OrderByDescending(d => d.address).ToList(),
                    _ => report.OrderBy(d => d.id).ToList()
                };


                // getAllData true returns every filtered row; otherwise rows are skipped and taken
                // by position. For example, start 20 and length 10 returns the 21st through 30th
                // rows.
                var resultData = param.paging.getAllData.GetValueOrDefault()
                    ? report.ToList()
                    : report.Skip(param.paging.start).Take(param.paging.length).ToList();

                // Anonymous result shaped for a table client; draw is echoed back unchanged so the
                // client can match replies to requests.
                return Ok(new
                {
                    draw = param.paging.draw,
                    recordsTotal = filteredData,
                    recordsFiltered = totalRecords,
                    data = resultData
                });
            }
            catch (Exception ex)
            {
                // Any failure, including a null paging object, is rethrown wrapped with this
                // prefix and the original as inner exception, so it surfaces as an unhandled
                // server error.
                throw new Exception($"Get Data Pnrinting Paging ERR. {ex.Message}", ex);
            }

        }

        /// <summary>
        /// Builds the same report as GetDataPaging with identical filtering, counting, search, sort
        /// and paging; any kiosk narrowing comes only from param.kd_kiosk.
        /// </summary>
        [HttpPost("GetDataPagingByKdKiosk")]
        public async Task<IActionResult> GetDataPagingByKdKiosk([FromBody] ReportPagingViewModel param)
        {
            try
            {
                if (param == null)
                {
                    return BadRequest("Invalid request.");
                }

                var user = await _context.USERs.FirstOrDefaultAsync(x => x.user_id == param.user_id);

                // Update query to group data properly
                var query = _context.PRINTs
                    .Where(p => p.is_deleted == false)
                    .GroupBy(p => new { p.kd_kiosk, p.no_blangko })  // Group by kd_kiosk & no_blangko
                    .Select(g => new
                    {
                        g.Key.kd_kiosk,
                        g.Key.no_blangko,
                        LastCreatedAt = g.Max(x => x.created_at) // Ambil created_at terakhir per kombinasi (kd_kiosk, no_blangko)
                    })
                    .Join(
                        _context.PRINTs,
                        latest => new { latest.kd_kiosk, latest.no_blangko, created_at = latest.LastCreatedAt },
                        p => new { p.kd_kiosk, p.no_blangko, p.created_at },
                        (latest, p) => new { p, latest }
                    )
                    .Join(
                        _context.KIOSKs,
                        joined => joined.p.kd_kiosk,  // kiosk_id dari hasil join sebelumnya
                        kiosk => kiosk.kd_kiosk,              // KIOSK_ID dari tabel KIOSK
                        (joined, kiosk) => new
                        {
                            joined.p.no_blangko,
                            joined.p.created_at,
                            joined.p.id,
                            joined.p.transaction_id,
                            joined.p.kd_kiosk,
                            joined.p.client_id,
                            kiosk.province,
                            kiosk.location,
                            kiosk.address,
                            joined.p.print_id,
                            joined.p.no_certificate,
                            joined.p.nama_pencetak,
                            joined.p.source_print,
                            joined.p.jenis_cetak
                        }
                    );

                if (user?.role?.ToLower() == "engineer")
                {
                    var ids = user.user_id;
                    query = query
                     .Where(p => _context.ACCESS_GROUP_KIOSKs
                         .Where(x =>
                             x.user_id == ids)
                         .Select(x => x.kd_kiosk)
                         .Contains(p.kd_kiosk));
                }

                // Same as in GetDataPaging: counted before the type, date, kiosk and search
                // filters, and returned as recordsTotal.
                int filteredData = await query.CountAsync();

                if (param.jenis_cetak != null)
                {
                    query = query.Where(x => x.jenis_cetak.ToLower() == param.jenis_cetak.ToLower());

                }

                if (param.start_date != null)
                {
                    if (param.end_date != null)
                    {
                        var endDates = param.end_date.Value.Date.AddDays(1).AddSeconds(-1);

                        query = query.Where(x =>
                            x.created_at.HasValue && // Periksa apakah CreatedDate memiliki nilai
                            x.created_at.Value >= param.start_date && // Bandingkan dengan StartDate
                            x.created_at.Value <= endDates // Bandingkan dengan EndDate yang telah disesuaikan
                        );
                    }
                }

                if (!string.IsNullOrEmpty(param.kd_kiosk))
                {
                    query = query.Where(x => x.kd_kiosk == param.kd_kiosk);

                }


                query = query.OrderBy(x => x.id);

                var report = await query.Select(x => new ReportPrintViewModel
                {
                    id = x.id,

                    transaction_id = x.transaction_id,
                    kd_kiosk = x.kd_kiosk,
                    client_id = x.client_id,
                    province = x.province,
                    location = x.location,
                    address = x.address,
                    created_at = x.created_at,
                    print_id = x.print_id,
                    no_certificate = x.no_certificate,
                    no_blangko = x.no_blangko,
                    nama_pencetak = x.nama_pencetak,
                    source_print = x.source_print,

                    jenis_cetak = string.IsNullOrWhiteSpace(x.jenis_cetak) || x.jenis_cetak.ToLower() == "null"
                            ? "Ada"
                            : x.jenis_cetak,

                    created_at_formatted = x.created_at.HasValue
                            ? x.created_at.Value.ToString("dd MMM yyyy HH:mm:ss")
                            : null

                }).ToListAsync();

                if (!string.IsNullOrEmpty(param.paging.searchValue) && param.paging.searchValue != "null")
                {
                    string search = param.paging.searchValue.ToLower();
                    report = report.Where(x =>
                        (x.transaction_id ?? "").ToLower().Contains(search) ||
                        (x.no_certificate ?? "").ToLower().Contains(search) ||
                        (x.no_blangko ?? "").ToLower().Contains(search) ||
                        (x.source_print ?? "").ToLower().Contains(search) ||
                        (x.nama_pencetak ?? "").ToLower().Contains(search) ||

                        (x.kd_kiosk ?? "").ToLower().Contains(search) ||
                        (x.province ?? "").ToLower().Contains(search) ||
                        (x.location ?? "").ToLower().Contains(search) ||
                        (x.address ?? "").ToLower().Contains(search) ||
                        (x.jenis_cetak ?? "").ToLower().Contains(search) ||
                        (x.created_at_formatted ?? "").ToLower().Contains(search)).ToList();
                }

                int totalRecords = report.Count;

                bool isAscending = param.paging.sortDirection.ToLower() == "asc";

                //SORTING
                report = param.paging.sortColumn switch
                {
                    "transaction_id" => isAscending ? report.OrderBy(d => d.transaction_id).ToList() : report.OrderByDescending(d => d.transaction_id).ToList(),
                    "no_certificate" => isAscending ? report.OrderBy(d => d.no_certificate).ToList() : report.OrderByDescending(d => d.no_certificate).ToList(),
                    "kd_kiosk" => isAscending ? report.OrderBy(d => d.kd_kiosk).ToList() : report.OrderByDescending(d => d.kd_kiosk).ToList(),
                    "province" => isAscending ? report.OrderBy(d => d.province).ToList() : report.OrderByDescending(d => d.province).ToList(),
                    "location" => isAscending ? report.OrderBy(d => d.location).ToList() : report.OrderByDescending(d => d.location).ToList(),
                    "no_blangko" => isAscending ? report.OrderBy(d => d.no_blangko).ToList() : report.OrderByDescending(d => d.no_blangko).ToList(),
                    "source_print" => isAscending ? report.OrderBy(d => d.source_print).ToList() : report.OrderByDescending(d => d.source_print).ToList(),
                    "nama_pencetak" => isAscending ? report.OrderBy(d => d.nama_pencetak).ToList() : report.OrderByDescending(d => d.nama_pencetak).ToList(),

                    "jenis_cetak" => isAscending ? report.OrderBy(d => d.jenis_cetak).ToList() : report.OrderByDescending(d => d.jenis_cetak).ToList(),
                    "address" => isAscending ? report.OrderBy(d => d.address).ToList() : report.OrderByDescending(d => d.address).ToList(),
                    _ => report.OrderBy(d => d.id).ToList()
                };


                // Same paging rule as GetDataPaging: either all rows, or start and length by
                // position.
                var resultData = param.paging.getAllData.GetValueOrDefault()
                    ? report.ToList()
                    : report.Skip(param.paging.start).Take(param.paging.length).ToList();

                return Ok(new
                {
                    draw = param.paging.draw,
                    recordsTotal = filteredData,
                    recordsFiltered = totalRecords,
                    data = resultData
                });
            }
            catch (Exception ex)
            {
                throw new Exception($"Get Data Pnrinting Paging ERR. {ex.Message}", ex);
            }

        }

        /// <summary>
        /// Physically removes a row rather than flagging it, and only the first row matching kiosk
        /// and blank, whether or not it is soft-deleted. The result is a bare boolean: false when
        /// nothing matched.
        /// </summary>
        [HttpDelete("DeletedByKdBlangko/{kd_kiosk}/{no_blangko}")]
        public async Task<bool> DeletedByKdBlangko(string kd_kiosk, string no_blangko)
        {
            if (_context.PRINTs == null)
            {
                return false;
            }
            // No ordering is applied, so with several matches the row removed is whichever the
            // database returns first.
            var pRINT = await _context.PRINTs.Where(m => m.kd_kiosk == kd_kiosk && m.no_blangko == no_blangko)
                .FirstOrDefaultAsync();

            if (pRINT == null)
            {
                return false;
            }

            // The removal is saved immediately; any print history for that row is gone, unlike the
            // UpdateDeleted paths.
            _context.PRINTs.Remove(pRINT);
            await _context.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// Physically removes the row with this id, soft-deleted or not, and returns false when the
        /// id does not exist.
        /// </summary>
        [HttpDelete("DeletedById/{id}")]
        public async Task<bool> DeletedById(int id)
        {
            if (_context.PRINTs == null)
            {
                return false;
            }
            var pRINT = await _context.PRINTs.Where(m => m.id == id)
                .FirstOrDefaultAsync();

            if (pRINT == null)
            {
                return false;
            }

            _context.PRINTs.Remove(pRINT);
            await _context.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// The inverse of the usual live filter: only rows with is_deleted set to true.
        /// </summary>
        [HttpGet("GetDeletedPrints")]
        public async Task<ActionResult<IEnumerable<PRINT>>> GetDeletedPrints()
        {
            if (_context.PRINTs == null)
            {
                return NotFound();
            }
            return await _context.PRINTs.Where(m => m.is_deleted == true)
                .ToListAsync();
        }

        /// <summary>
        /// Soft delete: the row stays in the table but drops out of GetSertifikat, the duplicate
        /// check in PostPRINT and the paging reports.
        /// </summary>
        [HttpPut("UpdateDeleted/{id}")]
        public async Task<IActionResult> UpdateDeleted(int id)
        {
            if (_context.PRINTs == null)
            {
                return NotFound("table print context not initialized.");
            }
            var data = await _context.PRINTs.Where(m => m.id == id)
                .FirstOrDefaultAsync();
            if (data == null)
            {
                return NotFound($"Print with ID {id} not found.");
            }

            // Flagging an already deleted row again still returns Ok(true).
            data.is_deleted = true;

            try
            {
                await _context.SaveChangesAsync();
                return Ok(true);
            }
            catch (Exception ex)
            {
                return StatusCode(500, "Internal server error: " + ex.Message);
            }
        }

        /// <summary>
        /// Soft-deletes every row for the kiosk and blank pair, including rows already flagged, and
        /// returns 404 only when no row matches.
        /// </summary>
        [HttpPut("UpdateDeletedKdBlangko/{kd_kiosk}/{kd_blangko}")]
        public async Task<IActionResult> UpdateDeletedKdBlangkod(string kd_kiosk, string kd_blangko)
        {
            if (_context.PRINTs == null)
            {
                return NotFound("table print context not initialized.");
            }
            // The route segment kd_blangko is matched against no_blangko.
            var datas = await _context.PRINTs.Where(m => m.kd_kiosk == kd_kiosk 
                && m.no_blangko == kd_blangko)
                .ToListAsync();
            if (datas.Count == 0)
            {
                return NotFound("Data print not found.");
            }

            try
            {
                // Saves after each row; if a save fails partway, rows already saved stay flagged
                // and the 500 response does not say how many were.
                foreach (var data in datas)
                {
                    data.is_deleted = true;
                    await _context.SaveChangesAsync();
                }
                
                return Ok(true);
            }
            catch (Exception ex)
            {
                return StatusCode(500, "Internal server error: " + ex.Message);
            }
        }


        /// <summary>
        /// Inserts the posted entity as sent, so every field except id is taken from the caller,
        /// with no kiosk, blank or printer checks and no encryption.
        /// </summary>
        [HttpPost("PostDataPrint")]
        public async Task<ActionResult<PRINT>> PostDataPrint([FromBody] PRINT param)
        {
            if (param == null)
            {
                return BadRequest("param not null");
            }

            // auto ids: numbered by the database
            param.id = 0;


            // AddAsync only starts tracking the entity; nothing reaches the database until the
            // save below.
            await _context.PRINTs.AddAsync(param);

            try
            {
                // On success the same object is returned, now carrying the id the database
                // assigned.
                await _context.SaveChangesAsync();
                return param;
            }
            catch (Exception ex)
            {
                return BadRequest("Error saving data: " + ex.Message);
            }
        }

        /// <summary>
        /// Full replace of an existing row found by param.id: every field but id is overwritten, so
        /// fields left out of the body become null or default.
        /// </summary>
        [HttpPut("PutDataPrint")]
        public async Task<ActionResult<PRINT>> PutDataPrint([FromBody] PRINT param)
        {
            if (param == null)
            {
                return BadRequest("param not null");
            }

            // A missing or zero id in the body finds nothing and yields 404.
            var existData = await _context.PRINTs.FirstOrDefaultAsync(x => x.id == param.id);
            if (existData == null)
            {
                return NotFound("Data not found");
            }
            // Fields are copied onto the tracked entity, so the save writes only the columns whose
            // values actually changed.
            existData.transaction_id = param.transaction_id;
            existData.kd_kiosk = param.kd_kiosk;
            existData.client_id = param.client_id;
            existData.printer_name = param.printer_name;
            existData.printer_version = param.printer_version;
            existData.print_id = param.print_id;
            existData.no_certificate = param.no_certificate;
            existData.no_blangko = param.no_blangko;
            existData.cipher_text = param.cipher_text;
            existData.nama_pencetak = param.nama_pencetak;
            existData.status_pencetak = param.status_pencetak;
            existData.source_print = param.source_print;
            existData.papers_qty = param.papers_qty;
            existData.sn_black = param.sn_black;
            existData.toner_black = param.toner_black;
            existData.sn_cyan = param.sn_cyan;
            existData.toner_cyan = param.toner_cyan;
            existData.sn_magenta = param.sn_magenta;
            existData.toner_magenta = param.toner_magenta;
            existData.sn_yellow = param.sn_yellow;
            existData.toner_yellow = param.toner_yellow;
            existData.created_at = param.created_at;
            existData.jenis_cetak = param.jenis_cetak;
            existData.is_deleted = param.is_deleted;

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

        /// <summary>
        /// Looks up by id without checking is_deleted, and returns 404 with no message when nothing
        /// matches.
        /// </summary>
        [HttpGet("GetDataPrintById/{id}")]
        public async Task<ActionResult<PRINT>> GetDataPrintById(int id)
        {
            var query = await _context.PRINTs.FirstOrDefaultAsync(x => x.id == id);

            if (query == null)
            {
                return NotFound();
            }

            return query;
        }


    }
}
