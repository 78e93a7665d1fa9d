// Stand-in for the cloud that the upload service talks to (the maker's servers can't be had here).
// One ASP.NET Core app on loopback; every answer is computed from what it was sent:
//   /auth        GET api/clients (a merchant's client id and secret), POST api/token (a signed bearer token)
//   /dataupload  POST SyncData (jobs in, processed ids out, blocked at the first job it can't take),
//                GET SyncData?job_id=, POST SyncToMsgStatus, GET GetTranCount / GetTransNo /
//                GetReportCount (from the rows uploaded to it), GET GetFastLineTables
//   /erp         POST any endpoint {mkt_id, tables, date}: for each table, the count the cloud has of
//                that day and the SQL that counts the POS's own rows (an upload confirmation)
//   /callback    POST any path: records the body (callback_url of in-messages)
//   /hubs/dataservice  SignalR hub: SendMessage(message) records the store's status and messages
// Routes under /_stub let tests and people see what it received and set the fast-line tables.
// usage: dotnet run -- --urls http://127.0.0.1:5080 [--fastline t1,t2]
using System.Collections.Concurrent;
using Microsoft.AspNetCore.SignalR;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSignalR();
var app = builder.Build();
var state = new CloudState(builder.Configuration["fastline"]);

JsonObject Ok(JsonNode data) => new JsonObject { ["code"] = 200, ["msg"] = "success", ["data"] = data };
JsonObject Fail(int code, string msg) => new JsonObject { ["code"] = code, ["msg"] = msg };
long Market(HttpRequest req) => long.TryParse(req.Headers["marketid"], out var id) ? id : 0;
// tokens are signed (client.issued.signature), so they outlive a restart of the stand-in; revoking refuses older ones
string Sign(string text) => Convert.ToHexString(System.Security.Cryptography.HMACSHA256.HashData("vpos-cloud-stand-in"u8.ToArray(), System.Text.Encoding.UTF8.GetBytes(text)));
bool Authorized(HttpRequest req)
{
    var parts = req.Headers.Authorization.ToString().Replace("Bearer ", "").Split('.');
    return parts.Length == 3 && Sign(parts[0] + "." + parts[1]) == parts[2] && long.TryParse(parts[1], out var issued) && issued >= state.NotBefore;
}

// ---- auth
app.MapGet("/auth/api/clients", (string merchant_id, string env) =>
{
    var client = state.Clients.GetOrAdd($"{merchant_id}/{env}", _ => ($"{merchant_id}-{env}", Guid.NewGuid().ToString("N")));
    return Ok(new JsonObject { ["client_id"] = client.Id, ["client_secret"] = client.Secret });
});
app.MapPost("/auth/api/token", (HttpRequest req) =>
{
    var form = req.Form;
    if (!state.Clients.Values.Any(c => c.Id == form["client_id"] && c.Secret == form["client_secret"]))
        return Results.Json(new JsonObject { ["error"] = "invalid_client" }, statusCode: 401);
    var issued = $"{form["client_id"]}.{DateTime.UtcNow.Ticks}";
    var token = issued + "." + Sign(issued);
    return Results.Json(new JsonObject { ["access_token"] = token, ["token_type"] = "Bearer" });
});

// ---- data upload
app.MapPost("/dataupload/SyncData", async (HttpRequest req) =>
{
    if (!Authorized(req)) return Fail(401, "Unauthorized");
    var post = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync()).AsObject();
    var jobId = post["job_id"]?.ToString();
    if (state.Jobs.ContainsKey(jobId)) return Fail(201, "Created");
    var processed = new JsonArray();
    long blockId = 0;
    string blockReason = null;
    foreach (var job in post["body"]?["jobs"]?.AsArray() ?? new JsonArray())
    {
        var id = job["oc_id"].GetValue<long>();
        var data = job["oc_data"] is JsonNode oc ? JsonNode.Parse(oc.ToString()) : job;
        var table = data?["table_name"]?.ToString();
        var action = data?["action_type"]?.ToString();
        if (string.IsNullOrEmpty(table) && action != "S" || !new[] { "I", "U", "D", "S" }.Contains(action))
        {
            blockId = id;
            blockReason = $"Job {id}: unknown table or action '{action}'.";
            break;
        }
        state.Uploaded.Enqueue(new Upload(Market(req), id, table, action, data["content"]?.DeepClone(), data["need_kafka_resp"] != null));
        processed.Add(id);
    }
    var result = new JsonObject { ["job_id"] = jobId, ["processed_ids"] = processed, ["block_id"] = blockId, ["block_reason"] = blockReason };
    state.Jobs[jobId] = result;
    return Ok(result);
});
app.MapGet("/dataupload/SyncData", (HttpRequest req, string job_id) =>
    !Authorized(req) ? Fail(401, "Unauthorized") : state.Jobs.TryGetValue(job_id, out var job) ? Ok(job.DeepClone()) : Fail(404, "Job not found."));
app.MapPost("/dataupload/SyncToMsgStatus", async (HttpRequest req) =>
{
    if (!Authorized(req)) return Fail(401, "Unauthorized");
    var statuses = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync()).AsArray();
    foreach (var status in statuses) state.MsgStatuses.Enqueue(status.DeepClone());
    return Ok(new JsonObject { ["count"] = statuses.Count });
});
IEnumerable<Upload> Rows(HttpRequest req, string table, string dateColumn, string date) =>
    state.Uploaded.Where(u => u.Market == Market(req) && u.Table == table && u.Content?[dateColumn]?.ToString().StartsWith(date) == true);
