/*
 * Keeps the variants of one item grouped by shape (Laid, Hanging, Mannequin) and tracks which
 * shape and variant are currently shown, plus a default for each shape. One constructor takes
 * ready-made lists and checks them. The other builds fresh copies of another representation's
 * variants, hidden, and parents them under a new Root when there is more than one. Switching,
 * whether by id, default, previous or next, goes through the private Set, which hides the old
 * variant, shows the new one and carries the first pickable's selection across. Shape and variant
 * counts are computed on first read and cached, so both constructors read them only after the
 * lists are filled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VisualRepresentation : IVisualRepresentation
{
    private readonly List<IVariant> _laid = new List<IVariant>();
    private readonly List<IVariant> _hanging = new List<IVariant>();
    private readonly List<IVariant> _mannequin = new List<IVariant>();

    /// <summary>
    /// These caches are never cleared, so they reflect the list sizes at the first read.
    /// </summary>
    private int? _shapeCount;
    private int? _variantCount;

    #region Properties

    public IReadOnlyList<IVariant> Laid => _laid.AsReadOnly();
    public IReadOnlyList<IVariant> Hanging => _hanging.AsReadOnly();
    public IReadOnlyList<IVariant> Mannequin => _mannequin.AsReadOnly();
    public Transform Root { get; private set; }
    /// <summary>
    /// True whenever more than one variant exists across all shapes, even if each shape has only
    /// one.
    /// </summary>
    public bool HasMultipleVariants => VariantCount > 1;
    public ShapeType CurrentShape { get; private set; }
    public IVariant CurrentVariant { get; private set; }
    public IVariant DefaultLaid { get; set; }
    public IVariant DefaultHanging { get; set; }
    public IVariant DefaultMannequin { get; set; }

    public int ShapeCount
    {
        get
        {
            if (_shapeCount != null)
            {
                return _shapeCount.Value;
            }
            _shapeCount = (_laid.Count > 0 ? 1 : 0) + (_hanging.Count > 0 ? 1 : 0) + (_mannequin.Count > 0 ? 1 : 0);
            return _shapeCount.Value;
        }
    }

    public int VariantCount
    {
        get
        {
            if (_variantCount != null)
            {
                return _variantCount.Value;
            }
            _variantCount = _laid.Count + _hanging.Count + _mannequin.Count;
            return _variantCount.Value;
        }
    }

    /// <summary>
    /// Set only by the constructors: true when Laid holds only AnimatedVariants. The copy
    /// constructor then copies Laid alone.
    /// </summary>
    public bool ContainsOnlyAnimatedVariants { get; }

    #endregion

    /// <summary>
    /// Uses the given lists themselves instead of copying them. Root and the current variant are
    /// assigned here only when there is exactly one variant in total.
    /// </summary>
    public VisualRepresentation(List<IVariant> laid, List<IVariant> hanging, List<IVariant> mannequin)
    {
        // Prepare the variants
        if (laid != null && laid.Count > 0)
        {
            foreach (var variant in laid)
            {
                // Every Laid variant must match the kind of the first one. [Animated, Variant]
                // throws on the second element because the flag is already set, and [Variant,
                // Animated] throws on the second because it is animated while the first is not.
                if (variant is IAnimatedVariant && laid[0] is IAnimatedVariant)
                {
                    ContainsOnlyAnimatedVariants = true;
                }
                else if (ContainsOnlyAnimatedVariants || variant is IAnimatedVariant)
                {
                    throw new System.Exception("Can't create a visual representation from both Variant and AnimatedVariant");
                }

                // When several variants are flagged default, the last one in the list becomes the
                // default.
                if (variant.IsDefault)
                {
                    DefaultLaid = variant;
                }
            }

            _laid = laid;
        }

        if (hanging != null && hanging.Count > 0)
        {
            foreach (var variant in hanging)
            {
                // Animated variants are accepted only under Laid.
                if (variant is IAnimatedVariant)
                {
                    throw new System.Exception("Can't create a visual representation containing a AnimatedVariant for the shape Hanging");
                }

                if (variant.IsDefault)
                {
                    DefaultHanging = variant;
                }
            }

            _hanging = hanging;
        }

        if (mannequin != null && mannequin.Count > 0)
        {
            foreach (var variant in mannequin)
            {
                if (variant is IAnimatedVariant)
                {
                    throw new System.Exception("Can't create a visual representation containing a AnimatedVariant for the shape Mannequin");
                }

                if (variant.IsDefault)
                {
                    DefaultMannequin = variant;
                }
            }

            _mannequin = mannequin;
        }

        // VisualRepresentation : Root and CurrentVariant
        if (ShapeCount == 0)
        {
            throw new System.ArgumentException("No valid variant : can't create a visual representation");
        }

        if (!HasMultipleVariants)
        {
            if (_laid.Count > 0)
            {
                Root = _laid[0].Transform;
                Set(ShapeType.Laid, _laid[0]);
            }
            else if (_hanging.Count > 0)
            {
                Root = _hanging[0].Transform;
                Set(ShapeType.Hanging, _hanging[0]);
            }
            else
            {
                Root = _mannequin[0].Transform;
                Set(ShapeType.Mannequin, _mannequin[0]);
            }
        }
    }

    /// <summary>
    /// Copies the source's defaults first. Each copy flagged default then replaces the matching
    /// one, so defaults point at copies wherever CreateCopies or CreateAnimatedVariantCopies marks
    /// one.
    /// </summary>
    public VisualRepresentation(IVisualRepresentation source)
    {
        if (source == null)
        {
            throw new System.ArgumentNullException("source");
        }

        ContainsOnlyAnimatedVariants = source.ContainsOnlyAnimatedVariants;
        DefaultLaid = source.DefaultLaid;
        DefaultHanging = source.DefaultHanging;
        DefaultMannequin = source.DefaultMannequin;

        // VisualRepresentation : _Shapes
        if (ContainsOnlyAnimatedVariants)
        {
            if (source.Laid != null && source.Laid.Count > 0)
            {
                CreateAnimatedVariantCopies(source.Laid);
            }
        }
        else
        {
            if (source.Laid != null && source.Laid.Count > 0)
            {
                CreateCopies(ShapeType.Laid, source.Laid);
            }
            if (source.Hanging != null && source.Hanging.Count > 0)
            {
                CreateCopies(ShapeType.Hanging, source.Hanging);
            }
            if (source.Mannequin != null && source.Mannequin.Count > 0)
            {
                CreateCopies(ShapeType.Mannequin, source.Mannequin);
            }
        }

        // VisualRepresentation : Root and CurrentVariant
        if (ShapeCount == 0)
        {
            throw new System.ArgumentException("No valid variant : can't create a visual representation");
        }

        if (HasMultipleVariants)
        {
            // With several variants, a new empty GameObject becomes the Root so that all copies
            // move together under one parent.
            Root = new GameObject("Root").transform;
            ParentToRoot();
        }
        else
        {
            if (_laid.Count > 0)
            {
                Root = _laid[0].Transform;
                Set(ShapeType.Laid, _laid[0]);
            }
            else if (_hanging.Count > 0)
            {
                Root = _hanging[0].Transform;
                Set(ShapeType.Hanging, _hanging[0]);
            }
            else
            {
                Root = _mannequin[0].Transform;
                Set(ShapeType.Mannequin, _mannequin[0]);
            }
        }
    }

    /// <summary>
    /// Returns false for an empty id or an id not found under that shape. Returns true without any
    /// hide or show when that shape and id are already current.
    /// </summary>
    public bool Set(ShapeType shape, string variantId)
    {
        if (string.IsNullOrEmpty(variantId))
        {
            Logger.LogError("Can't set the current variant : id is null or empty  ");
            return false;
        }

        // If already set, the current variant does not change
        if (CurrentShape == shape && CurrentVariant?.Id == variantId)
        {
            return true;
        }

        return Set(shape, Get(shape, variantId));
    }

    /// <summary>
    /// Any shape other than Laid or Hanging uses the Mannequin default. A shape with no default
    /// makes Set return false.
    /// </summary>
    public bool SetDefault(ShapeType shape)
    {
        switch (shape)
        {
            case ShapeType.Laid:
                return Set(shape, DefaultLaid);
            case ShapeType.Hanging:
                return Set(shape, DefaultHanging);
            default:
                return Set(shape, DefaultMannequin);
        }
    }

    /// <summary>
    /// Sets the previous variant as the current variant. If already at the first variant, then the last variant becomes the current variant
    /// </summary>
    public void SetPrevious()
    {
        int currentVariantIndex = GetCurrentVariantIndex();
        // An index of -1 (no current variant or not found) or 0 wraps to the last variant. For
        // example, with 3 variants, index 0 selects index 2.
        var previousVariant = currentVariantIndex <= 0 ? GetAll(CurrentShape).Last() : GetAll(CurrentShape)[currentVariantIndex - 1];

        Set(CurrentShape, previousVariant);
    }

    /// <summary>
    /// Sets the next variant as the current variant. If already at the last variant, then the first variant becomes the current variant
    /// </summary>
    public void SetNext()
    {
        // The modulo wraps the last variant to the first. With 3 variants, index 2 gives (2+1)%3 =
        // 0, and an index of -1 gives 0.
        var nextVariant = GetAll(CurrentShape)[(GetCurrentVariantIndex() + 1) % GetAll(CurrentShape).Count];

        Set(CurrentShape, nextVariant);
    }

    /// <summary>
    /// Walks every ShapeType value so variants in all three lists are destroyed. The lists
    /// themselves are not emptied.
    /// </summary>
    public void Destroy(bool immediate = false)
    {
        foreach (ShapeType shape in System.Enum.GetValues(typeof(ShapeType)))
        {
            foreach (IVariant variant in GetAll(shape))
            {
                variant.Destroy(immediate);
            }
        }
    }

    /// <summary>
    /// Any shape other than Laid or Hanging is counted as Mannequin.
    /// </summary>
    public int VariantCountForShape(ShapeType shape)
    {
        switch (shape)
        {
            case ShapeType.Laid:
                return _laid.Count;
            case ShapeType.Hanging:
                return _hanging.Count;
            default:
                return _mannequin.Count;
        }
    }

    public int VariantCountForCurrentShape()
    {
        return VariantCountForShape(CurrentShape);
    }

    #region Private Methods (parenting)

    // Parent an instanciated VisualRepresentation to a new Transform as its Root
    private void ParentToRoot()
    {
        foreach (IVariant variant in _laid)
        {
            variant.Transform.parent = Root;
        }
        foreach (IVariant variant in _hanging)
        {
            variant.Transform.parent = Root;
        }
        foreach (IVariant variant in _mannequin)
        {
            variant.Transform.parent = Root;
        }
    }

    #endregion

    #region Private Methods (variant creation)

    /// <summary>
    /// A copy whose constructor throws is logged and skipped, so the copy can hold fewer variants
    /// than the source. Each new copy is hidden, and it becomes the shape's default when flagged
    /// so.
    /// </summary>
    private void CreateCopies(ShapeType shape, IReadOnlyList<IVariant> variants)
    {
        foreach (var variant in variants)
        {
            IVariant newVariant = null;
            try
            {
                newVariant = new Variant(variant);
            }
            catch (System.Exception e)
            {
                Logger.LogError(e.ToString());
                continue;
            }

            if (newVariant.IsDefault)
            {
                switch (shape)
                {
                    case ShapeType.Laid:
                        DefaultLaid = newVariant;
                        break;
                    case ShapeType.Hanging:
                        DefaultHanging = newVariant;
                        break;
                    case ShapeType.Mannequin:
                        DefaultMannequin = newVariant;
                        break;
                }
            }

            // GetAll returns the backing list, so this adds directly to the shape's storage.
            GetAll(shape).Add(newVariant);
            newVariant.Hide();
        }
    }

    /// <summary>
    /// All animated copies share one root Variant, built from the first source element that copies
    /// without throwing; an element whose root copy fails is skipped. Ids are renumbered from "0",
    /// and the first copy created is always marked default and stored in DefaultLaid.
    /// </summary>
    private void CreateAnimatedVariantCopies(IReadOnlyList<IVariant> animatedvariants)
    {
        IVariant rootVariant = null;

        int animationIndex = 0;
        foreach (IAnimatedVariant animatedVariant in animatedvariants)
        {
            if (rootVariant == null)
            {
                try
                {
                    rootVariant = new Variant(animatedVariant);
                }
                catch (System.Exception e)
                {
                    Logger.LogWarning(e.ToString());
                    continue;
                }
            }

            var newVariant = new AnimatedVariant(animationIndex.ToString(), rootVariant, animatedVariant.AnimationClip, animationIndex == 0);
            newVariant.Hide();

            if (newVariant.IsDefault)
            {
                DefaultLaid = newVariant;
            }

            _laid.Add(newVariant);
            animationIndex++;
        }
    }
    #endregion
    #region Private Methods (Getters)

    /// <summary>
    /// Returns the live backing list rather than a read-only view. An unrecognised shape gives
    /// null.
    /// </summary>
    private List<IVariant> GetAll(ShapeType shape)
    {
        switch (shape)
        {
            case ShapeType.Laid:
                return _laid;
            case ShapeType.Hanging:
                return _hanging;
            case ShapeType.Mannequin:
                return _mannequin;
            default:
                return null;
        }
    }

    /// <summary>
    /// Returns the first variant of that shape whose Id matches, or null.
    /// </summary>
    private IVariant Get(ShapeType shape, string variantId)
    {
        switch (shape)
        {
            case ShapeType.Laid:
                return _laid.FirstOrDefault(variant => variant.Id == variantId);
            case ShapeType.Hanging:
                return _hanging.FirstOrDefault(variant => variant.Id == variantId);
            case ShapeType.Mannequin:
                return _mannequin.FirstOrDefault(variant => variant.Id == variantId);
            default:
                return null;
        }
    }

    /// <summary>
    /// Compares by reference and returns -1 when there is no current variant or it is not in the
    /// current shape's list.
    /// </summary>
    private int GetCurrentVariantIndex()
    {
        return GetAll(CurrentShape).FindIndex(variant => variant == CurrentVariant);
    }

    #endregion

    #region Private Methods (Setters)

    /// <summary>
    /// The order matters. The old variant's selection is read before it is hidden and unselected,
    /// and the new variant is shown before it is reselected, so selection follows the switch. The
    /// variant's first Pickables entry stands for its selection state, so every variant is expected
    /// to have one.
    /// </summary>
    private bool Set(ShapeType shape, IVariant variant)
    {
        if (variant == null)
        {
            return false;
        }

        bool wasSelected = false;

        if (CurrentVariant != null)
        {
            wasSelected = CurrentVariant.Pickables[0].Selected;

            CurrentVariant.Hide();
            Unselect(CurrentVariant);
        }

        CurrentShape = shape;
        CurrentVariant = variant;

        CurrentVariant.Show();

        if (wasSelected)
        {
            Select(CurrentVariant);
        }

        return true;
    }

    #endregion

    #region Private Methods (Update variant's selection state)

    /// <summary>
    /// Only the first pickable's selection is changed, matching what Set reads.
    /// </summary>
    private void Unselect(IVariant variant)
    {
        variant.Pickables[0].Unselect();
    }

    private void Select(IVariant variant)
    {
        variant.Pickables[0].Select();
    }

    #endregion
}
