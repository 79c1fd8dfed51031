/*
 * Builds a paged verification report: each verification row is joined to its kiosk, the rows are
 * scoped by the caller's role and then filtered by date and kiosk in the database. The search,
 * sort and page slice then run in memory. The reply has the draw, recordsTotal, recordsFiltered
 * and data fields.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Models;
using SignalBroker.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace SignalBroker.Controllers
{
	public partial class ReportsController : ControllerBase
	{
		[HttpPost]
		[Route("GetVerificationReport")]
		public async Task<IActionResult> GetVerificationReport(ReportPagingViewModel param)
		{
			if (param == null) return BadRequest("Invalid request.");

			var data = await _context.USERs.FirstOrDefaultAsync(x => x.user_id == param.user_id);
			// The inner join drops verifications whose kd_kiosk has no KIOSKs row.
			// created_at_formatted is null when created_at is null.
			var query = _context.VERIFICATIONs
								.Join(_context.KIOSKs, 
										v => v.kd_kiosk, 
										k => k.kd_kiosk, 
										(v, k) => new ReportVerificationViewModel
										{ 
											id = v.id, 
											transaction_id = v.transaction_id, 
											pic = v.pic, 
											kd_kiosk = v.kd_kiosk, 
											client_id= v.client_id,
											province = k.province,
											location = k.location,
											address = k.address,
											created_at = v.created_at,
											created_at_formatted = v.created_at.HasValue ? v.created_at.Value.ToString("dd MMM yyyy HH:mm:ss") : null
										});

			// The role is compared without regard to case. An "engineer" sees only the kiosks
			// listed for their user_id in ACCESS_GROUP_KIOSKs, and any other role, or an unknown
			// user, sees all kiosks.
			if (data?.role?.ToLower() == "engineer")
			{
				var user = await _context.USERs.FirstOrDefaultAsync(x => x.user_id == param.user_id);
				if (user != null)
				{
					query = query.Where(p => _context.ACCESS_GROUP_KIOSKs.Where(agk => agk.user_id == user.user_id).Select(agk => agk.kd_kiosk).Contains(p.kd_kiosk));
				}
			}

			// totalRecords is counted after the role scope but before the date, kiosk and search
			// filters.
			var totalRecords = await query.CountAsync();

			if (param.start_date != null && param.end_date != null)
			{
				// The end bound moves to 23:59:59 of its day, but start_date is compared as given,
				// time of day included. Rows without created_at are excluded whenever a range is
				// set.
				var endDates = param.end_date.Value.Date.AddDays(1).AddSeconds(-1);
				query = query.Where(x => x.created_at.HasValue && x.created_at.Value >= param.start_date && x.created_at.Value <= endDates);
			}

			if (!String.IsNullOrEmpty(param.kd_kiosk))
			{
				query = query.Where(x => x.kd_kiosk == param.kd_kiosk);
			}

			var lstData = await query.ToListAsync();

			// The search is a case-insensitive substring test over the text fields, with nulls
			// treated as empty. The literal "null" means no search.
			if (!String.IsNullOrEmpty(param.paging.searchValue) && param.paging.searchValue != "null")
			{
				var search = param.paging.searchValue.ToLower();
				lstData = lstData.Where(x => (x.transaction_id ?? "").ToLower().Contains(search) ||
							(x.pic ?? "").ToLower().Contains(search) ||
							(x.kd_kiosk ?? "").ToLower().Contains(search) ||
							(x.client_id ?? "").ToLower().Contains(search) ||
							(x.province ?? "").ToLower().Contains(search) ||
							(x.location ?? "").ToLower().Contains(search) ||
							(x.address ?? "").ToLower().Contains(search) ||
							(x.created_at_formatted ?? "").ToLower().Contains(search)
							).ToList();
			}

			var filteredRecords = lstData.Count();

			var sortAscending = param.paging.sortDirection.ToLower() == "asc";

			// The columns with no case here, created_at among them, fall back to ascending id
			// order. Any direction other than "asc" sorts descending.
			lstData = param.paging.sortColumn switch
			{
				"kd_kiosk" => sortAscending ? lstData.OrderBy(d => d.kd_kiosk).ToList() : lstData.OrderByDescending(d => d.kd_kiosk).ToList(),
				"province" => sortAscending ? lstData.OrderBy(d => d.province).ToList() : lstData.OrderByDescending(d => d.province).ToList(),
				"location" => sortAscending ? lstData.OrderBy(d => d.location).ToList() : lstData.OrderByDescending(d => d.location).ToList(),
				"transaction_id" => sortAscending ? lstData.OrderBy(d => d.transaction_id).ToList() : lstData.OrderByDescending(d => d.transaction_id).ToList(),
				"pic" => sortAscending ? lstData.OrderBy(d => d.pic).ToList() : lstData.OrderByDescending(d => d.pic).ToList(),
				"client_id" => sortAscending ? lstData.OrderBy(d => d.client_id).ToList() : lstData.OrderByDescending(d => d.client_id).ToList(),
				"address" => sortAscending ? lstData.OrderBy(d => d.address).ToList() : lstData.OrderByDescending(d => d.address).ToList(),
				_ => lstData.OrderBy(d => d.id).ToList()
			};

			// When getAllData is true, every filtered row is returned. Otherwise start and length
			// select one page.
			var dataTable = param.paging.getAllData == true ? lstData.ToList() : lstData.Skip(param.paging.start).Take(param.paging.length).ToList();

			var result = new
			{
				draw = param.paging.draw,
				recordsTotal = totalRecords,
				recordsFiltered = filteredRecords, 
				data = dataTable
			};

			return Ok(result);
		}
	}
}
