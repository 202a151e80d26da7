// Stand-in for the Unity engine: UnityEngine.SceneManagement (one scene, built by the start program; Scene and GetActiveScene).
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name => "Main";
        public bool isLoaded => true;
        public GameObject[] GetRootGameObjects() => Host.SceneObjects().ToArray();
    }

    public class SceneManager
    {
        public static Scene GetActiveScene() => new Scene();
    }
}
