using UnityEngine;

namespace Shared.Scripts
{
	/// <summary>
	/// The curtains as their owner drives them: loading, and opening or closing by hand.
	/// </summary>
	public interface ICurtainsController : ICurtains
	{
		Coroutine Open();
		Coroutine Close();
		bool IsReady { get; }
		void Load(IAsyncRunner runner);
	}
}
