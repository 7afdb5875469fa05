// Stand-in for the maker's cloud API (the server at ConfigHelper.Host), which can't be had here.
// Written from the client's calls in Rhino.ZalriTra.Services/src/Apis: it keeps in memory what
// clients send and answers from it. There is no SMS gateway, WeChat or Strava here: captchas are
// written to the console, and the WeChat and Strava states are only recorded.
// Start: dotnet run --project stubs/CloudServer -- --urls http://127.0.0.1:5080
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using CloudServer;
using static CloudServer.Store;

var app = WebApplication.Create(args);
var store = Store.Load(Path.Combine(AppContext.BaseDirectory, "data"));
var json = new JsonSerializerOptions { PropertyNamingPolicy = null, PropertyNameCaseInsensitive = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
const int PageSize = 20, ShowImgCount = 6;
// A blank 1×1 PNG: the art the real server would send (QR codes, flags) is not here.
var blankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");

// Urls that start with "/" after the host ("//MapCompetition/...") reach the same endpoints.
app.Use((c, next) => { c.Request.Path = new PathString(Regex.Replace(c.Request.Path.Value!, "/{2,}", "/")); return next(); });
app.UseRouting();

// Written at once, while the store is still locked.
IResult Ok(object data = null) => Results.Text(JsonSerializer.Serialize(new { result = true, errMsg = "", data }, json), "application/json");
IResult Fail(string msg) => Results.Text(JsonSerializer.Serialize(new { result = false, errMsg = msg, data = (object)null }, json), "application/json");
string Q(HttpContext c, string key) => c.Request.Query[key].ToString();
string Url(HttpContext c, string path) => $"{c.Request.Scheme}://{c.Request.Host}/{path}";
JsonObject Me(HttpContext c) => c.Request.Cookies.TryGetValue("sid", out var sid) && store.Sessions.TryGetValue(sid, out var id) ? store.User(id) : null;
JsonObject Public(JsonObject user) => new(user.Where(p => !p.Key.StartsWith("_")).Select(p => KeyValuePair.Create(p.Key, p.Value?.DeepClone())), Options);
JsonObject Obj(object value) => JsonSerializer.SerializeToNode(value, json)!.AsObject();
string Save(byte[] bytes, string name) { store.Files[name] = bytes; return name; }
string Keep(IFormFile file, string name) { using var memory = new MemoryStream(); file.CopyTo(memory); return Save(memory.ToArray(), name); }
string FileUrl(HttpContext c, string name) => Url(c, "File/Get?name=" + Uri.EscapeDataString(name));
IEnumerable<JsonObject> Page(IEnumerable<JsonObject> rows, string pageIndex) => rows.Skip((int.TryParse(pageIndex, out var p) ? p : 0) * PageSize).Take(PageSize);

async Task<JsonNode> Body(HttpRequest request)
{
    var text = await new StreamReader(request.Body).ReadToEndAsync();
    return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text, Options);
}

// Endpoints behind the session cookie set at login; the store is changed one request at a time.
void Post(string url, Func<JsonObject, JsonNode, HttpContext, IResult> handle) => app.MapPost(url, async (HttpContext c) =>
{
    var body = await Body(c.Request);
    var me = Me(c);
    if (me == null) return Fail("请先登录");
    lock (store) return handle(me, body, c);
});
void Get(string url, Func<JsonObject, HttpContext, IResult> handle) => app.MapGet(url, (HttpContext c) =>
{
    var me = Me(c);
    if (me == null) return Fail("请先登录");
    lock (store) return handle(me, c);
});
// Multipart posts: flat fields plus files; the handler keeps the files it accepts.
void Upload(string url, Func<JsonObject, JsonObject, HttpContext, IResult> handle) => app.MapPost(url, async (HttpContext c) =>
{
    var form = await c.Request.ReadFormAsync();
    var me = Me(c);
    if (me == null) return Fail("请先登录");
    var row = new JsonObject(Options);
    foreach (var field in form)
    {
        row[field.Key] = FormValue(field.Value.ToString());
    }
    lock (store) return handle(me, row, c);
});
void Anonymous(string url, Func<JsonNode, HttpContext, IResult> handle) => app.MapPost(url, async (HttpContext c) =>
{
    var body = await Body(c.Request);
    lock (store) return handle(body, c);
});

JsonObject ByPhone(string phone) => Rows(store.Users).SingleOrDefault(u => Str(u, "Phone") == phone);
string SendCaptcha(string purpose, string phone)
{
    var code = Random.Shared.Next(100000, 1000000).ToString();
    store.Captchas[purpose + ":" + phone] = code;
    Console.WriteLine($"captcha {purpose} {phone} {code}");
    return code;
}
bool TakeCaptcha(string purpose, string phone, string code) =>
    code != null && store.Captchas.TryGetValue(purpose + ":" + phone, out var sent) && sent == code && store.Captchas.Remove(purpose + ":" + phone);

#region 账号
app.MapGet("NoAuth/GetNow", () => Results.Text(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));

