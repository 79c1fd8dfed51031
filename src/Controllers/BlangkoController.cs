/*
 * Serves HTTP endpoints for blank-form records (BLANGKO) that belong to kiosks, reading and saving
 * them through SignalDataContext with EF Core. The status field drives the flow: GetList and
 * PostCheck treat status 2 as available. EditBlangko and UpdateBlangko change a row, then close
 * the gap it leaves in the kiosk's seq order of status-2 rows, and EditBlangko also takes one
 * sheet off the kiosk printer's paper count. CheckBlangko and CheckBlangkoByKiosk reject a code
 * already stored, otherwise log in to a remote API configured in AppSettings and ask it about the
 * code with the returned bearer token. The remaining actions serve a paged data table and plain
 * CRUD by id.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using SignalBroker.Models;
using SignalBroker.ViewModels;
using System.Net.Http.Headers;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Configuration;
using System;

namespace SignalBroker.Controllers
{
    /// <summary>
    /// The [controller] token resolves to "Blangko", so every action sits under svc/Blangko;
    /// [ApiController] makes model-binding failures answer 400 before an action body runs.
    /// </summary>
    [Route("svc/[controller]")]
    [ApiController]
    public class BlangkoController : ControllerBase
    {
        /// <summary>
        /// Every action reads and writes through this context; tracked entity changes reach the
        /// database only when SaveChangesAsync is awaited.
        /// </summary>
        private readonly SignalDataContext _context;
        /// <summary>
        /// Read once from IOptions at construction; supplies the remote API base URL and the login
        /// values used by the two remote check actions.
        /// </summary>
        private readonly AppSettings _options;

        public BlangkoController(SignalDataContext context, IOptions<AppSettings> options)
        {
            _context = context;
            _options = options.Value;
        }

        /// <summary>
        /// Returns 404 only when the kiosk row itself is missing; a known kiosk with no status-2
        /// blanks gets an empty list.
        /// </summary>
        [HttpGet("GetList/{kd_kiosk}")]
        public async Task<ActionResult<List<ResponBlangkoVm>>> GetList(string kd_kiosk)
        {
            KIOSK? data = await _context.KIOSKs.Where(m => m.kd_kiosk == kd_kiosk).FirstOrDefaultAsync();
            if (data == null)
            {
                return NotFound();
            }
            // Only status-2 rows are listed, ordered by seq, so the order here is the order that
            // UpdateSeqBlangko sets and the edit actions renumber.
            List<BLANGKO> dataBlangko = await _context.BLANGKOs.Where(m => m.kd_kiosk == kd_kiosk && m.status == 2).OrderBy(x => x.seq).ToListAsync();
            List<ResponBlangkoVm> list = new List<ResponBlangkoVm>();
            foreach(BLANGKO item in dataBlangko)
            {
                list.Add(
                    new ResponBlangkoVm()
                    {
                        id = item.id,
                        kd_kiosk = item.kd_kiosk,
                        kd_blangko = item.kd_blangko,
                        status = item.status,
                        description = item.description,
                    });
            }
            return list;
        }

        /// <summary>
        /// Checks run in a fixed order: kiosk, printer, paper count, then the blank, and the first
        /// failure wins. Every outcome returns HTTP 200; the code field inside the body carries
        /// 404, 200 or 500, and status is true only for an available blank.
        /// </summary>
        [HttpPost("Check")]
        public async Task<ActionResult<ResponseMessage>> PostCheck(CheckBlangkoWm collection)
        {
            ResponseMessage respon = new ResponseMessage();
            KIOSK? kiosk = await _context.KIOSKs.Where(m => m.kd_kiosk == collection.kd_kiosk).FirstOrDefaultAsync();

            if (kiosk == null) {
                respon.code = 404;
                respon.status = false;
                respon.message = "Kiosk notfound";
                return respon;
            }

            // Uses the first printer row found for the kiosk; if a kiosk has several printers,
            // which one is taken depends on database order.
            PRINTER? printer = await _context.PRINTERs.Where(m => m.kd_kiosk == collection.kd_kiosk).FirstOrDefaultAsync();
            if (printer == null) {
                respon.code = 404;
                respon.status = false;
                respon.message = "Printer notfound";
                return respon;
            }

            // Less than 1 covers both zero and any negative count.
            if (printer.papers_qty < 1)
            {
                respon.code = 404;
                respon.status = false;
                respon.message = "Paper empety";
                return respon;
            }

            // The code must match together with the kiosk, so a code stored under another kiosk is
            // reported as not found here.
            BLANGKO? data = await _context.BLANGKOs.Where(m => m.kd_kiosk == collection.kd_kiosk && m.kd_blangko == collection.kd_blangko).FirstOrDefaultAsync();
            if (data == null)
            {
                respon.code = 404;
                respon.status = false;
                respon.message = "Blangko not found";

                return respon;
            }

            // Status 1, 2 and 3 map to not registered, available and already used, and only 2
            // gives status true.
            if (data.status == 1)
            {
                respon.code = 200;
                respon.status = false;
                respon.message = "Blangko not register";
                return respon;
            }

            if (data.status == 2)
            {
                respon.code = 200;
                respon.status = true;
                respon.message = "Blangko available";
                return respon;
            }

            if (data.status == 3)
            {
                respon.code = 200;
                respon.status = false;
                respon.message = "Blangko already used";
                return respon;
            }

            // Any other status, including the 4 that EditBlangko writes, falls through to this
            // body code 500.
            respon.code = 500;
            respon.status = false;
            respon.message = "Error";
            return respon;
        }

        [HttpGet("CheckBlangko/{kd_blangko}")]
        public async Task<ActionResult<ResponseMessage>> CheckBlangko(string kd_blangko)
        {
            // RespBlangko is what is returned; ResponseMessage in the signature is not built here.
            RespLoginVeldavia loginSession = new RespLoginVeldavia();
            RespBlangko Blangko = new RespBlangko();
            List<RespBlangko> result = new List<RespBlangko>();

            // Searches across all kiosks, so any stored row with this code blocks the request
            // whatever its status or kiosk.
            var checkDB = await _context.BLANGKOs.Where(m => m.kd_blangko == kd_blangko).FirstOrDefaultAsync();
            if (checkDB != null)
            {
                Blangko.kodeBlanko = kd_blangko;
                Blangko.status = false;
                Blangko.message = "Kode blangko sudah di input pada KIOSK : " + checkDB.kd_kiosk;
                return Ok(Blangko);
            }

            string apiUrl = _options.VeldaviaUrl;
            string username = _options.VeldaviaUsername;
            string password = _options.VeldaviaPassword;
            // Stays empty unless login succeeds; when it stays empty the second call is skipped
            // and the returned RespBlangko has only the kodeBlanko-free defaults it was built
            // with.
            string accessToken = "";


            var handler = new HttpClientHandler();

                using (var httpClient = new HttpClient(handler)) {
                    // The login is sent as a form-urlencoded body with the username and password
                    // from settings.
                    var param = new List<KeyValuePair<string, string>> {
                        new KeyValuePair<string, string>("username", username),
                        new KeyValuePair<string, string>("password", password)
                    };
                    httpClient.BaseAddress = new Uri(apiUrl);
                    httpClient.DefaultRequestHeaders.Clear();
                    HttpContent content = new FormUrlEncodedContent(param);
                    // The relative path is resolved against BaseAddress by standard Uri rules, so
                    // a base URL without a trailing slash loses its last path segment.
                    using (var sendpost = await httpClient.PostAsync("Auth/Login", content)) {

                        // PostAsync does not throw for error status codes, so a rejected login
                        // only leaves accessToken empty; network failures do throw and propagate
                        // out of the action.
                        if (sendpost.IsSuccessStatusCode)
                        {
                            string respons = sendpost.Content.ReadAsStringAsync().Result;
                            loginSession = JsonConvert.DeserializeObject<RespLoginVeldavia>(respons);
                            // Reads data.token.accessToken directly, so the login reply must carry
                            // that whole chain.
                            accessToken = loginSession.data.token.accessToken;

                        }
                    
                    }
                }

            if (accessToken != "")
            {
                // The code is wrapped in a one-element array, so the JSON body is an array holding
                // one string.
                string[] ids = { kd_blangko };
                var handler2 = new HttpClientHandler();
                using (var httpClient = new HttpClient(handler2))
                {

                    httpClient.BaseAddress = new Uri(apiUrl);
                    string jsonString = JsonConvert.SerializeObject(ids);
                    // The content type is set on the content, while Accept and the bearer
                    // Authorization header go on the client defaults after Clear.
                    HttpContent content = new StringContent(jsonString);
                    httpClient.DefaultRequestHeaders.Clear();
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
                    using (var postblangko = await httpClient.PostAsync("Kiosk/CekKodeBlanko", content))
                    {

                        if (postblangko.IsSuccessStatusCode)
                        {
                            string restblangko = postblangko.Content.ReadAsStringAsync().Result;

                            result = JsonConvert.DeserializeObject<List<RespBlangko>>(restblangko);
                            // Each element overwrites the same Blangko, so with several elements
                            // the last one decides the reply; an empty array leaves the defaults
                            // untouched.
                            foreach (var obj in result)
                            {
                                Blangko.kodeBlanko = obj.kodeBlanko;
                                Blangko.status = obj.status;
                                if (obj.status)
                                {
                                    Blangko.message = "Kode blangko tersedia.";
                                } else
                                {
                                    Blangko.message = "Kode blangko tidak tersedia!";
                                }
                            }
                        }
                    }
                }

            }

            return Ok(Blangko);
        }

        /// <summary>
        /// Same flow as CheckBlangko, with two differences: the code and kiosk come from the posted
        /// body, and the remote login uses the kiosk code as username.
        /// </summary>
        [HttpPost("CheckBlangkoByKiosk")]
        public async Task<ActionResult<ResponseMessage>> CheckBlangkoByKiosk(CheckBlangkoWm content)
        {
            RespLoginVeldavia loginSession = new RespLoginVeldavia();
            RespBlangko Blangko = new RespBlangko();
            List<RespBlangko> result = new List<RespBlangko>();

            // Like CheckBlangko, this matches the code across all kiosks, not only the posted
            // kd_kiosk.
            var checkDB = await _context.BLANGKOs.Where(m => m.kd_blangko == content.kd_blangko).FirstOrDefaultAsync();
            if (checkDB != null)
            {
                Blangko.kodeBlanko = content.kd_blangko;
                Blangko.status = false;
                Blangko.message = "Kode blangko sudah di input pada KIOSK : " + checkDB.kd_kiosk;
                return Ok(Blangko);
            }

            string apiUrl = _options.VeldaviaUrl;
            // The username is the posted kiosk code; only the password comes from settings.
            string username = content.kd_kiosk; //pakai kode kiosk
            string password = _options.VeldaviaPassword;
            string accessToken = "";


            var handler = new HttpClientHandler();

            using (var httpClient = new HttpClient(handler))
            {
                var param = new List<KeyValuePair<string, string>> {
                        new KeyValuePair<string, string>("username", username),
                        new KeyValuePair<string, string>("password", password)
                    };
                httpClient.BaseAddress = new Uri(apiUrl);
                httpClient.DefaultRequestHeaders.Clear();
                HttpContent content2 = new FormUrlEncodedContent(param);
                using (var sendpost = await httpClient.PostAsync("Auth/Login", content2))
                {

                    if (sendpost.IsSuccessStatusCode)
                    {
                        string respons = sendpost.Content.ReadAsStringAsync().Result;
                        loginSession = JsonConvert.DeserializeObject<RespLoginVeldavia>(respons);
                        accessToken = loginSession.data.token.accessToken;

                    }

                }
            }

            if (accessToken != "")
            {
                // Sends a one-element JSON array with the posted code, the same body shape as
                // CheckBlangko.
                string[] ids = { content.kd_blangko };
                var handler2 = new HttpClientHandler();
                using (var httpClient = new HttpClient(handler2))
                {

                    httpClient.BaseAddress = new Uri(apiUrl);
                    string jsonString = JsonConvert.SerializeObject(ids);
                    HttpContent con = new StringContent(jsonString);
                    httpClient.DefaultRequestHeaders.Clear();
                    con.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
                    using (var postblangko = await httpClient.PostAsync("Kiosk/CekKodeBlanko", con))
                    {

                        if (postblangko.IsSuccessStatusCode)
                        {
                            string restblangko = postblangko.Content.ReadAsStringAsync().Result;

                            result = JsonConvert.DeserializeObject<List<RespBlangko>>(restblangko);
                            // As in CheckBlangko, the last returned element decides kodeBlanko,
                            // status and the message.
                            foreach (var obj in result)
                            {
                                Blangko.kodeBlanko = obj.kodeBlanko;
                                Blangko.status = obj.status;
                                if (obj.status)
                                {
                                    Blangko.message = "Kode blangko tersedia.";
                                }
                                else
                                {
                                    Blangko.message = "Kode blangko tidak tersedia!";
                                }
                            }
                        }
                    }
                }

            }

            return Ok(Blangko);
        }

        /// <summary>
        /// Marks one blank as status 4 and records who used it and when. Afterwards it shifts the
        /// later available blanks of the kiosk up one seq, and it takes one sheet off that kiosk's
        /// printer.
        /// </summary>
        [HttpPost("Edit/{id}")]
        public async Task<IActionResult> EditBlangko(int id, BLANGKO bLANGKO)
        {
            // The route id and body id must agree, otherwise 400 before any lookup.
            if (id != bLANGKO.id)
            {
                return BadRequest();
            }

            // Id, kiosk and code must all match the stored row, so a body with a wrong kiosk or
            // code gets 404 even for an existing id.
            BLANGKO? checkeddata = await _context.BLANGKOs.Where(m => m.id == id && m.kd_kiosk == bLANGKO.kd_kiosk && m.kd_blangko == bLANGKO.kd_blangko ).FirstOrDefaultAsync();
            if (checkeddata == null)
            {
                return NotFound();
            }

            try
            {
                checkeddata.description = bLANGKO.description;
                // Status 4 appears as the fourth label in GetDataPaging; PostCheck answers it with
                // body code 500.
                checkeddata.status = 4;
                checkeddata.used_at = DateTime.Now;
                // used_by and updated_by both take the request's updated_by.
                checkeddata.used_by = bLANGKO.updated_by;
                checkeddata.updated_at = DateTime.Now;
                checkeddata.updated_by = bLANGKO.updated_by;
                await _context.SaveChangesAsync();

                if (checkeddata != null)
                {
                    // Gap closing: with available seqs 3, 4, 5 and the edited row at seq 3, rows 4
                    // and 5 become 3 and 4. Only status-2 rows of the same kiosk with a higher seq
                    // move. A null seq matches nothing, so nothing moves.
                    int? seqDeleted = checkeddata.seq;
                    List<BLANGKO> newSeqBlangko = await _context.BLANGKOs.Where(m => m.seq > seqDeleted && m.kd_kiosk == bLANGKO.kd_kiosk && m.status == 2 ).OrderBy(m=> m.seq).ToListAsync();
                    foreach(BLANGKO item in newSeqBlangko)
                    {
                        item.seq = item.seq - 1;
                    }
                    await _context.SaveChangesAsync();
                }

                // A kiosk without a printer row skips the decrement. Each SaveChangesAsync commits
                // on its own, so if a later save fails the earlier status change and renumbering
                // stay stored.
                PRINTER printer = await _context.PRINTERs.Where(m => m.kd_kiosk == bLANGKO.kd_kiosk).FirstOrDefaultAsync();
                if (printer != null) printer.papers_qty = printer.papers_qty - 1;
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure returns 404 if the row has vanished meanwhile; otherwise
                // it is rethrown unchanged.
                if (!BLANGKOExists(id))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return NoContent();
        }

        /// <summary>
        /// Runs a synchronous query; a null BLANGKOs set yields false through GetValueOrDefault.
        /// </summary>
        private bool BLANGKOExists(int id)
        {
            return (_context.BLANGKOs?.Any(e => e.id == id)).GetValueOrDefault();
        }

        /// <summary>
        /// Builds a server-side data table reply for one kiosk. All its rows are loaded, then
        /// search, sort and paging run in memory on the list. The reply carries the echoed draw,
        /// the total and filtered counts, and the page of rows.
        /// </summary>
        [HttpGet("GetDataPaging/{kd_kiosk}")]
        public async Task<IActionResult> GetDataPaging([FromQuery] DataTablePagingViewModel param, string kd_kiosk)
        {
            if (param == null)
            {
                return BadRequest("Param should not be empty");
            }

            if (kd_kiosk == null)
            {
                return BadRequest("Kode Kiosk should not be empty");
            }
            // Status codes 1 to 4 become text labels, and any other value becomes an empty string,
            // so search and sort see the label, not the number.
            var data = _context.BLANGKOs.Where(x => x.kd_kiosk == kd_kiosk).Select(x => new BlangkoViewModel()
            {
                id = x.id,
                kd_kiosk = x.kd_kiosk,
                kd_blangko = x.kd_blangko,
                status_text = x.status == 1 ? "Belum Terdaftar" :
                          x.status == 2 ? "Tersedia" :
                          x.status == 3 ? "Terpakai" :
                          x.status == 4 ? "Dibatalkan" :
                          ""
            }).ToList();

            // Counted before search, so recordsTotal is every row of the kiosk.
            int recordsTotal = data.Count();            
            int recordsFiltered;
            List<BlangkoViewModel> filterData;


            // Search  
            if (param.searchValue != "null") //kalau searchbox diisi 
            {
                // The search runs unless searchValue is the literal text "null". It matches
                // case-insensitively as a substring in kd_kiosk, kd_blangko or status_text; for
                // example "ters" finds rows labelled "Tersedia".
                string search = param.searchValue.ToLower();
                data = data.Where(x => x.kd_kiosk?.ToString()?.ToLower().Contains(search) == true
                || x.kd_blangko?.ToString()?.ToLower().Contains(search) == true
                || x.status_text?.ToString()?.ToLower().Contains(search) == true
                ).ToList();
            }

            // Counted after search and before paging, so it is the number of matches across all
            // pages.
            recordsFiltered = data.Count();

            #region sorting

            if (!string.IsNullOrEmpty(param.sortColumn))// kalau salah satu kolom di klik untuk sorting
            {
                // Any direction other than "asc" in any casing sorts descending.
                bool isAsc = param.sortDirection.ToLower() == "asc" ? true : false;

                switch (param.sortColumn)
                {
                    case "kd_kiosk":
                        data = isAsc ? data.OrderBy(d => d.kd_kiosk).ToList() : data.OrderByDescending(d => d.kd_kiosk).ToList();
                        break;
                    case "kd_blangko":
                        data = isAsc ? data.OrderBy(d => d.kd_blangko).ToList() : data.OrderByDescending(d => d.kd_blangko).ToList();
                        break;
                    case "status_text":
                        data = isAsc ? data.OrderBy(d => d.status_text).ToList() : data.OrderByDescending(d => d.status_text).ToList();
                        break;
                    // An unknown column name sorts by id ascending and ignores the direction.
                    default:
                        data = data.OrderBy(d => d.id).ToList();
                        break;
                };

            }


            #endregion

            #region paging
            // getAllData returns every filtered row and skips start and length.
            if (param.getAllData == true)
            {
                filterData = data.ToList();
            }
            else
            {
                // With start 10 and length 10 this returns the 11th to 20th filtered rows; a start
                // past the end gives an empty page.
                filterData = data.Skip(param.start).Take(param.length).ToList();
            }

            var obj = new
            {
                draw = param.draw,
                recordsTotal = recordsTotal,
                recordsFiltered = recordsFiltered,
                data = filterData
            };
            #endregion

            return Ok(obj);
        }

        /// <summary>
        /// Sets seq for each listed code within the posted kiosk; codes with no stored row are
        /// skipped silently. The save runs after every item, so a failure midway keeps the earlier
        /// items saved.
        /// </summary>
        [HttpPost("UpdateSeqBlangko")]
        public async Task<ActionResult<ResponseMessage>> UpdateSeqBlangko(UpdateSeqViewModel collection)
        {
            ResponseMessage respon = new ResponseMessage();

            foreach(var item in collection.data_blangko)
            {
                BLANGKO? dataBlangko = await _context.BLANGKOs.Where(x => x.kd_kiosk == collection.kd_kiosk && x.kd_blangko == item.kd_blangko).FirstOrDefaultAsync();

                if (dataBlangko != null)
                {
                    dataBlangko.seq = item.seq;
                    dataBlangko.updated_at = DateTime.Now;
                }

                await _context.SaveChangesAsync();
            }
            respon.code = 200;
            respon.status = false;
            respon.message = "Seq Blangko updated";
            return respon;
        }

        /// <summary>
        /// Returns every row of every kiosk without paging.
        /// </summary>
        [HttpGet]
        public async Task<ActionResult<IEnumerable<BLANGKO>>> GetAllData()
        {
          if (_context.BLANGKOs == null)
          {
              return NotFound();
          }
            return await _context.BLANGKOs.ToListAsync();
        }

        /// <summary>
        /// Matches the code across all kiosks and returns the first row found.
        /// </summary>
        [HttpGet("GetBlangkoByKdBlangko/{kd_blangko}")]
        public async Task<ActionResult<BLANGKO>> GetBlangkoByKdBlangko(string? kd_blangko)
        {
            if(kd_blangko == null)
            {
                return BadRequest();
            }
            var data = await _context.BLANGKOs.Where(x => x.kd_blangko == kd_blangko).FirstOrDefaultAsync();
            if (data == null)
            {
                return NotFound();
            }
            return data;
        }
        
        /// <summary>
        /// Copies status, usage, audit fields and description from the body onto the row found by
        /// code, then closes the seq gap like EditBlangko. An unknown code gets 400, not 404. It
        /// makes no printer change.
        /// </summary>
        [HttpPost("UpdateBlangko/{kd_blangko}")]
        public async Task<IActionResult> UpdateBlangko(string? kd_blangko, BLANGKO param)
        {
            if (kd_blangko == null)
            {
                return BadRequest();
            }
            var data = await _context.BLANGKOs.Where(m => m.kd_blangko == kd_blangko).FirstOrDefaultAsync();
            if (data == null)
            {
                return BadRequest();
            }

            try
            {
                if (data != null)
                {
                    data.status = param.status;
                    data.used_at = param.used_at;
                    data.used_by = param.used_by;
                    data.updated_at = param.updated_at;
                    data.updated_by = param.updated_by;
                    data.created_at = param.created_at;
                    data.created_at = param.created_at;
                    data.description = param.description;
                    await _context.SaveChangesAsync();
                    
                    int? seqDeleted = data.seq;
                    // The renumbering uses the kiosk from the request body, not the kiosk stored
                    // on the row, so seqs move in whichever kiosk the caller names.
                    List<BLANGKO> newSeqBlangko = await _context.BLANGKOs.Where(m => m.seq > seqDeleted && m.kd_kiosk == param.kd_kiosk && m.status == 2 ).OrderBy(m=> m.seq).ToListAsync();
                    foreach(BLANGKO item in newSeqBlangko)
                    {
                        item.seq = item.seq - 1;
                    }
                    await _context.SaveChangesAsync();
                }
            }
            catch (DbUpdateConcurrencyException)
            {
                // Same concurrency handling as EditBlangko, keyed on the id of the row found by
                // code.
                if (!BLANGKOExists(data.id))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return NoContent();
        }

        #region C-Sharp-CRUD
        /// <summary>
        /// Plain lookup by primary key; PostDataBlangko's Created reply points here.
        /// </summary>
        [HttpGet("GetDataBlangkoById/{id}")]
        public async Task<ActionResult<BLANGKO>> GetDataBlangkoById(int id)
        {
            var data = await _context.BLANGKOs.Where(x => x.id == id).FirstOrDefaultAsync();
            if (data == null)
            {
                return NotFound();
            }
            return data;
        }
        /// <summary>
        /// Post data blangko
        /// </summary>
        /// <response code="201">Created - The data has been successfully added</response>
        /// <response code="400">BadRequest - Failed to add data, please check your parameters.</response>
        [HttpPost("PostDataBlangko")]
        public async Task<ActionResult<BLANGKO>> PostDataBlangko([FromBody] BLANGKO param)
        {
            if (param == null)
            {
                return BadRequest("param not null");
            }

            // auto ids: numbered by the database
            param.id = 0;
            // The caller's id is discarded so the database assigns a new one on save.
            await _context.BLANGKOs.AddAsync(param);

            try
            {
                await _context.SaveChangesAsync();
                // Answers 201 with a Location that targets GetDataBlangkoById and the id filled in
                // by the save.
                return CreatedAtAction(nameof(GetDataBlangkoById), new { id = param.id }, param);
            }
            catch (System.Exception ex)
            {

                // Any save failure, such as a constraint violation, becomes 400 with the exception
                // message.
                return BadRequest("Error saving data: " + ex.Message);
            }
            
        }

        /// <summary>
        /// PutData blangko
        /// </summary>
        [HttpPut("PutDataBlangko")]
        public async Task<ActionResult<BLANGKO>> PutDataBlangko([FromBody] BLANGKO param)
        {
            if (param == null)
            {
                return BadRequest("param not null");
            }

            // Finds the row by the id in the body; there is no id in the route.
            BLANGKO existData = await _context.BLANGKOs.Where(x => x.id == param.id).FirstOrDefaultAsync();
            if (existData == null)
            {
                return NotFound("Data not found");
            }

                // Every editable field is overwritten, so fields missing from the body become null
                // or default rather than keeping their stored values. No seq renumbering happens
                // here.
                existData.seq = param.seq;
                existData.kd_kiosk = param.kd_kiosk;
                existData.kd_blangko = param.kd_blangko;
                existData.status = param.status;
                existData.description = param.description;
                existData.created_at = param.created_at;
                existData.created_by = param.created_by;
                existData.used_at = param.used_at;
                existData.used_by = param.used_by;
                existData.updated_at = param.updated_at;
                existData.updated_by = param.updated_by;

            try
            {
                await _context.SaveChangesAsync();
                return Ok(existData);
            }
            catch (System.Exception ex)
            {

                return BadRequest("Error updating data: " + ex.Message);
            }

        }

        /// <summary>
        /// DeleteData Blangko
        /// </summary>
        [HttpDelete("DeleteDataBlangko/{id}")]
        public async Task<IActionResult> DeleteDataBlangko(int id)
        {

            // Deletes by id without touching the seq of the remaining rows.
            BLANGKO existData = await _context.BLANGKOs.Where(x => x.id == id).FirstOrDefaultAsync();
            if (existData == null)
            {
                return NotFound("Data not found");
            }

            _context.BLANGKOs.Remove(existData);

            try
            {
                await _context.SaveChangesAsync();
                return NoContent();
            }
            catch (System.Exception ex)
            {

                return BadRequest("Error deleting data: " + ex.Message);
            }

        }

        [HttpDelete("DeleteRangeByIdDataBlangko/{idfrom}/{idto}")]
        public async Task<IActionResult> DeleteRangeByIdDataBlangko(int idfrom, int idto)
        {

            // Both bounds are inclusive: 5 and 7 remove ids 5, 6 and 7. If idfrom is greater than
            // idto nothing matches, the list is empty rather than null, and the action still
            // answers 204.
            List<BLANGKO> existData = await _context.BLANGKOs.Where(x => x.id >= idfrom && x.id <= idto).ToListAsync();
            if (existData == null)
            {
                return NotFound("Data not found");
            }

            _context.BLANGKOs.RemoveRange(existData);

            try
            {
                await _context.SaveChangesAsync();
                return NoContent();
            }
            catch (System.Exception ex)
            {

                return BadRequest("Error deleting range data  : " + ex.Message);
            }

        }


        #endregion


    }
}
