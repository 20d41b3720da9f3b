/*
 * A game subsystem that owns one skid mark renderer parented under a container object and forwards
 * calls to it. Initialise must run before Update, since Update calls the renderer that Initialise
 * creates. OnDestroy shuts the renderer down, destroys the container and clears the singleton.
 * Callers reserve an id with GetUID, then call StartSkidMark, AddSection as the mark grows, and
 * EndSkidMark, all with that id.
 */
using UnityEngine;
using Engine.Graphics;

namespace GameDesign
{
	public class GDSkidMarksSubsystem : GameSubsystem
	{
		private GameObject m_containerGO;
		private SkidMarks m_skidMarks;
		
		private static GDSkidMarksSubsystem s_instance;

		#region Public Methods
		public GDSkidMarksSubsystem()
		{
			s_instance = this;
		}
		
		/// <summary>
		/// A static counter that the shown code never resets, so ids keep rising even when the
		/// subsystem is recreated.
		/// </summary>
		private static int s_uniqueIDGen = 0;
		
		public static GDSkidMarksSubsystem Instance()
		{
			return s_instance;
		}

		public override void OnDestroy()
		{
			m_skidMarks.Shutdown();

			GameObject.Destroy(m_containerGO);
			m_skidMarks = null;
			
			s_instance = null;
			
			base.OnDestroy();
		}
		
		public override void Initialise()
		{
			m_containerGO = new GameObject("TrailContainer");

			m_skidMarks = new SkidMarks();
			m_skidMarks.Init(256, m_containerGO.transform);
		}

		public override void Update()
		{
			m_skidMarks.Update();
		}
		
		public override GDUpdateType GetRequiredUpdates()
		{
			return GDUpdateType.Update;
		}
		
		public void StartSkidMark(int uniqueID,
								  float durationInSeconds,
								  float visibleTimeInSeconds,
                                  Vector3 startPosition,
                                  Vector3 normal,
								  Vector3 velocity,
								  float widthInWorldUnits,
								  float upOffsetInWorldUnits,
								  Material material)
		{
			m_skidMarks.Start(uniqueID, durationInSeconds, visibleTimeInSeconds, startPosition, normal, velocity, widthInWorldUnits, upOffsetInWorldUnits, material);
		}
		
		public void AddSection(int uniqueID, Vector3 position, Vector3 normal, Vector3 forward, bool onFloor)
		{
			m_skidMarks.AddSection(uniqueID, position, normal, forward, onFloor);
		}
		
		public void EndSkidMark(int uniqueID, bool immediate = false)
		{
			m_skidMarks.End(uniqueID, immediate);
		}
		
		public static int GetUID()
		{
			// Post-increment returns the current value: the first call yields 0, the next 1, and
			// so on.
			return s_uniqueIDGen++;
		}
		#endregion
	}
}
