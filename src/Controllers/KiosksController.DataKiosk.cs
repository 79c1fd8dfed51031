/*
 * Chooses the kiosk rows a caller may list from a login type, a user id and an optional email. SSO
 * callers are treated as a branch and scoped by branch_type. Other callers with an email are
 * checked against USERs and scoped by role, falling back to their branch. Callers without an email
 * get all kiosks only when their role is verifikator. Every path that finds nothing returns an
 * empty list, never null.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Models;
using SignalBroker.ViewModels;

namespace SignalBroker.Controllers;

public partial class KiosksController : ControllerBase
{
    [HttpPost("[action]")]
    public async Task<ActionResult<List<KIOSK>?>> GetDataKiosk(DataTablePagingByRoleViewModel param)
    {
        List<KIOSK> dataKiosk = new List<KIOSK>();
        if(param.loginType == "sso")
        {
            // Uppercased once and compared against uppercased branch_id values.
            var branchIds = param.userId.ToUpper();
            var branch = await _context.BRANCHes.FirstOrDefaultAsync(x => x.branch_id.ToUpper() == branchIds);
            if(branch is not null)
            {
                if(branch.branch_type == 1)
                {
                    dataKiosk = await _context.KIOSKs.ToListAsync();
                }
                else if(branch.branch_type == 2)
                {
                    // Type 2 lists the kiosks of direct child branches through one subquery. Here
                    // parent_id is compared with the uppercased id as stored, without uppercasing
                    // the column.
                    dataKiosk = await _context.KIOSKs.Where(k => _context.BRANCHes.Where(b => b.parent_id == branchIds).Select(b => b.branch_id).Contains(k.branch_id)).ToListAsync();
                }
                else if(branch.branch_type == 3)
                {
                    dataKiosk = await _context.KIOSKs.Where(x => x.branch_id.ToUpper() == branchIds).ToListAsync();
                }
            }
        }
        else
        {
            if(!string.IsNullOrEmpty(param.emailUser))
            {
                var userIds = param.userId.ToUpper();
                // Both user_id and email must match, each compared case-insensitively by
                // normalizing both sides.
                var user = await _context.USERs.Where(m => m.user_id.ToUpper() == userIds && m.email.ToLower() == param.emailUser.ToLower()).FirstOrDefaultAsync();
                if(user is not null)
                {
                    string role = user?.role.ToLower() ?? "";
                    string branchUser = user?.branch_id?.ToUpper() ?? "";
                    
                    // Roles are lowercased first, so "Admin" and "ADMIN" also see all kiosks.
                    if(role == "admin" || role == "verifikator" || role == "sa")
                    {
                        dataKiosk = await _context.KIOSKs.ToListAsync();
                    }
                    else if(role == "engineer")
                    {
                        // Access-group rows are joined to kiosks by code and filtered on the
                        // uppercased id. Only a subset of kiosk fields is copied into each new
                        // KIOSK.
                        var data = from group_kiosk in _context.ACCESS_GROUP_KIOSKs join kiosk in _context.KIOSKs on group_kiosk.kd_kiosk equals kiosk.kd_kiosk select new {ACCESS_GROUP_KIOSK = group_kiosk, KIOSK = kiosk};
                        var datas = data.Where(m=>m.ACCESS_GROUP_KIOSK.user_id==userIds);
                        foreach(var i in datas)
                        {
                            dataKiosk.Add(new KIOSK
                            {
                                id = i.KIOSK.id,
                                kd_kiosk = i.KIOSK.kd_kiosk,
                                province = i.KIOSK.province,
                                location = i.KIOSK.location,
                                address = i.KIOSK.address,
                                created_at = i.KIOSK.created_at,
                                created_by = i.KIOSK.created_by
                            });
                        }
                    }
                    else
                    {
                        // Other roles fall back to the same branch_type rule as SSO, using the
                        // user's branch_id uppercased.
                        var branch = await _context.BRANCHes.Where(m=>m.branch_id.ToUpper()==branchUser).FirstOrDefaultAsync();
                    if(branch is not null)
                    {
                        if(branch.branch_type == 1)
                        {
                            dataKiosk = await _context.KIOSKs.ToListAsync();
                        }
                        else if(branch.branch_type == 2)
                        {
                            dataKiosk = await _context.KIOSKs.Where(k => _context.BRANCHes.Where(b => b.parent_id == branchUser).Select(b => b.branch_id).Contains(k.branch_id)).ToListAsync();
                        }
                        else if(branch.branch_type == 3)
                        {
                            dataKiosk = await _context.KIOSKs.Where(x => x.branch_id.ToUpper() == branchUser).ToListAsync();
                        }
                    }
                    }
                }
            }
            else
            {
                // Without an email the user id is matched exactly, and only the verifikator role,
                // in any casing, gets rows.
                var user = await _context.USERs.Where(m => m.user_id == param.userId).FirstOrDefaultAsync();
                
                if(user is not null && user.role.ToLower() == "verifikator")
                {
                    dataKiosk = await _context.KIOSKs.ToListAsync();
                }
            }
        }
        // An empty list serializes as [] with 200.
        return dataKiosk;
    }
}
