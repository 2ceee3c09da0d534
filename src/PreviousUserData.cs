/// <summary>
/// A serializable record of a claimed flag, a rank and an updated flag.
/// </summary>
[System.Serializable]
public class PreviousUserData
{
    public bool Has_Claimed;
    public int rank;
    public bool isUpdated;
}
