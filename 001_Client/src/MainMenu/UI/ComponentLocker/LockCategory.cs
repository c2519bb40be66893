/*
 * Combinable lock category flags; for example, LobbyRequest with CharacterEnergy gives 9.
 */
using System;

namespace Client.MainMenu.UI.ComponentLocker
{
    [Flags]
    public enum LockCategory
    {
        LobbyRequest = 1,
        VIPItemActivation = 2,
        QuestCampaignAnim = 4,
        CharacterEnergy = 8,
        CharacterItemUnlock = 16
    }
}
