/*
 * Holds one bank layout's widgets and adds product rows to its grid. AddItem initializes the
 * controller on the loaded prefab before NGUITools.AddChild instantiates it under the grid, so the
 * new child starts from that state. It returns the child's fourth and third transforms as button
 * and icon, so the prefab's child order matters.
 */
using UnityEngine;

public class WindowBankView : MonoBehaviour
{
    [SerializeField] public GameObject closeBtn;
    [SerializeField] public GameObject freeBtn;
    [SerializeField] public UISprite background;
    [SerializeField] public UIGrid itemsGrid;
    [SerializeField] public UILabel label;
    [SerializeField] public UILabel freeMoney;

    public WindowBankItemStruct AddItem(WindowBankItem item)
    {
        var container = itemsGrid.gameObject;
        var prefab = PrefabHelper.GetPrefab("Windows/WindowBank/WindowBankItem");
        var bankItemController = prefab.GetComponent<WindowBankItemController>();
        bankItemController.Initialize(item);
        GameObject itemGameObject = NGUITools.AddChild(container, prefab);
        // GetChild(3) is passed as the button and GetChild(2) as the icon; reordering the prefab's
        // children changes what the click handlers attach to.
        var bankItemStruct = WindowBankItemStruct.CreateNew(itemGameObject.transform.GetChild(3).gameObject, itemGameObject.transform.GetChild(2).gameObject);
        return bankItemStruct;
    }
}

/// <summary>
/// Pairs the clickable button and icon objects of one added item.
/// </summary>
public class WindowBankItemStruct
{
    public GameObject button;
    public GameObject icon;

    public static WindowBankItemStruct CreateNew(GameObject button, GameObject icon)
    {
        var o = new WindowBankItemStruct
        {
            button = button,
            icon = icon,
        };
        return o;
    }
}
