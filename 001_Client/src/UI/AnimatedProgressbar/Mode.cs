/*
 * Progress bar animation modes for a decreasing or an increasing difference.
 */
namespace Client.UI.AnimatedProgressbar {
    public enum Mode {
        DiffDecrease,
        DiffIncreaseAndStay
    }
}
