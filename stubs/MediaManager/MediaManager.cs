// Stand-in for Plugin.MediaManager (not served here): the device's media player, with only the
// members the app calls, in the namespaces its usings name. It plays no sound and opens no
// connection: Play queues the item as Current and moves the state through Buffering to Playing,
// Stop moves it to Stopped, and each change raises StateChanged.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MediaManager.Library;
using MediaManager.Media;
using MediaManager.Playback;
using MediaManager.Player;
using MediaManager.Queue;

namespace MediaManager
{
    public static class CrossMediaManager
    {
        public static IMediaManager Current { get; } = new MediaManagerImplementation();
    }

    public interface IMediaManager : IPlaybackManager
    {
        IMediaQueue Queue { get; }
        Task<IMediaItem> Play(string uri);
        bool IsPlaying();
    }

    public static class MediaItemsExtensions
    {
        /// <summary>Nothing to refresh: the stand-in reads no metadata from a stream.</summary>
        public static Task UpdateMediaItems(this IList<IMediaItem> mediaItems) => Task.CompletedTask;
    }

    class MediaManagerImplementation : IMediaManager
    {
        public IMediaQueue Queue { get; } = new MediaQueue();
        public MediaPlayerState State { get; private set; } = MediaPlayerState.Stopped;
        public event EventHandler<StateChangedEventArgs> StateChanged;

        public bool IsPlaying() => State == MediaPlayerState.Playing;

        public Task<IMediaItem> Play(string uri)
        {
            IMediaItem item = new MediaItem { MediaUri = uri };
            // Each call adds to MediaItems without clearing it, so the queue grows with every Play
            // and earlier items stay. Plugin.MediaManager's Play(string uri) clears the queue
            // before it adds the new item.
            Queue.MediaItems.Add(item);
            Queue.Current = item;
            SetState(MediaPlayerState.Buffering);
            SetState(MediaPlayerState.Playing);
            return Task.FromResult(item);
        }

        public Task Stop()
        {
            SetState(MediaPlayerState.Stopped);
            return Task.CompletedTask;
        }

        void SetState(MediaPlayerState state)
        {
            if (State == state) return;
            State = state;
            StateChanged?.Invoke(this, new StateChangedEventArgs { State = state });
        }
    }

    class MediaQueue : IMediaQueue
    {
        public IMediaItem Current { get; set; }
        public ObservableCollection<IMediaItem> MediaItems { get; } = new ObservableCollection<IMediaItem>();
    }

    class MediaItem : IMediaItem
    {
        public string MediaUri { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public event EventHandler<MetadataChangedEventArgs> MetadataUpdated;
    }
}

namespace MediaManager.Library
{
    public interface IMediaItem
    {
        string MediaUri { get; set; }
        string Title { get; set; }
        string Artist { get; set; }
        event EventHandler<MetadataChangedEventArgs> MetadataUpdated;
    }
}

namespace MediaManager.Media
{
    public class MetadataChangedEventArgs : EventArgs
    {
        public IMediaItem MediaItem { get; set; }
    }
}

namespace MediaManager.Playback
{
    public interface IPlaybackManager
    {
        MediaPlayerState State { get; }
        event EventHandler<StateChangedEventArgs> StateChanged;
        Task Stop();
    }

    public class StateChangedEventArgs : EventArgs
    {
        public MediaPlayerState State { get; set; }
    }
}

namespace MediaManager.Player
{
    public enum MediaPlayerState { Stopped, Buffering, Playing }
}

namespace MediaManager.Queue
{
    public interface IMediaQueue
    {
        IMediaItem Current { get; set; }
        ObservableCollection<IMediaItem> MediaItems { get; }
    }
}
