/*
 * Sets one sound parameter on each selected object. The value is resolved once from a GDValue,
 * before any object is selected. For each object, a named GDAudioFX is tried first, and the
 * object's audio component is used when that fails. No objects are selected when the value is
 * missing or cannot be resolved.
 */
using System.Collections.Generic;
using UnityEngine;
using Engine;
using Engine.Audio;

namespace GameDesign
{
	public class GDActionUpdateSoundParameter : GDAction
	{	
		[SerializeField]
		[Tooltip("The object to update the sound parameter of")]
		private GDObjectSelectorAny m_onObject;
		[Tooltip("The value to give the parameter")]
		[SerializeField]
		private GDValue m_gdValueFloat;
		[SerializeField]
		[Tooltip("The sound parameter to update")]
		private SoundParameterId m_soundParameterId = new SoundParameterId();
		[Tooltip("If this is set to the name of a valid GD Audio FX, its audio object will be used to set the parameter")]
		[SerializeField]
		private string m_onFXAudioObject = string.Empty;

		public SoundParameterId SoundParameter
		{
			get { return m_soundParameterId; }
		}

		public override void Execute(ref GDContext context)
		{
			if( m_gdValueFloat != null )
			{
				bool foundFloat;
				// The same value is applied to every selected object.
				float value = m_gdValueFloat.GetValueFloat(ref context, out foundFloat );
				if( foundFloat )
				{
					List<GDObject> objects = context.SelectObjects(m_onObject);
					for(int i = 0; i<objects.Count; ++i)
					{
						bool foundFx = false;
						// An empty name skips the FX lookup. A named component that is missing, or
						// is not a GDAudioFX, also falls through to the audio component below.
						if( m_onFXAudioObject.Length > 0)
						{
							GDAudioFX fx = objects[i].GetFXComponent( m_onFXAudioObject ) as GDAudioFX;
							if( fx != null )
							{
								fx.SetParameter( m_soundParameterId, value );
								foundFx = true;
							}
						}
						
						// Only one target per object receives the parameter: the FX if found,
						// otherwise the audio component if the object has one.
						if (!foundFx)
						{
							GDAudioComponent gdAudioComponent = objects[i].AudioComponent;
							
							if (gdAudioComponent != null)
							{
								gdAudioComponent.SetParameter(m_soundParameterId, value);
							}
						}
					}
					context.ReleaseSelectedObjects(objects);
				}
			}
			else
			{
				Debug.LogWarning("A Value needs to be set for the GDActionUpdateSoundParameter to work");
			}
		}

		public override void OnAfterDeserialize()
		{
			base.OnAfterDeserialize();
		}

		public override void OnBeforeSerialize()
		{
			base.OnBeforeSerialize();
		}
	}
}
