/*
 * Shows the cached ad icon in a popup, starting the icon download in AdCache when nothing is
 * cached yet, and reports a click to the ad server before hiding.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class AdContainer : MonoBehaviour
{
    public Image AdImg;
    private JSONNode responseData;
    public GameObject Ad;
    private AdCache adcache;

	void Awake()
	{
        adcache = FindObjectOfType<AdCache>();
		// The popup stays hidden until an image exists; cached bytes are shown right away,
		// otherwise AdCache calls ShowAdIcon after its download.
		Ad.SetActive(false);

		if (adcache.IconAdLoaded)
			StartCoroutine("loadVisuals", adcache.FetchAdIconImage());
		else
			StartCoroutine(adcache.FetchAdIcon());
	}

	public void ShowAdIcon()
    {
        StartCoroutine("loadVisuals", adcache.FetchAdIconImage());
    }

	public IEnumerator loadVisuals(byte[] imagebytes)
	{
		Texture2D texture = new Texture2D(150, 150, TextureFormat.ARGB32, false);
		texture.filterMode = FilterMode.Bilinear;

		// LoadImage resizes the texture to the decoded image, so 150 by 150 is only a starting
		// size.
		texture.LoadImage(imagebytes);

		AdImg.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		Ad.SetActive(true);

		yield return null;
	}

	public void OnClickAd()
    {
		Application.OpenURL(AdCache.Instance.FetchAdIconTargetURL());

        WWWForm form = new WWWForm();
        form.AddField("bundle_id", Application.identifier);
        form.AddField("action", "ad_clicked");
        form.AddField("slug", AdCache.Instance.GetAdIconSlug());
        form.AddField("platform", "android");

        // The click report is sent without waiting for a reply.
        var www = UnityEngine.Networking.UnityWebRequest.Post("https://more-games.example/more_games", form);
        www.SendWebRequest();

        OnClickCross();

	}

    public void OnClickCross()
    {
        Ad.SetActive(false);
    }
}
