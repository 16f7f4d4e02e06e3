namespace Peldevio.Topology
{
    /// <summary>
    /// The renderer source that a media server is browsed for; ModelMediaServer only keeps it.
    /// </summary>
    public class ModelSourceMediaRenderer
    {
    }
}
