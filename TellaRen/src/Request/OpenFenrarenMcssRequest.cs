/*
 * Opens the Fenraren MCSS app through a deep link for a given id and provider. The precondition
 * check requires Fenraren signing permission. ProcessRequest maps the provider to its query value
 * and builds the link from the configured domain. It then delegates to an OpenAppRequest and
 * reports whether the URL opened.
 */
namespace TellaRen.Request
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using SharedCore.Exceptions;
    using SharedCore.Logging;
    using SharedCore.Request;
    using DalviDex.AssistedLiving.Request;
    using TellaRen.Response;

    public sealed class OpenFenrarenMcssRequest : AbstractLoggedInRequest<OpenFenrarenMcssResponse, RenritoPhoneCoreApi>
    {
        private const string DEBUG_TAG = nameof(OpenFenrarenMcssRequest);
        private readonly string id;
        private readonly FenrarenProvider provider;
        /// <summary>
        /// Gives each supported provider its query-string value. A provider that is not in this map
        /// yields null and is rejected.
        /// </summary>
        private readonly Dictionary<FenrarenProvider, string> providers = new Dictionary<FenrarenProvider, string>
        {
            { FenrarenProvider.RenritoHomeCare, "renritohomecare" },
            { FenrarenProvider.RenritoPI, "renritopi" }
        };

        /// <summary>
        /// When true, the link targets the patient settings page instead of the plain patient page.
        /// </summary>
        public bool ConfigureClientConnection { get; set; }

        public OpenFenrarenMcssRequest(string id, FenrarenProvider provider)
        {
            this.id = id;
            this.provider = provider;
        }

        protected override async Task VerifyPreconditions()
        {
            await base.VerifyPreconditions();

            if (!this.Core.AssistedLivingManager.Authorization.Permissions.EnableFenrarenSigning)
            {
                throw new SharedCoreException(SharedCoreErrorCode.FenrarenUserConfigureModeNotEnabled);
            }
        }

        protected override async Task<OpenFenrarenMcssResponse> ProcessRequest()
        {
            // GetValueOrDefault returns null for an unmapped provider, so the check below catches
            // it.
            var providerString = this.providers.GetValueOrDefault(this.provider);

            if (string.IsNullOrWhiteSpace(this.id) || string.IsNullOrWhiteSpace(providerString))
            {
                Logger.Warn(DEBUG_TAG, "Missing id or provider name");
                throw new SharedCoreException(SharedCoreErrorCode.MissingFenrarenIdOrProvider);
            }

            Logger.Info(DEBUG_TAG, $"Trying to open Fenraren MCSS. Handle client connection: {this.ConfigureClientConnection}");

            var domain = this.Core.Configuration.DigitalKey.Fenraren.FenrarenDomain;

            // The domain is joined to the path with no separator, so it must end with its own.
            // Example: with domain D, id "42", provider RenritoPI and ConfigureClientConnection
            // true, the link is "Dpatient/settings?id=42&provider=renritopi".
            string appLink = $"{domain}patient{(this.ConfigureClientConnection ? "/settings" : string.Empty)}?id={this.id}&provider={providerString}";

            OpenAppRequest request = new OpenAppRequest(appLink)
            {
                Token = this.Token,
                DeepLinkOnly = true,
                ExecutingCore = this.Core
            };

            var result = await request.Process();

            return new OpenFenrarenMcssResponse
            {
                Success = result.URLOpenedSuccessfully
            };
        }
    }
}
