/*
 * Holds process-wide static state: one census session shared by all requests and replaced only
 * when a different user name asks for it, the directory credentials, and the auth flow metadata. A
 * warning helper writes to standard error.
 */
using Google.Apis.Auth.OAuth2.Mvc;
using MqCenCore;

namespace ServiceCensusCore
{
    public static class SessionResources
    {
        public static MqCensusSessionCore CensusSession { get; set; }
        public static GSuiteSettings GSuiteCredentials { get; set; }

        public static MqCensusSessionCore GetTrustedSession(string userName)
        {
            if (CensusSession == null || CensusSession.UserName != userName)
            {
                CensusSession = new MqCensusSessionCore(userName);
            }
            return CensusSession;
        }
    }

    public static class AuthResources
    {
        public static FlowMetadata AppFlowMetadata { get; set; }
    }
}

namespace MqUtilsNET
{
    public static class MqEventLog
    {
        public static void LogWarning(string message)
        {
            System.Console.Error.WriteLine("Warning: " + message);
        }
    }
}
