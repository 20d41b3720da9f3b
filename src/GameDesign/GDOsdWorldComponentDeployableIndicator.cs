//! This component is placed on a gameobject to identify whether the owned gameobject should
//! display as a nameplate and an directional (off screen) arrow

namespace GameDesign
{
	/// <summary>
	/// Name indicator that shows only the directional arrow, with no nameplate.
	/// </summary>
	public class GDOsdWorldComponentDeployableIndicator : GDOsdWorldComponentNameIndicator
	{
		/// <summary>
		/// This is really just a convenience wrapper so we can drag'n'drop the component in the editor to add the prefab for initialisation
		/// </summary>
		public override void InitialiseComponent(GDObject self)
		{
			base.InitialiseComponent(self);
			// Set after the base call so these values override what it sets.
			m_isNameVisible = false;
			m_isArrowVisible = true;
		}
	}
}
