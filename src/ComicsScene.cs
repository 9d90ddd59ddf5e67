/*
 * Comics scene whose empty Start override replaces the base class startup with nothing.
 */
using UnityEngine;

public class ComicsScene : BaseScene {

	protected override void Start ()
	{
	}
}
