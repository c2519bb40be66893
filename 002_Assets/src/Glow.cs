/*
 * Fades the Image's alpha in and out once per enable, then deactivates the object, keeping the
 * original RGB.
 */
using UnityEngine;
using UnityEngine.UI;

public class Glow : MonoBehaviour
{
	[SerializeField]
	private float speed = 1f;

	private Image image;

	private Color color;

	private float progress;

	private void Awake()
	{
		image = GetComponent<Image>();
		color = image.color;
	}

	private void OnEnable()
	{
		progress = 0f;
		image.color = new Color(color.r, color.g, color.b, 0f);
	}

	private void Update()
	{
		progress += Time.deltaTime * speed;

		if (progress >= 1f)
		{
			gameObject.SetActive(false);
		}
		else
		{
			// Peaks at 1 when progress is 0.5; progress 0.25 gives 0.75.
			var a = 4f * progress * (1f - progress);
			image.color = new Color(color.r, color.g, color.b, a);
		}
	}
}
