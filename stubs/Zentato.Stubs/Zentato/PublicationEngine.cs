// Stand-in for the vendor's publication engine (Zentato.Publication): lists, copies and uploads a
// component's files and talks to the delta and storage services. Its files are kept under
// <temp>/Publisher/<Name>: ControlList.xml, the request file named by the request id (the files
// the server lacks), publication.log and the TempCopy folder. The host-format steps (BData,
// plugin checksum and file fixes, plugins control, media, wildcard) are plain stand-ins.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Xml.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Symeza.DataAccess.Enums;
using Symeza.DataAccess.Infrastructure;
using Symeza.DataAccess.Services;
using Zentato.Publication.Enums;
using Zentato.Publication.Helpers;
using Zentato.Security.Providers;
using Zentato.Update.ExceptionHandler.CustomExceptions;
using System.Linq;
using System.Net;
using Symeza.DataAccess.Exceptions;
using Symeza.DataAccess.RepositoryBase;
using Symeza.DataAccess.Interfaces;
using Zentato.Entities;
using Zentato.Publication.Entities;
using Zentato.Update.Components.Enums;

namespace Zentato.Publication.Services.Upload
{
    /// <summary>Appends what a step registered to publication.log in the component's work folder.</summary>
    public class PublisherLogHelper
    {
        private readonly PublicationService _service;

        internal PublisherLogHelper(PublicationService service)
        {
            _service = service;
        }

        public void Register(eLogDataType type)
        {
            var list = _service.ComponentFilesList;
            Directory.CreateDirectory(_service.WorkFolder);
            File.AppendAllText(Path.Combine(_service.WorkFolder, "publication.log"),
                $"{DateTime.Now:s} {type}: {list.Name} publication {list.PublicationId} version {list.PublicationVersion}, " +
                $"{list.ComponentFiles.Count} files, request {list.RequestId}{Environment.NewLine}");
        }
    }

    /// <summary>
    /// Works on one component's control list under &lt;temp&gt;/Publisher/&lt;Name&gt;: lists files
    /// (relative paths start with the listed folder's name), asks the delta service which ones the
    /// server lacks, copies those to a temp copy and uploads them to the storage service.
    /// </summary>
    public class PublicationService
    {
        private const string TempCopyFolderName = "TempCopy";
        private readonly BackgroundWorker _worker;
        private readonly PublicationProgressInfo _progressInfo;
        private readonly string _serialNumber;
        private readonly DeltaClient _delta = new DeltaClient();

        public PublicationService(BackgroundWorker worker, DoWorkEventArgs e, PublicationProgressInfo progressInfo,
            ComponentFilesList componentFilesList, string serialNumber)
        {
            _worker = worker;
            _progressInfo = progressInfo;
            _serialNumber = serialNumber;
            ComponentFilesList = componentFilesList;
            PublisherLogHelper = new PublisherLogHelper(this);
            PublicationLogsProvider.GetInstance().Clear();
            InvalidFilesLogHelper.GetInstance().Clear();
        }

        public ComponentFilesList ComponentFilesList { get; set; }
        public ComponentFilesList ComponentInfo => ComponentFilesList;
        public PublisherLogHelper PublisherLogHelper { get; }

        internal string WorkFolder => Path.Combine(Path.GetTempPath(), "Publisher", ComponentFilesList.Name);
        private string TempCopyFolder => Path.Combine(WorkFolder, TempCopyFolderName);

        /// <summary>Checks that the folder is there and reports how many files it holds.</summary>
        public void PreparingFiles(string sourceFolder)
        {
            var files = Directory.GetFiles(sourceFolder, "*", SearchOption.AllDirectories);
            Report(ePublicationSteps.Validate, 100, files.Length, files.Length, files.Sum(f => new FileInfo(f).Length), sourceFolder);
        }

