using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SharedCore.Helpers
{
    /// <summary>
    /// The platform a device registers its push channel for (sent to the care service as a
    /// number).
    /// </summary>
    public enum Platform
    {
        Android = 0,
        Ios = 1,
        Uwp = 2
    }

    public static class WebParseHelpers
    {
        /// <summary>
        /// The query parameters of the URI, decoded: "?a=1&amp;b=x%20y" gives {a: "1", b: "x y"}. A
        /// parameter without "=" gets an empty value; a repeated name keeps its last value.
        /// </summary>
        public static Dictionary<string, string> DecodeQueryParameters(Uri uri)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            string query = uri?.Query;
            if (string.IsNullOrEmpty(query))
            {
                return parameters;
            }

            foreach (string pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = pair.IndexOf('=');
                string name = separator < 0 ? pair : pair.Substring(0, separator);
                string value = separator < 0 ? string.Empty : pair.Substring(separator + 1);
                parameters[Uri.UnescapeDataString(name.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }

            return parameters;
        }
    }

    /// <summary>
    /// Short waits that let the UI catch up with list changes before the next one.
    /// </summary>
    public static class WorkaroundHelpers
    {
        private const int RENDER_DELAY_MS = 100;
        private const int BUFFER_DELAY_MS = 50;

        /// <summary>
        /// Gives the UI time to draw what changed.
        /// </summary>
        public static Task WaitForRender()
        {
            return Task.Delay(RENDER_DELAY_MS);
        }

        /// <summary>
        /// Gives bound lists time to take in a change before the next one (needed on iOS).
        /// </summary>
        public static Task WaitForiOSBuffer()
        {
            return Task.Delay(BUFFER_DELAY_MS);
        }
    }

    public static class AsyncEventHandlerHelper
    {
        public delegate Task SingleAsyncEventHandler();

        public delegate Task<T> SingleAsyncEventHandler<T>();

        public delegate Task MultiAsyncEventHandler();

        public delegate Task MultiAsyncEventHandler<T>(T argument);

        /// <summary>
        /// Awaits every handler of the event in turn; nothing happens for an event with no handler.
        /// </summary>
        public static async Task InvokeAllAsync(this MultiAsyncEventHandler handler)
        {
            if (handler == null)
            {
                return;
            }

            foreach (MultiAsyncEventHandler single in handler.GetInvocationList())
            {
                await single();
            }
        }

        public static async Task InvokeAllAsync<T>(this MultiAsyncEventHandler<T> handler, T argument)
        {
            if (handler == null)
            {
                return;
            }

            foreach (MultiAsyncEventHandler<T> single in handler.GetInvocationList())
            {
                await single(argument);
            }
        }
    }

    public static class AppTypeHelper
    {
        /// <summary>
        /// Tablet on a tablet, otherwise Phone.
        /// </summary>
        public static Model.AppType GetAppType()
        {
            return Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Tablet ? Model.AppType.Tablet : Model.AppType.Phone;
        }
    }
}
