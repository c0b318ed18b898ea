// Stand-in for the engine (not the engine): Core. Only what the game calls.
namespace UnityEngine.SceneManagement
{
    // The game only imports this namespace; the one scene is built by the player (see EngineHost).
    public static class SceneManager { }
}
