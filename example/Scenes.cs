// The host's part of Unity: the scenes and prefabs that the editor would hold, built in code on the
// UnityEngine stand-in. Art is blank: sprites and clips are named placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game;
using Gui;
using Facebook;
using Ads;
using Sounds;
using Code.Sounds;

namespace Example
{
	/// <summary>
	/// Handles Runner needs: Start and FacebookButton are set only by BuildGame and stay null in
	/// the tools scene, while Animated is filled only by BuildTools.
	/// </summary>
	public class Scene
	{
		public string Name;
		public GameStart Start;
		public Button FacebookButton;
		public List<Transform> Animated = new List<Transform>();
	}

	public static class Scenes
	{
		/// <summary>
		/// Layer numbers given to stones, snake items, walls and bugs; Load registers their names,
		/// and the NPC mover's mask is built from the first three.
		/// </summary>
		public const int StonesLayer = 8;
		public const int SnakesLayer = 9;
		public const int WallsLayer = 10;
		public const int BugsLayer = 11;

		/// <summary>
		/// Roots made inactive during one build; Load clears it first, activates every entry at the
		/// end, and GuiOf and ManagerOf search it by name.
		/// </summary>
		private static readonly List<GameObject> _Loading = new List<GameObject>();

		// Starts afresh and builds the scene: "game", "classic" or "tools". Null for another name.
		public static Scene Load(string name, int? seed = null)
		{
			Host.Reset();
			if (seed.HasValue)
			{
				// Seeding happens only when asked, so the same seed and script give the same
				// random layout, while no seed leaves Random as it is.
				UnityEngine.Random.InitState(seed.Value);
			}
			Host.SetLayerName(StonesLayer, "Stones");
			Host.SetLayerName(SnakesLayer, "Snakes");
			Host.SetLayerName(WallsLayer, "Walls");
			Host.SetLayerName(BugsLayer, "Bugs");
			var scene = new Scene { Name = name };
			_Loading.Clear();
			// The classic scene is the game scene plus the segment snakes, so BuildGame must run
			// first: BuildClassic looks up its GUI and GameManager.
			if (name == "game" || name == "classic")
			{
				BuildGame(scene);
				if (name == "classic")
				{
					BuildClassic();
				}
			}
			else if (name == "tools")
			{
				BuildTools(scene);
			}
			else
			{
				// An unknown name returns before anything is built, and Program then prints its
				// usage.
				return null;
			}
			// As a scene load: every field is in before the objects wake.
			_Loading.ForEach(go => go.SetActive(true));
			return scene;
		}

		/// <summary>
		/// Every top-level object starts inactive and is queued, so Load can switch them all on
		/// together once their fields are set.
		/// </summary>
		private static GameObject Root(string name)
		{
			var go = new GameObject(name);
			go.SetActive(false);
			_Loading.Add(go);
			return go;
		}

		/// <summary>
		/// Parents without keeping the world position, then places the child relative to its parent
		/// with z fixed at 0.
		/// </summary>
		private static GameObject Child(GameObject parent, string name, float x = 0, float y = 0)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			go.transform.localPosition = new Vector3(x, y, 0);
			return go;
		}

		/// <summary>
		/// Assigns a field by name through Host.SetField, the way the editor's serialized fields
		/// would be filled; a misspelt name is not caught here.
		/// </summary>
		private static void Set(object target, string field, object value)
		{
			Host.SetField(target, field, value);
		}

