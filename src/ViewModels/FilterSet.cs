using System.Collections.Generic;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Holds the list for filters&lt;T&gt;, which may not declare a member of its own name.
    /// </summary>
    public class FilterSet
    {
        public List<FilterItem> filters { get; set; }
    }

    public class filters<T> : FilterSet
    {
    }
}
