using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Script of the loader scene: loads the level the previous scene left in CTSGlobals.NextLevelName.
/// </summary>
public class LevelLoader : MonoBehaviour
{
    void Start()
    {
        SceneManager.LoadScene(CTSGlobals.NextLevelName);
    }
}
