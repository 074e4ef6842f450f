namespace RenbeVan {
	using System;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Audio;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Graphics;

	/// <summary>
	/// A class that is derived from the Hazard class. A weapon-like class
	/// that bounce around in Level to kill Guy.
	/// </summary>
	public class HazardBall : Hazard {
		#region Accessor
		/// <summary>
		/// Sets the texture of this HazardBall.
		/// </summary>
		public Texture2D Texture {
			set {
				texture = value;
			}
		}

		/// <summary>
		/// Sets the gravity of this HazardBall.
		/// </summary>
		public float Gravity {
			set {
				gravity = value;
			}
		}

		/// <summary>
		/// Gets the hardness of this HazardBall.
		/// </summary>
		public float Hardness {
			get { return hardness; }
		}
		#endregion

		#region Field Region
		/// <summary>
		/// The texture of this HazardBall.
		/// </summary>
		protected Texture2D texture;

		/// <summary>
		/// The velocity of this HazardBall.
		/// </summary>
		protected Vector2 velocity;

		/// <summary>
		/// The gravity that is applied to this HazardBall.
		/// </summary>
		protected float gravity;

		/// <summary>
		/// The sound effect for this HazardBall.
		/// </summary>
		protected SoundEffect bounce;

		/// <summary>
		/// The hardness of this HazardBall.
		/// </summary>
		private float hardness;
		#endregion

		#region Constructor Region
		/// <summary>
		/// Creates a new HazardBall object.
		/// </summary>
		/// <param name="Position">The initial position of this HazardBall.</param>
		/// <param name="Radius">The radius of this HazardBall.</param>
		/// <param name="Velocity">The velocity of this HazardBall.</param>
		/// <param name="Hardness">A number that represents the hardness of this
		/// HazardBall. If less than 0, this HazardBall will have infinite 
		/// hardness.</param>
		public HazardBall(Vector2 Position, float Radius, 
		                  Vector2 Velocity, float Hardness) : 
			base(Position, Radius) {
			// Hardness is the per-bounce speed loss; a negative value skips ground collision
			// entirely in Update, so the ball falls straight down.
			velocity = Velocity;
			hardness = Hardness;
			gravity = 0.1333f;
			// Radius 7 is the small ball size used by Level and by Splitter children, which fall
			// at about half the normal gravity.
			if (radius == 7) {
				gravity = 0.07333f;
			}
		}
		#endregion

		#region Method Region
		/// <summary>
		/// Loads the content for this HazardBall.
		/// </summary>
		/// <param name="Content">The ContentManager of this game.</param>
		public override void LoadContent(ContentManager Content) {
			// Only radii 9 and 7 get a texture here; any other size draws nothing unless Texture
			// is set from outside.
			if (radius == 9) {
				texture = Content.Load<Texture2D>("Hazards/HazardBall");
			} else if (radius == 7) {
				texture = Content.Load<Texture2D>("Hazards/HazardBallSmall");
			}
			bounce = Content.Load<SoundEffect>("Sounds/Bounce");
			
			base.LoadContent(Content);
		}

		/// <summary>
		/// Updates this HazardBall.
		/// </summary>
		/// <param name="level">The Level object.</param>
		/// <param name="Camera">The Camera object.</param>
		public override void Update(Level level, Camera Camera) {
			// Gravity is applied before the ground test so the landing check sees this frame's
			// full fall.
			velocity.Y += gravity;
			// Balls that are not valid, or that have infinite hardness, skip collision and only
			// fall straight down.
			if (isValid && hardness >= 0) {
				// Zero means no block under the ball this frame; Y grows downward, so the largest
				// block.Y wins the search.
				float ground = 0;
				// Detects the ground...
				for (int i = 0; i < level.Blocks.Count; i++) {
					Rectangle block = level.Blocks[i];
					// This is a horizontal overlap test using radius / 2, so a ball counts as over
					// a block while up to half its radius hangs past the edge.
					if (position.X - radius / 2 <= block.X + block.Width &&
					    position.X + radius / 2 >= block.X) {
						if (block.Y > ground) {
							ground = block.Y;
						}
					}
				}
				
				if (ground > 0) {
					// The bounce fires only when this frame's step crosses the block top from
					// above. A ball already below the top by a pixel or more falls through.
					if (position.Y + radius + velocity.Y >= ground &&
					    position.Y + radius - 1 < ground) {
						position.Y = ground - radius;
						// The reflected speed is reduced by hardness; for example a fall speed of
						// 3 with hardness 0.5 bounces back up at -2.5.
						velocity.Y = -velocity.Y;
						if (Math.Abs(velocity.Y) > hardness) {
							velocity.Y += hardness;
						} else {
							velocity.Y = 0;
						}
						if (velocity.Y != 0) {
							if (bounce != null) {
								// The horizontal offset from the camera becomes stereo pan, from
								// -1 to 1 over ±320 pixels. Sounds farther away are not played.
								float adjust = position.X - Camera.Position.X;
								if (Math.Abs(adjust) <= 320) {
									bounce.Play(1f, 0f, adjust / 320.0f);
								}
							}
						}
					}
				}
			} else {
				// An invalid or infinitely hard ball is forced straight down; Level repositions
				// the hard one each frame anyway.
				velocity.X = 0;
				velocity.Y = Math.Abs(velocity.Y);
			}
			position += velocity;
			
			base.Update(level, Camera);
		}

		/// <summary>
		/// Draws this HazardBall.
		/// </summary>
		/// <param name="SpriteBatch">The SpriteBatch of this game.</param>
		public override void Draw(SpriteBatch SpriteBatch) {
			// Positions are floored to whole pixels so the sprite does not shimmer between
			// subpixels.
			Vector2 drawPosition = new Vector2((int)Math.Floor(position.X),
			                                   (int)Math.Floor(position.Y));

			if (texture != null) {
				// Drawn centred on the position, just in front of layer 0.
				SpriteBatch.Draw(texture, drawPosition, null,
				                 Color.White, 0,
				                 new Vector2(texture.Width / 2,
				            				texture.Height / 2),
				            		1f, SpriteEffects.None, 0.01f);
			}
			
			base.Draw(SpriteBatch);
		}
		#endregion
	}
}
