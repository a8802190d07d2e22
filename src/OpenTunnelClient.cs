/*
 * Wraps one HttpClient for a case, document and message HTTP API. It authenticates either with
 * Basic credentials or with a client certificate from the local machine store, and sends a
 * ProcessId header on every request. Each public method builds a relative URL against the
 * normalized base address, sends JSON, and returns an ApiResult. On a success status the body is
 * deserialized case-insensitively into Data; otherwise ErrorMessage takes the body's "error"
 * string or the reason phrase. The P-dossier methods check their input and then share
 * SendPdossierAsync. The instance owns its HttpClient and should be disposed.
 */
using System.Globalization;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Brateria.OpenTunnel.Models;

namespace Brateria.OpenTunnel;

public class OpenTunnelClient : IDisposable
{
    /// <summary>
    /// Used for request bodies so null properties are omitted; CheckIfSubscriptedToBBox and
    /// GetCaseByNumberAsync serialize with default options and send nulls instead.
    /// </summary>
    private static readonly JsonSerializerOptions RequestOptions = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
    /// <summary>
    /// Used for every successful response, so lowercase JSON names and PascalCase properties match
    /// regardless of casing.
    /// </summary>
    private static readonly JsonSerializerOptions ResponseOptions = new() { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// One client shared by every call; its default headers are set only in the constructors, so
    /// calls running at the same time do not change them.
    /// </summary>
    private readonly HttpClient _httpClient;
    private bool _disposed;

    /// <summary>
    /// The URL exactly as passed in, before NormalizeBaseAddress adds the trailing slash used for
    /// the real BaseAddress.
    /// </summary>
    public string BaseUrl { get; }

    /// <summary>
    /// Basic-auth form: the header value is Base64 of the ASCII bytes of "username:password", e.g.
    /// user "a" and password "b" give "a:b" and then "YTpi".
    /// </summary>
    public OpenTunnelClient(string baseUrl, string username, string password, string processId)
    {
        BaseUrl = baseUrl;
        _httpClient = new HttpClient { BaseAddress = NormalizeBaseAddress(baseUrl) };
        var credentials = Encoding.ASCII.GetBytes(username + ":" + password);
        _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(credentials));
        // Added in both constructor forms, so ProcessId travels with every request this client
        // sends.
        _httpClient.DefaultRequestHeaders.Add("ProcessId", processId);
    }

    /// <summary>
    /// Certificate form: the certificate is looked up by thumbprint before anything else, so a
    /// missing certificate throws InvalidOperationException and no client is built. Connections
    /// then offer TLS 1.2 only.
    /// </summary>
    public OpenTunnelClient(string baseUrl, string thumbprint, string processId)
    {
        BaseUrl = baseUrl;
        var certificate = LoadCertificateFromStoreWithThumbprint(thumbprint);
        var handler = new HttpClientHandler
        {
            ClientCertificateOptions = ClientCertificateOption.Manual,
            SslProtocols = SslProtocols.Tls12
        };
        handler.ClientCertificates.Add(certificate);
        // Passing true makes the HttpClient dispose the handler along with itself, so Dispose
        // releases both.
        _httpClient = new HttpClient(handler, true) { BaseAddress = NormalizeBaseAddress(baseUrl) };
        _httpClient.DefaultRequestHeaders.Add("ProcessId", processId);
    }

