/*
 * Creates the NavigableViewModel root unless App.IsToClose is already set, in which case
 * NavigableViewModel stays null.
 */
namespace Publisher.ViewModels
{
    public class MainWindowViewModel
    {
        private NavigableViewModel _navigableViewModel;

        public MainWindowViewModel()
        {
            if (App.IsToClose) return;
            _navigableViewModel = new NavigableViewModel();
        }

        public NavigableViewModel NavigableViewModel
        {
            get { return _navigableViewModel; }
            set { _navigableViewModel = value; }
        }
    }
}
