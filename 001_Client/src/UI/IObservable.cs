/*
 * Generic add and remove registration for observers of type T.
 */
#region

#endregion

namespace Client.UI {
    interface IObservable<T> {
        void AddObserver(T observer);
        void RemoveObserver(T observer);
    }
}
