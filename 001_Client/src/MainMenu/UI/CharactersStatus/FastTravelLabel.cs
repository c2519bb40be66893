/*
 * Shows a character's energy as "current/cost". Between Set calls it estimates the current value
 * by interpolating linearly from the energy at Set time to the maximum as a timer runs toward the
 * full-charge time. Update drives energyTimer, whose ticks call UpdateEnergy. The label is
 * rewritten only when the whole-number energy changes, and its colour shows whether that energy
 * covers the fast travel cost.
 */
using System;
using Client.Lobby;
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.CharactersStatus
{
    class FastTravelLabel : MonoBehaviour
    {
        [SerializeField] private GameObject labelObj;
        [SerializeField] private string costLabelColorCode = "#FFFFFFFF";
        [SerializeField] private string canTravelColorCode = "#31BA32FF";
        [SerializeField] private string canNotTravelColorCode = "#C33232FF";
        
        private ITextMeshProUGUIAdapter label;

        private Timer energyTimer = new Timer();
        public int CurrentEnergy { get; private set; }

        private TimeSpan fullChargeTime;
        private int startEnergy;
        
        
        public void Set(int energy, DateTime chargedTime)
        {
            startEnergy = energy;
            // Total span used as the 100% mark for the interpolation.
            fullChargeTime = chargedTime - DateTime.UtcNow;
            
            energyTimer.Init(chargedTime);
            energyTimer.Start();
        }

        private void Awake()
        {
            energyTimer.OnTick += UpdateEnergy;
        }

        private void Update()
        {
            energyTimer.Update();
        }

        private void UpdateEnergy()
        {
            var timeLeft = energyTimer.GetTimeLeft();
            if (timeLeft == TimeSpan.Zero)
            {
                energyTimer.Stop();
            }
            
            // For example, start 20, maximum 100 and a 100 second span with 25 seconds left give
            // percent 0.75 and 80 energy; a zero span counts as fully charged.
            float percent = fullChargeTime.TotalSeconds == 0 ? 1 : (float)((fullChargeTime - timeLeft).TotalSeconds / fullChargeTime.TotalSeconds);

            var lerp = Mathf.Lerp(startEnergy, CharacterDataDescription.maxEnergy, percent);
            // Skips the label update while the whole-number energy is unchanged.
            if ((int) lerp == CurrentEnergy)
                return;
            CurrentEnergy = (int)lerp;
            UpdateLabel();
        }

        private void UpdateLabel()
        {
            if (label == null)
                label = labelObj.GetComponent<ITextMeshProUGUIAdapter>();

            // Below the cost, the current value uses the can't-travel colour.
            var colorCode = CurrentEnergy < CharacterDataDescription.fastTravelCost ? canNotTravelColorCode : canTravelColorCode;
            label.Text = string.Format("<color={0}>{1}/</color><color={2}>{3}</color>",
                colorCode, CurrentEnergy, costLabelColorCode, CharacterDataDescription.fastTravelCost);
        }
    }
}
