/*
 * Pairs two movie clip pools cut from one prefab, a bird clip and its boom clip, both named by the
 * id suffix.
 */
using UnityEngine;

public class BirdContent
{
	public MovieClipPoolHelper bird { get; private set; }
	public MovieClipPoolHelper boom { get; private set; }

	public BirdContent(GameObject prefab, int id)
	{
		bird = new MovieClipPoolHelper(prefab, "bird_" + id);
		boom = new MovieClipPoolHelper(prefab, "bird_boom_" + id);
	}

	public void Clear()
	{
		bird.Clear();
		boom.Clear();
	}
}
