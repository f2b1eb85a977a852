// Stands in for the zenneTo cloud service: the HTTP API under ZENNETO_URL that the app's pages call.
// State lives in memory only. Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
// JSON member names are the app's DTO member names (PascalCase); input is read case-insensitively.
// A path or body carrying group code + password answers 401 unless both match a group.
//
// The location and video paths:
//   POST SetLocation  body LocationDto { GroupCode, GroupPassword, UserName, Latitude, Longitude, Altitude (double),
//        Battery (int), Moving, InUse, PressAlert, GpsOk (bool), AlertType ("" or "Video"), Time (DateTime UTC) }
//        stores it as that user's latest report. PressAlert/AlertType stay as last pressed, with PressTime = the Time
//        of the report that pressed: a reader raises a press alert when PressTime is newer than the one it saw last.
//   GET  GetLocations/{code}/{password}/{user}  -> List<LocationDto> (+ PressTime) of every member's latest
//        report, the caller's own included ({user} is the caller; it filters nothing).
//   POST SetVideo/{code}/{password}/{user}  raw bytes (application/octet-stream):
//        stores that user's latest video with the upload time.
//   GET  GetVideo/{code}/{password}/{user}  -> 404 when none, else the bytes with header X-Time (ISO 8601 UTC, "o").
using System.Globalization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Routing.Patterns;

var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.PropertyNameCaseInsensitive = true;
});
var app = builder.Build();
var groups = new Dictionary<string, Group>();

// Kestrel leaves "%2F" undecoded in route values (and turns "%252F" into "%2F"): take them from the raw path instead.
app.Use(async (c, next) =>
{
    if (c.GetEndpoint() is RouteEndpoint e)
    {
        var raw = c.Features.Get<IHttpRequestFeature>().RawTarget.Split('?')[0].Split('/');
        var segs = e.RoutePattern.PathSegments;
        for (var i = 0; i < segs.Count; i++)
            if (segs[i].Parts[0] is RoutePatternParameterPart p)
                c.Request.RouteValues[p.Name] = Uri.UnescapeDataString(raw[raw.Length - segs.Count + i]);
    }
    await next();
});

Group Find(string code, string password) =>
    groups.TryGetValue(code ?? "", out var g) && g.Password == password ? g : null;

// Runs f on the group the code and password name, under the state lock; 401 on mismatch.
IResult With(string code, string password, Func<Group, object> f)
{
    lock (groups)
    {
        var g = Find(code, password);
        if (g == null) return Results.Unauthorized();
        var r = f(g);
        return r as IResult ?? Results.Ok(r);
    }
}

var api = app.MapGroup("/api");

api.MapPost("SetUser", (UserDto u) =>
{
    lock (groups)
    {
        if (string.IsNullOrEmpty(u.GroupCode))
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            do u.GroupCode = new string(Enumerable.Range(0, 10).Select(_ => chars[Random.Shared.Next(chars.Length)]).ToArray());
            while (groups.ContainsKey(u.GroupCode));
            groups[u.GroupCode] = new Group { Code = u.GroupCode, Password = u.GroupPassword, Admin = u.UserName, Mail = u.MailAddress };
        }
        return With(u.GroupCode, u.GroupPassword, g =>
        {
            g.Users.RemoveAll(x => x.UserName == u.UserName);
            g.Users.Add(u);
            return Results.Ok();
        });
    }
});

api.MapGet("GetGroupCode/{mail}/{user}/{password}", (string mail, string user, string password) =>
{
    lock (groups)
    {
        var g = groups.Values.LastOrDefault(x => x.Mail == mail && x.Admin == user && x.Password == password);
        return new ResultDto { Result = g?.Code ?? "Not found", Result2 = "" };
    }
});

api.MapGet("GetGroupAdmin/{code}", (string code) =>
{
    lock (groups)
        return groups.TryGetValue(code, out var g)
            ? new ResultDto { Result = g.Admin, Result2 = g.Password }
            : new ResultDto { Result = "Group not found", Result2 = "" };
});

api.MapGet("GetUsers/{code}/{password}", (string code, string password) => With(code, password, g => g.Users.ToList()));

api.MapGet("GetSymbols/{code}", (string code) =>
{
    lock (groups)
        return groups.TryGetValue(code, out var g)
            ? Results.Ok(g.Users.Select(u => new { u.UserName, u.MyColor, u.MySymbol }).ToList())
            : Results.NotFound();
});

api.MapPost("SetOperationalMode", (UserDto s) => With(s.GroupCode, s.GroupPassword, g =>
{
    var u = g.Users.Find(x => x.UserName == s.UserName);
    if (u == null) return Results.NotFound();
    (u.Reserved1, u.PasswordProtect, u.TrackedUser, u.MonitorUser) = (s.Reserved1, s.PasswordProtect, s.TrackedUser, s.MonitorUser);
    return Results.Ok();
}));

api.MapPost("SetSubscriptionMode", (UserDto s) => With(s.GroupCode, s.GroupPassword, g =>
{
    var u = g.Users.Find(x => x.UserName == s.UserName);
    if (u == null) return Results.NotFound();
    (u.SubscriptionType, u.SubscriptionCancelled, u.PurchaseToken, u.GroupSizeUpdated) = (s.SubscriptionType, s.SubscriptionCancelled, s.PurchaseToken, s.GroupSizeUpdated);
    return Results.Ok();
}));

api.MapGet("GetPlaces/{code}/{password}/{user}", (string code, string password, string user) =>
    With(code, password, g => g.Places.Where(p => p.UserName == user).ToList()));

