/*
 * Declares two callback contracts: one receives banner ad load, load-failure, shown and clicked
 * events, the other receives integer results for storage and coarse-location permission requests.
 */
namespace AppodealAds.Unity.Common
{
    public interface IBannerAdListener
    {
        void onBannerLoaded (bool isPrecache);

        void onBannerFailedToLoad ();

        void onBannerShown ();

        void onBannerClicked ();
    }

    public interface IPermissionGrantedListener
    {
        void writeExternalStorageResponse(int result);

        void accessCoarseLocationResponse(int result);
    }
}
