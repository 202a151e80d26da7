/*
 * A removable list item that shows a name and is tagged with a granularity, and that keeps a
 * shared static count of items per granularity. Reset must run before any Init, because Init and
 * the remove button index NumberOfItemPerGranularity, which is null until Reset creates it with a
 * zero entry for each of the six granularities. Clicking remove decrements the count, raises
 * OnDelete and destroys the item. The parent's vertical layout is refreshed when an item starts
 * and again when it is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace LORREDOR.UI
{
    public class ItemController : MonoBehaviour, IEquatable<ItemController>
    {
        public Text name;
        public Button remove;
        public TurnoverImportBuilder.Granularity granularity;
        public static Dictionary<TurnoverImportBuilder.Granularity, int> NumberOfItemPerGranularity;

        public delegate void onDelete(ItemController item);
        public event onDelete OnDelete;

        /// <summary>
        /// Replaces the dictionary instead of zeroing its entries, so all counts restart at 0.
        /// </summary>
        public static void Reset()
        {
            Dictionary<TurnoverImportBuilder.Granularity, int> numberOfItemPerGranularity = new Dictionary<TurnoverImportBuilder.Granularity, int>();
            numberOfItemPerGranularity.Add(TurnoverImportBuilder.Granularity.Market,0);
            numberOfItemPerGranularity.Add(TurnoverImportBuilder.Granularity.Store,0);
            numberOfItemPerGranularity.Add(TurnoverImportBuilder.Granularity.Country,0);
            numberOfItemPerGranularity.Add(TurnoverImportBuilder.Granularity.Distributor,0);
            numberOfItemPerGranularity.Add(TurnoverImportBuilder.Granularity.Zone,0);
            numberOfItemPerGranularity.Add(TurnoverImportBuilder.Granularity.TimeFrame,0);

            ItemController.NumberOfItemPerGranularity = numberOfItemPerGranularity;
        }

        // Test equality for selected items
        public bool Equals(ItemController otherStore)
        {
            if (otherStore == null)
                return false;
            return this.name.text.Equals(otherStore.name.text);
        }

        private void Start()
        {
            // The count is lowered here rather than in OnDestroy, so only removal through this
            // button decrements it.
            this.remove.onClick.AddListener(() =>
            {
                NumberOfItemPerGranularity[this.granularity]--;
                if (this.OnDelete != null)
                {
                    this.OnDelete(this);
                }
                Destroy(this.gameObject);
            });
            // The parent must carry a LORREDORWindowVerticalContent by the time Start runs.
            transform.parent.GetComponent<LORREDORWindowVerticalContent>().Refresh();

        }
        public void Init(string name, TurnoverImportBuilder.Granularity granularity)
        {
            this.name.text = name;
            this.granularity = granularity;
            NumberOfItemPerGranularity[granularity]++;
        }
        private void OnDestroy()
        {
            // The parent check covers items that were detached before being destroyed.
            if (transform.parent != null)
            {
                transform.parent.GetComponent<LORREDORWindowVerticalContent>().Refresh();
            }
        }
    }
}
