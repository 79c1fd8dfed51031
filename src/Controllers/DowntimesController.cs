/*
 * Serves the HTTP API for kiosk downtime tickets. Read endpoints list, page and detail DOWNTIME
 * rows, and write endpoints move a ticket through Start, Maintenance and Closed. Each write first
 * inserts or updates the DOWNTIME row and saves it. It then appends a DT_DOWNTIME activity row
 * with the same downtime_id and saves again, so the activity table holds one entry per step. A
 * user's kiosk visibility comes from joining DOWNTIMEs to ACCESS_GROUP_KIOSKs on kd_kiosk, and
 * most writes broadcast "RefreshDashboard" over the SignalR hub, with ticket creation optionally
 * mailing the kiosk's users.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Hubs;
using SignalBroker.Models;
using SignalBroker.ViewModels;
using Microsoft.Extensions.Configuration;
using System.Net;
using System.Net.Mime;

namespace SignalBroker.Controllers
{
    [Route("svc/[controller]")]
    [ApiController]
    [Authorize(Roles = "sa,admin,user,engineer")]
    public partial class DowntimesController : ControllerBase
    {
        /// <summary>
        /// Used only to broadcast "RefreshDashboard", with the kiosk code, to every connected
        /// client after a ticket is created, put into maintenance or closed.
        /// </summary>
        private readonly IHubContext<Messaging> _hubContext;
        /// <summary>
        /// Database context supplied per request. Every query and save here goes through it, so
        /// both saves in a write endpoint share one change tracker.
        /// </summary>
        private readonly SignalDataContext _context;
        /// <summary>
        /// Read for the MailSettings keys, which decide whether mail is sent and how the SMTP
        /// client is configured.
        /// </summary>
        private IConfiguration _config;

        /// <summary>
        /// All three dependencies come from the dependency injection container; nothing else is
        /// initialised here.
        /// </summary>
        public DowntimesController(IHubContext<Messaging> hubContext, SignalDataContext context, IConfiguration config)
        {
            _hubContext= hubContext;                        
            _context = context;
            _config = config;
        }
        // GET: svc/Downtimes/GetStatusOpen/user_id
        [HttpGet("GetStatusOpen/{user_id}")]
        public async Task<ActionResult<IEnumerable<DOWNTIME>>> GetStatusOpen(string user_id)
        {
            // Returns every ticket that is not Closed, for kiosks linked to this user. The inner
            // join yields one DOWNTIME per matching access-group row, so a kiosk with no
            // ACCESS_GROUP_KIOSKs row for the user contributes nothing. "Not Closed" covers Start,
            // Maintenance and any other status value.
            var downtimes =  from DOWNTIME in _context.DOWNTIMEs
                             join AGK in _context.ACCESS_GROUP_KIOSKs                          
                             on DOWNTIME.kd_kiosk equals AGK.kd_kiosk                             
                             where DOWNTIME.status != "Closed"
                             && AGK.user_id == user_id
                             select DOWNTIME;
            // AsNoTracking fits here because the list is only serialised and never saved back.
            return await downtimes.AsNoTracking().ToListAsync();
        }

        // Post: svc/Downtimes/GetDataPaging
        [HttpPost("GetDataPaging")]
        public async Task<ActionResult> GetDataPaging([FromBody] ReportPagingViewModel param)
        {
            // result carries one page of rows plus two counts: total, taken after the
            // filterSortDict filters, and filterMacthCount, taken after the search and column
            // filters as well.
            DataSourceResult result = new DataSourceResult();
            // Stays as the reported message when no column filters run; otherwise
            // ApplyQueryFilters replaces it through its out parameter.
            var filterMessage = "Data has been filtered";

            // "@0" is the default expression passed to OrderUsingSortExpression when the client
            // sends no sort.
            String sorting = "@0";
            string search = "";
            if (param.sorts != null)
            {
                // Turns "field:direction" into "field direction". For example, "created_at:desc"
                // becomes "created_at desc", the form handed to OrderUsingSortExpression.
                sorting = param.sorts.Replace(":", " ");
            }
            if (param.search != null)
            {
                search = param.search;
                // Each space-separated word of the search text gets its own set of filters. For
                // example, "K0048 mati" gives two words.
                string[] split = search.Split(" ");
                if (split.Count() > 0)
                {

                    // Creates an empty filter list when the client sent none, so search terms can
                    // be appended and ApplyQueryFilters then runs below.
                    if (param.filters == null)
                    {
                        param.filters = new filters<String>();
                        param.filters.filters = new List<FilterItem>();
                    }
                    // For every word, three "contains" filters of type "or" are added, on
                    // downtime_id, client_id and downtime_reason. A row matches when any of those
                    // fields contains any word, and two words add six FilterItem entries to
                    // whatever filters the client already sent.
                    for (int x = 0; x < split.Count(); x++)
                    {
                        FilterItem fi = new FilterItem();
                        fi.field = "downtime_id";
                        fi.@operator = "contains";
                        fi.value = split[x];
                        fi.type = "or";
                        param.filters.filters.Add(fi);
                        FilterItem fi2 = new FilterItem();
                        fi2.field = "client_id";
                        fi2.@operator = "contains";
                        fi2.value = split[x];
                        fi2.type = "or";
                        param.filters.filters.Add(fi2);
                        FilterItem fi3 = new FilterItem();
                        fi3.field = "downtime_reason";
                        fi3.@operator = "contains";
                        fi3.value = split[x];
                        fi3.type = "or";
                        param.filters.filters.Add(fi3);
                    }

                }
            }

            

            // Count all records
            var recordsTotal = _context.DOWNTIMEs.AsNoTracking().AsQueryable();
            // The filters below only compose a deferred query. If anything throws while they are
            // built, the error goes to the console and the query built up to that point is used.
            try
            {
                // filterSortDict holds named filters such as status and date range. When it is
                // null, recordsTotal remains every DOWNTIME row.
                if(param.filterSortDict != null){

                // The access filter needs param.user_id to be set and a "user_id" key in the
                // dictionary; the join itself uses the dictionary value.
                if (param.user_id != null)
                {
                    if (param.filterSortDict.ContainsKey("user_id"))
                    {
                        var id = param.filterSortDict["user_id"];
                        // This assignment replaces the query rather than narrowing it, which is
                        // why it runs before the status, impact and date filters. Placed after
                        // them, it would discard their conditions.
                        recordsTotal = from DOWNTIME in _context.DOWNTIMEs
                                       join AGK in _context.ACCESS_GROUP_KIOSKs                                                                                   
                                       on DOWNTIME.kd_kiosk equals AGK.kd_kiosk                                       
                                       where AGK.user_id == id
                                       select DOWNTIME;
                    }
                }

                if (param.filterSortDict.ContainsKey("status"))
                {
                    var status = param.filterSortDict["status"];

                    // "Open" keeps every row whose status is not "Closed". Any other value applies
                    // no status filter.
                    switch (status)
                    {
                        case "Open":
                            recordsTotal = recordsTotal.Where(m => m.status != "Closed");
                            break;
                        case "Closed":
                            recordsTotal = recordsTotal.Where(m => m.status == "Closed");
                            break;
                        default:
                            break;
                    }

                } 
                if (param.filterSortDict.ContainsKey("system_impacted"))
                {
                    var system_impacted = param.filterSortDict["system_impacted"];
                    // Only the exact strings "Yes" and "No" filter; any other value leaves
                    // system_impacted unfiltered.
                    if (system_impacted == "Yes")
                    {
                        recordsTotal = recordsTotal.Where(m => m.system_impacted == "Yes");
                    }
                    else if (system_impacted == "No")
                    {
                        recordsTotal = recordsTotal.Where(m => m.system_impacted == "No");
                    }
                }

                if (param.filterSortDict.ContainsKey("created_at"))
                {
                    var date_type = param.filterSortDict["created_at"];
                        // Preset windows count back from the server's local time. For example, "7"
                        // keeps rows created strictly after now minus seven days.
                        if (date_type == "7")
                        {
                            DateTime date_7 = DateTime.Now.AddDays(-7);
                            recordsTotal = recordsTotal.Where(m => m.created_at > date_7);
                        }
                        else if (date_type == "30")
                        {
                            DateTime date_30 = DateTime.Now.AddDays(-30);
                            recordsTotal = recordsTotal.Where(m => m.created_at > date_30);
                        }
                        else if (date_type == "365")
                        {
                            // "365" steps back one calendar year with AddYears, so across a leap
                            // day the window is 366 days.
                            DateTime date_365 = DateTime.Now.AddYears(-1);
                            recordsTotal = recordsTotal.Where(m => m.created_at > date_365);
                        }
                        else
                        {
                            // Any created_at value other than the presets selects a custom range.
                            // It applies only when both start_date and end_date keys exist;
                            // otherwise no date filter is added.
                            if (param.filterSortDict.ContainsKey("start_date") && param.filterSortDict.ContainsKey("end_date"))
                            {
                                    // A null dictionary value throws on Trim here, outside the
                                    // inner try, and is caught by the outer handler, leaving dates
                                    // unfiltered.
                                    var fromTglStr = param.filterSortDict["start_date"].Trim();
                                    var endTglStr = param.filterSortDict["end_date"].Trim();
                                try
                                {
                                    // DateTime.Parse follows the server's current culture, so
                                    // accepted date formats depend on its settings.
                                    var endTgl = DateTime.Parse(endTglStr);
                                    var fromTgl = DateTime.Parse(fromTglStr);

                                    // Both bounds are exclusive. An end_date with no time part
                                    // parses to midnight, so rows created later on that day fall
                                    // outside the range.
                                    recordsTotal = recordsTotal.Where(m => m.created_at > fromTgl && m.created_at < endTgl);
                                }
                                catch (Exception e)
                                {
                                    // A date that fails to parse is only logged. The query keeps
                                    // its earlier filters and gets no date range.
                                    Console.WriteLine(e.ToString());
                                }


                            }
                            

                            
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Catches only errors raised while composing filters. The query itself executes
                // later, outside this handler.
                Console.WriteLine(e.ToString());
            }
                      
            // Count records after filter
            var recordsFiltered = recordsTotal;
            // recordsFiltered starts as the same query as recordsTotal and differs only when
            // search or column filters exist.
            if (param.filters != null)
            {
                // Search words appended above reach the database through this call, combined with
                // any filters the client sent.
                recordsFiltered = recordsTotal.ApplyQueryFilters(param.filters, out filterMessage);
            }
            // Sort and Page the records
            result.data = recordsFiltered.OrderUsingSortExpression(sorting)
                           .Skip(param.page * param.pageSize)
                           .Take(param.pageSize)
                           .ToList();

            // Paging above is zero-based: page 2 with pageSize 10 skips 20 rows and takes the next
            // 10. Each Count runs its own database query, separate from the page fetch. total
            // ignores search and column filters, while filterMacthCount includes them.
            result.total = recordsTotal.Count();
            result.success = true;
            result.filterMacthCount = recordsFiltered.Count();
            result.filterMessage = filterMessage;

            return Ok(result);
        }

        // GET: svc/Downtimes/GetStatusClose/user_id
        [HttpGet("GetStatusClose/{user_id}")]
        public async Task<ActionResult<IEnumerable<DOWNTIME>>> GetStatusClose(string user_id)
        {
            // Same access join as GetStatusOpen, but keeps only rows whose status is exactly
            // "Closed".
            var downtimes = from DOWNTIME in _context.DOWNTIMEs
                            join AGK in _context.ACCESS_GROUP_KIOSKs
                            on DOWNTIME.kd_kiosk equals AGK.kd_kiosk
                            where DOWNTIME.status == "Closed"
                            && AGK.user_id == user_id
                            select DOWNTIME;
            return await downtimes.AsNoTracking().ToListAsync();
        }

        // Post: svc/Downtimes/GetDataPagingStatusClosed
        [HttpPost("GetDataPagingStatusClosed")]
        public async Task<ActionResult> GetDataPagingStatusClosed([FromBody] ReportPagingViewModel param)
        {
            // Same pipeline as GetDataPaging, except that the base query holds only Closed rows
            // and no status key is read from filterSortDict.
            DataSourceResult result = new DataSourceResult();
            var filterMessage = "Data has been filtered";

            String sorting = "@0";
            string search = "";
            if (param.sorts != null)
            {
                // Same "field:direction" to "field direction" conversion as in GetDataPaging.
                sorting = param.sorts.Replace(":", " ");
            }
            if (param.search != null)
            {
                search = param.search;
                // Search words expand exactly as in GetDataPaging: three "or" contains filters per
                // word, on downtime_id, client_id and downtime_reason.
                string[] split = search.Split(" ");
                if (split.Count() > 0)
                {

                    if (param.filters == null)
                    {
                        param.filters = new filters<String>();
                        param.filters.filters = new List<FilterItem>();
                    }
                    for (int x = 0; x < split.Count(); x++)
                    {
                        FilterItem fi = new FilterItem();
                        fi.field = "downtime_id";
                        fi.@operator = "contains";
                        fi.value = split[x];
                        fi.type = "or";
                        param.filters.filters.Add(fi);
                        FilterItem fi2 = new FilterItem();
                        fi2.field = "client_id";
                        fi2.@operator = "contains";
                        fi2.value = split[x];
                        fi2.type = "or";
                        param.filters.filters.Add(fi2);
                        FilterItem fi3 = new FilterItem();
                        fi3.field = "downtime_reason";
                        fi3.@operator = "contains";
                        fi3.value = split[x];
                        fi3.type = "or";
                        param.filters.filters.Add(fi3);
                    }

                }
            }

            // Count all records
            var recordsTotal = _context.DOWNTIMEs.AsNoTracking().Where(m => m.status == "Closed");

            // Errors while building the filters are logged, and the query composed so far is used.
            try
            {
                // With no dictionary, recordsTotal stays as all Closed tickets.
                if(param.filterSortDict != null){

                if (param.user_id != null)
                {
                    if (param.filterSortDict.ContainsKey("user_id"))
                    {
                        var id = param.filterSortDict["user_id"];
                        // This replacement restarts from DOWNTIMEs, not from the Closed-only base,
                        // so it repeats status == "Closed". Without that condition, open tickets
                        // of the user's kiosks would appear.
                        recordsTotal = from DOWNTIME in _context.DOWNTIMEs
                                       join AGK in _context.ACCESS_GROUP_KIOSKs
                                       on DOWNTIME.kd_kiosk equals AGK.kd_kiosk
                                       where DOWNTIME.status == "Closed"
                                       && AGK.user_id == id
                                       select DOWNTIME;
                    }
                }

                // Only "Yes" or "No" narrows by impact; other values are ignored.
                if (param.filterSortDict.ContainsKey("system_impacted"))
                {
                    var system_impacted = param.filterSortDict["system_impacted"];
                    if (system_impacted == "Yes")
                    {
                        recordsTotal = recordsTotal.Where(m => m.system_impacted == "Yes");
                    }
                    else if (system_impacted == "No")
                    {
                        recordsTotal = recordsTotal.Where(m => m.system_impacted == "No");
                    }
                }

                // Same presets ("7", "30", "365") and custom exclusive range as in GetDataPaging,
                // all measured from server local time.
                if (param.filterSortDict.ContainsKey("created_at"))
                {
                    var date_type = param.filterSortDict["created_at"];
                    if (date_type == "7")
                    {
                        DateTime date_7 = DateTime.Now.AddDays(-7);
                        recordsTotal = recordsTotal.Where(m => m.created_at > date_7);
                    }
                    else if (date_type == "30")
                    {
                        DateTime date_30 = DateTime.Now.AddDays(-30);
                        recordsTotal = recordsTotal.Where(m => m.created_at > date_30);
                    }
                    else if (date_type == "365")
                    {
                        DateTime date_365 = DateTime.Now.AddYears(-1);
                        recordsTotal = recordsTotal.Where(m => m.created_at > date_365);
                    }
                    else
                    {
                        // The custom range applies only when both keys are present.
                        if (param.filterSortDict.ContainsKey("start_date") && param.filterSortDict.ContainsKey("end_date"))
                        {
                                var fromTglStr = param.filterSortDict["start_date"].Trim();
                                var endTglStr = param.filterSortDict["end_date"].Trim();
                            try
                            {

                                var endTgl = DateTime.Parse(endTglStr);
                                var fromTgl = DateTime.Parse(fromTglStr);

                                // Both bounds are exclusive, so a row created exactly at
                                // start_date or end_date is left out.
                                recordsTotal = recordsTotal.Where(m => m.created_at > fromTgl && m.created_at < endTgl);
                            }
                            catch (Exception e)
                            {
                                // A bad date is logged and the query keeps its other filters.
                                Console.WriteLine(e.ToString());
                            }
                        }
                        
                            
                        

                    }

                }
            }
            }
            catch (Exception e)
            {
                // Catches only errors raised while composing filters; the query runs below.
                Console.WriteLine(e.ToString());
            }
            
            // Count records after filter
            var recordsFiltered = recordsTotal;
            if (param.filters != null)
            {
                // ApplyQueryFilters may replace filterMessage through its out parameter.
                recordsFiltered = recordsTotal.ApplyQueryFilters(param.filters, out filterMessage);
            }
            // Sort and Page the records
            result.data = recordsFiltered.OrderUsingSortExpression(sorting)
                            .Skip(param.page * param.pageSize)
                            .Take(param.pageSize)
                            .ToList();

            // total counts Closed rows after the access, impact and date filters; filterMacthCount
            // also applies search and column filters.
            result.total = recordsTotal.Count();
            result.success = true;
            result.filterMacthCount = recordsFiltered.Count();
            result.filterMessage = filterMessage;

            return Ok(result);
        }

        // GET: svc/Downtimes/5
        [HttpGet("{id}")]
        public async Task<ActionResult<DOWNTIME>> GetDOWNTIME(int id)
        {
          // A null DbSet gives 404 before any lookup.
          if (_context.DOWNTIMEs == null)
          {
              return NotFound();
          }
            // FindAsync looks up by the integer primary key id, not by the string downtime_id the
            // other endpoints use. It returns an already tracked entity without a query if the
            // context holds one.
            var dOWNTIME = await _context.DOWNTIMEs.FindAsync(id);

            if (dOWNTIME == null)
            {
                return NotFound();
            }

            return dOWNTIME;
        }

        // GET: svc/Downtimes/KioskOpen/kd_kiosk
        [HttpGet("KioskOpen/{kd_kiosk}")]
        public async Task<ActionResult<IEnumerable<DOWNTIME>>> GetDowntimeKioskOpen(string kd_kiosk)
        {
            // Open here means one of exactly these three statuses, narrower than the "not Closed"
            // rule of the other endpoints; any other non-Closed status is excluded.
            var status = new[] { "Start", "Maintenance", "Restore" };
            // status.Contains becomes a SQL IN list over the three values. Results come back
            // tracked, since AsNoTracking is not used.
            return await _context.DOWNTIMEs.Where(x =>  x.kd_kiosk == kd_kiosk && status.Contains(x.status)).ToListAsync();
        }

        // GET: svc/Downtimes/KioskClosed/kd_kiosk
        [HttpGet("KioskClosed/{kd_kiosk}")]
        public async Task<ActionResult<IEnumerable<DOWNTIME>>> GetDowntimeKioskClosed(string kd_kiosk)
        {
            // Returns every Closed ticket of the kiosk with no access filter, so any caller in the
            // allowed roles sees it.
            return await _context.DOWNTIMEs.Where(x => x.kd_kiosk == kd_kiosk && x.status == "Closed").ToListAsync();
        }

        // GET: svc/Downtimes/Details/5
        [HttpGet("Details/{downtime_id}")]
        public async Task<ActionResult<ActivityDowntimeViewModel>> GetDowntimeId(string downtime_id)
        {
            // Bundles the ticket, its kiosk and its activity history into one response.
            ActivityDowntimeViewModel ADV = new ActivityDowntimeViewModel();

            // Takes the first row with this downtime_id; with duplicates, which one is returned is
            // not fixed by any ordering.
            var downtime = await _context.DOWNTIMEs
                .Where(m => m.downtime_id == downtime_id)
                .FirstOrDefaultAsync();

            // Activities come back in ascending id order, which gives the ticket's timeline in the
            // order rows were written.
            var activity = await _context.DT_DOWNTIMEs.Where(m => m.downtime_id == downtime_id).OrderBy(m=>m.id).ToListAsync();

            // Returns 404 for an unknown downtime_id, even though the activity query has already
            // run.
            if (downtime == null)
            {
                return NotFound();
            }

            // kiosk is null when no KIOSK row has this kd_kiosk; the response then carries a null
            // kiosk.
            var kiosk = await _context.KIOSKs.Where(m => m.kd_kiosk == downtime.kd_kiosk).FirstOrDefaultAsync();

            ADV.downtime = downtime;
            ADV.kiosk = kiosk;
            ADV.activities = activity;



            if (ADV == null)
            {
                return NotFound();
            }

            return ADV;
        }

        // GET: svc/Downtimes/DetailsActivityDataPaging/5
        [HttpGet("DetailsActivityDataPaging/{downtime_id}")]
        public async Task<ActionResult> DetailsActivityDataPaging(string downtime_id, [FromQuery] DataTablePagingViewModel request)
        {
            // The inner join with USERs keeps only activities whose pic matches a user_id. Entries
            // recorded with an unknown pic are left out here, though Details still lists them.
            var activity = from DTD in _context.DT_DOWNTIMEs
                           join U in _context.USERs
                           on DTD.pic equals U.user_id
                           where DTD.downtime_id == downtime_id
                           orderby DTD.id
                           select DTD;

            // The ordered query and the request are handed to ToDataTable, which builds the
            // response body.
            var data = activity.OrderBy(m => m.id).AsQueryable();

            return Ok(data.ToDataTable(request));
        }

        // GET: svc/Downtimes/Open
        [HttpGet("Open")]
        public async Task<ActionResult<IEnumerable<DOWNTIME>>> StatusOpen()
        {
            // Every ticket that is not Closed, across all kiosks, with no access-group filter.
            return await _context.DOWNTIMEs.Where(m => m.status != "Closed").ToListAsync();
        }

        //POST: svc/Downtimes/New
        /// <summary>
        /// insert downtime data. you can use this api to start report downtime.
        /// </summary>
        /// <remarks>
        /// Sample request:
        ///
        ///     POST /svc/Downtimes/New
        ///     {
        ///         "client_id": "0003",
        ///         "kd_kiosk": "K0048",
        ///         "downtime_reason": "KIOSK mati tiba - tiba",
        ///         "system_impacted": "Yes",
        ///         "created_by": "US0004"
        ///     }
        ///
        /// Response:
        /// 
        ///     status
        ///     downtime_id
        ///     
        /// create downtime success:
        /// 
        ///     {
        ///         "code": 201,
        ///         "status": true,
        ///         "downtime_id": "200f4b0d6ea80",
        ///         "message": "Create Downtime success"
        ///     }
        ///     
        /// create downtime fail:
        /// 
        ///     {
        ///         "code": 404,
        ///         "status": false,
        ///         "downtime_id": "",
        ///         "message": "Kiosk notfound"
        ///     }
        ///     
        /// </remarks>
        // To protect from overposting attacks, see https://go.microsoft.com/fwlink/?linkid=2123754
        [HttpPost("New")]
        public async Task<ActionResult<ResponseDowntime>> PostDOWNTIME(NewDowntimeViewModel dOWNTIME)
        {
          // code lives only in the response body. Returning the object directly yields HTTP 200
          // whatever code holds, so callers must read code and status to tell success from
          // failure.
          ResponseDowntime responseMessage = new ResponseDowntime();
          // A null DbSet reports status false while code stays 200.
          if (_context.DOWNTIMEs == null)
          {
              responseMessage.code = 200;
              responseMessage.status = false;
              responseMessage.downtime_id = "";
              responseMessage.message = "Entity set 'DOWNTIMEs'  is null.";
              
              return responseMessage;
            }

                // The kiosk must exist; otherwise nothing is written and the body reports code
                // 404.
                var kiosk = await _context.KIOSKs.Where(m => m.kd_kiosk == dOWNTIME.kd_kiosk).FirstOrDefaultAsync();

                if (kiosk != null)
                {
                    // The id is generated before either row is built, so the DOWNTIME and its
                    // first activity share it.
                    string downtimeId = getDowntimeId();
                    DOWNTIME downtime = new DOWNTIME();
                    downtime.downtime_id = downtimeId;
                    downtime.client_id = dOWNTIME.client_id;
                    downtime.kd_kiosk = dOWNTIME.kd_kiosk;
                    downtime.downtime_reason = dOWNTIME.downtime_reason;
                    downtime.system_impacted = dOWNTIME.system_impacted;
                    // Every ticket starts in "Start". StartMaintenance, Activity and Close later
                    // accept only rows whose status is not "Closed".
                    downtime.status = "Start";
                    downtime.start_time = DateTime.Now;
                    downtime.created_at = DateTime.Now;
                    downtime.created_by = dOWNTIME.created_by;

                    _context.DOWNTIMEs.Add(downtime);
                    // The DOWNTIME row is saved before the activity row. If the second save fails,
                    // the ticket exists without its first activity entry.
                    await _context.SaveChangesAsync();

                    DT_DOWNTIME DTD = new DT_DOWNTIME();
                    DTD.downtime_id = downtimeId;
                    DTD.client_id = dOWNTIME.client_id;
                    DTD.kd_kiosk = dOWNTIME.kd_kiosk;
                    DTD.created_at = DateTime.Now;
                    DTD.status = "Start";
                    DTD.pic = dOWNTIME.created_by;
                    // The first activity records the reporter as pic and the downtime reason as
                    // its remark.
                    DTD.remark = dOWNTIME.downtime_reason;

                    _context.DT_DOWNTIMEs.Add(DTD);
                    await _context.SaveChangesAsync();

                    string email = _config["MailSettings:send_email"];
                    string mailError = null;
                    // Mail is sent only when the setting is exactly "True"; "true" or a missing
                    // key skips it.
                    if (email == "True")
                    {
                        // FromSqlInterpolated sends kd_kiosk as a SQL parameter. The query returns
                        // every user in the kiosk's access group, with username, email, telephone
                        // and role, mapped to V_PICs.
                        var users = await _context.V_PICs.FromSqlInterpolated($"select agk.id,agk.user_id,agk.kd_kiosk,u.username,u.email,u.telepon,u.role from access_group_kiosks agk inner join users u on agk.user_id = u.user_id where agk.kd_kiosk ={dOWNTIME.kd_kiosk}")
                        .ToListAsync();

                            // SendMailEvvevik receives the recipients and the saved ticket. A null
                            // return means success; any other string is appended to the response
                            // message.
                            mailError = SendMailEvvevik(users, downtime);

                    }

                    responseMessage.code = 201;
                    responseMessage.status = true;
                    responseMessage.downtime_id = downtimeId;
                    // A mail failure does not undo the ticket: code stays 201 and only the message
                    // changes.
                    responseMessage.message = mailError == null ? "Create Downtime success" : "Create Downtime success, mail not sent: " + mailError;


                    // The broadcast goes out after both saves, so dashboards that refresh on it
                    // already find the new ticket.
                    await _hubContext.Clients.All.SendAsync("RefreshDashboard", dOWNTIME.kd_kiosk, "Create Downtime success");

                    return responseMessage;
                }
                else
                {
                    responseMessage.code = 404;
                    responseMessage.status = false;
                    responseMessage.downtime_id = "";
                    responseMessage.message = "Kiosk notfound";

                    return responseMessage;
                }

        }


        //POST: svc/Downtimes/StartMaintenance
        /// <summary>
        /// Change Status downtime data to maintenance.
        /// </summary>
        /// <remarks>
        /// Sample request:
        ///
        ///     POST /svc/Downtimes/StartMaintenance
        ///     {
        ///         "downtime_id": "200c6a974180c",
        ///         "client_id": "0003",
        ///         "kd_kiosk": "K50002",
        ///         "enginer": "EN00006",
        ///         "remark": "Engineer sedang diperjalanan menuju kiosk"
        ///     }
        ///
        /// Response:
        /// 
        ///     code
        ///     status
        ///     message
        ///     
        /// update downtime success:
        /// 
        ///     {
        ///         "code": 201,
        ///         "status": true,
        ///         "message": "Update Downtime success"
        ///     }
        ///     
        /// update downtime fail:
        /// 
        ///     {
        ///         "code": 404,
        ///         "status": false,
        ///         "message": "Downtime notfound"
        ///     }
        ///     
        /// </remarks>
        [HttpPost("StartMaintenance")]
        public async Task<ActionResult<ResponseMessage>> PostActionDOWNTIME(ActionDowntimeViewModel dOWNTIME)
        {
            // Same body-only code convention as ticket creation: the HTTP status stays 200 even
            // for the 404 body.
            ResponseMessage responseMessage = new ResponseMessage();
            if (_context.DOWNTIMEs == null)
            {
                responseMessage.code = 200;
                responseMessage.status = false;
                responseMessage.message = "Entity ActionDowntiime  is null.";

                return responseMessage;
            }

            // The ticket must match both downtime_id and kd_kiosk and still be open. A Closed
            // ticket or a kiosk mismatch gives the 404 body.
            var dt = await _context.DOWNTIMEs
            .Where(m => m.downtime_id == dOWNTIME.downtime_id && m.kd_kiosk == dOWNTIME.kd_kiosk && m.status != "Closed")
            .FirstOrDefaultAsync();

            if (dt != null)
            {
                //update downtime
                dt.status = "Maintenance";
                // action_time is overwritten on every call, so it holds the latest maintenance
                // step, not the first.
                dt.action_time = DateTime.Now;
                // The engineer on the ticket is replaced by whoever the latest request names.
                dt.enginer = dOWNTIME.enginer;

                // The ticket update is saved before the activity row is added, as two separate
                // saves.
                await _context.SaveChangesAsync();


                //save Activity Downtime
                DT_DOWNTIME DTD = new DT_DOWNTIME();
                DTD.downtime_id = dOWNTIME.downtime_id;
                DTD.client_id = dOWNTIME.client_id;
                DTD.kd_kiosk = dOWNTIME.kd_kiosk;
                DTD.created_at = DateTime.Now;
                DTD.status = "Maintenance";
                // The engineer is recorded as pic, so DetailsActivityDataPaging shows the entry
                // only when that id exists in USERs.
                DTD.pic = dOWNTIME.enginer;
                DTD.remark = dOWNTIME.remark;

                _context.DT_DOWNTIMEs.Add(DTD);
                await _context.SaveChangesAsync();

                // Dashboards are told about the move to maintenance only after both saves succeed.
                await _hubContext.Clients.All.SendAsync("RefreshDashboard", dOWNTIME.kd_kiosk, "Start Maintenance");


                responseMessage.code = 201;
                responseMessage.status = true;
                responseMessage.message = "Update Downtime success";


                return responseMessage;
            }
            else
            {
                responseMessage.code = 404;
                responseMessage.status = false;
                responseMessage.message = "Downtime notfound";

                return responseMessage;
            }

        }


        //POST: svc/Downtimes/Activity
        /// <summary>
        /// Update downtime activity. you can use this api to add activity downtime start, maintenance, etc.
        /// </summary>
        /// <remarks>
        /// Sample request:
        ///
        ///     POST /svc/Downtimes/Activity
        ///     {
        ///         "downtime_id": "200c6a974180c",
        ///         "client_id": "003",
        ///         "kd_kiosk": "K50003",
        ///         "enginer": "EN0008",
        ///         "remark": "Testing API2"
        ///     }
        ///
        /// Response:
        /// 
        ///     code
        ///     status
        ///     message
        ///     
        /// update success:
        /// 
        ///     {
        ///         "code": 201,
        ///         "status": true,
        ///         "message": "Update Downtime success"
        ///     }
        ///     
        /// update fail:
        /// 
        ///     {
        ///         "code": 404,
        ///         "status": false,
        ///         "message": "Downtime notfound"
        ///     }
        ///     
        /// </remarks>
        [HttpPost("Activity")]
        public async Task<ActionResult<ResponseMessage>> PostActivityDOWNTIME(ActionDowntimeViewModel dOWNTIMEDetail)
        {
            // Same body-only code convention as the other write endpoints.
            ResponseMessage responseMessage = new ResponseMessage();
            if (_context.DOWNTIMEs == null)
            {
                responseMessage.code = 200;
                responseMessage.status = false;
                responseMessage.message = "Entity ActionDowntiime  is null.";

                return responseMessage;
            }

            // Same lookup rules as StartMaintenance: matching downtime_id and kd_kiosk, and not
            // Closed.
            var dt = await _context.DOWNTIMEs
            .Where(m => m.downtime_id == dOWNTIMEDetail.downtime_id && m.kd_kiosk == dOWNTIMEDetail.kd_kiosk && m.status != "Closed")
            .FirstOrDefaultAsync();

            if (dt != null)
            {
                //update downtime
                dt.status = "Maintenance";
                // As in StartMaintenance, each activity also resets the ticket status to
                // "Maintenance" and overwrites action_time and enginer.
                dt.action_time = DateTime.Now;
                dt.enginer = dOWNTIMEDetail.enginer;

                // The ticket is saved first, then the activity row.
                await _context.SaveChangesAsync();

                //save Activity Downtime
                DT_DOWNTIME DTD = new DT_DOWNTIME();
                DTD.downtime_id = dOWNTIMEDetail.downtime_id;
                DTD.client_id = dOWNTIMEDetail.client_id;
                DTD.kd_kiosk = dOWNTIMEDetail.kd_kiosk;
                DTD.created_at = DateTime.Now;
                DTD.status = "Maintenance";
                DTD.pic = dOWNTIMEDetail.enginer;
                // Each call appends one more activity row; repeated calls build up the ticket's
                // maintenance log.
                DTD.remark = dOWNTIMEDetail.remark;

                _context.DT_DOWNTIMEs.Add(DTD);
                await _context.SaveChangesAsync();


                // No hub message is sent for this endpoint, so dashboards see the change only on
                // their own next refresh.
                responseMessage.code = 201;
                responseMessage.status = true;
                responseMessage.message = "Update Downtime success";


                return responseMessage;
            }
            else
            {
                responseMessage.code = 404;
                responseMessage.status = false;
                responseMessage.message = "Downtime notfound";

                return responseMessage;
            }

        }


        //POST: svc/Downtimes/Close
        /// <summary>
        /// Change Status downtime data to closed.
        /// </summary>
        /// <remarks>
        /// Sample request:
        ///
        ///     POST /svc/Downtimes/Close
        ///     {
        ///         "downtime_id": "200c6a974180c",
        ///         "client_id": "0003",
        ///         "enginer": "EN00006",
        ///         "kd_kiosk": "K50002",
        ///         "remark": "Kiosk sudah dapat digunakan"
        ///     }
        ///
        /// Response:
        /// 
        ///     code
        ///     status
        ///     message
        ///     
        /// update downtime success:
        /// 
        ///     {
        ///         "code": 201,
        ///         "status": true,
        ///         "message": "Update Downtime success"
        ///     }
        ///     
        /// update downtime fail:
        /// 
        ///     {
        ///         "code": 404,
        ///         "status": false,
        ///         "message": "Downtime notfound"
        ///     }
        ///     
        /// </remarks>
        [HttpPost("Close")]
        public async Task<ActionResult<ResponseMessage>> PostFinishDOWNTIME(CloseDowntimeViewModel dOWNTIME)
        {
            // Same body-only code convention as the other write endpoints.
            ResponseMessage responseMessage = new ResponseMessage();
            if (_context.DOWNTIMEs == null)
            {
                responseMessage.code = 200;
                responseMessage.status = false;
                responseMessage.message = "Entity ActionDowntiime  is null.";

                return responseMessage;
            }

            // Only an open ticket can be closed. Closing twice returns the 404 body the second
            // time, because the first call set status to "Closed".
            var dt = await _context.DOWNTIMEs
            .Where(m => m.downtime_id == dOWNTIME.downtime_id && m.kd_kiosk == dOWNTIME.kd_kiosk && m.status != "Closed")
            .FirstOrDefaultAsync();

            if (dt != null)
            {   
                //update downtime
                dt.status = "Closed";
                // end_time and closed_at both take the current time, and closed_by records the
                // engineer from the request.
                dt.end_time = DateTime.Now;
                dt.closed_at = DateTime.Now;
                dt.closed_by = dOWNTIME.enginer;

                // The ticket is saved as Closed before the closing activity is written.
                await _context.SaveChangesAsync();

                //save Activity Downtime
                DT_DOWNTIME DTD = new DT_DOWNTIME();
                DTD.downtime_id = dOWNTIME.downtime_id;
                DTD.client_id = dOWNTIME.client_id;
                DTD.kd_kiosk = dOWNTIME.kd_kiosk;
                DTD.created_at = DateTime.Now;
                // The closing activity is the last one a ticket gets, because no write endpoint
                // matches a Closed ticket.
                DTD.status = "Closed";
                DTD.pic = dOWNTIME.enginer;
                DTD.remark = dOWNTIME.remark;

                _context.DT_DOWNTIMEs.Add(DTD);
                await _context.SaveChangesAsync();

                // Dashboards are told the kiosk's ticket closed after both saves succeed.
                await _hubContext.Clients.All.SendAsync("RefreshDashboard", dOWNTIME.kd_kiosk, "Close Downtime");

                responseMessage.code = 201;
                responseMessage.status = true;
                responseMessage.message = "Update Downtime success";


                return responseMessage;
            }
            else
            {
                responseMessage.code = 404;
                responseMessage.status = false;
                responseMessage.message = "Downtime notfound";

                return responseMessage;
            }

        }


        /// <summary>
        /// Builds a 32-character uppercase hex string from a new GUID with its hyphens removed.
        /// </summary>
        private string getNewId()
        {
            string uniqueId = Guid.NewGuid().ToString();
            uniqueId = uniqueId.Replace("-", "");
            uniqueId = uniqueId.ToUpper();
            return uniqueId;
        }

        /// <summary>
        /// Static, so one lock and one counter are shared by every controller instance in the
        /// process, even though a new controller is created per request.
        /// </summary>
        private static readonly object downtimeIdLock = new object();
        /// <summary>
        /// The last id handed out, in milliseconds since the base date; it resets to 0 when the
        /// process starts.
        /// </summary>
        private static long lastDowntimeId;

        private string getDowntimeId()
        {
            // Milliseconds since 2020 in hex, 10 digits (the length of downtime_id) until 2054; a
            // ticket in the millisecond of the last one takes the next number.
            long baseTicks = new DateTime(2020, 1, 1).Ticks;
            // Uses local time ticks divided by TicksPerMillisecond, so the value is whole
            // milliseconds since the base date.
            long millisecondsSinceBase = (DateTime.Now.Ticks - baseTicks) / TimeSpan.TicksPerMillisecond;
            // Taking the larger of the clock value and last + 1 keeps ids strictly increasing. Two
            // calls within millisecond 1000 return 1000 and 1001, and a clock set backwards still
            // yields last + 1.
            lock (downtimeIdLock) millisecondsSinceBase = lastDowntimeId = Math.Max(millisecondsSinceBase, lastDowntimeId + 1);
            // Hex with no padding; for example, 255 milliseconds becomes "FF".
            string uniqueId = millisecondsSinceBase.ToString("x").ToUpper();
            return uniqueId;
        }



        private bool DOWNTIMEExists(int id)
        {
            // ?. yields null when the DbSet is null, and GetValueOrDefault turns that null into
            // false.
            return (_context.DOWNTIMEs?.Any(e => e.id == id)).GetValueOrDefault();
        }

        /// <summary>
        /// Sends one HTML mail to a single address, using the MailSettings values from
        /// configuration.
        /// </summary>
        private void SendMail(string subject, string body, string address, string name)
        {
            try
            {

                // Every setting is read fresh on each call, so configuration changes apply to the
                // next mail.
                string smtp_server = _config["MailSettings:smtp_server"];
                string mail_address = _config["MailSettings:mail_address"];
                string bcc = _config["MailSettings:bcc"];
                string enable_ssl = _config["MailSettings:enable_ssl"];
                string credentials = _config["MailSettings:credentials"];
                string port = _config["MailSettings:smtp_port"];
                string username = _config["MailSettings:username"];
                string password = _config["MailSettings:password"];

                // With no sender address in configuration or no recipient, the method returns
                // without sending and without raising an error.
                if (mail_address != null && address != null)
                {
                    using (System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage())
                    {
                        // The sender comes from configuration; a malformed address throws here and
                        // reaches the caller.
                        mail.From = new System.Net.Mail.MailAddress(mail_address);
                        mail.Subject = subject;
                        // The caller's name and body are inserted as-is into a fixed HTML
                        // template.
                        mail.Body = "<html><body><p>Dear Bapak/Ibu " + name + "</p><p>Kami membutuhkan bantuan Anda untuk menangani tiket pekerjaan berikut:</p><p>" + body + "</p><p>< strong > ID Tiket:</ strong > [Nomor Tiket] < br >< strong > Prioritas:</ strong > [Prioritas(tinggi, sedang, rendah)] < br >< strong > Deskripsi Masalah:</ strong > [Deskripsi singkat mengenai masalah yang ditemukan, gejala yang dialami, atau hal - hal lain yang dapat memberikan gambaran mengenai pekerjaan yang dibutuhkan] </ p ><p>Kami berharap masalah ini dapat segera diatasi. Mohon berikan konfirmasi penerimaan tiket ini dan update perkembangan pengerjaannya melalui email atau pada sistem manajemen tiket kami.</p><p>Email ini tidak untuk di balas.</p><p>Regards<br>VELDAVIA KIOSK</p></body></html>";
                        mail.IsBodyHtml = true;
                        mail.To.Add(new MailAddress(address));
                        // The Bcc copy is added only when a bcc address is configured.
                        if(!string.IsNullOrEmpty(bcc))
                        {
                           mail.Bcc.Add(new MailAddress(bcc));
                        }
                        System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient();
                        smtp.Host = smtp_server;
                        // SSL is enabled only for the exact string "True".
                        smtp.EnableSsl = enable_ssl == "True";
                        System.Net.NetworkCredential networkCredential = new System.Net.NetworkCredential(username, password);
                        smtp.UseDefaultCredentials = false;
                        smtp.Credentials = networkCredential;
                        smtp.UseDefaultCredentials = true;
                        smtp.Credentials = networkCredential;
                        // Convert.ToInt32 throws FormatException for a non-numeric port string.
                        smtp.Port = Convert.ToInt32(port);
                        // Send is synchronous and blocks the request thread until the SMTP
                        // exchange finishes.
                        smtp.Send(mail);
                    }
                }


            }
            catch (System.Exception)
            {

                // The bare throw rethrows with the original stack trace, so every failure still
                // reaches the caller.
                throw;
            }
        }



    }
}
