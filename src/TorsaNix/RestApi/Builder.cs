using System.Collections.Generic;

namespace TorsaNix.RestApi
{
	/// <summary>
	/// Base of the builders: they collect values through chained calls, and Build checks them and
	/// makes the object, or gives back what is wrong.
	/// </summary>
	public abstract class Builder<T>
	{
		/// <summary>
		/// One thing wrong with the values given: which field, and why.
		/// </summary>
		public class BuilderErrors
		{
			public BuilderErrors(string field, string reason)
			{
				Field = field;
				Reason = reason;
			}

			public string Field { get; private set; }
			public string Reason { get; private set; }

			public override string ToString()
			{
				return Field + ": " + Reason;
			}
		}

		/// <summary>
		/// Makes the object. With checkRequired, every field that a complete object needs must have
		/// been given; without it only the values given are checked.
		/// </summary>
		public Either<T, BuilderErrors[]> Build(bool checkRequired)
		{
			var errors = new List<BuilderErrors>();
			Check(checkRequired, errors);
			if (errors.Count > 0)
			{
				return Either<T, BuilderErrors[]>.FromError(errors.ToArray());
			}

			return Either<T, BuilderErrors[]>.FromValue(Make());
		}

		protected abstract void Check(bool checkRequired, List<BuilderErrors> errors);

		protected abstract T Make();
	}
}
