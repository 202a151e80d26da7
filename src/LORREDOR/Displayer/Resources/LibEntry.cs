/*
 * Each LibEntry ties a catalog item to its visual representation and counts the scene references
 * to it, while a static Library maps ids to entries. CreateVisualRepresentation starts
 * VisualRepresentationCreator, whose callback stores the source, sets the catalog size and
 * notifies the caller. Instantiate can only produce copies once that source exists. When
 * RemoveReference brings the count to zero, the entry removes itself from Library, releases its
 * textures through AssetManager and destroys the source.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace LORREDOR.Displayer.Resources
{
    [Serializable]
    public class LibEntry
    {
        /// <summary>
        /// Shared by all entries: creations that have started but not yet called back. It is used
        /// only in log messages.
        /// </summary>
        private static int LIB_ENTRIES_WAITING_FOR_VISUAL_REPRESENTATION_COUNT = 0;

        /// <summary>
        /// RemoveReference removes by CatalogItem.Id, so entries are expected to be keyed by their
        /// catalog id.
        /// </summary>
        public static Dictionary<string, LibEntry> Library { get; private set; } = new Dictionary<string, LibEntry>();

        /// <summary>
        /// Counts every reference, including ones whose transform was already deleted, while
        /// NonDeletedReferences tracks only live transforms.
        /// </summary>
        private int _referenceCount;
        private Action<LibEntry> _onLibEntryReady;
        private readonly AssetManager _assetManager;

        public IVisualRepresentation VisualRepresentationSource { get; private set; }
        [field: SerializeReference]
        public ICatalogItem CatalogItem { get; private set; }
        public List<Transform> NonDeletedReferences { get; } = new List<Transform>();

        public LibEntry(ICatalogItem catalogItem)
        {
            // A null catalog item throws at once, with the parameter name as the message.
            CatalogItem = catalogItem ?? throw new NullReferenceException(nameof(catalogItem));
            VisualRepresentationSource = null;
            _referenceCount = 0;
            _onLibEntryReady = null;
            _assetManager = AssetManager.GetInstance();
        }
        
        public bool HasVisualRepresentation => VisualRepresentationSource != null;

 
        /// <summary>
        /// A null id returns null without a lookup, because Dictionary throws on null keys; unknown
        /// ids also return null.
        /// </summary>
        public static LibEntry GetLibEntry(string libEntryId)
        {
            LibEntry libEntry = null;
            if (libEntryId != null)
                Library.TryGetValue(libEntryId, out libEntry);
            return libEntry;
        }


        /// <summary>
        /// Collects the ids of disabled entries and sums their live references. For example, two
        /// disabled entries with 3 and 0 live transforms give two ids and a count of 3.
        /// </summary>
        public static (List<string> deactivatedInstancesIds, int referencedSpotCount) GetDeactivatedItemsExternalIdsAndCount()
        {
            var deactivatedItemsExternalIds = new List<string>();
            int referencedSpotCount = 0;

            foreach (KeyValuePair<string, LibEntry> item in Library)
            {
                if (!item.Value.CatalogItem.IsEnabled)
                {
                    deactivatedItemsExternalIds.Add(item.Key);
                    referencedSpotCount += item.Value.NonDeletedReferences.Count;
                }
            }
            return (deactivatedItemsExternalIds, referencedSpotCount);
        }

        /// <summary>
        /// Works like the disabled query above, but selects archived entries.
        /// </summary>
        public static (List<string> archivedItemsExternalIds, int referencedSpotCount) GetArchivedItemsExternalIdsAndCount()
        {
            var archivedsItemsExternalIds = new List<string>();
            int referencedSpotCount = 0;

            foreach (KeyValuePair<string, LibEntry> item in Library)
            {
                if (item.Value.CatalogItem.IsArchived)
                {
                    archivedsItemsExternalIds.Add(item.Key);
                    referencedSpotCount += item.Value.NonDeletedReferences.Count;
                }
            }
            return (archivedsItemsExternalIds, referencedSpotCount);
        }

        /// <summary>
        /// Each call builds a new VisualRepresentation from the shared source. It returns null when
        /// creation has not finished or the constructor throws.
        /// </summary>
        public IVisualRepresentation Instantiate()
        {
            if (VisualRepresentationSource == null)
            {
                Logger.LogError($"Unable to instantiate lib entry : {CatalogItem.Id} because VisualRepresentationSource is undefined\n");
                return null;
            }

            try
            {
                return new VisualRepresentation(VisualRepresentationSource);
            }
            catch (Exception ex)
            {
                Logger.LogError("Can't instantiate a visual representation.\n" + ex);
            }
            return null;
        }

        public void AddReference(Transform refTransform)
        {
            _referenceCount += 1;
            NonDeletedReferences.Add(refTransform);
        }

        /// <summary>
        /// The total count always drops, but the transform leaves NonDeletedReferences only when
        /// the caller says it still exists. At zero, the entry is unregistered, its textures are
        /// released and its visual source is destroyed.
        /// </summary>
        public void RemoveReference(Transform refTransform, bool isAlreadyDeleted)
        {
            _referenceCount -= 1;
            if (!isAlreadyDeleted)
            {
                NonDeletedReferences.Remove(refTransform);
            }

            if (_referenceCount == 0)
            {
                Logger.Log($"No more references on lib entry : {CatalogItem.Id}. Destroying all resources!\n");
                // After this, GetLibEntry no longer finds the entry.
                Library.Remove(CatalogItem.Id);

                RemoveReferenceToAllFacingTextures();
                DestroyVisualRepresentationSource();
            }
        }
        /// <summary>
        /// Stores a single callback, so a second call before the first completes replaces the
        /// callback that will be invoked.
        /// </summary>
        public void CreateVisualRepresentation(Action<LibEntry> onLibEntryReady)
        {
            LIB_ENTRIES_WAITING_FOR_VISUAL_REPRESENTATION_COUNT += 1;
            Logger.Log($"Start creating visual representation of lib entry : {CatalogItem.Id}. " +
                $"Lib entries waiting for visual represenytation : {LIB_ENTRIES_WAITING_FOR_VISUAL_REPRESENTATION_COUNT}\n", Logger.DebugMask.Fetching);

            _onLibEntryReady = onLibEntryReady;
            var visualRepCreator = new VisualRepresentationCreator();
            visualRepCreator.Create(CatalogItem, OnVisualRepresentationReady); 
        }

        /// <summary>
        /// A null representation leaves the size untouched, yet the counter still drops and the
        /// callback still runs, so callers must check HasVisualRepresentation.
        /// </summary>
        private void OnVisualRepresentationReady(IVisualRepresentation visualRepresentation)
        {
            VisualRepresentationSource = visualRepresentation;
            if(VisualRepresentationSource != null)
            {
                if (VisualRepresentationSource.HasMultipleVariants)
                {
                    // Size is variant dependant. We must set our size to zero
                    CatalogItem.Size = Vector3.zero;
                }
                else
                {
                    CatalogItem.Size = VisualRepresentationSource.CurrentVariant.Size;
                }               
            }
            
            LIB_ENTRIES_WAITING_FOR_VISUAL_REPRESENTATION_COUNT -= 1;

            Logger.Log($"Lib entry : {CatalogItem.Id} visual representation available." +
                $" Lib entries waiting for visual representation : {LIB_ENTRIES_WAITING_FOR_VISUAL_REPRESENTATION_COUNT}\n", Logger.DebugMask.Fetching);

            _onLibEntryReady?.Invoke(this);
        }

        private void RemoveReferenceToAllFacingTextures()
        {
            if(CatalogItem.Texture != null)
            {
                _assetManager.RemoveReferenceOnTexture(CatalogItem.Texture.Id);
            }

            if (CatalogItem.HasVariantInfo)
            {
                var referencedTextureIds = new List<string>();

                // The id list makes a texture shared by several variants lose only one reference
                // here.
                foreach (IVariantInfo variantInfo in CatalogItem.VariantInfoLists.All)
                {
                    if (variantInfo?.Texture != null && !referencedTextureIds.Contains(variantInfo.Texture.Id))
                    {
                        _assetManager.RemoveReferenceOnTexture(variantInfo.Texture.Id);
                        referencedTextureIds.Add(variantInfo.Texture.Id);
                    }
                }
            }
        }

        private void DestroyVisualRepresentationSource()
        {
            if (VisualRepresentationSource != null)
            {
                VisualRepresentationSource.Destroy(false);
                // Clearing the property makes HasVisualRepresentation false and makes Instantiate
                // return null.
                VisualRepresentationSource = null;
            }
        }

    }
}
