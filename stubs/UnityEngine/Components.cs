// Stand-in for Unity's built-in components (camera, renderers, colliders, animators, audio, canvas; Mesh and MeshFilter are in Mesh.cs): plain state holders.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged "MainCamera", as in Unity.</summary>
        public static Camera main => FrameLoop.SceneObjects().Where(g => g.activeInHierarchy && g.tag == "MainCamera")
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
        // Screen and world map one to one.
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Ray ScreenPointToRay(Vector3 position) => new Ray(new Vector3(position.x, position.y, 0f), Vector3.forward);
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; } = new Material();
        public int sortingOrder { get; set; }
        protected virtual Vector3 LocalSize => Vector3.zero;
        public Bounds bounds => new Bounds(transform.position, Vector3.Scale(LocalSize, transform.lossyScale));
        public override string DescribeForDump() => enabled && material.mainTexture != null ? "texture " + material.mainTexture.name : null;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public bool flipX { get; set; }
        protected override Vector3 LocalSize => sprite == null ? Vector3.zero : new Vector3(sprite.rect.width / sprite.pixelsPerUnit, sprite.rect.height / sprite.pixelsPerUnit, 0f);
        public override string DescribeForDump() => enabled && sprite != null ? "sprite " + sprite.name : null;
    }

    public class MeshRenderer : Renderer { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Animator : Behaviour
    {
        /// <summary>The state last played and the triggers set since (nothing is animated).</summary>
        public string state { get; private set; }
        public readonly List<string> triggers = new List<string>();
        /// <summary>Each state's clip length and the method that its end event calls (a view line gives them).</summary>
        internal List<(string state, float length, string method)> stateEnds = new List<(string, float, string)>();
        int plays;
        public void Play(string stateName)
        {
            state = stateName; triggers.Clear();
            int play = ++plays;
            // As Unity's animation events: the method on the animator's object, unless another state was played meanwhile.
            foreach (var end in stateEnds.Where(e => e.state == stateName))
                FrameLoop.After(end.length, () => { if (plays == play && !destroyed && gameObject.activeInHierarchy) gameObject.SendMessage(end.method); });
        }
        public void SetTrigger(string name) => triggers.Add(name);
        public override string DescribeForDump() => state == null ? null : "animator " + state;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float volume { get; set; } = 1f;
        /// <summary>Clips played, in order (nothing is heard).</summary>
        public readonly List<AudioClip> played = new List<AudioClip>();
        public void Play() { if (clip != null) played.Add(clip); }
        public void PlayDelayed(float delay) => Play();
        public void PlayOneShot(AudioClip oneShot) { if (oneShot != null) played.Add(oneShot); }
        public void PlayOneShot(AudioClip oneShot, float volumeScale) => PlayOneShot(oneShot);
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public enum TextAlignment { Left, Center, Right }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class CanvasRenderer : Component
    {
        public float alpha { get; private set; } = 1f;
        public void SetAlpha(float alpha) => this.alpha = alpha;
    }
}
