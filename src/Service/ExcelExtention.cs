/*
 * Turns a kiosk report list into the bytes of an xlsx file. Each public report method only chooses
 * a title and passes its rows to Write. Write puts the title in A1 and four label/value pairs in
 * rows 2 to 5, then builds a header row and data grid from the row type's public properties by
 * reflection. GetContenType maps a file path to a MIME type for the download.
 */
using ClosedXML.Excel;
using Microsoft.AspNetCore.StaticFiles;
using SignalBroker.ViewModels;

namespace SignalBroker.Service
{
    /// <summary>
    /// Writes the kiosk reports as xlsx workbooks: a title, the period and who downloaded it, then
    /// a header row and one row per item.
    /// </summary>
    public static class ExcelExtention
    {
        public static byte[] GetExcelTemplate_ReportVerification(List<ReportDownloadVerificationDetails> rows, string username, string roles, string email, DateTime? start, DateTime? end)
            => Write("REPORT KIOSK", rows, username, roles, email, start, end);

        public static byte[] GetExcelTemplate_ReportPrinter(List<ReportDownloadPrinter> rows, string username, string roles, string email, DateTime? start, DateTime? end)
            => Write("REPORT PRINTER KIOSK", rows, username, roles, email, start, end);

        public static byte[] GetExcelTemplate_ReportAddPaper(List<ReportDownloadAddPaper> rows, string username, string roles, string email, DateTime? start, DateTime? end)
            => Write("REPORT ADD PAPER KIOSK", rows, username, roles, email, start, end);

        public static byte[] GetExcelTemplate_ReportToner(List<ReportDownloadToner> rows, string username, string roles, string email, DateTime? start, DateTime? end)
            => Write("REPORT REFILL TONER", rows, username, roles, email, start, end);

        /// <summary>
        /// An extension the provider does not know falls back to the generic binary type
        /// "application/octet-stream".
        /// </summary>
        public static string GetContenType(string path)
            => new FileExtensionContentTypeProvider().TryGetContentType(path, out var type) ? type : "application/octet-stream";

        /// <summary>Rows start on line 8 under their header on line 7; Id, never set, is left out.</summary>
        static byte[] Write<T>(string title, List<T> rows, string username, string roles, string email, DateTime? start, DateTime? end)
        {
            // The workbook and stream are disposed when Write returns, so only the copied byte
            // array leaves the method.
            using var book = new XLWorkbook();
            var sheet = book.Worksheets.Add("Report");
            sheet.Cell(1, 1).Value = title;
            // A null start or end formats as empty text, so with no dates the period cell reads "
            // - ". With both dates set it reads like "01-03-2024 - 31-03-2024".
            string[][] head = [["Period", $"{start:dd-MM-yyyy} - {end:dd-MM-yyyy}"], ["Username", username], ["Role", roles], ["Email", email]];
            // With four label/value pairs, rows 2 to 5 are filled and row 6 stays blank as a gap
            // above the header.
            for (int i = 0; i < head.Length; i++)
            {
                sheet.Cell(i + 2, 1).Value = head[i][0];
                sheet.Cell(i + 2, 2).Value = head[i][1];
            }
            // Only the properties of T are read, so every public property of the view model except
            // Id becomes a column.
            var columns = typeof(T).GetProperties().Where(p => p.Name != "Id").ToArray();
            for (int c = 0; c < columns.Length; c++)
            {
                // An underscore in a property name becomes a space, so a property named
                // created_at_formatted gets the header "created at formatted". Data row r lands on
                // sheet row r + 8, so the first item is on row 8.
                sheet.Cell(7, c + 1).Value = columns[c].Name.Replace('_', ' ');
                for (int r = 0; r < rows.Count; r++)
                    sheet.Cell(r + 8, c + 1).Value = XLCellValue.FromObject(columns[c].GetValue(rows[r]));
            }
            using var stream = new MemoryStream();
            book.SaveAs(stream);
            return stream.ToArray();
        }
    }
}
