/*
 * Main window code-behind. It is centered in the work area, shows the assembly version, and can be
 * dragged by its body. Closing goes through one handler that refuses while a cancel is pending and
 * asks first during a publication. If a user is signed in, it hides the window and signs out
 * instead of closing. Otherwise it stops the dispatcher.
 */
using System;
using Zentato.Update.ControlsLibrary;
using Zentato.Update.ControlsLibrary.Infrastructure.Enums;
using System.Windows;
using Zentato.Security.Providers;
using Publisher.Resources;

namespace Publisher
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {        
        public MainWindow()
        {
            // When startup failed, this returns before InitializeComponent, so no layout is built.
            if(App.IsToClose)
            {
                return;
            }

            InitializeComponent();

            CenterWindow();

            Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            if (ver != null)
            {
                lblVersion.Content = ver.ToString(4);
            }
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private async void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var appInfo = Infrastructure.App.AppInfo.GetInstance();
            // Closing is refused while a cancel is still running.
            if (appInfo.CancelPending)
            {
                MessageWindow.Show(PublisherResources.PublisherIsShuttingDown,
                    @"Zentato Publisher", eMessageType.Alert, false, null, PublisherResources.Ok);

                e.Cancel = true;
                return;
            }

            if (appInfo.RunningPublication)
            {
                var resp = MessageWindow.Show(PublisherResources.WantCancel, 
                    @"Zentato Publisher", eMessageType.Alert, true, PublisherResources.Yes, PublisherResources.No);
                // Only an explicit No keeps the window open; Yes or a null result lets the close
                // proceed.
                if (resp != null && resp == false)
                {
                    e.Cancel = true;
                }

                return;
            }

            if(IdentityProvider.GetIdentityControl().IdentityStatus != null 
                && IdentityProvider.GetIdentityControl().IdentityStatus.LoggedIn)
            {
                // Cancels this close and hides the window, then signs out, returning before the
                // dispatcher shutdown below.
                e.Cancel = true;
                Hide();
                await IdentityProvider.GetIdentityControl().SignOut(true);
                
                return;
            }

            Application.Current.Dispatcher.InvokeShutdown();
        }

        private void CenterWindow()
        {
            double screenHeight = SystemParameters.WorkArea.Height;
            double screenWidth = SystemParameters.WorkArea.Width;

            // Centers within the work area, which excludes the taskbar; work area top 0, height
            // 1040, window height 600 gives Top 220.
            this.Top = SystemParameters.WorkArea.Top + (screenHeight - this.Height) / 2;
            this.Left = SystemParameters.WorkArea.Left + (screenWidth - this.Width) / 2;
        }
    }
}
