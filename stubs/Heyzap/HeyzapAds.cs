// Stand-in for the Heyzap ads SDK (Heyzap), written from this project's callers.
using System;
using UnityEngine;

namespace Heyzap
{
	public static class HeyzapAds
	{
		public const int FLAG_NO_OPTIONS = 0;

		internal static bool Started;

		static HeyzapAds()
		{
			Host.Resetting += () => Started = false;
		}

		public static void Start(string publisherId, int options)
		{
			Started = true;
		}
	}

	// At most one video ad is fetched at a time.
	public static class HZVideoAd
	{
		private static bool _Available;

		static HZVideoAd()
		{
			Host.Resetting += () => _Available = false;
		}

		public static void Fetch()
		{
			if (HeyzapAds.Started)
			{
				_Available = true;
			}
		}

		public static bool IsAvailable()
		{
			return _Available;
		}

		public static void Show()
		{
			if (_Available)
			{
				_Available = false;
				Console.WriteLine("Heyzap video ad shown");
			}
		}
	}
}
