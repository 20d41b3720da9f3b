/*
 * Enables and disables modifications on a vehicle as its status changes, using per-status lists
 * from the vehicle asset's StatusSetup. Initialisation builds a set of modification ids for each
 * status, so that a change can tell which modifications the new status keeps, and then applies the
 * list for the current status. Each change disables the old status's modifications that the new
 * one lacks, and enables every entry of the new one with this component as the source.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

namespace GameDesign
{
	[RequireComponent(typeof(GDModificationComponent))]
	public class GDStatusModificationsComponent : GDComponent
	{
        private GDStatusSetup m_statusSetupAsset;
		private HashSet<GDModification>[] m_usedModifications;

        public GDStatusModificationsComponent()
        {
        }

        public override int GetUpdateOrder()
        {
            return 1000;
        }

        public override void InitialiseComponent(GDObject self)
        {
            base.InitialiseComponent(self);

            self.OnObjectStatusChanged += OnObjectStatusChanged;

            GDVehicleObject obj = self as GDVehicleObject;
            m_statusSetupAsset = obj.VehicleAsset.StatusSetup;

            int statusCount = EnumUtils.Count<GDObjectStatus>();
            m_usedModifications = new HashSet<GDModification>[statusCount];
            for (int i = 0; i < statusCount; ++i)
            {
                m_usedModifications[i] = new HashSet<GDModification>();

                // Statuses without an entry in StatusModifications get an empty set.
                if (i < m_statusSetupAsset.StatusModifications.Count)
                {
                    GDModificationValueArray modifications = m_statusSetupAsset.StatusModifications[i];
                    int length = modifications.Length; 
                    for (int j = 0; j < length; ++j)
                    {
                        m_usedModifications[i].Add(modifications[j].Modification);
                    }
                }
            }

            // Applies the starting status's list, which OnObjectStatusChanged only does when the
            // status changes.
            SetInitialObjectStatusModifications(m_self.Status);
        }

        public void OnObjectStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context)
        {
            GDModificationValueArray previousModifications = m_statusSetupAsset.StatusModifications[(int)previousStatus];
            int length = previousModifications.Length;
            for (int i = 0; i < length; ++i)
            {
                // Modifications shared by both statuses are not disabled. For old {A,B} and new
                // {B,C}, only A is turned off, and B and C are then enabled with the new status's
                // values.
                if (!m_usedModifications[(int)newStatus].Contains(previousModifications[i].Modification))
                {
                    m_self.Modifications.DisableModification(previousModifications[i].Modification, this);
                }
            }

            GDModificationValueArray newModifications = m_statusSetupAsset.StatusModifications[(int)newStatus];
            int newModificationCount = newModifications.Length;
            for (int i = 0; i < newModificationCount; ++i)
            {
                    m_self.Modifications.EnableModification(newModifications[i].Modification, newModifications[i].Value, this, false);
            }
        }

        public void SetInitialObjectStatusModifications(GDObjectStatus status)
        {
            GDModificationValueArray newModifications = m_statusSetupAsset.StatusModifications[(int)status];
            int length = newModifications.Length;
            for (int i = 0; i < length; ++i)
            {
                m_self.Modifications.EnableModification(newModifications[i].Modification, newModifications[i].Value, this, false);
            }
        }
	}
}
