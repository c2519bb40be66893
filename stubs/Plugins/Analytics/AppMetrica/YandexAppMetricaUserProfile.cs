// Stand-in for the Yandex AppMetrica plugin (YandexAppMetricaUserProfile): a user profile that keeps every attribute applied to it; not Yandex's code.
using System.Collections.Generic;
using System.Linq;

public class YandexAppMetricaUserProfile {
	private readonly Dictionary<string, object> attributes = new Dictionary<string, object>();

	public YandexAppMetricaUserProfile Apply(YandexAppMetricaUserProfileUpdate update) {
		attributes[update.key] = update.value;
		return this;
	}

	public override string ToString() {
		return string.Join(", ", attributes.Select(a => a.Key + "=" + a.Value));
	}
}
