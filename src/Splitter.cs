namespace RenbeVan {
	using System;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Audio;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Graphics;

	/// <summary>
	/// A class that is derived from the HazardBall class. When its vertical
	/// velocity hits 0, it is replaced with mini-HazardBall instances that
	/// emit outward.
	/// </summary>
	public class Splitter : HazardBall {
		#region Field Region
		/// <summary>
		/// The texture of child HazardBalls emitted from this Splitter.
		/// </summary>
		protected Texture2D childTexture;

		/// <summary>
		/// The sound effect when this Splitter splits.
		/// </summary>
		protected SoundEffect split;

		/// <summary>
		/// The counter this Splitter uses to blink.
		/// </summary>
		private int counter = 0;
		#endregion

		#region Constructor Region
		/// <summary>
		/// Creates a new Splitter object.
		/// </summary>
		/// <param name="Position">The initial position of this Splitter.</param>
		/// <param name="Radius">The radius of this Splitter.</param>
		/// <param name="Velocity">The velocity of this Splitter.</param>
		/// <param name="Hardness">A number that represents the hardness of this
		/// Splitter. If less than 0, this Splitter will have infinite 
		/// hardness.</param>
		public Splitter(Vector2 Position, float Radius, 
		                Vector2 Velocity, float Hardness) : 
			base(Position, Radius, Velocity, Hardness) {
		}
		#endregion
		
		#region Method Region
		/// <summary>
		/// Loads the content for this Splitter.
		/// </summary>
		/// <param name="Content">The ContentManager of this game.</param>
		public override void LoadContent(ContentManager Content) {
			childTexture = 
				Content.Load<Texture2D>("Hazards/HazardBallSmall");
			split = Content.Load<SoundEffect>("Sounds/Split");

			base.LoadContent(Content);
		}
		
		/// <summary>
		/// Updates this Splitter.
		/// </summary>
		/// <param name="level">The Level object.</param>
		/// <param name="Camera">The Camera object.</param>
		public override void Update(Level level, Camera Camera) {
			// A split happens only in the narrow window just past the top of a bounce, while the
			// ball is still rising slowly. A ball that never bounces never splits.
			if (velocity.Y < 0 && velocity.Y > -0.2) {
				int number = 4;
				for (int i = 0; i < number; i++) {
					// Integer division gives 360 / 4 = 90 degrees, plus 1–3 radians of random
					// offset. The child direction is angle * i, so child 0 always goes straight
					// right and the rest spread out irregularly.
					float angle = MathHelper.ToRadians(360 / number) +
								  Constants.Random.Next(1, 4);
					// Children are 7-radius balls with hardness 0.8 and unit speed; Sin is negated
					// so a positive angle points up on screen.
					level.Hazards.Add(
					      new HazardBall(
						  	position, 7,
						   	new Vector2((float)Math.Cos(angle * i),
						    	       	-(float)Math.Sin(angle * i)) * 1, 
						  	0.8f) {Texture = childTexture});
					// Deactivating marks this Splitter for removal by Level after this update; the
					// base update still runs once more.
					isActive = false;
				}
				float adjust = position.X - Camera.Position.X;
				if (Math.Abs(adjust) <= 320) {
					split.Play(1f, 0f, adjust / 320.0f);
				}
			}
			
			base.Update(level, Camera);
		}

		/// <summary>
		/// Draws this Splitter.
		/// </summary>
		/// <param name="SpriteBatch">The SpriteBatch of this game.</param>
		public override void Draw(SpriteBatch SpriteBatch) {
			counter++;
			Color color = Color.White;
			// Colour alternates every two frames, white then black, which makes the ball blink.
			if (counter / 2 % 2 == 0) {
				color= Color.Black;
			}
			
			Vector2 drawPosition = new Vector2((int)Math.Floor(position.X),
			                                   (int)Math.Floor(position.Y));
			// Unlike the base class this draws without a texture null check, so LoadContent must
			// run before the first Draw.
			SpriteBatch.Draw(texture, drawPosition, null,
			                 color, 0,
			                 new Vector2(texture.Width / 2,
			            				texture.Height / 2),
			            		1f, SpriteEffects.None, 0.01f);
		}
		#endregion
	}
}
