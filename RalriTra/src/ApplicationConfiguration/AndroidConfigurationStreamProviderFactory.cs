using System;
using System.IO;
using Android.Content;
using SharedCore.ApplicationConfiguration;
using SharedCore.Logging;

namespace RalriTra.ApplicationConfiguration
{
    /// <summary>
    /// Opens the app configuration that ships in the app's Android assets folder. The context is
    /// asked for each time, so a recreated activity is used instead of the one that made the factory.
    /// </summary>
    public class AndroidConfigurationStreamProviderFactory : IConfigurationStreamProviderFactory
    {
        private const string DEBUG_TAG = nameof(AndroidConfigurationStreamProviderFactory);

        /// <summary>
        /// The name of the configuration file in the assets folder.
        /// </summary>
        public const string CONFIGURATION_ASSET = "appconfig.json";

        private readonly Func<Context> contextProvider;

        public AndroidConfigurationStreamProviderFactory(Func<Context> contextProvider)
        {
            this.contextProvider = contextProvider;
        }

        /// <summary>
        /// The configuration asset, or null when the app ships none (the defaults are used then).
        /// </summary>
        public Stream OpenConfigurationStream()
        {
            Context context = this.contextProvider?.Invoke() ?? Android.App.Application.Context;
            try
            {
                return context.Assets.Open(CONFIGURATION_ASSET);
            }
            catch (Java.IO.FileNotFoundException)
            {
                Logger.Warn(DEBUG_TAG, $"No {CONFIGURATION_ASSET} in the app's assets");
                return null;
            }
        }
    }
}
