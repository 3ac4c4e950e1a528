/*
 * Runs the application's startup gate. It sets up security from a command-line token, culture and
 * web proxy, then runs checks that can end startup before the main window appears. With arguments,
 * it reads an integration file into the shared AppInfo store and checks for updates, serial number
 * and permissions. Without arguments, it requires an internal user to sign in and checks for
 * updates. Every failed check and the login handlers only set the static IsToClose flag. OnStartup
 * reads that flag after Bootstrap finishes, and MainWindow's constructor reads it too.
 */
using Symeza.DataAccess.Infrastructure;
using Zentato.Net.Proxy;
using Zentato.Security.Configurations;
using Zentato.Security.Providers;
using Zentato.Update.ControlsLibrary;
using Zentato.Update.ControlsLibrary.Infrastructure.Enums;
using System;
using System.Threading.Tasks;
using System.Windows;
using Publisher.Entities;
using Publisher.Infrastructure.App;
using Publisher.Infrastructure.Helpers;
using Publisher.Infrastructure.Manager;
using Publisher.Infrastructure.Security;
using Publisher.Resources;
using Zentato.Globalization;

namespace Publisher
{
    public partial class App : Application
    {
        /// <summary>
        /// Set by startup checks and identity handlers; nothing shown resets it to false, so once
        /// set the app will not show its window.
        /// </summary>
        public static bool IsToClose { get; set; }

        protected override async void OnStartup(StartupEventArgs e)
        {
            // The token parsed from the arguments decides, in Bootstrap's argument branch, whether
            // an interactive sign-in is still needed.
            SecurityInternalDefaults.InitializeSecurityProperties(PublisherSecurityInternalDefaults.ApplicationTypeId, string.Empty, StartupArgs.GetJwt(e.Args));
            CultureInfoProvider.SetCurrentCulture();

            // Default for the no-argument path; Bootstrap overwrites it with true only when
            // arguments are present.
            AppInfo.GetInstance().AddData("SourceIsCatalog", false);

            // Done before Bootstrap so web requests created during sign-in and update checks pick
            // up the configured proxy.
            SetWebProxy();
            
            await Bootstrap(e);

            if (IsToClose)
            {
                // Shuts down before base.OnStartup and before any window is built.
                Shutdown();
                return;
            }

            base.OnStartup(e);

            MainWindow window = new MainWindow();
            window.Show();
        }

        //Ao encerrar a aplicação, fecha todas as janelas que estiverem associadas a aplicação
        protected override void OnExit(ExitEventArgs e)
        {
            this.Dispatcher.InvokeShutdown();
            base.OnExit(e);
        }

        private void SetWebProxy()
        {            
            // The default proxy is replaced only when the loaded config supplies one; otherwise
            // the existing default stays.
            var proxy = ProxyConfig.Load().WebProxy;
            if (proxy != null)
            {
                System.Net.WebRequest.DefaultWebProxy = proxy;
            }
        }

        private async Task Bootstrap(StartupEventArgs e)
        {
            AppInfo appInfo = AppInfo.GetInstance();
            if (e.Args != null && e.Args.Length > 0)
            {
                // Interactive sign-in happens only when no token came in through the arguments.
                if(string.IsNullOrEmpty(SecurityInternalDefaults.Jwt))
                {
                    // This handler accepts any non-null identity status, unlike the internal-user
                    // rule used without arguments.
                    await IdentityLogin(_identityControl_OnExternalUserLoggedIn);
                }

                appInfo.AddData("SourceIsCatalog", true);

                var integrationFile = StartupArgs.GetIntegrationFile(e.Args);

                // Called with the raw arguments and the shared AppInfo before the integration file
                // is loaded.
                StartupArgs.ExecuteU(e.Args, appInfo);

                appInfo.AddData("IntegrationFile", integrationFile);

                var iniFile = LoadIntegrationFile(integrationFile);
                // LoadIntegrationFile already stored the same object; this store also writes null
                // when loading failed.
                appInfo.AddData("Integration", iniFile);

                // Null means loading threw; the catch has already shown a message and requested
                // shutdown.
                if (iniFile == null)
                {
                    IsToClose = true;
                    return;
                }

                if (!AutoUpdateManager.UpdateZentatoPublisher(true, e.Args))
                {
                    IsToClose = true;
                    return;
                }
                
                // Reads the integration back from AppInfo, the same object as iniFile.
                if (ExpressValidatorHelper.Is3DexpressSerialNumber(AppInfo.GetInstance().GetData<PublicationIni>("Integration").SerialNumber) 
                    && !ExpressValidatorHelper.CanPublish())
                {
                    MessageWindow.Show(PublisherResources.OutdatedZentato, @"Zentato Publisher", eMessageType.Alert);
                    IsToClose = true;
                    return;
                }

                // Permission checks run only when the integration names a library.
                if (!string.IsNullOrEmpty(iniFile.LibraryId))
                {
                    if (!PublicationHelper.CanPublishSystem(iniFile.SerialNumber, iniFile.LibraryId, iniFile.ProductId))
                    {
                        MessageWindow.Show(PublisherResources.YouDontHavePermissions, @"Zentato Publisher", eMessageType.Alert);
                        IsToClose = true;
                        return;
                    }
                    if (!PublicationHelper.CanGeneratePublication(iniFile.SerialNumber, iniFile.LibraryId, iniFile.ProductId))
                    {
                        // Unlike the check above, this refusal closes without a message here.
                        IsToClose = true;
                        return;
                    }
                } 
            }
            else
            {
                // With the shown code this reads the false set in OnStartup, so the internal-user
                // sign-in always runs here.
                if (!AppInfo.GetInstance().GetData<bool>("SourceIsCatalog"))
                {
                    await IdentityLogin(_identityControl_OnUserLoggedIn);
                }
                
                if (!AutoUpdateManager.UpdateZentatoPublisher(false))
                {
                    IsToClose = true;
                }
            }
        }
        
