/*
 * Runs the game's frame loop across three states: a title screen with sliding instruction panels,
 * a playing state that can be paused, and a results screen that saves the best score, best chain
 * and twelve award flags to a plain text file. Update reads the keyboard once per frame and keeps
 * the previous state, so each key check that compares keys with oldKeys reacts only on the frame
 * the key goes down. The level keeps updating on the title screen, while the player, camera and
 * awards advance only after play starts and while it is not paused. Draw uses the same flags to
 * choose which text to lay over the world. ReInitialize swaps in a fresh player, camera and level,
 * and the records and awards carry over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RenbeVan
{
    public class Controller : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        Guy guy;
        Camera camera;
        Level level;
        SpriteFont font;
        SpriteFont outlineFont;
        /// <summary>
        /// Update copies keys into oldKeys before polling, so a press counts only when the key is
        /// down now and was up on the previous frame.
        /// </summary>
        KeyboardState keys;
        KeyboardState oldKeys;
        Texture2D instructions;
        Texture2D medalTexture;
        SoundEffectInstance bgm;
        SoundEffect music;
        SoundEffect newHighScore;
        SoundEffect play;
        List<MedalString> medalStrings;
        /// <summary>
        /// One flag per award, indexed as UpdateMedals checks them; loaded from and written to the
        /// save file, and left untouched by ReInitialize.
        /// </summary>
        bool[] medals;
        public bool isStarted;
        public bool isPaused;
        public bool isFinished;
        int highScore = 0;
        int highChain = 0;
        /// <summary>
        /// Horizontal slide offset of the instruction image in pixels. It moves toward
        /// instructionIndex times the screen width by 8 per frame.
        /// </summary>
        int instructionPosition;
        int instructionIndex;
        /// <summary>
        /// Frames to wait after death before the results are compared and saved. It keeps counting
        /// below zero and is set back to 30 on restart.
        /// </summary>
        int wait = 30;
        /// <summary>
        /// Counts of consecutive updates for the offscreen, negative-timer and water awards.
        /// </summary>
        int offScreenTimer = 0;
        int negativeTimer = 0;
        int waterTimer = 0;
        /// <summary>
        /// Messages for the results screen. Draw picks one at random every frame until the run
        /// ends, which freezes the pick.
        /// </summary>
        string[] notes = new string[] { "YOU HAVE FAILED TO SLAY J@RMUNGANDR.", "PRESS THE 'X' BUTTON TO PERFORM A POWERDIVE.", "CHAIN TOGETHER JUMPS FOR A BONUS MULTIPLIER.", "STAY CLOSE TO THE LEFT TO AVOID PROJECTILES.", "CHAINING JUMPS WILL INCREASE YOUR TIME.", "DON'T LET THE TIMER GET TO ZERO.",
                                         "TRY TO GET THE TIMER AS HIGH AS POSSIBLE.", "JUMPING ON A PROJECTILE WILL BOUNCE YOU.", "PRESS SHIFT AND D TO DELETE YOUR SAVE FILE.", "SOME AWARDS ARE GIVEN FOR VARIOUS ACTIONS." ,"THERE ARE TWELVE AWARDS TO BE FOUND."};
        int noteIndex = 0;
        /// <summary>
        /// Set when this run beats the stored score or chain. It drives the sound and the banner on
        /// the results screen.
        /// </summary>
        bool isHighScore;
        /// <summary>
        /// Scroll offset of the award strip on the title screen, advanced once per Draw.
        /// </summary>
        int medalShift = 0;

        public Controller()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            graphics.PreferredBackBufferHeight = 800;
            graphics.PreferredBackBufferWidth = 1280;
            graphics.ApplyChanges();
        }

        protected override void Initialize()
        {
            // These objects are built before base.Initialize, which calls LoadContent, so they
            // exist when LoadContent loads their content.
            guy = new Guy(new Vector2(160, 156));
            camera = new Camera(new Vector2(160, 100));
            medalStrings = new List<MedalString>();
            level = new Level();
            isFinished = false;
            isStarted = false;
            isPaused = false;
            isHighScore = false;
            instructionIndex = 0;
            instructionPosition = 0;
            // Created only here and not in ReInitialize, so earned awards survive restarts.
            medals = new bool[12];
            base.Initialize();
        }

        /// <summary>
        /// Restarts a run from the results screen by giving the same fields as Initialize fresh
        /// values. LoadContent is not called again, so the new player and level load their content
        /// here. High score, high chain, awards and the award counters are kept.
        /// </summary>
        public void ReInitialize()
        {
            guy = new Guy(new Vector2(160, 156));
            camera = new Camera(new Vector2(160, 100));
            medalStrings = new List<MedalString>();
            level = new Level();
            isFinished = false;
            isStarted = false;
            isPaused = false;
            isHighScore = false;
            instructionIndex = 0;
            instructionPosition = 0;
            guy.LoadContent(Content);
            level.LoadContent(Content);
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            font = Content.Load<SpriteFont>("PixelFont");
            outlineFont = Content.Load<SpriteFont>("OutlineFont");
            instructions = Content.Load<Texture2D>("Instructions");
            music = Content.Load<SoundEffect>("VikingMarch");
            // A single looping instance plays the music at half volume from load onwards; nothing
            // in this class stops it.
            bgm = music.CreateInstance();
            bgm.IsLooped = true;
            bgm.Volume = 0.5f;
            bgm.Play();
            newHighScore = Content.Load<SoundEffect>("Sounds/HighScore");
            play = Content.Load<SoundEffect>("Sounds/Play");
            medalTexture = Content.Load<Texture2D>("Medals");
            guy.LoadContent(Content);
            level.LoadContent(Content);
            // Save file layout: high score on the first line, high chain on the second, then one
            // True or False per award, matching what Update writes. A value that fails to parse
            // leaves 0 or false.
            if (File.Exists("Content/Test"))
            {
                string[] contents = File.ReadAllLines("Content/Test");
                int.TryParse(contents[0], out highScore);
                int.TryParse(contents[1], out highChain);
                for (int index = 0; index < 12; index++)
                {
                    bool.TryParse(contents[index + 2], out medals[index]);
                }
            }
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            oldKeys = keys;
            keys = Keyboard.GetState();
            if (keys.IsKeyDown(Keys.Escape))
            {
                Exit();
            }
            // On the title screen, C starts the next slide only after the current one has arrived.
            // The target is raised only while the position sits exactly on instructionIndex times
            // the screen width.
            if (!isStarted)
            {
                if (keys.IsKeyDown(Keys.C) && !oldKeys.IsKeyDown(Keys.C))
                {
                    if (instructionPosition == instructionIndex * Constants.ScreenWidth)
                    {
                        instructionIndex++;
                    }
                }
                // Slides 8 pixels per frame and snaps to the target once it reaches or passes it.
                // A target that is not a multiple of 8 is therefore still hit exactly, which lets
                // the equality test above pass.
                if (instructionPosition < instructionIndex * Constants.ScreenWidth)
                {
                    instructionPosition += 8;
                }
                else
                {
                    instructionPosition = (instructionIndex * Constants.ScreenWidth);
                }
                // Once the fourth slide reaches 1280, the panel jumps back off screen and the
                // cycle starts over.
                if (instructionIndex == 4 && instructionPosition == 1280)
                {
                    instructionIndex = 0;
                    instructionPosition = 0;
                }
            }
            // C toggles pause only during a live run; on the title screen it drives the
            // instructions instead.
            if (isStarted && !isFinished)
            {
                if (keys.IsKeyDown(Keys.C) && !oldKeys.IsKeyDown(Keys.C))
                {
                    isPaused = !isPaused;
                }
            }
            // The level also runs on the title screen, so the world moves behind the menu; only
            // pause stops it.
            if (!isPaused)
            {
                level.Update(Content, camera, this, guy);
            }
            // Order matters here. The player moves first, and death ends the run before any
            // scoring that frame. The camera then follows the new position, and the awards see the
            // updated player and camera.
            if (isStarted && !isPaused)
            {
                guy.Update(level, camera);
                if (guy.IsDead)
                {
                    isFinished = true;
                }
                else
                {
                    guy.UpdateScore(camera);
                }
                camera.TrackPosition(guy);
                UpdateMedals();

            }
            else
            {
                // Z starts play from the title screen. Restarting from the results screen is
                // handled further down.
                if (keys.IsKeyDown(Keys.Z) && !oldKeys.IsKeyDown(Keys.Z))
                {
                    isStarted = true;
                    play.Play();
                }
            }
            // Wait starts at 30, so for the first 29 updates after death nothing happens here. On
            // the 30th update wait reaches 0 and the records are compared. On the next update wait
            // is -1, so the high score sound plays exactly once. Later comparisons change nothing
            // because the records already equal this run.
            if (isFinished)
            {
                wait--;
                if (wait <= 0)
                {
                    if (guy.Score > highScore)
                    {
                        highScore = guy.Score;
                        isHighScore = true;
                    }
                    if (guy.HighestChain > highChain)
                    {
                        highChain = guy.HighestChain;
                        isHighScore = true;
                    }
                    if (wait == -1 && isHighScore)
                    {
                        newHighScore.Play();
                    }
                    // The save is rewritten on every update while the results are shown, in the
                    // line order LoadContent reads. bool.ToString gives True or False, which
                    // bool.TryParse accepts.
                    string write = highScore.ToString() + "\r\n" + highChain.ToString();
                    for (int index = 0; index < medals.Length; index++)
                    {
                        write += "\r\n" + medals[index].ToString();
                    }
                    StreamWriter writer = new StreamWriter("Content/Test");
                    writer.WriteLine(write);
                    writer.Close();
                    // Wait is reset before restarting so the next death gets the full delay again.
                    if (keys.IsKeyDown(Keys.Z) && !oldKeys.IsKeyDown(Keys.Z))
                    {
                        wait = 30;
                        ReInitialize();
                    }
                }
            }
            // Holding LeftShift and D clears the records in memory only. The file keeps the old
            // values until the results screen next writes it.
            if (keys.IsKeyDown(Keys.LeftShift) && keys.IsKeyDown(Keys.D))
            {
                highScore = 0;
                highChain = 0;
                for (int index = 0; index < medals.Length; index++)
                {
                    medals[index] = false;
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Called once per unpaused update during a run. Each award is checked only while its flag
        /// is false, so it is granted and its notice queued once. The timed awards count updates
        /// and need their condition to hold for the whole count without a break.
        /// </summary>
        public void UpdateMedals()
        {
            if (!isPaused)
            {
                // Removes notices whose timer has run out. The index steps back after RemoveAt so
                // the item that moves into that slot is not skipped.
                for (int index = 0; index < medalStrings.Count; index++)
                {
                    if (medalStrings[index].Timer <= 0)
                    {
                        medalStrings.RemoveAt(index);
                        index--;
                    }
                }
            }
            if (!medals[0])
            {
                if (guy.Position.X < 4)
                {
                    medals[0] = true;
                    medalStrings.Add(new MedalString("AWARD: WORST VIKING EVER.", medalStrings.Count));
                }
            }
            if (!medals[1])
            {
                if (guy.Score >= 5000)
                {
                    medals[1] = true;
                    medalStrings.Add(new MedalString("AWARD: GAIN 5000 POINTS.", medalStrings.Count));
                }
            }
            if (!medals[2])
            {
                if (guy.Score >= 10000)
                {
                    medals[2] = true;
                    medalStrings.Add(new MedalString("AWARD: GAIN 10,000 POINTS.", medalStrings.Count));
                }
            }
            if (!medals[3])
            {
                if (guy.Chain >= 5)
                {
                    medals[3] = true;
                    medalStrings.Add(new MedalString("AWARD: ACHIEVE A CHAIN OF 5.", medalStrings.Count));
                }
            }
            if (!medals[4])
            {
                if (guy.Chain >= 10)
                {
                    medals[4] = true;
                    medalStrings.Add(new MedalString("AWARD: ACHIEVE A CHAIN OF 10.", medalStrings.Count));
                }
            }
            if (!medals[5])
            {
                // The player counts as off screen when more than half a screen width left or right
                // of the camera position. Staying off screen for over 300 consecutive updates
                // earns the award, and coming back resets the count.
                if (guy.Position.X < camera.Position.X - Constants.ScreenHalfWidth || guy.Position.X > camera.Position.X + Constants.ScreenHalfWidth)
                {
                    offScreenTimer++;
                    if (offScreenTimer > 300)
                    {
                        medals[5] = true;
                        medalStrings.Add(new MedalString("AWARD: SURVIVE OFFSCREEN FOR 5 SECONDS.", medalStrings.Count));
                    }
                }
                else
                {
                    offScreenTimer = 0;
                }
            }
            else
            {
                offScreenTimer = 0;
            }
            // Death clears the running counters so the next run counts from zero.
            if (guy.IsDead)
            {
                offScreenTimer = 0;
                negativeTimer = 0;
            }
            if (!medals[6])
            {
                if (guy.CountDown <= 0)
                {
                    medals[6] = true;
                    medalStrings.Add(new MedalString("AWARD: LET THE TIMER RUN TO ZERO.", medalStrings.Count));
                }
            }
            if (!medals[7])
            {
                // True once the player's Y is 14 or less.
                if (guy.Position.Y - 14 <= 0)
                {
                    medals[7] = true;
                    medalStrings.Add(new MedalString("AWARD: REACH FOR THE SKY.", medalStrings.Count));
                }
            }
            if (!medals[8])
            {
                if (guy.FlushChain >= 4)
                {
                    medals[8] = true;
                    medalStrings.Add(new MedalString("AWARD: CHAIN FOUR JUMPS WITHOUT POWERDIVING.", medalStrings.Count));
                }
            }
            if (!medals[9])
            {
                // The timer must stay below zero for over 300 updates in a row; any update at zero
                // or above restarts the count.
                if (guy.CountDown < 0)
                {
                    negativeTimer++;
                    if (negativeTimer > 300)
                    {
                        medals[9] = true;
                        medalStrings.Add(new MedalString("AWARD: SURVIVE J@RMUNGANDR'S ASSAULT FOR 5 SECONDS.", medalStrings.Count));
                    }
                }
                else
                {
                    negativeTimer = 0;
                }
            }
            else
            {
                negativeTimer = 0;
            }
            // Falling in sets the water count to 1 only if it is 0, so later dips do not restart
            // it. The count then rises every update while the award is unearned and passes 180
            // about 180 updates after the first dip. Only death clears it.
            if (guy.Position.Y - 8 > level.WaterLevel)
            {
                if (waterTimer == 0)
                {
                    waterTimer++;
                }
            }
            if (!medals[10])
            {
                if (waterTimer > 0)
                {
                    waterTimer++;
                    if (waterTimer > 180)
                    {
                        medals[10] = true;
                        medalStrings.Add(new MedalString("AWARD: SURVIVE FALLING IN THE WATER.", medalStrings.Count));
                    }
                }
            }
            if (guy.IsDead)
            {
                waterTimer = 0;
            }
            if (!medals[11])
            {
                if (guy.HasWon)
                {
                    medals[11] = true;
                    medalStrings.Add(new MedalString("AWARD: SLAY J@RMUNGANDR.", medalStrings.Count));
                }
            }
        }

        /// <summary>
        /// Everything is drawn in one camera-transformed batch sorted BackToFront, so layer depth
        /// decides overlap rather than call order. Lower values end up in front: the hint at -0.65
        /// sits over the instruction image at -0.6, and both cover the title text at -0.5.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.White);

            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend
                , SamplerState.PointClamp, DepthStencilState.Default
                , RasterizerState.CullNone, null, camera.Transform(GraphicsDevice));
            level.Draw(this, camera, spriteBatch);
            guy.Draw(spriteBatch, font, outlineFont);
            if (!isStarted)
            {
                // Centred by subtracting half of the measured width times the scale of 4.
                spriteBatch.DrawString(font, "J@RMUNDASH", new Vector2(Constants.ScreenHalfWidth - (font.MeasureString("J@RMUNDASH").X * 4) / 2, 16), new Color(200, 0, 0), 0, Vector2.Zero, 4, SpriteEffects.None, -0.5f);
                spriteBatch.DrawString(font, "PRESS 'Z' TO PLAY", new Vector2(Constants.ScreenHalfWidth - font.MeasureString("PRESS 'Z' TO PLAY").X / 2, 16), new Color(200, 0, 0), 0, Vector2.Zero, 1, SpriteEffects.None, -0.5f);
                spriteBatch.DrawString(font, "HIGHSCORE: " + highScore.ToString(), new Vector2(192, 64), new Color(200, 0, 0), 0, Vector2.Zero, 1, SpriteEffects.None, -0.5f);
                spriteBatch.DrawString(font, "BIGGEST CHAIN: " + highChain, new Vector2(192, 80), new Color(200, 0, 0), 0, Vector2.Zero, 1, SpriteEffects.None, -0.5f);

                // The image starts one screen width to the right and moves left as
                // instructionPosition grows.
                spriteBatch.Draw(instructions, new Vector2(Constants.ScreenWidth - instructionPosition, 0), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, -0.6f);
                spriteBatch.DrawString(font, "PRESS 'C' FOR INSTRUCTIONS", new Vector2(Constants.ScreenWidth - font.MeasureString("PRESS 'C' FOR INSTRUCTIONS").X - 8, 184), new Color(200, 0, 0), 0, Vector2.Zero, 1, SpriteEffects.None, -0.65f);

                // The strip scrolls one pixel per drawn frame. Medal i sits at the screen width
                // plus 64 i minus the shift and uses the 32 by 64 cell at x 32 i in the medal
                // sheet. With 12 medals the shift wraps after 768 plus the screen width, by which
                // point the last slot is at -64, fully past the left edge.
                medalShift++;
                if (medalShift > 64 * medals.Length + Constants.ScreenWidth)
                {
                    medalShift = 0;
                }
                for (int index = 0; index < medals.Length; index++)
                {
                    if (medals[index])
                    {
                        spriteBatch.Draw(medalTexture, new Vector2(Constants.ScreenWidth + index * 64 - medalShift, 112), new Rectangle(32 * index, 0, 32, 64), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, -0.19f);
                    }
                }
            }
            else if (!isFinished)
            {
                // The batch draws in world coordinates, so the HUD is placed 8 pixels right of
                // camera X minus half the screen width.
                spriteBatch.DrawString(font, "SCORE: " + guy.Score, new Vector2(camera.Position.X - Constants.ScreenHalfWidth + 8, 8), new Color(200, 0, 0), 0, Vector2.Zero, 1, SpriteEffects.None, -0.5f);
                // CountDown is shown as seconds of 60 updates, rounded up: 61 shows 2, 60 shows 1,
                // and 0 shows 0.
                spriteBatch.DrawString(font, "TIME: " + (int)Math.Ceiling(guy.CountDown / 60f), new Vector2(camera.Position.X - Constants.ScreenHalfWidth + 8, 18), new Color(200, 0, 0), 0, Vector2.Zero, 1, SpriteEffects.None, -0.5f);
            }
            if (isPaused)
            {
                spriteBatch.DrawString(font, "PRESS 'C' TO RESUME.", new Vector2(camera.Position.X - font.MeasureString("PRESS 'C' TO RESUME.").X / 2, 96), new Color(200, 0, 0), 0, Vector2.Zero, 1, SpriteEffects.None, -0.5f);
            }
            // A new random note is picked every frame until the run ends. After that, noteIndex
            // keeps the last pick, so the results screen shows one steady message.
            if (!isFinished)
            {
                noteIndex = Constants.Random.Next(0, notes.Length);
            }
            if (isFinished)
            {
                if (wait <= 0)
                {
                    string word = "GAME @VER";
                    string note = notes[noteIndex];
                    // A winning run replaces the random note.
                    if (guy.HasWon)
                    {
                        note = "YOU HAVE DEFEATED THE VILE J@RMUNGANNDR!";
                    }
                    spriteBatch.DrawString(font, word, new Vector2(camera.Position.X - font.MeasureString(word).X * 4 / 2, 16), new Color(200, 0, 0), 0, Vector2.Zero, 4, SpriteEffects.None, -0.5f);
                    spriteBatch.DrawString(font, note, new Vector2(camera.Position.X - font.MeasureString(note).X / 2, 64), new Color(200, 0, 0), 0, Vector2.Zero, 1, SpriteEffects.None, -0.5f);
                    spriteBatch.DrawString(font, "SCORE: " + guy.Score, new Vector2(camera.Position.X - Constants.ScreenHalfWidth + 64, 80), new Color(200, 0, 0), 0, Vector2.Zero, 2, SpriteEffects.None, -0.5f);
                    spriteBatch.DrawString(font, "HIGHEST CHAIN: " + guy.HighestChain, new Vector2(camera.Position.X - Constants.ScreenHalfWidth + 64, 96), new Color(200, 0, 0), 0, Vector2.Zero, 2, SpriteEffects.None, -0.5f);
                    spriteBatch.DrawString(font, "PRESS 'Z' TO TRY AGAIN.", new Vector2(camera.Position.X - font.MeasureString("PRESS 'Z' TO TRY AGAIN.").X / 2, 128), new Color(200, 0, 0), 0, Vector2.Zero, 1, SpriteEffects.None, -0.5f);
                    if (isHighScore)
                    {
                        spriteBatch.DrawString(font, "NEW HIGH SCORE!", new Vector2(camera.Position.X - font.MeasureString("NEW HIGH SCORE!").X * 3 / 2, 160), new Color(200, 0, 0), 0, Vector2.Zero, 3, SpriteEffects.None, -0.5f);
                    }
                }
            }
            // Award notices are drawn in every state, including the title and results screens.
            for (int index = 0; index < medalStrings.Count; index++)
            {
                medalStrings[index].Draw(spriteBatch, font, outlineFont, camera);
            }
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
