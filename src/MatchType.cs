using UnityEngine;



public class MatchType
{
	/// <summary>
	/// Both four-piece kinds share coefficient 1.5, and both five-piece kinds share 2.0.
	/// </summary>
	public static MatchType LINE_OF_THREE = new MatchType("line of three", 3, 1.0f);
	public static MatchType LINE_OF_FOUR_HOR = new MatchType("line of four hor", 4, 1.5f);
	public static MatchType LINE_OF_FOUR_VER = new MatchType("line of four ver", 4, 1.5f);
	public static MatchType FIGURE_OF_FIVE = new MatchType("figure of five", 5, 2.0f);
	public static MatchType LINE_OF_FIVE = new MatchType("line of five", 5, 2.0f);

	public MatchType(string title, int size, float scoreCoef)
	{
		this.title = title;
		this.size = size;
		this.scoreCoef = scoreCoef;
	}

	public string title { get; private set; }
	public int size { get; private set; }
	public float scoreCoef { get; private set; }

	/// <summary>
	/// Checks run from the largest pattern down and the first hit wins, so horCounts 3 with
	/// verCounts 2 gives FIGURE_OF_FIVE rather than LINE_OF_FOUR_HOR.
	/// </summary>
	public static MatchType GetByMatchCounts(int horCounts, int verCounts)
	{
		if (horCounts >= 4 || verCounts >= 4)
		{
			return LINE_OF_FIVE;
		}
		if (horCounts >= 2 && verCounts >= 2)
		{
			return FIGURE_OF_FIVE;
		}
		if (verCounts >= 3)
		{
			return LINE_OF_FOUR_VER;
		}
		if (horCounts >= 3)
		{
			return LINE_OF_FOUR_HOR;
		}
		if (horCounts >= 2 || verCounts >= 2)
		{
			return LINE_OF_THREE;
		}

		// Null means both counts are below 2, so callers must handle no match.
		return null;
	}
}
