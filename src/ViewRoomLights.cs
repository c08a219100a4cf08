/*
 * Dims and brightens a set of lights as one percentage of their starting intensity and spot angle.
 * setLightPercent applies a value at once, while changeLightPercent sets a goal that Update eases
 * toward. Below a 2% cutoff the light objects are switched off entirely.
 */
using UnityEngine;

public class ViewRoomLights : MonoBehaviour
{
    public Light[] Lights;
    private float[] Intensities;
    private float[] Angles;
    private static float CUTOFF = 0.02f;
    private float myGoalPercent;
    private float myCurrentPercent = 1f;
    private bool myLightsOn = true;

    // LOGIC

    public void Awake()
    {
        // Records each light's starting values, which act as the 100% level.
        Intensities = new float[Lights.Length];
        Angles = new float[Lights.Length];
        for (int i = 0; i < Lights.Length; i++)
        {
            Intensities[i] = Lights[i].intensity;
            Angles[i] = Lights[i].spotAngle;
        }
    }

    public void setLightPercent(float percent)
    {
        myGoalPercent = myCurrentPercent = Mathf.Clamp01(percent);
        myLightsOn = percent >= CUTOFF;
        for (int i = 0; i < Lights.Length; i++)
        {
            Lights[i].intensity = myCurrentPercent * Intensities[i];
            Lights[i].gameObject.SetActive(myLightsOn);
        }
    }

    public void changeLightPercent(float percent)
    {
        myGoalPercent = Mathf.Clamp01(percent);
    }

    public void Update()
    {
        // Each frame closes deltaTime × 0.4 of the remaining gap, about 0.67% per frame at 60 fps,
        // so changes are slow and approach the goal without quite reaching it.
        myCurrentPercent = Mathf.Lerp(myCurrentPercent, myGoalPercent, Time.deltaTime * 0.4f);

        if (myCurrentPercent < CUTOFF && myLightsOn)
        {
            myLightsOn = false;
            foreach (Light l in this.Lights)
                l.gameObject.SetActive(false);
        }
        else if (myCurrentPercent >= CUTOFF && !myLightsOn)
        {
            myLightsOn = true;
            foreach (Light l in this.Lights)
                l.gameObject.SetActive(true);
        }

        if (myLightsOn)
        {
            for (int i = 0; i < Lights.Length; i++)
            {
                Lights[i].intensity = Intensities[i] * myCurrentPercent;
                // Spot angle scales with the percentage along with intensity.
                Lights[i].spotAngle = Angles[i] * myCurrentPercent;
            }
        }
    }
}
