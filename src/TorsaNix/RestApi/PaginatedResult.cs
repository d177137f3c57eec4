using System.Collections.Generic;

namespace TorsaNix.RestApi
{
	/// <summary>
	/// One page of a longer list: the elements from Start on, and how many the whole list holds.
	/// </summary>
	public class PaginatedResult<T>
	{
		public List<T> Elements { get; set; } = new List<T>();

		/// <summary>
		/// The number of elements in the whole list, not only in this page.
		/// </summary>
		public int TotalElement { get; set; }

		/// <summary>
		/// The zero-based offset of the page's first element in the whole list.
		/// </summary>
		public int Start { get; set; }

		public int Size { get; set; }
	}
}
