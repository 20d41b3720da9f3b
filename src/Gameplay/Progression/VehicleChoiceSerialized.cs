namespace Gameplay.Progression
{
  /// <summary>
  /// Struct that stores references to loadout indices
  /// </summary>
  [System.Serializable]
  public struct VehicleChoiceSerialized
  {
    /// <summary>
    /// The vehicle index is a byte, which limits it to 0 to 255. The cosmetic indices are ushort,
    /// which allows 0 to 65535.
    /// </summary>
    public byte m_vehicleIndex;
    public ushort m_vehicleSkinIndex;
    public ushort m_vehicleKillmarkerIndex;
    public ushort m_vehicleKillscreenIndex;
    public ushort m_vehicleEmoteIndex;
  }
}
