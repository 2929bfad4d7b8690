using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Prideza.UI
{
	/// <summary>
	/// A static class containing any graphics that need to be used by several classes,
	/// for example, the button image and the card images.
	/// </summary>
	public class CommonGraphics
	{
		/// <summary>
		/// The private constructor keeps the class from being instantiated, so all members are used
		/// through the type itself.
		/// </summary>
		private CommonGraphics() { }

		#region Properties
		/// <summary>
		/// The font used for in-game displays.
		/// </summary>
		public static SpriteFont GameFont { get; set; }

		/// <summary>
		/// The font used for title screens and similar locations.
		/// </summary>
		public static SpriteFont TitleFont { get; set; }

		/// <summary>
		/// The texture containing all the button images.
		/// </summary>
		public static Texture2D ButtonSheet { get; set; }

		/// <summary>
		/// The texture containing all the card images, and the default card back.
		/// </summary>
		public static Texture2D CardSheet { get; set; }

		/// <summary>
		/// The texture used as the background on menu screens.
		/// </summary>
		public static Texture2D DialogTexture { get; set; }

		/// <summary>
		/// A single pixel black image, drawn on top of the screen
		/// to make the background darker behind a dialog panel.
		/// </summary>
		public static Texture2D ShadowTexture { get; set; }

		/// <summary>
		/// A glow bitmap, used to denote items that are current active
		/// on the screen.
		/// </summary>
		public static Texture2D GlowTexture { get; set; }

		/// <summary>
		/// Image of the playmat.
		/// </summary>
		public static Texture2D PlaymatTexture { get; set; }

		/// <summary>
		/// Texture containing the images for all controller adapter elements.
		/// </summary>
		public static Texture2D ControllerSheet { get; set; }

		/// <summary>
		/// Texture for the score display.
		/// </summary>
		public static Texture2D ScoreBox { get; set; }

		/// <summary>
		/// A golden arrow, displayed on the trick card of the leader
		/// to show who's winning.
		/// </summary>
		public static Texture2D Arrow { get; set; }

		/// <summary>
		/// The red bar at the top of the velvet panel that displays trick and hand scores.
		/// </summary>
		public static Texture2D BoxTop { get; set; }

		/// <summary>
		/// The velvet panel that displays trick and hand scores.
		/// </summary>
		public static Texture2D BoxMiddle { get; set; }

		/// <summary>
		/// The red bar at the bottom of the velvet panel that displays trick and hand scores.
		/// </summary>
		public static Texture2D BoxBottom { get; set; }

		/// <summary>
		/// The image used to indicate that a card can be played to lead a trick.
		/// </summary>
		public static Texture2D LeadHint { get; set; }

		/// <summary>
		/// The image indicating that the display it is attached to contains the
		/// credits.
		/// </summary>
		public static Texture2D Credit { get; set; }

		/// <summary>
		/// The measurements of the button parts as they appear in the button sheet.
		/// </summary>
		public static Vector2 ButtonMetrics { get; set; }

		/// <summary>
		/// The origin to use when drawing the button.
		/// </summary>
		public static Vector2 ButtonOrigin { get; set; }

		/// <summary>
		/// The bounds within the image file of the border texture.
		/// </summary>
		public static Rectangle BorderMetrics { get; set; }

		/// <summary>
		/// The origin to use when drawing the border texture.
		/// </summary>
		public static Vector2 BorderOrigin { get; set; }

		/// <summary>
		/// Index of the card back currently selected; LoadContent does not set it, so it starts at
		/// zero.
		/// </summary>
		public static int CurrentCardBack { get; set; }

		/// <summary>
		/// Every screen draws into this fixed 1920 x 1080 target, and RenderToScreen then scales it
		/// to the real viewport.
		/// </summary>
		public static RenderTarget2D Render { get; set; }

		/// <summary>
		/// Cleared by LoadContent and flipped from the pause menu.
		/// </summary>
		public static bool HintMode { get; set; }
		#endregion
		#region Methods
		/// <summary>
		/// Must run after the graphics device exists and before anything draws, because every
		/// property here stays null until it does.
		/// </summary>
		public static void LoadContent(Game game)
		{
			GameFont = game.Content.Load<SpriteFont>("Arial");
			TitleFont = game.Content.Load<SpriteFont>("Motorwerk");
			ButtonSheet = game.Content.Load<Texture2D>("ButtonSheet");
			CardSheet = game.Content.Load<Texture2D>("CardSheet");
			DialogTexture = game.Content.Load<Texture2D>("DialogTexture");
			PlaymatTexture = game.Content.Load<Texture2D>(@"Playmats\BubblesMat");

            // A 1x1 texture built in code instead of loaded; stretching it over any rectangle
            // gives a flat tint.
            ShadowTexture = new Texture2D(game.GraphicsDevice, 1, 1);
            // An alpha of 0x9F (159 of 255) darkens the screen behind a dialog without hiding it.
            ShadowTexture.SetData(new Color[] { new Color(0, 0, 0, 0x9F) });

            GlowTexture = game.Content.Load<Texture2D>("glow");
			ControllerSheet = game.Content.Load<Texture2D>("ControllerIcons");
			ScoreBox = game.Content.Load<Texture2D>("ScoreBox");
			Arrow = game.Content.Load<Texture2D>("Arrow");
            BoxTop = game.Content.Load<Texture2D>(@"Box\Top");
            BoxMiddle = game.Content.Load<Texture2D>(@"Box\Middle");
            BoxBottom = game.Content.Load<Texture2D>(@"Box\Bottom");
			LeadHint = game.Content.Load<Texture2D>("LeadHint");
            Credit = game.Content.Load<Texture2D>("Credit");

			// Each button part is a 200 x 200 cell in the button sheet.
			ButtonMetrics = new Vector2(200.0f, 200.0f);
			// Centre of one cell, so (100, 100).
			ButtonOrigin = new Vector2(ButtonMetrics.X / 2, ButtonMetrics.Y / 2);
			// The border strip is 14 pixels wide and 200 tall, starting at (854, 201) in the
			// button sheet.
			BorderMetrics = new Rectangle(854, 201, 14, 200);
			// Integer division gives an origin of (7, 100), the centre of the strip, so rotations
			// pivot around its middle.
			BorderOrigin = new Vector2(BorderMetrics.Width / 2, BorderMetrics.Height / 2);

			// The target size is fixed and does not follow the chosen display mode.
			Render = new RenderTarget2D(game.GraphicsDevice, 1920, 1080);
			HintMode = false;
		}

		/// <summary>
		/// Draws the strip four times, rotated about its centre, so one sheet region serves as all
		/// four edges. Each destination is 10 pixels thick and spans the box's height or width.
		/// </summary>
		public static void DrawBorder(SpriteBatch batch, Rectangle box, Color borderColor)
		{
			// Left edge, centred vertically on the box and turned half a turn so the strip faces
			// the other way from the right edge.
			batch.Draw(ButtonSheet,
				new Rectangle(box.X, box.Y + box.Height / 2, 10, box.Height),
				BorderMetrics,
				borderColor,
				MathHelper.Pi,
				BorderOrigin,
				SpriteEffects.None,
				0.0f);

            batch.Draw(ButtonSheet,
                new Rectangle(box.X + box.Width, box.Y + box.Height / 2, 10, box.Height),
                BorderMetrics,
                borderColor,
                0,
                BorderOrigin,
                SpriteEffects.None,
                0.0f);

            // Top edge: a three-quarter turn lays the strip horizontally, 5 pixels below the box
            // top, with its length equal to the box width.
            batch.Draw(ButtonSheet,
                new Rectangle(box.X + box.Width / 2, box.Y + 5, 10, box.Width),
                BorderMetrics,
                borderColor,
                1.5f * MathHelper.Pi,
                BorderOrigin,
                SpriteEffects.None,
                0.0f);

            // Bottom edge: a quarter turn, 5 pixels above the box bottom.
            batch.Draw(ButtonSheet,
                new Rectangle(box.X + box.Width / 2, box.Y + box.Height - 5, 10, box.Width),
                BorderMetrics,
                borderColor,
                0.5f * MathHelper.Pi,
                BorderOrigin,
                SpriteEffects.None,
                0.0f);
		}
		/// <summary>
		/// The location is the button's top-left corner. Size is in screen pixels and is turned
		/// into a scale of the 200 x 200 cell, so a 400 x 100 button draws at scale (2, 0.5).
		/// </summary>
		public static void DrawButton(SpriteBatch batch, Vector2 location, Vector2 size, Color buttonColor, Color textColor, string label)
		{
            batch.Draw(ButtonSheet,
                location,
                new Rectangle(800, 0, (int)ButtonMetrics.X, (int)ButtonMetrics.Y),
                buttonColor,
                0.0f,
                Vector2.Zero,
                new Vector2(size.X / ButtonMetrics.X, size.Y / ButtonMetrics.Y),
                SpriteEffects.None,
                0.0f);
				

			// Measuring the label lets it be drawn with its centre as the origin, which centres it
			// on the button.
			Vector2 textSize = CommonGraphics.GameFont.MeasureString(label);

			batch.DrawString(GameFont, label,
				new Vector2(location.X + size.X / 2, location.Y + size.Y / 2),
				textColor,
				0.0f,
				new Vector2(textSize.X / 2, textSize.Y / 2),
				1.0f, SpriteEffects.None, 0.0f);
		}

		/// <summary>
		/// The render target must be unbound before its texture can be drawn to the back buffer.
		/// </summary>
		public static void RenderToScreen(Game game, SpriteBatch batch)
		{
			game.GraphicsDevice.SetRenderTarget(null);

			batch.Begin();
			// Draws centre to centre, scaled by height only. On a 1280 x 720 viewport the scale is
			// 720/1080 = 0.667, so the 1920-wide target shrinks to 1280. Other aspect ratios crop
			// or letterbox the sides.
			batch.Draw(CommonGraphics.Render, new Vector2(game.GraphicsDevice.Viewport.Width / 2, game.GraphicsDevice.Viewport.Height / 2), null, Color.White, 0.0f, new Vector2(CommonGraphics.Render.Bounds.Center.X, CommonGraphics.Render.Bounds.Center.Y), (float)game.GraphicsDevice.Viewport.Height / (float)CommonGraphics.Render.Height, SpriteEffects.None, 0.0f);
			batch.End();
		}
		#endregion
	}
}
