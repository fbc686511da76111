/*
 * Declares one string-returning extern that is resolved from the player under __Internal.
 */
using System.Runtime.InteropServices;

namespace HybridWebSocket
{
    public class WebGLSearchArguments
    {
        [DllImport("__Internal")]
        public static extern string location_getSearch();
    }
}
