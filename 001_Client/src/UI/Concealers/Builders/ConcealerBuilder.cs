using UnityEngine;

namespace Client.UI.Concealers.Builders
{
    /// <summary>
    /// Builds the concealer of the object set as TargetObject, visible at start or not. The
    /// settings stay for the next build.
    /// </summary>
    internal abstract class ConcealerBuilder
    {
        public GameObject TargetObject { get; set; }
        public bool IsVisibleAtStart { get; set; }

        public abstract IObjectConcealer BuildConcealer();
    }
}
