// Stand-in for the training web service the SafetyTraining app calls (training.asmx/<Method> and
// SafetyDocs.asmx/GetSafetyDocs), written from the app's client calls. Data lives in memory, seeded from
// seed.json; uploads go to a temporary folder and are served back by path; e-mails go to an outbox that is
// printed on the console and readable at GET /outbox. Answers are JSON inside an XML element, as an .asmx
// service sends them. Run: dotnet run --project stubs/TrainingService -- --urls http://127.0.0.1:5080
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

// Runs one web app. The training calls, the e-mail link targets and the token endpoints take the
// lock on gate before they touch db, the token tables or the outbox. The data and tokens live only
// in memory and are gone when the process stops.
var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

var opts = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
var db = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")), opts)!;
var uploads = Directory.CreateTempSubdirectory("training-uploads-").FullName;
var gate = new object();
var outbox = new List<object>();
var rnd = new Random();
var seq = 0;
var authCodes = new Dictionary<string, string>();
var refreshTokens = new Dictionary<string, string>();
var idTokens = new HashSet<string>();
var files = new Dictionary<string, byte[]>();
var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
foreach (var t in db.Talks)
{
    files[$"tbt_{t.Id}_en.pdf"] = Pdf(t.Title);
    if (t.SecondLanguage != "") files[$"tbt_{t.Id}_es.pdf"] = Pdf(t.TitleEs);
}
for (var i = 0; i < db.Docs.Count; i++) files[$"doc_{i + 1}.pdf"] = Pdf(db.Docs[i].Name);
for (var i = 0; i < db.Ads.Count; i++) files[$"ad_{i + 1}.png"] = png;
// The calls whose answer the client judges by HTTP status only: a refused or failed one must not answer 200.
var statusOnly = new HashSet<string> { "createtrainingevent", "updatetrainingeventsusersattendance", "deletetrainingeventsuserssignature",
    "deletephoto", "deletetrainingevent", "emailreport", "updatetraininguser", "createtraininguser", "deletetraininguser", "fileupload" };
Console.WriteLine($"Training service stand-in; uploads kept in {uploads}");

// The client builds photo addresses as base + "/" + path; collapse the doubled slash before routing.
app.Use((ctx, next) =>
{
    var p = ctx.Request.Path.Value;
    if (p != null && p.Contains("//")) ctx.Request.Path = Regex.Replace(p, "/{2,}", "/");
    return next(ctx);
});
app.UseRouting();

app.MapPost("/training.asmx/{method}", async (string method, HttpRequest r) =>
{
    var f = await r.ReadFormAsync();
    lock (gate) return Training(method.ToLowerInvariant(), f, Base(r));
});
app.MapPost("/SafetyDocs.asmx/GetSafetyDocs", async (HttpRequest r) =>
{
    var f = await r.ReadFormAsync();
    var b = Base(r);
    return Wrap(f["productId"] == "3" ? db.Docs.Select((d, i) => new { d.Name, Url = $"{b}files/doc_{i + 1}.pdf" }) : Enumerable.Empty<object>());
});
app.MapGet("/files/{name}", (string name) => files.TryGetValue(name, out var bytes) ? Results.Bytes(bytes, Mime(name)) : Results.NotFound());
app.MapGet("/uploads/{name}", (string name) =>
{
    var path = Path.Combine(uploads, Path.GetFileName(name));
    return File.Exists(path) ? Results.Bytes(File.ReadAllBytes(path), Mime(name)) : Results.NotFound();
});
app.MapGet("/outbox", () => { lock (gate) return Results.Json(outbox.ToList()); });
// Targets of the links the e-mails carry.
app.MapGet("/verify", (string token) =>
{
    lock (gate)
    {
        var u = db.Users.FirstOrDefault(x => x.VerifyToken != null && x.VerifyToken == token);
        if (u == null) return Results.NotFound("Unknown or used link.");
        u.Verified = true;
        u.VerifyToken = null;
        return Results.Text("Your account has been verified. You can now log in.");
    }
});
app.MapGet("/resetpassword", (string token) =>
{
    lock (gate)
    {
        var u = db.Users.FirstOrDefault(x => x.ResetToken != null && x.ResetToken == token);
        if (u == null) return Results.NotFound("Unknown or used link.");
        u.Password = NewPassword();
        u.ResetToken = null;
        Mail(u.Email, "Your new password", $"Username: {u.Username} Password: {u.Password}");
        return Results.Text("Your password has been reset; the new password has been emailed to you.");
    }
});

