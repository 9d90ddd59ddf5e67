/*
 * Shows a number as one sprite per digit, named from the prefix plus the digit character, e.g.
 * "dgt_color_7".
 */
using UnityEngine;

public class ImageDigit : MonoBehaviour
{
    [SerializeField] private tk2dSprite digitPrefab;

    private string valueStr;
    private int length;
    private int width;
    private string spritePrefix;

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Load(int value, bool isColor = true)
    {
        valueStr = value.ToString();

        length = valueStr.Length;
        width = length * 18;
        spritePrefix = "dgt_" + (isColor ? "color_" : "bw_");

        for (int i = 0; i < length; i++)
        {
            var digit = Instantiate(digitPrefab);
            digit.transform.parent = transform;
            // Centres the row on this object, with digits 18 units apart. For 345, width is 54, so
            // the digits sit at x = -18, 0 and 18.
            digit.transform.localPosition = new Vector3(i * 18 - (width - 18) * 0.5f, 0, 0);
            digit.SetSprite(spritePrefix + valueStr[i]);
            digit.MakePixelPerfect();
        }
    }
}
