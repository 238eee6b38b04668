using UnityEngine;

/// <summary>
/// Shows one of the scene's dialogs by its name and hides the others.
/// </summary>
public class GenericDialogSystem : MonoBehaviour
{
    public static GenericDialogSystem instance = null;

    public GameObject[] Dialogs;

    void Awake()
    {
        instance = this;
    }

    public void ShowDialog(string _name)
    {
        foreach (GameObject dialog in Dialogs)
            dialog.SetActive(dialog.name == _name);
    }
}
