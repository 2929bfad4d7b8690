/*
 * Shows a picker over a darkened screen that lays playmat thumbnails out in a grid four across,
 * three rows at a time. Confirming replaces the shared playmat texture with the chosen one.
 * Initialize loads each thumbnail named in a content list and fixes the layout. Draw repositions
 * the visible thumbnails each frame from _firstOption and paints the glow, the preview and the
 * button hints. The input handlers move _activeOption, scroll _firstOption a row at a time and
 * call MoveShine. Cancelling, or confirming twice in a row, detaches the handlers, disposes the
 * sprite batch and raises DialogClosed.
 */
#region Using Directives

using System;
using System.Linq;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Prideza.Input;
using Prideza.Events;
using Prideza.UI.Animation;

#endregion Using Directives

namespace Prideza.UI.Menu
{
    public class PlaymatOptions : DrawableGameComponent
    {
        /// <summary>
        /// Index of the selected mat within the whole sorted key list, not within the visible page.
        /// </summary>
        private int _activeOption;
        /// <summary>
        /// Index of the mat in the top-left visible slot; it starts at 0 and only changes by 4, so
        /// it always begins a grid row.
        /// </summary>
        private int _firstOption;
        private Rectangle _container;
        private Vector2 _thumbDimensions;
        /// <summary>
        /// OK button whose Active flag arms confirmation: the first confirm sets it, the second
        /// applies the choice, and any direction press clears it.
        /// </summary>
        private MenuItem _button;
        private SpriteBatch _spriteBatch;
        /// <summary>
        /// Thumbnails keyed by content path; the keys are sorted wherever they are used, so Draw
        /// and the confirm handler agree on which mat each index means.
        /// </summary>
        private Dictionary<string, Element> _allMats;
        /// <summary>
        /// Additive glow drawn behind the selected thumbnail.
        /// </summary>
        private Element _shine;
        private Element _title;
        private TextPop _labelPop;
        private Element _aButton;
        private TextPop _aLabel;
        private Element _bButton;
        private TextPop _bLabel;

        public EventHandler DialogClosed;

        public PlaymatOptions( Microsoft.Xna.Framework.Game game ) : base( game )
        {
            _activeOption = 0;
            _firstOption = 0;
        }

