/*
 * Cheese marker for a mouse row, placed one cell past the row's last enabled cell, which fires the
 * Animate trigger on its Animator every six seconds.
 */
using UnityEngine;

public class MouseMechanicsCheese : MonoBehaviour
{
    private const int ANIMATION_INTERVAL = 6;

    [SerializeField]
    private Animator animator;

    private void Start()
    {
        // The first trigger comes after six seconds, then one every six seconds.
        InvokeRepeating("Animate", ANIMATION_INTERVAL, ANIMATION_INTERVAL);
    }

    private void Animate()
    {
        animator.SetTrigger("Animate");
    }

    public static MouseMechanicsCheese Create(CellData cell)
    {
        var go = Instantiate(Resources.Load("MouseMechanicsCheese")) as GameObject;
        var instance = go.GetComponent<MouseMechanicsCheese>();
        instance.CalculatePosition(cell);
        return instance;
    }

    public void Remove()
    {
        Destroy(gameObject);
    }

    private void CalculatePosition(CellData mouseMechanicCell)
    {
        transform.parent = PlayPanel.instance.transform.Find("CellLayer");
        var p = transform.localPosition;
        p.y = -mouseMechanicCell.row * PlayPanel.CELL_HEIGHT;
        // With a last enabled column of 7 the cheese sits at 8 * CELL_WIDTH, and y goes down one
        // CELL_HEIGHT per row.
        p.x = FindLastCol(mouseMechanicCell) * PlayPanel.CELL_WIDTH + PlayPanel.CELL_WIDTH;
        transform.localPosition = p;
    }

    private int FindLastCol(CellData cell)
    {
        // Walks right until the next cell is missing or disabled.
        if (cell.rightCell == null || !cell.rightCell.enabled)
        {
            return cell.col;
        }

        return FindLastCol(cell.rightCell);
    }
}
