/*
 * Either starts an interstitial fetch or shows one cached interstitial, depending on the
 * MenuTapped preference, and persists the slot to show next in CurrentInterstitialAd across
 * sessions. A click opens the current slot's target URL and posts a click report.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class InterstitialContainer : MonoBehaviour
{
    public Image AdImg;
    public GameObject Ad;
    public AdCache adcache;
    private bool InterstitialOpened;

    int iteration;

    void Awake()
	{
        if (!PlayerPrefs.HasKey("CurrentInterstitialAd"))
        {
            PlayerPrefs.SetInt("CurrentInterstitialAd", 0);
        }

        iteration = 0;

		// With MenuTapped 0 the popup stays hidden and only the fetch runs; 1 shows a cached slot;
		// any other value does neither.
		if (PlayerPrefs.GetInt("MenuTapped") == 0)
		{
			Ad.SetActive(false);
			adcache.fetchInterstitialAd();
		}
		else if(PlayerPrefs.GetInt("MenuTapped") == 1)
		{
			// Walks the slots from the stored index, wrapping to 0, for at most one pass; the
			// first loaded slot is shown and the stored index moves past it. With 3 slots, stored
			// index 2 and slot 2 unloaded, slot 0 is shown and 1 is stored.
			do
			{
				try
				{
					if (AdCache.Instance.InterstitialAdLoaded[PlayerPrefs.GetInt("CurrentInterstitialAd")])
					{
						AdCache.Instance.SetCurrentInterstitial(PlayerPrefs.GetInt("CurrentInterstitialAd"));

                        StartCoroutine("loadVisuals", AdCache.Instance.FetchCurrentInterstitialImage());

						if (PlayerPrefs.GetInt("CurrentInterstitialAd") + 1 < AdCache.Instance.InterstitialAdLoaded.Length)
							PlayerPrefs.SetInt("CurrentInterstitialAd", PlayerPrefs.GetInt("CurrentInterstitialAd") + 1);
						else
							PlayerPrefs.SetInt("CurrentInterstitialAd", 0);
						break;
					}
					else
					{
						if (PlayerPrefs.GetInt("CurrentInterstitialAd") + 1 < AdCache.Instance.InterstitialAdLoaded.Length)
							PlayerPrefs.SetInt("CurrentInterstitialAd", PlayerPrefs.GetInt("CurrentInterstitialAd") + 1);
						else
							PlayerPrefs.SetInt("CurrentInterstitialAd", 0);
					}
					iteration++;
				}
				catch (System.Exception)
				{
					PlayerPrefs.SetInt("CurrentInterstitialAd", 0);
					iteration++;
				}
			} while (iteration < AdCache.Instance.InterstitialAdLoaded.Length);
		}
    }

    public IEnumerator loadVisuals(byte[] imagebytes)
    {
        Texture2D texture = new Texture2D(700, 700, TextureFormat.ARGB32, false);
		texture.filterMode = FilterMode.Bilinear;

		texture.LoadImage(imagebytes);

		AdImg.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		Ad.SetActive(true);

		yield return null;
	}

    public void OnClickAd()
	{
		Application.OpenURL(AdCache.Instance.FetchCurrentInterstitialTargetURL());

      WWWForm form = new WWWForm();
        form.AddField("bundle_id", Application.identifier);
        form.AddField("action", "ad_clicked");
        form.AddField("slug", AdCache.Instance.GetInterstitialAdSlug());
        form.AddField("platform", "android");

        var www = UnityEngine.Networking.UnityWebRequest.Post("https://more-games.example/more_games", form);
        www.SendWebRequest();
        OnClickCross();
	}

    public void OnClickCross()
    {
		Ad.SetActive(false);
	}
}
