using UnityEngine;

/// <summary>
/// Contacts gathered over one physics step. Call reset() between steps; the arrays are allocated
/// once and reused.
/// </summary>
public class PostPhysicsCollisionData {
    /*
     *  As we only have one suspension per wheel we can only process 
     *  one collision per wheel, there must always be a wheel
     *  in contact with the ground. So the maximum number of 
     *  terrain collsions will be four.
     *
     *  The number of collisions with blockers will only ever 
     *  be limited by the processing time, so we will use 32.
     *
     *  The number should always be even so that structures align correctly.
     */
    public const int kMaxFeedback = 32;

    public TerrainContactData[] m_terrainContactData;
    // Cached averages and impulses
    public int m_numTerrainContacts = 0;
    public Vector3 m_avrgTerrainContactNormal;
    public Vector3 m_avrgTerrainContactPosition;
    public Vector3 m_sumTerrainImpulse;
    public Vector3 m_relativeVel;

    public VehicleContactData[] m_vehicleContactData;
    public int m_numVehicleContacts = 0;

    /*
     *  Experimental stuff
     */
    public float m_largestCollisionImpulse = 0.0f;
    public bool m_contactFound = false;

    public PostPhysicsCollisionData()
    {
        // Entries are allocated once here. The Record methods overwrite them via Set rather than
        // allocating new ones.
        m_terrainContactData = new TerrainContactData[kMaxFeedback];
        m_vehicleContactData = new VehicleContactData[kMaxFeedback];
        for (int i = 0; i < kMaxFeedback; i++)
        {
            m_terrainContactData[i] = new TerrainContactData();
            m_vehicleContactData[i] = new VehicleContactData();
        }
        // reset() clears the counts and cached sums but not the entries. Entries at or beyond a
        // count are stale and must be ignored.
        reset();
    }

    public void reset()
    {
        m_numTerrainContacts = 0;
        m_numVehicleContacts = 0;
        m_avrgTerrainContactNormal.x = m_avrgTerrainContactNormal.y = m_avrgTerrainContactNormal.z = 0.0f;
        m_avrgTerrainContactPosition.x = m_avrgTerrainContactPosition.y = m_avrgTerrainContactPosition.z = 0.0f;
        m_sumTerrainImpulse.x = m_sumTerrainImpulse.y = m_sumTerrainImpulse.z = 0.0f;
        m_relativeVel.x = m_relativeVel.y = m_relativeVel.z = 0.0f;
        m_largestCollisionImpulse = 0.0f;
        m_contactFound = false;
    }

    public void RecordTerrainContact(Vector3 point, Vector3 normal, float impulseStrength)
    {
        // Contacts past kMaxFeedback (32) in a step are silently dropped.
        if (m_numTerrainContacts < PostPhysicsCollisionData.kMaxFeedback)
        {
            m_terrainContactData[m_numTerrainContacts].Set(point, normal, impulseStrength);
            m_numTerrainContacts++;
        }
    }

    public void RecordVehicleContact(GameDesign.GDVehicleObject vehicle, Vector3 vehiclePosition, Vector3 vehicleVelocity, Vector3 collisionPoint, Vector3 collisionNormal, float impulseStrength, Vector3 relativeVelocity)
    {
        // Vehicle contacts are capped at 32 in the same way, independently of terrain contacts.
        if (m_numVehicleContacts < PostPhysicsCollisionData.kMaxFeedback)
        {
            m_vehicleContactData[m_numVehicleContacts].Set(vehicle, vehiclePosition, vehicleVelocity, collisionPoint, collisionNormal, impulseStrength, relativeVelocity);
            m_numVehicleContacts++;
        }
    }
}
