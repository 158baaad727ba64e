/// <summary>
/// A popup on the "PopupStack" tag answers the back key; true means the key was handled.
/// </summary>
public interface IPressedBackKey
{
	bool OnPressedBackKey();
}
