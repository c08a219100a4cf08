// Stand-in for UnityEngine.UI's Text and Image (written for this project; not Unity's code).
namespace UnityEngine.UI {
    public class Graphic : MonoBehaviour {
        public Color color = Color.white;
    }

    public class Text : Graphic {
        [SerializeField] string myText = "";

        public string text {
            get => myText;
            set => Engine.Show(name, ref myText, value);
        }
    }

    public class Image : Graphic {
        public Sprite sprite;
        public float fillAmount = 1f;
    }
}
