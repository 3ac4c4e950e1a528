/*
 * Component view code-behind whose only logic clears the search box's placeholder text when the
 * box gets focus.
 */
using Publisher.Resources;
using System.Windows;
using System.Windows.Controls;

namespace Publisher.Views.UserControlViews
{
    /// <summary>
    /// Interaction logic for ComponentsView.xaml
    /// </summary>
    public partial class ComponentsView : UserControl
    {
        public ComponentsView()
        {
            InitializeComponent();
        }

        private void txtSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            // Text equal to the prompt resource counts as the placeholder; anything the user typed
            // is kept.
            if (txtSearch.Text == PublisherResources.SearchComponent && txtSearch.IsFocused)
            {
                txtSearch.Text = string.Empty;
            }
        }
    }
}
