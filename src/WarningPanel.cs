/*
 * Builds a panel that warns about deactivated and archived library items. Start fetches each
 * category's ids and count from LibEntry. Every non-empty category gets its section activated, its
 * count written into its text, and its button wired to select those items through the
 * NodesSelector created in Awake. After selecting, the button warns if groups or composite parents
 * were involved, then closes the panel. Separator lines go between visible sections, and a
 * no-warnings section appears when both counts are zero.
 */
using LORREDOR.Displayer.Resources;
using LORREDOR.UI.Interface;
using System.Collections.Generic;
using CommonEnums;
using UnityEngine;
using UnityEngine.UI;

public class WarningPanel : MonoBehaviour
{
    [SerializeField] private GameObject _deactivatedItemsSection = null;
    [SerializeField] private GameObject _archivedItemsSection = null;
    [SerializeField] private GameObject _noWarningsSection = null;
    [SerializeField] private Button _deactivatedItemsSelectButton = null;
    [SerializeField] private Button _archivedItemsSelectButton = null;
    [SerializeField] private Text _deactivatedItemsText = null;
    [SerializeField] private Text _archivedItemsText = null;
    [SerializeField] private Transform _scrollViewContentTransform = null;
    [SerializeField] private GameObject _lineItem = null;

    /// <summary>
    /// Built from the UI cursor, input, camera, command manager and notification controller
    /// singletons; used by the two select buttons.
    /// </summary>
    private NodesSelector _nodesSelector = null;

    /// <summary>
    /// Token replaced with the count at every occurrence: for example, "#_# items" with a count of
    /// 3 becomes "3 items".
    /// </summary>
    private const string CHAR_TO_REPLACE_IN_TEXT = "#_#";

    private void Awake()
    {
        _nodesSelector = new NodesSelector(
            LORREDOR.UI.Interface.UIMainController.Instance.Cursor,
            InputController.Main,
            CameraController.Main,
            CommandManager.GetInstance(),
            NotificationFactory.NotificationController);
    }

    private void Start()
    {
        (List<string> deactivatedItemsExternalIds, int deactivatedItemsCount) = LORREDOR.Displayer.Resources.LibEntry.GetDeactivatedItemsExternalIdsAndCount();
        (List<string> archivedItemsExternalIds, int archivedItemsCount) = LORREDOR.Displayer.Resources.LibEntry.GetArchivedItemsExternalIdsAndCount();

        // Counts active sections so that separators are added only between them.
        int visibleSectionsCount = 0;

        if (deactivatedItemsCount > 0)
        {
            SetupDeactivatedItemsSection(deactivatedItemsExternalIds, deactivatedItemsCount);
            visibleSectionsCount++;
        }

        if (archivedItemsCount > 0)
        {
            SetupArchivedItemsSection(archivedItemsExternalIds, archivedItemsCount);
            visibleSectionsCount++;
        }

        // Always called; with zero or one visible section, the loop creates no separator.
        InstantiateLineSeparators(visibleSectionsCount);

        if (deactivatedItemsCount == 0 && archivedItemsCount == 0)
        {
            _noWarningsSection.SetActive(true);
        }
    }

    private void SetupDeactivatedItemsSection(List<string> deactivatedItemsExternalIds, int deactivatedItemsCount)
    {
        _deactivatedItemsSelectButton.onClick.AddListener(() =>
        {
            // The lambda captures the list fetched in Start, so clicking selects those ids even if
            // the library changed since.
            _nodesSelector.SelectNodesByExternalIds(deactivatedItemsExternalIds, out bool hasGroupOrCompositeParent);
            if (hasGroupOrCompositeParent)
            {
                NotificationFactory.NotificationController.DisplayNotification(
                    new NotificationDataBasic(NotificationLevel.Warning, "guideline.3d.notification.deactivatedItemsSelectionContainsGroupsOrComposites", 4f),
                    NotificationSkin.Basic, true, -1);
            }
            // The panel closes after any selection, whether or not the notification was shown.
            Destroy(gameObject);
        });

        _deactivatedItemsText.text = _deactivatedItemsText.text.Replace(CHAR_TO_REPLACE_IN_TEXT, deactivatedItemsCount.ToString());// Insert the item count into warnings
        _deactivatedItemsSection.SetActive(true);
    }

    private void SetupArchivedItemsSection(List<string> archivedItemsExternalIds, int archivedItemsCount)
    {
        _archivedItemsSelectButton.onClick.AddListener(() =>
        {
            _nodesSelector.SelectNodesByExternalIds(archivedItemsExternalIds, out bool hasGroupOrCompositeParent);
            if (hasGroupOrCompositeParent)
            {
                NotificationFactory.NotificationController.DisplayNotification(
                    new NotificationDataBasic(NotificationLevel.Warning, "guideline.3d.notification.archivedItemsSelectionContainsGroupsOrComposites", 4f),
                    NotificationSkin.Basic, true, -1);
            }
            Destroy(gameObject);
        });

        _archivedItemsText.text = _archivedItemsText.text.Replace(CHAR_TO_REPLACE_IN_TEXT, archivedItemsCount.ToString());// Insert the item count into warnings
        _archivedItemsSection.SetActive(true);
    }

    /// <summary>
    /// The sibling index starts at -1 and grows by 2 per separator, so separators land at 1, 3 and
    /// so on. With two visible sections, the single separator goes to index 1, after the first
    /// child of the content.
    /// </summary>
    private void InstantiateLineSeparators(int visibleSectionsCount)
    {
        int separatorPosition = -1;

        for (int i = 0; i < visibleSectionsCount - 1; i++)
        {
            separatorPosition += 2;
            GameObject lineSeparator = Instantiate(_lineItem, _scrollViewContentTransform);
            lineSeparator.transform.SetSiblingIndex(separatorPosition);
        }
    }
}
