// Stand-in for TouchScript's tap and meta gestures; the host raises the taps (written for this project; not TouchScript's code).
using System;
using UnityEngine;

namespace TouchScript.Gestures {
    public class TouchPoint {
        public Vector2 Position { get; }
    }

    public class MetaGestureEventArgs : EventArgs {
        public TouchPoint Touch { get; }
    }

    public class TapGesture : MonoBehaviour {
        public event EventHandler<EventArgs> Tapped;

        // A tap reaches only objects active in the hierarchy.
        public void Tap() {
            if (!gameObject.activeInHierarchy) return;
            try { Tapped?.Invoke(this, EventArgs.Empty); } catch (Exception e) { Engine.Report(e); }
        }
    }

    // Nothing raises these: the host gives no touches, so handlers are not kept.
    public class MetaGesture : MonoBehaviour {
        public event EventHandler<MetaGestureEventArgs> TouchBegan { add { } remove { } }
        public event EventHandler<MetaGestureEventArgs> TouchMoved { add { } remove { } }
        public event EventHandler<MetaGestureEventArgs> TouchEnded { add { } remove { } }
    }
}
