/*
 * ASP.NET Core API controller routed under svc/ReportPaper that receives the data context and
 * application settings through constructor injection.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using SignalBroker.Models;

namespace SignalBroker.Controllers
{
    [Route("svc/[controller]")]
    [ApiController]
    public class ReportPaperController : ControllerBase
    {

        private readonly SignalDataContext _context;
        private readonly AppSettings _options;

        public ReportPaperController(SignalDataContext context, IOptions<AppSettings> options)
        {
            _context = context;
            // Unwraps the settings once here, and IOptions does not pick up later configuration
            // reloads.
            _options = options.Value;
        }
    }

}
