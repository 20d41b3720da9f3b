namespace Engine.UI
{
	/// <summary>
	/// A page opened and closed by the OverlaySystem beside the menu page; several can be open
	/// together.
	/// </summary>
	public abstract class OverlayPage : UiPage
	{
		protected OverlayPage()
		{
		}

		////////////////////////////////////////
		// UiPage interface:
		////////////////////////////////////////
		public override EType GetTypeId() { return EType.Overlay; }
	}
}
