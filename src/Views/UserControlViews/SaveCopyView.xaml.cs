using System.Windows.Controls;

namespace Publisher.Views.UserControlViews
{
    /// <summary>
    /// Interaction logic for SaveCopyView.xaml
    /// </summary>
    public partial class SaveCopyView : UserControl
    {
        /// <summary>
        /// Only loads the copy options and destination folder controls.
        /// </summary>
        public SaveCopyView()
        {
            InitializeComponent();
        }
    }
}
