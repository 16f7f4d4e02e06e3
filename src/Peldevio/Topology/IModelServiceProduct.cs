/*
 * Product state of a name, a room, standby and a selectable source index among SourceCount
 * sources. Each changeable value has an event that carries the sender.
 */
namespace Peldevio.Topology
{
    /// <summary>
    /// What a product and its phantom stand-in both offer.
    /// </summary>
    public interface IModelServiceProduct
    {
        string Model { get; }
        string Name { get; }
        string Room { get; }
        string SelectName { get; }
        uint SourceCount { get; }
        uint SourceIndex { get; set; }
        bool Standby { get; set; }
        string Type { get; }
        string SourceType(uint aSourceIndex);
        event DEventSender EEventName;
        event DEventSender EEventRoom;
        event DEventSender EEventStandby;
        event DEventSender EEventSourceIndex;
    }
}
