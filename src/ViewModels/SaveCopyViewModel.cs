using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Publisher.Infrastructure.Observers;
using Publisher.Infrastructure.RelayCommands;
using Publisher.Resources;
using Publisher.Infrastructure.App;

namespace Publisher.ViewModels
{
    /// <summary>
    /// Classe que faz o gerenciamento da tela de configuracao para realizar o salvamento de uma copia da publicacao.
    /// </summary>
    public class SaveCopyViewModel : ObservableObject
    {
        //Observer da flag indica a origem valida.
        private PropertyObserver<SaveCopyViewModel> _observerSaveCopyViewModel;
        //Armazena o nome do componente sendo publicado.
        private string _componentName;
        //Armazena a descrição da janela.
        private string _description;
        //Armazena a descrição do check box para salvar uma copia.
        private string _saveCopyDescription;
        //Armazena a flag que indica se salvar uma copia.
        private bool _isSaveCopy;
        //Armazena a descrição do check box de compactar a publicacao.
        private string _compactMediaDescription;
        //Armazena a flag que indica se a publicacao sera compactada.
        private bool _isCompactMedia;
        //Armazena o visibilidade do compact.media.
        private Visibility _compactMediaVisibility;
        //Armazena a descrição do destino.
        private string _destFolder;
        //Armazena o destino escolhido pelo usuario.
        private string _folderChosen;
        //Flag que indica se o processo possui um destino valido.
        private bool _isReady;

        /// <summary>
        /// Inicializa uma nova instância de <see cref="SaveCopyViewModel"/>.
        /// </summary>
        public SaveCopyViewModel()
        {
            // "Component" must be stored in AppInfo before construction, and it must not be null.
            this._componentName = AppInfo.GetInstance().GetData<ComponentViewModel>("Component").ComponentFriendlyName;
            this._description = PublisherResources.SelectSaveCopy;
            this._saveCopyDescription = PublisherResources.SaveCopyPublish;
            this._isSaveCopy = false;
            this._compactMediaDescription = PublisherResources.CompactPublicationCopy;
            this._compactMediaVisibility = Visibility.Hidden;
            this._isCompactMedia = false;
            this._destFolder = PublisherResources.DestFolder;
            // The view model starts ready because no copy is requested by default, and without a
            // copy no folder is needed.
            this._isReady = true;


            // Any change to the folder, the save-copy flag or the compact flag reruns the
            // validation below.
            this._observerSaveCopyViewModel = new PropertyObserver<SaveCopyViewModel>(this)
                .RegisterHandler(s => s.FolderChosen, this.IsReadyPropertyEvent)
                .RegisterHandler(p => p.IsSaveCopy, this.IsReadyPropertyEvent)
                .RegisterHandler(p => p.IsCompactMedia, this.IsReadyPropertyEvent);
        }

        //Método usado para validar se o destino escolhido é valido.
        private void IsReadyPropertyEvent(SaveCopyViewModel saveCopyViewModel)
        {
            // With no copy, the view model is always ready, and compaction is hidden and forced
            // off. With a copy, it is ready only when a folder is given. Forcing IsCompactMedia to
            // false fires this handler again, and that run takes the same branch.
            if (this.IsSaveCopy)
            {
                this.CompactMediaVisibility = Visibility.Visible;

                //Caso esteja em branco.
                if (string.IsNullOrWhiteSpace(this.FolderChosen))
                {
                    // A folder made only of whitespace counts as blank.
                    this.IsReady = false;
                }
                else
                {
                    this.IsReady = true;
                }
            }
            else
            {
                this.CompactMediaVisibility = Visibility.Hidden;
                this.IsCompactMedia = false;
                this.IsReady = true;
            }

        }

        /// <summary>
        /// Armazena o nome logico do componente sendo publicado.
        /// </summary>
        public string ComponentName
        {
            set
            {
                if (value != this._componentName)
                {
                    this._componentName = value;
                    RaisePropertyChanged(() => this.ComponentName);
                }
            }
            get
            {
                return _componentName;
            }
        }

        /// <summary>
        /// Armazena a descrição da janela.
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
        /// Armazena a descrição do check box de salvar uma cópia.
        /// </summary>
        public string SaveCopyDescription
        {
            get { return this._saveCopyDescription; }
            set
            {
                if (value != this._saveCopyDescription)
                {
                    this._saveCopyDescription = value;
                    RaisePropertyChanged(() => this.SaveCopyDescription);
                }
            }
        }

