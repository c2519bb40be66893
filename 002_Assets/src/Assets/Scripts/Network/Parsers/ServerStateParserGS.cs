using System;
using Client.Network.Lobby;
using GameSparks.Core;

namespace Assets.Scripts.Network.Parsers
{
    /// <summary>
    /// Reads the server version and stack status the server answers the version check with.
    /// </summary>
    static class ServerStateParserGS
    {
        private const string serverVersionKey = "serverVersion";
        private const string stackStatusKey = "stackStatus";

        /// <summary>
        /// A reply without the fields (or without errors) gives a null version and Normal, so the
        /// menu waits for the version; a status name the client doesn't know reads as Crash.
        /// </summary>
        public static void Parse(GSData data, out string serverVersion, out StackStatus stackStatus)
        {
            serverVersion = data?.GetString(serverVersionKey);
            string status = data?.GetString(stackStatusKey);
            if (status == null)
                stackStatus = StackStatus.Normal;
            else if (!Enum.TryParse(status, out stackStatus))
                stackStatus = StackStatus.Crash;
        }
    }
}