        public override void Initialize()
        {
            // Width of a 4:3 area as tall as the render target, used to center the container on
            // narrow viewports.
            int containerWidth = CommonGraphics.Render.Height * 4 / 3;
            // On viewports wider than 4:3 the container spans the middle 80% of the render width;
            // otherwise it is 4/5 of containerWidth, centered. For a 1280x720 render the wide case
            // gives X 128, Y 72, 1024x576, and the other gives X 256 and width 768.
            _container = Game.GraphicsDevice.Viewport.AspectRatio > 4.0f / 3.0f ?
                new Rectangle(
                    CommonGraphics.Render.Width / 10,
                    CommonGraphics.Render.Height / 10,
                    CommonGraphics.Render.Width * 4 / 5,
                    CommonGraphics.Render.Height * 4 / 5 ) :
                new Rectangle(
                    CommonGraphics.Render.Width / 2 - containerWidth * 2 / 5,
                    CommonGraphics.Render.Height / 10,
                    containerWidth * 4 / 5,
                    CommonGraphics.Render.Height * 4 / 5 );
            
            _title = new Element( Game.Content.Load<Texture2D>( @"Headers\ChangePlaymat" ) );
            _title.Tint = Color.White;
            // Scaled so the title is a third of the render width, and placed so its top edge sits
            // a twentieth of the render height down.
            _title.Scale = (float)CommonGraphics.Render.Width / ( 3 * _title.Texture.Width );
            _title.Location = new Vector2( CommonGraphics.Render.Width / 2,
                CommonGraphics.Render.Height / 20 + _title.Texture.Height * _title.Scale / 2.0f );

            // Thumbnails are a tenth of the render width wide and 16:9, since 9/160 is a tenth
            // times 9/16; at 1280 wide that is 128x72.
            _thumbDimensions = new Vector2(
                CommonGraphics.Render.Width / 10,
                CommonGraphics.Render.Width * 9 / 160 );
            // The glow is 1.5 times the thumbnail size, so it shows around the thumbnail's edges
            // when drawn behind it.
            Vector2 _optionDimensions = new Vector2( _thumbDimensions.X * 1.5f, _thumbDimensions.Y * 1.5f );
            // Each grid cell is a quarter of the container width and 16:9; Draw and MoveShine
            // repeat this formula, so all three must change together. A 1024-wide container gives
            // 256x144 cells.
            int containerOptionWidth = _container.Width / 4;
            int containerOptionHeight = containerOptionWidth * 9 / 16;

            _shine = new Element( CommonGraphics.GlowTexture );
            // Size is given as the ratio of the target size to the glow texture's size on each
            // axis.
            _shine.Size = new Vector2(
                _optionDimensions.X / CommonGraphics.GlowTexture.Width,
                _optionDimensions.Y / CommonGraphics.GlowTexture.Height );
            _shine.Tint = Color.Yellow;
            // Starts on cell 0 to match _activeOption; the extra 50 pixels push the grid below the
            // container's top, as in Draw and MoveShine.
            _shine.Location = new Vector2(
                _container.X + containerOptionWidth / 2,
                _container.Y + containerOptionHeight / 2 + 50 );

            Vector2 buttonDimensions = new Vector2( _container.Width / 4, _container.Height * 0.05f );
            // The OK button is centered horizontally below the third grid row, 100 pixels further
            // down plus half its own height.
            _button = new MenuItem( Game.GraphicsDevice, "OK", Color.Black, Color.SteelBlue,
                new Vector2( CommonGraphics.Render.Width / 2,
                    _container.Y + containerOptionHeight * 3 + buttonDimensions.Y / 2.0f + 100.0f ),
                buttonDimensions,
                null );

            _allMats = new Dictionary<string,Element>();
            // Each name in the content-loaded list becomes one thumbnail loaded from
            // Playmats\<name>Thumb; a repeated name makes Dictionary.Add throw.
            List<string> dirList = Game.Content.Load<List<string>>( @"Playmats\DirList" );
            foreach ( string file in dirList )
            {
                string fileName = string.Format( @"Playmats\{0}Thumb", file );
                Element thumb = new Element( Game.Content.Load<Texture2D>( fileName ) );
                thumb.Tint = Color.White;
                // Uniform scale fitting the texture width to the thumbnail width; the height
                // follows the texture's own aspect.
                thumb.Scale = _thumbDimensions.X / thumb.Texture.Width;
                _allMats.Add( fileName, thumb );
            }

            _labelPop = new TextPop( "Current\nPlaymat", Color.White );
            Vector2 labelInfo = CommonGraphics.GameFont.MeasureString( _labelPop.Text );
            _labelPop.Scale = 1.0f;
            // The label sits 10 pixels in from the container's left edge, level with the OK
            // button.
            _labelPop.Location = new Vector2(
                _container.X + labelInfo.X / 2.0f + 10.0f,
                _button.Location.Y + labelInfo.Y / 2.0f );

            _aButton = new Element( CommonGraphics.ControllerSheet, new Rectangle( 0, 0, 200, 200 ) );
            _aButton.Location = new Vector2(
                _container.X + _container.Width,
                _button.Location.Y );
            // Icon scale follows the render width; at 1280 wide it is about 0.167, so the
            // 200-pixel controller cell draws about 33 pixels across.
            _aButton.Scale = CommonGraphics.Render.Width / 7680.0005f;
            _aButton.Tint = Color.White;
            _aLabel = new TextPop( "Select Background", Color.White );
            labelInfo = CommonGraphics.GameFont.MeasureString( _aLabel.Text );
            // 100 times the scale is half the 200-pixel icon cell, so the label is shifted left by
            // half the icon plus half its own measured width, ending beside the icon.
            _aLabel.Location = new Vector2(
                _container.X + _container.Width - 100.0f * _aButton.Scale - labelInfo.X / 2.0f,
                _button.Location.Y );
            _aLabel.Scale = 1.0f;

            _bButton = new Element( CommonGraphics.ControllerSheet, new Rectangle( 200, 0, 200, 200 ) );
            // The B icon shares the A icon's x at the container's right edge and sits below it.
            _bButton.Location = new Vector2(
                _container.X + _container.Width,
                _button.Location.Y + 200.0f * _aButton.Size.Y );
            _bButton.Scale = _aButton.Scale;
            _bButton.Tint = Color.White;
            _bLabel = new TextPop( "Cancel", Color.White );
            labelInfo = CommonGraphics.GameFont.MeasureString( _bLabel.Text );
            _bLabel.Location = new Vector2(
                _container.X + _container.Width - 100.0f * _aButton.Scale - labelInfo.X / 2.0f,
                _bButton.Location.Y );
            _bLabel.Scale = 1.0f;

            _spriteBatch = new SpriteBatch( Game.GraphicsDevice );

            // A DrawOrder of 101 makes this component draw after components with lower values, so
            // it covers them.
            this.DrawOrder = 101;

            // Handlers are attached here, so the dialog takes input as soon as it is initialized.
            AttachToControl();
            base.Initialize();
        }

