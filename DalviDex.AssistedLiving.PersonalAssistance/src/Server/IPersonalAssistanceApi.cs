/*
 * Declares the server calls for personal assistance timesheets: to-do and done lists, items by
 * client and month, and get, create, edit, delete and signing operations by internal id. Each
 * returns the raw HTTP response, so callers check status and parse the body themselves. The write
 * and sign calls take a prepared JSON body as a string.
 */
using System.Net.Http;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Server;

namespace DalviDex.AssistedLiving.PersonalAssistance.Server
{
    public interface IPersonalAssistanceApi : ICommonAssistedLivingApi
    {
        Task<HttpResponseMessage> GetTimesheetTodo(string resourceId);
        Task<HttpResponseMessage> GetTimesheetDone(string resourceId);
        Task<HttpResponseMessage> GetAssistanceTimesheetsItems(string resourceId, string clientId, int year, int month);
        Task<HttpResponseMessage> GetAssistanceTimesheet(string internalId);
        Task<HttpResponseMessage> EditAssistanceTimesheet(string internalId, string jsonRequest);
        Task<HttpResponseMessage> CreateAssistanceTimesheet(string internalId, string jsonRequest);
        Task<HttpResponseMessage> DeleteAssistanceTimesheet(string internalId);
        Task<HttpResponseMessage> SignAssistanceTimesheetBasic(string internalId, string jsonRequest);
        Task<HttpResponseMessage> SignAssistanceTimesheetMobiltBankId(string internalId, string jsonRequest);
        Task<HttpResponseMessage> SignAssistanceTimesheetStatus(string internalId, string jsonRequest);
    }
}
