/*
 * Switches between the default and VIP reward objects, activating one set and deactivating the
 * other.
 */
using UnityEngine;

namespace Client.MainMenu.UI.MatchResultView
{
	public class VIPRewardSwitch : MonoBehaviour
	{
		[SerializeField] private Animation spawnAnim;
		[SerializeField] private GameObject[] defaultRewardObjects;
		[SerializeField] private GameObject[] vipRewardObjects;

		public void SkipSpawnAnim()
		{
			// Setting normalizedTime to 1 puts the component's default clip on its last frame.
			spawnAnim[spawnAnim.clip.name].normalizedTime = 1;
		}

		public void SetVIPActive(bool active)
		{
			foreach (GameObject gameObj in defaultRewardObjects)
				gameObj.SetActive(!active);

			foreach (GameObject gameObj in vipRewardObjects)
				gameObj.SetActive(active);
		}
	}
}
