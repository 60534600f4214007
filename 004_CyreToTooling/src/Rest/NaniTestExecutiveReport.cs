using CyreTo.Pinchot;
using System.Text.Json.Serialization;

namespace CyreTo.Tooling.Rest;

/// <summary>
/// Model representing the JSON body of the POST /api/test_executive_loader/v1/test_results response on the NaniTestExecutiveLoader.
/// </summary>
internal record NaniTestExecutiveReport
{
    /// <summary>
    /// Gets the status of the report, either "pass" or "fail"
    /// </summary>
    [JsonPropertyName("status")]
    public string Status { get; init; }

    /// <summary>
    /// Gets the device under test
    /// </summary>
    [JsonPropertyName("unit")]
    public uint Unit { get; init; }

    /// <summary>
    /// Gets the Enclustra device information
    /// </summary>
    [JsonPropertyName("enclustra")]
    public RestEnclustraInfo Enclustra { get; init; }

    /// <summary>
    /// Gets the test results
    /// </summary>
    [JsonPropertyName("tests")]
    public ICollection<NaniTestExecutiveTest> Tests { get; init; } = new List<NaniTestExecutiveTest>();
}

/// <summary>
/// Model representing a single test result in the JSON body of the POST /api/test_executive_loader/v1/test_results response on the NaniTestExecutiveLoader.
/// </summary>
public record NaniTestExecutiveTest
{
    /// <summary>
    /// Gets the test name
    /// </summary>
    [JsonPropertyName("test_name")]
    public string TestName { get; init; }

    /// <summary>
    /// Gets the test status, either "pass" or "fail"
    /// </summary>
    [JsonPropertyName("status")]
    public string Status { get; init; }

    /// <summary>
    /// Gets the error message, if the test failed
    /// </summary>
    [JsonPropertyName("error_message")]
    public string ErrorMessage { get; init; }
}
