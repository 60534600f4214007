// Requests a mapple build from TeamCity, then lists the queued builds and today's builds.
using FennoRo.TeamCity;

using var client = new TCClient();
await client.RequestMappleGeneration(1234, DateTime.Today.ToString("yyyyMMdd"), "example");
await Task.Delay(500);
foreach (TCBuildInfo build in await client.GetQueuedMappleBuildsAsync())
{
    Console.WriteLine($"queued  {build.Id} {build.Number} {build.State} {build.StatusText}");
}
foreach (TCBuildInfo build in await client.GetMappleBuildsAsync())
{
    Console.WriteLine($"today   {build.Id} {build.Number} {build.State} {build.StatusText} {build.Date}");
}
