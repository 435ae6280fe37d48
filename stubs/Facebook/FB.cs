// Stand-in for the Facebook SDK for Unity (Facebook.Unity), written from this project's callers.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET
	}

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IShareResult : IResult
	{
	}

	public interface IGraphResult : IResult
	{
	}

	internal class Result : ILoginResult, IShareResult, IGraphResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public string RawResult { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; private set; }

		public string UserId { get; private set; }

		internal static void Set(string userId)
		{
			CurrentAccessToken = userId == null ? null : new AccessToken { UserId = userId };
		}
	}

	// The user is the one FB_USER_ID names; every callback is called at once.
	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		static FB()
		{
			Host.Resetting += () =>
			{
				IsInitialized = false;
				AccessToken.Set(null);
			};
		}

		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
		{
			IsInitialized = true;
			onInitComplete();
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			var id = Environment.GetEnvironmentVariable("FB_USER_ID");
			if (string.IsNullOrEmpty(id))
			{
				callback(new Result { Cancelled = true });
				return;
			}
			AccessToken.Set(id);
			callback(new Result());
		}

		/// <summary>
		/// Only contentURL is used (it is written to the console), and no dialog opens, unlike the
		/// SDK, whose share dialog also shows the title, description and photo.
		/// </summary>
		public static void ShareLink(Uri contentURL, string contentTitle, string contentDescription, Uri photoURL, FacebookDelegate<IShareResult> callback)
		{
			if (!IsLoggedIn)
			{
				callback(new Result { Error = "not logged in" });
				return;
			}
			Console.WriteLine("FB share " + contentURL);
			callback(new Result());
		}

		// Only the profile picture query is answered.
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			// The HttpMethod argument is ignored in this stub, whereas the SDK sends its Graph API
			// request with that method.
			if (!IsLoggedIn)
			{
				callback(new Result { Error = "not logged in" });
				return;
			}
			if (query != "/me/picture?redirect=false")
			{
				callback(new Result { Error = "unsupported query " + query });
				return;
			}
			var data = new Dictionary<string, object>
			{
				{ "url", "https://graph.facebook.com/" + AccessToken.CurrentAccessToken.UserId + "/picture" }
			};
			var dict = new Dictionary<string, object> { { "data", data } };
			callback(new Result { ResultDictionary = dict, RawResult = JsonSerializer.Serialize(dict) });
		}
	}
}
