/*
 * Owns the plain-gem clip pool for one color id; Preload fills it ahead of use and Clear empties
 * it.
 */
using UnityEngine;public class GemContent {
   public GemContent( GameObject prefab ,int id ) {
      gemHelper = new MovieClipPoolHelper( prefab ,"gem_" + id );
   }
   public MovieClipPoolHelper gemHelper { get; private set; }
   public void Preload( int count ) {
      gemHelper.Fill( count );
   }
   public void Clear() {
      gemHelper.Clear();
   }
}
