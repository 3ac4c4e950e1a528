/*
 * Holds application state for the whole process in one shared instance: a dictionary keyed by
 * string that startup code and helpers fill with AddData and read back with GetData<T>, using the
 * key constants declared here. GetListLibrary reads the source folder stored under SOURCEFOLDER,
 * so that key must be set first. It builds one PublicationLibrary per library listed in that
 * folder's bibliotecas.group file, taking version and revision from the repository.
 * RunningPublication and CancelPending are plain flags on the same instance.
 */
using Zentato.BData.LinqToXml;
using Zentato.Entities;
using SymeZa.Repositorio;
using SymeZa.VSA;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace Publisher.Infrastructure.App
{
    public class AppInfo
    {
        /// <summary>
        /// Created eagerly when the type is first used; with the constructor private, GetInstance
        /// always hands out this one object.
        /// </summary>
        private static AppInfo instance = new AppInfo();
        private Dictionary<string, object> _appData;

        /// <summary>
        /// Most of these strings are keys into _appData; the rest are file names, storage container
        /// names, a URL or the event log source name used by other helpers.
        /// </summary>
        public const string COMPONENT = "Component";
        public const string CONTINUEPUBLICATION = "ContinuePublication";
        public const string SAVECOPYFOLDER = "SaveCopyFolder";
        public const string INTEGRATION = "Integration";
        public const string CONTROLLISTFILE = "ControlList.xml";
        public const string CREATEWILDCARD = "CreateWildcard";
        public const string AZUREURL = "http://files-cdn.example";
        public const string AZURECONTAINERFILES = "files";
        public const string AZURECONTAINERLISTS = "publicationslist";
        public const string SOURCEFOLDER = "SourceFolder";
        public const string SOURCEISCATALOG = "SourceIsCatalog";
        public const string PRODUCT = "Product";
        public const string UPLOADONLY = "UploadOnly";
        public const string INTEGRATIONFILE = "IntegrationFile";
        public const string ACCOUNTID = "AccountId";
        public const string USERID = "UserId";
        public const string PUBLISHER = "Promob Publisher";
        public const string COMPONENTVERSION = "ComponentVersion";
        public const string PROMOBVERSION = "PromobVersion";
        public const string COMPACTMEDIA = "CompactMedia";
        public const int PROMOBCOMPONENTID = 1;
        /// <summary>
        /// Computed from the user's temp path when the type is initialised, so it is a static field
        /// rather than a constant.
        /// </summary>
        public static string TEMPPUBLISHERFOLDER = Path.Combine(Path.GetTempPath(), "Publisher");


        private AppInfo()
        {
            _appData = new Dictionary<string, object>();
        }

        public static AppInfo GetInstance()
        {
            return instance;
        }

        public void AddData(string key, object value)
        {
            // Dictionary.Add throws on a duplicate key, and the catch then replaces the old value,
            // so AddData works as insert-or-overwrite: adding UPLOADONLY as true twice leaves a
            // single entry.
            try
            {
                _appData.Add(key, value);
            }
            catch
            {
                _appData.Remove(key);
                _appData.Add(key, value);
            }
        }

        public T GetData<T>(string key)
        {
            // A missing key gives default(T), which is null for classes and false or 0 for value
            // types; a stored value of another type makes the cast throw InvalidCastException, and
            // so does reading a boxed int as long.
            if (_appData.ContainsKey(key))
            {
                return (T)_appData[key];
            }

            return default(T);
        }

        public List<PublicationLibrary> GetListLibrary(int publicationId)
        {
            List<PublicationLibrary> libraryInfos = new List<PublicationLibrary>();

            // The runtime object is set before the file check, so it is updated even when the
            // method then returns an empty list.
            VSARuntime.GetRuntime().SetarObjetoComInstancia("PastaSistema", GetData<string>(SOURCEFOLDER));

            string bibliotecasFile = Path.GetFullPath(Path.Combine(GetData<string>(SOURCEFOLDER), "bibliotecas.group"));

            // With no bibliotecas.group file there are no libraries, and the result is an empty
            // list, not null.
            if (!File.Exists(bibliotecasFile))
            {
                return libraryInfos;
            }

            XElement bibliotecasXmlData = null;

            using (var stream = File.OpenRead(bibliotecasFile))
            {
                bibliotecasXmlData = XElement.Load((new PlainXmlDeserializer()).Deserialize(stream, Encoding.UTF8));
            }

            // Every EXPLORERITEM element at any depth becomes one entry, named by its ID attribute
            // and stamped with the caller's publicationId.
            foreach (XElement x in bibliotecasXmlData.Descendants("EXPLORERITEM"))
            {
                // Get library key
                var iDRepository = x.Attribute("ID").Value;

                // Get library version and revision
                string version = string.IsNullOrEmpty((Repositorio.GetRepositorio().ObterValor(eLocalizacaoRegistro.BASE, iDRepository, "versao") as string)) ? "NULL" : Repositorio.GetRepositorio().ObterValor(eLocalizacaoRegistro.BASE, iDRepository, "versao") as string;
                // As with version above, a missing or empty repository value becomes the literal
                // string "NULL".
                string revision = string.IsNullOrEmpty((Repositorio.GetRepositorio().ObterValor(eLocalizacaoRegistro.BASE, iDRepository, "revisao") as string)) ? "NULL" : Repositorio.GetRepositorio().ObterValor(eLocalizacaoRegistro.BASE, iDRepository, "revisao") as string;

                // Generate a library info
                var libraryInfo = new PublicationLibrary()
                {
                    Name = iDRepository,
                    Version = version,
                    Revision = revision,
                    PublicationId = publicationId
                };

                libraryInfos.Add(libraryInfo);
            }

            return libraryInfos;
        }

        public bool RunningPublication { get; set; }

        public bool CancelPending { get; set; }
    }
}