        /// <summary>Adds every file below the folder, replacing an entry of the same path.</summary>
        public void CreateControlList(string folder)
        {
            AddFiles(folder, Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
        }

        /// <summary>Lists the system folder; BData files are left to CreateBDataControlList.</summary>
        public void CreateSystemControlList(string sourceFolder, bool isBDataSystem)
        {
            var bdata = Path.Combine(sourceFolder, "BData") + Path.DirectorySeparatorChar;
            AddFiles(sourceFolder, Directory.GetFiles(sourceFolder, "*", SearchOption.AllDirectories)
                .Where(f => !isBDataSystem || !f.StartsWith(bdata, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Host-format step, plain here: the system's BData files are built into bdataDirectory
        /// (a copy) and listed at their place in the system folder.
        /// </summary>
        public void CreateBDataControlList(string sourceFolder, string bdataDirectory)
        {
            var bdata = Path.Combine(sourceFolder, "BData");
            if (!Directory.Exists(bdata))
                return;
            var builtSystem = Path.Combine(bdataDirectory, Path.GetFileName(sourceFolder));
            CopyFolder(bdata, Path.Combine(builtSystem, "BData"));
            AddFiles(builtSystem, Directory.GetFiles(builtSystem, "*", SearchOption.AllDirectories));
        }

        /// <summary>Host-format step, plain here: writes plugins.control (library and plugin keys) into the system folder and lists it.</summary>
        public void AddPluginsControl(string libraryId, List<string> pluginsProductKeys)
        {
            var file = Path.Combine(ComponentFilesList.SourceFolder, "plugins.control");
            new XElement("PluginsControl", new XAttribute("Library", libraryId ?? string.Empty),
                pluginsProductKeys.Select(k => new XElement("Plugin", k))).Save(file);
            AddFiles(ComponentFilesList.SourceFolder, new[] { file });
        }

        /// <summary>Plugin checksum step, plain here: checksums in the upper-case form the host compares.</summary>
        public void FixEncrypPluginMD5()
        {
            ComponentFilesList.ComponentFiles.ForEach(f => f.MD5 = f.MD5.ToUpperInvariant());
        }

        public void InsertRequestId()
        {
            ComponentFilesList.RequestId = Guid.NewGuid().ToString();
        }

        /// <summary>Posts the list's hashes to the delta service and saves the files it lacks under the request id.</summary>
        public void RequestFilesToUpload()
        {
            Report(ePublicationSteps.PreCopy, 0, 0, ComponentFilesList.ComponentFiles.Count, 0, ComponentFilesList.Name);
            var missing = _delta.Request(ComponentFilesList, _serialNumber);
            var request = Copy(ComponentFilesList);
            request.ComponentFiles = missing;
            request.SaveControlList(Path.Combine(Path.GetTempPath(), "Publisher"), request.RequestId);
        }

        public void LoadControlList()
        {
            ComponentFilesList = XmlObjectSerializer<ComponentFilesList>.Load(Path.Combine(WorkFolder, "ControlList.xml"));
        }

        /// <summary>Copies the listed files that lie in this folder to the temp copy.</summary>
        public void RunTempCopy(ComponentFilesList list, string sourceFolder)
        {
            var root = ParentOf(sourceFolder);
            var prefix = Path.GetFileName(sourceFolder.TrimEnd(Path.DirectorySeparatorChar)) + "\\";
            CopyToTemp(list.ComponentFiles.Where(f => f.RelativePath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)), f => root);
        }

        /// <summary>As RunTempCopy for the system folder and its siblings; built BData files come from bdataDirectory.</summary>
        public void RunSystemTempCopy(ComponentFilesList list, string sourceFolder, List<string> ignoredDirectories,
            bool isBDataSystem, string bdataDirectory)
        {
            var root = ParentOf(sourceFolder);
            var bdata = Path.GetFileName(sourceFolder.TrimEnd(Path.DirectorySeparatorChar)) + "\\BData\\";
            var files = Copy(list);
            if (ignoredDirectories != null && ignoredDirectories.Count > 0)
                files.RemoveIgnoredDirectories(ignoredDirectories);
            CopyToTemp(files.ComponentFiles,
                f => isBDataSystem && f.RelativePath.StartsWith(bdata, StringComparison.OrdinalIgnoreCase) ? bdataDirectory : root);
        }

        /// <summary>Plugin file step, plain here: drops the empty folders the copy left.</summary>
        public void FixPluginFiles()
        {
            if (!Directory.Exists(TempCopyFolder))
                return;
            foreach (var folder in Directory.GetDirectories(TempCopyFolder, "*", SearchOption.AllDirectories).OrderByDescending(d => d.Length))
            {
                if (!Directory.EnumerateFileSystemEntries(folder).Any())
                    Directory.Delete(folder);
            }
        }

        /// <summary>Puts each listed file of the temp copy into the storage's "files" container, named by its MD5.</summary>
        public void RunUpload(ComponentFilesList list)
        {
            long sent = 0;
            for (int i = 0; i < list.ComponentFiles.Count && !_worker.CancellationPending; i++)
            {
                var file = list.ComponentFiles[i];
                _delta.PutBlob("files", file.MD5, File.ReadAllBytes(Local(TempCopyFolder, file.RelativePath)));
                sent += long.Parse(file.Lenght);
                Report(ePublicationSteps.Uploading, (i + 1) * 100 / list.ComponentFiles.Count, i + 1, list.ComponentFiles.Count, sent, file.RelativePath);
            }
        }

        /// <summary>Puts the list as XML into the container, named after its publication.</summary>
        public void UploadControlList(ComponentFilesList list, string container)
        {
            using (var memory = new MemoryStream())
            {
                new XmlSerializer(typeof(ComponentFilesList)).Serialize(memory, list);
                _delta.PutBlob(container, list.PublicationId + ".xml", memory.ToArray());
            }
        }

        public void UpdateDeltaStatus()
        {
            _delta.MarkDone(ComponentFilesList.RequestId);
        }

        public void CleanTempFolder()
        {
            if (Directory.Exists(TempCopyFolder))
                Directory.Delete(TempCopyFolder, true);
        }

        public void CleanBDataTempFolder(string bdataDirectory)
        {
            if (Directory.Exists(bdataDirectory))
                Directory.Delete(bdataDirectory, true);
        }

        /// <summary>Wildcard step, plain here: the same files as a list of the wildcard product.</summary>
        public ComponentFilesList SendWildCard(string sourceFolder, string serialNumber, int wildcardProductId)
        {
            var wildcard = Copy(ComponentFilesList);
            wildcard.Name = ComponentFilesList.Name + "_" + wildcardProductId;
            wildcard.SourceFolder = sourceFolder;
            wildcard.RequestId = Guid.NewGuid().ToString();
            return wildcard;
        }

        /// <summary>
        /// Media step, plain here: copies each source folder, less the ignored directories, into
        /// destFolder/files (the layout CompactMedia reads) and writes media.xml describing it.
        /// </summary>
        public void GenerateMedia(string destFolder, List<string> sourceFolders, LicenseProduct product, string productVersion,
            string libraryId, List<string> pluginsProductKeys, List<string> ignoredDirectories, bool isBDataSystem,
            string bdataDirectory, string serialNumber, int componentId)
        {
            foreach (var source in sourceFolders)
            {
                var target = Path.Combine(destFolder, "files", Path.GetFileName(source.TrimEnd(Path.DirectorySeparatorChar)));
                CopyFolder(source, target);
                foreach (var ignored in ignoredDirectories ?? new List<string>())
                {
                    var folder = Local(target, ignored);
                    if (Directory.Exists(folder))
                        Directory.Delete(folder, true);
                }
            }
            new XElement("Media",
                new XAttribute("Product", product.Name ?? string.Empty), new XAttribute("Version", productVersion ?? string.Empty),
                new XAttribute("Library", libraryId ?? string.Empty), new XAttribute("ComponentId", componentId),
                pluginsProductKeys.Select(k => new XElement("Plugin", k))).Save(Path.Combine(destFolder, "media.xml"));
        }

        private void AddFiles(string listedFolder, IEnumerable<string> files)
        {
            var root = ParentOf(listedFolder);
            foreach (var file in files)
            {
                var relative = RelativeTo(root, Path.GetFullPath(file)).Replace(Path.DirectorySeparatorChar, '\\');
                string md5;
                try
                {
                    md5 = Hash(file);
                }
                catch (Exception error) when (error is IOException || error is UnauthorizedAccessException)
                {
                    // A file that cannot be read is left out and reported as invalid.
                    InvalidFilesLogHelper.GetInstance().Add(file);
                    continue;
                }
                ComponentFilesList.ComponentFiles.RemoveAll(f => f.RelativePath.Equals(relative, StringComparison.OrdinalIgnoreCase));
                ComponentFilesList.ComponentFiles.Add(new ComponentFile
                {
                    RelativePath = relative,
                    MD5 = md5,
                    Lenght = new FileInfo(file).Length.ToString()
                });
            }
        }

        private void CopyToTemp(IEnumerable<ComponentFile> files, Func<ComponentFile, string> rootOf)
        {
            var list = files.ToList();
            long copied = 0;
            for (int i = 0; i < list.Count && !_worker.CancellationPending; i++)
            {
                var source = Local(rootOf(list[i]), list[i].RelativePath);
                if (!File.Exists(source))
                    continue;
                var target = Local(TempCopyFolder, list[i].RelativePath);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(source, target, true);
                copied += new FileInfo(source).Length;
                Report(ePublicationSteps.Copying, (i + 1) * 100 / list.Count, i + 1, list.Count, copied, list[i].RelativePath);
            }
        }

        private void Report(ePublicationSteps step, int percent, int current, int total, long size, string description)
        {
            _progressInfo.Action = step;
            _progressInfo.CurrentItem = current;
            _progressInfo.TotalItems = total;
            _progressInfo.Size = size;
            _progressInfo.Description = description;
            _progressInfo.ItensDescription = $"{current}/{total}";
            _progressInfo.SizeDescription = $"{size / 1024.0:0.0} KB";
            _worker.ReportProgress(percent, _progressInfo);
        }

        /// <summary>The folder that a listed folder's relative paths start from: its parent.</summary>
        private static string ParentOf(string folder) =>
            Path.GetDirectoryName(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar));

        /// <summary>The path of a file below root, relative to it, whether or not root ends with a separator.</summary>
        private static string RelativeTo(string root, string file) =>
            file.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar);

        internal static string Local(string root, string relativePath) =>
            Path.Combine(root, relativePath.Replace('\\', Path.DirectorySeparatorChar));

        internal static void CopyFolder(string source, string target)
        {
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(target, RelativeTo(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy, true);
            }
        }

        private static ComponentFilesList Copy(ComponentFilesList list)
        {
            return new ComponentFilesList
            {
                Name = list.Name, ComponentID = list.ComponentID, ComponentType = list.ComponentType, SourceFolder = list.SourceFolder,
                RequestId = list.RequestId, PublicationId = list.PublicationId, PublicationVersion = list.PublicationVersion,
                ComponentFiles = list.ComponentFiles.ToList()
            };
        }

        private static string Hash(string file)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            using (var stream = File.OpenRead(file))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }

    /// <summary>The delta and storage services of the publication engine.</summary>
    internal class DeltaClient : ResourcesRepository
    {
        private const string ServiceUrl = "https://api.publications.example/PublicationsService";
        private readonly WebApiRequester _requester;

        internal DeltaClient() : this(new WebApiRequester(eMediaType.Json, AuthHeaderProvider.GetAuthHeader())) { }

        private DeltaClient(WebApiRequester requester) : base(requester)
        {
            _requester = requester;
        }

        internal List<ComponentFile> Request(ComponentFilesList list, string serialNumber)
        {
            var response = Check(Post(ServiceUrl + "/Delta",
                new { list.RequestId, SerialNumber = serialNumber, ComponentId = list.ComponentID, Files = list.ComponentFiles }));
            return JsonConvert.DeserializeObject<List<ComponentFile>>(response.Content.ReadAsStringAsync().Result);
        }

        internal void MarkDone(string requestId) => Check(Put($"{ServiceUrl}/Delta/{requestId}/Done", null));

        internal void Cancel(string requestId, string serialNumber, int componentId) =>
            Check(Delete($"{ServiceUrl}/Delta/{requestId}", new { serialNumber, componentId }));

        internal void PutBlob(string container, string blob, byte[] content) =>
            Check(_requester.Send(HttpMethod.Put, $"{ServiceUrl}/Storage/{container}/{blob}", new ByteArrayContent(content)));

        private static HttpResponseMessage Check(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
                throw new QueuesServiceException($"The publication service answered {(int)response.StatusCode} to {response.RequestMessage?.RequestUri}");
            return response;
        }
    }
}

namespace Zentato.Publication.Process
{
    /// <summary>Copies a folder into dest/files, the layout that the media compaction reads.</summary>
    public class CopyProcess
    {
        private readonly BackgroundWorker _worker;
        private readonly PublicationProgressInfo _progressInfo;

