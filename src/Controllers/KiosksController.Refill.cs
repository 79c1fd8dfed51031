/*
 * Records consumable refills and bulk status changes for kiosks, and supplies small helpers for
 * the controller's other parts. Each refill endpoint checks that the kiosk code exists and loads
 * its printer. It then updates the printer's toner or paper state and adds a history row (toner or
 * paper) and, for paper, one blank-form row per code. Every path ends by adding a log entry tied
 * to the kiosk's client id. Each step calls `SaveChangesAsync` on its own, so a failure partway
 * leaves the earlier rows stored. The helpers produce kiosk client ids, hex time-of-day ids and a
 * login probe against the configured external service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using SignalBroker.Hubs;
using SignalBroker.Models;
using SignalBroker.ViewModels;

namespace SignalBroker.Controllers
{
    public partial class KiosksController : ControllerBase
    {
        /// <summary>
        ///  Change status Aktif or Tidak Aktif kiosk
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        /// <response code="200">Submitted successfully</response>
        /// <response code="400">Error message validator</response> 
        [HttpPost("ActiveInactive")]
        public async Task<ActionResult<ResponseMessage>> StatusKiosk(ActiveInactiveVMcs collection)
        {
            var resp = new ResponseMessage();

            // Every kiosk is loaded, then fetched again by code and given the requested status,
            // with one save per kiosk. Any status value is written, but only 0 and 1 go on to add
            // a log entry and send a broadcast. Other values return a response with no fields set.
            var kiosk_list = await _context.KIOSKs.ToListAsync();

            foreach (var item in kiosk_list)
            {
                var kiosk = await _context.KIOSKs.Where(x => x.kd_kiosk == item.kd_kiosk).FirstOrDefaultAsync();
                kiosk.status = collection.status;

                await _context.SaveChangesAsync();
            }


            var log = new LOGGER();
            // The bulk change is logged once under the client id KIOSK ALL, using the caller's
            // remark, before all hub clients are told to refresh every kiosk.
            if (collection.status == 1)
            {
                log.client_id = "KIOSK ALL";
                log.module = "Kiosks Active all";
                log.message = collection.remark;
                log.created_at = DateTime.Now;
                log.created_by = collection.created_by;
                _context.LOGGERs.Add(log);
                await _context.SaveChangesAsync();

                await _hubContext.Clients.All.SendAsync("RefreshDashboard", "All", "Active all kiosk");

                resp.code = 200;
                resp.status = true;
                resp.message = "Active all kiosk";
                return resp;
            }
            else if (collection.status == 0)
            {
                log.client_id = "KIOSK ALL";
                log.module = "Kiosks Inactive all";
                log.message = collection.remark;
                log.created_at = DateTime.Now;
                log.created_by = collection.created_by;
                _context.LOGGERs.Add(log);
                await _context.SaveChangesAsync();

                await _hubContext.Clients.All.SendAsync("RefreshDashboard", "All", "Inactive all kiosk");

                resp.code = 200;
                resp.status = true;
                resp.message = "Inactive all kiosk";
                return resp;
            }

            return resp;
        }

        /// <summary>
        /// Refill Toner Per Printer
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        /// <response code="200">Submitted successfully</response>
        /// <response code="400">Error message validator</response> 
        [HttpPost("RefillToner")]
        public async Task<ActionResult<ResponseMessage>> RefillToner(TONER collection)
        {
            // Swaps one toner cartridge on a kiosk printer and records the swap. Returns code 404
            // in the body for an unknown kiosk. When the kiosk has no printer, the toner history
            // row and the log entry are still written, with no printer name, an empty previous
            // serial and 0 remaining toner.
            ResponseMessage resp = new ResponseMessage();



            var check_kiosk = await _context.KIOSKs.Where(x => x.kd_kiosk == collection.kd_kiosk).FirstOrDefaultAsync();

            if (check_kiosk == null)
            {
                resp.code = 404;
                resp.status = false;
                resp.message = "KD Kiosk not found";
                return resp;
            }

            // These defaults are kept when no printer exists or the color matches none of the four
            // names exactly. The match is case-sensitive, so black changes nothing, while the
            // timestamps and `created_by` are still updated.
            string for_serial_number_before = "";
            int? for_remaining_toner = 0;
            var _check_printer = await _context.PRINTERs.Where(x => x.kd_kiosk == collection.kd_kiosk).FirstOrDefaultAsync();
            if (_check_printer != null)
            {
                if (collection.color == "Black")
                {
                    // The outgoing cartridge's serial and percentage are read before being
                    // overwritten, so the history row can store the before and after values side
                    // by side. The other three colors follow the same order.
                    for_serial_number_before = _check_printer.sn_black!;
                    for_remaining_toner = _check_printer.toner_black;
                    _check_printer.sn_black = collection.serial_number_toner;
                    _check_printer.toner_black = collection.toner_percentage;
                }
                if (collection.color == "Cyan")
                {
                    for_serial_number_before = _check_printer.sn_cyan!;
                    for_remaining_toner = _check_printer.toner_cyan;
                    _check_printer.sn_cyan = collection.serial_number_toner;
                    _check_printer.toner_cyan = collection.toner_percentage;
                }
                if (collection.color == "Magenta")
                {
                    for_serial_number_before = _check_printer.sn_magenta!;
                    for_remaining_toner = _check_printer.toner_magenta;
                    _check_printer.sn_magenta = collection.serial_number_toner;
                    _check_printer.toner_magenta = collection.toner_percentage;
                }
                if (collection.color == "Yellow")
                {
                    for_serial_number_before = _check_printer.sn_yellow!;
                    for_remaining_toner = _check_printer.toner_yellow;
                    _check_printer.sn_yellow = collection.serial_number_toner;
                    _check_printer.toner_yellow = collection.toner_percentage;
                }
                _check_printer.created_at = _check_printer.created_at;
                _check_printer.last_updated_at = _check_printer.updated_at;
                _check_printer.updated_at = DateTime.Now;
                // `created_by` on the printer is overwritten with whoever did this refill.
                _check_printer.created_by = collection.created_by;
                await _context.SaveChangesAsync();
            }



            // The history row takes the printer name from the stored printer but the printer
            // version from the request. The `downtime_id` is passed through unchanged from the
            // caller.
            var toner = new TONER();
            toner.downtime_id = collection.downtime_id;
            toner.kd_kiosk = collection.kd_kiosk;
            toner.printer_name = _check_printer?.printer_name;
            toner.printer_version = collection.printer_version;
            toner.color = collection.color;
            toner.serial_number_before = for_serial_number_before;
            toner.remaining_toner = for_remaining_toner;
            toner.serial_number_toner = collection.serial_number_toner;
            toner.toner_percentage = collection.toner_percentage;
            toner.created_at = DateTime.Now;
            toner.created_by = collection.created_by;
            _context.TONERs.Add(toner);
            await _context.SaveChangesAsync();

            //Save to Log
            var log = new LOGGER();
            log.client_id = check_kiosk.client_id;
            log.module = "Kiosk Toner";
            log.message = "Refill Toner";
            log.created_at = DateTime.Now;
            log.created_by = collection.created_by;
            _context.LOGGERs.Add(log);
            await _context.SaveChangesAsync();

            resp.code = 200;
            resp.status = true;
            resp.message = "Refill Toner success";
            return resp;
        }

        /// <summary>
        /// Refill Paper
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        /// <response code="200">Submitted successfully</response>
        /// <response code="400">Error message validator</response> 
        [HttpPost("RefillPaper")]
        public async Task<ActionResult<ResponseMessage>> RefillPaper(RefillPaperVM collection)
        {
            ResponseMessage resp = new ResponseMessage();


            // Registers a batch of numbered blank forms for a kiosk printer. Returns code 404 in
            // the body for an unknown kiosk. When the kiosk has no printer, only the log entry is
            // written.
            var check_kiosk = await _context.KIOSKs.Where(x => x.kd_kiosk == collection.kd_kiosk).FirstOrDefaultAsync();

            if (check_kiosk == null)
            {
                resp.code = 404;
                resp.status = false;
                resp.message = "KD Kiosk not found";
                return resp;
            }

            var _check_printer = await _context.PRINTERs.Where(x => x.kd_kiosk == collection.kd_kiosk).FirstOrDefaultAsync();
            if (_check_printer != null)
            {
                var paper = new PAPER();
                paper.kd_kiosk = collection.kd_kiosk;
                paper.printer_name = _check_printer.printer_name;
                paper.printer_version = _check_printer.printer_version;
                paper.gramation = collection.gramation;
                // `remaining_paper` records the printer's count from before this refill, because
                // the printer is updated only later in the method.
                paper.remaining_paper = _check_printer.papers_qty;
                paper.amount_added = collection.amount_added;

                // When a full start code is given, its trailing digits are split off as the number
                // and the remaining text becomes the prefix, unless the caller already sent them.
                // For example AB000120 gives prefix AB and number 000120. Without a full code, the
                // code is built by joining prefix and number. The end code is handled the same way
                // below.
                if (collection.start_kd_blangko == null)
                {
                    paper.start_kd_blangko = collection.start_char + collection.start_number;
                }
                else
                {
                    paper.start_kd_blangko = collection.start_kd_blangko;
                    collection.start_char ??= collection.start_kd_blangko.TrimEnd("0123456789".ToCharArray());
                    collection.start_number ??= collection.start_kd_blangko.Substring(collection.start_char.Length);
                }

                if (collection.end_kd_blangko == null)
                {
                    paper.end_kd_blangko = collection.end_char + collection.end_number;
                }
                else
                {
                    paper.end_kd_blangko = collection.end_kd_blangko;
                    collection.end_char ??= collection.end_kd_blangko.TrimEnd("0123456789".ToCharArray());
                    collection.end_number ??= collection.end_kd_blangko.Substring(collection.end_char.Length);
                }

                paper.created_at = DateTime.Now;
                paper.created_by = collection.created_by;
                _context.PAPERs.Add(paper);
                await _context.SaveChangesAsync();

                // The count is inclusive. Start 000120 and end 000129 give 129 - 120 + 1 = 10
                // forms. If either number is not numeric, `int.Parse` throws after the paper
                // history row has already been saved. An end below the start makes the count zero
                // or negative, so no forms are created.
                int start = int.Parse(collection.start_number);
                int end = int.Parse(collection.end_number);
                int qty = end - start + 1;

                // Builds a zero pattern as long as the start number. For example 000120 gives
                // 000000, so 121 formats as 000121 and the original zero padding is kept on every
                // generated code.
                string oDigit = string.Empty;
                for (var i = 0; i < collection.start_number.Length; i++)
                {
                    oDigit += "0";
                }

                for (int i = 0; i < qty; i++)
                {
                    // Each form code is the start prefix plus the padded number, so the end prefix
                    // never appears in generated codes. Every form starts at status 1 with
                    // description New, and each one is saved individually.
                    string for_kd_blangko = collection.start_char + (start + i).ToString(oDigit);

                    var blangko = new BLANGKO();
                    blangko.kd_kiosk = check_kiosk.kd_kiosk;
                    blangko.kd_blangko = for_kd_blangko;
                    blangko.status = 1;
                    blangko.description = "New";
                    blangko.created_at = DateTime.Now;
                    blangko.created_by = collection.created_by;
                    _context.BLANGKOs.Add(blangko);
                    await _context.SaveChangesAsync();
                }


                // The printer's paper count is replaced by the batch size, not added to it, so any
                // earlier remaining paper is no longer counted.
                _check_printer.papers_qty = qty;
                _check_printer.created_at = _check_printer.created_at;
                _check_printer.last_updated_at = _check_printer.updated_at;
                _check_printer.updated_at = DateTime.Now;
                _check_printer.created_by = collection.created_by;
                await _context.SaveChangesAsync();

                //check apakah masih ada blangko
                var kdBlangko = await checkKdBlangko();

            }

            //Save to Log
            var log = new LOGGER();
            // The log entry is written whether or not a printer existed, and it uses the kiosk's
            // client id.
            log.client_id = check_kiosk.client_id;
            log.module = "Kiosk Paper";
            log.message = "Refill Paper";
            log.created_at = DateTime.Now;
            log.created_by = collection.created_by;
            _context.LOGGERs.Add(log);
            await _context.SaveChangesAsync();

            resp.code = 200;
            resp.status = true;
            resp.message = "Refill Paper success";
            return resp;
        }

        /// <summary>
        /// Refill Paper
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        /// <response code="200">Submitted successfully</response>
        /// <response code="400">Error message validator</response> 
        [HttpPost("RefillPaper2")]
        public async Task<ActionResult<ResponseMessage>> RefillPaper2(RefillPaperVM collection)
        {
            ResponseMessage resp = new ResponseMessage();


            var check_kiosk = await _context.KIOSKs.Where(x => x.kd_kiosk == collection.kd_kiosk).FirstOrDefaultAsync();

            if (check_kiosk == null)
            {
                resp.code = 404;
                resp.status = false;
                resp.message = "KD Kiosk not found";
                return resp;
            }

            // Same flow as RefillPaper, except that the whole range arrives in `start_number` as
            // first-last. The end code fields are ignored and no full-code splitting is done.
            var _check_printer = await _context.PRINTERs.Where(x => x.kd_kiosk == collection.kd_kiosk).FirstOrDefaultAsync();
            if (_check_printer != null)
            {
                var paper = new PAPER();
                paper.kd_kiosk = collection.kd_kiosk;
                paper.printer_name = _check_printer.printer_name;
                paper.printer_version = _check_printer.printer_version;
                paper.gramation = collection.gramation;
                paper.remaining_paper = _check_printer.papers_qty;
                paper.amount_added = collection.amount_added;
                paper.created_at = DateTime.Now;
                paper.created_by = collection.created_by;
                _context.PAPERs.Add(paper);
                await _context.SaveChangesAsync();

                // For example 0100-0150 gives start 100 and end 150, so 150 - 100 = 50 and the
                // loop creates 51 forms padded to four digits, 0100 through 0150. Parts after a
                // second dash are ignored. A value without a dash goes to the single-form branch.
                string[] qtyFromNumber = collection.start_number.Split('-');
                if (qtyFromNumber.Length > 1)
                {
                    int start = int.Parse(qtyFromNumber[0]);
                    int end = int.Parse(qtyFromNumber[1]);
                    int qty = end - start;

                    string oDigit = string.Empty;
                    for (var i = 0; i < qtyFromNumber[0].Length; i++)
                    {
                        oDigit += "0";
                    }

                    for (int i = 0; i < qty + 1; i++)
                    {
                        string for_kd_blangko = collection.start_char + (start + i).ToString(oDigit);

                        var blangko = new BLANGKO();
                        blangko.kd_kiosk = check_kiosk.kd_kiosk;
                        blangko.kd_blangko = for_kd_blangko;
                        blangko.status = 1;
                        blangko.description = "New";
                        blangko.created_at = DateTime.Now;
                        blangko.created_by = collection.created_by;
                        _context.BLANGKOs.Add(blangko);
                        await _context.SaveChangesAsync();
                    }

                    // As in RefillPaper, the paper count is replaced with the inclusive range size
                    // instead of being added to.
                    _check_printer.papers_qty = qty + 1;
                    _check_printer.created_at = _check_printer.created_at;
                    _check_printer.last_updated_at = _check_printer.updated_at;
                    _check_printer.updated_at = DateTime.Now;
                    _check_printer.created_by = collection.created_by;
                    await _context.SaveChangesAsync();


                }
                else
                {
                    // Without a range, exactly one form is created from the raw prefix and number,
                    // with no padding, and the paper count becomes 1.
                    string for_kd_blangko = collection.start_char + collection.start_number;

                    var blangko = new BLANGKO();
                    blangko.kd_kiosk = check_kiosk.kd_kiosk;
                    blangko.kd_blangko = for_kd_blangko;
                    blangko.status = 1;
                    blangko.description = "New";
                    blangko.created_at = DateTime.Now;
                    blangko.created_by = collection.created_by;
                    _context.BLANGKOs.Add(blangko);
                    await _context.SaveChangesAsync();

                    _check_printer.papers_qty = 1;
                    _check_printer.created_at = _check_printer.created_at;
                    _check_printer.last_updated_at = _check_printer.updated_at;
                    _check_printer.updated_at = DateTime.Now;
                    _check_printer.created_by = collection.created_by;
                    await _context.SaveChangesAsync();
                }



            }

            //Save to Log
            var log = new LOGGER();
            log.client_id = check_kiosk.client_id;
            log.module = "Kiosk Paper";
            log.message = "Refill Paper";
            log.created_at = DateTime.Now;
            log.created_by = collection.created_by;
            _context.LOGGERs.Add(log);
            await _context.SaveChangesAsync();

            resp.code = 200;
            resp.status = true;
            resp.message = "Refill Paper success";
            return resp;
        }

        /// <summary>
        /// Refill Paper 1 single
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        /// <response code="200">Submitted successfully</response>
        /// <response code="400">Error message validator</response> 
        [HttpPost("RefillPaperSingle")]
        public async Task<ActionResult<ResponseMessage>> RefillPaperSingle(RefillPaperVM collection)
        {
            ResponseMessage resp = new ResponseMessage();


            var check_kiosk = await _context.KIOSKs.Where(x => x.kd_kiosk == collection.kd_kiosk).FirstOrDefaultAsync();

            if (check_kiosk == null)
            {
                resp.code = 404;
                resp.status = false;
                resp.message = "KD Kiosk not found";
                return resp;
            }

            // Adds one form that is already available at status 2 (Tersedia), instead of a New
            // batch, and raises the printer's paper count by one instead of replacing it.
            var _check_printer = await _context.PRINTERs.Where(x => x.kd_kiosk == collection.kd_kiosk).FirstOrDefaultAsync();
            if (_check_printer != null)
            {

                try
                {
                    var paper = new PAPER();
                    paper.kd_kiosk = collection.kd_kiosk;
                    paper.printer_name = _check_printer.printer_name;
                    paper.printer_version = _check_printer.printer_version;
                    paper.gramation = collection.gramation;
                    paper.remaining_paper = _check_printer.papers_qty;
                    paper.amount_added = 1;
                    paper.created_at = DateTime.Now;
                    paper.created_by = collection.created_by;
                    _context.PAPERs.Add(paper);
                    await _context.SaveChangesAsync();
                }
                catch (Exception)
                {
                    throw;
                }



                // The next sequence is one past the highest seq among this kiosk's status-2 forms,
                // or 0 when there are none. For example a highest seq of 7 gives 8. Two concurrent
                // calls can read the same maximum.
                var last_seq = await _context.BLANGKOs.Where(x => x.kd_kiosk == collection.kd_kiosk && x.status == 2).OrderByDescending(x => x.seq).FirstOrDefaultAsync();

                int? seq_last_updated = 0;
                {
                    if (last_seq != null)
                    {
                        seq_last_updated = last_seq.seq + 1;
                    }
                }

                var blangko = new BLANGKO();
                blangko.seq = seq_last_updated;
                blangko.kd_kiosk = check_kiosk.kd_kiosk;
                // `start_number` is stored as the whole form code, with no prefix added and no
                // padding.
                blangko.kd_blangko = collection.start_number;
                blangko.status = 2;
                blangko.description = "Tersedia";
                blangko.created_at = DateTime.Now;
                blangko.created_by = collection.created_by;
                _context.BLANGKOs.Add(blangko);
                await _context.SaveChangesAsync();

                // If `papers_qty` is null, the nullable addition yields null, so the count stays
                // null.
                _check_printer.papers_qty = _check_printer.papers_qty + 1;
                _check_printer.created_at = _check_printer.created_at;
                _check_printer.last_updated_at = _check_printer.updated_at;
                _check_printer.updated_at = DateTime.Now;
                _check_printer.created_by = collection.created_by;
                await _context.SaveChangesAsync();



            }

            //Save to Log
            var log = new LOGGER();
            log.client_id = check_kiosk.client_id;
            log.module = "Kiosk Paper";
            log.message = "Refill Paper";
            log.created_at = DateTime.Now;
            log.created_by = collection.created_by;
            _context.LOGGERs.Add(log);
            await _context.SaveChangesAsync();

            resp.code = 200;
            resp.status = true;
            resp.message = "Refill Paper success";
            return resp;
        }

        /// <summary>
        /// Checks that a kiosk with this id exists. The null-conditional access together with
        /// `GetValueOrDefault` yields false when the kiosk set itself is null, instead of throwing.
        /// </summary>
        private bool KIOSKExists(int id)
        {
            return (_context.KIOSKs?.Any(e => e.id == id)).GetValueOrDefault();
        }


        /// <summary>
        /// Produces the kiosk client id: a new GUID with dashes removed and letters uppercased,
        /// always 32 hexadecimal characters.
        /// </summary>
        private static string getNewId()
        {
            string uniqueId = Guid.NewGuid().ToString();

            uniqueId = uniqueId.Replace("-", "");
            uniqueId = uniqueId.ToUpper();
            return uniqueId;
        }

        /// <summary>
        /// Returns the time elapsed since local midnight, in ticks, as uppercase hex. One second
        /// after midnight is 10,000,000 ticks, which is 989680. The clock is read more than once,
        /// so the midnight base and the current time come from separate reads.
        /// </summary>
        private string getDowntimeId()
        {
            long startOfToday;
            DateTime now = DateTime.Now;
            int year = now.Year, month = now.Month;
            now = DateTime.Now;
            now = new DateTime(year, month, now.Day);
            startOfToday = now.Ticks;
            now = DateTime.Now;
            long timeSpan = now.Ticks - startOfToday;
            string hex = timeSpan.ToString("x").ToUpper();
            return hex;
        }

        /// <summary>
        /// Counts nothing itself: it loads every status-1 form across all kiosks, then tries to log
        /// in to the configured external service. It returns true only when the login call
        /// succeeds. A non-success status or any exception, including an invalid base URL, returns
        /// false.
        /// </summary>
        private async Task<bool> checkKdBlangko()
        {
            var blangkoSisa = await _context.BLANGKOs.Where(m => m.status == 1).ToListAsync();

            var veldaviaUrl = _options.VeldaviaUrl;
            var veldaviaUsername = _options.VeldaviaUsername;
            var veldaviaPassword = _options.VeldaviaPassword;
            try
            {
                var obj = new RespLoginVeldavia();
                var keyValuePairs = new Dictionary<string, string>
                {
                    { "username", veldaviaUsername },
                    { "password", veldaviaPassword }
                };

                // The credentials are sent as a form-urlencoded body with username and password
                // fields.
                var httpContent = new FormUrlEncodedContent(keyValuePairs);


                var handler = new HttpClientHandler();
                using (var client = new HttpClient(handler))
                {

                    client.BaseAddress = new Uri(veldaviaUrl);
                    client.DefaultRequestHeaders.Clear();
                    // `Auth/Login` is resolved against the configured base address using standard
                    // `Uri` rules, so whether the base path is kept depends on its trailing slash.
                    var response = await client.PostAsync("Auth/Login", httpContent);

                    if (response.IsSuccessStatusCode)
                    {
                        // On success the response body is read and deserialized into the login
                        // response type.
                        var responseString = response.Content.ReadAsStringAsync().Result;
                        obj = JsonConvert.DeserializeObject<RespLoginVeldavia>(responseString);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }


            return true;
        }
    }
}