Anonymous("NoAuth/v1/GetCaptcha", (b, c) =>
{
    if (ByPhone(Str(b, "Phone")) != null) return Fail("该手机号已注册");
    SendCaptcha("reg", Str(b, "Phone"));
    return Ok();
});

Anonymous("NoAuth/v1/SendUpdatePwdCaptcha", (b, c) =>
{
    if (ByPhone(Str(b, "Phone")) == null) return Fail("该手机号未注册");
    SendCaptcha("pwd", Str(b, "Phone"));
    return Ok();
});

Anonymous("NoAuth/v1/Register", (b, c) =>
{
    var phone = Str(b, "Mobile");
    if (ByPhone(phone) != null) return Fail("该手机号已注册");
    if (string.IsNullOrWhiteSpace(Str(b, "Pwd"))) return Fail("请输入密码");
    if (!TakeCaptcha("reg", phone, Str(b, "Captcha"))) return Fail("验证码错误");
    var nickName = Str(b, "NickName");
    store.Users.Add(Obj(new
    {
        Id = store.NewId(), NickName = string.IsNullOrEmpty(nickName) ? phone : nickName, Phone = phone, Country = "",
        Province = Str(b, "Province") ?? "", City = Str(b, "City") ?? "", Area = Str(b, "Area") ?? "", Pass = "",
        Email = Str(b, "Email") ?? "", WxHeadImg = Str(b, "Avatar") ?? "", Sex = 0, Unit = 0, Weight = 0.0, FTP = 0,
        WheelDiameter = 0, LastLoginTime = (DateTime?)null, AutoPause = false, MaxHeartRate = 0, CanEditRoom = true,
        BicycleWeight = 0.0, Contact = "", ContactPhone = "", ContactAddress = "", Sensitivity = 0, ConnectedToStrava = false,
        _Pwd = Str(b, "Pwd")
    }));
    return Ok();
});

Anonymous("NoAuth/v1/ResetPassword", (b, c) =>
{
    var user = ByPhone(Str(b, "Phone"));
    if (user == null) return Fail("该手机号未注册");
    if (string.IsNullOrWhiteSpace(Str(b, "Pwd"))) return Fail("请输入密码");
    if (!TakeCaptcha("pwd", Str(b, "Phone"), Str(b, "captcha"))) return Fail("验证码错误");
    user["_Pwd"] = Str(b, "Pwd");
    return Ok();
});

Anonymous("NoAuth/v1/Login", (b, c) =>
{
    var user = ByPhone(Str(b, "Phone"));
    if (user == null) return Fail("该手机号未注册");
    if (Str(user, "_Pwd") != Str(b, "Pwd")) return Fail("密码错误");
    var sid = Guid.NewGuid().ToString("N");
    store.Sessions[sid] = Int(user, "Id");
    c.Response.Cookies.Append("sid", sid);
    user["LastLoginTime"] = DateTime.Now.ToString("s");
    return Ok(Public(user));
});

Upload("v1/User/UpdateUserSetting", (me, form, c) =>
{
    foreach (var (key, value) in form)
    {
        var name = me.Select(p => p.Key).FirstOrDefault(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase) && k != "Id" && !k.StartsWith("_"));
        if (name == null) continue;
        // Text fields stay text ("Nickname" may be all digits); the others are typed.
        me[name] = me[name]?.GetValueKind() == JsonValueKind.String ? value?.ToString() ?? "" : value?.DeepClone();
    }
    var file = c.Request.Form.Files.FirstOrDefault();
    if (file != null)
    {
        me["WxHeadImg"] = FileUrl(c, Keep(file, $"avatar-{Int(me, "Id")}-{Guid.NewGuid():N}{Path.GetExtension(file.FileName)}"));
    }
    return Ok(new { WxHeadImg = Str(me, "WxHeadImg") });
});

Post("User/GetBindQrCode", (me, b, c) =>
{
    if (Bool(me, "_WxBound")) return Fail("已绑定微信");
    var token = Guid.NewGuid().ToString("N");
    store.Captchas["wx:" + token] = Str(me, "Id");
    return Ok(Url(c, "User/BindQrCode?token=" + token));
});
app.MapGet("User/BindQrCode", () => Results.Bytes(blankPng, "image/png"));
// What the phone would open after scanning the code: it binds WeChat to the account.
app.MapGet("User/WxScan", (HttpContext c) =>
{
    lock (store)
    {
        if (!store.Captchas.TryGetValue("wx:" + Q(c, "token"), out var id)) return Fail("二维码已失效");
        store.User(int.Parse(id))["_WxBound"] = true;
        return Ok();
    }
});
Post("User/HasBindWx", (me, b, c) => Ok(Bool(me, "_WxBound") ? Public(me) : null));
Post("User/UnbindWx", (me, b, c) =>
{
    me["_WxBound"] = false;
    return Ok(Public(me));
});

app.MapGet("User/GetCountryImg", () => Results.Bytes(blankPng, "image/png"));
app.MapGet("File/Get", (HttpContext c) => store.Files.TryGetValue(Q(c, "name"), out var bytes) ? Results.Bytes(bytes, "application/octet-stream") : Results.NotFound());

