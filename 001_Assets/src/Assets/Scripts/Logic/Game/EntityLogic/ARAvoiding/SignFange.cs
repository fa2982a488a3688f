/*
 * Hides this object's mesh while it overlaps a trigger whose name contains SignEnd or Arrows_move,
 * and shows it again when a DestroyObstacles collider leaves. The GameObject and its collider stay
 * active the whole time.
 */
using GameFramework.Event;
using GameFramework.WebRequest;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class SignFange : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
    void OnTriggerStay(Collider other)
    {
        if (other.transform.name.Contains("SignEnd"))
        {
            this.transform.GetComponent<MeshRenderer>().enabled = false;
        }
        if (other.transform.name.Contains("Arrows_move"))
        {
            this.transform.GetComponent<MeshRenderer>().enabled = false;
        }
    }
    void OnTriggerExit(Collider other)
    {
        if (other.transform.name.Contains("DestroyObstacles"))
        {
            this.transform.GetComponent<MeshRenderer>().enabled = true;
        }
    }
}
