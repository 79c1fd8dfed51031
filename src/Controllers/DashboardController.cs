/*
 * Serves the data behind a kiosk dashboard from the EF Core context. GetDashboard joins all kiosks
 * with downtimes not marked "Closed". It returns the joined downtime rows plus map markers, each
 * kiosk appearing once on its own and once more per open downtime. GetDataDashboard keeps one
 * marker per kiosk from its highest-id downtime and can narrow them to a date range. It counts
 * kiosks in three statuses and adds print and verification totals, a month-by-month
 * print/verification series, and table counts with latest creation dates. The two actions share
 * nothing but the injected context and are independent of call order.
 */
using SignalBroker.Models;
using SignalBroker.ViewModels;
using Microsoft.AspNetCore.Mvc;
using System.Net.Mail;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using System.Data;

namespace SignalBroker.Controllers;


/// <summary>
/// Both actions sit under "svc/Dashboard" and need an authenticated user holding any one of the
/// listed roles.
/// </summary>
[ApiController]
[Authorize(Roles = "sa, admin, user, engineer")]
[Route("svc/[controller]")]
public class DashboardController : ControllerBase
{
    /// <summary>
    /// Every query in both actions goes through this context.
    /// </summary>
    private readonly SignalDataContext _context;
    private IConfiguration _config;
  


    /// <summary>
    /// Both dependencies come from dependency injection.
    /// </summary>
    public DashboardController(SignalDataContext context, IConfiguration config)
    {
        _context = context;
        _config = config;
    }

    [HttpGet]
    public async Task<ActionResult<DashboardViewModel>> GetDashboard()
    {

        // Both lists are fully loaded, so the join and loops below run in memory. The "Closed"
        // test is a database text comparison on the exact value.
        var kiosks = await _context.KIOSKs.OrderBy(m=>m.id).ToListAsync();
        var downtimes = await _context.DOWNTIMEs.Where(m=>m.status != "Closed").ToListAsync();

            // An inner join: a downtime whose kd_kiosk matches no kiosk is dropped, and a kiosk
            // code stored twice would repeat the downtime row.
            var joinedData = from downtime in downtimes
                         join kiosk in kiosks on downtime.kd_kiosk equals kiosk.kd_kiosk
                         select new
                         {
                             id = downtime.id,
                             downtime_id = downtime.downtime_id,
                             kd_kiosk = downtime.kd_kiosk,
                             client_id = downtime.client_id, 
                             province = kiosk.province,
                             location = kiosk.location,
                             address = kiosk.address,
                             downtime_reason = downtime.downtime_reason,
                             system_impacted = downtime.system_impacted,
                             resolution = downtime.resolution,
                             responsible_team = downtime.responsible_team,
                             status = downtime.status,
                             start_time = downtime.start_time,
                             end_time = downtime.end_time,
                             created_at = downtime.created_at, 
                             created_by = downtime.created_by,
                             action_time = downtime.action_time,
                             enginer = downtime.enginer,
                             closed_at = downtime.closed_at,
                             closed_by = downtime.closed_by
                         };
        // Rows are copied field for field and keep the order of the downtimes list, which has no
        // explicit sort.
        List<DowntimeViewModel> datas = new List<DowntimeViewModel>();
            foreach(var v in joinedData.ToList())
            {
                    datas.Add(new DowntimeViewModel{id = v.id,downtime_id= v.downtime_id, kd_kiosk= v.kd_kiosk, 
                    client_id= v.client_id,province = v.province, location = v.location, address = v.address,downtime_reason= v.downtime_reason, 
                    system_impacted  = v.system_impacted, resolution = v.resolution, responsible_team = v.responsible_team,status = v.status, start_time = v.start_time, 
                    end_time = v.end_time, created_at= v.created_at, created_by= v.created_by, action_time = v.action_time, enginer = v.enginer, closed_at = v.closed_at, 
                    closed_by = v.closed_by});
            }

            // A kiosk with two open downtimes yields three markers sharing its id and coordinates:
            // the base one plus one per downtime.
            List<MarkerKiosk> dataKiosk = new List<MarkerKiosk>();
            foreach(var v in kiosks)
            {
                // Status 0 gives "Inactive" and 1 gives "Active"; any other value leaves an empty
                // string.
                string statusText = "";                    
                if(v.status == 0)
                    statusText = "Inactive";
                else if(v.status == 1)
                    statusText = "Active";

                // The base marker has no reason and takes the server's current local time as
                // created_at.
                dataKiosk.Add(new MarkerKiosk{id = v.id, kd_kiosk = v.kd_kiosk, client_id = v.client_id,
                province = v.province, location = v.location, address = v.address, latitude= v.latitude, 
                longitude = v.longitude, downtime_reason = "", status = statusText, created_at = DateTime.Now});

                // Each kiosk scans the whole downtime list, so the cost grows with kiosks times
                // open downtimes.
                foreach(var dat in downtimes)
                {
                    if(v.kd_kiosk == dat.kd_kiosk)
                    {
                        dataKiosk.Add(new MarkerKiosk{id = v.id, kd_kiosk = v.kd_kiosk, client_id = v.client_id,
                province = v.province, location = v.location, address = v.address, latitude= v.latitude, 
                longitude = v.longitude, downtime_reason = dat.downtime_reason, status = dat.status, created_at = dat.created_at});
                    }
                }
            }

        // The markers and the downtime rows go back together in one response.
        DashboardViewModel data = new DashboardViewModel();
        data.kiosks = dataKiosk;
        data.downtimes = datas;
        return data;

    }

