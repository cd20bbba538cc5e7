/*
 * Drives production and guest orders straight through the models. A SlotQueueController over
 * plain-view slots starts products as Refinements, finished products are collected into the
 * Inventory, and orders come from GuestRoom and OrderManagerModel. The constructor gives each test
 * a fresh folder and Persister, clears the static models and timers, and builds the floating text
 * that failures show. Time is never waited out: PassTime briefly speeds up TimerManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using TMPro;
using UnityEngine;
using Xunit;

// Products (CSV/products): 1 wheat and 2 eggs are base products (30 s, 45 s); 3 bread needs 2 wheat.
[Collection("Persister")]
public class ProductionTests : IDisposable
{
	readonly string m_DataFolder;

	public ProductionTests()
	{
		m_DataFolder = Path.Combine(Path.GetTempPath(), "production-tests-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA", m_DataFolder);
		Persister.allowFlush = true;
		Persister.Initialize(PlayerDataManager.s_PlayerPersistentPath);
		new GameObject("PlayerDataManager").AddComponent<PlayerDataManager>();
		new GameObject("GameConfig").AddComponent<GameConfig>().Initialise();

		// Clears every static model the tests read, so no products, currency or timers carry over
		// from an earlier test. Inventory is set up again at once because the tests use its
		// instance directly.
		ProgressionModel.StaticClean();
		Currency.StaticClean();
		Inventory.StaticClean();
		Inventory.StaticInit();
		Refinements.StaticClean();
		Refinement.StaticClean();
		TimerManager.StaticClean();

		// The floating text that failures show: a text under a canvas, found once Start has run.
		var canvas = new GameObject("Canvas");
		canvas.AddComponent<RectTransform>();
		var text = new GameObject("FloatingText");
		text.transform.SetParent(canvas.transform);
		text.AddComponent<TMP_Text>();
		text.AddComponent<FloatingFeedbackTextManager>();
		Engine.Step();
	}

	public void Dispose()
	{
		Persister.DeleteSaves();
		Engine.Reset();
		TimerManager.StaticClean();
		if (Directory.Exists(m_DataFolder))
		{
			Directory.Delete(m_DataFolder, true);
		}
	}

	/// <summary>
	/// Builds slots named Slot0, Slot1 and so on under the id "kitchen", so their refinements take
	/// the slot ids kitchen_0, kitchen_1 and so on. Serial runs one product at a time; otherwise
	/// every slot runs at once.
	/// </summary>
	static SlotQueueController NewQueue(bool serial, int slots)
	{
		var controllers = new List<SlotController>();
		for (int i = 0; i < slots; i++)
		{
			controllers.Add((SlotController)Engine.PlainView(typeof(SlotController), "Slot" + i));
		}
		var queue = (SlotQueueController)Engine.PlainView(typeof(SlotQueueController), "Kitchen");
		queue.SetSlotControllers(controllers);
		var icons = (ResourceIconsManager)Engine.PlainView(typeof(ResourceIconsManager), "Icons");
		if (serial)
			queue.InitializeWithSerial("kitchen", 1, icons);
		else
			queue.InitializeWithParallel("kitchen", 1, icons);
		return queue;
	}

	/// <summary> Runs the timers as if this many seconds had passed (the time-scale cheat's way). </summary>
	static void PassTime(float seconds)
	{
		// The second Update comes at least 0.05 s of real time after the first, and the scale
		// stretches that past the seconds asked for: for 40 s the scale is 800, so the 60 ms sleep
		// counts as about 48 s. The scale goes back to 1 so later timers run at normal speed.
		TimerManager.Instance.Scale(seconds / 0.05f);
		TimerManager.Instance.Update();
		Thread.Sleep(60);
		TimerManager.Instance.Update();
		TimerManager.Instance.Scale(1f);
	}

	[Fact]
	public void StartingAProductTakesItsIngredientsAndFailsWithoutThem()
	{
		var queue = NewQueue(false, 2);
		Inventory.Instance.AddItem(1, 2);

		// The bread takes both wheat held, so the same product on the next slot finds none, fails
		// and leaves no refinement there.
		Assert.True(queue.TouchSlotAt(0, 3));
		Assert.Equal(0, Inventory.Instance.GetItemQuantity(1));
		Assert.Equal(3, Refinement.findBySlotId("kitchen_0").ProductId);
		Assert.True(Refinement.findBySlotId("kitchen_0").Timer.isRunning);

		Assert.False(queue.TouchSlotAt(1, 3));
		Assert.Null(Refinement.findBySlotId("kitchen_1"));
	}

	[Fact]
	public void ASerialQueuesSecondProductWaitsForTheFirst()
	{
		var queue = NewQueue(true, 3);
		Assert.True(queue.TouchSlotAt(0, 1));
		// Both touches hit slot 0. In a serial queue the second product goes to the next slot,
		// waits unstarted on the first, and counts the first's 30 s in its time left.
		Assert.True(queue.TouchSlotAt(0, 2));
		Refinement first = Refinement.findBySlotId("kitchen_0"), second = Refinement.findBySlotId("kitchen_1");

		Assert.True(first.Timer.isRunning);
		Assert.False(second.Timer.Started);
		Assert.Same(first, second.dependsOn);
		Assert.Equal(30f + 45f, second.GetTimeLeft(true), 0);

		// 40 s finishes the wheat, and the eggs then move into the freed first slot and start.
		PassTime(40f);

		Assert.True(first.isCompleted);
		Assert.Equal(100, first.getSlotIdNumber());
		Assert.Equal("kitchen_0", second.SlotId);
		Assert.Null(second.dependsOn);
		Assert.True(second.Timer.isRunning);
	}

	[Fact]
	public void AFinishedProductGoesToTheInventoryUnlessItIsFull()
	{
		var queue = NewQueue(false, 2);
		Assert.True(queue.TouchSlotAt(0, 1));
		Assert.True(queue.TouchSlotAt(1, 2));
		PassTime(60f);
		var collected = new List<Refinement>();
		Refinement.RefinementCollected += r => collected.Add(r);

		queue.GetSlotController(0).collectController.Collect();
		Assert.Equal(1, Inventory.Instance.GetItemQuantity(1));
		Assert.Null(Refinement.findBySlotId("kitchen_0"));
		Assert.True(queue.GetSlotController(0).slot.isEmpty);

		// Below level 2 the inventory holds 15 units.
		Inventory.Instance.AddItem(4, 14);
		queue.GetSlotController(1).collectController.Collect();
		Assert.Equal(0, Inventory.Instance.GetItemQuantity(2));
		Assert.NotNull(Refinement.findBySlotId("kitchen_1"));
		Assert.Single(collected);
	}

	[Fact]
	public void RefinementsSaveAndLoadBackWithTheirTimeLeft()
	{
		var queue = NewQueue(false, 2);
		Assert.True(queue.TouchSlotAt(1, 2));
		// The save is written to disk, then the models and timers are cleared, so the refinement
		// and its 45 s timer can come back only from the save.
		Persister.Flush();

		Refinements.StaticClean();
		TimerManager.StaticClean();
		Refinements.Load();

		var loaded = Refinement.findBySlotId("kitchen_1");
		Assert.Equal(2, loaded.ProductId);
		Assert.InRange(loaded.GetTimeLeft(), 40f, 45f);
		Assert.Same(loaded, Refinements.LatestProductionProduct);
		var completed = 0;
		loaded.onCompleted += r => completed++;
		PassTime(50f);
		Assert.Equal(1, completed);
	}

	[Fact]
	public void AGuestsOrderComesFromTheTablesAndDeliveringItPaysCoinsAndXp()
	{
		OrderSlot slot = CheckInGuestWithOrder();

		// orders_tutorial row 1: 2 wheat for 10 coins and 5 xp.
		Assert.Equal(new[] { 1, 2 }, new[] { slot.order.items[0].Item, slot.order.items[0].Quantity });
		Inventory.Instance.AddItem(1, 3);
		OrderManagerModel.Instance.DeliverOrder(slot);
		OrderManagerModel.Instance.OrderFulfilled(slot);

		Assert.True(slot.isDelivered);
		Assert.Equal(1, Inventory.Instance.GetItemQuantity(1));
		Assert.Equal(10, Currency.Instance.SoftCurrency1);
		Assert.Equal(5, ProgressionModel.Instance.Xp);
	}

	[Fact]
	public void ARefreshedOrderComesBackAfterItsRecoveryTimer()
	{
		OrderSlot slot = CheckInGuestWithOrder();
		OrderManagerModel.Instance.DeleteOrder(slot);
		// As RoomServiceOverlayController.RefreshOrder does; the countdown is saved with the next save.
		slot.deletionTimer.BeginCountdown(PlayerLevelStaticData.Get(1).orderRefreshTime);
		Assert.Equal(2, slot.order.rewardId);
		// Saved and flushed before the model and timers are cleared. The reloaded countdown reads
		// 55 to 60 s, and 70 s later it completes with the order's reward id unchanged.
		OrderManagerModel.Save();
		Persister.Flush();

		OrderManagerModel.StaticClean();
		OrderManagerModel.StaticInit();
		TimerManager.StaticClean();
		OrderManagerModel.Load();
		var loaded = OrderManagerModel.Instance.GetOrderSlots()[0];
		Assert.InRange(loaded.deletionTimer.timeLeft, 55f, 60f);
		var recovered = false;
		loaded.deletionTimer.SetOnComplete(t => recovered = true);

		PassTime(70f);
		Assert.True(recovered);
		Assert.Equal(0f, loaded.deletionTimer.timeLeft);
		Assert.Equal(2, loaded.order.rewardId);
	}

	/// <summary>
	/// Starts guest rooms and orders from scratch, ties the orders to the inventory, and checks in
	/// a guest whose order fills the first slot.
	/// </summary>
	static OrderSlot CheckInGuestWithOrder()
	{
		GuestRoom.StaticClean();
		GuestRoom.StaticInit();
		OrderManagerModel.StaticClean();
		OrderManagerModel.StaticInit();
		OrderManagerModel.Instance.Initialize(Inventory.Instance);
		GuestRoom.CheckInGuestSkipReservation(1, 1, 1, 1, 3600, 10);
		return OrderManagerModel.Instance.GetOrderSlots()[0];
	}
}
