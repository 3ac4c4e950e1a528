/*
 * Publishes a component from a single source folder and then links the new publication to a
 * Plugin-type version. PreCopy builds and saves the control list, requests the files to upload and
 * caches the list in _componentFilesList. Copy reloads a stored list and copies the folder against
 * it. CreatePublication runs the base step, then posts a compatibility record keyed by the cached
 * ComponentID. The version comes from the "ComponentVersion" value in AppInfo.
 */
using System;
using System.ComponentModel;
using System.IO;
using Zentato.Entities;
using Zentato.Entities.Enums;
using Zentato.Publication.Entities;
using Publisher.Entities;
using Publisher.Infrastructure.App;
using Publisher.ViewModels;

namespace Publisher.Process
{
    public class InvisibleComponentPublicationProcess : PublicationProcess
    {
        public InvisibleComponentPublicationProcess(BackgroundWorker worker, DoWorkEventArgs e, PublicationProgressInfo progressInfo, ComponentViewModel component) : base(worker, e, progressInfo, component)
        {
        }

        public override void PreCopy(string sourceFolder)
        {
           
            // The whole folder is handled as one unit, with no per-subfolder walk.
            _publicationService.CreateControlList(sourceFolder);
           
            _publicationService.InsertRequestId();

            _publicationService.ComponentFilesList.SaveControlList(AppInfo.TEMPPUBLISHERFOLDER, "ControlList.xml");

            _publicationService.RequestFilesToUpload();

            // CreatePublication reads ComponentID from this cached list.
            _componentFilesList = _publicationService.ComponentFilesList;

        }

        public override void Copy(string sourceFolder)
        {

            // The path is built as TEMPPUBLISHERFOLDER\Name\RequestId from the service's current
            // list.
            var file = Symeza.DataAccess.Infrastructure.XmlObjectSerializer<ComponentFilesList>.Load(Path.Combine(AppInfo.TEMPPUBLISHERFOLDER,
                                                                                                                _publicationService.ComponentFilesList.Name, _publicationService.ComponentFilesList.RequestId.ToString()));
            
            _publicationService.RunTempCopy(file, sourceFolder);

        }

        public override void CreatePublication()
        {

            base.CreatePublication();

            var publicationsComponentsCompatibilities = new PublicationsComponentsCompatibilities();

            // Plugin is used here, where the catalog process uses Program. This is the only step
            // in which the two CreatePublication overrides differ.
            publicationsComponentsCompatibilities.CompatibilityVersion =
                DataProvider.GetInstance().GetProgramVersion(eComponentType.Plugin);
            publicationsComponentsCompatibilities.CompatibleComponentId = AppInfo.PROMOBCOMPONENTID;
            publicationsComponentsCompatibilities.PublicationId = _publicationService.ComponentFilesList.PublicationId;

            // If the "Integration" entry is missing, the serial number is null and is still passed
            // to the post.
            var serialNumber = AppInfo.GetInstance().GetData<PublicationIni>("Integration")?.SerialNumber;

            DataProvider.GetInstance().PostCompatiblesComponents(serialNumber, _componentFilesList.ComponentID, publicationsComponentsCompatibilities);


        }

        protected override Zentato.Entities.Publication BuildPublication(ComponentFilesList componentFilesList)
        {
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

            // The same AppInfo key is read by CatalogPublicationProcess, so both processes publish
            // whatever version is stored there.
            return AppInfo.GetInstance().GetData<string>("ComponentVersion");

        }

     
    }
}
