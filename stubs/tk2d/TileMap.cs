// Stand-in for 2D Toolkit's tk2dRuntime.TileMap namespace: src imports it (MovieClip.cs) without using a type, so an internal marker only makes it exist.
namespace tk2dRuntime.TileMap { internal static class NamespaceMarker { } }
