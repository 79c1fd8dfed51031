/*
 * Loads every DOWNTIME record whose status is not "Closed" through the shared _context and returns
 * them as the action result.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Models;

namespace SignalBroker.Controllers
{
    public partial class DowntimesController : ControllerBase
    {
        public async Task<ActionResult<IEnumerable<DOWNTIME>>> GetAktif()
        {
            var aktif = await _context.DOWNTIMEs
                .Where(m => m.status != "Closed")
                .ToListAsync();

            // The list converts implicitly to ActionResult, so no open records yields an empty
            // list.
            return aktif;
        }

    }
}
