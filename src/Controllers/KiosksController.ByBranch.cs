/*
 * Two endpoints resolve which kiosks belong to a branch scope using the same three-level rule.
 * Type 1 sees every kiosk, type 2 sees the kiosks of its direct child branches, and type 3 sees
 * only its own kiosks. Gets_Kiosk takes the branch id and type straight from the query string,
 * while GetKIOSKsAccessByUser derives them from a user's stored branch. Branch id "SA" means every
 * kiosk in both.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Models;
using SignalBroker.ViewModels;

namespace SignalBroker.Controllers
{
    public partial class KiosksController : ControllerBase
    {
        [HttpGet("get-kiosk")]
        public async Task<ActionResult<IEnumerable<KIOSK>>> Gets_Kiosk(string branch_id, int branch_type)
        {
            // This exact, case-sensitive "SA" check wins before branch_type is read.
            if (branch_id == "SA")
            {
                var Kiosk_List = await _context.KIOSKs
                            .OrderBy(m => m.id)
                            .ToListAsync();
                return Kiosk_List;
            }
            else if (branch_type == 1)
            {
                var Kiosk_List = await _context.KIOSKs
                            .OrderBy(m => m.id)
                            .ToListAsync();
                return Kiosk_List;
            }
            else if (branch_type == 2)
            {
                // Type 2: parents are matched to branch_id case-insensitively, and each child's
                // kiosks are fetched in a separate query.
                var Kiosks = new List<KIOSK>();
                var Branch_List = await _context.BRANCHes
                            .Where(x => x.parent_id.ToUpper() == branch_id.ToUpper())
                            .ToListAsync();
                foreach(var branchItem in Branch_List)
                {
                    var Kiosk_List = await _context.KIOSKs
                            .Where(x => x.branch_id.ToUpper() == branchItem.branch_id.ToUpper())
                            .OrderBy(m => m.id)
                            .ToListAsync();
                    // Rows are rebuilt as new KIOSK objects with the listed fields only, so
                    // created_at and created_by keep their defaults in this branch alone.
                    foreach (var k in Kiosk_List)
                    {
                        Kiosks.Add(new KIOSK { id = k.id, kd_kiosk = k.kd_kiosk, client_id = k.client_id, sn_card_reader = k.sn_card_reader, sn_sam_card = k.sn_sam_card, serial_number = k.serial_number, version = k.version, branch_id = k.branch_id, province = k.province, location = k.location, address = k.address, latitude = k.latitude, longitude = k.longitude, status = k.status });
                    }
                }
                // Sorted by id inside each child branch only; the whole list is not re-sorted.
                return Kiosks;
            }
            else if (branch_type == 3)
            {
                var Kiosk_List = await _context.KIOSKs
                            .Where(x => x.branch_id.ToUpper() == branch_id.ToUpper())
                            .OrderBy(m => m.id)
                            .ToListAsync();
                return Kiosk_List;
            }
            // Any other branch_type returns a null value, which ASP.NET Core's default output
            // formatting sends as 204 No Content.
            return null;
        }

        [HttpGet("access_user")]
        public async Task<ActionResult<List<AccessKiosksVm>>> GetKIOSKsAccessByUser(string user_id)
        {
            // The user is found by its id column converted to text, not by the user_id column; an
            // unknown id gives 404.
            var User_Detils = await _context.USERs
                            .Where(x => x.id.ToString() == user_id)
                            .FirstOrDefaultAsync();
            if (User_Detils == null)
            {
                return NotFound();
            }
            var return_data = new List<AccessKiosksVm>();
            // The branch match here is exact, unlike the case-insensitive child and kiosk lookups.
            // A missing branch makes every type test below false.
            var User_Branch = await _context.BRANCHes.FirstOrDefaultAsync(b => b.branch_id == User_Detils.branch_id);
            if(User_Detils.branch_id == "SA" || User_Branch?.branch_type == 1)
            {
                var Data = await _context.KIOSKs.OrderBy(m => m.id).ToListAsync();
                foreach(var data in Data)
                {
                    // Each kiosk maps kd_kiosk to KIOSK_ID, id to KIOSK_KEY and branch_id to SSID.
                    return_data.Add(new AccessKiosksVm()
                    {
                        KIOSK_ID = data.kd_kiosk,
                        KIOSK_KEY = data.id,
                        SSID = data.branch_id
                    });
                }
                return return_data;
            }
            else if(User_Branch?.branch_type == 2)
            {
                // Children of the user's branch, compared case-insensitively, are each queried for
                // their kiosks in turn.
                var Branch_List = await _context.BRANCHes
                            .Where(x => x.parent_id.ToUpper() == User_Detils.branch_id.ToUpper())
                            .ToListAsync();
                foreach(var branchItem in Branch_List)
                {
                    var Data_List = await _context.KIOSKs
                            .Where(x => x.branch_id.ToUpper() == branchItem.branch_id.ToUpper())
                            .OrderBy(m => m.id)
                            .ToListAsync();
                    foreach(var data in Data_List)
                    {
                        return_data.Add(new AccessKiosksVm()
                        {
                            KIOSK_ID = data.kd_kiosk,
                            KIOSK_KEY = data.id,
                            SSID = data.branch_id
                        });
                    }
                }
                return return_data;
            }
            else if(User_Branch?.branch_type == 3)
            {
                var Data_List = await _context.KIOSKs
                            .Where(x => x.branch_id.ToUpper() == User_Detils.branch_id.ToUpper())
                            .OrderBy(m => m.id)
                            .ToListAsync();

                foreach(var data in Data_List)
                {
                    return_data.Add(new AccessKiosksVm()
                    {
                        KIOSK_ID = data.kd_kiosk,
                        KIOSK_KEY = data.id,
                        SSID = data.branch_id
                    });
                }

                return return_data;
            }

            // Users whose branch is missing or of another type get an empty list rather than 404.
            return return_data;
        }
    }
}
