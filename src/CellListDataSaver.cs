/*
 * Snapshots a cell list by wrapping each CellData in its own CellDataSaver, in list order; the
 * shell and chest counts are set separately.
 */
using System.Collections.Generic;using UnityEngine;using DG.Tweening;public class CellListDataSaver {
   public CellListDataSaver( List<CellData> list ) {
      savedList = new List<CellDataSaver>();
      foreach( CellData cell in list ) {
         var saver = new CellDataSaver( cell );
         savedList.Add( saver );
      }
   }
   public List<CellDataSaver> savedList { get; private set; }
   public int shellCount;
   public int currentChestCount;
}
