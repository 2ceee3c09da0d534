/*
 * Fills a leaderboard panel from the game services endpoint: one request gets the top players and
 * another the local player's own row, both started together each time the panel is enabled. Rows
 * come from a fixed pool of lbUser objects that are hidden first and switched on as data arrives,
 * and each row's avatar is downloaded separately.
 */
using System.Collections;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class LBManager : MonoBehaviour
{
    public bool debug;

    public string GameID = "com.alnonia.elite.shooter.strikeforce";
    public int lbUsersPerPage = 100;
    public GameObject[] lbUser;
    public GameObject lbUserMe;
    private JSONNode lbData;
    private JSONNode userData;  

    public RectTransform scrollerRect;

    private void OnEnable()
    {
        foreach (GameObject lu in lbUser)
        {
            lu.SetActive(false);
        }
        lbUserMe.SetActive(false);

        StartCoroutine(FetchLeaderBoard());
        StartCoroutine(FetchUser());
    }


    IEnumerator FetchLeaderBoard()
    {
        // Will Create Form
        WWWForm form = new WWWForm();

        // Form Params
        form.AddField("action","gettopplayers");
        form.AddField("gameId", GameID);
        // Asks for at most lbUsersPerPage players; ConstructLBPage writes one pool row per
        // returned entry, so lbUser needs at least as many rows as the reply holds.
        form.AddField("limit", lbUsersPerPage);

        // Prepare the Form Request
        UnityWebRequest www = UnityWebRequest.Post("https://game-services.example/GameServices.php", form);
        www.chunkedTransfer = false;

        // Wait for Response
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError){
            yield break;
        }

        // Polls every 0.1 seconds until the body has fully arrived before it is logged and parsed.
        while (www.downloadProgress < 1f)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // Debug the Response.
        LBLog(www.downloadHandler.text);

        // Parse the Data
        lbData = JSON.Parse(www.downloadHandler.text);

        if (lbData.Count < 1){
            yield break;
        }

        // The height grows with the entry count; for 100 entries it is 0.00055 × 10000 + 45 × 100
        // + 5 = 4510.5.
        scrollerRect.sizeDelta = new Vector2( 0, 0.00055f * Mathf.Pow(lbData.Count , 2) + (45) * (lbData.Count)+ 5 );
        ConstructLBPage();
        
    }

    void ConstructLBPage()
    {
        for (var i=0; i< lbData.Count; i++)
        {
            lbUser[i].transform.Find("Username").GetComponent<Text>().text = lbData[i]["name"];
            // The score text sits in a child named "No." under the row's fourth child, so the row
            // prefab must keep that child order.
            lbUser[i].transform.GetChild(3).transform.Find("No.").GetComponent<Text>().text = lbData[i]["score"];
            StartCoroutine(LoadAvatar(lbData[i]["id"], lbUser[i].transform.Find("Avatar").GetComponent<Image>()));
            lbUser[i].SetActive(true);
        }
    }

    IEnumerator FetchUser()
    {
        // Form
        WWWForm form = new WWWForm();

        // Form Params
        form.AddField("action", "getme");
        form.AddField("gameId", GameID);
        form.AddField("fbId", Social.localUser.id);


        UnityWebRequest www = UnityWebRequest.Post("https://game-services.example/GameServices.php", form);
        www.chunkedTransfer = false;

        yield return www.SendWebRequest();

        if(www.isNetworkError || www.isHttpError){
            yield break;
        }

        while (www.downloadProgress < 1.0f)
        {
            yield return new WaitForSeconds(0.1f);  
        }

        userData = JSON.Parse(www.downloadHandler.text);
        if(userData.Count < 1){
            yield break;
        }

        ConstructUser();

    }

    void ConstructUser()
    {
        // The own row is shown only after ServerManager has marked the login successful; otherwise
        // the fetched user data goes unused.
        if (ServerManager.Instance.ServerLoggedIn)
        {

            lbUserMe.transform.Find("Username").GetComponent<Text>().text = Social.localUser.userName;
            lbUserMe.transform.GetChild(3).transform.Find("No.").GetComponent<Text>().text = userData[0]["score"];
            lbUserMe.transform.GetChild(0).transform.Find("No.").GetComponent<Text>().text = userData[0]["rank"];
            // This avatar comes from the social platform's local user image, not from the avatar
            // endpoint used for the other rows.
            lbUserMe.transform.Find("Avatar").GetComponent<Image>().sprite = Sprite.Create(Social.localUser.image, new Rect(0, 0, Social.localUser.image.width, Social.localUser.image.height), new Vector2(0.5f, 0.5f), 100);
            lbUserMe.SetActive(true);
        }
    }

    IEnumerator LoadAvatar(string fbId, Image userImg)
    {
        WWW downloadDp = new WWW("https://game-services.example/GPGS_Avatars/" + fbId + ".png");
        yield return downloadDp;

        Texture2D texture = new Texture2D(30, 30, TextureFormat.ARGB32, false);
        texture.filterMode = FilterMode.Bilinear;

        // LoadImage resizes the texture to the downloaded image, so 30 by 30 is only a starting
        // size.
        texture.LoadImage(downloadDp.bytes);

        // Unity reports a destroyed Image as null, so a row removed while the download ran is
        // skipped.
        if (userImg != null)
        {
            userImg.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100);
        }
    }
    

    void LBLog(string msg)
    {
        if (debug)
        {
            Debug.Log("<Leaderboard> " + msg);
        }
    }
}
