// Stand-in for the devtodev SDK (the active user behind DevToDev.Analytics.ActiveUser): records each change of the user's data; not devtodev's code.
using System.Collections.Generic;

namespace DevToDev {
	public class User {
		internal User() {
		}

		public void SetUserData(Dictionary<string, object> values) {
			Analytics.Record("SetUserData(" + Analytics.Join(values) + ")");
		}

		public void Increment(Dictionary<string, object> values) {
			Analytics.Record("Increment(" + Analytics.Join(values) + ")");
		}
	}
}
