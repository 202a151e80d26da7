/*
 * Holds the missing items popup's header text, which the import panel fills in.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI
{
    public class PanelMissingItemsController : MonoBehaviour
    {
        public Text _header;
    }
}
