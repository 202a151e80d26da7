using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

/// <summary>Base of the 3D file exporters (ExportCOLLADA): collects the hierarchy to export,
/// the output file and the texture folder, and writes the textures beside the file.</summary>
public abstract class Asset3dExport
{
    protected List<ExportNode> _rootNodesToExport = new List<ExportNode>();
    protected string _textureFolder = "";
    protected bool _exportTextures = true;

    private HashSet<string> _materialNames = new HashSet<string>();
    private HashSet<string> _textureNames = new HashSet<string>();

    public string ExportFilename { get; protected set; } = "";

    /// <summary>Prepares the export of root and its children to exportPath/fileName (exportPath alone is the file when fileName is empty),
    /// textures going to textureFolder beside the file; DoExport() then writes it.</summary>
    public bool ExportHierarchy(Transform root, string exportPath, string fileName, string textureFolder, bool exportTextures)
    {
        if (root == null)
        {
            Logger.LogError("Asset3dExport: no hierarchy to export");
            return false;
        }

        // An empty fileName makes exportPath the whole file path.
        ExportFilename = string.IsNullOrEmpty(fileName) ? exportPath : Path.Combine(exportPath, fileName);
        if (string.IsNullOrEmpty(ExportFilename))
        {
            Logger.LogError("Asset3dExport: no file to export to");
            return false;
        }

        _textureFolder = textureFolder ?? "";
        _exportTextures = exportTextures;
        // Name sets are reset per export, so names are unique within one file only.
        _materialNames.Clear();
        _textureNames.Clear();

        // The output directory is created up front, and texture folders are resolved relative to
        // it.
        string directory = Path.GetDirectoryName(Path.GetFullPath(ExportFilename));
        Directory.CreateDirectory(directory);

        _rootNodesToExport.Clear();
        // Walks every child transform, including inactive ones.
        _rootNodesToExport.Add(CreateExportNode(root, null));
        return true;
    }

    public abstract bool DoExport();

    ExportNode CreateExportNode(Transform t, ExportNode parent)
    {
        var node = new ExportNode(t, parent);
        foreach (Transform child in t)
        {
            CreateExportNode(child, node);
        }
        return node;
    }

    protected string UniqueMaterialName(string name)
    {
        return UniqueName(name, _materialNames);
    }

    /// <summary>A file name (.png) for the texture, unique within this export.</summary>
    protected string UniqueTextureName(string name)
    {
        // A null or empty name becomes "texture"; the suffix goes before the extension, e.g.
        // "texture_1.png".
        return UniqueName(string.IsNullOrEmpty(name) ? "texture" : name, _textureNames) + ".png";
    }

    /// <summary>
    /// Appends _1, _2 … until unused: "wood", "wood_1", "wood_2".
    /// </summary>
    string UniqueName(string name, HashSet<string> used)
    {
        string unique = name;
        for (int i = 1; used.Contains(unique); i++)
        {
            unique = name + "_" + i;
        }
        used.Add(unique);
        return unique;
    }

    /// <summary>Writes the texture as PNG into the texture folder beside the export file.</summary>
    protected bool SavePNGTextureToDisk(Texture2D texture, string name)
    {
        if (!_exportTextures || texture == null)
        {
            return false;
        }

        try
        {
            // The texture folder is relative to the export file's directory.
            string folder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(ExportFilename)), _textureFolder);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, name), texture.EncodeToPNG());
            return true;
        }
        catch (Exception e)
        {
            // A failed texture is logged and skipped; the export itself continues.
            Logger.LogWarning("Could not save texture " + name + ": " + e.Message);
            return false;
        }
    }
}
