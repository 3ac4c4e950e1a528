using System.Windows.Controls;

namespace Publisher.Views.UserControlViews
{
    /// <summary>
    /// Interaction logic for SourceFolderView.xaml
    /// </summary>
    public partial class SourceFolderView
    {
        /// <summary>
        /// The constructor only loads the layout, which binds to SourceFolderViewModel.
        /// </summary>
        public SourceFolderView()
        {
            InitializeComponent();
        }
    }
}
