namespace Shared.Scripts
{
	/// <summary>
	/// A scene root that is handed a parameter when it is loaded.
	/// </summary>
	public abstract class SceneRootT<TParam> : SceneRoot
	{
		public TParam Parameter { get; set; }
	}
}
