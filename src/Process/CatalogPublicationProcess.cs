/*
 * Prepares and registers a catalog publication whose content is split into subfolders of the
 * chosen source folder. PreCopy builds one control list from every immediate subfolder, saves it
 * to the temporary publisher folder and records it in _componentFilesList. Copy reloads a stored
 * list and copies each subfolder against it. CreatePublication runs the base publication step and
 * then posts a compatibility record that ties this publication to the Program version reported by
 * DataProvider. Copy and CreatePublication read state that PreCopy sets, so PreCopy has to run
 * first.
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
    public class CatalogPublicationProcess : PublicationProcess
    {
        public CatalogPublicationProcess(BackgroundWorker worker, DoWorkEventArgs e, PublicationProgressInfo progressInfo, ComponentViewModel component) : base(worker, e, progressInfo, component)
        {
        }

        public override void PreCopy(string sourceFolder)
        {

            var dirInfo = new DirectoryInfo(sourceFolder);

            // Only the immediate subfolders are walked, and each one is passed to
            // CreateControlList. Files lying directly in sourceFolder are never handed over here.
            foreach (var directory in dirInfo.GetDirectories())
            {

                _publicationService.CreateControlList(directory.FullName);

            }

            _publicationService.InsertRequestId();

            _publicationService.ComponentFilesList.SaveControlList(AppInfo.TEMPPUBLISHERFOLDER, "ControlList.xml");

            _publicationService.RequestFilesToUpload();

            // This cached list supplies the ComponentID in CreatePublication. If PreCopy has not
            // run, that read fails.
            _componentFilesList = _publicationService.ComponentFilesList;

        }

        public override void Copy(string sourceFolder)
        {

            // The path is TEMPPUBLISHERFOLDER\Name\RequestId, taken from the service's current
            // list. If the list is named "Cat" and its RequestId is 42, the file read is
            // TEMPPUBLISHERFOLDER\Cat\42.
            var file = Symeza.DataAccess.Infrastructure.XmlObjectSerializer<ComponentFilesList>.Load(Path.Combine(AppInfo.TEMPPUBLISHERFOLDER,
                _publicationService.ComponentFilesList.Name, _publicationService.ComponentFilesList.RequestId.ToString()));

            var dirInfo = new DirectoryInfo(sourceFolder);

            foreach (var directory in dirInfo.GetDirectories())
            {

                // The same loaded list is used against every subfolder, in the order
                // GetDirectories returns them.
                _publicationService.RunTempCopy(file, directory.FullName);
            }

        }

        public override void CreatePublication()
        {

            base.CreatePublication();

            // The compatibility version comes from the Program component type.
            // InvisibleComponentPublicationProcess does the same step with Plugin.
            var publicationsComponentsCompatibilities = new PublicationsComponentsCompatibilities();

            publicationsComponentsCompatibilities.CompatibilityVersion = DataProvider.GetInstance().GetProgramVersion(eComponentType.Program);
            publicationsComponentsCompatibilities.CompatibleComponentId = AppInfo.PROMOBCOMPONENTID;
            // PublicationId is read only after base.CreatePublication has returned.
            publicationsComponentsCompatibilities.PublicationId = _publicationService.ComponentFilesList.PublicationId;

            // If no "Integration" entry exists, the ?. operator yields a null serial number and
            // the post still goes ahead with it.
            var serialNumber = AppInfo.GetInstance().GetData<PublicationIni>("Integration")?.SerialNumber;

            DataProvider.GetInstance().PostCompatiblesComponents(serialNumber, _componentFilesList.ComponentID, publicationsComponentsCompatibilities);


        }

        protected override Zentato.Entities.Publication BuildPublication(ComponentFilesList componentFilesList)
        {
            // The publication is created inactive and stamped with local DateTime.Now. Its version
            // is the "ComponentVersion" value held in AppInfo.
            var publication = new Zentato.Entities.Publication()
            {
                Active = false,
                ComponentId = componentFilesList.ComponentID,
                Description = string.Empty,
                Lenght = GetTotalLenght(componentFilesList),
                PublicationDate = DateTime.Now,
                StorageRelativeFilesPath = "files",
                StorageUri = "http://cdn.example",
                Version = GetVersion()
            };

            return publication;

        }

        public override string GetVersion()
        {

            return AppInfo.GetInstance().GetData<string>("ComponentVersion");
            
        }

    }
}
