// Stands in for the care backend: communication — online phones and colleagues, administration (resource) messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace CareBackend
{
    public static class MessageEndpoints
    {
        class ReadByRecipient
        {
            public string RecipientId { get; set; } = string.Empty;
        }

        private static bool SentTo(ResourceMessage message, string resourceId) => message.SentTo.Count == 0 || message.SentTo.Contains(resourceId);

        private static object MessageJson(ResourceMessage m, BackendState state) => new
        {
            m.Id,
            m.Text,
            Signature = new { m.SignedName, m.RoleTypeName, OrganizationName = state.Organization(m.OrganizationId)?.Name ?? string.Empty },
            m.WrittenAt,
            m.VisibleTo,
            m.LastChangedAt,
            // A message to the whole organization names each of its resources: the app lists only the messages sent to its user.
            SentTo = (m.SentTo.Count > 0 ? m.SentTo : state.Resources.Where(r => r.OrganizationRoles.Any(o => o.OrganizationId == m.OrganizationId)).Select(r => r.Id)).Select(r => new { RecipientId = r }),
            ReadBy = m.ReadBy.Select(r => new { RecipientId = r }),
        };

        public static void Map(Routes routes)
        {
            BackendState S() => Api.State;

            // For tests and the host: the office writes a message (to SentTo, or to the whole organization); the phone learns of it by a push.
            routes.Root.MapPost("/Admin/ResourceMessages", async (HttpContext ctx) =>
            {
                ResourceMessage written = await Api.Body<ResourceMessage>(ctx);
                lock (S().Gate)
                {
                    if (S().Organization(written.OrganizationId) == null)
                    {
                        return Api.Invalid("Unknown organization " + written.OrganizationId);
                    }
                    written.Id = (S().ResourceMessages.Select(m => long.TryParse(m.Id, out long id) ? id : 0).DefaultIfEmpty(9000).Max() + 1).ToString();
                    written.WrittenAt = written.LastChangedAt = DateTime.UtcNow;
                    written.VisibleTo = written.VisibleTo > written.WrittenAt ? written.VisibleTo : written.WrittenAt.AddDays(1);
                    written.ReadBy.Clear();
                    S().ResourceMessages.Add(written);
                    return Api.Ok(MessageJson(written, S()));
                }
            });

            // Phones of these organizations that someone is logged in on right now.
            routes.Session.MapGet("/Devices", (HttpContext ctx) =>
            {
                DateTime now = DateTime.UtcNow;
                lock (S().Gate)
                {
                    List<string> scope = ClientEndpoints.Scope(ctx);
                    var online = S().Sessions.Where(s => s.EndedAt == null && s.ExpiresAt > now).Select(s => s.DeviceId).ToHashSet();
                    return Api.Ok(new
                    {
                        Devices = S().Devices.Where(d => online.Contains(d.Id) && d.OrganizationIds.Intersect(scope).Any()).Select(d => new { d.Id, d.Name, d.PhoneNumber }),
                    });
                }
            });

            routes.Session.MapGet("/Devices/{id}", (HttpContext ctx, string id) =>
            {
                lock (S().Gate)
                {
                    List<string> scope = ClientEndpoints.Scope(ctx);
                    Device device = S().Devices.FirstOrDefault(d => d.Id == id && d.OrganizationIds.Intersect(scope).Any());
                    return device == null ? Api.NotFound("Unknown device " + id) : Api.Ok(new { device.Id, device.Name, device.PhoneNumber });
                }
            });

            routes.Session.MapGet("/Resources/Online", (HttpContext ctx) =>
            {
                DateTime now = DateTime.UtcNow;
                lock (S().Gate)
                {
                    List<string> scope = ClientEndpoints.Scope(ctx);
                    var online = S().Sessions
                        .Where(s => s.EndedAt == null && s.ExpiresAt > now)
                        .Select(s => new { Session = s, Resource = S().Resource(s.ResourceId), Device = S().Devices.FirstOrDefault(d => d.Id == s.DeviceId) })
                        .Where(x => x.Resource != null && x.Device != null && x.Resource.OrganizationRoles.Any(o => scope.Contains(o.OrganizationId)));
                    return Api.Ok(new { OnlineResources = online.Select(x => new { App = x.Device.AppType, DeviceId = x.Device.Id, ResourceId = x.Resource.Id }) });
                }
            });

            routes.Session.MapGet("/ResourceMessages", (HttpContext ctx) =>
            {
                string sinceText = ctx.Query("since");
                DateTime? since = Times.Parse(sinceText);
                if (!string.IsNullOrWhiteSpace(sinceText) && since == null)
                {
                    return Api.Invalid("since is not a time");
                }
                Caller caller = ctx.Caller();
                lock (S().Gate)
                {
                    List<string> scope = ClientEndpoints.Scope(ctx);
                    var messages = S().ResourceMessages
                        .Where(m => scope.Contains(m.OrganizationId) && SentTo(m, caller.Resource.Id) && (since == null || m.LastChangedAt > since.Value))
                        .OrderBy(m => m.WrittenAt);
                    return Api.Ok(new { ResourceMessages = messages.Select(m => MessageJson(m, S())) });
                }
            });

            routes.Session.MapPut("/ResourceMessages/{id}/Read", async (HttpContext ctx, string id) =>
            {
                ReadByRecipient request = await Api.Body<ReadByRecipient>(ctx);
                lock (S().Gate)
                {
                    ResourceMessage message = S().ResourceMessages.FirstOrDefault(m => m.Id == id);
                    if (message == null)
                    {
                        return Api.NotFound("Unknown resource message " + id);
                    }
                    if (S().Resource(request.RecipientId) == null)
                    {
                        return Api.Invalid("Unknown recipient " + request.RecipientId);
                    }
                    if (!SentTo(message, request.RecipientId))
                    {
                        return Api.Invalid($"The message was not sent to {request.RecipientId}");
                    }
                    if (!message.ReadBy.Contains(request.RecipientId))
                    {
                        message.ReadBy.Add(request.RecipientId);
                        message.LastChangedAt = DateTime.UtcNow;
                    }
                    return Api.Ok(MessageJson(message, S()));
                }
            });
        }
    }
}