        private PublicationIni LoadIntegrationFile(string integrationFile)
        {
            try
            {
                //carrega arquivo de integração
                PublicationIni integration = XmlObjectSerializer<PublicationIni>.Load(integrationFile);

                //guarda dados que já foram carregados
                AppInfo.GetInstance().AddData("Integration", integration);

                return integration;
            }
            catch (Exception)
            {
                MessageWindow.Show(PublisherResources.NotFoundPublisherIni, @"Zentato Publisher", eMessageType.Information);
                // Shutdown is requested here, and IsToClose is also set so Bootstrap and OnStartup
                // stop.
                Shutdown();
                IsToClose = true;
            }

            // Reached only from the catch.
            return null;
        }

        private async Task IdentityLogin(EventHandler action)
        {
            // Resets the control and reinitializes security with an empty token, so handlers
            // attach to a fresh control and not to one left from an earlier login.
            IdentityProvider.ResetControl();
            SecurityInternalDefaults.InitializeSecurityProperties(PublisherSecurityInternalDefaults.ApplicationTypeId, "<product-id>", string.Empty);
            IdentityProvider.GetIdentityControl().OnUserLoggedIn += action;
            IdentityProvider.GetIdentityControl().OnUserLoggedOut += _identityControl_OnUserLoggedOut;
            // Bootstrap continues after this await whatever the handlers decided; only OnStartup
            // acts on IsToClose.
            await IdentityProvider.GetIdentityControl().SignIn();
        }

        private void _identityControl_OnUserLoggedIn(object sender, EventArgs e)
        {
            // A missing status also locks the app, not only a non-internal user.
            if (IdentityProvider.GetIdentityControl().IdentityStatus == null ||
                !IdentityProvider.GetIdentityControl().IdentityStatus.IsInternalUser)
            {
                MessageWindow.Show(PublisherResources.PublisherLocked, @"Zentato Publisher", eMessageType.Information);
                IsToClose = true;
            }
        }

        private void _identityControl_OnExternalUserLoggedIn(object sender, EventArgs e)
        {
            if (IdentityProvider.GetIdentityControl().IdentityStatus == null)
            {
                MessageWindow.Show(PublisherResources.PublisherLocked, @"Zentato Publisher", eMessageType.Information);
                IsToClose = true;
            }
        }

        private void _identityControl_OnUserLoggedOut(object sender, EventArgs e)
        {
            // Any logout closes the app. A message appears only for a non-empty LoginCode other
            // than "CanceledByUser", compared without case, so a user cancel exits silently.
            IsToClose = true;
            string type = IdentityProvider.GetIdentityControl().IdentityStatus?.LoginCode;
            if (!string.IsNullOrEmpty(type) && !type.Equals("CanceledByUser", StringComparison.OrdinalIgnoreCase))
            {
                MessageWindow.Show(PublisherResources.UnableToAuthenticate + " " + type + " | " + IdentityProvider.GetIdentityControl().IdentityStatus.LoginMessageDetail, @"Zentato Publisher", eMessageType.Information);
            }
            Current.Dispatcher.InvokeShutdown();
        }
    }
}
