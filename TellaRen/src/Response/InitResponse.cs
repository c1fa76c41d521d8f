/*
 * Declares a response type that adds no members to AbstractResponse.
 */
namespace TellaRen.Response
{
    public class InitResponse : SharedCore.Response.AbstractResponse
    {
    }
}
