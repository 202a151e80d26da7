/*
 * Drives the catalog search box. Listeners are attached from Update once the catalog tree view is
 * Ready. Pressing Enter with a trimmed text of at least minSearchLength characters opens a search
 * folder in the catalog tree; shorter text shows a warning. Closing the search returns the tree to
 * its normal content and empties the field.
 */
using System;
using LORREDOR.UI;
using LORREDOR.UI.Interface;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace LORREDOR.UI
{
    public class SearchController : MonoBehaviour
    {
        public int minSearchLength = 3;
        public InputField searchField;
        public Button searchClose;
        public TreeViewDrawer catalogTreeView;
        
        bool _listenersRegistered;
        IActivityLogger _activityLogger;

        [Inject, UsedImplicitly]
        void Init(IActivityLogger activityLogger)
        {
            _activityLogger = activityLogger;
        }

        void Update()
        {
            // Once registered, Update does nothing more, so listeners are added a single time.
            if (_listenersRegistered)
                return;

            if (catalogTreeView.Ready)
                RegisterListeners();
        }

        /// <summary>
        /// Rejects control characters (below 32 and 127 to 159) as they are typed by returning
        /// '\0'.
        /// </summary>
        char FilterInvalidCharacter(string input, int charIndex, char addedChar)
        {
            if ((addedChar < 32) || ((addedChar >= 127) && (addedChar <= 159)))
                return '\0'; // Return empty/null to ignore that character
            return addedChar;
        }

        void RegisterListeners()
        {
            searchClose.onClick.AddListener(CloseSearch);

            searchField.onValidateInput += FilterInvalidCharacter;
            searchField.onValueChanged.AddListener((string s) => OnSearchFieldTextChanged(searchField.text));
            searchField.onEndEdit.AddListener(OnSearchTextEntered);

            _listenersRegistered = true;
        }

        public void SetSearchVisibility(bool state)
        {
            gameObject.SetActive(state);

            if (!state)
                CloseSearch();
            else
            {
                searchField.Select();
                UIMainController.LocalizeAllTextFields(gameObject);
            }
        }

        /// <summary>
        /// The folder has a search string, which makes the tree's CurrentType CatalogSearch. Its
        /// name is the localized loading text until TreeViewContentDrawer replaces the label with
        /// the result count.
        /// </summary>
        void StartSearch(string searchString)
        {
            var folder = new TreeViewFolder
            {
                key = catalogTreeView.GetKey,
                id = "0",
                name = UIMainController.Instance.Localize("guideline.3d.search.loading"),
                searchString = searchString
            };

            catalogTreeView.OpenFolder(folder);
        }

        void CloseSearch()
        {
            // Only leaves the tree if it is actually showing search results.
            if (catalogTreeView.CurrentType == TreeViewDrawer.ListType.CatalogSearch)
                catalogTreeView.OpenFolder(null);

            searchField.text = string.Empty;
        }

        void OnSearchFieldTextChanged(string text)
        {
            searchClose.gameObject.SetActive(!string.IsNullOrEmpty(text));
        }

        /// <summary>
        /// onEndEdit also fires when the field merely loses focus; the Enter/Return check makes
        /// only a validation by keyboard start a search. Example: "  ab " trims to "ab", 2
        /// characters, below the default 3, so the warning shows.
        /// </summary>
        public void OnSearchTextEntered(string searchText)
        {
            if(UnityEngine.Input.GetKeyDown(KeyCode.KeypadEnter) || UnityEngine.Input.GetKeyDown(KeyCode.Return))
            {
                _activityLogger.Log("searchValidate", true);

                searchText = searchText.Trim();
                
                if (searchText.Length >= minSearchLength)
                    StartSearch(searchText);
                else
                {
                    NotificationData data = new NotificationDataBasic(CommonEnums.NotificationLevel.Warning,
                        "guideline.3d.notification.librarySearch.lessThanThreeChar", 3);
                    NotificationFactory.NotificationController.DisplayNotification(data, NotificationSkin.Basic);
                }
            }
        }
    }
}
