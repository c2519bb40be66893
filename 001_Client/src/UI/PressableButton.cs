using UnityEngine.UI;

namespace Client.UI
{
    /// <summary>
    /// The button of a pressable list entry; a click raises onClick.
    /// </summary>
    public class PressableButton : Button
    {
    }
}
