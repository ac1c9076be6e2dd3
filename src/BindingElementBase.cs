/*
 * Base class for rows in the binding list; each hook does nothing by default.
 */
using UnityEngine;

public class BindingElementBase : MonoBehaviour
{
	public virtual bool CanSelect { get { return true; } }

    public virtual void OnDeselected()
    {}
    
    public virtual void OnSelected()
    {}

    public virtual void OnUpdateSelected()
    {}
}