// 训练汇总: counted from the member's stored rides, rankings and map rides.
Get("User/GetSummary", (me, c) =>
{
    var id = Int(me, "Id");
    var rides = Rows(store.Records).Where(r => Int(r, "MemberId") == id).ToList();
    var rankings = Rows(store.Rankings).Where(r => Int(r, "MemberId") == id).ToList();
    var maps = Rows(store.MapRecords).Where(r => Int(r, "UserId") == id).ToList();
    double Max(IEnumerable<JsonObject> rows, string name) => rows.Select(r => Num(r, name)).DefaultIfEmpty(0).Max();
    return Ok(new
    {
        NickName = Str(me, "NickName"), Id = id, Phone = Str(me, "Phone"), WxHeadImg = Str(me, "WxHeadImg"), Ftp = Int(me, "FTP"),
        Sex = Int(me, "Sex"), CountryImg = Url(c, "User/GetCountryImg?userid=" + id),
        Weight = Num(me, "Weight"), BicycleWeight = Num(me, "BicycleWeight"), WheelDiameter = Int(me, "WheelDiameter"),
        Count = rides.Count + maps.Count,
        TotalKj = rides.Sum(r => Num(r, "Kj")) + maps.Sum(r => Num(r, "Kj")),
        MaxPower = Math.Max(Max(rides, "MaxPower"), Max(maps, "MaxPower")),
        MaxHeartRate = Math.Max(Max(rankings, "MaxHeartRate"), Max(maps, "MaxHeartRate")),
        TotalDistance = rides.Sum(r => Num(r, "Distance")) + maps.Sum(r => Num(r, "TotalDistance")),
        TotalTicks = rides.Sum(r => Num(r, "TotalTicks")) + maps.Sum(r => Num(r, "Ticks")),
        // Cycling burns about one kcal for each kJ of work.
        Kcal = Math.Round(rides.Sum(r => Num(r, "Kj")) + maps.Sum(r => Num(r, "Kj"))).ToString(),
        MaxKcal = Math.Round(Math.Max(Max(rides, "Kj"), Max(maps, "Kj"))).ToString(),
        TwentyMinutesMaxAP = Max(rankings, "TwentyMinutesMaxAP"), OneMinuteMaxAP = Max(rankings, "OneMinuteMaxAP"),
        FiveMinutesMaxAp = Max(rankings, "FiveMinutesMaxAp"),
        SingleMaxCyclingTime = Math.Max(Max(rides, "TotalTicks"), Max(maps, "Ticks")),
        SingleTripDistance = Math.Max(Max(rides, "Distance"), Max(maps, "TotalDistance")).ToString(),
        CompleteRoute = maps.Count(r => Bool(r, "IsCompleted"))
    });
});

Post("Cloud/SaveStravaCode", (me, b, c) =>
{
    if (string.IsNullOrWhiteSpace(Str(b, "code"))) return Fail("授权失败");
    me["_StravaCode"] = Str(b, "code");
    me["ConnectedToStrava"] = true;
    return Ok();
});
Post("Cloud/DisconnectStrava", (me, b, c) =>
{
    me.Remove("_StravaCode");
    me["ConnectedToStrava"] = false;
    return Ok();
});
#endregion

#region 课程
// Room workouts and plans of the owners of the rooms a member belongs to reach that member too.
HashSet<int> RoomOwners(int id) => Rows(store.RoomMembers).Where(m => Int(m, "MemberId") == id && Int(m, "State") == 1)
    .Select(m => Int(Rows(store.Rooms).SingleOrDefault(r => Int(r, "Id") == Int(m, "RoomId")), "MemberId")).ToHashSet();
bool Visible(JsonNode row, int id, HashSet<int> owners) => Int(row, "MemberId") == id
    || (Bool(row, "IsRoom") ? owners.Contains(Int(row, "MemberId")) : Bool(row, "IsPublic") && !Bool(row, "IsDeleted"));
IEnumerable<JsonObject> Workouts(JsonObject me)
{
    var owners = RoomOwners(Int(me, "Id"));
    return Rows(store.Workouts).Where(w => Visible(w, Int(me, "Id"), owners));
}
JsonObject Mine(JsonArray table, JsonObject me, string id, string key = "Id") =>
    Rows(table).SingleOrDefault(r => Str(r, key) == id && Int(r, "MemberId") == Int(me, "Id"));

