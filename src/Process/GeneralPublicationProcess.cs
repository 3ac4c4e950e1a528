/*
 * Publishes a component taken from a single source folder. PreCopy builds a control list for that
 * folder, saves it as ControlList.xml in the temporary publisher folder, requests the files to
 * upload and caches the list. Copy then reloads a stored list and copies the folder against it. No
 * compatibility record is posted, and the publication is built with an empty version.
 */
using Zentato.Entities;
using Zentato.Publication.Entities;
using Publisher.Infrastructure.App;
using Publisher.ViewModels;
using System;
using System.ComponentModel;
using System.IO;

namespace Publisher.Process
{
    public class GeneralPublicationProcess : PublicationProcess
    {
        public GeneralPublicationProcess(BackgroundWorker worker, DoWorkEventArgs e, PublicationProgressInfo progressInfo, ComponentViewModel component) : base(worker, e, progressInfo, component)
        {
        }
    
        public override void PreCopy(string sourceFolder)
        {
            
            // The source folder itself is passed as one unit, unlike the catalog process, which
            // walks its subfolders.
            _publicationService.CreateControlList(sourceFolder);
           
            _publicationService.InsertRequestId();

            _publicationService.ComponentFilesList.SaveControlList(AppInfo.TEMPPUBLISHERFOLDER, "ControlList.xml");

            _publicationService.RequestFilesToUpload();

            _componentFilesList = _publicationService.ComponentFilesList;
            
        }

        public override void Copy(string sourceFolder)
        {

           
            // The stored list is located by the current list's Name and RequestId, so PreCopy has
            // to have run first.
            var file = Symeza.DataAccess.Infrastructure.XmlObjectSerializer<ComponentFilesList>.Load(Path.Combine(AppInfo.TEMPPUBLISHERFOLDER,
                                                                                                                _publicationService.ComponentFilesList.Name, _publicationService.ComponentFilesList.RequestId.ToString()));


            _publicationService.RunTempCopy(file, sourceFolder);

        }

        protected override Zentato.Entities.Publication BuildPublication(ComponentFilesList componentFilesList)
        {
            // Built the same way as the other processes, but Version is empty because GetVersion
            // below returns string.Empty.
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

        /// <summary>
        /// Because this returns an empty string, publications from this process carry no version.
        /// </summary>
        public override string GetVersion()
        {
            return string.Empty;
        }
    }
}
