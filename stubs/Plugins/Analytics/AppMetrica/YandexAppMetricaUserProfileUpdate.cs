// Stand-in for the Yandex AppMetrica plugin (YandexAppMetricaUserProfileUpdate): one attribute value to apply to a profile; not Yandex's code.
public class YandexAppMetricaUserProfileUpdate {
	internal readonly string key;
	internal readonly object value;

	internal YandexAppMetricaUserProfileUpdate(string key, object value) {
		this.key = key;
		this.value = value;
	}
}
