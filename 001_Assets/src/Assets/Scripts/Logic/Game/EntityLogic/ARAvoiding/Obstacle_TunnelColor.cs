/*
 * Gives this renderer one of four materials, chosen at random once in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class Obstacle_TunnelColor : MonoBehaviour
{
    Material _material;
    public Material Material_red;
    public Material Material_yellow;
    public Material Material_blue;
    public Material Material_green;
    System.Random rd;
    int number;
    // Start is called before the first frame update
    void Start()
    {
        // Seeding from a fresh Guid stops tunnels created in the same instant from drawing the
        // same color.
        rd = new System.Random(System.Guid.NewGuid().GetHashCode());
        // The upper bound is exclusive, so 0 to 3 map to red, yellow, green and blue in that
        // order.
        number = rd.Next(0,4);
        switch (number)
        {
            case 0:
                _material = Material_red;
                break;
            case 1:
                _material = Material_yellow;
                break;
            case 2:
                _material = Material_green;
                break;
            case 3:
                _material = Material_blue;
                break;
        }
        GetComponent<Renderer>().material = _material;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
