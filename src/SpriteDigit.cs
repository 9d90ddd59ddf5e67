/*
 * Shows a number as one tk2dSprite per decimal figure, named prefix plus figure, in colour or
 * grey. Sprites are created on demand and kept in digits for reuse; extra ones are hidden, not
 * destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A level number drawn with one digit sprite per figure, centred on the object; a level not yet
/// open uses the grey digits.
/// </summary>
public class SpriteDigit : MonoBehaviour
{
    [SerializeField]
    private string colorPrefix = "digit_";
    [SerializeField]
    private string grayPrefix = "digit_bw_";
    [SerializeField]
    private float digitWidth = 14f;

    private readonly List<tk2dSprite> digits = new List<tk2dSprite>();

    public void Load(int number, bool isAvailable)
    {
        // A negative number puts '-' in text, so one sprite name ends with '-'.
        string text = number.ToString();
        string prefix = isAvailable ? colorPrefix : grayPrefix;

        while (digits.Count < text.Length)
        {
            GameObject digit = new GameObject("Digit" + digits.Count);
            digit.transform.parent = transform;
            digit.transform.localScale = Vector3.one;
            digits.Add(digit.AddComponent<tk2dSprite>());
        }

        // Centres the row: for 3 figures at width 14, left is -14, giving x of -14, 0 and 14.
        float left = -(text.Length - 1) * digitWidth * 0.5f;
        for (int i = 0; i < digits.Count; i++)
        {
            bool used = i < text.Length;
            digits[i].gameObject.SetActive(used);
            if (used)
            {
                digits[i].SetSprite(prefix + text[i]);
                digits[i].transform.localPosition = new Vector3(left + i * digitWidth, 0f, 0f);
            }
        }
    }
}
