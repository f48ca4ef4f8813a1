/*
 * Sets a particle system's colour, size and looping, and destroys its object once the system is no
 * longer alive. Particles tagged Heat also call Heat on the parent AsteroidMove every frame while
 * they live. Start looks up that parent only for the Heat tag, and Update relies on that lookup.
 */
using UnityEngine;

// Script for particle systems other than explosion
// Receives particle color and size
public class ParticleScript : MonoBehaviour
{
    public ParticleTag particleTag = ParticleTag.Common;
    [SerializeField] private ParticleSystem particleToColor;

    private AsteroidMove asteroid;

    public enum ParticleTag
    {
        Heat,
        Common
        
    }

    public void SetColor(Color color)
    {
        ParticleSystem.MainModule mainModule;
        // Colour goes to particleToColor when it is assigned, and otherwise to this object's own
        // ParticleSystem. SetSize and StopLoop always target the object's own system.
        if (particleToColor == null)
        {
            mainModule = GetComponent<ParticleSystem>().main;
        }
        else
        {
            mainModule = particleToColor.main;
        }

        mainModule.startColor = new Color(color.r, color.g, color.b, color.a);

    }
    
    public void SetSize(float size)
    {
        var mainModule = GetComponent<ParticleSystem>().main;
        mainModule.startSize = size;
    }

    public void StopLoop()
    {
        var mainModule = GetComponent<ParticleSystem>().main;
        mainModule.loop = false;
    }

    private void Start()
    {
        if (particleTag== ParticleTag.Heat)
        {
            asteroid = GetComponentInParent<AsteroidMove>();
        }
    }

    void Update()
    {
        // This check comes before Heat, so a finished system is removed without touching the
        // asteroid.
        if(!GetComponent<ParticleSystem>().IsAlive())
        {
            Destroy(gameObject);
            return;
        }

        if (particleTag == ParticleTag.Heat)
        {
            asteroid.Heat(); 
        }
    }
}
