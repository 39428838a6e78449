// Stand-in of the MINDA web API for local runs and tests: the seed farm and what the app uploads, kept in memory.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace MindaApi;

public sealed class User
{
    public int Id;
    public string Username, Password, Name;
    public Dictionary<string, HashSet<string>> Herds = new();
    public Dictionary<int, HashSet<string>> Farms = new();
}

public sealed class Herd
{
    public string Bp;
    public JsonObject Info, NaitDetails;
    public bool Locked;
    public SortedDictionary<int, JsonObject> Animals = new();
    public List<JsonObject> AvailableEids = new(), NaitOnlyAnimals = new();
    public Dictionary<Guid, JsonObject> Groups = new(), Checklists = new(), Notes = new(), TempTags = new(), Audits = new();
}

public enum EventState { Pending, Approved, Deleted }

public sealed class Event
{
    public Guid Id;
    public string Bp, Kind, Type;
    public int? AnimalKey;
    public DateTimeOffset Date, Recorded;
    public int Version = 1;
    public EventState State;
    public JsonObject Data;
    public User Source, LastEdited;
}

public sealed class Activity
{
    public int Id;
    public DateTimeOffset Date;
    public User User;
    public Event Event;
    public string SubmissionType;
}

public sealed class ManagementNumber
{
    public int Value;
    public string Bp;
    public DateTimeOffset Start;
    public DateTimeOffset? End;
}

public sealed class Store
{
    public static readonly JsonNodeOptions Options = new() { PropertyNameCaseInsensitive = true };
    const int TokenLifetimeSeconds = 3600;

