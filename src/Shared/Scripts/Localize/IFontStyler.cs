using Shared.Scripts.UI;

namespace Shared.Scripts.Localize
{
	/// <summary>
	/// A text styler that follows the selection state of the button it sits under.
	/// </summary>
	public interface IFontStyler
	{
		void SetSelectedState(CalmeFenButton.USelectionState state);
	}
}
