/*
 * Covers the main menu with a waiting screen from authorization until the player's profile
 * arrives. Update must be called repeatedly, and each call may first build and show the screen and
 * then may hide it. The screen field is the only state recording whether a screen is up. While the
 * screen is shown, the menu's raycaster is disabled so the menu underneath takes no clicks.
 */
using System;
using UnityEngine;
using Client.Network.Lobby;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    public class WaitingProfileScreen
    {																		
        Transform screenPrefab = null;
        Screen screen = null;
        ILobbyNetwork lobby;
        GraphicRaycaster raycaster;

        public WaitingProfileScreen(ILobbyNetwork lobbyNetwork, GraphicRaycaster menuRaycaster)
        {
            raycaster = menuRaycaster;
            lobby = lobbyNetwork;
            screenPrefab = Resources.Load<Transform>("Prefabs/UI/MainMenu/WaitingProfileScreen");
        }

        public void Update()
        {
            UpdateShow();
            UpdateHide();
        }

        void UpdateShow()
        {
            // A non-null screen blocks a second instance, so only one screen is built per wait.
            if (lobby.IsAuthorized && screen == null && !lobby.ProfileReceived)
            {
                screen = BuildScreen();
                screen.Show();
                raycaster.enabled = false;
            }
        }

        void UpdateHide()
        {
            if (screen != null && (!lobby.IsAuthorized || lobby.ProfileReceived))
            {
                screen.Hide();
                // Destruction waits for the hide clip's length so the fade can finish. Clearing
                // the field at once lets a new screen be built if the wait starts again.
                screen.Destroy(screen.HideAnimLength);
                screen = null;
                raycaster.enabled = true;
            }
        }

        private Screen BuildScreen()
        {
            var waitingProfileTransform = UnityEngine.Object.Instantiate(screenPrefab);
            var waitingUI = new Screen(waitingProfileTransform);            

            return waitingUI;
        }
        
        class Screen
        {
            static string showAnimName = "ShowMenuAlpha";
            static string hideAnimName = "HideMenuAlpha";

            private Animation anim = null;
            private Transform root = null;
            
            public Screen(Transform root)
            {                
                anim = root.GetComponent<Animation>();
                this.root = root;
            }

            public float HideAnimLength { get { return anim[hideAnimName].length;} }

            public void Show()
            {
                anim.Play(showAnimName);                
            }

            public void Hide()
            {                
                anim.Play(hideAnimName);
            }

            public void Destroy(float timeDelay)
            {
                UnityEngine.Object.Destroy(root.gameObject, timeDelay);
            }
        }
    }
}
