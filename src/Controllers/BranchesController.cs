/*
 * Exposes HTTP endpoints over the BRANCHes table of SignalDataContext: plain reads by key, two
 * upserts matched on branch_id, a server-side paging query for a data table, and create, update
 * and delete by the numeric id. Every write follows the same pattern: load or add an entity
 * through the context, change its properties, then call SaveChangesAsync once so the change
 * tracker writes the row. The upserts and PostDataBranch answer with CreatedAtAction, which points
 * at either GetBRANCH or GetDataById. The generated id therefore has to be known after saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Models;
using SignalBroker.ViewModels;

namespace SignalBroker.Controllers
{
    [Route("svc/[controller]")]
    [ApiController]
    public class BranchesController : ControllerBase
    {
        /// <summary>
        /// Supplied through the constructor; every action reads and writes through this one
        /// context, whose change tracker decides what each SaveChangesAsync writes.
        /// </summary>
        private readonly SignalDataContext _context;

        public BranchesController(SignalDataContext context)
        {
            _context = context;
        }

        // GET: svc/Branches
        [HttpGet]
        public async Task<ActionResult<IEnumerable<BRANCH>>> GetBRANCHes()
        {
          // A null DbSet is answered with 404 rather than an exception.
          if (_context.BRANCHes == null)
          {
              return NotFound();
          }
            return await _context.BRANCHes.ToListAsync();
        }

        // GET: svc/Branches/5
        [HttpGet("{id}")]
        public async Task<ActionResult<BRANCH>> GetBRANCH(int id)
        {
          if (_context.BRANCHes == null)
          {
              return NotFound();
          }
            // FindAsync looks up the primary key, returning an already tracked entity when there
            // is one before it queries the database.
            var bRANCH = await _context.BRANCHes.FindAsync(id);

            if (bRANCH == null)
            {
                return NotFound();
            }

            return bRANCH;
        }

        // POST: svc/Branches
        [HttpPost]
        public async Task<ActionResult<BRANCH>> PostBRANCH(BRANCH bRANCH)
        {

            // Matches on branch_id rather than on the numeric id, so posting the same branch_id
            // twice updates one row instead of adding a second.
            BRANCH branch = await _context.BRANCHes.Where(m => m.branch_id == bRANCH.branch_id).FirstOrDefaultAsync();

            if (branch == null)
            {
                // INSERT
                BRANCH newBranch = new BRANCH();
                newBranch.branch_id = bRANCH.branch_id;
                newBranch.parent_id = bRANCH.parent_id;
                newBranch.branch_name = bRANCH.branch_name;
                newBranch.address = bRANCH.address;
                newBranch.latitude = bRANCH.latitude;
                newBranch.longitude = bRANCH.longitude;
                // New rows always start with status 1, whatever the request carried; the three
                // timestamps use local server time.
                newBranch.status = 1;
                newBranch.created_at = DateTime.Now;
                newBranch.updated_at = DateTime.Now;
                newBranch.last_updated_at = DateTime.Now;
                newBranch.created_by = bRANCH.created_by;

                _context.BRANCHes.Add(newBranch);
                await _context.SaveChangesAsync();
                // After SaveChangesAsync the database-generated id is filled in on newBranch,
                // which the Location header below needs.
                branch = newBranch;
            }
            else
            {
                // UPDATE
                branch.branch_id = bRANCH.branch_id;
                branch.parent_id = bRANCH.parent_id;
                branch.branch_name = bRANCH.branch_name;
                branch.address = bRANCH.address;
                branch.latitude = bRANCH.latitude;
                branch.longitude = bRANCH.longitude;
                // Updating also forces status back to 1, so this route reactivates a branch that
                // had another status.
                branch.status = 1;
                branch.last_updated_at = branch.last_updated_at;
                branch.updated_at = DateTime.Now;
                branch.created_by = bRANCH.created_by;

                await _context.SaveChangesAsync();
            }


            // Both the insert and the update path answer 201 with a Location header built from the
            // GetBRANCH route and the row's numeric id.
            return CreatedAtAction("GetBRANCH", new { id = branch.id }, branch);
        }

        // POST: svc/Branches/AutoBranch
        [HttpPost("AutoBranch")]
        public async Task<ActionResult<BRANCH>> PostAutoBranch(BRANCH bRANCH)
        {

            // Same branch_id lookup as PostBRANCH, so the two routes work on the same rows.
            BRANCH branch = await _context.BRANCHes.Where(m => m.branch_id == bRANCH.branch_id).FirstOrDefaultAsync();

            if (branch == null)
            {
                // INSERT
                BRANCH newBranch = new BRANCH();
                newBranch.branch_id = bRANCH.branch_id;
                newBranch.parent_id = bRANCH.parent_id;
                newBranch.branch_name = bRANCH.branch_name;
                newBranch.address = bRANCH.address;
                newBranch.latitude = bRANCH.latitude;
                newBranch.longitude = bRANCH.longitude;
                newBranch.status = 1;
                newBranch.created_at = DateTime.Now;
                newBranch.updated_at = DateTime.Now;
                newBranch.last_updated_at = DateTime.Now;
                newBranch.created_by = bRANCH.created_by;
                // Unlike PostBRANCH, the insert here copies branch_type from the request.
                newBranch.branch_type = bRANCH.branch_type;

                _context.BRANCHes.Add(newBranch);
                await _context.SaveChangesAsync();
                branch = newBranch;
            }
            else
            {

                // For an existing branch only branch_type changes; name, address, coordinates,
                // status and timestamps stay as stored.
                branch.branch_type = bRANCH.branch_type;
                await _context.SaveChangesAsync();


                return CreatedAtAction("GetBRANCH", new { id = branch.id }, branch);
            }


            return CreatedAtAction("GetBRANCH", new { id = branch.id }, branch);
        }

        private bool BRANCHExists(int id)
        {
            // The null-conditional turns a missing DbSet into a null bool?, which
            // GetValueOrDefault reports as false.
            return (_context.BRANCHes?.Any(e => e.id == id)).GetValueOrDefault();
        }


        private string getNewId()
        {
            // Guid.ToString gives 36 characters in the 8-4-4-4-12 hex form; removing the dashes
            // and upper-casing leaves 32 upper-case hex characters.
            string newGuidString = Guid.NewGuid().ToString();
            newGuidString = newGuidString.Replace("-", "");
            newGuidString = newGuidString.ToUpper();

            return newGuidString;
        }

        // GET: svc/Branches/GetDataPaging?draw=1&searchValue=xxx&start=0&length=5
        [HttpGet("GetDataPaging")]
        public async Task<ActionResult> GetDataPaging([FromQuery] DataTablePagingViewModel param)
        {
            // data query 
            var dataQuery = _context.BRANCHes
            .Select(x => new BranchesViewModel
            {
                // add selected column
                id = x.id,
                branch_id = x.branch_id,
                parent_id = x.parent_id,
                branch_type = x.branch_type,
                branch_name = x.branch_name,
                address = x.address,
                latitude = x.latitude,
                longitude = x.longitude,
                status = x.status,
                created_at = x.created_at,
                updated_at = x.updated_at,
                last_updated_at = x.last_updated_at,
                created_by = x.created_by,
                branch_type_text = x.branch_type == 1 ? "Kantor Pusat" : (x.branch_type == 2 ? "Kantor Wilayah" : (x.branch_type == 3 ? "Kantor Pertahanan" : "Lainnya")),
                status_text = x.status == 1 ? "Aktif" : "Tidak Aktif",
            });

            // recordsTotal counts every row before any search, while recordsFiltered below counts
            // after it; the data table uses both to show its totals.
            int recordsTotal = await dataQuery.CountAsync();

            // searchValue custom textbox
            if (param.searchValue != "null")
            {

                string search = param.searchValue.ToLower();
                // Because the search runs on the projected view model, the computed
                // branch_type_text and status_text labels can be matched too; a search of "aktif"
                // matches both "Aktif" and "Tidak Aktif" rows.
                dataQuery = dataQuery
                .Where(x => x.address!.ToLower().Contains(search)
                || x.branch_name!.ToLower().Contains(search)
                || x.latitude!.ToLower().Contains(search)
                || x.longitude!.ToLower().Contains(search)
                || x.branch_type_text!.ToLower().Contains(search)
                || x.status_text!.ToLower().Contains(search)
                );
            }

            int recordsFiltered = await dataQuery.CountAsync();

            // sorting
            if (!string.IsNullOrEmpty(param.sortColumn))
            {
                // Only "asc" in any letter case sorts ascending; every other direction value sorts
                // descending.
                var sortDirection = param.sortDirection.ToLower() == "asc";
                // An unrecognised column name falls back to ascending id. When sortColumn is empty
                // no ordering is applied at all, so the Skip and Take below then run on the
                // query's natural order.
                dataQuery = param.sortColumn switch
                {
                    "address" => sortDirection ? dataQuery.OrderBy(d => d.address) : dataQuery.OrderByDescending(d => d.address),
                    "latitude" => sortDirection ? dataQuery.OrderBy(d => d.latitude) : dataQuery.OrderByDescending(d => d.latitude),
                    "longitude" => sortDirection ? dataQuery.OrderBy(d => d.longitude) : dataQuery.OrderByDescending(d => d.longitude),
                    "branch_type_text" => sortDirection ? dataQuery.OrderBy(d => d.branch_type_text) : dataQuery.OrderByDescending(d => d.branch_type_text),
                    "status_text" => sortDirection ? dataQuery.OrderBy(d => d.status_text) : dataQuery.OrderByDescending(d => d.status_text),
                    _ => dataQuery.OrderBy(d => d.id)
                };
            }

            // getAllData checkbox
            var data = param.getAllData.GetValueOrDefault() ? await dataQuery.ToListAsync() : await dataQuery.Skip(param.start).Take(param.length).ToListAsync();

            // draw is echoed back unchanged so the client can match this reply to its request.
            return Ok(new
            {
                param.draw,
                recordsTotal,
                recordsFiltered,
                data
            });
        }

        // GET: svc/Branches/GetDataById/5
        [HttpGet("GetDataById/{id}")]
        public async Task<ActionResult<BRANCH>> GetDataById(int id)
        {
            // Unlike FindAsync in GetBRANCH, this always runs a query against the database.
            var data = await _context.BRANCHes.FirstOrDefaultAsync(x => x.id == id);

            if (data == null)
            {
                return NotFound();
            }

            return data!;
        }

        // POST: svc/Branches/PostDataBranch
        [HttpPost("PostDataBranch")]
        public async Task<ActionResult<BRANCH>> PostDataBranch([FromBody] BRANCH param)
        {

            // Returns 400 when the request body binds to null.
            if (param == null)
            {
                return BadRequest("param not null");
            }

            // auto ids: numbered by the database
            param.id = 0;

            // AddAsync only marks the entity as added; nothing is written until SaveChangesAsync.
            await _context.BRANCHes.AddAsync(param);

            try
            {
                await _context.SaveChangesAsync();
                // After a successful save param.id holds the key the database generated, so the
                // Location header points at GetDataById for the new row.
                return CreatedAtAction("GetDataById", new { id = param.id }, param);
            }
            catch (Exception e)
            {
                // Any failure while saving, such as a constraint violation, is returned as 400
                // carrying the exception message.
                return BadRequest("Error saving data: " + e.Message);
            }
        }

        // PUT: svc/Branches/PutDataBranch
        [HttpPut("PutDataBranch")]
        public async Task<ActionResult<BRANCH>> PutDataBranch([FromBody] BRANCH param)
        {

            if (param == null)
            {
                return BadRequest("param not null");
            }

            // get data existing
            var existData = await _context.BRANCHes.FirstOrDefaultAsync(x => x.id == param.id);

            // Rows are matched on the numeric id here, not on branch_id as in the upsert routes.
            if (existData == null)
            {
                return NotFound("Data not found");
            }

            // update data
            existData.branch_id = param.branch_id;
            existData.parent_id = param.parent_id;
            existData.branch_type = param.branch_type;
            existData.branch_name = param.branch_name;
            existData.address = param.address;
            existData.latitude = param.latitude;
            existData.longitude = param.longitude;
            existData.status = param.status;
            // created_at and created_by are copied from the request, so a client that omits them
            // overwrites the stored values. updated_at and last_updated_at are never touched by
            // this route.
            existData.created_at = param.created_at;
            existData.created_by = param.created_by;

            try
            {
                await _context.SaveChangesAsync();
                // The tracked entity is returned, so the response reflects the values just saved.
                return Ok(existData);
            }
            catch (Exception e)
            {
                return BadRequest("Error updating data: " + e.Message);
            }
        }

        // DELETE: svc/Branches/DeleteDataBranch/5
        [HttpDelete("DeleteDataBranch/{id}")]
        public async Task<IActionResult> DeleteDataBranch(int id)
        {
            var existData = await _context.BRANCHes.FirstOrDefaultAsync(x => x.id == id);

            if (existData == null)
            {
                return NotFound("Data not found");
            }

            // Remove only marks the entity as deleted; the DELETE statement is issued by
            // SaveChangesAsync below.
            _context.BRANCHes.Remove(existData);

            try
            {
                await _context.SaveChangesAsync();
                // A successful delete answers 204 with no body. A missing id was already answered
                // with 404 above, and a save failure is answered with 400 carrying the message.
                return NoContent();
            }
            catch (Exception e)
            {
                return BadRequest("Error deleting data: " + e.Message);
            }
        }

    }
}
