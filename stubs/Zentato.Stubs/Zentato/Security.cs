// Stand-in for the vendor's sign-in library (Zentato.Security). No sign-in service exists here:
// SignIn signs in the user of this machine as an internal user (the staff the publisher is made
// for) and raises OnUserLoggedIn; SignOut marks them signed out and, when asked, raises
// OnUserLoggedOut. Nothing outside this stand-in sets the identity.
using System;
using System.Threading.Tasks;

namespace Zentato.Security.Configurations
{
    public static class SecurityInternalDefaults
    {
        public static string Jwt { get; private set; }

        /// <summary>Only the token matters here: there is no sign-in service to tell the application to.</summary>
        public static void InitializeSecurityProperties(int applicationTypeId, string productId, string jwt)
        {
            Jwt = jwt;
        }
    }
}

namespace Zentato.Security.Providers
{
    using Zentato.Security.Configurations;

    public class IdentityStatus
    {
        public bool LoggedIn { get; set; }
        public bool IsInternalUser { get; set; }
        public string LoginCode { get; set; }
        public string LoginMessageDetail { get; set; }
    }

    public class IdentityControl
    {
        public event EventHandler OnUserLoggedIn;
        public event EventHandler OnUserLoggedOut;

        /// <summary>Null until a sign-in was tried.</summary>
        public IdentityStatus IdentityStatus { get; private set; }

        public Task SignIn()
        {
            IdentityStatus = new IdentityStatus { LoggedIn = true, IsInternalUser = true };
            OnUserLoggedIn?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public Task SignOut(bool raiseEvent)
        {
            if (IdentityStatus != null)
                IdentityStatus.LoggedIn = false;
            if (raiseEvent)
                OnUserLoggedOut?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }
    }

    public static class IdentityProvider
    {
        private static IdentityControl _control = new IdentityControl();

        public static void ResetControl() => _control = new IdentityControl();

        public static IdentityControl GetIdentityControl() => _control;
    }

    public static class AuthHeaderProvider
    {
        /// <summary>"Bearer token" for the token the start received, else empty.</summary>
        public static string GetAuthHeader()
        {
            return string.IsNullOrEmpty(SecurityInternalDefaults.Jwt) ? string.Empty : "Bearer " + SecurityInternalDefaults.Jwt;
        }
    }
}
