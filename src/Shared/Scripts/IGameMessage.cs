namespace Shared.Scripts
{
	/// <summary>
	/// A message a UI element sends up its hierarchy with GameMessage.SendMsgUp.
	/// </summary>
	public interface IGameMessage
	{
	}
}
