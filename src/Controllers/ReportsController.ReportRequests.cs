/*
 * Serves report requests. create-report stores a ReportRequest and then either runs a multi-record
 * request inside the call or makes a single-record request. The availability checks and the
 * downloads then look up the stored rows and the files on disk. A single-signal report is
 * generated on demand when no usable file is found. The statistics and paging endpoints read
 * NamedReportRequests for the current user, and a user whose ACCESSLEVEL is "sa" also sees
 * everyone's figures or all requests. Each action opens and disposes its own DB.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SignalBroker.Models;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using SignalBroker.ViewModels;

namespace SignalBroker.Controllers;

public partial class ReportsController : ControllerBase
{
    /// <summary>
    /// requestID here is a NamedReportRequest ID. Its TaskIDList is a JSON array of task IDs, and
    /// the result is true when the number of matching NamedReports equals the array length. For
    /// "[7,9]" with NamedReports for 7 and 9, 2 equals 2, so the result is true; with only 7
    /// present it is false.
    /// </summary>
    [HttpPost("check-availability")]
    public async Task<IActionResult> GetReportSendStatus([FromBody] ReportRequestStatusViewModel request)
    {
        var response = new ReportStatusResponseViewModel();

        await using (var db = new DB())
        {
            var namedRequest = await db.NamedReportRequests.FirstOrDefaultAsync(r => r.ID == request.requestID);

            if (namedRequest == null)
                return NotFound();

            var namedRequestTaskIDs = JsonSerializer.Deserialize<List<int>>(namedRequest.TaskIDList);


            response.allAvailableForDownload = await db.NamedReports.Where(r => namedRequestTaskIDs.Contains(r.TaskID)).CountAsync() == namedRequestTaskIDs.Count;
            response.reportName = namedRequest.FileName;
        }

        return Ok(response);
    }

    /// <summary>
    /// requestID here is a ReportRequest TaskID. There is a 404 when no such request exists;
    /// otherwise the result is true when a Report row exists for that task and signalID.
    /// </summary>
    [HttpPost("check-availability/single")]
    public async Task<IActionResult> GetSingleFileAvailableDownloadStatus([FromBody] ReportRequestStatusViewModel request)
    {
        var response = new ReportStatusResponseViewModel();

        await using (var db = new DB())
        {
            var reportRequest = await db.ReportRequests.FirstOrDefaultAsync(r => r.TaskID == request.requestID);

            if (reportRequest == null)
                return NotFound();

            response.allAvailableForDownload = await db.Reports.AnyAsync(r => r.TaskID == request.requestID && r.SignalID == request.signalID);
        }

        return Ok(response);
    }

    /// <summary>
    /// The steps run in this order: find the request, find an existing report row, check the
    /// caller, serve the file if it is on disk, and otherwise generate and look again. Problem
    /// replies carry status 500.
    /// </summary>
    [HttpPost("download/single/{taskID}")]
    public async Task<IActionResult> DownloadReportSingle(int taskID, [FromBody] ReportDownloadRequestViewModel request)
    {
        await using (var db = new DB())
        {
            var reportRequest = await db.ReportRequests.FirstOrDefaultAsync(r => r.TaskID == taskID);

            if (reportRequest == null)
                return NotFound();


            var report = await db.Reports.FirstOrDefaultAsync(r => r.TaskID == reportRequest.TaskID && r.SignalID == request.signalID);

            var user = await GetRequestUserAsync(); //get user of the request

            // Only the user who made the request, or a user whose ACCESSLEVEL is "sa", gets past
            // this point. The check runs before any file is served or generated.
            if (reportRequest.RequestedByUID != user?.ID && user?.ACCESSLEVEL != "sa")
                return Problem("Unauthorized access denied!");

            if (report != null)
            {
                // The stored FileName is used both as the disk path and as the download name.
                if (System.IO.File.Exists(report.FileName))
                    return PhysicalFile(report.FileName, "application/octet-stream", report.FileName);
            }

            // RunReportSingleSignal returns true at once when a Report row already exists. If such
            // a row's file is missing from disk, the second lookup finds no file and the call ends
            // in the Problem reply below.
            var reportReady = await RunReportSingleSignal(reportRequest, request.signalID);

            if (reportReady)
            {
                report = await db.Reports.FirstOrDefaultAsync(r => r.TaskID == reportRequest.TaskID && r.SignalID == request.signalID);

                if (report != null && System.IO.File.Exists(report.FileName))
                    return PhysicalFile(report.FileName, "application/octet-stream", report.FileName);
            }

            return Problem("Can not find requested report . Probably it just got corrupted. " +
                           "Please go back and try one more time");
        }
    }
    /// <summary>
    /// taskID here is a NamedReportRequest ID, not a ReportRequest TaskID. The same owner-or-"sa"
    /// rule applies before the stored FileName is served.
    /// </summary>
    [HttpPost("download/{taskID}")]
    public async Task<IActionResult> DownloadReport(int taskID, [FromBody] ReportDownloadRequestViewModel request)
    {
        await using (var db = new DB())
        {
            var user = await GetRequestUserAsync(); //get user of the request

            var report = await db.NamedReportRequests.FirstOrDefaultAsync(r => r.ID == taskID);

            if (report == null)
                return NotFound();

            if (report.RequestedByUID != user?.ID && user?.ACCESSLEVEL != "sa")
                return Problem("Unauthorized access denied!");

            return PhysicalFile(report.FileName, "application/octet-stream", report.FileName);
        }
    }

    /// <summary>
    /// When both kinds of input are present, the multi-record path wins. That path runs to the end
    /// inside this call, so the reply comes only after every record and the CSV are done. The
    /// returned value is the new TaskID.
    /// </summary>
    [HttpPost("create-report")]
    public IActionResult CreateReport([FromBody] ReportCreateViewModel request)
    {
        bool createSingleAPI = request.singleRecordRequest != null;
        bool createMultiApi = request.multiRecordRequests.Count > 0;


        var reportRequest = new ReportRequest
        {
            MaxNoToBeVerified = request.maxNoToBeVerified,
            MaxNoToBeVerifiedForRepeat = request.maxNoToBeVerifiedForRepeat,
            MinConfidenceScore = (float)request.minConfidence,
            MaxConfidenceScore = (float)request.maxConfidence,
            StartTime = request.startDate,
            EndTime = request.endDate,
            NoOfRequestsStatus = 0,
            RequestedByUID = IdentityReverseMap.GetCurrentUser(),
        };
        
        // The row must be stored first, because RunReport loads it with First by this TaskID.
        var taskID = DB.AddRow(reportRequest); //get generated Request ID

        if (createMultiApi)
        {
            // multiple requests
            RunReport(request, taskID);
        }
        else if (createSingleAPI)
        {
            // The request blocks on the single-record task. A false result gives a 500 Problem,
            // and true falls through to return the TaskID.
            var mkSingleRequestTask = request.singleRecordRequest.MakeSingleRequest(taskID);
            mkSingleRequestTask.Wait(); //this will let us know if the request could be created
            if (!mkSingleRequestTask.Result)
                return Problem("Something went wrong while running this request, find a sysadmin.");

            mkSingleRequestTask.Wait();
        }

        return Ok(taskID);
    }
    
    /// <summary>
    /// The first SingleRecord for the phone number is returned, and its DateStart to DateEnd span
    /// must lie inside the requested range. The data goes through MakeCopy for the current user, a
    /// LogEntry naming the user and number is constructed, and the result is sent back as a JSON
    /// string.
    /// </summary>
    [HttpPost("single-call")]
    public async Task<IActionResult> GetSingleCallData( [FromBody] ReportSingleCallDataRequestViewModel request)
    {

        await using var db = new DB();
        
        // Retrieve the current user based on their ID
        var user = await db.Users.FirstOrDefaultAsync(u => u.ID == IdentityReverseMap.GetCurrentUser());
        // A caller with no matching Users row gets a 500 Problem, not data.
        if (user == null)
            return Problem("Unauthorized access denied!");
        
        var callData = await db.SingleRecords
            .Where(r => r.PhoneNumber == request.phoneNumber &&
                        r.DateStart >= request.dateRange.start &&
                        r.DateEnd <= request.dateRange.end)
            .FirstOrDefaultAsync(r => r.PhoneNumber == request.phoneNumber &&
                                      r.DateStart >= request.dateRange.start &&
                                      r.DateEnd <= request.dateRange.end);

        if (callData == null)
            return NotFound("No Records found!");


        var encodedData = callData.MakeCopy(user);

        // The LogEntry instance itself is discarded.
        _ = new LogEntry(user.ID, $"{user.NAMESURNAME} retrieved data for {request.phoneNumber}");

        return Ok(JsonSerializer.Serialize(encodedData));
    }

    /// <summary>
    /// NoOfRequestsStatus is measured against RequestCount. A value of 0 or less counts as queued,
    /// a value at RequestCount or above counts as done, and anything strictly between counts as in
    /// progress. With RequestCount 5, status 0 is queued, 3 is in progress and 5 is done. A row
    /// with RequestCount 0 and status 0 counts as both queued and done.
    /// </summary>
    [HttpGet("request-statistics")]
    public async Task<IActionResult> GetRequestStatistics()
    {
        await using var db = new DB();
        
        var currentUserId = IdentityReverseMap.GetCurrentUser();
        

        var user = await db.Users.FirstOrDefaultAsync(u => u.ID == currentUserId);

        if (user == null)
        {
            return Problem("Unauthorized access denied!");
        }
        
        var totalRequestsCount = await db.NamedReportRequests
            .Where(r=>r.RequestedByUID == currentUserId)
            .CountAsync();
        var queuedRequestsCount = await db.NamedReportRequests
            .Where(r=>r.RequestedByUID == currentUserId && r.NoOfRequestsStatus <= 0)
            .CountAsync();
        var doneRequestsCount = await db.NamedReportRequests
            .Where(r=>r.RequestedByUID == currentUserId && r.NoOfRequestsStatus >= r.RequestCount)
            .CountAsync();
        var inProgressRequestsCount = await db.NamedReportRequests
            .Where(r=>r.RequestedByUID == currentUserId && r.NoOfRequestsStatus > 0 && r.NoOfRequestsStatus < r.RequestCount)
            .CountAsync();
        
        // The area-code sums take only rows whose status equals RequestCount exactly, so a row
        // above RequestCount is counted as done but left out of these sums.
        var noConfirmedAreacode = await db.NamedReportRequests
            .Where(r=>r.RequestedByUID == currentUserId && r.NoOfRequestsStatus == r.RequestCount)
            .SumAsync(r=>r.ConfirmedAreacodedRecordsCount);
        
        var noUnconfirmedAreacode = await db.NamedReportRequests
            .Where(r=>r.RequestedByUID == currentUserId && r.NoOfRequestsStatus == r.RequestCount)
            .SumAsync(r=>r.UnconfirmedAreacodedRecordsCount);

        
        // runningNow counts this user's CurrentRunningTasks rows with a positive TaskID. RunReport
        // adds such a row and removes it when it finishes.
        var totalRequestsThatAreRunningNow = await db.CurrentRunningTasks
            .Where(r=>r.RequestedByUid == currentUserId && r.TaskID > 0).CountAsync();
        
        // An "sa" caller gets the same figures over all users in addition to their own. Everyone
        // else gets only their own figures.
        if (user.ACCESSLEVEL == "sa")
        {
            var totalRequestsCountAll = await db.NamedReportRequests.CountAsync();
            var queuedRequestsCountAll = await db.NamedReportRequests
                .Where(r=>r.NoOfRequestsStatus <= 0)
                .CountAsync();
            var doneRequestsCountAll = await db.NamedReportRequests
                .Where(r=> r.NoOfRequestsStatus >= r.RequestCount)
                .CountAsync();
            var inProgressRequestsCountAll = await db.NamedReportRequests
                .Where(r=> r.NoOfRequestsStatus > 0 && r.NoOfRequestsStatus < r.RequestCount)
                .CountAsync();
        
            var noConfirmedAreacodeAll = await db.NamedReportRequests
                .Where(r=>r.NoOfRequestsStatus == r.RequestCount)
                .SumAsync(r=>r.ConfirmedAreacodedRecordsCount);
        
            var noUnconfirmedAreacodeAll = await db.NamedReportRequests
                .Where(r=>r.NoOfRequestsStatus == r.RequestCount)
                .SumAsync(r=>r.UnconfirmedAreacodedRecordsCount);
        
            var totalRequestsThatAreRunningNowAll = await db.CurrentRunningTasks
                .Where(r=>r.TaskID > 0).CountAsync();
            
            // signalsToBeVerified is the confirmed sum plus the unconfirmed sum.
            return Ok(JsonSerializer.Serialize(new StatisticsViewModel
            {
                total_requests = totalRequestsCount,
                queued = queuedRequestsCount,
                done = doneRequestsCount,
                inprogress = inProgressRequestsCount,
                signalsToBeVerified = noConfirmedAreacode + noUnconfirmedAreacode,
                noConfirmedAreacode = noConfirmedAreacode,
                noUnconfirmedAreacode = noUnconfirmedAreacode,
                runningNow = totalRequestsThatAreRunningNow,
                
                total_requests_all = totalRequestsCountAll,
                queued_all = queuedRequestsCountAll,
                done_all = doneRequestsCountAll,
                inprogress_all = inProgressRequestsCountAll,
                signalsToBeVerified_all = noConfirmedAreacodeAll + noUnconfirmedAreacodeAll,
                noConfirmedAreacode_all = noConfirmedAreacodeAll,
                noUnconfirmedAreacode_all = noUnconfirmedAreacodeAll,
                runningNow_all = totalRequestsThatAreRunningNowAll
            }));
        }
        
        return Ok(JsonSerializer.Serialize(new StatisticsViewModel
        {
            total_requests = totalRequestsCount,
            queued = queuedRequestsCount,
            done = doneRequestsCount,
            inprogress = inProgressRequestsCount,
            signalsToBeVerified = noConfirmedAreacode + noUnconfirmedAreacode,
            noConfirmedAreacode = noConfirmedAreacode,
            noUnconfirmedAreacode = noUnconfirmedAreacode,
            runningNow = totalRequestsThatAreRunningNow,
        }));
    }

    [NonAction]
    public async Task SignReport(int reportID)
    {
    }


    public async Task<IActionResult> PreviewVerificationReport()
    {
        return Ok();
    }
    
    /// <summary>
    /// Requests are listed newest first. Non-"sa" users see only their own requests. pageNo starts
    /// at 0, so pageNo 2 with pageSize 10 skips 20 and returns items 21 to 30. availableRecords is
    /// the count before paging.
    /// </summary>
    [HttpPost("requests/paging")]
    public async Task<IActionResult> GetReportsPaging([FromBody] ReportPagingViewModel param)
    {
        await using var db = new DB();

        int totalRecordsCount;
        
        var user = await db.Users.FirstOrDefaultAsync(u => u.ID == IdentityReverseMap.GetCurrentUser());

        if (user == null)
            return Problem("Unauthorized access denied!");

        var toRet = db.NamedReportRequests
            .Where(r=>r.RequestedByUID == IdentityReverseMap.GetCurrentUser())
            .OrderByDescending(r=>r.CreatedAt)
            .Select(r=>PopulateReportViewModel(r)).AsQueryable();
            
        if (user.ACCESSLEVEL == "sa")
        {
            toRet = db.NamedReportRequests
                .OrderByDescending(r=>r.CreatedAt)
                .Select(r=>PopulateReportViewModel(r)).AsQueryable();
        }

        totalRecordsCount = await toRet.CountAsync();
        
        
        var offset = param.pageNo * param.pageSize;

        var records = await toRet.Skip(offset)
            .Take(param.pageSize)
            .ToListAsync();
        

        return Ok(JsonSerializer.Serialize(new ReportPagedViewModel
        {
            innerReports = records,
            availableRecords = totalRecordsCount
        }));

    }
    
    
    // Single Report Request, mainily used for debugging/testing purposes
    private async Task<bool> RunReportSingleSignal(ReportRequest reportRequest, long signalID)
    {
        // check if this was already requested
        await using var dbReport = new DB();
        {
            var report = dbReport.Reports.Where(r => r.TaskID == reportRequest.TaskID && r.SignalID == signalID);

            var singleReport = await report.FirstOrDefaultAsync();

            if (singleReport != null)
                return true;
        }


        // requesst new file to be generated
        await using var db = new DB();
        {
            var dbReportRequest = db.ReportRequests.FirstOrDefault(r => r.TaskID == reportRequest.TaskID);

            if (dbReportRequest == null)
                throw new Exception("Wrong Report Request ID");

            var result = await Task.Run(() =>
            {
                var exportTool = new ExportReportTool(dbReportRequest);

                return exportTool.RunExportSingle(signalID);
            });

            return result;
        }
    }

    /// <summary>
    /// The result is null when no Users row matches the current user. The callers' ?. checks rely
    /// on this.
    /// </summary>
    private static async Task<ReportUser> GetRequestUserAsync()
    {
        await using var db = new DB();
        return await db.Users.FirstOrDefaultAsync(u => u.ID == IdentityReverseMap.GetCurrentUser());
    }

    // Multi-record run: every record's report, then the named report of all of them. Records that
    // could be made count as confirmed, the others as unconfirmed.
    private static void RunReport(ReportCreateViewModel request, int taskID)
    {
        // First throws when the TaskID is unknown. CreateReport stores the row just before calling
        // this.
        using var db = new DB();
        var reportRequest = db.ReportRequests.First(r => r.TaskID == taskID);
        // TaskIDList holds only this task, so check-availability compares against one NamedReport.
        var namedRequest = new NamedReportRequest
        {
            TaskIDList = JsonSerializer.Serialize(new List<int> { taskID }),
            RequestedByUID = reportRequest.RequestedByUID,
            RequestCount = request.multiRecordRequests.Count,
        };
        var running = new CurrentRunningTask { TaskID = taskID, RequestedByUid = reportRequest.RequestedByUID };
        db.AddRange(namedRequest, running);
        // This first save assigns namedRequest.ID and makes the running marker visible to
        // request-statistics before any record is processed.
        db.SaveChanges();

        foreach (var record in request.multiRecordRequests)
        {
            // Each record blocks on its request. Counters are saved after every record, so status
            // climbs from 0 to RequestCount. For 3 records with 2 successes, the result is
            // Confirmed 2, Unconfirmed 1 and status 3, which counts as done.
            if (record.MakeSingleRequest(taskID).Result)
                namedRequest.ConfirmedAreacodedRecordsCount++;
            else
                namedRequest.UnconfirmedAreacodedRecordsCount++;
            namedRequest.NoOfRequestsStatus++;
            db.SaveChanges();
        }

        var exportTool = new ExportReportTool(reportRequest);
        // The lines are built from this task's SingleRecords in ID order.
        var lines = db.SingleRecords.Where(r => r.TaskID == taskID).OrderBy(r => r.ID).AsEnumerable().Select(exportTool.Line).ToList();
        // The value returned by Write is stored as FileName, which DownloadReport serves as a disk
        // path.
        namedRequest.FileName = ExportReportTool.Write($"named_report_{namedRequest.ID}.csv", lines);
        // Adding the NamedReport is what makes check-availability report the request as ready.
        // Removing the running marker takes the task out of runningNow.
        db.NamedReports.Add(new NamedReport { TaskID = taskID });
        db.CurrentRunningTasks.Remove(running);
        db.SaveChanges();
    }

    private static ReportViewModel PopulateReportViewModel(NamedReportRequest r) => new()
    {
        id = r.ID,
        fileName = r.FileName,
        requestCount = r.RequestCount,
        noOfRequestsStatus = r.NoOfRequestsStatus,
        createdAt = r.CreatedAt,
    };
}
