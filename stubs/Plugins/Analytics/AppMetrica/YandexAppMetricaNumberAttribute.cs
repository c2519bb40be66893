// Stand-in for the Yandex AppMetrica plugin (YandexAppMetricaNumberAttribute): a number attribute of a user profile; not Yandex's code.
public class YandexAppMetricaNumberAttribute {
	private readonly string key;

	public YandexAppMetricaNumberAttribute(string key) {
		this.key = key;
	}

	public YandexAppMetricaUserProfileUpdate WithValue(double value) {
		return new YandexAppMetricaUserProfileUpdate(key, value);
	}
}
