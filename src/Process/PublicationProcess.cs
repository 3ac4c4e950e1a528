/*
 * Base class for publishing a component. Each subclass supplies how the control list is built
 * (PreCopy), how files are staged (Copy), the version and the Publication record. This class holds
 * the shared upload, publication, backup and cleanup steps. The constructor builds a
 * ComponentFilesList from the view model and app settings and hands it to a PublicationService;
 * later steps work through that service's list and load a serialized copy from
 * TEMPPUBLISHERFOLDER\Name\RequestId where needed. CreatePublication stores the new publication
 * id, which SetFinishedPublication and the subclasses' compatibility posts read.
 */
using Zentato.Entities;
using Zentato.Publication.Entities;
using Zentato.Publication.Enums;
using Zentato.Publication.Helpers;
using Zentato.Publication.Process;
using Zentato.Publication.Services.Upload;
using Zentato.Update.Components.Enums;
using Zentato.Update.ExceptionHandler.CustomExceptions;
using Publisher.Entities;
using Publisher.Infrastructure.App;
using Publisher.Infrastructure.Helpers;
using Publisher.Resources;
using Publisher.ViewModels;
using System;
using System.ComponentModel;
using System.IO;

namespace Publisher.Process
{
    public abstract class PublicationProcess
    {
        protected BackgroundWorker _worker;
        protected DoWorkEventArgs _eventWorker;
        protected PublicationProgressInfo _progressInfo;
        /// <summary>
        /// This starts as the list given to the service; PreCopy and PreUpload reassign it to
        /// whatever list the service holds by then.
        /// </summary>
        protected ComponentFilesList _componentFilesList;
        protected ComponentViewModel _componentViewModel;
        protected PublicationService _publicationService;
        protected PublicationLogsProvider _publicationLogsProvider;
        protected AppInfo _appInfo;
        /// <summary>
        /// Read once from the Integration settings; it is null when that setting is absent.
        /// </summary>
        protected readonly string _serialNumber;

        public abstract void PreCopy(string sourceFolder);
        public abstract void Copy(string sourceFolder);

        protected abstract Zentato.Entities.Publication BuildPublication(ComponentFilesList componentFilesList);

        public string DestBackupPath { get; set; }
        public bool IsDone { get; set; }

        public Exception ProcessException { get; set; }

        public PublicationProcess(BackgroundWorker worker, DoWorkEventArgs e, PublicationProgressInfo progressInfo, ComponentViewModel component)
        {
            _appInfo = AppInfo.GetInstance();
            _worker = worker;
            _eventWorker = e;
            _progressInfo = progressInfo;
            _componentViewModel = component;

            // SourceFolder is set on the list only when the app setting is non-empty; otherwise
            // the list keeps whatever ComponentFilesList starts with.
            string sourceFolder = AppInfo.GetInstance().GetData<string>("SourceFolder");

            _componentFilesList = new ComponentFilesList();
            _componentFilesList.Name = component.ComponentName;
            _componentFilesList.ComponentID = component.Component.ComponentId;
            _componentFilesList.ComponentType = DataProvider.GetInstance().GetComponentTypeByComponentId(component.Component.ComponentId).Name;
            
            if (!string.IsNullOrEmpty(sourceFolder))
                _componentFilesList.SourceFolder = sourceFolder;

            _publicationLogsProvider = PublicationLogsProvider.GetInstance();
            _serialNumber = _appInfo.GetData<PublicationIni>("Integration")?.SerialNumber;
            // The service receives this same list instance, together with the worker and progress
            // object it reports through.
            _publicationService = new PublicationService(_worker, e, progressInfo, _componentFilesList, _serialNumber);
        }

        public void Upload()
        {
            // The service's list must already carry a RequestId, or building this path fails.
            ComponentFilesList componentFilesList = Symeza.DataAccess.Infrastructure.XmlObjectSerializer<ComponentFilesList>.Load(Path.Combine(AppInfo.TEMPPUBLISHERFOLDER,
                                                                                                                                _publicationService.ComponentFilesList.Name,
                                                                                                                                _publicationService.ComponentFilesList.RequestId.ToString()));
            _publicationService.RunUpload(componentFilesList);
        }

        public void PreUpload()
        {           
            // Rebuilds the service's list from the saved control list instead of scanning folders,
            // then asks which files need uploading.
            _publicationService.LoadControlList();
            _publicationService.RequestFilesToUpload();
            _componentFilesList = _publicationService.ComponentFilesList;
        }

        public void CleanOldPublication()
        {
            // The remote cancel call is skipped when no request id was assigned; local control
            // lists are deleted either way.
            if (!string.IsNullOrEmpty(_publicationService.ComponentFilesList.RequestId))
                PublicationHelper.CancelDeltaMessage(_publicationService.ComponentFilesList.RequestId, _serialNumber, _componentFilesList.ComponentID);

            DeleteAllControlLists();
        }

        public void DeleteAllControlLists()
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(AppInfo.TEMPPUBLISHERFOLDER,
                                                                        _publicationService.ComponentFilesList.Name));

