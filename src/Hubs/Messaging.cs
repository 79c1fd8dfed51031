/*
 * SignalR hub that tracks clients stored in the database and relays messages among them. A client
 * first receives its own connection id from OnConnectedAsync. It then calls Registration with its
 * key and that id, which binds the id to its CLIENT row, marks the row Connected and announces the
 * client to every connection; OnDisconnectedAsync reverses this. Most relay methods find the
 * caller's CLIENT row by connection id, then send to every Connected client sharing its branch_id
 * and group_id. DataKtp turns a JSON payload into an AES-encrypted Base64 string, records it as a
 * TRANSACTION and pushes it to that group as a PNG QR code data URI.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.Http;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using SignalBroker.Models;
using SignalBroker.ViewModels;
using Microsoft.Extensions.Options;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;
using Newtonsoft.Json;
using QRCoder;
using System.Drawing.Imaging;
using static System.Runtime.InteropServices.JavaScript.JSType;
using Microsoft.AspNetCore.Routing;

namespace SignalBroker.Hubs;

public class Messaging : Hub
{
    public static Dictionary<string, List<string>> ConnectedUsers = new Dictionary<string, List<string>>();

    private readonly SignalDataContext _db;
    /// <summary>
    /// Supplies HasKey, which DataKtp uses as the AES key.
    /// </summary>
    private readonly AppSettings _options;

    public Messaging(IHubContext<Messaging> hubContext, SignalDataContext context, IOptions<AppSettings> options)
    {
        _db = context;
        _options = options.Value;
    }

    /// <summary>
    /// The ConnectionId argument must equal the caller's own connection id. If it differs, "Failed"
    /// goes to the connection named by the argument, not to the caller. If the ids match but no
    /// CLIENT has that client_id, nothing is sent at all.
    /// </summary>
    public async Task Registration(string ClientKey, string ConnectionId)
    {
        string id = Context.ConnectionId;
        if (id == ConnectionId)
        {
            CLIENT cLIENT = _db.CLIENTs.Where(m => m.client_id == ClientKey).FirstOrDefault();

            if (cLIENT != null)
            {
                cLIENT.connection_id = id;
                cLIENT.connection_status = "Connected";
                // The previous updated_at moves into last_updated_at before the new stamp, keeping
                // one step of history.
                cLIENT.last_updated_at = cLIENT.updated_at;
                cLIENT.updated_at = DateTime.UtcNow;
                // The client row update is committed on its own, before the log row is added.
                _db.SaveChanges();

                // Every successful registration appends a row, so repeated registrations of one
                // key leave several CONNECTION rows.
                _db.CONNECTIONs.Add(new CONNECTION { client_key = ClientKey, connection_id = id, ip_address = "", mac_address = "", created_at = DateTime.UtcNow });
                _db.SaveChanges();

                // Only these fields reach the broadcast JSON, not the whole CLIENT entity.
                ClientViewModel client = new ClientViewModel();
                client.branch_id = cLIENT.branch_id;
                client.client_id = cLIENT.client_id;
                client.client_name = cLIENT.client_name;
                client.group_id = cLIENT.group_id;
                client.client_type = cLIENT.client_type;
                client.client_mode = cLIENT.client_mode;
                client.connection_id = cLIENT.connection_id;
                client.status = cLIENT.status;

                string jsonString = JsonConvert.SerializeObject(client);
                await Clients.Client(ConnectionId).SendAsync("RegistrationStatus", "Success");
                // The announcement goes to every connection, not only to the client's branch and
                // group.
                await Clients.All.SendAsync("ClientConnected",jsonString);
            }

        }
        else
        {
            await Clients.Client(ConnectionId).SendAsync("RegistrationStatus", "Failed");
        }
    }

    /// <summary>
    /// The caller's connection id is relayed to the target's stored connection so the target knows
    /// whom it was pinged by. If the key has no Connected row, the caller is told "Disconnected" at
    /// once.
    /// </summary>
    public async Task Ping(string ClientKey)
    {
        string id = Context.ConnectionId;
        var cLIENT = _db.CLIENTs.Where(m => m.client_id == ClientKey && m.connection_status == "Connected").FirstOrDefault();

        if (cLIENT != null)
        {
            await Clients.Client(cLIENT.connection_id).SendAsync("RecievePing", id);
        }
        else
        {
            await Clients.Client(id).SendAsync("RecievePong", "Disconnected");
        }

    }

    /// <summary>
    /// The answering client is found by its own connection id, not by ClientKey. "Connected" then
    /// goes to every Connected WEB-mode client in its branch and group, not only to the one that
    /// pinged.
    /// </summary>
    public async Task Pong(string ClientKey)
    {
        string id = Context.ConnectionId;
        var client = await _db.CLIENTs.Where(m => m.connection_id == id).FirstOrDefaultAsync();
        var clients = await _db.CLIENTs.Where(m => m.branch_id == client.branch_id && m.group_id == client.group_id && m.client_mode == "WEB" && m.connection_status == "Connected" ).ToListAsync();

        foreach (var item in clients)
        {
            await Clients.Client(item.connection_id).SendAsync("RecievePong", "Connected");
        }

    }

    /// <summary>
    /// Broadcasts the caller's connection id with a fixed text to all connections; the arguments do
    /// not change what is sent.
    /// </summary>
    public async Task NotificationMessage(string message, string userId)
    {
        string id = Context.ConnectionId;
        await Clients.All.SendAsync("Client", Context.ConnectionId + " Connected Successfully");
    }

    public async Task SendMessage(string user, string message)
    {
        await Clients.All.SendAsync("ReceiveMessage", user, message);
    }

    /// <summary>
    /// The group is found through the caller's row, so the caller also receives the message if it
    /// is Connected. EKTP-READER clients get it as ScanMode, all others as ReceiveKTPReader.
    /// </summary>
    public async Task KTPReader(string message)
    {
        string id = Context.ConnectionId;
        var client = await _db.CLIENTs.Where(m => m.connection_id == id && m.connection_status=="Connected").FirstOrDefaultAsync();
        var clients=await _db.CLIENTs.Where(m=> m.branch_id == client.branch_id && m.group_id == client.group_id && m.connection_status == "Connected").ToListAsync();

        foreach ( var item in clients )
        {
            if(item.client_type=="EKTP-READER")
                await Clients.Client(item.connection_id).SendAsync("ScanMode", message);
            else
                await Clients.Client(item.connection_id).SendAsync("ReceiveKTPReader", message);
        }
    }

    public async Task WebClient(string user, string message)
    {
        await Clients.All.SendAsync("ReceiveWeb", user, message);
    }

    public async Task DataKtp(string message)
    {
        EKTP eKTP=new EKTP();
        // The same id goes into the QR payload and the TRANSACTION row, linking a scanned code to
        // its record.
        string newId=getNewId();
        eKTP = JsonConvert.DeserializeObject<EKTP>(message);


        QRViewModel qrModel = new QRViewModel();
        qrModel.transaction_id = newId;
        qrModel.nik = eKTP.nik.Trim();
        qrModel.nama = eKTP.nama.Trim();
        qrModel.jenis_kelamin = eKTP.jenis_kelamin.Trim();
        qrModel.tempat_lahir = eKTP.tempat_lahir.Trim();
        qrModel.tanggal_lahir = eKTP.tanggal_lahir.Trim();
        qrModel.created_at = DateTime.Now;
        // Both stamps use local time, unlike the UtcNow stamps on CLIENT rows, so the payload
        // expires two minutes after creation.
        qrModel.expired=DateTime.Now.AddMinutes(2);

        string jsonString= JsonConvert.SerializeObject(qrModel);

        // The UTF-8 bytes of HasKey become the AES key, so they must be 16, 24 or 32 bytes long,
        // or setting the key throws.
        string hasKey = _options.HasKey.Trim();
        string uriHash = EncryptString(hasKey,jsonString);
        QRCodeGenerator qrGenerator = new QRCodeGenerator();
        QRCodeData qRCodeData = qrGenerator.CreateQrCode(uriHash, QRCodeGenerator.ECCLevel.Q);
        QRCode qrCode = new QRCode(qRCodeData);
        // The argument is the number of pixels per QR module.
        Bitmap bitMap = qrCode.GetGraphic(60);

        byte[] BitmapArray = BitmapExtension.BitmapToByteArray(bitMap);

        // The data URI lets a receiving web client use the image directly as an image source.
        string QrUri = string.Format("data:image/png;base64,{0}", Convert.ToBase64String(BitmapArray));

        string id = Context.ConnectionId;
        var client = await _db.CLIENTs.Where(m => m.connection_id == id && m.connection_status == "Connected").FirstOrDefaultAsync();
        var clients = await _db.CLIENTs.Where(m => m.branch_id == client.branch_id && m.group_id == client.group_id && m.connection_status == "Connected").ToListAsync();

        // cipher_text holds exactly the string encoded in the QR code, so a scanned value can be
        // matched against the stored row.
        _db.TRANSACTIONs.Add(new TRANSACTION {
                                                transaction_id = newId, 
                                                branch_id=client.branch_id, 
                                                client_id=client.client_id,
                                                cipher_text=uriHash,
                                                status=1,
                                                created_at=DateTime.Now
                                             });
        await _db.SaveChangesAsync();

        foreach( var item in clients )
        {
            await Clients.Client(item.connection_id).SendAsync("GenerateQR", QrUri);
        }
        
    }

    /// <summary>
    /// The id sent here is the one that Registration expects back as its ConnectionId argument.
    /// </summary>
    public override async Task OnConnectedAsync()
    {
        string connectionId = Context.ConnectionId;
        string userName = Context.User.Identity.Name;

        await base.OnConnectedAsync();

        await Clients.Client(connectionId).SendAsync("MyConnectionId", connectionId);
    }

    /// <summary>
    /// The row is matched by connection id, so it is only cleared if it was registered through this
    /// connection. ClientDisconnected is broadcast with the old id even when no row matched.
    /// </summary>
    public override async Task OnDisconnectedAsync(Exception? ex)
    {
        string connectionId = Context.ConnectionId;
        var cLIENT = await _db.CLIENTs.Where(m => m.connection_id == connectionId).FirstOrDefaultAsync();

        if (cLIENT != null)
        {
            cLIENT.connection_id = "";
            cLIENT.connection_status = "Disconnected";
            cLIENT.last_updated_at = cLIENT.updated_at;
            cLIENT.updated_at = DateTime.UtcNow;
            await _db.SaveChangesAsync();
        }

        await base.OnDisconnectedAsync(ex);

        await Clients.All.SendAsync("ClientDisconnected",connectionId);
    }

    /// <summary>
    /// Uses the Aes defaults, CBC mode with PKCS7 padding, so the output is padded to whole 16-byte
    /// blocks. For example, 20 bytes of UTF-8 text become 32 cipher bytes, which encode to 44
    /// Base64 characters.
    /// </summary>
    private string EncryptString(string key, string plainText)
    {

        byte[] iv = new byte[16];
        byte[] array;

        using (Aes aes = Aes.Create())
        {
            aes.Key = System.Text.Encoding.UTF8.GetBytes(key);
            aes.IV = iv;

            ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                    {
                        streamWriter.Write(plainText);
                    }

                    // Read only after the writer's using block ends, because disposing the writer
                    // flushes it and closes the CryptoStream, which writes the final padded block.
                    array = memoryStream.ToArray();
                }
            }
        }
        var encrypted = Convert.ToBase64String(array);

        return encrypted;
    }

    /// <summary>
    /// Produces 32 uppercase hex characters: a GUID string with its four hyphens removed.
    /// </summary>
    private string getNewId()
    {
        string newString;

        newString = Guid.NewGuid().ToString();
        newString = newString.Replace("-", "");
        newString=newString.ToUpper();
        return newString;
    }

}

/// <summary>
/// Encodes a bitmap as PNG bytes in memory, as used for the QR image in DataKtp.
/// </summary>
public static class BitmapExtension
{
    public static byte[] BitmapToByteArray(this Bitmap bitmap)
    {
        using (var stream = new MemoryStream())
        {
            bitmap.Save(stream, ImageFormat.Png);
            return stream.ToArray();
        }
    }
}
