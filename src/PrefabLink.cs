/*
 * On Awake, spawns the referenced prefab as a child of this object, marks it DontSave and gives it
 * the prefab's name so it has no "(Clone)" suffix. It then resets the child's local transform and
 * applies the prefab's own rotation as the local rotation. A null prefab spawns nothing.
 */
using System;
using UnityEngine;

public class PrefabLink : MonoBehaviour
{
	[SerializeField]
	private GameObject m_prefab;

	public GameObject Prefab
	{
		get
		{
			return this.m_prefab;
		}
	}

	public void Awake()
	{
		if (this.m_prefab != null)
		{
			GameObject instance = UnityEngine.Object.Instantiate<GameObject>(this.m_prefab);
			instance.hideFlags = HideFlags.DontSave;
			instance.name = this.m_prefab.name;
			Transform parentTransform = base.transform;
			Transform instanceTransform = instance.transform;
			// The rotation must be read before the identity copy overwrites it.
			Quaternion rotation = instanceTransform.rotation;
			instanceTransform.SetParent(parentTransform);
			Engine.GenericTransform.Identity.CopyToLocal(instanceTransform);
			instanceTransform.localRotation = rotation;
		}
	}
}
