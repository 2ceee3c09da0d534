/*
 * Shows the outcome of a weekly reward claim. A granted claim adds RewardCoins to the Coins pref
 * and congratulates the player, a refused claim says the reward was already taken, and either way
 * the OK object is shown. Awake makes the most recently awakened menu the Instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    public Text Inform;
    public GameObject OK;

    // Coins given by the week's reward
    public int RewardCoins = 1000;

    // Singleton
    private static MainMenu instance;

    public static MainMenu Instance { get { return instance; } }

    void Awake()
    {
        instance = this;
    }

    public void ClaimCoins(bool claimed)
    {
        if (claimed)
        {
            // A player with no Coins pref yet reads 0, so the first reward leaves exactly
            // RewardCoins, 1000 by default.
            PlayerPrefs.SetInt("Coins", PlayerPrefs.GetInt("Coins") + RewardCoins);
            Inform.text = "Congratulations!\nYou got " + RewardCoins + " coins as this week's reward!";
        }
        else
        {
            Inform.text = "Reward not given!\nThis week's reward has been claimed already.";
        }

        OK.SetActive(true);
    }
}
