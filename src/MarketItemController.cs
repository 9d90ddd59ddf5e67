/*
 * Exposes a data property that Load, whose body is empty, never sets.
 */
using UnityEngine;

public class MarketItemController : MonoBehaviour
{
    public MarketLibItem data { get; private set; }

    public void Load(MarketLibItem data)
    {

    }
}
