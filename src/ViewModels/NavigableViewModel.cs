/*
 * Drives a four-step publication wizard (component, source folder, save-copy options, running
 * publication) by swapping the current page view model and moving a phase bar forward or back.
 * Child view models report changes through property observers whose handlers here decide the next
 * page, so control moves by events as well as by the Next, Publish and Close commands. Data passes
 * between steps through the shared AppInfo store under string keys such as "Component",
 * "SourceFolder" and "SaveCopyFolder", which later steps and the publication run read back. In
 * catalog mode the constructor loads the component from integration settings and jumps straight to
 * the save-copy step.
 */
using Zentato.Entities;
using Zentato.Publication.Entities;
using System;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using Publisher.Infrastructure;
using Publisher.Infrastructure.RelayCommands;
using Publisher.Infrastructure.Manager;
using System.Diagnostics;
using Zentato.Update.ControlsLibrary;
using Publisher.Resources;
using Zentato.Update.ControlsLibrary.Infrastructure.Enums;
using System.Threading;
using System.IO;
using Symeza.DataAccess.Infrastructure;
using Zentato.Publication.Services;
using Zentato.Publication.Helpers;
using Zentato.Update.ExceptionHandler;
using Zentato.Update.ExceptionHandler.CustomExceptions;
using Publisher.Infrastructure.Observers;
using Publisher.Views.UserControlViews;
using Publisher.Entities;
using Publisher.Models;
using Publisher.Infrastructure.Helpers;
using Zentato.Publication.Entities.Results;

namespace Publisher.ViewModels
{
    using App = Publisher.Infrastructure.App;

    /// <summary>
    /// Hosts the wizard shell: owns the child step view models, the phase bar and the button
    /// visibility, and keeps the readiness flag that gates both Next and Publish.
    /// </summary>
    public class NavigableViewModel : ObservableObject
    {
        /// <summary>
        /// Each observer pairs one child view model with handlers in this class; they are created
        /// in InitializeViewModel when the child is built.
        /// </summary>
        PropertyObserver<ComponentsViewModel> _observerComponentsViewModel;
        PropertyObserver<SourceFolderViewModel> _observerSourceFolderViewModel;
        PropertyObserver<SaveCopyViewModel> _observerSaveCopyViewModel;
        PropertyObserver<RunningPublicationViewModel> _observerRunningPublicationViewModel;

        /// <summary>
        /// Backs both NextPhase_CanExecute and Publish_CanExecute; set on each page change and
        /// refreshed by the IsReady handlers.
        /// </summary>
        bool _currentPageViewModelIsReady;
        /// <summary>
        /// Source folder for the publication, taken from the integration settings in catalog mode
        /// or from the source-folder step; Publish only goes ahead when it is non-empty or a paused
        /// publication is being resumed.
        /// </summary>
        string _folderChosen;
        /// <summary>
        /// Set when the user chooses to resume a publication whose control list and update file
        /// remain in the temp folder.
        /// </summary>
        bool _continuePublication;
        /// <summary>
        /// Read once in the constructor; picks the starting step and whether the window just closes
        /// after a finished publication.
        /// </summary>
        bool _sourceIsCatalog;
        /// <summary>
        /// Set when the user cancels a running publication through Close, so DonePropertyEvent
        /// closes the window instead of returning to the save-copy step.
        /// </summary>
        bool _closeApp;
        /// <summary>
        /// Returned by CloseCommand_CanExecute; this class sets it true in the constructor and
        /// again when a cancel is confirmed.
        /// </summary>
        bool _canClose;
        /// <summary>
        /// Integration settings read from AppInfo under "Integration"; they supply the path,
        /// library, product and component ids and the serial number used for lookups,
        /// authentication and cancel messages.
        /// </summary>
        readonly PublicationIni _publicationIni;
        /// <summary>
        /// Only assigned in catalog mode, from either the product-related lookup or the direct
        /// component lookup.
        /// </summary>
        Component _component;
        private ValidationService _validationService;

