/*
 * Combinable recipe category flags; for example, Base with Skill gives 66, and no member is 0.
 */
using System;

namespace Client.Lobby.CraftSystem
{
    [Flags]
    [Serializable]
    public enum RecipeCategory
    {
        Resource = 1,
        Base = 2,
        EnergyDrink = 4,
        Booster = 8,
        AnimalHouse = 16,
        Drawing = 32,
        Skill = 64
    }
}
