/*
 * One filter as four strings; @ lets the keyword operator name a property.
 */
namespace SignalBroker.ViewModels
{
    public class FilterItem
    {
        public string field { get; set; }
        public string @operator { get; set; }
        public string value { get; set; }
        public string type { get; set; }
    }
}