		/// <summary>
		/// A 4 x 4 texture with a centred pivot; the name goes on both the texture and the sprite,
		/// so Status can print which sprite is shown.
		/// </summary>
		public static Sprite Blank(string name)
		{
			var sprite = Sprite.Create(new Texture2D(4, 4) { name = name }, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
			sprite.name = name;
			return sprite;
		}

		/// <summary>
		/// Names run from 0 to count - 1, for example Blanks("head", 7) gives head_0 to head_6.
		/// </summary>
		private static List<Sprite> Blanks(string name, int count)
		{
			var list = new List<Sprite>();
			for (int i = 0; i < count; i++)
			{
				list.Add(Blank(name + "_" + i));
			}
			return list;
		}

		/// <summary>
		/// Registers the prefab as a resource under its own name unless resource is false; pieces
		/// that are only handed to other components through fields (WallStone, SplineNode, the
		/// spline items, SnakeSegment) are not registered.
		/// </summary>
		private static GameObject Prefab(string name, bool resource = true)
		{
			var go = Host.CreatePrefab(name);
			if (resource)
			{
				Host.RegisterResource(name, go);
			}
			return go;
		}

		/// <summary>
		/// The art sits on a child named "View", so its transform can be scaled or rotated apart
		/// from the object's own, as SnakeSegment.UpdateScale and SetRotation do.
		/// </summary>
		private static SpriteRenderer View(GameObject go)
		{
			return Child(go, "View").AddComponent<SpriteRenderer>();
		}

		private static CircleCollider2D Circle(GameObject go, float radius, bool trigger)
		{
			var collider = go.AddComponent<CircleCollider2D>();
			collider.radius = radius;
			collider.isTrigger = trigger;
			return collider;
		}

		private static void BuildGame(Scene scene)
		{
			var camera = Root("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>().orthographicSize = 5;
			// z = -10 puts the camera in front of the sprites at z = 0; orthographic size 5 shows
			// 10 units of height.
			camera.transform.position = new Vector3(0, 0, -10);

			var gui = Root("GUI");
			var guiController = gui.AddComponent<GameGuiController>();
			scene.Start = gui.AddComponent<GameStart>();
			var log = Child(gui, "Log").AddComponent<Text>();

			var container = Root("Game");

			var managerObject = Root("GameManager");
			managerObject.AddComponent<PhotonView>();
			var pool = managerObject.AddComponent<NetworkPool>();
			var manager = managerObject.AddComponent<GameManager>();
			Set(manager, "_GuiController", guiController);
			Set(manager, "_GameContainer", container.transform);
			Set(manager, "_LogLabel", log);
			// The rectangle starts at (-20, -20) and is 40 wide and high, so the map spans -20 to
			// 20 on both axes around the origin.
			manager.Region = new Rect(-20, -20, 40, 40);
			Set(manager, "_ItemsCount", 60);
			Set(manager, "_StonesCount", 10);
			Set(manager, "_BugsCount", 4);
			Set(manager, "_NpsCount", 3);
			Set(manager, "_OfflineNpsCount", 4);

			// The wall stone is not a resource; MapBorger receives it through _WallStonePref.
			var wallStone = Prefab("WallStone", false);
			wallStone.AddComponent<SpriteRenderer>().sprite = Blank("wall_stone");
			var border = Root("MapBorger").AddComponent<MapBorger>();
			Set(border, "_Manager", manager);
			Set(border, "_WallStonePref", wallStone);

			// The six networked prefabs handed to NetworkPool; each one carries a PhotonView.
			var pooled = new List<GameObject>
			{
				Food("MapItemPref", false),
				Food("BigMapItemPref", true),
				Stone("Stone_1_Pref", 0.5f),
				Stone("Stone_2_Pref", 0.7f),
				BugRespawn(),
				Bug()
			};
			Set(pool, "_Prefabs", pooled);

			// One node, item and head prefab are shared by the player and NPC snake prefabs.
			var node = Prefab("SplineNode", false).AddComponent<InterpolatedSplineNode>();
			var item = Item("SplineItem", false);
			var head = Item("SplineHead", true);
			Snake("SnakeSpline", false, node, item, head);
			Snake("SnakeNPCSpline", true, node, item, head);

			var sounds = Root("SoundManager").AddComponent<SoundManager>();
			var asset = ScriptableObject.CreateInstance<SoundsPrefAsset>();
			// Lengths in seconds: the main track is 120 s, the effects are a fraction of a second
			// up to 1 s.
			asset.Sounds.Add(Sound("main", 120));
			asset.Sounds.Add(Sound("collect", 0.2f));
			asset.Sounds.Add(Sound("beatle", 0.5f));
			asset.Sounds.Add(Sound("dead", 1));
			sounds.Asset = asset;

			Root("AdsController").AddComponent<AdsController>();
			Root("FBController").AddComponent<FBController>();

			// Runner's "fb" command invokes this button's onClick, which FBButton receives as
			// _LoginButton.
			var buttonObject = Root("FacebookButton");
			scene.FacebookButton = buttonObject.AddComponent<Button>();
			var buttonText = Child(buttonObject, "Text").AddComponent<Text>();
			var fbButton = buttonObject.AddComponent<FBButton>();
			Set(fbButton, "_LoginButton", scene.FacebookButton);
			Set(fbButton, "_LoginText", buttonText);
		}

		private static SoundsPrefAsset.SoundPref Sound(string id, float seconds)
		{
			// Mono, not streamed, with seconds times SampleRate samples, cut to a whole number by
			// the int cast: 0.2 s gives (int)(0.2 × SampleRate).
			return new SoundsPrefAsset.SoundPref { Id = id, Sound = AudioClip.Create(id, (int)(seconds * SoundManager.SampleRate), 1, SoundManager.SampleRate, false) };
		}

		/// <summary>
		/// Food is a trigger of radius 0.2 tagged "Reward", with three random sprites: food_0 to
		/// food_2, or big_food_0 to big_food_2 when big.
		/// </summary>
		private static GameObject Food(string name, bool big)
		{
			var go = Prefab(name);
			go.tag = "Reward";
			go.AddComponent<PhotonView>();
			Circle(go, 0.2f, true);
			var food = go.AddComponent<MapItem>();
			food.IsBig = big;
			Set(food, "_View", View(go));
			Set(food, "_RandomSprites", Blanks(big ? "big_food" : "food", 3));
			return go;
		}

		/// <summary>
		/// Stones have a solid, non-trigger collider on StonesLayer, which is how Status counts
		/// them.
		/// </summary>
		private static GameObject Stone(string name, float radius)
		{
			var go = Prefab(name);
			go.layer = StonesLayer;
			go.AddComponent<PhotonView>();
			Circle(go, radius, false);
			View(go).sprite = Blank(name);
			return go;
		}

		private static GameObject BugRespawn()
		{
			var go = Prefab("EnemyRespawnPref");
			go.tag = "BugResp";
			go.AddComponent<PhotonView>();
			go.AddComponent<EnemyRespawn>();
			return go;
		}

		/// <summary>
		/// A trigger of radius 0.25 on BugsLayer, tagged "Bug", with speed bounds 0.5 to 1.5.
		/// </summary>
		private static GameObject Bug()
		{
			var go = Prefab("EnemyPref");
			go.tag = "Bug";
			go.layer = BugsLayer;
			go.AddComponent<PhotonView>();
			Circle(go, 0.25f, true);
			View(go).sprite = Blank("bug");
			var bug = go.AddComponent<MobController>();
			Set(bug, "_MinSpeed", 0.5f);
			Set(bug, "_MaxSpeed", 1.5f);
			return go;
		}

		/// <summary>
		/// Head and body items share the sprites and skins; the head gets the larger trigger (0.2
		/// against 0.15) and the only HeadController and SnakeCollisionChecker.
		/// </summary>
		private static InterpolateSplineItem Item(string name, bool head)
		{
			var go = Prefab(name, false);
			go.layer = SnakesLayer;
			var view = View(go);
			var added = Child(go, "AddedView");
			added.AddComponent<SpriteRenderer>();
			// The added view starts hidden.
			added.SetActive(false);
			var item = go.AddComponent<InterpolateSplineItem>();
			Set(item, "_View", view);
			Set(item, "_AddedView", added);
			Set(item, "_Collider", Circle(go, head ? 0.2f : 0.15f, true));
			Set(item, "_HeadSprites", Blanks("head", 7));
			Set(item, "_SegmentSprites", Blanks("segment", 7));
			Set(item, "_TailSprites", Blanks("tail", 7));
			// SkinItem is a non-public nested type, so the List<SkinItem> is made by reflection
			// and each skin through Activator with nonPublic true; there are four skins, each with
			// a head, three middle sprites and a tail.
			var skinType = typeof(InterpolateSplineItem).GetNestedType("SkinItem", System.Reflection.BindingFlags.NonPublic);
			var skins = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(skinType));
			for (int i = 0; i < 4; i++)
			{
				var skin = Activator.CreateInstance(skinType, true);
				Set(skin, "FirstSegment", Blank("skin" + i + "_head"));
				Set(skin, "MiddleSegments", Blanks("skin" + i + "_segment", 3));
				Set(skin, "LastSegment", Blank("skin" + i + "_tail"));
				skins.Add(skin);
			}
			Set(item, "_SkinItems", skins);
			if (head)
			{
				var headController = go.AddComponent<HeadController>();
				Set(headController, "_TongueAnimation", Animation(go, "Tongue", 0.5f));
				var eyes = Child(go, "Eyes");
				Set(headController, "_EyeAnimations", Animation(go, "EyesIdle", 1));
				Set(headController, "_EyeAnimator", eyes.AddComponent<Animator>());
				go.AddComponent<SnakeCollisionChecker>();
			}
			return item;
		}

		/// <summary>
		/// A child holding an Animation whose clip has only a name and a length; it has no curves.
		/// </summary>
		private static Animation Animation(GameObject parent, string name, float length)
		{
			var animation = Child(parent, name).AddComponent<Animation>();
			animation.clip = new AnimationClip { name = name, length = length };
			return animation;
		}

		private static void Snake(string name, bool npc, InterpolatedSplineNode node, InterpolateSplineItem item, InterpolateSplineItem head)
		{
			var go = Prefab(name);
			go.AddComponent<PhotonView>();
			var nick = Child(go, "Nick");
			nick.AddComponent<MeshRenderer>();
			var icon = Child(go, "Icon");
			var iconView = icon.AddComponent<SpriteRenderer>();
			icon.SetActive(false);
			var spline = go.AddComponent<InterpolatedSpline>();
			Set(spline, "_IsNPC", npc);
			Set(spline, "_NickLabel", nick.AddComponent<TextMesh>());
			Set(spline, "_Icon", iconView);
			Set(spline, "_Target", go.transform);
			Set(spline, "_NodesContainer", Child(go, "Nodes").transform);
			Set(spline, "_ItemsContainer", Child(go, "Items").transform);
			Set(spline, "_NodePref", node);
			Set(spline, "_ItemPref", item);
			Set(spline, "_HeadPref", head);
			if (npc)
			{
				var mover = go.AddComponent<SplineNPCMover>();
				// Bits 8, 9 and 10 give 256 + 512 + 1024 = 1792: stones, snakes and walls, but not
				// bugs.
				Set(mover, "_Mask", (LayerMask)((1 << StonesLayer) | (1 << SnakesLayer) | (1 << WallsLayer)));
			}
			else
			{
				// The player mover is wired to the spline and to the snake's root transform; the
				// NPC mover gets only its mask.
				var mover = go.AddComponent<SplineMover>();
				Set(mover, "_Controller", spline);
				Set(mover, "_Head", go.transform);
			}
		}

		// The segment snakes of the classic scene, instantiated by OnJoinedSnake on joining.
		private static void BuildClassic()
		{
			// The segment prefab has a collider but is not a resource; it reaches both controllers
			// through _SnakeSegmentPref.
			var segment = Segment(Prefab("SnakeSegment", false), true);
			var joined = Root("OnJoinedSnake").AddComponent<OnJoinedSnake>();
			Set(joined, "_GuiController", GuiOf());
			Set(joined, "_Manager", ManagerOf());
			joined.PrefabsToInstantiate = new[] { SegmentSnake("SegmentSnake", segment, false), SegmentSnake("SegmentSnake_", segment, true) };
		}

		/// <summary>
		/// Find gives null when BuildGame has not run, and GetComponent on it then throws; Load
		/// always builds the game scene first.
		/// </summary>
		private static GameGuiController GuiOf()
		{
			return _Loading.Find(g => g.name == "GUI").GetComponent<GameGuiController>();
		}

		private static GameManager ManagerOf()
		{
			return _Loading.Find(g => g.name == "GameManager").GetComponent<GameManager>();
		}

		/// <summary>
		/// Puts the piece on SnakesLayer with seven segment and seven tail sprites; a collider is
		/// added only when asked, so tails have none.
		/// </summary>
		private static SnakeSegment Segment(GameObject go, bool collider)
		{
			go.layer = SnakesLayer;
			var segment = go.AddComponent<SnakeSegment>();
			Set(segment, "_View", View(go));
			Set(segment, "_SegmentSprites", Blanks("classic_segment", 7));
			Set(segment, "_TailSprites", Blanks("classic_tail", 7));
			if (collider)
			{
				Set(segment, "_Collider", Circle(go, 0.3f, true));
			}
			return segment;
		}

		/// <summary>
		/// The head sits at the root's origin with a collider and CollisionChecher, and the tail
		/// one unit below it without a collider.
		/// </summary>
		private static GameObject SegmentSnake(string name, SnakeSegment segment, bool older)
		{
			var go = Prefab(name);
			var view = go.AddComponent<PhotonView>();
			var head = Segment(Child(go, "Head"), true);
			head.gameObject.AddComponent<CollisionChecher>();
			var tail = Segment(Child(go, "Tail", 0, -1), false);
			// The older variant returns early with just the segment prefab, head and tail: it gets
			// no nick label and no mover.
			if (older)
			{
				var older_ = go.AddComponent<SnakeController_>();
				Set(older_, "_SnakeSegmentPref", segment);
				Set(older_, "_Head", head);
				Set(older_, "_Tail", tail);
				return go;
			}
			var nick = Child(go, "Nick");
			var controller = go.AddComponent<SnakeController>();
			Set(controller, "_SnakeSegmentPref", segment);
			Set(controller, "_Head", head);
			Set(controller, "_Tail", tail);
			Set(controller, "_NickLabel", nick.AddComponent<TextMesh>());
			Set(controller, "_NickLabelMesh", nick.AddComponent<MeshRenderer>());
			var mover = go.AddComponent<SnakeMover>();
			// Movement is switched on from the start.
			mover.MoveEnabled = true;
			Set(mover, "_Controller", controller);
			Set(mover, "_Head", head.transform);
			Set(mover, "_PhotonView", view);
			return go;
		}

		private static void BuildTools(Scene scene)
		{
			// CubeA is solid and moved by TestMover; the Gate at (-1, 1) is a trigger and the
			// Block at (-2.9, 2.9) is solid; CubeB has no collider.
			var cubeA = Cube("CubeA", 0, 0);
			cubeA.AddComponent<BoxCollider2D>();
			cubeA.AddComponent<TestMover>();
			var gate = Cube("Gate", -1, 1);
			gate.AddComponent<BoxCollider2D>().isTrigger = true;
			Cube("Block", -2.9f, 2.9f).AddComponent<BoxCollider2D>();
			var cubeB = Cube("CubeB", 3, 0);
			var basics = Root("Basics").AddComponent<Basics>();
			basics.cubeA = cubeA.transform;
			basics.cubeB = cubeB.transform;

			var target = Cube("Target", 0, -3);
			Root("Sequences").AddComponent<Sequences>().target = target.transform;
			// These three cubes are what Status prints in the tools scene.
			scene.Animated.AddRange(new[] { cubeA.transform, cubeB.transform, target.transform });

			var points = new List<Transform>();
			var catmull = Root("CatmullRom");
			float[] xs = { -4, -2, 0, 2 };
			float[] ys = { 0, 2, 1, 3 };
			// Four control points, (-4, 0), (-2, 2), (0, 1) and (2, 3), made children of the
			// CatmullRom root.
			for (int i = 0; i < xs.Length; i++)
			{
				points.Add(Child(catmull, "Point" + i, xs[i], ys[i]).transform);
			}
			catmull.AddComponent<CatmullRom>().controlPointsList = points;
			var fit = Root("FitSpline").AddComponent<FitSpline>();
			// FitSpline gets its own copy of the list, so adding to or removing from one list
			// leaves the other as it was.
			Set(fit, "_Path", new List<Transform>(points));

			var path = Root("PathSpline").AddComponent<PathSpline>();
			Set(path, "_Target", cubeB.transform);
		}

		/// <summary>
		/// A root at (x, y, 0) with a MeshRenderer but no mesh assigned.
		/// </summary>
		private static GameObject Cube(string name, float x, float y)
		{
			var go = Root(name);
			go.transform.position = new Vector3(x, y, 0);
			go.AddComponent<MeshRenderer>();
			return go;
		}
	}
}