Get("Workout/GetAll", (me, c) => Ok(Workouts(me).Select(w => Obj(new { Id = Int(w, "Id"), Updated = w["Updated"], TrainNumber = Int(w, "TrainNumber") }))));
Post("Workout/GetWorkouts", (me, b, c) =>
{
    var ids = b.AsArray().Select(i => (int)i).ToHashSet();
    return Ok(Workouts(me).Where(w => ids.Contains(Int(w, "Id"))));
});
Post("Workout/Add", (me, b, c) =>
{
    b["Id"] = store.NewId();
    b["MemberId"] = Int(me, "Id");
    store.Workouts.Add(b);
    return Ok(b);
});
// The course file the client keeps (encrypted) becomes the workout's Data; its picture is kept too.
Post("Workout/Sync", (me, b, c) =>
{
    var workout = b["Workout"].AsObject();
    var old = Rows(store.Workouts).SingleOrDefault(w => Int(w, "Id") == Int(workout, "Id"));
    if (old != null && Int(old, "MemberId") != Int(me, "Id")) return Fail("无权修改该课程");
    // Syncs sent one after another may arrive out of order: an older version of the row is not kept.
    if (old != null && DateTime.Parse(Str(workout, "Updated")) < DateTime.Parse(Str(old, "Updated"))) return Ok(old);
    b.AsObject().Remove("Workout");
    workout["MemberId"] = Int(me, "Id");
    workout["Data"] = b["CSVBytes"]?.DeepClone() ?? old?["Data"]?.DeepClone();
    if (Str(b, "PNGBytes") != null) Save(Convert.FromBase64String(Str(b, "PNGBytes")), $"workout-{Int(workout, "Id")}.png");
    Upsert(store.Workouts, workout);
    return Ok(workout);
});

IEnumerable<JsonObject> Favorites(JsonObject me) => Rows(store.MemberWorkouts).Where(m => Int(m, "MemberId") == Int(me, "Id"));
void Favorite(JsonObject me, int workoutId, JsonNode createTime)
{
    if (Favorites(me).Any(m => Int(m, "WorkoutId") == workoutId)) return;
    store.MemberWorkouts.Add(Obj(new { Id = store.NewId(), MemberId = Int(me, "Id"), WorkoutId = workoutId, IsFavorite = true, SyncState = 1, VideoPath = "" }));
    store.MemberWorkouts.Last()!["CreateTime"] = createTime?.DeepClone() ?? DateTime.Now.ToString("s");
}
Get("MemberWorkout/AsyncAll", (me, c) => Ok(Favorites(me)));
Post("MemberWorkout/BatchAdd", (me, b, c) =>
{
    foreach (var id in b["workoutIds"].AsArray()) Favorite(me, (int)id, null);
    return Ok();
});
Post("MemberWorkout/Add", (me, b, c) =>
{
    Favorite(me, Int(b, "workoutId"), b["createTime"]);
    return Ok();
});
Post("MemberWorkout/Cancel", (me, b, c) =>
{
    foreach (var m in Favorites(me).Where(m => Int(m, "WorkoutId") == Int(b, "workoutId")).ToList()) store.MemberWorkouts.Remove(m);
    return Ok();
});
#endregion

#region 骑行记录
IEnumerable<JsonObject> Rides(JsonObject me) => Rows(store.Records).Where(r => Int(r, "MemberId") == Int(me, "Id"));
Upload("WorkoutRecord/Add", (me, row, c) =>
{
    if (Mine(store.Records, me, Str(row, "Id")) == null && Rows(store.Records).Any(r => Str(r, "Id") == Str(row, "Id"))) return Fail("无权修改该记录");
    row["MemberId"] = Int(me, "Id");
    Upsert(store.Records, row);
    foreach (var file in c.Request.Form.Files) Keep(file, file.FileName);
    return Ok();
});
Get("WorkoutRecord/GetLigthWeightAll", (me, c) => Ok(Rides(me).Select(r => Obj(new { Id = Str(r, "Id"), Updated = r["Updated"] }))));
Get("WorkoutRecord/GetListByIds", (me, c) =>
{
    var ids = Q(c, "ids").Split(',');
    return Ok(Rides(me).Where(r => ids.Contains(Str(r, "Id"))));
});
// Files of the member's own rides, or of rides shown in a room the member has joined.
Get("WorkoutRecord/GetRecordDataFile", (me, c) =>
{
    var ride = Rows(store.Records).SingleOrDefault(r => Str(r, "Id") == Path.GetFileNameWithoutExtension(Q(c, "fileName")));
    var room = Int(ride, "RoomId");
    var allowed = ride != null && (Int(ride, "MemberId") == Int(me, "Id") || Int(Membership(me, room), "State") == 1 && RoomRides(room).Contains(ride));
    return allowed && store.Files.TryGetValue(Q(c, "fileName"), out var bytes) ? Results.Bytes(bytes) : Results.NotFound();
});
app.MapGet("WorkoutRecord/Download", (HttpContext c) =>
    store.Files.TryGetValue(Q(c, "id") + ".txt", out var bytes) ? Results.File(bytes, "text/plain", Q(c, "id") + ".txt") : Results.NotFound());
