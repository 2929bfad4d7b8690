/*
 * Plays a list of full-screen images one at a time. Each image starts black-tinted, fades to a
 * white tint over a 3000 duration, then fades back to black before the next one starts. The first
 * image is set up on the first Update, and each fade's completion handler moves on only if its
 * target is still the current image. Confirm or Pause skips to the next image at once. After the
 * last image the skip handlers are removed and SplashFinished is raised.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Prideza.Input;
using Prideza.UI.Animation;

#endregion // Using Directives

namespace Prideza.UI.Menu
{
    public class Splash : DrawableGameComponent
    {
        private List<Texture2D> _screens;
        private int _currentScreen;
        private bool _bumpReady;
        private Element _bump;
        private SpriteBatch _spriteBatch;

        public EventHandler SplashFinished;

        /// <summary>
        /// Copies the given textures into its own list, so later changes to the caller's list do
        /// not affect the sequence.
        /// </summary>
        public Splash( Microsoft.Xna.Framework.Game game,
            List<Texture2D> screens ) : base( game )
        {
            _currentScreen = 0;
            _bumpReady = false;
            _screens = new List<Texture2D>();
            _screens.AddRange( screens );
        }

        /// <summary>
        /// Loads each named texture through the game's content manager at construction, in list
        /// order.
        /// </summary>
        public Splash( Microsoft.Xna.Framework.Game game,
            List<string> screenNames ) : base( game )
        {
            _screens = new List<Texture2D>();
            foreach ( string name in screenNames )
            {
                _screens.Add( Game.Content.Load<Texture2D>( name ) );
            }
        }

        public override void Initialize()
        {
            _spriteBatch = new SpriteBatch( Game.GraphicsDevice );

            IControl control = (IControl)Game.Services.GetService( typeof( IControl ) );
            // Both buttons skip the current image; these subscriptions last until the last image
            // is passed.
            control.ConfirmPressed += SkipBump;
            control.PausePressed += SkipBump;

            base.Initialize();
        }

        public override void Update( GameTime gameTime )
        {
            // The first image is created lazily here; _bump is never null again afterwards, so
            // this runs once.
            if ( _bump == null ) { CreateBump( _currentScreen ); }
            base.Update( gameTime );
        }

        public override void Draw( GameTime gameTime )
        {
            _spriteBatch.Begin();
            
            // Once the last image is passed, _bumpReady stays false and nothing is drawn.
            if ( _bumpReady ) { _bump.Draw( _spriteBatch ); }

            _spriteBatch.End();
            base.Draw( gameTime );
        }

        protected void CreateBump( int index )
        {
            _bump = new Element( _screens[index] );
            _bump.Tint = Microsoft.Xna.Framework.Color.Black;
            _bump.Location = new Vector2( CommonGraphics.Render.Width / 2, CommonGraphics.Render.Height / 2 );
            // Per-axis ratios of render size to texture size, so each image is stretched to fill
            // the render area whatever its own aspect.
            _bump.Size = new Vector2(
                (float)CommonGraphics.Render.Width / _screens[_currentScreen].Width,
                (float)CommonGraphics.Render.Height / _screens[_currentScreen].Height );
            _bumpReady = true;

            FadeEffect fade = new FadeEffect( _bump, 3000, Microsoft.Xna.Framework.Color.White );
            fade.EffectFinished += FinishFadeIn;
            Manager.AddAnimation( fade );
        }

        protected void FinishFadeIn( object sender, EffectFinishedEventArgs e )
        {
            // A skip replaces _bump before its fade-in finishes, so a fade-in for an older image
            // ends here without starting a fade-out.
            if ( e.EffectTarget == _bump )
            {
                FadeEffect fade = new FadeEffect( _bump, 3000, Microsoft.Xna.Framework.Color.Black );
                fade.EffectFinished += FinishFadeOut;
                Manager.AddAnimation( fade );
            }
        }

        protected void FinishFadeOut( object sender, EffectFinishedEventArgs e )
        {
            // A fade of a screen that was skipped, or of the last screen once the splash has
            // finished, advances nothing.
            if ( _bumpReady && e.EffectTarget == _bump ) { AdvanceBump(); }
        }

        protected void SkipBump( object sender, EventArgs e )
        {
            AdvanceBump();
        }

        /// <summary>
        /// Shared by skipping and by a finished fade-out; clearing _bumpReady first hides the old
        /// image until CreateBump makes the next one ready.
        /// </summary>
        protected void AdvanceBump()
        {
            _bumpReady = false;
            ++_currentScreen;

            if ( _currentScreen < _screens.Count )
            {
                CreateBump( _currentScreen );
            }
            else
            {
                IControl control = (IControl)Game.Services.GetService( typeof( IControl ) );
                control.ConfirmPressed -= SkipBump;
                control.PausePressed -= SkipBump;

                if ( SplashFinished != null ) { SplashFinished( this, EventArgs.Empty ); }
            }
        }
    }
}
