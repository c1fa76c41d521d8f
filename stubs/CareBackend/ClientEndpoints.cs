// Stands in for the care backend: organizations, clients, resources, groups, permissions and client messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace CareBackend
{
    /// <summary>
    /// Serves organizations, clients, resources, groups, permissions, role types and client
    /// messages from the shared in-memory state on session routes registered by Map, with every
    /// handler taking the state's Gate lock before it reads or changes anything. The routes that
    /// list clients, resources, groups and messages narrow them through Scope: the calling phone's
    /// organizations where the logged-in resource has a role, cut to any organizationId parameters.
    /// Visible admits a client only when one of its organizations is in that scope, so the message
    /// routes answer a client outside it as unknown. A message is created under a caller-chosen id
    /// that must be new, after all validation failures are collected into one answer; marking it
    /// read adds a resource at most once, and deleting removes it by id.
    /// </summary>
    public static class ClientEndpoints
    {
        class CreateClientMessage
        {
            public string ResourceId { get; set; } = string.Empty;
            public string ClientId { get; set; } = string.Empty;
            public string WrittenAt { get; set; } = string.Empty;
            public string Text { get; set; } = string.Empty;
        }

        class ReadBy
        {
            public string ResourceId { get; set; } = string.Empty;
        }

        /// <summary>
        /// The organizations a call may see: those of the phone where the logged-in resource has a role,
        /// narrowed to the organizationId parameters when there are any.
        /// </summary>
        public static List<string> Scope(HttpContext ctx)
        {
            Caller caller = ctx.Caller();
            List<string> allowed = caller.Device.OrganizationIds.Where(o => Api.State.ResourceInOrganization(caller.Resource, o)).ToList();
            List<string> requested = ctx.Organizations();
            return requested.Count == 0 ? allowed : allowed.Intersect(requested).ToList();
        }

        /// <summary>A client the call may see: one of the scope's organizations holds it.</summary>
        public static bool Visible(Client client, List<string> scope) => client != null && client.OrganizationIds.Intersect(scope).Any();

        public static int Number(string id) => int.TryParse(id, out int n) ? n : 0;

        public static object ClientJson(Client c) => new
        {
            c.Id,
            c.ClientNumber,
            c.FirstName,
            c.LastName,
            c.NationalIdNumber,
            c.ExternalId,
            c.SyncId,
            c.QRCode,
            c.ConfidentialityFlagged,
            c.Addresses,
            c.PhoneNumbers,
            c.Comments,
            Associations = c.OrganizationIds.Select(o => new { OrganizationId = Number(o) }),
        };

        private static object MessageJson(ClientMessage m) => new
        {
            m.InternalId,
            m.ClientId,
            m.ResourceId,
            m.Text,
            m.WrittenAt,
            ReadBy = m.ReadBy.Select(r => new { ResourceId = r }),
        };

        public static void Map(Routes routes)
        {
            BackendState S() => Api.State;

            routes.Session.MapGet("/Organizations", (HttpContext ctx) =>
            {
                Caller caller = ctx.Caller();
                string deviceId = ctx.Query("deviceId");
                lock (S().Gate)
                {
                    if (S().Devices.All(d => d.Id != deviceId))
                    {
                        return Api.NotFound("Unknown device " + deviceId);
                    }
                    if (deviceId != caller.Device.Id)
                    {
                        return Api.Unauthorized("The App-Token does not belong to device " + deviceId);
                    }
                    return Api.Ok(new
                    {
                        Organizations = S().Organizations.Where(o => caller.Device.OrganizationIds.Contains(o.Id)).Select(o => new { o.Id, o.Name }),
                    });
                }
            });

            routes.Session.MapGet("/Clients", (HttpContext ctx) =>
            {
                lock (S().Gate)
                {
                    List<string> scope = Scope(ctx);
                    return Api.Ok(new { Clients = S().Clients.Where(c => Visible(c, scope)).Select(ClientJson) });
                }
            });

            routes.Session.MapGet("/Resources", (HttpContext ctx) =>
            {
                lock (S().Gate)
                {
                    List<string> scope = Scope(ctx);
                    return Api.Ok(new
                    {
                        Resources = S().Resources.Where(r => r.OrganizationRoles.Any(o => scope.Contains(o.OrganizationId))).Select(r => new
                        {
                            r.Id,
                            r.FirstName,
                            r.LastName,
                            r.NationalIdNumber,
                            r.LoginName,
                            Password = new { r.Password.Mode, r.Password.Value, r.Password.Salt },
                            r.AssistanceSigningMethod,
                            OrganizationRoles = r.OrganizationRoles.Where(o => scope.Contains(o.OrganizationId)).Select(o => new { o.OrganizationId, o.RoleTypeId }),
                        }),
                    });
                }
            });

            routes.Session.MapGet("/Resources/Restricted", (HttpContext ctx) =>
            {
                lock (S().Gate)
                {
                    List<string> scope = Scope(ctx);
                    return Api.Ok(new
                    {
                        Organizations = scope.Select(o => new
                        {
                            Id = o,
                            Resources = S().Resources.Where(r => r.RestrictedClientIds.ContainsKey(o)).Select(r => new
                            {
                                Id = r.Id,
                                Clients = r.RestrictedClientIds[o].Select(c => new { Id = c }),
                            }),
                        }),
                    });
                }
            });

            routes.Session.MapGet("/Groups", (HttpContext ctx) =>
            {
                lock (S().Gate)
                {
                    List<string> scope = Scope(ctx);
                    return Api.Ok(new { Groups = S().Groups.Where(g => scope.Contains(g.OrganizationId)) });
                }
            });

            routes.Session.MapGet("/Permissions", () =>
            {
                lock (S().Gate)
                {
                    return Api.Ok(new { Permissions = S().Permissions.Select(p => new { Value = p }) });
                }
            });

            routes.Session.MapGet("/RoleTypes", () =>
            {
                lock (S().Gate)
                {
                    return Api.Ok(new { RoleTypes = S().RoleTypes.Select(r => new { r.Id, r.Name, Permissions = r.Permissions.Select(p => new { Value = p }) }) });
                }
            });

            routes.Session.MapGet("/ClientMessages", (HttpContext ctx) =>
            {
                string clientId = ctx.Query("clientId");
                lock (S().Gate)
                {
                    List<string> scope = Scope(ctx);
                    IEnumerable<ClientMessage> messages;
                    if (!string.IsNullOrEmpty(clientId))
                    {
                        Client client = S().Client(clientId);
                        if (!Visible(client, scope))
                        {
                            return Api.NotFound("Unknown client " + clientId);
                        }
                        messages = S().ClientMessages.Where(m => m.ClientId == clientId);
                    }
                    else
                    {
                        var clients = S().Clients.Where(c => Visible(c, scope)).Select(c => c.Id).ToHashSet();
                        messages = S().ClientMessages.Where(m => clients.Contains(m.ClientId));
                    }
                    return Api.Ok(new { ClientMessages = messages.OrderBy(m => m.WrittenAt).Select(MessageJson) });
                }
            });

            routes.Session.MapPost("/ClientMessages/{id}/Create", async (HttpContext ctx, string id) =>
            {
                CreateClientMessage request = await Api.Body<CreateClientMessage>(ctx);
                Caller caller = ctx.Caller();
                lock (S().Gate)
                {
                    if (S().ClientMessages.Any(m => m.InternalId == id))
                    {
                        return Api.Conflict("A client message with id " + id + " already exists");
                    }
                    var failures = new List<string>();
                    Client client = S().Client(request.ClientId);
                    DateTime? writtenAt = Times.Parse(request.WrittenAt);
                    if (!Visible(client, Scope(ctx))) failures.Add("Unknown client " + request.ClientId);
                    if (request.ResourceId != caller.Resource.Id) failures.Add("A message is written by the logged-in resource");
                    if (string.IsNullOrWhiteSpace(request.Text)) failures.Add("The message has no text");
                    if (writtenAt == null) failures.Add("WrittenAt is not a time");
                    if (failures.Count > 0) return Api.Invalid(failures.ToArray());
                    var message = new ClientMessage { InternalId = id, ClientId = client.Id, ResourceId = caller.Resource.Id, Text = request.Text, WrittenAt = writtenAt.Value };
                    S().ClientMessages.Add(message);
                    return Api.Ok(MessageJson(message));
                }
            });

            routes.Session.MapPut("/ClientMessages/{id}/Read", async (HttpContext ctx, string id) =>
            {
                ReadBy request = await Api.Body<ReadBy>(ctx);
                lock (S().Gate)
                {
                    ClientMessage message = S().ClientMessages.FirstOrDefault(m => m.InternalId == id);
                    if (message == null)
                    {
                        return Api.NotFound("Unknown client message " + id);
                    }
                    if (S().Resource(request.ResourceId) == null)
                    {
                        return Api.Invalid("Unknown resource " + request.ResourceId);
                    }
                    if (!message.ReadBy.Contains(request.ResourceId))
                    {
                        message.ReadBy.Add(request.ResourceId);
                    }
                    return Api.Ok(MessageJson(message));
                }
            });

            routes.Session.MapDelete("/ClientMessages/{id}", (HttpContext ctx, string id) =>
            {
                lock (S().Gate)
                {
                    ClientMessage message = S().ClientMessages.FirstOrDefault(m => m.InternalId == id);
                    if (message == null)
                    {
                        return Api.NotFound("Unknown client message " + id);
                    }
                    S().ClientMessages.Remove(message);
                    return Api.Ok(new { Deleted = id });
                }
            });
        }
    }
}
