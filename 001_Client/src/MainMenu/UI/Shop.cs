/*
 * Builds and runs the main-menu shop window. It finds its prefab's children once; after that, each
 * category button refills one horizontal list by reusing pooled product slots cloned from a hidden
 * template. Gold lists store products bought through the purchase manager, Silver lists
 * gold-to-silver conversions, and the season-tier category buys battle-pass tiers. The VIP and
 * energy-drink categories hand drawing over to filler components, and the Shop re-raises their
 * events as its own. Silver opens with a timed advertisement-reward slot, and Gold shows one
 * wherever its product list holds a null entry; Update redraws that slot's countdown. The fill
 * methods, the select methods and the buy button share the selected category, slot index and
 * store-or-virtual flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Analytics;
using Client.Lobby;
using Client.MainMenu.UI.EnergyDrinks;
using Client.MainMenu.UI.VIPItems;
using Client.Network.Lobby;
using Client.Network.Lobby.Skills;
using Client.Network.Responses.Lobby;
using Client.UI;
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Object = UnityEngine.Object;

namespace Client.MainMenu.UI
{
	internal class Shop : MenuView
	{
		/// <summary>
		/// Cached references into one cloned product slot, plus the name, code and prices last
		/// written into it. Slots are reused across categories, so every fill method must reset
		/// each part it relies on.
		/// </summary>
		private class ProductItem
		{
			internal string name;
			internal string code;
			internal GameObject itemObject;
			internal RectTransform rectTransform;
			internal GameObject selectFrame;

			internal GameObject priceObj;

			internal GameObject priceBtn;

			internal GameObject seasonTierUnavailableTextObj;

			internal GameObject counterObj;

			internal GameObject silverCurrencyImageObj;
			internal GameObject goldCurrencyImageObj;

			internal ITextMeshProUGUIAdapter nameText;
			internal ITextMeshProUGUIAdapter priceText;

			internal ITextMeshProUGUIAdapter priceBtnText;

			internal ITextMeshProUGUIAdapter fullBtntext;
			internal ITextMeshProUGUIAdapter counterText;

			internal ITextMeshProUGUIAdapter descText;

			internal ITextMeshProUGUIAdapter middleDescText;
			internal ITextMeshProUGUIAdapter middleDescText2;

			internal GameObject advertisementHeaderObj;
			internal GameObject presentHeaderObj;

			internal GameObject advertisementTimerObj;

			internal ITextMeshProUGUIAdapter advertisementTimerText;

			internal GameObject advertisementObj;

			internal GameObject inactiveAdvertisementObj;

			internal GameObject productHeaderObj;

			internal ITextMeshProUGUIAdapter productDiscontText;

			/// <summary>
			/// image shows a downloaded icon in most categories; image2 is a plain sprite that only
			/// the season-tier packs enable. Fills switch one on and the other off.
			/// </summary>
			internal DownloadableIcon image;
			internal Image image2;

			/// <summary>
			/// Read by the buy button's affordability check for virtual goods. FillVirtualCategory
			/// sets only the one matching the good's currency.
			/// </summary>
			internal int costGold;
			internal int costSilver;
		}

		internal const string AdvertisementLastReceiveDateTimeKey = "AdvertisementLastReceiveDateTime";
		/// <summary>
		/// Cooldown between advertisement rewards, counted from the profile's
		/// advertisementRewardReceiveDatetime. For example, a reward received at 12:00 UTC makes
		/// the next one available at 15:00 UTC.
		/// </summary>
		internal static readonly TimeSpan AdvertisementReceiveDelay = TimeSpan.FromHours(3);

		/// <summary>
		/// Set by each constructor call so the static GetAdvertisementRewardAvailableTimeUtc can
		/// reach the profile; it holds the most recently built Shop.
		/// </summary>
		private static Shop instance;
		private readonly MainMenuManager mainMenuManager;

		private readonly GameObject shopUnavailableTextObject;

		private readonly GameObject productTemplate;
		/// <summary>
		/// Slot pool for the Gold and Silver categories. Every fill of another category hides these
		/// slots rather than destroying them.
		/// </summary>
		private readonly List<ProductItem> createdProductItems = new List<ProductItem>();
		/// <summary>
		/// Second slot pool, shared by the virtual-goods, passive-skill and season-tier categories.
		/// The same index can hold a different kind of item after each fill.
		/// </summary>
		private readonly List<ProductItem> createdVirtualProductItems = new List<ProductItem>();

		private readonly ITextMeshProUGUIAdapter descriptionText;
		private readonly ITextMeshProUGUIAdapter priceText;

		private readonly ScrollRect shopScrollRect;
		private readonly RectTransform bodyRectTransform;
		private readonly GameObject seasonImage;
		internal readonly ITextMeshProUGUIAdapter seasonRemainingTimeText;

		private readonly GameObject buyButtonObject;

		private readonly GameObject progressObject;

		/// <summary>
		/// Keyed by category name. Each fill hides the frame stored under lastSelectedCategory and
		/// shows the new one, so every name passed to a fill method must have been registered by
		/// one of the Init methods, or the lookup throws.
		/// </summary>
		private readonly Dictionary<string, GameObject> categoryButtonSelectFrames = new Dictionary<string, GameObject>();

		/// <summary>
		/// Cache of goods per virtual category; the constructor seeds VIPItems and EnergyDrinkItems
		/// with empty arrays, so those two draw no product slots here and rely on their fillers.
		/// </summary>
		private Dictionary<string, VirtualGood[]> virtualGoods = new Dictionary<string, VirtualGood[]>();

		private string lastSelectedCategory;
		/// <summary>
		/// Index into whichever pool virtualGood selects; the buy button and purchase callbacks
		/// read the slot at this index.
		/// </summary>
		private int lastSelectedProductIndex;
		/// <summary>
		/// True when the current selection is in createdVirtualProductItems, false when it is in
		/// createdProductItems; it decides which purchase path the buy button takes.
		/// </summary>
		private bool virtualGood;

		/// <summary>
		/// The slot that currently shows the advertisement reward, or null. Every fill clears it
		/// first, so Update only animates the timer while Gold or Silver is on screen.
		/// </summary>
		private ProductItem advertisementProductItem;

		/// <summary>
		/// Percent badges indexed by slot position within the Gold or Silver list, where a 0 hides
		/// the badge. Both arrays hold six entries, so each category can show at most six slots
		/// (indexes 0 to 5) before the lookup runs out of range.
		/// </summary>
		private static readonly Dictionary<string, int[]> ProductDiscontValues = new Dictionary<string, int[]>
		{
			{"Silver", new int[] {0, 0, 10, 15, 25, 30}},
			{"Gold", new int[] {0, 0, 10, 15, 25, 30}}
		};

		private VIPItemsFiller vipItemsFiller;

		private EnergyDrinkItemsFiller energyDrinksFiller;

		public event Action<VirtualGoodInfo> OnUseEnergyDrinkClick;
		public event Action<VirtualGoodInfo> OnBuyVGoodClick;
		public event Action OnShowEnergyDrinkAdsClick;

		private HorizontalLayout itemsLayout;

		/// <summary>
		/// Looks up every child by fixed path in the loaded prefab, so a missing child fails here
		/// with a null reference. It then wires the category buttons and forwards the fillers'
		/// events. The description and price texts start empty until a product is selected.
		/// </summary>
		internal Shop(MainMenuManager mainMenuManager) : base(mainMenuManager.canvasTransform, "Prefabs/UI/MainMenu/Shop")
		{
			instance = this;
			this.mainMenuManager = mainMenuManager;

			bodyRectTransform = (RectTransform)Transform.Find("FrameBody");
			shopScrollRect = bodyRectTransform.Find<ScrollRect>("Scroll View/");
			var rt = (RectTransform) shopScrollRect.transform.Find("Viewport/Content").GetComponent<RectTransform>();
			itemsLayout = rt.GetComponent<HorizontalLayout>();

			seasonImage = Transform.Find("SeasonImage").gameObject;
			seasonRemainingTimeText = seasonImage.transform.Find<ITextMeshProUGUIAdapter>("SeasonRemainingTime");

			shopUnavailableTextObject = bodyRectTransform.Find("ShopUnavailableText").gameObject;
			shopUnavailableTextObject.SetActive(false);

			productTemplate = rt.Find("Product").gameObject;
			descriptionText = Transform.Find<ITextMeshProUGUIAdapter>("ProductDescription");
			priceText = Transform.Find<ITextMeshProUGUIAdapter>("ProductPrice");

			descriptionText.Text = "";
			priceText.Text = "";

			progressObject = Transform.Find("Progress").gameObject;

			buyButtonObject = Transform.Find("BuyButton").gameObject;
			var buyButton = buyButtonObject.GetComponent<Button>();

			// The buy button acts on the slot last picked through a select method. It shows the
			// progress indicator first, and every early return or failed response hides it again.
			buyButton.onClick.AddListener(() =>
			{
				progressObject.SetActive(true);
				var purchaseAnalytics = new AnalyticsData("PurchaseInShop");
				// Virtual goods are paid in silver or gold from the local profile. The silver
				// check runs first, so a good that lacks both currencies redirects to the Silver
				// shop.
				if (virtualGood)
				{
					uint g = mainMenuManager.lobbyNetwork.LocalProfile.gold;
					uint s = mainMenuManager.lobbyNetwork.LocalProfile.silver;
					var x = createdVirtualProductItems[lastSelectedProductIndex];
					// On a shortfall, the player is sent to the matching currency shop and no
					// request or analytics event is sent. For example, costSilver 500 with 300
					// silver on hand opens the Silver shop.
					if (x.costSilver > s)
					{
						mainMenuManager.ShowShop("Silver");
						progressObject.SetActive(false);
						return;
					}

					if (x.costGold > g)
					{
						mainMenuManager.ShowShop("Gold");
						progressObject.SetActive(false);
						return;
					}
					// The response comes back later. On error, only the progress indicator is
					// hidden; on success, VirtualPurchaseResult shows the reward and hides it.
					mainMenuManager.lobbyNetwork.BuyVirtualGood(createdVirtualProductItems[lastSelectedProductIndex].code, resp =>
					{
						if (resp.HasError)
						{
							progressObject.SetActive(false);
							return;
						}

						VirtualPurchaseResult(resp.rewardInfo);
					});
					// The analytics parameter is added and sent right after the request is issued,
					// before its result arrives, so the event records the attempt rather than a
					// confirmed purchase.
					purchaseAnalytics.AddParam("name", createdVirtualProductItems[lastSelectedProductIndex].code);
				}
				else
				{
					// A store purchase goes through the purchase manager by product name, and
					// PurchaseResult only hides the progress indicator whatever the outcome.
					mainMenuManager.googlePurchaseManager.BuyProduct(createdProductItems[lastSelectedProductIndex].name, 0, PurchaseResult);
					purchaseAnalytics.AddParam("name", createdProductItems[lastSelectedProductIndex].name);
				}
					
				mainMenuManager.lobbyNetwork.SendAnalyticsEvent(purchaseAnalytics);
			});

			InitCategoryButton("Gold", "GoldButton");
			InitCategoryButton("Silver", "SilverButton");
			InitVirtualCategoryButton("VIPItems", "VIPItemsButton");
			InitVirtualCategoryButton("EnergyDrinkItems", "EnergyDrinkItemsButton");
			InitSeasonTierCategory("SeasonTierButton");
			vipItemsFiller = Transform.FindChildComponent<VIPItemsFiller>("ItemFillers");
            // VIP fillers report only a good's name, so it is resolved to full VirtualGoodInfo
            // from the lobby's catalogue before the Shop's event is raised.
            vipItemsFiller.OnItemBuyClick += vGoodName =>
            {
                VirtualGoodInfo info = mainMenuManager.lobbyNetwork.VirtualGoodsInfo.GetVirtualGoodInfo(vGoodName);
                OnBuyVGoodClick?.Invoke(info);
            };

            vipItemsFiller.OnItemUseClick += mainMenuManager.ActivateVIPItem;

			// Seeding these keys makes the virtual category buttons fill at once instead of
			// requesting goods from the lobby. Both fillers come from the same ItemFillers child.
			virtualGoods["VIPItems"] = new VirtualGood[0];
			virtualGoods["EnergyDrinkItems"] = new VirtualGood[0];
			energyDrinksFiller = Transform.FindChildComponent<EnergyDrinkItemsFiller>("ItemFillers");
			energyDrinksFiller.OnPurchaseClick += vGood =>
			{
			    OnBuyVGoodClick?.Invoke(vGood);
			};
			energyDrinksFiller.OnUseClick += vGood =>
			{
			    OnUseEnergyDrinkClick?.Invoke(vGood);
			};
			energyDrinksFiller.OnShowAdsClick += () =>
			{ 
				OnShowEnergyDrinkAdsClick?.Invoke();
			};
		}

		/// <summary>
		/// Reports when the next shop advertisement reward unlocks. If the shop, its manager, the
		/// lobby or the profile is not available yet, it returns the current time plus the delay,
		/// which treats the reward as not yet available for the full cooldown.
		/// </summary>
		public static DateTime GetAdvertisementRewardAvailableTimeUtc()
		{
			if (instance == null || instance.mainMenuManager == null || instance.mainMenuManager.lobbyNetwork == null || instance.mainMenuManager.lobbyNetwork.LocalProfile == null)
				return DateTime.Now + AdvertisementReceiveDelay;
			return instance.mainMenuManager.lobbyNetwork.LocalProfile.advertisementRewardReceiveDatetime + AdvertisementReceiveDelay;
		}
		
		/// <summary>
		/// Registers a store-currency category: clicking its header button refills the list through
		/// FillCategory, and its select frame starts hidden. Registering the same name twice makes
		/// Dictionary.Add throw.
		/// </summary>
		private void InitCategoryButton(string categoryName, string buttonName)
		{
			var tr = Transform.Find("FrameHead/" + buttonName);
			var selectFrame = tr.Find("SelectFrame").gameObject;
			tr.GetComponent<Button>().onClick.AddListener(() => FillCategory(categoryName));
			selectFrame.SetActive(false);
			categoryButtonSelectFrames.Add(categoryName, selectFrame);
		}
		
		/// <summary>
		/// Same registration as InitCategoryButton, fixed to the "passive" key and routed to
		/// FillPassiveAbilitiesCategory.
		/// </summary>
		private void InitPassiveAbilitiesCategory(string buttonName)
		{
			var tr = Transform.Find("FrameHead/" + buttonName);
			var selectFrame = tr.Find("SelectFrame").gameObject;
			tr.GetComponent<Button>().onClick.AddListener(FillPassiveAbilitiesCategory);
			selectFrame.SetActive(false);
			categoryButtonSelectFrames.Add("passive", selectFrame);
		}
		
		private void InitSeasonTierCategory(string buttonName)
		{
			var tr = Transform.Find("FrameHead/" + buttonName);
			var selectFrame = tr.Find("SelectFrame").gameObject;
			tr.GetComponent<Button>().onClick.AddListener(FillSeasonTierCategory);
			selectFrame.SetActive(false);
			categoryButtonSelectFrames.Add("season_tier", selectFrame);
		}
		
		/// <summary>
		/// The click handler uses cached goods when the category is already in virtualGoods.
		/// Otherwise it requests them from the lobby, stores them, and fills from the callback.
		/// </summary>
		private void InitVirtualCategoryButton(string categoryName, string buttonName)
		{
			var tr = Transform.Find("FrameHead/" + buttonName);
			var selectFrame = tr.Find("SelectFrame").gameObject;
			tr.GetComponent<Button>().onClick.AddListener(() =>
			{
				if (virtualGoods.ContainsKey(categoryName))
				{
					FillVirtualCategory(categoryName);
					return;
				}

				mainMenuManager.lobbyNetwork.GetVirtualGoods(categoryName, goods =>
				{
					virtualGoods[categoryName] = goods;
					FillVirtualCategory(categoryName);
				});
			});
			selectFrame.SetActive(false);
			categoryButtonSelectFrames.Add(categoryName, selectFrame);
		}

		/// <summary>
		/// Shows the season image only for the season-tier category. While it is shown, horizontal
		/// scrolling is turned off and the body's left edge moves 500 units in; hiding it puts the
		/// edge back to 0.
		/// </summary>
		private void SetSeasonImageVisible(bool isVisible)
		{
			seasonImage.SetActive(isVisible);
			shopScrollRect.horizontal = !isVisible;
			// Only the x of offsetMin changes; y is kept, so the body's bottom edge stays where
			// the prefab placed it.
			if (isVisible)
				bodyRectTransform.offsetMin = new Vector2(500, bodyRectTransform.offsetMin.y);
			else
				bodyRectTransform.offsetMin = new Vector2(0, bodyRectTransform.offsetMin.y);
		}
		
		/// <summary>
		/// Lists one slot per entry in SkillSystem.boosters, reusing virtual-pool slots in order
		/// and cloning new ones only when the pool is too short. Each slot's price button asks the
		/// main menu to buy that skill, and the slot shows the skill's owned count and cost.
		/// </summary>
		internal void FillPassiveAbilitiesCategory()
		{
			SetSeasonImageVisible(false);
			vipItemsFiller.Clear();
			energyDrinksFiller.Clear();
			advertisementProductItem = null;
			string categoryName = "passive";
			shopUnavailableTextObject.SetActive(false);
			if (lastSelectedCategory != null)
			{
				categoryButtonSelectFrames[lastSelectedCategory].SetActive(false);
			}
			lastSelectedCategory = categoryName;
			categoryButtonSelectFrames[lastSelectedCategory].SetActive(true);
			// The template stays active only while slots are filled and is switched off at the
			// end, so it never shows as a product in the list.
			productTemplate.SetActive(true);
			int createdVIndex = 0;
			foreach (var skillPair in SkillSystem.boosters)
			{
				var skill = skillPair.Value;
				ProductItem pi;
				// Reuse by position: with three boosters and five pooled slots, slots 0 to 2 are
				// refilled and the loop below hides 3 and 4.
				if (createdVIndex < createdVirtualProductItems.Count)
				{
					pi = createdVirtualProductItems[createdVIndex];
				}
				else
				{
					pi = InstantiateProductItem();
					createdVirtualProductItems.Add(pi);
				}
				// Pooled slots keep listeners from whatever category used them last, so both
				// buttons are cleared before new handlers are attached; without this, one click
				// could fire several purchases.
				pi.itemObject.GetComponent<Button>().onClick.RemoveAllListeners();
				pi.priceBtn.GetComponent<Button>().onClick.RemoveAllListeners();
				// skillPair is the foreach variable, which C# captures per iteration, so each
				// button requests its own skill.
				pi.priceBtn.GetComponent<Button>().onClick.AddListener(() =>
				{
					mainMenuManager.OnSkillPurchaseRequest(skillPair.Value, -2);
				});

				pi.itemObject.SetActive(true);
				pi.counterObj.SetActive(true);
				pi.selectFrame.SetActive(false);
				pi.advertisementObj.SetActive(false);
				pi.advertisementHeaderObj.SetActive(false);
				pi.presentHeaderObj.SetActive(false);
				pi.productHeaderObj.SetActive(false);
				pi.advertisementTimerObj.SetActive(false);
				pi.inactiveAdvertisementObj.SetActive(false);
				pi.middleDescText.Text = "";
				pi.middleDescText2.Text = "";
				pi.descText.Text = LocalizationManager.GetLocalizedValue("skillDesc" + skill.Name);
				pi.name = skill.Name;
				pi.code = skill.Code;
				pi.itemObject.name = skill.Name;
				pi.counterText.Text = skill.count.ToString();
				pi.nameText.Text = LocalizationManager.GetLocalizedValue("skillName" + skill.Name);
				pi.image.gameObject.SetActive(true);
				pi.image2.enabled = false;
				pi.image.DownloadIcon("Sprites/Items/Consumables/" + skill.Name);
				pi.priceBtn.SetActive(true);
				pi.priceObj.SetActive(false);
				pi.seasonTierUnavailableTextObj.SetActive(false);
				pi.priceBtnText.Text = skill.cost.ToString();

				pi.fullBtntext.GameObject.SetActive(false);
				createdVIndex++;
			}
			// Hides leftover virtual slots and the whole store pool, then resets the selection
			// texts and buy button, because nothing is selected in the new list.
			for (int i = createdVIndex; i < createdVirtualProductItems.Count; i++)
				createdVirtualProductItems[i].itemObject.SetActive(false);
			for (int i = 0; i < createdProductItems.Count; i++)
				createdProductItems[i].itemObject.SetActive(false);
			productTemplate.SetActive(false);
			buyButtonObject.SetActive(false);
			descriptionText.Text = "";
			priceText.Text = "";
			itemsLayout.Rebuild();
		}
		
		/// <summary>
		/// Lists the battle-pass tier packs from BattlePassVirtualGoods, each priced in gold and
		/// drawn with a sprite instead of a downloaded icon. A pack whose tiers would run past the
		/// last tier gets a notice instead of its price button.
		/// </summary>
		internal void FillSeasonTierCategory()
		{
			SetSeasonImageVisible(true);
			vipItemsFiller.Clear();
			energyDrinksFiller.Clear();
			advertisementProductItem = null;
			string categoryName = "season_tier";
			shopUnavailableTextObject.SetActive(false);
			if (lastSelectedCategory != null)
			{
				categoryButtonSelectFrames[lastSelectedCategory].SetActive(false);
			}
			lastSelectedCategory = categoryName;
			categoryButtonSelectFrames[lastSelectedCategory].SetActive(true);
			productTemplate.SetActive(true);
			int createdVIndex = 0;
			// Each pack reuses a virtual-pool slot by position, just as in the passive-skill list.
			foreach (var seasonTierVirtualGood in BattlePassVirtualGoods.VirtualGoods)
			{
				ProductItem pi;
				if (createdVIndex < createdVirtualProductItems.Count)
				{
					pi = createdVirtualProductItems[createdVIndex];
				}
				else
				{
					pi = InstantiateProductItem();
					createdVirtualProductItems.Add(pi);
				}
				pi.itemObject.GetComponent<Button>().onClick.RemoveAllListeners();
				pi.priceBtn.GetComponent<Button>().onClick.RemoveAllListeners();
				pi.priceBtn.GetComponent<Button>().onClick.AddListener(() =>
				{
					progressObject.SetActive(true);
					// The progress indicator stays up until the server answers with a success
					// flag.
					this.mainMenuManager.lobbyNetwork.PurchaseSeasonTier(seasonTierVirtualGood.tierAdd, result =>
					{
						progressObject.SetActive(false);
						// On success, the tier is added locally and the season data is refreshed
						// before this method runs again, so the availability of every pack is
						// worked out from the new tier.
						if (result)
						{
							mainMenuManager.activityWindow.LocalSeasonTierAddValue(seasonTierVirtualGood.tierAdd);
							mainMenuManager.activityWindow.ForceUpdatePlayerSeasonData();
							FillSeasonTierCategory();
						}
						else
						{
							// On failure, the profile is re-requested so the local state matches
							// the server again.
							mainMenuManager.lobbyNetwork.UpdateProfile();
						}
						
					});
				});
				pi.itemObject.SetActive(true);
				pi.counterObj.SetActive(false);
				pi.selectFrame.SetActive(false);
				pi.advertisementObj.SetActive(false);
				pi.advertisementHeaderObj.SetActive(false);
				pi.presentHeaderObj.SetActive(false);
				pi.productHeaderObj.SetActive(false);
				pi.advertisementTimerObj.SetActive(false);
				pi.inactiveAdvertisementObj.SetActive(false);
				pi.silverCurrencyImageObj.SetActive(false);
				pi.goldCurrencyImageObj.SetActive(true);
				pi.image.gameObject.SetActive(false);
				pi.image2.enabled = true;
				pi.middleDescText.Text = LocalizationManager.GetLocalizedValue("shopSeasonTierDesc");;
				// The reward text appears only when taking the pack from the current tier would
				// give crystals or tokens; otherwise it is emptied, so a reused slot keeps no
				// earlier text.
				mainMenuManager.activityWindow.GetRewardCount(mainMenuManager.activityWindow.CurrentTier, seasonTierVirtualGood.tierAdd, out var crystalsReward, out var tokensReward);
				if (crystalsReward > 0 || tokensReward > 0)
					pi.middleDescText2.Text = LocalizationManager.GetFormat("shopSeasonTierRewardDesc", crystalsReward, tokensReward);
				else
					pi.middleDescText2.Text = "";

				// A player one tier below the end who holds at least 100 battle tokens is counted
				// as already on the last tier. For example, with 30 tiers, tier 29 and 120 tokens:
				// tierEnough becomes 30, so a 1-tier pack gives 31 > 30 and shows the unavailable
				// notice.
				var tierEnough = mainMenuManager.activityWindow.CurrentTier;
				if (tierEnough + 1 == mainMenuManager.activityWindow.GetTierCount() && mainMenuManager.activityWindow.BattleTokens >= 100)
				{
					tierEnough++;
				}

				// The two lines use complementary conditions, so exactly one of the notice and the
				// price button is shown. Without the token bonus, tier 29 + 1 = 30 ≤ 30 keeps the
				// button.
				pi.seasonTierUnavailableTextObj.SetActive(tierEnough + seasonTierVirtualGood.tierAdd > mainMenuManager.activityWindow.GetTierCount());
				pi.priceBtn.SetActive(tierEnough + seasonTierVirtualGood.tierAdd <= mainMenuManager.activityWindow.GetTierCount());
				pi.descText.Text = "";
				pi.name = "product_name";
				pi.code = "product_code";
				pi.itemObject.name = "Season tier item";
				pi.nameText.Text = LocalizationManager.GetLocalizedValue("shopSeasonTierSet" + seasonTierVirtualGood.tierAdd);
				// The sprite path ends in the pack's tierAdd, so each tier amount needs a matching
				// Pack sprite under Resources.
				pi.image2.sprite = Resources.Load<Sprite>("UI/MainMenu/Shop/SeasonTier/Pack" + seasonTierVirtualGood.tierAdd);
				pi.priceObj.SetActive(false);
				pi.priceBtnText.Text = seasonTierVirtualGood.price.ToString();
				pi.fullBtntext.GameObject.SetActive(false);
				createdVIndex++;
			}
			for (int i = createdVIndex; i < createdVirtualProductItems.Count; i++)
				createdVirtualProductItems[i].itemObject.SetActive(false);
			for (int i = 0; i < createdProductItems.Count; i++)
				createdProductItems[i].itemObject.SetActive(false);
			productTemplate.SetActive(false);
			buyButtonObject.SetActive(false);
			descriptionText.Text = "";
			priceText.Text = "";
			itemsLayout.Rebuild();
		}
		
		/// <summary>
		/// Clones the template under the same parent with its local layout kept, then caches every
		/// child the fill methods touch. Each path must exist in the template, or .gameObject or
		/// the later use fails with a null reference.
		/// </summary>
		private ProductItem InstantiateProductItem()
		{
			// worldPositionStays is false, so the clone keeps the template's local position and
			// size inside the list's content.
			var itemObject = Object.Instantiate(productTemplate, productTemplate.transform.parent, false);
			var rectTransform = itemObject.GetComponent<RectTransform>();
			
			var selectFrame = itemObject.transform.Find("Body/SelectFrame").gameObject;
			var priceObj = itemObject.transform.Find("Price").gameObject;
			var priceBtn = itemObject.transform.Find("BuyBtnObj").gameObject;
			var seasonTierUnavailableTextObj = itemObject.transform.Find("SeasonTierUnavailableButtonDesc").gameObject;
			var counterObj = itemObject.transform.Find("Body/CounterBg").gameObject;
			var silverCurrencyImageObj = itemObject.transform.Find("BuyBtnObj/SilverCurrencyImg").gameObject;
			var goldCurrencyImageObj = itemObject.transform.Find("BuyBtnObj/GoldCurrencyImg").gameObject;

			var nameText = itemObject.transform.Find<ITextMeshProUGUIAdapter>("Body/Head/Name");
			var image = itemObject.transform.Find<DownloadableIcon>("Body/ImageFill/Image");
			var image2 = itemObject.transform.Find<Image>("Body/Image2");
			var priceText = itemObject.transform.Find<ITextMeshProUGUIAdapter>("Price/Text");
			var priceBtntext = itemObject.transform.Find<ITextMeshProUGUIAdapter>("BuyBtnObj/CostText");
			var fullBtntext = itemObject.transform.Find<ITextMeshProUGUIAdapter>("BuyBtnObj/FullText");
			var counterText = itemObject.transform.Find<ITextMeshProUGUIAdapter>("Body/CounterBg/CountText");
			var descText = itemObject.transform.Find<ITextMeshProUGUIAdapter>("Body/Desc");
			var middleDescText = itemObject.transform.Find<ITextMeshProUGUIAdapter>("Body/MiddleDesc");
			var middleDescText2 = itemObject.transform.Find<ITextMeshProUGUIAdapter>("Body/MiddleDesc2");
			var advertisementObj = itemObject.transform.Find("BuyBtnObj/Advertisement").gameObject;
			var advertisementHeaderObj = itemObject.transform.Find("AdvertisementHeader").gameObject;
			var advertisementTimerObj = itemObject.transform.Find("AdvertisementTimer").gameObject;
			var presentHeaderObj = itemObject.transform.Find("PresentHeader").gameObject;
			var advertisementTimerText = itemObject.transform.Find("AdvertisementTimer/Text").GetComponent<ITextMeshProUGUIAdapter>();
			var productHeaderObj = itemObject.transform.Find("ProductHeader").gameObject;
			var productDiscontText = itemObject.transform.Find("ProductHeader/Discont").GetComponent<ITextMeshProUGUIAdapter>();
			var inactiveAdvertisementObj = itemObject.transform.Find("InactiveAdvertisement").gameObject;

			return new ProductItem
			{
				itemObject = itemObject, rectTransform = rectTransform, 
				selectFrame = selectFrame, priceObj = priceObj, priceBtn = priceBtn, seasonTierUnavailableTextObj = seasonTierUnavailableTextObj,
				counterObj = counterObj, silverCurrencyImageObj = silverCurrencyImageObj, goldCurrencyImageObj = goldCurrencyImageObj, 
				nameText = nameText, image = image, image2 = image2, priceText = priceText, priceBtnText = priceBtntext, 
				fullBtntext = fullBtntext, counterText = counterText, descText = descText,
				middleDescText = middleDescText, middleDescText2 = middleDescText2, advertisementObj = advertisementObj,
				advertisementHeaderObj = advertisementHeaderObj, advertisementTimerObj = advertisementTimerObj,
				presentHeaderObj = presentHeaderObj, advertisementTimerText = advertisementTimerText,
				productHeaderObj = productHeaderObj, productDiscontText = productDiscontText,
				inactiveAdvertisementObj = inactiveAdvertisementObj
			};
		}

		/// <summary>
		/// Shows a virtual-goods category. VIP and energy drinks are handed to their fillers, and
		/// any other category fills pooled slots with loot boxes whose price shows as text and is
		/// bought through the main buy button after selection.
		/// </summary>
		internal void FillVirtualCategory(string name)
		{
			SetSeasonImageVisible(false);
			advertisementProductItem = null;
			VirtualGood[] goods = new VirtualGood[0];
			// The early return comes after the season image is hidden and the advertisement slot
			// is cleared, so clicking the active category again changes nothing else.
			if (lastSelectedCategory == name)
				return;
			shopUnavailableTextObject.SetActive(false);
			if (lastSelectedCategory != null)
			{
				categoryButtonSelectFrames[lastSelectedCategory].SetActive(false);
			}
			lastSelectedCategory = name;
			categoryButtonSelectFrames[lastSelectedCategory].SetActive(true);
			vipItemsFiller.Clear();
			energyDrinksFiller.Clear();
			
			// VIP and energy-drink goods come from the lobby's VirtualGoodsInfo and are drawn by
			// their fillers. Their entries in virtualGoods are empty, so the slot loop below adds
			// nothing for them.
			switch (name)
			{
				case "VIPItems":
					var analyticsData = new AnalyticsData("VIPItemsShopOpened")
						.AddParam("PreviousScreen", mainMenuManager.GetCurrentScreen().ToString());
					mainMenuManager.lobbyNetwork.SendAnalyticsEvent(analyticsData);
					vipItemsFiller.SetVirtualGoods(mainMenuManager.lobbyNetwork.VirtualGoodsInfo);
					vipItemsFiller.Refresh();
					break;
				case "EnergyDrinkItems":
					energyDrinksFiller.SetVirtualGoods(mainMenuManager.lobbyNetwork.VirtualGoodsInfo);
					energyDrinksFiller.Refresh();
					break;
				default:
					// A category missing from the cache is requested from the lobby and stored in
					// virtualGoods when it arrives; this call returns without drawing slots.
					if (!virtualGoods.ContainsKey(name))
					{
						mainMenuManager.lobbyNetwork.GetVirtualGoods(name, g =>
						{
							virtualGoods[name] = g;
							FillVirtualCategory(name);
						});
						return;
					}
					break;
			}
			// goods holds an empty array for the filler categories, so for them this part of the
			// method only hides both pools and resets the selection.
			goods = virtualGoods[name];
			productTemplate.SetActive(true);
			for (int i = 0; i < goods.Length; i++)
			{
				ProductItem pi;
				// Only newly cloned slots get the SelectVirtualProduct click handler; a reused
				// slot keeps whatever click listener it already has.
				if (i < createdVirtualProductItems.Count)
				{
					pi = createdVirtualProductItems[i];
				}
				else
				{
					pi = InstantiateProductItem();
					// A copy of the loop counter is captured; capturing i itself would make every
					// slot's handler select goods.Length.
					int index = i;
					pi.rectTransform.GetComponent<Button>().onClick.AddListener(() => SelectVirtualProduct(index));
					createdVirtualProductItems.Add(pi);
				}
				pi.itemObject.SetActive(true);
				pi.counterObj.SetActive(false);
				pi.selectFrame.SetActive(false);
				pi.advertisementObj.SetActive(false);
				pi.advertisementHeaderObj.SetActive(false);
				pi.presentHeaderObj.SetActive(false);
				pi.productHeaderObj.SetActive(false);
				pi.advertisementTimerObj.SetActive(false);
				pi.inactiveAdvertisementObj.SetActive(false);
				var good = goods[i];
				pi.name = good.name;
				pi.code = good.code;
				pi.itemObject.name = good.name;
				pi.nameText.Text = LocalizationManager.GetLocalizedValue("chest_" + good.name);
				pi.image.gameObject.SetActive(true);
				pi.image2.enabled = false;
				pi.image.DownloadIcon("Sprites/LootBoxes/" + good.name);
				// A good with a silver cost is shown and stored as silver; otherwise its gold cost
				// is used. For example, costSilver 0 and costGold 40 gives "40" followed by the
				// localized gold name.
				if (good.costSilver > 0)
				{
					pi.priceText.Text = good.costSilver + " " + LocalizationManager.GetLocalizedValue("currencyNameSilver");
					pi.costSilver = good.costSilver;
				}
				else
				{
					pi.priceText.Text = good.costGold + " " + LocalizationManager.GetLocalizedValue("currencyNameGold");
					pi.costGold = good.costGold;
				}
				pi.priceBtn.SetActive(false);
				pi.priceObj.SetActive(true);
				pi.seasonTierUnavailableTextObj.SetActive(false);
			}
			// Slots past the new goods count are hidden, not removed, so a later, longer list can
			// reuse them.
			for (int i = goods.Length; i < createdVirtualProductItems.Count; i++)
				createdVirtualProductItems[i].itemObject.SetActive(false);
			for (int i = 0; i < createdProductItems.Count; i++)
				createdProductItems[i].itemObject.SetActive(false);
			productTemplate.SetActive(false);
			buyButtonObject.SetActive(false);
			descriptionText.Text = "";
			priceText.Text = "";
			itemsLayout.Rebuild();
		}
		
		/// <summary>
		/// Fills the Gold or Silver list from the createdProductItems pool. Gold comes from the
		/// store catalogue and Silver from SilverVirtualGoods with a leading advertisement slot.
		/// Any name other than "Gold" takes the Silver path.
		/// </summary>
		internal void FillCategory(string name)
		{
			SetSeasonImageVisible(false);
			advertisementProductItem = null;
			shopUnavailableTextObject.SetActive(false);
			if (lastSelectedCategory != null)
			{
				categoryButtonSelectFrames[lastSelectedCategory].SetActive(false);
			}
			lastSelectedCategory = name;
			categoryButtonSelectFrames[lastSelectedCategory].SetActive(true);
			productTemplate.SetActive(true);

			// Before the store is initialised, Gold shows no products. For a name the initialised
			// store doesn't list, the dictionary lookup throws.
			var products = mainMenuManager.googlePurchaseManager.IsInitialized ? mainMenuManager.googlePurchaseManager.categories[name] : new GooglePurchaseManager.GoogleProduct[0];
			
			// In the Gold list, a null catalogue entry becomes the advertisement-reward slot and
			// every other entry becomes a store product with its localized price.
			if (name == "Gold")
			{
				for (int i = 0; i < products.Length; i++)
				{
					var product = products[i];
					ProductItem pi;
					if (i < createdProductItems.Count)
					{
						pi = createdProductItems[i];
					}
					else
					{
						pi = InstantiateProductItem();
						createdProductItems.Add(pi);
					}
					pi.itemObject.GetComponent<Button>().onClick.RemoveAllListeners();
                    pi.priceBtn.GetComponent<Button>().onClick.RemoveAllListeners();
					pi.seasonTierUnavailableTextObj.SetActive(false);
					
					// A per-iteration copy of the index, so each price button buys its own slot
					// and not the final loop value.
					int index = i;
					pi.itemObject.SetActive(true);
					pi.counterObj.SetActive(false);
					pi.selectFrame.SetActive(false);
					pi.middleDescText.Text = "";
					pi.middleDescText2.Text = "";
					pi.descText.Text = "";
					pi.image.gameObject.SetActive(true);
					pi.image2.enabled = false;
					// The image's parent is moved back to local y = 0 on every fill, so each
					// reused slot starts from the same vertical position.
					var rectTransform = (RectTransform)pi.image.transform.parent.GetComponent<RectTransform>();
					rectTransform.localPosition = new Vector3(rectTransform.localPosition.x, 0, rectTransform.localPosition.z);

					// Advertisement slot: both the card and its price button call
					// ShowRewardAdvertisement, and it is recorded as advertisementProductItem so
					// Update can draw its countdown and inactive overlay.
					if (product == null)
					{
						pi.itemObject.GetComponent<Button>().onClick.RemoveAllListeners();
						pi.itemObject.GetComponent<Button>().onClick.AddListener(ShowRewardAdvertisement);
						pi.itemObject.SetActive(true);
						pi.counterObj.SetActive(false);
						pi.selectFrame.SetActive(false);
						pi.priceBtn.SetActive(true);
						pi.priceObj.SetActive(false);
						pi.descText.GameObject.SetActive(false);
						pi.advertisementObj.SetActive(true);
						// While the profile has never received this reward, the slot shows the
						// present header and image with no title; after the first reward, it shows
						// the advertisement header, image and title.
						if (mainMenuManager.lobbyNetwork.LocalProfile.advertisementRewardReceiveCount == 0)
						{
							pi.advertisementHeaderObj.SetActive(false);
							pi.presentHeaderObj.SetActive(true);
							pi.image.DownloadIcon("UI/MainMenu/Shop/" + name + "/present_pack");
							pi.nameText.Text = "";
						}
						else
						{
							pi.advertisementHeaderObj.SetActive(true);
							pi.presentHeaderObj.SetActive(false);
							pi.image.DownloadIcon("UI/MainMenu/Shop/" + name + "/advertisement_pack");
							pi.nameText.Text = LocalizationManager.GetLocalizedValue("advertisement_reward");
						}
						pi.productHeaderObj.SetActive(false);
						pi.advertisementTimerObj.SetActive(false);
						pi.inactiveAdvertisementObj.SetActive(true);
						pi.silverCurrencyImageObj.SetActive(false);
						pi.goldCurrencyImageObj.SetActive(false);
						pi.fullBtntext.GameObject.SetActive(false);
						pi.priceBtnText.Text = "";
						pi.priceBtn.GetComponent<Button>().onClick.AddListener(ShowRewardAdvertisement);
						advertisementProductItem = pi;
					}
					else
					{
                        pi.priceBtn.GetComponent<Button>().onClick.AddListener(() => BuyProduct(index));
                        pi.silverCurrencyImageObj.SetActive(false);
                        pi.goldCurrencyImageObj.SetActive(false);
                        pi.advertisementObj.SetActive(false);
						pi.advertisementHeaderObj.SetActive(false);
                        pi.presentHeaderObj.SetActive(false);
                        pi.advertisementTimerObj.SetActive(false);
                        pi.inactiveAdvertisementObj.SetActive(false);
						// The badge is taken by slot position, so the same product gets a
						// different badge if the catalogue order changes. A 0 hides the header.
						int dc = ProductDiscontValues[name][i];
						if (dc == 0)
						{
							pi.productHeaderObj.SetActive(false);
						}
						else
						{
							pi.productHeaderObj.SetActive(true);
							pi.productDiscontText.Text = dc + "%";
						}
						pi.name = product.name;
						pi.code = "code";
						pi.itemObject.name = product.name;
						pi.counterText.Text = products.Length.ToString();
						// The store title is cut at its first "(", if any. For example, "Gold Pack
						// (Game)" is shown as "Gold Pack ".
						string productName = product.product.metadata.localizedTitle;
						var index0 = productName.IndexOf("(", StringComparison.Ordinal);
						if (index0 != -1)
						{
							productName = productName.Remove(index0);
						}

						pi.nameText.Text = productName;
						pi.image.gameObject.SetActive(true);
						pi.image2.enabled = false;
						pi.image.DownloadIcon("UI/MainMenu/Shop/" + name + "/" + product.name);
						pi.priceBtn.SetActive(true);
						pi.priceObj.SetActive(false);
						// lastSelectedCategory equals name here, so this finds the product just
						// read from the same list, and its localized price is shown on the
						// full-width button text.
						var productMetadata = mainMenuManager.googlePurchaseManager.categories[lastSelectedCategory]
							.First(p => p.name == product.name).product.metadata;
						pi.fullBtntext.GameObject.SetActive(true);
						pi.fullBtntext.Text = GooglePurchaseManager.GetLocalizedPrice(productMetadata);
						pi.priceBtnText.Text = "";
					}
				}
			}
			else
			{
				// Silver has one more slot than SilverVirtualGoods has entries; slot 0 is the
				// advertisement slot and slot i shows good i − 1.
				for (int i = 0; i < SilverVirtualGoods.VirtualGoods.Length + 1; i++)
				{
					// For example, with three conversion goods the loop runs i = 0 to 3: i = 0
					// gives null (advertisement), and i = 1 to 3 give goods 0 to 2.
					var product = i == 0 ? null : SilverVirtualGoods.VirtualGoods[i - 1];
					ProductItem pi;
					if (i < createdProductItems.Count)
					{
						pi = createdProductItems[i];
					}
					else
					{
						pi = InstantiateProductItem();
						createdProductItems.Add(pi);
					}

					pi.itemObject.GetComponent<Button>().onClick.RemoveAllListeners();
                    pi.priceBtn.GetComponent<Button>().onClick.RemoveAllListeners();
					pi.itemObject.SetActive(true);
					pi.counterObj.SetActive(false);
					pi.selectFrame.SetActive(false);
					pi.seasonTierUnavailableTextObj.SetActive(false);
					pi.priceBtn.SetActive(true);
					pi.silverCurrencyImageObj.SetActive(false);
					pi.goldCurrencyImageObj.SetActive(true);
					pi.middleDescText.Text = "";
					pi.middleDescText2.Text = "";					
					pi.descText.Text = "";
					pi.image.gameObject.SetActive(true);
					pi.image2.enabled = false;
					var rectTransform = (RectTransform)pi.image.transform.parent.GetComponent<RectTransform>();
					rectTransform.localPosition = new Vector3(rectTransform.localPosition.x, 0, rectTransform.localPosition.z);

					if (product == null)
					{
						pi.itemObject.GetComponent<Button>().onClick.RemoveAllListeners();
						pi.itemObject.GetComponent<Button>().onClick.AddListener(ShowRewardAdvertisement);
						pi.itemObject.SetActive(true);
						pi.counterObj.SetActive(false);
						pi.selectFrame.SetActive(false);
						pi.priceBtn.SetActive(true);
						pi.priceObj.SetActive(false);
						pi.descText.GameObject.SetActive(false);
						pi.advertisementObj.SetActive(true);
						if (mainMenuManager.lobbyNetwork.LocalProfile.advertisementRewardReceiveCount == 0)
						{
							pi.advertisementHeaderObj.SetActive(false);
							pi.presentHeaderObj.SetActive(true);
							pi.image.DownloadIcon("UI/MainMenu/Shop/" + name + "/present_pack");
							pi.nameText.Text = "";
						}
						else
						{
							pi.advertisementHeaderObj.SetActive(true);
							pi.presentHeaderObj.SetActive(false);
							pi.image.DownloadIcon("UI/MainMenu/Shop/" + name + "/advertisement_pack");
							pi.nameText.Text = LocalizationManager.GetLocalizedValue("advertisement_reward");
						}
						pi.productHeaderObj.SetActive(false);
						pi.advertisementTimerObj.SetActive(false);
						pi.inactiveAdvertisementObj.SetActive(true);
						pi.silverCurrencyImageObj.SetActive(false);
						pi.goldCurrencyImageObj.SetActive(false);
						pi.fullBtntext.GameObject.SetActive(false);
						pi.priceBtnText.Text = "";
						pi.priceBtn.GetComponent<Button>().onClick.AddListener(ShowRewardAdvertisement);
						advertisementProductItem = pi;
					}
					else
					{
						// Converting gold to silver is a lobby request, not a store purchase; the
						// price is in gold, so the gold currency icon is shown.
						pi.priceBtn.GetComponent<Button>().onClick.AddListener(() =>
						{
							// The gold check runs when the button is clicked; without enough gold
							// the list switches to the Gold category in place, and no request is
							// sent.
							if (mainMenuManager.lobbyNetwork.LocalProfile.gold < product.price)
							{
								FillCategory("Gold");
								return;
							}
							progressObject.SetActive(true);
							mainMenuManager.lobbyNetwork.ConvertCurrencyRequest(product.name, rewardInfo =>
							{
								progressObject.SetActive(false);
								if (rewardInfo != null)
								{
									// On a non-null reward, the price is taken off the local gold
									// count straight away, so the balance updates before any
									// profile refresh.
									mainMenuManager.lobbyNetwork.LocalProfile.gold -= (uint) product.price;
								}
							});
						});
						pi.silverCurrencyImageObj.SetActive(false);
						pi.goldCurrencyImageObj.SetActive(true);
						pi.advertisementObj.SetActive(false);
						pi.advertisementHeaderObj.SetActive(false);
						pi.presentHeaderObj.SetActive(false);
						pi.advertisementTimerObj.SetActive(false);
						pi.inactiveAdvertisementObj.SetActive(false);
						// i here is the slot position including the advertisement slot, so the
						// first conversion good reads badge index 1.
						int dc = ProductDiscontValues[name][i];
						if (dc == 0)
						{
							pi.productHeaderObj.SetActive(false);
						}
						else
						{
							pi.productHeaderObj.SetActive(true);
							pi.productDiscontText.Text = dc + "%";
						}
						pi.name = product.name;
						pi.code = "code";
						pi.itemObject.name = product.name;
						pi.counterText.Text = products.Length.ToString();
						pi.nameText.Text = LocalizationManager.GetLocalizedValue(product.name);
						pi.image.gameObject.SetActive(true);
						pi.image2.enabled = false;
						pi.image.DownloadIcon("UI/MainMenu/Shop/" + name + "/" + product.name);
						pi.fullBtntext.GameObject.SetActive(false);
						pi.priceBtnText.Text = product.price.ToString();
					}
				}
			}
			
			// The virtual pool is hidden in full because neither the Gold nor the Silver list uses
			// it.
			for (int i = 0; i < createdVirtualProductItems.Count; i++)
				createdVirtualProductItems[i].itemObject.SetActive(false);
			// Hiding starts after the slots just filled: the store product count for Gold, and
			// the Silver category's own count of slots for Silver.
			for (int i = name == "Gold" ? products.Length : SilverVirtualGoods.VirtualGoods.Length + 1; i < createdProductItems.Count; i++)
				createdProductItems[i].itemObject.SetActive(false);
			
			// The fillers are cleared last, after both pools have been set, so no VIP or
			// energy-drink content stays drawn over the currency list.
			vipItemsFiller.Clear();
			energyDrinksFiller.Clear();
			productTemplate.SetActive(false);
			buyButtonObject.SetActive(false);
			descriptionText.Text = "";
			priceText.Text = "";
			itemsLayout.Rebuild();
		}


		/// <summary>
		/// Grants the shop advertisement reward once the cooldown has passed. The first reward ever
		/// is given directly; later ones need a finished rewarded advertisement.
		/// </summary>
		private void ShowRewardAdvertisement()
		{
			// A click during the cooldown does nothing; Update's timer shows how long is left.
			if (DateTime.UtcNow < mainMenuManager.lobbyNetwork.LocalProfile.advertisementRewardReceiveDatetime + AdvertisementReceiveDelay)
				return;

			// A receive count of 0 matches the present-pack display the fill methods chose, so the
			// first reward skips the advertisement.
			if (mainMenuManager.lobbyNetwork.LocalProfile.advertisementRewardReceiveCount == 0)
			{
				UpdateAfterShowAdvertisement();
				return;
			}
			
			// Without a rewarded advertisement ready, the error window is shown and the outcome is
			// still sent to analytics as unavailable.
			if (Main.AdvertisementProvider.IsRewardedAvailable)
			{
				Main.AdvertisementProvider.ShowRewarded(result =>
				{
					// Only Finished grants the reward. Failed and Unavailable show the error
					// window, any other result does neither, and every result is sent to
					// analytics.
					if (result == Client.Advertisements.AdvertisementShowResult.Finished)
					{
						UpdateAfterShowAdvertisement();
					}
					else if (result == Client.Advertisements.AdvertisementShowResult.Failed ||
					         result == Client.Advertisements.AdvertisementShowResult.Unavailable)
					{
						mainMenuManager.advertisementErrorWindow.Show();
					}
					Main.SendToAnalyticsAdvertisementShowResult(true, result, "Shop");
				});
			}
			else
			{
				mainMenuManager.advertisementErrorWindow.Show();
				Main.SendToAnalyticsAdvertisementShowResult(true, Client.Advertisements.AdvertisementShowResult.Unavailable,
					"Shop");
			}
		}

		/// <summary>
		/// Records the reward in the local profile first, so the cooldown and timer start at once,
		/// and then asks the lobby to grant it, showing the reward window only for a non-null
		/// result.
		/// </summary>
		private void UpdateAfterShowAdvertisement()
		{
			// Raising the count means the next fill shows the advertisement header instead of the
			// present header.
			mainMenuManager.lobbyNetwork.LocalProfile.advertisementRewardReceiveCount++;
			mainMenuManager.lobbyNetwork.LocalProfile.advertisementRewardReceiveDatetime = DateTime.UtcNow;
			mainMenuManager.lobbyNetwork.GiveAdvertisementRewardInShop(rewardInfo =>
			{
				if (rewardInfo != null)
				{
					mainMenuManager.ShowAdsReward(rewardInfo, false);
				}
			});
		}

		/// <summary>
		/// Highlights one virtual slot and shows its description and price in the shared texts. It
		/// clears the frames in both pools first, so only one frame is ever lit, and it sets the
		/// flag the buy button uses to take the virtual path.
		/// </summary>
		private void SelectVirtualProduct(int index)
		{
			foreach (var productItem in createdProductItems)
			{
				productItem.selectFrame.SetActive(false);
			}

			foreach (var productItem in createdVirtualProductItems)
			{
				productItem.selectFrame.SetActive(false);
			}

			virtualGood = true;
			lastSelectedProductIndex = index;
			var selectedProduct = createdVirtualProductItems[index];
			selectedProduct.selectFrame.SetActive(true);
			// The good is found by code in the cached list of the current category; First throws
			// if the slot's code is not in that list.
			var vGood = virtualGoods[lastSelectedCategory].First(p => p.code == selectedProduct.code);
			descriptionText.Text = LocalizationManager.GetLocalizedValue("chestDescr_" + vGood.code);
			// The price uses the same rule as the slot: silver when its silver cost is positive,
			// gold otherwise.
			if (vGood.costSilver > 0)
			{
				priceText.Text = vGood.costSilver + " " + LocalizationManager.GetLocalizedValue("currencyNameSilver");
			}
			else
			{
				priceText.Text = vGood.costGold + " " + LocalizationManager.GetLocalizedValue("currencyNameGold");
			}
			buyButtonObject.SetActive(true);
		}
        
		/// <summary>
		/// Called from Gold price buttons with the slot index. It marks the selection as a store
		/// product, shows the progress indicator, starts the store purchase by the slot's product
		/// name, and sends a PurchaseInShop analytics event with that name.
		/// </summary>
		private void BuyProduct(int index)
		{
			virtualGood = false;
			lastSelectedProductIndex = index;
			progressObject.SetActive(true);
			
			var purchaseAnalytics = new AnalyticsData("PurchaseInShop");
			if (virtualGood)
			{
				uint g = mainMenuManager.lobbyNetwork.LocalProfile.gold;
				uint s = mainMenuManager.lobbyNetwork.LocalProfile.silver;
				var x = createdVirtualProductItems[lastSelectedProductIndex];
				if (x.costSilver > s)
				{
					mainMenuManager.ShowShop("Silver");
					progressObject.SetActive(false);
					return;
				}

				if (x.costGold > g)
				{
					mainMenuManager.ShowShop("Gold");
					progressObject.SetActive(false);
					return;
				}
				mainMenuManager.lobbyNetwork.BuyVirtualGood(createdVirtualProductItems[lastSelectedProductIndex].code, resp =>
				{
					if (resp.HasError)
					{
						progressObject.SetActive(false);
						return;
					}

					VirtualPurchaseResult(resp.rewardInfo);
				});
				purchaseAnalytics.AddParam("name", createdVirtualProductItems[lastSelectedProductIndex].code);
			}
			else
			{
				mainMenuManager.googlePurchaseManager.BuyProduct(createdProductItems[lastSelectedProductIndex].name, 0, PurchaseResult);
				purchaseAnalytics.AddParam("name", createdProductItems[lastSelectedProductIndex].name);
			}
					
			mainMenuManager.lobbyNetwork.SendAnalyticsEvent(purchaseAnalytics);
		}
		
		/// <summary>
		/// Highlights one store slot and shows the store's description and price for it, clearing
		/// every frame in both pools first and switching the buy button to the store path.
		/// </summary>
		private void SelectProduct(int index)
		{
			foreach (var productItem in createdProductItems)
			{
				productItem.selectFrame.SetActive(false);
			}

			foreach (var productItem in createdVirtualProductItems)
			{
				productItem.selectFrame.SetActive(false);
			}

			virtualGood = false;
			lastSelectedProductIndex = index;
			var selectedProduct = createdProductItems[index];
			selectedProduct.selectFrame.SetActive(true);
			// The metadata is looked up by name in the current category's store list; First throws
			// if the slot's name is missing there.
			var productInfo = mainMenuManager.googlePurchaseManager.categories[lastSelectedCategory].First(p=>p.name == selectedProduct.name).product.metadata;
			descriptionText.Text = productInfo.localizedDescription;
			// The price is shown as the store's localized price followed by its ISO currency code,
			// separated by one space.
			priceText.Text = productInfo.localizedPrice + " " + productInfo.isoCurrencyCode;
			buyButtonObject.SetActive(true);		
		}

		/// <summary>
		/// A non-null reward is wrapped as a chest named after the bought slot and shown through
		/// the main menu. The progress indicator is hidden either way.
		/// </summary>
		private void VirtualPurchaseResult(RewardInfo rewardInfo)
		{
			if (rewardInfo != null)
			{
				var product = createdVirtualProductItems[lastSelectedProductIndex];
				var chestInfo = new ChestInfo
				{
					name = product.name,
					crackingTime = -1,
					reward = rewardInfo
				};
				mainMenuManager.ShowBoughtChest(chestInfo);
			}

			progressObject.SetActive(false);
		}

		/// <summary>
		/// Only closes the progress indicator; the success flag is not used here.
		/// </summary>
		private void PurchaseResult(bool success)
		{
			progressObject.SetActive(false);
		}

		#region View
		
		/// <summary>
		/// Every opening starts on the Gold category, whatever was selected before the shop was
		/// hidden.
		/// </summary>
		public override void Show()
		{
			base.Show();
			FillCategory("Gold");
		}

		#endregion View

		/// <summary>
		/// Does nothing while hidden. Otherwise, once the profile is received, it refreshes
		/// whichever filler holds content, then updates the advertisement slot's overlay and
		/// countdown.
		/// </summary>
		internal void Update()
		{
			if (!IsVisible)
				return;
			if (mainMenuManager.lobbyNetwork != null && mainMenuManager.lobbyNetwork.ProfileReceived)
			{
				// The VIP filler is checked first, so if both report filled only the VIP one is
				// refreshed. The energy-drink filler also gets the profile's
				// advertisement-available time.
				if (vipItemsFiller.IsFilled)
				{
					vipItemsFiller.Refresh();
					vipItemsFiller.SetVirtualGoods(mainMenuManager.lobbyNetwork.VirtualGoodsInfo);
				}
				else if (energyDrinksFiller.IsFilled)
				{
					energyDrinksFiller.SetVirtualGoods(mainMenuManager.lobbyNetwork.VirtualGoodsInfo);
					energyDrinksFiller.SetAdsRewardAvailableTime(
						mainMenuManager.lobbyNetwork.LocalProfile.EnergyDrinkAdsAvailableTime);
					energyDrinksFiller.Refresh();
				}
			}

			// The countdown runs only while a Gold or Silver list has placed an advertisement
			// slot.
			if (advertisementProductItem != null)
			{
				var currentDatetime = DateTime.UtcNow;
				// Once the cooldown is over, the overlay and timer are hidden and the method
				// returns, so the slot looks active again.
				if (currentDatetime >= mainMenuManager.lobbyNetwork.LocalProfile.advertisementRewardReceiveDatetime + AdvertisementReceiveDelay)
				{
					advertisementProductItem.inactiveAdvertisementObj.SetActive(false);
					advertisementProductItem.advertisementTimerObj.SetActive(false);
					return;
				}

				advertisementProductItem.inactiveAdvertisementObj.SetActive(true);
				advertisementProductItem.advertisementTimerObj.SetActive(true);
				TimeSpan remainingTime = mainMenuManager.lobbyNetwork.LocalProfile.advertisementRewardReceiveDatetime +
				                         AdvertisementReceiveDelay - currentDatetime;
				// The format depends on time left. For example, 1 h 20 min 5 s uses the
				// hours-minutes-seconds text (1, 20, 5); 4 min 9 s uses minutes and seconds; 45 s
				// uses seconds only.
				if (remainingTime.TotalHours >= 1)
				{
					advertisementProductItem.advertisementTimerText.Text = LocalizationManager.GetFormat("advertisement_timer_hms",
						remainingTime.Hours, remainingTime.Minutes, remainingTime.Seconds);
				}
				else if (remainingTime.TotalMinutes >= 1)
				{
					advertisementProductItem.advertisementTimerText.Text = LocalizationManager.GetFormat("advertisement_timer_ms", 
						remainingTime.Minutes, remainingTime.Seconds);
				}
				else
				{
					advertisementProductItem.advertisementTimerText.Text = LocalizationManager.GetFormat("advertisement_timer_s", 
						remainingTime.Seconds);
				}
			}
		}

		/// <summary>
		/// Passes the used-item effect on to the VIP filler only while the shop is visible.
		/// </summary>
		public void PlayVIPItemUsed()
		{
			if (!IsVisible)
				return;
			vipItemsFiller.PlayItemUsed();
		}
	}
}
