/*
 * Show and hide contract with a visibility flag and ButtonClickedEvent hooks for shown and hidden.
 */
using UnityEngine.UI;

namespace Client.UI.Concealers {
    interface IObjectConcealer {
        bool IsVisible { get; }

        void Show();
        void Hide();

        Button.ButtonClickedEvent OnShownUp { get; }
        Button.ButtonClickedEvent OnHiddenDown { get; }
    }
}
