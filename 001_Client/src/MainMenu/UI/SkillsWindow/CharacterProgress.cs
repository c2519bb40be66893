/*
 * Shows how close a character is to being unlocked: a fill bar, a cards count, the price of the
 * missing cards and the matching character picture. Init reads a CharacterInfo and stores the
 * computed cost, and the buy button raises OnBuyButtonClick with that stored cost.
 */
using System;
using Client.Game;
using Client.Lobby;
using Client.Network.Lobby;
using Client.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.SkillsWindow
{
    public delegate void OpenCharacterAction(float cost);
    
    public class CharacterProgress
    {
        private GameObject gameObject;
        private GameObject[] characterImages;
        private Image progressImg;
        private ITextMeshProUGUIAdapter buyCardsLabel;
        private ITextMeshProUGUIAdapter cardsCountLabel;

        public event OpenCharacterAction OnBuyButtonClick;
        
        private float cost;
        
        public CharacterProgress(Transform transform)
        {
            gameObject = transform.gameObject;
            progressImg = transform.FindChildComponent<Image>("ProgressFill");
            buyCardsLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("BuyCardsText");
            cardsCountLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("CardsCountText");
            Array types = Enum.GetValues(typeof(CharacterType));
            // Bandit gets no picture, and the other types are stored at their integer value.
            characterImages = new GameObject[types.Length-1];
            foreach (CharacterType type in types)
            {
                if(type == CharacterType.Bandit)
                    continue;
                characterImages[(int)type] = transform.Find("CharacterMask/" + type).gameObject;
            }

            // The lambda reads cost at click time, so it reports the value from the latest Init,
            // or 0 before any.
            transform.FindChildComponent<Button>("BuyButton").onClick.
                AddListener(() => OnBuyButtonClick?.Invoke(cost));
        }

        public void Init(CharacterInfo characterInfo)
        {
            // A null record only logs a warning, and the previous picture, bar and labels stay as
            // they were.
            if (characterInfo == null)
            {
                Debug.LogWarning("characterInfo == null");
                return;
            }

            SetCharacterImage(characterInfo.type);
            
            progressImg.fillAmount = characterInfo.needCards == 0 ? 0f :
                (float)characterInfo.cardsCount / characterInfo.needCards;

            // Example: needCards 10, cardsCount 4 and cardCost 2.5 give a fill of 0.4, 6 cards to
            // buy, a cost of 15 and the label 4/10. More cards than needed clamp to 0, so the cost
            // is 0 and the open text is shown.
            int countCardsBuying = characterInfo.needCards - characterInfo.cardsCount;
            if (countCardsBuying < 0)
                countCardsBuying = 0;
            cost = countCardsBuying * characterInfo.cardCost;

            buyCardsLabel.Text = cost == 0f ?
                LocalizationManager.GetLocalizedValue("openCharacter") :
                LocalizationManager.GetFormat("buyCharacterCards", countCardsBuying.ToString(), cost);
            cardsCountLabel.Text = $"{characterInfo.cardsCount}/{characterInfo.needCards}";
        }

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        private void SetCharacterImage(int characterType)
        {
            for (int i = 0; i < characterImages.Length; i++)
            {
                // Only the picture whose index equals the type stays active, and a type outside
                // the array hides them all.
                characterImages[i].SetActive(i == characterType);
            }
        }
    }
}
