using System.Collections.Generic;
using System.Linq;
using ResourceMan;
using UnityEngine;
using Xunit;

// The endless track of the level the start builds: pieces 50 m long, laid ahead of the runner and culled behind.
public class TrackTests : SceneTest
{
	/// <summary>
	/// Piece length, 50 m.
	/// </summary>
	const float L = Program.kTrackPieceLength;

	EndlessTrackController track;

	MiderelController runner { get { return MiderelController.Instance; } }

	// Once on the main menu, tap TrackStart.StartTrack, as a button would, then frames until the first pieces are laid
	// and updated once.
	void StartTrack()
	{
		Wait(1f);
		track = Object.FindObjectOfType<EndlessTrackController>();
		EngineLoop.Execute("tap TrackStart.StartTrack");
		// Up to 300 frames for the builder to lay its first pieces, then one more frame so they
		// are updated once.
		for (int i = 0; i < 300 && (track.builder == null || track.builder.activeTracks.Count == 0); i++)
		{
			EngineLoop.Frame();
		}
		EngineLoop.Frame();
	}

	void RunTo(float distance)
	{
		// Capped at 3000 frames so a stalled runner cannot hang the test.
		for (int i = 0; i < 3000 && runner.Distance < distance; i++)
		{
			EngineLoop.Frame();
		}
	}

	TrackNode NodeAt(float z)
	{
		// Exactly one piece may start at that z, within 1 cm.
		return track.builder.activeTracks.Single(n => Mathf.Abs(n.trackInstance.transform.position.z - z) < 0.01f);
	}

	// The model and collision objects shown on a piece's lane items.
	static List<Transform> Shown(TrackNode node)
	{
		return node.GetLayerMgr(TrackNode.LayerMgrId.LaneItem).GetComponentsInChildren<TrackObjectTrackView>().SelectMany(v => v.transform.Cast<Transform>()).ToList();
	}

	[Fact]
	public void StartLaysTheStartPieceThenTrackNodesAheadPiecesEndToEnd()
	{
		StartTrack();
		List<TrackNode> nodes = track.builder.activeTracks;
		// The start piece plus those ahead: three pieces at 0, L and 2L.
		Assert.Equal(track.builderData.trackNodesAhead + 1, nodes.Count);
		Assert.Equal(new[] { 0f, L, 2 * L }, nodes.Select(n => n.trackInstance.transform.position.z));
		Assert.Equal(new[] { Program.kStartPiece, Program.kStraightPiece, Program.kStraightPiece }, nodes.Select(n => n.trackPrefabPath));
		Assert.Same(nodes[0], track.currentNode);
		// The start piece carries no lane items.
		Assert.Null(nodes[0].GetLayerMgr(TrackNode.LayerMgrId.LaneItem).layerMeta);
		Assert.NotNull(nodes[1].GetLayerMgr(TrackNode.LayerMgrId.LaneItem).layerMeta);
		Assert.NotNull(nodes[1].GetLayerMgr(TrackNode.LayerMgrId.BaseMesh).layerMeta);
	}

	[Fact]
	public void BuildSizesEachAssetPoolForTheLayersSeenWithinRange()
	{
		StartTrack();
		Assert.Equal(2, track.builder.laneItemMatrix.layerMetas.Count);
		Assert.True(track.builder.IsAssetThemeLoaded(new Context(ResManSettings.kCoreTheme)));
		TrackAssetPoolGroup core;
		AssetPool coins;
		Assert.True(track.builder.layerAssetPools.TryGetAssetPoolGroup(ResManSettings.kCoreTheme, out core));
		Assert.True(core.TryGetAssetPool("Prefabs/Pickups/Coin.prefab", out coins));
		// 9 coins a piece on the Coins layer, seen over the asset ranges, twice over
		int seen = Mathf.CeilToInt(9 * (track.assetRangeAhead + track.assetRangeBehind) * TrackBuilder.kAssetRangeMultiplier / L);
		Assert.Equal(2 * seen, coins.targetInstanceCount);
		Assert.Equal(coins.targetInstanceCount, coins.instanceCount);
	}

	[Fact]
	public void RunningOnCullsBehindKeepingTrackNodesBehindAndRefillsAhead()
	{
		StartTrack();
		RunTo(2 * L + 5f);
		// At 2L + 5 the runner is on the piece at 2L. One piece behind is kept, the start piece is
		// culled, and pieces to 4L are laid ahead.
		Assert.Equal(new[] { L, 2 * L, 3 * L, 4 * L }, track.builder.activeTracks.Select(n => n.trackInstance.transform.position.z).OrderBy(z => z));
		Assert.Same(NodeAt(2 * L), track.currentNode);
		Assert.Same(NodeAt(L), track.currentNode.parentNode);
		Assert.Equal(2, track.builder.trackPools[0].available.Count);
		Assert.True(runner.CurrentVelocity > 18f);
	}

