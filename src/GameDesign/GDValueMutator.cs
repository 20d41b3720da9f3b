/*
 * Returns the level's setting for one mutator, always marked valid, and can invert it.
 */
using Gameplay;
using UnityEngine;

namespace GameDesign
{
    public class GDValueMutator : GDValue
    {
        [SerializeField]
        private bool m_negative = false;
        [SerializeField]
        private Gameplay.Mutator.MutatorType m_mutator = Gameplay.Mutator.MutatorType.Abilities;

        public override float GetValueFloat(ref GDContext context, out bool isValid)
        {
            LevelLoadingContext llc = LevelLoadingContext.Instance();
            float value = LevelLoadingContext.Instance().GetMutator(m_mutator);

            if (m_negative)
            {
                // Inversion applies only to mutators parsed as Bool, mapping 1 to 0 and 0 to 1;
                // other parse types return the raw value even when negative is set.
                switch (llc.DataManager.GetDAO<Gameplay.DAOLevelLoading>().GetMutatorParseLogic(m_mutator))
                {
                    case Gameplay.Mutator.ParseLogic.Bool:
                        {
                            value = 1.0f - value;
                        }
                        break;
                }
            }

            isValid = true;

            return value;
        }
    }
}
