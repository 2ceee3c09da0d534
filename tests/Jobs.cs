/*
 * Each test builds a five-row Scene, points both service host names at the local server through
 * UNITY_HOSTS, and gives the ServerManager and leaderboard a fresh GameID, so every test starts in
 * an empty game. Calls that start web requests are followed by Engine.Run(10), which returns once
 * nothing but timers waits, so the asserts read finished results. Tests run one at a time because
 * PlayerPrefs, Social.localUser, Server.Clicks and the host setting are shared by the whole
 * process. Dispose destroys the scene's objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One short test a job, through the scene of the start, against the stand-in server started here on a free port.
public class Jobs : IDisposable
{
    /// <summary>
    /// Static, so the server starts once for all tests, on whatever port was free.
    /// </summary>
    static readonly string url = Server.Start("http://127.0.0.1:0").Urls.First();
    readonly Scene scene = new Scene(5);
    readonly ServerManager server;

    public Jobs()
    {
        Hosts(url);
        server = scene.server;
        // The server keeps players per gameId, so a new Guid means no player from another test is
        // ranked here.
        server.GameID = scene.board.GameID = "test." + Guid.NewGuid();
    }

    public void Dispose() => scene.Dispose();

    /// <summary>
    /// Both host names go to the same address; a test can repoint them to make requests fail.
    /// </summary>
    static void Hosts(string address) =>
        Environment.SetEnvironmentVariable("UNITY_HOSTS", "game-services.example=" + address + ",more-games.example=" + address);

    static void SignIn(string id, string name) => Scene.SignIn(id, name, File.ReadAllBytes("avatar.png"));

    void LogIn(string id, string name)
    {
        SignIn(id, name);
        server.LogIn(id, name);
        // Logging in starts a request, so frames must run before the result can be read.
        Engine.Run(10);
    }

    // The server's count of taps on an ad, once it reaches the one expected or five seconds have passed.
    static int Clicks(string slug, int expected = 0)
    {
        int Count() { lock (Server.Clicks) return Server.Clicks.GetValueOrDefault(slug); }
        // The tap's report reaches the server on its own time, so the count is polled for up to
        // five seconds instead of read once.
        for (var end = DateTime.Now.AddSeconds(5); Count() < expected && DateTime.Now < end;) Thread.Sleep(10);
        return Count();
    }

    [Fact]
    public void BackFromTheWeaponTestAsksForTheMainMenu()
    {
        // Preset to 1 so that the assert on 0 shows OnClickGoBack reset it.
        PlayerPrefs.SetInt("MenuTapped", 1);
        scene.WeaponTest().OnClickGoBack();

        Assert.Equal(0, PlayerPrefs.GetInt("MenuTapped"));
        Assert.Equal(1, PlayerPrefs.GetInt("DemoTapped"));
        Assert.Equal("MainMenu", SceneManager.loadedScene);
    }

    [Fact]
    public void LogInChecksTheReward()
    {
        SignIn("lee", "Lee");
        // lee has not logged in, so this game has no such player and pME is expected to stay not
        // updated.
        server.CheckReward();
        Engine.Run(10);

        Assert.False(server.pME.isUpdated);

        LogIn("lee", "Lee");

        Assert.True(server.ServerLoggedIn);
        Assert.True(server.pME.isUpdated);
        Assert.False(server.pME.Has_Claimed);
        // lee is the only player of this game, so the rank is 1 plus no higher scores.
        Assert.Equal(1, server.pME.rank);
    }

    [Fact]
    public void LeaderboardShowsBestFirstAndOwnRowOnlyWhenLoggedIn()
    {
        // Ann logs in last, so she is the signed-in player whose own row is checked; her rank 3 is
        // 1 plus the two higher scores of Bob and Cid.
        foreach (var (id, name, score) in new[] { ("bob", "Bob", 90), ("cid", "Cid", 65), ("ann", "Ann", 40) })
        {
            LogIn(id, name);
            server.UpdateScore(id, score);
            Engine.Run(10);
        }
        scene.OpenLeaderboard();
        Engine.Run(10);

        Assert.Equal(new[] { "1 Bob 90", "2 Cid 65", "3 Ann 40" },
            scene.board.lbUser.Where(row => row.activeSelf).Select(row => string.Join(" ", Scene.Read(row).Take(3))));
        Assert.Equal(new[] { "3", "Ann", "40", "64x64" }, Scene.Read(scene.board.lbUserMe));
        Assert.True(scene.board.lbUserMe.activeSelf);

        // An empty id is refused at login, so the own row is expected to hide while the three top
        // rows stay.
        LogIn("", "Nobody");
        scene.OpenLeaderboard();
        Engine.Run(10);

        Assert.False(server.ServerLoggedIn);
        Assert.False(scene.board.lbUserMe.activeSelf);
        Assert.Equal(3, scene.board.lbUser.Count(row => row.activeSelf));
    }

    [Fact]
    public void UploadedAvatarShowsInThePlayersRow()
    {
        LogIn("pia", "Pia");
        server.UploadAvatar("pia", Social.localUser.image);
        Engine.Run(10);
        scene.OpenLeaderboard();
        Engine.Run(10);

        // Pia is the game's only player, so her row is the first.
        Assert.Equal("64x64", Scene.Read(scene.board.lbUser[0])[3]);
    }

    [Fact]
    public void TimeCounterCountsDownFromTheServersTime()
    {
        server.RequestServerTime();
        Engine.Run(10);
        var left = scene.timer.TimeLeft;
        // Running for 1.5 seconds regardless of idleness lets exactly one one-second wait end, so
        // TimeLeft drops by exactly one.
        Engine.Run(1.5, false);

        // The server answers with the time until the next Monday at midnight UTC: on a Wednesday
        // (DayOfWeek 3) that is 7 − (3+6)%7 = 5 days ahead of today's date; on a Monday it is a
        // full 7 days.
        Assert.InRange(left, 1, 7 * 24 * 3600);
        Assert.Equal(left - 1, scene.timer.TimeLeft);
    }

    [Fact]
    public void RewardIsGivenOnceAndSorryWhenTheServerCannotBeReached()
    {
        // cy is not yet a player of this game, so the claim is expected to end in the Sorry!
        // message.
        SignIn("cy", "Cy");
        server.ClaimReward();
        Engine.Run(10);

        Assert.StartsWith("Sorry!", scene.menu.Inform.text);

        LogIn("cy", "Cy");
        // Coins are read after login because PlayerPrefs keep values left by earlier tests.
        var coins = PlayerPrefs.GetInt("Coins");
        server.ClaimReward();
        Engine.Run(10);

        Assert.Equal(coins + scene.menu.RewardCoins, PlayerPrefs.GetInt("Coins"));
        Assert.StartsWith("Congratulations!", scene.menu.Inform.text);
        Assert.True(scene.menu.OK.activeSelf);

        // The server has already marked cy as claimed, so this claim is refused and the coins stay
        // the same.
        server.CheckReward();
        server.ClaimReward();
        Engine.Run(10);

        Assert.True(server.pME.Has_Claimed);
        Assert.Equal(coins + scene.menu.RewardCoins, PlayerPrefs.GetInt("Coins"));
        Assert.StartsWith("Reward not given!", scene.menu.Inform.text);

        // Opening and then stopping a listener yields a port with nothing listening, so the next
        // request fails to connect.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        closed.Stop();
        Hosts("http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port);
        server.ClaimReward();
        Engine.Run(10);

        Assert.StartsWith("Sorry!", scene.menu.Inform.text);
    }

    [Fact]
    public void IconAdShowsOpensItsLinkAndReportsTheTap()
    {
        // The slug shown is picked by the game, so the expected size and link are looked up by
        // slug.
        var icons = new Dictionary<string, (string size, string link)>
        {
            ["tank-rush"] = ("128x128", "market://details?id=com.example.tankrush"),
            ["sky-pilot"] = ("96x96", "market://details?id=com.example.skypilot"),
        };
        var icon = scene.IconAd();
        Engine.Run(10);
        var slug = scene.adCache.GetAdIconSlug();
        // Taken before the tap because Server.Clicks is static and may hold taps from other tests.
        var clicks = Clicks(slug);

        Assert.True(icon.Ad.activeSelf);
        Assert.Equal(icons[slug].size, Scene.Size(icon.AdImg));

        icon.OnClickAd();

        Assert.Equal(icons[slug].link, Application.openedURL);
        Assert.False(icon.Ad.activeSelf);
        Assert.Equal(clicks + 1, Clicks(slug, clicks + 1));
    }

    [Fact]
    public void InterstitialsAreCachedAndShownInTurn()
    {
        // Resetting the index makes the turn start at the first interstitial whatever earlier
        // tests left.
        PlayerPrefs.SetInt("CurrentInterstitialAd", 0);
        scene.EnterMenu(0);
        Engine.Run(10);

        Assert.Equal(new[] { true, true, true }, scene.adCache.InterstitialAdLoaded);

        var shown = new List<string>();
        InterstitialContainer interstitial = null;
        for (int i = 0; i < 4; i++)
        {
            interstitial = scene.EnterMenu(1);
            Engine.Run(10);
            shown.Add(scene.adCache.GetInterstitialAdSlug() + " " + Scene.Size(interstitial.AdImg) + " " + interstitial.Ad.activeSelf);
        }
        // The fourth entry showed tank-rush, so that is the ad being tapped.
        var clicks = Clicks("tank-rush");
        interstitial.OnClickAd();

        // Four entries show the three interstitials in turn and then wrap back to the first.
        Assert.Equal(new[] { "tank-rush 480x800 True", "sky-pilot 600x900 True", "zombie-road 720x1280 True", "tank-rush 480x800 True" }, shown);
        Assert.Equal("market://details?id=com.example.tankrush", Application.openedURL);
        Assert.False(interstitial.Ad.activeSelf);
        Assert.Equal(clicks + 1, Clicks("tank-rush", clicks + 1));
    }
}
