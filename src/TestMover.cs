using UnityEngine;

/// <summary>
/// Logs the name of every 2D collision and trigger that reaches this object.
/// </summary>
public class TestMover : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        
    }

    void OnCollisionEnter2D(Collision2D coll)
    {
        Debug.Log("Collision: " + coll.gameObject.name);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        Debug.Log("Trigger: " + other.gameObject.name);
    }

    // Update is called once per frame
    void Update()
    {
    }
}
