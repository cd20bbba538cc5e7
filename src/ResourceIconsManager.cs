/*
 * Pins world-anchored UI icons over their 3D anchors every frame on a screen-space icon canvas.
 * Stack collections, collect items and canvas elements register here and are reparented under this
 * object. LateUpdate projects each anchor through mainCamera to a screen point, maps that point
 * back onto this RectTransform through iconCanvasCamera, and scales the icon by the current camera
 * zoom. Instance is set in Awake, while the raycaster, zoom helper and phase offsets are ready
 * only after Start.
 */
using System.Collections.Generic;
using UnityEngine;


public class ResourceIconsManager : MonoBehaviour
{
	#region Components & Managers Inspector fields
    public Camera mainCamera;
    [SerializeField] private Camera iconCanvasCamera;
    #endregion
	
	
	#region Private Non-Serialized Fields
	/// <summary>
	/// Scale range between the two zoom extremes, set in Start: with the defaults 2 - 0.8 = 1.2.
	/// </summary>
	private float scaleDiff;
    private CameraHelper cameraHelper;
	private float scaleWhenZoomMax = 0.8f;
	private float scaleWhenZoomMin = 2f;
	#endregion
	
	
	#region Private Serialized Fields
	
    #endregion

	
    #region Runtime Assets
	
	/// <summary>
	/// One hundred bob phases in [0, 10), indexed by list position modulo the array length so that
	/// neighbouring icons bob out of step.
	/// </summary>
	private float[] randomTimeOffsets;
	public static ResourceIconsManager Instance;
	private CollectIconRaycaster collectionItemRaycaster;
	private List<StackCollectionManager> stackCollectionManagers = new List<StackCollectionManager>();
	private List<IconCanvasElement> canvasElements = new List<IconCanvasElement>();
	private List<SlotCollectController> m_CollectItems = new List<SlotCollectController>();
	
	#endregion
	
	
	#region Public and internal Methods

	/// <summary>
	/// Dereferences Instance, so it must run after Awake; before Start the raycaster is still null
	/// and only the canvas camera is toggled.
	/// </summary>
	public static void SetIconsEnabled( bool isEnabled )
    {
        if( null != Instance.collectionItemRaycaster )
        {
            Instance.collectionItemRaycaster.enabled = isEnabled;
        }
        if( null != Instance.iconCanvasCamera )
        {
            Instance.iconCanvasCamera.enabled = isEnabled;
        }
    }
    #endregion
	
	#region Private and Protected Methods
	[StaticClean()]
    public static void StaticClean()
    {
        Instance = null;
    }

    private void Awake()
    {
        Instance = this;
    }

	private void Start()
	{
		scaleDiff = scaleWhenZoomMin - scaleWhenZoomMax;
		cameraHelper = FindObjectOfType<CameraHelper>();
		// Only stack collections registered before this Start are reparented here.
		MoveDoneIndicatorsToGlobalCanvas();

		// random time offsets
		randomTimeOffsets = new float[100];
		for( int i = 0; i < randomTimeOffsets.Length; ++i )
		{
			randomTimeOffsets[i] = Random.value * 10f;
		}

		collectionItemRaycaster = gameObject.GetComponent<CollectIconRaycaster>();
	}

	public void AddElement(IconCanvasElement element)
	{
		canvasElements.Add(element);
		// Reparenting makes its localScale relative to this canvas, where LateUpdate sets it each
		// frame.
		element.GetTransform().SetParent(transform);
	}

	/// <summary>
	/// Only canvas elements can be unregistered; removing one that was never added does nothing,
	/// and the element's parent is left as it is.
	/// </summary>
	public void RemoveElement(IconCanvasElement element)
	{
		if (canvasElements.Contains(element))
		{
			canvasElements.Remove(element);
		}
	}


	public void AddCollectItem( SlotCollectController item )
    {
        m_CollectItems.Add( item );
        item.transform.SetParent( transform );
    }

	public void AddStackCollection(StackCollectionManager stack)
	{
		stackCollectionManagers.Add(stack);
	}

	void MoveDoneIndicatorsToGlobalCanvas()
	{
		foreach (var itemStackCollectionManager in stackCollectionManagers)
		{
			itemStackCollectionManager.ChangeStackCollectionManagerParent(transform);
		}
	}

	void LateUpdate()
	{
		Vector3 iconScale = GetIconScale();
		for( int i = 0, len = stackCollectionManagers.Count; i < len; ++i )
		{
			StackCollectionManager stackCollectionManager = stackCollectionManagers[i];
			// Stacks without an anchor are skipped and keep their last position and scale.
			if (null == stackCollectionManager.anchor)
			{
				continue;
			}

            // Stacks use half the icon scale, for example 0.4 at normalized zoom 1, where the base
            // is 0.8.
            UpdatePositionAndScale(
                stackCollectionManager.anchor.transform.position,
                stackCollectionManager.transform,
                iconScale * 0.5f,
                randomTimeOffsets[i % randomTimeOffsets.Length]
            );
		}

        int collectItemCount = m_CollectItems.Count;
        int offsetArrayLength = randomTimeOffsets.Length;
        for( int i  = 0; i < collectItemCount; ++i )
        {
            SlotCollectController item = m_CollectItems[i];

            // Null items, or items missing either transform, are skipped rather than throwing.
            if( null == item ||
                null == item.worldAnchorTransform ||
                null == item.itemImageTransform )
            {
                continue;
            }

            UpdatePositionAndScale(
                item.worldAnchorTransform.position, 
                item.itemImageTransform, 
                iconScale,
                randomTimeOffsets[i % offsetArrayLength]
            );

        }

		
		for (int i = 0, len = canvasElements.Count; i < len; ++i)
		{
			IconCanvasElement element = canvasElements[i];
			// Canvas elements get 1.4 times the base scale times their own multiplier, and no bob;
			// at normalized zoom 0 with multiplier 1 that is 2.8.
			UpdatePositionAndScale(element.GetAnchorPosition(), element.GetTransform(), iconScale * 1.4f * element.GetScaleMultiplier(), 0.0f, false);
		}
	}

	/// <summary>
	/// Sets the world position from the projected anchor first, then reads localPosition so that
	/// the bob is added in the parent's local units. Sin(fixedTime * 4 + offset) * 10 swings ±10
	/// units with a period of about 1.57 seconds.
	/// </summary>
	void UpdatePositionAndScale( Vector3 anchorPosition, Transform targetTransform, Vector3 scale, float timeOffset, bool bounce = true )
	{
		Vector3 screenPos = mainCamera.WorldToScreenPoint(anchorPosition);
		Vector3 localPointPos;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(
            GetComponent<RectTransform>(),
                        new Vector2( screenPos.x, screenPos.y ),
			iconCanvasCamera,
			out localPointPos
        );
        targetTransform.position = localPointPos;
        targetTransform.localScale = scale;
        Vector3 pos = targetTransform.localPosition;
		if (bounce)
		{
			pos.y += Mathf.Sin(Time.fixedTime * 4f + timeOffset) * 10f;
		}
		targetTransform.localPosition = pos;
	}

    Vector3 GetIconScale()
	{
		// Linear in normalized zoom: 0 gives 2, 0.5 gives 2 - 0.6 = 1.4, and 1 gives 0.8.
		return ( scaleWhenZoomMin - cameraHelper.GetNormalizedZoom() * scaleDiff) * Vector3.one;
	}
	
	#endregion
}
