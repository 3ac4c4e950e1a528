/*
 * Code-behind that only loads the navigable view's layout.
 */
using System.Windows.Controls;

namespace Publisher.Views
{
    public partial class NavigableView : UserControl
    {
        public NavigableView()
        {
            InitializeComponent();
        }
    }
}
