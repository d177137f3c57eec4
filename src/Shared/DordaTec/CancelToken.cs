/*
 * One-way flag: once Cancel is called, Cancelled stays true for the rest of the token's life.
 */
namespace Shared.DordaTec
{
	class CancelToken
	{
		public CancelToken()
		{}
		
		public bool Cancelled { get; private set; } = false;

		public void Cancel()
		{
			Cancelled = true;
		}
	}
}
