namespace RenbeVan {
	using System;
	using System.Collections.Generic;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Audio;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Graphics;

	/// <summary>
	/// Represents a single level in this game. This class retains everything
	/// that is before the Guy instance.
	/// </summary>
	public class Level {
		#region Property Region
		/// <summary>
		/// A List of all blocks in this level. Each block is a Rectangle that 
		/// represents a platform that Guy can jump on.
		/// </summary>
		public List<Rectangle> Blocks {
			get { return blocks; }
		}

		/// <summary>
		/// A List of all Hazards in this level. Each Hazard is a source
		/// of instant death or temporary death to Guy.
		/// </summary>
		public List<Hazard> Hazards {
			get { return hazards; }
		}

		/// <summary>
		/// The water level in this level. Blocks are generated near and below
		/// this level.
		/// </summary>
		public float WaterLevel {
			get { return waterLevel; }
		}
		#endregion

		#region Field Region
		/// <summary>
		/// The List of all blocks in this level.
		/// </summary>
		private List<Rectangle> blocks;

		/// <summary>
		/// A timer until the next HazardBall spawns.
		/// </summary>
		private int timerBall = 320;

		/// <summary>
		/// A timer until the next Splitter spawns.
		/// </summary>
		private int timerSplitter = 1880;

		/// <summary>
		/// A timer until the next mini-HazardBall spawns.
		/// </summary>
		private int timerSmall = 640;

		/// <summary>
		/// The List of all Hazards in this level.
		/// </summary>
		private List<Hazard> hazards;

		/// <summary>
		/// The List of all Backgrounds in this level.
		/// </summary>
		private List<Background> backgrounds;

		/// <summary>
		/// The Water animation in this level.
		/// </summary>
		private Animation water;

		/// <summary>
		/// The Texture2D of an array of Foregrounds.
		/// </summary>
		private Texture2D foreground;

		/// <summary>
		/// The Texture2D of the Longboat below.
		/// </summary>
		private Texture2D longboat;

		/// <summary>
		/// The Texture2D of speedy Cloud 0.
		/// </summary>
		private Texture2D cloud0;

		/// <summary>
		/// The Texture2D of medium-speedy Cloud 1.
		/// </summary>
		private Texture2D cloud1;

		/// <summary>
		/// The Texture2D of a slow Cloud 2.
		/// </summary>
		private Texture2D cloud2;

		/// <summary>
		/// The Texture2D of a 1x1 pixel, stretched to draw any size of
		/// rectangle.
		/// </summary>
		private Texture2D pixel;

		/// <summary>
		/// The time a Cloud 0 has been flying off.
		/// </summary>
		private int cloudShift0 = 0;

		/// <summary>
		/// The time Cloud 1 has been flying off.
		/// </summary>
		private int cloudShift1 = 0;

		/// <summary>
		/// The Texture2D of an array of dark colored Backgrounds.
		/// </summary>
		private Texture2D[] background0;

		/// <summary>
		/// The Texture2D of an array of medium colored Backgrounds.
		/// </summary>
		private Texture2D[] background1;

		/// <summary>
		/// The Texture2D of an array of light colored Backgrounds.
		/// </summary>
		private Texture2D[] background2;

		/// <summary>
		/// The Texture2D of an Island when Guy wins.
		/// </summary>
		private Texture2D island;

		/// <summary>
		/// The time Cloud 2 has been flying off.
		/// </summary>
		private int cloudShift2 = 0;

		/// <summary>
		/// The Jormungandr object that comes from the water.
		/// </summary>
		private Jormungandr jormungandr;

		/// <summary>
		/// The SoundEffect of a shout/scream.
		/// </summary>
		private SoundEffect scream;

		/// <summary>
		/// The water level in this level. Blocks spawn near/below this level.
		/// </summary>
		private float waterLevel;

		/// <summary>
		/// The farthest X value of blocks in the level.
		/// </summary>
		private int xLimit;

		/// <summary>
		/// The current difficulty of this level.
		/// </summary>
		private int difficulty;

		/// <summary>
		/// Indicates if guy has won.
		/// </summary>
		private bool hasWon;
		#endregion

