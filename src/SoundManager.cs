using UnityEngine;

/// <summary>
/// Plays the game's sounds by clip name through the AudioSource beside it, and lasts across scenes.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public static SoundManager instance = null;

    public AudioClip[] Clips;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    public void PlaySound(string _name)
    {
        AudioClip clip = System.Array.Find(Clips, x => x.name == _name);
        if (clip != null)
            GetComponent<AudioSource>().PlayOneShot(clip);
    }
}
