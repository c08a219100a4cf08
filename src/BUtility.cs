using UnityEngine;

namespace BUtility {
    public static class ListUtil {
        /// <summary>
        /// True when item equals one of items; serves both ListUtil.In(x, array) and x.In(a, b).
        /// </summary>
        public static bool In<T>(this T item, params T[] items) {
            return System.Array.IndexOf(items, item) >= 0;
        }

        /// <summary>
        /// Picks values[index], so 0 gives the first value.
        /// </summary>
        public static T FastSwitch<T>(this int index, params T[] values) {
            return values[index];
        }
    }

    public static class MathUtil {
        /// <summary>
        /// A whole number from 0 up to, but not including, n.
        /// </summary>
        public static int RandomRange(int n) {
            return Random.Range(0, n);
        }

        public static bool RandomBool {
            get { return Random.value < 0.5f; }
        }

        /// <summary>
        /// -1 or +1 with equal odds.
        /// </summary>
        public static int RandomSign {
            get { return RandomBool ? 1 : -1; }
        }
    }
}
