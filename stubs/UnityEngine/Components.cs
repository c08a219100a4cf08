// Stand-in for UnityEngine's built-in components and assets: Camera, Canvas, Light, renderers, Material, Sprite, audio, TextMesh, Animator, ParticleSystem, inspector attributes (written for this project; not Unity's code).
using System;

namespace UnityEngine {
    // Data of built-ins is public or [SerializeField], so Instantiate copies it.
    public class Camera : Behaviour {
        // The first Camera on an active object of the scene.
        public static Camera main {
            get {
                foreach (var g in Engine.objects) {
                    if (g.destroyed || !g.activeInHierarchy) continue;
                    var c = g.GetComponent<Camera>();
                    if (c is not null) return c;
                }
                return null;
            }
        }

        // Nothing is drawn, so screen space is world space.
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public class Canvas : Behaviour {
        public float planeDistance = 100f;
    }

    public class Light : Behaviour {
        public float intensity = 1f;
        public float spotAngle = 30f;
    }

    public class Renderer : Component {
        [SerializeField] Material myMaterial;
        bool myQOwnMaterial;

        // Reading gives this renderer its own copy of the material, as Unity does.
        public Material material {
            get {
                if (!myQOwnMaterial) {
                    myMaterial = myMaterial is null ? new Material() : new Material(myMaterial);
                    myQOwnMaterial = true;
                }
                return myMaterial;
            }
            set {
                myMaterial = value;
                myQOwnMaterial = false;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Material : Object {
        public Color color = Color.white;

        public Material() { }
        public Material(Material source) {
            name = source.name;
            color = source.color;
        }
    }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour {
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) {
            if (clip is not null) Console.Out.WriteLine("(sound) " + clip.name);
        }
    }

    public class TextMesh : Component {
        [SerializeField] string myText = "";

        public string text {
            get => myText;
            set => Engine.Show(name, ref myText, value);
        }
    }

    public class Animator : Behaviour {
        public string LastTrigger { get; private set; }

        public void SetTrigger(string name) => LastTrigger = name;
    }

    public class ParticleSystem : Component { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute {
        public HeaderAttribute(string header) { }
    }
}
