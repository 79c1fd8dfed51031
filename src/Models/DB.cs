using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace SignalBroker.Models
{
    /// <summary>
    /// The report requests of ReportsController.ReportRequests on the program's own database (tables by the
    /// migration reportRequests): a request (task) holds call records of phone numbers (its
    /// signals); each record's report is a file, a multi-record request also gets one named file of
    /// all its records. Users are the project's users.
    /// </summary>
    public class DB : DbContext
    {
        /// <summary>Set by the start from ConnectionStrings:DefaultConnection.</summary>
        public static string ConnectionString;

        public DbSet<ReportRequest> ReportRequests { get; set; }
        public DbSet<Report> Reports { get; set; }
        public DbSet<NamedReportRequest> NamedReportRequests { get; set; }
        public DbSet<NamedReport> NamedReports { get; set; }
        public DbSet<ReportUser> Users { get; set; }
        public DbSet<SingleRecord> SingleRecords { get; set; }
        public DbSet<CurrentRunningTask> CurrentRunningTasks { get; set; }
        public DbSet<LogEntry> LogEntries { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder options) => options.UseNpgsql(ConnectionString);

        /// <summary>Stores the request and returns its generated TaskID.</summary>
        public static int AddRow(ReportRequest reportRequest)
        {
            using var db = new DB();
            db.ReportRequests.Add(reportRequest);
            db.SaveChanges();
            return reportRequest.TaskID;
        }
    }

    /// <summary>The caller of the current HTTP request.</summary>
    public static class IdentityReverseMap
    {
        private static readonly IHttpContextAccessor Accessor = new HttpContextAccessor();

        /// <summary>The caller's users.user_id (the token's user_id claim), or null.</summary>
        public static string GetCurrentUser() => Accessor.HttpContext?.User.FindFirst(Entity._USER)?.Value;
    }

    [Table("report_requests")]
    public class ReportRequest
    {
        [Column("task_id"), Key] public int TaskID { get; set; }
        [Column("max_no_to_be_verified")] public int MaxNoToBeVerified { get; set; }
        [Column("max_no_to_be_verified_for_repeat")] public int MaxNoToBeVerifiedForRepeat { get; set; }
        [Column("min_confidence_score")] public float MinConfidenceScore { get; set; }
        [Column("max_confidence_score")] public float MaxConfidenceScore { get; set; }
        [Column("start_time")] public DateTime StartTime { get; set; }
        [Column("end_time")] public DateTime EndTime { get; set; }
        [Column("no_of_requests_status")] public int NoOfRequestsStatus { get; set; }
        [Column("requested_by_uid")] public string RequestedByUID { get; set; }
    }

    /// <summary>The report file of one signal (call record) of a task.</summary>
    [Table("reports")]
    public class Report
    {
        [Column("id"), Key] public int ID { get; set; }
        [Column("task_id")] public int TaskID { get; set; }
        [Column("signal_id")] public long SignalID { get; set; }
        [Column("file_name")] public string FileName { get; set; }
    }

    /// <summary>A multi-record request: its tasks (JSON int array), progress, record counts and file.</summary>
    [Table("named_report_requests")]
    public class NamedReportRequest
    {
        [Column("id"), Key] public int ID { get; set; }
        [Column("task_id_list")] public string TaskIDList { get; set; }
        [Column("file_name")] public string FileName { get; set; }
        [Column("requested_by_uid")] public string RequestedByUID { get; set; }
        [Column("no_of_requests_status")] public int NoOfRequestsStatus { get; set; }
        [Column("request_count")] public int RequestCount { get; set; }
        [Column("confirmed_areacoded_records_count")] public int ConfirmedAreacodedRecordsCount { get; set; }
        [Column("unconfirmed_areacoded_records_count")] public int UnconfirmedAreacodedRecordsCount { get; set; }
        [Column("created_at")] public DateTime CreatedAt { get; set; } = DateTime.Now;
    }

    /// <summary>A task whose named report is done.</summary>
    [Table("named_reports")]
    public class NamedReport
    {
        [Column("id"), Key] public int ID { get; set; }
        [Column("task_id")] public int TaskID { get; set; }
    }

    /// <summary>The project's users row: user_id, username and role.</summary>
    [Table("users")]
    public class ReportUser
    {
        [Column("user_id"), Key] public string ID { get; set; }
        [Column("username")] public string NAMESURNAME { get; set; }
        [Column("role")] public string ACCESSLEVEL { get; set; }
    }

    /// <summary>The call record of a phone number over a period; its id is the signal id.</summary>
    [Table("single_records")]
    public class SingleRecord
    {
        [Column("id"), Key] public long ID { get; set; }
        [Column("task_id")] public int TaskID { get; set; }
        [Column("phone_number")] public string PhoneNumber { get; set; }
        [Column("date_start")] public DateTime DateStart { get; set; }
        [Column("date_end")] public DateTime DateEnd { get; set; }

        /// <summary>A detached copy of the record for the user who retrieves it.</summary>
        public SingleRecord MakeCopy(ReportUser user) =>
            new() { ID = ID, TaskID = TaskID, PhoneNumber = PhoneNumber, DateStart = DateStart, DateEnd = DateEnd };
    }

    /// <summary>A task that is being run, and by whom.</summary>
    [Table("current_running_tasks")]
    public class CurrentRunningTask
    {
        [Column("id"), Key] public int ID { get; set; }
        [Column("task_id")] public int TaskID { get; set; }
        [Column("requested_by_uid")] public string RequestedByUid { get; set; }
    }

    /// <summary>A user's access to report data; stored when made.</summary>
    [Table("report_log_entries")]
    public class LogEntry
    {
        private LogEntry() { }

        public LogEntry(string userId, string message)
        {
            UserID = userId;
            Message = message;
            using var db = new DB();
            db.LogEntries.Add(this);
            db.SaveChanges();
        }

        [Column("id"), Key] public int ID { get; set; }
        [Column("user_id")] public string UserID { get; set; }
        [Column("message")] public string Message { get; set; }
        [Column("created_at")] public DateTime CreatedAt { get; set; } = DateTime.Now;
    }

    /// <summary>Writes report files (CSV) under Folder and records them.</summary>
    public class ExportReportTool
    {
        /// <summary>Set by the start: the folder "Reports" under the content root.</summary>
        public static string Folder;

        public const string Header = "task_id,signal_id,phone_number,date_start,date_end,min_confidence_score,max_confidence_score,max_no_to_be_verified,max_no_to_be_verified_for_repeat";

        private readonly ReportRequest _request;

        public ExportReportTool(ReportRequest request) => _request = request;

        /// <summary>One CSV line: the record under the request's parameters.</summary>
        public string Line(SingleRecord r) => string.Join(",", _request.TaskID, r.ID, r.PhoneNumber,
            r.DateStart.ToString("yyyy-MM-dd HH:mm:ss"), r.DateEnd.ToString("yyyy-MM-dd HH:mm:ss"),
            _request.MinConfidenceScore, _request.MaxConfidenceScore, _request.MaxNoToBeVerified, _request.MaxNoToBeVerifiedForRepeat);

        /// <summary>Writes the report of the request's record signalID and stores its Reports row; false when the request has no such record.</summary>
        public bool RunExportSingle(long signalID)
        {
            using var db = new DB();
            var record = db.SingleRecords.FirstOrDefault(r => r.TaskID == _request.TaskID && r.ID == signalID);
            if (record == null)
                return false;

            var fileName = Write($"report_{_request.TaskID}_{signalID}.csv", [Line(record)]);
            db.Reports.Add(new Report { TaskID = _request.TaskID, SignalID = signalID, FileName = fileName });
            db.SaveChanges();
            return true;
        }

        /// <summary>Writes the header and lines to the named file in Folder and returns its absolute path.</summary>
        public static string Write(string name, IEnumerable<string> lines)
        {
            Directory.CreateDirectory(Folder);
            var fileName = Path.GetFullPath(Path.Combine(Folder, name));
            File.WriteAllLines(fileName, lines.Prepend(Header));
            return fileName;
        }
    }
}