Post("WorkoutRecord/Delete", (me, b, c) =>
{
    var ride = Mine(store.Records, me, Str(b, "id"));
    if (ride == null) return Fail("记录不存在");
    store.Records.Remove(ride);
    store.Files.Remove(Str(ride, "Id") + ".txt");
    store.Files.Remove(Str(ride, "Id") + ".png");
    return Ok();
});
// The owner of the room a ride was made in comments on it.
Post("WorkoutRecord/AddComment", (me, b, c) =>
{
    var ride = Rows(store.Records).SingleOrDefault(r => Str(r, "Id") == Str(b, "id"));
    var room = Rows(store.Rooms).SingleOrDefault(r => Int(r, "Id") == Int(ride, "RoomId"));
    if (ride == null || (Int(ride, "MemberId") != Int(me, "Id") && Int(room, "MemberId") != Int(me, "Id"))) return Fail("记录不存在");
    ride["RoomComment"] = Str(b, "roomComment");
    ride["RoomCommentTime"] = b["roomCommentTime"]?.DeepClone();
    ride["RoomCommentHeadImg"] = Str(b, "roomCommentHeadImg");
    ride["Updated"] = DateTime.Now.ToString("s");
    return Ok();
});
Post("WorkoutRecord/UploadToStrava", (me, b, c) =>
{
    if (!Bool(me, "ConnectedToStrava")) return Fail("请先连接Strava");
    return Mine(store.Rankings, me, Str(b, "id")) == null ? Fail("记录不存在") : Ok();
});

Post("WorkoutRecordRanking/Sync", (me, b, c) =>
{
    if (Mine(store.Rankings, me, Str(b, "Id")) == null && Rows(store.Rankings).Any(r => Str(r, "Id") == Str(b, "Id"))) return Fail("无权修改该记录");
    b["MemberId"] = Int(me, "Id");
    Upsert(store.Rankings, b.AsObject());
    return Ok();
});
Get("WorkoutRecordRanking/GetList", (me, c) => Ok(Rows(store.Rankings).Where(r => Int(r, "MemberId") == Int(me, "Id"))));
#endregion

#region 计划
// A plan is kept with its weeks and workouts: {Plan, Weeks, Workouts}.
IEnumerable<JsonObject> Plans(JsonObject me)
{
    var owners = RoomOwners(Int(me, "Id"));
    return Rows(store.Plans).Where(p => Visible(p["Plan"], Int(me, "Id"), owners)
        && (Int(p["Plan"], "MemberId") == Int(me, "Id") || Bool(p["Plan"], "IsRoom") || Int(p["Plan"], "State") == 3));
}
JsonObject MyPlan(JsonObject me, int id) => Rows(store.Plans).SingleOrDefault(p => Int(p["Plan"], "Id") == id && Int(p["Plan"], "MemberId") == Int(me, "Id"));

Get("Plan/GetAll", (me, c) => Ok(Plans(me).Select(p => p["Plan"])));
Post("Plan/GetPlans", (me, b, c) =>
{
    var ids = b.AsArray().Select(i => (int)i).ToHashSet();
    return Ok(Plans(me).Where(p => ids.Contains(Int(p["Plan"], "Id"))));
});
// New weeks and plan workouts get the server's ids; all of them point at the plan.
Post("Plan/Sync", (me, b, c) =>
{
    var plan = b["Plan"].AsObject();
    var id = Int(plan, "Id");
    if (id > 0 && MyPlan(me, id) == null) return Fail("无权修改该计划");
    if (id <= 0) id = store.NewId();
    plan["Id"] = id;
    plan["MemberId"] = Int(me, "Id");
    foreach (var row in b["Weeks"].AsArray().Concat(b["PlanWorkouts"].AsArray()))
    {
        if (Int(row, "Id") <= 0) row["Id"] = store.NewId();
        row["PlanId"] = id;
    }
    store.Plans.Remove(MyPlan(me, id));
    store.Plans.Add(new JsonObject(Options) { ["Plan"] = plan.DeepClone(), ["Weeks"] = b["Weeks"].DeepClone(), ["Workouts"] = b["PlanWorkouts"].DeepClone() });
    return Ok(b);
});
Post("Plan/Del", (me, b, c) =>
{
    var entry = MyPlan(me, Int(b, "Id"));
    if (entry == null) return Fail("计划不存在");
    // A published plan stays for those who ride it, flagged as deleted.
    if (Int(entry["Plan"], "State") == 3) entry["Plan"]["IsDeleted"] = true;
    else store.Plans.Remove(entry);
    return Ok();
});
Post("Plan/Public", (me, b, c) =>
{
    var entry = MyPlan(me, Int(b, "Id"));
    if (entry == null) return Fail("计划不存在");
    entry["Plan"]["IsPublic"] = true;
    entry["Plan"]["Updated"] = b["UpdateTime"]?.DeepClone();
    return Ok();
});

