// Stands in for the maker's licence/activation library POPsMiddleEast_Certify (its cloud licence server).
// There is no licence server here, so it always refuses: no product key, the unlicensed Demo status,
// no internet, no SignalR endpoint, no registered branch. Nothing here can be set to pass a check.
using System.Net;
using POPsAuthService.Models;

namespace POPsMiddleEast_Certify.Helper
{
    public enum KeyStatus { Demo, UncertifiedDemo, TEMP, INTRO, Wholesale }

    /// <summary>This terminal's activation: never activated.</summary>
    public class ActivationInfo
    {
        public string Product_Key => null;
        public KeyStatus Type => KeyStatus.Demo;
    }

    public static class ActiviationHelper
    {
        public static ActivationInfo GetInfo() => new ActivationInfo();
        public static bool IsInternetConnected() => false;
    }

    /// <summary>Answer of a licence-server check: never passed.</summary>
    public class RestResult
    {
        public bool Pass => false;
    }

    public static class REST_Helper
    {
        public static IPEndPoint GetSignalREndPoint() => null;
        public static RestResult IsbBranchExists(POPsData data) => new RestResult();
    }
}
