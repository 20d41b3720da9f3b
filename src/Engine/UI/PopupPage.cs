namespace Engine.UI
{
	/// <summary>
	/// A page that the PopupSystem shows one at a time. The system opens it, then hands it the
	/// popup's data through Trigger; the data stays with the page after it closes, so a popup
	/// bumped by a higher priority one can be queued again.
	/// </summary>
	public abstract class PopupPage : UiPage
	{
		protected PopupData m_data = null;

		protected PopupPage()
		{
		}

		public PopupData Data
		{
			get { return m_data; }
		}

		////////////////////////////////////////
		// UiPage interface:
		////////////////////////////////////////
		public override EType GetTypeId() { return EType.Popup; }

		/// <summary>
		/// With no persona, the popup takes input from any pad when its data allows it.
		/// </summary>
		public override bool GetAllowAnyInput()
		{
			return (GetFlags() & (int)PopupSystem.EFlags.AllowInputFromAny) != 0;
		}

		////////////////////////////////////////
		// PopupPage interface:
		////////////////////////////////////////

		/// <summary>
		/// Takes the data to show. Subclasses fill their texts and buttons from it after calling
		/// this.
		/// </summary>
		public virtual bool Trigger(PopupData data)
		{
			m_data = data;
			return true;
		}

		/// <summary>
		/// The priority of the popup shown, 0 before any was triggered.
		/// </summary>
		public int GetPriority()
		{
			return m_data != null ? m_data.Priority : 0;
		}

		public int GetFlags()
		{
			return m_data != null ? m_data.Flags : 0;
		}
	}
}
