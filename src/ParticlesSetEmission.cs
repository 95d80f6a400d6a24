/*
 * Applies one preset from properties, chosen by index, to the emission module of every listed
 * particle system. The preset sets the rate range, emission type and enabled flag. The index
 * defaults to 0 and must be within properties.
 */
using UnityEngine;

public class ParticlesSetEmission : MonoBehaviour {

    [System.Serializable]
    public class EmissionProperties {
        public float rateMin, rateMax;
        public ParticleSystemEmissionType type;
        public bool enable = true;
    }

    public ParticleSystem[] particles;

    public EmissionProperties[] properties;

    private ParticleSystem.EmissionModule emission;

    public void ChangeAllEmission(int index = 0) {
        for(int i = 0; i < particles.Length; i++) {
            // The emission module is a handle onto the particle system, so assignments through the
            // copy take effect.
            emission = particles[i].emission;
            emission.rate = new ParticleSystem.MinMaxCurve(properties[index].rateMin, properties[index].rateMax);
            emission.type = properties[index].type;
            emission.enabled = properties[index].enable;
        }
    }
}
