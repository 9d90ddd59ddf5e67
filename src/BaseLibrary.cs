using System;
using System.Collections.Generic;

/// <summary>
/// Base library
/// </summary>
[Serializable]
public abstract class BaseLibrary
{
    /// <summary>
    /// Dictionary of items
    /// </summary>
    protected Dictionary<int, BaseLibItem> itemsDict = new Dictionary<int, BaseLibItem>();
    
    /// <summary>
    /// Init library
    /// </summary>
    public abstract void Init();
    
    /// <summary>
    /// Init library items
    /// </summary>
    /// <param name="itemsList">List of items of library (common case)</param>
    protected void Init<T>(List<T> itemsList)
    {
        foreach (T t in itemsList)
        {
            // Items that are not BaseLibItem become null and make item.id throw.
            BaseLibItem item = (object) t as BaseLibItem;
            
            // Dictionary.Add throws on a duplicate id, so ids in a library must be unique.
            itemsDict.Add(item.id, item);
        }
    }

    /// <summary>
    /// Get item, don't forget to cast down to library item type
    /// </summary>
    /// <param name="id">id of item in library</param>
    /// <returns>library item</returns>
    protected BaseLibItem GetBaseItem(int id)
    {
        BaseLibItem result;
        // An unknown id gives null, not an exception.
        itemsDict.TryGetValue(id, out result);
        return result;
    }
}
