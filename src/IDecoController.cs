using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A decoration object in a room, placed or being dragged; found from a collider with
/// GetComponentInParent&lt;IDecoController&gt;().
/// </summary>
public interface IDecoController
{
	GameObject gameObject { get; }
	Transform transform { get; }

	DecoStaticData staticData { get; }

	Transform pivotTransform { get; }
	Vector3 GetPivotWorldPosition();

	/// <summary> Floor footprint in grid cells of the deco and what is stacked on it, relative to the deco's grid point. </summary>
	Rect CalculateStackFloorRect();

	/// <summary> Fills output with the decos stacked on this one (and itself when includeSelf); empty when nothing is stacked. </summary>
	void GetStackList(List<IDecoController> output, bool includeSelf);
	void PackStack(IRoomController room);
	void UnpackStack(Transform parent);

	void BeginDrag(IRoomController room, Vector3 screenPos, Vector3 worldOffset, bool fromInventory);
	void Drag(IRoomController room, Vector3 screenPos, Vector3 worldOffset);
	void EndDrag(IRoomController room, Vector3 screenPos, Vector3 worldOffset, Action<bool> onComplete);

	void SaveLastDragPosition(IRoomController room);
	void UndoLastDragPosition(IRoomController room);
	void ClearLastDragPosition();
	bool HasChangedPosition(IRoomController room);

	void ToggleInteraction();
	void PlayBounceAnimation();
	void SetVisibleForZoom(bool visible, bool animate);
}