    /// <summary>
    /// The department is escaped into the query string, e.g. "A&amp;B" becomes "A%26B", so it stays
    /// one parameter value; a null department throws ArgumentNullException from
    /// Uri.EscapeDataString.
    /// </summary>
    public async Task<ApiResult<CaseTypesResponse>> GetCaseTypesAsync(string department)
    {
        var url = "api/v1/department/casetypes?department=" + Uri.EscapeDataString(department);
        // Network failures and timeouts surface as exceptions from HttpClient; only HTTP status
        // codes become a failed ApiResult.
        var response = await _httpClient.GetAsync(url);
        var body = await response.Content.ReadAsStringAsync();
        // StatusCode is recorded on both the success and the failure path.
        var result = new ApiResult<CaseTypesResponse> { StatusCode = (int)response.StatusCode };
        if (response.IsSuccessStatusCode)
        {
            result.IsSuccess = true;
            // A success body that is not valid JSON for this type throws JsonException here
            // instead of giving a failed result; a body of JSON null leaves Data null.
            result.Data = JsonSerializer.Deserialize<CaseTypesResponse>(body, ResponseOptions);
        }
        else
        {
            result.IsSuccess = false;
            // An "error" string in the body wins; otherwise the status line's reason phrase is
            // used.
            result.ErrorMessage = TryExtractErrorMessage(body) ?? response.ReasonPhrase;
        }
        return result;
    }

    /// <summary>
    /// Serialized with RequestOptions, so unset fields are left out and subject is written through
    /// SubjectConverter.
    /// </summary>
    public async Task<ApiResult<CreateCaseResponse>> CreateCaseAsync(CreateCaseRequest request)
    {
        var url = "api/v1/case/case_create";
        var content = new StringContent(JsonSerializer.Serialize(request, RequestOptions), Encoding.UTF8, "application/json");
        var response = await _httpClient.PostAsync(url, content);
        var body = await response.Content.ReadAsStringAsync();
        var result = new ApiResult<CreateCaseResponse> { StatusCode = (int)response.StatusCode };
        if (response.IsSuccessStatusCode)
        {
            result.IsSuccess = true;
            result.Data = JsonSerializer.Deserialize<CreateCaseResponse>(body, ResponseOptions);
        }
        else
        {
            result.IsSuccess = false;
            result.ErrorMessage = TryExtractErrorMessage(body) ?? response.ReasonPhrase;
        }
        return result;
    }

    /// <summary>
    /// The lookup is a POST with a JSON body of case_number and department; default options are
    /// used, so a null argument is sent as JSON null.
    /// </summary>
    public async Task<ApiResult<GetCaseByNumberResponse>> GetCaseByNumberAsync(string caseNumber, string department)
    {
        var url = "api/v1/case/get_by_number";
        var payload = new { case_number = caseNumber, department = department };
        var content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
        var response = await _httpClient.PostAsync(url, content);
        var body = await response.Content.ReadAsStringAsync();
        var result = new ApiResult<GetCaseByNumberResponse> { StatusCode = (int)response.StatusCode };
        if (response.IsSuccessStatusCode)
        {
            result.IsSuccess = true;
            result.Data = JsonSerializer.Deserialize<GetCaseByNumberResponse>(body, ResponseOptions);
        }
        else
        {
            result.IsSuccess = false;
            result.ErrorMessage = TryExtractErrorMessage(body) ?? response.ReasonPhrase;
        }
        return result;
    }

    /// <summary>
    /// Unlike the other non-P-dossier calls, this one sends an explicit Accept: application/json
    /// header, and the request message is disposed when the method ends.
    /// </summary>
    public async Task<ApiResult<DocumentLabelsResponse>> GetDocumentLabelsAsync(string caseUuid)
    {
        var url = "api/v1/document/get_document_labels?case_uuid=" + Uri.EscapeDataString(caseUuid);
        using var message = new HttpRequestMessage(HttpMethod.Get, url);
        // Accept is set per message, so concurrent requests never change the shared default headers.
        message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        var response = await _httpClient.SendAsync(message);
        var body = await response.Content.ReadAsStringAsync();
        var result = new ApiResult<DocumentLabelsResponse> { StatusCode = (int)response.StatusCode };
        if (response.IsSuccessStatusCode)
        {
            result.IsSuccess = true;
            result.Data = JsonSerializer.Deserialize<DocumentLabelsResponse>(body, ResponseOptions);
        }
        else
        {
            result.IsSuccess = false;
            result.ErrorMessage = TryExtractErrorMessage(body) ?? response.ReasonPhrase;
        }
        return result;
    }

