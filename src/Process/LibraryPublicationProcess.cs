/*
 * Publishes a library component through the shared PublicationProcess steps. PreCopy prepares the
 * source files, builds and saves the control list, stamps it with a request id and asks which
 * files need uploading. Copy then reads the list saved under that request id and copies the files
 * to the temp area. The version comes from the ComponentVersion app setting. After the base class
 * posts the publication, one compatibility record ties it to the current Library program version.
 */
using Zentato.Entities;
using Zentato.Entities.Enums;
using Zentato.Publication.Entities;
using Publisher.Infrastructure.App;
using Publisher.ViewModels;
using System;
using System.ComponentModel;
using System.IO;

namespace Publisher.Process
{
    public class LibraryPublicationProcess : PublicationProcess
    {
        public LibraryPublicationProcess(BackgroundWorker worker,
                                        DoWorkEventArgs e,
                                        PublicationProgressInfo progressInfo,
                                        ComponentViewModel component) : base(worker,
                                                                            e,
                                                                            progressInfo,
                                                                            component)
        { }

        public override void PreCopy(string sourceFolder)
        {
            // Files are prepared from the SourceFolder app setting, not from the sourceFolder
            // argument; the argument is only used to build the control list.
            string path = AppInfo.GetInstance().GetData<string>("SourceFolder");
         
            _publicationService.PreparingFiles(path);
            // On cancellation this returns before the control list is built or saved, and
            // _componentFilesList is not reassigned.
            if (_worker.CancellationPending)
                return;

            //Gera a lista de arquivos que serão enviados
            _publicationService.CreateControlList(sourceFolder);
            if (_worker.CancellationPending)
                return;

            // This must run before Copy, because Copy builds its load path from RequestId.
            _publicationService.InsertRequestId();

            //Salvar ControlList
            _publicationService.ComponentFilesList.SaveControlList(AppInfo.TEMPPUBLISHERFOLDER, "ControlList.xml");

            //Faz a checagem de arquivos
            _publicationService.RequestFilesToUpload();
            _componentFilesList = _publicationService.ComponentFilesList;
        }

        public override void Copy(string sourceFolder)
        {
            // Loads the serialized list from TEMPPUBLISHERFOLDER\Name\RequestId; if RequestId was
            // never set, the ToString call fails with a null reference.
            ComponentFilesList componentFilesList = Symeza.DataAccess.Infrastructure.XmlObjectSerializer<ComponentFilesList>.Load(Path.Combine(AppInfo.TEMPPUBLISHERFOLDER,
                                                                                                                              _publicationService.ComponentFilesList.Name,
                                                                                                                              _publicationService.ComponentFilesList.RequestId.ToString()));
            _publicationService.RunTempCopy(componentFilesList, sourceFolder);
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
                Version = GetVersion()
            };
        }

        public override string GetVersion()
        {
            return AppInfo.GetInstance().GetData<string>("ComponentVersion");
        }

        public override void CreatePublication()
        {
            // The base call posts the publication and stores its id in the service's list, and the
            // compatibility record below reads that id as PublicationId.
            base.CreatePublication();

            PublicationsComponentsCompatibilities compatibility = new PublicationsComponentsCompatibilities();
            // The compatibility version is the current program version for the Library component
            // type.
            compatibility.CompatibilityVersion = DataProvider.GetInstance().GetProgramVersion(eComponentType.Library);
            compatibility.CompatibleComponentId = AppInfo.PROMOBCOMPONENTID;
            compatibility.PublicationId = _publicationService.ComponentFilesList.PublicationId;

            string serialNumber = AppInfo.GetInstance().GetData<Publisher.Entities.PublicationIni>("Integration")?.SerialNumber;
            DataProvider.GetInstance().PostCompatiblesComponents(serialNumber, _componentFilesList.ComponentID, compatibility);
        }
    }
}
