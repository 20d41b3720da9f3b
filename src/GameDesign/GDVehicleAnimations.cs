using Engine;
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// The names of the FX and animations a vehicle plays at each moment of a game: idling, on
    /// the start line, on the podium, in victory and in defeat.
    /// </summary>
    [GameAsset(7)]
    public class GDVehicleAnimations : ScriptableObject
    {
        [SerializeField] private StringArray m_idleFX = new StringArray(0);
        [SerializeField] private StringArray m_startLineFX = new StringArray(0);
        [SerializeField] private StringArray m_podiumAnim = new StringArray(0);
        [SerializeField] private StringArray m_podiumBattleAnim = new StringArray(0);
        [SerializeField] private StringArray m_victoryFX = new StringArray(0);
        [SerializeField] private StringArray m_defeatFX = new StringArray(0);

        public StringArray IdleFX { get { return m_idleFX; } }
        public StringArray StartLineFX { get { return m_startLineFX; } }
        public StringArray PodiumAnim { get { return m_podiumAnim; } }
        public StringArray PodiumBattleAnim { get { return m_podiumBattleAnim; } }
        public StringArray VictoryFX { get { return m_victoryFX; } }
        public StringArray DefeatFX { get { return m_defeatFX; } }
    }
}