    /// <summary>
    /// The request, document_file text included, travels inside one JSON body; on success Data is
    /// read as UploadDocumentResponse.
    /// </summary>
    public async Task<ApiResult<UploadDocumentResponse>> UploadDocumentAsync(UploadDocumentRequest request)
    {
        var url = "api/v1/document/upload_document";
        var content = new StringContent(JsonSerializer.Serialize(request, RequestOptions), Encoding.UTF8, "application/json");
        var response = await _httpClient.PostAsync(url, content);
        var body = await response.Content.ReadAsStringAsync();
        var result = new ApiResult<UploadDocumentResponse> { StatusCode = (int)response.StatusCode };
        if (response.IsSuccessStatusCode)
        {
            result.IsSuccess = true;
            result.Data = JsonSerializer.Deserialize<UploadDocumentResponse>(body, ResponseOptions);
        }
        else
        {
            result.IsSuccess = false;
            result.ErrorMessage = TryExtractErrorMessage(body) ?? response.ReasonPhrase;
        }
        return result;
    }

    /// <summary>
    /// Serialization uses the declared type CloseCaseRequest, so for a PdossierCloseCaseRequest
    /// only the base properties reach the JSON body, and destruction_date is left out.
    /// </summary>
    public async Task<ApiResult<CloseCaseResponse>> CloseCaseAsync(CloseCaseRequest request)
    {
        var url = "api/v1/case/close_case";
        var content = new StringContent(JsonSerializer.Serialize(request, RequestOptions), Encoding.UTF8, "application/json");
        var response = await _httpClient.PostAsync(url, content);
        var body = await response.Content.ReadAsStringAsync();
        var result = new ApiResult<CloseCaseResponse> { StatusCode = (int)response.StatusCode };
        if (response.IsSuccessStatusCode)
        {
            result.IsSuccess = true;
            result.Data = JsonSerializer.Deserialize<CloseCaseResponse>(body, ResponseOptions);
        }
        else
        {
            result.IsSuccess = false;
            result.ErrorMessage = TryExtractErrorMessage(body) ?? response.ReasonPhrase;
        }
        return result;
    }

    /// <summary>
    /// A null caseUuid throws ArgumentNullException from Uri.EscapeDataString before any request is
    /// made.
    /// </summary>
    public async Task<ApiResult<CloseCaseResultsResponse>> GetCloseResultsAsync(string caseUuid)
    {
        var url = "api/v1/case/get_close_results?case_uuid=" + Uri.EscapeDataString(caseUuid);
        var response = await _httpClient.GetAsync(url);
        var body = await response.Content.ReadAsStringAsync();
        var result = new ApiResult<CloseCaseResultsResponse> { StatusCode = (int)response.StatusCode };
        if (response.IsSuccessStatusCode)
        {
            result.IsSuccess = true;
            result.Data = JsonSerializer.Deserialize<CloseCaseResultsResponse>(body, ResponseOptions);
        }
        else
        {
            result.IsSuccess = false;
            result.ErrorMessage = TryExtractErrorMessage(body) ?? response.ReasonPhrase;
        }
        return result;
    }

    /// <summary>
    /// Posts to api/v1/validatie; on success the abonnee flag is in Data.
    /// </summary>
    public async Task<ApiResult<SubscriptedToBBoxResponse>> CheckIfSubscriptedToBBox(SubscriptedToBBoxRequest request)
    {
        var url = "api/v1/validatie";
        var content = new StringContent(JsonSerializer.Serialize(request), Encoding.UTF8, "application/json");
        var response = await _httpClient.PostAsync(url, content);
        var body = await response.Content.ReadAsStringAsync();
        var result = new ApiResult<SubscriptedToBBoxResponse> { StatusCode = (int)response.StatusCode };
        if (response.IsSuccessStatusCode)
        {
            result.IsSuccess = true;
            result.Data = JsonSerializer.Deserialize<SubscriptedToBBoxResponse>(body, ResponseOptions);
        }
        else
        {
            result.IsSuccess = false;
            result.ErrorMessage = TryExtractErrorMessage(body) ?? response.ReasonPhrase;
        }
        return result;
    }

