namespace Client.Game
{
	/// <summary>
	/// The match's reflections. The match makes one as it loads; nothing asks it anything yet.
	/// </summary>
	internal class ReflectionManager
	{
	}
}
