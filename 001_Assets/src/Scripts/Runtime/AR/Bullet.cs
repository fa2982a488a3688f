using UnityEngine;

namespace com.zalbevia.f09.ar
{
    public class Bullet : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }

        /// <summary>
        /// Any collision with any object removes the bullet.
        /// </summary>
        void OnCollisionEnter(Collision collision)
        {
            Destroy(this.gameObject);
        }
    }
}
