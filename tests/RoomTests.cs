/*
 * Tests guest rooms: deco scoring and style points, refused placement on taken or off-grid cells
 * and at the furniture cap, upgrading through the popup, saving and loading through HotelManager,
 * and painting a wallpaper with undo. CreateRoom builds a room GameObject with unlock, painting
 * and room components, gives it a collider through reflection and loads it at a level. PlaceDeco
 * makes a deco, moves it to a grid point and adds it to the room. Each test has its own data
 * folder, with the progression, currency, inventory and deco inventory statics reset in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[Collection("Persister")]
public class RoomTests : IDisposable
{
	const int ROOM_ID = 1;
	const int BED = 1;			// floor, 5 deco points, 5 style-1 points, others may stand on it
	const int PLANT = 4;		// floor, 6 deco points, 4 style-1 points
	const int WALLPAPER = 3;	// wallpaper_stripes, 3 deco points, 3 style-3 points

	readonly string m_DataFolder;

	public RoomTests()
	{
		m_DataFolder = Path.Combine(Path.GetTempPath(), "room-tests-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA", m_DataFolder);
		Persister.allowFlush = true;
		Persister.Initialize(PlayerDataManager.s_PlayerPersistentPath);
		new GameObject("PlayerDataManager").AddComponent<PlayerDataManager>();
		// Level-up rewards look up products.
		new GameObject("GameConfig").AddComponent<GameConfig>().products = new Dictionary<int, Dictionary<string, object>>();

		// The BED, PLANT and WALLPAPER constants and their points describe rows of this table.
		DecoStaticData.Load("decorations");
		// The tables load once per process; a second Load stops at its first row.
		RoomStaticData.Load(CSVReader.ReadRows("guest_rooms"));
		PlayerLevelStaticData.Load("player_level");
		ProgressionModel.StaticClean();
		Currency.StaticClean();
		Inventory.StaticClean();
		Inventory.StaticInit();
		DecoInventory.StaticInit();
		GuestRoom.ClearRoomControllers();
	}

	public void Dispose()
	{
		Persister.DeleteSaves();
		PopUpController.StaticClean();
		RewardCollectionEffect.StaticClean();
		Engine.Reset();
		if (Directory.Exists(m_DataFolder))
		{
			Directory.Delete(m_DataFolder, true);
		}
	}

	/// <summary> A room 3 x 3 units (6 x 6 cells of 0.5) from the world origin, at the given level. </summary>
	static RoomController CreateRoom(int level, string name = "Room")
	{
		var root = new GameObject(name);
		root.AddComponent<UnlockRoomManager>().roomLocalId = ROOM_ID;
		root.AddComponent<PaintingManager>();
		var room = root.AddComponent<RoomController>();

		var structure = new GameObject("structure").AddComponent<RoomPieceRefs>();
		structure.transform.SetParent(root.transform, false);
		var box = structure.gameObject.AddComponent<BoxCollider>();
		box.center = new Vector3(1.5f, 1f, 1.5f);
		box.size = new Vector3(3f, 2f, 3f);
		// m_RoomCollider is non-public, so it is set through reflection. The box spans 0 to 3 on x
		// and z and 0 to 2 on y.
		typeof(RoomPieceRefs).GetField("m_RoomCollider", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(structure, box);

		room.Initialize(new GameObject("RoomCamera").AddComponent<Camera>(), structure);
		// The room id matches the unlock manager's roomLocalId set above.
		room.Load(new RoomControllerData { roomId = ROOM_ID, roomLevel = level });
		return room;
	}

	static DecoController CreateDeco(int typeId)
	{
		var deco = new GameObject("Deco" + typeId).AddComponent<DecoController>();
		deco.Initialize(new DecoData(0, typeId, ROOM_ID, Vector3.zero, 0));
		return deco;
	}

	static DecoController PlaceDeco(RoomController room, int typeId, Vector3 gridPoint)
	{
		DecoController deco = CreateDeco(typeId);
		// Grid points are turned into world positions before the deco is added, so tests can name
		// cells directly.
		deco.transform.position = room.GridToWorldPoint(gridPoint);
		room.AddDeco(deco);
		return deco;
	}

	[Fact]
	public void DecoPlacedInARoomRaisesItsScoreAndStylePoints()
	{
		RoomController room = CreateRoom(1);
		int changes = 0;
		room.OnDecoAddedOrRemoved += r => ++changes;
		Assert.Equal(0, room.GetScoreInfo(false).totalPoint);

		PlaceDeco(room, BED, Vector3.zero);
		PlaceDeco(room, PLANT, new Vector3(2f, 0f, 0f));

		RoomScoreInfo score = room.GetScoreInfo(false);
		Assert.Equal(2, changes);
		// The bed's 5 deco points plus the plant's 6.
		Assert.Equal(5 + 6, score.totalPoint);
		Assert.Equal(room.staticData.GetStarRatingFromTotalDecoPoint(11), score.starRating);
		Assert.Equal(1, room.GetCurrentStarRating());
		// Both decos give style 1, in slot 1: 5 from the bed plus 4 from the plant.
		Assert.Equal(new[] { 0, 5 + 4, 0, 0 }, score.styleCounts);
	}

	[Fact]
	public void PlacementIsRefusedOnAnOccupiedCellAndOffTheGrid()
	{
		RoomController room = CreateRoom(1);
		PlaceDeco(room, BED, Vector3.zero);
		DecoController plant = CreateDeco(PLANT);

		// The bed already fills the cell at the origin.
		Assert.False(room.CanPlaceDeco(plant, room.GridToWorldPoint(Vector3.zero)));
		// Cells run 0 to 5 across the six columns, so x = 6 lies past the last one.
		Assert.False(room.CanPlaceDeco(plant, room.GridToWorldPoint(new Vector3(6f, 0f, 0f))));
		// The far corner cell is free and inside the grid, so placement there is allowed.
		Assert.True(room.CanPlaceDeco(plant, room.GridToWorldPoint(new Vector3(5f, 0f, 5f))));
	}

	[Fact]
	public void PlacementIsRefusedOnceTheRoomHoldsItsFurnitureCap()
	{
		RoomController room = CreateRoom(1);
		int cap = room.staticData.GetLevelData(1).furnitureCap;
		for (int i = 0; i < cap; ++i)
		{
			// Each plant gets its own cell along the first row, so none is refused for overlap.
			PlaceDeco(room, PLANT, new Vector3(i, 0f, 0f));
		}

		Assert.True(room.IsFull());
		// The cell at (0, 0, 5) is free, so the refusal can come only from the cap.
		Assert.False(room.CanPlaceDeco(CreateDeco(PLANT), room.GridToWorldPoint(new Vector3(0f, 0f, 5f))));
	}

	[Fact]
	public void UpgradePopupDeductsTheNextLevelsCostOnceThePlayerReachesItsLevel()
	{
		RoomController room = CreateRoom(1);
		RoomStaticData.LevelData next = room.staticData.GetLevelData(2);
		Assert.False(room.CanUpgrade());
		// As in the progression tests, level n's XP value takes a new player past level n, so the
		// unlock level is reached.
		ProgressionModel.Instance.AddXP(PlayerLevelStaticData.Get(next.upgradeUnlockLevel).xp, ProgressionModel.XpSourceType.Cheat);
		Currency.Instance.AddSoft1(next.upgradeCost, Currency.CoinSourceType.Unknown);
		// The balance is read after the level-up rewards and the top-up, so the check below
		// isolates the upgrade cost.
		int coins = Currency.Instance.SoftCurrency1;
		new GameObject("PopUpController").AddComponent<PopUpController>();
		UnityEngine.Object.Instantiate(Resources.Load<RewardCollectionEffect>("RewardCollectionEffect"));
		var popup = UnityEngine.Object.Instantiate(Resources.Load<UpgradeGuestRoomPopup>("UpgradeGuestRoomPopup"));
		// One engine step lets the new objects run before the popup is used.
		Engine.Step();

		popup.Initialize(room);
		popup.HandleUpgrade();

		Assert.Equal(2, room.level);
		Assert.Equal(coins - next.upgradeCost, Currency.Instance.SoftCurrency1);
		Assert.Equal(next.furnitureCap, room.GetRoomMaxDecoCount());
	}

	[Fact]
	public void RoomsSaveAndLoadBackThroughHotelManager()
	{
		RoomController room = CreateRoom(2);
		DecoController bed = PlaceDeco(room, BED, new Vector3(1f, 0f, 2f));
		// One rotation gives the Right orientation checked after loading.
		bed.Rotate();
		PlaceDeco(room, PLANT, new Vector3(4f, 0f, 4f));
		// The stripes texture is the wallpaper of type WALLPAPER.
		room.GetComponent<PaintingManager>().Initialize(Resources.Load<Texture2D>("wallpaper_stripes"));
		// The room is saved under HotelManager's file name, which is what HotelManager.Load reads
		// back below.
		Persister.Save(HotelManager.HOTEL_MANAGER_FILE_NAME, new RoomControllerDataCollection(new IRoomController[] { room }));
		Persister.Flush();
		// The score is recalculated and captured before the room is destroyed.
		RoomScoreInfo saved = room.GetScoreInfo(true);
		UnityEngine.Object.DestroyImmediate(room.gameObject);

		var hotel = new GameObject("Hotel").AddComponent<HotelManager>();
		// Level 0 here, so the level of 2 checked below can only come from the saved data.
		RoomController loaded = CreateRoom(0, "LoadedRoom");
		loaded.transform.SetParent(hotel.transform, false);
		HotelManager.Load();
		// HotelManager.Load fills the collection's proxies, keyed by room id; the test applies
		// this room's entry itself.
		loaded.Load(PlayerDataManager.instance.roomControllerDataCollection.proxies[ROOM_ID]);

		Assert.Equal(2, loaded.level);
		Assert.Equal(2, loaded.GetDecoCount());
		Assert.Equal(WALLPAPER, loaded.GetComponent<PaintingManager>().GetWallpaperTypeId());
		Assert.Equal(saved.totalPoint, loaded.GetScoreInfo(false).totalPoint);
		// The bed was placed first, so it is the first deco child.
		DecoController loadedBed = loaded.GetComponentsInChildren<DecoController>()[0];
		Assert.Equal(loaded.GridToWorldPoint(new Vector3(1f, 0f, 2f)), loadedBed.transform.position);
		Assert.Equal(DecoData.OrientationType.Right, loadedBed.data.orientation);
	}

	[Fact]
	public void PaintingAWallpaperAndUndoPutsThePreviousOneBack()
	{
		RoomController room = CreateRoom(1);
		var wall = new GameObject("BackWall");
		wall.layer = LayerMask.NameToLayer(StringConsts.Layers.ROOM_WALL);
		wall.transform.SetParent(room.transform, false);
		// A z of 3 puts the wall on the room's back edge, where the collider ends.
		wall.transform.localPosition = new Vector3(1.5f, 1f, 3f);
		var wallRenderer = wall.AddComponent<MeshRenderer>();
		Collider wallCollider = wall.AddComponent<BoxCollider>();
		var painting = room.GetComponent<PaintingManager>();
		// One renderer fills all three wall slots, so any wall the painting touches is this one.
		painting.SetWallRenderers(wallRenderer, wallRenderer, wallRenderer);
		Texture2D before = Resources.Load<Texture2D>("wallpaper_stripes");
		painting.Initialize(before);
		Texture2D painted = null;
		painting.OnPaintingDone += t => painted = t;

		Texture2D paint = Resources.Load<Texture2D>("wallpaper_plain");
		painting.StartPaintingWithTexture(paint);
		// The tap at (100, 100) is routed to the wall's collider.
		Physics.PointedCollider = wallCollider;
		Lean.LeanTouch.SimulateTap(new Vector2(100f, 100f));
		Engine.Step(3);

		Assert.Same(paint, painted);
		Assert.Same(paint, wallRenderer.sharedMaterial.mainTexture);
		// The type before painting is still the stripes the room started with.
		Assert.Equal(WALLPAPER, painting.GetWallpaperTypeIdBeforePainting());

		painting.UndoPainting();
		Assert.Same(before, wallRenderer.sharedMaterial.mainTexture);
		Assert.Equal(WALLPAPER, painting.GetWallpaperTypeId());
	}
}
