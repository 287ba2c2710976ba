using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// The scenes of the build and the assets the code loads by path.
    /// </summary>
    public static class Scenes
    {
        public static void Register()
        {
            SceneManager.Register("Init", InitScene.Build);
            SceneManager.Register("Home", HomeScene.Build);
            SceneManager.Register("Home2", HomeScene.Build);
            for (int i = 0; i < InitScene.BallCount + 1; i++)
            {
                Make.Asset("BallMaterials/" + i, () => new Material());
            }
            ThemeScene.Register();
            Popups.Register();
        }
    }
}
