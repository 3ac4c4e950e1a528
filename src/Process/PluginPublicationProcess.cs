/*
 * Publishes a plugin package whose source folder holds one subfolder per plugin. PreCopy adds
 * every immediate subfolder to a single control list, fixes plugin checksums, stamps a request id,
 * saves the list and asks which files need uploading. Copy reuses the list saved under that
 * request id for each subfolder, then fixes the copied plugin files. Version and release
 * annotation come from the first plugin.data found under Program\Plugins in the list's
 * SourceFolder. After the base class posts the publication, one compatibility record is posted for
 * each host application element in that file.
 */
using Zentato.Entities;
using Zentato.Entities.Enums;
using Zentato.Publication.Entities;
using Zentato.Publication.Enums;
using Zentato.Update.ExceptionHandler.CustomExceptions;
using Publisher.Entities;
using Publisher.Infrastructure.App;
using Publisher.Resources;
using Publisher.ViewModels;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Publisher.Process
{
    public class PluginPublicationProcess : PublicationProcess
    {
        const string PROGRAM = "Program";
        const string SYSTEM = "System";
        const string CATALOGBUILDER = "CatalogBuilder";


        public PluginPublicationProcess(BackgroundWorker worker,
                                        DoWorkEventArgs e,
                                        PublicationProgressInfo progressInfo,
                                        ComponentViewModel component) : base(worker,
                                                                            e,
                                                                            progressInfo,
                                                                            component)
        { }

        public override void PreCopy(string sourceFolder)
        {
            // Only direct children of sourceFolder are listed, so files sitting directly in
            // sourceFolder are not added by this loop. Unlike the other processes, this PreCopy
            // makes no cancellation checks.
            foreach (var pluginFolder in new DirectoryInfo(sourceFolder).GetDirectories())
            {
                _publicationService.CreateControlList(pluginFolder.FullName);
            }

            // This runs once, after every subfolder has been added to the list.
            _publicationService.FixEncrypPluginMD5();

            _publicationService.InsertRequestId();

            //Salvar ControlList
            _publicationService.ComponentFilesList.SaveControlList(AppInfo.TEMPPUBLISHERFOLDER, "ControlList.xml");

            //Faz a checagem de arquivos
            _publicationService.RequestFilesToUpload();
            _componentFilesList = _publicationService.ComponentFilesList;
        }

        public override void Copy(string sourceFolder)
        {
            ComponentFilesList componentFilesList = Symeza.DataAccess.Infrastructure.XmlObjectSerializer<ComponentFilesList>.Load(Path.Combine(AppInfo.TEMPPUBLISHERFOLDER,
                                                                                                                              _publicationService.ComponentFilesList.Name,
                                                                                                                              _publicationService.ComponentFilesList.RequestId.ToString()));
            //Faz a cópia pra cada dir
            foreach (var pluginFolder in new DirectoryInfo(sourceFolder).GetDirectories())
            {
                // The same loaded list is passed on every call, and each call gets one plugin
                // subfolder as its source.
                _publicationService.RunTempCopy(componentFilesList, pluginFolder.FullName);
            }

            // This runs once, after every folder has been copied.
            _publicationService.FixPluginFiles();
        }

        public override void CreatePublication()
        {
            base.CreatePublication();

            string path = Path.Combine(_publicationService.ComponentFilesList.SourceFolder, PROGRAM, "Plugins");

            DirectoryInfo directoryInfo = new DirectoryInfo(path);

            // Here a missing plugins folder or plugin.data is an error, whereas GetVersion and
            // GetPluginData return empty values in the same cases.
            if (!directoryInfo.Exists)
                throw new FileNotFoundException("File not found", "plugin.data");

            // Searches all nested folders for an exact, case-sensitive name match and takes the
            // first file the enumeration returns.
            FileInfo fileInfo = directoryInfo.GetFiles("*.*", SearchOption.AllDirectories).FirstOrDefault(f => f.Name.Equals("plugin.data"));

            if (fileInfo == null)
                throw new FileNotFoundException("File not found", "plugin.data");

            XElement pluginData = XElement.Load(fileInfo.FullName);

            if (pluginData == null)
                throw new FileNotFoundException("File not found", "plugin.data");

            // Descendants walks every nested element under HostApplications, not just its direct
            // children, so each element needs an integer ComponentId and a MinVersion attribute.
            // An element missing either one throws and stops the loop after the earlier records
            // were already posted. For example, an element with ComponentId="12" and
            // MinVersion="3.0" posts a record with CompatibleComponentId 12 and
            // CompatibilityVersion 3.0.
            foreach (var item in pluginData.Element("HostApplications").Descendants())
            {
                PublicationsComponentsCompatibilities compatibility = new PublicationsComponentsCompatibilities();
                compatibility.CompatibleComponentId = Convert.ToInt32(item.Attribute("ComponentId").Value);
                compatibility.CompatibilityVersion = item.Attribute("MinVersion").Value;
                // PublicationId was set by base.CreatePublication above.
                compatibility.PublicationId = _publicationService.ComponentFilesList.PublicationId;

                string serialNumber = AppInfo.GetInstance().GetData<PublicationIni>("Integration")?.SerialNumber;
                DataProvider.GetInstance().PostCompatiblesComponents(serialNumber, _componentFilesList.ComponentID, compatibility);
            }
        }

        protected override Zentato.Entities.Publication BuildPublication(ComponentFilesList componentFilesList)
        {
            // If the plugin folder or plugin.data is missing, this gives an empty version and a
            // null annotation, and the publication is still built.
            var pluginData = GetPluginData();
            return new Zentato.Entities.Publication()
            {
                Active = false,
                ComponentId = componentFilesList.ComponentID,
                Description = string.Empty,
                Lenght = GetTotalLenght(componentFilesList),
                PublicationDate = DateTime.Now,
                StorageRelativeFilesPath = "files",
                StorageUri = "http://files-cdn.example",
                Version = pluginData.Version,
                ReleaseAnnotation = pluginData.ReleaseAnnotation
            };
        }

        public override string GetVersion()
        {
            string directory = Path.Combine(_publicationService.ComponentFilesList.SourceFolder, @"Program\Plugins");

            if (!Directory.Exists(directory))
                return string.Empty;

            DirectoryInfo directoryInfo = new DirectoryInfo(directory);

            FileInfo fileInfo = directoryInfo.GetFiles("*.*", SearchOption.AllDirectories).FirstOrDefault(f => f.Name.Equals("plugin.data"));

            if (fileInfo == null)
                return string.Empty;

            // Null when the root has no Version attribute, as in GetPluginData.
            return XElement.Load(fileInfo.FullName).Attributes("Version").FirstOrDefault()
                                                   ?.Value;
        }

        /// <summary>
        /// Reports the CreatingPublication step at 100 percent before updating the delta status;
        /// the base Finish updates the status without reporting.
        /// </summary>
        public override void Finish()
        {
            _progressInfo.Action = ePublicationSteps.CreatingPublication;
            _progressInfo.CurrentItem = 1;
            _progressInfo.Description = "Aguarde";
            _progressInfo.Size = 0;
            _progressInfo.TotalItems = 1;
            _worker.ReportProgress(100, _progressInfo);

            _publicationService.UpdateDeltaStatus();
            IsDone = true;
        }

        public override void Backup()
        {
            try
            {
                // This is skipped entirely when SaveCopyFolder is empty, and DestBackupPath is
                // left unchanged. Unlike the base Backup, nothing is reported before copying, and
                // the inner exception's message is not appended to the resource text.
                var destinationDir = AppInfo.GetInstance().GetData<string>("SaveCopyFolder");
                if (!string.IsNullOrEmpty(destinationDir))
                {
                    // The backup goes to a subfolder named after the component: SaveCopyFolder
                    // D:\Copies and component name Kitchen give D:\Copies\Kitchen.
                    DestBackupPath = Path.Combine(destinationDir, _publicationService.ComponentInfo.Name);
                    _progressInfo.Action = ePublicationSteps.Copying;
                    new Zentato.Publication.Process.CopyProcess(_worker, _eventWorker, _progressInfo).BackupCopyFilesAsync(_publicationService.ComponentFilesList.SourceFolder, DestBackupPath);
                }
            }
            catch (Exception error)
            {
                throw new SingleMessageException(PublisherResources.CanNotMakeCopyPublication, error);
            }
        }

        /// <summary>
        /// Reads the root Version attribute and takes the MinVersion of the first
        /// BuilderReleaseAnnotation child whose ComponentId is "55". A root with Version="2.1"
        /// holding such a child with MinVersion="5.0" gives ("2.1", "5.0"). If annotation children
        /// exist but none match, the annotation is an empty string; if there are no annotation
        /// children, it is null.
        /// </summary>
        private PluginData GetPluginData()
        {
            string directory = Path.Combine(_publicationService.ComponentFilesList.SourceFolder, @"Program\Plugins");

            if (!Directory.Exists(directory))
                return new PluginData(string.Empty, null);

            DirectoryInfo directoryInfo = new DirectoryInfo(directory);

            FileInfo fileInfo = directoryInfo.GetFiles("*.*", SearchOption.AllDirectories).FirstOrDefault(f => f.Name.Equals("plugin.data"));

            if (fileInfo == null)
                return new PluginData(string.Empty, null);

            XElement pluginData = XElement.Load(fileInfo.FullName);

            string version = pluginData.Attributes("Version").FirstOrDefault()?.Value;

            var releaseAnnotations = pluginData.Elements("BuilderReleaseAnnotation");

            if (releaseAnnotations == null || !releaseAnnotations.Any())
                return new PluginData(version, null);

            var pluginReleaseAnnotation = releaseAnnotations.FirstOrDefault(r => r.Attribute("ComponentId")?.Value == "55");
            var releaseAnnotation = pluginReleaseAnnotation != null ? pluginReleaseAnnotation.Attribute("MinVersion").Value : string.Empty;

            return new PluginData(version, releaseAnnotation);
        }
    }
}
