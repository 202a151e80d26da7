/*
 * The constructor parses the lines into requests, then starts an asynchronous search for enabled
 * elements whose code1 or id matches. OnElementsReceived pairs the answer with the requests. Found
 * items go to an ImportItemsCommand watched until it completes, and OnImportDone then hides the
 * wheel and calls onFinished. Identifiers with no match are logged and passed to onMissing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORREDOR.Displayer.Commands;

/// <summary>
/// Imports a list of library items given by code1 or by id, one "identifier[ quantity]" a line:
/// finds their library entries with the search service, tells which identifiers were not found,
/// then lays the found items out in the scene with the ImportItems command.
/// </summary>
public class ItemImportUtil
{
    public enum ImportType
    {
        Code1,
        Id
    }

    public enum ImportOption
    {
        FlatSurface,
        Wall
    }

    public class RequestedItem
    {
        public string identifier;
        public int quantity;
        public string voElementId;

        public RequestedItem(string identifier, int quantity)
        {
            this.identifier = identifier;
            this.quantity = quantity;
        }
    }

    /// <summary>
    /// Any of these characters separates the identifier from the quantity; runs of separators
    /// produce no empty parts.
    /// </summary>
    private static readonly char[] Separators = { ';', '\t', ' ', ',' };

    private readonly List<RequestedItem> _requestedItems = new List<RequestedItem>();
    private readonly ImportType _type;
    private readonly ImportOption _option;
    private readonly Action _hideLoadingWheel;
    private readonly Action _onFinished;
    private readonly Action<string, string, string> _onMissing;

    public ItemImportUtil(string[] lines, ImportType type, ImportOption option, Action showLoadingWheel, Action hideLoadingWheel,
        Action onFinished, Action<string, string, string> onMissing)
    {
        _type = type;
        _option = option;
        _hideLoadingWheel = hideLoadingWheel;
        _onFinished = onFinished;
        _onMissing = onMissing;

        ParseLines(lines);

        // With no usable line, onFinished runs at once and neither the loading wheel nor a search
        // is started.
        if (_requestedItems.Count == 0)
        {
            _onFinished?.Invoke();
            return;
        }

        showLoadingWheel?.Invoke();

        // Filters on the requested identifiers, in the code1 or the id category, and on enabled
        // elements only.
        var filters = new Dictionary<ElementFilter.FilterCategory, List<string>>
        {
            { _type == ImportType.Code1 ? ElementFilter.FilterCategory.CODE1 : ElementFilter.FilterCategory.ID, _requestedItems.Select(r => r.identifier).ToList() },
            { ElementFilter.FilterCategory.IS_ENABLED, new List<string> { "true" } }
        };

        ServicesManager.GetInstance().RequestSearch(ServicesManager.SearchService.getList, new VO_Reference_Filter(filters), OnElementsReceived);
    }

    /// <summary>
    /// One item a line: its identifier, then optionally its quantity (1 by default); the quantities of a repeated identifier add up.
    /// </summary>
    private void ParseLines(string[] lines)
    {
        foreach (var line in lines)
        {
            var parts = line.Trim().Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                continue;
            }

            int quantity = 1;
            // A last part that is not a positive integer counts as 1, and parts between the first
            // and last are ignored: "A12 x 3" gives A12 with 3, "A12 big" gives A12 with 1.
            if (parts.Length > 1 && (!int.TryParse(parts[parts.Length - 1], out quantity) || quantity < 1))
            {
                quantity = 1;
            }

            // Identifiers are compared exactly, case included, so "a1" and "A1" make two separate
            // requests.
            var requestedItem = _requestedItems.Find(r => r.identifier == parts[0]);
            if (requestedItem != null)
            {
                requestedItem.quantity += quantity;
            }
            else
            {
                _requestedItems.Add(new RequestedItem(parts[0], quantity));
            }
        }
    }

    private void OnElementsReceived(List<IElement> elements, List<string> unavailableElementIds)
    {
        var missingIdentifiers = new List<string>();
        var foundItems = new List<RequestedItem>();

        foreach (var requestedItem in _requestedItems)
        {
            // In code1 mode only catalog items can match, through their Code1; otherwise the
            // element id must equal the identifier. The first match wins, and a null element list
            // makes every identifier missing.
            var element = elements?.FirstOrDefault(e => _type == ImportType.Code1
                ? (e as ICatalogItem)?.Code1 == requestedItem.identifier
                : e.Id == requestedItem.identifier);

            if (element == null)
            {
                missingIdentifiers.Add(requestedItem.identifier);
                continue;
            }

            // The element id is stored for the import command even when the request was by code1.
            requestedItem.voElementId = element.Id;
            foundItems.Add(requestedItem);
        }

        // With nothing to import, the wheel is hidden here, since no command will reach
        // OnImportDone.
        if (foundItems.Count == 0)
        {
            _hideLoadingWheel?.Invoke();
        }
        else
        {
            var importCommand = new ImportItemsCommand(foundItems, _option);
            CommandManager.GetInstance().SetCommand(importCommand);
            CommandManager.GetInstance().WatchSynchronizedCommand(importCommand, OnImportDone);
        }

        // When identifiers are missing, onMissing gets two localization keys around the
        // newline-joined list. If nothing was found at all, onFinished is then not called; if some
        // items were found, it still runs later through OnImportDone.
        if (missingIdentifiers.Count > 0)
        {
            Logger.LogWarning("Items not found for import : " + string.Join(", ", missingIdentifiers) + "\n");
            _onMissing?.Invoke("guideline.3d.popup.importItems.missingItems.title",
                string.Join("\n", missingIdentifiers),
                "guideline.3d.popup.importItems.missingItems.message");
        }
        else if (foundItems.Count == 0)
        {
            _onFinished?.Invoke();
        }
    }

    private void OnImportDone()
    {
        _hideLoadingWheel?.Invoke();

        _onFinished?.Invoke();
    }
}
