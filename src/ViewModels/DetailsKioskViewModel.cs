using System.Collections.Generic;
using SignalBroker.Models;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A kiosk with its hardware, health, prints, consumables and the staff assigned to it.
    /// </summary>
    public class DetailsKioskViewModel
    {
        public KIOSK kiosk { get; set; }
        public PRINTER printer { get; set; }
        public CPU cpu { get; set; }
        public WEBCAM webcam { get; set; }
        public UTILIZATION utilization { get; set; }
        public List<PRINT> prints { get; set; }
        public List<TONER> toners { get; set; }
        public List<V_TONER> toners2 { get; set; }
        public List<PAPER> papers { get; set; }
        public List<BLANGKO> blangkos { get; set; }
        public List<V_PIC> pic { get; set; }
    }
}
