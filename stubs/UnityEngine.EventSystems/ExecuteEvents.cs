// Stand-in for UnityEngine.EventSystems.ExecuteEvents (Unity 5.5): sends an event to the enabled
// handler components of a game object (Execute). The host uses Execute with the pointer handler
// functions below to send clicks, presses and drags.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerDownHandler> pointerDownHandler
		{
			get { return (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d)); }
		}

		public static EventFunction<IPointerUpHandler> pointerUpHandler
		{
			get { return (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d)); }
		}

		public static EventFunction<IPointerClickHandler> pointerClickHandler
		{
			get { return (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d)); }
		}

		public static EventFunction<IBeginDragHandler> beginDragHandler
		{
			get { return (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d)); }
		}

		public static EventFunction<IDragHandler> dragHandler
		{
			get { return (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d)); }
		}

		public static EventFunction<IEndDragHandler> endDragHandler
		{
			get { return (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d)); }
		}

		private static T ValidateEventData<T>(BaseEventData data) where T : class
		{
			if ((data as T) == null)
				throw new ArgumentException(string.Format("Invalid type: {0} passed to event expecting {1}", data == null ? "null" : data.GetType().ToString(), typeof(T)));
			return data as T;
		}

		// Calls the function on every handler of type T on the object whose component is active and
		// enabled; an exception in one handler is logged and the rest still run.
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null)
				return false;

			var handlers = new List<T>();
			foreach (var component in target.GetComponents<Component>())
			{
				if (!(component is T))
					continue;
				var behaviour = component as Behaviour;
				if (behaviour != null && !behaviour.isActiveAndEnabled)
					continue;
				handlers.Add((T)(object)component);
			}

			foreach (var handler in handlers)
			{
				try
				{
					functor(handler, eventData);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			return handlers.Count > 0;
		}
	}
}
