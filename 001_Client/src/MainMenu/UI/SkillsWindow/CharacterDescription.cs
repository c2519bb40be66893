/*
 * Shows a character's name, description and three stats in five text fields found by child name.
 * Init only writes text and can be called again for another character.
 */
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.SkillsWindow
{
    class CharacterDescription
    {
        private ITextMeshProUGUIAdapter name;
        private ITextMeshProUGUIAdapter descr;

        private ITextMeshProUGUIAdapter healthPoints;
        private ITextMeshProUGUIAdapter armorPoints;
        private ITextMeshProUGUIAdapter moveSpeed;

        public CharacterDescription(Transform transform)
        {
            name = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Name");
            descr = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Description");
            healthPoints = transform.FindChildComponent<ITextMeshProUGUIAdapter>("HP");
            armorPoints = transform.FindChildComponent<ITextMeshProUGUIAdapter>("AP");
            moveSpeed = transform.FindChildComponent<ITextMeshProUGUIAdapter>("MS");
        }

        public void Init(string name, string description, int maxHealth, int startArmor, float movementSpeed)
        {
            this.name.Text = name;
            descr.Text = description;
            healthPoints.Text = maxHealth.ToString();
            armorPoints.Text = startArmor.ToString();
            // Speed is rounded to two decimals before formatting, e.g. 5.4567 shows as 5.46 and
            // 3.5 as 3.5, using the current culture.
            moveSpeed.Text = System.Math.Round(movementSpeed, 2).ToString();
        }
    }
}
