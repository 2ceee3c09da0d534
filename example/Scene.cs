// The engine's part of the game: the scene's objects that the scripts expect, with the fields a scene would set.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every object made through Add is recorded as a root, so Dispose can destroy it along with its
/// children.
/// </summary>
public class Scene : IDisposable
{
    readonly List<GameObject> roots = new List<GameObject>();
    public readonly ServerManager server;
    public readonly MainMenu menu;
    public readonly TimeCounter timer;
    public readonly LBManager board;
    public readonly AdCache adCache;
    InterstitialContainer interstitial;

    public Scene(int rows = 10)
    {
        // The ServerManager is made first, so its GameID exists when it is copied into
        // Application.identifier.
        server = Add<ServerManager>("ServerManager", s => s.pME = new PreviousUserData());
        Application.identifier = server.GameID;
        menu = Add<MainMenu>("MainMenu", m =>
        {
            m.Inform = Child(m.gameObject, "Inform").AddComponent<Text>();
            m.OK = Child(m.gameObject, "OK");
            // Hidden at first, so that ClaimCoins turning it on can be seen.
            m.OK.SetActive(false);
        });
        timer = Add<TimeCounter>("TimeCounter");
        adCache = Add<AdCache>("AdCache");
        // Left inactive, so the leaderboard does not wake until OpenLeaderboard.
        board = Add<LBManager>("Leaderboard", b =>
        {
            b.lbUsersPerPage = rows;
            b.lbUser = new GameObject[rows];
            // Rows carry their rank text from the start: the row at index 0 reads "1".
            for (int i = 0; i < rows; i++) b.lbUser[i] = Row(b.gameObject, "Row", (i + 1).ToString());
            b.lbUserMe = Row(b.gameObject, "Me", "");
            // The cast holds because every GameObject here gets a RectTransform as its transform.
            b.scrollerRect = (RectTransform)Child(b.gameObject, "Content").transform;
        }, false);
    }

    // Signs the player in on the Social stand-in.
    public static void SignIn(string id, string userName, byte[] png)
    {
        Social.localUser.id = id;
        Social.localUser.userName = userName;
        Social.localUser.image = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        Social.localUser.image.LoadImage(png);
    }

    public void OpenLeaderboard()
    {
        // SetActive does nothing when the state is unchanged, so switching off first makes every
        // call run OnEnable again (Awake only the first time).
        board.gameObject.SetActive(false);
        board.gameObject.SetActive(true);
    }

    /// <summary>
    /// Each call adds a new root with its own container, whose fields are set before it wakes.
    /// </summary>
    public AdContainer IconAd() => Add<AdContainer>("AdContainer", a => a.AdImg = AdImage(a.Ad = Child(a.gameObject, "Ad")));

    // Entering the main menu: a new interstitial container wakes with MenuTapped as the last screen left it.
    public InterstitialContainer EnterMenu(int menuTapped)
    {
        // Destroying the last container keeps only one alive, and the frame loop drops coroutines
        // whose owner is destroyed.
        if (interstitial) UnityEngine.Object.DestroyImmediate(interstitial.gameObject);
        // Set before Add, because the new container wakes during Add and reads the pref then.
        PlayerPrefs.SetInt("MenuTapped", menuTapped);
        return interstitial = Add<InterstitialContainer>("InterstitialContainer", i =>
        {
            i.AdImg = AdImage(i.Ad = Child(i.gameObject, "Ad"));
            i.adcache = adCache;
        });
    }

    public WeaponTest WeaponTest() => Add<WeaponTest>("WeaponTest");

    // A leaderboard row as shown: rank, name, score and the avatar's size.
    public static string[] Read(GameObject row)
    {
        // Children follow the order Row adds them in: 0 is Rank and 3 is Score; both are read
        // through their "No." child, while Username holds its text directly.
        var t = row.transform;
        return new[] { Text(t.GetChild(0)), Text(t.Find("Username")), Text(t.GetChild(3)), Size(t.Find("Avatar").GetComponent<Image>()) };
    }

    public static string Size(Image image) => image.sprite == null ? "none" : image.sprite.texture.width + "x" + image.sprite.texture.height;

    /// <summary>
    /// Uses the "No." child when there is one, otherwise the transform's own Text.
    /// </summary>
    static string Text(Transform t) => (t.Find("No.") ?? t).GetComponent<Text>().text;

    public void Dispose()
    {
        // Objects already destroyed, such as an interstitial that EnterMenu replaced, are skipped.
        foreach (var root in roots) if (root) UnityEngine.Object.DestroyImmediate(root);
    }

    /// <summary>
    /// The object stays inactive while the component is added and set runs, so Awake and OnEnable
    /// already see the fields; with active false it does not wake at all.
    /// </summary>
    T Add<T>(string name, Action<T> set = null, bool active = true) where T : MonoBehaviour, new()
    {
        var go = new GameObject(name);
        roots.Add(go);
        go.SetActive(false);
        var behaviour = go.AddComponent<T>();
        set?.Invoke(behaviour);
        go.SetActive(active);
        return behaviour;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        // Children are not roots; they are destroyed with their parent.
        go.transform.SetParent(parent.transform);
        return go;
    }

    // An ad's panel is hidden until an ad is shown in its image.
    static Image AdImage(GameObject ad)
    {
        ad.SetActive(false);
        // The Image sits under the Ad panel, so Size reads the sprite the container puts there.
        return Child(ad, "AdImg").AddComponent<Image>();
    }

    static GameObject Row(GameObject parent, string name, string rank)
    {
        var row = Child(parent, name);
        // The own row gets an empty rank text.
        Child(Child(row, "Rank"), "No.").AddComponent<Text>().text = rank;
        Child(row, "Username").AddComponent<Text>();
        Child(row, "Avatar").AddComponent<Image>();
        Child(Child(row, "Score"), "No.").AddComponent<Text>();
        return row;
    }
}