        /// <summary>
        /// When the app is flagged to close, the constructor returns at once and every field,
        /// NavigableModel included, stays at its default.
        /// </summary>
        public NavigableViewModel()
        {
            if (Publisher.App.IsToClose)
                return;

            // NavigableModel has to exist before anything touches BtnNextEnable or
            // BtnPublishEnable, because those properties read and write through it.
            _navigableModel = new NavigableModel();
            _canClose = true;
            _close = PublisherResources.Close;

            // Four phase labels match the four steps; the bar's Next and Previous commands move
            // the highlighted phase.
            _progressPhaseBarViewModel = new ProgressPhaseBarViewModel();
            _progressPhaseBarViewModel.Phase1 = PublisherResources.Components;
            _progressPhaseBarViewModel.Phase2 = PublisherResources.Informations;
            _progressPhaseBarViewModel.Phase3 = PublisherResources.SaveCopy;
            _progressPhaseBarViewModel.Phase4 = PublisherResources.Publish;

            _sourceIsCatalog = App.AppInfo.GetInstance().GetData<bool>("SourceIsCatalog");
            _publicationIni = App.AppInfo.GetInstance().GetData<PublicationIni>("Integration");
            _validationService = new ValidationService();

            // Catalog mode skips the component and folder steps: two Next calls move the bar from
            // phase 1 to phase 3, and readiness is forced true after InitializeViewModel has
            // copied it from the save-copy step, so Publish is enabled at once.
            if (_sourceIsCatalog)
            {
                ProcessCatalogPublication();

                InitializeViewModel(typeof(SaveCopyViewModel));

                this.ProgressPhaseBarViewModel.Next.Execute(null);
                this.ProgressPhaseBarViewModel.Next.Execute(null);

                ChangeViewModel(this.SaveCopyViewModel, typeof(SaveCopyView));
                _currentPageViewModelIsReady = true;
            }
            else
            {
                // Manual mode starts on component selection with Next and Publish disabled until
                // SelectedComponentPropertyEvent moves the wizard on.
                InitializeViewModel(typeof(ComponentsViewModel));

                ChangeViewModel(this.ComponentsViewModel, typeof(ComponentsView));
                _currentPageViewModelIsReady = false;
            }
        }

        /// <summary>
        /// Checks the integration settings, resolves the component either from a library product or
        /// from a component id, stores Product and Component in AppInfo, offers wildcard media, and
        /// records the publication path as the source folder.
        /// </summary>
        private void ProcessCatalogPublication()
        {
            // Verifica o caminho da publicação
            if (string.IsNullOrEmpty(_publicationIni.PublicationPath))
            {
                MessageWindow.Show(PublisherResources.NotFoundPublisherIni, "Promob Publisher", eMessageType.Error);
                LogService.WriteMessage("Not found System Folder", "Publisher");
                System.Windows.Application.Current.MainWindow.Close();
                return;
            }

            // At least one identifier is needed; a ComponentId of 0 counts as missing, and when
            // both are present the LibraryId branch below wins.
            if (string.IsNullOrEmpty(_publicationIni.LibraryId) && _publicationIni.ComponentId == 0)
            {
                MessageWindow.Show(PublisherResources.NotFoundPublisherIni, "Promob Publisher", eMessageType.Error);
                LogService.WriteMessage("Not found LibraryId and ComponentId", "Publisher");
                System.Windows.Application.Current.MainWindow.Close();
                return;
            }

            // Verifica e recupera o Componente
            if (!string.IsNullOrEmpty(_publicationIni.LibraryId))
            {
                // The product is found by LibraryId plus ProductId, and the component is then the
                // one related to product.Id for this serial number.
                var product = App.DataProvider.GetInstance().GetProduct(_publicationIni.LibraryId, _publicationIni.ProductId);
                App.AppInfo.GetInstance().AddData("Product", product);

                try
                {
                    _component = App.DataProvider.GetInstance().GetProductRelatedComponentByProductID(_publicationIni?.SerialNumber, product.Id);
                    // Stored under "Component", the same key InitializeViewModel and
                    // Publish_Execute read back.
                    App.AppInfo.GetInstance().AddData("Component", new ComponentViewModel(_component));
                }
                catch (Exception exc)
                {
                    var msg = PublisherResources.NotFoundComponents + "\n" +
                              PublisherResources.ProductName + " " + product.Name;
                    MessageWindow.Show(msg, "Promob Publisher", eMessageType.Error);
                    LogService.WriteErrorLog(new Exception(msg, exc), "Publisher");
                    System.Windows.Application.Current.MainWindow.Close();
                }

                // The wildcard prompt appears only when WildcardProductId has a value above zero;
                // null or 0 skip it.
                if (product.WildcardProductId.HasValue)
                {
                    if (product.WildcardProductId.Value > 0)
                    {
                        CheckShouldGenerateWildcardProductMedia();
                    }
                }
            }
            else
            {
                try
                {
                    _component = App.DataProvider.GetInstance().GetComponent(_publicationIni.ComponentId);
                    App.AppInfo.GetInstance().AddData("Component", new ComponentViewModel(_component));
                }
                catch (Exception exc)
                {
                    var msg = PublisherResources.NotFoundComponents + "\n ComponentId: " +
                              _publicationIni.ComponentId.ToString();
                    MessageWindow.Show(msg, "Promob Publisher", eMessageType.Error);
                    LogService.WriteErrorLog(new Exception(msg, exc), "Publisher");
                    System.Windows.Application.Current.MainWindow.Close();
                }
            }

            // This also satisfies the non-empty folder check in Publish_Execute, which is why
            // catalog mode can publish without the source-folder step.
            _folderChosen = _publicationIni.PublicationPath;

            //Manter Atualizada a Pasta FINAL da Publicação
            App.AppInfo.GetInstance().AddData("SourceFolder", _folderChosen);
        }

