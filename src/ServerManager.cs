/*
 * Keeps one persistent client for the game services endpoint, wrapping each action in a public
 * method that starts a coroutine posting a form with an action field and the game ID. Replies are
 * parsed into the shared ResponseData, which each finished call overwrites, so it reflects only
 * the latest reply. A completed login chains into the reward check, which fills pME; claiming a
 * reward reports through MainMenu, and the server time request feeds TimeCounter. ServerLoggedIn
 * gates the leaderboard's own-player row.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class ServerManager : MonoBehaviour
{
    public bool debug;
    /// <summary>
    /// Receives claim status and rank from the reward check; its isUpdated flag is set once both
    /// are written.
    /// </summary>
    public PreviousUserData pME;

    // Setter Fields
    public string GameID = "com.alnonia.elite.shooter.strikeforce";

    // Server Response
    public JSONNode ResponseData;

    // Private State Fields
    [HideInInspector] public bool ServerLoggedIn;

    // Singleton
    private static ServerManager instance;

    /// <summary>
    /// Points at the first instance to wake; later copies destroy themselves in Awake.
    /// </summary>
    public static ServerManager Instance { get { return instance; } }

    void Awake()
    {
        //If a Server Manager already exists and you find
        //another reference destroy it!
        if (instance)
        {
            // DestroyImmediate removes the duplicate at once, and the return keeps it from
            // overwriting instance.
            DestroyImmediate(this.gameObject);
            return;
        }

        DontDestroyOnLoad(this.gameObject);
        instance = this;
    }

    public void LogIn(string ID, string name)
    {
        StartCoroutine(_LogIn(ID, name));
    }


    public void RequestServerTime()
    {
        StartCoroutine(_RequestServerTime());
    }

    public void UpdateScore(string ID, int score)
    {
        StartCoroutine(_UpdateScore(ID, score));
    }

    public void UploadAvatar(string ID, Texture2D myimg)
    {
        StartCoroutine(_UploadAvatar(ID, myimg));
    }

    public void CheckReward()
    {
        StartCoroutine(_CheckReward());
    }

    public void ClaimReward()
    {
        StartCoroutine(_ClaimReward());
    }

    /// <summary>
    /// The fbId field carries the given ID, while the reward check started after login sends
    /// Social.localUser.id instead.
    /// </summary>
    IEnumerator _LogIn(string ID, string name)
    {
        // Create a new form
        WWWForm form = new WWWForm();

        // Form parameters/fields
        ServerLog("Logging in.....");

        form.AddField("action","login");
        form.AddField("fbId", ID);
        form.AddField("gameId", GameID);
        form.AddField("name", name);

        // Prepare Form Request
        UnityWebRequest www = UnityWebRequest.Post("https://game-services.example/GameServices.php", form);
        www.chunkedTransfer = false;

        // Wait for Response
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            // A network or HTTP error leaves the user marked logged out and skips the reward
            // check.
            ServerLoggedIn = false;
            yield break;
        }

        while (www.downloadProgress < 1f)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // Parse the response and mark the user as logged in
        ResponseData = JSON.Parse(www.downloadHandler.text);

        // Login state follows the reply's status field read as a boolean, not just the HTTP
        // result.
        ServerLoggedIn = ResponseData["status"].AsBool;
        ServerLog(www.downloadHandler.text);
        ServerLog("ServerLoggedIn " + ServerLoggedIn);

        // Runs after any parsed login reply, whether its status was true or false.
        CheckReward();
    }

    IEnumerator _RequestServerTime()
    {
        ServerLog("Requesting Server Time");

        // Creating Form
        WWWForm form = new WWWForm();

        // Filling Form Params
        form.AddField("action", "getremainingtime");
        form.AddField("gameId", GameID);

        // Preparing Form Request
        UnityWebRequest www = UnityWebRequest.Post("https://game-services.example/GameServices.php", form);
        www.chunkedTransfer = false;

        // Waiting for Reponse
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            yield break;
        }

        // Polls every 0.1 seconds until the body is complete, as the other calls here do.
        while (www.downloadProgress < 1f)
        {
            yield return new WaitForSeconds(0.1f);
        }

        ResponseData = JSON.Parse(www.downloadHandler.text);

        // Days, hours and minutes are read as integers and seconds as a float before being handed
        // to TimeCounter.
        TimeCounter.Instance.Init(ResponseData["Days"].AsInt, ResponseData["Hours"].AsInt, ResponseData["Minutes"].AsInt, ResponseData["Seconds"].AsFloat, true);
        ServerLog(www.downloadHandler.text);
    }

    IEnumerator _UpdateScore(string ID, int score)
    {
        // Create a new form
        WWWForm form = new WWWForm();

        // Fill form wth parameters
        form.AddField("action", "updatescore");
        form.AddField("fbId", ID);
        form.AddField("gameId", GameID);
        form.AddField("Score", score);

        // Prepare form request
        UnityWebRequest www = UnityWebRequest.Post("https://game-services.example/GameServices.php", form);
        www.chunkedTransfer = false;

        // Wait for Response
        yield return www.SendWebRequest();

        // Logged once the request finishes, whatever its outcome; the reply is never read.
        ServerLog("Score Update Call Forwarded");
    }

    IEnumerator _UploadAvatar(string ID, Texture2D myimg)
    {
        // Getting Texture Bytes
        byte[] bytes = myimg.EncodeToPNG();

        // Create a new form
        WWWForm form = new WWWForm();
        form.AddField("action","uploadavatar");
        form.AddField("fbId",ID);
        form.AddField("gameId", GameID);
        // The PNG bytes travel as a Base64 text field inside the ordinary form.
        form.AddField("avatar", System.Convert.ToBase64String(bytes));

        // Prepare form request
        UnityWebRequest www = UnityWebRequest.Post("https://game-services.example/GameServices.php", form);
        www.chunkedTransfer = false;

        // Wait for response
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            ServerLog(www.error);
            yield break;
        }
        else
        {
            ServerLog("Form Uploaded on Server");
        }

        while (www.downloadProgress < 1f)
        {
            yield return new WaitForSeconds(0.1f);
        }

        ServerLog(www.downloadHandler.text);
    }

    IEnumerator _CheckReward()
    {
        ServerLog("Checking For Reward");
        ServerLog(Social.localUser.id);

        // Will Create Form
        WWWForm form = new WWWForm();

        // Form Params
        form.AddField("action", "isclaimed");
        form.AddField("gameId", GameID);
        form.AddField("limit", 25);
        form.AddField("fbId", Social.localUser.id);

        // Prepare the Form Request
        UnityWebRequest www = UnityWebRequest.Post("https://game-services.example/GameServices.php", form);
        www.chunkedTransfer = false;

        // Wait for Response
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            yield break;
        }

        while (www.downloadProgress < 1f)
        {
            yield return new WaitForSeconds(0.1f);
        }

        ServerLog(" Response " + www.downloadHandler.text);
        ResponseData = JSON.Parse(www.downloadHandler.text);

        // An empty reply array leaves pME untouched, including its isUpdated flag.
        if (ResponseData.Count < 1)
        {
            yield break;
        }

        
        // Only the first reply entry is used; a reward_claimed of 1 means claimed and any other
        // value means not.
        pME.Has_Claimed = ResponseData[0]["reward_claimed"].AsInt == 1;
        pME.rank = ResponseData[0]["rank"].AsInt;

        pME.isUpdated = true;

        ServerLog(ResponseData);
        ServerLog("1. Reward Claimed ? " + pME.Has_Claimed);
        ServerLog("2. ResponseData[0][rank].AsInt " + ResponseData["rank"].AsInt);
        ServerLog("3. pME.rank " + pME.rank);
        ServerLog(www.downloadHandler.text);
    }

    IEnumerator _ClaimReward()
    {
        ServerLog("Claiming Reward");

        // Creating Form
        WWWForm form = new WWWForm();

        // Filling params in form
        form.AddField("action", "claim");
        form.AddField("gameId", GameID);
        form.AddField("fbId", Social.localUser.id);

        // Preparing form request
        UnityWebRequest www = UnityWebRequest.Post("https://game-services.example/GameServices.php", form);
        www.chunkedTransfer = false;

        // Waiting for response
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            // Request failures and empty replies both show the same message and OK button through
            // MainMenu.
            MainMenu.Instance.Inform.text = "Sorry!\nWe are having issues retrieving data from Server\nPlease Check back later!";
            MainMenu.Instance.OK.SetActive(true);
            yield break;
        }
        while (www.downloadProgress < 1f)
        {
            yield return new WaitForSeconds(0.1f);
        }

        ServerLog(www.downloadHandler.text);    

        ResponseData = JSON.Parse(www.downloadHandler.text);

        ServerLog(ResponseData);

        if (ResponseData.Count < 1)
        {
            MainMenu.Instance.Inform.text = "Sorry!\nWe are having issues retrieving data from Server\nPlease Check back later!";
            MainMenu.Instance.OK.SetActive(true);
            yield break;
        }
        // The reply's status field is passed to MainMenu.ClaimCoins as a boolean.
        MainMenu.Instance.ClaimCoins(ResponseData["status"].AsBool);
        ServerLog("Reward Claimed " + ResponseData["status"].AsBool);
    }

    /// <summary>
    /// Writes to the Unity console only when debug is set, with a prefix that keeps server lines
    /// easy to filter.
    /// </summary>
    void ServerLog(string msg)
    {
        if (debug)
        {
            Debug.Log("<Server> " + msg );
        }
    }
}
