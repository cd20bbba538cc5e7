/*
 * Builds a small waypoint graph of GameObjects and checks that Pathfinding picks the shorter of
 * two routes and reports failure for an unlinked point. It also checks that Waypoint.GetByName
 * returns null for an unknown name.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// J48: guests and the bellhop walk the routes Pathfinding finds over the scene's waypoints.
public class WaypointTests
{
	static Waypoint Point(string name, float x, float y)
	{
		var go = new GameObject(name);
		go.transform.position = new Vector3(x, y, 0f);
		return go.AddComponent<Waypoint>();
	}

	[Fact]
	public void PathfindingTakesTheShortRouteAndFindsNoneToAnIsland()
	{
		Engine.Reset();
		Waypoint lobby = Point("WP_lobby", 0f, 0f);
		Waypoint hall = Point("WP_hall", 1f, 0f);
		Waypoint detour = Point("WP_detour", 0f, 10f);
		Waypoint room = Point("WP_room", 2f, 0f);
		Waypoint island = Point("WP_island", 5f, 5f);
		// Lobby lists the detour first, yet the route through hall is 2 units against about 20.2
		// via the detour, so the expected path depends on distance.
		lobby.neighbours = new[] { detour, hall };
		hall.neighbours = new[] { lobby, room };
		detour.neighbours = new[] { lobby, room };
		room.neighbours = new[] { hall, detour };
		// With no neighbours, island is unreachable.
		island.neighbours = new Waypoint[0];

		var route = new List<Waypoint>();
		Assert.True(Pathfinding.PathToTarget(Waypoint.GetByName("WP_lobby"), room, route));
		Assert.Equal(new[] { lobby, hall, room }, route);

		Assert.False(Pathfinding.PathToTarget(lobby, island, new List<Waypoint>()));
		Assert.Null(Waypoint.GetByName("WP_nowhere"));
		Engine.Reset();
	}
}
