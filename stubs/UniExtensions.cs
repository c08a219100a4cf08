// Stand-in for the UniExtensions helpers: list extensions, SetLayer and ExtCoroutine (written for this project; not UniExtensions' code).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UniExtensions {
    public static class Extensions {
        public static void Shuffle<T>(this IList<T> list) {
            for (int i = list.Count - 1; i > 0; i--) {
                int j = UnityEngine.Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        // A negative index counts from the end; the default takes the last item.
        public static T Pop<T>(this List<T> list, int index = -1) {
            if (index < 0) index += list.Count;
            T item = list[index];
            list.RemoveAt(index);
            return item;
        }

        public static T Get<T>(this List<T> list, int index) => list[index < 0 ? index + list.Count : index];

        public static void SetLayer(this GameObject go, int layer) {
            go.layer = layer;
            for (int i = 0; i < go.transform.childCount; i++) go.transform.GetChild(i).gameObject.SetLayer(layer);
        }
    }
}

namespace UniExtensions.Async {
    // Walks the wrapped routine, passing on what it yields, until it ends or Abort is called.
    public class ExtCoroutine : IEnumerable {
        readonly IEnumerator myRoutine;
        bool myQAborted;

        public ExtCoroutine(IEnumerator routine) { myRoutine = routine; }

        public void Abort() => myQAborted = true;

        public IEnumerator GetEnumerator() {
            while (!myQAborted && myRoutine.MoveNext()) {
                if (myQAborted) yield break;
                yield return myRoutine.Current;
            }
        }
    }
}
