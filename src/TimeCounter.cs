/*
 * Counts down the seconds held in TimeLeft. Awake keeps only the first counter that wakes and
 * marks it to survive scene loads. Init sets the seconds and can restart the CountDown coroutine,
 * which takes one off each second.
 */
using System.Collections;
using UnityEngine;

public class TimeCounter : MonoBehaviour
{
    // Seconds left
    public float TimeLeft;

    // Singleton
    private static TimeCounter instance;

    public static TimeCounter Instance { get { return instance; } }

    void Awake()
    {
        //If a Time Counter already exists and you find
        //another reference destroy it!
        if (instance)
        {
            DestroyImmediate(this.gameObject);
            return;
        }

        DontDestroyOnLoad(this.gameObject);
        instance = this;
    }

    public void Init(int days, int hours, int minutes, float seconds, bool countDown)
    {
        // Example: Init(1, 2, 3, 4.5f, …) gives ((1·24+2)·60+3)·60+4.5 = 93784.5; days, hours and
        // minutes are multiplied as ints before the float is added.
        TimeLeft = ((days * 24 + hours) * 60 + minutes) * 60 + seconds;

        // Stopping first means a second Init never leaves two countdowns subtracting at once.
        StopCoroutine("CountDown");
        if (countDown)
        {
            StartCoroutine("CountDown");
        }
    }

    IEnumerator CountDown()
    {
        while (TimeLeft > 0)
        {
            yield return new WaitForSeconds(1f);
            TimeLeft--;
        }

        // A fractional start such as 4.5 would end at -0.5, so the end value is pinned to zero.
        TimeLeft = 0;
    }
}
