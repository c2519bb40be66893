/*
 * Builds one HUD indicator per buff type 1 to 15 and per local buff type 1 to 4, then mirrors the
 * local avatar's buffs in them every frame. Index 0 of each list is a null placeholder, so a list
 * index equals its enum value. Indicators that become active are appended to buffLine, whose order
 * sets their slot from right to left, and removing one closes the gap. Update writes each
 * indicator's text and ring fill, fades active ones in and hides inactive ones. Nothing happens
 * until gameManager is assigned.
 */
using System.Collections.Generic;
using Client.Game;
using Client.Game.Buffs;
using UnityEngine;
using Client.UI;
using UnityEngine.UI;

namespace Client.MonoBehaviours
    {
		public class BuffView : MonoBehaviour
		{
			internal GameManager gameManager;

			List<IndicatorDesc> buffItems = new List<IndicatorDesc>(16);
			List<IndicatorDesc> localBuffItems = new List<IndicatorDesc>(16);
			/// <summary>
			/// Active indicators in the order they appeared; a position in this list is an
			/// on-screen slot.
			/// </summary>
			List<IndicatorDesc> buffLine = new List<IndicatorDesc>(16);
			/// <summary>
			/// Anchored position of slot 0; each later slot moves 125 units further left.
			/// </summary>
			Vector2 initialOffset = new Vector2(-120, -84);

			void Awake ()
			{
				// Placeholder so buffItems[i] belongs to BuffType i; the loops below start at 1.
				buffItems.Add(null);

				for (int i = 1; i < 16; i++)
				{
					GameObject sample = Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/BuffIndicator"), transform);

					IndicatorDesc indicatorDesc = new IndicatorDesc();
					indicatorDesc.rect = sample.GetComponent<RectTransform>();
					indicatorDesc.canvasGroup = sample.GetComponent<CanvasGroup>();
					indicatorDesc.text = sample.transform.Find("Text").GetComponent<ITextMeshProUGUIAdapter>();
					indicatorDesc.circle = sample.transform.Find("Circle").GetComponent<Image>();
					Image iconImage = sample.transform.Find("Image").GetComponent<Image>();

					// The icon sprite is looked up by the enum member's name under UI/Buffs.
					iconImage.sprite = Resources.Load<Sprite>("UI/Buffs/" + (BuffType)i);

					BuffType buffType = (BuffType)i;
					Color32 color = Settings.Instance.buffColorSettings.GetBuffColor(buffType);

					sample.transform.Find("Circle").GetComponent<Image>().color = color;
					iconImage.color = color;

					// With both times at 0, the first active frame usually differs by more than 2
					// seconds, so both times get set there.
					indicatorDesc.startTime = indicatorDesc.endTime = 0;

					buffItems.Add(indicatorDesc);
				}

				// Same layout for local buffs: null at index 0, then LocalBuffType 1 to 4.
				localBuffItems.Add(null);

				for (int i = 1; i <= 4; i++)
				{
					GameObject sample = Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/BuffIndicator"), transform);

					IndicatorDesc indicatorDesc = new IndicatorDesc();
					indicatorDesc.rect = sample.GetComponent<RectTransform>();
					indicatorDesc.canvasGroup = sample.GetComponent<CanvasGroup>();
					indicatorDesc.text = sample.transform.Find("Text").GetComponent<ITextMeshProUGUIAdapter>();
					indicatorDesc.circle = sample.transform.Find("Circle").GetComponent<Image>();
					Image iconImage = sample.transform.Find("Image").GetComponent<Image>();

					iconImage.sprite = Resources.Load<Sprite>("UI/Buffs/" + (LocalBuffType)i);

					LocalBuffType buffType = (LocalBuffType)i;
					Color32 color = Settings.Instance.buffColorSettings.GetColor(buffType);

					sample.transform.Find("Circle").GetComponent<Image>().color = color;
					iconImage.color = color;

					indicatorDesc.startTime = indicatorDesc.endTime = 0;

					localBuffItems.Add(indicatorDesc);
				}
			}

			/// <summary>
			/// Appends to the end of the line and relays every slot.
			/// </summary>
			void AddIndicator (IndicatorDesc buff)
			{
				buff.isActive = true;
				buffLine.Add(buff);
				CalculatePositions();
			}

			/// <summary>
			/// Later indicators shift one slot toward the first.
			/// </summary>
			void RemoveIndicator (IndicatorDesc buff)
			{
				buff.isActive = false;
				buffLine.Remove(buff);
				CalculatePositions();
			}

			void CalculatePositions()
			{
				for (int i = 0; i < buffLine.Count; i++)
				{
					var indicatorDesc = buffLine[i];

					// E.g. slot 2 sits at (-120 - 250, -84) = (-370, -84).
					indicatorDesc.rect.anchoredPosition = initialOffset - new Vector2(125 * i, 0);
				}
			}

			void Update ()
			{
				if (gameManager == null)
					return;

				AvatarController avatarController = gameManager.AvatarManager.LocalAvatar;
				if (avatarController != null)
				{
					List<BuffInfo> buffList = avatarController.buffs;

					for (int i = 1; i < 16; i++)
					{
						// In easy mode BuffType 15 is skipped, so its indicator is neither added,
						// updated nor removed.
						if (gameManager.IsEasyMode && i == 15)
							continue;

						if (buffList[i].isActive)
						{
							if (!buffItems[i].isActive)
								AddIndicator(buffItems[i]);

							// Predicted end time from remaining ticks times tick period; e.g. 3
							// ticks of 2 s at Time.time 10 gives 16.
							float newEndTime = buffList[i].remainingTicks * buffList[i].period + Time.time;
							float difference = Mathf.Abs(newEndTime - buffItems[i].endTime);

							// Drift up to 1.5 s is ignored, so tick jitter leaves the end time
							// alone. Above 2 s the buff counts as refreshed and the ring restarts
							// full. Between 1.5 and 2 s only the end time moves, so the fill
							// jumps.
							if (difference > 1.5f)
							{
								buffItems[i].endTime = newEndTime;
							}

							if (difference > 2f)
							{
								buffItems[i].startTime = Time.time;
							}

							// Fraction of the duration still left, e.g. start 10, end 16 and now
							// 13 give 0.5.
							float scale = (buffItems[i].endTime - Time.time) / (buffItems[i].endTime - buffItems[i].startTime);

							switch ((BuffType)i)
							{
								case BuffType.DefenceMode:
								case BuffType.Drone:
								case BuffType.KneeStateRegen:
									// Whole seconds left, truncated plus one, e.g. 2.3 s shows 3.
									buffItems[i].text.Text = ((int)(buffItems[i].endTime - Time.time) + 1).ToString();
									break;
								case BuffType.FinishingAdrenaline: {
									buffItems[i].text.Text = string.Empty;
									break;
								}
								default:
									// Other buffs show their amount, or nothing when it is zero.
									buffItems[i].text.Text = buffList[i].amount == 0 ? "" : buffList[i].amount.ToString();
									break;
							}
							buffItems[i].circle.fillAmount = scale;
						}
						else
						{
							if (buffItems[i].isActive)
								RemoveIndicator(buffItems[i]);
						}
					}  

					for (int i = 1; i <= 4; i++)
					{
						// A local buff is shown while its count is positive.
						if (avatarController.LocalBuffs[i] != null && avatarController.LocalBuffs[i].count > 0)
						{
							if (!localBuffItems[i].isActive)
								AddIndicator(localBuffItems[i]);

							// Local buff 4 shows its count; the others show amount times count.
							if (i == 4)
							{
								localBuffItems[i].text.Text = avatarController.LocalBuffs[i].count.ToString();
							}
							else
							{
								localBuffItems[i].text.Text = (avatarController.LocalBuffs[i].amount * avatarController.LocalBuffs[i].count).ToString();
							}							
							// Ring fill is activeTimer as a share of activeTime.
							localBuffItems[i].circle.fillAmount = avatarController.LocalBuffs[i].activeTimer / avatarController.LocalBuffs[i].activeTime;
						}
						else
						{
							if (localBuffItems[i].isActive)
								RemoveIndicator(localBuffItems[i]);
						}
					}
				}

				// Fading runs even without a local avatar: active indicators reach full alpha in
				// half a second, at 2 per second, and inactive ones vanish at once.
				for (int i = 1; i < buffItems.Count; i++)
				{
					IndicatorDesc indicatorDesc = buffItems[i];

					if (indicatorDesc.isActive)
					{
						if (indicatorDesc.canvasGroup.alpha < 1)
							indicatorDesc.canvasGroup.alpha = Mathf.Min(1, indicatorDesc.canvasGroup.alpha + Time.deltaTime * 2f);
					}
					else
					{
						if (indicatorDesc.canvasGroup.alpha > 0)
							indicatorDesc.canvasGroup.alpha = 0;
					}
				}

				for (int i = 1; i < localBuffItems.Count; i++)
				{
					IndicatorDesc indicatorDesc = localBuffItems[i];

					if (indicatorDesc.isActive)
					{
						if (indicatorDesc.canvasGroup.alpha < 1)
							indicatorDesc.canvasGroup.alpha = Mathf.Min(1, indicatorDesc.canvasGroup.alpha + Time.deltaTime * 2f);
					}
					else
					{
						if (indicatorDesc.canvasGroup.alpha > 0)
							indicatorDesc.canvasGroup.alpha = 0;
					}
				}
			}

			/// <summary>
			/// UI references of one indicator, its countdown window and whether it is in buffLine.
			/// </summary>
			class IndicatorDesc
			{
				public CanvasGroup canvasGroup;
				public RectTransform rect;
				public ITextMeshProUGUIAdapter text;
				public Image circle;
				public float startTime;
				public float endTime;
				public bool isActive;
			}
		}
    }
