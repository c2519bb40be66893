/*
 * Object with an Update call that is handed its updater, an IObservable of IUpdatable.
 */
namespace Client.UI {
    interface IUpdatable {
        void Update();
        void SetUpdater(IObservable<IUpdatable> updater);
    }
}
