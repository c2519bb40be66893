/*
 * Minimal show and hide contract for a menu view.
 */
namespace Client.UI {
    public interface IMenuView {
        void Show();
        void Hide();
    }
}
