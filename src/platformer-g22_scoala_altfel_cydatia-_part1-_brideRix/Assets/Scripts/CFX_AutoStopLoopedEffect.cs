/*
 * Counts down effectDuration each time the object is enabled, then stops the particle system with
 * its children and disables any CFX_Demo_Translate on the same object.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoStopLoopedEffect : MonoBehaviour
{
    public float effectDuration = 2.5f;

    private float d;

    void OnEnable()
    {
        //START
        d = effectDuration;
    }

    void Update()
    {
        //STOP BY TIME
        if (d > 0)
        {
            // Runs only while the timer is positive, so the stop happens once per enable.
            d -= Time.deltaTime;
            if (d <= 0)
            {
                GetComponent<ParticleSystem>().Stop(true);
                
                CFX_Demo_Translate trans = this.gameObject.GetComponent<CFX_Demo_Translate>();
                if (trans != null) trans.enabled = false;
            }
        }
    }
}