        public override void Update( GameTime gameTime )
        {
            base.Update( gameTime );
        }

        /// <summary>
        /// Draws in three sprite batches because the glow needs additive blending while everything
        /// else uses the default; the glow batch comes first, so thumbnails cover its middle.
        /// </summary>
        public override void Draw( GameTime gameTime )
        {
            // Prepare our shadow over everything and
            // the title above it
            _spriteBatch.Begin();

            _spriteBatch.Draw( CommonGraphics.ShadowTexture, CommonGraphics.Render.Bounds, Color.Black );
            _title.Draw( _spriteBatch );

            _spriteBatch.End();

            // Add the yellow glow over the currently selected menu option
            _spriteBatch.Begin( SpriteSortMode.Deferred, BlendState.Additive );

            _shine.Draw( _spriteBatch );

            _spriteBatch.End();

            _spriteBatch.Begin();

            int containerOptionWidth = _container.Width / 4;
            int containerOptionHeight = containerOptionWidth * 9 / 16;
            // Same sorted order the confirm handler uses, so slot i shows the mat at index
            // _firstOption + i.
            List<string> allMatsList = _allMats.Keys.OrderBy( k => k ).ToList();
            // Fills at most twelve slots and stops early on the last page; with 10 mats and
            // _firstOption 4, slots 0 to 5 show mats 4 to 9.
            for ( int i = 0; i + _firstOption < _allMats.Count && i < 4 * 3; ++i )
            {
                string key = allMatsList[i + _firstOption];
                // Locations are rewritten every frame for visible thumbnails only; off-page
                // thumbnails keep old positions, which is why the arrow code below reads only
                // visible ones.
                _allMats[key].Location = new Vector2(
                    _container.X + ( i % 4 ) * containerOptionWidth + containerOptionWidth / 2,
                    _container.Y + ( i / 4 ) * containerOptionHeight + containerOptionHeight / 2 + 50 );
                _allMats[key].Draw( _spriteBatch );
            }

            // Preview of the current playmat, scaled to an eighth of the render width, with its
            // top-left corner at the container's left edge and the OK button's height.
            float mapScale = CommonGraphics.Render.Width / 8.0f / CommonGraphics.PlaymatTexture.Width;
            Vector2 mapSize = new Vector2(
                CommonGraphics.PlaymatTexture.Width * mapScale,
                CommonGraphics.PlaymatTexture.Height * mapScale );
            _spriteBatch.Draw( CommonGraphics.PlaymatTexture,
                new Vector2( _container.X + mapSize.X / 2.0f, _button.Location.Y + mapSize.Y / 2.0f ),
                null, Color.White, 0.0f,
                new Vector2( CommonGraphics.PlaymatTexture.Width / 2, CommonGraphics.PlaymatTexture.Height / 2 ),
                mapScale, SpriteEffects.None, 0.0f );

            _labelPop.Draw( _spriteBatch, CommonGraphics.GameFont );
            _button.Draw( _spriteBatch );
            _aButton.Draw( _spriteBatch );
            _aLabel.Draw( _spriteBatch, CommonGraphics.GameFont );
            _bButton.Draw( _spriteBatch );
            _bLabel.Draw( _spriteBatch, CommonGraphics.GameFont );

            float arrowScale = CommonGraphics.Render.Width / 25.0f / CommonGraphics.Arrow.Width;
            // The upper arrow appears only when earlier rows are scrolled off, and is rotated half
            // a turn from the lower one.
            if ( _firstOption > 0 )
            {
                _spriteBatch.Draw( CommonGraphics.Arrow,
                    new Vector2(
                        CommonGraphics.Render.Width / 2,
                        _allMats[allMatsList[_firstOption]].Location.Y -
                            _allMats[allMatsList[_firstOption]].Texture.Height *
                                _allMats[allMatsList[_firstOption]].Scale ),
                    null, new Color( 127, 127, 0, 5 ), (float)Math.PI,
                    new Vector2( CommonGraphics.Arrow.Width / 2, CommonGraphics.Arrow.Height / 2 ),
                    arrowScale, SpriteEffects.None, 0.0f );
            }
            // The lower arrow appears only when mats remain past the twelfth slot; that also
            // guarantees index _firstOption + 8, the first mat of the third visible row, exists
            // and was positioned above.
            if ( _firstOption + 4 * 3 < _allMats.Count )
            {
                _spriteBatch.Draw( CommonGraphics.Arrow,
                    new Vector2(
                        CommonGraphics.Render.Width / 2,
                        _allMats[allMatsList[_firstOption + 4 * 2]].Location.Y + 
                            _allMats[allMatsList[_firstOption]].Texture.Height *
                                _allMats[allMatsList[_firstOption]].Scale ),
                    null, new Color( 127, 127, 0, 5 ), 0.0f,
                    new Vector2( CommonGraphics.Arrow.Width / 2, CommonGraphics.Arrow.Height / 2 ),
                    arrowScale, SpriteEffects.None, 0.0f );
            }
            

            _spriteBatch.End();

            base.Draw( gameTime );
        }

