using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds every level and the pack names, read once from Resources/Levels, and lasts across scenes.
/// </summary>
public class LevelCreator : MonoBehaviour
{
    public static LevelCreator instance = null;

    public List<Level> Levels = new List<Level>();
    public List<string> LevelPacks = new List<string>();

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("Levels").text, this);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }
}