		#region Constructor Region
		/// <summary>
		/// Creates a new Level object.
		/// </summary>
		public Level() {
			// Starts with one wide block under the first screen and a single permanent, invisible
			// instant-kill ball.
			blocks = new List<Rectangle>();
			hazards = new List<Hazard>();
			backgrounds = new List<Background>();
			// The water line is set from screen width, not height.
			waterLevel = Constants.ScreenWidth / 2;
			AddBlock(0, Constants.ScreenWidth, 60);
			// xLimit tracks one pixel past the right edge of the last block; new blocks are
			// generated from it.
			xLimit = Constants.ScreenWidth + 1;
			
			HazardBall instantKiller = 
				new HazardBall(new Vector2(), 40, Vector2.Zero, -1);
			instantKiller.Gravity = 0.1333f;
			instantKiller.InstantKill = true;
			hazards.Add(instantKiller);

			jormungandr = 
				new Jormungandr(new Vector2(-1000, -1000), Vector2.Zero);
		}
		#endregion

		#region Method Region
		/// <summary>
		/// Loads the content for this Level.
		/// </summary>
		/// <param name="Content">The ContentManager of this game.</param>
		public void LoadContent(ContentManager Content) {
			water = 
				new Animation(Content.Load<Texture2D>("World/Water"),
				              Vector2.Zero, 64, 8, 
				              Constants.ScreenWidth * 2, 8, 10, true);
			pixel = Content.Load<Texture2D>("Pixel");
			
			cloud0 = Content.Load<Texture2D>("World/Cloud0");
			cloud1 = Content.Load<Texture2D>("World/Cloud1");
			cloud2 = Content.Load<Texture2D>("World/Cloud2");
			
			longboat = Content.Load<Texture2D>("World/Longboat");
			foreground = Content.Load<Texture2D>("World/ForeGround");
			
			background0 = new Texture2D[6];
			background0[0] = Content.Load<Texture2D>("World/Layer0/BG0");
			background0[1] = Content.Load<Texture2D>("World/Layer0/BG1");
			background0[2] = Content.Load<Texture2D>("World/Layer0/BG2");
			background0[3] = Content.Load<Texture2D>("World/Layer0/BG3");
			background0[4] = Content.Load<Texture2D>("World/Layer0/BG4");
			background0[5] = Content.Load<Texture2D>("World/Layer0/BG5");
			background1 = new Texture2D[6];
			background1[0] = Content.Load<Texture2D>("World/Layer1/BG6");
			background1[1] = Content.Load<Texture2D>("World/Layer1/BG7");
			background1[2] = Content.Load<Texture2D>("World/Layer1/BG8");
			background1[3] = Content.Load<Texture2D>("World/Layer1/BG9");
			background1[4] = Content.Load<Texture2D>("World/Layer1/BG10");
			background1[5] = Content.Load<Texture2D>("World/Layer1/BG11");
			background2 = new Texture2D[6];
			background2[0] = Content.Load<Texture2D>("World/Layer2/BG12");
			background2[1] = Content.Load<Texture2D>("World/Layer2/BG13");
			background2[2] = Content.Load<Texture2D>("World/Layer2/BG14");
			background2[3] = Content.Load<Texture2D>("World/Layer2/BG15");
			background2[4] = Content.Load<Texture2D>("World/Layer2/BG16");
			background2[5] = Content.Load<Texture2D>("World/Layer2/BG17");
			
			island = Content.Load<Texture2D>("World/Island");

			scream = Content.Load<SoundEffect>("Sounds/Scream");

			jormungandr.LoadContent(Content);
		}

		/// <summary>
		/// Sets the Jormungandr instance to the given position.
		/// </summary>
		/// <param name="CameraPosition">The position of the Camera instance.</param>
		/// <param name="Position">The new position to place Jormungandr.</param>
		public void SetJormungandr(Vector2 CameraPosition, Vector2 Position) {
			// Normalize yields NaN if the camera and the position coincide.
			Vector2 direction = Vector2.Normalize(CameraPosition - Position);
			// The serpent starts 64 pixels back from the point, moving toward the camera at 8
			// pixels per frame.
			jormungandr.Refresh(Position - direction * 64, direction * 8);
		}

