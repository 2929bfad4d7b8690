/*
 * Builds and runs the create-game screen, where point limits and seat settings are chosen before a
 * match. Initialize lays out a title, a points section of three integer UpDown controls, a seats
 * section of four seat-setting UpDown controls, an OK item and A/B button hints, then subscribes
 * handlers to the button events of the IControl service. Those handlers move one cursor,
 * _currentItem, across the controls and the OK item, and change the highlighted value with Left
 * and Right. Confirm on OK writes the values into Match.Parameters and raises ParametersSet, while
 * Cancel raises Canceled, each after unsubscribing the handlers. In trial mode the seats section
 * is neither drawn nor reachable with Up or Down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Prideza.Engine;
using Match = Prideza.Engine.Match;
using IControl = Prideza.Input.IControl;

namespace Prideza.UI.Menu
{
    public class GameParameters : DrawableGameComponent
    {
        /// <summary>
        /// Flat cursor index. Values 0 to 2 are the point controls and 3 to 6 the seat controls.
        /// The OK item is at _items.Count (7), or at _pointControls.Count (3) in trial mode.
        /// </summary>
        private int _currentItem = 0;
        /// <summary>
        /// The first three labels name the point controls and the last four the seat controls. The
        /// list's count also serves as the OK item's cursor index.
        /// </summary>
        private List<string> _items = new List<string>() { "Win Point", "Force Bid", "Low Bid", "You", "Partner", "Opponent 1", "Opponent 2", };

        private SpriteBatch _spriteBatch = null;
        /// <summary>
        /// Layout width, set in Initialize. It is narrower than the render width on 4:3 or narrower
        /// viewports.
        /// </summary>
        private int width;

        private int _winPoint = Match.Parameters.WinPoint;
        private int _forceBid = Match.Parameters.ForceBid;
        private int _lowBid = Match.Parameters.LowBid;

        private SeatPrivacy _partner = Match.Parameters.Partner;
        private SeatPrivacy _opponent1 = Match.Parameters.Opponent1;
        private SeatPrivacy _opponent2 = Match.Parameters.Opponent2;

        private Element _title;
        private TextPop _subTitleScore;
        private TextPop _subTitleSeat;
        private Texture2D _divider;

        private List<UpDown<int>> _pointControls;
        private List<UpDown<SeatPrivacy>> _seatControls;
        /// <summary>
        /// Three divider positions: the title's bottom, below the points section, and below the
        /// seats section. Draw spans the backdrop from the first to the last.
        /// </summary>
        private List<Vector2> _locations;

        private MenuItem _confirm;

        private Element _aButton;
        private TextPop _aLabel;

        private Element _bButton;
        private TextPop _bLabel;

        public event EventHandler ParametersSet;

        public event EventHandler Canceled;

        public GameParameters(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            // On 4:3 or narrower viewports the layout is squeezed to a 4:3 column and centred, the
            // part of the render that such a viewport shows. For example, the 1920x1080 render
            // gives width 1440 and barOffset 240.
            width = CommonGraphics.Render.Width;
            int barOffset = 0;

            if (base.Game.GraphicsDevice.Viewport.AspectRatio <= (4f / 3f))
            {
                width = CommonGraphics.Render.Height * 4 / 3;
                barOffset = CommonGraphics.Render.Width / 2 - width / 2;
            }

            _locations = new List<Vector2>();
            _pointControls = new List<UpDown<int>>();
            _seatControls = new List<UpDown<SeatPrivacy>>();

            _title = new Element(Game.Content.Load<Texture2D>(@"Headers\CreateGame"));
            _title.Tint = Color.White;
            // Scales the title so that its drawn width is a third of the render width.
            _title.Scale = CommonGraphics.Render.Width / (3f * _title.Texture.Width);
            _title.Location = new Vector2(CommonGraphics.Render.Width / 2, CommonGraphics.Render.Height / 20 + (_title.Texture.Height * _title.Scale) / 2f);

            float offset = _title.Texture.Height * _title.Scale / 2f;

            // The first divider sits half a scaled title height below the title's Location.
            _locations.Add( new Vector2(CommonGraphics.Render.Width / 2, _title.Location.Y + offset));

            _subTitleScore = new TextPop("Points", Color.White);
            var size = CommonGraphics.TitleFont.MeasureString(_subTitleScore.Text);
            _subTitleScore.Scale = 0.5f;
            // At scale 0.5, a quarter of the measured size is half of the drawn size, so this
            // offsets the text by half its drawn width from width/10 + 10.
            _subTitleScore.Location = new Vector2(width / 10 + size.X * 0.25f + 10 + barOffset, _locations[0].Y + size.Y * 0.25f);

            Vector2 start = new Vector2(width * 0.15f + barOffset, _subTitleScore.Location.Y + size.Y * 0.25f + 10);

            int[] values = { Match.Parameters.WinPoint, Match.Parameters.ForceBid, Match.Parameters.LowBid };
            // Min/max pairs, one pair per point control, at indices 2i and 2i+1. For i = 1 (Force
            // Bid), indices 2 and 3 give a range of 4 to 13. Win Point gets 8 to 4000.
            int[] rangeparams = { 8, 4000, 4, 13, 4, 13 };

            // Each control is 25 units tall and starts where the previous one ends, so the three
            // stack with no gap.
            for (int i = 0; i < 3; i++)
            {
                var item = new UpDown<int>(_items[i], values[i], CommonGraphics.GameFont);
                item.Location = start;
                item.Size = new Vector2(width * 0.3f, 25);
                item.SetRange(rangeparams[i * 2], rangeparams[1 + i * 2]);
 
                _pointControls.Add(item);
                start = new Vector2(item.Location.X, item.Location.Y + item.Size.Y);
            }

            // The cursor starts at 0, so the first point control begins highlighted and active,
            // matching _currentItem.
            _pointControls[0].Highlight = true;
            _pointControls[0].Active = true;


            _locations.Add(new Vector2(CommonGraphics.Render.Width / 2, _pointControls.Last().Location.Y + _pointControls.Last().Size.Y));

            _subTitleSeat = new TextPop("Seats", Color.White);
            _subTitleSeat.Scale = 0.5f;
            size = CommonGraphics.TitleFont.MeasureString(_subTitleSeat.Text);
            _subTitleSeat.Location = new Vector2(width / 10 + size.X * 0.25f + 10 + barOffset, _locations[1].Y + size.Y * 0.25f);

            start = new Vector2(width * 0.15f + barOffset, _subTitleSeat.Location.Y + size.Y * 0.25f + 10);

            // The first seat (You) is always Filled. The other three start from the current
            // Match.Parameters.
            SeatPrivacy[] seatvalues = { SeatPrivacy.Filled, Match.Parameters.Partner, Match.Parameters.Opponent1, Match.Parameters.Opponent2 };
      
            for (int i = 0; i < 4; i++)
            {
                var item = new UpDown<SeatPrivacy>(_items[i + 3], seatvalues[i], CommonGraphics.GameFont);
                item.Location = start;
                item.Size = new Vector2(width * 0.3f, 25);
                // Each value is paired by position with its label: Public shows "Public", Private
                // shows "Private", AI shows "AI Only".
                if (i > 0)
                    item.SetAllowedValues(new List<SeatPrivacy>() 
                        { SeatPrivacy.Public, SeatPrivacy.Private, SeatPrivacy.AI }, 
                        new List<string>() { "Public", "Private", "AI Only" });
                else
                    item.SetAllowedValues(new List<SeatPrivacy>() { SeatPrivacy.Filled }, new List<string>() { "Filled" });

                _seatControls.Add(item);
                start = new Vector2(item.Location.X, item.Location.Y + item.Size.Y);
            }

            _locations.Add(new Vector2(CommonGraphics.Render.Width / 2, _seatControls.Last().Location.Y + _seatControls.Last().Size.Y));

            // The OK item sits 80 units below the last divider. It is a fifth of the render width
            // wide and 2.5% of the render height tall.
            _confirm = new MenuItem(Game.GraphicsDevice, "OK", Color.Black, Color.SteelBlue, new Vector2(CommonGraphics.Render.Width / 2, _locations.Last().Y + 80), new Vector2(CommonGraphics.Render.Width / 5, CommonGraphics.Render.Height * 0.025f), null);

            // A 20x1 gradient used for every divider and the backdrop. Pixels 0 to 4 are opaque
            // white, and pixels 5 to 19 fade from alpha 1 down to 1/15 (i = 14 gives 1 - 14/15).
            Color[] divPalette = new Color[20];


            for (int i = 0; i < 5; i++)
                divPalette[i] = Color.White;
            for (int i = 0; i < 15; i++ )
            {
                float alpha = 1 - i / 15f;
                // The colour channels equal alpha, the premultiplied form of a fading white.
                divPalette[i + 5] = new Color(alpha, alpha, alpha, alpha);
            }
            
            _divider = new Texture2D(Game.GraphicsDevice, 20, 1);
            _divider.SetData<Color>(divPalette);

            // A and B glyphs are the 200x200 cells at x 0 and x 200 of the controller sheet.
            _aButton = new Element(CommonGraphics.ControllerSheet, new Rectangle(0, 0, 200, 200));
            // This scale makes the full sheet width one twentieth of the render width. B reuses
            // it.
            _aButton.Scale = CommonGraphics.Render.Width / (20f * CommonGraphics.ControllerSheet.Width);
            _aButton.Tint = Color.White;
            // The A hint's x is one scaled cell left of centre + 0.4 * width. Its y is one and a
            // half cell heights above the last divider.
            _aButton.Location = new Vector2(CommonGraphics.Render.Width / 2 + width * 0.4f - (_aButton.TextureSource.Value.Width * _aButton.Scale), _locations.Last().Y - (_aButton.TextureSource.Value.Height * _aButton.Scale * 1.5f));

            _aLabel = new TextPop("Accept Parameters", Color.White);
            size = CommonGraphics.GameFont.MeasureString(_aLabel.Text);
            // The label text is 90% of the button glyph's drawn height.
            _aLabel.Scale = (_aButton.TextureSource.Value.Height * _aButton.Scale * 0.9f) / size.Y;
            // The label's x is moved left by half its drawn width plus three quarters of a cell,
            // so the text ends left of the glyph.
            _aLabel.Location = new Vector2((_aButton.Location.X - (size.X * _aLabel.Scale) / 2f) - (_aButton.TextureSource.Value.Width * _aButton.Scale * 0.75f), _aButton.Location.Y);

            _bButton = new Element(CommonGraphics.ControllerSheet, new Rectangle(200, 0, 200, 200));
            _bButton.Scale = _aButton.Scale;
            _bButton.Tint = Color.White;
            // B sits one scaled cell height below A.
            _bButton.Location = new Vector2(_aButton.Location.X, _aButton.Location.Y + _bButton.TextureSource.Value.Height * _bButton.Scale);

            _bLabel = new TextPop("Return to Menu", Color.White);
            size = CommonGraphics.GameFont.MeasureString(_bLabel.Text);
            _bLabel.Scale = (_bButton.TextureSource.Value.Height * _bButton.Scale * 0.9f) / size.Y;
            _bLabel.Location = new Vector2((_bButton.Location.X - (size.X * _bLabel.Scale) / 2f) - (_bButton.TextureSource.Value.Width * _bButton.Scale * 0.75f), _bButton.Location.Y);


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
            // The backdrop uses the gradient with origin x 10 (the texture's middle), so it is
            // centred horizontally. Its x scale is width/25 in integer division: for a width of
            // 1440, that is 57, giving 1140 pixels. Its y scale runs from the first divider to the
            // last, at black with alpha 200.
            _spriteBatch.Draw(_divider, new Vector2(CommonGraphics.Render.Width / 2, _locations.First().Y), null, new Color(0,0,0, 200), 0f, new Vector2(10f, 0f), new Vector2((float)(width / 25), _locations.Last().Y - _locations.First().Y), SpriteEffects.None, 0f); 
            _title.Draw(_spriteBatch);

            // Divider lines use the same horizontal stretch, 5 pixels high, with origin y 0.5 to
            // centre on the stored y.
            _spriteBatch.Draw(_divider, _locations[0], null, Color.Blue, 0f, new Vector2(10f, .5f), new Vector2((float)(width / 25), (float)5), SpriteEffects.None, 0f);
            _subTitleScore.Draw(_spriteBatch, CommonGraphics.TitleFont);
            foreach (var uc in _pointControls)
                uc.Draw(_spriteBatch);

            _spriteBatch.Draw(_divider, _locations[1], null, Color.Blue, 0f, new Vector2(10f, .5f), new Vector2((float)(width / 25), (float)5), SpriteEffects.None, 0f);
            // In trial mode the seat controls and the last divider are skipped. The cursor logic
            // treats index 3 as OK to match.
            if (!Guide.IsTrialMode)
            {
                _subTitleSeat.Draw(_spriteBatch, CommonGraphics.TitleFont);
                foreach (var uc in _seatControls)
                    uc.Draw(_spriteBatch);

                _spriteBatch.Draw(_divider, _locations[2], null, Color.Blue, 0f, new Vector2(10f, .5f), new Vector2((float)(width / 25), (float)5), SpriteEffects.None, 0f);
            }

            _confirm.Draw(_spriteBatch);

            _aButton.Draw(_spriteBatch);
            _aLabel.Draw(_spriteBatch, CommonGraphics.GameFont);
            _bButton.Draw(_spriteBatch);
            _bLabel.Draw(_spriteBatch, CommonGraphics.GameFont);

            _spriteBatch.End();
            base.Draw(gameTime);
        }

        protected void AttachToControl()
        {
            IControl control = (IControl)Game.Services.GetService(typeof(IControl));
            // Each -= before += keeps a handler attached at most once, even if this method runs
            // again.
            control.UpPressed -= new EventHandler(control_UpPressed);
            control.UpPressed += new EventHandler(control_UpPressed);

            control.DownPressed -= new EventHandler(control_DownPressed);
            control.DownPressed += new EventHandler(control_DownPressed);

            control.LeftPressed -= new EventHandler(control_LeftPressed);
            control.LeftPressed += new EventHandler(control_LeftPressed);

            control.RightPressed -= new EventHandler(control_RightPressed);
            control.RightPressed += new EventHandler(control_RightPressed);

            control.ConfirmPressed -= new EventHandler(control_ConfirmPressed); 
            control.ConfirmPressed += new EventHandler(control_ConfirmPressed);

            control.CancelPressed -= new EventHandler(control_CancelPressed);
            control.CancelPressed += new EventHandler(control_CancelPressed);

        }

        protected void DetachFromControl()
        {
            IControl control = (IControl)Game.Services.GetService(typeof(IControl));
            control.UpPressed -= new EventHandler(control_UpPressed);
            control.DownPressed -= new EventHandler(control_DownPressed);
            control.LeftPressed -= new EventHandler(control_LeftPressed);
            control.RightPressed -= new EventHandler(control_RightPressed);
            control.ConfirmPressed -= new EventHandler(control_ConfirmPressed);
            control.CancelPressed -= new EventHandler(control_CancelPressed);
        }

        /// <summary>
        /// Clears the highlight of the target under the cursor, steps back one, then highlights the
        /// new target. At index 0 it only plays NotAllowed. For example, from OK at 7 the confirm
        /// item is deactivated and seat control 3 (Opponent 2) becomes active.
        /// </summary>
        protected void control_UpPressed(object sender, EventArgs e)
        {
            if (_currentItem > 0)
            {
                if (_currentItem < _pointControls.Count)
                {
                    _pointControls[_currentItem].Highlight = false;
                    _pointControls[_currentItem].Active = false;
                }
                else if (!Guide.IsTrialMode && _currentItem - _pointControls.Count < _seatControls.Count)
                {
                    _seatControls[_currentItem - _pointControls.Count].Highlight = false;
                    _seatControls[_currentItem - _pointControls.Count].Active = false;
                }
                else if (_currentItem == (Guide.IsTrialMode ? _pointControls.Count : _items.Count))
                {
                    _confirm.Active = false;
                }

                _currentItem--;

                if (_currentItem < _pointControls.Count)
                {
                    _pointControls[_currentItem].Highlight = true;
                    _pointControls[_currentItem].Active = true;
                }
                else if (_currentItem - _pointControls.Count < _seatControls.Count)
                {
                    _seatControls[_currentItem - _pointControls.Count].Highlight = true;
                    _seatControls[_currentItem - _pointControls.Count].Active = true;
                }
                else if (_currentItem == (Guide.IsTrialMode ? _pointControls.Count : _items.Count))
                {
                    _confirm.Active = true;
                }
                CommonSounds.Play("Click");
            }
            else
                CommonSounds.Play("NotAllowed");

        }

        /// <summary>
        /// The upper bound is the OK index, so Down stops on OK. In full mode, moving from 6 clears
        /// seat control 3, and the new index 7 equals _items.Count, which activates OK. In trial
        /// mode, moving from 2 reaches 3 and activates OK directly, skipping the seats.
        /// </summary>
        protected void control_DownPressed(object sender, EventArgs e)
        {
            if (_currentItem < (Guide.IsTrialMode ? _pointControls.Count : _items.Count))
            {
                if (_currentItem < _pointControls.Count)
                {
                    _pointControls[_currentItem].Highlight = false;
                    _pointControls[_currentItem].Active = false;
                }
                else if (!Guide.IsTrialMode && _currentItem - _pointControls.Count < _seatControls.Count)
                {
                    _seatControls[_currentItem - _pointControls.Count].Highlight = false;
                    _seatControls[_currentItem - _pointControls.Count].Active = false;
                }
                else if (_currentItem == (Guide.IsTrialMode ? _pointControls.Count : _items.Count))
                {
                    _confirm.Active = false;
                }

                _currentItem++;

                if (_currentItem < _pointControls.Count)
                {
                    _pointControls[_currentItem].Highlight = true;
                    _pointControls[_currentItem].Active = true;
                }
                else if (!Guide.IsTrialMode && _currentItem - _pointControls.Count < _seatControls.Count)
                {
                    _seatControls[_currentItem - _pointControls.Count].Highlight = true;
                    _seatControls[_currentItem - _pointControls.Count].Active = true;
                }
                else if (_currentItem == (Guide.IsTrialMode ? _pointControls.Count : _items.Count))
                {
                    _confirm.Active = true;
                }
                CommonSounds.Play("Click");
            }
            else
                CommonSounds.Play("NotAllowed");
        }

        /// <summary>
        /// Lowers the value of the control under the cursor. When the cursor is at _items.Count,
        /// nothing changes and no sound plays.
        /// </summary>
        protected void control_LeftPressed(object sender, EventArgs e)
        {
            if (_currentItem < _items.Count)
            {
                if (_currentItem < _pointControls.Count)
                {
                    _pointControls[_currentItem].Decrease();
                }
                else if (_currentItem - _pointControls.Count < _seatControls.Count)
                {
                    _seatControls[_currentItem - _pointControls.Count].Decrease();
                }
                CommonSounds.Play("Click");
            }
        }

        /// <summary>
        /// Raises the value of the control under the cursor, following the same index split as
        /// control_LeftPressed.
        /// </summary>
        protected void control_RightPressed(object sender, EventArgs e)
        {
            if (_currentItem < _items.Count)
            {
                if (_currentItem < _pointControls.Count)
                {
                    _pointControls[_currentItem].Increase();
                }
                else if (_currentItem - _pointControls.Count < _seatControls.Count)
                {
                    _seatControls[_currentItem - _pointControls.Count].Increase();
                }
                CommonSounds.Play("Click");
            }
        }

        /// <summary>
        /// A first Confirm on any control clears every highlight and moves the cursor straight to
        /// OK. Confirm on OK applies the settings.
        /// </summary>
        protected void control_ConfirmPressed(object sender, EventArgs e)
        {
            CommonSounds.Play("Blip");
            if (_currentItem < (Guide.IsTrialMode ? _pointControls.Count : _items.Count))
            {
                _pointControls.ForEach(pc => { pc.Highlight = pc.Active = false; });
                _seatControls.ForEach(sc => { sc.Highlight = sc.Active = false; });
                _confirm.Active = true;
                _currentItem = (Guide.IsTrialMode ? _pointControls.Count : _items.Count);
            }
            else
            {
                if (_currentItem >= (Guide.IsTrialMode ? _pointControls.Count : _items.Count))
                {
                    // With no ParametersSet subscriber, nothing is written and the handlers stay
                    // attached.
                    if (ParametersSet != null)
                    {
                        // Detaching before raising the event stops further presses from reaching
                        // this screen while the listener reacts.
                        DetachFromControl();
                        // Seat control 0 (You) is not copied, because it is fixed to Filled.
                        Match.Parameters.WinPoint = _pointControls[0].Value;
                        Match.Parameters.ForceBid = _pointControls[1].Value;
                        Match.Parameters.LowBid = _pointControls[2].Value;

                        Match.Parameters.Partner = _seatControls[1].Value;
                        Match.Parameters.Opponent1 = _seatControls[2].Value;
                        Match.Parameters.Opponent2 = _seatControls[3].Value;

                        ParametersSet(this, EventArgs.Empty);
                    }
                }

            }
        }

        /// <summary>
        /// Canceled is raised, and the handlers removed, only when something listens. The sound
        /// plays in either case.
        /// </summary>
        protected void control_CancelPressed(object sender, EventArgs e)
        {
            if (Canceled != null)
            {
                DetachFromControl();
                Canceled(this, EventArgs.Empty);
            }

            CommonSounds.Play("ItemCancelled");
        }
    }
}
