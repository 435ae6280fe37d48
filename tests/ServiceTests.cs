/*
 * Covers sound settings, social login, sharing and avatars, the network read and write of a snake,
 * and the network pool. Each test loads a scene with Load and drives it with Run commands. It then
 * checks the accumulated Output log, or private state read through Field. Picture and FB_USER_ID
 * work through process-wide environment variables, so they must be set before Load for the scene
 * to see them. Written turns one owner's serialized state into a reading stream that a remote copy
 * consumes.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Code.Sounds;
using Facebook;
using Game;
using Sounds;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class ServiceTests : SceneTest
	{
		/// <summary>
		/// First throws when no local snake exists, so call it only after "play" has spawned one.
		/// </summary>
		private static InterpolatedSpline Player()
		{
			return Object.FindObjectsOfType<InterpolatedSpline>().First(s => s.IsLocal());
		}

		private static string HeadSprite(InterpolatedSpline snake)
		{
			// Item 0 is the head. The sprite name of its private _View shows which skin is on,
			// such as skinN_head or head_N.
			return Field<SpriteRenderer>(Items(snake)[0], "_View").sprite.name;
		}

		private static Dictionary<string, AudioSource> Sources(string field)
		{
			// Reads SoundManager's private dictionary of sources by field name, keyed by sound id;
			// the tests pass "_Sounds" or "_Musics".
			return Field<Dictionary<string, AudioSource>>(SoundManager.Instance, field);
		}

		private int Lines(string start)
		{
			// A prefix match over every Output line, so "sound collect" also counts "sound collect
			// volume 0.00" lines.
			return Output.Split('\n').Count(l => l.StartsWith(start));
		}

		// Points https://graph.facebook.com/ at a temp folder; with a width, writes <userId>/picture as a PNG header.
		private string Picture(string userId, int width = 0)
		{
			var folder = Path.Combine(DataPath, "graph");
			// The variable maps a URL prefix to the folder. The trailing separator makes the user
			// id the first path segment under it.
			System.Environment.SetEnvironmentVariable("WWW_URL_MAP", "https://graph.facebook.com/=" + folder + "/");
			var file = Path.Combine(folder, userId, "picture");
			// With width 0 no file is written, so a later picture request finds nothing and the
			// avatar load fails.
			if (width > 0)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				// (byte)width keeps only the low 8 bits, so widths above 255 would wrap; the tests
				// pass 50 and 20.
				var png = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, (byte)width, 0, 0, 0, 10 };
				File.WriteAllBytes(file, png);
			}
			// Returned so a test can delete the file and make later loads fail.
			return file;
		}

		private static InterpolatedSpline RemoteCopy()
		{
			var remote = PhotonNetwork.AddRemotePlayer("Remote");
			// Spawned away from the origin under a fake remote player, so it is not the local
			// snake.
			var copy = PhotonNetwork.InstantiateAs(remote, "SnakeSpline", new Vector3(15, 15, 0), Quaternion.identity);
			// One frame lets the new object run its start-up before the test feeds it data.
			Frame();
			return copy.GetComponent<InterpolatedSpline>();
		}

		private static PhotonStream Written(InterpolatedSpline owner)
		{
			// The owner writes into a sending stream. Its array then seeds a receiving stream, so
			// the copy reads exactly what was written.
			var written = new PhotonStream(true, null);
			owner.OnPhotonSerializeView(written, default(PhotonMessageInfo));
			return new PhotonStream(false, written.ToArray());
		}

		[Fact]
		public void SoundsMusicMuteAndSettingsReadBack()
		{
			Load("game");
			// Sound and music are switched on before play so that later plays are heard at full
			// volume.
			Run("sound on", "music on", "play", "wait 1");
			SoundManager.PlaySound("collect");
			SoundManager.PlayMusic("beatle");
			Frame();
			// The music started with the scene, before "music on", so muted.
			Assert.Contains("sound main volume 0.00 loop", Output);
			Assert.Contains("sound collect volume 1.00", Output);
			Assert.Contains("sound beatle volume 0.30 loop", Output);
			Assert.False(Sources("_Musics")["main"].isPlaying);
			// Turning sound off mutes the source but keeps the stored volume of 1.
			Run("sound off");
			Assert.Equal(1f, SoundManager.GetSoundVolume());
			SoundManager.SetSoundVolume(0.6f);
			SoundManager.SetMusicVolume(0.5f);
			// New volumes set while sound is off are stored but not applied: the collect source
			// stays at 0.
			Assert.Equal(0f, Sources("_Sounds")["collect"].volume);
			// After save and reload the test expects music on at 0.50, sound still off, and the
			// stored sound volume of 0.6.
			Run("save");
			Load("game");
			Assert.Contains("sound main volume 0.50 loop", Output);
			Assert.True(SoundManager.GetMusicPlaying());
			Assert.False(SoundManager.GetSoundPlaying());
			Assert.Equal(0.6f, SoundManager.GetSoundVolume());
		}

		[Fact]
		public void FacebookLoginShareSkinAndAvatars()
		{
			// Must be set before Load, together with Picture, so the login finds a user and a
			// 50-pixel picture.
			System.Environment.SetEnvironmentVariable("FB_USER_ID", "42");
			var picture = Picture("42", 50);
			Load("game");
			Run("fb", "wait 0.1");
			var fb = FBController.Instance;
			Assert.Contains("FB share https://play.google.com/", Output);
			Assert.True(fb.IsShared);
			// The width comes from the header bytes Picture wrote.
			Assert.Equal(50, fb.ProfileImage.width);
			Run("play", "wait 0.5");
			// While logged in and shared, the player's head uses a skin sprite.
			Assert.Matches("^skin\\d_head$", HeadSprite(Player()));
			Assert.Equal(50, Field<SpriteRenderer>(Player(), "_Icon").sprite.texture.width);
			// With the picture gone, Escape and a new play reset sharing and return to a plain
			// head_N sprite. The icon is still expected at width 50, so the avatar loaded earlier
			// is reused rather than fetched again.
			File.Delete(picture);
			Run("key Escape", "play", "wait 0.1");
			Assert.False(fb.IsShared);
			Assert.Matches("^head_\\d$", HeadSprite(Player()));
			Assert.Equal(50, Field<SpriteRenderer>(Player(), "_Icon").sprite.texture.width);
			// A computer snake that another player owns does not take on that player's avatar.
			var master = PhotonNetwork.AddRemotePlayer("Master");
			var npc = PhotonNetwork.InstantiateAs(master, "SnakeNPCSpline", new Vector3(15, 15, 0), Quaternion.identity);
			Frame();
			// The owner's user id is set only after the spawn; the computer snake's icon must stay
			// empty anyway.
			master.SetStringProperty("userId", "42");
			Assert.Null(Field<SpriteRenderer>(npc.GetComponent<InterpolatedSpline>(), "_Icon").sprite);
		}

		[Fact]
		public void OwnerWritesSnakeAndRemoteCopyReadsAndEases()
		{
			Load("game");
			// Holding the pointer steers the snake for a second before the rewards.
			Run("play", "hold 700 300", "wait 1");
			var owner = Player();
			// A bug reward is worth 3 points, the score the copy must read back.
			owner.AddBugReward();
			Run("wait 0.5", "release", "doubleclick 700 300");
			// Two snapshots a second apart, read in order, give the copy both an earlier and a
			// later state.
			var first = Written(owner);
			Run("wait 1");
			var second = Written(owner);
			var at = owner.GetPosition();
			// Both copies share one scene here: the owner leaves it so that they do not collide.
			owner.gameObject.SetActive(false);
			var copy = RemoteCopy();
			copy.OnPhotonSerializeView(first, default(PhotonMessageInfo));
			copy.OnPhotonSerializeView(second, default(PhotonMessageInfo));
			Assert.Equal(3, copy.GetScore());
			Assert.Equal(owner.GetDirection(), copy.GetDirection());
			// The test expects the release and double click to leave the owner at speed 1.5, which
			// must come through the stream.
			Assert.Equal(1.5f, Field<float>(copy, "_CurrentSpeed"));
			foreach (var field in new[] { "_ItemsCount", "_CurrScale" })
			{
				Assert.Equal(Host.GetField(owner, field), Host.GetField(copy, field));
			}
			Assert.Equal(Field<IList>(owner, "Points").Count, Field<IList>(copy, "Points").Count);
			// The copy does not jump to the received state. After another second its gap to the
			// owner's last position must at least halve.
			var gap = Vector3.Distance(copy.GetPosition(), at);
			Run("wait 1");
			Assert.True(Vector3.Distance(copy.GetPosition(), at) < gap / 2);
		}

		[Fact]
		public void RemoteReadClampsCountsAndCapsExtrapolation()
		{
			Load("game");
			Run("play");
			var copy = RemoteCopy();
			// The two-second wait is a long gap before the read, which the head must not
			// extrapolate across in full.
			Run("wait 2");
			// A hand-built packet with oversized counts: 1000 items and 1000 points.
			var data = new List<object> { 7, Vector3.right, 2f, 1000, 1f, 1000 };
			data.AddRange(Enumerable.Range(0, 1000).Select(i => (object)new Vector3(i, 0, 0)));
			copy.OnPhotonSerializeView(new PhotonStream(false, data.ToArray()), default(PhotonMessageInfo));
			// The 1000 items are expected to clamp to 150 and the points to 58. The head's x is
			// expected to come out at 2.6.
			Assert.Equal(150, Field<int>(copy, "_ItemsCount"));
			Assert.Equal(58, Field<IList>(copy, "Points").Count);
			Assert.Equal(2.6f, copy.GetPosition().x, 3);
		}

		[Fact]
		public void LogLabelUserIconAndSoundById()
		{
			Load("game");
			var manager = Object.FindObjectOfType<GameManager>();
			manager.Log("hello");
			Assert.Equal("hello", Field<Text>(manager, "_LogLabel").text);
			var user = new FBUser();
			var told = 0;
			user.IconLoadedHandler += () => told++;
			// An 8×6 texture: the sprite's rect height of 6 shows it covers the whole texture, and
			// the handler fires once.
			var icon = new Texture2D(8, 6);
			user.SetIcon(icon);
			Assert.Same(icon, user.IconSprite.texture);
			Assert.Equal(6, user.IconSprite.rect.height);
			Assert.Equal(1, told);
			Assert.Equal("dead", SoundManager.Instance.Asset.GetSoundById("dead").name);
		}

		[Fact]
		public void SoundManagerCachesByIdAndMutes()
		{
			Load("game");
			SoundManager.PlaySound("collect");
			SoundManager.PlaySound("collect");
			// An unknown id creates no source at all.
			SoundManager.PlaySound("nothing");
			Frame();
			// Sound is off by default: the first play of a new source is heard muted.
			Assert.Equal(1, Lines("sound collect volume 0.00"));
			Assert.False(Sources("_Sounds").ContainsKey("nothing"));
			Assert.Equal(0f, Sources("_Sounds")["collect"].volume);
			// After 0.3 s, replaying collect logs again but reuses its cached source. The two
			// components are collect and the main music started with the scene.
			Run("wait 0.3");
			SoundManager.PlaySound("collect");
			Frame();
			Assert.Equal(2, Lines("sound collect"));
			Assert.Equal(2, SoundManager.Instance.GetComponents<AudioSource>().Length);
			// Switching to beatle and back stops beatle. Replaying main while it plays logs
			// nothing, so the two "sound main" lines are the scene start and the switch back.
			SoundManager.PlayMusic("beatle");
			SoundManager.PlayMusic("main");
			SoundManager.PlayMusic("main");
			Frame();
			Assert.Equal(2, Lines("sound main"));
			Assert.False(Sources("_Musics")["beatle"].isPlaying);
			Run("music on", "sound on");
			Assert.Equal(0.3f, Sources("_Musics")["main"].volume);
			Assert.Equal(1f, Sources("_Sounds")["collect"].volume);
			// Music off keeps the stored 0.3. A new volume of 0.5 set while off leaves the source
			// at 0.
			Run("music off");
			Assert.Equal(0.3f, SoundManager.GetMusicVolume());
			SoundManager.SetMusicVolume(0.5f);
			Assert.Equal(0f, Sources("_Musics")["main"].volume);
		}

		[Fact]
		public void SoundsPrefAssetFirstMatchAndUnknown()
		{
			Load("game");
			var asset = SoundManager.Instance.Asset;
			// A second entry reuses the id "dead" with a clip named "dead2"; lookup must still
			// return the first match.
			asset.Sounds.Add(new SoundsPrefAsset.SoundPref { Id = "dead", Sound = AudioClip.Create("dead2", 1, 1, SoundManager.SampleRate, false) });
			Assert.Equal("dead", asset.GetSoundById("dead").name);
			Assert.Null(asset.GetSoundById("none"));
		}

		[Fact]
		public void FacebookButtonLogsInFirstAndSharesOnlyLoggedIn()
		{
			// Without a width this only sets the URL map; no picture file exists.
			Picture("7");
			Load("game");
			var fb = FBController.Instance;
			// With no user id set, pressing the button and calling Share leave the controller
			// neither logged in nor shared.
			Run("fb");
			fb.Share();
			Assert.False(fb.IsLoggedIn);
			Assert.False(fb.IsShared);
			System.Environment.SetEnvironmentVariable("FB_USER_ID", "7");
			// With an id, the test expects one login completion across both presses and two share
			// lines in all the output.
			Run("fb", "fb");
			Assert.Equal(1, Lines("FB: OnLoginComplete"));
			Assert.Equal(2, Lines("FB share "));
			Assert.True(fb.IsShared);
		}

		[Fact]
		public void FailedAvatarIsNotCached()
		{
			// No file, so the first load yields no sprite.
			Picture("9");
			Load("game");
			Sprite ava = null;
			FBController.Instance.LoadImage("9", s => ava = s);
			Run("wait 0.1");
			Assert.Null(ava);
			// The file now exists. A second request for the same id must fetch again and get width
			// 20, so the failure was not remembered.
			Picture("9", 20);
			FBController.Instance.LoadImage("9", s => ava = s);
			Run("wait 0.1");
			Assert.Equal(20, ava.texture.width);
		}

		[Fact]
		public void NetworkPoolKeepsFirstPrefabAndCachesResources()
		{
			Load("game");
			var pool = Object.FindObjectOfType<NetworkPool>();
			pool.AddPrefab(Host.CreatePrefab("MapItemPref"), 1);
			Assert.NotNull(pool.Instantiate("MapItemPref", Vector3.zero, Quaternion.identity).GetComponent<MapItem>());
			// This first SnakeSpline request comes before the resource is registered. The request
			// after registration must yield a snake.
			pool.Instantiate("SnakeSpline", Vector3.zero, Quaternion.identity);
			Host.RegisterResource("SnakeSpline", Host.CreatePrefab("SnakeSpline"));
			Assert.NotNull(pool.Instantiate("SnakeSpline", Vector3.zero, Quaternion.identity).GetComponent<InterpolatedSpline>());
		}
	}
}