            // GetFiles sits outside the try, so a missing folder throws. Inside the try, the first
            // file that fails to delete silently ends the loop and the later files stay.
            // publication.log is always kept.
            FileInfo[] fis = directoryInfo.GetFiles();
            try
            {
                foreach (var fi in fis)
                {
                    if (!fi.Name.Equals("publication.log"))
                        fi.Delete();
                }
            }
            catch { }           
        }

        public void SetFinishedPublication()
        {
            int publicationId = _publicationService.ComponentFilesList.PublicationId;
            // Reads the stored publication, marks it finished, records two server entries for the
            // same id and sends the publication back with PutPublication.
            Zentato.Entities.Publication publication = DataProvider.GetInstance().GetPublication(publicationId);

            publication.Finished = true;
            DataProvider.GetInstance().SavePublicationServer(publicationId, 1);
            DataProvider.GetInstance().SavePublicationServer(publicationId, 3);
            DataProvider.GetInstance().PutPublication(_serialNumber, _componentFilesList.ComponentID, publicationId, publication);
        }

        public virtual void Backup()
        {
            // Progress is reported before SaveCopyFolder is checked, so the Copying step shows
            // even when no backup is made.
            _progressInfo.Action = ePublicationSteps.Copying;
            _worker.ReportProgress(0, _progressInfo);

            try
            {
                var destinationDir = AppInfo.GetInstance().GetData<string>("SaveCopyFolder");
                if (!string.IsNullOrEmpty(destinationDir))
                {
                    // The destination is SaveCopyFolder joined with the component's name. When the
                    // setting is empty nothing is copied, and DestBackupPath keeps its previous
                    // value.
                    DestBackupPath = Path.Combine(destinationDir, _publicationService.ComponentInfo.Name);
                    new CopyProcess(_worker, _eventWorker, _progressInfo).BackupCopyFilesAsync(_publicationService.ComponentFilesList.SourceFolder, DestBackupPath);

                }
            }
            catch (Exception error)
            {
                // The inner error's message is appended to the resource text on a new line.
                throw new SingleMessageException(PublisherResources.CanNotMakeCopyPublication + Environment.NewLine + error.Message, error);
            }
        }

        public virtual void Finish()
        {
            // IsDone is set only after the delta status update returns, so an exception leaves it
            // false.
            _publicationService.UpdateDeltaStatus();
            IsDone = true;
        }

        public virtual void CreatePublication()
        {
            _progressInfo.Action = ePublicationSteps.CreatingPublication;

            _progressInfo.CurrentItem = 1;
            _progressInfo.Description = "Aguarde";
            _progressInfo.Size = 0;
            _progressInfo.TotalItems = 1;
            _worker.ReportProgress(100, _progressInfo);

            //Publicação
            Zentato.Entities.Publication publication = BuildPublication(_publicationService.ComponentFilesList);

            // The publication is posted before the try, so a failure here has nothing to delete.
            // The returned id and the version are then written into the list and the saved control
            // list.
            int publicationId = DataProvider.GetInstance().PostPublication(_serialNumber, _componentFilesList.ComponentID, publication);

            //Atualização ref. nova publicação
            _publicationService.ComponentFilesList.PublicationId = publicationId;
            _publicationService.ComponentFilesList.PublicationVersion = publication.Version;
            _publicationService.ComponentFilesList.SaveControlList(AppInfo.TEMPPUBLISHERFOLDER, "ControlList.xml");

            // If the list upload, log registration, log finalizing or log posting fails, the newly
            // posted publication is deleted by id and the error is rethrown wrapped.
            try
            {
                //Envia o componetFilesList
                _publicationService.UploadControlList(_publicationService.ComponentFilesList, "publicationslist");
                //Finalizar log                
                _publicationService.PublisherLogHelper.Register(eLogDataType.PublisherUpload);
                //Fecha Log
                FinalizePublicationLogsHelper.FinalizePublicationLogs(publicationId);
                 //Envia os logs da publicação.
                PostPublicationLogs();
            }
            catch (Exception err)
            {
                DataProvider.GetInstance().DeleteInvalidPublication(_serialNumber, _componentFilesList.ComponentID, _publicationService.ComponentFilesList.PublicationId);
                throw new SingleMessageException(PublisherResources.UnableCompletePublicationComponent, err);
            }
        }

        public virtual void CleanTempFolder()
        {
            _progressInfo.Action = ePublicationSteps.CleanTempFolder;
            _worker.ReportProgress(100, _progressInfo);
            _publicationService.CleanTempFolder();
        }

        public abstract string GetVersion();

        protected string GetTotalLenght(ComponentFilesList componentFilesList)
        {
            // Sums the string lengths as long values: files with Lenght "100" and "250" give
            // "350", an empty list gives "0", and a non-numeric entry throws FormatException.
            long totalLenght = 0;

            foreach (var componentFile in componentFilesList.ComponentFiles)
                totalLenght += long.Parse(componentFile.Lenght);

            return totalLenght.ToString();
        }

        protected void PostPublicationLogs()
        {
            try
            {
                // Any failure reading or posting the logs is wrapped in SingleMessageException;
                // inside CreatePublication, that also triggers deletion of the publication.
                System.Collections.Generic.List<PublicationLog> publicationLogs = PublicationLogsProvider.GetInstance().GetPublicationLogs();

                DataProvider.GetInstance().PostPublicationLogs(publicationLogs);

            }
            catch (Exception err)
            {
                throw new SingleMessageException(PublisherResources.ErrorToPublish, err);
            }
        }
    }
}
