/*
 * Base component for named model nodes. Awake caches the Transform, hashes the node name and saves
 * the current local transform as a snapshot. If the serialized name is left at the default, the
 * hash comes from the GameObject's name instead. ResetTransform and RefreshInitialTransform copy
 * between that snapshot and the live local transform, and subclasses that override Awake call
 * base.Awake to get this setup.
 */
using System;
using UnityEngine;

public class ModelNode : MonoBehaviour
{
	[SerializeField]
	private string m_name = "<GameObjectName>";

	private int m_nameHash;

	private Engine.GenericTransform m_initialLocalTransform;

	private Transform m_transform;

	public static readonly string s_defaultName = "<GameObjectName>";

	public static readonly int s_defaultNameHash = Engine.HashUtils.HashString(ModelNode.s_defaultName);

	public Transform Transform
	{
		get
		{
			return this.m_transform;
		}
	}

	public string Name
	{
		get
		{
			return this.m_name;
		}
	}

	public int NameHash
	{
		get
		{
			return this.m_nameHash;
		}
	}

	public Engine.GenericTransform InitialLocalTransform
	{
		get
		{
			return this.m_initialLocalTransform;
		}
	}

	public virtual void ResetTransform()
	{
		this.m_initialLocalTransform.CopyToLocal(base.transform);
	}

	public virtual void RefreshInitialTransform()
	{
		this.m_initialLocalTransform.CopyFromLocal(base.transform);
	}

	public virtual void Awake()
	{
		this.m_transform = base.transform;
		this.m_nameHash = Engine.HashUtils.HashString(this.m_name);
		if (this.m_nameHash == ModelNode.s_defaultNameHash)
		{
			string name = base.gameObject.name;
			// Unity adds a seven-character "(Clone)" suffix to instantiated copies, and removing
			// it lets a clone hash like its source: "Wheel(Clone)" becomes "Wheel".
			if (name.EndsWith("(Clone)"))
			{
				name = name.Remove(name.Length - 7);
			}
			this.m_nameHash = Engine.HashUtils.HashString(name);
		}
		this.RefreshInitialTransform();
	}
}
