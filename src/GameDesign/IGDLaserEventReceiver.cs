/*
 * Receives a laser's events: the start, tick and stop of hits on GDObject targets and on plain
 * colliders, and power-level changes with both the new and the old level. The critical flag comes
 * only with target starts and ticks.
 */
using UnityEngine;

namespace GameDesign
{
    public interface IGDLaserEventReceiver
    {
        void OnLaserStartsHittingTarget(GDLaserLogic laserLogic, GDObject obj, bool critical);
        void OnLaserTicksOnTarget(GDLaserLogic laserLogic, GDObject obj, bool critical);
        void OnLaserStopsHittingTarget(GDLaserLogic laserLogic, GDObject obj);

        void OnLaserStartsHittingNonTarget(GDLaserLogic laserLogic, Collider collider);
        void OnLaserTicksOnNonTarget(GDLaserLogic laserLogic, Collider collider);
        void OnLaserStopsHittingNonTarget(GDLaserLogic laserLogic, Collider collider);

        void OnLaserPowerLevelChanged(GDLaserPowerLevel newPowerLevel, GDLaserPowerLevel oldPowerLevel);
    }
}
