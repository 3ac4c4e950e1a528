// Stand-in for the vendor's data-access library (Symeza.DataAccess): a JSON web-API client over
// HttpClient and Newtonsoft.Json, with the repository base class and the XML/JSON serializers.
// ZENTATO_API_URL, when set, replaces the scheme, host and port of every request URL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Xml.Serialization;
using JsonConvert = Newtonsoft.Json.JsonConvert;
using JsonSerializerSettings = Newtonsoft.Json.JsonSerializerSettings;
using Symeza.DataAccess.Enums;
using Symeza.DataAccess.Exceptions;
using Symeza.DataAccess.Interfaces;
using Symeza.DataAccess.Options;

namespace Symeza.DataAccess.Enums
{
    public enum eMediaType { Json }

    public enum DateTimeZoneHandling { Local, Utc, Unspecified, RoundtripKind }
}

namespace Symeza.DataAccess.Interfaces
{
    public interface IWebApiRequester
    {
        /// <summary>Sends the request with the content (none when null) and returns the answer.</summary>
        HttpResponseMessage Send(HttpMethod method, string url, HttpContent content);
    }

    public interface IWebApiRequesterOptions
    {
        DateTimeZoneHandling DateTimeZoneHandling { get; set; }
    }
}

namespace Symeza.DataAccess.Options
{
    public class WebApiRequesterOptions : IWebApiRequesterOptions
    {
        public DateTimeZoneHandling DateTimeZoneHandling { get; set; } = DateTimeZoneHandling.RoundtripKind;
    }
}

namespace Symeza.DataAccess.Exceptions
{
    public class WebApiResponseException : Exception
    {
        public WebApiResponseException(HttpStatusCode statusCode, string message)
            : base($"{(int)statusCode} {statusCode}: {message}")
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}

namespace Symeza.DataAccess.Services
{
    public class WebApiRequester : IWebApiRequester
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly string _mediaType;
        private readonly string _authHeader;

        public WebApiRequester(eMediaType mediaType, string authHeader)
        {
            _mediaType = "application/json";
            _authHeader = authHeader;
        }

        public HttpResponseMessage Send(HttpMethod method, string url, HttpContent content)
        {
            var request = new HttpRequestMessage(method, RedirectToApiUrl(url)) { Content = content };
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(_mediaType));
            if (!string.IsNullOrEmpty(_authHeader))
                request.Headers.TryAddWithoutValidation("Authorization", _authHeader);
            try
            {
                return Client.SendAsync(request).Result;
            }
            catch (AggregateException e) when (e.InnerException is HttpRequestException)
            {
                // A server that cannot be reached ends in a WebException, as the program expects.
                throw new WebException(e.InnerException.Message, e.InnerException);
            }
        }

        /// <summary>Keeps path and query, and takes scheme, host and port from ZENTATO_API_URL when it is set.</summary>
        private static string RedirectToApiUrl(string url)
        {
            var apiUrl = Environment.GetEnvironmentVariable("ZENTATO_API_URL");
            if (string.IsNullOrEmpty(apiUrl))
                return url;
            var original = new Uri(url);
            return apiUrl.TrimEnd('/') + original.PathAndQuery;
        }
    }
}

namespace Symeza.DataAccess.RepositoryBase
{
    public abstract class ResourcesRepository
    {
        private readonly IWebApiRequester _requester;
        private readonly JsonSerializerSettings _settings = new JsonSerializerSettings();

        protected ResourcesRepository(IWebApiRequester requester) : this(requester, null) { }

        protected ResourcesRepository(IWebApiRequester requester, IWebApiRequesterOptions options)
        {
            _requester = requester;
            if (options != null)
                _settings.DateTimeZoneHandling = (Newtonsoft.Json.DateTimeZoneHandling)Enum.Parse(
                    typeof(Newtonsoft.Json.DateTimeZoneHandling), options.DateTimeZoneHandling.ToString());
        }

        protected T Get<T>(string url, object query = null)
        {
            return JsonConvert.DeserializeObject<T>(Read(AddQuery(url, query, null)), _settings);
        }

        protected IEnumerable<T> GetMany<T>(string url, object query = null, object odata = null)
        {
            return JsonConvert.DeserializeObject<List<T>>(Read(AddQuery(url, query, odata)), _settings);
        }

        protected HttpResponseMessage Post(string url, object body) => Send(HttpMethod.Post, url, body);

        protected HttpResponseMessage Put(string url, object body) => Send(HttpMethod.Put, url, body);

        protected HttpResponseMessage Delete(string url, object body) => Send(HttpMethod.Delete, url, body);

        private HttpResponseMessage Send(HttpMethod method, string url, object body)
        {
            return _requester.Send(method, url,
                body == null ? null : new StringContent(JsonConvert.SerializeObject(body, _settings), Encoding.UTF8, "application/json"));
        }

        private string Read(string url)
        {
            using (var response = _requester.Send(HttpMethod.Get, url, null))
            {
                var content = response.Content == null ? string.Empty : response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode)
                    throw new WebApiResponseException(response.StatusCode, content);
                return content;
            }
        }

        /// <summary>Each public property of query adds name=value; of odata, $name=value.</summary>
        private static string AddQuery(string url, object query, object odata)
        {
            var pairs = Pairs(query, string.Empty).Concat(Pairs(odata, "$")).ToList();
            if (pairs.Count == 0)
                return url;
            return url + (url.Contains("?") ? "&" : "?") + string.Join("&", pairs);
        }

        private static IEnumerable<string> Pairs(object values, string prefix)
        {
            if (values == null)
                return Enumerable.Empty<string>();
            return values.GetType().GetProperties()
                .Select(p => new { p.Name, Value = p.GetValue(values) })
                .Where(p => p.Value != null)
                .Select(p => prefix + p.Name + "=" + Uri.EscapeDataString(Convert.ToString(p.Value)));
        }
    }
}

namespace Symeza.DataAccess.Infrastructure
{
    public static class XmlObjectSerializer<T>
    {
        public static T Load(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }

    public static class Serializer<T>
    {
        public static T Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
