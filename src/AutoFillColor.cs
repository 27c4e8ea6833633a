/*
 * On wake, tints this object's Image with the main camera's background color, forced fully opaque.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// BG向けColor設定
/// </summary>
public class AutoFillColor : MonoBehaviour
{
	void Awake()
	{
		Image image = GetComponent<Image>();
		if ( image ) {

			Camera cam = Camera.main;
	
			Color c = cam.backgroundColor;
			c.a = 1;
			image.color = c;
		}
	}

	void Update()
	{
	}
}
