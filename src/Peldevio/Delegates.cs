/*
 * Callback types for model events, with and without the sending object.
 */
namespace Peldevio
{
    public delegate void DEvent();
    public delegate void DEventSender(object aSender);
}
