/*
 * Identifies a 3D model by a required id and a type, with an asset that can be set later. UUID
 * simply returns Id.
 */
using System;
using JetBrains.Annotations;
using Newtonsoft.Json;

/// <summary>
/// The class opts in without tagging any member, so JSON serialization writes none of these
/// properties.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class Model3D : IModel3D
{
  public string Id { get; private set; }
  public string Name { get; private set; }
  public IAsset Asset { get; set; }
  public string UUID => Id;
  public Model3DType ModelType { get; private set; }

  [UsedImplicitly]
  public bool IsPlanOrPoster { get; }

  public Model3D(string id, Model3DType type)
  {
    if (string.IsNullOrEmpty(id))
      throw new ArgumentNullException("id");

    Id = id;
    ModelType = type;
  }
}
