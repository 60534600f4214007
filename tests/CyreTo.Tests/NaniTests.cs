/*
 * Runs NaniService against a local HTTP service that is reached through a proxy setting. Each test
 * writes an API key into KeyFile and then builds a new service. Tests read the posted fields back
 * from each response's JSON body. An unknown serial, a refused key and a bad body each surface as
 * NaniException carrying the HTTP status.
 */
using System.Net;
using System.Text.Json;
using CyreTo.Pinchot;
using CyreTo.Tooling.Models;
using CyreTo.Tooling.Rest;
using CyreTo.Tooling.Services;
using CyreTo.Tooling.Update;
using Xunit;

namespace CyreTo.Tests;

/// <summary>T8: NaniService against the Nani stand-in, reached through the HTTP proxy setting.</summary>
public class NaniTests
{
    /// <summary>The key file's share path, a plain relative file name on Linux.</summary>
    private const string KeyFile = "\\\\fileshare.example\\cyreto\\INTERNAL_ONLY\\nani";

    /// <summary>
    /// Only the act of reading Address matters here; its value is thrown away. The key file is
    /// shared, so a second service built after rewriting it, as in the wrong-key test, runs with
    /// the new key.
    /// </summary>
    private static NaniService Service(string key)
    {
        _ = StandIns.Address;
        File.WriteAllText(KeyFile, key);
        return new NaniService();
    }

    [Fact]
    public async Task ProgrammerReportMakesItsUnitKnown()
    {
        using var nani = Service(StandIns.NaniKey);
        // A random six-digit serial makes it unlikely that one run reuses a unit created by
        // another run.
        string serial = Random.Shared.Next(100000, 999999).ToString();
        var meta = new ScanHeadUpdateMeta { VersionMajor = 16, VersionMinor = 2, VersionPatch = 3, VersionCommit = "abc123" };
        var response = await nani.PostJsProgrammerReport(serial, ProductType.JS50WSC, "00:1C:65:00:00:01", true, false, true, meta);
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        var stored = JsonDocument.Parse(response.Content).RootElement;
        // The meta's version numbers are joined as major.minor.patch, so 16, 2 and 3 give
        // "16.2.3". The commit travels as its own field.
        Assert.Equal((serial, "16.2.3", "abc123", true), (stored.GetProperty("serial_number").GetString(), stored.GetProperty("update_version").GetString(),
            stored.GetProperty("version_commit").GetString(), stored.GetProperty("format_emmc").GetBoolean()));

        // After the report, the unit lookup returns the serial, product type, MAC and version that
        // the report carried.
        var unit = await nani.GetUnitInfo(serial);
        Assert.Equal((serial, ProductType.JS50WSC, "00:1C:65:00:00:01", "16.2.3"), (unit.SerialNumber, unit.ProductType, unit.Mac, unit.UpdateVersion));
    }

    [Fact]
    public async Task UnknownSerialAndWrongKeyRaiseNaniException()
    {
        using (var nani = Service(StandIns.NaniKey))
        {
            var unknown = await Assert.ThrowsAsync<NaniException>(() => nani.GetUnitInfo("1"));
            // Only the start of the message is fixed; more text may follow it.
            Assert.StartsWith("No data found for serial number 1", unknown.Message);
        }
        // With a key the service refuses, the call fails with 401. The exception's text names both
        // the endpoint and the status.
        using var wrong = Service("wrong-key");
        var refused = await Assert.ThrowsAsync<NaniException>(() => wrong.PostDefectMapperReport("{}"));
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
        Assert.Contains("defect_mapper_reports", refused.ToString());
        Assert.Contains("Unauthorized", refused.ToString());
    }

    [Fact]
    public async Task ReportPostsReachTheirEndpointsWithTheirBodies()
    {
        using var nani = Service(StandIns.NaniKey);
        string modelFile = Path.Combine(Directory.CreateTempSubdirectory().FullName, "mapple-model.json");
        File.WriteAllText(modelFile, "{\"model\":\"X6B\",\"version\":3,\"pairs\":[\"A1\",\"B2\"]}");
        // The model goes through a file and JsonSerializer, so MappleModel is built the way it
        // would be when loaded from disk.
        var model = JsonSerializer.Deserialize<MappleModel>(File.ReadAllText(modelFile));
        var mapMan = JsonDocument.Parse((await nani.PostMapManReport("77", true, model)).Content).RootElement;
        var sent = mapMan.GetProperty("mapple_model");
        // The model is nested whole under mapple_model, and its pairs keep their order: index 1 is
        // "B2".
        Assert.Equal(("77", true, "X6B", 3, "B2"), (mapMan.GetProperty("serial_number").GetString(), mapMan.GetProperty("passed").GetBoolean(),
            sent.GetProperty("model").GetString(), sent.GetProperty("version").GetInt32(), sent.GetProperty("pairs")[1].GetString()));

        // Dictionary arguments turn into JSON objects with string keys, so temperature entry 1 is
        // read back under "1".
        var mappler = JsonDocument.Parse((await nani.PostMapplerReport("data", 77, "1.0", new() { [0] = 5 }, new() { [1] = "40 C" }, "2.0", "dir")).Content).RootElement;
        Assert.Equal(("data", 77u, "40 C"), (mappler.GetProperty("mapple_data").GetString(), mappler.GetProperty("serial").GetUInt32(), mappler.GetProperty("temperatures").GetProperty("1").GetString()));

        // These endpoints take raw JSON strings as the body, and each field comes back in the
        // response.
        Assert.Equal("running", JsonDocument.Parse((await nani.PostAddBurnInInfo("{\"state\":\"running\"}")).Content).RootElement.GetProperty("state").GetString());
        Assert.Equal("done", JsonDocument.Parse((await nani.PostUpdateBurnInInfo("{\"state\":\"done\"}")).Content).RootElement.GetProperty("state").GetString());
        Assert.Equal(3, JsonDocument.Parse((await nani.PostDefectMapperReport("{\"defects\":3}")).Content).RootElement.GetProperty("defects").GetInt32());
        // PostDefectMapperErrored takes an object rather than a string and serializes it.
        Assert.Equal("x", JsonDocument.Parse((await nani.PostDefectMapperErrored(new { error = "x" })).Content).RootElement.GetProperty("error").GetString());
        // A body that is not JSON comes back as 400 and is raised as NaniException.
        var bad = await Assert.ThrowsAsync<NaniException>(() => nani.PostAddBurnInInfo("not json"));
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
    }
}
