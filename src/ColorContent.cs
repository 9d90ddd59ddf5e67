/*
 * Builds, for one color, the clip pools of every gem-like element plus one shell pool per
 * colored-shell library item. Gem, clew, bird, timer bomb and fish contents share the gems prefab.
 * Shells come from the special tiles prefab, with a clip id picked by GetShellID. Clear releases
 * every pool built here.
 */
using UnityEngine;using System.Collections.Generic;public class ColorContent {
   public ColorContent( ColorLibItem color ) {
      var gemPrefab = Resources.Load<GameObject>( "Gems/gems" );
      gem = new GemContent( gemPrefab ,color.id );
      clew = new ClewContent( gemPrefab ,color.id );
      bird = new BirdContent( gemPrefab ,color.id );
      timerbomb = new TimerBombContent( gemPrefab ,color.id );
      fish = new FishContent( gemPrefab , color.id );
      ShellContent shellContent = null;
      var specialTilesPrefab = Resources.Load<GameObject>( "SpecialTiles/specialTiles" );
      foreach( var shellLib in CellElementLibrary.instance.colorShellItems ) {
         shellContent = new ShellContent( specialTilesPrefab , GetShellID( shellLib ,color ) );
         // Keyed by library item id, so two items with the same id keep only the later one.
         shellDict[shellLib.id] = shellContent;
      }
   }
   /// <summary>
   /// Maps a shell item id and a color id to a clip id string. Colors outside the table fall back:
   /// for item 16 the switch breaks and the last line gives "18", for item 17 the default gives
   /// "19", and any other item id yields "19".
   /// </summary>
   private string GetShellID( CellElementLibItem lib ,ColorLibItem color ) {
      if( lib.id == 16 ) {
         switch( color.id ) {
            case 1: return "18";
            case 2: return "20";
            case 3: return "22";
            case 4: return "24";
            case 5: return "26";
            case 6: return "28";
            case 7: return "34";
            case 8: return "30";
            case 10: return "32";
            default: break;
         }
      } else if( lib.id == 17 ) {
         switch( color.id ) {
            case 1: return "19";
            case 2: return "21";
            case 3: return "23";
            case 4: return "25";
            case 5: return "27";
            case 6: return "29";
            case 7: return "35";
            case 8: return "31";
            case 10: return "33";
            default: return "19";
         }
      }
      return lib.id == 16 ? "18" : "19";
   }
   public GemContent gem { get; private set; }
   public ClewContent clew { get; private set; } 
   public BirdContent bird { get; private set; }
   public TimerBombContent timerbomb { get; private set; }
   public FishContent fish { get; private set; }
   private readonly Dictionary<int ,ShellContent> shellDict = new Dictionary<int ,ShellContent>();
   /// <summary>
   /// Linear search by id that returns null when this color has no shell for that item.
   /// </summary>
   public ShellContent GetShell( CellElementLibItem lib ) {
      foreach( var pair in shellDict ) {
         if( pair.Key == lib.id ) {
            return pair.Value;
         }
      } return null;
   }
   /// <summary>
   /// Preloads only the front part pool of each shell.
   /// </summary>
   public void FillShells( int count ) {
      foreach( var value in shellDict.Values ) {
         value.partsFront.Fill( count );
      }
   }
   public void Clear() {
      gem.Clear();
      clew.Clear();
      bird.Clear();
      timerbomb.Clear();
      fish.Clear();
      foreach( var pair in shellDict ) {
         pair.Value.Clear();
      }
   }
}
