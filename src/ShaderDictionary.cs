/*
 * Holds a serializable list of material-name to shader-name pairs and searches it linearly;
 * lookups compare material names exactly and stop at the first match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ShaderDictionary
{

	[Serializable]
	public class Entry
	{
		public string materialName;
		public string shaderName;

		public Entry(string matName, string shader)
		{
            materialName = matName;
            shaderName = shader;
		}
	}

	public List<ShaderDictionary.Entry> dictionary = new List<ShaderDictionary.Entry>();

	/// <summary>
	/// Matches on materialName only, so an entry with a different shaderName still counts as
	/// contained.
	/// </summary>
	public bool Contains(Entry entry)
	{
		foreach(var item in dictionary)
		{
			if(item.materialName.Equals(entry.materialName))
				return true;
		}

		return false;
	}

	/// <summary>
	/// Returns null when no entry has this material name.
	/// </summary>
	internal string GetShader(string matName)
	{

		foreach(var item in dictionary)
		{
			if(item.materialName.Equals(matName))
				return item.shaderName;
        }

		return null;
	}
}
