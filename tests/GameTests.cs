/*
 * Drives the game scene end to end through SceneTest. Each test loads the scene and runs script
 * commands such as play, wait, hold, doubleclick, release and key. It then checks the objects
 * found in the scene, private fields read through Host, and the captured output. Play is the usual
 * entry and returns the snake mover that GameGuiController holds after the extra commands have
 * run. Timings in the asserts are counted from the last command run.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Example;
using Game;
using Gui;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class GameTests : SceneTest
	{
		private static GameManager Manager
		{
			get { return UnityEngine.Object.FindObjectOfType<GameManager>(); }
		}

		/// <summary>
		/// Load has to come first, because Run goes through the Runner that Load creates.
		/// </summary>
		private InterpolatedSpline Play(params string[] lines)
		{
			Load("game");
			Run("play");
			Run(lines);
			return UnityEngine.Object.FindObjectOfType<GameGuiController>().SnakeMover;
		}

		private static T[] All<T>() where T : UnityEngine.Object
		{
			return UnityEngine.Object.FindObjectsOfType<T>();
		}

		/// <summary>
		/// Average speed over one 0.1 s wait, in units per second: a move of 0.075 gives 0.75.
		/// </summary>
		private float Speed(InterpolatedSpline snake)
		{
			var from = snake.GetPosition();
			Run("wait 0.1");
			return Vector3.Distance(from, snake.GetPosition()) / 0.1f;
		}

		private bool InRoom
		{
			// Reads the manager's private flag, so it reflects room state without going through
			// any public API.
			get { return Field<bool>(Manager, "_IsInRoom"); }
		}

		[Fact]
		public void PlayJoinsPlacesThePlayerAndFillsTheMap()
		{
			var player = Play("wait 0.1");
			Assert.True(InRoom);
			Assert.True(player.IsLocal());
			var start = player.transform.position;
			Assert.True(Mathf.Abs(start.x) < 12.55f && Mathf.Abs(start.y) < 12.55f, "7.3 clear of the walls: " + start);
			Assert.Equal(60, All<MapItem>().Count(f => !f.IsBig));
			Assert.Equal(10, All<CircleCollider2D>().Count(c => c.gameObject.layer == Scenes.StonesLayer));
			Assert.Equal(4, All<InterpolatedSpline>().Count(s => !s.IsPlayer()));
			Assert.Equal(4, GameObject.FindGameObjectsWithTag("BugResp").Length);
			Assert.Equal(4, All<MobController>().Length);
			Assert.Contains("sound main volume 0.00 loop", Output);
		}

		[Fact]
		public void BorderHasWallsAndStonesAlongTheEdges()
		{
			Load("game");
			var ends = new[] { new Vector2(-20, 19), new Vector2(20, -19), new Vector2(19, -20), new Vector2(-19, 20) };
			var walls = ends.Select(p => Physics2D.OverlapCircle(p, 0.01f)).ToList();
			Assert.All(walls, w => Assert.True(w is BoxCollider2D && w.isTrigger && w.gameObject.layer == 10));
			// Sorting the names makes the check independent of which probe point hit which wall.
			Assert.Equal(new[] { "BottomWall", "LeftWall", "RightWall", "TopWall" }, walls.Select(w => w.name).OrderBy(n => n));
			Assert.Null(Physics2D.OverlapCircle(Vector2.zero, 19));
			var stones = UnityEngine.Object.FindObjectOfType<MapBorger>().transform.Cast<Transform>()
				.Where(t => t.GetComponent<SpriteRenderer>() != null).Select(t => t.position).ToList();
			Assert.Equal(160, stones.Count);
			// Assert.Contains below compares with Equals, which is exact for Vector3, so every
			// stone must sit on whole-number coordinates.
			Assert.All(stones, s => Assert.True(Mathf.Abs(s.x) == 20 || Mathf.Abs(s.y) == 20));
			// The loop checks 39 positions per side, 156 in all, so four of the 160 stones lie on
			// the edges outside these checks.
			for (int k = -19; k < 20; k++)
			{
				Assert.Contains(new Vector3(k, -20, 0), stones);
				Assert.Contains(new Vector3(k, 20, 0), stones);
				Assert.Contains(new Vector3(-20, k, 0), stones);
				Assert.Contains(new Vector3(20, k, 0), stones);
			}
		}

		[Fact]
		public void HoldingTheMouseSteersTheHeadAndTheBodyCameraAndNickFollow()
		{
			var snake = Play("wait 1");
			var before = snake.GetPosition();
			Run("hold 700 300", "wait 1");
			var head = snake.GetPosition();
			Assert.True(snake.GetDirection().x > 0.95f);
			Assert.True(head.x - before.x > 0.4f);
			var items = Items(snake);
			Assert.True(Vector3.Distance(items[0].transform.position, head) < 0.01f);
			for (int i = 1; i < items.Count; i++)
			{
				var gap = Vector3.Distance(items[i].transform.position, items[i - 1].transform.position);
				Assert.InRange(gap, 0.05f, 0.125f);
			}
			Assert.True(Vector3.Dot(items[items.Count - 1].transform.position - head, snake.GetDirection()) < -0.5f);
			var camera = Camera.main.transform.position;
			// Vector2.Distance drops z through the implicit conversion, so the camera may sit at
			// any depth.
			Assert.True(Vector2.Distance(camera, head) < 0.05f);
			var nick = Field<TextMesh>(snake, "_NickLabel").transform.position;
			Assert.True(Vector3.Distance(nick, head + new Vector3(0, 0.6f, 0)) < 0.05f);
		}

		[Fact]
		public void DoubleClickBoostsFlashesAndCostsItemsUntilReleased()
		{
			var snake = Play("wait 0.5", "doubleclick 700 300");
			Assert.InRange(Speed(snake), 0.7f, 0.8f);
			Run("release");
			// With the item count the game starts with, the double-click left the speed at
			// 0.7–0.8; after _ItemsCount is set to 18, the same gesture roughly doubles it.
			Host.SetField(snake, "_ItemsCount", 18);
			Run("wait 0.5", "doubleclick 700 300");
			Assert.Equal(18, Items(snake).Count);
			Assert.InRange(Speed(snake), 1.4f, 1.6f);
			Run("wait 0.2");
			Assert.NotEqual(Color.white, Field<SpriteRenderer>(Items(snake)[5], "_View").color);
			// Released and boosted again: only the new boost costs an item, 1.5 s after it starts.
			Run("release", "doubleclick 700 300", "wait 1.25");
			Assert.Equal(18, Items(snake).Count);
			Run("wait 0.3");
			// The 1.25 s plus 0.3 s of waiting passes the 1.5 s mark, so exactly one item has been
			// spent.
			Assert.Equal(17, Items(snake).Count);
			Run("release", "wait 0.1");
			Assert.InRange(Speed(snake), 0.7f, 0.8f);
			Assert.Equal(Color.white, Field<SpriteRenderer>(Items(snake)[5], "_View").color);
			Run("wait 2");
			Assert.Equal(17, Items(snake).Count);
		}

		[Fact]
		public void EscapeLeavesAndAnAndroidPauseLeavesOnlyOnline()
		{
			Play("wait 0.5", "key Escape");
			Assert.False(InRoom);
			Run("play", "wait 0.5");
			// Only the last pause leaves the room: Android, paused and online together. Pausing
			// offline, resuming, or pausing on another platform all keep the room.
			Application.platform = RuntimePlatform.Android;
			Host.Send(Manager, "OnApplicationPause", true);
			Assert.True(InRoom);
			PhotonNetwork.offlineMode = false;
			Host.Send(Manager, "OnApplicationPause", false);
			Assert.True(InRoom);
			Application.platform = RuntimePlatform.LinuxPlayer;
			Host.Send(Manager, "OnApplicationPause", true);
			Assert.True(InRoom);
			Application.platform = RuntimePlatform.Android;
			Host.Send(Manager, "OnApplicationPause", true);
			Assert.False(InRoom);
		}

		[Fact]
		public void AVideoIsFetchedOnJoiningAndShownOnLeaving()
		{
			const string shown = "Heyzap video ad shown";
			Play("wait 0.5");
			Assert.DoesNotContain(shown, Output);
			Run("key Escape");
			Assert.Single(Regex.Matches(Output, shown));
			Run("play", "wait 0.5", "key Escape");
			// One shown message per leave and none on joining, so two rounds give a count of two.
			Assert.Equal(2, Regex.Matches(Output, shown).Count);
		}

		[Fact]
		public void CreatePlayerSearchesForAPlaceClearOfColliders()
		{
			Load("game");
			var blocker = new GameObject("Blocker").AddComponent<BoxCollider2D>();
			blocker.transform.position = new Vector3(-10, 0, 0);
			// The box spans x from -20 to 0 and y from -20 to 20, the whole left half, so the
			// search has to settle on the right.
			blocker.size = new Vector2(20, 40);
			Run("play");
			var start = UnityEngine.Object.FindObjectOfType<GameGuiController>().SnakeMover.transform.position;
			Assert.InRange(start.x, 7.3f, 12.55f);
			Assert.InRange(start.y, -12.55f, 12.55f);
		}

		[Fact]
		public void CheckBugsTopsUpTheBugsEveryFiveSeconds()
		{
			Play("wait 0.1");
			foreach (var bug in All<MobController>().Take(3))
			{
				PhotonNetwork.Destroy(bug.gameObject);
			}
			// Bugs are topped up on a 5 s cycle from play. After 0.1 + 4.5 = 4.6 s none has come
			// back, and by 5.3 s all four are there. The second round falls between 9.6 and 10.3
			// s.
			Run("wait 4.5");
			Assert.Single(All<MobController>());
			Run("wait 0.7");
			Assert.Equal(4, All<MobController>().Length);
			foreach (var bug in All<MobController>().Take(2))
			{
				PhotonNetwork.Destroy(bug.gameObject);
			}
			Run("wait 4.3");
			Assert.Equal(2, All<MobController>().Length);
			Run("wait 0.7");
			Assert.Equal(4, All<MobController>().Length);
		}

		[Fact]
		public void LeavingOfflineClearsTheGameButNotOnline()
		{
			Play("wait 0.5");
			var container = Field<Transform>(Manager, "_GameContainer");
			Run("key Escape");
			Assert.Equal(0, container.childCount);
			Assert.Empty(All<MapItem>());
			Run("play", "wait 0.5");
			PhotonNetwork.offlineMode = false;
			Run("key Escape");
			Assert.False(InRoom);
			// Online, leaving keeps both the map items and the container's children.
			Assert.NotEmpty(All<MapItem>());
			Assert.NotEqual(0, container.childCount);
		}

		[Fact]
		public void AClientSendsItemBugAndLootRequestsToTheMaster()
		{
			Play("wait 0.1");
			PhotonNetwork.offlineMode = false;
			PhotonNetwork.SetMasterClient(PhotonNetwork.AddRemotePlayer("Master"));
			var big = All<MapItem>().Count(f => f.IsBig);
			var bugs = All<MobController>().Length;
			Manager.GenerateItem(true);
			Manager.GenerateBug();
			Manager.GenerateLoot(new[] { new Vector2(1, 1), new Vector2(2, 1) }, 2);
			Host.Send(Manager, "DoGenerateItem", false);
			var food = All<MapItem>();
			Assert.Equal(big + 3, food.Count(f => f.IsBig));
			Assert.Equal(60, food.Count(f => !f.IsBig));
			Assert.Equal(bugs + 1, All<MobController>().Length);
			// The loot item at (2, 1) is found with Vector3 ==, which tolerates a squared distance
			// below 1e-10, and its scale is compared to three decimals.
			Assert.Equal(1.5f, food.Single(f => f.transform.position == new Vector3(2, 1, 0)).transform.localScale.x, 3);
		}

		[Fact]
		public void ASecondPressAfterTheWindowDoesNotBoost()
		{
			var snake = Play("wait 0.5");
			Host.SetField(snake, "_ItemsCount", 18);
			// The presses start 0.5 s apart with 0.4 s between release and press, and no boost
			// starts. The next press comes 0.2 s after the previous one started and 0.1 s after
			// its release, and that one starts the boost.
			Run("hold 400 500", "wait 0.1", "release", "wait 0.4", "hold 400 500", "wait 0.1");
			Assert.False(Field<bool>(snake, "_IsNitroStarted"));
			Run("release", "wait 0.1", "hold 400 500", "wait 0.1");
			Assert.True(Field<bool>(snake, "_IsNitroStarted"));
		}

		[Fact]
		public void TheHeadTurnsByAFractionPerFrame()
		{
			var snake = Play("wait 0.1");
			snake.SetDirection(Vector3.right);
			Frame();
			// From straight up, a target 90° to the right gives 15° after one frame, a sixth of
			// the gap. Turning toward a target 90° to the left then closes a sixth of the 105°
			// gap, 17.5°, ending 2.5° left of up.
			Assert.Equal(15, Vector3.Angle(Vector3.up, snake.GetDirection()), 1);
			Assert.True(snake.GetDirection().x > 0);
			snake.SetDirection(Vector3.left);
			Frame();
			Assert.Equal(2.5f, Vector3.Angle(Vector3.up, snake.GetDirection()), 1);
			Assert.True(snake.GetDirection().x < 0);
		}
	}
}
