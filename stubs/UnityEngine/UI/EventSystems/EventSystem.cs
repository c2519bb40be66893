// Stand-in for the Unity engine (UnityEngine.EventSystems.EventSystem): the current event system, which a pointer event is made for; not Unity's code.
namespace UnityEngine.EventSystems {
	public class EventSystem : UIBehaviour {
		public static EventSystem current { get; set; }
	}
}
