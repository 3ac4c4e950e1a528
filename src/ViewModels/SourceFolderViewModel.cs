/*
 * Backs the source-folder step. It collects a folder path and, for some component types, a
 * component version and a Zentato version. The constructor reads the selected component from
 * AppInfo and decides whether version data is needed. A PropertyObserver then re-runs
 * IsReadyPropertyEvent whenever FolderChosen, ComponentVersion or ZentatoVersion changes. Commands
 * from the view, including the folder dialog, write into those three properties. Each write goes
 * through a setter that raises a change only when the value actually differs, and that change
 * recomputes IsReady.
 */
using Zentato.Entities.Enums;
using Publisher.Infrastructure.App;
using Publisher.Infrastructure.Observers;
using Publisher.Infrastructure.RelayCommands;
using Publisher.Resources;
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

namespace Publisher.ViewModels
{
    public class SourceFolderViewModel : Infrastructure.Observers.ObservableObject
    {

        /// <summary>
        /// Set once in the constructor. It selects which readiness rule IsReadyPropertyEvent
        /// applies.
        /// </summary>
        private bool _requiresVersionData;
        /// <summary>
        /// Kept in a field so the registered handlers stay attached for the life of this view
        /// model.
        /// </summary>
        private PropertyObserver<SourceFolderViewModel> _observerSourceFolderViewModel;
        private string _labelComponentName;
        private string _labelSourceFolder;
        private string _folderChosen;
        private string _labelComponentVersion;
        private string _componentVersion;
        private string _labelZentatoVersion;
        private string _zentatoVersion;
        /// <summary>
        /// Assigning this field directly does not raise a change; only the VersionDataVisibility
        /// setter does.
        /// </summary>
        public Visibility _versionDataVisibility;
        private bool _isReady;

        public SourceFolderViewModel()
        {

            // The component may be absent. The checks below, and the ?. on the name, handle a null
            // result.
            var component = AppInfo.GetInstance().GetData<ComponentViewModel>("Component");

            if (component != null && component.Component != null && component.Component.ComponentType != null)
            {
                // Only these six component types need a component version and a Zentato version.
                // Every other type needs just a folder, and the version fields stay collapsed.
                if (component.Component.ComponentType.eComponentType == eComponentType.Program ||
                    component.Component.ComponentType.eComponentType == eComponentType.Library ||
                    component.Component.ComponentType.eComponentType == eComponentType.Addon ||
                    component.Component.ComponentType.eComponentType == eComponentType.Plugin ||
                    component.Component.ComponentType.eComponentType == eComponentType.Background ||
                    component.Component.ComponentType.eComponentType == eComponentType.Box)
                {
                    _requiresVersionData = true;
                    _versionDataVisibility = Visibility.Visible;
                }
                else
                {
                    _requiresVersionData = false;
                    _versionDataVisibility = Visibility.Collapsed;
                }
            }
            else
            {
                // With no component or component type, the step falls back to folder-only mode
                // with the version fields hidden.
                _requiresVersionData = false;
                _versionDataVisibility = Visibility.Collapsed;
            }

            // Left null when no component is stored in AppInfo.
            _labelComponentName = component?.ComponentFriendlyName;
            // The resource text gets a trailing colon so it can serve as a field label.
            _labelSourceFolder = PublisherResources.SourceFolder + ":";
            _labelComponentVersion = PublisherResources.Version + ":";
            _labelZentatoVersion = PublisherResources.ZentatoVersion + ":";

            // A folder chosen earlier is restored from AppInfo, so the field can start filled.
            _folderChosen = AppInfo.GetInstance().GetData<string>("FolderChosen");

            // IsReady starts false even when a folder was restored. It is recomputed only by
            // IsReadyPropertyEvent.
            _isReady = false;

            // A change to any of the three user inputs re-runs the same readiness check.
            _observerSourceFolderViewModel = new PropertyObserver<SourceFolderViewModel>(this)
                .RegisterHandler(s => s.FolderChosen, IsReadyPropertyEvent)
                .RegisterHandler(s => s.ComponentVersion, IsReadyPropertyEvent)
                .RegisterHandler(s => s.ZentatoVersion, IsReadyPropertyEvent);

        }

        /// <summary>
        /// Blank means null, empty or whitespace only. In version mode, folder "C:\Comp" with
        /// version "1.0" and Zentato version " " gives false; setting the Zentato version to "2.3"
        /// gives true. In folder-only mode, "C:\Comp" alone gives true.
        /// </summary>
        private void IsReadyPropertyEvent(SourceFolderViewModel sourceFolderViewModel)
        {

            if (_requiresVersionData)
            {
                if (!string.IsNullOrWhiteSpace(FolderChosen) &&
                !string.IsNullOrWhiteSpace(ComponentVersion) &&
                !string.IsNullOrWhiteSpace(ZentatoVersion))
                {

                    IsReady = true;

                }
                else
                {

                    IsReady = false;
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(FolderChosen))
                {
                    IsReady = true;
                }
                else
                {
                    IsReady = false;
                }
            }

        }

