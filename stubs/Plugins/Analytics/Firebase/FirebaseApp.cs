// Stand-in for the Firebase SDK (Firebase.FirebaseApp): the dependency check, which finds everything available; not Google's code.
using System.Threading.Tasks;

namespace Firebase {
	public class FirebaseApp {
		public static Task<DependencyStatus> CheckAndFixDependenciesAsync() {
			return Task.FromResult(DependencyStatus.Available);
		}
	}
}
