// Stand-in for the Unity engine (UnityEngine.UI.GraphicRaycaster): the canvas's input raycaster, switched on and off by the game; not Unity's code.
namespace UnityEngine.UI {
	public class GraphicRaycaster : MonoBehaviour {
	}
}