        public CopyProcess(BackgroundWorker worker, DoWorkEventArgs e, PublicationProgressInfo progressInfo)
        {
            _worker = worker;
            _progressInfo = progressInfo;
        }

        public void BackupCopyFilesAsync(string sourceFolder, string destFolder)
        {
            _progressInfo.Action = ePublicationSteps.Copying;
            Services.Upload.PublicationService.CopyFolder(sourceFolder, Path.Combine(destFolder, "files"));
            _worker.ReportProgress(100, _progressInfo);
        }
    }
}

namespace Zentato.Publication.Repositories
{
    public class PublicationsRepository : ResourcesRepository
    {
        private const string ProductRelatedComponentsUrl = "https://api.publications.example/PublicationsService/ProductRelatedComponents";

        public PublicationsRepository(IWebApiRequester requester) : base(requester) { }

        /// <summary>The component sold as the product, or null when the product has none.</summary>
        public ProductRelatedComponent GetProductRelatedComponentByProductID(string serialNumber, int productId)
        {
            try
            {
                return Get<ProductRelatedComponent>(ProductRelatedComponentsUrl, new { serialNumber, productId });
            }
            catch (WebApiResponseException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }
    }

    public class ProductRepository : ResourcesRepository
    {
        private const string ProductUseRightsUrl = "https://api.vendor.example/v1/ProductUseRights";

        public ProductRepository(IWebApiRequester requester) : base(requester) { }

        /// <summary>The use rights that the product grants, that is the plugin products of a system.</summary>
        public List<ProductUseRight> GetSystemPlugins(string serialNumber, int componentId, int productId)
        {
            return GetMany<ProductUseRight>(ProductUseRightsUrl, null, new { filter = $"ProductId eq {productId}" }).ToList();
        }
    }

    public static class RequestDeltaRepository
    {
        public static void CancelDelta(string requestId, string serialNumber, int componentId) =>
            new Services.Upload.DeltaClient().Cancel(requestId, serialNumber, componentId);
    }
}
