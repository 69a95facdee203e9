using UnityEngine;

public class ParticleSystemAutoDestroy : MonoBehaviour
{
   public float delay = 0;   // destroy after finished + "delay" seconds

   void Start()
   {
      // Needs a ParticleSystem here; anything outliving duration plus delay vanishes.
      Destroy(this.gameObject, GetComponent<ParticleSystem>().duration + delay);
   }
}
