namespace Client.Game.Items
{
    /// <summary>
    /// Weighs the loot around the local avatar against what it already carries. The pickup view
    /// makes one for its match; nothing in the match asks it anything yet.
    /// </summary>
    internal class LocalAvatarItemsComparer
    {
        internal LocalAvatarItemsComparer(GameManager gameManager)
        {
        }
    }
}
