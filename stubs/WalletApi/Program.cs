// Stand-in for the wallet backend, serving retailers.json. Tokens live in memory: a restart expires them.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

var retailers = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "retailers.json"))).AsArray();
var tokens = new ConcurrentDictionary<string, JsonNode>();
var app = WebApplication.Create(args);

app.MapPost("/api/login.ashx", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    string login = form["login"], password = form["password"];
    if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(password))
        return Results.Json(new { ok = false, error = "Login and password are both required." });
    var retailer = retailers.FirstOrDefault(r => (string)r["login"] == login && (string)r["password"] == password);
    if (retailer == null) return Results.Json(new { ok = false, error = "Wrong login or password." }, statusCode: 401);
    var token = Guid.NewGuid().ToString("N");
    tokens[token] = retailer;
    return Results.Json(new { ok = true, token });
});

JsonNode SignedIn(HttpRequest request) => tokens.GetValueOrDefault(request.Headers.Authorization.ToString().Split(' ').Last());
IResult Expired() => Results.Json(new { ok = false, error = "Session expired. Please sign in again." }, statusCode: 401);

app.MapGet("/api/me.ashx", (HttpRequest request) =>
{
    if (SignedIn(request)?.DeepClone() is not JsonObject user) return Expired();
    foreach (var key in new[] { "login", "password", "services" }) user.Remove(key);
    return Results.Json(new { ok = true, user });
});

app.MapGet("/api/services.ashx", (HttpRequest request) =>
    SignedIn(request) is JsonNode retailer ? Results.Json(new { ok = true, services = retailer["services"] }) : Expired());

app.Run();
