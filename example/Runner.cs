// Feeds the example's script to the game: one command a line, frames at 1/30 s on an 800 x 600 screen.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Game;
using Sounds;

namespace Example
{
	public class Runner
	{
		public const float FrameTime = 1f / 30;

		public readonly Scene Scene;

		// The scene's first frame runs at once, as Unity shows it before the player clicks.
		public Runner(Scene scene)
		{
			Scene = scene;
			// (skip)
			Host.Frame(FrameTime);
		}

		/// <summary>
		/// Parses with the invariant culture, so "0.5" reads the same on any machine locale; text
		/// that is not a number throws FormatException, which Execute reports as a bad line.
		/// </summary>
		private static float Number(string text)
		{
			return float.Parse(text, CultureInfo.InvariantCulture);
		}

		public void Execute(string line)
		{
			// Everything from the first '#' on is a comment; a null separator array splits on any
			// whitespace, so a blank or comment-only line yields no words and is skipped.
			var hash = line.IndexOf('#');
			var words = (hash >= 0 ? line.Substring(0, hash) : line).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				return;
			}
			// A missing argument throws IndexOutOfRangeException at words[1], a bad number
			// FormatException, and a member this scene lacks (Start and FacebookButton stay null
			// in the tools scene) NullReferenceException; each prints "bad line" and the script
			// goes on, while any other exception stops the run.
			try
			{
				if (!Command(words))
				{
					Console.WriteLine("unknown command: " + line.Trim());
				}
			}
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is NullReferenceException)
			{
				Console.WriteLine("bad line: " + line.Trim());
			}
		}

		private bool Command(string[] words)
		{
			switch (words[0])
			{
				case "play":
					Scene.Start.Play();
					return true;
				case "wait":
					Host.RunFrames(Number(words[1]), FrameTime);
					return true;
				case "hold":
					// Moves the mouse first, then presses button 0 and leaves it down until a
					// "release" line.
					Host.SetMousePosition(Number(words[1]), Number(words[2]));
					Host.SetMouseButton(0, true);
					return true;
				case "release":
					Host.SetMouseButton(0, false);
					return true;
				case "doubleclick":
					// Press, frame, release, two frames, press, frame: two presses with frames
					// between, ending with the button still down, so a later "release" is needed
					// to lift it.
					Host.SetMousePosition(Number(words[1]), Number(words[2]));
					Host.SetMouseButton(0, true);
					Host.Frame(FrameTime);
					Host.SetMouseButton(0, false);
					Host.Frame(FrameTime);
					Host.Frame(FrameTime);
					Host.SetMouseButton(0, true);
					Host.Frame(FrameTime);
					return true;
				case "key":
					KeyCode key;
					// Key names match KeyCode case-insensitively; an unknown name returns false
					// and prints "unknown command".
					if (!Enum.TryParse(words[1], true, out key))
					{
						return false;
					}
					Host.PressKey(key);
					Host.Frame(FrameTime);
					return true;
				case "fb":
					Scene.FacebookButton.onClick.Invoke();
					return true;
				case "sound":
				case "music":
					// Only "on" or "off" is accepted; anything else counts as an unknown command
					// rather than a bad line.
					if (words[1] != "on" && words[1] != "off")
					{
						return false;
					}
					if (words[0] == "sound")
					{
						SoundManager.SetSoundPlaying(words[1] == "on");
					}
					else
					{
						SoundManager.SetMusicPlaying(words[1] == "on");
					}
					return true;
				case "save":
					SoundManager.Save();
					return true;
				case "gizmos":
					Host.DrawGizmos();
					return true;
				case "status":
					Status();
					return true;
			}
			// A verb no case matches returns false, so Execute prints "unknown command".
			return false;
		}

		public void Status()
		{
			// Animated is filled only by the tools scene, so in game and classic this loop prints
			// nothing.
			foreach (var t in Scene.Animated)
			{
				Console.WriteLine(t.name + " position " + t.position + " rotation " + t.eulerAngles + " scale " + t.localScale);
			}
			// The tools scene builds no snakes, food or bugs, so the rest would only print zeros.
			if (Scene.Name == "tools")
			{
				return;
			}
			foreach (var snake in UnityEngine.Object.FindObjectsOfType<InterpolatedSpline>())
			{
				// Reads _Items by name through Host.GetField; the head sprite comes from the first
				// item's _View, and an empty list prints "-".
				var items = (IList)Host.GetField(snake, "_Items");
				var head = items.Count > 0 ? ((SpriteRenderer)Host.GetField(items[0], "_View")).sprite : null;
				Console.WriteLine("snake " + snake.GetName() + (snake.IsPlayer() ? " player" : " computer") + " score " + snake.GetScore()
					+ " items " + items.Count + " head " + snake.GetPosition() + " sprite " + (head != null ? head.name : "-"));
			}
			foreach (var snake in UnityEngine.Object.FindObjectsOfType<SnakeController>())
			{
				Console.WriteLine("segment snake " + snake.name + " segments " + ((IList)Host.GetField(snake, "_Segments")).Count + " head " + snake.GetHeadPosition());
			}
			foreach (var snake in UnityEngine.Object.FindObjectsOfType<SnakeController_>())
			{
				Console.WriteLine("older segment snake " + snake.name + " segments " + ((IList)Host.GetField(snake, "_Segments")).Count + " head " + snake.GetHeadPosition());
			}
			// Food is split by IsBig; stones are counted as circle colliders on StonesLayer, which
			// only the stone prefabs use.
			var food = UnityEngine.Object.FindObjectsOfType<MapItem>();
			Console.WriteLine("food " + food.Count(f => !f.IsBig) + " big food " + food.Count(f => f.IsBig)
				+ " bugs " + UnityEngine.Object.FindObjectsOfType<MobController>().Length
				+ " stones " + UnityEngine.Object.FindObjectsOfType<CircleCollider2D>().Count(c => c.gameObject.layer == Scenes.StonesLayer));
		}
	}
}
