using MLAPI;
using UnityEngine;

public class HelloWorldPlayer : NetworkBehaviour
{
    /// <summary>
    /// Moves this object to a new random spot.
    /// </summary>
    public void Move()
    {
        transform.position = new Vector3(Random.Range(-3f, 3f), 1f, Random.Range(-3f, 3f));
    }
}
