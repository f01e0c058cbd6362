/*
 * Wraps a GET request for a text file. The constructor only creates the request, and the caller
 * runs Coroutine_Wait as a coroutine and then reads IsDone, Error and Text.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

class WebTextFileDownloader
{
    private UnityWebRequest mRequest;
    private string mPath;

    public string Text { get; private set; }
    public bool Error { get; private set; }
    public bool IsDone { get; private set; }
    
    public WebTextFileDownloader(string path)
    {
        mPath = path;
        Debug.Log("Downloading string data from " + mPath);
        mRequest = UnityWebRequest.Get(mPath);
    }

    public IEnumerator Coroutine_Wait()
    {
	    // The request is first sent here, not in the constructor.
	    yield return mRequest.SendWebRequest();
	    
	    Debug.Log($"Web request for {mPath} finished -- isDone:{mRequest.isDone} result:{mRequest.result} code:{mRequest.responseCode}");
	    
	    IsDone = true;

	    // Text is assigned only on success, so after a failure it stays null.
	    if (mRequest.isDone && mRequest.result == UnityWebRequest.Result.Success) {
		    Text = mRequest.downloadHandler.text;
		    Error = false;
	    }
	    else {
		    Error = true;
	    }
    }
}
