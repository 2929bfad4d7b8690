/*
 * Plays randomly chosen songs one after another, with fades in and out. Initialize reads the song
 * names and starts a background worker. Its first run loads a random current song and a different
 * next song. On completion, the current song starts at zero volume, and the worker is rewired so
 * later runs only load the next song. Update switches to the preloaded song near the end of each
 * track, restarts the worker, and scales volume during the first and last ten seconds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;

namespace Prideza.UI.Music
{
    public class MusicManager : GameComponent
    {
        /// <summary>
        /// Set on the worker thread by LoadSongs and replaced by Update when a track changes.
        /// </summary>
        protected Song _currentSong;
        protected Song _nextSong;
        private List<string> _songList;
        private Random _rng;
        private BackgroundWorker _loader;

        public MusicManager(Game game) : base(game)
        {
            _rng = new Random();
        }

        public override void Initialize()
        {
            _songList = Game.Content.Load<List<string>>(@"Music\SongList");

            _loader = new BackgroundWorker();
            _loader.DoWork += new DoWorkEventHandler(LoadSongs);
            _loader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SongLoaded);
            _loader.RunWorkerAsync();

            base.Initialize();
        }

        protected void LoadSongs(object sender, DoWorkEventArgs e)
        {
            int currentIndex = _rng.Next(_songList.Count);
            _currentSong = Game.Content.Load<Song>(@"Music\" + _songList[currentIndex]);
            LoadNextSong(sender, e);
        }
        protected void SongLoaded(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!e.Cancelled)
            {
                // Starting at zero volume lets Update's fade-in raise the volume over the first
                // ten seconds.
                MediaPlayer.Volume = 0.0f;
                MediaPlayer.Play(_currentSong);
                // The completion handler is also removed, so later worker runs never call Play
                // again from here.
                _loader.DoWork -= LoadSongs;
                _loader.RunWorkerCompleted -= SongLoaded;
                _loader.DoWork += LoadNextSong;
            }
        }
        protected void LoadNextSong(object sender, DoWorkEventArgs e)
        {
            int nextIndex = _rng.Next(_songList.Count);
            // Retries until the name differs from the current song. With only one distinct name in
            // the list, that song is taken again.
            while (_songList[nextIndex].Equals(_currentSong.Name) && _songList.Any(name => !name.Equals(_currentSong.Name)))
            {
                nextIndex = _rng.Next(_songList.Count);
            }
            // The loaded song becomes current only when Update switches tracks.
            _nextSong = Game.Content.Load<Song>(@"Music\" + _songList[nextIndex]);
        }

        public override void Update(GameTime gameTime)
        {
            if (_currentSong != null)
            {
                double remainingTime = _currentSong.Duration.TotalSeconds - MediaPlayer.PlayPosition.TotalSeconds;
                // When less than a second is left, or the track has already ended, the preloaded
                // song starts and the worker begins loading the one after it.
                if (remainingTime < 1.0 || (MediaPlayer.State == MediaState.Stopped && _nextSong != null))
                {
                    MediaPlayer.Play(_nextSong);
                    _currentSong = _nextSong;

                    // A new load starts only if the worker is idle.
                    if (!_loader.IsBusy)
                    {
                        _loader.RunWorkerAsync();
                    }
                }
                else if (remainingTime < 10)
                {
                    // Fade-out scales with time left; for example, 4 seconds remaining and a music
                    // volume of 0.8 gives 0.4 * 0.8 = 0.32.
                    MediaPlayer.Volume = (float)remainingTime / 10 * CommonSounds.MusicVolume;
                }
                else if (MediaPlayer.PlayPosition.TotalSeconds < 10)
                {
                    // Fade-in rises from zero to full music volume over the first ten seconds.
                    MediaPlayer.Volume = (float)MediaPlayer.PlayPosition.TotalSeconds / 10 * CommonSounds.MusicVolume;
                }
                else
                {
                    MediaPlayer.Volume = CommonSounds.MusicVolume;
                }
            }
            base.Update(gameTime);
        }
    }
}
