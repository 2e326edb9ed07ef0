// Stand-in for the PACS server and for Google Cloud Storage (see README): the SOAP and REST calls the
// tools make, answered from the stand-in databases, the render servers' /status pages, and the
// Cloud Storage JSON calls the cloud tools make. Start it with
// `dotnet run --project stubs/PacsServer`; settings in appsettings.json (or --Key=Value).
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using wsb = ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser;
using wsqc = ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsQC;
using wss = ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsSession;
using wsst = ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsStore;

// Serves from one ASP.NET Core app: SOAP endpoints that read and write the DicomWebDB database
// through the Open, Execute and Query helpers, a DELETE data-service route, render-server /status
// text built from settings, and Google Cloud Storage JSON routes that keep objects as files under
// the cloud folder. A resumable upload takes two calls. The POST records a session id in the
// in-memory uploads map, and the PUT writes the bytes and removes the id once the upload is
// complete.
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var config = app.Configuration;
string server = config["Database"] ?? ".";

SqlConnection Open()
{
    var c = new SqlConnection("Server=" + server + ";Database=DicomWebDB");
    c.Open();
    return c;
}

int Execute(SqlConnection c, string sql, params object[] values)
{
    using var cmd = new SqlCommand(sql, c);
    for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
    return cmd.ExecuteNonQuery();
}

List<object[]> Query(SqlConnection c, string sql, params object[] values)
{
    using var cmd = new SqlCommand(sql, c);
    for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
    using var r = cmd.ExecuteReader();
    var rows = new List<object[]>();
    while (r.Read())
    {
        var row = new object[r.FieldCount];
        r.GetValues(row);
        rows.Add(row);
    }
    return rows;
}

// Deletes a study and its series and images; false when there is no such study.
bool DeleteStudy(SqlConnection c, long studyKey)
{
    Execute(c, "delete from ImageCompressionLevel where SOPInstanceKey in (select SOPInstanceKey from Image where StudyKey = @p0)", studyKey);
    Execute(c, "delete from Image where StudyKey = @p0", studyKey);
    Execute(c, "delete from Series where StudyKey = @p0", studyKey);
    return Execute(c, "delete from Study where StudyKey = @p0", studyKey) > 0;
}

T Read<T>(XElement element) =>
    (T)new XmlSerializer(typeof(T), new XmlRootAttribute(element.Name.LocalName) { Namespace = element.Name.NamespaceName }).Deserialize(element.CreateReader());

// The SOAP 1.1 or 1.2 envelope the client used, around <op>Response/<op>Result.
async System.Threading.Tasks.Task Soap(HttpContext ctx, Func<XElement, object> operation)
{
    XDocument request = await XDocument.LoadAsync(ctx.Request.Body, LoadOptions.None, System.Threading.CancellationToken.None);
    XNamespace env = request.Root.Name.Namespace;
    XElement op = request.Root.Elements().First(e => e.Name.LocalName == "Body").Elements().First();
    object result = operation(op);
    var body = new StringBuilder();
    using (var w = XmlWriter.Create(body, new XmlWriterSettings { OmitXmlDeclaration = true }))
    {
        w.WriteStartElement("s", "Envelope", env.NamespaceName);
        w.WriteStartElement("s", "Body", env.NamespaceName);
        w.WriteStartElement(op.Name.LocalName + "Response", op.Name.NamespaceName);
        if (result != null)
            new XmlSerializer(result.GetType(), new XmlRootAttribute(op.Name.LocalName + "Result") { Namespace = op.Name.NamespaceName }).Serialize(w, result);
        w.WriteEndElement();
        w.WriteEndElement();
        w.WriteEndElement();
    }
    ctx.Response.ContentType = env.NamespaceName.Contains("2003") ? "application/soap+xml; charset=utf-8" : "text/xml; charset=utf-8";
    await ctx.Response.WriteAsync(body.ToString());
}