        #region Control Handling

        /// <summary>
        /// Removing each handler before adding it keeps a repeated call from subscribing it twice,
        /// since removing an absent handler does nothing.
        /// </summary>
        public void AttachToControl()
        {
            IControl control = (IControl)Game.Services.GetService( typeof( IControl ) );
            control.CancelPressed -= control_CancelPressed;
            control.CancelPressed += control_CancelPressed;
            control.ConfirmPressed -= control_ConfirmPressed;
            control.ConfirmPressed += control_ConfirmPressed;
            control.LeftPressed -= control_LeftPressed;
            control.LeftPressed += control_LeftPressed;
            control.RightPressed -= control_RightPressed;
            control.RightPressed += control_RightPressed;
            control.UpPressed -= control_UpPressed;
            control.UpPressed += control_UpPressed;
            control.DownPressed -= control_DownPressed;
            control.DownPressed += control_DownPressed;
        }

        /// <summary>
        /// Removes the same six handlers, so the grid stops reacting to input once the dialog
        /// closes.
        /// </summary>
        public void DetachFromControl()
        {
            IControl control = (IControl)Game.Services.GetService( typeof( IControl ) );
            control.CancelPressed -= control_CancelPressed;
            control.ConfirmPressed -= control_ConfirmPressed;
            control.LeftPressed -= control_LeftPressed;
            control.RightPressed -= control_RightPressed;
            control.UpPressed -= control_UpPressed;
            control.DownPressed -= control_DownPressed;
        }

        /// <summary>
        /// Cancel closes the dialog without touching the playmat texture.
        /// </summary>
        protected void control_CancelPressed( object sender, EventArgs e )
        {
            CommonSounds.Play( "ItemCancelled" );
            ExitDialog();
        }