		/// <summary>
		/// Updates everything in this Level.
		/// </summary>
		/// <param name="Content">The ContentManager of this game.</param>
		/// <param name="camera">The Camera instance.</param>
		/// <param name="Control">The Controller instance.</param>
		/// <param name="Guy">The Guy instance.</param>
		public void Update(ContentManager Content, Camera camera,
		                   Controller Control, Guy Guy) {
		    water.Update();

			// Prevents generation of infinite blocks.
			if (!Guy.HasWon) {
				// Difficulty is determined by distance traveled...
				difficulty = 1 + (int)((camera.Position.X - 
				                        Constants.ScreenHalfWidth) / 1000);
				if (difficulty > 10) {
					difficulty = 10;
				}
				
				// Removes unused blocks from RAM...
				for (int i = 0; i < blocks.Count; i++) {
					if (blocks[i].X + blocks[i].Width <
						camera.Position.X - Constants.ScreenHalfWidth - 1) {
						blocks.RemoveAt(i);
						i--;
					}
				}

				// Adds more blocks and backgrounds!
				if (camera.Position.X + Constants.ScreenHalfWidth > xLimit) {
					// Add blocks...
					int startX = xLimit + Constants.Random.Next(16, 80), 
					    endX = 
						startX + Constants.Random.Next(160, 480);
					AddBlock(startX, endX);
					// This is overwritten by the next statement, which reads the actual last
					// block.
					xLimit = startX + endX - startX + 1;
					xLimit = 
						blocks[blocks.Count - 1].X + 
						blocks[blocks.Count - 1].Width + 1;
					// One foreground decoration is placed every 40 pixels along the new block,
					// each jittered by up to 16 pixels.
					for (int i = 0; i < (endX - startX) / 40; i++) {
						// The boolean 'flip' is the direction the Background
						// will face. When 'false', will face right.
						bool flip = false;
						if (Constants.Random.Next(0, 2) == 1) {
							flip = true;
						}
						// Add backgrounds...
						backgrounds.Add(
						   new Background(
						       foreground,
						       new Rectangle(
						           Constants.Random.Next(0, 16) * 40, 0, 40, 40),
						            new Vector2(
						                (startX + i * 40) + 
						                     Constants.Random.Next(-16, 16), 
						                    waterLevel),
						                0.0f, flip, 0f));
					}
				}

				// Spawns HazardBalls...
				if (Control.isStarted) {
					// The timers only run after the game is started, but spawning below is checked
					// every frame.
					timerBall--;
					timerSplitter--;
					timerSmall--;
				}
				if (timerBall <= 0) {
					if (difficulty <= 3) {
						// Higher difficulty shortens the interval. At difficulty 4 it is 240–319 /
						// 4 = 60–79 frames.
						timerBall = Constants.Random.Next(120, 240) / difficulty;
					} else {
						timerBall = Constants.Random.Next(240, 320) / difficulty;
					}
					Hazard hazardBall = 
						new HazardBall(
						    new Vector2(camera.Position.X + 200, 
						                Constants.Random.Next(80, 140)),
						    9, new Vector2(-1f, 0), 0.5f);
					hazardBall.LoadContent(Content);
					hazards.Add(hazardBall);
				}
				if (timerSplitter <= 0) {
					// Splitters spawn far less often; at difficulty 1 the interval is 1280–2399
					// frames.
					timerSplitter = Constants.Random.Next(1280, 2400) / difficulty;
					Hazard splitter = 
						new Splitter(
						    new Vector2(camera.Position.X + 200, 
						                Constants.Random.Next(20, 80)),
						    9, new Vector2(-0.5f, 0), 0.5f);
					splitter.LoadContent(Content);
					hazards.Add(splitter);
				}
				if (timerSmall <= 0) {
					// The divisor grows with the square; at difficulty 4 it is 4 * 4 / 2 + 1 = 9,
					// so the interval is 71–355 frames.
					timerSmall = 
						Constants.Random.Next(640, 3200) /
						 (difficulty * difficulty / 2 + 1);
					HazardBall smallBall = 
						new HazardBall(
							new Vector2(camera.Position.X + 200, 
						                Constants.Random.Next(80, 120)),
						       7, 
						       new Vector2(-1.5f, 
						                   Constants.Random.Next(0, 15) / 
						                   10.0f - 1), 0.2f);
					smallBall.LoadContent(Content);
					smallBall.Gravity = 
						Constants.Random.Next(10, 50) / 1000.0f;
					hazards.Add(smallBall);
				}
				
				for (int i = 0; i < hazards.Count; i++) {
					// Update runs before the relocation below, so the instant-kill ball's own fall
					// is replaced by Jormungandr's position.
					hazards[i].Update(this, camera);
					if (hazards[i] is HazardBall) {
						HazardBall b = (HazardBall)hazards[i];
						if (b.Hardness < 0) {
							hazards[i].IsValid = true;
							hazards[i].Position = jormungandr.Position;
						}
					}
					if (!hazards[i].IsActive) {
						hazards.RemoveAt(i);
						i--;
					}
				}
				
				// Spawns Jormungandr...
				if (Guy.CountDown <= 0 && jormungandr.IsInActive) {
					if (Guy.CountDown % 300 == 0) {
						Vector2 direction = 
							new Vector2(Constants.Random.Next(-10, 15) / 10.0f,
							            -10.0f);
						jormungandr.Refresh(new Vector2(Guy.Position.X, 
						                                400), direction);
						camera.SetTremor(2, Vector2.One, 75);
					}
				}

				// Spawns backgrounds...
				int rand = Constants.Random.Next(0, 120);
				// There is about a 1-in-120 chance each frame to add one distant scenery piece on
				// a random layer.
				if (rand == 1) {
					int random = Constants.Random.Next(0, 100);
					int layer = Constants.Random.Next(0, 3);
					bool flip = false;
					if (Constants.Random.Next(0, 2) == 1) {
						flip = true;
					}
					if (layer == 0) {
						backgrounds.Add(
						   new Background(
						       background0[Constants.Random.Next(0, 6)],
						       new Vector2(
						       	camera.Position.X + 
						       	Constants.ScreenHalfWidth + 16, 
						       	waterLevel - 128),
						       0.6f, flip, random / 1000.0f));
					}
					if (layer == 1) {
						backgrounds.Add(
						   new Background(
						       background1[Constants.Random.Next(0, 6)],
						       new Vector2(
						       	camera.Position.X + 
						       	Constants.ScreenHalfWidth + 16, 
						       	waterLevel - 128),
						       0.4f, flip, 
						       random / 1000.0f - 0.1f));
					}
					if (layer == 2) {
						backgrounds.Add(
						   new Background(
						       background2[Constants.Random.Next(0, 6)],
						       new Vector2(
						       	camera.Position.X + 
						       	Constants.ScreenHalfWidth + 16, 
						       	waterLevel - 128),
						       0.25f, flip, 
						       random / 1000.0f - 0.199f));
					}
				}
			} else {
				// On a win, all hazards are cleared every frame, and the island and final block
				// are added only once, guarded by hasWon.
				hazards.Clear();
				if (!hasWon) {
					backgrounds.Add(
					    new Background(island, 
					                   new Vector2(
					                       xLimit + Constants.ScreenHalfWidth, 
					                       0), 0, false, -0.1f));
					// The final 400-pixel block starts 80 pixels past the last one; xLimit then
					// marks its end so the camera stops there.
					AddBlock(xLimit + 80, xLimit + 80 + 400, 48);
					xLimit += 480;
					scream.Play();
					camera.SetTremor(3, new Vector2(1f, 0f), 120);
					hasWon = true;
				} else {
					// The camera halts when its right edge is within 8 pixels of the end of the
					// final block.
					if (camera.Position.X + Constants.ScreenHalfWidth >= 
						xLimit - 8) {
						camera.Velocity = Vector2.Zero;
					}
				}
			}
			for (int i = 0; i < backgrounds.Count; i++) {
				// Backgrounds translate every frame, even after winning, using the camera's
				// velocity.
				backgrounds[i].Translate(camera.Velocity.X);
				
				// Remove backgrounds...
				if (backgrounds[i].Position.X < camera.Position.X - 
				    Constants.ScreenHalfWidth - 128) {
					backgrounds.RemoveAt(i);
					i--;
				}
			}
			
			jormungandr.Update(camera);
		}

