/*
 * Anything whose value can be lowered by a float amount.
 */
namespace Client.MonoBehaviours.ProgressBar.Utils
{
    public interface IDecrementable
    {
        void DecrementValue(float dec);
    }
}
