namespace Shared.Scripts.Audio
{
	/// <summary>
	/// What a sound effect does about matching clips that are already playing: nothing, not play
	/// itself, or fade the others out.
	/// </summary>
	public enum ExclusiveMode
	{
		None,
		PreventSelf,
		StopOthers
	}
}
