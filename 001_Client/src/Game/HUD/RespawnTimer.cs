/*
 * Shows the death panel with the cause of death and a respawn countdown. Either ShowKilled method
 * fills the cause label and calls ShowMessage, which sets the countdown and shows the panel.
 * Update runs each frame: it lowers the countdown, rewrites the label when the whole second
 * changes and hides the panel when time runs out.
 */
using Client.UI;
using Client.UI.Concealers;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
	internal class RespawnTimer
	{
		private Text youKilledByLabel;
		private Text timeLeftLabel;

		private float timeLeft;
		private int lastTimeLeft;

        private readonly IObjectConcealer concealer;

        public RespawnTimer(HUDView hud)
		{
			var prefab = Resources.Load<Transform>(ResourcesInfo.respawnTimerPrefabPath);
			var instance = GameObject.Instantiate(prefab, hud.canvas.transform, false);

			youKilledByLabel = instance.FindChildComponent<Text>("KilledBy");
			timeLeftLabel = instance.FindChildComponent<Text>("RespawnTimer");

            var alphaScaleConcealer = new AlphaScaleConcealer(instance.gameObject, false);
            // The HUD drives the concealer's animation.
            alphaScaleConcealer.SetUpdater(hud);
            concealer = alphaScaleConcealer;
        }

		public void ShowKilledByPlayer(string killerName, float timeout)
		{
			// The killer's name is wrapped in a rich-text color tag so it shows in red.
			youKilledByLabel.text = string.Format("ВАС УБИЛ ИГРОК\n<color=red>{0}</color>", killerName);
            ShowMessage(timeout);
		}

		public void ShowKilledByForce(Network.Game.DamageSource damageSource, float timeout)
		{
			switch (damageSource)
			{
				case Network.Game.DamageSource.Height:
					youKilledByLabel.text = string.Format("Вы упали и разбились");
					break;

				case Network.Game.DamageSource.Vehicle:
					youKilledByLabel.text = string.Format("Вы попали под машину и погибли!");
					break;

				case Network.Game.DamageSource.VehicleExplosion:
					youKilledByLabel.text = string.Format("Вас убило взрывной волной!");
					break;
				
				case Network.Game.DamageSource.Zone:
					youKilledByLabel.text = string.Format("Вы погибли под воздействием зоны");
					break;
				
				default:
					// Damage sources without a case here throw, so each new source needs its own
					// message.
					throw new System.NotImplementedException();
			}
            ShowMessage(timeout);
		}

		public void Update()
		{
			// Once the countdown reaches zero, Update does nothing until ShowMessage sets a new
			// timeout.
			if (timeLeft <= 0)
				return;

			timeLeft -= Time.deltaTime;
			if (timeLeft < 0)
            {
                timeLeft = 0;
                concealer.Hide();
            }
            

			// The label shows whole seconds modulo 60: 12.7 shows 12 and 75.3 shows 15.
			// lastTimeLeft starts at 0, so a 0 is not written until some other value has been
			// written first.
			int tmp = (int)timeLeft % 60;
			if (tmp != lastTimeLeft)
			{
				lastTimeLeft = tmp;
				timeLeftLabel.text = string.Format("Возрождение через: {0}", lastTimeLeft);
			}
		}

        public void Hide()
        {
            concealer.Hide();
        }

        private void ShowMessage(float timeout)
        {
            timeLeft = timeout;
            concealer.Show();
        }
    }
}