    /// <summary>
    /// The filter is bound from the query string; both date bounds may be absent.
    /// </summary>
    [HttpGet("GetDataDashboard")]
    public async Task<ActionResult<DashboardDataViewModel>> GetDataDashboard([FromQuery] FilterDataDashboardViewModel filter)
    {
         // These are loaded synchronously and include closed downtimes, unlike GetDashboard.
         var kiosks = _context.KIOSKs.OrderBy(m=>m.id).ToList();
        var downtimes = _context.DOWNTIMEs.ToList();

            // The group join keeps every kiosk, even one with no downtime. latestDowntime is the
            // downtime with the highest id, or null. Example: downtimes 4 "Closed" and 9
            // "maintenance" for one kiosk give that kiosk status "maintenance".
            var joinedData = from kiosk in kiosks
            join downtime in downtimes
                on kiosk.kd_kiosk equals downtime.kd_kiosk into downtimeGroup
            select new
            {
                kiosk = kiosk,
                latestDowntime = downtimeGroup
                                  .OrderByDescending(d => d.id)
                                  .FirstOrDefault()
            };
                         
        // There is exactly one marker per kiosk. With no downtime, the kiosk status maps 0/1 to
        // "Inactive"/"Active" and anything else to "Unknown". created_at falls back to the current
        // time.
        List<MarkerKiosk> dataKiosk = joinedData
                        .Select(x => new MarkerKiosk
                        {
                            id = x.kiosk.id,
                            kd_kiosk = x.kiosk.kd_kiosk,
                            client_id = x.kiosk.client_id,
                            province = x.kiosk.province,
                            location = x.kiosk.location,
                            address = x.kiosk.address,
                            latitude = x.kiosk.latitude,
                            longitude = x.kiosk.longitude,
                            downtime_reason = x.latestDowntime?.downtime_reason ?? "",  // fallback if null
                            status = x.latestDowntime == null
                                        ? (x.kiosk.status == 0 ? "Inactive" : x.kiosk.status == 1 ? "Active" : "Unknown")
                                        : x.latestDowntime.status,
                            created_at = x.latestDowntime?.created_at ?? DateTime.Now
                        }).OrderBy(x => x.id).ToList();


        // Filtering needs both bounds and includes both ends; with only one bound nothing is
        // removed. A kiosk with no downtime carries the current time, so it stays only when the
        // upper bound is at or after now. The narrowed list also feeds the three totals and
        // data_chart_kiosks.
        if (filter.tanggal_tiket_dari!= null && filter.tanggal_tiket_sampai != null)
        {
            dataKiosk = dataKiosk
                .Where(x => x.created_at >= filter.tanggal_tiket_dari && x.created_at <= filter.tanggal_tiket_sampai)
                .ToList();
        }

            // Each total counts distinct kiosk codes whose marker status matches the word
            // regardless of case.
            int totalStart = dataKiosk
            .Where(x => string.Equals(x.status.ToLower(), "start", StringComparison.OrdinalIgnoreCase))
                .Select(x => x.kd_kiosk)
                .Distinct()
                .Count();
            int totalMaintenance = dataKiosk
                .Where(x => string.Equals(x.status.ToLower(), "maintenance", StringComparison.OrdinalIgnoreCase))
                .Select(x => x.kd_kiosk)
                .Distinct()
                .Count();
            int totalWarning = dataKiosk
                .Where(x => string.Equals(x.status.ToLower(), "warning", StringComparison.OrdinalIgnoreCase))
                .Select(x => x.kd_kiosk)
                .Distinct()
                .Count();

        // These are three fixed entries in a fixed order. The "start" count is labelled "Tamper",
        // "maintenance" is labelled "Perbaikan" and "warning" is labelled "Peringatan", each with
        // a display color.
        var detailKiosk = new List<DetailKioskViewModel>();

        detailKiosk.Add(new DetailKioskViewModel
            {
                status_kiosk = "Tamper",
                color = "#ea2823",
                total = totalStart
            });
        detailKiosk.Add(new DetailKioskViewModel
            {
                status_kiosk = "Perbaikan",
                color = "#ffa500",
                total = totalMaintenance
            });
        detailKiosk.Add(new DetailKioskViewModel
            {
                status_kiosk = "Peringatan",
                color = "#ffff00",
                total = totalWarning
            });

        // cetak counts distinct (kd_kiosk, no_blangko) pairs among non-deleted prints, and verif
        // counts non-null kd_kiosk values in verifications. The two single-row subqueries are
        // cross-joined, so one row comes back with a fixed id of 1 and their sum as total.
        var totalTransaction = await _context.V_TOT_TRANSACTIONs
				                            .FromSql($"select 1 as id, cetak + verif as total , cetak,verif from (select count(xx.kd_kiosk) cetak from (select kd_kiosk from print where is_deleted=false group by kd_kiosk,no_blangko)xx) cetak ,\r\n(select count(kd_kiosk) verif from verifications) verif")
				                            .FirstOrDefaultAsync();

        // Distinct runs in the database on year, month, kiosk and blangko. One pair printed twice
        // in one month counts once there but counts in every month it appears. For example, two
        // prints of blangko 100 and one of blangko 101 in a month give total_cetak 2.
        var cetakData = _context.PRINTs
                .Where(p => p.created_at != null && p.is_deleted == false)
                .Select(p => new
                {
                    Year = p.created_at.Value.Year,
                    Month = p.created_at.Value.Month,
                    p.kd_kiosk,
                    p.no_blangko
                })
                .Distinct()
                .AsEnumerable()  // Force execution in-memory
                .GroupBy(x => new
                {
                    datmonth = $"{x.Year:D4}-{x.Month:D2}",
                    datyear = x.Year.ToString()
                })
                .Select(g => new
                {
                    g.Key.datmonth,
                    g.Key.datyear,
                    total_cetak = g.Count()
                })
                .ToList();

            // Unlike prints, every verification with a created_at counts, with no distinct step.
            var verificationData = _context.VERIFICATIONs
                .Where(v => v.created_at != null)
                .Select(v => new
                {
                    Year = v.created_at.Value.Year,
                    Month = v.created_at.Value.Month
                })
                .AsEnumerable()  // Force execution in-memory
                .GroupBy(x => new
                {
                   datmonth = $"{x.Year:D4}-{x.Month:D2}",
                    datyear = x.Year.ToString()
                })
                .Select(g => new
                {
                    g.Key.datmonth,
                    g.Key.datyear,
                    total_verif = g.Count()
                })
                .ToList();

            // This builds a full outer join. The left join gives every print month, with
            // total_verif 0 when that month has no verifications. The union adds verification-only
            // months with total_cetak 0. The zero-padded "yyyy-MM" keys sort as strings in date
            // order, newest first.
            var transCetakVerif = cetakData
                    .GroupJoin(
                    verificationData,
                    c => new { c.datmonth, c.datyear },
                    v => new { v.datmonth, v.datyear },
                    (c, cv) => new { c, cv }
                )
                .SelectMany(
                    x => x.cv.DefaultIfEmpty(),
                    (x, v) => new TransPrintVerifViewModel { bulan = x.c.datmonth, tahun = x.c.datyear, total_cetak = x.c.total_cetak, total_verif = v?.total_verif ?? 0 }
                ).ToList()
                .Union(
                    verificationData.Where(v => !cetakData.Any(c => c.datmonth == v.datmonth && c.datyear == v.datyear))
                        .Select(v => new TransPrintVerifViewModel
                        {
                            bulan = v.datmonth,
                            tahun = v.datyear,
                            total_cetak = 0,
                            total_verif = v.total_verif
                        })
                )
                .OrderByDescending(x => x.tahun)
                .ThenByDescending(x => x.bulan)
                .ToList();

        DashboardDataViewModel data = new DashboardDataViewModel();
        // The count and the date below both cover only branch_type 3.
        data.total_kantah = _context.BRANCHes.OrderByDescending(x=>x.created_at).Where(x => x.branch_type == 3).Count();
        // Branches without a created_at (PostgreSQL sorts them first) are passed over. If there
        // are no rows, the result is null.
        data.tgl_akhir_dibuat_kantah = _context.BRANCHes.OrderByDescending(x=>x.created_at).Where(x => x.branch_type == 3 && x.created_at != null)?.Select(x => x.created_at.Value.ToString("dd MMM yyyy")).FirstOrDefault(); 

        // This count and the ones below cover whole tables and ignore the date filter.
        data.total_kiosk = _context.KIOSKs.OrderByDescending(x=>x.created_at).Count();
        // The first row's date is formatted as day, abbreviated month and four-digit year, or null
        // when the table is empty.
        data.tanggal_akhir_dibuat_kiosk = _context.KIOSKs.OrderByDescending(x=>x.created_at)?.Select(x => x.created_at.Value.ToString("dd MMM yyyy")).FirstOrDefault();
        
        // Both totals come from the raw-SQL row and would be null if no row came back.
        data.total_cetak = totalTransaction?.cetak;
        // This date has no is_deleted test, so deleted prints count here.
        data.tanggal_akhir_cetak = _context.PRINTs.OrderByDescending(x=>x.created_at).Select(x => x.created_at.Value.ToString("dd MMM yyyy")).FirstOrDefault();
        
        data.total_verification =  totalTransaction?.verif;
        data.tanggal_akhir_verifikasi = _context.VERIFICATIONs.OrderByDescending(x=>x.created_at).Select(x => x.created_at.Value.ToString("dd MMM yyyy")).FirstOrDefault();

        // These count distinct kiosk codes in every print and verification row, deleted prints
        // included.
        data.totalKioskPerCetak = _context.PRINTs.Select(x => x.kd_kiosk).Distinct().Count();
        data.totalKioskPerVerif = _context.VERIFICATIONs.Select(x => x.kd_kiosk).Distinct().Count();
        data.detail_kiosk = detailKiosk;
        // Kiosks whose status is neither 1 nor 0 fall into neither count.
        data.total_kiosk_aktif = _context.KIOSKs.OrderByDescending(x=>x.created_at).Where(x => x.status == 1).Count();
        data.total_kiosk_belum_aktif = _context.KIOSKs.OrderByDescending(x=>x.created_at).Where(x => x.status == 0).Count();

        // This is the same date-filtered marker list the three detail totals were counted from.
        data.data_chart_kiosks = dataKiosk;
        // The series is sorted newest month first.
        data.trans_cetak_verif_group = transCetakVerif;
        return data;
    }


}
