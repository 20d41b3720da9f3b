using System;
using UnityEngine;

/// <summary>
/// On Awake spawns the linked prefab as a child at the local origin.
/// </summary>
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
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.m_prefab);
			// DontSave keeps the spawned copy out of saved scenes.
			gameObject.hideFlags = HideFlags.DontSave;
			gameObject.name = this.m_prefab.name;
			Transform transform = base.transform;
			Transform transform2 = gameObject.transform;
			// Keeps the prefab's own rotation instead of the identity one set just after.
			Quaternion rotation = transform2.rotation;
			transform2.SetParent(transform);
			Engine.GenericTransform.Identity.CopyToLocal(transform2);
			transform2.localRotation = rotation;
		}
	}
}
