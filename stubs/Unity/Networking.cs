// Stand-in for the Unity engine's web requests (no rendering): UnityWebRequest.Get over HttpClient.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		internal string mText;
		public string text => mText;
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal UnityWebRequest mRequest;
		public override bool isDone => mRequest.isDone;
	}

	public class UnityWebRequest
	{
		/// <summary>
		/// Unity's Result also has a DataProcessingError member; this stub has no such member and
		/// never reports it.
		/// </summary>
		public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3 }

		static readonly HttpClient mClient = new HttpClient();

		readonly string mUri;
		volatile bool mDone;

		UnityWebRequest(string uri)
		{
			mUri = uri;
			downloadHandler = new DownloadHandler();
		}

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

		public DownloadHandler downloadHandler { get; set; }
		public bool isDone => mDone;
		public string error { get; private set; }
		public long responseCode { get; private set; }
		public Result result { get; private set; } = Result.InProgress;

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			Task.Run(Send);
			return new UnityWebRequestAsyncOperation { mRequest = this };
		}

		async Task Send()
		{
			try
			{
				using var response = await mClient.GetAsync(mUri);
				responseCode = (long)response.StatusCode;
				downloadHandler.mText = await response.Content.ReadAsStringAsync();
				if (response.IsSuccessStatusCode) result = Result.Success;
				else
				{
					result = Result.ProtocolError;
					error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				result = Result.ConnectionError;
				error = e.Message;
			}
			mDone = true;
		}

	}
}
