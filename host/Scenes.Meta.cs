// The hotel scene's parts for the tutorial, hints, cutscenes, gacha and guest book (jobs J33-J38), as the scene and
// the prefabs hold them: the tutorial backdrop the dialogue actors are overlaid on, the dialogue actor prefabs
// (character and text panel sliding in, the text, the tap-anywhere and skip controls), the guest book button's fragment badge, the cheats panel's cut scene id.
using System.Collections.Generic;
using UnityEngine;
using static Host.Wire;

namespace Host
{
	static partial class Scenes
	{
		/// <summary>The HUD's tutorial backdrop: a full-screen image under its BackdropController; the dialogue
		/// actors are placed beside it.</summary>
		static void MetaScene(Component hud, Component cheats)
		{
			if (Get(hud, "tutorialBackdrop") is GameObject backdrop)
				Set(Add(backdrop, "BackdropController"), "backdrop", Add<UnityEngine.UI.Image>(backdrop));
			DialogueActorPrefabs();

			// The guest book button's fragment count sits in a badge of its own, which Refresh shows or hides.
			if (Get(hud, "guestBookButton") is GameObject guestBook && Get(Comp(guestBook, "GuestBookButtonManager"), "m_BadgeFragmentText") is Component count
				&& count.transform.parent == guestBook.transform)
				count.transform.SetParent(Obj("BadgeFragment", guestBook.transform).transform, false);

			GuestBookGuestWidgetPrefab();

			// The cheats panel's cut scene id field (the text PlayCutScene reads), holding the first cut scene's id.
			if (Get(cheats, "panel") is GameObject panel)
				Add<UnityEngine.UI.Text>(Obj("CutSceneId", panel.transform)).text = "1";
		}

		/// <summary>The guest book's guest card (Resources GuestBookGuestWidget): its fragment count sits in a badge and
		/// its style icon in a frame, each shown or hidden whole.</summary>
		static void GuestBookGuestWidgetPrefab()
		{
			GameObject prefab = Prefab("GuestBookGuestWidget", "GuestBookGuestWidget");
			Component widget = prefab != null ? Comp(prefab, "GuestBookGuestWidget") : null;
			foreach (var (field, holder) in new[] { ("m_BadgeFragmentCountText", "BadgeFragment"), ("m_StyleImage", "Style") })
			{
				if (Get(widget, field) is Component part && part.transform.parent == prefab.transform)
					part.transform.SetParent(AssetChild(prefab, holder).transform, false);
			}
		}

		/// <summary>The dialogue actors (Resources DialogueActorLeft/Right): the character image and the text panel
		/// each slide in with a UIElementSlider; tap-anywhere advances the dialogue and the skip button skips it
		/// (their persistent listeners, played by `click DialogueActorLeft(Clone) advanceDialogue|SkipClicked`).</summary>
		static void DialogueActorPrefabs()
		{
			foreach (string path in new[] { "DialogueActorLeft", "DialogueActorRight" })
			{
				GameObject prefab = Prefab("DialogueActorController", path);
				Component actor = prefab != null ? Comp(prefab, "DialogueActorController") : null;
				if (actor == null || Comp(((Component)Get(actor, "character")).gameObject, "UIElementSlider") != null)
					continue;
				Add(((Component)Get(actor, "character")).gameObject, "UIElementSlider");
				Add((GameObject)Get(actor, "textPanel"), "UIElementSlider");
			}
		}
	}
}
