/*
 * Checks each converter's rule by serializing or deserializing a model and looking at the JSON or
 * object that comes out. Write leaves null members out and parses the result into a JsonObject, so
 * single members can be inspected. Read matches member names case-insensitively. Where a converter
 * has both a write and a read rule, the test covers both directions.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Brateria.OpenTunnel.Models;

namespace Brateria.OpenTunnel.Tests;

/// <summary>
/// The converters' rules, seen through the models serialized and read as OpenTunnelClient does.
/// </summary>
public class ConverterTests
{
    /// <summary>
    /// Leaving nulls out is what keeps last_name absent from the written subject. A member that a
    /// converter itself writes as null is still kept, as the completion_date test checks.
    /// </summary>
    private static readonly JsonSerializerOptions RequestOptions = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
    private static readonly JsonSerializerOptions ResponseOptions = new() { PropertyNameCaseInsensitive = true };

    private static JsonObject Write<T>(T value) => JsonNode.Parse(JsonSerializer.Serialize(value, RequestOptions))!.AsObject();

    private static T Read<T>(string json) => JsonSerializer.Deserialize<T>(json, ResponseOptions)!;

    [Fact]
    public void Subject_is_read_as_the_subtype_its_type_names()
    {
        var person = Read<GetCaseByNumberResponse>("""{"subject_details":{"type":"person","bsn":"123456782"}}""");
        var company = Read<GetCaseByNumberResponse>("""{"subject_details":{"type":"company","kvk":"12345678","pobox":{"pobox_number":7}}}""");
        var employee = Read<GetCaseByNumberResponse>("""{"subject_details":{"type":"employee","employee_surname":"Jansen"}}""");

        var personSubject = Assert.IsType<PersonSubject>(person.subject_details);
        Assert.Equal("123456782", personSubject.bsn);
        Assert.Equal(7, Assert.IsType<CompanySubject>(company.subject_details).pobox!.pobox_number);
        Assert.Equal("Jansen", Assert.IsType<EmployeeSubject>(employee.subject_details).employee_surname);
    }

    [Fact]
    public void Subject_of_unknown_or_missing_type_is_refused()
    {
        Assert.Throws<JsonException>(() => Read<GetCaseByNumberResponse>("""{"subject_details":{"type":"robot"}}"""));
        Assert.Throws<JsonException>(() => Read<GetCaseByNumberResponse>("""{"subject_details":{"bsn":"1"}}"""));
    }

    [Fact]
    public void Subject_is_written_with_its_type_and_without_null_members()
    {
        var request = new CreateCaseRequest { subject = new PersonSubject { bsn = "123456782", authentic = "False" } };

        var subject = Write(request)["subject"]!.AsObject();

        Assert.Equal("person", (string?)subject["type"]);
        Assert.Equal("123456782", (string?)subject["bsn"]);
        // The text "False" parses as a boolean because bool.TryParse ignores case, so it is
        // written as JSON false rather than as text.
        Assert.False((bool)subject["authentic"]!);
        Assert.False(subject.ContainsKey("last_name"));
    }

    [Fact]
    public void Label_is_read_from_a_string_and_from_an_object()
    {
        var labels = Read<DocumentLabelsResponse>("""
            {"documentlabels":["Bijlage",{"name":"Brief","type_id":"12"},{"name":"x","type_id":"13","public_name":"Besluit"}]}
            """).documentlabels!;

        // The bare string "Bijlage" and the third label's public_name "Besluit" each end up as
        // both name and type_id. For the third label this replaces its own "x" and "13". The
        // second label has no public_name and keeps its own name and type_id.
        Assert.Equal(("Bijlage", "Bijlage"), (labels[0].name, labels[0].type_id));
        Assert.Equal(("Brief", "12"), (labels[1].name, labels[1].type_id));
        Assert.Equal(("Besluit", "Besluit"), (labels[2].name, labels[2].type_id));
    }

    [Fact]
    public void Authentic_is_written_as_boolean_only_when_it_is_one_and_read_back_as_text()
    {
        Assert.True((bool)Write(new PersonSubject { authentic = "True" })["authentic"]!);
        Assert.Equal("unknown", (string?)Write(new PersonSubject { authentic = "unknown" })["authentic"]);
        // A JSON false reads back as lower-case "false", whatever case was written. A non-boolean
        // string such as "ja" reads back unchanged.
        Assert.Equal("false", Read<PersonSubject>("""{"authentic":false}""").authentic);
        Assert.Equal("ja", Read<PersonSubject>("""{"authentic":"ja"}""").authentic);
    }

    [Fact]
    public void Confidentiality_is_written_in_code_form()
    {
        // Trimming, lower-casing and turning the inner space into an underscore make " Beperkt
        // openbaar " into "beperkt_openbaar".
        var body = Write(new UploadDocumentRequest { confidentiality = " Beperkt openbaar " });

        Assert.Equal("beperkt_openbaar", (string?)body["confidentiality"]);
    }

    [Fact]
    public void Blank_completion_date_is_written_as_null_and_read_as_null()
    {
        var blank = Write(new CloseCaseRequest { case_uuid = "c", completion_date = " " });
        var dated = Write(new PdossierCloseCaseRequest { completion_date = "2026-12-13" });

        // A blank date is written as an explicit null, so the member is present but null.
        // WhenWritingNull only skips values that are null before conversion, and " " is not.
        Assert.True(blank.ContainsKey("completion_date"));
        Assert.Null(blank["completion_date"]);
        Assert.Equal("2026-12-13", (string?)dated["completion_date"]);
        Assert.Null(Read<CloseCaseRequest>("""{"completion_date":""}""").completion_date);
    }
}