        /// <summary>
        /// Armazena a flag que indica se a publicação vai ser salva em disco.
        /// </summary>
        public bool IsSaveCopy
        {
            get { return this._isSaveCopy; }
            set
            {
                if (this._isSaveCopy != value)
                {
                    this._isSaveCopy = value;
                    RaisePropertyChanged(() => this.IsSaveCopy);
                }
            }
        }

        /// <summary>
        /// Armazena a descrição do check box de compactar a publicação.
        /// </summary>
        public string CompactMediaDescription
        {
            get { return this._compactMediaDescription; }
            set
            {
                if (value != this._compactMediaDescription)
                {
                    this._compactMediaDescription = value;
                    RaisePropertyChanged(() => this.CompactMediaDescription);
                }
            }
        }

        /// <summary>
        /// Armazena a flag que indica se a publicação sera compactada.
        /// </summary>
        public bool IsCompactMedia
        {
            get { return this._isCompactMedia; }
            set
            {
                if (this._isCompactMedia != value)
                {
                    this._isCompactMedia = value;
                    RaisePropertyChanged(() => this.IsCompactMedia);
                }
            }
        }

        /// <summary>
        /// Armazena a visilidade do componente Compact.Media, esconde quando o usuario não solicita a copia.
        /// </summary>
        public Visibility CompactMediaVisibility
        {
            get { return this._compactMediaVisibility; }
            set
            {
                if (value != this._compactMediaVisibility)
                {
                    this._compactMediaVisibility = value;
                    RaisePropertyChanged(() => this.CompactMediaVisibility);
                }
            }
        }

        /// <summary>
        /// Armazena a descrição do destino da publicação para dar uma cópia.
        /// </summary>
        public string DestFolder
        {
            get { return this._destFolder; }
            set
            {
                if (value != this._destFolder)
                {
                    this._destFolder = value;
                    RaisePropertyChanged(() => this.DestFolder);
                }
            }
        }

        /// <summary>
        /// Armazena o destino escolhido pelo usuario.
        /// </summary>
        public string FolderChosen
        {
            set
            {
                if (value != this._folderChosen)
                {
                    this._folderChosen = value;
                    RaisePropertyChanged(() => this.FolderChosen);
                }
            }
            get
            {
                return _folderChosen;
            }
        }

        /// <summary>
        /// Armazena a flag que indica se o processo é valido.
        /// </summary>
        public bool IsReady
        {
            get { return this._isReady; }
            set
            {
                if (this._isReady != value)
                {
                    this._isReady = value;
                    RaisePropertyChanged(() => this.IsReady);
                }
            }
        }

        #region Commands
        private void TextChanged_Execute(string text)
        {
            this.FolderChosen = text;

            // Typing a non-empty path turns on save-copy automatically. Clearing the text does not
            // turn it off, so IsReady becomes false until a folder is given or the copy is
            // unticked.
            if (!string.IsNullOrEmpty(text) && !this.IsSaveCopy)
            {
                this.IsSaveCopy = true;
            }
        }

        private bool TextChanged_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Commando que é disparado quando troca o texto na origem.
        /// </summary>
        public ICommand TextChanged
        {
            get
            {
                // A new RelayCommand is built on every read of this property.
                return new RelayCommand<string>(r => this.TextChanged_Execute(r), () => this.TextChanged_CanExecute());
            }
        }

        private void ChooseFolder_Execute()
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.Description = PublisherResources.ChooseAFolder;
            // The dialog is rooted at the Desktop so the whole folder tree can be browsed.
            dialog.RootFolder = Environment.SpecialFolder.Desktop;
            string chosen = string.Empty;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                chosen = dialog.SelectedPath;
            }
            dialog.Dispose();

            // Cancelling the dialog leaves the previous FolderChosen as it was. Unlike typing,
            // choosing a folder here does not turn on IsSaveCopy.
            if (!string.IsNullOrEmpty(chosen))
            {
                this.FolderChosen = chosen;
            }
        }

        private bool ChooseFolder_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Abre o tela de Browser para escolher o destino.
        /// </summary>
        public ICommand ChooseFolder
        {
            get
            {
                return new RelayCommand(r => this.ChooseFolder_Execute(), () => this.ChooseFolder_CanExecute());
            }
        }     
        #endregion Commands
    }
}
