/// <summary>
/// Particle states: Undefined 0, then Potential, Alive and Dead.
/// </summary>
public enum ParticleState
{
    Undefined = 0,
    Potential = 1,
    Alive = 2,
    Dead = 3,
}
