/*
 * Passes the base builder's TargetObject and IsVisibleAtStart to each new AlphaScaleConcealer and
 * registers it with the one updater that every concealer it builds shares.
 */
namespace Client.UI.Concealers.Builders
{
    /// <summary>
    /// Builds AlphaScaleConcealers driven by the given updater.
    /// </summary>
    internal class AlphaScaleConcealerBuilder : ConcealerBuilder
    {
        private readonly IObservable<IUpdatable> updater;

        public AlphaScaleConcealerBuilder(IObservable<IUpdatable> updater)
        {
            this.updater = updater;
        }

        public override IObjectConcealer BuildConcealer()
        {
            var concealer = new AlphaScaleConcealer(TargetObject, IsVisibleAtStart);
            concealer.SetUpdater(updater);
            return concealer;
        }
    }
}