        public string LabelComponentName
        {
            get { return _labelComponentName; }
            set
            {
                if (value != _labelComponentName)
                {
                    _labelComponentName = value;
                    RaisePropertyChanged(() => LabelComponentName);
                }
            }
        }

        public string LabelSourceFolder
        {
            get { return _labelSourceFolder; }
            set
            {
                if (value != _labelSourceFolder)
                {
                    _labelSourceFolder = value;
                    RaisePropertyChanged(() => LabelSourceFolder);
                }
            }
        }

        public string FolderChosen
        {
            get { return _folderChosen; }
            set
            {
                // String comparison is by value, so typing the same text again raises nothing and
                // does not re-run the readiness check.
                if (value != _folderChosen)
                {
                    _folderChosen = value;
                    RaisePropertyChanged(() => FolderChosen);
                }
            }
        }

        public string LabelComponentVersion
        {
            get { return _labelComponentVersion; }
            set
            {
                if (value != _labelComponentVersion)
                {
                    _labelComponentVersion = value;
                    RaisePropertyChanged(() => LabelComponentVersion);
                }
            }
        }

        public string ComponentVersion
        {
            get { return _componentVersion; }
            set
            {
                if (value != _componentVersion)
                {
                    _componentVersion = value;
                    RaisePropertyChanged(() => ComponentVersion);
                }
            }
        }

        public string LabelZentatoVersion
        {
            get { return _labelZentatoVersion; }
            set
            {
                if (value != _labelZentatoVersion)
                {
                    _labelZentatoVersion = value;
                    RaisePropertyChanged(() => LabelZentatoVersion);
                }
            }
        }

        public string ZentatoVersion
        {
            get { return _zentatoVersion; }
            set
            {
                if (value != _zentatoVersion)
                {
                    _zentatoVersion = value;
                    RaisePropertyChanged(() => ZentatoVersion);
                }
            }
        }

        public Visibility VersionDataVisibility
        {
            get { return _versionDataVisibility; }
            set
            {
                if (value != _versionDataVisibility)
                {
                    _versionDataVisibility = value;
                    RaisePropertyChanged(() => VersionDataVisibility);
                }
            }
        }

        public bool IsReady
        {
            get
            {
                return _isReady;
            }
            set
            {
                // Raising only on a real flip avoids repeated notifications while the inputs
                // change but readiness does not.
                if (_isReady != value)
                {
                    _isReady = value;
                    RaisePropertyChanged(() => IsReady);
                }
            }
        }

        #region Commands
        private void FolderChosenTextChanged_Execute(string text)

        {

            FolderChosen = text;

        }

        private bool FolderChosenTextChanged_CanExecute()
        {

            return true;

        }

        public ICommand FolderChosenTextChanged
        {
            get
            {

                // Each read of this property builds a new RelayCommand. The command always allows
                // execution.
                return new RelayCommand(
                    r => FolderChosenTextChanged_Execute(r as string),
                    FolderChosenTextChanged_CanExecute
                    );

            }
        }
        #endregion

        #region Commands
        private void ChooseFolder_Execute()

        {

            var dialog = new FolderBrowserDialog();
            dialog.Description = PublisherResources.ChooseComponentFolder;
            dialog.RootFolder = Environment.SpecialFolder.Desktop;


            // The dialog blocks until the user closes it.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                FolderChosen = dialog.SelectedPath;

            }
            else
            {
                // Cancelling clears any earlier choice, which sets IsReady to false through the
                // observer.
                FolderChosen = string.Empty;

            }
            // Dispose runs on both the OK path and the cancel path.
            dialog.Dispose();

        }

        private bool ChooseFolder_CanExecute()
        {

            return true;

        }

        public ICommand ChooseFolder
        {
            get
            {

                return new RelayCommand(
                    r => ChooseFolder_Execute(),
                    ChooseFolder_CanExecute
                    );

            }
        }
        #endregion

        #region Commands
        private void ComponentVersionTextChanged_Execute(string text)

        {

            ComponentVersion = text;

        }

        private bool ComponentVersionTextChanged_CanExecute()
        {

            return true;

        }

        public ICommand ComponentVersionTextChanged
        {
            get
            {

                return new RelayCommand(
                    r => ComponentVersionTextChanged_Execute(r as string),
                    ComponentVersionTextChanged_CanExecute
                    );

            }
        }
        #endregion

        #region Commands
        private void ZentatoVersionTextChanged_Execute(string text)

        {

            ZentatoVersion = text;

        }

        private bool ZentatoVersionTextChanged_CanExecute()
        {

            return true;

        }

        public ICommand ZentatoVersionTextChanged
        {
            get
            {

                return new RelayCommand(
                    r => ZentatoVersionTextChanged_Execute(r as string),
                    ZentatoVersionTextChanged_CanExecute
                    );

            }
        }
        #endregion
    }
}
