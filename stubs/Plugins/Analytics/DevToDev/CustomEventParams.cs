// Stand-in for the devtodev SDK (DevToDev.CustomEventParams): the parameters of a custom event; not devtodev's code.
using System.Collections.Generic;

namespace DevToDev {
	public class CustomEventParams {
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public void AddParam(string key, int value) {
			values[key] = value;
		}

		public void AddParam(string key, long value) {
			values[key] = value;
		}

		public void AddParam(string key, double value) {
			values[key] = value;
		}

		public void AddParam(string key, string value) {
			values[key] = value;
		}

		public override string ToString() {
			return Analytics.Join(values);
		}
	}
}
