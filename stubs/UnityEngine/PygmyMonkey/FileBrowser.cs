// Stand-in for the Unity engine: PygmyMonkey File Browser (a third-party Asset Store package, the save-file dialog).
// There is nobody to answer a dialog here: the save panel answers at once as if the user had accepted the proposed
// file, i.e. defaultName in directory (with the first extension added when the name has none); a directory that does
// not exist is replaced by the current directory, as a dialog opens on an existing folder.
using System;
using System.IO;

namespace PygmyMonkey.FileBrowser
{
    public static class FileBrowser
    {
        public static void SaveFilePanel(string title, string message, string directory, string defaultName, string[] extensions, string filterName, Action<bool, string> onDone)
        {
            string fileName = defaultName ?? "";
            if (!Path.HasExtension(fileName) && extensions != null && extensions.Length > 0)
            {
                fileName += "." + extensions[0];
            }
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                directory = Directory.GetCurrentDirectory();
            }
            string path = Path.Combine(directory, fileName);
            if (onDone != null)
            {
                onDone(false, path);
            }
        }
    }
}
