namespace Client.Network.Responses.Lobby
{
    /// <summary>
    /// Reply to change_name: whether the name passed the check or was changed.
    /// </summary>
    public class ChangeNameResponse : Response
    {
        public enum Result
        {
            Ok,
            OkAndChanged,
            BadName,
            ChangeFailed
        }

        public Result result;
    }
}
