/*
 * Opens the inspector-set url through Unity when OpenURL is invoked.
 */
using UnityEngine;

public class Hyperlink : MonoBehaviour
{
    [SerializeField]
    private string url = null;

    public void OpenURL()
    {
        Application.OpenURL(url);
    }
}