// Plain stand-in for the sign-in authority (Azure AD v1 style) with its one directory user.
app.MapGet("/oauth2/authorize", (HttpRequest r) =>
{
    var redirect = r.Query["redirect_uri"].ToString();
    if (redirect == "") return Results.BadRequest("redirect_uri is missing");
    // A code is issued at once for the directory's one user, with no sign-in page and no check of
    // client_id or redirect_uri, unlike Azure AD, which signs the user in first and accepts only
    // registered redirect addresses.
    var code = NewId();
    lock (gate) authCodes[code] = db.Directory.Upn;
    var state = r.Query["state"].ToString();
    return Results.Redirect(redirect + (redirect.Contains('?') ? "&" : "?") + "code=" + code + (state == "" ? "" : "&state=" + Uri.EscapeDataString(state)));
});
app.MapPost("/oauth2/token", async (HttpRequest r) =>
{
    var f = await r.ReadFormAsync();
    lock (gate)
    {
        string? upn = null;
        // Codes never expire in this stub, unlike Azure AD's short-lived codes; client_id,
        // client_secret and redirect_uri are also not checked when a code is redeemed, although
        // Azure AD checks them.
        if (f["grant_type"] == "authorization_code") authCodes.Remove(f["code"].ToString(), out upn);
        else if (f["grant_type"] == "refresh_token") refreshTokens.Remove(f["refresh_token"].ToString(), out upn);
        if (upn == null) return Results.Json(new { error = "invalid_grant", error_description = "The code or refresh token is invalid or has expired." }, statusCode: 400);
        var d = db.Directory;
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // The tokens carry alg none and an empty signature, unlike Azure AD, which signs its
        // access tokens.
        var head = B64Url("{\"typ\":\"JWT\",\"alg\":\"none\"}") + ".";
        var claims = B64Url(JsonSerializer.Serialize(new { aud = f["client_id"].ToString(), iss = Base(r) + "oauth2/", iat = now, nbf = now, exp = now + 3599,
            name = d.Name, given_name = d.GivenName, family_name = d.FamilyName, upn = d.Upn, email = d.Upn, unique_name = d.Upn, oid = d.Oid }));
        idTokens.Add(claims);
        var refresh = NewId();
        refreshTokens[refresh] = upn;
        return Results.Json(new { token_type = "Bearer", scope = "openid", expires_in = "3599", ext_expires_in = "3599", expires_on = (now + 3599).ToString(),
            not_before = now.ToString(), access_token = head + B64Url(JsonSerializer.Serialize(new { upn, exp = now + 3599 })) + ".",
            refresh_token = refresh, id_token = head + claims + "." });
    }
});

app.Run();

