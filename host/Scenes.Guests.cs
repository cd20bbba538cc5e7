// The guests' prefabs, as their prefab files hold them: each guest's character (guests prefab_name: a tappable
// collider, its CharacterManager with the speech-bubble anchor and prefab, a sprite), the speech bubble's inspector
// values, and the two containers the code places a character in (guest_checkin_container with its checkout clip,
// character_spawn_room_local with the child the character stands in). Set on the prefab templates themselves, so
// every copy has them. The tap event's persistent listener calls CharacterManager.HandleTap (PrefabListener); the
// speech bubble's (DialogueController.HandleTap) is played by `click NAME HandleTap`.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using static Host.Wire;

namespace Host
{
	static partial class Scenes
	{
		static void GuestPrefabs()
		{
			TelegramPopupPrefab();
			GameObject bubble = SpeechBubble();
			Component dialogue = bubble != null ? Comp(bubble, "DialogueController") : null;
			if (dialogue != null && Get(dialogue, "SpawnNewDialogue") is float spawn && spawn == 0f)
			{
				foreach (string icon in new[] { "speechIcon", "emoteBubble", "currencyIcon" })
					(Get(dialogue, icon) as GameObject)?.SetActive(false);
				((Behaviour)Get(dialogue, "dialogueBubble")).enabled = false;
				((Behaviour)Get(dialogue, "dialogueText")).enabled = false;
				Set(dialogue, "SpawnNewDialogue", 20f);
				Set(dialogue, "DismissExpandedDialogue", 5f);
			}

			foreach (string name in GuestPrefabNames())
			{
				GameObject guest = Resources.Load<GameObject>(name);
				if (Comp(guest, "CharacterManager") != null)
					continue;
				var collider = Add<BoxCollider>(guest);
				collider.size = new Vector3(1f, 2f, 1f);
				collider.center = new Vector3(0f, 1f, 0f);
				Fill(Add(guest, "TappableComponent"));
				Component character = Add(guest, "CharacterManager");
				PrefabListener(guest, character, "HandleTap");
				Transform anchor = AssetChild(guest, "SpeechBubbleAnchor").transform;
				anchor.localPosition = new Vector3(0f, 2.5f, 0f);
				Set(character, "SpeechBubbleAnchor", anchor);
				Set(character, "SpeechBubblePrefab", bubble);
				Add<SpriteRenderer>(AssetChild(guest, "Sprite"));
			}

			// The checkout plays the container's clip when its animator is switched on; the clip's last frame raises
			// AnimEventsController.TriggerEvent(2), which removes the guest.
			GameObject container = Resources.Load<GameObject>("guest_checkin_container");
			if (Comp(container, typeof(AnimationClipEvent)) == null)
			{
				Add<Animator>(container).enabled = false;
				Add(container, "AnimEventsController");
				Clip(container.GetComponent<Animator>(), "TriggerEvent", playOnEnable: true, intParameter: 2);
			}
			GameObject roomSpawn = Resources.Load<GameObject>("character_spawn_room_local");
			if (roomSpawn.transform.childCount == 0)
				AssetChild(roomSpawn, "Character");
		}

		/// <summary>The telegram popup (Resources "TelegramPopup", which the code loads as a GameObject): its controller
		/// with the style backgrounds and badges of the three styles.</summary>
		static GameObject TelegramPopupPrefab()
		{
			GameObject popup = Resources.Load<GameObject>("TelegramPopup");
			if (Comp(popup, "TelegramPopupController") is Component controller && Get(controller, "styleBadges") is Sprite[] { Length: > 0 })
				return popup;
			controller = Add(popup, "TelegramPopupController");
			Fill(controller);
			Set(controller, "styleBackgrounds", Enumerable.Range(1, 3).Select(i => Resources.Load<Sprite>("telegram_style_bg_" + i)).ToArray());
			Set(controller, "styleBadges", Enumerable.Range(1, 3).Select(i => Resources.Load<Sprite>("telegram_style_badge_" + i)).ToArray());
			return popup;
		}

		/// <summary>The guests' prefab names (guests prefab_name), as the project's Resources hold a prefab for each.</summary>
		static string[] GuestPrefabNames()
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", "CSV", "guests.csv");
			if (!File.Exists(file))
				return new string[0];
			string[] lines = File.ReadAllLines(file);
			int column = Array.IndexOf(lines[0].Split(','), "prefab_name");
			return lines.Skip(1).Select(l => l.Split(',')).Where(c => column >= 0 && column < c.Length && c[column].Trim().Length > 0)
				.Select(c => c[column].Trim()).Distinct().ToArray();
		}
	}
}
