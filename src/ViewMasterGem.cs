/*
 * Shows a gem count on a 3D text label, with an underscore marker for 6 and 9, and switches the
 * whole object off when the count reaches zero.
 */
using UnityEngine;

public class ViewMasterGem : MonoBehaviour
{
    public TextMesh NumbersGemsLabel;
    public GameObject Underscore;

    public void setNumberGems(int num)
    {
        NumbersGemsLabel.text = num.ToString();
        Underscore.SetActive(num == 6 || num == 9);
        // Once deactivated, a later non-zero count changes the text but does not switch the object
        // back on.
        if(num == 0)
            deactivate();
    }

    public void removeLabel()
    {
        NumbersGemsLabel.text = string.Empty;
        Underscore.SetActive(false);
    }

    public void deactivate()
    {
        NumbersGemsLabel.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }
}
