/*
 * Keeps one input handler alive across scene loads: the first instance becomes the singleton and
 * survives loads, and any later instance destroys its own object. Each frame it toggles music or
 * sound in the global options when the matching input button is pressed.
 */
using UnityEngine;

[SerializeAll]
public class PersistentInputManager : MonoBehaviour
{
    protected GameSingletons singletons;

    private static PersistentInputManager _singleton = null;

    private void Awake()
    {
        if (_singleton != null && this != _singleton)
        {
            Destroy(gameObject);
        }
        else
        {
            _singleton = this;
            DontDestroyOnLoad(gameObject);
            singletons = GameSingletons.GetGameSingletonsInstance();
        }
    }

    void Update()
    {
        // Input checking for music and sounds.
        if (Input.GetButtonDown("ToggleMusic"))
        {
            GlobalOptions.singleton.ToggleEnableMusic();
        }

        if (Input.GetButtonDown("ToggleSound"))
        {
            GlobalOptions.singleton.ToggleEnableSound();
        }
    }
}