        /// <summary>
        /// Registers the data template for the view-model type before setting CurrentPageViewModel,
        /// so the type-to-view mapping is in place when the change notification for the new page is
        /// raised.
        /// </summary>
        private void ChangeViewModel(ObservableObject viewModel, Type view)
        {
            DataTemplateManager.RegisterTemplate(viewModel.GetType(), view);
            CurrentPageViewModel = viewModel;
        }

        /// <summary>
        /// Runs when the component selection changes; a null selection, a missing component or an
        /// unknown component type leaves the wizard on the current page.
        /// </summary>
        void SelectedComponentPropertyEvent(ComponentsViewModel componentsViewModel)
        {
            if (componentsViewModel.SelectedComponent == null || componentsViewModel.SelectedComponent.Component == null)
                return;

            var componentType = App.DataProvider.GetInstance().GetComponentTypeByComponentId(componentsViewModel.SelectedComponent.Component.ComponentId);
            if (componentType == null)
                return;

            componentsViewModel.SelectedComponent.Component.ComponentType = componentType;

            // This must come before InitializeViewModel below, which reads the "Component" entry
            // to authenticate before building the source-folder step.
            App.AppInfo.GetInstance().AddData("Component", componentsViewModel.SelectedComponent);

            BtnNextEnable = Visibility.Visible;
            InitializeViewModel(typeof(SourceFolderViewModel));

            this.ProgressPhaseBarViewModel.Next.Execute(null);

            ChangeViewModel(this.SourceFolderViewModel, typeof(SourceFolderView));
        }

        /// <summary>
        /// Readiness is tracked only while the source-folder page is current, so changes on a page
        /// that is no longer shown leave the buttons alone.
        /// </summary>
        void IsReadyPropertyEvent(SourceFolderViewModel sourceFolderViewModel)
        {
            if (this.CurrentPageViewModel == this.SourceFolderViewModel)
                _currentPageViewModelIsReady = sourceFolderViewModel.IsReady;
        }

        /// <summary>
        /// Shared by four observed properties of the save-copy step; it refreshes readiness and
        /// mirrors the choice into AppInfo, storing the folder and compact flag only when a copy is
        /// wanted and a folder is given, otherwise an empty folder and false.
        /// </summary>
        void IsReadyPropertyEvent(SaveCopyViewModel saveCopyViewModel)
        {
            if (CurrentPageViewModel == this.SaveCopyViewModel)
            {
                _currentPageViewModelIsReady = saveCopyViewModel.IsReady;

                if (saveCopyViewModel.IsSaveCopy && !string.IsNullOrEmpty(saveCopyViewModel.FolderChosen))
                {
                    App.AppInfo.GetInstance().AddData("SaveCopyFolder", saveCopyViewModel.FolderChosen);
                    App.AppInfo.GetInstance().AddData("CompactMedia", saveCopyViewModel.IsCompactMedia);
                }
                else
                {
                    App.AppInfo.GetInstance().AddData("SaveCopyFolder", string.Empty);
                    App.AppInfo.GetInstance().AddData("CompactMedia", false);
                }

            }
        }

