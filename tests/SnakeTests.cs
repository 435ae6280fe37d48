/*
 * Exercises the spline snake game. The tests cover eating food and bugs, growth and scale counters
 * with their caps, death and restart, computer snake steering and replacement, bug wandering and
 * bounds, and food pulsing. They also cover the spline geometry behind the body: GetPoint, node
 * lengths, item spacing and segment normals. Most tests begin with Player(), which loads the
 * scene, plays and waits a second, so they start from a live local snake of 15 items. Private
 * state is read with Field, forced with Host.SetField, and private methods are invoked with
 * Host.Send.
 */
using System.Collections.Generic;
using System.Linq;
using Facebook;
using Game;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class SnakeTests : SceneTest
	{
		/// <summary>
		/// Loads the scene itself, so a test that calls it must not Load again.
		/// </summary>
		private InterpolatedSpline Player()
		{
			Load("game");
			Run("play", "wait 1");
			return Snakes().First(s => s.IsLocal());
		}

		private static InterpolatedSpline[] Snakes()
		{
			return Object.FindObjectsOfType<InterpolatedSpline>();
		}

		private static SpriteRenderer View(Component c)
		{
			return Field<SpriteRenderer>(c, "_View");
		}

		private static MapItem[] Food(bool big)
		{
			return Object.FindObjectsOfType<MapItem>().Where(f => f.IsBig == big).ToArray();
		}

		private static Transform Stone()
		{
			// Moving this stone onto a snake's head is how the tests kill it.
			return Object.FindObjectsOfType<CircleCollider2D>().First(c => c.gameObject.layer == Example.Scenes.StonesLayer).transform;
		}

		private static MapItem NewBigFood()
		{
			var before = Food(true);
			Object.FindObjectOfType<GameManager>().GenerateItem(true);
			// A set difference around GenerateItem. Single throws unless exactly one new big food
			// appeared.
			return Food(true).Except(before).Single();
		}

		private static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-4f)
		{
			Assert.True(Vector3.Distance(expected, actual) < tolerance, expected + " != " + actual);
		}

		[Fact]
		public void HeadEatsFoodThenGrowsAndScales()
		{
			var snake = Player();
			var small = Food(false);
			small[0].transform.position = snake.GetPosition();
			Frame();
			// A small food is worth 1 point.
			Assert.Equal(1, snake.GetScore());
			Assert.Contains("sound collect", Output);
			// The eaten food is removed and replaced elsewhere, so the count is unchanged and
			// nothing new lies within 1 unit of the head.
			Assert.DoesNotContain(small[0], Food(false));
			Assert.Equal(small.Length, Food(false).Length);
			Assert.DoesNotContain(Food(false), f => Vector3.Distance(f.transform.position, snake.GetPosition()) < 1);
			NewBigFood().transform.position = snake.GetPosition();
			Frame();
			// Big food adds 5 points: 1 + 5 = 6, still with 15 items.
			Assert.Equal(6, snake.GetScore());
			Assert.Equal(15, Items(snake).Count);
			foreach (var f in Food(false).Take(21))
			{
				f.transform.position = snake.GetPosition();
			}
			Frame();
			// 21 more small foods give 6 + 21 = 27 points and 21 items. The six segments added
			// since 15 are expected to give one scale step, 1.05, applied to the head's view too.
			Assert.Equal(27, snake.GetScore());
			Assert.Equal(21, Items(snake).Count);
			Assert.Equal(1.05f, Field<float>(snake, "_CurrScale"), 4);
			Assert.Equal(1.05f, View(Items(snake)[0]).transform.localScale.x, 4);
		}

		[Fact]
		public void HeadEatsBugAndRespawnBringsANewOne()
		{
			var snake = Player();
			var bugs = Object.FindObjectsOfType<MobController>();
			var tongue = Field<Animation>(Items(snake)[0].GetComponent<HeadController>(), "_TongueAnimation");
			Assert.False(tongue.isPlaying);
			bugs[0].transform.position = snake.GetPosition();
			Frame();
			// A bug is worth 3 points and starts the tongue animation.
			Assert.Equal(3, snake.GetScore());
			Assert.True(tongue.isPlaying);
			Assert.Contains("sound beatle", Output);
			// The eaten bug is replaced by one new bug placed on a respawn point tagged BugResp,
			// keeping the total.
			var fresh = Object.FindObjectsOfType<MobController>().Except(bugs).Single();
			Assert.Equal(bugs.Length, Object.FindObjectsOfType<MobController>().Length);
			Assert.Contains(GameObject.FindGameObjectsWithTag("BugResp"), r => r.transform.position == fresh.transform.position);
			// The growth from the bug is expected to show a little later: 15 items become 18 after
			// 0.1 s.
			Run("wait 0.1");
			Assert.Equal(18, Items(snake).Count);
		}

		[Fact]
		public void DeathOnStoneLeavesClearsAndPlayStartsAgain()
		{
			var snake = Player();
			var items = Items(snake).ToList();
			var manager = Object.FindObjectOfType<GameManager>();
			// Forced on so the test can see the death reset it.
			Host.SetField(FBController.Instance, "_IsShared", true);
			Stone().position = snake.GetPosition();
			Frame();
			Assert.True(Field<bool>(snake, "_IsDead"));
			Assert.Contains("sound dead", Output);
			// The death also logs an ad, leaves the room and ends sharing.
			Assert.Contains("Heyzap video ad shown", Output);
			Assert.False(Field<bool>(manager, "_IsInRoom"));
			Assert.False(FBController.Instance.IsShared);
			// Offline, ClearGame destroys the body (and the loot just dropped) in the death frame.
			Assert.All(items, i => Assert.True(i == null));
			Assert.Empty(Snakes());
			Assert.Empty(Object.FindObjectsOfType<MapItem>());
			// Playing again rejoins, spawns one local snake and refills 60 small foods.
			Run("play", "wait 0.5");
			Assert.True(Field<bool>(manager, "_IsInRoom"));
			Assert.Single(Snakes(), s => s.IsLocal());
			Assert.Equal(60, Food(false).Length);
		}

		[Fact]
		public void ComputerSnakesStartLongerSeekTurnAndComeBack()
		{
			Player();
			var npcs = Snakes().Where(s => !s.IsPlayer()).ToList();
			foreach (var n in npcs)
			{
				var count = Items(n).Count;
				// With integer division in the check, a snake of 20 items must score 3 × (20 − 15)
				// = 15 and have scale 1.05^4 ≈ 1.2155.
				Assert.InRange(count, 16, 44);
				Assert.Equal(3 * (count - 15), n.GetScore());
				Assert.Equal(Mathf.Pow(1.05f, count / 5), Field<float>(n, "_CurrScale"), 4);
			}
			Assert.Contains(npcs, n => View(Items(n)[0]).sprite.name.StartsWith("skin"));
			// The computer snake nearest the origin.
			var npc = npcs.OrderBy(n => n.GetPosition().magnitude).First();
			var mover = npc.GetComponent<SplineNPCMover>();
			var head = npc.GetPosition();
			var dir = npc.GetDirection();
			// Points from the head toward the centre; across is perpendicular to it.
			var side = -head.normalized;
			var food = Object.FindObjectsOfType<MapItem>();
			// All food but the first three is moved 30 units behind the head, so only food 0, 1
			// and 2 are candidates.
			foreach (var f in food.Skip(3))
			{
				f.transform.position = head - dir * 30;
			}
			food[0].transform.position = head + side * 7.2f;
			var across = new Vector3(-side.y, side.x, 0);
			// Food 1 lies 7.1 to the side with the stone 4 along the same line. Food 2 is 3 toward
			// the centre and food 0 is 7.2 the same way.
			food[1].transform.position = head + across * 7.1f;
			food[2].transform.position = head + side * 3;
			Stone().position = head + across * 4;
			Host.Send(mover, "NextDirection");
			// NextDirection is expected to choose food 0, not the blocked food 1 or the nearer
			// food 2.
			Assert.Same(food[0], Field<MapItem>(mover, "_Target"));
			// A stone 1.5 ahead makes the snake drop its target and turn almost straight back: the
			// dot product with the old direction falls below −0.9.
			Stone().position = head + dir * 1.5f;
			Frame();
			Assert.Null(Field<MapItem>(mover, "_Target"));
			Assert.True(Vector3.Dot(Field<Vector3>(npc, "_TargetDirection"), dir) < -0.9f);
			// Two deaths, so that a replacement could come from a recycled copy of the first.
			for (int k = 0; k < 2; k++)
			{
				var before = Snakes().Where(s => !s.IsPlayer()).ToList();
				var victim = before.First(n => n != npc);
				// Stopped so it stays on the stone for the frame.
				victim.IsMove = false;
				// Every third item's position; big food is expected at each one after the death.
				var loot = Items(victim).Where((item, i) => i % 3 == 0).Select(item => item.transform.position).ToList();
				Stone().position = victim.GetPosition();
				Frame();
				Assert.All(loot, p => Assert.Contains(Food(true), f => f.transform.position == p));
				// Exactly one new computer snake, and the count is back to the original.
				var next = Snakes().Where(s => !s.IsPlayer()).Except(before).Single();
				Assert.Equal(npcs.Count, Snakes().Count(s => !s.IsPlayer()));
				// Its own room, before its first frame: GenerateNPC may place it on a stone or a wall.
				next.transform.position = new Vector3(1000, 1000 + 100 * k, 0);
				Frame();
				Assert.False(Field<bool>(next, "_IsDead"));
				Assert.Equal(3 * (Items(next).Count - 15), next.GetScore());
				// Its head starts a node step below where it stands, and has moved one frame.
				Near(next.transform.position + Vector3.down, next.GetPosition(), 0.05f);
				Run("wait 1");
			}
			// The owner and a client report one death before it is destroyed: one replacement.
			var dead = Snakes().First(s => !s.IsPlayer());
			// The local death and the RPC to the master both report the same snake.
			dead.Death();
			dead.GetComponent<PhotonView>().RPC("DoDeath", PhotonTargets.MasterClient);
			Frame();
			Assert.Equal(npcs.Count, Snakes().Count(s => !s.IsPlayer()));
		}

		[Fact]
		public void BugsWanderAndTurnAtEdgeAndOffBodies()
		{
			var snake = Player();
			var bug = Object.FindObjectsOfType<MobController>()[0];
			var start = bug.transform.position;
			Run("wait 0.5");
			// The bug moves straight at its speed, so 0.5 s covers speed × 0.5, to two decimals.
			Assert.Equal(Field<float>(bug, "_Speed") * 0.5f, Vector3.Distance(start, bug.transform.position), 2);
			// Just past the right edge and heading right, it must be turned back inside.
			bug.transform.position = new Vector3(20.5f, 0, 0);
			Host.SetField(bug, "_Direction", Vector3.right);
			Frame();
			Assert.True(bug.transform.position.x < 20.5f);
			var seg = Items(snake)[8];
			var along = (seg.transform.position - Items(snake)[7].transform.position).normalized;
			Host.SetField(bug, "_Direction", along);
			// Placed 0.3 beside segment 8 and heading along the body. After one frame its
			// direction must be close to that segment's normal at its position.
			bug.transform.position = seg.transform.position + new Vector3(-along.y, along.x, 0) * 0.3f;
			Frame();
			var normal = snake.GetSegmentNormal(seg, bug.transform.position);
			Assert.True(normal.sqrMagnitude > 0);
			Near(normal, Field<Vector3>(bug, "_Direction"), 0.1f);
		}

		[Fact]
		public void FoodPulsesShowsItsSpriteAndBigIsBigger()
		{
			Player();
			var food = Food(false)[0];
			var big = NewBigFood();
			var small = new List<float>();
			var large = new List<float>();
			// 90 frames cover enough of the pulse to see both extremes.
			for (int i = 0; i < 90; i++)
			{
				Frame();
				small.Add(View(food).transform.localScale.x);
				large.Add(View(big).transform.localScale.x);
			}
			// Small food pulses between about 0.5 and 1, and big food between about 1 and 1.85.
			// Each view uses one of three numbered sprites.
			Assert.InRange(small.Min(), 0.5f, 0.54f);
			Assert.InRange(small.Max(), 0.96f, 1);
			Assert.InRange(large.Min(), 0.95f, 1.02f);
			Assert.InRange(large.Max(), 1.83f, 1.9f);
			Assert.Matches("^food_[0-2]$", View(food).sprite.name);
			Assert.Matches("^big_food_[0-2]$", View(big).sprite.name);
		}

		[Fact]
		public void AddRewardCountsDownThenAddsItemsAndScales()
		{
			var snake = Player();
			Host.SetField(snake, "_LeftRewardsToSegment", 1);
			snake.AddReward(5);
			// 1 − 5 = −4, and no item is added by this call.
			Assert.Equal(-4, Field<int>(snake, "_LeftRewardsToSegment"));
			Assert.Equal(15, Items(snake).Count);
			Host.SetField(snake, "_LeftSegmentToScale", 1);
			snake.AddReward();
			// What went below zero is carried over.
			Assert.Equal(-1, Field<int>(snake, "_LeftRewardsToSegment"));
			Assert.Equal(0, Field<int>(snake, "_LeftSegmentToScale"));
			// The next point adds an item and carries the negative remainder, ending at −1. The
			// scale counter goes from 1 to 0 without scaling yet.
			Assert.Equal(16, Items(snake).Count);
			Assert.Equal(1f, Field<float>(snake, "_CurrScale"));
			Host.SetField(snake, "_LeftRewardsToSegment", 0);
			// From 0, a point adds item 17. The scale counter resets to 5 and the scale steps to
			// 1.05.
			snake.AddReward();
			Assert.Equal(17, Items(snake).Count);
			Assert.Equal(5, Field<int>(snake, "_LeftSegmentToScale"));
			Assert.Equal(1.05f, Field<float>(snake, "_CurrScale"), 4);
			Host.SetField(snake, "_IsDead", true);
			snake.AddReward();
			// 5 + 1 + 1 = 7: the call made while dead adds nothing.
			Assert.Equal(7, snake.GetScore());
		}

		[Fact]
		public void ScaleAndItemCountStayWithinCaps()
		{
			var snake = Player();
			Host.SetField(snake, "_CurrScale", 3f);
			// 3 × 1.05 = 3.15 is expected to come out as 3.1, and the head's view must follow.
			Host.Send(snake, "AddScale");
			Assert.Equal(3.1f, Field<float>(snake, "_CurrScale"));
			Assert.Equal(3.1f, View(Items(snake)[0]).transform.localScale.x, 4);
			Host.SetField(snake, "_CurrScale", 1.02f);
			// 1.02 / 1.05 would drop below 1, so the scale stays at 1. The item count stays at its
			// 15 floor.
			snake.RemoveReward();
			Assert.Equal(1f, Field<float>(snake, "_CurrScale"));
			Assert.Equal(1f, View(Items(snake)[0]).transform.localScale.x);
			Assert.Equal(15, Items(snake).Count);
			// With a cap of 16, the second AddItem does nothing.
			Host.SetField(snake, "_MaxItemsCount", 16);
			Host.Send(snake, "AddItem");
			Host.Send(snake, "AddItem");
			Assert.Equal(16, Items(snake).Count);
			Host.SetField(snake, "_CurrScale", 1.05f * 1.05f);
			// From 1.05², a removal takes one item and one scale step: 16 → 15 items, 1.05 scale.
			snake.RemoveReward();
			Assert.Equal(15, Items(snake).Count);
			Assert.Equal(1.05f, Field<float>(snake, "_CurrScale"), 4);
			Assert.Equal(1.05f, View(Items(snake)[0]).transform.localScale.x, 4);
			Host.SetField(snake, "_IsDead", true);
			// Removals while dead change nothing.
			snake.RemoveReward();
			Assert.Equal(1.05f, Field<float>(snake, "_CurrScale"), 4);
		}

		[Fact]
		public void GetPointIsZeroClampedOrInterpolated()
		{
			var snake = Player();
			var points = Field<List<InterpolatedSplineNode>>(snake, "Points");
			// A distance 0.1 past the spline's length clamps to the last node's position.
			var past = Field<float>(snake, "_Lenght") + 0.1f;
			Near(points.Last().transform.position, snake.GetPoint(past));
			// Giving the last node two sub-points makes the clamp return its last sub-point
			// instead.
			points.Last().SubPoints.AddRange(points[0].SubPoints.Take(2));
			Near(points[0].SubPoints[1].Position, snake.GetPoint(past));
			var sub = points[0].SubPoints;
			// A distance a quarter of the way from sub-point 1 to sub-point 2 must interpolate
			// linearly between them.
			Near(Vector3.Lerp(sub[1].Position, sub[2].Position, 0.25f), snake.GetPoint(sub[1].DistanceFromStart * 0.75f + sub[2].DistanceFromStart * 0.25f));
			Near(sub[0].Position, snake.GetPoint(0));
			// With a single node, GetPoint gives Vector3.zero.
			Host.SetField(snake, "Points", points.Take(1).ToList());
			Assert.Equal(Vector3.zero, snake.GetPoint(0.5f));
		}

		[Fact]
		public void NodeLengthRunsFromTheOffset()
		{
			var node = new GameObject("node").AddComponent<InterpolatedSplineNode>();
			node.SubPoints.AddRange(new[] { 0, 0.5f, 1 }.Select(x => new InterpolatedSpline.SubNode { Position = new Vector3(x, 0, 0) }));
			// Sub-points at x 0, 0.5 and 1 with start offset 2 give length 1 and distances 2, 2.5
			// and 3; the node's end distance is 3.
			Assert.Equal(1, node.CalculateLength(2), 4);
			Assert.Equal(new[] { 2, 2.5f, 3 }, node.SubPoints.Select(p => p.DistanceFromStart));
			Assert.Equal(3, node.GetDistanceFromStart(), 4);
			node.SubPoints.Clear();
			// With no sub-points the length is 0 and the end distance is the offset, 2.
			Assert.Equal(0, node.CalculateLength(2));
			Assert.Equal(2, node.GetDistanceFromStart());
		}

		[Fact]
		public void NodeCountFollowsItemsLengthAndSpacingShrinksToTheTail()
		{
			var snake = Player();
			var points = Field<List<InterpolatedSplineNode>>(snake, "Points");
			// An items length of 3.4 is expected to need 6 nodes; 1.5 needs 5.
			Host.SetField(snake, "_ItemsLength", 3.4f);
			Host.Send(snake, "CheckLength");
			Assert.Equal(6, points.Count);
			var first = points[0];
			var head = snake.GetPosition();
			Host.SetField(snake, "_ItemsLength", 1.5f);
			Host.Send(snake, "CheckLength");
			Assert.Equal(5, points.Count);
			// The drop is at the tail: the head node and the head stay.
			Assert.Same(first, points[0]);
			Assert.Equal(head, snake.GetPosition());
			Host.SetField(snake, "_CurrScale", 2f);
			Host.Send(snake, "UpdateItems");
			var items = Items(snake);
			// Spacing tapers from 0.12 × scale at the head to 0.12 at the tail. At scale 2 the 15
			// gaps are 0.12 × (2 − i/15), summing to 0.12 × 23 = 2.76, and item 1 sits 0.24 along.
			var gaps = Enumerable.Range(0, 15).Select(i => 0.12f * Mathf.Lerp(2, 1, i / 15f)).ToList();
			Assert.Equal(gaps.Sum(), Field<float>(snake, "_ItemsLength"), 4);
			Near(snake.GetPoint(0.24f), items[1].transform.position);
			Near(snake.GetPoint(gaps.Take(6).Sum()), items[6].transform.position);
		}

		[Fact]
		public void SegmentNormalIsZeroAtTheHeadAndFacesThePoint()
		{
			var snake = Player();
			var items = Items(snake);
			// The head item has no segment before it, so its normal is zero.
			Assert.Equal(Vector3.zero, snake.GetSegmentNormal(items[0], Vector2.one));
			var seg = items[5].transform.position;
			var along = (seg - items[4].transform.position).normalized;
			// Left of the body direction from item 4 to item 5; a point on either side must give
			// the matching unit normal.
			var left = new Vector3(-along.y, along.x, 0);
			Near(left, snake.GetSegmentNormal(items[5], seg + left));
			Near(-left, snake.GetSegmentNormal(items[5], seg - left));
		}

		[Fact]
		public void BugBoundsTurnBackInsideTheRegion()
		{
			Player();
			var bug = Object.FindObjectsOfType<MobController>()[0];
			// Each case is position, incoming direction, expected direction. Past the left or
			// right edge x flips, past the bottom or top y flips, and a point inside at (19, 19)
			// keeps its direction.
			var cases = new[]
			{
				new[] { new Vector3(-20.5f, 0, 0), new Vector3(-0.6f, 0.8f, 0), new Vector3(0.6f, 0.8f, 0) },
				new[] { new Vector3(0, -20.5f, 0), new Vector3(0.6f, -0.8f, 0), new Vector3(0.6f, 0.8f, 0) },
				new[] { new Vector3(0, 20.5f, 0), new Vector3(0.6f, 0.8f, 0), new Vector3(0.6f, -0.8f, 0) },
				new[] { new Vector3(19, 19, 0), new Vector3(0.6f, 0.8f, 0), new Vector3(0.6f, 0.8f, 0) }
			};
			foreach (var c in cases)
			{
				bug.transform.position = c[0];
				Host.SetField(bug, "_Direction", c[1]);
				Host.Send(bug, "CheckBounds");
				Near(c[2], Field<Vector3>(bug, "_Direction"));
				// The bug's rotation must also point along the new direction.
				Near(c[2], bug.transform.rotation * Vector3.right);
			}
		}

		[Fact]
		public void HeadIgnoresItsOwnBodyButNotAnother()
		{
			var snake = Player();
			var checker = Items(snake)[0].GetComponent<SnakeCollisionChecker>();
			// A trigger from its own body item does not kill the snake; the same item index of
			// another snake does.
			Host.Send(checker, "OnTriggerEnter2D", Items(snake)[3].GetComponent<Collider2D>());
			Assert.False(Field<bool>(snake, "_IsDead"));
			var other = Snakes().First(s => !s.IsPlayer());
			Host.Send(checker, "OnTriggerEnter2D", Items(other)[3].GetComponent<Collider2D>());
			Assert.True(Field<bool>(snake, "_IsDead"));
		}
	}
}
