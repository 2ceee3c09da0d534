/*
 * Goes back to MainMenu, with MenuTapped reset so interstitials are fetched again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class WeaponTest : MonoBehaviour
{
	public void OnClickGoBack()
	{
		PlayerPrefs.SetInt("MenuTapped", 0);
		PlayerPrefs.SetInt("DemoTapped", 1);
		SceneManager.LoadScene("MainMenu");
	}
}
