/*
 * Swaps the hardware cursor while the pointer is over this object and restores the system cursor
 * on exit or when the component is disabled. An optional second texture replaces it while a button
 * is held.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// カーソルを変更する
/// AddComponentして対象を変更可能
/// </summary>
public class ChangeCursor :
	MonoBehaviour,
	IPointerEnterHandler,
	IPointerExitHandler,
	IPointerDownHandler,
	IPointerUpHandler
{
	// StandardAssetsのVR向けのSwitchControl参考

	[SerializeField] private Texture2D _cursorTexture;
	[SerializeField] private CursorMode _cursorMode = CursorMode.Auto;
	[SerializeField] private Vector2 _hotSpot = new Vector2(16.0f, 16.0f);

	[SerializeField] private bool _enableDragCursor = false;
	[SerializeField] private Texture2D _dragCursorTexture = null;
	[SerializeField] private Vector2 _dragHotSpot = new Vector2(16.0f, 16.0f);

	void Start()
	{
		// Without a drag texture, drag swapping is turned off, so press and release leave the
		// hover cursor alone.
		if( _dragCursorTexture == null ) {

			_enableDragCursor = false;
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		Cursor.SetCursor(_cursorTexture, _hotSpot, _cursorMode);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		// A null texture with a zero hotspot returns to the system default cursor.
		Cursor.SetCursor(null, Vector2.zero, _cursorMode);
	}

	public void OnPointerDown(PointerEventData pointerEventData)
	{
		if ( _enableDragCursor ) {

			Cursor.SetCursor(_dragCursorTexture, _dragHotSpot, _cursorMode);
		}
	}

	public void OnPointerUp(PointerEventData pointerEventData)
	{
		if ( _enableDragCursor ) {

			Cursor.SetCursor(_cursorTexture, _hotSpot, _cursorMode);
		}
	}

	void OnDisable()
	{
		Cursor.SetCursor(null, Vector2.zero, _cursorMode);
	}
}
