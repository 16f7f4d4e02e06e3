/*
 * Starts and stops a model's subscription, with an event as each takes effect.
 */
namespace Peldevio.Topology
{
    public interface IModelSubscribeable
    {
        bool Subscribe();
        void UnSubscribe();
        event DEventSender EEventSubscribed;
        event DEventSender EEventUnSubscribed;
    }
}
