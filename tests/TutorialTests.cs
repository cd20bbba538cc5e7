/*
 * Tests the tutorial machinery: a hint that becomes available once an order can be filled, the
 * upgradable guest room query, the shipped cut scene, step handlers passing on to the next step, a
 * replayed dialogue, and the hotel camera's glide. The constructor loads the game config, resets
 * the model, room, order, tutorial and hint statics, adds every dispatched tutorial event to
 * m_Events, and creates the touch manager and backdrop. TapThroughDialogues steps the engine and
 * advances each dialogue actor until none is left, collecting the lines shown; NewStep builds a
 * step handler on a GameObject that starts active or inactive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

[Collection("Persister")]
public class TutorialTests : IDisposable
{
	readonly string m_DataFolder;
	readonly GameConfig m_Config;
	readonly List<TutorialEventHandler.TutorialEvent> m_Events = new List<TutorialEventHandler.TutorialEvent>();

	public TutorialTests()
	{
		m_DataFolder = Path.Combine(Path.GetTempPath(), "touch-tests-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA", m_DataFolder);
		Persister.allowFlush = true;
		Persister.Initialize(PlayerDataManager.s_PlayerPersistentPath);
		new GameObject("PlayerDataManager").AddComponent<PlayerDataManager>();

		m_Config = new GameObject("GameConfig").AddComponent<GameConfig>();
		m_Config.Initialise();

		ProgressionModel.StaticClean();
		Currency.StaticClean();
		Inventory.StaticClean();
		Inventory.StaticInit();
		GuestRoom.StaticClean();
		GuestRoom.StaticInit();
		GuestRoom.ClearRoomControllers();
		UnlockRoomManager.StaticInit();
		OrderManagerModel.StaticClean();
		OrderManagerModel.StaticInit();
		TutorialEventHandler.StaticClean();
		HintSystem.StaticInit();
		// The test instance's list collects the events from every dispatch made during the test.
		TutorialEventHandler.eventDispatched += m_Events.Add;

		// The scene objects the hint and cut scene steps reach for: the hotel's touch manager and
		// the backdrop behind dialogues.
		Engine.PlainView(typeof(HotelTouchManager), "HotelTouchManager");
		Engine.PlainView(typeof(BackdropController), "Backdrop");
		Engine.Step();
	}

	public void Dispose()
	{
		HintSystem.StaticClean();
		TutorialEventHandler.StaticClean();
		GuestRoom.ClearRoomControllers();
		Persister.DeleteSaves();
		Engine.Reset();
		if (Directory.Exists(m_DataFolder))
		{
			Directory.Delete(m_DataFolder, true);
		}
	}

	/// <summary> The dialogue actor prefabs slide their portrait and text panel in and out. </summary>
	static void PrepareDialogueActors()
	{
		foreach (string name in new[] { "DialogueActorLeft", "DialogueActorRight" })
		{
			var prefab = Resources.Load<DialogueActorController>(name);
			foreach (string part in new[] { "character", "textPanel" })
			{
				GameObject go = prefab.transform.Find(part).gameObject;
				// The check keeps repeated calls, within a test or across tests, from adding a
				// second slider to the same prefab.
				if (null == go.GetComponent<UIElementSlider>())
				{
					go.AddComponent<UIElementSlider>();
				}
			}
		}
	}

	/// <summary> Taps through every dialogue on screen, returning the lines shown. </summary>
	static List<string> TapThroughDialogues()
	{
		var shown = new List<string>();
		// Fifty rounds bound the loop if a dialogue never closes.
		for (int i = 0; i < 50; ++i)
		{
			Engine.Step();
			var actor = UnityEngine.Object.FindObjectOfType<DialogueActorController>();
			if (null == actor)
			{
				break;
			}
			string text = actor.GetComponentsInChildren<TMP_Text>(true).First().text;
			// A line still on screen after a step is recorded only once.
			if (shown.LastOrDefault() != text)
			{
				shown.Add(text);
			}
			actor.advanceDialogue();
		}
		return shown;
	}

	static Query NewQuery(string typeName)
	{
		// The type is looked up by name in Query's assembly; an unknown name gives null, and
		// CreateInstance throws on a null type.
		return (Query)Activator.CreateInstance(typeof(Query).Assembly.GetType(typeName));
	}

	static TutorialEventHandler NewStep(string name, TutorialEventHandler.TutorialEvent awaited, bool active)
	{
		var go = new GameObject(name);
		// Later steps start inactive, so only the active step reacts until it passes on.
		go.SetActive(active);
		var handler = go.AddComponent<TutorialEventHandler>();
		handler.eventToListenFor = awaited;
		return handler;
	}

	[Fact]
	public void FillableOrderMakesTheHintAvailableAndItRunsThroughItsSteps()
	{
		// A guest in room 1 whose order for one product is in the inventory.
		var room = new GameObject("room_1").AddComponent<RoomController>();
		GuestRoom.AddRoomController(1, room);
		GuestRoom.CheckInGuestSkipReservation(1, 1, 1, 1, 3600, 100);
		var order = new Order { guestId = 1 };
		// The order wants two of product 1, so one item is not enough.
		order.items.Add(new ItemWithQuantity<int>(1, 2));
		Persister.Save("OrderManagerModel", new OrderManagerModelSerializationProxyContainer(new List<OrderSlot> { new OrderSlot { order = order } }, 0));
		OrderManagerModel.Load();
		HintSystem.Load();
		HintSystem.Initialize();
		int available = 0;
		HintSystem.HintAvailable += () => ++available;

		Inventory.Instance.AddItem(1, 1);
		HintSystem.Update();
		Assert.Equal(0, available);

		HintSystem.Initialize();
		// The second item makes two, enough to fill the order, so the hint becomes available.
		Inventory.Instance.AddItem(1, 1);
		HintSystem.Update();
		Assert.Equal(1, available);
		Assert.Equal(1, HintSystem.GetTrackerInfo().hintId);

		PrepareDialogueActors();
		HintSystem.ShowHint();
		Assert.Contains(TutorialEventHandler.TutorialEvent.HINTSYSTEM_STARTED, m_Events);
		Assert.Equal(new List<string> { TextManager.Instance.GetText("hint_1_line_1") }, TapThroughDialogues());
		Assert.DoesNotContain(TutorialEventHandler.TutorialEvent.HINTSYSTEM_COMPLETED, m_Events);

		// The last step waits for the order to be shown, while it can still be filled.
		TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.ORDER_DESC_SHOWED);
		Assert.Contains(TutorialEventHandler.TutorialEvent.HINTSYSTEM_COMPLETED, m_Events);
		Assert.Equal(0, HintSystem.GetTrackerInfo().hintId);
		Assert.True(HintSystem.Blackboard.FactExistsAsNumber("hint1_shown_time"));
		Assert.Equal(1, HintSystem.Blackboard.getFactAsNumber("hint1_triggered_times"));
	}

	[Fact]
	public void UpgradableGuestRoomQueryAnswersBothWays()
	{
		var unlock = (UnlockRoomManager)Engine.PlainView(typeof(UnlockRoomManager), "room_1");
		var go = unlock.gameObject;
		unlock.roomType = UnlockRoomManager.RoomType.GUEST_ROOM;
		unlock.roomLocalId = 1;
		unlock.Register();
		unlock.Load(new UnlockRoomManagerData { currentState = UnlockRoomManager.UnlockState.UNLOCKED.ToString() });
		var room = go.AddComponent<RoomController>();
		room.Load(new RoomControllerData { roomLevel = 1 });
		int cost = room.staticData.GetLevelData(2).upgradeCost;
		// XP from the level before the unlock level takes the player exactly to the level needed
		// to upgrade.
		ProgressionModel.Instance.AddXP(PlayerLevelStaticData.Get(room.staticData.GetLevelData(2).upgradeUnlockLevel - 1).xp, ProgressionModel.XpSourceType.Cheat);
		// Spending the whole balance, level-up rewards included, leaves 0 coins, so the next
		// top-ups set the exact amount.
		Currency.Instance.DeductSoft1(Currency.Instance.SoftCurrency1, Currency.CoinSpendType.GuestRoomUpgraded);
		var query = NewQuery("UpgradableGuestRoomExists");
		var blackboard = new Context();

		Currency.Instance.AddSoft1(cost - 1, Currency.CoinSourceType.Cheat);
		// With cost - 1 coins the upgrade cannot be paid; one more coin reaches the cost.
		Assert.False(query.Verify(blackboard));

		Currency.Instance.AddSoft1(1, Currency.CoinSourceType.Cheat);
		Assert.True(query.Verify(blackboard));
		Assert.Equal(go.transform, blackboard.cameraTarget);
		Assert.Equal(room.staticData.nameKey, blackboard.getFactAsString("upgradable_guest_room_name"));
	}

	[Fact]
	public void ShippedCutSceneRunsItsDialoguesToTheEnd()
	{
		PrepareDialogueActors();
		var log = new StringWriter();
		TextWriter stdout = Console.Out;
		// Console output is captured to check the completion message; finally restores it even
		// when an assert fails.
		Console.SetOut(log);
		try
		{
			CutSceneManager.Load();
			CutSceneManager.StartCutScene(1);
			List<string> shown = TapThroughDialogues();

			var expected = new[] { "cutscene_1_line_1", "cutscene_1_line_2", "cutscene_1_line_3" }.Select(k => TextManager.Instance.GetText(k));
			Assert.Equal(expected, shown);
		}
		finally
		{
			Console.SetOut(stdout);
		}
		Assert.Contains("Cut Scene 1 completed!", log.ToString());
	}

	[Fact]
	public void DispatchedEventAdvancesTheStepToTheNextOne()
	{
		var first = NewStep("step1", TutorialEventHandler.TutorialEvent.ORDERED_FILLED, true);
		var second = NewStep("step2", TutorialEventHandler.TutorialEvent.ROOM_UNLOCKED, false);
		second.gameObject.AddComponent<TutorialTransitionControl>().transitionKey = "room_1";
		first.nextEvent = second;
		first.Listen();

		// An event the step does not await leaves it active.
		TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.GEMS_USED);
		Assert.True(first.gameObject.activeSelf);

		TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.ORDERED_FILLED);
		Assert.False(first.gameObject.activeSelf);
		Assert.Equal("step1", first.name);
		Assert.True(second.gameObject.activeSelf);
		// The step now active has a * added to its name; the step it came from keeps its plain
		// name.
		Assert.Equal("step2*", second.name);
		Assert.Equal("room_1", HotelTouchManager.Instance.TransitionKey);
	}

	[Fact]
	public void RewoundDialogueHandsBackToTheStepThatAwaitedTheEvent()
	{
		var dialogue = new GameObject("dialogue").AddComponent<TutorialController>();
		var first = NewStep("step1", TutorialEventHandler.TutorialEvent.ROOM_UNLOCKED, true);
		var second = NewStep("step2", TutorialEventHandler.TutorialEvent.ORDERED_FILLED, false);
		dialogue.nextEvent = first;
		first.nextEvent = second;
		dialogue.OpenScreen(null);
		dialogue.Close();
		// Opening and closing the dialogue hands over to the first step, which gains the * marker.
		Assert.Equal("step1*", first.name);

		// A move the tutorial does not allow replays the last dialogue; the awaited event comes
		// while it is open, so closing it passes the step on.
		TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.TRANSITION_NOT_ALLOWED);
		Assert.True(dialogue.gameObject.activeSelf);
		TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.ROOM_UNLOCKED);
		Assert.True(first.gameObject.activeSelf);

		dialogue.Close();
		Assert.False(first.gameObject.activeSelf);
		Assert.True(second.gameObject.activeSelf);
	}

	[Fact]
	public void SwipedHotelCameraGlidesOnAndComesToRest()
	{
		Camera camera = HotelTouchManager.Instance.hotelCamera;
		var helper = camera.gameObject.AddComponent<CameraHelper>();
		camera.transform.position = new Vector3(0f, 0f, -40f);
		helper.velocity = new Vector3(6f, 0f, 0f);

		Engine.Advance(0.5f);
		float glided = camera.transform.position.x;
		// At 6 units a second, half a second without slowing would reach 3; the lower bound allows
		// for slowing down.
		Assert.InRange(glided, 0.5f, 3f);

		Engine.Advance(3f);
		Assert.Equal(Vector3.zero, helper.velocity);
		float rest = camera.transform.position.x;
		Engine.Advance(1f);
		// Once the velocity is zero the camera stays put, and the glide never moves it on z.
		Assert.Equal(rest, camera.transform.position.x);
		Assert.Equal(-40f, camera.transform.position.z);
	}
}
