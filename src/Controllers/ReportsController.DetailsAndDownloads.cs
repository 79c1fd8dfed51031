/*
 * Serves kiosk report endpoints: paged lists of verification, printer, paper and toner logs, the
 * verification history for one id, transaction lists and details, and Excel downloads of the same
 * logs. Each action opens its own PostgreDbContext, gets rows from a ReportService method, then
 * filters, counts, orders and pages them in memory, and wraps the outcome in a Result whose code
 * is "00" on success. List and download actions turn the start and end dates into a whole-day
 * range that ends at 23:59:59 of the end date. Downloads read the username and role claims, map
 * rows to download models, build a workbook through ExcelExtention, record the download through
 * ApplicationService and return the workbook as a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Authorization;
using SignalBroker.Models;
using SignalBroker.Service;
using SignalBroker.ViewModels;
using System.Security.Claims;
using System.Data;
using Microsoft.EntityFrameworkCore;
using System.Runtime.InteropServices.ComTypes;
using System.Numerics;

namespace SignalBroker.Controllers
{
    public partial class ReportsController : ControllerBase
    {
        /// <summary>
        /// Returns one page of verification log rows for a date range, optionally narrowed by a
        /// search key, with paging metadata. Filtering, counting, ordering and paging all run in
        /// memory on the list the service returns.
        /// </summary>
        [HttpPost, Route("verification")]
        public IActionResult LogVerificationDetails(ReportPagingViewModel param)
        {
            Result result = new Result();
            using (var db = new PostgreDbContext())
            {

                // A page size of zero falls back to 15 rows. Any other value, a negative one
                // included, is used as sent.
                param.page_size = param.page_size == 0 ? 15 : param.page_size;

                // A missing start_date becomes DateTime.MinValue, so the range has no lower bound
                // in practice.
                var StartDate = param.start_date.GetValueOrDefault().Date;
                // The range ends at the last second of the end day. An end_date of day d at any
                // time of day becomes d at 23:59:59, so all of that day's rows are included. A
                // missing end_date ends the range on the first day of year 1.
                var endDate = param.end_date.GetValueOrDefault().Date.AddDays(1).AddSeconds(-1);

                var getAllDataReportVerif = ReportService.ListVerificationDetails(db, StartDate, endDate);
                if (!string.IsNullOrEmpty(param.key))
                {
                    // The key is lowercased once and matched as a substring of each listed field,
                    // also lowercased. A null field counts as an empty string, so it never matches
                    // a non-empty key.
                    var search = param.key.ToLower();
                    getAllDataReportVerif = getAllDataReportVerif.Where(x => (x.transaction_id ?? "").ToLower().Contains(search)
                    || (x.pic ?? "").ToLower().Contains(search)
                    || (x.kd_kiosk ?? "").ToLower().Contains(search)
                    || (x.client_id ?? "").ToLower().Contains(search)
                    || (x.province ?? "").ToLower().Contains(search)
                    || (x.location ?? "").ToLower().Contains(search)
                    || (x.address ?? "").ToLower().Contains(search)
                    || (x.created_at_formatted ?? "").ToLower().Contains(search)).ToList();
                }
                // The total is taken after the search filter and before paging, so the metadata
                // describes the whole filtered set and not the current page.
                var totalItems = getAllDataReportVerif.Count();
                if (totalItems != null)
                {
                    // total_pages rounds up. With 31 items and 15 per page, 31 / 15 = 2.07, which
                    // is reported as 3.
                    var metadata = new
                    {
                        total_pages = Math.Ceiling(decimal.Parse(totalItems.ToString()) / param.page_size),
                        total_items = totalItems,
                        current_page = param.page,
                        page_size = param.page_size
                    };

                    result.metadata = metadata;
                }
                // Newest ids come first. The order is fixed before Skip and Take, so consecutive
                // pages hold consecutive rows.
                getAllDataReportVerif = getAllDataReportVerif.OrderByDescending(x => x.id).ToList();
                // Pages are 1-based. Page 2 with size 15 skips 15 rows and takes the next 15. Page
                // 0 or below gives a negative skip count, which Skip treats as zero, so the first
                // rows are returned.
                var data = getAllDataReportVerif
                        .Skip(param.page_size * (param.page - 1))
                        .Take(param.page_size).ToList();

                result.data = data;
            }
            result.code = "00";
            result.message = "Success";
            return Ok(result);
        }

        /// <summary>
        /// Returns the full verification history for one id, from a configured start date up to
        /// now, gathered one calendar month at a time and kept in date order.
        /// </summary>
        [HttpPost, Route("verification/{id}")]
        public IActionResult LogDetailVerif(int? id)
        {
            Result result = new Result();
            using (var db = new PostgreDbContext())
            {
                // Reads the value of the newest ANNUAL_KIOSK_START_DATE reference by created_date.
                // When no such reference exists, param is null.
                var param = db.REFERENCES.Where(a => a.code_group == "ANNUAL_KIOSK_START_DATE").OrderByDescending(x => x.created_date).Select(x => x.value).FirstOrDefault();
                // A value that is not a readable date makes Convert.ToDateTime throw
                // FormatException, and the request fails.
                var StartDate = Convert.ToDateTime(param);
                var endDate = DateTime.Now;
                // Convert.ToDateTime returns DateTime.MinValue for a null value, so when no
                // ANNUAL_KIOSK_START_DATE reference exists the window falls back to the six months
                // before now.
                if (StartDate == DateTime.MinValue)
                {
                    // Example: with no reference, the first pass starts six months before now.
                    // Each later pass starts at midnight one month on, so there are usually seven
                    // passes, and the last one covers the current partial month.
                    StartDate = endDate.AddMonths(-6);
                }

                // The window advances one calendar month per pass and the loop ends once StartDate
                // passes now. Each pass adds its month's rows to the one list, so the response
                // carries the whole range in date order.
                var filteredData = new List<DetailVerificationViewModel>();
                while (StartDate <= endDate)
                {
                    // Each pass queries from the current StartDate through now and keeps the rows
                    // before the next pass's start, so no row is added twice.
                    var nextStartDate = GetNextDateBasedOnParams("monthly", StartDate.Date);
                    var getVerifDetailById = ReportService.ListData_VerificationDetails(db, StartDate, endDate).Where(x => x.id == id && x.transaction_date < nextStartDate).ToList();
                    if (getVerifDetailById != null)
                    {
                        var groupedData = getVerifDetailById
                        .ToList();

                        // Rows within a month are ordered by transaction_date. Rows that share a
                        // date put Add Paper entries ahead of every other transaction type. An
                        // empty month adds nothing to filteredData.
                        var orderedData = groupedData.OrderBy(g => g.transaction_date)
                                             .ThenBy(g => g.transaction_type == "Add Paper" ? 0 : 1)
                                             .ToList();
                        foreach (var item in orderedData)
                        {
                            filteredData.Add(item);
                        }
                    }
                    // An unrecognised period name here would return today, which never passes
                    // now, so the loop would not end.
                    StartDate = nextStartDate;
                    // result.data is assigned on every pass, so after the loop it holds all the
                    // months. If StartDate already lies after now, the loop never runs and
                    // result.data is not assigned here.
                    result.data = filteredData;
                }

                result.code = "00";
                result.message = "Success";
            }
            return Ok(result);
        }
        /// <summary>
        /// Moves a date forward by one period: daily, weekly (7 days), monthly or yearly. The
        /// period name must match exactly, case included. A recognised period with a null startDate
        /// throws InvalidOperationException from .Value. Any other period ignores startDate and
        /// returns today at midnight. Because AddMonths clamps the day, monthly from the 31st lands
        /// on the last day of a shorter month.
        /// </summary>
        [NonAction]
        public DateTime GetNextDateBasedOnParams(string period, DateTime? startDate)
        {
            switch (period)
            {
                case "daily":
                    return startDate.Value.AddDays(1);
                case "weekly":
                    return startDate.Value.AddDays(7);
                case "monthly":
                    return startDate.Value.AddMonths(1);
                case "yearly":
                    return startDate.Value.AddYears(1);
                default:
                    return DateTime.Today; // Handle invalid input by returning today's date
            }
        }

        /// <summary>
        /// Uppercases the first character and lowercases the rest, so "hELLO" becomes "Hello". Null
        /// and empty strings come back unchanged.
        /// </summary>
        [NonAction]
        public string CapitalizeFirstLetter(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            return char.ToUpper(input[0]) + input.Substring(1).ToLower();
        }

        /// <summary>
        /// Builds an Excel report of verification logs for the date range and returns it as a
        /// download. roles and email are passed through to the workbook template.
        /// </summary>
        [HttpGet, Route("verification/download")]
        public IActionResult DownloadReportVerificationDetails(DateTime start_date, DateTime end_date, string? roles, string? email)
        {
            Result result = new Result();

            // The caller must carry a username claim. Without one, FindFirst returns null and
            // reading Value throws. name holds the same claim value, and role holds the role
            // claim, which may be null.
            var username = User.FindFirst("username").Value;
            var name = User.FindFirstValue("username");
            var role = User.FindFirstValue(ClaimTypes.Role);
            var path = "storages/reportkiosk";
            // The same stamp goes into every row's Date field. DateTime.Today has no time part, so
            // the time always reads 00:00:00.
            var date = DateTime.Today.ToString("dd/MM/yyyy HH:mm:ss");

            // The download name joins a fixed prefix with both requested dates in dd-MM-yyyy form
            // and ends in .xlsx.
            var documentPath = "REPORT KIOSK_" + start_date.ToString("dd-MM-yyyy") + "_" + end_date.ToString("dd-MM-yyyy") + ".xlsx";
            var fullPath = "reportkiosk";
            // In this method filePath is used only to choose the content type. The workbook is
            // served from memory and is not read from this path.
            string filePath = Path.Combine(path, documentPath);
            // Creates the reportkiosk folder, relative to the process working directory, when it
            // does not yet exist.
            if (!Directory.Exists(fullPath))
            {
                Directory.CreateDirectory(fullPath);
            }
            using (var db = new PostgreDbContext())
            {

                // The same whole-day range rule as the list actions applies, taken from the
                // start_date and end_date query values.
                var StartDate = start_date.Date;
                var endDate = end_date.Date.AddDays(1).AddSeconds(-1);

                var getAllDataReportVerif = ReportService.ListVerificationDetails(db, StartDate, endDate);

                // A null list from the service ends the request with code "99" and "Data Report
                // Not Found", still as HTTP 200.
                if (getAllDataReportVerif == null)
                {
                    result.code = "99";
                    result.message = "Data Report Not Found";
                    return Ok(result);
                }
                else
                {

                    // Every row carries the requested range as "yyyy-MM-dd - yyyy-MM-dd". pic gets
                    // its first letter uppercased with the rest kept, so "admin" becomes "Admin".
                    // An empty or null pic is passed through as is.
                    var reportDownloadData = getAllDataReportVerif.Select(x => new ReportDownloadVerificationDetails
                    {
                        Created_At = start_date.Date.ToString("yyyy-MM-dd") + " - " + end_date.Date.ToString("yyyy-MM-dd"),
                        User = string.IsNullOrEmpty(x.pic) ? x.pic : char.ToUpper(x.pic[0]) + x.pic.Substring(1),
                        Kd_Kiosk = x.kd_kiosk,
                        ClientId = x.client_id,
                        Provinsi = x.province,
                        Location = x.location,
                        Address = x.address,
                        Date = date,
                    }).OrderByDescending(x => x.Id).ToList();

                    var reports = reportDownloadData.ToList();

                    // The workbook template receives the mapped rows together with the caller's
                    // username, roles, email and the raw date range.
                    var memory = ExcelExtention.GetExcelTemplate_ReportVerification
                        (reports, username, roles, email, start_date, end_date);

                    // The download is recorded under the caller's username and role before the
                    // file is returned.
                    var result_id = ApplicationService.RecordDownloadDetails(name, username, role);

                    // The workbook stream is sent with the content type that ExcelExtention
                    // derives from the .xlsx path, and documentPath is the suggested file name.
                    return File(memory, ExcelExtention.GetContenType(filePath), documentPath);
                }
            }
        }

        /// <summary>
        /// Returns a paged list of printer logs. ReportService applies the search key, and this
        /// action orders rows by newest created_date and pages them the same way as the
        /// verification list.
        /// </summary>
        [HttpPost, Route("printer")]
        public IActionResult LogPrinterDetails(ReportPagingViewModel param)
        {
            Result result = new Result();
            using (var db = new PostgreDbContext())
            {

                // A page size of zero falls back to 15, as in the other list actions.
                param.page_size = param.page_size == 0 ? 15 : param.page_size;

                var StartDate = param.start_date.GetValueOrDefault().Date;
                var endDate = param.end_date.GetValueOrDefault().Date.AddDays(1).AddSeconds(-1);

                var filteredItems = ReportService.ListPrinterDetails(db, StartDate, endDate, param.key);
                // The count covers every row the service returned. total_pages rounds up, so 16
                // rows at 15 per page gives 2 pages.
                var totalItems = filteredItems.Count();
                if (totalItems != null)
                {
                    var metadata = new
                    {
                        total_pages = Math.Ceiling(decimal.Parse(totalItems.ToString()) / param.page_size),
                        total_items = totalItems,
                        current_page = param.page,
                        page_size = param.page_size
                    };
                    result.metadata = metadata;
                }

                // Ordering comes before Skip and Take so that pages do not overlap.
                filteredItems = filteredItems.OrderByDescending(x => x.created_date).ToList();
                var data = filteredItems
                        .Skip(param.page_size * (param.page - 1))
                        .Take(param.page_size).ToList();

                result.data = data;
            }
            result.code = "00";
            result.message = "Success";
            return Ok(result);
        }

        /// <summary>
        /// Returns a paged list of paper-add logs. The paging parameters are bound from the query
        /// string because this is a GET route. The service handles the key, and this action pages
        /// the newest rows first.
        /// </summary>
        [HttpGet, Route("paper")]
        public IActionResult LogPaperDetails([FromQuery] ReportPagingViewModel param)
        {
            Result result = new Result();
            using (var db = new PostgreDbContext())
            {

                param.page_size = param.page_size == 0 ? 15 : param.page_size;

                var StartDate = param.start_date.GetValueOrDefault().Date;
                var endDate = param.end_date.GetValueOrDefault().Date.AddDays(1).AddSeconds(-1);

                var filteredItems = ReportService.ListAddPaperDetails(db, StartDate, endDate, param.key);
                // For example, a total of 0 gives total_pages 0, and the data list is empty for
                // any page.
                var totalItems = filteredItems.Count();
                if (totalItems != null)
                {
                    var metadata = new
                    {
                        total_pages = Math.Ceiling(decimal.Parse(totalItems.ToString()) / param.page_size),
                        total_items = totalItems,
                        current_page = param.page,
                        page_size = param.page_size
                    };
                    result.metadata = metadata;
                }

                filteredItems = filteredItems.OrderByDescending(x => x.created_date).ToList();
                var data = filteredItems
                        .Skip(param.page_size * (param.page - 1))
                        .Take(param.page_size).ToList();

                result.data = data;
            }
            result.code = "00";
            result.message = "Success";
            return Ok(result);
        }

        /// <summary>
        /// Returns a paged list of toner refill logs, read from the query string and paged like the
        /// paper list.
        /// </summary>
        [HttpGet, Route("toner")]
        public IActionResult LogTonerDetails([FromQuery] ReportPagingViewModel param)
        {
            Result result = new Result();
            using (var db = new PostgreDbContext())
            {

                param.page_size = param.page_size == 0 ? 15 : param.page_size;

                var startDate = param.start_date.GetValueOrDefault().Date;
                var endDate = param.end_date.GetValueOrDefault().Date.AddDays(1).AddSeconds(-1);

                var filteredItems = ReportService.ListTonerDetails(db, startDate, endDate, param.key);
                var totalItems = filteredItems.Count();
                if (totalItems != null)
                {
                    var metadata = new
                    {
                        total_pages = Math.Ceiling(decimal.Parse(totalItems.ToString()) / param.page_size),
                        total_items = totalItems,
                        current_page = param.page,
                        page_size = param.page_size
                    };
                    result.metadata = metadata;
                }

                filteredItems = filteredItems.OrderByDescending(x => x.created_date).ToList();
                var data = filteredItems
                        .Skip(param.page_size * (param.page - 1))
                        .Take(param.page_size).ToList();
                result.data = data;
            }
            result.code = "00";
            result.message = "Success";
            return Ok(result);
        }

        /// <summary>
        /// Builds an Excel report of printer logs from the body parameters. The file name uses the
        /// two dates as dd-MM-yyyy, and a missing date is formatted from DateTime.MinValue.
        /// </summary>
        [HttpPost, Route("download/printer")]
        public IActionResult DownloadReportPrinterDetails(ReportPagingViewModel param)
        {
            Result result = new Result();

            // Reads the same claims as the verification download, and the username claim must be
            // present.
            var username = User.FindFirst("username").Value;
            var name = User.FindFirstValue("username");
            var role = User.FindFirstValue(ClaimTypes.Role);
            var path = "storages/reportkiosk";
            var date = DateTime.Today.ToString("dd/MM/yyyy HH:mm:ss");
            var documentPath = "REPORT PRINTER KIOSK_" + param.start_date.GetValueOrDefault().ToString("dd-MM-yyyy") + "_" + param.end_date.GetValueOrDefault().ToString("dd-MM-yyyy") + ".xlsx";
            var fullPath = "reportkiosk";
            string filePath = Path.Combine(path, documentPath);
            if (!Directory.Exists(fullPath))
            {
                Directory.CreateDirectory(fullPath);
            }

            using (var db = new PostgreDbContext())
            {

                var startDate = param.start_date.GetValueOrDefault().Date;
                var endDate = param.end_date.GetValueOrDefault().Date.AddDays(1).AddSeconds(-1);

                var filteredItems = ReportService.ListPrinterDetails(db, startDate, endDate, param.key);

                // A null list from the service ends the request with code "99" and "Data Report
                // Not Found".
                if (filteredItems == null)
                {
                    result.code = "99";
                    result.message = "Data Report Not Found";
                    return Ok(result);
                }
                else
                {

                    // After the service has used the key, the list is narrowed again in memory.
                    // Kiosk code, province, address and the paper count are lowercased before
                    // matching, location is compared as stored, and null fields never match.
                    if (!(string.IsNullOrEmpty(param.key)))
                    {
                        var search = param.key.ToLower();
                        filteredItems = filteredItems.Where(x => (x.kd_kiosk?.ToLower().Contains(search) ?? false)
                        || (x.province?.ToLower().Contains(search) ?? false)
                        || (x.location?.Contains(search) ?? false)
                        || (x.address?.ToLower().Contains(search) ?? false)
                        || (x.papers_qty.ToString().ToLower().Contains(search))).ToList();
                    }

                    // Every row carries the requested range as "yyyy-MM-dd - yyyy-MM-dd" and the
                    // same Date stamp. The paper and toner counts are cast to int for the download
                    // model.
                    var reportDownloadData = filteredItems.Select(x => new ReportDownloadPrinter
                    {
                        Created_At = param.start_date.GetValueOrDefault().Date.ToString("yyyy-MM-dd") + " - " + param.end_date.GetValueOrDefault().Date.ToString("yyyy-MM-dd"),
                        Kd_Kiosk = x.kd_kiosk,
                        Province = x.province,
                        Location = x.location,
                        Address = x.address,
                        Papers_Qty = (int)x.papers_qty,
                        Toner_Cyan = (int)x.toner_cyan,
                        Toner_Magenta = (int)x.toner_magenta,
                        Toner_Yellow = (int)x.toner_yellow,
                        Toner_Black = (int)x.toner_black,
                        Date = date
                    }).ToList().OrderByDescending(x => x.Id).ToList();

                    var reports = reportDownloadData.ToList();

                    // The printer template receives the rows, the caller's username, and the
                    // roles, email and dates from the body.
                    var memory = ExcelExtention.GetExcelTemplate_ReportPrinter
                        (reports, username, param.roles, param.email, param.start_date, param.end_date);

                    // The download is recorded under the caller's username and role before the
                    // workbook is returned.
                    var result_id = ApplicationService.RecordDownloadDetails(name, username, role);

                    return File(memory, ExcelExtention.GetContenType(filePath), documentPath);
                }
            }

        }

        /// <summary>
        /// Builds an Excel report of paper-add logs, following the same flow as the printer
        /// download.
        /// </summary>
        [HttpPost, Route("download/paper")]
        public IActionResult DownloadReportPaperDetails(ReportPagingViewModel param)
        {
            Result result = new Result();

            var username = User.FindFirst("username").Value;
            var name = User.FindFirstValue("username");
            var role = User.FindFirstValue(ClaimTypes.Role);
            var path = "storages/reportkiosk";
            var date = DateTime.Today.ToString("dd/MM/yyyy HH:mm:ss");
            var documentPath = "REPORT ADD PAPER KIOSK_" + param.start_date.GetValueOrDefault().ToString("dd-MM-yyyy") + "_" + param.end_date.GetValueOrDefault().ToString("dd-MM-yyyy") + ".xlsx";
            var fullPath = "reportkiosk";
            string filePath = Path.Combine(path, documentPath);
            if (!Directory.Exists(fullPath))
            {
                Directory.CreateDirectory(fullPath);
            }

            using (var db = new PostgreDbContext())
            {

                var startDate = param.start_date.GetValueOrDefault().Date;
                var endDate = param.end_date.GetValueOrDefault().Date.AddDays(1).AddSeconds(-1);

                // The service filters by the key first. The in-memory pass below then checks the
                // key again against more fields.
                var filteredItems = ReportService.ListAddPaperDetails(db, startDate, endDate, param.key);

                if (filteredItems == null)
                {
                    result.code = "99";
                    result.message = "Data Report Not Found";
                    return Ok(result);
                }
                else
                {

                    if (!(string.IsNullOrEmpty(param.key)))
                    {
                        var search = param.key.ToLower();
                        // Besides the location fields, the key is matched against the formatted
                        // creation time, the amount added, pic and the remaining paper count.
                        // Numbers are matched through their string form, so the key "5" matches 15
                        // or 50.
                        filteredItems = filteredItems.Where(x => (x.kd_kiosk?.ToLower().Contains(search) ?? false)
                        || (x.province?.ToLower().Contains(search) ?? false)
                        || (x.location?.Contains(search) ?? false)
                        || (x.address?.ToLower().Contains(search) ?? false)
                        || (x.created_at_formatted?.ToString().ToLower().Contains(search) ?? false)
                        || (x.amount_added.ToString().ToLower().Contains(search))
                        || (x.pic?.ToString().ToLower().Contains(search) ?? false)
                        || (x.remaining_paper.ToString().ToLower().Contains(search))).ToList();
                    }

                    // The amount added and remaining paper are cast to int. pic is copied as
                    // stored, without the capitalising used in the verification download.
                    var reportDownloadData = filteredItems.Select(x => new ReportDownloadAddPaper
                    {
                        Created_At = param.start_date.GetValueOrDefault().Date.ToString("yyyy-MM-dd") + " - " + param.end_date.GetValueOrDefault().Date.ToString("yyyy-MM-dd"),
                        Kd_Kiosk = x.kd_kiosk,
                        Province = x.province,
                        Location = x.location,
                        Address = x.address,
                        Amount_Added = (int)x.amount_added,
                        Remaining_Paper = (int)x.remaining_paper,
                        User = x.pic,
                        Date = date,
                    }).ToList().OrderByDescending(x => x.Id).ToList();

                    var reports = reportDownloadData.ToList();

                    var memory = ExcelExtention.GetExcelTemplate_ReportAddPaper
                        (reports, username, param.roles, param.email, param.start_date, param.end_date);

                    var result_id = ApplicationService.RecordDownloadDetails(name, username, role);

                    return File(memory, ExcelExtention.GetContenType(filePath), documentPath);
                }
            }

        }

        /// <summary>
        /// Builds an Excel report of toner refill logs, following the same flow as the other
        /// downloads.
        /// </summary>
        [HttpPost, Route("download/toner")]
        public IActionResult DownloadReportTonerDetails(ReportPagingViewModel param)
        {
            Result result = new Result();

            var username = User.FindFirst("username").Value;
            var name = User.FindFirstValue("username");
            var role = User.FindFirstValue(ClaimTypes.Role);
            var path = "storages/reportkiosk";
            var date = DateTime.Today.ToString("dd/MM/yyyy HH:mm:ss");
            var documentPath = "REPORT REFILL TONER_" + param.start_date.GetValueOrDefault().ToString("dd-MM-yyyy") + "_" + param.end_date.GetValueOrDefault().ToString("dd-MM-yyyy") + ".xlsx";
            var fullPath = "reportkiosk";
            string filePath = Path.Combine(path, documentPath);
            if (!Directory.Exists(fullPath))
            {
                Directory.CreateDirectory(fullPath);
            }

            using (var db = new PostgreDbContext())
            {

                var startDate = param.start_date.GetValueOrDefault().Date;
                var endDate = param.end_date.GetValueOrDefault().Date.AddDays(1).AddSeconds(-1);

                var filteredItems = ReportService.ListTonerDetails(db, startDate, endDate, param.key);

                if (filteredItems == null)
                {
                    result.code = "99";
                    result.message = "Data Report Not Found";
                    return Ok(result);
                }
                else
                {

                    if (!(string.IsNullOrEmpty(param.key)))
                    {
                        var search = param.key.ToLower();
                        // The key is matched against kiosk code, province, location, formatted
                        // time, color, toner serial number, pic and the toner percentage as text.
                        // Address is mapped into the report but not searched here.
                        filteredItems = filteredItems.Where(x => (x.kd_kiosk?.ToLower().Contains(search) ?? false)
                        || (x.province?.ToLower().Contains(search) ?? false)
                        || (x.location?.Contains(search) ?? false)
                        || (x.created_at_formatted?.ToString().ToLower().Contains(search) ?? false)
                        || (x.color?.ToString().ToLower().Contains(search) ?? false)
                        || (x.serial_number_toner?.ToString().ToLower().Contains(search) ?? false)
                        || (x.pic?.ToString().ToLower().Contains(search) ?? false)
                        || (x.toner_percentage.ToString().ToLower().Contains(search))).ToList();
                    }

                    // Each row keeps the toner life span status, color and serial number for the
                    // toner template.
                    var reportDownloadData = filteredItems.Select(x => new ReportDownloadToner
                    {
                        Created_At = param.start_date.GetValueOrDefault().Date.ToString("yyyy-MM-dd") + " - " + param.end_date.GetValueOrDefault().Date.ToString("yyyy-MM-dd"),
                        Kd_Kiosk = x.kd_kiosk,
                        Province = x.province,
                        Location = x.location,
                        Address = x.address,
                        Toner_Life_Span_Status = x.toner_life_span_status,
                        Color = x.color,
                        Serial_Number_Toner = x.serial_number_toner,
                        User = x.pic,
                        Date = date,
                    }).ToList().OrderByDescending(x => x.Id).ToList();

                    var reports = reportDownloadData.ToList();

                    var memory = ExcelExtention.GetExcelTemplate_ReportToner
                        (reports, username, param.roles, param.email, param.start_date, param.end_date);

                    var result_id = ApplicationService.RecordDownloadDetails(name, username, role);

                    return File(memory, ExcelExtention.GetContenType(filePath), documentPath);
                }
            }

        }

        #region <<< DATA SERVICE PRINT / VERIFICATION >>>

        /// GET LIST TRANSACTION
        [HttpPost, Route("transaction")]
        public IActionResult LogTransactionDetails(DataTableTransPagingVM param)
        {
            // Pages print and verify transactions for a date range. ReportService filters them by
            // key and transaction_type. start_date and end_date are read directly here rather than
            // through GetValueOrDefault.
            Result result = new Result();
            using (var db = new PostgreDbContext())
            {
                param.page_size = param.page_size == 0 ? 15 : param.page_size;

                var startDate = param.start_date.Date;
                var endDate = param.end_date.Date.AddDays(1).AddSeconds(-1);

                var filteredItems = ReportService.ListVerifTransactionDetails(db, startDate, endDate, param.key, param.transaction_type);
                // Both counts come from the same filtered list, so total_print_pages and
                // total_verify_pages always match and total_items equals either count.
                var totalPrintItems = filteredItems.Count();
                var totalVerifyItems = filteredItems.Count();
                if (totalPrintItems != null && totalVerifyItems != null)
                {
                    var metadata = new
                    {
                        total_print_pages = Math.Ceiling(decimal.Parse(totalPrintItems.ToString()) / param.page_size),
                        total_verify_pages = Math.Ceiling(decimal.Parse(totalVerifyItems.ToString()) / param.page_size),
                        total_items = totalPrintItems,
                        current_page = param.page,
                        page_size = param.page_size
                    };
                    result.metadata = metadata;
                }

                // Newest created_date first, then the same 1-based paging as the other lists.
                filteredItems = filteredItems.OrderByDescending(x => x.created_date).ToList();
                var data = filteredItems
                        .Skip(param.page_size * (param.page - 1))
                        .Take(param.page_size).ToList();

                result.data = data;
            }
            result.code = "00";
            result.message = "Success";
            return Ok(result);
        }

        /// DETAIL PRINTING / VERIFY
        [HttpGet, Route("printer")]
        public IActionResult LogPrintTransactionDetails(string? no_blangko, string? no_certificate)
        {
            // Returns every PRINT transaction for no_blangko and no_certificate, unpaged, with
            // only the count in metadata. This GET shares the printer route with the POST
            // LogPrinterDetails, and the HTTP method decides which action runs.
            Result result = new Result();
            using (var db = new PostgreDbContext())
            {

                var getPrintTransDetail = ReportService.ListTransactionDetails(db, no_blangko, no_certificate, "PRINT").ToList();
                var totalItems = getPrintTransDetail.Count();
                if (totalItems != null)
                {
                    var metadata = new
                    {
                        total_items = totalItems
                    };
                    result.metadata = metadata;
                }

                var data = getPrintTransDetail;
                result.data = data;
            }
            result.code = "00";
            result.message = "Success";
            return Ok(result);
        }

        /// DETAIL VERIFYING PRINTING
        [HttpGet, Route("verifikasi")]
        public IActionResult TransactionDetailsPerNoBlanko(string? no_blangko)
        {
            // Returns the VERIFY transactions for no_blangko alone, unpaged, with the certificate
            // argument passed as null, and gives the count as metadata.
            Result result = new Result();
            using (var db = new PostgreDbContext())
            {

                var getVerifTransDetail = ReportService.ListTransactionDetails(db, no_blangko, null, "VERIFY").ToList();
                var totalItems = getVerifTransDetail.Count();
                if (totalItems != null)
                {
                    var metadata = new
                    {
                        total_items = totalItems
                    };
                    result.metadata = metadata;
                }

                var data = getVerifTransDetail;
                result.data = data;
            }
            result.code = "00";
            result.message = "Success";
            return Ok(result);
        }

        #endregion

    }
}
