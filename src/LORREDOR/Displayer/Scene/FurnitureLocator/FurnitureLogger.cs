/*
 * Collects debug lines in one static list shared by all callers and writes the whole list to
 * DebugFurnitureLocator.txt under Application.dataPath when Dump runs. Nothing here clears the
 * list, so each dump repeats all earlier lines.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Displayer.Scene.FurnitureLocator
{
    public class FurnitureLogger
    {
        private static List<string> m_logs = new List<string>();

        /// <summary>
        /// Writes one line per furniture with a two-digit index and its root id, then the ids of
        /// its unshelved nodes after " [xx] ". Then, for each shelf, it writes the shelf's full
        /// transform path followed by its node ids.
        /// </summary>
        public void Dump(List<Furniture> furnitures)
        {
            Log("-- furnitures structure --");
            for (int i = 0; i < furnitures.Count; i++)
            {
                Furniture f = furnitures[i];
                Log("furniture [" + i.ToString("D2") + "] id=" + f.RootNode.m_id);

                LogNodes(" [xx] ", f.Nodes);

                for (int s = 0; s < f.Shelves.Count; s++)
                {
                    Shelf shelf = f.Shelves[s];
                    Log(" [" + s.ToString("D2") + "] " + FullName(shelf.Transform));
                    LogNodes("  Nodes ids=", shelf.Nodes);
                }
            }

            string file = Application.dataPath + "/DebugFurnitureLocator.txt";
            System.IO.File.WriteAllLines(file, m_logs.ToArray());
            Debug.Log("debug=" + file);
        }

        public static void Log(string text)
        {
            m_logs.Add(text);
        }

        /// <summary>
        /// Example: prefix "  Nodes ids=" with ids 4 and 7 gives "  Nodes ids=4,7,".
        /// </summary>
        public static void LogNodes(string prefix, List<Node> nodes)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                prefix += nodes[i].m_id + ",";
            }
            Log(prefix);
        }

        /// <summary>
        /// Builds the path from the scene root down, each name preceded by "/", e.g.
        /// "/Store/Bay/shelf".
        /// </summary>
        public static string FullName(Transform t)
        {
            if (t == null) return string.Empty;
            return FullName(t.parent) + "/" + t.name;
        }
    }
}
