/*
 * A menu button that wraps its caption onto more lines until it fits and builds two generated
 * background textures. The Active setter swaps which texture is shown. Draw renders the background
 * through the base element. It then draws the caption centred on Location, scaled to the texture's
 * height, in white when active and steel blue otherwise.
 */
using System;
using Prideza.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prideza.UI.Menu {
	
	public class MenuItem : Element {

		public Action Execute;

		private string _label;

		/// <summary>
		/// Measured size of the wrapped caption, which Draw uses for the text origin and scale.
		/// </summary>
		private Vector2 _labelMetrics;

		private bool _active = false;

		private Texture2D _inactiveTexture;

		private Texture2D _activeTexture;

		public string Label {
			get {
				return _label;
			} set {
				_label = value;
			}
		}

		public bool Active {
			get {
				return _active;
			} set {
				_active = value;
				// Keeps Texture in step with the state.
				Texture = _active ? _activeTexture : _inactiveTexture;
			}
		}

		public MenuItem(GraphicsDevice device, string label, Color inActiveColor, Color activeColor, Vector2 location, Vector2 size, Action execute) : base(null) {

			// The caption area is 80% of the given size. The texture width is also 80%, using
			// integer maths after truncating size.X, while its height keeps the full size.Y.
			Vector2 drawSize = new Vector2(size.X * 4 / 5, size.Y * 4 / 5);
			int textureWidth = (int) size.X * 4 / 5;
			int textureHeight = (int) size.Y;
			_labelMetrics = CommonGraphics.GameFont.MeasureString(label);

			// The scale that makes the caption's height fill the draw height.
			float scale = drawSize.Y / _labelMetrics.Y;
			int numLines = 2;
			string adjustedLabel = label;
			// Each pass breaks the caption into one more line and remeasures, until the scaled
			// width is within 80% of the draw width or there are as many lines as words.
			while (_labelMetrics.X * scale > drawSize.X * 0.8f && numLines <= label.Split(' ').Length) {
				adjustedLabel = label;
				// Example: "Load saved game" (15 characters) on two lines gives a skip of 7. From
				// index 7 the scan walks back to the space at 4, giving "Load\nsaved game".
				int skipDistance = adjustedLabel.Length / numLines;
				int pos = 0;
				for (int i = 1; i < numLines; i++) {
					pos += skipDistance;
					while(pos > 0 && adjustedLabel[pos] != ' ') pos--;
					// There is no space before this point, so no more breaks are added in this
					// pass.
					if (adjustedLabel[pos] != ' ') break;
					adjustedLabel = adjustedLabel.Remove(pos, 1);
					adjustedLabel = adjustedLabel.Insert(pos, "\n");
				}
				_labelMetrics = CommonGraphics.GameFont.MeasureString(adjustedLabel);
				// More lines make the text taller, so the scale shrinks and the width is checked
				// again.
				scale = drawSize.Y / _labelMetrics.Y;

				numLines++;
			}

			_label = adjustedLabel;
			_inactiveTexture = createTexture(inActiveColor, device, textureWidth, textureHeight);
			_activeTexture = createTexture(activeColor, device, textureWidth, textureHeight);

			Texture = _inactiveTexture;
			Scale = 1;
			Tint = Color.White;
			Rotation = 0;
			Location = location;
			Execute = execute;
		}

		protected Texture2D createTexture(Color color, GraphicsDevice device, int width, int height) {
			Texture2D toReturn = new Texture2D(device, width, height);

			Color[] data = new Color[toReturn.Width * toReturn.Height];

			// Start of the second-to-last row. The top and bottom rows take the colour, with a
			// white row just inside each.
			int bottomPos = (toReturn.Height - 2) * toReturn.Width;
			for(int i = 0; i < toReturn.Width; i++) {
				data[i] = color;
				data[toReturn.Width + i] = Color.White;
				data[bottomPos + i] = Color.White;
				data[toReturn.Width + bottomPos + i] = color;
			}

			// The integer width*3/20 is the log base, so alpha is capped at 200 from that distance
			// off either edge. Example: width 200 gives base 30, and x=10 gives log30(10)≈0.68, so
			// alpha is 135.
			float FadeRate = (toReturn.Width * 3 / 20);

			// Each column is mirrored onto the opposite edge, so alpha rises from both sides
			// toward the middle. Only the interior rows 2 to height-3 are filled.
			for (int x = 0; x < toReturn.Width / 2; x++) {
				for (int y = 2; y < toReturn.Height-2; y++) {
					int pos = y * toReturn.Width;
					double alpha = Math.Log(x, FadeRate); if (alpha > 1) alpha = 1;
					alpha *= 200;
					data[x + pos] = new Color(color.R, color.G, color.B, (int)alpha);
					data[toReturn.Width - x - 1 + pos] = new Color(color.R, color.G, color.B, (int)alpha);
				}
			}

			// On odd widths the mirrored loop stops short of the middle column, so that column is
			// filled at alpha 200 here.
			if(toReturn.Width % 2 == 1) {
				int middle = toReturn.Width / 2;
				for (int y = 2; y < toReturn.Height-2; y++) {
					data[middle + y * toReturn.Width] = new Color((int)color.R, (int)color.G, (int)color.B, 200);
				}
			}

			toReturn.SetData(data);

			return toReturn;
		}

		public override void Draw(SpriteBatch batch) {
			base.Draw(batch);
			// Setting the origin at the caption's centre centres it on Location. Scaling by
			// texture height over text height makes the text as tall as the background.
			batch.DrawString(CommonGraphics.GameFont, _label, Location, Active ? Color.White : Color.SteelBlue, Rotation, new Vector2(_labelMetrics.X / 2, _labelMetrics.Y / 2), Texture.Height / _labelMetrics.Y, SpriteEffects.None, 0);
		}

	}

}
