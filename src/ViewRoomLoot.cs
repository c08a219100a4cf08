/*
 * Shows a room's loot value on labels and scales the loot model by level. A zero value fades the
 * room's lights and hides the labels.
 */
using UnityEngine;

public class ViewRoomLoot : MonoBehaviour
{
    public TextMesh[] LootValueLabel;
    public Transform LootModelTransform;
    public Transform LootTransform;
    private static float[] myLevelScales = new float[] { 0.67f, 1f, 1.33f };

    public void setLootValue(int level, int val)
    {
        foreach (TextMesh label in LootValueLabel)
            label.text = "$" + val;
        // Level must be 0, 1 or 2, which give scales of 0.67, 1 and 1.33. Any other level is out
        // of range.
        LootModelTransform.localScale = Vector3.one * myLevelScales[level];
        if (val == 0)
            deactivate();
    }

    public GameObject getDeparticledLoot()
    {
        // Disables every particle child and returns the loot object itself, not a copy.
        ParticleSystem[] particles = LootTransform.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem p in particles)
            p.gameObject.SetActive(false);
        return LootTransform.gameObject;
    }

    public void deactivate()
    {
        // Requires a ViewRoomLights on the same object, and fades its lights to zero.
        GetComponent<ViewRoomLights>().changeLightPercent(0f);
        foreach (TextMesh label in LootValueLabel)
            label.gameObject.SetActive(false);
    }
}
