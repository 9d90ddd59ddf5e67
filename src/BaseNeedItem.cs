/*
 * Base for JSON-built requirements that report emptiness and test whether UserData meets them.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public abstract class BaseNeedItem 
{
    public BaseNeedItem(JToken source)
    {}

    public abstract bool isEmpty { get; }

    public abstract bool TestPlayerMeets(UserData userData);
}
