/*
 * Three choices for account linking, passed to the VK and Google Play link requests.
 */
namespace Client.Network.Lobby {
    public enum LinkAccountMode {
        DontReplaceOther,
        ReplaceOther,
        UseOther
    }
}
