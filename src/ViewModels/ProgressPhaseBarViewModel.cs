using System.Collections.ObjectModel;
using System.Windows.Input;
using Publisher.Infrastructure.Observers;
using Publisher.Infrastructure.RelayCommands;

namespace Publisher.ViewModels
{
    /// <summary>
    /// Classe responsável por controlar a barra de progresso por fases.
    /// </summary>
    public class ProgressPhaseBarViewModel : ObservableObject
    {
        //PhasesSpot1[i] representa a cor do 1º ponto indicativo da barra de progresso da phase i + 1
        private ObservableCollection<string> _phaseSpot1;
        //PhasesSpot2[i] representa a cor do 2º ponto indicativo da barra de progresso da phase i + 1
        private ObservableCollection<string> _phaseSpot2;
        //Armazena a phase atual
        private int _currentPhase;

        //Cores do estado desativado
        private string _desactiveSpot1;
        private string _desactiveSpot2;

        //Cores do estado ativado
        private string _activeSpot1;
        private string _activeSpot2;

        //Descrição de cada phase
        private string _phase1;
        private string _phase2;
        private string _phase3;
        private string _phase4;

        /// <summary>
        /// Inicializa uma nova instância de <see cref="ProgressPhaseBarViewModel"/>.
        /// </summary>
        public ProgressPhaseBarViewModel()
        {
            // The active and inactive colours must be assigned before the two collections below,
            // because those collections take the current values of these fields when they are
            // built.
            this._activeSpot1 = "#FF82C8F0";
            this._desactiveSpot1 = "#FF7D8791";

            this._activeSpot2 = "#FF54819C";
            this._desactiveSpot2 = "#FF606870";

            // Each collection holds exactly four entries, one per phase. Next and Previous index
            // them with _currentPhase, so the count must cover indexes 0 to 3.
            this._phaseSpot1 = new ObservableCollection<string>() { _activeSpot1, _desactiveSpot1, _desactiveSpot1, _desactiveSpot1 }; //Começa destacando a primeira phase
            this._phaseSpot2 = new ObservableCollection<string>() { _activeSpot2, _desactiveSpot2, _desactiveSpot2, _desactiveSpot2 };

            // This is a zero-based index from 0 to 3. Only Next and Previous change it.
            this._currentPhase = 0; //phase 1

            this._phase1 = "";
            this._phase2 = "";
            this._phase3 = "";
            this._phase4 = "";
        }

        //Executa a flag para indicar a próxima fase
        private void Next_Execute()
        {
            // The bound of 3 keeps the increment from indexing past the fourth entry. At the last
            // phase, Next does nothing.
            if (this._currentPhase < 3)
            {
                // The current entry is cleared before the index moves. For example, going from
                // index 1 turns entry 1 inactive, then entry 2 active. Without this, two phases
                // would stay highlighted.
                this._phaseSpot1[this._currentPhase] = DesactiveSpot1; //Desativa o spot1 da phase atual
                this._phaseSpot2[this._currentPhase] = DesactiveSpot2; //Desativa o spot2 da phase atual

                this._currentPhase++; //Atualiza a phase atual

                this._phaseSpot1[this._currentPhase] = ActiveSpot1; //Ativa o spot1 da nova phase atual
                this._phaseSpot2[this._currentPhase] = ActiveSpot2; //Ativa o spot2 da nova phase atual
            }
        }

        //Define se o comando Next pode ser executado
        private bool Next_CanExecute()
        {
            // This always returns true. The ends are handled inside Next_Execute, so the command
            // stays enabled at the last phase.
            return true;
        }

        //Comando Next
        public ICommand Next
        {
            get
            {
                // A new RelayCommand is built on every read of this property.
                return new RelayCommand(r => Next_Execute(), () => Next_CanExecute());
            }
        }

        //Executa a flag para indicar a phase anterior
        private void Previous_Execute()
        {
            // The bound of 0 keeps the decrement from reaching -1. At the first phase, Previous
            // does nothing.
            if (this._currentPhase > 0)
            {
                this._phaseSpot1[this._currentPhase] = DesactiveSpot1; //Desativa o spot1 da phase atual
                this._phaseSpot2[this._currentPhase] = DesactiveSpot2; //Desativa o spot2 da phase atual

                this._currentPhase--; //Atualiza a phase atual

                this._phaseSpot1[this._currentPhase] = ActiveSpot1; //Ativa o spot1 da nova phase atual
                this._phaseSpot2[this._currentPhase] = ActiveSpot2; //Ativa o spot2 da nova phase atual
            }
        }

