/*
 * Keeps one animation manager registered as a game component. Effects are queued into a pending
 * list. On each game update, canceled effects are dropped from the active list, the rest are
 * stepped by the frame's elapsed milliseconds, finished ones are dropped, and then the pending
 * queue is appended.
 */
using Microsoft.Xna.Framework;
using System.Linq;
using System.Collections.Generic;

namespace Prideza.UI.Animation
{
	public class Manager : GameComponent
	{
		private static Manager _defaultInstance;

		public static Manager DefaultInstance {
			get {
				return _defaultInstance;
			}
		}

		private List<Effect> _effects;
		private List<Effect> _newEffects;

		/// <summary>
		/// True while any effect is active or still queued; Create must have run first, since
		/// DefaultInstance is otherwise null.
		/// </summary>
		public static bool Animating {
			get{ return DefaultInstance._effects.Count > 0 || DefaultInstance._newEffects.Count > 0; }
		}

		private Manager(Game game) : base(game)
		{
			_effects = new List<Effect> ();
			_newEffects = new List<Effect> ();
		}

		public static void Create(Game game)
		{
			// Later calls are ignored, including their game argument.
			if (_defaultInstance == null) 
			{
				_defaultInstance = new Manager (game);
				game.Components.Add (_defaultInstance);
			}
		}

		public override void Update (GameTime gameTime)
		{
			// Remove canceled
			_effects = _effects.Where (e => e.State != AnimationState.Canceled).ToList();

			// Update all effects
			_effects.ForEach(e => e.StepAnimation((int)gameTime.ElapsedGameTime.TotalMilliseconds));

			// Remove finished effects
			_effects = _effects.Where (e => e.State != AnimationState.Finished).ToList();


			// Effects queued during this update are first stepped on the next one.
			var temp = _newEffects;
			_newEffects = new List<Effect> ();
			_effects.AddRange (temp);
			base.Update(gameTime);
		}

		public static void AddBasicAnimation(IAnimable target, int speed, Vector2 moveBy, float scaleBy, float rotateBy)
		{
			DefaultInstance._newEffects.Add (new BasicEffect(target, speed, moveBy, scaleBy, rotateBy));
		}

		public static void AddAnimation(Effect effect)
		{
			lock (DefaultInstance._newEffects) {
				DefaultInstance._newEffects.Add (effect);
			}
		}
	}
}
