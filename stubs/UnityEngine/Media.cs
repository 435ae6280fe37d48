// Stand-in for Unity's UnityEngine: camera, renderers, sprites, textures, animation, sound, assets and WWW.
// Nothing is drawn or heard; a sound played prints one line at the end of its frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5;

		// The enabled, live camera tagged MainCamera.
		public static Camera main
		{
			get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
		}

		// Orthographic: the centre of the screen maps to the camera's position.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			var unitsPerPixel = orthographicSize * 2 / Screen.height;
			var camera = transform.position;
			return new Vector3(camera.x + (position.x - Screen.width * 0.5f) * unitsPerPixel,
				camera.y + (position.y - Screen.height * 0.5f) * unitsPerPixel, camera.z + position.z);
		}
	}

	public class Renderer : Component
	{
		public int sortingOrder;
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class MeshRenderer : Renderer
	{
	}

	public class TextMesh : Component
	{
		public string text;
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : string.Empty };
		}
	}

	public class AnimationClip : Object
	{
		public float length = 1;
	}

	public class Animation : Behaviour
	{
		public AnimationClip clip;
		private double _PlayingUntil = -1;

		// Playing until its clip's length has passed.
		public bool isPlaying
		{
			get { return Host.TimeNow < _PlayingUntil; }
		}

		public bool Play()
		{
			_PlayingUntil = Host.TimeNow + (clip != null ? clip.length : 0);
			return clip != null;
		}
	}

	public class Animator : Behaviour
	{
		private readonly HashSet<string> _Triggers = new HashSet<string>();

		public void SetTrigger(string name)
		{
			_Triggers.Add(name);
		}

		// As in Unity, a trigger parameter reads as a bool until it is reset.
		public bool GetBool(string name)
		{
			return _Triggers.Contains(name);
		}
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }
		public int samples { get; private set; }
		public int frequency { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, frequency = frequency, length = (float)lengthSamples / frequency };
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float volume = 1;
		private double _PlayingUntil = -1;

		// The plays of this frame, printed at its end.
		private static readonly List<AudioSource> _Plays = new List<AudioSource>();

		static AudioSource()
		{
			Host.Resetting += () => _Plays.Clear();
		}

		// Until the delay and the clip have passed, or Stop; a looping one until Stop.
		public bool isPlaying
		{
			get { return Host.TimeNow < _PlayingUntil; }
		}

		// The delay is in samples at 44100 Hz.
		public void Play(ulong delay)
		{
			var length = clip != null ? clip.length : 0;
			_PlayingUntil = loop ? double.PositiveInfinity : Host.TimeNow + delay / 44100.0 + length;
			_Plays.Add(this);
		}

		// Unity's audio starts after the frame's scripts: each play is heard at the volume its
		// source has at the end of the frame.
		internal static void EndFrame()
		{
			foreach (var s in _Plays)
			{
				Console.WriteLine("sound " + (s.clip != null ? s.clip.name : "(none)") + " volume " + s.volume.ToString("F2", CultureInfo.InvariantCulture) + (s.loop ? " loop" : string.Empty));
			}
			_Plays.Clear();
		}

		public void Stop()
		{
			_PlayingUntil = -1;
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			var asset = (T)Activator.CreateInstance(typeof(T), true);
			FillDefaults(asset);
			return asset;
		}
	}

	// Reads file: URLs and paths, and http(s) through HttpClient. The environment variable
	// WWW_URL_MAP ("prefix=replacement;...") maps a URL prefix to another, so that
	// https://graph.facebook.com/ can point at a folder on this machine; a mapped URL loses its query.
	public class WWW : CustomYieldInstruction, IDisposable
	{
		private static readonly HttpClient _Client = new HttpClient();
		private readonly Task<byte[]> _Task;

		public WWW(string url)
		{
			this.url = url;
			_Task = Fetch(Map(url));
		}

		public string url { get; private set; }

		public override bool keepWaiting
		{
			get { return !_Task.IsCompleted; }
		}

		// Why the fetch failed; null while it runs or once it succeeded.
		public string error
		{
			get { return _Task.IsFaulted ? _Task.Exception.InnerException.Message : null; }
		}

		public byte[] bytes
		{
			get { return _Task.IsCompletedSuccessfully ? _Task.Result : new byte[0]; }
		}

		// From PNG bytes (width and height from the header); null when the body is no PNG.
		public Texture2D texture
		{
			get
			{
				var b = bytes;
				byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
				if (b.Length < 24 || !b.Take(8).SequenceEqual(signature))
				{
					return null;
				}
				Func<int, int> read = i => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
				return new Texture2D(read(16), read(20)) { name = url };
			}
		}

		// Nothing native is held here: the bytes go with the object.
		public void Dispose()
		{
		}

		private static string Map(string url)
		{
			var map = Environment.GetEnvironmentVariable("WWW_URL_MAP");
			if (string.IsNullOrEmpty(map))
			{
				return url;
			}
			foreach (var entry in map.Split(';'))
			{
				var parts = entry.Split(new[] { '=' }, 2);
				if (parts.Length == 2 && parts[0].Length > 0 && url.StartsWith(parts[0], StringComparison.Ordinal))
				{
					var mapped = parts[1] + url.Substring(parts[0].Length);
					var query = mapped.IndexOf('?');
					return query >= 0 ? mapped.Substring(0, query) : mapped;
				}
			}
			return url;
		}

		private static Task<byte[]> Fetch(string url)
		{
			if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				return _Client.GetByteArrayAsync(url);
			}
			var path = url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url;
			try
			{
				return Task.FromResult(File.ReadAllBytes(path));
			}
			catch (Exception e)
			{
				return Task.FromException<byte[]>(e);
			}
		}
	}
}
