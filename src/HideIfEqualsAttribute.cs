/*
 * Marks a serialized field with the name of another member and a bool value; the attribute only
 * stores the two.
 */
using UnityEngine;

public class HideIfEqualsAttribute : PropertyAttribute
{
    public readonly string actualValue;
    public readonly bool checkValue;

    public HideIfEqualsAttribute(string actual, bool expected)
    {
        actualValue = actual;
        checkValue = expected;
    }
}
