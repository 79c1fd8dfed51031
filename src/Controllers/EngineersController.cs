/*
 * Serves engineer users and their kiosk access over HTTP under svc/Engineers, reading and writing
 * through one injected SignalDataContext. Two listing actions return engineers either whole or in
 * the draw/recordsTotal/recordsFiltered/data shape of a DataTables server-side response, with
 * search, sort and paging done in memory. Kiosk access is kept as ACCESS_GROUP_KIOSK rows linking
 * a user_id to a kd_kiosk. AddKiosk inserts such a row only when the pair is new, and DeleteKiosk
 * removes one by id and user_id. The actions are independent and need no order of calls.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Models;
using SignalBroker.ViewModels;
using System.Data;

namespace SignalBroker.Controllers
{
    [Route("svc/[controller]")]
    [ApiController]
    public class EngineersController : ControllerBase
    {
        /// <summary>
        /// The context comes from dependency injection and is the only state the actions share.
        /// </summary>
        private readonly SignalDataContext _context;

        public EngineersController(SignalDataContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<USER>>> GetUsers()
        {
            // Only users whose role is exactly "engineer" are returned, ordered by id. With no
            // matches the result is an empty list.
            var user = await _context.USERs.Where(m => m.role == "engineer").OrderBy(m => m.id).ToListAsync();
            if (user == null) return NotFound();

            return user;
        }

        [HttpGet("ByUserId/{user_id}")]
        public async Task<ActionResult<List<AccessKiosksVm>>> GetByUsersId(string user_id)
        {
            List<AccessKiosksVm> users = new List<AccessKiosksVm>();

            // The inner join drops any access row whose kd_kiosk has no matching KIOSK. The query
            // runs when the foreach enumerates it.
            var userQuery = from group_kiosk in _context.ACCESS_GROUP_KIOSKs
                            join kiosk in _context.KIOSKs on group_kiosk.kd_kiosk equals kiosk.kd_kiosk
                            where group_kiosk.user_id == user_id
                            select new { group_kiosk, kiosk };

            foreach (var item in userQuery)
            {
                // Each row is flattened into one view model: access fields come from the group
                // row, and province, location and address come from the kiosk.
                users.Add(new AccessKiosksVm
                {
                    id = item.group_kiosk.id,
                    user_id = item.group_kiosk.user_id,
                    kd_kiosk = item.group_kiosk.kd_kiosk,
                    province = item.kiosk.province,
                    location = item.kiosk.location,
                    address = item.kiosk.address,
                    created_at = item.group_kiosk.created_at,
                    created_by = item.group_kiosk.created_by
                });
            }

            return users;
        }

        [HttpPost("AddKiosk")]
        public async Task<ActionResult<ResponseMessage>> AddKiosk(ACCESS_GROUP_KIOSK collection)
        {
            ResponseMessage response = new ResponseMessage();

            if (_context.KIOSKs == null)
            {
                response.code = 200;
                response.status = false;
                response.message = "Entity set 'SignalDataContext.KIOSKs'  is null.";
                return response;
            }
            // A duplicate is the same kd_kiosk and user_id pair, so each user holds a kiosk at
            // most once.
            var accessGroup = await _context.ACCESS_GROUP_KIOSKs.Where(m => m.kd_kiosk == collection.kd_kiosk && m.user_id == collection.user_id).FirstOrDefaultAsync();
            if (accessGroup == null)
            {
                // Any created_at sent by the client is overwritten with the server's local time
                // before the insert.
                collection.created_at = DateTime.Now;

                _context.ACCESS_GROUP_KIOSKs.Add(collection);
                await _context.SaveChangesAsync();

                response.code = 201;
                response.status = true;
                response.message = "Create access success";
                return response;
            }

            // An existing pair yields a 404 whose body carries the message.
            response.code = 404;
            response.status = false;
            response.message = "Kiosk already exist";
            return NotFound(response);
        }

        [HttpPost("DeleteKiosk")]
        public async Task<ActionResult<ResponseMessage>> DeleteKiosk(ACCESS_GROUP_KIOSK collection)
        {
            ResponseMessage response = new ResponseMessage();

            if (_context.KIOSKs == null)
            {
                response.code = 200;
                response.status = false;
                response.message = "Entity set 'SignalDataContext.KIOSKs'  is null.";
                return response;
            }
            // Both id and user_id must match. An id that belongs to another user finds nothing and
            // gives 404.
            var accessGroup = await _context.ACCESS_GROUP_KIOSKs.Where(m => m.id == collection.id && m.user_id == collection.user_id).FirstOrDefaultAsync();
            if (accessGroup != null)
            {
                _context.ACCESS_GROUP_KIOSKs.Remove(accessGroup);
                await _context.SaveChangesAsync();

                response.code = 200;
                response.status = true;
                response.message = "Delete kiosk success";
                return response;
            }

            response.code = 404;
            response.status = false;
            response.message = "Kiosk not found";
            return NotFound(response);
        }

        [HttpGet("GetDataPaging")]
        public async Task<ActionResult> GetDataPaging([FromQuery] DataTablePagingViewModel param)
        {
            if (param == null) return BadRequest("Param should be empty");

            // Status 1 becomes "Aktif" and every other value, null included, becomes "Tidak
            // Aktif". A missing created_at gives a null formatted text.
            IQueryable<UsersViewModel> dataQuery = _context.USERs
                .Where(x => x.role == "engineer")
                .Select(x => new UsersViewModel
                {
                    id = x.id,
                    username = x.username,
                    email = x.email,
                    telepon = x.telepon,
                    role = x.role,
                    status_text = x.status == 1 ? "Aktif" : "Tidak Aktif",
                    created_at = x.created_at,
                    created_at_formatted = x.created_at.HasValue ? x.created_at.Value.ToString("dd MMM yyyy HH:mm:ss") : null,
                });

            // recordsTotal is counted in the database before any search. ToList then loads every
            // engineer, and the later filtering, sorting and paging run in memory.
            var recordsTotal = await dataQuery.CountAsync();
            var dataSelect = dataQuery.ToList();

            // Only the literal text "null" skips the search.
            if (param.searchValue != "null")
            {
                var search = param.searchValue.ToLower();

                // The search is a case-insensitive substring test across the shown columns, with
                // nulls treated as empty. For example, "akt" matches both "Aktif" and "Tidak
                // Aktif".
                dataSelect = dataSelect.Where(x => (x.username ?? "").ToLower().Contains(search)
                            || (x.email ?? "").ToLower().Contains(search)
                            || (x.telepon ?? "").ToLower().Contains(search)
                            || (x.role ?? "").ToLower().Contains(search)
                            || (x.status_text ?? "").ToLower().Contains(search)
                            || (x.created_at_formatted ?? "").ToLower().Contains(search)).ToList();
            }

            // recordsFiltered counts rows after the search but before paging.
            var recordsFiltered = dataSelect.Count();

            if (!string.IsNullOrEmpty(param.sortColumn))
            {
                // Any direction other than "asc", in any case, sorts descending.
                var sortBy = param.sortDirection.ToLower() == "asc";

                switch (param.sortColumn)
                {
                    case "username":
                        dataSelect = sortBy ? dataSelect.OrderBy(d => d.username).ToList() : dataSelect.OrderByDescending(d => d.username).ToList();
                        break;
                    case "email":
                        dataSelect = sortBy ? dataSelect.OrderBy(d => d.email).ToList() : dataSelect.OrderByDescending(d => d.email).ToList();
                        break;
                    case "telepon":
                        dataSelect = sortBy ? dataSelect.OrderBy(d => d.telepon).ToList() : dataSelect.OrderByDescending(d => d.telepon).ToList();
                        break;
                    case "role":
                        dataSelect = sortBy ? dataSelect.OrderBy(d => d.role).ToList() : dataSelect.OrderByDescending(d => d.role).ToList();
                        break;
                    case "status_text":
                        dataSelect = sortBy ? dataSelect.OrderBy(d => d.status_text).ToList() : dataSelect.OrderByDescending(d => d.status_text).ToList();
                        break;
                    // The formatted column sorts by the underlying DateTime, so 01 Feb 2024 comes
                    // after 31 Jan 2024 even though the text would order it earlier.
                    case "created_at_formatted":
                        dataSelect = sortBy ? dataSelect.OrderBy(d => d.created_at).ToList() : dataSelect.OrderByDescending(d => d.created_at).ToList();
                        break;
                    // An unknown column name falls back to ascending id and ignores the direction.
                    default:
                        dataSelect = dataSelect.OrderBy(d => d.id).ToList();
                        break;
                }
            }

            List<UsersViewModel> dataSelectRow;

            // getAllData returns every filtered row and ignores start and length.
            if (param.getAllData == true)
            {
                dataSelectRow = dataSelect.ToList();
            }
            else
            {
                // With start=20 and length=10, rows 21 to 30 of the filtered, sorted list are
                // returned.
                dataSelectRow = dataSelect.Skip(param.start).Take(param.length).ToList();
            }

            // draw is echoed back unchanged so the client can match this response to its request.
            var list = new { param.draw, recordsTotal, recordsFiltered, data = dataSelectRow };

            return Ok(list);
        }
    }
}
