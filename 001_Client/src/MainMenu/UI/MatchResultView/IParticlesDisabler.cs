/*
 * Single-method contract for hiding the particles on a match result view.
 */
namespace Client.MainMenu.UI.MatchResultView
{
    internal interface IParticlesDisabler
    {
        void HideParticles();
    }
}
