/*
 * 3D model content read from XML; isShared picks GENERIC over SPECIFIC, and the asset field is
 * exposed as IAsset.
 */
using System.Xml.Serialization;
using UnityEngine;

public class VO_Model3D : VO_Content, IModel3D
{
	public VO_Model3D_Resource_Asset asset;

	[XmlIgnoreAttribute]
	public IAsset Asset
	{
		get { return asset; }
		// Assignments are ignored.
		set { }
	}

	public string uuid;
	public string UUID { get { return uuid; } }

	public bool isShared;
	public Model3DType ModelType
	{
		get
		{
			return isShared ? Model3DType.GENERIC : Model3DType.SPECIFIC;
		}
	}

	public bool IsPlanOrPoster
	{
		get
		{
			var result = false;
			// Case-insensitive exact match: "Poster" counts, "posters" does not.
			if (!string.IsNullOrEmpty(Name))
			{
				var lowerCaseName = Name.ToLower();
				if (lowerCaseName.Equals("poster") || lowerCaseName.Equals("plan"))
				{
					result = true;
				}
			}

			return result;
		}
	}
}
