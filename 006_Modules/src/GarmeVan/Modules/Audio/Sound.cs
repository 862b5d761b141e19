/*
 * Plays one audio file through a WPF MediaPlayer that is created lazily and touched only inside
 * calls run on a shared dispatcher, with the `tso` lock guarding the player, cached settings and
 * pending completions. PlayAsync queues playback and returns a task; the task finishes through the
 * `pending` delegate when the media ends, fails, is reloaded or disposed, or when its token is
 * cancelled. A change of default playback device reloads the sound by closing the player, so the
 * next play opens a fresh one. Dispose clears the dispatcher, and later PlayAsync calls fail with
 * ObjectDisposedException.
 */
using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.Modules.Contracts.Audio;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;

namespace GarmeVan.Modules.Audio
{
    public class Sound : JsonRPC.RPCLifeTimeAwareInstance, ISound
    {
        private readonly string file;
        private MediaPlayer player;
        /// <summary>
        /// Cached settings survive Reload and are copied into each new player that EnsurePlayer
        /// creates.
        /// </summary>
        private float volume, speed;
        private readonly object tso = new object();
        private readonly IAudio audio;
        /// <summary>
        /// Multicast delegate that collects one completion per PlayAsync call; CompletePending
        /// takes and clears it as a whole, so each waiting task is finished at most once.
        /// </summary>
        private Action<Exception> pending;
        /// <summary>
        /// Set to null by Dispose; a null dispatcher is how the other members detect disposal.
        /// </summary>
        private SharedDispatcher dispatcher = KnownSharedDispatchers.Utility(StringResolver.GetString(-1889606021));

        public Sound(PlayAudioSettings settings, IAudio audio)
        {
            speed = settings.SpeedRatio;
            volume = settings.Volume;
            file = settings.FilePath;
            this.audio = audio;
            // Unsubscribed in Dispose.
            audio.DefaultPlaybackDeviceChanged += OnPlaybackDeviceChanged;
        }

        private void OnPlaybackDeviceChanged(IAudioDevice _)
        {
            Reload();
        }

        public void Stop()
        {
            // Only halts the player; tasks waiting in `pending` are not completed here.
            dispatcher?.Invoke(() =>
            {
                lock (tso)
                    if (player is not null)
                        player.Stop();
            }, null, StringResolver.GetString(-1889605992), StringResolver.GetString(-1889606021), 37);
        }

        public void Reload()
        {
            dispatcher?.Invoke(() =>
            {
                lock (tso)
                    Reset();
                // Called after leaving the lock; CompletePending takes `tso` itself and runs the
                // completions unlocked.
                CompletePending(null);
            }, null, StringResolver.GetString(-1889605997), StringResolver.GetString(-1889606021), 46);
        }

        /// <summary>
        /// Returns true only when it has just created and opened a player; false tells PlayAsync
        /// that an existing player must be stopped to restart from the beginning.
        /// </summary>
        private bool EnsurePlayer()
        {
            if (player != null)
                return false;

            // Starts muted and is unmuted in OnMediaOpened.
            player = new MediaPlayer
            {
                IsMuted = true,
                Volume = volume,
                SpeedRatio = speed,
            };

            player.MediaOpened += OnMediaOpened;

            player.MediaEnded += (_, _) => Ended?.Invoke(this);
            // Ending completes the waiting tasks successfully, while failure passes the player's
            // exception to them.
            player.MediaEnded += (_, _) => CompletePending(null);
            player.MediaFailed += (_, e) => CompletePending(e.ErrorException);

            // The path must form an absolute URI.
            player.Open(new Uri(file));

            return true;
        }

        public float Volume
        {
            get
            {
                lock (tso)
                    return volume;
            }
            set
            {
                lock (tso)
                {
                    // An equal value returns early without queuing any dispatcher work.
                    if (volume == value)
                        return;
                    volume = value;
                }
                // The lambda rereads the field under the lock, so if two setters race, the player
                // ends with the latest stored value.
                dispatcher?.Invoke(() =>
                {
                    lock (tso)
                        if (player is not null)
                            player.Volume = volume;
                }, null, StringResolver.GetString(-1889605920), StringResolver.GetString(-1889606021), 85);
            }
        }

        public float SpeedRatio
        {
            get
            {
                lock (tso)
                    return speed;
            }
            set
            {
                lock (tso)
                {
                    if (speed == value)
                        return;
                    speed = value;
                }
                dispatcher?.Invoke(() =>
                {
                    lock (tso)
                        if (player is not null)
                            player.SpeedRatio = speed;
                }, null, StringResolver.GetString(-1889605899), StringResolver.GetString(-1889606021), 108);
            }
        }

        public event SoundEventHandler Ended;

        public Task PlayAsync(CancellationToken cancellationToken = default)
        {
            TaskCompletionSource<object> completionSource = new();

            // Checked under the lock so that a concurrent Dispose, which clears the field under
            // the same lock, is seen.
            lock (tso)
                if (dispatcher is null)
                    return Task.FromException(new ObjectDisposedException(StringResolver.GetString(-1889605946)));
                else
                    dispatcher.InvokeAsync(() =>
                    {

                        lock (tso)
                        {
                            // A new player has just been opened; an existing one is stopped so
                            // that Play starts over.
                            if (!EnsurePlayer())
                                player.Stop();

                            // Registered before Play, so an end or failure raised afterward finds
                            // this completion.
                            pending += Complete;

                            player.Play();
                        }

                        // If the token is already cancelled, the callback runs at once;
                        // cancellation ends the task but leaves the player running.
                        cancellationToken.Register(() =>
                        {
                            completionSource.TrySetCanceled();
                            // The task is already cancelled by the line above, so this call
                            // changes nothing.
                            Complete(null);
                        });

                        // Shared by `pending` and the cancellation callback; the Try methods make
                        // the first outcome win.
                        void Complete(Exception exception)
                        {
                            if (exception is null)
                                completionSource.TrySetResult(null);
                            else
                                completionSource.TrySetException(exception);
                        }
                    }, null, StringResolver.GetString(-1889605926), StringResolver.GetString(-1889606021), 128);

            // Returned before the queued work runs.
            return completionSource.Task;
        }

        public override void Dispose()
        {
            base.Dispose();

            audio.DefaultPlaybackDeviceChanged -= OnPlaybackDeviceChanged;

            // Taking the dispatcher and clearing the field under the lock makes PlayAsync calls
            // that start afterward fail instead of queuing work.
            SharedDispatcher closingDispatcher;
            lock (tso)
            {
                closingDispatcher = dispatcher;
                dispatcher = null;
            }
            // The player is closed on the dispatcher before that dispatcher is disposed.
            closingDispatcher?.Invoke(() =>
            {
                lock (tso)
                {
                    player?.Close();
                    player = null;
                }
            }, null, StringResolver.GetString(-1889605846), StringResolver.GetString(-1889606021), 163);
            closingDispatcher?.Dispose();
            // Waiting play tasks end successfully rather than hanging.
            CompletePending(null);
        }

        private void OnMediaOpened(object _, EventArgs __)
        {
            player.IsMuted = false;
        }

        /// <summary>
        /// The delegate is swapped out under the lock and invoked outside it.
        /// </summary>
        private void CompletePending(Exception exception)
        {
            Action<Exception> complete;
            lock (tso)
            {
                complete = pending;
                pending = null;
            }
            complete?.Invoke(exception);
        }

        /// <summary>
        /// Callers hold `tso`; the next EnsurePlayer rebuilds the player.
        /// </summary>
        private void Reset()
        {
            if (player is not null)
            {
                player.Close();
                player = null;
            }
        }
    }
}
