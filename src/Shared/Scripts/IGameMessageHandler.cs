namespace Shared.Scripts
{
	/// <summary>
	/// Receives the messages sent up from its children; returning true stops the message there.
	/// </summary>
	public interface IGameMessageHandler
	{
		bool HandleMessage(IGameMessage msg);
	}
}
