// Stand-in for the Unity engine (UnityEngine.UI.MaskableGraphic): a graphic a Mask can clip; not Unity's code.
namespace UnityEngine.UI {
	public abstract class MaskableGraphic : Graphic {
	}
}
