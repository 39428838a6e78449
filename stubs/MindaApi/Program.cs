// Stand-in of the MINDA web API and its sign-in (STS) server for local runs and tests: the endpoints MindaMobileAPIService and OAuth2Client call.
// Start: dotnet run --project stubs/MindaApi -- --port 5123 [--seed stubs/MindaApi/seed.json]  (or --urls http://127.0.0.1:PORT; no port: a free one)
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using MindaApi;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
if (builder.Configuration["port"] is { } port)
    builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
else if (builder.Configuration["urls"] is null)
    builder.WebHost.UseUrls("http://127.0.0.1:0");
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);

var store = new Store(SeedPath(builder.Configuration["seed"]));
var app = builder.Build();

// Every endpoint but the token one needs a bearer token the token endpoint issued.
app.Use(async (ctx, next) =>
{
    if (!ctx.Request.Path.StartsWithSegments("/oauth/token", StringComparison.OrdinalIgnoreCase))
    {
        var header = ctx.Request.Headers.Authorization.ToString();
        var user = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? store.UserForToken(Uri.UnescapeDataString(header[7..].Trim())) : null;
        if (user == null)
        {
            ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return;
        }
        ctx.Items["user"] = user;
    }
    try
    {
        await next();
    }
    catch (JsonException) when (!ctx.Response.HasStarted)
    {
        ctx.Response.StatusCode = StatusCodes.Status400BadRequest;
        await ctx.Response.WriteAsync("The request body is not valid JSON.");
    }
});

const string MobileV3 = "/services/itoperations.mobile/v3/herds/{bp}";
const string MobileV4 = "/services/itoperations.mobile/v4/herds/{bp}";
const string Events = "/services/eventprocessing/v0/herds/{bp}/events";

#region Sign in, herds and reference data

app.MapPost("/oauth/token", async (HttpRequest req) =>
{
    var form = req.HasFormContentType ? await req.ReadFormAsync() : null;
    var session = form?["grant_type"].ToString() switch
    {
        "password" => store.SignIn(form["username"], form["password"]),
        "refresh_token" => store.Refresh(form["refresh_token"]),
        _ => null,
    };
    return session != null
        ? Results.Json(session)
        : Results.Json(new JsonObject { ["error"] = "invalid_grant", ["error_description"] = "The user name and password, or the refresh token, are not valid." }, statusCode: 400);
});

app.MapGet("/services/ITOperations.Mobile/v2/permissions", (HttpContext ctx) =>
    store.Permissions(UserOf(ctx)) is { } permissions ? Results.Json(permissions) : Results.NoContent());

app.MapGet(MobileV3 + "/groupsdetails", (HttpContext ctx, string bp) =>
    Herd(ctx, bp, null, h => Results.Json(new JsonObject { ["AnimalSets"] = store.All(h.Groups) })));

app.MapGet(MobileV3 + "/naitdetails", (HttpContext ctx, string bp) =>
    Herd(ctx, bp, null, h => Results.Json(h.NaitDetails)));

app.MapGet(MobileV3 + "/availableidentifiers", (HttpContext ctx, string bp) =>
    Herd(ctx, bp, null, h => Locked(() => Results.Json(new JsonObject { ["AvailableEids"] = Store.Clone(h.AvailableEids) }))));

app.MapGet(MobileV4 + "/animals", (HttpContext ctx, string bp, int? afterKey, int? count) =>
    Herd(ctx, bp, null, h => Results.Json(store.AnimalsPage(h, afterKey ?? 0, count ?? 500))));

app.MapGet("/services/animalcompliance/v0/CurrentNaitOnlyAnimals/{bp}", (HttpContext ctx, string bp) =>
    Herd(ctx, bp, null, h => Locked(() => Results.Json(Store.Clone(h.NaitOnlyAnimals)))));

app.MapGet("/services/pasture/v0/paddocks/{farmId:int}", (HttpContext ctx, int farmId) =>
    store.Paddocks(UserOf(ctx), farmId) is { } paddocks ? Results.Json(paddocks) : Results.NoContent());

app.MapPut("/Services/pasture/v0/event/pasturecover", async Task<IResult> (HttpContext ctx) =>
    Reply(store.PutPastureCover(UserOf(ctx), (await Body(ctx)) as JsonObject ?? new JsonObject())));

app.MapGet("/Services/Treatment/v1/products", () =>
    Results.Json(new JsonObject { ["ProductTypes"] = Store.Clone(Store.Objects(store.Reference["products"])) }));

