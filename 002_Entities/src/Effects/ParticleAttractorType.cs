/*
 * Four attractor modes for particles: linear, move, spherical and self.
 */
namespace Effects
{
    public enum ParticleAttractorType
    {
        Linear,
        Move,
        Spherical,
        Self
    }
}
