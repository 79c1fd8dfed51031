using SignalBroker.Models;

namespace SignalBroker.Service
{
    /// <summary>
    /// Keeps the record of report downloads.
    /// </summary>
    public static class ApplicationService
    {
        /// <summary>Stores who downloaded a report, and when; returns the record's id.</summary>
        public static int RecordDownloadDetails(string name, string username, string role)
        {
            using var db = new PostgreDbContext();
            var record = new DOWNLOAD_DETAIL { name = name, username = username, role = role, created_at = DateTime.Now };
            db.DOWNLOAD_DETAILs.Add(record);
            db.SaveChanges();
            return record.id;
        }
    }
}