IResult Training(string m, IFormCollection f, string b)
{
    string F(string k) => f[k].ToString();
    int I(string k) => int.TryParse(f[k], out var v) ? v : 0;
    object[] Answer(string text) => new object[] { new { u = text } };

    switch (m)
    {
        case "userlogin":
        {
            var u = FindUser(F("username"));
            if (u == null || u.Password != F("password")) return Wrap(Answer("Invalid"));
            if (Refused(u) is string refused) return Wrap(Answer(refused));
            var tablet = F("tablet") == "1";
            var uuid = F("uuid");
            var current = tablet ? u.TabletUuid : u.Uuid;
            if (string.IsNullOrEmpty(current) || uuid != current)
            {
                if (F("accessCode") != "" && u.PendingCode != null)
                {
                    if (F("accessCode") != u.PendingCode || uuid != u.PendingUuid || tablet != u.PendingTablet) return Wrap(Answer("Invalid Access Code"));
                    if (tablet) u.TabletUuid = uuid; else u.Uuid = uuid;
                    u.PendingCode = u.PendingUuid = null;
                }
                else
                {
                    u.PendingUuid = NewId();
                    u.PendingCode = rnd.Next(100000, 1000000).ToString();
                    u.PendingTablet = tablet;
                    Mail(u.Email, "Your access code", $"Use access code {u.PendingCode} to log in on your new device.");
                    return Wrap(new[] { new { u = string.IsNullOrEmpty(current) ? "New Device" : "Invalid UUID",
                        uuid = tablet ? "" : u.PendingUuid, tuuid = tablet ? u.PendingUuid : "" } });
                }
            }
            return Wrap(new[] { Person(u, true) });
        }
        case "processlogintoken":
        {
            // Only id tokens this authority issued are taken; their claims name the user.
            var u = idTokens.Contains(F("token")) ? FindUser(JsonNode.Parse(FromB64Url(F("token")))?["upn"]?.ToString()) : null;
            if (u == null) return Wrap(Answer("Invalid"));
            if (Refused(u) is string refused) return Wrap(Answer(refused));
            // The directory vouches for the user, so this device takes the user's device ids.
            if (string.IsNullOrEmpty(u.Uuid)) u.Uuid = NewId();
            if (string.IsNullOrEmpty(u.TabletUuid)) u.TabletUuid = NewId();
            return Wrap(new[] { Person(u, true) });
        }
        case "verifyuuid":
        {
            var u = FindUser(F("username"));
            return Wrap(u != null && IsUsersDevice(u, F("uuid")) && Refused(u) == null ? "Valid" : "Invalid");
        }
        case "getusersettings":
        {
            var u = FindUser(F("username"));
            return u != null && IsUsersDevice(u, F("uuid")) ? Wrap(new[] { Person(u, true) }) : Wrap("Invalid UUID");
        }
        case "resetpassword":
        {
            var u = FindUser(F("username"));
            if (u == null) return Wrap("error");
            u.ResetToken = NewId();
            Mail(u.Email, "Reset your password", $"Open {b}resetpassword?token={u.ResetToken} to reset your password.");
            return Wrap("Success");
        }
        case "loginhelp":
        {
            var u = FindUser(F("email"));
            if (u == null || !string.Equals(u.Email, F("email"), StringComparison.OrdinalIgnoreCase)) return Wrap("error");
            if (!u.Verified)
            {
                u.VerifyToken ??= NewId();
                Mail(u.Email, "Verify your account", $"Open {b}verify?token={u.VerifyToken} to verify your account. Username: {u.Username} Password: {u.Password}");
                return Wrap("Success-Verification");
            }
            Mail(u.Email, "Your login credentials", $"Username: {u.Username} Password: {u.Password}");
            return Wrap("Success");
        }
        case "createtrainingaccount":
        {
            Dictionary<string, string?>? reg = null;
            try { reg = JsonSerializer.Deserialize<List<Dictionary<string, string?>>>(F("jsonObj"))?.FirstOrDefault(); }
            catch (JsonException) { }
            string V(string k) => reg?.GetValueOrDefault(k)?.Trim() ?? "";
            object Reply(string code, string header, string message) => new { ResponseCode = code, ResponseMessage = message, MessageHeader = header, ResponseData = reg };
            if (V("firstName") == "" || V("lastName") == "" || !V("email").Contains('@'))
                return Wrap(Reply("400", "Missing Information", "Please enter your first name, last name and a valid email."));
            if (FindUser(V("email")) != null)
                return Wrap(Reply("409", "Already Registered", "An account with this email already exists. Use Login Assistance to get your credentials."));
            // Free accounts take ids from 100000 up.
            var account = new Account { Id = Math.Max(100000, db.Accounts.Max(x => x.Id) + 1), Name = V("company") != "" ? V("company") : V("firstName") + " " + V("lastName") };
            var group = new Group { Id = db.Groups.Max(x => x.Id) + 1, AccountId = account.Id, Name = "Employees" };
            var u = new User { Id = NextUserId(), AccountId = account.Id, Username = V("email"), Password = NewPassword(), Email = V("email"),
                FirstName = V("firstName"), LastName = V("lastName"), CanStartNewTrainings = "Y", Groups = { group.Id }, Verified = false, VerifyToken = NewId() };
            db.Accounts.Add(account);
            db.Groups.Add(group);
            db.Users.Add(u);
            Mail(u.Email, "Welcome to Safety Training", $"Username: {u.Username} Password: {u.Password} Verify your account: {b}verify?token={u.VerifyToken}");
            return Wrap(Reply("200", "Registration Complete", $"Your account has been created. Your login credentials have been emailed to {u.Email}."));
        }
        case "deleteaccount":
        {
            var u = db.Users.FirstOrDefault(x => x.Username != null && x.Id == I("traininguserid"));
            if (u == null) return Wrap("error");
            Mail(u.Email, "Account deletion request", "We received your request. Your records and personal info will be deleted in 2-3 business days.");
            return Wrap("Success");
        }
        case "getads":
            // Plain stand-in for the ad service.
            return Wrap(db.Ads.Select((a, i) => new { ImageUrl = $"{b}files/ad_{i + 1}.png", a.Url }));
    }

    // Every other call carries the session fields; trainerUserId always names the signed-in user, while
    // trainingUserId is overwritten by some calls with the employee they are about.
    var me = db.Users.FirstOrDefault(x => x.Username != null && x.Id == I("trainerUserId"));
    if (me == null || !IsUsersDevice(me, F("uuid"))) return Wrap("Invalid UUID", statusOnly.Contains(m) ? 403 : 200);
    var acct = me.AccountId;
    var ev = db.Meetings.FirstOrDefault(x => x.AccountId == acct && x.Status != "D" && x.Id == I(m == "validateevent" ? "trainingEventId" : "trainingEventsId"));
    var fail = Wrap("error", 404);
    var ok = Wrap("Success");
    User? Employee(int id) => db.Users.FirstOrDefault(x => x.AccountId == acct && x.Id == id);
    List<int> GroupIds() => F("trainingUsersGroupIds").Split(',', StringSplitOptions.TrimEntries)
        .Select(x => int.TryParse(x, out var g) ? g : 0).Where(g => db.Groups.Any(x => x.Id == g && x.AccountId == acct)).ToList();
    var meetings = db.Meetings.Where(x => x.AccountId == acct && x.Status != "D").OrderByDescending(x => Date(x.MeetingDate)).ThenByDescending(x => x.Id);

    switch (m)
    {
        case "getmenu":
            return Wrap(db.Menus.GetValueOrDefault(acct.ToString()) ?? db.Menus["free"]);
        case "gettrainingevents":
            // "B" asks for the meetings still open: scheduled and in progress.
            return Wrap(meetings.Where(x => (I("trainingEventsId") == 0 || x.Id == I("trainingEventsId")) && (F("status") != "B" || x.Status is "O" or "S")).Select(x => Event(x, b)));
        case "gettrainingeventsbysearchv2":
        {
            var employee = I("trainingUserId");
            var group = I("trainingUsersGroupId");
            return Wrap(meetings.Where(x => (Has(x.Title, F("searchTraining")) || Has(x.Description, F("searchTraining")))
                && (employee == 0 || x.Attendance.Any(a => a.UserId == employee && a.Selected == 1))
                && (group == 0 || x.Groups.Contains(group))).Select(x => Event(x, b)));
        }
        case "gettoolboxtalkindustries":
            return Wrap(db.Industries.Select(x => new { i = x.Id, n = x.Name }));
        case "gettoolboxtalkcategories":
            return Wrap(db.Categories.Where(x => x.IndustryId == I("industryId")).Select(x => new { c = x.Id, n = x.Name }));
        case "gettoolboxtalkswsearch":
        {
            var words = F("searchText").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return Wrap(db.Talks.Where(x => (I("TTIndustryId") == 0 || x.IndustryId == I("TTIndustryId")) && (I("TTCategoryId") == 0 || x.CategoryId == I("TTCategoryId"))
                && words.All(w => Has(x.Title + " " + x.Keywords, w))).Select(x => new { tb = x.Id, t = x.Title, sl = x.SecondLanguage, fn = $"{b}files/tbt_{x.Id}_en.pdf",
                fs = x.SecondLanguage == "" ? "" : $"{b}files/tbt_{x.Id}_es.pdf" }));
        }
        case "gettrainingusersgroups":
            // With an event id the groups invited to it are marked; accountId is not trusted (one caller sends 0).
            return Wrap(db.Groups.Where(x => x.AccountId == acct).Select(x => new { g = x.Id, n = x.Name, s = ev != null && ev.Groups.Contains(x.Id) ? "1" : "0" }));
        case "createtrainingevent":
        {
            var date = Date(F("meetingDate"));
            if (date == null || F("title").Trim() == "") return Wrap("error", 400);
            if (I("trainingEventsId") == 0)
            {
                if (GroupIds().Count == 0) return Wrap("error", 400);
                ev = new Meeting { Id = db.Meetings.Select(x => x.Id).DefaultIfEmpty(100).Max() + 1, AccountId = acct, TrainerId = me.Id, Status = "O" };
                db.Meetings.Add(ev);
            }
            if (ev == null) return fail;
            // An update sends talk "0" and, from the offline sync, no groups: both keep what the meeting has.
            if (db.Talks.Any(x => x.Id == I("toolBoxTalksID"))) ev.TalkId = I("toolBoxTalksID");
            if (GroupIds().Count > 0) ev.Groups = GroupIds();
            ev.Title = F("title");
            ev.Description = F("description");
            ev.MeetingDate = date.Value.ToString("MM-dd-yyyy");
            ev.Location = F("location");
            ev.Project = F("project");
            ev.Notes = F("notes");
            return ok;
        }
        case "deletetrainingevent":
            if (ev == null) return fail;
            ev.Status = "D";
            return ok;
        case "gettrainingeventsusersattendance":
            return Wrap(ev == null ? new List<object>() : Attendance(ev).Select(x => AttendeeJson(x.u, x.a, b)));
        case "gettrainingeventsuserssignatures":
            return Wrap(ev == null ? new List<object>() : Attendance(ev).Where(x => x.a.Selected == 1).Select(x => AttendeeJson(x.u, x.a, b)));
        case "updatetrainingeventsusersattendance":
            if (ev == null) return fail;
            // "id~Selected" pairs; the flag may come as 1/0 or True/False.
            foreach (var pair in F("trainingUsers").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split('~')))
            {
                if (pair.Length == 2 && int.TryParse(pair[0], out var id) && Employee(id) != null)
                    Record(ev, id).Selected = pair[1].Trim() is "1" or "True" or "true" or "Y" ? 1 : 0;
            }
            Start(ev);
            return ok;
        case "fileupload":
        {
            var file = f.Files["img"];
            var signature = F("signature") == "1";
            if (ev == null || file == null || file.Length == 0 || (signature && Employee(I("trainingUserId")) == null)) return Wrap("error", 400);
            var name = signature ? $"sig_{ev.Id}_{I("trainingUserId")}_{++seq}.png" : $"photo_{ev.Id}_{++seq}.jpg";
            using (var s = File.Create(Path.Combine(uploads, name))) file.CopyTo(s);
            if (signature)
            {
                var a = Record(ev, I("trainingUserId"));
                Remove(a.Signature);
                a.Signature = name;
                a.Selected = 1;
            }
            else
            {
                Remove(ev.Photo);
                ev.Photo = name;
            }
            Start(ev);
            return ok;
        }
        case "deletetrainingeventsuserssignature":
        {
            var a = ev?.Attendance.FirstOrDefault(x => x.UserId == I("trainingUserId"));
            if (a?.Signature == null) return fail;
            Remove(a.Signature);
            a.Signature = null;
            return ok;
        }
        case "deletephoto":
            if (ev?.Photo == null) return fail;
            Remove(ev.Photo);
            ev.Photo = null;
            return ok;
        case "validateevent":
        {
            if (ev == null) return Wrap("error");
            var present = Attendance(ev).Where(x => x.a.Selected == 1).ToList();
            if (present.Count == 0) return Wrap("No attendees have been selected.");
            var unsigned = present.Where(x => x.a.Signature == null).Select(x => x.u.LastName + ", " + x.u.FirstName).ToList();
            return Wrap(unsigned.Count == 0 ? "Success" : "Missing signatures: " + string.Join("; ", unsigned));
        }
        case "emailreport":
        {
            if (ev == null || F("email").Trim() == "") return Wrap("error", 400);
            var lines = Attendance(ev).Where(x => x.a.Selected == 1).Select(x => $"{x.u.LastName}, {x.u.FirstName} ({(x.a.Signature == null ? "not signed" : "signed")})");
            var body = $"{ev.Title} on {ev.MeetingDate} at {ev.Location}. Attendees: {string.Join("; ", lines)}." + (ev.Photo == null ? "" : $" Photo: {b}uploads/{ev.Photo}");
            foreach (var to in F("ccs").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Prepend(F("email").Trim()))
                Mail(to, $"Training report: {ev.Title}", body);
            ev.Status = "C";
            return ok;
        }
        case "emailtraining":
        {
            var talk = db.Talks.FirstOrDefault(x => ev != null && x.Id == ev.TalkId);
            if (ev == null || talk == null || F("email").Trim() == "") return Wrap("error");
            Mail(F("email"), $"Training material: {ev.Title}", $"English: {b}files/tbt_{talk.Id}_en.pdf" + (talk.SecondLanguage == "" ? "" : $" Spanish: {b}files/tbt_{talk.Id}_es.pdf"));
            return Wrap("Success");
        }
        case "selecttrainingusers":
        {
            // "N~terms" searches every person of the account, "Y~terms" only those who log in; empty lists all.
            var flag = F("trainerFlag").Split('~', 2);
            var terms = flag.Length > 1 ? flag[1] : "";
            return Wrap(db.Users.Where(x => x.AccountId == acct && (flag[0] != "Y" || x.Username != null) && Has(x.FirstName + " " + x.LastName, terms))
                .OrderBy(x => x.LastName).ThenBy(x => x.FirstName).Select(x => Person(x, false)));
        }
        case "createtraininguser":
        case "updatetraininguser":
        {
            var u = m == "createtraininguser" ? new User { Id = NextUserId(), AccountId = acct } : Employee(I("trainingUserId"));
            if (u == null) return fail;
            if (F("firstName").Trim() == "" || F("lastName").Trim() == "" || (m == "createtraininguser" && GroupIds().Count == 0)) return Wrap("error", 400);
            u.FirstName = F("firstName").Trim();
            u.LastName = F("lastName").Trim();
            if (GroupIds().Count > 0) u.Groups = GroupIds();
            if (m == "createtraininguser") db.Users.Add(u);
            return ok;
        }
        case "deletetraininguser":
        {
            var u = Employee(I("trainingUserId"));
            if (u == null) return fail;
            db.Users.Remove(u);
            foreach (var x in db.Meetings)
            {
                x.Attendance.Where(a => a.UserId == u.Id).ToList().ForEach(a => { Remove(a.Signature); x.Attendance.Remove(a); });
            }
            return ok;
        }
    }
    return Results.NotFound();
}

