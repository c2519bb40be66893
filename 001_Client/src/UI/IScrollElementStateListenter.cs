/*
 * Callback for a scroll element becoming active, given its SkillImage.
 */
using UnityEngine;

namespace Client.UI {
    public interface IScrollElementStateListenter {
        void OnElementActive(SkillImage image);
    }
}
