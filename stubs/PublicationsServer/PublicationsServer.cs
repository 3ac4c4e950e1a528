// Stand-in for the vendor's web services (products, contracts, components, publications and the
// publisher's update function): one HttpListener serving every route the publisher and the
// stand-in library call, with the paths as they build them. Both vendor hosts share it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PublicationsServer
{
    public partial class PublicationsServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<Tuple<string, Regex, Func<Call, Answer>>> _routes = new List<Tuple<string, Regex, Func<Call, Answer>>>();
        private readonly object _sync = new object();

        public PublicationsServer(int port, string dataFile, string storageFolder)
        {
            Url = $"http://127.0.0.1:{port}";
            Records = new RecordStore(dataFile);
            StorageFolder = Path.GetFullPath(storageFolder);
            _listener.Prefixes.Add(Url + "/");
            AddRecordRoutes();
            AddDeltaAndStorageRoutes();
            // The publisher's update: the newest <storage>/updates/<version>.zip above the running version.
            Route("GET", "/PublicationsService/Publisher/DownloadUpdate", c =>
            {
                Records.All("UpdateRequests").Add(JObject.FromObject(c.Query.AllKeys.ToDictionary(k => k, k => c.Query[k])));
                var folder = Path.Combine(StorageFolder, "updates");
                var newest = (Directory.Exists(folder) ? Directory.GetFiles(folder, "*.zip") : new string[0])
                    .Select(f => new { File = f, Version = Version.TryParse(Path.GetFileNameWithoutExtension(f), out var v) ? v : null })
                    .Where(u => u.Version != null && u.Version > Version.Parse(c.Query["version"]))
                    .OrderByDescending(u => u.Version).FirstOrDefault();
                return newest == null ? Answer.NotFound : new Answer(200, null, File.ReadAllBytes(newest.File));
            });
        }

        public string Url { get; }
        public RecordStore Records { get; }
        public string StorageFolder { get; }

        public void Start()
        {
            _listener.Start();
            _listener.BeginGetContext(OnContext, null);
        }

        public void Stop() => _listener.Close();

        private void AddRecordRoutes()
        {
            Route("GET", "/v1/LicenseProducts", c => Many(Records.Where("LicenseProducts", c.Query["$filter"])));
            Route("GET", @"/v1/LicenseProducts/(\d+)", c => One(Records.Find("LicenseProducts", "Id", c.Id)));
            // A licence server's stand-in: no contract is ever found.
            Route("GET", "/v1/CurrentContracts/[^/]+/ContractExpirationAndCustomer", c => Answer.NotFound);
            Route("GET", "/v1/ProductUseRights", c => Many(Records.Where("ProductUseRights", c.Query["$filter"])));

            Route("GET", "/PublicationsService/Components", c => Many(Records.Where("Components", c.Query["$filter"])));
            Route("GET", @"/PublicationsService/Components/(\d+)", c => One(Records.Find("Components", "ComponentId", c.Id)));
            Route("GET", @"/PublicationsService/Components/(\d+)/ComponentType", c =>
            {
                var component = Records.Find("Components", "ComponentId", c.Id);
                return One(component == null ? null : Records.Find("ComponentTypes", "ComponentTypeId", (int)component["ComponentTypeId"]));
            });
            Route("GET", @"/PublicationsService/Components/(\d+)/PublicationsActive", c =>
                Many(PublicationsOf(c.Id).Where(p => (bool?)p["Active"] == true)));
            Route("GET", @"/PublicationsService/Components/(\d+)/PublicationsCount", c =>
                Value(PublicationsOf(c.Id).Count(p => ((DateTime)p["PublicationDate"]).Year == int.Parse(c.Query["year"]))));
            Route("GET", @"/PublicationsService/Components/(\d+)/Publications/Count", c => Value(PublicationsOf(c.Id).Count()));
            Route("GET", "/PublicationsService/ProductRelatedComponents", c =>
                One(Records.All("Components").FirstOrDefault(r => (int?)r["ProductId"] == int.Parse(c.Query["productId"]))));

            Route("GET", @"/PublicationsService/Publications/(\d+)", c => One(Records.Find("Publications", "PublicationId", c.Id)));
            Route("GET", @"/PublicationsService/Publications/(\d+)/ComponentCriterias/AvailableForAll", c =>
                (bool?)Records.Find("Publications", "PublicationId", c.Id)?["AvailableForAll"] == true ? Value("AvailableForAll") : Answer.NotFound);
            Route("POST", @"/PublicationsService/Publications/(\d+)/Logs", c => Add("PublicationLogs", ((JArray)c.Body["logs"]).Children<JObject>()));
            Route("GET", "/PublicationsService/CompatiblesComponents", c => Many(Records.Where("CompatiblesComponents", c.Query["$filter"])));
            Route("POST", "/PublicationsService/PublicationLibraries", c => Add("PublicationLibraries", new[] { (JObject)c.Body }));
            Route("POST", "/PublicationsService/PublicationsServers", c => Add("PublicationsServers", new[] { (JObject)c.Body }));

            Route("POST", "/v1/ZentatoUpdate/Publication", c =>
            {
                var publication = (JObject)c.Body["Publication"];
                publication["PublicationId"] = Records.NextId("Publications", "PublicationId");
                Records.All("Publications").Add(publication);
                return One(publication);
            });
            Route("PUT", @"/v1/ZentatoUpdate/Publication/(\d+)", c =>
            {
                var old = Records.Find("Publications", "PublicationId", c.Id);
                if (old == null)
                    return Answer.NotFound;
                var publication = (JObject)c.Body["Publication"];
                publication["PublicationId"] = c.Id;
                Records.All("Publications")[Records.All("Publications").IndexOf(old)] = publication;
                return One(publication);
            });
            Route("DELETE", @"/v1/ZentatoUpdate/Publication/(\d+)", c =>
                Records.All("Publications").Remove(Records.Find("Publications", "PublicationId", c.Id)) ? Value(c.Id) : Answer.NotFound);
            Route("POST", "/v1/ZentatoUpdate/CompatiblesComponents", c => Add("CompatiblesComponents", new[] { (JObject)c.Body["Items"] }));
        }

        /// <summary>
        /// The publication engine's delta (which files of a list the storage lacks, by MD5) and its
        /// blob storage: a blob is a file under &lt;storage&gt;/&lt;container&gt;/&lt;name&gt;.
        /// </summary>
        private void AddDeltaAndStorageRoutes()
        {
            Route("POST", "/PublicationsService/Delta", c =>
            {
                var request = (JObject)c.Body;
                Records.All("Deltas").Add(new JObject { ["RequestId"] = request["RequestId"], ["ComponentId"] = request["ComponentId"], ["Status"] = "Open" });
                var missing = ((JArray)request["Files"]).Children<JObject>()
                    .Where(f => !File.Exists(Path.Combine(StorageFolder, "files", (string)f["MD5"])));
                return Many(missing);
            });
            Route("PUT", "/PublicationsService/Delta/([^/]+)/Done", c => SetDeltaStatus(c.Group(1), "Done"));
            Route("DELETE", "/PublicationsService/Delta/([^/]+)", c => SetDeltaStatus(c.Group(1), "Cancelled"));
            Route("PUT", "/PublicationsService/Storage/([^/]+)/([^/]+)", c =>
            {
                var file = Path.Combine(StorageFolder, c.Group(1), c.Group(2));
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, c.Raw);
                Records.All("Uploads").Add(new JObject { ["Container"] = c.Group(1), ["Name"] = c.Group(2) });
                return new Answer(201, null);
            });
        }

        private Answer SetDeltaStatus(string requestId, string status)
        {
            var delta = Records.All("Deltas").FirstOrDefault(d => (string)d["RequestId"] == requestId);
            if (delta == null)
                return Answer.NotFound;
            delta["Status"] = status;
            return Value(status);
        }

        private IEnumerable<JObject> PublicationsOf(int componentId) =>
            Records.All("Publications").Where(p => (int?)p["ComponentId"] == componentId);

        private Answer Add(string kind, IEnumerable<JObject> records)
        {
            Records.All(kind).AddRange(records);
            return new Answer(201, null);
        }

        private void Route(string method, string pattern, Func<Call, Answer> handler)
        {
            _routes.Add(Tuple.Create(method, new Regex("^" + pattern + "/?$", RegexOptions.IgnoreCase), handler));
        }

        private static Answer One(JToken record) => record == null ? Answer.NotFound : new Answer(200, record.ToString(Formatting.None));

        private static Answer Many(IEnumerable<JObject> records) => new Answer(200, new JArray(records).ToString(Formatting.None));

        private static Answer Value(object value) => new Answer(200, JsonConvert.SerializeObject(value));

        private void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
                _listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                return; // stopped
            }

            Answer answer;
            try
            {
                answer = Handle(context.Request);
            }
            catch (Exception error)
            {
                answer = new Answer(500, JsonConvert.SerializeObject(error.Message));
            }

            try
            {
                context.Response.StatusCode = answer.Status;
                var bytes = answer.Bytes ?? Encoding.UTF8.GetBytes(answer.Json ?? string.Empty);
                context.Response.ContentType = answer.Bytes != null ? "application/octet-stream" : "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the caller went away
            }
        }

        private Answer Handle(HttpListenerRequest request)
        {
            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }

            foreach (var route in _routes.Where(r => r.Item1 == request.HttpMethod))
            {
                var match = route.Item2.Match(request.Url.AbsolutePath);
                if (!match.Success)
                    continue;
                var call = new Call(match, request.QueryString, body);
                lock (_sync)
                {
                    return route.Item3(call);
                }
            }

            return Answer.NotFound;
        }

        private class Call
        {
            public Call(Match match, NameValueCollection query, byte[] body)
            {
                Match = match;
                Query = query;
                Raw = body;
            }

            public Match Match { get; }
            public NameValueCollection Query { get; }
            public byte[] Raw { get; }
            public int Id => int.Parse(Group(1));
            public string Group(int index) => Match.Groups[index].Value;
            public JToken Body => JToken.Parse(Encoding.UTF8.GetString(Raw));
        }

        private class Answer
        {
            public static readonly Answer NotFound = new Answer(404, null);

            public Answer(int status, string json, byte[] bytes = null)
            {
                Status = status;
                Json = json;
                Bytes = bytes;
            }

            public int Status { get; }
            public string Json { get; }
            public byte[] Bytes { get; }
        }
    }
}