// wsStore: DeleteEntity, in the current (long keys) and the pre-7.1.1.2 (int keys) request shapes.
app.MapPost("/ws/wsStore/wsStore.asmx", ctx => Soap(ctx, op =>
{
    // An operation that is not served throws here, which ASP.NET Core answers with a plain 500
    // error rather than the SOAP Fault envelope an .asmx web service sends back.
    if (op.Name.LocalName != "DeleteEntity") throw new InvalidOperationException("not served: " + op.Name.LocalName);
    XElement request = op.Elements().First();
    var keys = request.Elements().Where(e => e.Name.LocalName == "EntityKeys")
        .SelectMany(e => e.HasElements ? e.Elements() : new[] { e }).Select(e => long.Parse(e.Value)).ToList();
    string type = request.Elements().FirstOrDefault(e => e.Name.LocalName == "Type")?.Value;
    bool success = keys.Count > 0 && type == "Study";
    using var c = Open();
    foreach (long key in keys) success &= type == "Study" && DeleteStudy(c, key);
    return new wsst.dtoDeleteEntitiesResponse { GeneralSuccess = success };
}));

// wsBrowser: GetStudy and GetSeries from DicomWebDB.
app.MapPost("/ws/wsBrowser/wsBrowser.asmx", ctx => Soap(ctx, op =>
{
    using var c = Open();
    switch (op.Name.LocalName)
    {
        case "GetStudy":
            {
                var q = Read<wsb.dtoStudyQuery>(op.Elements().First());
                string Pattern(string v) => string.IsNullOrEmpty(v) || v == "*" ? null : v;
                var rows = Query(c, @"select S.StudyKey, P.PatientID, P.IssuerOfPatientID from Study S join Patient P on P.PatientKey = S.PatientKey
                    where (@p0 is null or S.AccessionNumber = @p0) and (@p1 is null or P.PatientID = @p1) and (@p2 is null or P.IssuerOfPatientID = @p2)
                    and (@p3 is null or S.StudyInstanceUID = @p3) and coalesce(S.StudyDate, 0) between @p4 and @p5 order by P.PatientName",
                    Pattern(q.AccessionNumber), Pattern(q.PatientID), Pattern(q.IssuerOfPatientID), Pattern(q.StudyInstanceUID), q.StudyFrom, q.StudyTo);
                return new wsb.dtoStudyQueryResult
                {
                    dtoStudyList = rows.Select(r => new wsb.dtoStudy { StudyKey = (int)r[0], PatientID = r[1] as string, IssuerOfPatientID = r[2] as string }).ToArray()
                };
            }
        case "GetSeries":
            {
                var q = Read<wsb.dtoSeriesQuery>(op.Elements().First());
                var rows = Query(c, "select SeriesKey, SeriesInstanceUID, Modality, coalesce(SeriesNumber, 0), coalesce(TotalImageCount, 0) from Series where StudyKey = @p0", q.StudyKey);
                return new wsb.dtoSeriesQueryResult
                {
                    StudyKey = q.StudyKey,
                    SeriesCount = rows.Count,
                    dtoSeriesList = rows.Select(r => new wsb.dtoSeries { SeriesKey = (int)r[0], SeriesInstanceUID = r[1] as string, Modality = r[2] as string, SeriesNumber = (int)r[3], NoTotalImages = (int)r[4] }).ToArray()
                };
            }
        default:
            throw new InvalidOperationException("not served: " + op.Name.LocalName);
    }
}));

// wsSession: a plain sign-in stand-in, one account from the settings.
app.MapPost("/ws/wsClient/wsSession.asmx", ctx => Soap(ctx, op =>
{
    var launch = Read<wss.dtoLaunch3DSession>(op.Elements().First());
    bool ok = launch.UserName == config["Login:User"] && launch.ClearPassword == config["Login:Password"];
    return new wss.dtoLaunch3DSessionResult { StatusCode = ok ? 0 : 1 };
}));

