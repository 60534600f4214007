using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace FennoRo.TeamCity
{
    public class TCClient : IDisposable
    {
        private bool isDisposed = false;

        // Not for general use, exposing the client to allow for HttpGet to work optimally
        private readonly HttpClient HttpConnection;

        /// <summary>
        /// Magic url depretecated by magic
        /// </summary>
        private static string HomeUrl => "http://build-server.example:8111";

        /// <summary>
        /// Magic password by magic
        /// </summary>
        private static string AuthToken => "YOUR_TEAMCITY_ACCESS_TOKEN";

        /// <summary>
        /// The date in format yyyyMMddTHHMMSS+ZZZZ + time + time zone. We don't care about the precise time.
        /// </summary>
        private static string Today
        {
            get
            {
                // K writes the local offset with a colon, for example +02:00. The time part is
                // always zeroed, which makes this midnight local time.
                string today = DateTime.Now.ToString("yyyyMMdd'T'000000K");
                // Drops the colon so the offset reads +0200. DateTime.Now is always local, so the
                // colon is always present.
                return today.Remove(today.IndexOf(':'), 1);
            }
        }

        public TCClient()
        {
            // Every request from this client sends the bearer token, the XML Accept header and an
            // Origin header.
            HttpConnection = new()
            {
                DefaultRequestHeaders =
                {
                    Authorization = new AuthenticationHeaderValue("Bearer", AuthToken)
                }
            };

            HttpConnection.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/xml"));
            HttpConnection.DefaultRequestHeaders.Add("Origin", HomeUrl);
        }

        /// <summary>
        /// Asynchronously issue an http get request
        /// </summary>
        /// <param name="uri">The parsed uri to send to</param>
        /// <returns>
        /// The http response content or throws a TCException
        /// </returns>
        private async Task<string> HttpGetAsync(Uri uri)
        {
            HttpResponseMessage response = await HttpConnection.GetAsync(uri).ConfigureAwait(false);
            HttpContent responseBody = response.Content;

            // Only 200 is accepted. Any other status, even another 2xx, throws before the body is
            // read.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new TCException($"{response.StatusCode} : {response.ReasonPhrase}");
            }
                
            return await responseBody.ReadAsStringAsync().ConfigureAwait(false);
        }

        private static TCBuildInfo ParseBuildInfo(XElement buildElement)
        {
            string? id = buildElement.Attribute("id")?.Value;
            string? stateStr = buildElement.Attribute("state")?.Value;
            string? statusStr = buildElement.Attribute("status")?.Value;

            // Missing attributes pass null, which ParseState turns into Failed.
            TCBuildState state = TCUtils.ParseState(stateStr, statusStr);

            // Queued builds show "?". Otherwise the number is cut at its first hyphen, so
            // "1234-abc" becomes "1234". A missing number stays null.
            string? number = (state == TCBuildState.Queued) ? "?" : buildElement.Attribute("number")?.Value.Split('-').First();
            string? statusText = buildElement.Element("statusText")?.Value;
            
            if (state == TCBuildState.Running)
            {
                // If percentageComplete is missing, the text is just "%", because null
                // concatenates as empty.
                statusText = buildElement.Attribute("percentageComplete")?.Value + "%";
            }
            else if (state == TCBuildState.Queued)
            {
                statusText = "Queued";
            }
            else if (state == TCBuildState.Failed && statusText != null && statusText.Contains(';'))
            {
                // Keeps only the text before the first semicolon, so "a;b" becomes "a".
                statusText = statusText[..statusText.IndexOf(';')];
            }

            string? dateStr = buildElement.Element("finishDate")?.Value;

            // Running and queued builds get the current time. Others need a finishDate in this
            // exact format, or ParseExact throws.
            DateTime date
                = (state == TCBuildState.Queued || state == TCBuildState.Running)
                ? DateTime.Now
                : DateTime.ParseExact(dateStr, "yyyyMMddTHHmmssK", null);

            return new TCBuildInfo()
            {
                Id = id,
                Number = number,
                Date = date,
                State = state,
                StatusText = statusText
            };
        }

        /// <summary>
        /// Fetch the build information of a given uri. These tend to look like
        ///  <list type="http-url" >
        ///  <item>http://{ build_server_url }/app/rest/buildQueue?{ build_query }&fields=build(id,number,state,status,statusText,percentageComplete,finishDate)</item>
        ///  <item>http://{ build_server_url }/app/rest/builds?{ build_query }&fields=build(id,number,state,status,statusText,percentageComplete,finishDate)</item>
        ///  </list>
        ///  That is to say, querying builds on the Team City server
        /// </summary>
        /// <param name="uri">
        /// The full uri of the query, including the home url
        /// </param>
        /// <returns>
        /// A list of the parsed build xml of TCBuildInfo types
        /// </returns>
        private async Task<IEnumerable<TCBuildInfo>> GetTeamCityBuildInfo(Uri uri)
        {
            string content = await HttpGetAsync(uri).ConfigureAwait(false);
            XElement xml = XElement.Parse(content);

            // Only direct build children are read. A response with none gives an empty list.
            IEnumerable<XElement> buildEntries = xml.Elements("build").ToList();
            List<TCBuildInfo> buildInfo = new();

            foreach (XElement buildXml in buildEntries) {
                TCBuildInfo info = ParseBuildInfo(buildXml);
                buildInfo.Add(info);
            }

            return buildInfo;
        }

        /// <summary>
        /// Get a list of all the mapple builds that are either running or finished since midnight today.
        /// </summary>
        public async Task<IEnumerable<TCBuildInfo>> GetMappleBuildsAsync()
        {
            // running:any covers both running and finished builds. sinceDate limits results to
            // builds since local midnight.
            Uri uri = new(HomeUrl + $"/app/rest/builds?locator=buildType:Fawkes_GenerateMappleFilesJulia,running:any,sinceDate:{Today}&fields=build(id,number,state,status,statusText,percentageComplete,finishDate)");
            // The two requests run one after the other. If either one throws, the whole call fails
            // and nothing is returned.
            IEnumerable<TCBuildInfo> juliaInfo = await GetTeamCityBuildInfo(uri).ConfigureAwait(false);

            uri = new(HomeUrl + $"/app/rest/builds?locator=buildType:Fawkes_GenerateMappleFilesMapMan,running:any,sinceDate:{Today}&fields=build(id,number,state,status,statusText,percentageComplete,finishDate)");
            IEnumerable<TCBuildInfo> manInfo = await GetTeamCityBuildInfo(uri).ConfigureAwait(false);

            // Julia builds come first, then MapMan builds.
            return juliaInfo.Concat(manInfo);
        }

        /// <summary>
        /// Get a list of all the mapple buids that are currently in the queue, unstarted.
        /// </summary>
        public async Task<IEnumerable<TCBuildInfo>> GetQueuedMappleBuildsAsync() {
            Uri uri = new(HomeUrl + $"/app/rest/buildQueue?locator=buildType:Fawkes_GenerateMappleFilesJulia");
            IEnumerable<TCBuildInfo> juliaInfo = await GetTeamCityBuildInfo(uri).ConfigureAwait(false);
            
            uri = new(HomeUrl + $"/app/rest/buildQueue?locator=buildType:Fawkes_GenerateMappleFilesMapMan");
            IEnumerable<TCBuildInfo> manInfo = await GetTeamCityBuildInfo(uri).ConfigureAwait(false);

            return juliaInfo.Concat(manInfo);
        }

        /// <summary>
        /// Request an unstarted build be added to the queue. This request can fail (invalid serial number, etc)
        /// but we won't know about it until we poll again in the future.
        /// </summary>
        /// <param name="serial">Serial number of the scan head</param>
        /// <param name="date">valid yyyyMMdd format date string</param>
        /// <param name="tag">Tag to attach to the generated mapple</param>
        public async Task RequestMappleGeneration(uint serial, string date, string tag)
        {
            // serial is a uint, so it needs no escaping. date and tag are escaped so quotes or
            // angle brackets cannot break the XML attribute.
            string input =
            "<build branchName=\"master\"><buildType id=\"Fawkes_GenerateMappleFilesJulia\"/><properties>" +
            $"<property name=\"env.scanner_serial\" value=\"{serial}\"/>" +
            $"<property name=\"env.date_of_mapple\" value=\"{SecurityElement.Escape(date)}\"/>" +
            $"<property name=\"env.mapple_tag\" value=\"{SecurityElement.Escape(tag)}\"/>" +
            "</properties></build>";

            using StringContent requestContent = new(input);
            requestContent.Headers.ContentType = new MediaTypeHeaderValue("application/xml");

            Uri uri = new(HomeUrl + $"/app/rest/buildQueue");
            HttpResponseMessage response = await HttpConnection.PostAsync(uri, requestContent).ConfigureAwait(false);

            // Only a non-200 response is detected here. The build's own failure shows up later
            // through polling.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new TCException($"Failed to request mapple generation: {response.StatusCode} :: {response.ReasonPhrase}");
            }
        }

        /// <summary>
        /// Request an unstarted build be added to the queue. This request can fail (invalid serial number, etc)
        /// but we won't know about it until we poll again in the future.
        /// </summary>
        /// <param name="serial">Serial number of the scan head</param>
        /// <param name="date">valid yyyyMMdd format date string</param>
        public async Task RequestMapManMappleGeneration(uint serial, string date)
        {
            string input =
            "<build branchName=\"master\"><buildType id=\"Fawkes_GenerateMappleFilesMapMan\"/><properties>" +
            $"<property name=\"scan_head_serial\" value=\"{serial}\"/>" +
            $"<property name=\"mapman_date\" value=\"{SecurityElement.Escape(date)}\"/>" +
            "</properties></build>";

            using StringContent requestContent = new(input);
            requestContent.Headers.ContentType = new MediaTypeHeaderValue("application/xml");

            Uri uri = new(HomeUrl + $"/app/rest/buildQueue");
            HttpResponseMessage response = await HttpConnection.PostAsync(uri, requestContent).ConfigureAwait(false);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new TCException($"Failed to request mapple generation: {response.StatusCode} :: {response.ReasonPhrase}");
            }
        }

        /// <summary>
        /// Dispose the underlying http connection
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls harmless.
            if (isDisposed)
            {
                return;
            }

            // The HttpClient is released only on an explicit Dispose, never from a finalizer path.
            if (disposing)
            {
                HttpConnection.Dispose();
            }

            isDisposed = true;
        }
    }
}
