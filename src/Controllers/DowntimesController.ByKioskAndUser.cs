/*
 * Serves downtime rows picked by status, either for one kiosk code or for the set of kiosks a user
 * may see. A downtime counts as closed only when its status equals "Closed", and every other
 * status value counts as open. The user endpoints load the user row first. A role other than
 * "engineer" sees every downtime of that status. An engineer sees only those whose kiosk code
 * appears in access_group_kiosks rows for that user_id. Exceptions are caught only to be rethrown,
 * so they reach the framework unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Models;

namespace SignalBroker.Controllers
{
    public partial class DowntimesController : ControllerBase
    {
        // GET: svc/Downtimes/getDowntimesClosed/kd_kiosk
        [HttpGet("getDowntimesClosed/{kd_kiosk}")]
        public async Task<ActionResult<IEnumerable<DOWNTIME>>> getDowntimesClosed(string kd_kiosk)
        {
            try
            {
                // Filters in the database; the list is empty, not null, when the kiosk has no
                // closed downtimes.
                var tbl = await this._context.DOWNTIMEs.Where(m => m.kd_kiosk == kd_kiosk && m.status == "Closed").ToListAsync();

                return tbl;
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace; the catch adds no handling.
                throw;
            }
        }

        // GET: svc/Downtimes/getDowntimesOpen/kd_kiosk
        [HttpGet("getDowntimesOpen/{kd_kiosk}")]
        public async Task<ActionResult<IEnumerable<DOWNTIME>>> getDowntimesOpen(string kd_kiosk)
        {
            try
            {
                // This is the inverse of getDowntimesClosed: any status other than "Closed" is
                // returned, so the two endpoints split a kiosk's downtimes between them.
                var tbl = await this._context.DOWNTIMEs.Where(m => m.kd_kiosk == kd_kiosk && m.status != "Closed").ToListAsync();

                return tbl;
            }
            catch (Exception)
            {
                throw;
            }
        }

        // GET: svc/Downtimes/getClosedDowntimes/user_id
        [HttpGet("getClosedDowntimes/{user_id}")]
        public async Task<ActionResult<IEnumerable<DOWNTIME>>> getClosedDowntimes(string user_id)
        {
            // Answers 404 before touching the user table when the DOWNTIMEs set is null.
            if (this._context.DOWNTIMEs == null)
            {
                return NotFound();
            }

            try
            {
                // Ambil User
                USER? user = await this._context.USERs.Where(m => m.user_id == user_id).FirstOrDefaultAsync();

                // If User NOT Engineer, Get all Downtimes
                if (user.role != "engineer")
                {
                    // The role is compared in memory with ordinal, case-sensitive equality, so
                    // only the exact text "engineer" takes the restricted path below.
                    var tbl = await this._context.DOWNTIMEs.Where(m => m.status == "Closed").ToListAsync();
                    return tbl;
                }

                // Get Downtimes Based on its Access Group
                var tbl2 = await this._context.DOWNTIMEs.FromSql($"select * from downtime where status='Closed' And kd_kiosk in(select kd_kiosk from access_group_kiosks where user_id={user_id})").ToListAsync();

                // FromSql turns the interpolated user_id into a database parameter instead of
                // splicing it into the SQL text. The subquery limits rows to kiosk codes linked to
                // that user.
                return tbl2;
            }
            catch (Exception)
            {
                throw;
            }
        }


        // GET: svc/Downtimes/getOpenDowntimes/user_id
        [HttpGet("getOpenDowntimes/{user_id}")]
        public async Task<ActionResult<IEnumerable<DOWNTIME>>> getOpenDowntimes(string user_id)
        {
            if (this._context.DOWNTIMEs == null)
            {
                return NotFound();
            }

            try
            {
                // Ambil User
                USER? user = await this._context.USERs.Where(m => m.user_id == user_id).FirstOrDefaultAsync();

                // If User NOT Engineer, Get all Downtimes
                if (user.role != "engineer")
                {
                    // Same split as getClosedDowntimes with the status test reversed, both here
                    // and in the raw SQL below.
                    var tbl = await this._context.DOWNTIMEs.Where(m => m.status != "Closed").ToListAsync();
                    return tbl;
                }

                // Get Downtimes Based on its Access Group
                var tbl2 = await this._context.DOWNTIMEs.FromSql($"select * from downtime where status !='Closed' And kd_kiosk in(select kd_kiosk from access_group_kiosks where user_id={user_id})").ToListAsync();

                return tbl2;
            }
            catch (Exception)
            {
                throw;
            }
        }

    }
}
