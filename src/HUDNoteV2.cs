/*
 * Anchors a note to a scene node by storing its position in the node's local space and converting
 * it back to world space each LateUpdate, so the note follows the node. A NoteController and
 * NoteModel hold the note's data. When the model's parent changes, the bounds-update callback
 * moves from the old node to the new one. Each frame, the note mirrors its parent's deletion and
 * visibility before the position is pushed into the model and handed to the UpdateNotePosition
 * hook.
 */
using LORREDOR.Displayer.Commands;
using LORREDOR.Displayer.Note;
using UnityEngine;
using Zenject;

public class HUDNoteV2 : MonoBehaviour
{
    protected NoteController m_controller;
    protected NodeReference m_currentParentNodeRef;
    protected bool m_isDeleted = false;
    /// <summary>
    /// Marks a deletion caused by the parent, so that only this kind of deletion is undone
    /// automatically when the parent comes back.
    /// </summary>
    protected bool m_isDeletedOnParentDelete = false;
    protected Vector3 m_localPosition = Vector3.zero;
    protected Vector3 m_worldPosition = Vector3.zero;

    /// <summary>
    /// Shared by every note; the first Awake fills it from the main camera controller.
    /// </summary>
    protected static Camera m_camera;
    
    public PropertyController<bool> pIsVisible = new PropertyController<bool>(true);
    public PropertyController<bool> pIsMinimized = new PropertyController<bool>(false);
    public PropertyController<bool> pIsOccluded = new PropertyController<bool>(false);
    public PropertyController<bool> pIsInCameraFrustum = new PropertyController<bool>(false);

    private HUDNoteV2Reference m_reference;

    public HUDNoteV2Reference Reference
    {
        get
        {
            // Created once, on first access, and then reused.
            if (m_reference == null)
            {
                m_reference = new HUDNoteV2Reference(this);
            } 
            return m_reference;
        }
    }

    public NoteController Controller
    {
        get { return m_controller; }
    }

    public NoteModel Model
    {
        get { return m_controller.Model; }
    }

    public Vector3 WorldPosition
    {
        get { return m_worldPosition; }
    }

    public void SetParent(Node parentNode, Vector3 position)
    {
        if (m_currentParentNodeRef != null)
        {
            // Unhooks the previous parent first, so a former parent no longer calls back into this
            // note.
            m_currentParentNodeRef.Node.RemoveOnUpdateBoundsCallback(OnNodeUpdateBounds);
        }

        m_currentParentNodeRef = parentNode != null ? parentNode.Reference : null;

        if (parentNode != null)
        {
            // Example: for an unrotated, unscaled parent at (10,0,0), the point (12,1,0) is stored
            // as (2,1,0). If the parent moves to (20,0,0), LateUpdate places the note at (22,1,0).
            m_localPosition = parentNode.Transform.InverseTransformPoint(position);
            parentNode.AddOnUpdateBoundsCallback(OnNodeUpdateBounds);
        }
        else
        {
            m_localPosition = position;
        }
    }

    void OnParentNodeChanged()
    {
        if (m_currentParentNodeRef != null)
        {
            m_currentParentNodeRef.Node.RemoveOnUpdateBoundsCallback(OnNodeUpdateBounds);
        }

        m_currentParentNodeRef = Model.ParentNode.Reference;

        if (m_currentParentNodeRef != null)
        {
            m_currentParentNodeRef.Node.AddOnUpdateBoundsCallback(OnNodeUpdateBounds);
        }
    }

    public bool DisablePositionRefresh { get; set; }

    public bool IsDeleted
    {
        get { return m_isDeleted; }
        set
        {
            Debug.Log("setting deleted=" + value);
            m_isDeleted = value;
            pIsVisible.Value = !m_isDeleted;
            DisablePositionRefresh = m_isDeleted;
            // Deleting also disables the component, which stops LateUpdate.
            enabled = !m_isDeleted;
        }
    }

    protected virtual void Awake()
    {
        if (m_camera == null)
        {
            m_camera = CameraController.Main.Camera;
        }
        
        m_controller = new NoteController(new NoteModel());
        m_controller.OnModelChanged += OnModelChanged;
        
    }

