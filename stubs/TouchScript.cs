// Stand-in for TouchScript's tap and meta gestures; the host raises them (written for this project; not TouchScript's code).
using System;
using UnityEngine;

namespace TouchScript.Gestures {
    public class TouchPoint {
        public Vector2 Position { get; }
        public TouchPoint(Vector2 position) { Position = position; }
    }

    public class MetaGestureEventArgs : EventArgs {
        public TouchPoint Touch { get; }
        public MetaGestureEventArgs(TouchPoint touch) { Touch = touch; }
    }

    public class TapGesture : MonoBehaviour {
        public event EventHandler<EventArgs> Tapped;

        // A tap reaches only objects active in the hierarchy.
        public void Tap() {
            if (!gameObject.activeInHierarchy) return;
            try { Tapped?.Invoke(this, EventArgs.Empty); } catch (Exception e) { Engine.Report(e); }
        }
    }

    public class MetaGesture : MonoBehaviour {
        public event EventHandler<MetaGestureEventArgs> TouchBegan;
        public event EventHandler<MetaGestureEventArgs> TouchMoved;
        public event EventHandler<MetaGestureEventArgs> TouchEnded;

        public void BeginTouch(Vector2 position) => Raise(TouchBegan, position);
        public void MoveTouch(Vector2 position) => Raise(TouchMoved, position);
        public void EndTouch(Vector2 position) => Raise(TouchEnded, position);

        void Raise(EventHandler<MetaGestureEventArgs> handler, Vector2 position) {
            if (!gameObject.activeInHierarchy) return;
            try { handler?.Invoke(this, new MetaGestureEventArgs(new TouchPoint(position))); } catch (Exception e) { Engine.Report(e); }
        }
    }
}
