/// <summary>
/// Holds the outcome of one client call: status code, success flag, and either parsed data or an
/// error message.
/// </summary>
public class ApiResult<T>
{
    public bool IsSuccess { get; set; }
    public T? Data { get; set; }
    public string? ErrorMessage { get; set; }
    public int StatusCode { get; set; }
}
