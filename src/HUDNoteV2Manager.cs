/*
 * Keeps a single scene-wide registry of HUD notes: it creates them through an injected factory,
 * gives each an id from an id pool and a free one-character label, and removes them again. Each
 * note is held both in the id pool for lookup by id and in a list for iteration, and the create
 * and destroy methods keep the two in step. After the camera moves more than one unit and then
 * stays still for over a second, LateUpdate walks the list again, one note per frame, and casts a
 * ray from the camera to each visible note to set its occluded flag.
 */
using LORREDOR.Displayer.Note;
using LORREDOR.UI;
using LORREDOR.Utils;
using JetBrains.Annotations;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class HUDNoteV2Manager : MonoBehaviour
{
    /// <summary>
    /// Mirrored by ShowNotes; while false, the visibility pass checks nothing.
    /// </summary>
    private bool m_showNotes = true;
    public GameObject m_notePrefab;
    //used to prevent clipping
    public LayerMask m_rayCastLayers;

    /// <summary>
    /// Holds the same notes as m_notesList; CreateNote and DestroyNote update both.
    /// </summary>
    private IdPool<HUDNoteV2> m_notes;
    private List<HUDNoteV2> m_notesList;
    private Transform m_cameraTransform;
    private CollisionManager m_collisionManager;
    private CustomRaycastHit m_hitInfo;
    /// <summary>
    /// Notes checked per LateUpdate; with 1, a pass over N notes is spread across N frames.
    /// </summary>
    private int m_maxUpdatedNotesAtOnceCount = 1;
    /// <summary>
    /// Cursor into m_notesList; once it reaches Count the pass is done. It starts at 0, so a pass
    /// runs as soon as notes exist.
    /// </summary>
    private int m_nextNoteToCheckVisibilityIndex;
    private Vector3 m_lastCameraPosition;
    private bool m_isCameraMoving;
    private float m_cameraStopMovingStartTime;

    private static HUDNoteV2Manager m_instance;
    public static HUDNoteV2Manager Instance => m_instance;

    private HUDNoteV2.Factory _noteFactory;

    [Inject, UsedImplicitly]
    private void Init(HUDNoteV2.Factory noteFactory)
    {
        _noteFactory = noteFactory;
    }

    public List<HUDNoteV2> GetAllNotes()
    {
        return m_notesList;
    }
    public bool ReadyForShooting
    {
        get
        {
            // Casts every note to NoteWindow; an empty list yields true.
            foreach (HUDNoteV2 note in m_notesList)
            {
                if (!(note as NoteWindow).ReadyForShooting)
                    return false;
            }

            return true;
        }
    }
    public bool AllNotesEnabled
    {
        set
        {
            if (m_notesList != null && m_notesList.Count > 0)
            {
                for (int i = 0; i < m_notesList.Count; i++)
                {
                    m_notesList[i].enabled = value;
                }
            }

        }
    }
    public List<HUDNoteV2Reference> GetNotesAttachedToNode(Node node)
    {
        // Stays null, rather than an empty list, when no note has this parent node.
        List<HUDNoteV2Reference> notesReferences = null;

        for (int i = 0; i < m_notesList.Count; i++)
        {
            HUDNoteV2 currentNote = m_notesList[i];

            if (currentNote.Model.ParentNode == node)
            {
                if (notesReferences == null)
                    notesReferences = new List<HUDNoteV2Reference>();

                notesReferences.Add(currentNote.Reference);
            }
        }

        return notesReferences;
    }

    public HUDNoteV2 GetNote(int id)
    {
        return m_notes.GetObjectById(id);
    }

    public int MaxNoteInternalId
    {
        // Reads and writes the pool's highest allocated id directly.
        get => m_notes.MaxAllocatedId;
        set => m_notes.MaxAllocatedId = value;
    }

    public bool ShowNotes
    {
        get => m_showNotes;
        set
        {
            m_showNotes = value;
            // Hiding notes also stops their position refresh, and showing them restarts it.
            for (int i = 0; i < m_notesList.Count; i++)
            {
                (m_notesList[i] as NoteWindow).DisablePositionRefresh = !m_showNotes;
                m_notesList[i].pIsVisible.Value = m_showNotes;

            }
        }
    }

    private void Awake()
    {
        // Only this component is destroyed, not its GameObject.
        if (m_instance != null)
        {
            Logger.LogError("HUDNoteV2Manager should be a singleton!\n");
            Destroy(this);
            return;
        }
        m_instance = this;
        m_notes = new IdPool<HUDNoteV2>();
        m_notesList = new List<HUDNoteV2>();
    }

    // Use this for initialization
    private void Start()
    {
        m_cameraTransform = CameraController.Main.transform;
        m_collisionManager = CollisionManager.GetInstance();
    }

    private void CheckNotesTargetVisibility()
    {
        if (m_showNotes && m_notesList.Count > 0)
        {
            Ray ray = new Ray();
            Vector3 cameraPos = m_cameraTransform.position;
            ray.origin = cameraPos;
            for (int i = 0; i < m_maxUpdatedNotesAtOnceCount; i++)
            {
                HUDNoteV2 note = m_notesList[m_nextNoteToCheckVisibilityIndex];
                // Deleted or hidden notes are skipped but still advance the cursor.
                if (!note.IsDeleted && note.pIsVisible.Value)
                {
                    Vector3 noteWorldPos = note.WorldPosition;
                    ray.direction = noteWorldPos - cameraPos;
                    ray.direction.Normalize();
                    // On no hit, or a hit without a PickableBase, the occluded flag keeps its old
                    // value.
                    if (m_collisionManager.RayCast(ray, out m_hitInfo, Mathf.Infinity, m_rayCastLayers, false))
                    {
                        PickableBase pickable = m_hitInfo.collider.GetComponent<PickableBase>();

                        if (pickable != null)
                        {
                            // 0.09 is a squared distance, so the radius is 0.3 units; a hit on the
                            // note's own node 0.2 units away gives 0.04, so the note stays
                            // unoccluded.
                            float distanceCurrentHitToNote = (noteWorldPos - m_hitInfo.point).sqrMagnitude;
                            // if we hit a collider inside the current note node but outside of the note offset distance -> note occluded
                            if (!(pickable.Node == note.Model.ParentNode && distanceCurrentHitToNote <= 0.09f))
                                note.pIsOccluded.Value = true;
                            else
                                note.pIsOccluded.Value = false;
                        }
                    }

                }
                m_nextNoteToCheckVisibilityIndex++;

                if (m_nextNoteToCheckVisibilityIndex >= m_notesList.Count)
                    break;
            }
        }
    }
    private void LateUpdate()
    {
        //if still checking for note visibility, check the next batch of notes
        if (m_nextNoteToCheckVisibilityIndex < m_notesList.Count)
        {
            CheckNotesTargetVisibility();
        }
        else
        {
            //wait until we stop moving before checking again target visibility
            Vector3 cameraPos = m_cameraTransform.position;
            // Squared distance, so the 1.0 threshold below means one unit.
            float distToLastCameraPos = (m_lastCameraPosition - cameraPos).sqrMagnitude;
            if (!m_isCameraMoving)
            {
                // Movement starts once the camera is more than one unit from the last stored
                // position.
                if (distToLastCameraPos > 1.0f)
                {
                    m_lastCameraPosition = cameraPos;
                    m_isCameraMoving = true;
                }
            }
            else
            {
                // While moving, the stored position is updated every frame, so this compares
                // against the previous frame: a step under 0.01 units counts as still.
                if (distToLastCameraPos < 0.0001f)
                {
                    // Only after more than one second of stillness is the cursor reset, which
                    // starts a new pass.
                    if (Time.time - m_cameraStopMovingStartTime > 1.0f)
                    {
                        m_isCameraMoving = false;
                        m_nextNoteToCheckVisibilityIndex = 0;
                    }
                }
                else
                {
                    // Any movement restarts the stillness timer.
                    m_cameraStopMovingStartTime = Time.time;
                    m_lastCameraPosition = cameraPos;
                }
            }
        }
    }

    private string GetFirstAvailableLetter()
    {
        // Tries code points upward from 65 and returns the first unused one. If "A" and "B" are
        // taken it returns "C"; past "Z" it goes on into the following characters.
        int l = 65;//start at 'A'
        bool ok = true;
        string letter = string.Empty;
        do
        {
            letter = char.ConvertFromUtf32(l);
            ok = true;
            if (letter.Equals(@"\"))
                ok = false;// skip baskslashers
            else
            {
                for (int i = 0; i < m_notesList.Count; i++)
                {
                    if (m_notesList[i].Model.Label == letter)
                    {
                        ok = false;
                    }
                }
            }
            l++;
        } while (!ok);

        return letter;
    }

    public HUDNoteV2 CreateNote(Node parentNode, Vector3 position, bool showEditor)
    {
        // The id comes from the pool and the label is chosen before the note joins the list, so
        // the new note never blocks its own label.
        HUDNoteV2 hudNote = _noteFactory.Create(m_notePrefab);
        hudNote.SetParent(parentNode, position);
        NoteModel model = hudNote.Model;
        model.Id = m_notes.AddObject(hudNote);
        model.Label = GetFirstAvailableLetter();
        model.ParentNode = parentNode;
        model.ShowItemName = true;
        model.Author = GuidelineManager.GetInstance().GetUserName();
        model.LastModificationDate = MiscUtils.CurrentTimeToUnixTimestamp();
        hudNote.gameObject.name = "note_" + model.Id;
        m_notesList.Add(hudNote);
        if (showEditor)
        {
            hudNote.EditNote();
        }
        return hudNote;
    }

    public HUDNoteV2 CreateNote(NoteModel noteModel, Vector3 worldOffsetVector)
    {
        // Keeps the model's own id and label.
        return CreateNote(noteModel, false, worldOffsetVector);
    }

    //used only for loading session/snapshots from file
    public HUDNoteV2 CreateNote(NoteModel noteModel, bool generateIdAndLabel, Vector3 worldOffsetVector)
    {
        HUDNoteV2 hudNote = _noteFactory.Create(m_notePrefab);
        if (generateIdAndLabel)
        {
            noteModel.Id = m_notes.AddObject(hudNote);
            noteModel.Label = GetFirstAvailableLetter();
        }
        else
        {
            // If the stored id is taken, a fresh id is allocated. The label is kept even when
            // another note already uses it.
            if (!m_notes.AddObject(noteModel.Id, hudNote))
                //id already exists, generate a new one
                noteModel.Id = m_notes.AddObject(hudNote);
        }

        hudNote.SetParent(noteModel.ParentNode, noteModel.WorldPosition + worldOffsetVector);

        // The model is copied after SetParent, so whatever CopyModel writes is what stays on the
        // note.
        hudNote.Controller.CopyModel(noteModel);

        hudNote.gameObject.name = "note_" + noteModel.Id;
        m_notesList.Add(hudNote);
        return hudNote;
    }

    public void DestroyNote(HUDNoteV2 note)
    {
        // The note leaves both collections before it is destroyed, so no lookup returns it
        // afterwards.
        m_notes.RemoveObject(note.Model.Id);
        m_notesList.Remove(note);
        note.Destroy();
    }
}
