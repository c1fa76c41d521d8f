/*
 * Declares a sealed response that adds a single Success flag to AbstractResponse.
 */
using SharedCore.Response;

namespace TellaRen.Response
{
    public sealed class OpenFenrarenMcssResponse : AbstractResponse
    {
        public bool Success { get; set; }
    }
}
