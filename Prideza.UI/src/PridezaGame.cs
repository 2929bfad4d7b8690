using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Prideza.Engine.Match;
using Prideza.Input;
using Prideza.UI.Animation;
using Prideza.UI.Menu;

namespace Prideza.UI
{
    /// <summary>
    /// The game: every screen draws into CommonGraphics.Render, which is then scaled to the
    /// window. It opens on the splash screen, then the title menu.
    /// </summary>
    public class PridezaGame : Game
    {
        private GraphicsDeviceManager _graphics;
        private SpriteBatch _spriteBatch;

        public PridezaGame()
        {
            _graphics = new GraphicsDeviceManager(this);
            _graphics.PreferredBackBufferWidth = 1280;
            _graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";

            // The parameters of the first game; the seats stay AI.
            Parameters.WinPoint = 62;
            Parameters.ForceBid = 7;
            Parameters.LowBid = 7;
        }

        protected override void Initialize()
        {
            Components.Add(new GamerServicesComponent(this));
            Components.Add(new Control(this));
            Manager.Create(this);

            // Components are initialized only if they are here before base.Initialize.
            Splash splash = new Splash(this, new List<string> { "Splash" });
            splash.SplashFinished += SplashFinished;
            Components.Add(splash);

            base.Initialize();
        }

        protected override void LoadContent()
        {
            _spriteBatch = new SpriteBatch(GraphicsDevice);
            CommonGraphics.LoadContent(this);
            CommonSounds.LoadContent(this);
        }

        /// <summary>
        /// Runs once, when the splash has shown or skipped its last screen.
        /// </summary>
        private void SplashFinished(object sender, EventArgs e)
        {
            Splash splash = (Splash)sender;
            splash.SplashFinished -= SplashFinished;
            Components.Remove(splash);
            Components.Add(new TitleMenu(this));
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.SetRenderTarget(CommonGraphics.Render);
            GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
            CommonGraphics.RenderToScreen(this, _spriteBatch);
        }
    }
}
