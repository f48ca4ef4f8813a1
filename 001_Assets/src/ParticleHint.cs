/// <summary>
/// Plain Switchable: all show, hide and switch behaviour is inherited.
/// </summary>
public class ParticleHint : Switchable
{
}