    /// <summary>
    /// The Bijlagen entries are serialized inside the same JSON body, with null fields omitted.
    /// </summary>
    public async Task<ApiResult<BBoxMessageResponse>> SendBBoxMessage(BBoxMessageRequest request)
    {
        var url = "api/v1/bericht";
        var content = new StringContent(JsonSerializer.Serialize(request, RequestOptions), Encoding.UTF8, "application/json");
        var response = await _httpClient.PostAsync(url, content);
        var body = await response.Content.ReadAsStringAsync();
        var result = new ApiResult<BBoxMessageResponse> { StatusCode = (int)response.StatusCode };
        if (response.IsSuccessStatusCode)
        {
            result.IsSuccess = true;
            result.Data = JsonSerializer.Deserialize<BBoxMessageResponse>(body, ResponseOptions);
        }
        else
        {
            result.IsSuccess = false;
            result.ErrorMessage = TryExtractErrorMessage(body) ?? response.ReasonPhrase;
        }
        return result;
    }

    /// <summary>
    /// Not async, so validation runs before any request and a bad argument throws directly instead
    /// of faulting the returned task.
    /// </summary>
    public Task<ApiResult<CreateCaseResponse>> CreatePdossierCaseAsync(PdossierCaseCreateRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var bsn = request.subject?.bsn;
        // Only the characters '0' to '9' pass, e.g. "123456782" is accepted while "12 345", an
        // empty string or a missing subject throws.
        if (string.IsNullOrEmpty(bsn) || bsn.Any(c => c < '0' || c > '9'))
        {
            throw new ArgumentException("A P-dossier requires a person with a numeric BSN.", nameof(request));
        }
        return SendPdossierAsync<CreateCaseResponse>(HttpMethod.Post, "case/case_create", request);
    }

    /// <summary>
    /// Same payload as GetCaseByNumberAsync, but it goes through RequestOptions in
    /// SendPdossierAsync, so null arguments are omitted rather than sent as null.
    /// </summary>
    public Task<ApiResult<GetCaseByNumberResponse>> GetPdossierCaseByNumberAsync(string caseNumber, string department)
    {
        return SendPdossierAsync<GetCaseByNumberResponse>(HttpMethod.Post, "case/get_by_number", new { case_number = caseNumber, department = department });
    }

    public Task<ApiResult<DocumentLabelsResponse>> GetPdossierDocumentLabelsAsync(string caseUuid)
    {
        // No payload is passed, so the GET carries no content.
        return SendPdossierAsync<DocumentLabelsResponse>(HttpMethod.Get, "document/get_document_labels?case_uuid=" + Uri.EscapeDataString(caseUuid));
    }

    public Task<ApiResult<UploadDocumentResponse>> UploadPdossierDocumentAsync(UploadDocumentRequest request)
    {
        // No checks here; the request is sent as given through the shared P-dossier path.
        return SendPdossierAsync<UploadDocumentResponse>(HttpMethod.Post, "document/upload_document", request);
    }

    public Task<ApiResult<CloseCaseResultsResponse>> GetPdossierCloseResultsAsync(string caseUuid)
    {
        return SendPdossierAsync<CloseCaseResultsResponse>(HttpMethod.Get, "case/get_close_results?case_uuid=" + Uri.EscapeDataString(caseUuid));
    }

