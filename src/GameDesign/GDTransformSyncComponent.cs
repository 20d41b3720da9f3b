/*
 * Sends an object's transform over the unreliable peer-to-peer channel through the component
 * serialization hooks, and applies what arrives through SetTransform. The objective subclass
 * replaces both hooks: it writes an abandoned flag and, only while the objective is abandoned, its
 * transform, which the receiver applies the same way.
 */
using UnityEngine;
using Engine;

namespace GameDesign
{
    /// <summary>
    /// This synchronises the position and rotation of the current object across the network.
    /// </summary>
    public class GDTransformSyncComponent : GDComponent
    {
        public override bool IsNetworkSerializationEnabled()
        {
            return true;
        }

        public override int NetworkSendChannel()
        {
            return GDNetworkSubsystem.PEER_TO_PEER_UNRELIABLE_CHANNEL;
        }

        public override void OnNetworkSerialize(NetworkUtils.Writer writer)
        {
            base.OnNetworkSerialize(writer);

            // The transform is written as a GenericTransform and read back with
            // ReadGenericTransform in the same order.
            writer.Write((GenericTransform)m_self.transform);
        }

        public override void OnNetworkDeserialize(NetworkUtils.Reader reader)
        {
            base.OnNetworkDeserialize(reader);

            GDContext context = this.m_self.Context;
            // Applies the received transform through SetTransform with the object's own context,
            // rather than assigning the transform directly.
            m_self.SetTransform(reader.ReadGenericTransform(), ref context);
        }
    }

    public class GDTransformSyncObjective : GDTransformSyncComponent
    {
        protected GDContraptionObjectiveObject m_objectiveObject;

        public override void InitialiseComponent(GDObject self)
        {
            base.InitialiseComponent(self);

            if (self is GDContraptionObjectiveObject)
            {
                m_objectiveObject = self as GDContraptionObjectiveObject;
            }
            else
            {
                // Must attach to an objective object.
            }
        }

        /// <summary>
        /// Does not call the base, so the layout is only the flag plus an optional transform, and
        /// OnNetworkDeserialize reads it in the same order.
        /// </summary>
        public override void OnNetworkSerialize(NetworkUtils.Writer writer)
        {
            if (m_objectiveObject != null)
            {
                bool abandoned = m_objectiveObject.CurrentState == GDContraptionObjectiveObject.EState.eAbandoned;
                writer.Write(abandoned);

                if (abandoned)
                {
                    GenericTransform t = m_objectiveObject.transform;
                    writer.Write(t);
                }
            }
        }

        public override void OnNetworkDeserialize(NetworkUtils.Reader reader)
        {
            // When the owner is not an objective object, the field stays null and both hooks write
            // and read nothing.
            if (m_objectiveObject != null)
            {
                bool abandoned = reader.ReadBoolean();
                if (abandoned)
                {
                    GDContext context = m_objectiveObject.Context;
                    GenericTransform transform = reader.ReadGenericTransform();
                    m_objectiveObject.SetTransform(transform, ref context);
                }
            }
        }
    }
}
