/*
 * Response to a link-account request. Result gives one of four outcomes, and the other fields
 * carry the existing account's name, level, user id, login and password.
 */
using Client.Network;
using Client.Game;

namespace Client.Network.Responses.Lobby
{
    public class LinkAccountResponse : Response
    {
        public enum Result
        {
            OtherAccountNotReplaced,
            LinkedToCurrentAccount,
            AlreadyLinkedToCurrentAccount,
            ReturnedOtherAccount
        }

        public Result result;
        public string existsAccountName;
        public int existsAccountLevel;
        public string userId;
        public string login;
        public string password;
    }
}
