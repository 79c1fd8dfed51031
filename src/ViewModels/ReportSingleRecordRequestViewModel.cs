using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Models;

namespace SignalBroker.ViewModels
{
    /// <summary>One record of a report request: the phone number whose call record is wanted.</summary>
    public class ReportSingleRecordRequestViewModel
    {
        public string phoneNumber { get; set; }

        /// <summary>
        /// Stores the call record of the phone number over the request's period and writes its
        /// report; false when there is no phone number or the report could not be written.
        /// </summary>
        public async Task<bool> MakeSingleRequest(int taskID)
        {
            if (string.IsNullOrWhiteSpace(phoneNumber))
                return false;

            await using var db = new DB();
            var reportRequest = await db.ReportRequests.FirstAsync(r => r.TaskID == taskID);
            var record = new SingleRecord { TaskID = taskID, PhoneNumber = phoneNumber, DateStart = reportRequest.StartTime, DateEnd = reportRequest.EndTime };
            db.SingleRecords.Add(record);
            await db.SaveChangesAsync();

            if (!new ExportReportTool(reportRequest).RunExportSingle(record.ID))
                return false;

            reportRequest.NoOfRequestsStatus++;
            await db.SaveChangesAsync();
            return true;
        }
    }
}
