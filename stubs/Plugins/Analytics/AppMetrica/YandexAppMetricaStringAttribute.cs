// Stand-in for the Yandex AppMetrica plugin (YandexAppMetricaStringAttribute): a string attribute of a user profile; not Yandex's code.
public class YandexAppMetricaStringAttribute {
	private readonly string key;

	public YandexAppMetricaStringAttribute(string key) {
		this.key = key;
	}

	public YandexAppMetricaUserProfileUpdate WithValue(string value) {
		return new YandexAppMetricaUserProfileUpdate(key, value);
	}
}
