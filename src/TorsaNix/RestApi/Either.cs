namespace TorsaNix.RestApi
{
	/// <summary>
	/// Either a value or an error, never both: what a builder gives back.
	/// </summary>
	public class Either<L, R>
	{
		private Either(L value, R error, bool hasError)
		{
			Value = value;
			Error = error;
			HasError = hasError;
		}

		/// <summary>
		/// The value; the default one when there is an error.
		/// </summary>
		public L Value { get; private set; }

		/// <summary>
		/// The error; the default one (null for classes and arrays) when there is a value.
		/// </summary>
		public R Error { get; private set; }

		public bool HasError { get; private set; }

		public static Either<L, R> FromValue(L value)
		{
			return new Either<L, R>(value, default(R), false);
		}

		public static Either<L, R> FromError(R error)
		{
			return new Either<L, R>(default(L), error, true);
		}
	}
}
