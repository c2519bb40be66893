// Stand-in for the Firebase SDK (Firebase.DependencyStatus): whether Firebase can run; not Google's code.
namespace Firebase {
	public enum DependencyStatus {
		Available,
		UnavailableOther
	}
}
