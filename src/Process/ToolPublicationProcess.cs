/*
 * Publishes a tools component whose source folder holds one subfolder per tool. PreCopy builds a
 * control list from every immediate subfolder, saves it and requests the uploads. Copy reloads
 * that list and copies each subfolder into temp. CreatePublication adds one compatibility with
 * PROMOBCOMPONENTID. The version is the ComponentVersion setting rather than a computed value.
 */
using Zentato.Entities;
using Zentato.Entities.Enums;
using Zentato.Publication.Entities;
using Symeza.DataAccess.Infrastructure;
using Publisher.Entities;
using Publisher.Infrastructure;
using Publisher.Infrastructure.App;
using Publisher.ViewModels;
using System;
using System.ComponentModel;
using System.IO;

namespace Publisher.Process
{
    public class ToolPublicationProcess : PublicationProcess
    {
        public ToolPublicationProcess(BackgroundWorker worker, DoWorkEventArgs e, PublicationProgressInfo progressInfo, ComponentViewModel component) 
            : base(worker, e, progressInfo, component) {
          
            
        }

        /// <summary>
        /// Only immediate subdirectories are listed; files placed directly in sourceFolder are not
        /// listed here, and an empty folder adds no entries.
        /// </summary>
        public override void PreCopy(string sourceFolder)
        {
            var sourceFolderInfo = new DirectoryInfo(sourceFolder);
            var sourceTools = sourceFolderInfo.GetDirectories();

            foreach (var tool in sourceTools)
            {
                _publicationService.CreateControlList(tool.FullName);
            }

            // The request id is inserted before the list is saved; Copy's load path includes
            // RequestId.
            _publicationService.InsertRequestId();

            _publicationService.ComponentFilesList.SaveControlList(AppInfo.TEMPPUBLISHERFOLDER, "ControlList.xml");

            _publicationService.RequestFilesToUpload();

            _componentFilesList = _publicationService.ComponentFilesList;
        }

        public override void Copy(string sourceFolder)
        {
            var controlList = XmlObjectSerializer<ComponentFilesList>.Load(Path.Combine(
                AppInfo.TEMPPUBLISHERFOLDER, _publicationService.ComponentFilesList.Name, _publicationService.ComponentFilesList.RequestId.ToString()));

            var sourceFolderInfo = new DirectoryInfo(sourceFolder);
            // Subfolders are enumerated again here, so they should not change between PreCopy and
            // Copy.
            var sourceTools = sourceFolderInfo.GetDirectories();

            foreach (var tool in sourceTools)
            {
                _publicationService.RunTempCopy(controlList, tool.FullName);
            }
        }

        /// <summary>
        /// After the base creates the publication, links it to PROMOBCOMPONENTID at the Tools
        /// program version; a missing ini gives a null serial number.
        /// </summary>
        public override void CreatePublication()
        {
            base.CreatePublication();

            var compatibility = new PublicationsComponentsCompatibilities();
            compatibility.CompatibilityVersion = DataProvider.GetInstance().GetProgramVersion(eComponentType.Tools);
            compatibility.CompatibleComponentId = AppInfo.PROMOBCOMPONENTID;
            compatibility.PublicationId = _publicationService.ComponentFilesList.PublicationId;

            var iniFile = AppInfo.GetInstance().GetData<PublicationIni>("Integration");
            string serialNumber = iniFile?.SerialNumber;
            DataProvider.GetInstance().PostCompatiblesComponents(serialNumber, _componentFilesList.ComponentID, compatibility);
        }

        /// <summary>
        /// Same shape as the system publication, with the version taken from GetVersion.
        /// </summary>
        protected override Zentato.Entities.Publication BuildPublication(ComponentFilesList componentFilesList)
        {
            return new Zentato.Entities.Publication
            {
                Active = false,
                ComponentId = componentFilesList.ComponentID,
                Description = string.Empty,
                Lenght = GetTotalLenght(componentFilesList),
                PublicationDate = DateTime.Now,
                StorageRelativeFilesPath = "files",
                StorageUri = "http://files.example",
                Version = GetVersion(),
            };
        }

        /// <summary>
        /// Returns the ComponentVersion setting as stored in AppInfo, with no parsing or
        /// validation.
        /// </summary>
        public override string GetVersion()
        {
            return AppInfo.GetInstance().GetData<string>("ComponentVersion");
        }
    }
}
