// Shared by the tests: a scene built through the example and run by its script commands, with what
// it prints captured. The engine stand-in holds one scene, so tests never run in parallel.
using System;
using System.Collections.Generic;
using System.IO;
using Example;
using Game;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public abstract class SceneTest : IDisposable
	{
		private readonly StringWriter _Output = new StringWriter();
		private readonly TextWriter _Console = Console.Out;
		protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "snakes-test-" + Guid.NewGuid().ToString("N"));
		protected Runner Runner;

		protected SceneTest()
		{
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
			Environment.SetEnvironmentVariable("FB_USER_ID", null);
			Environment.SetEnvironmentVariable("WWW_URL_MAP", null);
			Console.SetOut(_Output);
		}

		protected Runner Load(string scene, int seed = 1)
		{
			Runner = new Runner(Scenes.Load(scene, seed));
			return Runner;
		}

		protected void Run(params string[] lines)
		{
			foreach (var line in lines)
			{
				Runner.Execute(line);
			}
		}

		protected string Output
		{
			get { return _Output.ToString(); }
		}

		protected static T Field<T>(object target, string name)
		{
			return (T)Host.GetField(target, name);
		}

		protected static List<InterpolateSplineItem> Items(InterpolatedSpline snake)
		{
			return Field<List<InterpolateSplineItem>>(snake, "_Items");
		}

		protected static void Frame()
		{
			Host.Frame(Runner.FrameTime);
		}

		public void Dispose()
		{
			Console.SetOut(_Console);
			Host.Reset();
			if (Directory.Exists(DataPath))
			{
				Directory.Delete(DataPath, true);
			}
		}
	}
}
