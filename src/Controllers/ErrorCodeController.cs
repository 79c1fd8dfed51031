/*
 * Returns every error-code row in one HTTP GET, reading them through the data context passed to
 * the constructor.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Models;

namespace SignalBroker.Controllers
{
    /// <summary>
    /// The [controller] token resolves to ErrorCode, so the route is svc/ErrorCode.
    /// </summary>
    [Route("svc/[controller]")]
    [ApiController]
    public class ErrorCodeController : ControllerBase
    {
        private readonly SignalDataContext _context;
        public ErrorCodeController(SignalDataContext context)
        {
            _context = context;
        }


        // GET: svc/ErrorCode
        // Get list of error codes
        [HttpGet]

        public async Task<ActionResult<IEnumerable<ERROR_CODE>>> GetErrorCode()
        {
            // Loads the whole table into memory with no filter or paging, so an empty table gives
            // an empty list and a 200 response.
            List<ERROR_CODE>? eRROR_CODE = await _context.ERROR_CODEs.ToListAsync();

            if (eRROR_CODE == null)
            {
                return NotFound();
            }

            return eRROR_CODE;
        }


    }
}