    /// <summary>
    /// Throws ArgumentException synchronously before sending; completion_date is not checked here.
    /// </summary>
    public Task<ApiResult<CloseCaseResponse>> ClosePdossierCaseAsync(PdossierCloseCaseRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Only the exact pattern in invariant culture passes: "2030-02-28" succeeds, while
        // "2030-2-28", "2030-02-30" and null all fail.
        if (!DateOnly.TryParseExact(request.destruction_date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
        {
            throw new ArgumentException("destruction_date must be a valid date in yyyy-MM-dd format.", nameof(request));
        }
        return SendPdossierAsync<CloseCaseResponse>(HttpMethod.Post, "case/close_case", request);
    }

    /// <summary>
    /// Shared sender for the P-dossier operations: it chooses a prefix so the final path always
    /// ends in conversie/api/v1/pdossiers/ followed by the operation, whatever part of that path
    /// the base address already holds.
    /// </summary>
    private async Task<ApiResult<T>> SendPdossierAsync<T>(HttpMethod method, string operation, object? payload = null)
    {
        // Both constructors set BaseAddress, so the null-forgiving operator holds.
        var basePath = _httpClient.BaseAddress!.AbsolutePath;
        // Traced: base path /x/ gives prefix "conversie/api/v1/pdossiers/", /x/conversie/ gives
        // "api/v1/pdossiers/", and /x/conversie/api/v1/pdossiers/ gives "". Matching ignores case.
        var prefix = basePath.EndsWith("/conversie/api/v1/pdossiers/", StringComparison.OrdinalIgnoreCase)
            ? ""
            : basePath.EndsWith("/conversie/", StringComparison.OrdinalIgnoreCase)
                ? "api/v1/pdossiers/"
                : "conversie/api/v1/pdossiers/";

        // The operation strings have no leading slash, so the path resolves under the base path
        // instead of the host root.
        using var message = new HttpRequestMessage(method, prefix + operation);
        message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        // GET operations pass no payload, so no content and no Content-Type header are sent.
        if (payload != null)
        {
            message.Content = new StringContent(JsonSerializer.Serialize(payload, RequestOptions), Encoding.UTF8, "application/json");
        }

        // Unlike the other public methods, the response is disposed here once its body has been
        // read.
        using var response = await _httpClient.SendAsync(message);
        var body = await response.Content.ReadAsStringAsync();
        // Same result shape as the other methods: Data only on success, ErrorMessage only on
        // failure.
        return new ApiResult<T>
        {
            StatusCode = (int)response.StatusCode,
            IsSuccess = response.IsSuccessStatusCode,
            Data = response.IsSuccessStatusCode ? JsonSerializer.Deserialize<T>(body, ResponseOptions) : default,
            ErrorMessage = response.IsSuccessStatusCode ? null : TryExtractErrorMessage(body) ?? response.ReasonPhrase
        };
    }

    private static Uri NormalizeBaseAddress(string baseUrl)
    {
        var uri = new Uri(baseUrl, UriKind.Absolute);
        return new UriBuilder(uri) { Path = uri.AbsolutePath.TrimEnd('/') + "/" }.Uri;
    }

    /// <summary>
    /// Reads the body as a flat object of string values and returns its "error" entry; the key
    /// match is case-sensitive, so "Error" is not found.
    /// </summary>
    private string? TryExtractErrorMessage(string json)
    {
        try
        {
            // Any value that is not a JSON string, such as a number or nested object, makes the
            // whole parse throw; an empty body throws too, and both fall through to null.
            var values = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
            if (values != null && values.TryGetValue("error", out var error))
            {
                return error;
            }
        }
        catch
        {
            // The body is not a JSON object with string values.
        }
        return null;
    }

    /// <summary>
    /// Opens LocalMachine\My read-only and returns the first match; passing false to Find means
    /// certificates that fail validity checks are also returned.
    /// </summary>
    private X509Certificate2 LoadCertificateFromStoreWithThumbprint(string thumbprint)
    {
        // The using closes the store when the method returns, on both the found and the throwing
        // path.
        using var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
        store.Open(OpenFlags.ReadOnly);
        var certificates = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
        if (certificates.Count == 0)
        {
            throw new InvalidOperationException("Certificate with thumbprint " + thumbprint + " not found.");
        }
        return certificates[0];
    }

    /// <summary>
    /// Calling it again does nothing once _disposed is set, so repeated Dispose calls are harmless.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _httpClient?.Dispose();
            }
            _disposed = true;
        }
    }

    /// <summary>
    /// Releases the owned HttpClient and, in the certificate form, its handler; SuppressFinalize
    /// stops any finalizer from running afterwards.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
