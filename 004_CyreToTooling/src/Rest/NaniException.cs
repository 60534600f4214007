/*
 * Records what a failed or empty request to Nani returned: the endpoint, response content, success
 * flag, status code and error texts, which ToString joins into one line.
 */
using System.Net;

namespace CyreTo.Tooling.Rest;

/// <summary>
/// A request to Nani failed or found nothing.
/// </summary>
public class NaniException : Exception
{
    public NaniException(string message, string endpoint) : base(message)
    {
        Endpoint = endpoint;
    }

    /// <summary>
    /// Chains to the short constructor so Endpoint and Message are set before the response details.
    /// </summary>
    public NaniException(string message, string endpoint, string content, bool isSuccessful, HttpStatusCode statusCode, string errorMessage, string exceptionMessage)
        : this(message, endpoint)
    {
        Content = content;
        IsSuccessful = isSuccessful;
        StatusCode = statusCode;
        ErrorMessage = errorMessage;
        ExceptionMessage = exceptionMessage;
    }

    public string Endpoint { get; }
    public string Content { get; }
    public bool IsSuccessful { get; }
    /// <summary>
    /// Nullable because the short constructor never sets it; Content and the message texts stay
    /// null there too.
    /// </summary>
    public HttpStatusCode? StatusCode { get; }
    public string ErrorMessage { get; }
    public string ExceptionMessage { get; }

    /// <summary>The message with the endpoint, status and content it was given.</summary>
    public override string ToString() =>
        $"{Message} Endpoint: {Endpoint}; Status: {StatusCode} (successful: {IsSuccessful}); Content: {Content}; Error: {ErrorMessage}; Exception: {ExceptionMessage}";
}
