/*
 * Wraps a REST service called Nani: it looks up units by serial number and posts several kinds of
 * test and production reports. Each public method logs what it is doing, then passes an endpoint
 * and a body to one of three private helpers. Each helper attaches the token header, sends the
 * request through one shared RestClient and turns a failed response into a logged NaniException.
 * Overloads that take loose fields build the report model and forward to the overload that takes
 * the model. The access key is read from a file share once in the constructor, so construction
 * fails if that file can't be read, and Dispose releases the client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyreTo.Pinchot;
using CyreTo.Tooling.Models;
using CyreTo.Tooling.Rest;
using CyreTo.Tooling.Update;
using RestSharp;
using DataFormat = RestSharp.DataFormat;

namespace CyreTo.Tooling.Services;

public class NaniService : IDisposable
{
    /// <summary>
    /// The path to the Nani encrypted key file.
    /// </summary>
    private const string NaniKeyPath = "\\\\fileshare.example\\cyreto\\INTERNAL_ONLY\\nani";

    /// <summary>
    /// The Nani URL base.
    /// </summary>
    private const string NaniBaseUrl = "https://reports.example/";

    /// <summary>
    /// Optional; when null, every Log* helper below does nothing, so the service also works without
    /// logging.
    /// </summary>
    private readonly AppLoggerService? _appLoggerService;
    /// <summary>
    /// Read once at construction and sent after "Token " in the Authorization header of every
    /// request.
    /// </summary>
    private readonly string _naniKey;
    /// <summary>
    /// One client is shared by all requests for the life of the service and is released in
    /// Dispose(bool).
    /// </summary>
    private readonly RestClient _naniClient;

    /// <summary>
    /// Set by Dispose(bool) so that repeated Dispose calls release the client only once.
    /// </summary>
    private bool _disposed;

    #region Nani Endpoints

    /// <summary>
    /// The URL for unit queries.
    /// </summary>
    private const string UnitEndpoint = $"{NaniBaseUrl}api/units/?serial_number="; // Serial Number

    /// <summary>
    /// The URL for BurnIn update operations.
    /// </summary>
    private const string BurnInUpdateEndpoint = $"{NaniBaseUrl}api/burn_in_reports_status_updates/";
    
    /// <summary>
    /// The URL for BurnIn add operations.
    /// </summary>
    private const string BurnInAddEndpoint = $"{NaniBaseUrl}api/burn_in_reports/";

    /// <summary>
    /// Each endpoint below is a full URL fixed at compile time, and each receives POST requests
    /// with a JSON body.
    /// </summary>
    private const string JsProgrammerEndpoint = $"{NaniBaseUrl}api/js_programmer_reports/";

    private const string JsTestExecReportsEndpoint = $"{NaniBaseUrl}api/js_test_exec_reports/";

    private const string MapManReportsEndpoint = $"{NaniBaseUrl}api/mapman_reports/";
    
    private const string MapplerReportsEndpoint = $"{NaniBaseUrl}api/mappler_reports/";

    private const string DefectMapperReportsEndpoint = $"{NaniBaseUrl}api/defect_mapper_reports/";

    private const string DefectMapperErroredEndpoint = $"{NaniBaseUrl}api/defect_mapper_errored/";

    #endregion // Nani Endpoints

    public NaniService(AppLoggerService? appLoggerService = null)
    {
        _appLoggerService = appLoggerService;
        // Throws if the key file is missing or unreachable, so no instance exists without a key.
        _naniKey = File.ReadAllText(NaniKeyPath);
        _naniClient = new RestClient(NaniBaseUrl);
    }

    /// <summary>
    /// Queries units by serial number; the service answers with an array, and only its first
    /// element is returned.
    /// </summary>
    public async Task<NaniUnitResponse> GetUnitInfo(string serialNumber)
    {
        LogInfo("Getting unit info for " + serialNumber);

        string endpoint = UnitEndpoint + serialNumber;
        var response = await GetInfoFromNani<NaniUnitResponse[]>(endpoint).ConfigureAwait(false);

        // A successful but empty array passes GetInfoFromNani's null check, so an unknown serial
        // number has to be caught here and raised as a NaniException that carries the endpoint.
        if (response.Length == 0)
        {
            var ex = new NaniException($"No data found for serial number {serialNumber} in Nani.", endpoint);
            LogError(ex.ToString());
            throw ex;
        }

        return response.First();
    }

    /// <summary>
    /// Posts new Burn In into a Nani Burn In Report.
    /// </summary>
    /// <param name="burnInInfoJson">The serialized Nani Burn In Report.</param>
    /// <returns>A <see cref="RestResponse"/> for the data posted to Nani.</returns>
    public async Task<RestResponse> PostAddBurnInInfo(string burnInInfoJson)
    {
        LogInfo($"Adding BurnIn info ({BurnInAddEndpoint}");

        // The body is already serialized JSON, so it goes through the string helper rather than
        // being serialized again.
        return await PostInfoStringToNani(burnInInfoJson, BurnInAddEndpoint).ConfigureAwait(false);
    }
    
    /// <summary>
    /// Updates the BurnIn status in Nani.
    /// </summary>
    /// <param name="burnInInfoJson">The burn in state to update.</param>
    /// <returns>A <see cref="RestResponse"/> for the data posted to Nani.</returns>
    public async Task<RestResponse> PostUpdateBurnInInfo(string burnInInfoJson)
    {
        LogInfo($"Updating BurnIn info ({BurnInUpdateEndpoint}");

        return await PostInfoStringToNani(burnInInfoJson, BurnInUpdateEndpoint).ConfigureAwait(false);
    }

    /// <summary>
    /// Sends the model through PostJsonBodyToNani, which serializes it to JSON; a non-success
    /// response throws NaniException.
    /// </summary>
    public async Task<RestResponse> PostJsProgrammerReport(NaniProgrammerReport programmerReport)
    {
        LogInfo($"Posting JSProgrammer report ({JsProgrammerEndpoint}");

        return await PostJsonBodyToNani(programmerReport, JsProgrammerEndpoint).ConfigureAwait(false);
    }

    /// <summary>
    /// Builds the report from the update metadata and the per-step flags, then forwards to the
    /// model overload so logging and posting happen in one place.
    /// </summary>
    public async Task<RestResponse> PostJsProgrammerReport(string serial, ProductType product, string mac, bool emmc, bool qspi, bool envVars, ScanHeadUpdateMeta updateInfo)
    {
        var programmerReport = new NaniProgrammerReport(updateInfo)
        {
            SerialNumber = serial,
            ProductType = product,
            Mac = mac,
            FormatEmmc = emmc,
            FlashQspi = qspi,
            UpdateEnvVars = envVars
        };
        
        return await PostJsProgrammerReport(programmerReport).ConfigureAwait(false);
    }

    /// <summary>
    /// Internal, like its overload below, so only this assembly and its friend assemblies can post
    /// test-executive reports.
    /// </summary>
    internal async Task<RestResponse> PostJsTestExecReport(NaniTestExecutiveReport testExecReport)
    {
        LogInfo($"Posting JSTestExec report ({JsTestExecReportsEndpoint}");

        return await PostJsonBodyToNani(testExecReport, JsTestExecReportsEndpoint).ConfigureAwait(false);
    }

    /// <summary>
    /// The tests sequence is copied into a list at once, so a lazy sequence is enumerated here
    /// rather than during serialization.
    /// </summary>
    internal async Task<RestResponse> PostJsTestExecReport(string status, uint serialNumber, RestEnclustraInfo enclustraInfo, IEnumerable<NaniTestExecutiveTest> tests)
    {
        var testExecReport = new NaniTestExecutiveReport
        {
            Status = status,
            Unit = serialNumber,
            Enclustra = enclustraInfo,
            Tests = tests.ToList(),
        };

        return await PostJsTestExecReport(testExecReport).ConfigureAwait(false);
    }

    /// <summary>
    /// The report model's constructor derives its fields from the serial number, the pass flag and
    /// the mapple model; the result is posted through the model overload.
    /// </summary>
    public async Task<RestResponse> PostMapManReport(string serialNumber, bool passed, MappleModel mappleModel)
    {
        NaniMapManReport report = new NaniMapManReport(serialNumber, passed, mappleModel);
        return await PostMapManReport(report).ConfigureAwait(false);
    }
    
    public async Task<RestResponse> PostMapManReport(NaniMapManReport mapManReport)
    {
        LogInfo($"Posting MapMan report ({MapManReportsEndpoint}");

        return await PostJsonBodyToNani(mapManReport, MapManReportsEndpoint).ConfigureAwait(false);
    }
    
    public async Task<RestResponse> PostMapplerReport(NaniMapplerReport mapplerReport)
    {
        LogInfo($"Posting Mappler report ({MapplerReportsEndpoint}");

        return await PostJsonBodyToNani(mapplerReport, MapplerReportsEndpoint).ConfigureAwait(false);
    }

    /// <summary>
    /// Copies the loose values into a report model, keeping the Uuids and Temperatures dictionaries
    /// as given, and forwards to the model overload.
    /// </summary>
    public async Task<RestResponse> PostMapplerReport(string mapplerData, uint serial, string version, Dictionary<int, ulong> uuids, Dictionary<uint, string> temperatures, string apiVersion, string mappleDirectory)
    {
        NaniMapplerReport mapplerReport = new NaniMapplerReport
        {
            MappleData = mapplerData,
            Serial = serial,
            Version = version,
            Uuids = uuids,
            Temperatures = temperatures,
            ApiVersion = apiVersion,
            MappleDirectory = mappleDirectory,
        };
        return await PostMapplerReport(mapplerReport).ConfigureAwait(false);
    }

    /// <summary>
    /// Takes pre-serialized JSON, unlike PostDefectMapperErrored, which takes any object and lets
    /// RestSharp serialize it.
    /// </summary>
    public async Task<RestResponse> PostDefectMapperReport(string defectMapperReportJson)
    {
        LogInfo($"Posting DefectMapper report ({DefectMapperReportsEndpoint}");

        return await PostInfoStringToNani(defectMapperReportJson, DefectMapperReportsEndpoint).ConfigureAwait(false);
    }
    
    public async Task<RestResponse> PostDefectMapperErrored(object defectMapperErroredJson)
    {
        LogInfo($"Posting DefectMapper errored ({DefectMapperErroredEndpoint}");

        return await PostJsonBodyToNani(defectMapperErroredJson, DefectMapperErroredEndpoint).ConfigureAwait(false);
    }

    /// <summary>
    /// Posts a body that is already a JSON string, tagged as JSON content. RestSharp's IsSuccessful
    /// is false on a transport failure as well as on a non-2xx status, so both cases raise a
    /// NaniException. That exception, logged first, holds the content, status code and error
    /// messages.
    /// </summary>
    private async Task<RestResponse> PostInfoStringToNani(string json, string endpoint)
    {
        var request = new RestRequest(endpoint, Method.Post);
        request.AddHeader("Authorization", "Token " + _naniKey);
        request.AddStringBody(json, DataFormat.Json);
        var response = await _naniClient.ExecutePostAsync(request).ConfigureAwait(false);

        if (!response.IsSuccessful)
        {
            var ex = new NaniException(
                                       "Unsuccessful response from post to Nani.",
                                       endpoint,
                                       response.Content,
                                       response.IsSuccessful,
                                       response.StatusCode,
                                       response.ErrorMessage,
                                       response.ErrorException?.Message
                                      );
            LogError(ex.ToString());
            throw ex;
        }

        return response;
    }

    /// <summary>
    /// Same flow as PostInfoStringToNani, but RestSharp serializes the body object to JSON itself,
    /// so callers pass models rather than strings.
    /// </summary>
    private async Task<RestResponse> PostJsonBodyToNani(object json, string endpoint)
    {
        var request = new RestRequest(endpoint, Method.Post);
        request.AddHeader("Authorization", "Token " + _naniKey);
        request.AddJsonBody(json);
        var response = await _naniClient.ExecutePostAsync(request).ConfigureAwait(false);

        if (!response.IsSuccessful)
        {
            var ex = new NaniException(
                                       "Unsuccessful response from post to Nani.",
                                       endpoint,
                                       response.Content,
                                       response.IsSuccessful,
                                       response.StatusCode,
                                       response.ErrorMessage,
                                       response.ErrorException?.Message
                                      );
            LogError(ex.ToString());
            throw ex;
        }

        return response;
    }

    /// <summary>
    /// Sends an authorized GET and lets RestSharp deserialize the body into T. It fails when the
    /// status code is not a success code or when Data is null, which covers an empty body or one
    /// that doesn't deserialize into T. Here the exception text carries the full inner exception
    /// string rather than only its message.
    /// </summary>
    private async Task<T> GetInfoFromNani<T>(string endpoint)
    {
        var request = new RestRequest(endpoint, Method.Get);
        request.AddHeader("Authorization", "Token " + _naniKey);
        var response = await _naniClient.ExecuteGetAsync<T>(request).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode || response.Data == null)
        {
            var ex = new NaniException(
                                    "Failed to get data from Nani",
                                    endpoint,
                                    response.Content,
                                    response.IsSuccessStatusCode,
                                    response.StatusCode,
                                    response.ErrorMessage,
                                    response.ErrorException?.ToString()
                                   );
            LogError(ex.ToString());
            throw ex;
        }

        return response.Data;
    }

    #region Logging functions

    /// <summary>
    /// Each log helper is a no-op when no logger was given to the constructor.
    /// </summary>
    private void LogInfo(string message)
    {
        _appLoggerService?.LogInfo(message);
    }
    
    private void LogError(string message)
    {
        _appLoggerService?.LogError(message);
    }
    
    private void LogWarning(string message)
    {
        _appLoggerService?.LogWarning(message);
    }

    #endregion // Logging functions

    #region Disposable

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose pattern: the client is released only on the disposing path, and the flag makes later
    /// calls return at once.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_disposed) return;
        if (disposing)
        {
            _naniClient.Dispose();
        }

        _disposed = true;
    }

    #endregion // Disposable
}