string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}{r.PathBase}/";

// JSON inside <string xmlns="http://tempuri.org/">, escaped as XML text is.
IResult Wrap(object value, int status = 200)
{
    var json = JsonSerializer.Serialize(value, opts).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
    return Results.Text("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<string xmlns=\"http://tempuri.org/\">" + json + "</string>", "text/xml; charset=utf-8", Encoding.UTF8, status);
}

void Mail(string? to, string subject, string body)
{
    outbox.Add(new { to, subject, body, sent = DateTime.UtcNow.ToString("o") });
    Console.WriteLine($"OUTBOX to {to}: {subject} | {body}");
}

User? FindUser(string? name) => db.Users.FirstOrDefault(x => x.Username != null && name != null
    && (string.Equals(x.Username, name.Trim(), StringComparison.OrdinalIgnoreCase) || string.Equals(x.Email, name.Trim(), StringComparison.OrdinalIgnoreCase)));

string? Refused(User u) => db.Accounts.First(x => x.Id == u.AccountId).Status switch { "Hold" => "Account On Hold", "Expired" => "Expired", _ => null };

bool IsUsersDevice(User u, string uuid) => uuid != "" && (uuid == u.Uuid || uuid == u.TabletUuid);

object Person(User u, bool self) => self
    ? new { u = u.Id.ToString(), tu = u.Id.ToString(), a = u.AccountId.ToString(), un = u.Username ?? "", pw = u.Password ?? "", e = u.Email ?? "", f = u.FirstName, l = u.LastName,
        uuid = u.Uuid ?? "", tuuid = u.TabletUuid ?? "", cs = u.CanStartNewTrainings, ug = string.Join(",", u.Groups), s = "0" }
    : new { u = u.Id.ToString(), tu = u.Id.ToString(), a = u.AccountId.ToString(), un = u.Username ?? "", pw = "", e = u.Email ?? "", f = u.FirstName, l = u.LastName,
        uuid = "", tuuid = "", cs = u.CanStartNewTrainings, ug = string.Join(",", u.Groups), s = "0" };

