using System.Collections.Generic;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// New queue positions for blank forms of one kiosk.
    /// </summary>
    public class UpdateSeqViewModel
    {
        public string kd_kiosk { get; set; }
        public List<UpdateSeqItemViewModel> data_blangko { get; set; }
    }
}
