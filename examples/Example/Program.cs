// Goes once through a case's life with OpenTunnelClient, printing each call's result and stopping
// at the first call that fails.
using System.Text;
using System.Text.Json;
using Brateria.OpenTunnel;
using Brateria.OpenTunnel.Models;

if (args.Length != 5)
{
    Console.Error.WriteLine("Usage: Example <base-url> <username> <password> <process-id> <department>");
    return 1;
}
var department = args[4];
// The four arguments go in the order the usage line names them: base URL, user name, password and
// process id. The department is not passed to the client but to each call that takes one.
using var client = new OpenTunnelClient(args[0], args[1], args[2], args[3]);

// Show either returns the data or ends the process, so each later step can rely on the earlier
// results. The case type, the document label and the close result each take the first entry of
// their list, so an empty list throws there.
var caseTypes = Show("GetCaseTypesAsync", await client.GetCaseTypesAsync(department));
var created = Show("CreateCaseAsync", await client.CreateCaseAsync(new CreateCaseRequest
{
    department = department,
    case_type_code = caseTypes.casetypes![0].case_code,
    case_subject = "Example case",
    subject = new PersonSubject { bsn = "123456782", initials = "J.", last_name = "Jansen" }
}));
Show("GetCaseByNumberAsync", await client.GetCaseByNumberAsync(created.case_number!, department));
var labels = Show("GetDocumentLabelsAsync", await client.GetDocumentLabelsAsync(created.case_uuid!));
Show("UploadDocumentAsync", await client.UploadDocumentAsync(new UploadDocumentRequest
{
    case_uuid = created.case_uuid,
    file_name = "note.txt",
    document_content_type = "text/plain",
    document_file = Convert.ToBase64String(Encoding.UTF8.GetBytes("A short note.")),
    type_id = labels.documentlabels![0].type_id
}));
var results = Show("GetCloseResultsAsync", await client.GetCloseResultsAsync(created.case_uuid!));
Show("CloseCaseAsync", await client.CloseCaseAsync(new CloseCaseRequest
{
    case_uuid = created.case_uuid,
    closeresult = results.results![0].name,
    completion_date = DateTime.Today.ToString("yyyy-MM-dd")
}));
Show("GetCaseByNumberAsync", await client.GetCaseByNumberAsync(created.case_number!, department));
return 0;

// Prints the call's name, success flag, status code and error message, then its data as JSON,
// where null data prints as null. On failure Environment.Exit ends the process with exit code 1,
// so no later call runs and the final return 0 is not reached.
static T Show<T>(string call, ApiResult<T> result)
{
    Console.WriteLine($"{call}: IsSuccess={result.IsSuccess} StatusCode={result.StatusCode} ErrorMessage={result.ErrorMessage}");
    Console.WriteLine(JsonSerializer.Serialize(result.Data));
    if (!result.IsSuccess)
    {
        Environment.Exit(1);
    }
    return result.Data!;
}
