/*
 * Controls a player's token sprite. It moves the token along paths, scales and tints it by a share
 * value, and shows queen and changeling markers. It can also keep a line from the token to the
 * owning player's panel, updated every LateUpdate while shown.
 */
using UnityEngine;
using DG.Tweening;

public class ViewPlayerToken : MonoBehaviour
{
    [Header("Prefabs")]
    public GameObject TexturedLinePrefab;
    public GameObject[] Delta;
    public GameObject[] Queen;
    public GameObject[] Changling;

    private TexturedLine myLine;
    private Transform myPlayerArea;
    private SpriteRenderer myRenderer;
    private bool myQShowLine;
    private Transform myTransform;

    // LOGIC

    void Awake()
    {
        myRenderer = GetComponentInChildren<SpriteRenderer>();
        // Each token owns one line instance, created hidden.
        myLine = Instantiate(TexturedLinePrefab).GetComponent<TexturedLine>();
        myLine.gameObject.SetActive(false);
        myQShowLine = false;
        myTransform = GetComponent<Transform>();
    }

    void LateUpdate()
    {
        if (!myQShowLine)
            return;
        float dist = Logic.I.GameView.OverlayCanvas.planeDistance;
        // To the right of x -3.64, the line runs to the panel's "In-Hand Icon" child. Otherwise it
        // collapses to a point at the panel. Both cases need a player area while the line is
        // shown.
        if (transform.position.x > -3.64)
            myLine.setLine(transform.position, myPlayerArea.Find("In-Hand Icon").position, dist + 0.25f, 0.03f);
        else
            myLine.setLine(myPlayerArea.position, myPlayerArea.position, dist + 0.25f, 0.03f);
    }

    /// <summary>
    /// Shows or hides the line object; LateUpdate keeps a shown line between token and panel.
    /// </summary>
    public void showLine(bool qShow, Transform playerArea = null)
    {
        myQShowLine = qShow;
        // Hiding with the default clears the area, so the next show must pass it again.
        myPlayerArea = playerArea;
        myLine.gameObject.SetActive(qShow);
    }

    public void moveTo(float delay, float duration, params Vector3[] pos)
    {
        // A Catmull-Rom path through the points, after the delay, with the token facing its
        // direction of travel.
        transform.DOPath(pos, duration, PathType.CatmullRom, PathMode.TopDown2D)
                    .SetDelay(delay)
                    .SetEase(Ease.OutQuad)
                    .SetLookAt(0.001f);
    }

    public void replaceIcon(Sprite icon)
    {
        myRenderer.sprite = icon;
    }

    public void resize(int share, int queens, int changlings)
    {
        // Positive shares grow the token by 0.25 per step, so share 2 gives scale 1.5. Negative
        // shares shrink it by 0.10 per step, so -2 gives 0.8.
        float scalar = 1f;
        if (share > 0)
            scalar += 0.25f * share;
        else if (share < 0)
            scalar += 0.10f * share;
        transform.DOScale(scalar * Vector3.one, 2.5f)
                    .SetEase(Ease.OutElastic);
        Delta[0].SetActive(share == 1 || share == -1);
        Delta[1].SetActive(share == 2 || share == -2);
        Color c = (share >= 0) ? Color.green : Color.black;
        Delta[0].GetComponent<SpriteRenderer>().color = c;
        Delta[1].GetComponent<SpriteRenderer>().color = c;
        // Shares of ±1 blend 20% of green or black with white, and ±2 blend 40%. Other values keep
        // the previous tint and show no delta marker.
        if (share == 0)
            myRenderer.color = Color.white;
        if (share == -1)
            myRenderer.color = 0.2f * c + 0.8f * Color.white;
        if (share == -2)
            myRenderer.color = 0.4f * c + 0.6f * Color.white;
        if (share == 1)
            myRenderer.color = 0.2f * c + 0.8f * Color.white;
        if (share == 2)
            myRenderer.color = 0.4f * c + 0.6f * Color.white;

        // Each marker array needs at least six entries. Queens fill from the front. Changelings
        // fill from the back, so 2 shows Changling[5] and [4].
        for (int i = 0; i < 6; i++)
        {
            Queen[i].SetActive(i < queens);
        }
        for (int i = 0; i < 6; i++)
        {
            Changling[5 - i].SetActive(i < changlings);
        }
    }
}
