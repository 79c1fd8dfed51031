/*
 * Serves reads, an insert-or-update, and server-side paging over the MSFIELDs table through one
 * per-request SignalDataContext. The list and single-item reads return entities directly, while
 * the POST decides between insert and update by looking up the posted id. The paging action builds
 * a single IQueryable, counts it before and after filtering, then orders and slices it, so the
 * database does the work. It returns the client's draw value alongside both counts and the page.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using SignalBroker.Hubs;
using SignalBroker.Models;
using SignalBroker.ViewModels;

namespace SignalBroker.Controllers
{
    [Route("svc/[controller]")]
    [ApiController]
    public class MsfieldsController : ControllerBase
    {
        private readonly SignalDataContext _context;

        public MsfieldsController(SignalDataContext context)
        {
            _context = context;
        }

        // GET: svc/Msfields
        [HttpGet]
        public async Task<ActionResult<IEnumerable<MSFIELD>>> GetMSFIELDs()
        {
            // This returns 404 only when the set property itself is null. An empty table still
            // yields an empty list.
            if (_context.MSFIELDs == null)
            {
                return NotFound();
            }
            // Ordering by field_key and then seq keeps rows that share a key together and in
            // sequence order.
            return await _context.MSFIELDs.OrderBy(m => m.field_key).ThenBy(m => m.seq).ToListAsync();
        }

        // GET: svc/Msfields/5
        [HttpGet("{id}")]
        public async Task<ActionResult<MSFIELD>> GetMSFIELD(int id)
        {
            if (_context.MSFIELDs == null)
            {
                return NotFound();
            }
            // FindAsync looks the row up by primary key and returns null when no row has that key.
            var mSFIELD = await _context.MSFIELDs.FindAsync(id);

            if (mSFIELD == null)
            {
                return NotFound();
            }

            return mSFIELD;
        }

        // POST: svc/Msfields
        [HttpPost]
        public async Task<ActionResult<MSFIELD>> PostMSFIELD(MSFIELD mSFIELD)
        {
            // Upsert keyed on id: a posted id that matches no row, including the default 0, leads
            // to an insert instead of an error.
            var msfield = await _context.MSFIELDs.Where(m => m.id == mSFIELD.id).FirstOrDefaultAsync();
            if (msfield == null)
            {
                // The posted id is not copied, so the new row never takes the client-supplied id.
                MSFIELD newMsfield = new MSFIELD()
                {
                    field_key = mSFIELD.field_key,
                    field_text = mSFIELD.field_text,
                    field_value = mSFIELD.field_value,
                    description = mSFIELD.description,
                    seq = mSFIELD.seq,
                    status = mSFIELD.status,
                };
                _context.MSFIELDs.Add(newMsfield);
                await _context.SaveChangesAsync();
                // Reusing the saved entity means the response carries whatever key the save
                // assigned.
                msfield = newMsfield;
            }
            else
            {
                // The row is tracked by the context, so assigning its properties is enough for
                // SaveChangesAsync to write the update.
                msfield.field_key = mSFIELD.field_key;
                msfield.field_text = mSFIELD.field_text;
                msfield.field_value = mSFIELD.field_value;
                msfield.description = mSFIELD.description;
                msfield.seq = mSFIELD.seq;
                msfield.status = mSFIELD.status;
                await _context.SaveChangesAsync();
            }


            // Insert and update both answer 201 with a Location pointing at GetMSFIELD for the
            // row's id.
            return CreatedAtAction("GetMSFIELD", new { id = msfield.id }, msfield);
        }

        private bool MSFIELDExists(int id)
        {
            // When the set is null, the null-conditional yields null and GetValueOrDefault turns
            // it into false.
            return (_context.MSFIELDs?.Any(e => e.id == id)).GetValueOrDefault();
        }

        [HttpGet("GetDataPaging")]
        public async Task<ActionResult> GetDataPaging([FromQuery] DataTablePagingViewModel param)
        {
            if (param == null) return BadRequest("Param should be empty");

            //get the queryable data
            IQueryable<MSFIELD> dataQuery = _context.MSFIELDs.AsQueryable();

            //get total data count
            int recordsTotal = await dataQuery.CountAsync();

            //apply search filter
            if (!string.IsNullOrEmpty(param.searchValue) && param.searchValue != "null")
            {
                string search = param.searchValue.ToLower();
                // Both sides are lowered for a case-insensitive match. seq and status are compared
                // as text, so searching "2" matches seq 12 or 20.
                dataQuery = dataQuery.Where(x => x.field_key.ToLower().Contains(search) ||
                                    x.field_text.ToLower().Contains(search) ||
                                    x.field_value.ToLower().Contains(search) ||
                                    x.description.ToLower().Contains(search) ||
                                    x.seq.ToString().Contains(search) ||
                                    x.status.ToString().Contains(search));
            }

            //get total data count after filter
            int recordsFiltered = await dataQuery.CountAsync();

            //apply order by
            if (!string.IsNullOrEmpty(param.sortColumn))
            {
                // Any direction other than "asc", in any letter case, sorts descending.
                bool sortOrder = param.sortDirection.ToLower() == "asc" ? true : false;
                // An unrecognised column falls back to id ascending whatever the direction. An
                // empty sortColumn leaves the query unordered.
                dataQuery = param.sortColumn switch
                {
                    "field_key" => sortOrder ? dataQuery.OrderBy(d => d.field_key) : dataQuery.OrderByDescending(d => d.field_key),
                    "field_text" => sortOrder ? dataQuery.OrderBy(d => d.field_text) : dataQuery.OrderByDescending(d => d.field_text),
                    "field_value" => sortOrder ? dataQuery.OrderBy(d => d.field_value) : dataQuery.OrderByDescending(d => d.field_value),
                    "description" => sortOrder ? dataQuery.OrderBy(d => d.description) : dataQuery.OrderByDescending(d => d.description),
                    "seq" => sortOrder ? dataQuery.OrderBy(d => d.seq) : dataQuery.OrderByDescending(d => d.seq),
                    _ => dataQuery.OrderBy(d => d.id)
                };
            }

            //get the paged data
            List<MSFIELD> dataList;
            // With getAllData true, every filtered row is returned and start and length are
            // ignored.
            if (param.getAllData == true)
            {
                dataList = await dataQuery.ToListAsync();
            }
            else
            {
                // For example, start 20 and length 10 return rows 21 to 30 of the filtered,
                // ordered set.
                dataList = await dataQuery.Skip(param.start)
                                .Take(param.length)
                                .ToListAsync();
            }

            //return the wanted data with the paging counts
            var pagingResult = new { param.draw, recordsTotal, recordsFiltered, data = dataList };

            // draw is echoed back unchanged so the caller can match this response to its request.
            return Ok(pagingResult);
        }

    }
}
