/*
 * Manages a single canvas instantiated from a prefab, used as a message window, and forwards its
 * button clicks to OnButtonClick. Show builds the canvas on first use and returns a WindowState
 * whose chained setters fill its texts; Hide destroys the canvas, so the next Show builds a fresh
 * one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Client
{
	internal class MessageWindow
	{

		public event Action OnButtonClick;

		private GameObject errorCanvasObject;
		
		WindowState state;

		public WindowState Show()
		{
			state = CreateWindow();

			return state;
		}

		public void Hide()
		{
			DestroyWindow();
		}

		/// <summary>
		/// While the canvas exists, the cached state is returned unchanged, so repeated Show calls
		/// neither duplicate the window nor stack click listeners.
		/// </summary>
		WindowState CreateWindow()
		{
			WindowState windowState = state;
			if (errorCanvasObject == null)
			{
				errorCanvasObject = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/LobbyConnectionCanvas"));


				// The event is read at click time, so handlers subscribed after Show still receive
				// clicks.
				errorCanvasObject.transform.Find("Window/Border/ReconnectButton").gameObject.GetComponent<Button>().onClick.AddListener(() => { OnButtonClick?.Invoke(); });
				windowState = new WindowState(errorCanvasObject.transform);
			}
			return windowState;
		}

		void DestroyWindow()
		{
			if (errorCanvasObject != null)
			{
				UnityEngine.Object.Destroy(errorCanvasObject);
				errorCanvasObject = null;
				state = null;
			}
		}

		/// <summary>
		/// Finds the Text components once, when the state is built; each setter returns this so
		/// calls chain, for example Show().SetTitle(title).SetText(body).
		/// </summary>
		public class WindowState
		{
			Text stateText;
			Text errorWindowText;
			Text errorWindowText2;
			Text buttonText;

			Transform windowRoot;

			public WindowState(Transform windowRoot)
			{
				this.windowRoot = windowRoot;
				stateText = windowRoot.transform.Find<Text>("StateText");
				errorWindowText = windowRoot.transform.Find<Text>("Window/Border/Text");
				errorWindowText2 = windowRoot.transform.Find<Text>("Window/Border/Text2");
				buttonText = windowRoot.transform.Find<Text>("Window/Border/ReconnectButton/Text");
			}

			public WindowState SetStateText(string text)
			{
				stateText.text = text;
				return this;
			}
			public WindowState SetText(string text)
			{
				errorWindowText.text = text;
				return this;
			}

			public WindowState SetButtonText(string text)
			{
				buttonText.text = text;
				return this;
			}

			public WindowState SetTitle(string text)
			{
				errorWindowText2.text = text;
				return this;
			}

			public WindowState SetVersionCheckError(bool value)
			{
				// This child is looked up on every call rather than cached.
				windowRoot.transform.Find("AdditionalInfoObj").gameObject.SetActive(value);

				return this;
			}
		}
	}
}
