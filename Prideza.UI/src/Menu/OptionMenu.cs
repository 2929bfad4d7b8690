/*
 * Options menu with a header image, listing deck, background, sound and return entries; the first
 * two are left out in trial mode. Each sub-option detaches this menu's input, hides the menu and
 * adds its dialog as a game component. When that dialog raises DialogClosed, it is removed from
 * the components, and this menu is shown and re-attached. Cancel or Return detaches input and
 * raises ExitMenu.
 */
using System;
using System.Collections.Generic;
using Prideza.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Prideza.UI.Menu
{
    public class OptionMenu : BasicMenu
    {
        public OptionMenu(Game game) :
            base(game, game.Content.Load<Texture2D>("Headers\\Options"))
        {
        }

        public override void Initialize()
        {
            // Must be set before AddItem, which reads it; a 720-high screen gives 21-pixel rows.
            _itemHeight = CommonGraphics.Render.Height * 3 / 100;

            //No changing things while trialing.
            if (!Guide.IsTrialMode)
            {
                AddItem("Select Deck", DeckOptions);
                AddItem("Select Background", PlaymatOptions);
            }
            AddItem("Sound", SoundOptions);
            AddItem("Return", LeaveMenu);
            // Runs after the items exist and attaches the handlers, including cancel through the
            // override below.
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        protected override void AttachToControl()
        {
            base.AttachToControl();
            IControl c = (IControl)this.Game.Services.GetService(typeof(IControl));
            c.CancelPressed -= control_CancelPressed;
            c.CancelPressed += control_CancelPressed;
        }

        protected override void DetachFromControl()
        {
            base.DetachFromControl();
            IControl c = (IControl)this.Game.Services.GetService(typeof(IControl));
            c.CancelPressed -= control_CancelPressed;
        }

        protected void control_CancelPressed(object sender, EventArgs e)
        {
            LeaveMenu();
            CommonSounds.Play("ItemCancelled");
        }

        protected void DeckOptions()
        {
            // Detaching first stops this menu's handlers from reacting to presses while the dialog
            // has input.
            DetachFromControl();
            DeckOptions deckMenu = new DeckOptions(Game);
            deckMenu.DialogClosed += DialogClosed;
            this.Visible = false;
            Game.Components.Add(deckMenu);
        }

        protected void PlaymatOptions()
        {
            DetachFromControl();
            PlaymatOptions backMenu = new PlaymatOptions(Game);
            backMenu.DialogClosed += DialogClosed;
            this.Visible = false;
            Game.Components.Add(backMenu);
        }

        protected void SoundOptions()
        {
            DetachFromControl();
            SoundMenu soundMenu = new SoundMenu(Game);
            soundMenu.DialogClosed += DialogClosed;
            this.Visible = false;
            Game.Components.Add(soundMenu);
        }

        /// <summary>
        /// The sender is the closing dialog and must be a GameComponent for this cast.
        /// </summary>
        protected void DialogClosed(object sender, EventArgs e)
        {
            GameComponent smenu = (GameComponent)sender;
            Game.Components.Remove(smenu);
            this.Visible = true;
            AttachToControl();
        }

        public event EventHandler ExitMenu;

        /// <summary>
        /// Only detaches and notifies; the menu stays in Game.Components and visible unless an
        /// ExitMenu handler changes that.
        /// </summary>
        protected void LeaveMenu()
        {
            DetachFromControl();
            if (ExitMenu != null)
            {
                ExitMenu(this, EventArgs.Empty);
            }
        }
    }
}
