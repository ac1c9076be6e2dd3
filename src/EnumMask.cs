/*
 * Property attribute holding an optional Type and a drawer flag, both set only by a constructor;
 * the parameterless form leaves type null and the flag false.
 */
using System;
using UnityEngine;

public class EnumMask : PropertyAttribute
{
    public EnumMask (Type type, bool useEnumFlagsDrawer = false)
    {
        this.type = type;
        this.UseEnumFlagsDrawer = useEnumFlagsDrawer;
    }

    public EnumMask ()
    {
        type = null;
        UseEnumFlagsDrawer = false;
    }

    public bool UseEnumFlagsDrawer
    {
        get;
        private set;
    }

    public Type type
    {
        get;
        private set;
    }
}
