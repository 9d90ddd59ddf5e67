using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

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
    /// Set by Load; LibraryList.PostLoad calls PostLoad until the library reports done.
    /// </summary>
    public bool isNeedPostLoad { get; protected set; }

    // Empties the typed items list of a library loaded through Load<T>.
    private Action clearItemsList;
    
    /// <summary>
    /// Init library: called once its items are loaded
    /// </summary>
    public abstract void Init();

    /// <summary>
    /// New item for one catalogue entry; libraries with a typed items list load through Load<T> instead.
    /// </summary>
    public virtual BaseLibItem CreateItem()
    {
        throw new InvalidOperationException(GetType().Name + " loads a typed items list");
    }

    /// <summary>
    /// Fills the library from its catalogue key (an array of entries, or an object of them).
    /// </summary>
    public virtual void Load(JToken source)
    {
        Clear();
        foreach (JToken token in Entries(source))
        {
            BaseLibItem item = CreateItem();
            item.Load(token);
            itemsDict.Add(item.id, item);
        }
        Init();
        isNeedPostLoad = true;
    }

    /// <summary>
    /// Load for libraries that keep their items in a typed list; Init then fills the dictionary from it.
    /// </summary>
    protected void Load<T>(List<T> itemsList, JToken source) where T : BaseLibItem, new()
    {
        Clear();
        clearItemsList = itemsList.Clear;
        itemsList.Clear();
        foreach (JToken token in Entries(source))
        {
            T item = new T();
            item.Load(token);
            itemsList.Add(item);
        }
        Init();
        isNeedPostLoad = true;
    }

    private static IEnumerable<JToken> Entries(JToken source)
    {
        if (source == null || source.Type == JTokenType.Null)
            return new JToken[0];
        return source is JObject obj ? obj.PropertyValues() : source.Children();
    }

    /// <summary>
    /// Returns true once the library has finished its post-load work.
    /// </summary>
    public virtual bool PostLoad()
    {
        PostLoadDone();
        return true;
    }

    protected virtual void PostLoadDone()
    {
        isNeedPostLoad = false;
    }

    public virtual void Clear()
    {
        itemsDict.Clear();
        if (clearItemsList != null)
            clearItemsList();
        isNeedPostLoad = false;
    }
    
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
    public BaseLibItem GetBaseItem(int id)
    {
        BaseLibItem result;
        // An unknown id gives null, not an exception.
        itemsDict.TryGetValue(id, out result);
        return result;
    }
}
