// A stand-in for the OpenTunnel gateway, for trying and testing the Brateria.OpenTunnel library:
// it keeps cases, documents and messages in memory and reads its reference data from gateway.json.
// Start: dotnet run --project stubs/Gateway -- --urls http://127.0.0.1:5080 --username demo --password demo
using System.Text;
using System.Text.Json.Nodes;

Gateway.Build(args).Run();

/// <summary>
/// Builds the stand-in gateway on the routes that OpenTunnelClient calls.
/// </summary>
public static class Gateway
{
    private static readonly string[] ConfidentialityLevels =
        ["openbaar", "beperkt_openbaar", "intern", "zaakvertrouwelijk", "vertrouwelijk", "confidentieel", "geheim", "zeer_geheim"];

    /// <summary>
    /// Reads --username and --password (the Basic credentials it accepts) and --urls from args.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
        var app = builder.Build();
        var credentials = app.Configuration["username"] + ":" + app.Configuration["password"];
        var authorization = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(credentials));
        var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "gateway.json")))!;
        var departments = data["departments"]!.AsObject();
        var subscriptions = data["subscriptions"]!.AsArray();
        var messages = new List<JsonObject>();

        app.Use(async (context, next) =>
        {
            var refusal = context.Request.Headers.Authorization != authorization ? Error(401, "Invalid or missing credentials.")
                : string.IsNullOrEmpty(context.Request.Headers["ProcessId"]) ? Error(400, "The ProcessId header is missing.")
                : null;
            await (refusal?.ExecuteAsync(context) ?? next(context));
        });

        app.MapGet("api/v1/department/casetypes", (string? department) =>
            department != null && departments[department] is JsonArray types
                ? Results.Json(new JsonObject
                {
                    ["department"] = department,
                    ["casetypes"] = new JsonArray(types.Select(type => (JsonNode)new JsonObject
                    {
                        ["name"] = type!["name"]!.DeepClone(),
                        ["case_code"] = type["case_code"]!.DeepClone(),
                        ["case_type"] = type["case_type"]!.DeepClone()
                    }).ToArray())
                })
                : Error(404, "Unknown department: " + department));

        MapCases(app.MapGroup("api/v1"), new CaseStore(departments, false));
        MapCases(app.MapGroup("conversie/api/v1/pdossiers"), new CaseStore(departments, true));

        app.MapPost("api/v1/validatie", async (HttpRequest request) =>
        {
            var body = await ReadBody(request);
            return Results.Json(new JsonObject
            {
                ["key"] = Text(body, "key"),
                ["rol"] = Text(body, "rol"),
                ["abonnee"] = Subscribes(subscriptions, Text(body, "key"), Text(body, "rol"), Text(body, "BerichtType"))
            });
        });

        app.MapPost("api/v1/bericht", async (HttpRequest request) =>
        {
            var body = await ReadBody(request);
            if (!Subscribes(subscriptions, Text(body, "GebruikerID"), Text(body, "SoortGebruiker"), Text(body, "BerichtType")))
            {
                return Error(400, "User " + Text(body, "GebruikerID") + " (" + Text(body, "SoortGebruiker") + ") does not subscribe to " + Text(body, "BerichtType") + ".");
            }
            var attachments = body["Bijlagen"] as JsonArray ?? [];
            if (attachments.Any(attachment => !IsBase64(Text(attachment!.AsObject(), "Inhoud"))))
            {
                return Error(400, "An attachment's Inhoud is not Base64.");
            }
            var id = Text(body, "BerichtID") ?? Guid.NewGuid().ToString();
            body["BerichtID"] = id;
            lock (messages)
            {
                messages.Add(body);
            }
            return Results.Json(new JsonObject
            {
                ["status"] = "success",
                ["message"] = "Message " + id + " with " + attachments.Count + " attachment(s) delivered to " + Text(body, "GebruikerID") + ".",
                ["BerichtID"] = id
            });
        });
        return app;
    }

    /// <summary>
    /// Maps the case and document routes onto one store: the regular one, or the P-dossier one.
    /// </summary>
    private static void MapCases(RouteGroupBuilder group, CaseStore store)
    {
        group.MapPost("case/case_create", async (HttpRequest request) =>
        {
            var body = await ReadBody(request);
            var department = Text(body, "department");
            var type = department == null ? null : (store.Departments[department] as JsonArray)?
                .FirstOrDefault(candidate => Text(candidate!.AsObject(), "case_code") == Text(body, "case_type_code"));
            if (type == null)
            {
                return Error(400, "No case type " + Text(body, "case_type_code") + " in department " + department + ".");
            }
            if (store.Pdossier && string.IsNullOrEmpty(body["subject"]?["bsn"]?.ToString()))
            {
                return Error(400, "A P-dossier requires subject.bsn.");
            }
            var stored = store.Add(department!, type.AsObject(), body);
            return Results.Json(new JsonObject
            {
                ["case_number"] = Text(stored.Fields, "case_number"),
                ["case_uuid"] = Text(stored.Fields, "case_uuid"),
                ["role_name"] = Text(stored.Type, "role_name"),
                ["status"] = Text(stored.Fields, "status"),
                ["role_id"] = Text(stored.Type, "role_id")
            });
        });

        group.MapPost("case/get_by_number", async (HttpRequest request) =>
        {
            var body = await ReadBody(request);
            var found = store.Find(c => Text(c.Fields, "case_number") == Text(body, "case_number") && c.Department == Text(body, "department"));
            return found == null
                ? Error(404, "No case " + Text(body, "case_number") + " in department " + Text(body, "department") + ".")
                : Results.Json(found.Fields);
        });

        group.MapGet("document/get_document_labels", (string? case_uuid) => store.WithCase(case_uuid, found =>
            Results.Json(new JsonObject { ["documentlabels"] = found.Type["documentlabels"]!.DeepClone() })));

        group.MapPost("document/upload_document", async (HttpRequest request) =>
        {
            var body = await ReadBody(request);
            return store.WithCase(Text(body, "case_uuid"), found =>
            {
                var typeIds = found.Type["documentlabels"]!.AsArray().Select(label => label is JsonObject fields
                    ? Text(fields, "public_name") ?? Text(fields, "type_id")
                    : label!.GetValue<string>());
                if (!typeIds.Contains(Text(body, "type_id")))
                {
                    return Error(400, "Unknown document label type_id: " + Text(body, "type_id") + ".");
                }
                if (!IsBase64(Text(body, "document_file")))
                {
                    return Error(400, "document_file is not Base64.");
                }
                if (body["confidentiality"] != null && !ConfidentialityLevels.Contains(Text(body, "confidentiality")))
                {
                    return Error(400, "Unknown confidentiality: " + Text(body, "confidentiality") + ".");
                }
                var document = Convert.FromBase64String(Text(body, "document_file")!);
                lock (found)
                {
                    found.Documents.Add((body, document));
                }
                return Results.Json(new JsonObject
                {
                    ["status"] = "success",
                    ["message"] = "Document " + Text(body, "file_name") + " (" + document.Length + " bytes) added to case " + Text(found.Fields, "case_number") + "."
                });
            });
        });

        group.MapGet("case/get_close_results", (string? case_uuid) => store.WithCase(case_uuid, found =>
            Results.Json(new JsonObject
            {
                ["results"] = new JsonArray(found.Type["closeresults"]!.AsArray().Select(name => (JsonNode)new JsonObject { ["name"] = name!.DeepClone() }).ToArray())
            })));

        group.MapPost("case/close_case", async (HttpRequest request) =>
        {
            var body = await ReadBody(request);
            return store.WithCase(Text(body, "case_uuid"), found =>
            {
                if (!found.Type["closeresults"]!.AsArray().Any(name => name!.GetValue<string>() == Text(body, "closeresult")))
                {
                    return Error(400, "Unknown close result: " + Text(body, "closeresult") + ".");
                }
                if (store.Pdossier && string.IsNullOrEmpty(Text(body, "destruction_date")))
                {
                    return Error(400, "A P-dossier requires destruction_date.");
                }
                lock (found)
                {
                    if (Text(found.Fields, "status") != "open")
                    {
                        return Error(400, "Case " + Text(found.Fields, "case_number") + " is already closed.");
                    }
                    found.Fields["status"] = "closed";
                    found.Fields["closeresult"] = Text(body, "closeresult");
                    found.Fields["completion_date"] = Text(body, "completion_date");
                    found.Fields["destruction_date"] = Text(body, "destruction_date");
                }
                return Results.Json(new JsonObject
                {
                    ["status"] = "success",
                    ["message"] = "Case " + Text(found.Fields, "case_number") + " closed with result " + Text(body, "closeresult") + "."
                });
            });
        });
    }

    private static IResult Error(int statusCode, string error) => Results.Json(new JsonObject { ["error"] = error }, statusCode: statusCode);

    private static string? Text(JsonObject node, string name) => node[name]?.ToString();

    private static bool IsBase64(string? text) => text != null && Convert.TryFromBase64String(text, new byte[text.Length], out _);

    private static bool Subscribes(JsonArray subscriptions, string? key, string? rol, string? messageType) =>
        subscriptions.Any(s => Text(s!.AsObject(), "key") == key && Text(s!.AsObject(), "rol") == rol && Text(s!.AsObject(), "BerichtType") == messageType);

    /// <summary>
    /// Reads the request body as a JSON object; any other body reads as an empty object, which
    /// the routes then refuse for what it lacks.
    /// </summary>
    private static async Task<JsonObject> ReadBody(HttpRequest request)
    {
        try
        {
            return await JsonNode.ParseAsync(request.Body) as JsonObject ?? [];
        }
        catch (System.Text.Json.JsonException)
        {
            return [];
        }
    }

    /// <summary>
    /// One stored case: its department, its case type from gateway.json, the fields that a lookup
    /// answers, and its uploaded documents.
    /// </summary>
    private sealed record Case(string Department, JsonObject Type, JsonObject Fields)
    {
        public List<(JsonObject Request, byte[] Content)> Documents { get; } = [];
    }

    /// <summary>
    /// The cases of one route family; regular and P-dossier cases are kept apart.
    /// </summary>
    private sealed record CaseStore(JsonObject Departments, bool Pdossier)
    {
        private readonly List<Case> _cases = [];

        /// <summary>
        /// Stores the request as the case's fields, its subject as subject_details, with status
        /// "open", a new case_uuid and the next case_number.
        /// </summary>
        public Case Add(string department, JsonObject type, JsonObject request)
        {
            var fields = (JsonObject)request.DeepClone();
            var subject = fields["subject"];
            fields.Remove("subject");
            fields["subject_details"] = subject;
            fields["case_type"] = Text(type, "case_type");
            fields["case_code"] = Text(type, "case_code");
            fields["role"] = Text(type, "role_name");
            fields["status"] = "open";
            fields["case_uuid"] = Guid.NewGuid().ToString();
            lock (_cases)
            {
                fields["case_number"] = (_cases.Count + 1).ToString();
                var stored = new Case(department, type, fields);
                _cases.Add(stored);
                return stored;
            }
        }

        public Case? Find(Func<Case, bool> match)
        {
            lock (_cases)
            {
                return _cases.FirstOrDefault(match);
            }
        }

        /// <summary>
        /// Answers with the case of that uuid, or 404 when there is none.
        /// </summary>
        public IResult WithCase(string? caseUuid, Func<Case, IResult> answer)
        {
            var found = Find(c => Text(c.Fields, "case_uuid") == caseUuid);
            return found == null ? Error(404, "No case with case_uuid " + caseUuid + ".") : answer(found);
        }
    }
}
