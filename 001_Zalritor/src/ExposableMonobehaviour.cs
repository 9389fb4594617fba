/*
 * Declares an empty attribute usable only on properties, and an empty MonoBehaviour subclass.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Property)]
public class ExposePropertyAttribute : Attribute
{

}

public class ExposableMonobehaviour : MonoBehaviour
{
}
