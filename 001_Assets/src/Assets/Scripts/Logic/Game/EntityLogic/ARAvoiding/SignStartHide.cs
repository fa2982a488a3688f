using GameFramework.Event;
using GameFramework.WebRequest;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class SignStartHide : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        this.gameObject.SetActive(true);
    }

    // Update is called once per frame
    void Update()
    {

    }
    /// <summary>
    /// Leaving a DestroyObstacles collider turns the sign off, and nothing here turns it back on.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        if (other.transform.name.Contains("DestroyObstacles"))
        {
            this.gameObject.SetActive(false);
        }
    }
}
