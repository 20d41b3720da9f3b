using UnityEngine;
using Gameplay;
using Gameplay.Progression;
using Engine;
using UnityEngine.UI;
using Player;

/// <summary>
/// Empty behaviour; the unlock tree logic lives in UnlockDescriptionTreeHelper.
/// </summary>
public class UnlockListHelper : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{

	}
}
