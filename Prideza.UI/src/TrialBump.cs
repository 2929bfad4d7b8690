/*
 * Shows one full-screen trial image until the player presses pause or confirm, then fades it to
 * black and exits the game. Initialize turns off the card background, sets up the image and hooks
 * both buttons to FadeOut. The fade's EffectFinished handler detaches input and calls Game.Exit.
 */
using System;
using Prideza.Input;
using Prideza.UI.Animation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prideza.UI
{
    public class TrialBump : DrawableGameComponent
    {
        private Element _wholeScreen;
        private SpriteBatch _spriteBatch;

        public TrialBump(Game game)
            : base(game)
        {
        }
        
        public override void Initialize()
        {
            // Passing false only disables and hides an existing CardBackground; none is created.
            CardBackground.SetState(Game, false);
            _wholeScreen = new Element(Game.Content.Load<Texture2D>("TrialBump"));
            // The image is centred on the render target.
            _wholeScreen.Location = new Vector2(CommonGraphics.Render.Width / 2, CommonGraphics.Render.Height / 2);
            // Integer division: a 1080-high render and a 480-high texture give a scale of 2, not
            // 2.25, so the image is only ever scaled by whole numbers.
            _wholeScreen.Scale = CommonGraphics.Render.Height / _wholeScreen.Texture.Height;
            _wholeScreen.Tint = Color.White;
            _spriteBatch = new SpriteBatch(Game.GraphicsDevice);

            AttachToControl();

            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            _spriteBatch.Begin();
            _wholeScreen.Draw(_spriteBatch);
            _spriteBatch.End();
            base.Draw(gameTime);
        }

        protected void AttachToControl()
        {
            IControl c = (IControl)Game.Services.GetService(typeof(IControl));
            // Removing before adding keeps exactly one subscription per event.
            c.PausePressed -= FadeOut;
            c.PausePressed += FadeOut;
            c.ConfirmPressed -= FadeOut;
            c.ConfirmPressed += FadeOut;
        }

        protected void DetachFromControl()
        {
            IControl c = (IControl)Game.Services.GetService(typeof(IControl));
            c.PausePressed -= FadeOut;
            c.ConfirmPressed -= FadeOut;
        }

        protected void FadeOut(object sender, EventArgs e)
        {
            // The fade is run by the animation Manager, not by this component's Update.
            FadeEffect eff = new FadeEffect(_wholeScreen, 2500, Color.Black);
            eff.EffectFinished += EffectFinished;
            Manager.AddAnimation(eff);
        }

        protected void EffectFinished(object sender, EffectFinishedEventArgs e)
        {
            // Input is detached before exiting so no further presses reach this component.
            DetachFromControl();
            Game.Exit();
        }
    }
}
