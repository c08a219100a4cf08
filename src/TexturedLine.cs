using UnityEngine;

/// <summary>
/// A textured strip stretched between two points at a given depth.
/// </summary>
public class TexturedLine : MonoBehaviour
{
    public void setLine(Vector3 from, Vector3 to, float depth, float width)
    {
        Vector3 delta = to - from;
        transform.position = new Vector3(0.5f * (from.x + to.x), 0.5f * (from.y + to.y), depth);
        transform.rotation = Quaternion.Euler(0, 0, Mathf.Rad2Deg * Mathf.Atan2(delta.y, delta.x));
        transform.localScale = new Vector3(new Vector2(delta.x, delta.y).magnitude, width, 1);
    }
}
