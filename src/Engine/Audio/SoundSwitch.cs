/*
 * Wraps switch and switch-group names in small serializable id types, and lets a SoundSwitch send
 * its current switch value to a linked AudioObject. The id types compare by name and convert
 * implicitly to and from string, so callers can pass plain strings. SoundSwitch.Set only acts
 * while linked. Link detaches the switch from the old audio object before attaching it to the new
 * one.
 */
using System;
using UnityEngine;

namespace Engine.Audio
{
	#region SoundSwitchId
	[Serializable]
	public class SoundSwitchId
	{
		[SerializeField]
		private string m_switchName;

		public SoundSwitchId()
		{
			m_switchName = null;
		}

		public SoundSwitchId(string switchName)
		{
			m_switchName = switchName;
		}

		/// <summary>
		/// Null and empty names both count as unset, although Equals tells them apart.
		/// </summary>
		public bool IsValid()
		{
			return !string.IsNullOrEmpty(m_switchName);
		}

		public override string ToString()
		{
			return IsValid() ? m_switchName : "<None>";
		}

		public override bool Equals(object obj)
		{
			return obj is SoundSwitchId other && string.Equals(m_switchName, other.m_switchName);
		}

		public override int GetHashCode()
		{
			return m_switchName != null ? m_switchName.GetHashCode() : 0;
		}

		public static implicit operator string(SoundSwitchId switchId)
		{
			// Returns the raw name, null when unset; switchId itself must not be null or this
			// throws NullReferenceException.
			return switchId.m_switchName;
		}

		public static implicit operator SoundSwitchId(string switchName)
		{
			return new SoundSwitchId(switchName);
		}
	}
	#endregion

	#region SoundSwitchGroupId
	/// <summary>
	/// Mirrors SoundSwitchId for the group name, with the same equality, hashing and conversions.
	/// </summary>
	[Serializable]
	public class SoundSwitchGroupId
	{
		[SerializeField]
		private string m_switchGroupName;

		public SoundSwitchGroupId()
		{
			m_switchGroupName = null;
		}

		public SoundSwitchGroupId(string switchGroupName)
		{
			m_switchGroupName = switchGroupName;
		}

		public bool IsValid()
		{
			return !string.IsNullOrEmpty(m_switchGroupName);
		}

		public override string ToString()
		{
			return IsValid() ? m_switchGroupName : "<None>";
		}

		public override bool Equals(object obj)
		{
			return obj is SoundSwitchGroupId other && string.Equals(m_switchGroupName, other.m_switchGroupName);
		}

		public override int GetHashCode()
		{
			return m_switchGroupName != null ? m_switchGroupName.GetHashCode() : 0;
		}

		public static implicit operator string(SoundSwitchGroupId switchGroupId)
		{
			return switchGroupId.m_switchGroupName;
		}

		public static implicit operator SoundSwitchGroupId(string switchGroupName)
		{
			return new SoundSwitchGroupId(switchGroupName);
		}
	}
	#endregion
	
	[DebugLogOptions(13196206, typeof(SoundSwitch), ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = true, ShowPropertyLayout = true)]
	public class SoundSwitch
	{
		private AudioObject m_audioObject;

		[SerializeField]
		private SoundSwitchGroupId m_soundSwitchGroupId = new SoundSwitchGroupId();

		private SoundSwitchId m_value = new SoundSwitchId();

		public SoundSwitch()
		{
		}

		public SoundSwitch(SoundSwitchGroupId soundSwitchGroupId)
		{
			m_soundSwitchGroupId = soundSwitchGroupId;
		}

		public void Set(SoundSwitchId value)
		{
			// While unlinked the value is dropped, not stored, so nothing is replayed when Link is
			// called later.
			if (m_audioObject != null)
			{
				// No != operator is defined for SoundSwitchId, so this compares references: a new
				// instance with the same name, such as one made from a string, still counts as a
				// change and is sent again.
				if (value != m_value)
				{
					m_value = value;
					m_audioObject.SetSwitch(this);
				}
			}
		}

		public void Unlink()
		{
			Link(null);
		}

		public void Link(AudioObject audioProxy)
		{
			if (audioProxy == m_audioObject)
			{
				return;
			}

			if (m_audioObject != null)
			{
				m_audioObject.Unlink(this);
			}

			m_audioObject = audioProxy;
			// Unlike SoundParameter.Link, the current value is not re-sent to the new object.
			if (m_audioObject != null)
			{
				m_audioObject.Link(this);
			}
		}

		public SoundSwitchGroupId Description
		{
			get
			{
				return m_soundSwitchGroupId;
			}
			set
			{
				m_soundSwitchGroupId = value;
			}
		}

		public AudioObject AudioObject => m_audioObject;
		public SoundSwitchId Value => m_value;
	} // SoundSwitch
} // namespace Engine.Audio
