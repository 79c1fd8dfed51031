using System.Collections.Generic;
using static SignalBroker.Models.Entity;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Classification report request: DataTables search, columns, order and window, the filters,
    /// and the start month ("yyyy-MM").
    /// </summary>
    public class ClassificationPagingViewModel
    {
        public string search { get; set; }
        public Column[] columns { get; set; }
        public Order[] order { get; set; }
        public int start { get; set; }
        public int length { get; set; }
        public int draw { get; set; }
        public List<Parameter> filters { get; set; } = new List<Parameter>();
        public string start_date { get; set; }
        public string end_date { get; set; }
    }
}
