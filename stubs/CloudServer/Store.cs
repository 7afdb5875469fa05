// Stand-in for the maker's cloud API: the data it keeps, in memory, seeded from data/library.json.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CloudServer;

/// <summary>
/// Everything the server keeps. Rows are the JSON objects clients sent, so they come back in the
/// shapes the client reads. Content the server side owns (the public workout and plan library,
/// map routes, competitions) and a demo account come from data/library.json.
/// </summary>
public class Store
{
    public JsonArray Users = new(), Workouts = new(), MemberWorkouts = new(), Records = new(), Rankings = new(),
        Plans = new(), PlanRecords = new(), PlanWeekRecords = new(), PlanWorkoutRecords = new(),
        Rooms = new(), RoomMembers = new(), RoomNotices = new(), MapRoutes = new(), Competitions = new(), MapRecords = new();
    /// <summary>Uploaded files by name: ride files, avatars, logos, show images.</summary>
    public Dictionary<string, byte[]> Files = new();
    /// <summary>"reg:phone" or "pwd:phone" → the captcha last sent.</summary>
    public Dictionary<string, string> Captchas = new();
    /// <summary>Session cookie → user id.</summary>
    public Dictionary<string, int> Sessions = new();
    /// <summary>Room id → show image slot → file name.</summary>
    public Dictionary<int, string[]> RoomImgs = new();
    public string DataDir;
    /// <summary>Names match whatever case the client wrote them in.</summary>
    public static readonly JsonNodeOptions Options = new() { PropertyNameCaseInsensitive = true };
    int nextId = 100000;

    public static Store Load(string dataDir)
    {
        var store = new Store { DataDir = dataDir };
        var library = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "library.json")), Options)!.AsObject();
        foreach (var (name, rows) in library)
        {
            var target = (JsonArray)typeof(Store).GetField(name)!.GetValue(store)!;
            foreach (var row in rows!.AsArray())
            {
                target.Add(row!.DeepClone());
            }
        }
        return store;
    }

    public int NewId() => Interlocked.Increment(ref nextId);

    public static IEnumerable<JsonObject> Rows(JsonArray table) => table.Select(r => r!.AsObject());

    public JsonObject User(int id) => Rows(Users).SingleOrDefault(u => Int(u, "Id") == id);

    public static double Num(JsonNode row, string name) => row?[name] is JsonValue v && v.GetValueKind() == JsonValueKind.Number ? double.Parse(v.ToJsonString(), CultureInfo.InvariantCulture) : 0;

    public static int Int(JsonNode row, string name) => (int)Num(row, name);

    public static string Str(JsonNode row, string name) => row?[name] is JsonValue v ? v.ToString() : null;

    public static bool Bool(JsonNode row, string name) => row?[name] is JsonValue v && v.GetValueKind() == JsonValueKind.True;

    /// <summary>Replaces the row whose key matches, or adds it.</summary>
    public static void Upsert(JsonArray table, JsonObject row, string key = "Id")
    {
        var old = Rows(table).FirstOrDefault(r => Str(r, key) == Str(row, key));
        if (old != null)
        {
            table.Remove(old);
        }
        table.Add(row);
    }

    /// <summary>
    /// A multipart field as the JSON value it stood for: the client flattens its object to strings,
    /// so "" was null, and numbers, booleans and dates are read back as such.
    /// </summary>
    public static JsonNode FormValue(string text)
    {
        if (text == "") return null;
        if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) return l;
        if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
        if (bool.TryParse(text, out var b)) return b;
        if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)) return date.ToString("yyyy-MM-ddTHH:mm:ss.fffffff");
        return text;
    }
}
