/*
 * Empty marker MonoBehaviour with no behaviour of its own.
 */
using UnityEngine;


namespace GameDesign
{
	public class GDInvisibleCollision : MonoBehaviour
	{

	}
}
