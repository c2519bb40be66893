/*
 * An on-screen steering control that turns the left and right buttons, or the A and D keys, into a
 * value between -1 and 1. Update runs each frame: it ramps Input toward the held side, eases it
 * back toward 0 when nothing is held, and tilts the Origin graphic to match.
 */
using System;
using Client.MonoBehaviours;
using Client.UI;
using Client.UI.Concealers;
using UnityEngine;

namespace Client.Game.HUD
{
	internal class SteerJoystick
	{
		public readonly IObjectConcealer concealer;

		public float Sensitivity { get; set; }
		public float Input { get; private set; }

		private Transform originTransform;
		private ExtendedButton buttonLeft;
		private ExtendedButton buttonRight;
		
		private float lastInput;

		public SteerJoystick(HUDView hud)
		{
			Sensitivity = 7;

			Transform prefab = Resources.Load<Transform>(ResourcesInfo.steerJoystickPrefabPath);
			Transform instance = GameObject.Instantiate(prefab, hud.canvas.transform.Find("Joysticks"), false);
			instance.name = prefab.name;

			originTransform = instance.Find("Origin");
			buttonLeft = instance.FindChildComponent<ExtendedButton>("ButtonLeft");
			buttonRight = instance.FindChildComponent<ExtendedButton>("ButtonRight");

			buttonLeft.pressOnPointerEnter = buttonRight.pressOnPointerEnter = true;

            var alphaScaleConcealer = new AlphaScaleConcealer(instance.gameObject, false);
            alphaScaleConcealer.Speed = 10.0f;
            alphaScaleConcealer.SetUpdater(hud);
            concealer = alphaScaleConcealer;
        }

        public void Update()
		{
			// Left wins when both sides are held. At Sensitivity 7 the value moves 7 units per
			// second, so full lock from 0 takes about 0.14 seconds.
			if (buttonLeft.IsPressed || UnityEngine.Input.GetKey(KeyCode.A))
			{
				Input -= Time.deltaTime * Sensitivity;
				if (Input < -1)
					Input = -1;
			}
			else if (buttonRight.IsPressed || UnityEngine.Input.GetKey(KeyCode.D))
			{
				Input += Time.deltaTime * Sensitivity;
				if (Input > 1)
					Input = 1;
			}
			else if (!Input.Equals(0))
			{
				// Lerp with a factor of deltaTime times Sensitivity eases toward 0 without landing
				// on it exactly. At 60 fps each frame keeps about 88 percent of the value.
				Input = Mathf.Lerp(Input, 0, Time.deltaTime * Sensitivity);
			}

			if (!lastInput.Equals(Input))
			{
				// Input 1 turns the graphic -45 degrees about Z and -1 turns it +45. The rotation
				// is written only when the value has changed.
				originTransform.rotation = Quaternion.Euler(0, 0, Input * -45);
			}
			lastInput = Input;
		}
	}
}
