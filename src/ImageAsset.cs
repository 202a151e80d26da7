/*
 * An immutable image reference, built only through its constructor, which rejects a null or empty
 * id or URL.
 */
using System;
using JetBrains.Annotations;

/// <summary>
/// Class ImageAsset. holds informations to get the right image
/// </summary>
public class ImageAsset : IImageAsset
{
  [UsedImplicitly]
  public string Id { get; }

  public string LodefURL { get; }
  public string HidefURL { get; }

  public ImageAsset(string id, string lodefURL, string hidefURL)
  {
    if (string.IsNullOrEmpty(id))
      throw new ArgumentNullException("id");
    if (string.IsNullOrEmpty(lodefURL))
      throw new ArgumentNullException("lodefURL");
    if (string.IsNullOrEmpty(hidefURL))
      throw new ArgumentNullException("hidefURL");

    Id = id;
    // Only the URLs are trimmed, so a whitespace-only URL passes the checks above and is stored as
    // an empty string.
    LodefURL = lodefURL.Trim();
    HidefURL = hidefURL.Trim();
  }
}
