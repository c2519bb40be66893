// Stand-in for the GameSparks SDK (GameSparks.Core.GSRequestData): a GSData that requests are built from; not GameSparks' code.
using System.Collections.Generic;

namespace GameSparks.Core {
	public class GSRequestData : GSData {
		public GSRequestData() {
		}

		public GSRequestData(IDictionary<string, object> data) : base(data) {
		}

		public GSRequestData AddString(string name, string value) {
			Set(name, value);
			return this;
		}

		public GSRequestData AddNumber(string name, double value) {
			Set(name, value);
			return this;
		}

		public GSRequestData AddBoolean(string name, bool value) {
			Set(name, value);
			return this;
		}
	}
}