app.MapGet("/Services/Treatment/v1/conditions", () =>
    Results.Json(new JsonObject { ["ConditionTypes"] = Store.Clone(Store.Objects(store.Reference["conditions"])) }));

app.MapGet("/Services/animalgroupmembership/v0/removalreasons/{species}", (string species) =>
    Results.Json(new JsonObject
    {
        ["SpeciesCode"] = species,
        ["FateCauseAndFateCodes"] = Store.Clone(Store.Objects(store.Reference["removalReasons"]?[species])),
    }));

app.MapGet("/Services/AnimalCompliance/v0/NaitEventConstants/{name}", (string name) =>
    store.Reference["naitConstants"]?[name] is JsonArray constants ? Results.Json(constants.DeepClone()) : Results.NotFound());

app.MapGet("/services/itoperations.mobile/v4/animalnotecategories", () =>
    Results.Json(Store.Clone(Store.Objects(store.Reference["animalNoteCategories"]))));

app.MapPost("/services/itoperations.mobile/v5/notifications", async Task<IResult> (HttpContext ctx) =>
    (await Body(ctx)) is JsonArray requests ? Results.Json(store.Notifications(UserOf(ctx), requests)) : Results.BadRequest());

#endregion

#region Groups, checklists, notes, temporary tags, herd audits

app.MapPut(MobileV3 + "/groups", async (HttpContext ctx, string bp, bool? resolveName) =>
{
    var body = await Body(ctx);
    return Herd(ctx, bp, "Record", h => body is JsonObject group
        ? Results.Json(store.PutGroup(UserOf(ctx), h, group, resolveName ?? false))
        : Results.BadRequest());
});

app.MapGet(MobileV4 + "/checklists", (HttpContext ctx, string bp) =>
    Herd(ctx, bp, null, h => Results.Json(store.All(h.Checklists))));

app.MapPut(MobileV4 + "/checklists", async (HttpContext ctx, string bp) =>
{
    var body = await Body(ctx);
    return Herd(ctx, bp, "Record", h => Results.StatusCode(store.PutAll(h.Checklists, body)));
});

app.MapGet(MobileV4 + "/animalnotes", (HttpContext ctx, string bp) =>
    Herd(ctx, bp, null, h => Results.Json(store.All(h.Notes))));

app.MapPut(MobileV4 + "/animalnotes", async (HttpContext ctx, string bp) =>
{
    var body = await Body(ctx);
    return Herd(ctx, bp, "Record", h => Results.StatusCode(store.PutAll(h.Notes, body)));
});

app.MapDelete(MobileV4 + "/animalnotes", async (HttpContext ctx, string bp) =>
{
    var body = await Body(ctx);
    return Herd(ctx, bp, "Record", h =>
    {
        if (!Guid.TryParse((string)body?["Id"], out var id))
            return Results.BadRequest();
        store.Remove(h.Notes, [id]);
        return Results.NoContent();
    });
});

app.MapGet(MobileV4 + "/temptags", (HttpContext ctx, string bp) =>
    Herd(ctx, bp, null, h => Results.Json(store.All(h.TempTags))));

app.MapPut(MobileV4 + "/temptags", async (HttpContext ctx, string bp) =>
{
    var body = await Body(ctx);
    return Herd(ctx, bp, "Record", h => Results.StatusCode(store.PutAll(h.TempTags, body)));
});

app.MapDelete(MobileV4 + "/temptags", async (HttpContext ctx, string bp) =>
{
    var ids = Ids(await Body(ctx));
    return Herd(ctx, bp, "Record", h =>
    {
        if (ids == null)
            return Results.BadRequest();
        store.Remove(h.TempTags, ids);
        return Results.NoContent();
    });
});

app.MapPut(MobileV4 + "/herdaudits", async (HttpContext ctx, string bp) =>
{
    var body = await Body(ctx);
    return Herd(ctx, bp, "Record", h => Results.StatusCode(store.PutAll(h.Audits, body)));
});

#endregion

#region Events, the holding pen and recent activity

