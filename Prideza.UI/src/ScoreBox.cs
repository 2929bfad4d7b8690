/*
 * Draws two team score panels near the bottom of the screen, each with a label, running total and
 * current hand score, plus a coloured bid line and an animated suit icon while a bid is active.
 * Setting any score property works out the change from the old value and spawns a floating "+n" or
 * "-n" text pop over that team's box. The Animation manager moves and fades each pop, and when the
 * fade ends the pop is removed from the shared pop list. Pops and the suit icon are placed using
 * the box rectangles computed in Initialize.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Prideza.UI.Animation;
using BasicEffect = Prideza.UI.Animation.BasicEffect;

namespace Prideza.UI
{
    public class ScoreBox : DrawableGameComponent
    {

        #region Fields

        Rectangle _leftBox; // local teams score box
        Rectangle _rightBox; // other teams score box

        SpriteBatch _spriteBatch;

        List<TextPop> _scorePops;

        int _localTeamTotal;
        int _otherTeamTotal;

        int _localTeamHandScore;
        int _otherTeamHandScore;

        int _bid;
        bool _yourBid;
        int _suit;

        Element _suitButton;

        #endregion


        #region Properties

        public int LocalTeamTotal
        {
            get { return _localTeamTotal; }
            set
            {
                // Example: total 120 set to 150 gives a "+30" pop. Clearing the hand score and the
                // bid hides the bid line, and that reset spawns no pop of its own.
                int deltaPoints = value - _localTeamTotal;
                _localTeamTotal = value;
                _localTeamHandScore = 0;
                _bid = 0;
                CreateScorePop(deltaPoints, _leftBox);
            }
        }

        public int OtherTeamTotal
        {
            get { return _otherTeamTotal; }
            set
            {
                int deltaPoints = value - _otherTeamTotal;
                _otherTeamTotal = value;
                _otherTeamHandScore = 0;
                _bid = 0;
                CreateScorePop(deltaPoints, _rightBox);
            }
        }

        public int LocalTeamHandScore
        {
            get { return _localTeamHandScore; }
            set
            {
                // Only the change is shown, so setting the same value twice spawns no pop the
                // second time.
                int deltaPoints = value - _localTeamHandScore;
                _localTeamHandScore = value;
                CreateScorePop(deltaPoints, _leftBox);
            }
        }

        public int OtherTeamHandScore
        {
            get { return _otherTeamHandScore; }
            set
            {
                int deltaPoints = value - _otherTeamHandScore;
                _otherTeamHandScore = value;
                CreateScorePop(deltaPoints, _rightBox);
            }
        }

        public int Bid
        {
            get { return _bid; }
            set { _bid = value; }
        }

        public bool YourBid
        {
            get { return _yourBid; }
            set { _yourBid = value; }
        }

        ///<summary> 0==Spade, 1==Clover, 2==Diamond, 3==Heart </summary>
        public int Suit
        {
            // Reads as -1 whenever no bid is active, whatever suit was stored.
            get { return _bid > 0 ? _suit : -1; }
            set
            {
                _suit = value;

                // A negative suit leaves any earlier icon in place; it is drawn only while a bid
                // is active.
                if (_suit > -1)
                {
                    // Picks column _suit on the sheet row that starts at ButtonMetrics.Y, so suit
                    // 2 starts at x = 2 * ButtonMetrics.X.
                    Rectangle suit_src = new Rectangle(_suit * (int)CommonGraphics.ButtonMetrics.X, (int)CommonGraphics.ButtonMetrics.Y,
                                                       (int)CommonGraphics.ButtonMetrics.X, (int)CommonGraphics.ButtonMetrics.Y);

                    _suitButton = new Element(CommonGraphics.ButtonSheet, suit_src);
                    _suitButton.Location = new Vector2(CommonGraphics.Render.Bounds.Center.X, CommonGraphics.Render.Bounds.Center.Y);
                    // Starts at screen centre at a scale that makes the icon 3/16 of the render
                    // width.
                    _suitButton.Scale = (float)CommonGraphics.Render.Width * 3.0f / (suit_src.Width * 16f);
                    _suitButton.Tint = Color.White;

                    // Final scale that makes the icon 1/28.8 of the render width.
                    float movescale = CommonGraphics.Render.Width / (28.8f * suit_src.Width);

                    // The target box depends on _yourBid when Suit is set, so YourBid has to be
                    // set first. The icon's centre lands half its final width plus 20 pixels in
                    // from the box's right edge, 5/12 of the way down.
                    Rectangle box = _yourBid ? _leftBox : _rightBox;
                    float x = (box.X + box.Width) - suit_src.Width * movescale / 2 - 20f;
                    float y = _leftBox.Y + _leftBox.Height * 5.0f / 12.0f;

                    // Passes the offset from the current location to the target and the ratio of
                    // final to starting scale.
                    BasicEffect suitEffect = new BasicEffect(_suitButton, 500, new Vector2(x - _suitButton.Location.X, y - _suitButton.Location.Y), movescale / _suitButton.Scale, 0);
                    Manager.AddAnimation(suitEffect);
                }
            }
        }

        #endregion


        public ScoreBox(Game game)
            : base( game )
        {
            _scorePops = new List<TextPop>();
        }


        #region Methods

        public override void Initialize()
        {
            // Works inside a horizontally centred 4:3 band. At 1280x720 the band is 960 wide from
            // x=160, so the left box is x=256, width 192, y=583, height 144, and the right box
            // starts at x=870.
            int bandWidth = CommonGraphics.Render.Height * 4 / 3;
            int center = CommonGraphics.Render.Width / 2;
            int left = center - bandWidth / 2;

            _leftBox.X = left + bandWidth * 10 / 100;
            _leftBox.Y = CommonGraphics.Render.Height * 81 / 100;
            _leftBox.Width = bandWidth * 20 / 100;
            _leftBox.Height = CommonGraphics.Render.Height * 20 / 100;

            _rightBox.X = left + bandWidth * 74 / 100;
            _rightBox.Y = CommonGraphics.Render.Height * 81 / 100;
            _rightBox.Width = bandWidth * 20 / 100;
            _rightBox.Height = CommonGraphics.Render.Height * 20 / 100;

            // Draws after components with a lower DrawOrder, so the panels sit on top of them.
            DrawOrder = 1;

            base.Initialize();
        }


        protected override void LoadContent()
        {
            // Draw uses this batch, so content must be loaded before the first Draw.
            _spriteBatch = new SpriteBatch( Game.GraphicsDevice );

            base.LoadContent();
        }


        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }


        public override void Draw(GameTime gameTime)
        {
            _spriteBatch.Begin();

            Color teamscolor = Color.White;

            _spriteBatch.DrawString(CommonGraphics.GameFont, "Your Team", new Vector2(_leftBox.X + 20, _leftBox.Y + 20), teamscolor, 0, Vector2.Zero, 1.25f, SpriteEffects.None, 0);
            _spriteBatch.DrawString(CommonGraphics.GameFont, string.Format("Total: {0}\nCurrent: {1}", _localTeamTotal, _localTeamHandScore), new Vector2(_leftBox.X + 25, _leftBox.Y + 50), teamscolor, 0, Vector2.Zero, 1.25f, SpriteEffects.None, 0);

            _spriteBatch.DrawString(CommonGraphics.GameFont, "Their Team", new Vector2(_rightBox.X + 20, _rightBox.Y + 20), teamscolor, 0, Vector2.Zero, 1.25f, SpriteEffects.None, 0);
            _spriteBatch.DrawString(CommonGraphics.GameFont, string.Format("Total: {0}\nCurrent: {1}", _otherTeamTotal, _otherTeamHandScore), new Vector2(_rightBox.X + 25, _rightBox.Y + 50), teamscolor, 0, Vector2.Zero, 1.25f, SpriteEffects.None, 0);

            if (_bid > 0)
            {
                Vector2 line = CommonGraphics.GameFont.MeasureString("M\nM");

                Rectangle box = _yourBid ? _leftBox : _rightBox;
                // Bids above 13 show their doubled value, and the colour calculation caps them at
                // 14. Example: bid 15 shows "Bid: 15 (30)" and uses 14 as the target.
                int orig = (_bid > 13) ? 14 : _bid;
                string bidstr = (_bid > 13) ? string.Format("Bid: {0} ({1})", _bid, _bid * 2) : string.Format("Bid: {0}", _bid);

                // Points still needed by the bidding team, clamped at zero once the bid is met.
                int scorenum = orig - (_yourBid ? _localTeamHandScore : _otherTeamHandScore);
                if (scorenum < 0) scorenum = 0;

                // Colour runs from (1, 0.5, 0.5) while more than half is still needed to pure
                // green when met. Example: target 10 with 7 scored leaves 0.3, giving lerp 0.6 and
                // colour (0.6, 0.7, 0.3).
                float scorepct = (float)scorenum / orig;
                float lerppct = scorepct > 0.5f ? 1.0f : scorepct * 2;
                float green = 1.0f - lerppct / 2;
                float blue = lerppct / 2;

                // Four black copies offset by one pixel diagonally around the coloured draw at
                // (15, 57) form an outline.
                _spriteBatch.DrawString(CommonGraphics.GameFont, bidstr, new Vector2(box.X + 16, box.Y + 58 + line.Y), Color.Black, 0, Vector2.Zero, 1.75f, SpriteEffects.None, 0);
                _spriteBatch.DrawString(CommonGraphics.GameFont, bidstr, new Vector2(box.X + 16, box.Y + 56 + line.Y), Color.Black, 0, Vector2.Zero, 1.75f, SpriteEffects.None, 0);
                _spriteBatch.DrawString(CommonGraphics.GameFont, bidstr, new Vector2(box.X + 14, box.Y + 58 + line.Y), Color.Black, 0, Vector2.Zero, 1.75f, SpriteEffects.None, 0);
                _spriteBatch.DrawString(CommonGraphics.GameFont, bidstr, new Vector2(box.X + 14, box.Y + 56 + line.Y), Color.Black, 0, Vector2.Zero, 1.75f, SpriteEffects.None, 0);

                _spriteBatch.DrawString(CommonGraphics.GameFont, bidstr, new Vector2(box.X + 15, box.Y + 57 + line.Y), new Color(lerppct, green, blue, 1), 0, Vector2.Zero, 1.75f, SpriteEffects.None, 0);

                if (_suitButton != null) 
                    _suitButton.Draw(_spriteBatch); 
            }

            try
            {
                // Iterates over a copy so pops removed by a finishing fade do not disturb the
                // loop.
                List<TextPop> pops = new List<TextPop>(_scorePops);
                foreach (TextPop pop in pops)
                    pop.Draw(_spriteBatch, CommonGraphics.GameFont);
            }
            catch (Exception)
            {
                // ignore the exception, they wanted to dispose...
            }

            _spriteBatch.End();

            base.Draw(gameTime);
        }

        private void CreateScorePop(int score, Rectangle box)
        {
            // A zero change creates no pop.
            if (score != 0)
            {
                TextPop pop = new TextPop();
                pop.Location = new Vector2( box.Center.X, box.Center.Y );
                pop.Rotation = 0;
                pop.Scale = 1;
                pop.Tint = score > 0 ? Color.Green : Color.Red;
                // Format gives "+30" for gains and "-10" for losses.
                pop.Text = score.ToString("+#;-#;0");

                lock (_scorePops)
                    _scorePops.Add(pop);

                // Gains rise 50 pixels and losses sink 50.
                float movey = score > 0 ? -50f : 50f;

                BasicEffect posEffect = new BasicEffect(pop, 500, new Vector2(0, movey), 3f, 0);
                Manager.AddAnimation(posEffect);

                FadeEffect fadeEffect = new FadeEffect(pop, 1000, new Color(1, 1, 1, 0));
                // Only the fade is hooked, so each pop stays in the list for the fade's 1000
                // duration.
                fadeEffect.EffectFinished += EffectFinished;
                Manager.AddAnimation(fadeEffect);
            }
        }

        private void EffectFinished(object sender, EffectFinishedEventArgs e)
        {
            // Runs when a fade finishes and drops its target pop, under the same lock used when
            // pops are added.
            lock (_scorePops)
                _scorePops.Remove(e.EffectTarget as TextPop);
        }

        #endregion

    }
}
