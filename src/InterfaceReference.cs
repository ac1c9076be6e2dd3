/*
 * Inspector attribute that names the interface an Object field must implement; the array overload
 * keeps only the first type.
 */
using System;
using UnityEngine;

public class InterfaceReference : PropertyAttribute {
  public Type type { get; private set; }

  public InterfaceReference(Type type) {
    this.type = type;
  }

  public InterfaceReference(Type[] types) : this(types[0]) {
  }
}
