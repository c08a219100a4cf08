// Stand-in for UnityEngine.UI's Text and Image (written for this project; not Unity's code).
namespace UnityEngine.UI {
    public class Graphic : MonoBehaviour {
        public Color color = Color.white;
    }

    public class Text : Graphic {
        [SerializeField] string myText = "";

        // Prints "<object name>: <text>" when the text changes: the console is the screen.
        public string text {
            get => myText;
            set {
                value ??= "";
                if (value == myText) return;
                myText = value;
                Engine.Show(name, value);
            }
        }
    }

    public class Image : Graphic {
        public Sprite sprite;
        public float fillAmount = 1f;
    }
}