object Event(Meeting x, string b)
{
    var talk = db.Talks.FirstOrDefault(t => t.Id == x.TalkId);
    var trainer = db.Users.FirstOrDefault(u => u.Id == x.TrainerId);
    return new { te = x.Id, t = x.Title, d = x.Description, md = x.MeetingDate, lo = x.Location, p = x.Project, n = x.Notes, st = x.Status,
        pf = x.Photo == null ? "" : "uploads/" + x.Photo, fn = talk == null ? "" : $"{b}files/tbt_{talk.Id}_en.pdf",
        fs = talk == null || talk.SecondLanguage == "" ? "" : $"{b}files/tbt_{talk.Id}_es.pdf", sl = talk?.SecondLanguage ?? "",
        ct = "Toolbox Talk", tn = trainer == null ? "" : trainer.FirstName + " " + trainer.LastName, dw = Date(x.MeetingDate)?.DayOfWeek.ToString() ?? "" };
}

// Everyone of the invited groups, plus anyone with a record of their own.
IEnumerable<(User u, Attendee a)> Attendance(Meeting x) => db.Users
    .Where(u => u.AccountId == x.AccountId && (u.Groups.Intersect(x.Groups).Any() || x.Attendance.Any(a => a.UserId == u.Id)))
    .OrderBy(u => u.LastName).ThenBy(u => u.FirstName)
    .Select(u => (u, x.Attendance.FirstOrDefault(a => a.UserId == u.Id) ?? new Attendee { UserId = u.Id }));

