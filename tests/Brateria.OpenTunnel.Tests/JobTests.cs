using System.Text;
using Brateria.OpenTunnel.Models;

namespace Brateria.OpenTunnel.Tests;

/// <summary>
/// One round trip per job of OpenTunnelClient against the stand-in gateway, then the error paths
/// that the jobs rest on.
/// </summary>
public class JobTests(GatewayFixture gateway) : IClassFixture<GatewayFixture>, IDisposable
{
    private const string Department = "Burgerzaken";
    private const string PdossierDepartment = "Personeelszaken";
    /// <summary>
    /// xUnit makes a new JobTests for each test. Each test therefore gets its own client, which
    /// Dispose releases, while the gateway behind it is shared.
    /// </summary>
    private readonly OpenTunnelClient _client = new(gateway.BaseUrl, "demo", "demo", "process-1");

    public void Dispose() => _client.Dispose();

    /// <summary>
    /// Asserts success with ErrorMessage as the failure text, so a refused create fails here with
    /// the gateway's reason instead of later on null Data. Every regular case is of type BZ-BIJ in
    /// Burgerzaken.
    /// </summary>
    private async Task<CreateCaseResponse> CreateCase(Subject subject)
    {
        var result = await _client.CreateCaseAsync(new CreateCaseRequest { department = Department, case_type_code = "BZ-BIJ", case_subject = "Aanvraag", subject = subject });
        Assert.True(result.IsSuccess, result.ErrorMessage);
        return result.Data!;
    }

    /// <summary>
    /// Only the bsn varies, so the refusal test can pass a malformed or null bsn and the other
    /// tests a valid one.
    /// </summary>
    private static PdossierCaseCreateRequest Pdossier(string? bsn) => new()
    {
        department = PdossierDepartment,
        case_type_code = "PZ-DOS",
        subject = new PdossierSubject { bsn = bsn },
        personnel_number = "P-7",
        employment_start_date = "2020-01-01",
        hazardous_substances_contact = true
    };

    private static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

    [Fact]
    public async Task Password_sign_in_is_accepted_and_a_wrong_password_refused()
    {
        Assert.True((await _client.GetCaseTypesAsync(Department)).IsSuccess);

        using var wrong = new OpenTunnelClient(gateway.BaseUrl, "demo", "wrong", "process-1");
        var refused = await wrong.GetCaseTypesAsync(Department);

        // The message is the gateway's own error text. The reason phrase is used only when the
        // answer carries no error text, as the refusal test further down shows.
        Assert.Equal((false, 401, "Invalid or missing credentials."), (refused.IsSuccess, refused.StatusCode, refused.ErrorMessage));
    }

    [Fact]
    public async Task Case_types_of_a_department_are_listed()
    {
        var result = await _client.GetCaseTypesAsync(Department);

        Assert.Equal(Department, result.Data!.department);
        Assert.Equal(["BZ-BIJ", "BZ-MOR"], result.Data.casetypes!.Select(type => type.case_code));
    }

    [Fact]
    public async Task Case_is_created_for_each_kind_of_subject()
    {
        Subject[] subjects = [new PersonSubject { bsn = "123456782" }, new CompanySubject { kvk = "12345678" }, new EmployeeSubject { employee_surname = "Jansen" }];
        foreach (var subject in subjects)
        {
            var created = await CreateCase(subject);

            // All three subjects meet the same expectation because role_name and role_id come from
            // case type BZ-BIJ, not from the subject.
            Assert.Equal(("open", "Behandelaar inkomen", "BZ-R01"), (created.status, created.role_name, created.role_id));
        }
    }

    [Fact]
    public async Task Case_is_looked_up_by_number_with_its_subject_as_its_subtype()
    {
        // An authentic value of "true" goes out as JSON true and comes back as the text "true".
        // The assertion below checks that together with the nested address.
        var created = await CreateCase(new PersonSubject { bsn = "123456782", last_name = "Visser", authentic = "true", residence_address = new ResidenceAddress { city = "Utrecht" } });

        var found = (await _client.GetCaseByNumberAsync(created.case_number!, Department)).Data!;

        Assert.Equal((created.case_uuid, "BZ-BIJ", "open"), (found.case_uuid, found.case_code, found.status));
        var person = Assert.IsType<PersonSubject>(found.subject_details);
        Assert.Equal(("Visser", "true", "Utrecht"), (person.last_name, person.authentic, person.residence_address!.city));
    }

