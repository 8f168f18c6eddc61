using UnityEngine;

/// <summary>
/// Base for the components on the GameController; singletons is looked up on first use, so
/// subclasses are free to declare their own Awake.
/// </summary>
public class Singleton : MonoBehaviour {
    private GameSingletons cachedSingletons;

    protected GameSingletons singletons {
        get {
            if (cachedSingletons == null) {
                cachedSingletons = GameSingletons.GetGameSingletonsInstance();
            }
            return cachedSingletons;
        }
    }
}
