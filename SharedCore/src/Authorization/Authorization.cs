using System;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.Time;

namespace SharedCore.Authorization
{
    public class AuthorizationChangedEventArgs : EventArgs
    {
        public AuthorizationChangedEventArgs(bool isAuthorized)
        {
            IsAuthorized = isAuthorized;
        }

        public bool IsAuthorized { get; }
    }

    public delegate Task AuthorizationChangedHandler(AuthorizationChangedEventArgs e);

    public interface IAbstractAuthorization
    {
        bool IsAuthorized { get; }

        /// <summary>
        /// When (UTC) the current authorization began.
        /// </summary>
        DateTime AuthorizedAt { get; }

        event AuthorizationChangedHandler AuthorizationChanged;
    }

    /// <summary>
    /// Whether a user is signed in to a module, since when and until when. Every change is told
    /// to the AuthorizationChanged listeners, one after another.
    /// </summary>
    public abstract class AbstractAuthorization : IAbstractAuthorization
    {
        private bool authorized;
        private DateTime authorizedUntil = DateTime.MinValue;

        public event AuthorizationChangedHandler AuthorizationChanged;

        /// <summary>
        /// True between Authorize and Unauthorize, and only up to the time Authorize was given.
        /// </summary>
        public bool IsAuthorized => authorized && TimeManager.GetTimeUTC() < authorizedUntil;

        public DateTime AuthorizedAt { get; private set; } = DateTime.MinValue;

        /// <summary>
        /// Authorizes with no end time.
        /// </summary>
        protected Task Authorize()
        {
            return Authorize(DateTime.MaxValue);
        }

        /// <summary>
        /// Authorizes until validUntil (UTC; DateTime.MaxValue for no end).
        /// </summary>
        protected async Task Authorize(DateTime validUntil)
        {
            authorized = true;
            authorizedUntil = validUntil;
            AuthorizedAt = TimeManager.GetTimeUTC();
            Logger.Debug(GetType().Name, "Authorized");
            await RaiseAuthorizationChanged(true);
        }

        protected async Task Unauthorize()
        {
            authorized = false;
            authorizedUntil = DateTime.MinValue;
            Logger.Debug(GetType().Name, "Unauthorized");
            await RaiseAuthorizationChanged(false);
        }

        private async Task RaiseAuthorizationChanged(bool isAuthorized)
        {
            AuthorizationChangedHandler handlers = AuthorizationChanged;
            if (handlers == null)
            {
                return;
            }

            AuthorizationChangedEventArgs e = new AuthorizationChangedEventArgs(isAuthorized);
            foreach (AuthorizationChangedHandler handler in handlers.GetInvocationList())
            {
                await handler(e);
            }
        }
    }
}
