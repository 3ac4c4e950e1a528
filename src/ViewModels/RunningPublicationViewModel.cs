/*
 * Runs one publication of the component held in the shared AppInfo data on a BackgroundWorker and
 * turns its progress into text and percentage properties for the view. The constructor reads the
 * settings and starts the worker at once. Worker_DoWork then drives the publication process step
 * by step, checking for cancellation between steps, while Worker_ProgressChanged and SetUIValues
 * map each progress report to CurrentRunning, CurrentProgress, CurrentAction and Progress.
 * Worker_RunWorkerCompleted picks the error to report, shows a message chosen by exception type,
 * may restart the worker on connection failures, and otherwise ends by setting Cancelled and then
 * Done. The _registeredPublication and _processException fields carry results from the worker
 * thread to that completion handler.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Resources;
using System.Windows;
using System.ServiceModel;
using System.Net;
using Zentato.Update.ControlsLibrary;
using System.Xml;
using Zentato.Publication.Entities;
using System.Linq;
using Zentato.Entities;
using Publisher.Resources;
using Publisher.Process;
using Publisher.Infrastructure.Observers;
using Publisher.Infrastructure.App;
using Publisher.Infrastructure.Manager;
using Publisher.Models;
using Zentato.Update.ExceptionHandler;
using Zentato.Update.ExceptionHandler.CustomExceptions;

namespace Publisher.ViewModels
{
    /// <summary>
    /// View model que representa uma publicacao em andamento.
    /// </summary>
    public class RunningPublicationViewModel : ObservableObject
    {
        //Componente a ser publicado.
        private ComponentViewModel _component;
        //Objeto que contém informações gerais da aplicacao.
        private AppInfo _appInfo;
        //Worker que faz a publicacao;
        private readonly BackgroundWorker _worker;
        //Descrição da publicacao.
        private string _description;
        //Uma string contendo uma porcentagem logo após é exibida a fase da publicacao.
        private string _currentRunning;
        //Uma string contendo a distribuição exibida logo abaixo do currentrunning.
        private string _currentProgress;
        //Uma string contendo a ação realizada no momento.
        private string _currentAction;
        //Armazena a porcentagem exibida na barra de progresso.
        private int _progress;
        //Flag que indica que a publicação terminou.
        private bool _done;
        //Flag que indica se a publicação foi cancelada.
        private bool _cancelled;
        //Flag que indica se a copia da publicacao foi finalizada.
        private bool _copyFinalized;
        //Flag que indica se a publicacao sera continuada.
        private bool _continuePublication;
        //Flag que indica se a origem e o catalogo.
        private bool _sourceIsCatalog;
        //Flag que indica se a publicacao foi registrada.
        private bool _registeredPublication;
        //Armazena a exceção caso aconteça algum erro durante a publicacao.
        private Exception _processException;
        //Recupera os resources.
        private ResourceManager _resourceManager = new ResourceManager(typeof(PublisherResources));

        /// <summary>
        /// Inicializa uma nova instância de <see cref="RunningPublicationViewModel"/>.
        /// </summary>
        public RunningPublicationViewModel()
        {
            // The component and both flags are read only once, here, so a retry started from
            // Worker_RunWorkerCompleted reuses the same values. The component must be present
            // because its friendly name is used two lines below.
            this._appInfo = AppInfo.GetInstance();
            this._component = this._appInfo.GetData<ComponentViewModel>("Component");
            this._continuePublication = AppInfo.GetInstance().GetData<bool>("ContinuePublication");
            this._sourceIsCatalog = AppInfo.GetInstance().GetData<bool>("SourceIsCatalog");
            this._description = PublisherResources.Publishing + " " + this._component.ComponentFriendlyName;
            this._currentRunning = string.Empty;
            this._currentProgress = string.Empty;

            // Every handler and both capability flags are set before RunWorkerAsync because the
            // work starts immediately, and ReportProgress throws if WorkerReportsProgress is still
            // false when the first report is made.
            this._worker = new BackgroundWorker();
            this._worker.DoWork += Worker_DoWork;
            this._worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            this._worker.WorkerReportsProgress = true;
            this._worker.ProgressChanged += Worker_ProgressChanged;
            this._worker.WorkerSupportsCancellation = true;
            this._worker.RunWorkerAsync();
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // These are reset here rather than in the constructor, so each run of the worker,
            // including a retry after a connection error, starts from the same state.
            this._progress = 0;
            this._done = false;
            this._cancelled = false;
            this._registeredPublication = false;

            AppInfo.GetInstance().RunningPublication = true;


            // A component with no known type cannot be published. The exception thrown here ends
            // the worker and reaches Worker_RunWorkerCompleted as e.Error, and because
            // _registeredPublication is still false, the run ends marked Cancelled.
            ComponentType componentType = DataProvider.GetInstance().GetComponentTypeByComponentId(_component.Component.ComponentId);
            if (componentType == null)
            {
                throw new SingleMessageException(PublisherResources.ErrorToPublish);
            }

            // The first report uses percentage 0 and the Starting step. The same info object is
            // then passed to the factory along with the worker and the event args.
            var publicationProgressInfo = new PublicationProgressInfo() { Action = Zentato.Publication.Enums.ePublicationSteps.Starting, CurrentItem = 0 };
            this._worker.ReportProgress(0, publicationProgressInfo);

            Process.PublicationProcess publication = new PublicationProcessFactory(
                this._worker,
                e,
                publicationProgressInfo,
                this._component
                ).Fabricate(componentType);

            // The copy steps run only for a new publication. When the publication is being
            // continued, the work starts at PreUpload.
            if (!_continuePublication)
            {
                // The folder is looked up again among its parent's subdirectories with a
                // case-insensitive name match, so PreCopy and Copy get the name as it is spelled
                // on disk, e.g. a stored C:\Data\lib resolves to C:\Data\Lib when that is the
                // directory's name.
                string sourceFolderName = AppInfo.GetInstance().GetData<string>("SourceFolder");
                DirectoryInfo sourceFolder = new DirectoryInfo(sourceFolderName);
                DirectoryInfo sourceFolderOnDisk = (from d in sourceFolder.Parent.GetDirectories()
                                                         where d.Name.Equals(sourceFolder.Name, StringComparison.InvariantCultureIgnoreCase)
                                                         select d).FirstOrDefault();

                publication.PreCopy(sourceFolderOnDisk.FullName);

                // A cancel during the copy steps also calls CleanOldPublication, unlike the later
                // checks, which only set e.Cancel.
                if (this._worker.CancellationPending)
                {
                    publication.CleanOldPublication();
                    // Setting e.Cancel and returning makes Worker_RunWorkerCompleted receive
                    // e.Cancelled as true, which marks this view model Cancelled.
                    e.Cancel = true;
                    return;
                }

                publication.Copy(sourceFolderOnDisk.FullName);
                if (this._worker.CancellationPending)
                {
                    publication.CleanOldPublication();
                    e.Cancel = true;
                    return;
                }
            }

            publication.PreUpload();

            if (this._worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            publication.Upload();
            if (this._worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            // CreatePublication, SetFinishedPublication, Finish and DeleteAllControlLists run back
            // to back with no cancellation check between them, so a cancel request made during
            // creation is only honoured after the control lists are deleted.
            publication.CreatePublication();

            publication.SetFinishedPublication();

            publication.Finish();

            publication.DeleteAllControlLists();

            if (this._worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            // Both values are copied from the process for Worker_RunWorkerCompleted. An error that
            // the process stored rather than threw is still reported there, and a publication that
            // is already registered is not marked Cancelled when an error follows.
            this._registeredPublication = publication.IsDone;  
            this._processException = publication.ProcessException;

            publication.Backup();

            if (this._worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            // Compaction works on the backup destination, so it has to come after Backup. It runs
            // only when the CompactMedia setting is true.
            if (AppInfo.GetInstance().GetData<bool>("CompactMedia"))
            {
                var compactMedia = new CompactMedia(this._worker, e);
                compactMedia.Execute(publication.DestBackupPath);
            }

            // This line is reached only when no cancellation was seen after the backup and nothing
            // threw. Every early return above skips this temp-folder cleanup.
            publication.CleanTempFolder();
        }

        /// <summary>
        /// Método invocado quando o progresso do worker mudar.
        /// </summary>
        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Once cancellation is requested, every report, whatever its values, shows a full bar
            // and a Cancelando label whose number of dots follows the current second modulo 4. For
            // example, second 37 gives 37 % 4 = 1, which shows one dot.
            if (this._worker.CancellationPending)
            {
                this.Progress = 100;
                this.CurrentRunning = DateTime.Now.Second % 4 == 0 ? "Cancelando" :
                                      DateTime.Now.Second % 4 == 1 ? "Cancelando." :
                                      DateTime.Now.Second % 4 == 2 ? "Cancelando.." : "Cancelando...";
                this.CurrentProgress = string.Empty;
            }
            else
            {
                // A negative percentage fills the bar to 100. The text branches below need a
                // non-negative value except for compaction info, so such a report otherwise leaves
                // the labels as they were.
                this.Progress = e.ProgressPercentage >= 0 ? e.ProgressPercentage : 100;

                // Publication-step reports go to SetUIValues. Compaction reports show only a
                // percentage and the compaction action. A report with no state shows only the
                // percentage and leaves CurrentAction unchanged.
                if (e.UserState is PublicationProgressInfo && e.ProgressPercentage >= 0)
                {
                    var progressInfo = e.UserState as PublicationProgressInfo;
                    this.SetUIValues(e.ProgressPercentage, progressInfo);
                }
                else if (e.UserState is ProgressInfoCompactMedia)
                {
                    this.CurrentRunning = String.Format("{0}%", e.ProgressPercentage);
                    this.CurrentProgress = string.Empty;
                    this.CurrentAction = PublisherResources.CompactMedia;
                }
                else if (e.UserState == null && e.ProgressPercentage >= 0)
                {
                    this.CurrentRunning = String.Format("{0}%", e.ProgressPercentage);
                    this.CurrentProgress = string.Empty;
                }
            }
        }

        /// <summary>
        /// Método invocado quando o Worker terminar.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // ocorreu um erro no publisher
            if (e.Error != null || _processException != null)
            {
                // An exception thrown from Worker_DoWork takes precedence over one stored by the
                // process, so only one of the two is shown and logged.
                Exception exceptionTmp = (e.Error != null) ? e.Error : _processException;
                try
                {
                    // The error is first written to the Windows event log. If that write fails,
                    // the failure is shown in a message box and handling continues.
                    System.Diagnostics.EventLog.WriteEntry("Promob Publisher", exceptionTmp.ToString());
                }
                catch (Exception exc)
                {
                    System.Windows.Forms.MessageBox.Show(exc.Message);
                }
                // The checks are ordered: connection errors first, then the two specific exception
                // types, then any PathTooLongException in the inner chain, and everything else
                // last. An exception that matches several tests therefore gets only the first
                // message.
                if (this.IsConnectionException(exceptionTmp))
                {
                    // Only connection errors offer Try again. The window's result is a nullable
                    // bool that is read with Value.
                    bool tryAgain = MessageWindow.Show(ExceptionService.GetMessage(exceptionTmp), "Promob Publisher", Zentato.Update.ControlsLibrary.Infrastructure.Enums.eMessageType.Error, true, PublisherResources.TryAgain, null).Value;

                    if (tryAgain)
                    {
                        // Accepting reruns the whole of Worker_DoWork, including the copy steps
                        // unless the publication is being continued. It also returns early, so the
                        // error is not logged, Error is not set and Done stays false while the
                        // retry runs.
                        this._worker.RunWorkerAsync();
                        return;
                    }
                }
                else if (exceptionTmp is InvalidNamesException)
                {
                    MessageWindow.Show(exceptionTmp, "Promob Publisher", Zentato.Update.ControlsLibrary.Infrastructure.Enums.eMessageType.Error, false, null, null, true);
                }
                else if (exceptionTmp is PublisherPathTooLongException)
                {
                    MessageWindow.Show(ExceptionService.GetMessage(exceptionTmp), "Promob Publisher", Zentato.Update.ControlsLibrary.Infrastructure.Enums.eMessageType.Error, false, null, null);
                }
                else if (IsPathTooLongError(exceptionTmp))
                {
                    // This appends the message of the first PathTooLongException in the inner
                    // chain, which is non-null here because IsPathTooLongError has just found one.
                    MessageWindow.Show(ExceptionService.GetMessage(exceptionTmp) + Environment.NewLine + GetPathTooLongExceptionMessage(exceptionTmp), "Promob Publisher", Zentato.Update.ControlsLibrary.Infrastructure.Enums.eMessageType.Error, false, null, null);
                }
                else
                {
                    // When the error chain holds a missing-file, XML or queue-service exception,
                    // the files directly inside the component's temp folder are deleted before any
                    // message is shown.
                    if (this.IsControlListError(exceptionTmp))
                    {
                        string tempFolder = Path.Combine(AppInfo.TEMPPUBLISHERFOLDER, _component.ComponentName);
                        DeleteAllControlLists(tempFolder);
                    }

                    // A run cancelled by the user shows no error window, though the error is still
                    // logged and stored below.
                    if (!this.CancelledByUser)
                    {
                        // Only a queue-service exception at the top level is wrapped in the
                        // server-connection message. One nested deeper is shown as it is.
                        if (exceptionTmp is QueuesServiceException)
                        {
                            MessageWindow.Show(new SingleMessageException(PublisherResources.UnableConnectServer, exceptionTmp), "Promob Publisher", Zentato.Update.ControlsLibrary.Infrastructure.Enums.eMessageType.Error, false, null, null, false);
                        }
                        else
                        {
                            MessageWindow.Show(exceptionTmp, "Promob Publisher", Zentato.Update.ControlsLibrary.Infrastructure.Enums.eMessageType.Error, false, null, null, false);
                        }
                    }
                }

                LogService.WriteErrorLog(exceptionTmp, "Publisher");
                Error = exceptionTmp;
                // A publication the process already registered is not marked Cancelled even though
                // an error occurred. An exception thrown before the results were copied leaves
                // _registeredPublication false, so that run counts as cancelled.
                if (!_registeredPublication)
                {
                    this.Cancelled = true;
                }
            }

            if (e.Cancelled)
                this.Cancelled = true;

            // Done is set last because it raises PropertyChanged while Cancelled does not.
            // Anything reacting to Done then reads the final Cancelled and Error values.
            this.Done = true;
        }

        /// <summary>
        /// Chamado quando <see cref="Worker_ProgressChanged(object, ProgressChangedEventArgs)"/> acontecer.
        /// Faz o tratamento dos dados passados para setar os dados da view model.
        /// </summary>
        private void SetUIValues(int progressPercentage, PublicationProgressInfo progressInfo)
        {
            // The action text is looked up in the resources by the step's enum name. A step with
            // no matching entry gives null.
            this.CurrentAction = _resourceManager.GetString(progressInfo.Action.ToString());

            // Transfer steps show the item description as the progress line. Only when that
            // description is non-empty do they show "Description - SizeDescription" above it.
            if (progressInfo.Action == Zentato.Publication.Enums.ePublicationSteps.Copying || progressInfo.Action == Zentato.Publication.Enums.ePublicationSteps.Uploading || progressInfo.Action == Zentato.Publication.Enums.ePublicationSteps.CreatingPublication)
            {
                this.CurrentProgress = progressInfo.ItensDescription;
                if (!string.IsNullOrEmpty(this.CurrentProgress))
                {
                    this.CurrentRunning = string.Format("{0} - {1}", progressInfo.Description, progressInfo.SizeDescription);
                }
                else
                {
                    this.CurrentRunning = string.Empty;
                }
            }
            else if (progressInfo.Action == Zentato.Publication.Enums.ePublicationSteps.Validate || progressInfo.Action == Zentato.Publication.Enums.ePublicationSteps.CreatingCopy || progressInfo.Action == Zentato.Publication.Enums.ePublicationSteps.PreCopy)
            {
                // Validation and preparation steps put the step name and item description in
                // CurrentRunning, clear CurrentAction and show the percentage as text, e.g.
                // PreCopy at 40 gives CurrentProgress "40%".
                this.CurrentRunning = string.Format("{0} - {1}", _resourceManager.GetString(progressInfo.Action.ToString()), progressInfo.ItensDescription);
                this.CurrentAction = string.Empty;
                this.CurrentProgress = string.Format("{0}%", progressPercentage);
            }
            else
            {
                // Any other step shows just its description and no progress line.
                this.CurrentRunning = progressInfo.Description;
                this.CurrentProgress = string.Empty;
            }

            // At 100 percent, CurrentRunning is cleared whichever branch set it above.
            if (progressPercentage == 100)
            {
                this.CurrentRunning = string.Empty;
            }
        }

        /// <summary>
        /// Flag que indica se a publicação foi cancelada.
        /// </summary>
        public bool CancelledByUser { get; set; }

        /// <summary>
        /// Descrição da publicação sendo realizada.
        /// </summary>
        public string Description
        {
            get { return this._description; }
            set
            {
                if (value != this._description)
                {
                    this._description = value;
                    RaisePropertyChanged(() => this.Description);
                }
            }
        }

        /// <summary>
        /// Uma string contendo uma porcentagem logo após é exibida a fase da publicacao.
        /// </summary>
        public string CurrentRunning
        {
            // Like the other setters here, this one raises PropertyChanged only when the value
            // actually changes, so repeated reports with the same text send no extra
            // notifications.
            get { return this._currentRunning; }
            set
            {
                if (value != this._currentRunning)
                {
                    this._currentRunning = value;
                    RaisePropertyChanged(() => this.CurrentRunning);
                }
            }
        }

        /// <summary>
        /// Uma string contendo a distribuição exibida logo abaixo do currentrunning.
        /// </summary>
        public string CurrentProgress
        {
            get { return this._currentProgress; }
            set
            {
                if (value != this._currentProgress)
                {
                    this._currentProgress = value;
                    RaisePropertyChanged(() => this.CurrentProgress);
                }
            }
        }

        /// <summary>
        /// Uma string contendo a ação atual.
        /// </summary>
        public string CurrentAction
        {
            get { return this._currentAction; }
            set
            {
                if (value != this._currentAction)
                {
                    this._currentAction = value;
                    RaisePropertyChanged(() => this.CurrentAction);
                }
            }
        }

        /// <summary>
        /// Armazena a porcentagem mostrada na barra de progresso.
        /// </summary>
        public int Progress
        {
            // Worker_DoWork resets the backing field directly, so that reset to 0 raises no
            // notification. The view only updates at the next progress report.
            get { return this._progress; }
            set
            {
                if (value != this._progress)
                {
                    this._progress = value;
                    RaisePropertyChanged(() => this.Progress);
                }
            }
        }

        /// <summary>
        /// Flag que indica se a publicação foi finalizada.
        /// </summary>
        public bool Done
        {
            get { return this._done; }
            set
            {
                if (this._done != value)
                {
                    this._done = value;
                    RaisePropertyChanged(() => this.Done);
                }
            }
        }

        /// <summary>
        /// Flag que indica se a publicação foi cancelada.
        /// </summary>
        public bool Cancelled
        {
            // Unlike the other flags, this one raises no change notification, so it is only
            // current for the view once Done reports completion.
            get { return this._cancelled; }
            set { this._cancelled = value; }
        }

        /// <summary>
        /// Flag que indica se a copia foi finalizada.
        /// </summary>
        public bool CopyFinalized
        {
            get { return this._copyFinalized; }
            set
            {
                if (value != this._copyFinalized)
                {
                    this._copyFinalized = value;
                    RaisePropertyChanged(() => this.CopyFinalized);
                }
            }
        }

        /// <summary>
        /// Caso ocorra algum erro na publicação o mesmo é armazenado.
        /// </summary>
        public Exception Error { get; set; }

        /// <summary>
        /// Worker que fica rodando a publicação.
        /// </summary>
        public BackgroundWorker Worker
        {
            // Cancellation requested on this worker is what the CancellationPending checks in
            // Worker_DoWork and Worker_ProgressChanged observe. Requesting it is allowed because
            // WorkerSupportsCancellation is set in the constructor.
            get { return this._worker; }
        }

        #region Private methods
        /// <summary>
        /// Only the exception itself and, for an AggregateException, its inner exceptions are
        /// checked, recursively. The InnerException chain of any other exception is not followed,
        /// so a WebException wrapped inside another exception is not treated as a connection error.
        /// </summary>
        private bool IsConnectionException(Exception ex)
        {
            if (ex is CommunicationException)
                return true;

            if (ex is WebException)
                return true;

            if (ex is AggregateException)
            {
                foreach (Exception innerEx in ((AggregateException)ex).InnerExceptions)
                {
                    if (IsConnectionException(innerEx))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Verifica se a excecao acontecda um xml invalido devido a falta de espaco em disco.
        /// </summary>
        private bool IsControlListError(Exception exception)
        {
            // Walks the InnerException chain from the outermost exception down and stops at the
            // first match.
            while (exception != null)
            {
                if (exception is FileNotFoundException || exception is XmlException || exception is QueuesServiceException)
                    return true;
                exception = exception.InnerException;
            }

            return false;
        }

        /// <summary>
        /// Verifica se a excecao aconteceu devido a um caminho longo demais.
        /// </summary>
        private bool IsPathTooLongError(Exception exception)
        {
            // Uses the same chain walk as IsControlListError, matching only PathTooLongException.
            while (exception != null)
            {
                if (exception is PathTooLongException)
                    return true;
                exception = exception.InnerException;
            }

            return false;
        }

        /// <summary>
        /// Returns null when the chain holds no PathTooLongException.
        /// </summary>
        private string GetPathTooLongExceptionMessage(Exception ex)
        {
            while (ex != null)
            {
                if (ex is PathTooLongException)
                    return ex.Message;
                ex = ex.InnerException;
            }

            return null;
        }

        private void DeleteAllControlLists(string tempFolder)
        {
            DirectoryInfo tempFolderInformation = new DirectoryInfo(tempFolder);
            // Only files directly in the folder are listed. Subfolders and their contents are left
            // alone.
            FileInfo[] filesToDelete = tempFolderInformation.GetFiles();

            // A failed delete ends the loop and its exception is swallowed, so any files after it
            // in the list remain.
            try
            {
                foreach (FileInfo tempFile in filesToDelete)
                {
                    tempFile.Delete();
                }
            }
            catch { }
        }


        #endregion Private
    }
}
