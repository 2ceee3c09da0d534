// The start: plays one player's session through the jobs, printing after each step what the scene shows.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

// All four arguments are needed; the score is parsed only inside its step, so a non-number is
// printed as a FormatException instead of stopping the run.
if (args.Length < 4)
{
    Console.WriteLine("usage: example <playerId> <name> <score> <avatar.png>");
    return 1;
}
string id = args[0], name = args[1];
// Disposing at the end destroys every object the scene created.
using var scene = new Scene();
// The player must be signed in before the steps, since the avatar upload reads
// Social.localUser.image; a file that is not a PNG leaves that image at 1x1.
Scene.SignIn(id, name, File.ReadAllBytes(args[3]));
var server = scene.server;
var menu = scene.menu;

Step("Log in", () => server.LogIn(id, name));
Show(() => $"ServerLoggedIn {server.ServerLoggedIn}; reward claimed {server.pME.Has_Claimed}, rank {server.pME.rank}, updated {server.pME.isUpdated}");
Step("Post the score " + args[2], () => server.UpdateScore(id, int.Parse(args[2])));
Step("Upload the avatar", () => server.UploadAvatar(id, Social.localUser.image));
Step("Request the server's time", server.RequestServerTime);
Show(() => "Time left this week: " + TimeSpan.FromSeconds(scene.timer.TimeLeft));
// Frames keep running for the full 1.5 seconds even when only timers wait, so a one-second
// WaitForSeconds, like the one in TimeCounter's countdown, can end once.
Engine.Run(1.5, false);
Show(() => "A second later: " + TimeSpan.FromSeconds(scene.timer.TimeLeft));
Step("Open the leaderboard", scene.OpenLeaderboard);
// Only rows the leaderboard activated are printed, one line each.
foreach (var row in scene.board.lbUser.Where(r => r.activeSelf)) Show(() => string.Join(" | ", Scene.Read(row)));
Show(() => "Own row: " + (scene.board.lbUserMe.activeSelf ? string.Join(" | ", Scene.Read(scene.board.lbUserMe)) : "hidden"));
Step("Claim the reward", server.ClaimReward);
// Inform holds two lines; the newline is flattened to keep the printout on one line.
Show(() => menu.Inform.text.Replace("\n", " ") + " | OK shown " + menu.OK.activeSelf + " | coins " + PlayerPrefs.GetInt("Coins"));

AdContainer icon = null;
// Assigned inside the step so the later steps can tap the same container.
Step("Show the icon ad", () => icon = scene.IconAd());
Show(() => $"Icon ad {scene.adCache.GetAdIconSlug()}, image {Scene.Size(icon.AdImg)}, shown {icon.Ad.activeSelf}");
Step("Tap the icon ad", icon.OnClickAd);
Show(() => "Icon ad shown " + icon.Ad.activeSelf);
// The tests expect every interstitial to be cached after an entry with MenuTapped 0.
Step("Enter the menu with MenuTapped 0", () => scene.EnterMenu(0));
Show(() => $"Interstitials cached: {scene.adCache.InterstitialAdLoaded.Count(loaded => loaded)} of {scene.adCache.InterstitialAdLoaded.Length}");
InterstitialContainer interstitial = null;
// Each entry builds a fresh container and destroys the previous one, so the two passes show two
// interstitials in turn.
for (int i = 0; i < 2; i++)
{
    Step("Enter the menu with MenuTapped 1", () => interstitial = scene.EnterMenu(1));
    Show(() => $"Interstitial {scene.adCache.GetInterstitialAdSlug()}, image {Scene.Size(interstitial.AdImg)}, shown {interstitial.Ad.activeSelf}");
}
// Taps the container from the loop's second pass.
Step("Tap the interstitial", interstitial.OnClickAd);
Show(() => "Interstitial shown " + interstitial.Ad.activeSelf);
Step("Enter the menu with MenuTapped 1", () => interstitial = scene.EnterMenu(1));
Show(() => $"Interstitial {scene.adCache.GetInterstitialAdSlug()} shown {interstitial.Ad.activeSelf}");
Step("Close it", interstitial.OnClickCross);
Show(() => "Interstitial shown " + interstitial.Ad.activeSelf);

// A new WeaponTest object is made for the tap; the Show after it reads the prefs and the scene
// name it leaves behind.
Step("Back from the weapon test", () => scene.WeaponTest().OnClickGoBack());
Show(() => $"MenuTapped {PlayerPrefs.GetInt("MenuTapped")}, DemoTapped {PlayerPrefs.GetInt("DemoTapped")}, scene asked for {SceneManager.loadedScene}");
return 0;

// A tap or call as the engine makes it: what it throws is logged.
static void Step(string what, Action action)
{
    Console.WriteLine("== " + what);
    // Only exceptions thrown while the action runs are caught here; the coroutines it starts log
    // their own exceptions.
    try { action(); }
    catch (Exception e) { Console.WriteLine(e.GetType().Name + ": " + e.Message); }
    // Runs frames until nothing but timers waits, or at most 10 seconds, so requests started by
    // the step have finished before the next Show reads them.
    Engine.Run(10);
}

static void Show(Func<string> line)
{
    // Any exception while building the line, such as a container that was never made, is printed
    // as a placeholder.
    try { Console.WriteLine("   " + line()); }
    catch (Exception) { Console.WriteLine("   nothing to show"); }
}