// wsQC: AddJob checks a <Batch xmlns="DicomWeb"> and records each job in the Job table.
app.MapPost("/ws/wsQC/wsQC.asmx", ctx => Soap(ctx, op =>
{
    var job = Read<wsqc.dtoQCJob>(op.Elements().First());
    var results = new List<wsqc.dtoQCJobResult>();
    XElement batch;
    try
    {
        batch = XElement.Parse(job.Job);
        if (batch.Name != XName.Get("Batch", "DicomWeb")) throw new XmlException("root element is not a DicomWeb Batch");
    }
    catch (XmlException e)
    {
        return new wsqc.dtoQCJobResultList { JobResultList = new[] { new wsqc.dtoQCJobResult { StatusCode = 2, ErrorText = "Malformed batch: " + e.Message } } };
    }
    XNamespace ns = "DicomWeb";
    using var c = Open();
    bool Exists(string sql, string value) => value != null && Query(c, sql, value).Count > 0;
    foreach (var j in batch.Elements(ns + "Job"))
    {
        string action = (string)j.Element(ns + "Action");
        var source = j.Element(ns + "Source");
        string error = null;
        if (action == "Move")
        {
            if (source == null || !source.Elements(ns + "SeriesInstanceUID").Any() || source.Elements(ns + "SeriesInstanceUID").Any(s => !Exists("select 1 from Series where SeriesInstanceUID = @p0", s.Value)))
                error = "Source series not found";
            else if (!Exists("select 1 from Study where StudyInstanceUID = @p0", (string)j.Element(ns + "Target")?.Element(ns + "StudyInstanceUID")))
                error = "Target study not found";
        }
        else if (action == "Edit")
        {
            if (!Exists("select 1 from Study where StudyInstanceUID = @p0", (string)source?.Element(ns + "StudyInstanceUID")))
                error = "Source study not found";
        }
        else error = "Unknown action " + action;
        if (error == null && !job.CheckOnly)
            Execute(c, "insert into Job (Persistent, Type, PendingObjectCount, Insertion, LastModified, Status, XML) values (1, 'QC', 0, getdate(), getdate(), 'N', @p0)", j.ToString());
        results.Add(new wsqc.dtoQCJobResult { StatusCode = error == null ? 0 : 1, ErrorText = error });
    }
    if (results.Count == 0) results.Add(new wsqc.dtoQCJobResult { StatusCode = 2, ErrorText = "Batch holds no job" });
    return new wsqc.dtoQCJobResultList { JobResultList = results.ToArray() };
}));

// data service: DELETE /ext/data.svc/studies/{StudyInstanceUID}[?trash=0]
app.MapDelete("/ext/data.svc/studies/{uid}", (string uid, HttpRequest request) =>
{
    Console.WriteLine("DELETE " + request.Path + request.QueryString);
    using var c = Open();
    var rows = Query(c, "select StudyKey from Study where StudyInstanceUID = @p0", uid);
    if (rows.Count == 0) return Results.NotFound();
    foreach (var r in rows) DeleteStudy(c, Convert.ToInt64(r[0]));
    return Results.Ok();
});

// render servers: regular /status on 8180, mobile (web client) /status on 6110
app.MapGet("/status", (HttpContext ctx) =>
{
    var text = new StringBuilder();
    if (ctx.Connection.LocalPort == 6110)
    {
        var versions = config.GetSection("RenderServer:MobileVersions").Get<string[]>() ?? new string[0];
        for (int i = 0; i < versions.Length; i++) text.Append("Version_" + i + "=" + versions[i] + "\n");
    }
    else
    {
        text.Append("SERVER_VERSION=" + config["RenderServer:ServerVersion"] + "\n");
        text.Append("PROTOCOL_VERSIONS=" + config["RenderServer:ProtocolVersions"] + "\n");
    }
    return Results.Text(text.ToString());
});

// Google Cloud Storage JSON API, as Google.Cloud.Storage.V1 calls it through STORAGE_EMULATOR_HOST:
// list objects by prefix and resumable uploads; objects are files under Cloud:Folder/<bucket>/.
string cloud = config["Cloud:Folder"] ?? Path.Combine(Environment.GetEnvironmentVariable("PACS_SQL_DATA") ?? Path.Combine(Directory.GetCurrentDirectory(), "sqldata"), "cloud");
var uploads = new System.Collections.Concurrent.ConcurrentDictionary<string, (string bucket, string name)>();
Stream RequestBody(HttpContext ctx) => ctx.Request.Headers.ContentEncoding.ToString().Contains("gzip")
    ? new System.IO.Compression.GZipStream(ctx.Request.Body, System.IO.Compression.CompressionMode.Decompress) : ctx.Request.Body;

