/*
 * Wipes every stored preference, then reloads the first scene in the build list.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ResetAll : MonoBehaviour
{
    public void Reset()
    {
        MegaPrefs.DeleteAll();
        SceneManager.LoadScene(0);
    }
}
