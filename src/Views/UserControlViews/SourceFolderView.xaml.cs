using System.Windows.Controls;

namespace Publisher.Views.UserControlViews
{
    /// <summary>
    /// Interaction logic for SourceFolderView.xaml
    /// </summary>
    public partial class SourceFolderView
    {
        /// <summary>
        /// Its layout is an empty grid; the constructor only loads it.
        /// </summary>
        public SourceFolderView()
        {
            InitializeComponent();
        }
    }
}
