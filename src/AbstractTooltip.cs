/*
 * Runs a UI popup that appears only after the pointer has been held for `holdTime` seconds.
 * `StartHold` places the object at the mouse, stores the target and starts a countdown. `Update`
 * then hands the target to the subclass's `ShowTooltip` once that time has passed. `StopHold`
 * cancels the countdown and hides the background and every direct child. Placement follows
 * `holdStyle`: either a fixed x in the parent's space at the touch height, or an offset of
 * `radius` from the touch in canvas space, clamped inside the canvas rect.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class AbstractTooltip : MonoBehaviour, ITooltip
{
	public enum HoldStyle
	{
		CloseToMouse,
		FixedX_Right
	}
	public HoldStyle holdStyle;
	/// <summary>
	/// Only used when `fixedAngle` is set: x takes the sine and y the cosine, so 0 degrees puts the
	/// popup `radius` units above the touch and 90 puts it `radius` units to the right.
	/// </summary>
	public float startAngle;
	public float holdTime = 0.5f;
	public float radius = 100f;
	public bool fixedAngle = false;
	/// <summary>
	/// Local x in the parent's space, used by the `FixedX_Right` style in place of the touch x.
	/// </summary>
	public float fixedX;
	/// <summary>
	/// `Time.time` when the current hold began; `Update` measures elapsed time from it.
	/// </summary>
	private float time;
	private bool holdCountdown = false;
	private float m_DragHideDistanceThreshold = 50;

	public float dragHideDistanceThreshold { get { return m_DragHideDistanceThreshold; } }

	protected Image background;
	
	private bool intialized = false;

	protected abstract void ShowTooltip(GameObject target = null);

	private GameObject target = null;
	
	public void Start()
	{
		Init();
	}

    private Canvas m_Canvas;
    private RectTransform m_CanvasRectTransform;
    private RectTransform m_RectTransform;

    public RectTransform rectTransform
    {
        get
        {
            return m_RectTransform ?? (m_RectTransform = GetComponent<RectTransform>());
        }
    }

    /// <summary>
    /// Both `Start` and `StartHold` call this, so a hold can begin before `Start` has run. The flag
    /// makes later calls do nothing. The object is activated first because `StopHold` returns early
    /// while the object is not active and enabled.
    /// </summary>
    private void Init()
	{
		if( intialized )
			return;
		gameObject.SetActive( true );
		intialized = true;
        background = GetComponent<Image>();
        m_Canvas = transform.GetComponentInParent<Canvas>();
        m_CanvasRectTransform = m_Canvas.GetComponent<RectTransform>();
		StopHold();		
	}

    private void Update()
	{
		if (!holdCountdown) return;
		
		// Example: with `holdTime` 0.5 and a hold started at 10.0, `ShowTooltip` fires on the
		// first frame after 10.5. The flag is then cleared, so it fires once per hold.
		if (Time.time - time > holdTime)
		{
			ShowTooltip(target);
			holdCountdown = false;
		}
	}

    public void StartHold(GameObject target = null)
	{
		Init();
		this.target = target;
		// Position is set when the hold starts, before any content is shown, from the current
		// mouse position.
		transform.position = FindPositionForPopup(Input.mousePosition);
		time = Time.time;	
		holdCountdown = true;
	}
	
	public virtual void StopHold()
	{
		// While inactive, the call leaves the countdown and target unchanged.
		if(!isActiveAndEnabled)
			return;
		holdCountdown = false;
		target = null;
		if(background)
			background.enabled = false;
		
		// Only direct children are deactivated; their descendants are hidden along with them.
		foreach (Transform child in transform)
		{
			child.gameObject.SetActive(false);
		}
	}

	private Vector2 FindPositionForPopup(Vector2 touchPosition)
	{
		Vector2 pos = Vector2.zero;
		switch (holdStyle)
		{
		case HoldStyle.FixedX_Right:
			pos = SetPositionForPopupFixedYRightStyle(touchPosition);
			break;
		case HoldStyle.CloseToMouse:
			pos = SetPositionForPopupCloseByStyle(touchPosition);
			break;
		}
		return pos;
	}

	private Vector2 SetPositionForPopupFixedYRightStyle(Vector2 touchPosition)
	{
		// A null camera is the form `RectTransformUtility` expects for a screen-space overlay
		// canvas. Only the converted y is kept; x is replaced by `fixedX` and the point is turned
		// back into world space, with no clamping in this style.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent.GetComponent<RectTransform>(), touchPosition, null, out touchPosition);
		return (Vector2)transform.parent.TransformPoint(new Vector2(fixedX, touchPosition.y));
	}

	/// <summary>
	/// `point` is a position in `screen`'s local space. The tooltip rect is relative to its own
	/// pivot, so adding `point` gives where it would sit. If it does not fit, each axis is clamped
	/// so its edges stay inside. Example: screen x from -500 to 500, tooltip x from -100 to 100,
	/// point x 450 gives a max of 400, so x becomes 400.
	/// </summary>
	private Vector2 ConstrainWithinScreen(Vector2 point, RectTransform tooltip, RectTransform screen)
	{
		Vector2 clampedPoint = point;
		Rect tooltipRect = tooltip.rect;
		tooltipRect.position += point;
		
		if (false == screen.rect.Contains(tooltipRect))
		{
			Vector2 minPoint, maxPoint;
			minPoint.x = screen.rect.min.x - tooltip.rect.min.x;
			minPoint.y = screen.rect.min.y - tooltip.rect.min.y;
		
			maxPoint.x = screen.rect.max.x - tooltip.rect.max.x;
			maxPoint.y = screen.rect.max.y - tooltip.rect.max.y;
			
			clampedPoint.x = Mathf.Clamp(point.x, minPoint.x, maxPoint.x);
			clampedPoint.y = Mathf.Clamp(point.y, minPoint.y, maxPoint.y);
		}

		return clampedPoint;
	}


	private Vector2 SetPositionForPopupCloseByStyle(Vector2 touchPosition)
	{
		// Without a cached canvas rect, the raw screen position is used as the world position.
		if (null == m_CanvasRectTransform)
			return touchPosition;

		Vector2 localTouchPosition = touchPosition;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(m_CanvasRectTransform, touchPosition, null, out localTouchPosition);
		
		RectTransform parent = m_CanvasRectTransform;
		
		// The background's rect, when present, is the size that gets kept inside the canvas.
		RectTransform child = rectTransform;
		if(background)
			child = background.rectTransform;

		Vector2 p = localTouchPosition;
		if (fixedAngle)
		{
			Vector2 offset;

			offset.x = Mathf.Sin(startAngle * Mathf.Deg2Rad) * radius;
			offset.y = Mathf.Cos(startAngle * Mathf.Deg2Rad) * radius;

			p = ConstrainWithinScreen(p + offset, child, parent);
			p = (Vector2)m_CanvasRectTransform.TransformPoint(p);
			return p;
		}
		else
		{
			// Shifts the popup horizontally by `radius` toward the canvas pivot. With `radius`
			// 100, x -300 becomes -200 and x 250 becomes 150; x exactly 0 moves left.
			p.x += 0 > p.x ? radius : -radius;


			p = ConstrainWithinScreen(p, child, parent);
			// Converted back to world space because the result is assigned to
			// `transform.position`.
			p = (Vector2)m_CanvasRectTransform.TransformPoint(p);
			return p;
		}
	}

	/// <summary>
	/// Moves the popup along with a drag using the same placement rules; the countdown is not
	/// restarted.
	/// </summary>
	public void OnDrag(Vector2 touchPosition)
	{
		transform.position = FindPositionForPopup(touchPosition);
	}
}