// Week and workout records belong to whoever owns their plan record.
bool OwnsPlanRecord(JsonObject me, JsonNode row) => Mine(store.PlanRecords, me, Str(row, "PlanRecordId")) != null;
bool PutPlanRecord(JsonObject me, JsonNode row)
{
    if (Mine(store.PlanRecords, me, Str(row, "Id")) == null && Rows(store.PlanRecords).Any(r => Str(r, "Id") == Str(row, "Id"))) return false;
    row["MemberId"] = Int(me, "Id");
    Upsert(store.PlanRecords, row.DeepClone().AsObject());
    return true;
}
Post("PlanRecord/Add", (me, b, c) =>
{
    if (!PutPlanRecord(me, b["PlanRecord"])) return Fail("无权修改该计划记录");
    foreach (var week in b["Weeks"].AsArray()) Upsert(store.PlanWeekRecords, week.DeepClone().AsObject());
    foreach (var day in b["PlanWorkouts"].AsArray()) Upsert(store.PlanWorkoutRecords, day.DeepClone().AsObject());
    return Ok();
});
Post("PlanRecord/Sync", (me, b, c) => PutPlanRecord(me, b) ? Ok() : Fail("无权修改该计划记录"));
Get("PlanRecord/AsyncAll", (me, c) => Ok(Rows(store.PlanRecords).Where(r => Int(r, "MemberId") == Int(me, "Id"))));
foreach (var (name, table) in new[] { ("PlanWeekRecord", store.PlanWeekRecords), ("PlanWorkoutRecord", store.PlanWorkoutRecords) })
{
    Get(name + "/AsyncAll", (me, c) => Ok(Rows(table).Where(r => OwnsPlanRecord(me, r))));
    Post(name + "/Sync", (me, b, c) =>
    {
        if (!OwnsPlanRecord(me, b)) return Fail("计划记录不存在");
        Upsert(table, b.AsObject());
        return Ok();
    });
}
#endregion

#region 功率房
JsonObject Room(int id) => Rows(store.Rooms).SingleOrDefault(r => Int(r, "Id") == id);
IEnumerable<JsonObject> Members(int roomId) => Rows(store.RoomMembers).Where(m => Int(m, "RoomId") == roomId);
JsonObject Membership(JsonObject me, int roomId) => Members(roomId).SingleOrDefault(m => Int(m, "MemberId") == Int(me, "Id"));
void SetMember(JsonObject member, JsonObject me, int roomId, int state)
{
    foreach (var (key, value) in Obj(new
    {
        RoomId = roomId, MemberId = Int(me, "Id"), MemberNickName = Str(me, "NickName") ?? "", MemberHeadImg = Str(me, "WxHeadImg"),
        Sex = Int(me, "Sex").ToString(), Area = Str(me, "Area"), State = state, Weight = Num(me, "Weight"), FTP = Int(me, "FTP"),
        MaxHeartRate = Int(me, "MaxHeartRate"), WheelDiameter = Int(me, "WheelDiameter"), Created = DateTime.Now.ToString("s")
    }).ToList())
    {
        member[key] = value?.DeepClone();
    }
}
IEnumerable<JsonObject> RoomRides(int roomId)
{
    var members = Members(roomId).Select(m => Int(m, "MemberId")).ToHashSet();
    return Rows(store.Records).Where(r => Int(r, "RoomId") == roomId && members.Contains(Int(r, "MemberId"))).OrderByDescending(r => Str(r, "DateTime"));
}
IEnumerable<JsonObject> Search(IEnumerable<JsonObject> rooms, HttpContext c) =>
    rooms.Where(r => (Str(r, "Name") ?? "").Contains(Q(c, "searchWord"), StringComparison.OrdinalIgnoreCase)).OrderByDescending(r => Int(r, "Id"));

// A new room takes its owner as its first member.
Post("Room/Sync", (me, b, c) =>
{
    var room = b["Data"].AsObject();
    b.AsObject().Remove("Data");
    var id = Int(room, "Id");
    var old = Room(id);
    if (id > 0 && Int(old, "MemberId") != Int(me, "Id")) return Fail("无权修改该房间");
    if (old == null)
    {
        id = store.NewId();
        room["Created"] = DateTime.Now.ToString("s");
        var owner = new JsonObject(Options) { ["Id"] = store.NewId() };
        SetMember(owner, me, id, 1);
        store.RoomMembers.Add(owner);
    }
    room["Id"] = id;
    room["MemberId"] = Int(me, "Id");
    room["MemberNickName"] = Str(me, "NickName");
    room["MemberHeadImg"] = Str(me, "WxHeadImg");
    var logo = Str(room, "Data");
    room.Remove("Data");
    room["LogoUrl"] = logo != null ? FileUrl(c, Save(Convert.FromBase64String(logo), $"room-{id}-{Guid.NewGuid():N}.png")) : Str(old, "LogoUrl");
    Upsert(store.Rooms, room);
    return Ok(room);
});
Get("Room/GetAll", (me, c) => Ok(Page(Search(Rows(store.Rooms), c), Q(c, "pageIndex"))));
Get("Room/GetMyJoin", (me, c) => Ok(Page(Search(Rows(store.Rooms).Where(r => Int(r, "MemberId") != Int(me, "Id") && Int(Membership(me, Int(r, "Id")), "State") == 1), c), Q(c, "pageIndex"))));
Get("Room/GetMyList", (me, c) => Ok(Page(Rows(store.Rooms).Where(r => Int(r, "MemberId") == Int(me, "Id")).OrderByDescending(r => Int(r, "Id")), Q(c, "pageIndex"))));
Get("Room/GetDetail", (me, c) =>
{
    var id = int.TryParse(Q(c, "id"), out var i) ? i : 0;
    var room = Room(id);
    if (room == null) return Fail("房间不存在");
    var imgs = store.RoomImgs.GetValueOrDefault(id) ?? new string[ShowImgCount];
    return Ok(new
    {
        Room = room, Users = Members(id), Notices = Rows(store.RoomNotices).Where(n => Int(n, "RoomId") == id).OrderByDescending(n => Int(n, "Id")),
        WorkoutRecords = Page(RoomRides(id), "0"), Imgs = imgs.Select((name, index) => new { Index = index, Url = name == null ? "" : FileUrl(c, name) })
    });
});
Get("Room/GetWorkoutRecords", (me, c) => Ok(Page(RoomRides(int.TryParse(Q(c, "roomId"), out var id) ? id : 0), Q(c, "pageIndex"))));
Post("Room/SaveShowImg", (me, b, c) =>
{
    var id = Int(b, "RoomId");
    if (Int(Room(id), "MemberId") != Int(me, "Id")) return Fail("无权修改该房间");
    if (Int(b, "Index") < 0 || Int(b, "Index") >= ShowImgCount) return Fail("图片位置无效");
    var imgs = store.RoomImgs.TryGetValue(id, out var list) ? list : store.RoomImgs[id] = new string[ShowImgCount];
    var bytes = Str(b, "Bytes");
    imgs[Int(b, "Index")] = bytes == null ? null : Save(Convert.FromBase64String(bytes), $"room-{id}-{Guid.NewGuid():N}.png");
    return Ok();
});

