/*
 * Accepts uploaded JSON files over HTTP POST and bulk-inserts their records into PostgreSQL tables
 * through the Entity Framework context. Every action takes the same path: reject a missing or
 * empty file, read it as text, deserialize it into a list of one entity type with case-insensitive
 * property matching, reject an empty result, copy each item into a fresh entity, add and save the
 * batch, then move the table's id sequence up to the highest stored id. The actions differ only in
 * entity type, copied properties and the table named in the raw SQL. The one shared state is the
 * context injected into the controller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SignalBroker.Models;
using System.Text.Json;

namespace SignalBroker.Controllers
{
    /// <summary>
    /// The [controller] token becomes UploadData, so each action is reached at svc/UploadData/
    /// followed by its own route name, for example svc/UploadData/UploadJsonKiosk.
    /// </summary>
    [Route("svc/[controller]")]
    [ApiController]
    public class UploadDataController : ControllerBase
    {
        /// <summary>
        /// Every action stages its batch, saves it and runs its sequence reset through this single
        /// context instance.
        /// </summary>
        private readonly SignalDataContext _context;
        private readonly ILogger<UploadDataController> _logger;

        /// <summary>
        /// Both dependencies are supplied by ASP.NET Core dependency injection when a request is
        /// routed to this controller.
        /// </summary>
        public UploadDataController(SignalDataContext context, ILogger<UploadDataController> logger)
        {
            _context = context;
            _logger = logger;
        }

        /// <summary>
        /// Loads BLANGKO records into the blangkos table and returns how many were inserted. The
        /// body must be a JSON array of objects; a top-level object or malformed text fails
        /// deserialization and is answered with 400.
        /// </summary>
        [HttpPost("UploadJsonBlangko")]
        public async Task<IActionResult> UploadJsonBlangko(IFormFile file)
        {
            // A null file means no form field bound to the file parameter; a zero-length upload is
            // refused here before any reading or parsing.
            if (file == null || file.Length == 0)
            {
                return BadRequest("File JSON tidak ditemukan atau kosong.");
            }

            // StreamReader decodes as UTF-8 by default and honours a byte-order mark; using var
            // disposes the reader and the upload stream when the method returns.
            using var stream = new StreamReader(file.OpenReadStream());
            var jsonString = await stream.ReadToEndAsync();

            List<BLANGKO> usersList;
            try
            {
                // Case-insensitive matching lets keys such as KD_KIOSK or Kd_Kiosk fill the
                // property kd_kiosk, and JSON keys with no matching property are ignored.
                usersList = JsonSerializer.Deserialize<List<BLANGKO>>(jsonString, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
            }
            catch (Exception ex)
            {
                // Only deserialization errors are caught and turned into 400 with the parser
                // message; failures in the save or the SQL below are not caught in this method and
                // propagate to the framework.
                return BadRequest("Gagal parse JSON: " + ex.Message);
            }

            // Deserialize returns null when the whole document is the JSON literal null and an
            // empty list for []; both are refused so nothing is written.
            if (usersList == null || usersList.Count == 0)
            {
                return BadRequest("Data user kosong.");
            }

            // Each parsed item is copied into a new entity with only the listed properties, so any
            // other property of BLANGKO stays at its default and a new model column also needs a
            // line here. The id is copied too, so inserted rows keep the keys given in the upload.
            var datasList = usersList.Select(u => new BLANGKO
            {
            id= u.id,
            description = u.description,
            kd_blangko= u.kd_blangko,
            kd_kiosk= u.kd_kiosk,
            seq= u.seq,
            updated_by= u.updated_by,
            used_at= u.used_at,
            used_by= u.used_by,
            created_at= u.created_at,
            created_by= u.created_by,
            status= u.status,
            updated_at= u.updated_at
            }).ToList();

            // Two items with the same id make the context refuse to track the second, and ids
            // already present in the table fail at SaveChangesAsync; in either case the batch is
            // not saved and the error propagates.
            await _context.BLANGKOs.AddRangeAsync(datasList);
            // The save must finish before the sequence reset below, otherwise MAX(id) would not
            // yet include the new rows.
            await _context.SaveChangesAsync();

            // Explicit ids do not advance the column's PostgreSQL sequence, so setval moves it to
            // the largest id in the table and the next row inserted without an id gets MAX plus
            // one; after loading ids 1 to 250 the sequence is set to 250 and the next generated id
            // is 251. At least one row exists here, so MAX(id) is not null.
            await _context.Database.ExecuteSqlRawAsync("SELECT setval(pg_get_serial_sequence('blangkos', 'id'), MAX(id)) FROM blangkos");

            // The count is the number of parsed items, which equals the rows added because the
            // projection filters none out.
            return Ok($"{datasList.Count} berhasil dimasukkan.");
        }

        /// <summary>
        /// Loads PRINT records into the print table with the same checks, copy, save and sequence
        /// reset as UploadJsonBlangko.
        /// </summary>
        [HttpPost("UploadJsonPrint")]
        public async Task<IActionResult> UploadJsonPrint(IFormFile file)
        {
            if (file == null || file.Length == 0)
            {
                return BadRequest("File JSON tidak ditemukan atau kosong.");
            }

            using var stream = new StreamReader(file.OpenReadStream());
            var jsonString = await stream.ReadToEndAsync();

            List<PRINT> usersList;
            try
            {
                usersList = JsonSerializer.Deserialize<List<PRINT>>(jsonString, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
            }
            catch (Exception ex)
            {
                return BadRequest("Gagal parse JSON: " + ex.Message);
            }

            if (usersList == null || usersList.Count == 0)
            {
                return BadRequest("Data user kosong.");
            }

            // All four toner and four sn colour fields are copied one by one, and is_deleted is
            // taken as given, so records flagged deleted in the file are inserted with that flag.
            var printsList = usersList.Select(u => new PRINT
            {
                id = u.id,
                cipher_text = u.cipher_text,
                client_id = u.client_id,
                created_at = u.created_at,
                jenis_cetak = u.jenis_cetak,
                kd_kiosk = u.kd_kiosk,
                nama_pencetak = u.nama_pencetak,
                no_blangko = u.no_blangko,
                no_certificate = u.no_certificate,
                papers_qty = u.papers_qty,
                printer_name = u.printer_name,
                printer_version = u.printer_version,
                print_id = u.print_id,
                sn_black = u.sn_black,
                sn_cyan = u.sn_cyan,
                sn_magenta = u.sn_magenta,
                sn_yellow = u.sn_yellow,
                source_print = u.source_print,
                status_pencetak = u.status_pencetak,
                toner_black = u.toner_black,
                toner_magenta = u.toner_magenta,
                toner_cyan = u.toner_cyan,
                toner_yellow = u.toner_yellow,
                transaction_id = u.transaction_id,
                is_deleted = u.is_deleted
            }).ToList();

            await _context.PRINTs.AddRangeAsync(printsList);
            await _context.SaveChangesAsync();

            // Realigns the print table's id sequence after the explicit-id insert, so later
            // inserts without an id do not collide with uploaded rows.
            await _context.Database.ExecuteSqlRawAsync("SELECT setval(pg_get_serial_sequence('print', 'id'), MAX(id)) FROM print");

            return Ok($"{printsList.Count} user berhasil dimasukkan ke print.");
        }

        /// <summary>
        /// Loads KIOSK records into the kiosk table with the same validation, save and sequence
        /// reset as the other uploads.
        /// </summary>
        [HttpPost("UploadJsonKiosk")]
        public async Task<IActionResult> UploadJsonKiosk(IFormFile file)
        {
            if (file == null || file.Length == 0)
            {
                return BadRequest("File JSON tidak ditemukan atau kosong.");
            }

            using var stream = new StreamReader(file.OpenReadStream());
            var jsonString = await stream.ReadToEndAsync();

            List<KIOSK> usersList;
            try
            {
                usersList = JsonSerializer.Deserialize<List<KIOSK>>(jsonString, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
            }
            catch (Exception ex)
            {
                return BadRequest("Gagal parse JSON: " + ex.Message);
            }

            if (usersList == null || usersList.Count == 0)
            {
                return BadRequest("Data user kosong.");
            }

            // branch_id and client_id are copied as plain values; the projection does no lookup
            // against other tables, so any requirement that they match existing rows rests on the
            // database schema.
            var datasList = usersList.Select(u => new KIOSK
            {
                id = u.id,
                kd_kiosk = u.kd_kiosk,
                address = u.address,
                branch_id = u.branch_id,
                client_id = u.client_id,
                created_at = u.created_at,
                created_by = u.created_by,
                last_updated_at = u.last_updated_at,
                latitude = u.latitude,
                longitude = u.longitude,
                location = u.location,
                province = u.province,
                serial_number = u.serial_number,
                sn_card_reader = u.sn_card_reader,
                sn_sam_card = u.sn_sam_card,
                status = u.status,
                updated_at = u.updated_at,
                version = u.version
            }).ToList();

            await _context.KIOSKs.AddRangeAsync(datasList);
            await _context.SaveChangesAsync();

            // Moves the kiosk id sequence to the new highest id.
            await _context.Database.ExecuteSqlRawAsync("SELECT setval(pg_get_serial_sequence('kiosk', 'id'), MAX(id)) FROM kiosk");

            return Ok($"{datasList.Count} berhasil dimasukkan.");
        }

        /// <summary>
        /// Loads BRANCH records into the branches table following the same flow.
        /// </summary>
        [HttpPost("UploadJsonBranches")]
        public async Task<IActionResult> UploadJsonBranches(IFormFile file)
        {
            if (file == null || file.Length == 0)
            {
                return BadRequest("File JSON tidak ditemukan atau kosong.");
            }

            using var stream = new StreamReader(file.OpenReadStream());
            var jsonString = await stream.ReadToEndAsync();

            List<BRANCH> usersList;
            try
            {
                usersList = JsonSerializer.Deserialize<List<BRANCH>>(jsonString, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
            }
            catch (Exception ex)
            {
                return BadRequest("Gagal parse JSON: " + ex.Message);
            }

            if (usersList == null || usersList.Count == 0)
            {
                return BadRequest("Data user kosong.");
            }

            // parent_id is copied exactly as read, with no check that it names another branch in
            // the file or the table.
            var datasList = usersList.Select(u => new BRANCH
            {
                id = u.id,
                address = u.address,
                branch_id = u.branch_id,
                created_at = u.created_at,
                created_by = u.created_by,
                last_updated_at = u.last_updated_at,
                latitude = u.latitude,
                longitude = u.longitude,
                status = u.status,
                updated_at = u.updated_at,
                branch_name = u.branch_name,
                branch_type = u.branch_type,
                parent_id = u.parent_id
            }).ToList();

            await _context.BRANCHes.AddRangeAsync(datasList);
            await _context.SaveChangesAsync();

            // Moves the branches id sequence to the new highest id.
            await _context.Database.ExecuteSqlRawAsync("SELECT setval(pg_get_serial_sequence('branches', 'id'), MAX(id)) FROM branches");

            return Ok($"{datasList.Count} berhasil dimasukkan.");
        }

        /// <summary>
        /// Loads DOWNTIME records into the downtime table following the same flow; its success
        /// message reuses the print upload's text.
        /// </summary>
        [HttpPost("UploadJsonDowntime")]
        public async Task<IActionResult> UploadJsonDowntime(IFormFile file)
        {
            if (file == null || file.Length == 0)
            {
                return BadRequest("File JSON tidak ditemukan atau kosong.");
            }

            using var stream = new StreamReader(file.OpenReadStream());
            var jsonString = await stream.ReadToEndAsync();

            List<DOWNTIME> usersList;
            try
            {
                usersList = JsonSerializer.Deserialize<List<DOWNTIME>>(jsonString, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
            }
            catch (Exception ex)
            {
                return BadRequest("Gagal parse JSON: " + ex.Message);
            }

            if (usersList == null || usersList.Count == 0)
            {
                return BadRequest("Data user kosong.");
            }

            // The timing fields start_time, end_time, action_time and closed_at are carried over
            // unchanged, and nothing here checks that end_time follows start_time.
            var dataList = usersList.Select(u => new DOWNTIME
            {
                    id = u.id,
                    action_time = u.action_time,
                    client_id = u.client_id,
                    closed_at = u.closed_at,
                    closed_by = u.closed_by,
                    created_at = u.created_at,
                    created_by = u.created_by,
                    created_date = u.created_date,
                    downtime_id = u.downtime_id,
                    downtime_reason = u.downtime_reason,
                    end_time = u.end_time,
                    resolution = u.resolution,
                    start_time = u.start_time,
                    status = u.status,
                    system_impacted = u.system_impacted,
                    responsible_team= u.responsible_team,
                    enginer= u.enginer,
                    kd_kiosk= u.kd_kiosk
            }).ToList();

            await _context.DOWNTIMEs.AddRangeAsync(dataList);
            await _context.SaveChangesAsync();

            // Moves the downtime id sequence to the new highest id.
            await _context.Database.ExecuteSqlRawAsync("SELECT setval(pg_get_serial_sequence('downtime', 'id'), MAX(id)) FROM downtime");

            return Ok($"{dataList.Count} user berhasil dimasukkan ke print.");
        }

        /// <summary>
        /// Loads VERIFICATION records into the verifications table following the same flow.
        /// </summary>
        [HttpPost("UploadJsonVerification")]
        public async Task<IActionResult> UploadJsonVerification(IFormFile file)
        {
            if (file == null || file.Length == 0)
            {
                return BadRequest("File JSON tidak ditemukan atau kosong.");
            }

            using var stream = new StreamReader(file.OpenReadStream());
            var jsonString = await stream.ReadToEndAsync();

            List<VERIFICATION> usersList;
            try
            {
                usersList = JsonSerializer.Deserialize<List<VERIFICATION>>(jsonString, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
            }
            catch (Exception ex)
            {
                return BadRequest("Gagal parse JSON: " + ex.Message);
            }

            if (usersList == null || usersList.Count == 0)
            {
                return BadRequest("Data user kosong.");
            }

            // Only the eleven listed fields reach the new entity; any other VERIFICATION property
            // stays at its default.
            var dataList = usersList.Select(u => new VERIFICATION
            {
                id = u.id,
                client_id = u.client_id,
                closed_at = u.closed_at,
                created_at = u.created_at,
                status = u.status,
                kd_kiosk = u.kd_kiosk,
                branch_id = u.branch_id,
                cipher_text = u.cipher_text,
                pic = u.pic,
                source = u.source,
                transaction_id = u.transaction_id
            }).ToList();

            await _context.VERIFICATIONs.AddRangeAsync(dataList);
            await _context.SaveChangesAsync();

            // Moves the verifications id sequence to the new highest id.
            await _context.Database.ExecuteSqlRawAsync("SELECT setval(pg_get_serial_sequence('verifications', 'id'), MAX(id)) FROM verifications");

            return Ok($"{dataList.Count} verification berhasil dimasukkan.");
        }
        /// <summary>
        /// Loads USER records into the users table following the same flow.
        /// </summary>
        [HttpPost("UploadJsonUsers")]
        public async Task<IActionResult> UploadJsonUsers(IFormFile file)
        {
            if (file == null || file.Length == 0)
            {
                return BadRequest("File JSON tidak ditemukan atau kosong.");
            }

            using var stream = new StreamReader(file.OpenReadStream());
            var jsonString = await stream.ReadToEndAsync();

            List<USER> usersList;
            try
            {
                usersList = JsonSerializer.Deserialize<List<USER>>(jsonString, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
            }
            catch (Exception ex)
            {
                return BadRequest("Gagal parse JSON: " + ex.Message);
            }

            if (usersList == null || usersList.Count == 0)
            {
                return BadRequest("Data user kosong.");
            }

            // Every listed field, CXTID included, is stored exactly as read from the file; the
            // projection transforms and validates none of them.
            var dataList = usersList.Select(u => new USER
            {
                id = u.id,
                created_at = u.created_at,
                status = u.status,
                branch_id = u.branch_id,
                created_by = u.created_by,
                email = u.email,
                last_updated_at = u.last_updated_at,
                password = u.password,
                updated_at = u.updated_at,
                role = u.role,
                telepon = u.telepon,
                username = u.username,
                user_id = u.user_id,
                CXTID = u.CXTID
            }).ToList();

            await _context.USERs.AddRangeAsync(dataList);
            await _context.SaveChangesAsync();

            // Moves the users id sequence to the new highest id, so later inserts without an id
            // start above the uploaded keys.
            await _context.Database.ExecuteSqlRawAsync("SELECT setval(pg_get_serial_sequence('users', 'id'), MAX(id)) FROM users");

            // Reports the number of user entries parsed and saved.
            return Ok($"{dataList.Count} user berhasil dimasukkan.");
        }
    }
}