        //Define se o comando Previous pode ser executado
        private bool Previous_CanExecute()
        {
            return true;
        }

        //Comando Previous
        public ICommand Previous
        {
            get
            {
                return new RelayCommand(r => Previous_Execute(), () => Previous_CanExecute());
            }
        }

        /// <summary>
        /// Recupera ou define a descrição da phase 1.
        /// </summary>
        public string Phase1
        {
            get { return this._phase1; }
            set
            {
                if (this._phase1 != value)
                {
                    this._phase1 = value;
                    RaisePropertyChanged(() => this.Phase1);
                }
            }
        }

        /// <summary>
        /// Recupera ou define a descrição da phase 2.
        /// </summary>
        public string Phase2
        {
            get { return this._phase2; }
            set
            {
                if (this._phase2 != value)
                {
                    this._phase2 = value;
                    RaisePropertyChanged(() => this.Phase2);
                }
            }
        }

        /// <summary>
        /// Recupera ou define a descrição da phase 3.
        /// </summary>
        public string Phase3
        {
            get { return this._phase3; }
            set
            {
                if (this._phase3 != value)
                {
                    this._phase3 = value;
                    RaisePropertyChanged(() => this.Phase3);
                }
            }
        }

        /// <summary>
        /// Recupera ou define a descrição da phase 4.
        /// </summary>
        public string Phase4
        {
            get { return this._phase4; }
            set
            {
                if (this._phase4 != value)
                {
                    this._phase4 = value;
                    RaisePropertyChanged(() => this.Phase4);
                }
            }
        }

        /// <summary>
        /// Recupera ou define a cor do 1º spot das phases.
        /// </summary>
        public ObservableCollection<string> PhasesSpot1
        {
            get { return this._phaseSpot1; }
            set
            {
                // A replacement collection must also hold at least four entries, because Next and
                // Previous index it directly.
                if (this._phaseSpot1 != value)
                {
                    this._phaseSpot1 = value;
                    RaisePropertyChanged(() => this.PhasesSpot1);
                }
            }
        }

        /// <summary>
        /// Recupera ou define a cor do 2º spot das phases.
        /// </summary>
        public ObservableCollection<string> PhasesSpot2
        {
            get { return this._phaseSpot2; }
            set
            {
                if (this._phaseSpot2 != value)
                {
                    this._phaseSpot2 = value;
                    RaisePropertyChanged(() => this.PhasesSpot2);
                }
            }
        }

        /// <summary>
        /// Recupera ou define a cor ativa do 1º spot das phases.
        /// </summary>
        public string ActiveSpot1
        {
            get { return this._activeSpot1; }
            set
            {
                // A new colour is used only by entries written after the change. Entries already
                // in PhasesSpot1 keep the old string until Next or Previous rewrites them.
                if (this._activeSpot1 != value)
                {
                    this._activeSpot1 = value;
                    RaisePropertyChanged(() => this.ActiveSpot1);
                }
            }
        }

        /// <summary>
        /// Recupera ou define a cor ativa do 2º spot das phases.
        /// </summary>
        public string ActiveSpot2
        {
            get { return this._activeSpot2; }
            set
            {
                if (this._activeSpot2 != value)
                {
                    this._activeSpot2 = value;
                    RaisePropertyChanged(() => this.ActiveSpot2);
                }
            }
        }

        /// <summary>
        /// Recupera ou define a cor desativada do 1º spot das phases.
        /// </summary>
        public string DesactiveSpot1
        {
            get { return this._desactiveSpot1; }
            set
            {
                if (this._desactiveSpot1 != value)
                {
                    this._desactiveSpot1 = value;
                    RaisePropertyChanged(() => this.DesactiveSpot1);
                }
            }
        }

        /// <summary>
        /// Recupera ou define a cor desativada do 2º spot das phases.
        /// </summary>
        public string DesactiveSpot2
        {
            get { return this._desactiveSpot2; }
            set
            {
                if (this._desactiveSpot2 != value)
                {
                    this._desactiveSpot2 = value;
                    RaisePropertyChanged(() => this.DesactiveSpot2);
                }
            }
        }
    }
}
