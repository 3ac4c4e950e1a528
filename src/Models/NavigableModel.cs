/*
 * Holds the label, visibility and can-execute state of the Next and Publish buttons in a
 * navigation view, as plain get/set properties with no change notification.
 */
using System.Windows;

namespace Publisher.Models
{
    public class NavigableModel
    {
        private Visibility _btnPublishEnable;
        private Visibility _btnNextEnable;

        private bool _btnPublish_CanExecute;

        private string _btnPublishContent;
        private string _btnNextContent;

        /// <summary>
        /// Both buttons start hidden, with localized Next and Publish labels, and Publish cannot
        /// execute until a caller sets BtnPublish_CanExecute.
        /// </summary>
        public NavigableModel()
        {
            _btnNextContent =   Resources.PublisherResources.Next;
            _btnNextEnable =    Visibility.Hidden;
            _btnPublishContent = Resources.PublisherResources.Publish;
            _btnPublishEnable = Visibility.Hidden;

            _btnPublish_CanExecute = false;
        }

        public string BtnNextContent { get { return _btnNextContent; } set { _btnNextContent = value; } }

        public Visibility BtnNextEnable { get { return _btnNextEnable; } set { _btnNextEnable = value;} }

        public string BtnPublishContent { get { return _btnPublishContent; } set { _btnPublishContent = value; } }

        public Visibility BtnPublishEnable { get { return _btnPublishEnable; } set { _btnPublishEnable = value; } }

        public bool BtnPublish_CanExecute { get { return _btnPublish_CanExecute; } set { _btnPublish_CanExecute = value; } }

    }
}
