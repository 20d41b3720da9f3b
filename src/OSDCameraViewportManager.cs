/*
 * Fits the camera's viewport to a fixed aspect ratio by adding bars on two sides of the screen.
 * The viewport is set in Awake and rebuilt in LateUpdate whenever the screen size changes.
 */
using UnityEngine;

public class OSDCameraViewportManager : MonoBehaviour
{
	private Camera m_camera;
	private int m_screenWidth;
	private int m_screenHeight;

	private static readonly float s_forcedAspectRatio = 2.3888888f;

	private void Awake()
	{
		m_camera = GetComponent<Camera>();
		m_screenWidth = Screen.width;
		m_screenHeight = Screen.height;
		SetupViewport();
	}

	private void LateUpdate()
	{
		int screenWidth = Screen.width;
		int screenHeight = Screen.height;

		if (screenWidth != m_screenWidth || screenHeight != m_screenHeight)
		{
			m_screenWidth = screenWidth;
			m_screenHeight = screenHeight;
			SetupViewport();
		}
	}
	
	private void SetupViewport()
	{
		Rect rect = new Rect(0f, 0f, 1f, 1f);
		float ratio = (float)m_screenWidth / (float)m_screenHeight;

		// Both ratios are truncated to two decimals first, so screens close to the forced ratio
		// get the full viewport.
		if (((int)(ratio * 100)) / 100f == ((int)(s_forcedAspectRatio * 100)) / 100f)
		{
			rect.Set(0f, 0f, 1f, 1f);
		}
		else
		{
			if (ratio > s_forcedAspectRatio)
			{
				// On a wider screen the sides are barred. At twice the forced ratio, h is 0.5, so
				// the viewport starts at x 0.25 with width 0.5.
				float h = 1f - s_forcedAspectRatio / ratio;
				rect.Set(h/2f, 0f, 1f - h, 1f);
			}
			else
			{
				// On a taller screen the top and bottom are barred, split evenly in the same way.
				float h = 1f - ratio / s_forcedAspectRatio;
				rect.Set(0f, h/2f, 1f, 1f - h);
			}
		}

		m_camera.rect = rect;
	}
}
