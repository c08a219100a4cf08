using DG.Tweening;
using UnityEngine;

/// <summary>
/// Sends a swarm of bats flying out of a room; each bat is destroyed when its flight ends.
/// </summary>
public class ViewBatGenerator : MonoBehaviour
{
    public GameObject BatPrefab;
    public int SwarmSize = 6;
    public float FlightTime = 2f;
    public float FlightDistance = 30f;

    public void swarm(ModelRoom room)
    {
        Vector3 start = View.roomPosition(room.Pos);
        for (int i = 0; i < SwarmSize; i++)
        {
            float angle = Random.Range(0f, 2 * Mathf.PI);
            GameObject bat = Instantiate(BatPrefab, start, Quaternion.identity);
            bat.transform.SetParent(transform, true);
            bat.transform.DOMove(start + FlightDistance * new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0), FlightTime)
                .SetEase(Ease.InQuad);
            Destroy(bat, FlightTime);
        }
    }
}