// Members wait (0) until the owner approves (1) or rejects (2) them; a member who leaves is 3.
Post("RoomMember/Join", (me, b, c) =>
{
    var id = Int(b, "RoomId");
    var room = Room(id);
    if (room == null) return Fail("房间不存在");
    var member = Membership(me, id);
    if (member != null && Int(member, "State") <= 1) return Fail("已申请加入该房间");
    if (Members(id).Count(m => Int(m, "State") == 1) >= Int(room, "Num")) return Fail("房间人数已满");
    if (member == null) store.RoomMembers.Add(member = new JsonObject(Options) { ["Id"] = store.NewId() });
    SetMember(member, me, id, 0);
    return Ok();
});
Post("RoomMember/Handle", (me, b, c) =>
{
    var member = Rows(store.RoomMembers).SingleOrDefault(m => Int(m, "Id") == Int(b, "Id"));
    if (member == null || Int(Room(Int(member, "RoomId")), "MemberId") != Int(me, "Id")) return Fail("成员不存在");
    member["State"] = Bool(b, "Pass") ? 1 : 2;
    return Ok();
});
Post("RoomMember/Leave", (me, b, c) =>
{
    var id = Int(b, "RoomId");
    if (Int(Room(id), "MemberId") == Int(me, "Id")) return Fail("房主不能离开房间");
    var member = Membership(me, id);
    if (member == null || Int(member, "State") != 1) return Fail("未加入该房间");
    member["State"] = 3;
    return Ok();
});

Post("RoomNotice/Sync", (me, b, c) =>
{
    var notice = b["Data"].AsObject();
    b.AsObject().Remove("Data");
    if (Int(Room(Int(notice, "RoomId")), "MemberId") != Int(me, "Id")) return Fail("无权发布公告");
    if (Int(notice, "Id") <= 0) notice["Id"] = store.NewId();
    notice["MemberId"] = Int(me, "Id");
    notice["MemberNickName"] = Str(me, "NickName");
    Upsert(store.RoomNotices, notice);
    return Ok(notice);
});
Post("RoomNotice/Delete", (me, b, c) =>
{
    var notice = Rows(store.RoomNotices).SingleOrDefault(n => Int(n, "Id") == Int(b, "Id"));
    if (notice == null || Int(Room(Int(notice, "RoomId")), "MemberId") != Int(me, "Id")) return Fail("公告不存在");
    store.RoomNotices.Remove(notice);
    return Ok();
});
#endregion

#region 地图骑行
JsonObject MapRecord(string rankingId) => Rows(store.MapRecords).SingleOrDefault(r => Str(r, "RankingId") == rankingId);
string RecordFile(JsonObject record) => store.Files.TryGetValue(Str(record, "RecordFileName") ?? "", out var bytes) ? System.Text.Encoding.UTF8.GetString(bytes) : "";