		/// <summary>
		/// Adds a block to this level with a random Y value.
		/// </summary>
		/// <param name="StartX">The X value of the left border.</param>
		/// <param name="EndX">The X value of the right border.</param>
		public void AddBlock(int StartX, int EndX) {
			// Blocks always start 4 pixels above the water line; only the height varies, from 8 to
			// 47.
			blocks.Add(
			      new Rectangle(StartX, (int)waterLevel - 4,
			                    EndX - StartX,
			                    Constants.Random.Next(8, 48)));
		}

		/// <summary>
		/// Adds a block to this level with a defined Y value.
		/// </summary>
		/// <param name="StartX">The X value of the left border.</param>
		/// <param name="EndX">The X value of the right border.</param>
		/// <param name="Height">The Y value of height.</param>
		public void AddBlock(int StartX, int EndX, int Height) {
			blocks.Add(
			      new Rectangle(StartX, (int)waterLevel - 4,
			                    EndX - StartX,
			                    Height));
		}

		/// <summary>
		/// Draws this Level.
		/// </summary>
		/// <param name="Control">The Controller instance.</param>
		/// <param name="Camera">The Camera instance.</param>
		/// <param name="spriteBatch">The SpriteBatch of this game.</param>
		public void Draw(Controller Control, Camera Camera, SpriteBatch spriteBatch) {
			// Gotta draw the Longboat first!
			spriteBatch.Draw(longboat, Vector2.Zero, null,
			                 Color.White, 0f, 
			                 Vector2.Zero, 1.0f, 
			                 SpriteEffects.None, 0.25f);
			
			for (int i = 0; i < blocks.Count; i++) {
				spriteBatch.Draw(pixel,
				                 new Vector2(blocks[i].X, blocks[i].Y),
					    		 null, Color.Black, 0f, Vector2.Zero,
					             new Vector2(blocks[i].Width, blocks[i].Height), 
					             SpriteEffects.None, 0.2f);
			}
			
			for (int i = 0; i < hazards.Count; i++) {
				hazards[i].Draw(spriteBatch);
			}

			// Water is tiled in 64-pixel columns starting one column left of the screen.
			for (int i = -1; i < Constants.ScreenWidth / 64; i++) {
				// Renders a type of background moving (or still)...
				int pos = i * 64 + 64;
				int viewLeft = (int)Camera.Position.X - Constants.ScreenHalfWidth;
				int adjust = pos - viewLeft;
				int wrap = 0;
				// Columns behind the camera jump forward in 384-pixel steps so the water keeps
				// covering the view as it scrolls.
				if (adjust < 0) {
					wrap = 
						(int)Math.Ceiling(Math.Abs(adjust) / 384f);
				}
				water.Draw(spriteBatch, 
				           new Vector2(i * 64 + wrap * 384,
				                       waterLevel - 8),
				           Color.White * 0.75f, 0f, 1f, -0.1f, false);

				// Renders the rest of the water under...
				spriteBatch.Draw(pixel,
					new Vector2(i * 64 + wrap * 384,
					            waterLevel),
					null, new Color(187, 187, 187) * 0.75f, 0.0f, 
					new Vector2(0, 0), new Vector2(64, 64), SpriteEffects.None,
					-0.1f);
			}
			
			if (!Control.isPaused) {
				cloudShift0--;
				if (cloudShift0 <= 0) {
					cloudShift0 = Constants.ScreenWidth * 2;
				}
				// Cloud 1 steps on even cloud0 values and cloud 2 on even cloud1 values,
				// giving progressively slower layers.
				if (cloudShift0 % 2 == 0) {
					cloudShift1--;
				}
				if (cloudShift1 <= 0) {
					cloudShift1 = Constants.ScreenWidth * 2;
				}
				if (cloudShift1 % 2 == 0) {
					cloudShift2--;
				}
				if (cloudShift2 <= 0) {
					cloudShift2 = Constants.ScreenWidth * 3;
				}
			}
			// Each cloud layer is drawn twice, one screen width apart, so the wrap never
			// leaves a gap.
			spriteBatch.Draw(cloud0, 
			                 Camera.Position + 
				             new Vector2(cloudShift0 / 2 -
					                     Constants.ScreenHalfWidth, -100),
				             null, Color.White, 0f, 
				             Vector2.Zero, 1f, SpriteEffects.None, 0.4f);
			spriteBatch.Draw(cloud0, 
			                 Camera.Position + 
				             new Vector2(cloudShift0 / 2 -
					                     Constants.ScreenWidth - 
					                     Constants.ScreenHalfWidth, -100),
				             null, Color.White, 0f, Vector2.Zero, 
				             1f, SpriteEffects.None, 0.4f);
			spriteBatch.Draw(cloud1, 
			                 Camera.Position +
				             new Vector2(cloudShift1 / 2 - 
					                     Constants.ScreenHalfWidth, -100),
				             null, Color.White, 0f, 
				             Vector2.Zero, 1f, SpriteEffects.None, 0.41f);
			spriteBatch.Draw(cloud1, 
			                 Camera.Position +
				             new Vector2(cloudShift1 / 2 - 
					                     Constants.ScreenWidth -
					                     Constants.ScreenHalfWidth, -100),
				             null, Color.White, 0f, 
				             Vector2.Zero, 1f, SpriteEffects.None, 0.41f);
			spriteBatch.Draw(cloud2, 
			                 Camera.Position +
				             new Vector2(cloudShift2 / 3 - 
					                     Constants.ScreenHalfWidth, -100),
				             null, Color.White, 0f, Vector2.Zero, 
				             1f, SpriteEffects.None, 0.42f);
			spriteBatch.Draw(cloud2, 
			                 Camera.Position +
				             new Vector2(cloudShift2 / 3 - 
					                     Constants.ScreenWidth - 
					                     Constants.ScreenHalfWidth, -100),
				             null, Color.White, 0f, Vector2.Zero, 
				             1f, SpriteEffects.None, 0.42f);
			
			// Backgrounds are drawn after the water and clouds in call order; their visible order
			// is set by their depth values.
			for (int i = 0; i < backgrounds.Count; i++) {
				backgrounds[i].Draw(spriteBatch);
			}

			// Gotta draw Jormungandr last!
			jormungandr.Draw(spriteBatch);
		}
		#endregion
	}
}
