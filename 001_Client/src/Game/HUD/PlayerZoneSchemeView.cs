using Client.Game.Zone;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;
using Client.UI.Concealers;
using Client.UI.Concealers.Builders;

namespace Client.Game.HUD
{
	/// <summary>
	/// Drives the safe-zone vignette through global shader values and shows the zone countdown
	/// label.
	/// </summary>
	internal class PlayerZoneSchemeView
	{
		private CameraController camController;
		private readonly IObjectConcealer concealer;
		private ITextMeshProUGUIAdapter timeLabel;
		private Color zoneVignetteColor = new Color32(0, 213, 255, 255);

		public PlayerZoneSchemeView(CameraController cameraController, Transform canvasTransform, ConcealerBuilder concealerBuilder)
		{
			camController = cameraController;

			Transform prefab = Resources.Load<Transform>(ResourcesInfo.playerZoneSchemePrefabPath);
			Transform instance = GameObject.Instantiate(prefab);
			instance.transform.SetParent(canvasTransform, false);

			timeLabel = instance.transform.FindChildComponent<ITextMeshProUGUIAdapter>("Time");

			concealerBuilder.IsVisibleAtStart = false;
			concealerBuilder.TargetObject = instance.gameObject;
			concealer = concealerBuilder.BuildConcealer();
		}

		public bool Enabled
		{
			get { return concealer.IsVisible; }
			set
			{
				if (value)
					concealer.Show();
				else
					concealer.Hide();
			}
		}


		/// <summary>
		/// playerEscapeProgress above zero fades the vignette toward cyan. At zero or below it
		/// fades toward red, twice as fast.
		/// </summary>
		public void UpdatePlayerImage(float playerEscapeProgress, Vector2 directionToCurrentZone)
		{
			// Сохраняем старое значение вектора до вращения.
			Vector2 outputVector = directionToCurrentZone;

			// Вращение по оси Y на угол, обратный повороту камеры.
			var rotation = Quaternion.Euler(0, -camController.CameraRotationDeg, 0);

			// Создаем трёхмерный вектор из двумерного направления.
			var vect = new Vector3(outputVector.x, 0, outputVector.y);

			// Вращение вектора.
			vect = rotation * vect;

			// Передаём в шейдер расстояние до границы зоны.
			Shader.SetGlobalFloat("_ZoneDistance", 1.0f - playerEscapeProgress);

			// Устанавливаем в шейдере повёрнутый вектор до границы зоны. Создаём двумерный вектор из координат X и компоненты Z, на которую повёрнут исходный вектор.
			Shader.SetGlobalVector("_ZoneVector", new Vector2(vect.x, vect.z));

			// Устанавливаем время анимации в шейдере для пульсации виньетки.
			Shader.SetGlobalFloat("_AnimationTime", (Mathf.Sin(Time.time * 4.5f) * 0.38f) + 1.0f);


			if (playerEscapeProgress > 0.0f)
			{
				zoneVignetteColor = Color.Lerp(zoneVignetteColor, new Color32(0, 213, 255, 255), Time.deltaTime * 5);
			}
			else
			{
				zoneVignetteColor = Color.Lerp(zoneVignetteColor, Color.red, Time.deltaTime * 10);
			}

			Shader.SetGlobalColor("_ZoneVignetteColor", zoneVignetteColor);
		}
		
		public void UpdateStateTime(ZoneState state, int minutsLeft, int secondsLeft)
		{
			// While the zone is in the limited state, the label keeps its last text.
			if (state == ZoneState.ZoneLimited)
				return;

			// Two-digit padding, so 3 minutes 7 seconds shows as 03:07.
			timeLabel.Text = string.Format("{0:00}:{1:00}", minutsLeft, secondsLeft);
		}
	}
}
