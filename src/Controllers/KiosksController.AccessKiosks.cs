/*
 * Builds the list of kiosks an id may reach, treating the same id twice: once as a user_id in
 * USERs and once, case-insensitively, as a branch_id in BRANCHes. Both lookups append to one list.
 * An id matching both a user and a branch yields both sets, and a kiosk can then appear more than
 * once. A user's role or a branch's type decides whether all kiosks, an access-group subset or a
 * branch subset is added. An id matching neither returns an empty list with 200.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Models;
using System.Data;
using QRCoder;
using SignalBroker.ViewModels;
using Microsoft.AspNetCore.Authorization;
using System.Net.Mail;

namespace SignalBroker.Controllers
{
    public partial class KiosksController : ControllerBase
    {
        // GET: svc/Kiosks/AccessKiosks?user_id=""
        [HttpGet("AccessKiosks")]
        public async Task<ActionResult<List<AccessKiosksVm>>> GetKiosks_AccessAuthenAuthor([FromQuery] string user_id)
        {
            // Shared accumulator for both the user and branch lookups below; never null.
            List<AccessKiosksVm> _AccessKiosksVm = new List<AccessKiosksVm>();

            // check role admin
            var _USER = await _context.USERs.Where(m => m.user_id == user_id).FirstOrDefaultAsync();

            if(_USER != null)
            {
                // Exact, case-sensitive match; only "admin" gets the full kiosk table here.
                if(_USER.role == "admin")
                {
                    List<KIOSK> _KIOSK = await _context.KIOSKs.ToListAsync();

                    foreach(KIOSK kiosk in _KIOSK)
                    {
                        // Rows from the kiosk table carry the kiosk's own id and an empty user_id,
                        // since no access-group row stands behind them.
                        _AccessKiosksVm.Add(new AccessKiosksVm
                        {
                            id = kiosk.id,
                            user_id = "",
                            kd_kiosk = kiosk.kd_kiosk,
                            province = kiosk.province,
                            location = kiosk.location,
                            address = kiosk.address,
                            created_at = kiosk.created_at,
                            created_by = kiosk.created_by

                        });
                    }

                }
                else
                {
                    // Engineers and every other non-admin role run the same access-group join
                    // below, so the split on "engineer" does not change the result.
                    if (_USER.role == "engineer")
                    {
                        // Inner join of access-group rows with kiosks by code, filtered to this
                        // user_id; group rows whose code has no kiosk are dropped.
                        var _ACCESS_GROUP_KIOSK = _context.ACCESS_GROUP_KIOSKs.Join(_context.KIOSKs, group_kiosk => group_kiosk.kd_kiosk, kiosk => kiosk.kd_kiosk, (group_kiosk, kiosk) => new { group_kiosk, kiosk }).Where(m => m.group_kiosk.user_id == user_id);

                        // Enumerating the IQueryable runs the query here, synchronously, and
                        // streams rows as they are read.
                        foreach (var _access_group_kiosk in _ACCESS_GROUP_KIOSK)
                        {
                            // Here id, user_id, created_at and created_by come from the
                            // access-group row, not the kiosk, so id is not a kiosk id in this
                            // branch.
                            _AccessKiosksVm.Add(new AccessKiosksVm
                            {
                                id = _access_group_kiosk.group_kiosk.id,
                                user_id = _access_group_kiosk.group_kiosk.user_id,
                                kd_kiosk = _access_group_kiosk.group_kiosk.kd_kiosk,
                                province = _access_group_kiosk.kiosk.province,
                                location = _access_group_kiosk.kiosk.location,
                                address = _access_group_kiosk.kiosk.address,
                                created_at = _access_group_kiosk.group_kiosk.created_at,
                                created_by = _access_group_kiosk.group_kiosk.created_by

                            });
                        }
                    }
                    else
                    {
                        var _ACCESS_GROUP_KIOSK = _context.ACCESS_GROUP_KIOSKs.Join(_context.KIOSKs, group_kiosk => group_kiosk.kd_kiosk, kiosk => kiosk.kd_kiosk, (group_kiosk, kiosk) => new { group_kiosk, kiosk }).Where(m => m.group_kiosk.user_id == user_id);

                        foreach (var _access_group_kiosk in _ACCESS_GROUP_KIOSK)
                        {
                            _AccessKiosksVm.Add(new AccessKiosksVm
                            {
                                id = _access_group_kiosk.group_kiosk.id,
                                user_id = _access_group_kiosk.group_kiosk.user_id,
                                kd_kiosk = _access_group_kiosk.group_kiosk.kd_kiosk,
                                province = _access_group_kiosk.kiosk.province,
                                location = _access_group_kiosk.kiosk.location,
                                address = _access_group_kiosk.kiosk.address,
                                created_at = _access_group_kiosk.group_kiosk.created_at,
                                created_by = _access_group_kiosk.group_kiosk.created_by

                            });
                        }
                    }
                }
            }

            // Runs even when a user was found above; the id is compared uppercased on both sides.
            var _BRANCH = await _context.BRANCHes.Where(m => m.branch_id.ToUpper() == user_id.ToUpper()).FirstOrDefaultAsync();

            if(_BRANCH != null)
            {
                // Type 1 adds the whole kiosk table.
                if(_BRANCH.branch_type == 1)
                {
                    List<KIOSK> _KIOSK = await _context.KIOSKs.ToListAsync();

                    foreach (KIOSK kiosk in _KIOSK)
                    {
                        _AccessKiosksVm.Add(new AccessKiosksVm
                        {
                            id = kiosk.id,
                            user_id = "",
                            kd_kiosk = kiosk.kd_kiosk,
                            province = kiosk.province,
                            location = kiosk.location,
                            address = kiosk.address,
                            created_at = kiosk.created_at,
                            created_by = kiosk.created_by

                        });
                    }
                    
                }
                else
                {
                    if(_BRANCH.branch_type == 2)
                    {
                        // Type 2 treats the id as a parent and collects its direct child branches;
                        // kiosks stored on the parent itself are not included.
                        var _ListBRANCH = await _context.BRANCHes.Where(x => x.parent_id.ToUpper() == user_id.ToUpper()).ToListAsync();
                        
                        foreach (var branchItem in _ListBRANCH)
                        {
                            // One query per child branch, so the list is grouped by child in the
                            // order the children were returned.
                            List<KIOSK> _KIOSK = await _context.KIOSKs.Where(x => x.branch_id.ToUpper() == branchItem.branch_id.ToUpper()).ToListAsync();

                            foreach (KIOSK kiosk in _KIOSK)
                            {
                                _AccessKiosksVm.Add(new AccessKiosksVm
                                {
                                    id = kiosk.id,
                                    user_id = "",
                                    kd_kiosk = kiosk.kd_kiosk,
                                    province = kiosk.province,
                                    location = kiosk.location,
                                    address = kiosk.address,
                                    created_at = kiosk.created_at,
                                    created_by = kiosk.created_by

                                });
                            }
                        }
                    }
                    else
                    {
                        // Type 3 adds the kiosks whose branch_id equals the id itself; any other
                        // branch_type adds nothing.
                        if(_BRANCH.branch_type == 3)
                        {
                            List<KIOSK> _KIOSK = await _context.KIOSKs.Where(x => x.branch_id.ToUpper() == user_id.ToUpper()).ToListAsync();

                            foreach (KIOSK kiosk in _KIOSK)
                            {
                                _AccessKiosksVm.Add(new AccessKiosksVm
                                {
                                    id = kiosk.id,
                                    user_id = "",
                                    kd_kiosk = kiosk.kd_kiosk,
                                    province = kiosk.province,
                                    location = kiosk.location,
                                    address = kiosk.address,
                                    created_at = kiosk.created_at,
                                    created_by = kiosk.created_by

                                });
                            }
                        }
                    }
                }
            }

            // Returned as the action's value and serialized with a 200 even when empty.
            return _AccessKiosksVm;
        }
    }
}
