/*
 * Holds one sound parameter value and forwards it to whichever AudioObject it is linked to. Set
 * stores the value and pushes it only when it changes. Link moves the parameter between audio
 * objects, resetting it on the old one and replaying a stored value on the new one.
 */
using UnityEngine;

namespace Engine.Audio
{
	[DebugLogOptions(13196206, typeof(SoundParameter), ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = true, ShowPropertyLayout = true)]
	public class SoundParameter
	{
		private uint m_soundParameterUid;

		[SerializeField]
		private SoundParameterId m_soundParameterId = new SoundParameterId();

		private AudioObject m_audioObject;

		private float? m_value;

		public SoundParameter()
		{
		}

		public SoundParameter(SoundParameterId soundParameterId)
		{
			m_soundParameterId = soundParameterId;
			// Only this constructor computes Uid from the id's string form; the parameterless one
			// leaves it 0.
			m_soundParameterUid = AkSoundEngine.GetIDFromString((string)m_soundParameterId);
		}

		public void Set(float value)
		{
			// The null check makes the first Set push even 0, which GetValueOrDefault alone would
			// match; later equal values are skipped.
			if (m_value.GetValueOrDefault() != value || m_value == null)
			{
				m_value = value;
				if (m_audioObject != null)
				{
					m_audioObject.SetParameter(this);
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
				return;

			if (m_audioObject != null)
			{
				// The old object resets the parameter before the link is dropped.
				m_audioObject.ResetParameter(this);
				m_audioObject.Unlink(this);
			}

			m_audioObject = audioProxy;
			if (m_audioObject != null)
			{
				m_audioObject.Link(this);
				// A value set while unlinked is replayed here, so the new object catches up.
				if (m_value != null)
				{
					m_audioObject.SetParameter(this);
				}
			}
		}

		public SoundParameterId Description => m_soundParameterId;
		public uint Uid => m_soundParameterUid;
		public AudioObject AudioObject => m_audioObject;
		public float Value => m_value != null ? m_value.Value : 0.0f;
	} // class SoundParameter
} // namespace Engine.Audio