// CRC32C (Castagnoli) of the object, big-endian and base64 as the JSON API gives it
string Crc32c(byte[] data)
{
    uint crc = 0xFFFFFFFF;
    foreach (byte b in data)
    {
        crc ^= b;
        for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0x82F63B78 ^ (crc >> 1) : crc >> 1;
    }
    crc = ~crc;
    return Convert.ToBase64String(new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc });
}

object ObjectJson(string bucket, string name)
{
    string file = Path.Combine(cloud, bucket, name);
    byte[] data = File.ReadAllBytes(file);
    return new Dictionary<string, object>
    {
        ["kind"] = "storage#object", ["id"] = bucket + "/" + name, ["name"] = name, ["bucket"] = bucket,
        ["size"] = data.Length.ToString(), ["md5Hash"] = Convert.ToBase64String(System.Security.Cryptography.MD5.HashData(data)), ["crc32c"] = Crc32c(data),
        ["updated"] = File.GetLastWriteTimeUtc(file).ToString("yyyy-MM-ddTHH:mm:ss.fffZ")
    };
}

IResult ListObjects(string bucket, string prefix)
{
    string root = Path.Combine(cloud, bucket);
    var names = Directory.Exists(root)
        ? Directory.GetFiles(root, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(root, f).Replace('\\', '/'))
            .Where(n => prefix == null || n.StartsWith(prefix)).OrderBy(n => n, StringComparer.Ordinal).ToList()
        : new List<string>();
    // Every matching object comes back in one response with no nextPageToken, and any delimiter
    // argument is ignored, so no prefixes are returned. The real JSON API pages its results and
    // answers 404 for a bucket that does not exist, where this stub returns an empty list.
    return Results.Json(new Dictionary<string, object> { ["kind"] = "storage#objects", ["items"] = names.Select(n => ObjectJson(bucket, n)).ToList() });
}
// the client lists under /b/ when it talks to an emulator, and under /storage/v1/b/ otherwise
app.MapGet("/storage/v1/b/{bucket}/o", (string bucket, string prefix) => ListObjects(bucket, prefix));
app.MapGet("/b/{bucket}/o", (string bucket, string prefix) => ListObjects(bucket, prefix));

app.MapPost("/upload/storage/v1/b/{bucket}/o", async (string bucket, HttpContext ctx) =>
{
    string name = ctx.Request.Query["name"];
    using (var body = new StreamReader(RequestBody(ctx)))
    {
        string json = await body.ReadToEndAsync();
        if (json.Length > 0 && System.Text.Json.JsonDocument.Parse(json).RootElement.TryGetProperty("name", out var n)) name = n.GetString();
    }
    string id = Guid.NewGuid().ToString("N");
    uploads[id] = (bucket, name);
    ctx.Response.Headers.Location = $"http://{ctx.Request.Host}/upload/storage/v1/b/{bucket}/o?uploadType=resumable&upload_id={id}";
});

app.MapPut("/upload/storage/v1/b/{bucket}/o", async (string bucket, string upload_id, HttpContext ctx) =>
{
    if (upload_id == null || !uploads.TryGetValue(upload_id, out var target)) return Results.NotFound();
    string file = Path.Combine(cloud, target.bucket, target.name);
    Directory.CreateDirectory(Path.GetDirectoryName(file));
    // Content-Range: bytes first-last/total, or bytes */total when only the status is asked
    var range = System.Text.RegularExpressions.Regex.Match(ctx.Request.Headers.ContentRange.ToString(), @"bytes (\d+)-(\d+)/(\d+|\*)");
    long first = range.Success ? long.Parse(range.Groups[1].Value) : 0;
    using (var f = new FileStream(file, first == 0 ? FileMode.Create : FileMode.OpenOrCreate))
    {
        f.SetLength(first);
        f.Position = first;
        await RequestBody(ctx).CopyToAsync(f);
    }
    // Chunk sizes are not checked here, while the real service requires every chunk except the
    // last to be a multiple of 256 KiB.
    if (range.Success && range.Groups[3].Value != "*" && long.Parse(range.Groups[2].Value) + 1 < long.Parse(range.Groups[3].Value))
    {
        ctx.Response.Headers["Range"] = "bytes=0-" + range.Groups[2].Value;
        return Results.StatusCode(308);
    }
    uploads.TryRemove(upload_id, out _);
    return Results.Json(ObjectJson(target.bucket, target.name));
});

app.Run();
