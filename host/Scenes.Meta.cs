// The tutorial scenes, and the hotel scene's parts for hints, cut scenes, the gacha and the guest book (jobs J33-J38),
// as the scenes and prefabs hold them: the tutorial backdrop the dialogue actors are overlaid on, the dialogue actor
// prefabs, the guest book button's fragment badge, the cards of the guest book, the wishing well and the special
// token draw, and the cheats panel's cut scene id.
using System.Collections.Generic;
using UnityEngine;
using static Host.Wire;

namespace Host
{
	static partial class Scenes
	{
		/// <summary>A tutorial scene (a row of the tutorials table): its first step, inactive until the hint system
		/// starts the scene, is a game action (free speed-ups, off) whose next step waits for the expand popup to be
		/// shown, the sequence's last step. Once loaded the scene hands its first step to the hint system, as the
		/// scene's own start does.</summary>
		static List<GameObject> BuildTutorial(string scene)
		{
			GameObject root = Obj(scene);
			GameObject first = Obj("OpenExpandPopup", root.transform, active: false);
			Component action = Add(first, "TutorialGameAction");
			Set(action, "type", "FreeSpeedup");
			Set(action, "boolParam", false);
			GameObject wait = Obj("WaitExpandPopupShown", root.transform, active: false);
			Component handler = Add(wait, "TutorialEventHandler");
			Set(handler, "eventToListenFor", "EXPAND_HOTEL_POPUP_SHOWN");
			Set(action, "nextEvent", handler);
			GameType("HintSystem")?.GetMethod("AddTutorialStage")?.Invoke(null, new object[] { scene, first });
			return new List<GameObject> { root };
		}

		/// <summary>The hotel scene's parts: the HUD's tutorial backdrop (a full-screen image under its
		/// BackdropController; the dialogue actors are placed beside it), the prefabs, the badge and the id field.</summary>
		static void MetaScene(Component hud, Component cheats)
		{
			if (Get(hud, "tutorialBackdrop") is GameObject backdrop)
				Set(Add(backdrop, "BackdropController"), "backdrop", Add<UnityEngine.UI.Image>(backdrop));
			DialogueActorPrefabs();

			// The guest book button's fragment count sits in a badge of its own, which Refresh shows or hides.
			if (Get(hud, "guestBookButton") is GameObject guestBook && Get(Comp(guestBook, "GuestBookButtonManager"), "m_BadgeFragmentText") is Component count
				&& count.transform.parent == guestBook.transform)
				count.transform.SetParent(Obj("BadgeFragment", guestBook.transform).transform, false);

			GuestBookPrefabs();
			GachaPrefabs();

			// The cheats panel's cut scene id field (the text PlayCutScene reads), holding the first cut scene's id.
			if (Get(cheats, "panel") is GameObject panel)
				Add<UnityEngine.UI.Text>(Obj("CutSceneId", panel.transform)).text = "1";
		}

		/// <summary>The guest book's prefabs. The guest card (Resources GuestBookGuestWidget): an image each for frame,
		/// background, portrait, lock, telegram, fade and style, the style icon in a frame and the fragment count in a
		/// badge, each shown or hidden whole, and the lock text. The photo card (the window's m_PhotoWidgetPrefab): the
		/// photo in a frame, the progress text, the fragment count in a badge, and a deco card prefab for the one deco
		/// frame the data uses (decorations frame_id 1).</summary>
		static void GuestBookPrefabs()
		{
			GameObject card = Prefab("GuestBookGuestWidget", "GuestBookGuestWidget");
			if (card == null || card.transform.Find("Style") != null)
				return;
			GuestCard(Comp(card, "GuestBookGuestWidget"));

			GameObject window = Prefab("GuestBookWindow", "GuestBookWindow");
			if (Get(Comp(window, "GuestBookWindow"), "m_PhotoWidgetPrefab") is Component photo)
			{
				Part(photo, "m_PhotoImage", AssetChild(photo.gameObject, "Photo"));
				Part(photo, "m_FragmentText", AssetChild(photo.gameObject, "FragmentBadge"));
				Set(photo, "m_DecoWidgetPrefabs", new List<Component> { Comp(Prefab("GuestBookDecoWidget", "GuestBookDecoWidget"), "GuestBookDecoWidget") });
			}
		}

		static void GuestCard(Component guest)
		{
			Part(guest, "m_StyleImage", AssetChild(guest.gameObject, "Style"));
			Part(guest, "m_BadgeFragmentCountText", AssetChild(guest.gameObject, "BadgeFragment"));
		}

		const int SpecialGachaGuests = 3;

		/// <summary>The special token draw (Resources SpecialGachaWindow): a guest card for each of the new floor's
		/// guests (up to three), and the same reward card as the wishing well's.</summary>
		static void SpecialGachaPrefab(GameObject reward)
		{
			GameObject window = Prefab("SpecialGachaWindow", "SpecialGachaWindow");
			Component special = window != null ? Comp(window, "SpecialGachaWindow") : null;
			if (special == null || Get(special, "m_GuestWidgets") is System.Array { Length: > 0 })
				return;
			var cards = new List<Component>();
			for (int i = 0; i < SpecialGachaGuests; i++)
			{
				Component card = Add(AssetChild(window, "Guest" + i), "GuestBookGuestWidget");
				Fill(card);
				GuestCard(card);
				cards.Add(card);
			}
			Set(special, "m_GuestWidgets", cards);
			Set(special, "m_RewardWidgetPrefab", reward);
		}

		/// <summary>The wishing well's draw screen (Resources WishingWellUI): its reward card prefab, a button (a click
		/// reveals the next reward) with the currency icon and the guest fragment, the guest's picture in its frame.</summary>
		static void GachaPrefabs()
		{
			Component gacha = Comp(Prefab("GachaController", "WishingWellUI"), "GachaController");
			GameObject reward = Prefab("GachaRewardWidget", "GachaRewardWidget");
			if (gacha == null || reward == null || Get(gacha, "m_GachaRewardPrefab") is GameObject set && set == reward)
				return;
			Add<UnityEngine.UI.Button>(reward);
			Component widget = Comp(reward, "GachaRewardWidget");
			Part(widget, "m_FragmentGuestImage", ((Component)Get(widget, "m_FragmentImage")).gameObject);
			Set(gacha, "m_GachaRewardPrefab", reward);
			SpecialGachaPrefab(reward);
		}

		/// <summary>A prefab's part inside a holder (a frame or badge shown or hidden whole): the field's own object
		/// moves under it.</summary>
		static void Part(Component owner, string field, GameObject holder)
		{
			if (Get(owner, field) is Component part)
				part.transform.SetParent(holder.transform, false);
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
