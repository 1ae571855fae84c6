namespace QualeVel
{
	// The dialog modes; the dialogs themselves are ViewGenericDialog ("_Dialog", Ok) and ViewGenericYesNo ("_DialogYesNo").
	public class DialogView : View
	{
		public enum eDialogMode
		{
			Ok,
			YesNo
		}
	}
}