        /// <summary>
        /// Reacts to the end of a publication run in three ways: a finished run reports the result
        /// and closes; a cancelled run with an error or a Close request closes; any other cancel
        /// returns to the save-copy step for another try.
        /// </summary>
        void DonePropertyEvent(RunningPublicationViewModel runningPublicationViewModel)
        {
            if (!runningPublicationViewModel.Cancelled)
            {
                if (InvalidFilesLogHelper.GetInstance().IsEmpty())
                {
                    MessageWindow.Show(PublisherResources.PublicationDone, "Promob Publisher", eMessageType.Information);
                }
                else
                {
                    int invalidFilesCount = InvalidFilesLogHelper.GetInstance().Count();
                    // The message carries the invalid file count and the path of the invalid-files
                    // log.
                    MessageWindow.Show(new InvalidFilesException(string.Format(PublisherResources.InvalidFilesFound, invalidFilesCount.ToString()), InvalidFilesLogHelper.GetInstance().InvalidFilesPath), "Promob Publisher", eMessageType.Information, false, null, null, true);
                }

                // Both run flags are cleared before the window closes in either mode.
                App.AppInfo.GetInstance().RunningPublication = false;
                App.AppInfo.GetInstance().CancelPending = false;

                if (_sourceIsCatalog)
                {
                    System.Windows.Application.Current.MainWindow.Close();
                }
                else
                {
                    // A Yes answer starts a new Publisher.exe from the current working directory
                    // before this window closes.
                    if (MessageBox.Show("Deseja realizar uma nova publicação?", "Nova Publicação", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        System.Diagnostics.Process.Start(Path.Combine(Environment.CurrentDirectory, "Publisher.exe"));

                    System.Windows.Application.Current.MainWindow.Close();
                }
            }
            else
            {
                if (runningPublicationViewModel.Error != null || _closeApp)
                {
                    App.AppInfo.GetInstance().RunningPublication = false;
                    App.AppInfo.GetInstance().CancelPending = false;

                    System.Windows.Application.Current.MainWindow.Close();
                }
                else
                {
                    // Going back to save-copy restores Publish and hides Next, the same button
                    // state InitializeViewModel sets for that step.
                    BtnPublishEnable = Visibility.Visible;
                    BtnNextEnable = Visibility.Hidden;

                    if (this.SaveCopyViewModel == null) InitializeViewModel(typeof(SaveCopyViewModel));

                    // Readiness is taken from the save-copy step so Publish matches its current
                    // state, and the phase bar moves back one phase from Publish.
                    _currentPageViewModelIsReady = this.SaveCopyViewModel.IsReady;
                    ChangeViewModel(this.SaveCopyViewModel, typeof(SaveCopyView));
                    this.ProgressPhaseBarViewModel.Previous.Execute(null);
                }
            }
        }

        /// <summary>
        /// Returns null when the folder exists or can be created and is writable; otherwise it
        /// returns, without throwing, an exception holding the message to show, a permission
        /// message for UnauthorizedAccessException and a general invalid-path message for any other
        /// failure.
        /// </summary>
        Exception IsValidDirectoryChosen(string directoryChosen)
        {
            Exception exception = null;

            try
            {
                if (!Directory.Exists(directoryChosen))
                {
                    Directory.CreateDirectory(directoryChosen);
                }

                CheckPermissionToWrite(directoryChosen);

                return exception;
            }
            catch (UnauthorizedAccessException e)
            {
                return new SingleMessageException(PublisherResources.PathToSaveCopyDeniedPermission, e);
            }
            catch (Exception e)
            {
                return new SingleMessageException(PublisherResources.PathToSaveCopyInvalid, e);
            }
        }

        /// <summary>
        /// Proves write access by writing a small probe file and deleting it; any IO error
        /// propagates to IsValidDirectoryChosen. A file already there with that name is overwritten
        /// and removed.
        /// </summary>
        private void CheckPermissionToWrite(string folder)
        {
            File.WriteAllLines(Path.Combine(folder, "FileCheckPermission.txt"), new string[] { "FileCheckPermission" });
            File.Delete(Path.Combine(folder, "FileCheckPermission.txt"));
        }

        /// <summary>
        /// Builds the child view model for the given step and attaches its observer; the
        /// source-folder and components steps are built once, save-copy is built once but has its
        /// buttons and readiness reset on every call, and the running step is rebuilt on each call.
        /// </summary>
        private void InitializeViewModel(Type type)
        {
            if (type == typeof(SourceFolderViewModel) && this.SourceFolderViewModel == null)
            {
                // Authentication uses the serial number and the ComponentId of the "Component"
                // entry, so that entry must already be set.
                OperationResult validade = _validationService.ValidatePublisherAuthentication(_publicationIni?.SerialNumber,
                    App.AppInfo.GetInstance().GetData<ComponentViewModel>("Component").ComponentId);

                if (!validade.Success)
                {
                    MessageWindow.Show(validade.StatusMessage, "Promob Publisher", eMessageType.Error);
                    LogService.WriteErrorLog(new Exception(validade.StatusMessage), "Publisher");
                    System.Windows.Application.Current.MainWindow.Close();
                }

                this.SourceFolderViewModel = new SourceFolderViewModel();
                // The folder starts empty, so the step reports not ready until the user picks one.
                this.SourceFolderViewModel.FolderChosen = string.Empty;
                _observerSourceFolderViewModel = new PropertyObserver<SourceFolderViewModel>(this.SourceFolderViewModel).
                    RegisterHandler(s => s.IsReady, this.IsReadyPropertyEvent);
            }

            if (type == typeof(SaveCopyViewModel))
            {
                if (this.SaveCopyViewModel == null)
                {
                    this.SaveCopyViewModel = new SaveCopyViewModel();
                    // All four save-copy properties go to the same handler, so the AppInfo copy
                    // follows whichever of them the user changes.
                    _observerSaveCopyViewModel = new PropertyObserver<SaveCopyViewModel>(this.SaveCopyViewModel).
                        RegisterHandler(s => s.IsReady, this.IsReadyPropertyEvent).
                        RegisterHandler(s => s.IsSaveCopy, this.IsReadyPropertyEvent).
                        RegisterHandler(s => s.IsCompactMedia, this.IsReadyPropertyEvent).
                        RegisterHandler(s => s.FolderChosen, this.IsReadyPropertyEvent);
                }

                BtnNextEnable = Visibility.Hidden;
                BtnPublishEnable = Visibility.Visible;

                // Readiness is copied from the save-copy step so Publish reflects its state right
                // away.
                _currentPageViewModelIsReady = this.SaveCopyViewModel.IsReady;
            }

            // If the components step cannot be built, a warning is shown and logged and the method
            // returns without an observer, leaving ComponentsViewModel null.
            if (type == typeof(ComponentsViewModel) && this.ComponentsViewModel == null)
            {
                try
                {
                    this.ComponentsViewModel = new ComponentsViewModel();
                }
                catch (Exception e)
                {
                    MessageWindow.Show(PublisherResources.NotFoundComponentTypes, "Promob Publisher", eMessageType.Warning);
                    LogService.WriteErrorLog(new Exception(PublisherResources.NotFoundComponentTypes, e), "Publisher");
                    return;
                }
                _observerComponentsViewModel = new PropertyObserver<ComponentsViewModel>(this.ComponentsViewModel).
                    RegisterHandler(c => c.SelectedComponent, this.SelectedComponentPropertyEvent);
            }

            // Publish is hidden while a run is in progress; each call creates a fresh running view
            // model whose Done change drives DonePropertyEvent.
            if (type == typeof(RunningPublicationViewModel))
            {
                BtnPublishEnable = Visibility.Hidden;
                this.RunningPublicationViewModel = new RunningPublicationViewModel();
                _observerRunningPublicationViewModel = new PropertyObserver<RunningPublicationViewModel>(this.RunningPublicationViewModel).
                    RegisterHandler(r => r.Done, this.DonePropertyEvent);
            }
        }

        /// <summary>
        /// A Yes answer sets "CreateWildcard" to true; a No answer leaves the key unset rather than
        /// writing false.
        /// </summary>
        private void CheckShouldGenerateWildcardProductMedia()
        {
            if (MessageWindow.Show(PublisherResources.WantCreateWildcard, "Promob Publisher", eMessageType.Warning, true, PublisherResources.Yes, PublisherResources.No).Value)
            {
                App.AppInfo.GetInstance().AddData("CreateWildcard", true);
            }
        }

        #region Public Properties
        /// <summary>
        /// This and the following properties raise a change notification only when the new value
        /// differs from the stored one.
        /// </summary>
        public NavigableModel NavigableModel
        {
            get
            {
                return _navigableModel;
            }

            set
            {
                if (_navigableModel != value)
                {
                    _navigableModel = value;
                    RaisePropertyChanged(() => NavigableModel);
                }
            }
        }

        public ProgressPhaseBarViewModel ProgressPhaseBarViewModel
        {
            get
            { return _progressPhaseBarViewModel; }

            set
            {
                if (value != _progressPhaseBarViewModel)
                {
                    _progressPhaseBarViewModel = value;
                    RaisePropertyChanged(() => ProgressPhaseBarViewModel);
                }
            }
        }

        public ObservableObject CurrentPageViewModel
        {
            get
            { return _currentPageViewModel; }

            set
            {
                if (value != _currentPageViewModel)
                {
                    _currentPageViewModel = value;
                    RaisePropertyChanged(() => CurrentPageViewModel);
                }
            }
        }

        public SourceFolderViewModel SourceFolderViewModel
        {
            get
            { return _sourceFolderViewModel; }

            set
            {
                if (value != _sourceFolderViewModel)
                {
                    _sourceFolderViewModel = value;
                    RaisePropertyChanged(() => SourceFolderViewModel);
                }
            }
        }

        public SaveCopyViewModel SaveCopyViewModel
        {

            get
            { return _saveCopyViewModel; }

            set
            {
                if (value != _saveCopyViewModel)
                {
                    _saveCopyViewModel = value;
                    RaisePropertyChanged(() => SaveCopyViewModel);
                }
            }
        }

        /// <summary>
        /// Unlike the other step properties, this setter and the running-publication one raise no
        /// change notification.
        /// </summary>
        public ComponentsViewModel ComponentsViewModel
        {
            get
            { return _componentsViewModel; }

            set
            { _componentsViewModel = value; }
        }

        public RunningPublicationViewModel RunningPublicationViewModel
        {

            get
            { return _runningPublicationViewModel; }

            set
            { _runningPublicationViewModel = value; }
        }

        /// <summary>
        /// Button caption, set from resources in the constructor.
        /// </summary>
        public string Close
        {
            get
            {
                return _close;
            }

            set
            {
                if (value != _close)
                {
                    _close = value;
                    RaisePropertyChanged(() => Close);
                }
            }
        }

        /// <summary>
        /// Visibility is stored on NavigableModel; this property only compares, writes through and
        /// raises the notification.
        /// </summary>
        public Visibility BtnNextEnable
        {
            get
            {
                return NavigableModel.BtnNextEnable;
            }

            set
            {
                if (value != NavigableModel.BtnNextEnable)
                {
                    NavigableModel.BtnNextEnable = value;
                    RaisePropertyChanged(() => BtnNextEnable);
                }
            }
        }

        /// <summary>
        /// Stored on NavigableModel the same way; shown for the save-copy step and hidden while a
        /// run is in progress.
        /// </summary>
        public Visibility BtnPublishEnable
        {
            get
            {
                return NavigableModel.BtnPublishEnable;
            }

            set
            {
                if (value != NavigableModel.BtnPublishEnable)
                {
                    NavigableModel.BtnPublishEnable = value;
                    RaisePropertyChanged(() => BtnPublishEnable);
                }
            }
        }

        #endregion

        #region Public Commands

        /// <summary>
        /// Each get creates a new RelayCommand; both Next and Publish take their CanExecute from
        /// the same readiness flag.
        /// </summary>
        public ICommand NextPhase
        {
            get { return new RelayCommand(r => NextPhase_Execute(), () => NextPhase_CanExecute()); }
        }

        public ICommand Publish
        {
            get { return new RelayCommand(r => Publish_Execute(), () => Publish_CanExecute()); }
        }

        public ICommand CloseCommand
        {
            get { return new RelayCommand(r => CloseCommand_Execute(), () => CloseCommand_CanExecute()); }
        }

        #endregion

        #region Private Area

        private NavigableModel _navigableModel;
        private ProgressPhaseBarViewModel _progressPhaseBarViewModel;
        private ObservableObject _currentPageViewModel;
        private SourceFolderViewModel _sourceFolderViewModel;
        private SaveCopyViewModel _saveCopyViewModel;
        private ComponentsViewModel _componentsViewModel;
        private RunningPublicationViewModel _runningPublicationViewModel;
        private string _close;
        #endregion

        #region CommandBehaviors
        /// <summary>
        /// Acts only while the source-folder page is current: validates the chosen folder, stores
        /// the folder and both version values in AppInfo, then moves to the save-copy step and
        /// advances the bar.
        /// </summary>
        private void NextPhase_Execute()
        {
            if (this.CurrentPageViewModel == this.SourceFolderViewModel)
            {
                var isValidDirectoryChosen = IsValidDirectoryChosen(this.SourceFolderViewModel.FolderChosen);
                if (isValidDirectoryChosen != null)
                {
                    MessageWindow.Show(isValidDirectoryChosen, "Promob Publisher", eMessageType.Warning);
                    return;
                }
                else
                {
                    // The folder is recorded both in AppInfo and in _folderChosen, which
                    // Publish_Execute checks before starting a run.
                    App.AppInfo.GetInstance().AddData("SourceFolder", this.SourceFolderViewModel.FolderChosen);
                    _folderChosen = this.SourceFolderViewModel.FolderChosen;
                    App.AppInfo.GetInstance().AddData("ComponentVersion", this.SourceFolderViewModel.ComponentVersion);
                    App.AppInfo.GetInstance().AddData("PromobVersion", this.SourceFolderViewModel.ZentatoVersion);
                }


                InitializeViewModel(typeof(SaveCopyViewModel));

                ChangeViewModel(this.SaveCopyViewModel, typeof(SaveCopyView));

                this.ProgressPhaseBarViewModel.Next.Execute(null);
            }
        }

        private bool NextPhase_CanExecute()
        {
            return _currentPageViewModelIsReady;
        }

        /// <summary>
        /// Before running, looks for a leftover control list for this component and either resumes
        /// it or cancels and deletes it; then validates the copy folder and starts the running
        /// step.
        /// </summary>
        private void Publish_Execute()
        {
            ComponentViewModel component = App.AppInfo.GetInstance().GetData<ComponentViewModel>("Component");

            // For example, a component named Kitchen whose control list has RequestId 42 gives
            // TEMPPUBLISHERFOLDER/Kitchen/ControlList.xml and an update file
            // TEMPPUBLISHERFOLDER/Kitchen/42.
            string pathFileControleList = Path.Combine(App.AppInfo.TEMPPUBLISHERFOLDER, component.ComponentName, "ControlList.xml");

            //verificar se existe temp.
            if (File.Exists(pathFileControleList))
            {
                //ler xml - > ComponentsFilesList
                ComponentFilesList componentFilesList = XmlObjectSerializer<ComponentFilesList>.Load(pathFileControleList);

                string pathFileUpdate = Path.Combine(App.AppInfo.TEMPPUBLISHERFOLDER, component.ComponentName, componentFilesList.RequestId.ToString());

                //verificar se existe pasta Update e se deseja continuar
                if (File.Exists(pathFileUpdate) && MessageWindow.Show(PublisherResources.ContinuePublication, "Promob Publisher", eMessageType.Warning, true, PublisherResources.Continue, PublisherResources.No).Value)
                {
                    _continuePublication = true;
                    App.AppInfo.GetInstance().AddData("ContinuePublication", true);
                }
                else
                {
                    // The cancel message goes out on a separate thread so the UI thread is not
                    // held; the files below are deleted without waiting for it.
                    Thread cancel = new Thread(() =>
                    {
                        //messageId = componentFilesList.RequestId --> ler xml
                        PublicationHelper.CancelDeltaMessage(componentFilesList.RequestId, _publicationIni?.SerialNumber, component.ComponentId);
                    });
                    cancel.Start();

                    //deleta temp/ControlList e o arquivo de update
                    File.Delete(pathFileControleList);
                    // File.Delete raises no error when the file is absent, so this also runs when
                    // only the control list existed.
                    File.Delete(pathFileUpdate);
                }
            }

            // With no source folder and nothing to resume, the method does nothing and the wizard
            // stays on the current page.
            if (!string.IsNullOrEmpty(_folderChosen) || _continuePublication)
            {
                // The copy folder is only checked when a copy is requested and a folder is given;
                // checking creates the folder if it is missing.
                if (this.SaveCopyViewModel.IsSaveCopy && !string.IsNullOrEmpty(this.SaveCopyViewModel.FolderChosen))
                {
                    var isValidDirectoryChosen = IsValidDirectoryChosen(this.SaveCopyViewModel.FolderChosen);
                    if (isValidDirectoryChosen != null)
                    {
                        MessageWindow.Show(isValidDirectoryChosen, "Promob Publisher", eMessageType.Warning);
                        return;
                    }

                    // Caso a publicação seja pelo catalogo, 
                    // Envia uma pergunta para o usuário, caso ele não deseje salvar a cópia, zera o diretório, para não publicar novamente.
                    if (_sourceIsCatalog)
                    {
                        if (!MessageWindow.Show(PublisherResources.WantSaveLocalCopy, "Promob Publisher", eMessageType.Warning, true, PublisherResources.Yes, PublisherResources.No).Value)
                        {
                            App.AppInfo.GetInstance().AddData("SaveCopyFolder", string.Empty);
                        }
                    }
                }

                // Builds a new running step, shows it, and moves the phase bar to Publish.
                InitializeViewModel(typeof(RunningPublicationViewModel));

                ChangeViewModel(this.RunningPublicationViewModel, typeof(RunningPublicationView));

                this.ProgressPhaseBarViewModel.Next.Execute(null);
            }
        }

        private bool Publish_CanExecute()
        {
            return _currentPageViewModelIsReady;
        }

        /// <summary>
        /// While a run is busy, a second Close during a pending cancel only informs the user;
        /// confirming a cancel flags it, requests worker cancellation and sets _closeApp so
        /// DonePropertyEvent closes the window, while declining does nothing. When no run is busy
        /// the window closes at once.
        /// </summary>
        private void CloseCommand_Execute()
        {
            if (RunningPublicationViewModel != null && RunningPublicationViewModel.Worker.IsBusy)
            {
                if (App.AppInfo.GetInstance().CancelPending)
                {
                    MessageWindow.Show(PublisherResources.PublisherIsShuttingDown, "Promob Publisher", eMessageType.Warning, false, null, PublisherResources.Ok);
                    return;
                }

                if (MessageWindow.Show(PublisherResources.WantCancel, "Promob Publisher", eMessageType.Warning, true, PublisherResources.Yes, PublisherResources.No).Value)
                {
                    App.AppInfo.GetInstance().CancelPending = true;
                    _canClose = true;
                    RunningPublicationViewModel.CancelledByUser = true;
                    RunningPublicationViewModel.Worker.CancelAsync();
                    _closeApp = true;
                    return;
                }
            }
            else
            {
                System.Windows.Application.Current.MainWindow.Close();
            }
        }

        /// <summary>
        /// Returns _canClose, which this class only ever sets to true.
        /// </summary>
        private bool CloseCommand_CanExecute()
        {
            return _canClose;
        }

        #endregion
    }
}