JsonArray Orders(HttpRequest req, string date) => new(Rows(req, "paytype", "order_date", date)
    .Select(u => (No: u.Content["sale_order_no"]?.ToString(), Station: u.Content["station"]?.GetValue<int>()))
    .Distinct().Select(o => (JsonNode)new JsonObject { ["sale_order_no"] = o.No, ["station"] = o.Station }).ToArray());
app.MapGet("/dataupload/GetTranCount", (HttpRequest req, string date) =>
    !Authorized(req) ? Fail(401, "Unauthorized") : Ok(new JsonObject { ["count"] = Orders(req, date).Count }));
app.MapGet("/dataupload/GetTransNo", (HttpRequest req, string date) =>
    !Authorized(req) ? Fail(401, "Unauthorized") : Ok(Orders(req, date)));
app.MapGet("/dataupload/GetReportCount", (HttpRequest req, string date) => !Authorized(req) ? Fail(401, "Unauthorized") : Ok(new JsonObject
{
    ["count_report_lst"] = new JsonArray(
        new JsonObject { ["tbl_name"] = "t_stn_sum_rpt", ["cnt"] = Rows(req, "t_stn_sum_rpt", "ss_date", date).Count() },
        new JsonObject { ["tbl_name"] = "t_dept_sales_rpt", ["cnt"] = Rows(req, "t_dept_sales_rpt", "dsr_date", date).Count() })
}));
app.MapGet("/dataupload/GetFastLineTables", (HttpRequest req) => !Authorized(req) ? Fail(401, "Unauthorized")
    : Ok(new JsonArray(state.FastLineTables.Select(t => (JsonNode)new JsonObject { ["tablename"] = t }).ToArray())));

// ---- ERP cloud
var dateColumns = new Dictionary<string, string> { ["paytype"] = "order_date", ["t_stn_sum_rpt"] = "ss_date", ["t_dept_sales_rpt"] = "dsr_date" };
app.MapPost("/erp/{**endpoint}", async (HttpRequest req, string endpoint) =>
{
    if (!Authorized(req)) return new JsonObject { ["status"] = 401, ["message"] = "Unauthorized" };
    var body = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync());
    var tables = body?["tables"]?.AsArray().Select(t => t.ToString()).ToList();
    var date = body?["date"]?.ToString();
    var market = body?["mkt_id"]?.GetValue<long>() ?? 0;
    if (tables == null || date == null || tables.Any(t => !dateColumns.ContainsKey(t)))
        return new JsonObject { ["status"] = 400, ["message"] = $"{endpoint}: 'tables' ({string.Join(", ", dateColumns.Keys)}) and 'date' are required." };
    return (JsonNode)new JsonArray(tables.Select(t => (JsonNode)new JsonObject
    {
        ["name"] = t,
        ["sql"] = $"SELECT COUNT(*) AS cnt FROM DBA.{t} WHERE {dateColumns[t]} = '{date}'",
        ["count"] = state.Uploaded.Count(u => u.Market == market && u.Table == t && u.Content?[dateColumns[t]]?.ToString().StartsWith(date) == true),
    }).ToArray());
});

// ---- callbacks
app.MapPost("/callback/{**path}", async (HttpRequest req, string path) =>
{
    state.Callbacks.Enqueue(new JsonObject { ["path"] = path, ["auth"] = req.Headers.Authorization.ToString(), ["body"] = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync()) });
    return Ok(null);
});

// ---- SignalR hub
app.MapHub<DataServiceHub>("/hubs/dataservice");

// ---- what it received, and its settings
app.MapGet("/_stub/signalr", () => new JsonArray(DataServiceHub.Received.Select(s => s.DeepClone()).ToArray()));
app.MapGet("/_stub/uploaded", () => state.Uploaded.Select(u => new { u.Market, u.Id, u.Table, u.Action, Content = u.Content?.ToJsonString(), u.NeedKafkaResp }));
app.MapGet("/_stub/msgstatus", () => new JsonArray(state.MsgStatuses.Select(s => s.DeepClone()).ToArray()));
app.MapGet("/_stub/callbacks", () => new JsonArray(state.Callbacks.Select(s => s.DeepClone()).ToArray()));
app.MapPost("/_stub/fastline", (string[] tables) => state.FastLineTables = tables);
app.MapPost("/_stub/tokens/revoke", () => state.NotBefore = DateTime.UtcNow.Ticks);

app.Run();

class DataServiceHub : Hub
{
    public static readonly ConcurrentQueue<JsonNode> Received = new();

    public void SendMessage(string message)
    {
        var query = Context.GetHttpContext()?.Request.Query;
        Received.Enqueue(new JsonObject { ["storeId"] = query?["storeId"].ToString(), ["storeName"] = query?["storeName"].ToString(), ["message"] = JsonNode.Parse(message) });
    }
}

record Upload(long Market, long Id, string Table, string Action, JsonNode Content, bool NeedKafkaResp);

class CloudState(string fastline)
{
    public ConcurrentDictionary<string, (string Id, string Secret)> Clients = new();
    public long NotBefore;
    public ConcurrentDictionary<string, JsonObject> Jobs = new();
    public ConcurrentQueue<Upload> Uploaded = new();
    public ConcurrentQueue<JsonNode> MsgStatuses = new();
    public ConcurrentQueue<JsonNode> Callbacks = new();
    public string[] FastLineTables = (fastline ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
}
