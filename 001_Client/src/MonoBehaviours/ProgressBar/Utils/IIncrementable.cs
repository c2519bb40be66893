/*
 * Anything whose value can be raised by a float amount.
 */
namespace Client.MonoBehaviours.ProgressBar.Utils
{
    public interface IIncrementable
    {
        void IncrementValue(float inc);
    }
}
