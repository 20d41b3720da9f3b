/*
 * Serializes one default orbital intro camera prefab reference, read-only through a getter; null
 * until assigned.
 */
using System;
using UnityEngine;

[Serializable]
public class IntroCameraProperties
{
    [SerializeField] 
    private GameObject m_defaultOrbitalIntroCameraPrefab = null;
    
    public GameObject DefaultOrbitalIntroCameraPrefab
    {
        get { return m_defaultOrbitalIntroCameraPrefab; }
    }
}
