/*
 * Spawns a copy of ParticleA where a left click's ray from the main camera first hits a collider
 * within 200 units.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class FireParticles4 : MonoBehaviour
{
    public GameObject ParticleA;
    void Update()
    {
        RaycastHit hit = new RaycastHit();
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        if (Input.GetMouseButtonDown(0) && Physics.Raycast(ray, out hit, 200))
        {
            GameObject fireP = Instantiate(ParticleA, hit.point, Quaternion.identity);
            // Each spawned copy is destroyed after 12 seconds.
            Destroy(fireP, 12);
        }
    }
}
