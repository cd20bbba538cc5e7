// The hotel view's parts as their scene and prefab files hold them: the animators of each floor's roof (build
// clip), the room unlock effect and the room structures' upgrade effect, whose clips end with an animation event
// (AnimationClipEvent plays the engine's part); the guest rooms' unlock popup and states; and the rows of references
// the popups' inspectors fill (HotelExpansionPopup's requirement rows, the room window's stars). Prefab values are
// set on the prefab templates themselves, so every copy has them.
using System;
using System.Collections.Generic;
using UnityEngine;
using static Host.Wire;

namespace Host
{
	static partial class Scenes
	{
		/// <summary>Seconds each of these clips plays.</summary>
		internal const float ClipLength = 1f;

		static void HotelPrefabs()
		{
			// Prefabs whose arrays the code sizes itself (stars, requirement rows): each element filled.
			foreach (var (type, path) in new[] { ("HotelExpansionPopup", "HotelExpansionPopup"), ("RoomUIController", "GuestRoomWindow"),
				("UpgradeGuestRoomPopup", "UpgradeGuestRoomPopup") })
			{
				GameObject prefab = Prefab(type, path);
				if (prefab != null)
					Fill(Comp(prefab, type));
			}

			// The room window hangs under its room in the world: it is a canvas of its own. Its animator plays the
			// show/hide clips, whose end event is HandleAnimatorCompleted.
			GameObject window = Prefab("RoomUIController", "GuestRoomWindow");
			if (window != null && Comp(window, typeof(AnimationClipEvent)) == null)
			{
				Add<Canvas>(window);
				Clip(Add<Animator>(window), "HandleAnimatorCompleted", playOnEnable: true);
			}

			// The room structures' upgrade effect: one animator plays the old structure's clip, whose end event hands
			// over to the new structure's clip, whose end event completes the upgrade.
			for (int i = 1; i <= 5; i++)
			{
				GameObject structure = Prefab("RoomPieceRefs", "room_structure" + i);
				if (structure == null || Comp(structure, typeof(AnimationClipEvent)) != null || Add(structure, "RoomUpgradeFXController") == null)
					continue;
				var animator = Add<Animator>(structure);
				animator.enabled = false;
				Clip(animator, "HandlePrevAnimatorCompleted", state: "room_upgrade_source");
				Clip(animator, "HandleNextAnimatorCompleted", state: "room_upgrade_target");
			}

			// The room unlock effect: its animator (off until the effect starts) sits beside it; the clip's end
			// event is its HandleAnimationCompleted.
			GameObject unlockFx = Prefab("RoomUnlockFXController", "room_unlock");
			Component fx = unlockFx != null ? Comp(unlockFx, "RoomUnlockFXController") : null;
			if (fx != null && Comp(unlockFx, typeof(AnimationClipEvent)) == null)
			{
				var animator = Add<Animator>(unlockFx);
				animator.enabled = false;
				Set(fx, "m_Animator", Clip(animator, "HandleAnimationCompleted", playOnEnable: true));
			}
		}

		/// <summary>A guest room's unlock: the states it goes through (no construction time: bought, it is unlocked)
		/// and its popup, the unlock-by-coins prefab.</summary>
		static void GuestRoomUnlock(Component unlock)
		{
			Set(unlock, "validStates", new[] { "NOT_UNLOCKABLE", "UNLOCKABLE", "UNLOCKED" });
			GameObject popup = Prefab("UnlockGuestRoomByCashPopup", "UnlockGuestRoomByCashPopup");
			Component cash = popup != null ? Comp(popup, "UnlockGuestRoomByCashPopup") : null;
			if (cash != null && Get(cash, "m_CostTextColors") is Array { Length: 0 })
			{
				Set(cash, "m_CostTextColors", new[] { Color.white, Color.red });
				Fill(cash);
			}
			Set(unlock, "popup", popup);
		}

		/// <summary>An animator on each floor's roof, resting at its build clip's end; the clip ends with the event
		/// that tells the HotelManager the upgrade animation is done.</summary>
		static void RoofClips(List<Component> levels, Component hotelManager)
		{
			foreach (Component level in levels)
			{
				if (Get(level, "m_RoofTransform") is Transform roof)
					Clip(Add<Animator>(roof.gameObject), "HandleUpgradeAnimationCompletedEvent", hotelManager).Play(0, 0, 1f);
			}
		}

		/// <summary>The animator plays a clip of ClipLength seconds whose last frame calls the method on the
		/// receiver (by default, as an animation event does, on the animator's own object), see AnimationClipEvent.</summary>
		static Animator Clip(Animator animator, string method, Component receiver = null, bool playOnEnable = false, string state = null,
			int intParameter = 0)
		{
			AnimationClipEvent clip = animator.gameObject.AddComponent<AnimationClipEvent>();
			clip.playOnEnable = playOnEnable;
			clip.state = state;
			clip.animator = animator;
			clip.method = method;
			clip.receiver = receiver;
			clip.intParameter = intParameter;
			return animator;
		}
	}

	/// <summary>The engine's part of an animator's clip: it plays from the start when the game plays the animator at
	/// time 0, or (playOnEnable) when the animator is switched on; at its last frame it raises the clip's animation
	/// event: the method on the receiver, else on the components of the animator's object; a method taking an int
	/// gets the event's int parameter.</summary>
	sealed class AnimationClipEvent : MonoBehaviour
	{
		public Animator animator;
		public string method;
		public Component receiver;
		public int intParameter;
		public bool playOnEnable;
		/// <summary>The animator state whose clip this is; null: whatever state plays.</summary>
		public string state;
		float m_Time;
		bool m_WasEnabled;

		void Update()
		{
			bool enabledNow = animator.isActiveAndEnabled;
			bool switchedOn = enabledNow && !m_WasEnabled;
			m_WasEnabled = enabledNow;
			AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
			if (switchedOn && playOnEnable)
				animator.Play(info.shortNameHash, 0, 0f);
			else if (!enabledNow || info.normalizedTime >= 1f || state != null && info.shortNameHash != Animator.StringToHash(state))
			{
				m_Time = 0f;
				return;
			}
			m_Time += Time.deltaTime;
			if (m_Time < Scenes.ClipLength)
				return;
			m_Time = 0f;
			animator.Play(info.shortNameHash, 0, 1f);
			foreach (Component c in receiver != null ? new[] { receiver } : animator.GetComponents<Component>())
			{
				if (c.GetType().GetMethod(method, System.Type.EmptyTypes) != null)
					Call(c, method);
				else if (c.GetType().GetMethod(method, new[] { typeof(int) }) != null)
					Call(c, method, intParameter);
			}
		}
	}
}
