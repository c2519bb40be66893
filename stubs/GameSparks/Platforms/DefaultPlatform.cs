// Stand-in for the GameSparks SDK (GameSparks.Platforms.DefaultPlatform): the platform in use, counting connection attempts; not GameSparks' code.
namespace GameSparks.Platforms {
	public class DefaultPlatform : PlatformBase {
		// Attempts made since the connection last came up; the game resets it when it does.
		public static int connectAttempts;
	}
}
