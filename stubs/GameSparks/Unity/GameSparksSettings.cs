// Stand-in for the GameSparks Unity SDK settings asset (GameSparksSettings), with the project's analytics keys; not GameSparks' code.
// The keys are not in the game's source, so they are blank here; this is not a preview build, so the game's checks stay in force.
public static class GameSparksSettings {
	public static bool PreviewBuild => false;

	public static AnalyticsSettings AnalyticsConfig { get; } = new AnalyticsSettings();

	public class AnalyticsSettings {
		public string AppsFlyerDevKey = "";
		public string DevToDevAppId = "";
		public string DevToDevSecretKey = "";
		public string YandexAppMetricaApiKey = "";
		public bool FirebaseAnalyticsEnabled;
	}
}
