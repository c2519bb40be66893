// Stand-in for the devtodev SDK (DevToDev.LocationEventParams): the parameters of a progression event; not devtodev's code.
using System.Collections.Generic;
using System.Linq;

namespace DevToDev {
	public class LocationEventParams {
		private int difficulty;
		private Dictionary<string, int> earned = new Dictionary<string, int>();
		private bool successfulCompletion;

		public void SetDifficulty(int difficulty) {
			this.difficulty = difficulty;
		}

		public void SetEarned(Dictionary<string, int> earned) {
			this.earned = earned;
		}

		public void SetSuccessfulCompletion(bool successfulCompletion) {
			this.successfulCompletion = successfulCompletion;
		}

		public override string ToString() {
			return "difficulty=" + difficulty + ", success=" + successfulCompletion + ", earned=[" + string.Join(", ", earned.Select(e => e.Key + "=" + e.Value)) + "]";
		}
	}
}