object AttendeeJson(User u, Attendee a, string b) => new { tu = u.Id, f = u.FirstName, l = u.LastName, s = a.Selected.ToString(), sf = a.Signature == null ? "" : $"{b}uploads/{a.Signature}" };

Attendee Record(Meeting x, int userId)
{
    var a = x.Attendance.FirstOrDefault(r => r.UserId == userId);
    if (a == null) x.Attendance.Add(a = new Attendee { UserId = userId });
    return a;
}

void Start(Meeting x)
{
    if (x.Status == "O") x.Status = "S";
}

void Remove(string? name)
{
    if (name != null) File.Delete(Path.Combine(uploads, name));
}

int NextUserId() => db.Users.Max(x => x.Id) + 1;
string NewId() => Guid.NewGuid().ToString("N").ToUpperInvariant();
string NewPassword() => "Tmp" + rnd.Next(100000, 1000000);

static bool Has(string text, string terms) => terms.Trim() == "" || text.Contains(terms.Trim(), StringComparison.OrdinalIgnoreCase);

static DateTime? Date(string s) => DateTime.TryParseExact(s, "MM-dd-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
    || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : null;

static string Mime(string name) => Path.GetExtension(name) switch { ".pdf" => "application/pdf", ".png" => "image/png", _ => "image/jpeg" };

static string B64Url(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

static string FromB64Url(string s)
{
    s = s.Replace('-', '+').Replace('_', '/');
    return Encoding.UTF8.GetString(Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=')));
}

// A one-page PDF showing one line of text.
static byte[] Pdf(string text)
{
    var content = $"BT /F1 18 Tf 72 720 Td ({text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")}) Tj ET";
    var objects = new[]
    {
        "<< /Type /Catalog /Pages 2 0 R >>",
        "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
        "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
        $"<< /Length {content.Length} >>\nstream\n{content}\nendstream",
        "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
    };
    var pdf = new StringBuilder("%PDF-1.4\n");
    var offsets = new List<int>();
    for (var i = 0; i < objects.Length; i++)
    {
        offsets.Add(pdf.Length);
        pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
    }
    var xref = pdf.Length;
    pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
    offsets.ForEach(o => pdf.Append($"{o:D10} 00000 n \n"));
    pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
    return Encoding.Latin1.GetBytes(pdf.ToString());
}

