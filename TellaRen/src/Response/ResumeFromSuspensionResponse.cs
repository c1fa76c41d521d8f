/*
 * Declares a response type that adds no members to AbstractResponse.
 */
namespace TellaRen.Response
{
    public class ResumeFromSuspensionResponse : SharedCore.Response.AbstractResponse
    {
    }
}
