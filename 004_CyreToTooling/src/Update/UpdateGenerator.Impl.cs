namespace CyreTo.Tooling.Update;

public abstract partial class UpdateGenerator
{
    /// <summary>
    /// Makes the update of <paramref name="version"/>, reporting through progressCallback and
    /// stopping at token.
    /// </summary>
    /// <returns>The local path of the update it made.</returns>
    private protected abstract Task<string> GenerateUpdateImplAsync(UpdateVersion version);
}
