/*
 * Holds two clip pools built from one prefab, for the clew gem and its blast under the given color
 * id; Clear empties both.
 */
using UnityEngine;public class ClewContent {
   public ClewContent( GameObject prefab ,int id ) {
      gemHelper  = new MovieClipPoolHelper( prefab ,"klubok_gem_" + id );
      blastHelper  = new MovieClipPoolHelper( prefab ,"klubok_blast_" + id );
   }
   public MovieClipPoolHelper gemHelper { get; private set; }
   public MovieClipPoolHelper blastHelper { get; private set; }
   public void Clear() {
      gemHelper.Clear();
      blastHelper.Clear();
   }
}