    [Fact]
    public async Task Document_labels_of_a_case_are_listed()
    {
        var created = await CreateCase(new PersonSubject { bsn = "123456782" });

        var labels = (await _client.GetDocumentLabelsAsync(created.case_uuid!)).Data!.documentlabels!;

        Assert.Equal(["BZ-101", "Bewijsstuk", "Correspondentie"], labels.Select(label => label.type_id));
    }

    [Fact]
    public async Task Document_is_uploaded_and_one_with_an_unknown_label_refused()
    {
        var created = await CreateCase(new PersonSubject { bsn = "123456782" });
        // "Beperkt openbaar" is sent as "beperkt_openbaar", one of the levels the gateway accepts.
        // Sent as it is, it would be refused with 400.
        var request = new UploadDocumentRequest { case_uuid = created.case_uuid, file_name = "brief.txt", document_file = Base64("Hallo"), type_id = "BZ-101", confidentiality = "Beperkt openbaar" };

        var uploaded = await _client.UploadDocumentAsync(request);
        // The same request is sent again with only type_id changed, so the 400 can only come from
        // the unknown label.
        request.type_id = "BZ-999";
        var refused = await _client.UploadDocumentAsync(request);

        Assert.True(uploaded.IsSuccess, uploaded.ErrorMessage);
        Assert.Contains("brief.txt", uploaded.Data!.message);
        Assert.Equal((false, 400), (refused.IsSuccess, refused.StatusCode));
    }

    [Fact]
    public async Task Close_results_of_a_case_are_listed()
    {
        var created = await CreateCase(new PersonSubject { bsn = "123456782" });

        var results = (await _client.GetCloseResultsAsync(created.case_uuid!)).Data!.results!;

        Assert.Equal(["Toegekend", "Afgewezen", "Ingetrokken"], results.Select(result => result.name));
    }

    [Fact]
    public async Task Case_is_closed_once()
    {
        var created = await CreateCase(new PersonSubject { bsn = "123456782" });
        // An empty completion_date goes out as null, and a regular close needs no
        // destruction_date. Sending the same request twice shows that a case closes only once: the
        // second call finds the case no longer open and gets 400.
        var request = new CloseCaseRequest { case_uuid = created.case_uuid, closeresult = "Toegekend", completion_date = "" };

        var closed = await _client.CloseCaseAsync(request);
        var again = await _client.CloseCaseAsync(request);

        Assert.True(closed.IsSuccess, closed.ErrorMessage);
        Assert.Equal("closed", (await _client.GetCaseByNumberAsync(created.case_number!, Department)).Data!.status);
        Assert.Equal((false, 400), (again.IsSuccess, again.StatusCode));
    }

    [Fact]
    public async Task Message_box_subscription_is_checked()
    {
        // The gateway answers abonnee true only when one subscription matches key, rol and
        // BerichtType together. Here only BerichtType differs between the two calls.
        var subscribed = await _client.CheckIfSubscriptedToBBox(new SubscriptedToBBoxRequest { key = "123456782", rol = "burger", BerichtType = "beschikking" });
        var other = await _client.CheckIfSubscriptedToBBox(new SubscriptedToBBoxRequest { key = "123456782", rol = "burger", BerichtType = "nieuwsbrief" });

        Assert.True(subscribed.Data!.abonnee);
        Assert.False(other.Data!.abonnee);
    }

    [Fact]
    public async Task Message_with_attachment_is_sent_to_a_subscriber_and_refused_to_others()
    {
        var message = new BBoxMessageRequest
        {
            BerichtID = "B-1", BerichtType = "beschikking", Onderwerp = "Besluit", GebruikerID = "123456782", SoortGebruiker = "burger",
            Bijlagen = [new BBoxBijlages { Inhoud = Base64("besluit"), Omschrijving = "Besluit", Volgorde = 1 }]
        };

        var sent = await _client.SendBBoxMessage(message);
        // Only SoortGebruiker changes, so the 400 comes from there being no subscription for rol
        // bedrijf. The first send keeps its own BerichtID B-1 because the gateway makes up an id
        // only when none is given.
        message.SoortGebruiker = "bedrijf";
        var refused = await _client.SendBBoxMessage(message);

        Assert.True(sent.IsSuccess, sent.ErrorMessage);
        Assert.Equal("B-1", sent.Data!.BerichtID);
        Assert.Equal((false, 400), (refused.IsSuccess, refused.StatusCode));
    }

    [Fact]
    public async Task Pdossier_case_is_created_for_a_bsn()
    {
        var created = await _client.CreatePdossierCaseAsync(Pdossier("123456782"));

        Assert.True(created.IsSuccess, created.ErrorMessage);
        Assert.Equal(("open", "Adviseur personeelszaken"), (created.Data!.status, created.Data.role_name));
    }

