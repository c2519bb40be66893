/*
 * Drives the 3D character shown in the main menu: it keeps one scene object per character type,
 * switches which one is visible, applies a skin through the mesh creator and plays poses on the
 * current character's animator. Hide and Show toggle the current character together with the rock
 * object, and Enabled stops SetCharacterType from revealing a character while hidden. Update must
 * run every frame so the idle timer can replay the inspection pose.
 */
using System;
using UnityEngine;
using Client.UI;
using Client.Game;

namespace Client.MainMenu
{
	class Character3d 
    {
		private GameObject[] characterPrefabs;
        /// <summary>
        /// Filled lazily by SetCharacterType: the first call for a character creates its skin
        /// operation, and later calls reuse it to swap skins.
        /// </summary>
        private CharacterSkinnedMeshCreator.ISkinnedMeshCreateOperation[] characterSkinOperation;
        private CharacterAnimatorFacadeUI[] characterAnimators;
		private CharacterType currentCharacter = CharacterType.SpecialForce;
		private static float inspectionPoseInterval = 17f;
		private float stateChangedTime;
        private GameObject rockObj;
		public bool Enabled { get; private set; } = true;
		
		public Character3d(Transform characterTransform)
		{
			Array types = Enum.GetValues(typeof(CharacterType));
			// The arrays hold one slot fewer than the enum has values, filled in enum value order,
			// so the last value gets no object. All lookups index by the enum cast to int.
			characterPrefabs = new GameObject[types.Length-1];
			characterAnimators = new CharacterAnimatorFacadeUI[types.Length-1];
			characterSkinOperation = new CharacterSkinnedMeshCreator.ISkinnedMeshCreateOperation[types.Length-1];
			for (int i = 0; i < characterPrefabs.Length; i++)
			{
			    string type = types.GetValue(i).ToString();
				characterPrefabs[i] = characterTransform.Find(type).gameObject;
				characterAnimators[i] = characterPrefabs[i].GetComponent<CharacterAnimatorFacadeUI>();
            }
            rockObj = GameObject.Find("UI_Rock");
		}

		public void Hide()
		{
			Enabled = false;
			characterPrefabs[(int)currentCharacter].gameObject.SetActive(false);
            rockObj.SetActive(false);
		}

		public void Show()
		{
			Enabled = true;
			characterPrefabs[(int)currentCharacter].gameObject.SetActive(true);
            rockObj.SetActive(true);
		}

        public void SetCharacterType(CharacterType type, bool isUnlocked, string skinName)
        {
            for (int i = 0; i < characterPrefabs.Length; i++)
            {
                bool active = i == (int)type;
                if (active)
                {
                    characterPrefabs[i].GetComponent<CustomizationItems3d.Builders.CharacterUI>().CharacterUnlocked = isUnlocked;
                    if (characterSkinOperation[i] == null)
                         characterSkinOperation[i] = CharacterSkinnedMeshCreator.RequestCreate(characterPrefabs[i].transform, skinName, true);
                    else
                        CharacterSkinnedMeshCreator.RequestReplace(characterSkinOperation[i], skinName, true);
                }
                characterPrefabs[i].SetActive(active && Enabled);
            }
            currentCharacter = type;
		}

		public void SetMatchSearchingPose()
		{
		    PlayPoseAnim(AnimationPose.Preparation);
		}

	    public void PlayCharacterUnlocked()
	    {
            PlayPoseAnim(AnimationPose.Unlocked);
        }

        public void CancelMatchSearchingPose()
        {
            PlayPoseAnim(AnimationPose.Inspection);			
		}

        public void Update()
        {
            stateChangedTime += Time.deltaTime;
            // Any pose call resets the timer, so inspection replays after more than 17 seconds
            // without one.
            if (stateChangedTime > inspectionPoseInterval)
                PlayPoseAnim(AnimationPose.Inspection);
        }

        void PlayPoseAnim(AnimationPose pose)
        {
			if (characterPrefabs[(int)currentCharacter].activeSelf && characterAnimators[(int)currentCharacter] != null)
				characterAnimators[(int)currentCharacter].PlayPoseAnim(pose);
			// The timer resets even when the character is hidden and no animation plays.
			stateChangedTime = 0;
        }
    }
}
