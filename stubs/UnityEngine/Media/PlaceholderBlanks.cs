// Stand-in for the scenes and prefabs the repository lacks (internal to this stand-in): the blank assets an engine component on a placeholder object holds, as the game's own components get blank serialized fields; not Unity's code.
namespace UnityEngine {
	internal static class PlaceholderBlanks {
		// True while a component is being made on a placeholder object.
		internal static bool On(Component component) {
			return component.owner != null && component.owner.isPlaceholder;
		}

		internal static T Blank<T>(T asset, string name) where T : Object {
			asset.name = name;
			asset.isPlaceholder = true;
			return asset;
		}
	}
}