        /// <summary>
        /// A second confirm with no direction press in between loads the selected mat's full
        /// texture, swapping Thumb for Mat in its path, so Playmats\&lt;name&gt;Thumb becomes
        /// Playmats\&lt;name&gt;Mat.
        /// </summary>
        protected void control_ConfirmPressed( object sender, EventArgs e )
        {
            if ( !_button.Active )
            {
                _button.Active = true;
                CommonSounds.Play( "ItemSelected" );
            }
            else
            {
                List<string> allMatsList = _allMats.Keys.OrderBy( k => k ).ToList();
                string matName = allMatsList[_activeOption].Replace( "Thumb", "Mat" );
                CommonGraphics.PlaymatTexture = Game.Content.Load<Texture2D>( matName );
                CommonSounds.Play( "Blip" );
                ExitDialog();
            }
        }

        /// <summary>
        /// Moves one cell left unless the selection is in the first column; it never wraps to the
        /// previous row.
        /// </summary>
        protected void control_LeftPressed( object sender, EventArgs e )
        {
            if ( _activeOption % 4 > 0 )
            {
                --_activeOption;
                MoveShine();
                CommonSounds.Play( "Click" );
            }
            else { CommonSounds.Play( "NotAllowed" ); }
            _button.Active = false;
        }

        protected void control_RightPressed( object sender, EventArgs e )
        {
            // Stops at the fourth column and at the last mat, so a short last row cannot be
            // overrun.
            if ( _activeOption % 4 < 3 && _activeOption < _allMats.Count - 1 )
            {
                ++_activeOption;
                MoveShine();
                CommonSounds.Play( "Click" );
            }
            else { CommonSounds.Play( "NotAllowed" ); }
            _button.Active = false;
        }

        /// <summary>
        /// Allowed from any row but the first; if the selection leaves the top visible row, the
        /// page scrolls up one row. The glow and the OK button are reset even when the move is
        /// refused.
        /// </summary>
        protected void control_UpPressed( object sender, EventArgs e )
        {
            if ( _activeOption > 3 )
            {
                _activeOption -= 4;
                CommonSounds.Play( "Click" );
            }
            else { CommonSounds.Play( "NotAllowed" ); }
            if ( _activeOption < _firstOption ) { _firstOption -= 4; }
            MoveShine();
            _button.Active = false;
        }

        protected void control_DownPressed( object sender, EventArgs e )
        {
            // Moves down one row when a mat exists directly below.
            if ( _activeOption + 4 < _allMats.Count )
            {
                _activeOption += 4;
                CommonSounds.Play( "Click" );
            }
            else if ( _allMats.Count % 4 != 0 && _activeOption % 4 >= _allMats.Count % 4 )
            {
                _activeOption = _allMats.Count - 1;
                CommonSounds.Play( "Click" );
            }
            else { CommonSounds.Play( "NotAllowed" ); }
            // A move never spans more than one row, so scrolling one row keeps the selection
            // visible; with 16 mats, moving from 8 to 12 makes _firstOption 4.
            if ( _activeOption > _firstOption + 4 * 3 - 1 ) { _firstOption += 4; }
            MoveShine();
            _button.Active = false;
        }

        /// <summary>
        /// Places the glow on the selection's slot within the visible page using Draw's cell
        /// formula; devIndex stays 0 to 11 because the handlers scroll _firstOption to keep the
        /// selection visible.
        /// </summary>
        private void MoveShine()
        {
            int containerOptionWidth = _container.Width / 4;
            int containerOptionHeight = containerOptionWidth * 9 / 16;
            int devIndex = _activeOption - _firstOption;
            _shine.Location = new Vector2(
                _container.X + ( devIndex % 4 ) * containerOptionWidth + containerOptionWidth / 2,
                _container.Y + ( devIndex / 4 ) * containerOptionHeight + containerOptionHeight / 2 + 50 );
        }

        /// <summary>
        /// Handlers are detached and the SpriteBatch disposed before DialogClosed is raised, so the
        /// component must not be drawn again unless Initialize runs again.
        /// </summary>
        protected void ExitDialog()
        {
            DetachFromControl();
            _spriteBatch.Dispose();
            if ( DialogClosed != null ) { DialogClosed( this, EventArgs.Empty ); }
        }

        #endregion // Control Handling
    }
}
