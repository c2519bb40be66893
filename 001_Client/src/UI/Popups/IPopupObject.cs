/*
 * Popup contract: show, hide, a visibility flag and a scale factor.
 */
namespace Client.UI.Popups {
    interface IPopupObject {
        void Show();
        void Hide();

        bool IsVisible { get; }
        void SetScaleFactor(float scale);
    }
}
