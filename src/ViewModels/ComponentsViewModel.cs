/*
 * Builds the component picker. The constructor loads components from the DataProvider singleton,
 * sorts them by Name, wraps each in a ComponentViewModel and fills both the full list and the
 * filtered list. TextCommand rebuilds FiltredComponents from ComponentsCollection by a
 * case-insensitive substring match on the friendly name. TextSearchMouseDown blanks the initial
 * search prompt text once. Every property setter raises a change notification only when the value
 * actually changes.
 */
namespace Publisher.ViewModels
{
    using Infrastructure.App;
    using Infrastructure.Observers;
    using Infrastructure.RelayCommands;
    using Zentato.Entities;
    using Resources;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;

    public class ComponentsViewModel : ObservableObject
    {
        /// <summary>
        /// Set once the prompt text has been cleared; nothing here resets it, so clearing happens
        /// at most once per instance.
        /// </summary>
        private bool _searchTextCleared;
        private ObservableCollection<ComponentViewModel> _componentViewModelCollection = new ObservableCollection<ComponentViewModel>();
        private ObservableCollection<ComponentViewModel> _filtredComponents;
        private ComponentViewModel _selectedComponent;
        private string _textSearch;
        private string _description;
        private string _title;
        private string _chooseComponent;

        public ComponentsViewModel()
        {
            _description = PublisherResources.SelectComponent;
            _title = PublisherResources.Component;
            _chooseComponent = PublisherResources.ChooseComponent;
            // The search box starts out holding a resource prompt string rather than an empty
            // value; TextSearchMouseDown replaces it on first use.
            _textSearch = PublisherResources.SearchComponent;
            List<Component> componentList = DataProvider.GetInstance().GetComponents();
            // On a null or empty list the constructor returns early, so ComponentsCollection stays
            // empty and FiltredComponents stays null.
            if (componentList == null || componentList.Count <= 0)
            {
                const string message = "Not Found Components";
                Zentato.Update.ControlsLibrary.MessageWindow.Show(PublisherResources.TryAgain, "Promob Publisher", Zentato.Update.ControlsLibrary.Infrastructure.Enums.eMessageType.Info);
                Zentato.Update.ExceptionHandler.LogService.WriteMessage(message, "Publisher");
                return;
            }
            // The query is deferred, so each of the two enumerations below creates its own
            // ComponentViewModel objects: the full and filtered lists hold different wrapper
            // instances over the same Component entities, in the same Name order.
            var viewModelComponents = from component in (from component in componentList
                                                         orderby component.Name
                                                         select component)
                                      select new ComponentViewModel(component);
            _componentViewModelCollection = new ObservableCollection<ComponentViewModel>(viewModelComponents);
            _filtredComponents = new ObservableCollection<ComponentViewModel>(viewModelComponents);
        }

        public ObservableCollection<ComponentViewModel> ComponentsCollection
        {
            get { return _componentViewModelCollection; }
            set
            {
                if (value != _componentViewModelCollection)
                {
                    _componentViewModelCollection = value;
                    RaisePropertyChanged(() => ComponentsCollection);
                }
            }
        }

        public ObservableCollection<ComponentViewModel> FiltredComponents
        {
            get { return _filtredComponents; }
            set
            {
                if (value != _filtredComponents)
                {
                    _filtredComponents = value;
                    RaisePropertyChanged(() => FiltredComponents);
                }
            }
        }

        public ComponentViewModel SelectedComponent
        {
            get { return _selectedComponent; }
            set
            {
                if (value != _selectedComponent)
                {
                    _selectedComponent = value;
                    RaisePropertyChanged(() => SelectedComponent);
                }
            }
        }

        public string TextSearch
        {
            get { return _textSearch; }
            set
            {
                if (value != _textSearch)
                {
                    _textSearch = value;
                    RaisePropertyChanged(() => TextSearch);
                }
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (value != _description)
                {
                    _description = value;
                    RaisePropertyChanged(() => Description);
                }
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (value != _title)
                {
                    _title = value;
                    RaisePropertyChanged(() => Title);
                }
            }
        }

        public string ChooseComponent
        {
            get
            {
                return _chooseComponent;
            }
            set
            {
                if (value != _chooseComponent)
                {
                    _chooseComponent = value;
                    RaisePropertyChanged(() => ChooseComponent);
                }
            }
        }

        /// <summary>
        /// Lowercases both sides before comparing, so text "TAB" matches a friendly name of
        /// "Tabletop". Null or empty text fails the where clause for every item, which leaves the
        /// new list empty until the check below.
        /// </summary>
        private void TextCommand_Execute(string text)
        {
            var componentList = from component in ComponentsCollection
                                where !string.IsNullOrEmpty(text) && component.ComponentFriendlyName.ToLower().Contains(text.ToLower())
                                select component;

            // Assigning a fresh collection raises FiltredComponents itself, and each Add then
            // raises that collection's own change events.
            FiltredComponents = new ObservableCollection<ComponentViewModel>();

            foreach (var component in componentList)
            {
                FiltredComponents.Add(component);
            }

            // Only empty text restores the full list, and it does so by sharing the
            // ComponentsCollection instance rather than copying it. Non-empty text with no matches
            // leaves an empty list.
            if (FiltredComponents.Count == 0 && string.IsNullOrEmpty(text))
            {
                FiltredComponents = ComponentsCollection;
            }
        }

        private bool TextCommand_CanExecute()
        {
            return true;
        }

        public ICommand TextCommand
        {
            get
            {
                // Each read of this property builds a new RelayCommand. The "as string" cast turns
                // a non-string parameter into null, and null is treated as empty text, which
                // restores the full list.
                return new RelayCommand((r) =>
                {
                    TextCommand_Execute(r as string);
                }, TextCommand_CanExecute);
            }
        }

        private void TextSearchMouseDown_Execute()
        {
            if (!_searchTextCleared)
            {
                // Going through the property rather than the field raises TextSearch, so the bound
                // box shows the cleared text.
                TextSearch = string.Empty;
                _searchTextCleared = true;
            }
        }

        private bool TextSearchMouseDown_CanExecute()
        {
            return true;
        }

        public ICommand TextSearchMouseDown
        {
            get
            {
                return new RelayCommand((r) =>
                {
                    TextSearchMouseDown_Execute();
                }, TextSearchMouseDown_CanExecute);
            }
        }
    }
}
