/*
 * Holds the object that binders below this GameObject read from.
 */
using UnityEngine;

namespace LORREDOR.UI
{
    public class BindingContext : MonoBehaviour
    {
        public object target;

        public BindingContext(){
        }
    }
}
