using UnityEngine;

public class MainMenuManager : MonoBehaviour
{
    private const string StoreURL = "market://details?id=YOUR_PACKAGE_NAME"; // Android store page

    /// <summary>
    /// Opens the game's store page, where the player can rate it.
    /// </summary>
    public static void Rate()
    {
        Application.OpenURL(StoreURL);
    }
}
