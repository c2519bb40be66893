/*
 * Receives drag start, move and stop, each with a Vector2 position and the dragged Skill.
 */
using Client.Network.Lobby.Skills;
using UnityEngine;

namespace Client.UI {
    public interface ISkillImageDragProvider {
        void OnImageDragStart(Vector2 pos, Skill skill);
        void OnImageDrag(Vector2 pos, Skill skill);
        void OnImageDragStop(Vector2 pos, Skill skill);
    }
}
