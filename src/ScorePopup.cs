/*
 * Load sets the label and starts a coroutine that lifts the object RISE_HEIGHT units over
 * LIFE_TIME seconds, then destroys it.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Points shown over a cell: rises for a moment, then removes itself.
/// </summary>
public class ScorePopup : MonoBehaviour
{
    private const float LIFE_TIME = 0.8f;
    private const float RISE_HEIGHT = 40f;

    [SerializeField]
    private UILabel label;

    public void Load(int score)
    {
        label.text = score.ToString();
        StartCoroutine(Rise());
    }

    public void SetPosition(Vector3 position)
    {
        transform.position = position;
    }

    IEnumerator Rise()
    {
        float passed = 0f;
        while (passed < LIFE_TIME)
        {
            yield return null;
            passed += Time.deltaTime;
            // Each frame adds its share of the rise: at 60 fps, 40 × 0.0167 / 0.8 ≈ 0.83 units,
            // about 40 in all.
            transform.position += new Vector3(0f, RISE_HEIGHT * Time.deltaTime / LIFE_TIME, 0f);
        }
        Destroy(gameObject);
    }
}
