namespace Shared.Scripts.UI
{
	/// <summary>
	/// A component that lays itself out by code; UIUtils asks every one under an object to do so.
	/// </summary>
	public interface ICustomLayoutElement
	{
		void DoLayout();
	}
}
