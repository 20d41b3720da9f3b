/*
 * Records a player's choice of vehicle and of one unlock per customisation slot, and converts it
 * to and from a compact serialized form. VehicleChoice keeps the vehicle by name and each selected
 * unlock by its id string, in an array indexed by EVehicleCustomisationType. The typed getters
 * resolve those ids through ProgressionSystem. ToSerializedStruct swaps the name for the vehicle's
 * loader index and each id for its description's Index, and Fill reverses both lookups. A round
 * trip therefore restores the same choice only when both sides see the same vehicle and unlock
 * ordering.
 */
using UnityEngine;
using Engine;
using GameDesign;
using Progression;


namespace Gameplay.Progression{
	/// <summary>
	/// One id string per EVehicleCustomisationType value, indexed by the enum cast to int. Fill
	/// stores the asset name of the chosen unlock in each slot, or null when no description was
	/// found.
	/// </summary>
	[System.Serializable]
	public class UnlockIdsArray : EnumeratedProperties<EVehicleCustomisationType, string>
	{
	}
	
	[System.Serializable]
	public class VehicleChoiceArray : ExtendedArray<VehicleChoice> 
	{ 
		public VehicleChoiceArray(int size):base(size){}
	}
	[System.Serializable]
	public class VehicleChoice
	{
		[SerializeField]
		public string m_vehicleName;
		[SerializeField]
		public UnlockIdsArray m_selectedUnlocks = new UnlockIdsArray();
		
		public VehicleChoice()
		{
			
		}
		
		public VehicleChoice( VehicleChoiceSerialized vehicleCustomisationSerialized )
		{
			Fill( vehicleCustomisationSerialized );
		}

		public VehicleChoice( VehicleChoice copy )
		{
			m_vehicleName = copy.VehicleName;
			// Copies slot by slot over every customisation type, so the new choice gets its own
			// UnlockIdsArray instead of sharing the one in copy.
			int typeCount = EnumUtils.Count<EVehicleCustomisationType>();
			for ( int iType = 0; iType < typeCount; ++iType )
			{
				m_selectedUnlocks[iType] = copy.m_selectedUnlocks[iType];
			}
		}
		
		public string VehicleName
		{
			get { return m_vehicleName; }
		}
		
		public VehicleProperties VehicleProperties
		{
			get { return VehicleLoaderModule.Instance().GetVehicleProperties( VehicleName ); }
		}

		public global::Progression.UnlockDescription GetSelectedUnlockDescription( EVehicleCustomisationType type )
		{
			return ProgressionSystem.Instance().GetUnlockDescriptionFromId( m_selectedUnlocks[(int)type] );
		}

		public global::Progression.SkinDescription SkinDescription
		{
			get {
				// The as cast gives null when the id resolves to nothing or to a description of
				// another type, and a fresh empty SkinDescription is returned instead, so this
				// getter never returns null.
				global::Progression.SkinDescription skinDescription = ProgressionSystem.Instance().GetUnlockDescriptionFromId(m_selectedUnlocks[(int)EVehicleCustomisationType.VehicleSkin]) as global::Progression.SkinDescription;
				if ( skinDescription == null )
				{
					skinDescription = new global::Progression.SkinDescription();
				}
				return skinDescription;
			}
		}

		public global::Progression.EmoteDescription EmoteDescription
		{
			get
			{
				// Same fallback to a fresh empty description as SkinDescription.
				global::Progression.EmoteDescription emote = ProgressionSystem.Instance().GetUnlockDescriptionFromId(m_selectedUnlocks[(int)EVehicleCustomisationType.Emote]) as global::Progression.EmoteDescription;
				if ( emote == null )
				{
					emote = new global::Progression.EmoteDescription();
				}
				return emote; 
			}
		}

		public global::Progression.KillMarkerDescription KillMarkerDescription
		{ 
			get
			{
				// Same fallback to a fresh empty description as SkinDescription.
				global::Progression.KillMarkerDescription killMarker = ProgressionSystem.Instance().GetUnlockDescriptionFromId(m_selectedUnlocks[(int)EVehicleCustomisationType.KillMarker]) as global::Progression.KillMarkerDescription;
				if ( killMarker == null )
				{
					killMarker = new global::Progression.KillMarkerDescription();
				}
				return killMarker; 
			}
		}
		
		public global::Progression.KillScreenDescription KillScreenGraphicDescription
		{ 
			get
			{
				// Same fallback to a fresh empty description as SkinDescription.
				global::Progression.KillScreenDescription killScreen = ProgressionSystem.Instance().GetUnlockDescriptionFromId(m_selectedUnlocks[(int)EVehicleCustomisationType.KillScreenGraphic]) as global::Progression.KillScreenDescription;
				if ( killScreen == null )
				{
					killScreen = new global::Progression.KillScreenDescription();
				}
				return killScreen; 
			}
		}

		public VehicleChoiceSerialized ToSerializedStruct()
		{
			VehicleChoiceSerialized serialized;
			serialized = new VehicleChoiceSerialized();
			int vehicleIndex = 0;
			VehicleLoaderModule.Instance().GetVehicleIndex( m_vehicleName, out vehicleIndex );
			// Truncated to a byte, so an index of 300 would be stored as 44.
			serialized.m_vehicleIndex = (byte)vehicleIndex;
			global::Progression.UnlockDescription description = GetSelectedUnlockDescription( EVehicleCustomisationType.VehicleSkin );
			// A missing description gives -1, which the ushort cast on the next line stores as
			// 65535. The same pattern repeats for the other three slots.
			int index = description != null ? description.Index : -1;
			serialized.m_vehicleSkinIndex = (ushort)index;
			description = GetSelectedUnlockDescription( EVehicleCustomisationType.KillMarker );
			index = description != null ? description.Index : -1;
			serialized.m_vehicleKillmarkerIndex = (ushort)index;
			description = GetSelectedUnlockDescription( EVehicleCustomisationType.KillScreenGraphic );
			index = description != null ? description.Index : -1;
			serialized.m_vehicleKillscreenIndex = (ushort)index;
			description = GetSelectedUnlockDescription( EVehicleCustomisationType.Emote );
			index = description != null ? description.Index : -1;
			serialized.m_vehicleEmoteIndex = (ushort)index;
			return serialized;
		}
		
		public void Fill( VehicleChoiceSerialized serialization )
		{
			// Reverses ToSerializedStruct: each stored index is looked up again, and its slot
			// receives that description's asset name, or null when no description is found for the
			// index.
			m_vehicleName = VehicleLoaderModule.Instance().GetVehicleProperties( serialization.m_vehicleIndex ).VehicleName;
			global::Progression.UnlockDescription description = ProgressionSystem.Instance().GetUnlockDescriptionFromIndex( serialization.m_vehicleSkinIndex );
			m_selectedUnlocks[(int)EVehicleCustomisationType.VehicleSkin] = description != null ? description.name: null;
			description = ProgressionSystem.Instance().GetUnlockDescriptionFromIndex( serialization.m_vehicleKillmarkerIndex );
			m_selectedUnlocks[(int)EVehicleCustomisationType.KillMarker] = description != null ? description.name: null;
			description = ProgressionSystem.Instance().GetUnlockDescriptionFromIndex( serialization.m_vehicleKillscreenIndex );
			m_selectedUnlocks[(int)EVehicleCustomisationType.KillScreenGraphic] = description != null ? description.name: null;
			description = ProgressionSystem.Instance().GetUnlockDescriptionFromIndex( serialization.m_vehicleEmoteIndex );
			m_selectedUnlocks[(int)EVehicleCustomisationType.Emote] = description != null ? description.name: null;
		}
	}
}
