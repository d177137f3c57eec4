namespace Shared.Scripts.Localize
{
	/// <summary>
	/// A value put into a localised text in place of every occurrence of its token.
	/// </summary>
	public class LocaleParam
	{
		public string ParamToken;
		public object Value;

		public LocaleParam(string paramToken, object value)
		{
			ParamToken = paramToken;
			Value = value;
		}
	}
}