api.MapPost("SetPlace", (PlaceDto p) => With(p.GroupCode, p.GroupPassword, g =>
{
    g.Places.RemoveAll(x => x.UserName == p.UserName && x.RandomId == p.RandomId);
    g.Places.Add(p);
    return Results.Ok();
}));

api.MapDelete("DeletePlace/{code}/{password}/{user}/{place}/{randomId}", (string code, string password, string user, string place, string randomId) =>
    With(code, password, g => g.Places.RemoveAll(p => p.UserName == user && p.PlaceName == place && p.RandomId == randomId) > 0
        ? Results.Ok() : Results.NotFound()));

api.MapGet("GetAlerts/{code}/{password}/{user}/{alertUser}", (string code, string password, string user, string alertUser) =>
    With(code, password, g => g.Alerts.Where(a => a.UserName == user && a.AlertUser == alertUser).ToList()));

api.MapGet("GetAlertControl/{code}/{password}/{user}", (string code, string password, string user) =>
    With(code, password, g => g.Alerts.Where(a => a.UserName == user).ToList()));

api.MapPost("AddAlert", (AlertDto a) => With(a.GroupCode, a.GroupPassword, g =>
{
    g.Alerts.RemoveAll(x => x.UserName == a.UserName && x.RandomId == a.RandomId);
    g.Alerts.Add(a);
    return Results.Ok();
}));

api.MapDelete("DeleteAlert/{code}/{password}/{user}/{randomId}", (string code, string password, string user, string randomId) =>
    With(code, password, g => g.Alerts.RemoveAll(a => a.UserName == user && a.RandomId == randomId) > 0
        ? Results.Ok() : Results.NotFound()));

api.MapPost("SetLocation", (LocationDto l) => With(l.GroupCode, l.GroupPassword, g =>
{
    if (l.PressAlert) l.PressTime = l.Time;
    else if (g.Locations.TryGetValue(l.UserName, out var old) && old.PressAlert)
        (l.PressAlert, l.AlertType, l.PressTime) = (true, old.AlertType, old.PressTime);
    g.Locations[l.UserName] = l;
    return Results.Ok();
}));

api.MapGet("GetLocations/{code}/{password}/{user}", (string code, string password, string user) =>
    With(code, password, g => g.Locations.Values.ToList()));

api.MapPost("SetVideo/{code}/{password}/{user}", async (string code, string password, string user, HttpRequest req) =>
{
    var ms = new MemoryStream();
    await req.Body.CopyToAsync(ms);
    return With(code, password, g =>
    {
        g.Videos[user] = new Video { Data = ms.ToArray(), Time = DateTime.UtcNow };
        return Results.Ok();
    });
});

api.MapGet("GetVideo/{code}/{password}/{user}", (string code, string password, string user, HttpResponse res) =>
    With(code, password, g =>
    {
        if (!g.Videos.TryGetValue(user, out var v)) return Results.NotFound();
        res.Headers["X-Time"] = v.Time.ToString("o", CultureInfo.InvariantCulture);
        return Results.Bytes(v.Data, "application/octet-stream");
    }));

app.Run();

class Group
{
    public string Code, Password, Admin, Mail;
    public List<UserDto> Users = new();
    public List<PlaceDto> Places = new();
    public List<AlertDto> Alerts = new();
    public Dictionary<string, LocationDto> Locations = new();
    public Dictionary<string, Video> Videos = new();
}

class Video { public byte[] Data; public DateTime Time; }

class ResultDto { public string Result { get; set; } public string Result2 { get; set; } }

class UserDto
{
    public string GroupCode { get; set; } public string GroupPassword { get; set; } public string UserName { get; set; }
    public string MailAddress { get; set; } public string MySymbol { get; set; } public int MyColor { get; set; }
    public bool TrackedUser { get; set; } public bool MonitorUser { get; set; } public bool PasswordProtect { get; set; }
    public bool AdminUser { get; set; } public int GroupSize { get; set; } public int GroupSizeUpdated { get; set; }
    public DateTime CheckSubscriptionDate { get; set; } public DateTime EndSubscriptionDate { get; set; }
    public int SubscriptionType { get; set; } public bool SubscriptionCancelled { get; set; } public int VersionNumber { get; set; }
    public string PurchaseToken { get; set; } public int PricingModel { get; set; } public string Reserved1 { get; set; }
    public string Reserved2 { get; set; } public string DeviceInfo { get; set; }
}

class PlaceDto
{
    public string PlaceName { get; set; } public string PlaceAddress { get; set; } public string GroupPassword { get; set; }
    public string GroupCode { get; set; } public string UserName { get; set; } public double Latitude { get; set; }
    public double Longitude { get; set; } public int Range { get; set; } public string RandomId { get; set; }
    public string Reserved1 { get; set; } public string Reserved2 { get; set; }
}

class AlertDto
{
    public string GroupCode { get; set; } public string GroupPassword { get; set; } public string UserName { get; set; }
    public string AlertUser { get; set; } public string RandomId { get; set; } public string Reserved1 { get; set; }
    public string Reserved2 { get; set; } public int AlertBatteryLimit { get; set; } public string PlaceName { get; set; }
    public string AlertMainType { get; set; } public int AlertTimeLimit { get; set; } public string AlertDetailType { get; set; }
}

class LocationDto
{
    public string GroupCode { get; set; } public string GroupPassword { get; set; } public string UserName { get; set; }
    public double Latitude { get; set; } public double Longitude { get; set; } public double Altitude { get; set; }
    public int Battery { get; set; } public bool Moving { get; set; } public bool InUse { get; set; }
    public bool PressAlert { get; set; } public string AlertType { get; set; } public bool GpsOk { get; set; }
    public DateTime Time { get; set; } public DateTime PressTime { get; set; }
}
