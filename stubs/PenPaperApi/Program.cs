// Stand-in for the PHP service behind Api.Base (http://localhost/api), which is not in this
// repository: users.php, characters.php, campaigns.php and notes.php as the windows call them.
// Its state lives in memory and is gone when it stops. Every reply is a JSON object; a failure is
// {"ok":false,"error":"..."}.
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] is null) builder.WebHost.UseUrls("http://localhost:80");
var app = builder.Build();

var users = new List<User>();
var characters = new List<Character>();
var campaigns = new List<Campaign>();
var notes = new List<Note>();
var lastId = 0;
var gate = new object();

app.Map("/api/{file}", async (HttpContext ctx, string file) =>
{
    var query = ctx.Request.Query;
    var action = $"{ctx.Request.Method} {file}?{query["action"]}";
    var body = new JsonObjectReader(default);
    if (HttpMethods.IsPost(ctx.Request.Method))
    {
        try { body = new((await JsonDocument.ParseAsync(ctx.Request.Body)).RootElement); }
        catch (JsonException) { return Fail("Ungültiger JSON-Body"); }
    }
    lock (gate) return Handle(action, query, body);
});

app.Run();

IResult Handle(string action, IQueryCollection query, JsonObjectReader body)
{
    switch (action)
    {
        case "POST users.php?register":
        {
            var name = body.String("benutzername").Trim();
            var password = body.String("passwort");
            if (name.Length == 0 || password.Length == 0) return Fail("Benutzername und Passwort nötig");
            if (users.Any(u => SameName(u.Name, name))) return Fail("Benutzername ist vergeben");
            users.Add(new User(++lastId, name, password));
            return Ok(new { ok = true });
        }
        case "POST users.php?login":
        {
            var user = users.FirstOrDefault(u => SameName(u.Name, body.String("username").Trim()));
            if (user is null || user.Password != body.String("password")) return Fail("Benutzername oder Passwort falsch");
            return Ok(new { ok = true, user_id = user.Id, username = user.Name });
        }
        case "GET characters.php?list":
        {
            int? campaignId = int.TryParse(query["campaign_id"], out var c) ? c : null;
            var items = characters.Select(ch => campaignId is null
                ? (object)new { character_id = ch.Id, user_id = ch.UserId, username = ch.Username, name = ch.Name }
                : new { character_id = ch.Id, user_id = ch.UserId, username = ch.Username, name = ch.Name, assigned = ch.CampaignId == campaignId });
            return Ok(new { ok = true, items });
        }
        case "POST characters.php?create":
        {
            var name = body.String("name").Trim();
            if (name.Length == 0) return Fail("Charaktername fehlt");
            var character = new Character(++lastId, body.Int("user_id") ?? 0, body.String("username"), name);
            characters.Add(character);
            return Ok(new { ok = true, character_id = character.Id });
        }
        case "POST characters.php?delete":
        {
            string username = query["username"].ToString(), name = query["name"].ToString();
            var removed = characters.RemoveAll(ch => SameName(ch.Username, username) && ch.Name == name);
            return removed > 0 ? Ok(new { ok = true }) : Fail("Charakter nicht gefunden");
        }
        case "POST characters.php?assign":
        {
            var character = characters.FirstOrDefault(ch => ch.Id == body.Int("character_id"));
            if (character is null) return Fail("Charakter nicht gefunden");
            character.CampaignId = body.Int("campaign_id");
            return Ok(new { ok = true });
        }
        case "GET campaigns.php?list":
            return Ok(new { ok = true, items = campaigns.Select(c => new { campaign_id = c.Id, title = c.Title }) });
        case "POST campaigns.php?create":
        {
            var campaign = Create(body.String("username"), body.String("title"));
            return Ok(new { ok = true, campaign_id = campaign.Id });
        }
        case "POST campaigns.php?update":
        {
            var campaign = campaigns.FirstOrDefault(c => c.Id == body.Int("campaign_id"));
            if (campaign is null) return Fail("Kampagne nicht gefunden");
            campaign.Title = body.String("title");
            return Ok(new { ok = true });
        }
        case "POST campaigns.php?delete":
        {
            var removed = campaigns.RemoveAll(c => c.Id.ToString() == query["campaign_id"]);
            return removed > 0 ? Ok(new { ok = true }) : Fail("Kampagne nicht gefunden");
        }
        case "GET campaigns.php?get_for_owner":
        {
            var campaign = OwnedBy(query["owner_username"].ToString());
            return campaign is null ? Fail("Keine Kampagne für diesen Benutzer") : Ok(Details(campaign));
        }
        case "POST campaigns.php?ensure_for_owner":
        {
            var owner = body.String("owner_username");
            return Ok(Details(OwnedBy(owner) ?? Create(owner, "Meine Kampagne")));
        }
        case "POST campaigns.php?update_for_owner":
        {
            var owner = body.String("owner_username");
            var campaign = OwnedBy(owner) ?? Create(owner, "");
            campaign.Title = body.String("title");
            campaign.Description = body.String("description");
            return Ok(new { ok = true, campaign_id = campaign.Id });
        }
        case "GET notes.php?list":
        {
            var items = notes.Where(n => n.CampaignId.ToString() == query["campaign_id"]).Reverse()
                .Select(n => new { note_id = n.Id, campaign_id = n.CampaignId, author_id = n.AuthorId, text = n.Text });
            return Ok(new { ok = true, items });
        }
        case "POST notes.php?add":
        {
            var text = body.String("text").Trim();
            if (text.Length == 0) return Fail("Text darf nicht leer sein");
            var note = new Note(++lastId, body.Int("campaign_id") ?? 0, body.Int("author_id") ?? 0, text);
            notes.Add(note);
            return Ok(new { ok = true, note_id = note.Id });
        }
        default:
            return Fail("Unbekannte Datei oder Aktion: " + action);
    }
}

// Names are compared as the database would, without regard to case.
static bool SameName(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

// The oldest campaign of the owner, since the list keeps the order of creation.
Campaign? OwnedBy(string owner) => campaigns.FirstOrDefault(c => SameName(c.Owner, owner));

Campaign Create(string owner, string title)
{
    var campaign = new Campaign(++lastId, owner) { Title = title };
    campaigns.Add(campaign);
    return campaign;
}

static object Details(Campaign c) => new { ok = true, campaign_id = c.Id, title = c.Title, description = c.Description };
static IResult Ok(object reply) => Results.Json(reply);
static IResult Fail(string error) => Results.Json(new { ok = false, error });

record User(int Id, string Name, string Password);

record Character(int Id, int UserId, string Username, string Name)
{
    public int? CampaignId { get; set; }
}

record Campaign(int Id, string Owner)
{
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
}

record Note(int Id, int CampaignId, int AuthorId, string Text);

/// <summary>Reads the members of a request body; a missing or null member reads as "" or null.</summary>
readonly record struct JsonObjectReader(JsonElement Root)
{
    private JsonElement? Member(string name) =>
        Root.ValueKind == JsonValueKind.Object && Root.TryGetProperty(name, out var v) && v.ValueKind != JsonValueKind.Null ? v : null;

    public string String(string name) => Member(name)?.ToString() ?? "";
    public int? Int(string name) => Member(name) is { ValueKind: JsonValueKind.Number } v ? v.GetInt32() : null;
}