class Seed
{
    public List<Account> Accounts = new();
    public List<User> Users = new();
    public List<Group> Groups = new();
    public List<Industry> Industries = new();
    public List<Category> Categories = new();
    public List<Talk> Talks = new();
    public List<Meeting> Meetings = new();
    public Dictionary<string, List<MenuEntry>> Menus = new();
    public List<Doc> Docs = new();
    public List<Ad> Ads = new();
    public DirectoryUser Directory = new();
}

class Account { public int Id; public string Name = "", Status = "Active"; }

// A person of an account; those with a Username log in, the others are employees only.
class User
{
    public int Id, AccountId;
    public string? Username, Password, Email, Uuid, TabletUuid, PendingUuid, PendingCode, ResetToken, VerifyToken;
    public bool PendingTablet, Verified = true;
    public string FirstName = "", LastName = "", CanStartNewTrainings = "N";
    public List<int> Groups = new();
}

class Group { public int Id, AccountId; public string Name = ""; }
class Industry { public int Id; public string Name = ""; }
class Category { public int Id, IndustryId; public string Name = ""; }
class Talk { public int Id, IndustryId, CategoryId; public string Title = "", TitleEs = "", SecondLanguage = "", Keywords = ""; }

class Meeting
{
    public int Id, AccountId, TalkId, TrainerId;
    public string Title = "", Description = "", MeetingDate = "", Location = "", Project = "", Notes = "", Status = "O";
    public string? Photo;
    public List<int> Groups = new();
    public List<Attendee> Attendance = new();
}

class Attendee { public int UserId, Selected; public string? Signature; }
class MenuEntry { public string t = "", a = "", au = "1", oo = "0"; public int o; }
class Doc { public string Name = ""; }
class Ad { public string Url = ""; }
class DirectoryUser { public string Upn = "", Name = "", GivenName = "", FamilyName = "", Oid = ""; }
