/*
 * Keeps this object under the first child of the ARAvoiding entity group and, unless its name
 * marks it as an obstacle or a start or end sign, spins it about its own up axis every frame.
 */
using GameFramework.Event;
using GameFramework.WebRequest;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class EntityRotate : MonoBehaviour
{

    [SerializeField]
    float rotation_speed = 120;
    Transform avoid_t;
    void Start()
    {
        avoid_t = GameObject.Find("Game Framework/Builtin/Entity/Entity Instances/Entity Group - ARAvoiding").transform.GetChild(0);
    }
    void Update()
    {
        // If the parent is gone, look it up again and skip this frame rather than reparent to
        // nothing.
        if (avoid_t == null)
        {
            avoid_t = GameObject.Find("Game Framework/Builtin/Entity/Entity Instances/Entity Group - ARAvoiding").transform.GetChild(0);
            return;
        }
        if (this.transform.parent != avoid_t)
        {
            this.transform.parent = avoid_t;
        }
        if (!this.name.Contains("Obstacle") && !this.name.Contains("SignStart") && !this.name.Contains("SignEnd"))
        {
            // Multiplying on the right turns the object in local space; the default speed of 120
            // gives 60 degrees per second.
            Quaternion rotate_update = Quaternion.AngleAxis(rotation_speed * Time.deltaTime * 0.5f, Vector3.up);
            transform.rotation *= rotate_update;
        }
    }
}
