// Stands in for the licence server (it always refuses) and for the sign-in services the app sends people to: SITHS (the card app), SAML identity provider, BankID.
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace CareBackend
{
    public static class LicenseAndSignIn
    {
        private static BackendState S => Api.State;

        /// <summary>
        /// The sign-in session with that id and kind (SoftSiths counts as Siths), after letting time act on it:
        /// a pending session times out, and a pending BankID signing is approved after the configured delay.
        /// Call under the state lock.
        /// </summary>
        public static SignInSession Current(string id, string kind)
        {
            SignInSession session = S.SignInSessions.FirstOrDefault(s => s.Id == id && (s.Kind == kind || (kind.EndsWith("Siths") && s.Kind.EndsWith("Siths"))));
            if (session == null || session.Status != "Pending")
            {
                return session;
            }
            double age = (DateTime.UtcNow - session.CreatedAt).TotalSeconds;
            SignInSettings settings = S.Settings.SignIn;
            if (session.Kind == "BankID" && settings.BankIdAutoApproveSeconds > 0 && age >= settings.BankIdAutoApproveSeconds)
            {
                session.Status = "Approved";
            }
            else if (age > settings.SessionTimeoutSeconds)
            {
                session.Status = "Expired";
            }
            return session;
        }

        public static void Map(Routes routes)
        {
            // The licence server: GetSystemConfiguration and anything else it is asked are refused.
            routes.Root.MapMethods("/License/{**path}", new[] { "GET", "POST", "PUT", "PATCH", "DELETE" }, async (HttpContext ctx, string path) =>
            {
                System.Text.Json.JsonElement body = await Api.BodyElement(ctx);
                lock (S.Gate)
                {
                    S.Record(string.Empty, "LicenseRefused", new { Path = path ?? string.Empty, Request = body });
                }
                return Api.Error(403, "LicenseRefused", "The licence server refuses: no licence can be activated for this key.");
            });

            // SITHS: the card reader app the phone opens (RedirectUrl). Signing in there approves the card holder (a resource id or
            // login name, else the default one) and returns to the app's callback, which it sent encoded as a query value.
            routes.Root.MapGet("/SignIn/Siths/{id}", (HttpContext ctx, string id) =>
            {
                lock (S.Gate)
                {
                    SignInSession session = Current(id, "Siths");
                    if (session == null) return Api.NotFound("Unknown SITHS session " + id);
                    if (session.Status != "Pending") return Api.Conflict($"The SITHS session is {session.Status.ToLowerInvariant()}");
                    string resourceId = ctx.Query("resourceId");
                    string loginName = ctx.Query("loginName");
                    if (!string.IsNullOrEmpty(loginName)) resourceId = S.Resources.FirstOrDefault(r => string.Equals(r.LoginName, loginName, StringComparison.OrdinalIgnoreCase))?.Id ?? loginName;
                    if (string.IsNullOrEmpty(resourceId)) resourceId = S.Settings.SignIn.SithsResourceId;
                    if (S.Resource(resourceId) == null) return Api.Invalid("Unknown card holder " + resourceId);
                    session.ResourceId = resourceId;
                    session.Status = "Approved";
                    return Results.Redirect(WebUtility.UrlDecode(session.CallbackUrl));
                }
            });

            // Cancelling in the card app also returns to the app, whose login then finds the session cancelled.
            routes.Root.MapGet("/SignIn/Siths/{id}/Cancel", (string id) =>
            {
                lock (S.Gate)
                {
                    SignInSession session = Current(id, "Siths");
                    IResult cancelled = Cancel(id, "Siths");
                    return session?.Status == "Cancelled" ? Results.Redirect(WebUtility.UrlDecode(session.CallbackUrl)) : cancelled;
                }
            });

            // SAML identity provider: InitiateSamlSsoUrl, with the app's callbackUrl. It signs the user in and sends the browser
            // to the callback with a samlToken added; the token is good for one /Login/Saml.
            routes.Root.MapMethods("/SignIn/Saml", new[] { "GET", "POST" }, async (HttpContext ctx) =>
            {
                string loginName = ctx.Query("loginName");
                if (string.IsNullOrEmpty(loginName) && ctx.Request.HasFormContentType)
                {
                    loginName = (await ctx.Request.ReadFormAsync())["loginName"].FirstOrDefault() ?? string.Empty;
                }
                string callbackUrl = ctx.Query("callbackUrl");
                if (string.IsNullOrEmpty(callbackUrl)) return Api.Invalid("callbackUrl is required");
                lock (S.Gate)
                {
                    Resource resource = string.IsNullOrEmpty(loginName)
                        ? S.Resource(S.Settings.SignIn.SamlResourceId)
                        : S.Resources.FirstOrDefault(r => string.Equals(r.LoginName, loginName, StringComparison.OrdinalIgnoreCase));
                    if (resource == null) return Api.Error(401, "Unauthorized", "The identity provider does not know this user");
                    var assertion = new SignInSession { Id = Secrets.NewToken(), Kind = "Saml", ResourceId = resource.Id, Status = "Approved", CreatedAt = DateTime.UtcNow };
                    S.SignInSessions.Add(assertion);
                    return Results.Redirect($"{callbackUrl}{(callbackUrl.Contains('?') ? "&" : "?")}samlToken={WebUtility.UrlEncode(assertion.Id)}");
                }
            });

            // The user cancels at the identity provider: back to the callback without a token.
            routes.Root.MapMethods("/SignIn/Saml/Cancel", new[] { "GET", "POST" }, (HttpContext ctx) =>
                string.IsNullOrEmpty(ctx.Query("callbackUrl")) ? Api.Invalid("callbackUrl is required") : Results.Redirect(ctx.Query("callbackUrl")));

            // BankID: the signer approves or cancels in the BankID app (also approved after a delay, see SignInSettings).
            routes.Root.MapMethods("/SignIn/BankID/{id}/Approve", new[] { "GET", "POST" }, (string id) =>
            {
                lock (S.Gate)
                {
                    SignInSession session = Current(id, "BankID");
                    if (session == null) return Api.NotFound("Unknown BankID order " + id);
                    if (session.Status != "Pending") return Api.Conflict($"The BankID order is {session.Status.ToLowerInvariant()}");
                    session.Status = "Approved";
                    return Api.Ok(new { session.Id, session.Status });
                }
            });

            routes.Root.MapMethods("/SignIn/BankID/{id}/Cancel", new[] { "GET", "POST" }, (string id) => Cancel(id, "BankID"));
        }

        private static IResult Cancel(string id, string kind)
        {
            lock (S.Gate)
            {
                SignInSession session = Current(id, kind);
                if (session == null) return Api.NotFound($"Unknown {kind} session {id}");
                if (session.Status != "Pending") return Api.Conflict($"The {kind} session is {session.Status.ToLowerInvariant()}");
                session.Status = "Cancelled";
                return Api.Ok(new { session.Id, session.Status });
            }
        }
    }
}
