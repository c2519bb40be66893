// Stand-in for the Unity engine (UnityEngine.Events.UnityAction): the listener delegate; not Unity's code.
namespace UnityEngine.Events {
	public delegate void UnityAction();
}
