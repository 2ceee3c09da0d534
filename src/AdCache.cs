/*
 * Caches cross-promotion ads for the whole game: a set of interstitial images and one icon, each
 * listed by an ad endpoint and then downloaded file by file. FetchInterstitialAd sizes the slot
 * arrays to the image entries in the listing and starts one download per slot, and
 * LoadInterstitial fills a slot when its download succeeds. Readers pick a slot with
 * SetCurrentInterstitial before asking for its image, target URL or slug. The icon path picks one
 * random entry, downloads its icon and asks any AdContainer present to show it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using UnityEngine.UI;

public class AdCache : MonoBehaviour
{
	private static AdCache instance;
	public static AdCache Instance { get { return instance; } }

	[HideInInspector] private WWW[] InterstitialAd;
	public string[] InterstitialAdTargetURL;
	public bool[] InterstitialAdLoaded;
	/// <summary>
	/// Maps a slot index to that entry's position in InterstitialResponseData, so slots stay linked
	/// to their listing fields after non-image entries are skipped.
	/// </summary>
	private int[] InterstitialAdResponseIndex;
	private int CurrentInterstitialAd;
	private JSONNode InterstitialResponseData;
	int totalInterstitialAds = 0;
	int iteration = 0;
	string AdType;
	int InterstitialAdIndex = 0;

	[HideInInspector] public WWW IconAd;
	[HideInInspector] public string IconAdTargetURL;
	[HideInInspector] public bool IconAdLoaded;
	private JSONNode AdIconResponseData;
	private int RandomResponse = 0;

	void Awake()
    {
        //If a Ad Cache already exists and you find
        //another reference destroy it!
        if (instance)
        {
            DestroyImmediate(this.gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(this.gameObject);
	}

	public void fetchInterstitialAd()
	{
		StartCoroutine(FetchInterstitialAd());
	}

	/// <summary>
	/// Replaces all four slot arrays, so slots loaded by an earlier fetch are dropped; every slot
	/// starts unloaded with an empty target URL.
	/// </summary>
	public void InitializeInterstitialCache(int count)
	{
		InterstitialAd = new WWW[count];
		InterstitialAdTargetURL = new string[count];
		InterstitialAdLoaded = new bool[count];
		InterstitialAdResponseIndex = new int[count];

		for (int i = 0; i < count; i++)
		{
			InterstitialAdTargetURL[i] = string.Empty;
			InterstitialAdLoaded[i] = false;
		}
	}

	public void LoadInterstitial(int index, WWW imageData, string targetURL)
	{
		InterstitialAd[index] = imageData;
		InterstitialAdTargetURL[index] = targetURL;
		InterstitialAdLoaded[index] = true;
	}

	public void SetCurrentInterstitial(int index)
    {
		CurrentInterstitialAd = index;
    }

	public byte[] FetchCurrentInterstitialImage()
	{
		return InterstitialAd[CurrentInterstitialAd].bytes;
	}

	public string FetchCurrentInterstitialTargetURL()
	{
		return InterstitialAdTargetURL[CurrentInterstitialAd];
	}

	public string GetInterstitialAdSlug()
	{
		// Goes through the slot-to-entry map, so the slug comes from the listing entry behind the
		// current slot, not the entry at the slot's own position.
		return InterstitialResponseData[InterstitialAdResponseIndex[CurrentInterstitialAd]]["slug"];
	}
	
	public IEnumerator FetchInterstitialAd()
	{
		WWW HTTPresponse = new WWW("https://more-games.example/more_games/?bundle_id=" + Application.identifier + "&platform=android&action=interstitial");
		yield return HTTPresponse;
		if (!string.IsNullOrEmpty(HTTPresponse.error)) yield break;

		string responseArray = HTTPresponse.text;
		// The first and last characters of the body are removed before parsing, and the parsed
		// node is then read by position.
		responseArray = responseArray.Substring(1, responseArray.Length - 2);

		InterstitialResponseData = JSON.Parse(responseArray);

		totalInterstitialAds = 0;
		iteration = 0;

		// The first pass only counts entries whose type contains "image"; for types image, video,
		// image it gives 2.
		do
		{
			AdType = InterstitialResponseData[iteration]["type"];

			if (AdType.Contains("image"))
			{
				totalInterstitialAds++;
			}

			iteration++;
		} while (iteration < InterstitialResponseData.Count);

		InitializeInterstitialCache(totalInterstitialAds);
		iteration = 0;
		InterstitialAdIndex = 0;

		if (totalInterstitialAds > 0)
		{
			// The second pass stores each image entry's position in the next free slot and starts
			// its download; with the same three entries the map becomes 0 and 2.
			do
			{
				AdType = InterstitialResponseData[iteration]["type"];

				if (AdType.Contains("image"))
				{
					InterstitialAdResponseIndex[InterstitialAdIndex] = iteration;
					StartCoroutine("DownloadInterstitialAdImage", InterstitialAdIndex);
					InterstitialAdIndex++;
				}

				iteration++;
			} while (iteration < InterstitialResponseData.Count);
		}
	}

	public IEnumerator DownloadInterstitialAdImage(int index)
	{
		WWW downloadedImg = new WWW(InterstitialResponseData[InterstitialAdResponseIndex[index]]["file"]);

		yield return downloadedImg;

		// A failed download leaves its slot unloaded, so readers that check InterstitialAdLoaded
		// pass over it.
		if (string.IsNullOrEmpty(downloadedImg.error))
			LoadInterstitial(index, downloadedImg, InterstitialResponseData[InterstitialAdResponseIndex[index]]["target_url"]);
	}

	public void LoadAdIcon(WWW imageData, string targetURL)
    {
        IconAd = imageData;
        IconAdTargetURL = targetURL;
        IconAdLoaded = true;
    }

	public byte[] FetchAdIconImage()
    {
		return IconAd.bytes;
    }

	public string FetchAdIconTargetURL()
    {
        return IconAdTargetURL;
    }

	public string GetAdIconSlug()
	{
		return AdIconResponseData[RandomResponse]["slug"];
	}

    public IEnumerator FetchAdIcon()
    {
        WWW HTTPresponse = new WWW("https://more-games.example/more_games/?bundle_id=" + Application.identifier + "&platform=android");
        yield return HTTPresponse;
        if (!string.IsNullOrEmpty(HTTPresponse.error)) yield break;

        string responseArray = HTTPresponse.text;
        
        responseArray = responseArray.Substring(1, responseArray.Length - 2);
        
        AdIconResponseData = JSON.Parse(responseArray);

        // The integer upper bound is exclusive, so 5 entries give a pick from 0 to 4; this one
        // index later supplies the icon, link and slug.
        RandomResponse = Random.Range(0, AdIconResponseData.Count);

        StartCoroutine("DownloadAdIconImage");
    }

    public IEnumerator DownloadAdIconImage()
    {
        WWW downloadedImg = new WWW(AdIconResponseData[RandomResponse]["icon"]);

        yield return downloadedImg;
        if (!string.IsNullOrEmpty(downloadedImg.error)) yield break;

        LoadAdIcon(downloadedImg, AdIconResponseData[RandomResponse]["link"]);
        // With no AdContainer in the scene the icon just stays cached, and the next container
        // shows it from its Awake.
        if (FindObjectOfType<AdContainer>()) FindObjectOfType<AdContainer>().ShowAdIcon();
    }
}
