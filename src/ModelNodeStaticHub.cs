/*
 * A ModelNode subtype that adds no members, so it behaves exactly like ModelNode.
 */
using UnityEngine;

public class ModelNodeStaticHub : ModelNode
{
	public ModelNodeStaticHub()
	{
	}
}
