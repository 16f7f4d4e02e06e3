/*
 * Callback type that carries the ModelMediaServer an event concerns.
 */
namespace Peldevio.Topology
{
    public delegate void DMediaServerEvent(ModelMediaServer aModelMediaServer);
}
