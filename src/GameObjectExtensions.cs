using UnityEngine;


/// <summary>
/// Adds miscellaneous extension methods to GameObjects.
/// </summary>
public static class GameObjectExtensions
{
	/// <summary>
	/// Retrieves a component of type T from the nearest parent (up in hierachy).
	/// </summary>
	/// <typeparam name="T">The type of components to search for.</typeparam>
	/// <seealso cref="Component.GetComponentInParent"/>
	public static T GetComponentInParents<T>(this GameObject gameObject) where T : Component
	{
		// Starts at the parent, so unlike GetComponentInParent the object's own component is
		// skipped. Returns null at the root.
		var currentTransform = gameObject.transform.parent;
		T instance = null;
		// Stops at the first match; Unity's == also treats destroyed components as null.
		while (currentTransform != null && (instance = currentTransform.GetComponent<T>()) == null)
		{
			currentTransform = currentTransform.parent;
		}
		return instance;
	}

	/// <summary>
	/// Walks all the way to the root and keeps the topmost match, or null if there is none.
	/// </summary>
	public static T GetLastComponentInParents<T>(this GameObject gameObject) where T : Component
	{
		var currentTransform = gameObject.transform.parent;
		T instance = null;
		while (currentTransform != null)
		{
			T candidateInstance = currentTransform.gameObject.GetComponent<T>();
			if (candidateInstance != null)
			{
				instance = candidateInstance;
			}
			currentTransform = currentTransform.parent;
		}
		return instance;
	}
}
