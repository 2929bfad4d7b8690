/*
 * Draws a full-screen backing texture with a stream of randomly sized, spinning cards falling over
 * it. Each update has a one-in-ten chance to spawn a card. The card is handed to the animation
 * Manager to move and rotate, and this component keeps it in a list only so it can draw it. That
 * list is trimmed to the 500 newest cards. The static SetState switches the first exact
 * CardBackground among the game's components on or off, and creates one only when turning it on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prideza.Input;
using Prideza.UI.Animation;
using BasicEffect = Prideza.UI.Animation.BasicEffect;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prideza.UI
{
    public class CardBackground : DrawableGameComponent
    {
        private Random _rng;
        /// <summary>
        /// Cards in spawn order, oldest first; a card stays here, and keeps being drawn, until the
        /// 500-card cap pushes it out.
        /// </summary>
        private List<PlayingCard> _dropCards;
        private SpriteBatch _spriteBatch;
        private Texture2D _backing;

        public CardBackground(Game game)
            : base(game)
        {
            _rng = new Random();
            _dropCards = new List<PlayingCard>();
        }

        public override void Initialize()
        {
            _backing = Game.Content.Load<Texture2D>("Back");
            _spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            // DrawOrder 0 places this background before components with higher DrawOrder values,
            // so menus draw on top of it.
            DrawOrder = 0;
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // Next(10) returns 0 to 9, so a card spawns on about one update in ten.
            int chance = _rng.Next(10);
            if (chance == 9)
            {
                MakeDropCard();
            }

            if (_dropCards.Count > 500)
            {
                // Trimming from the front drops the oldest cards; with 503 cards, the first 3 go.
                _dropCards.RemoveRange(0, _dropCards.Count - 500);
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            _spriteBatch.Begin();
            // The backing is drawn first and stretched to the render bounds so every card appears
            // over it.
            _spriteBatch.Draw(_backing, CommonGraphics.Render.Bounds, Color.White);
            foreach (PlayingCard card in _dropCards)
            {
                card.Draw(_spriteBatch);
            }
            _spriteBatch.End();

            base.Draw(gameTime);
        }

        protected void MakeDropCard()
        {
            // Picks one of 64 card indices, 0 to 63.
            PlayingCard dropCard = new PlayingCard(CommonGraphics.CardSheet, _rng.Next(64));
            dropCard.UseValue = true;
            float xPosition = _rng.Next(CommonGraphics.Render.Width);
            dropCard.Location = new Vector2(xPosition, 0);
            //Between 0.5 and 1.5
            double scale = _rng.NextDouble() + 0.5;
            dropCard.Scale = (float)scale;
            double rotation = _rng.NextDouble() * Math.PI;
            dropCard.Rotation = (float)rotation;
            // Spin speed is up to 5π, and a coin flip on the next line gives it a sign so cards
            // turn either way.
            double rotationVelocity = _rng.NextDouble() * 5 * Math.PI;
            if (_rng.NextDouble() > 0.5)
            {
                rotationVelocity = rotationVelocity * -1;
            }

            //Take 0.5 to 3s
            int duration = _rng.Next(2500) + 500;
            BasicEffect bounce = new BasicEffect(dropCard, duration, new Vector2(0, CommonGraphics.Render.Height), 1, (float)rotationVelocity);
            Manager.AddAnimation(bounce);

            _dropCards.Add(dropCard);
        }

        public static void SetState(Game game, bool state)
        {
            // Matches the exact type, so a subclass of CardBackground would not be found; when
            // none exists and state is false, nothing happens.
            CardBackground background = (CardBackground)game.Components.FirstOrDefault<IGameComponent>(gc => gc.GetType() == typeof(CardBackground));
            if (background != null)
            {
                background.Enabled = state;
                background.Visible = state;
            }
            else if (state)
            {
                game.Components.Add(new CardBackground(game));
            }
        }
    }
}
