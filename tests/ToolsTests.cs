/*
 * Covers the older segment snakes, SnakeController and SnakeController_, in the classic scene, and
 * the spline head's tongue and eye animations. It also covers the tools scene: tweens, gizmo
 * drawing, FitSpline, CatmullRom and PathSpline, plus the skin, colour and scale of spline items.
 * Gizmos runs one "gizmos" command and keeps only the lines it appended that start with the given
 * kind. Segments loads the classic scene, centres the new snake and moves everything else far
 * away, then returns the live segment list.
 */
using System.Collections.Generic;
using System.Linq;
using Game;
using Gui;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class ToolsTests : SceneTest
	{
		private static T Find<T>() where T : Object
		{
			return Object.FindObjectOfType<T>();
		}

		private static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.1f)
		{
			Assert.True(Vector3.Distance(expected, actual) < tolerance, "expected " + expected + ", was " + actual);
		}

		private string[] Gizmos(string kind)
		{
			// Records the current length so only this command's lines are read.
			var from = Output.Length;
			Run("gizmos");
			return Output.Substring(from).Split('\n').Where(l => l.StartsWith("gizmo " + kind)).ToArray();
		}

		private SnakeController Segments(out List<SnakeSegment> segments)
		{
			Load("classic");
			Run("play");
			// Makes room: the snake starts at the region's centre; what the game placed, and the older
			// segment snake, go far off, each to a spot of its own.
			var snake = Find<SnakeController>();
			var manager = Find<GameManager>();
			snake.transform.position = manager.Region.center;
			var container = Field<Transform>(manager, "_GameContainer");
			// Enumerating a Transform yields its children; the older snake is appended so it is
			// moved too.
			var others = container.Cast<Transform>().Append(Find<SnakeController_>().transform).ToList();
			for (var i = 0; i < others.Count; i++)
			{
				// 100 units apart so the moved objects cannot touch each other.
				others[i].position = new Vector3(1000 + 100 * i, 1000, 0);
			}
			Frame();
			// The live list, so later assertions see segments added or removed.
			segments = Field<List<SnakeSegment>>(snake, "_Segments");
			return snake;
		}

		private InterpolateSplineItem Item(int index)
		{
			Load("game");
			Run("play", "wait 0.1");
			return Items(Find<GameGuiController>().SnakeMover)[index];
		}

		[Fact]
		public void SegmentSnakeMovesEatsAndDies()
		{
			var snake = Segments(out var segments);
			var head = Field<SnakeSegment>(snake, "_Head").transform;
			var start = head.position;
			Run("wait 6");
			// After 6 s the head has moved up more than 1 unit with x unchanged, so it runs
			// straight up.
			Assert.True(head.position.y > start.y + 1 && Mathf.Abs(head.position.x - start.x) < 0.01f);
			var y = head.position.y;
			Frame();
			// One frame moves the head between 0.02 and 0.05.
			Assert.InRange(head.position.y - y, 0.02f, 0.05f);
			var ahead = head;
			foreach (var segment in segments)
			{
				// Each segment trails below the one ahead of it, at most 1.01 away.
				Assert.True(segment.transform.position.y < ahead.position.y && Vector3.Distance(segment.transform.position, ahead.position) <= 1.01f);
				ahead = segment.transform;
			}
			var count = segments.Count;
			var left = Field<int>(snake, "_LeftRewardsToSegment");
			Find<GameManager>().GenerateItem(true);
			var food = Object.FindObjectsOfType<MapItem>();
			food.First(f => f.IsBig).transform.position = head.position;
			Frame();
			// Big food drops the reward counter by 5.
			Assert.Equal(left - 5, Field<int>(snake, "_LeftRewardsToSegment"));
			food.First(f => !f.IsBig).transform.position = head.position;
			Frame();
			Assert.Equal(count + 1, segments.Count);
			// A boost stopped and started again costs a segment 1.5 s after the new start only.
			snake.StartNitro();
			Run("wait 0.2");
			snake.StopNitro();
			snake.StartNitro();
			Run("wait 1.4");
			Assert.Equal(count + 1, segments.Count);
			var older = Find<SnakeController_>();
			var olderSegments = Field<List<SnakeSegment>>(older, "_Segments");
			var olderHead = Field<SnakeSegment>(older, "_Head").transform.position;
			count = olderSegments.Count;
			// The older snake adds a segment at once, and its first segment's view is scaled to
			// 1.01.
			older.AddReward();
			Assert.Equal(count + 1, olderSegments.Count);
			Assert.Equal(1.01f, olderSegments[0].transform.GetChild(0).localScale.x, 4);
			// The new segment goes behind the last one.
			Assert.True(Vector3.Distance(olderSegments[count].transform.position, olderHead) > Vector3.Distance(olderSegments[count - 1].transform.position, olderHead) + 0.5f);
			older.StartNitro();
			Run("wait 0.2");
			older.StopNitro();
			older.StartNitro();
			// After a restart, 0.4 s is still short of the boost cost, so no segment is lost.
			Run("wait 0.4");
			Assert.Equal(count + 1, olderSegments.Count);
			// Another copy told of its death stops reading the segments back.
			var written = new PhotonStream(true, null);
			older.OnPhotonSerializeView(written, default(PhotonMessageInfo));
			older.GetComponent<PhotonView>().RPC("DoDeath", PhotonTargets.All);
			// Moving the wall's collider onto the head kills the new snake.
			Object.FindObjectsOfType<BoxCollider2D>().First(c => c.name == "LeftWall").offset = head.position;
			Run("wait 0.2");
			Assert.Contains("sound dead", Output);
			// Segments shrink during the death, then the list empties and the room is left.
			Assert.True(segments[0].transform.GetChild(0).localScale.x < 0.5f);
			Run("wait 0.5");
			Assert.Empty(segments);
			Assert.False(PhotonNetwork.inRoom);
			// The snapshot written before the death RPC is read back after it and must restore no
			// segments.
			older.OnPhotonSerializeView(new PhotonStream(false, written.ToArray()), default(PhotonMessageInfo));
			Assert.Empty(olderSegments);
		}

		[Fact]
		public void HeadShowsTongueAndMovesEyes()
		{
			Load("game");
			Run("play");
			Frame();
			var head = Object.FindObjectsOfType<HeadController>().Single(h => h.GetComponentInParent<InterpolatedSpline>().IsPlayer());
			var tongue = Field<Animation>(head, "_TongueAnimation");
			var eyes = Field<Animator>(head, "_EyeAnimator");
			float tongueAt = -1, eyesAt = -1;
			// Steps one frame at a time for 7 s, recording the first time each animation shows.
			for (var t = Example.Runner.FrameTime; t < 7; t += Example.Runner.FrameTime)
			{
				Frame();
				if (tongueAt < 0 && tongue.isPlaying)
				{
					tongueAt = t;
				}
				if (eyesAt < 0 && Enumerable.Range(1, 4).Any(i => eyes.GetBool("eye" + i)))
				{
					eyesAt = t;
				}
			}
			// The tongue first plays between 3 and 6.1 s, and an eye flag is first set between 3
			// and 4.1 s.
			Assert.InRange(tongueAt, 3, 6.1f);
			Assert.InRange(eyesAt, 3, 4.1f);
		}

		[Fact]
		public void TweensMoveTheCubesAndTestMoverLogs()
		{
			Load("tools");
			var animated = Runner.Scene.Animated;
			Run("wait 1");
			Near(new Vector3(-2, 2, 0), animated[0].position);
			Near(new Vector3(1, 2, 0), animated[1].position);
			Near(new Vector3(2, 2, 0), animated[2].position);
			Near(new Vector3(0, 135, 0), animated[2].eulerAngles);
			Near(Vector3.one, animated[2].localScale);
			Run("wait 0.7");
			// Positions, rotation and scale the tweens must reach at 1, 1.7 and 2.5 s.
			Near(new Vector3(2.47f, 0.53f, 0), animated[1].position);
			Run("wait 0.8");
			Near(new Vector3(2.93f, 2, 0), animated[2].position);
			Near(new Vector3(1, 0.62f, 1), animated[2].localScale);
			// The test mover logs a trigger and a collision during the run.
			Assert.Contains("Trigger: Gate", Output);
			Assert.Contains("Collision: Block", Output);
		}

		[Fact]
		public void EditorToolsAndGameScriptsDrawGizmos()
		{
			Load("tools");
			Run("wait 0.5");
			var spheres = Gizmos("sphere");
			var fit = Field<List<Vector3>>(Find<FitSpline>(), "_fitPoints");
			// Four spheres of radius 0.30, four of 0.13, one of 0.10 at each fit point, and at
			// least 20 more of 0.10.
			Assert.Equal(4, spheres.Count(s => s.Contains("r 0.30")));
			Assert.Equal(4, spheres.Count(s => s.Contains("r 0.13")));
			Assert.All(fit, p => Assert.Contains(spheres, s => s.Contains(p + " r 0.10")));
			Assert.True(spheres.Count(s => s.Contains("r 0.10")) >= fit.Count + 20);
			var lines = Gizmos("line");
			// Exactly four control points appear once as a line end followed by its colour.
			Assert.Equal(4, Find<CatmullRom>().controlPointsList.Count(p => lines.Count(l => l.Contains(" " + p.position + " RGBA")) == 1));
			Load("game");
			Run("play", "wait 1");
			// An empty kind keeps every gizmo line.
			var draws = Gizmos("");
			// The play region is drawn as a 40 × 40 cube at the origin.
			Assert.Contains("gizmo cube (0.00, 0.00, 0.00) size (40.00, 40.00, 0.00)", Output);
			foreach (var snake in Object.FindObjectsOfType<InterpolatedSpline>())
			{
				// Each snake head gets a blue sphere of radius 0.10.
				Assert.Contains(draws, s => s.Contains(snake.GetPosition() + " r 0.10 RGBA(0.000, 0.000, 1.000"));
			}
			Assert.True(draws.Count(s => s.Contains("r 0.05")) > 100);
			foreach (var mover in Object.FindObjectsOfType<SplineNPCMover>().Where(m => Field<Component>(m, "_Target") != null))
			{
				// Each computer snake with a target draws a line starting at its head.
				Assert.Contains(draws, s => s.StartsWith("gizmo line " + mover.GetComponent<InterpolatedSpline>().GetPosition()));
			}
		}

		[Fact]
		public void FitSplineControlPoints()
		{
			Load("tools");
			var scene = Find<FitSpline>();
			var fit = new GameObject("Fit").AddComponent<FitSpline>();
			// A path at x 0, 2 and 4 must give the four fit points below.
			Host.SetField(fit, "_Path", new[] { 0, 2, 4 }.Select(x => new GameObject("P") { transform = { position = new Vector3(x, 0, 0) } }.transform).ToList());
			var few = new GameObject("Few").AddComponent<FitSpline>();
			// A two-point path yields no fit points and must not log an exception.
			Host.SetField(few, "_Path", new List<Transform> { fit.transform, few.transform });
			Frame();
			Assert.Equal(new[] { new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(2.76f, 0, 0), new Vector3(4, 0, 0) }, Field<List<Vector3>>(fit, "_fitPoints"));
			Near(new Vector3(-3, 1.93f, 0), Field<List<Vector3>>(scene, "_fitPoints")[0], 0.01f);
			Assert.Empty(Field<List<Vector3>>(few, "_fitPoints"));
			Assert.DoesNotContain("Exception", Output);
		}

		[Fact]
		public void CatmullRomWrapsAndSkipsEndsWithoutLooping()
		{
			Load("tools");
			Find<FitSpline>().gameObject.SetActive(false);
			Find<PathSpline>().gameObject.SetActive(false);
			var lines = Gizmos("line");
			// Looping, 40 lines start at (−4, 0) and the last one returns there.
			Assert.Equal(40, lines.Length);
			Assert.Contains("(-4.00, 0.00, 0.00) (-4.12, 0.01, 0.00)", lines[0]);
			Assert.Contains("(2.00, 3.00, 0.00) (1.69, 2.88, 0.00)", lines[30]);
			Assert.Contains(" (-4.00, 0.00, 0.00) ", lines[39]);
			Find<CatmullRom>().isLooping = false;
			lines = Gizmos("line");
			// Without looping, 20 lines run from (−2, 2) to (2, 3).
			Assert.Equal(20, lines.Length);
			Assert.StartsWith("gizmo line (-2.00, 2.00, 0.00)", lines[0]);
			Assert.Contains(" (2.00, 3.00, 0.00) ", lines[19]);
		}

		[Fact]
		public void SplineItemSkinAndColourIndexes()
		{
			var item = Item(1);
			var view = Field<SpriteRenderer>(item, "_View");
			var added = Field<GameObject>(item, "_AddedView");
			// Segment with colour 3 shows skin1_segment_1 and the added view; colour 6 shows
			// skin1_segment_0.
			item.UpdateSkin(1, eSnakeItemType.Segment, 3);
			Assert.Equal("skin1_segment_1", view.sprite.name);
			Assert.True(added.activeSelf);
			item.UpdateSkin(1, eSnakeItemType.Segment, 6);
			Assert.Equal("skin1_segment_0", view.sprite.name);
			// Calls with skin 4, skin −1 and colour −1 are expected to leave the sprite and added
			// view unchanged.
			item.UpdateSkin(4, eSnakeItemType.Tail, 0);
			item.UpdateSkin(-1, eSnakeItemType.Head, 0);
			item.UpdateColor(-1, eSnakeItemType.Segment);
			Assert.Equal("skin1_segment_0", view.sprite.name);
			Assert.True(added.activeSelf);
			// Head colour 7 hides the added view but keeps the sprite.
			item.UpdateColor(7, eSnakeItemType.Head);
			Assert.Equal("skin1_segment_0", view.sprite.name);
			Assert.False(added.activeSelf);
			item.UpdateColor(3, eSnakeItemType.Tail);
			Assert.Equal("tail_3", view.sprite.name);
			item.UpdateSkin(2, eSnakeItemType.Head, 0);
			Assert.Equal("skin2_head", view.sprite.name);
		}

		[Fact]
		public void SplineItemScalesFromItsAwakeScale()
		{
			var item = Item(0);
			var view = Field<SpriteRenderer>(item, "_View").transform;
			var collider = Field<CircleCollider2D>(item, "_Collider");
			// Scaling twice by 2 gives 2, not 4: each call scales from the size saved at wake-up.
			item.UpdateScale(2);
			item.UpdateScale(2);
			Assert.Equal(new Vector3(2, 2, 2), view.localScale);
			Assert.Equal(new Vector3(2, 2, 2), Field<GameObject>(item, "_AddedView").transform.localScale);
			// The collider radius follows the same base: 0.2 × 2 = 0.4 and 0.2 × 0.5 = 0.1.
			Assert.Equal(0.4f, collider.radius, 4);
			item.UpdateScale(0.5f);
			Assert.Equal(0.1f, collider.radius, 4);
		}

		[Fact]
		public void SnakeRewardCountersAndNitro()
		{
			var snake = Segments(out var segments);
			snake.StartNitro();
			// With no segments the boost does not start.
			Assert.False(Field<bool>(snake, "_IsNitroStarted"));
			snake.AddReward(5);
			// From none, a reward of 5 gives five segments and one more point gives six, leaving 4
			// to the next scale step.
			Assert.Equal(5, segments.Count);
			snake.AddReward();
			Assert.Equal(6, segments.Count);
			Assert.Equal(4, Field<int>(snake, "_LeftSegmentToScale"));
			snake.StartNitro();
			Assert.True(Field<bool>(snake, "_IsNitroStarted"));
			// Five rounds of 3 + 1 points take the count from 6 to 11 and the scale to 1.05.
			for (var i = 0; i < 5; i++)
			{
				snake.AddReward(3);
				snake.AddReward();
			}
			Assert.Equal(11, segments.Count);
			Assert.Equal(1.05f, Field<float>(snake, "_CurrScale"), 4);
		}

		[Fact]
		public void PathSplineAddsKnotsAsTargetMoves()
		{
			Load("tools");
			var knots = Field<CatmullRomSpline>(Find<PathSpline>(), "_Spline").knots;
			// Five knots at start; after a second at least 8.
			Assert.Equal(5, knots.Count);
			Run("wait 1");
			var target = Runner.Scene.Animated[1].position;
			Assert.True(knots.Count >= 8);
			// The last two knots sit at the moving target.
			Near(target, knots[knots.Count - 1].position);
			Near(target, knots[knots.Count - 2].position);
			for (var i = 4; i < knots.Count - 2; i++)
			{
				// Knots added between them are 0.5 to 0.6 apart.
				Assert.InRange(Vector3.Distance(knots[i].position, knots[i - 1].position), 0.5f, 0.6f);
			}
		}
	}
}
