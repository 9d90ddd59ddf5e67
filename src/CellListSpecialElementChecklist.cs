/*
 * Scans a level's cells and records, in static fields, which special elements appear and which
 * library items their upgrade chains can reach. The constructor runs Load at once. Every field is
 * static, and Load only ever sets flags to true or adds entries, so a second checklist built
 * before Clear merges with the first. Shell, block, dirt and chest items are recorded by walking
 * each item's nextCellElement chain through CellElementLibrary, so later stages count as present
 * too. Clear resets all of it between levels.
 */
using System.Collections.Generic;public class CellListSpecialElementChecklist {
   #region Data
   /// <summary>
   /// Load sets each flag when any cell has that element, and the flag stays true until Clear.
   /// </summary>
   public static bool hasHungryCat;
   public static bool hasBlock;
   public static bool hasFloor;
   public static bool hasShell;
   public static bool hasChameleon;
   public static bool hasFetter;
   public static bool hasPortal;
   public static bool hasQuicksand;
   public static bool hasTornado;
   public static bool hasColoredShell;
   public static bool hasRuneReciever;
   public static bool hasPortalConverter;
   /// <summary>
   /// Each dictionary is created on first need and is null again after Clear, so null means no such
   /// element was found; values are only ever set to true.
   /// </summary>
   public static Dictionary<CellElementLibItem , bool> blockDict;
   public static Dictionary<CellElementLibItem , bool> shellDict;
   public static Dictionary<CellElementLibItem , bool> dirtDict;
   public static Dictionary<CellElementLibItem , bool> chestDict;
   /// <summary>
   /// Keyed by color rather than by element, and filled only from colored shells.
   /// </summary>
   public static Dictionary<ColorLibItem , bool> shellColorDict;
   public static Dictionary<CellElementLibItem , bool> coloredShellLibItemDict;
   #endregion
   #region First methods
   public CellListSpecialElementChecklist( List<CellData> list ) {
      Load( list );
   }
   #endregion
   #region Second methods
   private void Load( List<CellData> list ) {
      foreach( var cell in list ) {
         if( cell.hasFetter ) {
            hasFetter = true;
         }
         if( cell.hasQuicksand ) {
            hasQuicksand = true;
         }
         if( cell.hasTornado ) {
            hasTornado = true;
         }
         if( cell.hasPortal ) {
            hasPortal = true;
         }
         if( cell.hasPortalColorConverter ) {
            hasPortalConverter = true;
         }
         if( cell.hasRuneReceiver ) {
            hasRuneReciever = true;
         }
         if( cell.hasFloor ) {
            hasFloor = true;
         }
         if (cell.hasChameleon) {
            hasChameleon = true;
         }
         if( cell.hasHungryCatPosition ) {
            hasHungryCat = true;
         }
         // A colored shell feeds the two colored dictionaries and never shellDict, and a plain
         // shell does the reverse, so hasShell and hasColoredShell stay independent.
         if( cell.shell != null ) {
            if( cell.shell.isColored ) {
               TryFillColoredShellList( cell );
               TryFillShellColorList( cell );
               hasColoredShell = true;
            } else {
               TryFillShellList( cell );
               hasShell = true;
            }
         }
         if( cell.block != null ) {
            TryFillBlockList( cell );
            hasBlock = true;
         }
         // Dirt and chests set no flag of their own; their presence shows only as dirtDict or
         // chestDict being non-null.
         if( cell.HasDirt ) {
            TryFillDirtList( cell );
         }
         if( cell.chest != null ) {
            TryFillChestList( cell );
         }
      }
   }
   private void TryFillShellColorList( CellData cell ) {
      if( shellColorDict == null ) {
         shellColorDict = new Dictionary<ColorLibItem , bool>();
      }
      // One entry per color, so a later cell with the same shell color returns here without
      // change.
      if( shellColorDict.ContainsKey( cell.shellColor ) && shellColorDict[cell.shellColor] ) {
         return;
      }
      shellColorDict[cell.shellColor] = true;
   }
   private void TryFillColoredShellList( CellData cell ) {
      if( coloredShellLibItemDict == null ) {
         coloredShellLibItemDict = new Dictionary<CellElementLibItem , bool>();
      }
      // Marks the cell's shell, then follows nextCellElement until GetItem yields null. Stopping
      // at an already marked item ends a chain that loops back and skips work another cell already
      // did: with A→B→C, a later cell holding B returns at once.
      if( coloredShellLibItemDict.ContainsKey( cell.shell ) && coloredShellLibItemDict[cell.shell] ) {
         return;
      }
      coloredShellLibItemDict[cell.shell] = true;
      var libItem = CellElementLibrary.instance.GetItem( cell.shell.nextCellElement );
      while( libItem != null ) {
         if( coloredShellLibItemDict.ContainsKey( libItem ) && coloredShellLibItemDict[libItem] ) {
            break;
         }
         coloredShellLibItemDict[libItem] = true;
         libItem = CellElementLibrary.instance.GetItem( libItem.nextCellElement );
      }
   }
   /// <summary>
   /// The same chain walk as the colored version, but into shellDict.
   /// </summary>
   private void TryFillShellList( CellData cell ) {
      if( shellDict == null ) {
         shellDict = new Dictionary<CellElementLibItem , bool>();
      }
      if( shellDict.ContainsKey( cell.shell ) && shellDict[cell.shell] ) {
         return;
      }
      shellDict[cell.shell] = true;
      var libItem = CellElementLibrary.instance.GetItem( cell.shell.nextCellElement );
      while( libItem != null ) {
         if( shellDict.ContainsKey( libItem ) && shellDict[libItem] ) {
            break;
         }
         shellDict[libItem] = true;
         libItem = CellElementLibrary.instance.GetItem( libItem.nextCellElement );
      }
   }
   /// <summary>
   /// Marks the block and every later stage in its chain; a start item that is already marked
   /// returns early.
   /// </summary>
   private void TryFillBlockList( CellData cell ) {
      if( blockDict == null ) {
         blockDict = new Dictionary<CellElementLibItem , bool>();
      }
      if( blockDict.ContainsKey( cell.block ) && blockDict[cell.block] ) {
         return;
      }
      blockDict[cell.block] = true;
      var libItem = CellElementLibrary.instance.GetItem( cell.block.nextCellElement );
      while( libItem != null ) {
         if( blockDict.ContainsKey( libItem ) && blockDict[libItem] ) {
            break;
         }
         blockDict[libItem] = true;
         libItem = CellElementLibrary.instance.GetItem( libItem.nextCellElement );
      }
   }
   /// <summary>
   /// cell.dirt is read without a null check, so this relies on Load having seen HasDirt true.
   /// </summary>
   private void TryFillDirtList( CellData cell ) {
      if( dirtDict == null ) {
         dirtDict = new Dictionary<CellElementLibItem , bool>();
      }
      if( dirtDict.ContainsKey( cell.dirt ) && dirtDict[cell.dirt] ) {
         return;
      }
      dirtDict[cell.dirt] = true;
      var libItem = CellElementLibrary.instance.GetItem( cell.dirt.nextCellElement );
      while( libItem != null ) {
         if( dirtDict.ContainsKey( libItem ) && dirtDict[libItem] ) {
            break;
         }
         dirtDict[libItem] = true;
         libItem = CellElementLibrary.instance.GetItem( libItem.nextCellElement );
      }
   }
   /// <summary>
   /// The same chain walk for chests, reached only when cell.chest is non-null.
   /// </summary>
   private void TryFillChestList( CellData cell ) {
      if( chestDict == null ) {
         chestDict = new Dictionary<CellElementLibItem , bool>();
      }
      if( chestDict.ContainsKey( cell.chest ) && chestDict[cell.chest] ) {
         return;
      }
      chestDict[cell.chest] = true;
      var libItem = CellElementLibrary.instance.GetItem( cell.chest.nextCellElement );
      while( libItem != null ) {
         if( chestDict.ContainsKey( libItem ) && chestDict[libItem] ) {
            break;
         }
         chestDict[libItem] = true;
         libItem = CellElementLibrary.instance.GetItem( libItem.nextCellElement );
      }
   }
   /// <summary>
   /// An instance method that resets shared static state, so it affects every checklist; nulling
   /// the dictionaries lets the next Load rebuild them from scratch.
   /// </summary>
   public void Clear() {
      hasHungryCat = false;
      hasBlock = false;
      hasFloor = false;
      hasShell = false;
      hasChameleon = false;
      hasFetter = false;
      hasPortal = false;
      hasQuicksand = false;
      hasTornado = false;
      hasColoredShell = false;
      hasRuneReciever = false;
      hasPortalConverter = false;
      blockDict = null;
      shellDict = null;
      shellColorDict = null;
      dirtDict = null;
      chestDict = null;
      coloredShellLibItemDict = null;
   }
   #endregion
}
