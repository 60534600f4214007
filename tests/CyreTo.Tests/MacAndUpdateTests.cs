/*
 * Tests MAC address allocation against a MariaDB database and update-package generation from files
 * served over FTP. The constructor sets the connection environment variables. The allocation test
 * seeds rows in two pools with random names and deletes them again in a finally block. The update
 * tests write a fixed tree of version folders under FtpRoot and read the generated gzip tar back
 * entry by entry.
 */
using System.Formats.Tar;
using System.IO.Compression;
using CyreTo.Tooling.DBContexts;
using CyreTo.Tooling.Update;
using Xunit;

namespace CyreTo.Tests;

/// <summary>
/// T9: MAC allocation on the README test command's MariaDB; T10: update generation from its vsftpd.
/// </summary>
public class MacAndUpdateTests
{
    /// <summary>The folder that vsftpd serves anonymously.</summary>
    private const string FtpRoot = "/tmp/cyreto-ftp";

    /// <summary>
    /// xUnit builds a new instance for every test, so these variables are set again before each
    /// test. They are process-wide, so they reach any other code running in the same process.
    /// </summary>
    public MacAndUpdateTests()
    {
        Environment.SetEnvironmentVariable("CYRETO_MAC_DB", "server=127.0.0.1;database=MAC;user=mac;password=mac;SslMode=Disabled");
        Environment.SetEnvironmentVariable("CYRETO_FTP_HOST", "127.0.0.1");
    }

    /// <summary>
    /// A seed row's SERIALNUM is where its pool's serial count starts. MACID runs across the whole
    /// table: pool A's next address is serial 101 with MACID top+3, because top+2 already belongs
    /// to pool B's seed.
    /// </summary>
    [Fact]
    public void AddressesAreAllocatedInSequenceAndStaleOnesRefused()
    {
        // A random suffix keeps these pools apart from rows left by other runs, and the finally
        // block can then delete exactly these rows.
        string poolA = "A-" + Guid.NewGuid().ToString("N")[..8], poolB = "B-" + Guid.NewGuid().ToString("N")[..8];
        using var db = new MacContext();
        // Casting to int? makes Max return null on an empty table, so the fallback base is used
        // instead of Max throwing.
        int top = db.AddressesTbl.Max(a => (int?)a.MACID) ?? 0x0A0000;
        var seeded = new[]
        {
            new ADDRESSES { MACID = top + 1, MACSTRING = "seed", ALLOCDATE = DateTime.Now, NOTE = poolA, SERIALNUM = 100 },
            new ADDRESSES { MACID = top + 2, MACSTRING = "seed", ALLOCDATE = DateTime.Now, NOTE = poolB, SERIALNUM = 500 },
        };
        db.AddressesTbl.AddRange(seeded);
        db.SaveChanges();
        try
        {
            var next = db.GetNextAddress(poolA);
            // The expected string is the fixed 00:1C:65 prefix followed by the MACID as six hex
            // digits split into pairs. For example, MACID 0x0A0003 gives "0A0003" and then
            // 00:1C:65:0A:00:03.
            string hex = (top + 3).ToString("X6");
            Assert.Equal((101, top + 3, $"00:1C:65:{hex[..2]}:{hex[2..4]}:{hex[4..]}"), (next.SERIALNUM, next.MACID, next.MACSTRING));
            Assert.True(db.IsAbleToClaim(next));
            db.CommitAddress(next);
            // Pool B continues from its own seed serial (500 gives 501), but it takes MACID top+4,
            // because the committed top+3 is now used across all pools.
            var after = db.GetNextAddress(poolB);
            Assert.Equal((501, top + 4), (after.SERIALNUM, after.MACID));

            // Once committed, the same candidate can no longer be claimed, and committing it a
            // second time throws.
            Assert.False(db.IsAbleToClaim(next));
            Assert.Throws<InvalidOperationException>(() => db.CommitAddress(next));

            Assert.True(db.TryGetAddress(out var found, 101, poolA));
            Assert.Equal(next.MACSTRING, found.MACSTRING);
            Assert.False(db.TryGetAddress(out _, 999, poolA));
            // A second pool-A row with serial 101 makes the lookup ambiguous. TryGetAddress then
            // returns false with a null result instead of choosing one row.
            db.AddressesTbl.Add(new ADDRESSES { MACID = top + 5, MACSTRING = "dup", ALLOCDATE = DateTime.Now, NOTE = poolA, SERIALNUM = 101 });
            db.SaveChanges();
            Assert.False(db.TryGetAddress(out var none, 101, poolA));
            Assert.Null(none);
        }
        finally
        {
            // This runs even when an assertion fails, and it removes the seeds, the committed
            // address and the duplicate row.
            db.AddressesTbl.RemoveRange(db.AddressesTbl.Where(a => a.NOTE == poolA || a.NOTE == poolB));
            db.SaveChanges();
        }
    }

