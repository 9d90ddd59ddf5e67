// Stand-in for uniSWF (pumpkin.*): the player's root resource loader, which keeps the asset bundles that movie clips load from.
// The namespaces pumpkin.display, pumpkin.tween and LibUniSWF are imported by src without a type being used; the internal markers only make them exist.
using System.Collections.Generic;
using UnityEngine;

namespace pumpkin.swf
{
    public class BuiltinResourceLoader
    {
        public List<AssetBundle> bundles = new List<AssetBundle>();

        public void addAssetBundle(AssetBundle bundle) { if (bundle != null && !bundles.Contains(bundle)) bundles.Add(bundle); }
        public void removeAssetBundle(AssetBundle bundle) { bundles.Remove(bundle); }
    }

    public class MovieClipPlayer : MonoBehaviour
    {
        public static BuiltinResourceLoader rootResourceLoader = new BuiltinResourceLoader();

        static MovieClipPlayer() { FrameLoop.Resetting += () => rootResourceLoader = new BuiltinResourceLoader(); }
    }
}

namespace pumpkin.display { internal static class NamespaceMarker { } }
namespace pumpkin.tween { internal static class NamespaceMarker { } }
namespace LibUniSWF { internal static class NamespaceMarker { } }
