/*
 * Publishes a system component together with its BData files and an optional CatalogBuilder
 * folder. Each instance works with its own temp directory. PreCopy builds the system control list,
 * adds the BData list built into that directory, adds the CatalogBuilder folder beside the system
 * folder when it exists, then stamps a request id, saves the list and asks which files need
 * uploading. Copy passes the same directory to the system temp copy, CleanTempFolder removes it
 * after the base cleanup, and CreatePublication posts one compatibility record after the base
 * publication.
 */
using Zentato.Entities;
using Zentato.Entities.Enums;
using Zentato.Publication.Entities;
using Publisher.Entities;
using Publisher.Infrastructure.App;
using Publisher.ViewModels;
using System;
using System.ComponentModel;
using System.IO;

namespace Publisher.Process
{
    public class SystemCorePublicationProcess : PublicationProcess
    {
        const string SYSTEM = "System";
        const string CATALOGBUILDER = "CatalogBuilder";
        private bool _isBDataSystem;
        private string _bdataDirectory;

        public SystemCorePublicationProcess(BackgroundWorker worker,
                                    DoWorkEventArgs e,
                                    PublicationProgressInfo progressInfo,
                                    ComponentViewModel component) : base(worker,
                                                                        e,
                                                                        progressInfo,
                                                                        component)
        {
            // The flag is set true here, so every instance builds a directory path under the
            // system temp path with a new GUID in its name.
            _isBDataSystem = true;
            if (_isBDataSystem)
            {
                _bdataDirectory = Path.Combine(Path.GetTempPath(), @"Publisher" + Guid.NewGuid().ToString());
            }
        }

        public override void PreCopy(string sourceFolder)
        {
            // Files are prepared from the SourceFolder app setting; the control lists below use
            // the sourceFolder argument.
            string path = AppInfo.GetInstance().GetData<string>("SourceFolder");
 
            _publicationService.PreparingFiles(path);

            // Each cancellation check returns before the list is saved, and _componentFilesList is
            // not reassigned from the service.
            if (_worker.CancellationPending)
            {
                return;
            }

            _publicationService.CreateSystemControlList(sourceFolder, _isBDataSystem);
            if (_worker.CancellationPending)
            {
                return;
            }

            if (_isBDataSystem)
            {
                _publicationService.CreateBDataControlList(sourceFolder, _bdataDirectory);
            }

            // Cuts sourceFolder at the last case-insensitive "system" and appends CatalogBuilder,
            // so C:\Pub\System gives C:\Pub\CatalogBuilder. A path without "system" makes
            // LastIndexOf return -1, and Remove then throws.
            string catalogPath = string.Format("{0}{1}",
                                               sourceFolder.Remove(sourceFolder.ToLower().LastIndexOf(SYSTEM.ToLower())),
                                               CATALOGBUILDER);

            // CatalogBuilder files join the same control list only when that sibling folder
            // exists.
            if (Directory.Exists(catalogPath))
            {
                _publicationService.CreateControlList(catalogPath);

                if (_worker.CancellationPending)
                {
                    return;
                }
            }


            if (_worker.CancellationPending)
            {
                return;
            }

            _publicationService.InsertRequestId();

            if (_worker.CancellationPending)
            {
                return;
            }

            // The request id is inserted before this save, so the saved list and Copy's load path
            // both carry it.
            _publicationService.ComponentFilesList.SaveControlList(AppInfo.TEMPPUBLISHERFOLDER, "ControlList.xml");

            _publicationService.RequestFilesToUpload();
            _componentFilesList = _publicationService.ComponentFilesList;
        }

        public override void Copy(string sourceFolder)
        {
            ComponentFilesList componentFilesList = Symeza.DataAccess
                                                          .Infrastructure.XmlObjectSerializer<ComponentFilesList>
                                                          .Load(Path.Combine(AppInfo.TEMPPUBLISHERFOLDER,
                                                                             _publicationService.ComponentFilesList.Name,
                                                                             _publicationService.ComponentFilesList.RequestId.ToString()));

            // Passes the same flag and temp directory that PreCopy gave to CreateBDataControlList.
            _publicationService.RunSystemTempCopy(componentFilesList, 
                                                  sourceFolder, 
                                                  null, 
                                                  _isBDataSystem, 
                                                  _bdataDirectory);
        }

        public override void CreatePublication()
        {
            base.CreatePublication();

            PublicationsComponentsCompatibilities compatibility = new PublicationsComponentsCompatibilities();
            // The compatibility version is the current program version for the PluginsBENG
            // component type, linked to the publication id set by the base call.
            compatibility.CompatibilityVersion = DataProvider.GetInstance().GetProgramVersion(eComponentType.PluginsBENG);
            compatibility.CompatibleComponentId = AppInfo.PROMOBCOMPONENTID;
            compatibility.PublicationId = _publicationService.ComponentFilesList.PublicationId;

            string serialNumber = AppInfo.GetInstance().GetData<PublicationIni>("Integration")?.SerialNumber;
            DataProvider.GetInstance().PostCompatiblesComponents(serialNumber, _componentFilesList.ComponentID, compatibility);
        }

        protected override Zentato.Entities.Publication BuildPublication(ComponentFilesList componentFilesList)
        {
            return new Zentato.Entities.Publication()
            {
                Active = false,
                ComponentId = componentFilesList.ComponentID,
                Description = string.Empty,
                Lenght = GetTotalLenght(componentFilesList),
                PublicationDate = DateTime.Now,
                StorageRelativeFilesPath = "files",
                StorageUri = "http://files-cdn.example",
                Version = GetVersion(),
            };
        }

        public override string GetVersion()
        {
            return AppInfo.GetInstance().GetData<string>("ComponentVersion");
        }

        public override void CleanTempFolder()
        {
            base.CleanTempFolder();

            // This runs after the base cleanup and its progress report.
            if (_isBDataSystem)
                _publicationService.CleanBDataTempFolder(_bdataDirectory);
        }
    }
}