Get("Map/GetMapRouteById", (me, c) =>
{
    var route = Rows(store.MapRoutes).SingleOrDefault(r => Str(r, "Id") == Q(c, "id"));
    return route == null ? Fail("路线不存在") : Ok(route);
});
// A route's elevation profile, named by its ElevationPath.
app.MapGet("Map/Elevation", (HttpContext c) => Results.Text(File.ReadAllText(Path.Combine(store.DataDir, $"elevation-{int.Parse(Q(c, "id"))}.json")), "application/json"));
Get("Map/GetServiceKey", (me, c) => Ok(new Dictionary<string, string> { ["BMapKey"] = app.Configuration["BMapKey"] ?? "" }));
// Place search: the places are the routes the server knows.
app.MapPost("Map/GetBMapQueryResult", async (HttpContext c) =>
{
    var query = Str(await Body(c.Request), "query") ?? "";
    lock (store)
    {
        var places = Rows(store.MapRoutes).Where(r => query != "" && ((Str(r, "Name") ?? "") + Str(r, "Address")).Contains(query));
        return Results.Text(JsonSerializer.Serialize(new { status = 0, message = "ok", results = places.Select(r => new { name = Str(r, "Name"), location = new { lat = (double)r["Point"][1], lng = (double)r["Point"][0] }, uid = Str(r, "Id") }) }, json), "application/json");
    }
});
Upload("MapRecord/AddMapInterruptRecord", (me, row, c) =>
{
    row["UserId"] = Int(me, "Id");
    row["RankingId"] = store.NewId();
    Upsert(store.MapRecords, row);
    foreach (var file in c.Request.Form.Files) Keep(file, file.FileName);
    return Ok(new { RankingId = Int(row, "RankingId") });
});
Post("MapRecord/DeleteMapInterruptRecord", (me, b, c) =>
{
    var record = Rows(store.MapRecords).SingleOrDefault(r => Str(r, "Id") == b?.ToString() && Int(r, "UserId") == Int(me, "Id"));
    if (record == null) return Fail("记录不存在");
    store.MapRecords.Remove(record);
    return Ok();
});
Post("Map/GetCyclingRecordsById", (me, b, c) => Ok(b.AsArray().Select(id => MapRecord(id.ToString())).Where(r => r != null).Select(r =>
{
    var user = store.User(Int(r, "UserId"));
    return new
    {
        UserId = Int(r, "UserId"), RecordFileName = Str(r, "RecordFileName"), RouteId = Int(r, "RouteId"), Ticks = Int(r, "Ticks"), Id = Str(r, "Id"),
        record = RecordFile(r).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries), WxHeadImg = Str(user, "WxHeadImg"), NickName = Str(user, "NickName")
    };
})));
// A line of a ride file (Ticks,Power,Speed,Distance,Cadence,HeartRate,Lat,Lon) as the client's TargetData.
JsonObject Sample(string line)
{
    var fields = line.Split(',');
    double? Field(int i) => i < fields.Length && double.TryParse(fields[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : null;
    return new JsonObject { ["Ticks"] = Field(0), ["_Power"] = Field(1), ["_Speed"] = Field(2), ["_Distance"] = Field(3), ["_Cadence"] = Field(4), ["_HeartRate"] = Field(5), ["_Lat"] = Field(6), ["_Lon"] = Field(7) };
}
// The ride with its samples; the client works out the speed ranges when they are missing.
app.MapGet("MapRecord/v1/GetById", (HttpContext c) =>
{
    lock (store)
    {
        var record = MapRecord(Q(c, "rankingId"));
        if (record == null) return Results.NotFound();
        var copy = record.DeepClone().AsObject();
        var text = RecordFile(record);
        copy["RecordData"] = new JsonArray(text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(line => (JsonNode)Sample(line)).ToArray());
        return Results.Text(copy.ToJsonString(json), "application/json");
    }
});
Post("Map/GetUserInfoByIds", (me, b, c) => Ok(b.AsArray().Select(id => store.User((int)id)).Where(u => u != null).Select(u => new
{
    Id = Int(u, "Id"), Name = Str(u, "NickName"), Weight = Num(u, "Weight"), WeightKg = Num(u, "Weight"), HeadImage = Str(u, "WxHeadImg"), FTP = Int(u, "FTP")
})));
Get("MapCompetition/GetDetail", (me, c) =>
{
    var competition = Rows(store.Competitions).SingleOrDefault(r => Str(r, "Id") == Q(c, "id"))?.DeepClone().AsObject();
    if (competition == null) return Fail("比赛不存在");
    competition["HasRecord"] = Rows(store.MapRecords).Any(r => Str(r, "MapCompetitionId") == Q(c, "id") && Int(r, "UserId") == Int(me, "Id"));
    competition["Now"] = DateTime.Now.ToString("s");
    return Ok(competition);
});
// Finished rides of the competition, fastest first.
Get("MapRecord/GetCompetitionRanking", (me, c) => Ok(new
{
    list = Rows(store.MapRecords).Where(r => Str(r, "MapCompetitionId") == Q(c, "id") && Bool(r, "IsCompleted")).OrderBy(r => Int(r, "Ticks")).Select((r, index) =>
    {
        var user = store.User(Int(r, "UserId"));
        return new
        {
            Index = index + 1, Id = Int(r, "RankingId"), RouteId = Int(r, "RouteId"), UserId = Int(r, "UserId"), NickName = Str(user, "NickName"),
            CreateTime = Str(r, "CreateTime"), TotalTicks = Int(r, "Ticks"), TotalDistance = Num(r, "TotalDistance"), AveragePower = Num(r, "AveragePower"),
            Weight = Num(r, "Weight"), WeightKg = Num(r, "WeightKg"), BicycleWeight = Num(r, "BicycleWeight")
        };
    })
}));
#endregion

app.Run();
