/*
 * Code-behind that only loads the running-publication view's layout, with no handlers or state.
 */
using System.Windows.Controls;

namespace Publisher.Views.UserControlViews
{
    /// <summary>
    /// Interaction logic for RunningPublicationView.xaml
    /// </summary>
    public partial class RunningPublicationView : UserControl
    {
        public RunningPublicationView()
        {
            InitializeComponent();            
        }
    }
}