// A list of new events, or one event by its id (with a version when it edits a holding-pen event).
foreach (var prefix in new[] { Events, "/services/itoperations.mobile/v0/eventprocessing/herds/{bp}/events", MobileV4 + "/animalCompliance" })
{
    app.MapPut(prefix + "/{kind}", async (HttpContext ctx, string bp, string kind) =>
    {
        var body = await Body(ctx);
        return Store.IsEventKind(kind) ? Herd(ctx, bp, "Record", h => Reply(store.PutEvents(UserOf(ctx), h, kind, body))) : Results.NotFound();
    });
    app.MapPut(prefix + "/{kind}/{id:guid}", async (HttpContext ctx, string bp, string kind, Guid id) =>
    {
        var body = await Body(ctx);
        if (!Store.IsEventKind(kind))
            return Results.NotFound();
        return Herd(ctx, bp, "Record", h => body is JsonObject e ? Reply(store.PutEvent(UserOf(ctx), h, kind, id, e)) : Results.BadRequest());
    });
}

app.MapPut(Events + "/approvals", async (HttpContext ctx, string bp) =>
{
    var ids = Ids(await Body(ctx));
    return Herd(ctx, bp, "Edit", h => ids == null ? Results.BadRequest() : Reply(store.Approve(UserOf(ctx), h, ids)));
});

app.MapDelete(Events + "/delete", async (HttpContext ctx, string bp) =>
{
    var ids = Ids(await Body(ctx));
    return Herd(ctx, bp, "Edit", h => ids == null ? Results.BadRequest() : Reply(store.Delete(UserOf(ctx), h, ids)));
});

app.MapPost("/services/ITOperations.Mobile/v5/herds/{bp}/events", async (HttpContext ctx, string bp) =>
{
    var known = await Body(ctx) as JsonObject;
    return Herd(ctx, bp, null, h => Results.Json(store.HoldingPen(h, known)));
});

app.MapGet("/Services/ITOperations.EventProcessing/v0/pendingevents/{bp}", (HttpContext ctx, string bp) =>
    Herd(ctx, bp, null, h => store.PendingCounts(h) is { } counts ? Results.Json(counts) : Results.NoContent()));

app.MapGet(MobileV4 + "/activities", (HttpContext ctx, string bp, int? startRowId, DateTimeOffset? startDateTime) =>
    Herd(ctx, bp, null, h => Results.Json(store.Activities(h, startRowId, startDateTime))));

app.MapPost(MobileV4 + "/activities/eventData", async (HttpContext ctx, string bp) =>
{
    var ids = Ids(await Body(ctx));
    return Herd(ctx, bp, null, h => ids == null ? Results.BadRequest() : Results.Json(store.ActivityEvents(h, ids)));
});

app.MapGet("/services/mindaweb/v0/herds/{bp}/Activities/users", (HttpContext ctx, string bp, DateTimeOffset? dateFrom) =>
    Herd(ctx, bp, null, h => Results.Json(store.ActivityUsers(h, dateFrom))));

app.MapPost("/services/animalidentity/v1/animalsmanagnumbydate", async Task<IResult> (HttpContext ctx) =>
    (await Body(ctx)) is JsonArray animals ? Results.Json(store.HistoricAnimals(UserOf(ctx), animals)) : Results.BadRequest());

#endregion

await app.StartAsync();
Console.WriteLine("MINDA API stand-in listening on " + string.Join(", ", app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses));
await app.WaitForShutdownAsync();

User UserOf(HttpContext ctx) => (User)ctx.Items["user"];

IResult Herd(HttpContext ctx, string bp, string need, Func<Herd, IResult> serve)
{
    var status = store.Access(UserOf(ctx), bp, need, out var herd);
    return status == 200 ? serve(herd) : Results.StatusCode(status);
}

IResult Locked(Func<IResult> serve)
{
    lock (store.Gate)
        return serve();
}

IResult Reply((int Status, string Message) result) =>
    result.Message == null ? Results.StatusCode(result.Status) : Results.Text(result.Message, "text/plain", statusCode: result.Status);

// dotnet run starts in the project folder: a relative seed path is looked up from there and its parents.
static string SeedPath(string given)
{
    if (given == null)
        return Path.Combine(AppContext.BaseDirectory, "seed.json");
    for (var dir = Directory.GetCurrentDirectory(); dir != null && !Path.IsPathRooted(given); dir = Path.GetDirectoryName(dir))
        if (File.Exists(Path.Combine(dir, given)))
            return Path.Combine(dir, given);
    return given;
}

static async Task<JsonNode> Body(HttpContext ctx)
{
    using var reader = new StreamReader(ctx.Request.Body);
    var text = await reader.ReadToEndAsync();
    return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text, Store.Options);
}

static List<Guid> Ids(JsonNode body) =>
    body is JsonArray list && list.All(x => Guid.TryParse(x?.ToString(), out _)) ? list.Select(x => Guid.Parse(x.ToString())).ToList() : null;