    void Start()
    {
        if (ScreenshoterManager.GetInstance() != null && ScreenshoterManager.GetInstance().UISettings.MinimizeNote)
        {
            pIsMinimized.Value = true;
        }
    }

    bool CheckParent()
    {
        if (m_currentParentNodeRef == null || m_currentParentNodeRef.Node == null)
        {
            Logger.Log("Parent node is undefined, deactivate note : " + name + "\n", this);
            if (!m_isDeleted)
            {
                IsDeleted = true;
            }
            enabled = false;
            return false;
        }

        return true;
    }

    private void CheckIsDeleted()
    {
        if (m_currentParentNodeRef.Node.IsDeleted)
        {
            if (!m_isDeleted)
            {
                m_isDeletedOnParentDelete = true;
                IsDeleted = true;
                // Re-enabled after IsDeleted turned it off, so LateUpdate keeps running and can
                // restore the note when the parent is undeleted.
                enabled = true;
            }
        }
        else
        {
            if (m_isDeletedOnParentDelete)
            {
                m_isDeletedOnParentDelete = false;
                IsDeleted = false;
            }
        }
    }

    private void CheckIsVisible()
    {
        // The note is shown only when its parent is visible, the note is not deleted and the
        // manager's ShowNotes is on.
        bool newVal = m_currentParentNodeRef.Node.IsVisible && !m_isDeleted && HUDNoteV2Manager.Instance.ShowNotes;

        if (pIsVisible.Value == newVal)
        {
            return;
        }

        pIsVisible.Value = newVal;
        DisablePositionRefresh = !newVal;
    }

    void LateUpdate()
    {
        if (!CheckParent())
        {
            return;
        }

        // Deletion is checked before visibility, because CheckIsVisible reads m_isDeleted.
        CheckIsDeleted();
        CheckIsVisible();
        
        if (m_currentParentNodeRef != null)
        {
            m_worldPosition = m_currentParentNodeRef.Node.Transform.TransformPoint(m_localPosition);
        }
        else
        {
            m_worldPosition = m_localPosition;
        }
        Model.WorldPosition = m_worldPosition;
        
        UpdateNotePosition();
    }

    /// <summary>
    /// Empty hook that subclasses override to place the note's visuals from WorldPosition.
    /// </summary>
    protected virtual void UpdateNotePosition()
    {
    }

    void OnNodeUpdateBounds()
    {
        if (m_controller.Model.ParentNode != null)
        {
            // Only Item parents are handed back to the controller when their bounds update; other
            // node types are ignored.
            Item item = m_controller.Model.ParentNode as Item;
            if (item != null)
            {
                m_controller.SetParentNode(item);
            }
        }
    }

    public void Destroy()
    {
        // The callback is removed before destruction, so the node does not call into a destroyed
        // note.
        if (m_currentParentNodeRef != null && m_currentParentNodeRef.Node != null)
        {
            m_currentParentNodeRef.Node.RemoveOnUpdateBoundsCallback(OnNodeUpdateBounds);
        }
        Destroy(gameObject);
    }

    protected virtual void OnModelChanged(NoteModel noteModel)
    {
        // Compares the model's parent with the tracked one and rewires the bounds callback only on
        // a change.
        if (m_controller.Model.ParentNode != (m_currentParentNodeRef != null ? m_currentParentNodeRef.Node : null))
        {
            OnParentNodeChanged();
        }

        pIsMinimized.Value = Model.IsMinimized;
    }

    public void EditNote()
    {
        // Passes RemoveNote as the callback that the editor can use to delete the note.
        Controller.EditNote(RemoveNote);
    }

    public void RemoveNote()
    {
        CommandManager.GetInstance().SetCommand<RemoveNoteV2Command>(this);
        m_controller.NotifyDelete();
    }

    /// <summary>
    /// Zenject factory that builds a HUDNoteV2 from an Object argument.
    /// </summary>
    public class Factory : PlaceholderFactory<Object, HUDNoteV2>
    {
    }
}
