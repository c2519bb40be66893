/*
 * Forwards anomaly and part counts to separate ResourceAmountLabel instances, which handle
 * redrawing and the gain animation.
 */
using UnityEngine;

namespace Client.MainMenu.UI.ResourceView
{
	internal class ResourcesView : MenuViewMonoBehaviour
	{
		[SerializeField] private ResourceAmountLabel anomalies;
		[SerializeField] private ResourceAmountLabel parts;


		public void SetAnomalies(int gathered, int max)
		{
			anomalies.Set(gathered, max);
		}

		public void SetParts(int gathered, int max)
		{
			parts.Set(gathered, max);
		}
	}
}
