/*
 * Base for UI binders that link a control to a member, named by fieldName, of the object held by
 * the nearest BindingContext among the parents. Subclasses resolve either a PropertyControl from
 * an ObjectInspector target through GetPropertyControl, or a public field through
 * GetPropertyControllerFieldByName. Both helpers look up the context only once and keep it in
 * _ctx. Each subclass sets isBound from its own binding step, and OnDestroy calls Unbind only when
 * that step succeeded.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace LORREDOR.UI
{
    public class BinderBase : MonoBehaviour
    {
        public string fieldName;
        protected BindingContext _ctx;
        protected bool isBound;

        protected PropertyControl GetPropertyControl()
        {
            if (_ctx == null)
                _ctx = GetComponentInParent<BindingContext> ();
            if (_ctx == null)
            {
                Debug.LogError ("Context not found");
                return null;
            }
            if (_ctx.target == null)
            {
                Debug.LogError ("Context has no target");
                return null;
            }

            ObjectInspector inspector = _ctx.target as ObjectInspector;
            // A target that is not an ObjectInspector yields null without logging, which lets
            // callers fall back to the field lookup.
            if (inspector == null)
                return null;
            foreach (PropertyControl pc in inspector.PropertyControls)
            {
                if (pc.PropInfo.Name == fieldName)
                    return pc;
            }
            Debug.LogWarning ("PropertyControl not found: " + fieldName);
            return null;
            
        }
        
        protected FieldInfo GetPropertyControllerFieldByName(Type type, bool reportUnfound = false)
        {
			if (_ctx == null)
                _ctx = GetComponentInParent<BindingContext>();
            if (_ctx == null)
                return null;
            if (_ctx.target == null){
                Debug.LogError("Context has no target");
                return null;
            }
            FieldInfo[] fields = _ctx.target.GetType().GetFields();
            foreach (var f in fields)
            {
                // A field matches when its name equals fieldName and, if type is given, the
                // runtime type of its current value equals type exactly. A null value or a
                // subclass instance never matches.
                if ( f.Name == fieldName  )
                {
                    object v = f.GetValue(_ctx.target);
                    Type t = v != null ? v.GetType() : null;
                    if( type == null || t == type)
                        return f;
                }
            }

            if (reportUnfound)
                Debug.LogError("PropertyController not found : " + fieldName);
            return null;
        }

        public virtual void Unbind()
        {
            
        }

        void OnDestroy(){
            if(isBound)
                Unbind();
        }
    }
}
