/*
 * Keeps one static, name-keyed library of sound effects and two volume settings shared by the
 * whole game. LoadContent must run before Play, because Play reads the dictionary that LoadContent
 * builds. LoadContent also sets both volumes to 1, which raises each change event. Play looks a
 * sound up by name and plays it at the current effects volume. Listeners learn of volume changes
 * through static events, which are raised with a null sender.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System;
using System.Collections.Generic;
namespace Prideza.UI
{
    public class CommonSounds
    {
        private static float _fxVolume;
        private static float _musicVolume;
        private static Dictionary<string, SoundEffect> _library;
        /// <summary>
        /// The constructor is private, so the class is used only through its static members.
        /// </summary>
        private CommonSounds()
        {
        }
        public static event System.EventHandler FXVolumeChanged;
        public static event System.EventHandler MusicVolumeChanged;
        public static float FXVolume
        {
            get
            {
                return _fxVolume;
            }
            set
            {
                _fxVolume = value;
                // The event fires on every assignment, even when the value does not change; the
                // sender is null because the property is static.
                if (FXVolumeChanged != null)
                {
                    FXVolumeChanged(null, System.EventArgs.Empty);
                }
            }
        }
        public static float MusicVolume
        {
            get
            {
                return _musicVolume;
            }
            set
            {
                _musicVolume = value;
                if (MusicVolumeChanged != null)
                {
                    MusicVolumeChanged(null, System.EventArgs.Empty);
                }
            }
        }
        public static void LoadContent(Game game)
        {
            // Each call builds a fresh dictionary, so calling LoadContent a second time does not
            // collide with keys from the earlier load.
            _library = new Dictionary<string, SoundEffect>();
            _library.Add("Blip", game.Content.Load<SoundEffect>("Audio\\Blip"));
            _library.Add("Click", game.Content.Load<SoundEffect>("Audio\\ButtonPress"));
            _library.Add("CardSlide", game.Content.Load<SoundEffect>("Audio\\CardSlide"));
            _library.Add("GainPoints", game.Content.Load<SoundEffect>("Audio\\GainPoints"));
            _library.Add("ItemCancelled", game.Content.Load<SoundEffect>("Audio\\ItemCancelled"));
            _library.Add("ItemSelected", game.Content.Load<SoundEffect>("Audio\\ItemSelected"));
            _library.Add("Lose", game.Content.Load<SoundEffect>("Audio\\Lose"));
            _library.Add("LosePoints", game.Content.Load<SoundEffect>("Audio\\LosePoints"));
            _library.Add("NotAllowed", game.Content.Load<SoundEffect>("Audio\\NotAllowed"));
            _library.Add("OutOfCards", game.Content.Load<SoundEffect>("Audio\\OutofCards"));
            _library.Add("PlayCard", game.Content.Load<SoundEffect>("Audio\\PlayCard"));
            _library.Add("Win", game.Content.Load<SoundEffect>("Audio\\Win"));
            // Assigning through the properties rather than the fields raises both change events,
            // so listeners that subscribed before loading pick up the starting volume of 1.
            FXVolume = 1f;
            MusicVolume = 1f;
        }
        public static void Play(string sound)
        {
            // Unknown names are ignored rather than throwing, but a null name throws from
            // ContainsKey.
            if (_library.ContainsKey(sound))
            {
                // Pitch and pan are both 0, so only FXVolume changes how a sound plays;
                // MusicVolume is not read here.
                _library[sound].Play(FXVolume, 0f, 0);
            }
        }
    }
}
