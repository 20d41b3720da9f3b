/*
 * Base class for components that show on the overlay system's HUD page. Non-deployable objects
 * register when they become valid and unregister when they become invalid. Deployables instead
 * follow status changes, staying registered while Active or Spawning. The status handler is
 * subscribed at initialisation and removed on destroy.
 */
namespace GameDesign
{
	using UI;
	using Engine.UI;

	public class GDOsdComponent : GDComponent
	{
		/// <summary>
		/// Lets deployables avoid double registration or a second unregister; it changes only when
		/// the HUD page is actually found.
		/// </summary>
		private bool m_isRegistered = false;

		public override void OnBecomeValid()
		{
			base.OnBecomeValid();

			if (m_self.GetObjectType() != GDObjectType.Deployable)
			{
				RegisterWithOSD();
			}
		}

		public override void OnBecomeInvalid()
		{
			if (m_self.GetObjectType() != GDObjectType.Deployable)
			{
				UnregisterWithOSD();
			}
			
			base.OnBecomeInvalid();
		}

		public override void InitialiseComponent(GDObject self)
		{
			base.InitialiseComponent(self);

			m_self.OnObjectStatusChanged += OnObjectStatusChanged;
		}

		public override void OnDestroyComponent()
		{
			base.OnDestroyComponent();

			m_self.OnObjectStatusChanged -= OnObjectStatusChanged;
		}

		protected virtual void RegisterWithOSD()
		{
			OverlaySystem uiSystem = OverlaySystem.Instance();
			if (uiSystem != null)
			{
				// With no overlay system or no HUD page nothing is registered and the flag stays
				// false, so a deployable's next Active or Spawning status tries again.
				OP_HUD hud = uiSystem.GetPageById(OP_HUD.c_pageId) as OP_HUD;
				if (hud != null)
				{
					hud.RegisterGDOsdComponent(this);
					m_isRegistered = true;
				}
				else { }
			}
			else { }
		}

		protected virtual void UnregisterWithOSD()
		{
			OverlaySystem uiSystem = OverlaySystem.Instance();
			if (uiSystem != null)
			{
				OP_HUD hud = uiSystem.GetPageById(OP_HUD.c_pageId) as OP_HUD;
				if (hud != null)
				{
					hud.UnregisterGDOsdComponent(this);
					m_isRegistered = false;
				}
				else { }
			}
			else { }
		 }

		void OnObjectStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context)
		{
			if (m_self.GetObjectType() == GDObjectType.Deployable)
			{
				if (newStatus == GDObjectStatus.Active || newStatus == GDObjectStatus.Spawning)
				{
					if (!m_isRegistered)
					{
						RegisterWithOSD();
					}
				}
				else if (m_isRegistered)
				{
					UnregisterWithOSD();
				}
			}
		}
	};
}
