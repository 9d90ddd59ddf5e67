/*
 * Plays a short landing bounce on a gem view, one step per Update call: down by bounceShift, back
 * to the starting y, then inactive.
 */
using UnityEngine;public class GemBounceProcessor {
   private GemView view;
   private int phase;
   private int normalY;
   private int bounceShift;
   public GemBounceProcessor( GemView view ,float landSpeed ) {
      #region bounce calucation
      // Faster landings dip further: landSpeed 25 gives 3, 12 gives 2 and anything under 10 gives
      // 1, so isActive starts true.
      bounceShift = landSpeed >= 20 ? 3 : landSpeed >= 10 ? 2 : 1;
      #endregion
      this.view = view;
      normalY = (int)view.transform.localPosition.y;
      isActive = bounceShift > 0;
   }
   public bool isActive { get; private set; }
   public void Update() {
      if( !isActive ) {
         return;
      }
      var pos = view.transform.localPosition;
      switch( phase ) {
         case 0:
            pos.y = normalY - bounceShift;
            break;
         case 1:
            pos.y = normalY;
            break;
         default:
            isActive = false;
            break;
      }
      view.transform.localPosition = pos;
      ++phase;
   }
}