	[Fact]
	public void LaneItemsAreShownOnTheirLanesInRangeAndTakenBackBehind()
	{
		StartTrack();
		List<Transform> shown = Shown(NodeAt(L));
		Assert.Contains(shown, t => t.name == "Coin(Clone)");
		Assert.All(shown, t => Assert.InRange(t.position.z, L, 2 * L));
		// Lanes sit at x = -3, 0 and 3.
		Assert.All(shown, t => Assert.Contains(new[] { -3f, 0f, 3f }, lane => Mathf.Abs(lane - t.position.x) < 0.01f));
		TrackNodeLayerMgr laneItems = NodeAt(L).GetLayerMgr(TrackNode.LayerMgrId.LaneItem);
		Assert.True(laneItems.activeViewCount > 0);

		// Runs until the whole piece at L, which ends at 2L, is farther behind than the object
		// range.
		RunTo(2 * L + track.objectRangeBehind + 1f);
		Assert.Equal(0, laneItems.activeViewCount);
		Assert.Empty(Shown(NodeAt(L)));
		// (a rail, 12 m long, is shown while its far end is in range)
		Assert.DoesNotContain(Shown(NodeAt(2 * L)), t => t.position.z < runner.Distance - track.assetRangeBehind - 8f);
	}

	[Fact]
	public void DestroyLaneItemsRemovesThoseInRangeForGood()
	{
		StartTrack();
		// Clears the first 30 m of the piece at L. Three frames let it take effect.
		track.DestroyLaneItems(30f, 0f, L, TrackNodeLayerMgr.DestroyType.SkateboardCollision, TrackLayer.RangeType.Partial);
		EngineLoop.RunFrames(3);
		List<Transform> shown = Shown(NodeAt(L));
		Assert.DoesNotContain(shown, t => t.position.z <= L + 30f);
		Assert.Contains(shown, t => t.position.z > L + 31f);
	}

	[Fact]
	public void ClosestNodeIsFoundByTheRunnersZ()
	{
		StartTrack();
		TrackNode node;
		float travel;
		// 1.5L is halfway along the piece at L, so travel is 0.5.
		Assert.True(track.builder.FindClosestNodeFast(L * 1.5f, out node, out travel));
		Assert.Same(NodeAt(L), node);
		Assert.Equal(0.5f, travel, 3);
		// Past the last piece the search fails, but still gives the last node with travel clamped
		// to 1.
		Assert.False(track.builder.FindClosestNodeFast(10 * L, out node, out travel));
		Assert.Same(track.builder.activeTracks.Last(), node);
		Assert.Equal(1f, travel);
	}

	[Fact]
	public void ValidationReportsABrokenLayerOrMatrix()
	{
		TrackLayer layer = ResMan.Instance.LoadObjectWithTheme<TrackLayer>(ResManSettings.kCoreTheme, "Prefabs/Track Layers/LaneItems/Coins.prefab");
		layer.RunValidation();
		// A top speed of 20 for the first configuration leaves faster speeds without a config.
		layer.GetConfiguration(0).maxSpeed = 20f;
		ValidationException slow = Assert.Throws<ValidationException>(() => layer.RunValidation());
		Assert.Contains("no config for speed", slow.Message);

		TrackLayerMatrixData matrix = ResMan.Instance.LoadObjectWithTheme<TrackLayerMatrixData>(ResManSettings.kCoreTheme, "Prefabs/LaneItems.layermatrix.prefab");
		// One extra enabled flag puts the matrix out of shape.
		matrix.layers[0].enabled.Add(true);
		Assert.Throws<ValidationException>(() => matrix.RunValidation());
	}

	[Fact]
	public void QueuePlansOnlyPiecesOfTheRequiredCategory()
	{
		StartTrack();
		int added = 0;
		// No laid pieces are of the manually added category, so nothing is queued.
		float length = track.EnqueueTrack(ref added, new Context(ResManSettings.kCoreTheme), -1, 2, 0, 1, TrackCategory.ManuallyAdded);
		Assert.Equal(0, added);
		Assert.Equal(0f, length);
		length = track.EnqueueTrack(ref added, new Context(ResManSettings.kCoreTheme), 3 * L, -1, 0, 1, TrackCategory.Random);
		Assert.Equal(3, added);
		Assert.Equal(3 * L, length);
	}
}
