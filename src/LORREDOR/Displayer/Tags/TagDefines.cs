/*
 * Holds the tag names "Node" and "Canvas" as static strings.
 */
using UnityEngine.SceneManagement;


namespace LORREDOR.Displayer.Tags
{
    public class TagDefines
    {
        public TagDefines()
        {
        }

        public static string node = "Node";
        public static string canvas = "Canvas";
    }
}