    /// <summary>
    /// Each file's content is its own folder/name, so an archive entry shows which version folder
    /// it came from. The "notes" folder has no version-shaped name, and calling this again only
    /// rewrites the same files.
    /// </summary>
    private static void FillFtp()
    {
        foreach (var (folder, files) in new[] { ("16.2.3", new[] { "a.bin", "b.bin" }), ("17.0.0", new[] { "c.bin" }), ("17.1.0-nightly", new[] { "d.bin" }), ("notes", new[] { "x.txt" }) })
        {
            Directory.CreateDirectory(Path.Combine(FtpRoot, folder));
            foreach (string file in files) File.WriteAllText(Path.Combine(FtpRoot, folder, file), folder + "/" + file);
        }
    }

    [Fact]
    public void VersionsAreListedNewestFirstWithDevBuildsOnRequest()
    {
        FillFtp();
        using var generator = new ScanHeadUpdateGenerator();
        // Without dev builds, both the -nightly folder and "notes" are left out. The list runs
        // newest first.
        Assert.Equal(new[] { "17.0.0", "16.2.3" }, generator.GetUpdateVersions(false).Select(v => v.Version));
        var all = generator.GetUpdateVersions(true).ToList();
        Assert.Equal(new[] { "17.1.0-nightly", "17.0.0", "16.2.3" }, all.Select(v => v.Version));
        Assert.Equal("/17.1.0-nightly", all[0].FtpPath);
    }

    /// <summary>
    /// Last() of the non-dev list is the oldest version, 16.2.3, which holds two files.
    /// </summary>
    [Fact]
    public async Task GeneratedUpdateHoldsTheVersionsFilesAndReportsProgress()
    {
        FillFtp();
        using var generator = new ScanHeadUpdateGenerator { SerialNumber = "1001", MacAddress = "00:1C:65:00:00:01" };
        var version = generator.GetUpdateVersions(false).Last();
        var progress = new List<(long, long)>();
        string update = await generator.GenerateUpdateAsync(version, p => progress.Add((p.Current, p.Total)));

        // Progress is reported in files as (current, total): once at zero, once after each file,
        // and once more at the end, so (2, 2) appears twice.
        Assert.Equal(new (long, long)[] { (0, 2), (1, 2), (2, 2), (2, 2) }, progress);
        progress.Clear();
        // A second run on the same generator reports the same sequence, so progress does not carry
        // over between runs.
        await generator.GenerateUpdateAsync(version, p => progress.Add((p.Current, p.Total)));
        Assert.Equal(new (long, long)[] { (0, 2), (1, 2), (2, 2), (2, 2) }, progress);
        var entries = new Dictionary<string, string>();
        using (var tar = new TarReader(new GZipStream(File.OpenRead(update), CompressionMode.Decompress)))
        {
            for (TarEntry entry; (entry = tar.GetNextEntry()) != null;)
            {
                entries[entry.Name] = new StreamReader(entry.DataStream).ReadToEnd();
            }
        }
        // The version's files sit at the top level of the archive, next to a generated meta.json
        // that holds the SerialNumber set on the generator.
        Assert.Equal(new[] { "a.bin", "b.bin", "meta.json" }, entries.Keys.Order());
        Assert.Equal("16.2.3/a.bin", entries["a.bin"]);
        Assert.Contains("\"SerialNumber\":\"1001\"", entries["meta.json"]);

        using var cts = new CancellationTokenSource();
        cts.Cancel();
        // A token that is already cancelled surfaces as UpdateException with reason Canceled, not
        // as OperationCanceledException.
        Assert.Equal(UpdateExceptionReason.Canceled, (await Assert.ThrowsAsync<UpdateException>(() => generator.GenerateUpdateAsync(version, null, cts.Token))).Reason);
        // A version whose FTP folder does not exist also fails with UpdateException.
        var missing = new UpdateVersion { Major = 9, FtpPath = "/9.0.0" };
        await Assert.ThrowsAsync<UpdateException>(() => generator.GenerateUpdateAsync(missing));
    }

    /// <summary>
    /// Equality, hash and order use only the numbers; the nightly flag shows only in ToString. Any
    /// version compares greater than null, and == and != accept null on either side.
    /// </summary>
    [Fact]
    public void UpdateVersionsCompareByNumbersAndHandleNulls()
    {
        var v1623 = new UpdateVersion { Major = 16, Minor = 2, Patch = 3 };
        var nightly = new UpdateVersion { Major = 16, Minor = 2, Patch = 3, IsNightly = true };
        var v170 = new UpdateVersion { Major = 17 };
        Assert.True(v1623 == nightly && v1623.Equals(nightly) && v1623.GetHashCode() == nightly.GetHashCode());
        Assert.Equal(("16.2.3-nightly", 0), (nightly.ToString(), v1623.CompareTo(nightly)));
        Assert.True(v1623.CompareTo(v170) < 0 && v170.CompareTo(v1623) > 0 && v1623 != v170);
        Assert.Equal(1, v1623.CompareTo(null));
        UpdateVersion none = null;
        Assert.True(none == null && none != v1623 && v1623 != none);
    }
}
