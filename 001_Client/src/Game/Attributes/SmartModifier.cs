namespace Client.Game.Attributes
{
    /// <summary>
    /// A flat addition to an attribute that is attached by reference, so changing its value
    /// changes the attribute at once without rebuilding the container.
    /// </summary>
    internal class SmartModifier
    {
        internal float value;
    }
}
