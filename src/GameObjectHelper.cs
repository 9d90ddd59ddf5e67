/*
 * Runs a depth-first search by name: it checks the parent itself first, then each child subtree in
 * order, and returns the first match. Only the top-level call (depth 0) throws when nothing
 * matches. Nested calls return null so the search can go on.
 */
using UnityEngine;
using System;

public class GameObjectHelper
{
    public static GameObject FindChild(GameObject parent, string childName, ulong depth = 0)
    {
        if (parent.name == childName)
        {
            return parent;
        }

        for (int i = 0; i < parent.transform.childCount; i++)
        {
            GameObject result = FindChild(parent.transform.GetChild(i).gameObject, childName, depth + 1);

            if (result != null)
            {
                return result;
            }
        }

        if (depth == 0)
        {
            throw new System.Exception("Child '" + childName + "' not found");
        }
        else
        {
            return null;
        }
    }
}
