/*
 * Builds and owns the movie clip pools for cell decorations, all cut from the special tiles
 * prefab. Fixed pools cover the generator, quicksand, portals and fetter, while one ShellContent
 * per shell or block item in the element library is stored by that item's id. Preload fills the
 * parts pools ahead of use, the getters hand out ShellContent or raw prefabs, and Clear empties
 * every pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class CellContent
{
	private static int GENERATOR_ID = 10;
	private static int QUICKSAND_ID = 6;
	private static int INPUT_PORTAL_ID = 7;
	private static int OUTPUT_PORTAL_ID = 8;

	private static int OUTPUT_COLOR_PORTAL_ID = 12;

	private static int FETTER_ID = 5;

	public MovieClipPoolHelper gemGenerator { get; private set; }
	public MovieClipPoolHelper quicksandShell { get; private set; }
	public MovieClipPoolHelper inputPortal { get; private set; }
	public MovieClipPoolHelper outputPortal { get; private set; }
    public MovieClipPoolHelper outputColorConverterPortal { get; private set; }
    public MovieClipPoolHelper fetterShell { get; private set; }
	public MovieClipPoolHelper fetterPartsFront { get; private set; }

	private Dictionary<int, ShellContent> shellDict = new Dictionary<int, ShellContent>();
	private Dictionary<int, ShellContent> blockDict = new Dictionary<int, ShellContent>();

	public CellContent()
	{
		GameObject prefab = Resources.Load<GameObject>("SpecialTiles/specialTiles");
		gemGenerator = new MovieClipPoolHelper(prefab, ("shell_" + GENERATOR_ID));
		quicksandShell = new MovieClipPoolHelper(prefab, ("shell_" + QUICKSAND_ID));
		inputPortal = new MovieClipPoolHelper(prefab, ("shell_" + INPUT_PORTAL_ID));
		outputPortal = new MovieClipPoolHelper(prefab, ("shell_" + OUTPUT_PORTAL_ID));

		outputColorConverterPortal = new MovieClipPoolHelper(prefab, ("shell_" + OUTPUT_COLOR_PORTAL_ID));

		fetterShell = new MovieClipPoolHelper(prefab, ("shell_" + FETTER_ID));

		fetterPartsFront = new MovieClipPoolHelper(prefab, ("parts_front_" + FETTER_ID));

        ShellContent content;
		
		// A repeated library id overwrites the earlier ShellContent, so each id keeps one entry.
		foreach (var l in CellElementLibrary.instance.shellItems)
		{
			content = new ShellContent(prefab, GetCellID(l));
            shellDict[l.id] = content;
		}

		foreach (var l in CellElementLibrary.instance.blockItems)
		{
			content = new ShellContent(prefab, GetCellID(l));
            blockDict[l.id] = content;
        }
    }
	public void Preload()
	{
		// Fills pools ahead of use: 20 fetter parts, plus 30 front parts for each shell and each
		// block.
		fetterPartsFront.Fill(20);

        foreach (var sc in shellDict.Values)
        {
            sc.partsFront.Fill(30);
        }

        foreach (var bc in blockDict.Values)
        {
            bc.partsFront.Fill(30);
        }
    }

	/// <summary>
	/// Maps a library id to the clip suffix given to ShellContent; for example id 3 yields "5" and
	/// id 9 yields "6". Any id not listed yields an empty string.
	/// </summary>
	private string GetCellID(CellElementLibItem lib)
	{
		switch (lib.id)
		{
			case 1: return "1";
			case 2: return "2";
			case 3: return "5";
			case 4: return "4";
			case 6: return "10";
			case 7: return "3";
			case 9: return "6";
			case 10: return "7";
			case 11: return "8";
            case 12: return "12";
            case 14: return "13";
			default: return string.Empty;
		}
	}

	public ShellContent GetShell(CellElementLibItem lib)
	{
		ShellContent result;
		// On a missing id TryGetValue leaves result null, so callers must handle a null
		// ShellContent.
		shellDict.TryGetValue(lib.id, out result);
		return result;
	}

	public ShellContent GetBlock(CellElementLibItem lib)
	{
		ShellContent result;
		blockDict.TryGetValue(lib.id, out result);
		return result;
	}

	public GameObject GetFloor()
	{
		return Resources.Load<GameObject>("CellElements/special_tile/special_tile");
    }

    public GameObject GetRuneReceiver()
    {
        return Resources.Load<GameObject>("CellElements/special_tile/special_tile");
    }


    /// <summary>
    /// Empties every fixed pool and every ShellContent built in the constructor.
    /// </summary>
    public void Clear()
	{
		gemGenerator.Clear();
		quicksandShell.Clear();
		inputPortal.Clear();
		outputPortal.Clear();
		outputColorConverterPortal.Clear();
		fetterShell.Clear();
		fetterPartsFront.Clear();

		foreach (var sc in shellDict.Values)
		{
			sc.Clear();
		}

        foreach (var bc in blockDict.Values)
        {
            bc.Clear();
        }
    }
}