    // Event endpoints by their last path segment, with the event type the holding pen reports.
    static readonly Dictionary<string, string> EventTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["calvings"] = "ITOperations.Calving.CalvingEvent",
        ["observednaturalmatings"] = "ITOperations.Mating.NaturalMatingEvent",
        ["diymatings"] = "ITOperations.Mating.DiyMatingEvent",
        ["heats"] = "ITOperations.Mating.HeatEvent",
        ["healthrecord"] = "ITOperations.Treatment.HealthRecordEvent",
        ["completehealthrecord"] = "ITOperations.Treatment.CompleteHealthRecordEvent",
        ["adddose"] = "ITOperations.Treatment.AddDoseEvent",
        ["givedose"] = "ITOperations.Treatment.GiveDoseEvent",
        ["pregnancydiagnosis"] = "ITOperations.Mating.PregnancyDiagnosisEvent",
        ["removeanimal"] = "ITOperations.AnimalGroupMembership.RemoveAnimalEvent",
        ["tag"] = "ITOperations.AnimalIdentity.TagEvent",
        ["bodyconditionscore"] = "ITOperations.Condition.BodyConditionScoreEvent",
        ["liveweight"] = "ITOperations.Condition.LiveWeightEvent",
        ["naitmovements"] = "ITOperations.AnimalCompliance.NaitMovementEvent",
        ["assigneid"] = "ITOperations.AnimalIdentity.AssignEid",
        ["dryoffs"] = "ITOperations.MilkProduction.DryOffEvent",
        ["naitonlyregistrationevent"] = "ITOperations.AnimalCompliance.NaitOnlyRegistrationEvent",
        ["naitonlyremoval"] = "ITOperations.AnimalCompliance.NaitOnlyRemovalEvent",
        ["naitonlyfeedercalf"] = "ITOperations.AnimalCompliance.NaitOnlyFeederCalfEvent",
    };

    public readonly object Gate = new();
    public readonly Dictionary<string, Herd> Herds = new();
    public readonly JsonObject Reference;
    readonly Dictionary<int, JsonObject> _farms = new();
    readonly List<JsonObject> _paddocks = new();
    readonly Dictionary<string, User> _users = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, (User User, DateTime Expiry)> _accessTokens = new();
    readonly Dictionary<string, User> _refreshTokens = new();
    readonly Dictionary<int, (string Bp, JsonObject Animal)> _allAnimals = new();
    readonly Dictionary<int, List<ManagementNumber>> _managementNumbers = new();
    readonly Dictionary<Guid, Event> _events = new();
    readonly List<Activity> _activities = new();
    int _nextRuleId = 1, _nextActivityId = 1;

    public Store(string seedPath)
    {
        var seed = JsonNode.Parse(File.ReadAllText(seedPath), Options).AsObject();
        Reference = seed["reference"].AsObject();
        foreach (var farm in Objects(seed["farms"]))
            _farms[Int(farm["Id"]).Value] = farm;
        _paddocks.AddRange(Objects(seed["paddocks"]));
        foreach (var u in Objects(seed["users"]))
        {
            var user = new User { Id = Int(u["id"]).Value, Username = (string)u["username"], Password = (string)u["password"], Name = (string)u["name"] };
            foreach (var (bp, accesses) in u["herds"].AsObject())
                user.Herds[bp] = accesses.AsArray().Select(a => (string)a).ToHashSet(StringComparer.OrdinalIgnoreCase);
            foreach (var (farmId, accesses) in u["farms"].AsObject())
                user.Farms[int.Parse(farmId)] = accesses.AsArray().Select(a => (string)a).ToHashSet(StringComparer.OrdinalIgnoreCase);
            _users[user.Username] = user;
        }
        foreach (var node in Objects(seed["herds"]))
        {
            var herd = new Herd { Bp = (string)node["AnimalGroupBPNumber"], Info = node, Locked = (bool?)node["locked"] ?? false, NaitDetails = node["naitDetails"].AsObject() };
            foreach (var animal in Objects(node["animals"]))
            {
                var key = Int(animal["AnimalKey"]).Value;
                herd.Animals[key] = animal;
                _allAnimals[key] = (herd.Bp, animal);
                if (Int(animal["ManagementNumber"]) is int number)
                    SetManagementNumber(key, herd.Bp, number, Date(animal["BirthDate"]) ?? DateTimeOffset.MinValue);
            }
            herd.AvailableEids.AddRange(Objects(node["availableEids"]));
            herd.NaitOnlyAnimals.AddRange(Objects(node["naitOnlyAnimals"]));
            foreach (var group in Objects(node["groups"]))
            {
                herd.Groups[Guid.Parse((string)group["Id"])] = group;
                _nextRuleId = Math.Max(_nextRuleId, (Int(group["RuleId"]) ?? 0) + 1);
            }
            foreach (var checklist in Objects(node["checklists"]))
                herd.Checklists[Guid.Parse((string)checklist["Id"])] = checklist;
            foreach (var note in Objects(node["animalNotes"]))
                herd.Notes[Guid.Parse((string)note["Id"])] = note;
            Herds[herd.Bp] = herd;
        }
    }

    #region Sign in

    public JsonObject SignIn(string username, string password)
    {
        lock (Gate)
            return _users.TryGetValue(username ?? "", out var user) && user.Password == password ? Issue(user) : null;
    }

    public JsonObject Refresh(string refreshToken)
    {
        lock (Gate)
            return refreshToken != null && _refreshTokens.Remove(refreshToken, out var user) ? Issue(user) : null;
    }

    public User UserForToken(string token)
    {
        lock (Gate)
            return token != null && _accessTokens.TryGetValue(token, out var t) && t.Expiry > DateTime.UtcNow ? t.User : null;
    }

    JsonObject Issue(User user)
    {
        var access = NewToken();
        var refresh = NewToken();
        _accessTokens[access] = (user, DateTime.UtcNow.AddSeconds(TokenLifetimeSeconds));
        _refreshTokens[refresh] = user;
        return new JsonObject
        {
            ["access_token"] = access,
            ["refresh_token"] = refresh,
            ["expires_in"] = TokenLifetimeSeconds,
            ["token_type"] = "bearer",
            ["scope"] = $"UserId:{user.Id} Name:{Uri.EscapeDataString(user.Name)}",
        };
    }

    static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

    #endregion

    #region Herds, farms and reference data

    /// <summary>200 with the herd, 404 for an unknown herd, 403 when the user lacks access (or the named access).</summary>
    public int Access(User user, string bp, string need, out Herd herd)
    {
        herd = null;
        if (!Herds.TryGetValue(bp, out var found))
            return 404;
        if (!user.Herds.TryGetValue(bp, out var accesses) || (need != null && !accesses.Contains(need)))
            return 403;
        herd = found;
        return 200;
    }

    public JsonObject Permissions(User user)
    {
        var herds = user.Herds.Where(x => Herds.ContainsKey(x.Key)).Select(x => new JsonObject
        {
            ["Name"] = Copy(Herds[x.Key].Info["Name"]),
            ["AnimalGroupBPNumber"] = x.Key,
            ["CustomerName"] = Copy(Herds[x.Key].Info["CustomerName"]),
            ["Accesses"] = Strings(x.Value),
        }).ToList();
        var farms = user.Farms.Where(x => _farms.ContainsKey(x.Key)).Select(x =>
        {
            var farm = (JsonObject)_farms[x.Key].DeepClone();
            farm["Accesses"] = Strings(x.Value);
            return farm;
        }).ToList();
        if (herds.Count == 0 && farms.Count == 0)
            return null;
        return new JsonObject { ["Herds"] = Clone(herds), ["Farms"] = Clone(farms) };
    }

    public JsonObject AnimalsPage(Herd herd, int afterKey, int count)
    {
        lock (Gate)
        {
            var page = herd.Animals.Where(a => a.Key > afterKey).Take(Math.Max(count, 0)).ToList();
            return new JsonObject
            {
                ["Animals"] = Clone(page.Select(a => a.Value)),
                ["TotalCount"] = herd.Animals.Count,
                ["LastKey"] = page.Count > 0 ? page[^1].Key : afterKey,
            };
        }
    }

    public JsonObject Paddocks(User user, int farmId)
    {
        lock (Gate)
            return user.Farms.ContainsKey(farmId)
                ? new JsonObject { ["Paddocks"] = Clone(_paddocks.Where(p => Int(p["farmIdField"]) == farmId)) }
                : null;
    }

    public (int Status, string Message) PutPastureCover(User user, JsonObject cover)
    {
        var farmId = Int(cover["farmIdField"]) ?? 0;
        var paddockId = Int(cover["paddockIdField"]);
        lock (Gate)
        {
            if (!user.Farms.TryGetValue(farmId, out var accesses) || !accesses.Contains("Record"))
                return (403, $"No access to record on farm {farmId}.");
            var paddock = _paddocks.FirstOrDefault(p => Int(p["idField"]) == paddockId && Int(p["farmIdField"]) == farmId);
            if (paddock == null)
                return (400, $"Farm {farmId} has no paddock {paddockId}.");
            if (paddock["lastRecordedCoversField"] is not JsonArray covers)
                paddock["lastRecordedCoversField"] = covers = new JsonArray();
            if (cover["coverField"] is null)
            {
                // No cover for the paddock on that date: drop one recorded for it.
                foreach (var recorded in Objects(covers).Where(c => Date(c["dateField"])?.Date == Date(cover["dateField"])?.Date).ToList())
                    covers.Remove(recorded);
                return (204, null);
            }
            covers.Add(new JsonObject { ["coverField"] = Copy(cover["coverField"]), ["dateField"] = Copy(cover["dateField"]), ["sourceField"] = "MINDA Mobile" });
            return (204, null);
        }
    }

    public JsonObject Notifications(User user, JsonArray requests)
    {
        var herds = new JsonObject();
        foreach (var request in requests.OfType<JsonObject>())
        {
            var bp = request["AnimalGroupBpNumber"]?.ToString();
            if (bp != null && user.Herds.ContainsKey(bp) && !herds.ContainsKey(bp))
                herds[bp] = FromNow(Reference["notifications"]?["Herd"]?[bp]);
        }
        var global = Objects(Reference["notifications"]?["Global"]).Where(n => (Date(n["EndDate"]) ?? DateTimeOffset.MaxValue) > DateTimeOffset.Now);
        return new JsonObject { ["Global"] = Clone(global), ["Herd"] = herds };
    }

    /// <summary>A copy of seed notifications whose times written "now" or "now-3h" (hours before now) are served as those times.</summary>
    static JsonNode FromNow(JsonNode node) => JsonNode.Parse(Regex.Replace(node?.ToJsonString() ?? "[]", @"""now(?:-(\d+)h)?""",
        m => JsonSerializer.Serialize(DateTimeOffset.Now.AddHours(-int.Parse(m.Groups[1].Success ? m.Groups[1].Value : "0")))), Options);

    #endregion

    #region Groups, checklists, notes, temporary tags, herd audits

    public JsonObject PutGroup(User user, Herd herd, JsonObject group, bool resolveName)
    {
        lock (Gate)
        {
            var id = Guid.TryParse((string)group["Id"], out var given) ? given : Guid.NewGuid();
            var name = ((string)group["Name"])?.Trim();
            bool Taken(string n) => herd.Groups.Any(g => g.Key != id && string.Equals((string)g.Value["Name"], n, StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrEmpty(name))
                return GroupResponse(Int(group["RuleId"]), id, name, "Fail", "A group needs a name.");
            if (Taken(name))
            {
                if (!resolveName)
                    return GroupResponse(Int(group["RuleId"]), id, name, "Fail", $"A group named {name} already exists.");
                var wanted = name;
                for (var i = 2; Taken(name); i++)
                    name = $"{wanted} ({i})";
            }
            var keys = (group["AnimalKeys"] as JsonArray ?? new JsonArray()).Select(Int).Where(k => k != null).Select(k => k.Value).Distinct().ToList();
            var kept = keys.Where(herd.Animals.ContainsKey).ToList();
            herd.Groups.TryGetValue(id, out var previous);
            var ruleId = Int(group["RuleId"]) ?? Int(previous?["RuleId"]) ?? _nextRuleId++;
            var stored = (JsonObject)group.DeepClone();
            stored["Id"] = id.ToString();
            stored["RuleId"] = ruleId;
            stored["Name"] = name;
            stored["AnimalKeys"] = new JsonArray(kept.Select(k => (JsonNode)k).ToArray());
            stored["CreatedById"] = Int(previous?["CreatedById"]) ?? (Int(group["CreatedById"]) is int c && c != 0 ? c : user.Id);
            stored["ModifiedById"] = user.Id;
            herd.Groups[id] = stored;
            var left = keys.Count - kept.Count;
            return left == 0
                ? GroupResponse(ruleId, id, name, "Success", null)
                : GroupResponse(ruleId, id, name, "PartialSuccess", $"{left} animals are not in herd {herd.Bp} and were left out.");
        }
    }

    static JsonObject GroupResponse(int? ruleId, Guid id, string name, string code, string error) =>
        new() { ["RuleId"] = ruleId, ["SetId"] = id, ["Name"] = name, ["ResponseCode"] = code, ["Error"] = error };

    /// <summary>Stores each item of a list by its Id; 400 when the body is no list or an item has no Id.</summary>
    public int PutAll(Dictionary<Guid, JsonObject> target, JsonNode body)
    {
        if (body is not JsonArray list || list.Any(x => x is not JsonObject o || !Guid.TryParse((string)o["Id"], out _)))
            return 400;
        lock (Gate)
            foreach (JsonObject item in list)
                target[Guid.Parse((string)item["Id"])] = (JsonObject)item.DeepClone();
        return 204;
    }

    public JsonArray All(Dictionary<Guid, JsonObject> source)
    {
        lock (Gate)
            return Clone(source.Values);
    }

    public void Remove(Dictionary<Guid, JsonObject> target, IEnumerable<Guid> ids)
    {
        lock (Gate)
            foreach (var id in ids)
                target.Remove(id);
    }

    #endregion

    #region Events and the holding pen

    public static bool IsEventKind(string kind) => EventTypes.ContainsKey(kind);

    public (int Status, string Message) PutEvent(User user, Herd herd, string kind, Guid id, JsonObject body)
    {
        lock (Gate)
        {
            var version = Int(body["Version"]);
            if (!_events.TryGetValue(id, out var existing))
            {
                if (version != null)
                    return (404, $"Event {id} was not found.");
                Add(user, herd, kind, id, body);
                return (204, null);
            }
            if (version == null)
                return (400, $"Event {id} already exists. Please supply a version if editing.");
            if (existing.Bp != herd.Bp || existing.State != EventState.Pending)
                return (400, $"Event {id} is not in an editable state.");
            if (version != existing.Version)
                return (409, $"Event version does not match the latest version for event {id}.");
            Fill(existing, body);
            existing.Version++;
            existing.LastEdited = user;
            return (204, null);
        }
    }

    public (int Status, string Message) PutEvents(User user, Herd herd, string kind, JsonNode body)
    {
        if (body is not JsonArray list || list.Any(x => x is not JsonObject o || !Guid.TryParse((string)o["EventId"], out _)))
            return (400, "A list of events, each with an EventId, is expected.");
        lock (Gate)
            foreach (JsonObject item in list)
            {
                var id = Guid.Parse((string)item["EventId"]);
                if (!_events.ContainsKey(id))
                    Add(user, herd, kind, id, item);
            }
        return (204, null);
    }

    void Add(User user, Herd herd, string kind, Guid id, JsonObject body)
    {
        var e = new Event { Id = id, Bp = herd.Bp, Kind = kind.ToLowerInvariant(), Type = EventTypes[kind], Recorded = DateTimeOffset.Now, Source = user, LastEdited = user };
        Fill(e, body);
        _events[id] = e;
        Record(user, e, "Submission");
    }

    /// <summary>The app's milk withholding units in the order of their numbers.</summary>
    static readonly string[] DurationUnits = { "Hour", "Day", "Milking" };

    static void Fill(Event e, JsonObject body)
    {
        e.Data = (JsonObject)body.DeepClone();
        // A health record uploads its milk withholding unit by name and an edit sends its number; the number is what is served.
        if (e.Data["VetRecommendedMilkWithhold"] is JsonObject milk && Array.IndexOf(DurationUnits, (string)milk["UnitOfDuration"]) is var unit and >= 0)
            milk["UnitOfDuration"] = unit.ToString();
        e.AnimalKey = Int(body["AnimalKey"]);
        e.Date = Date(body["Date"]) ?? DateTimeOffset.Now;
    }

    void Record(User user, Event e, string submissionType) =>
        _activities.Add(new Activity { Id = _nextActivityId++, Date = DateTimeOffset.Now, User = user, Event = e, SubmissionType = submissionType });

    public JsonObject PendingCounts(Herd herd)
    {
        lock (Gate)
        {
            var byType = Pending(herd).GroupBy(e => e.Type).ToList();
            return byType.Count == 0 ? null : new JsonObject
            {
                ["EventSummaries"] = Clone(byType.Select(g => new JsonObject { ["Count"] = g.Count(), ["EventType"] = g.Key })),
            };
        }
    }

    /// <summary>The holding pen as a difference from the event versions the app already holds.</summary>
    public JsonObject HoldingPen(Herd herd, JsonObject known)
    {
        var versions = (known ?? new JsonObject()).Where(k => Guid.TryParse(k.Key, out _)).ToDictionary(k => Guid.Parse(k.Key), k => Int(k.Value));
        lock (Gate)
        {
            var pending = Pending(herd).ToList();
            var changed = new JsonObject();
            var validation = new JsonObject();
            var references = new JsonObject();
            foreach (var e in pending)
            {
                if (versions.TryGetValue(e.Id, out var version) && version == e.Version)
                    validation[e.Id.ToString()] = Validation(e);
                else
                    changed[e.Id.ToString()] = Dto(e);
                if (Guid.TryParse((string)e.Data["HealthRecordId"], out var recordId) && !references.ContainsKey(recordId.ToString()))
                    references[recordId.ToString()] = ReferenceHealthRecord(herd, recordId);
            }
            var gone = versions.Keys.Where(id => pending.All(e => e.Id != id)).Select(id => (JsonNode)id.ToString()).ToArray();
            return new JsonObject
            {
                ["IsHerdLocked"] = herd.Locked,
                ["NewOrUpdatedEvents"] = changed,
                ["ApprovedOrDeletedEventIds"] = new JsonArray(gone),
                ["ValidationResults"] = validation,
                ["ReferenceHealthRecords"] = references,
            };
        }
    }

    public (int Status, string Message) Approve(User user, Herd herd, List<Guid> ids)
    {
        lock (Gate)
        {
            if (herd.Locked)
                return (400, $"Herd {herd.Bp} is locked.");
            var bad = ids.Where(id => !IsPending(herd, id) || Validate(_events[id]).Errors.Count > 0).Select(id => (Guid?)id).FirstOrDefault();
            if (bad != null || ids.Count == 0)
                return (400, $"Event {bad}: Event is not in a approvable state.");
            foreach (var e in ids.Distinct().Select(id => _events[id]))
            {
                Apply(herd, e);
                e.State = EventState.Approved;
                Record(user, e, "Approval");
            }
            return (204, null);
        }
    }

    public (int Status, string Message) Delete(User user, Herd herd, List<Guid> ids)
    {
        lock (Gate)
        {
            var bad = ids.Where(id => !IsPending(herd, id)).Select(id => (Guid?)id).FirstOrDefault();
            if (bad != null || ids.Count == 0)
                return (400, $"Event {bad}: Event is not in a deletable state.");
            foreach (var e in ids.Distinct().Select(id => _events[id]))
            {
                e.State = EventState.Deleted;
                Record(user, e, "Deletion");
            }
            return (204, null);
        }
    }

    IEnumerable<Event> Pending(Herd herd) => _events.Values.Where(e => e.Bp == herd.Bp && e.State == EventState.Pending);

    bool IsPending(Herd herd, Guid id) => _events.TryGetValue(id, out var e) && e.Bp == herd.Bp && e.State == EventState.Pending;

    (List<string> Errors, List<string> Warnings) Validate(Event e)
    {
        var errors = new List<string>();
        var warnings = new List<string>();
        if (e.State != EventState.Pending)
            return (errors, warnings);
        var herd = Herds[e.Bp];
        if (e.AnimalKey is int key && !herd.Animals.ContainsKey(key))
            errors.Add($"Animal {key} is not in herd {e.Bp}.");
        if (e.Date > DateTimeOffset.Now.AddDays(1))
            errors.Add("The event date is in the future.");
        var others = herd.Animals.Values.Where(a => Int(a["AnimalKey"]) != e.AnimalKey);
        var eid = Eid(e.Data["Eid"]);
        switch (e.Kind)
        {
            case "tag":
                var number = Int(e.Data["ManagementNumber"]);
                if (others.Any(a => Int(a["ManagementNumber"]) == number))
                    warnings.Add($"Management number {number} is already used by another animal in this herd.");
                break;
            case "assigneid":
                if (others.Any(a => Eid(a["EId"]) == eid))
                    errors.Add($"EID {e.Data["Eid"]} is already assigned to another animal in this herd.");
                break;
            case "naitonlyregistrationevent":
                if (herd.NaitOnlyAnimals.Any(a => Eid(a["EId"]) == eid))
                    warnings.Add($"EID {e.Data["Eid"]} is already registered as a NAIT-only animal.");
                break;
        }
        return (errors, warnings);
    }

    JsonObject Validation(Event e)
    {
        var (errors, warnings) = Validate(e);
        var (status, description, final) = e.State switch
        {
            EventState.Approved => (5, "Approved", "Valid"),
            EventState.Deleted => (6, "Deleted", "Valid"),
            _ when errors.Count > 0 => (4, "Error", "Invalid"),
            _ when warnings.Count > 0 => (3, "Warning", "Valid"),
            _ => (2, "Valid", "Valid"),
        };
        return new JsonObject
        {
            ["Errors"] = Strings(errors),
            ["Warnings"] = Strings(warnings),
            ["FinalValidationStatus"] = final,
            ["Status"] = status,
            ["StatusDescription"] = description,
        };
    }

    JsonObject Dto(Event e)
    {
        var dto = Validation(e);
        dto["Id"] = e.Id;
        dto["EventType"] = e.Type;
        dto["Date"] = e.Date;
        dto["RecordedTime"] = e.Recorded;
        dto["Version"] = e.Version;
        dto["AutoApprovable"] = false;
        dto["AnimalGroupBpNumber"] = e.Bp;
        dto["AnimalKey"] = e.AnimalKey;
        dto["Source"] = new JsonObject { ["Id"] = e.Source.Id.ToString(), ["Submitter"] = e.Source.Name };
        dto["LastEdited"] = new JsonObject { ["Id"] = e.LastEdited.Id.ToString(), ["Submitter"] = e.LastEdited.Name };
        dto["EventData"] = e.Data.DeepClone();
        dto["HerdLocked"] = Herds[e.Bp].Locked;
        var numbers = e.AnimalKey is int key && _managementNumbers.TryGetValue(key, out var list) ? list : new List<ManagementNumber>();
        dto["HistoricalManagementNumbers"] = Clone(numbers.Select(m => new JsonObject { ["Value"] = m.Value.ToString(), ["StartTime"] = m.Start, ["EndTime"] = m.End }));
        return dto;
    }

    /// <summary>What an approved event changes in the herd the app downloads.</summary>
    void Apply(Herd herd, Event e)
    {
        var data = e.Data;
        var animal = e.AnimalKey is int key && herd.Animals.TryGetValue(key, out var found) ? found : null;
        switch (e.Kind)
        {
            case "tag" when animal != null:
                animal["ManagementNumber"] = Int(data["ManagementNumber"]);
                SetManagementNumber(e.AnimalKey.Value, herd.Bp, Int(data["ManagementNumber"]), e.Date);
                break;
            case "assigneid" when animal != null:
                animal["EId"] = (string)data["Eid"];
                herd.AvailableEids.RemoveAll(x => Eid(x["ElectronicId"]) == Eid(data["Eid"]));
                break;
            case "removeanimal" when animal != null:
                herd.Animals.Remove(e.AnimalKey.Value);
                SetManagementNumber(e.AnimalKey.Value, herd.Bp, null, e.Date);
                break;
            case "liveweight" when animal != null:
                Append(animal, "Liveweights", new JsonObject { ["Date"] = e.Date, ["Weight"] = Copy(data["Weight"]) });
                break;
            case "bodyconditionscore" when animal != null:
                Append(animal, "BodyConditionScores", new JsonObject { ["Date"] = e.Date, ["ConditionScore"] = Copy(data["ConditionScore"]) });
                break;
            case "heats" when animal != null:
                if (animal["Reproduction"] is not JsonObject reproduction)
                    animal["Reproduction"] = reproduction = new JsonObject();
                Append(reproduction, "Heats", JsonValue.Create(e.Date));
                break;
            case "naitonlyregistrationevent":
                herd.NaitOnlyAnimals.Add(new JsonObject { ["EId"] = (string)data["Eid"], ["VisualIdentifier"] = null });
                herd.AvailableEids.RemoveAll(x => Eid(x["ElectronicId"]) == Eid(data["Eid"]));
                break;
            case "naitonlyremoval":
            case "naitonlyfeedercalf":
                herd.NaitOnlyAnimals.RemoveAll(x => Eid(x["EId"]) == Eid(data["Eid"]));
                break;
        }
    }

    void SetManagementNumber(int animalKey, string bp, int? value, DateTimeOffset from)
    {
        if (!_managementNumbers.TryGetValue(animalKey, out var list))
            _managementNumbers[animalKey] = list = new List<ManagementNumber>();
        foreach (var open in list.Where(m => m.End == null))
            open.End = from;
        if (value is int number)
            list.Add(new ManagementNumber { Value = number, Bp = bp, Start = from });
    }

    /// <summary>The health record a dose or completion event refers to: a health plan uploaded to the herd or one on a seed animal.</summary>
    JsonObject ReferenceHealthRecord(Herd herd, Guid id)
    {
        JsonObject Build(JsonNode animalKey, JsonNode date, JsonObject d, JsonNode parts, JsonNode product, JsonNode amount, JsonNode unit, IEnumerable<JsonObject> doses, string planned, string given) => new()
        {
            ["AnimalKey"] = Copy(animalKey),
            ["Date"] = Copy(date),
            ["Id"] = id.GetHashCode() & int.MaxValue,
            ["ConditionCode"] = Copy(d["ConditionCode"]),
            ["CompletedDate"] = Copy(d["CompletedDate"]),
            ["ReturnToVatDate"] = Copy(d["ReturnToVatDate"]),
            ["VetRecommendedMeatWithholdDays"] = Copy(d["VetRecommendedMeatWithholdDays"] ?? d["MeatWithholdingDays"]),
            ["IsLFAffected"] = Copy(parts?["LF"] ?? d["IsLFAffected"]) ?? false,
            ["IsRFAffected"] = Copy(parts?["RF"] ?? d["IsRFAffected"]) ?? false,
            ["IsLRAffected"] = Copy(parts?["LR"] ?? d["IsLRAffected"]) ?? false,
            ["IsRRAffected"] = Copy(parts?["RR"] ?? d["IsRRAffected"]) ?? false,
            ["GivenBy"] = Copy(d["GivenBy"]),
            ["Treatment"] = product == null ? null : new JsonObject
            {
                ["ProductCode"] = Copy(product),
                ["DoseAmount"] = Copy(amount),
                ["DoseUnitOfMeasureValue"] = Copy(unit),
                ["PlannedDoses"] = Clone(doses.Select(p => new JsonObject { ["PlannedDate"] = Copy(p[planned]), ["AdministeredDate"] = Copy(p[given]) })),
                ["Summary"] = new JsonObject { ["AppliedDoseCount"] = doses.Count(p => p[given] != null) },
            },
        };

        if (_events.TryGetValue(id, out var plan) && plan.Bp == herd.Bp && plan.Kind == "healthrecord" && plan.State != EventState.Deleted)
        {
            var t = plan.Data["Treatment"];
            return Build(plan.AnimalKey, JsonValue.Create(plan.Date), plan.Data, plan.Data["AffectedBodyPart"], t?["ProductCode"],
                t?["Dose"]?["AmountPerDose"], t?["Dose"]?["DoseUnitOfMeasure"], Objects(t?["PlannedDoses"]), "DateTime", "DateAdministered");
        }
        foreach (var animal in herd.Animals.Values)
            foreach (var r in Objects(animal["HealthRecords"]).Where(r => Guid.TryParse((string)r["HealthPlanId"], out var planId) && planId == id))
            {
                var t = r["Treatment"];
                return Build(animal["AnimalKey"], r["DateCreated"], r, null, t?["ProductCode"], t?["DoseAmount"], t?["DoseUnitOfMeasure"],
                    Objects(t?["PlannedDoses"]), "PlannedTime", "AdministeredTime");
            }
        return null;
    }

    #endregion

    #region Recent activity

    public JsonArray Activities(Herd herd, int? startRowId, DateTimeOffset? from)
    {
        lock (Gate)
            return Clone(_activities
                .Where(a => a.Event.Bp == herd.Bp && (startRowId != null ? a.Id > startRowId : from == null || a.Date >= from))
                .Select(a => new JsonObject
                {
                    ["Id"] = a.Id,
                    ["AnimalGroupBpNumber"] = herd.Bp,
                    ["Date"] = a.Date,
                    ["SubmitterId"] = a.User.Id.ToString(),
                    ["ImpersonatorId"] = null,
                    ["ActivityType"] = a.Event.Type,
                    ["ActivityInformation"] = new JsonObject
                    {
                        ["SourceSystem"] = "MINDA App",
                        ["SourceId"] = a.Event.Id.ToString(),
                        ["SubmitterId"] = a.User.Id.ToString(),
                        ["ImpersonatorId"] = null,
                        ["AnimalIdentifier"] = a.Event.AnimalKey,
                        ["ActivityId"] = a.Event.Id,
                        ["SubmissionType"] = a.SubmissionType,
                    },
                }));
    }

    public JsonArray ActivityEvents(Herd herd, IEnumerable<Guid> ids)
    {
        lock (Gate)
            return Clone(ids.Distinct().Where(id => _events.TryGetValue(id, out var e) && e.Bp == herd.Bp).Select(id => Dto(_events[id])));
    }

    public JsonArray ActivityUsers(Herd herd, DateTimeOffset? from)
    {
        lock (Gate)
            return Clone(_activities.Where(a => a.Event.Bp == herd.Bp && (from == null || a.Date >= from)).Select(a => a.User).Distinct()
                .Select(u => new JsonObject { ["Id"] = u.Id, ["Username"] = u.Name, ["AnimalGroupBpNumber"] = herd.Bp })); // the name the app shows as who did it
    }

    /// <summary>Each animal's identifiers as they stood on the given date, for animals of herds the user may see.</summary>
    public JsonObject HistoricAnimals(User user, JsonArray requests)
    {
        var result = new JsonArray();
        lock (Gate)
            foreach (var request in requests.OfType<JsonObject>())
            {
                if (Int(request["AnimalKey"]) is not int key || !_allAnimals.TryGetValue(key, out var entry) || !user.Herds.ContainsKey(entry.Bp))
                    continue;
                var at = Date(request["Date"]) ?? DateTimeOffset.Now;
                var animal = entry.Animal;
                var number = _managementNumbers.GetValueOrDefault(key)?.LastOrDefault(m => m.Start <= at && (m.End == null || m.End > at));
                var birthId = (string)animal["BirthId"];
                var eid = (string)animal["EId"];
                var parts = birthId?.Split('-');
                var (type, formatted) = number != null ? ("ManagementNumber", number.Value.ToString())
                    : birthId != null ? ("BirthId", birthId)
                    : eid != null ? ("Eid", eid)
                    : ("AnimalKey", key.ToString());
                result.Add(new JsonObject
                {
                    ["AnimalKey"] = key,
                    ["Name"] = Copy(animal["Name"]),
                    ["BirthId"] = parts is { Length: 3 } && int.TryParse(parts[1], out var year) && int.TryParse(parts[2], out var sequence)
                        ? new JsonObject { ["Prefix"] = parts[0], ["Year"] = year < 100 ? 2000 + year : year, ["SequenceNumber"] = sequence, ["FormattedValue"] = birthId }
                        : null,
                    ["Eid"] = eid == null ? null : new JsonObject { ["Number"] = eid, ["Start"] = Copy(animal["BirthDate"]) },
                    ["AhbId"] = null,
                    ["ManagementNumber"] = number == null ? null : new JsonObject
                    {
                        ["Value"] = number.Value,
                        ["AnimalGroupBpNumber"] = int.TryParse(number.Bp, out var bp) ? bp : 0,
                        ["ManagementNumberStartTime"] = number.Start,
                        ["ManagementNumberEndTime"] = number.End,
                    },
                    ["PreferredIdentifier"] = new JsonObject { ["Type"] = type, ["FormattedId"] = formatted },
                    ["Location"] = Copy(Herds[entry.Bp].Info["Name"]),
                });
            }
        return new JsonObject { ["Animal"] = result };
    }

    #endregion

    #region JSON helpers

    public static int? Int(JsonNode node) =>
        node is JsonValue v && (v.TryGetValue<int>(out var i) || int.TryParse(v.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) ? i : null;

    public static DateTimeOffset? Date(JsonNode node) =>
        node is JsonValue v && DateTimeOffset.TryParse(v.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var d) ? d : null;

    static string Eid(JsonNode node) => node?.ToString().Replace(" ", "");

    public static IEnumerable<JsonObject> Objects(JsonNode node) => (node as JsonArray ?? new JsonArray()).OfType<JsonObject>();

    static JsonNode Copy(JsonNode node) => node?.DeepClone();

    static JsonArray Strings(IEnumerable<string> items) => new(items.Select(s => (JsonNode)s).ToArray());

    public static JsonArray Clone(IEnumerable<JsonNode> items) => new(items.Select(x => x?.DeepClone()).ToArray());

    static void Append(JsonObject owner, string name, JsonNode item)
    {
        if (owner[name] is not JsonArray list)
            owner[name] = list = new JsonArray();
        list.Add(item);
    }

    #endregion
}
