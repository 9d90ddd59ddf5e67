/*
 * A singleton that survives scene loads and owns every pooled visual content set: one per color,
 * one per guidable rune gem, and single effect, cell, garbage and hungry-cat sets. Awake publishes
 * the instance. Init tears down and rebuilds the color and rune sets from the libraries, and the
 * lookups return the built sets. InitHungryCat creates the hungry-cat set on its own, from a phase
 * count.
 */
using UnityEngine;using System.Collections.Generic;public class ContentHelper : MonoBehaviour {
   public SpecialEffectsContent specialEffect { get; private set; }
   public CellContent cellContent { get; private set; }
   public MovableGarbageContent movableGarbageContent { get; private set; }
   public AntilineGarbageContent antilineGarbageContent { get; private set; }
   public HungryCatContent HungryCatContent { get; private set; }
   #region Cache
   public static ContentHelper instance { get; private set; }
   private readonly Dictionary<int ,ColorContent> colorDict = new Dictionary<int ,ColorContent>();
   private readonly Dictionary<int ,RuneContent> runeDict = new Dictionary<int ,RuneContent>();
   /// <summary>
   /// instance is only valid after this runs, and a second ContentHelper would overwrite it.
   /// </summary>
   private void Awake() {
      instance = this;
      DontDestroyOnLoad( gameObject );
   }
   public void Init() {
      // Releases the pools of any previous Init first; dictionary entries are then overwritten by
      // id, not removed.
      Clear();
      ColorContent colorContent = null;
      foreach( var color in ColorLibrary.instance.items ) {
         colorContent = new ColorContent(color);
         colorDict[color.id] = colorContent;
      }
      var gemPrefab = Resources.Load<GameObject>( "Gems/gems" );
      RuneContent runeContent = null;
      foreach( var gemID in GemLibrary.instance.guidableGemList ) {
         runeContent = new RuneContent( gemPrefab ,GetRuneID( gemID ) );
         runeDict[gemID] = runeContent;
      }
      specialEffect = new SpecialEffectsContent();
      cellContent = new CellContent();
      movableGarbageContent = new MovableGarbageContent();
      antilineGarbageContent = new AntilineGarbageContent();
   }
   public void PreloadGems( int count ) {
   }
   /// <summary>
   /// Gem ids outside the five listed map to an empty clip id.
   /// </summary>
   private string GetRuneID( int id ) {
      switch( id ) {
         case 6: return "1";
         case 10: return "2";
         case 11: return "3";
         case 18: return "18";
         case 19: return "19";
         default: return string.Empty;
      }
   }
   public ColorContent GetColor( ColorLibItem color ) {
      foreach( var pair in colorDict ) {
         if( pair.Key == color.id ) {
            return pair.Value;
         }
      }
      return null;
   }
   /// <summary>
   /// Uses the dictionary indexer, so an id not in guidableGemList throws KeyNotFoundException
   /// instead of returning null as GetColor does.
   /// </summary>
   public RuneContent GetRune( int gemID ) {
      return runeDict[gemID];
   }
   #endregion
   public void InitHungryCat( int phaseCount ) {
      HungryCatContent = new HungryCatContent( phaseCount );
   }
   public void Clear() {
      foreach( var color in colorDict.Values ) {
         color.Clear();
      }
      foreach( var rune in runeDict.Values ) {
         rune.Clear();
      }
      // The null checks cover Clear running before Init, or before InitHungryCat has created these
      // sets.
      if( specialEffect != null ) {
         specialEffect.Clear();
      }
      if( cellContent != null ) {
         cellContent.Clear();
      }
      if( movableGarbageContent != null ) {
         movableGarbageContent.Clear();
      }
      if( antilineGarbageContent != null ) {
         antilineGarbageContent.Clear();
      }
      if( HungryCatContent != null ) {
         HungryCatContent.Clear();
      }
   }
}
