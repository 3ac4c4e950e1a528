// Stand-ins for small vendor libraries: culture set-up (Zentato.Globalization), proxy settings
// (Zentato.Net.Proxy, none configured here) and the host's reader of its data files
// (Zentato.BData.LinqToXml, which here reads plain XML).
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Zentato.Globalization
{
    public static class CultureInfoProvider
    {
        /// <summary>Applies the machine's culture to the current thread and to new threads.</summary>
        public static void SetCurrentCulture()
        {
            var culture = CultureInfo.InstalledUICulture;
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }
    }
}

namespace Zentato.Net.Proxy
{
    public class ProxyConfig
    {
        /// <summary>Null: no proxy is configured on this machine.</summary>
        public IWebProxy WebProxy { get; private set; }

        public static ProxyConfig Load() => new ProxyConfig();
    }
}

namespace Zentato.BData.LinqToXml
{
    public class PlainXmlDeserializer
    {
        /// <summary>A reader over the file's XML text in the given encoding.</summary>
        public TextReader Deserialize(Stream stream, Encoding encoding) => new StreamReader(stream, encoding);
    }
}