    [Theory]
    [InlineData("")]
    [InlineData("conversie/")]
    [InlineData("conversie/api/v1/pdossiers/")]
    public async Task Pdossier_case_is_looked_up_labelled_uploaded_to_and_its_results_listed_from_each_base_address(string path)
    {
        // Each base address, from the bare gateway root to the full P-dossier path, is expected to
        // reach the P-dossier routes. Data! throws at once if a call fails. labels[1] picks the
        // second label for the upload.
        using var client = new OpenTunnelClient(gateway.BaseUrl + path, "demo", "demo", "process-1");
        var created = (await client.CreatePdossierCaseAsync(Pdossier("123456782"))).Data!;

        var found = (await client.GetPdossierCaseByNumberAsync(created.case_number!, PdossierDepartment)).Data!;
        var labels = (await client.GetPdossierDocumentLabelsAsync(created.case_uuid!)).Data!.documentlabels!;
        var uploaded = await client.UploadPdossierDocumentAsync(new UploadDocumentRequest { case_uuid = created.case_uuid, file_name = "contract.txt", document_file = Base64("Contract"), type_id = labels[1].type_id });
        var results = (await client.GetPdossierCloseResultsAsync(created.case_uuid!)).Data!.results!;

        // The subject was sent as a PdossierSubject but is read back by its "type" member, which
        // names person.
        Assert.Equal("123456782", Assert.IsType<PersonSubject>(found.subject_details).bsn);
        Assert.Equal(["PZ-301", "Beoordelingsverslag", "Verlofaanvraag"], labels.Select(label => label.type_id));
        Assert.True(uploaded.IsSuccess, uploaded.ErrorMessage);
        Assert.Equal(["Uit dienst", "Overgedragen"], results.Select(result => result.name));
    }

    [Fact]
    public async Task Pdossier_case_is_closed_with_a_destruction_date()
    {
        var created = (await _client.CreatePdossierCaseAsync(Pdossier("123456782"))).Data!;

        // The gateway's P-dossier routes refuse a close without destruction_date. This date is in
        // yyyy-MM-dd form, unlike the one that the last test expects to be refused before sending.
        var closed = await _client.ClosePdossierCaseAsync(new PdossierCloseCaseRequest { case_uuid = created.case_uuid, closeresult = "Uit dienst", destruction_date = "2033-12-13" });

        Assert.True(closed.IsSuccess, closed.ErrorMessage);
        Assert.Equal("closed", (await _client.GetPdossierCaseByNumberAsync(created.case_number!, PdossierDepartment)).Data!.status);
    }

    [Fact]
    public async Task Refusal_gives_the_error_text_else_the_reason_phrase()
    {
        // A P-dossier call with an unknown uuid reaches a route and gets the gateway's JSON error
        // text. Under "elders/" no route matches, so the 404 carries no error text and
        // ErrorMessage falls back to the reason phrase "Not Found".
        var unknown = await _client.GetPdossierCloseResultsAsync("no-such-case");
        using var elsewhere = new OpenTunnelClient(gateway.BaseUrl + "elders/", "demo", "demo", "process-1");
        var missing = await elsewhere.GetCloseResultsAsync("no-such-case");

        Assert.Equal((false, 404, "No case with case_uuid no-such-case."), (unknown.IsSuccess, unknown.StatusCode, unknown.ErrorMessage));
        Assert.Equal((false, 404, "Not Found"), (missing.IsSuccess, missing.StatusCode, missing.ErrorMessage));
    }

    [Fact]
    public async Task Bad_bsn_or_destruction_date_is_refused_before_any_request()
    {
        // The client points at a port where the test starts no gateway, so a request that went out
        // would fail some other way. An ArgumentException shows that the bsn and the date are
        // checked first. The bsn has a letter in it or is null, and the date is written
        // day-month-year rather than yyyy-MM-dd.
        using var offline = new OpenTunnelClient("http://127.0.0.1:9/", "demo", "demo", "process-1");

        await Assert.ThrowsAsync<ArgumentException>(() => offline.CreatePdossierCaseAsync(Pdossier("12345678a")));
        await Assert.ThrowsAsync<ArgumentException>(() => offline.CreatePdossierCaseAsync(Pdossier(null)));
        await Assert.ThrowsAsync<ArgumentException>(() => offline.ClosePdossierCaseAsync(new PdossierCloseCaseRequest { case_uuid = "c", closeresult = "Uit dienst", destruction_date = "13-12-2033" }));
    }
}
