/*
 * Transport control of a device's playlist, covering play, pause, stop, track stepping and
 * seeking. It raises events when the transport state or the elapsed time changes.
 */
namespace Peldevio.Topology
{
    /// <summary>
    /// Playback of a device's playlist.
    /// </summary>
    public interface IModelServiceMedia
    {
        string TransportState { get; }
        string TrackElapsedTime { get; }
        float TrackPosition { get; }
        void Play();
        void Pause();
        void Stop();
        void Next();
        void Previous();
        void Seek(float aPosition);
        void SeekTracks(int aTrack, string aRelativity);
        event DEvent EEventTransportState;
        event DEvent EEventTrackElapsedTime;
    }
}
