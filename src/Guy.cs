/*
 * Runs the player character. Each Update reads the keyboard and finds the floor height from the
 * level blocks under its horizontal span. It then applies running, jumping and diving physics and
 * tests the level's hazards. Landing on a harmless hazard bounces it up, raises the chain and
 * score and adds time. A hit at head height, an instant-kill hazard or falling off the bottom
 * kills it. LoadContent fills the animation array and sounds, so it must run before Update or
 * Draw. UpdateScore adds scrolling points separately, and Draw renders the sprite and the floating
 * chain counters.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace RenbeVan
{
    public class Guy
    {
        #region Fields

        /// <summary>
        /// HasWon turns true once countDown climbs above this value through bounce bonuses.
        /// </summary>
        const int winTime = 6000;

        /// <summary>
        /// Only bounces of chain 2 or more add an entry here, and Update removes entries whose
        /// timer has run out.
        /// </summary>
        List<ChainString> chainStrings;

        /// <summary>
        /// Update picks the slot: 0 standing on ground, 1 moving on ground, 2 airborne, 3 dead, 4
        /// diving.
        /// </summary>
        Animation[] animation;

        KeyboardState keys;
        KeyboardState oldKeys;

        SoundEffect jump;
        SoundEffect doubleJump;
        SoundEffect die;
        SoundEffect step;
        SoundEffect dive;
        SoundEffect impact;

        Vector2 position;
        Vector2 velocity;
        Vector2 acceleration;
        Vector2 origin;

        /// <summary>
        /// Half-width used to test which blocks lie under the character, covering X ± 4.
        /// </summary>
        float radius;

        int animationIndex;
        /// <summary>
        /// Starts at -120, and the Score getter reports any negative value as 0.
        /// </summary>
        int score;
        /// <summary>
        /// Bounces in a row without touching ground; Update resets it to 0 on any frame that begins
        /// on the ground.
        /// </summary>
        int chain;
        /// <summary>
        /// Starts at 60 * 42 = 2520, loses 1 per living Update and gains 90 per bounce.
        /// </summary>
        int countDown;
        int highestChain;

        bool isMirrored;
        bool touchingGround;
        bool canRelease;
        bool isDiving;
        bool isDead;

        /// <summary>
        /// Like chain, but a dive also clears it.
        /// </summary>
        int flushChain;

        #endregion

        #region Properties

        public Vector2 Position { get { return position; } }

        public bool HasWon { get { return countDown > winTime; } }

        public int Score
        {
            get
            {
                if (score < 0)
                    return 0;
                else
                    return score;
            }
        }
        public int Chain { get { return chain; } }

        public int FlushChain { get { return flushChain; } }

        public int HighestChain { get { return highestChain; } }

        public int CountDown { get { return countDown; } }

        public bool IsDead { get { return isDead; } }

        #endregion

        #region Construction and Destruction

        public Guy(Vector2 Position)
        {
            chainStrings = new List<ChainString>();

            position = Position;
            // Keeps the position at the sprite's bottom, so the head probes at -7/-8 and the 14 in
            // the fall-death check are measured from it.
            origin = new Vector2(5, 14);

            animation = new Animation[5];

            isMirrored = false;

            radius = 4;

            score = -120;
            chain = 0;
            flushChain = 0;
            highestChain = 0;
            countDown = 60 * 42;
        }

        #endregion

        #region Methods

        public void LoadContent(ContentManager Content)
        {
            animation[0] = new Animation(Content.Load<Texture2D>("Guy/Guy"), origin, 10, 14, 10, 14, 0, true);
            animation[1] = new Animation(Content.Load<Texture2D>("Guy/GuyRun"), origin + new Vector2(0, 1), 10, 15, 120, 15, 2, true);
            animation[2] = new Animation(Content.Load<Texture2D>("Guy/GuyJump"), origin, 10, 14, 30, 14, 0, true);
            animation[3] = new Animation(Content.Load<Texture2D>("Guy/GuyDead"), origin, 10, 14, 10, 14, 0, true);
            animation[4] = new Animation(Content.Load<Texture2D>("Guy/GuyDive"), origin, 10, 14, 40, 14, 2, true);

            animationIndex = 0;

            jump = Content.Load<SoundEffect>("Sounds/Jump");
            doubleJump = Content.Load<SoundEffect>("Sounds/Chain");
            step = Content.Load<SoundEffect>("Sounds/Step");
            die = Content.Load<SoundEffect>("Sounds/Die1");
            dive = Content.Load<SoundEffect>("Sounds/Dive");
            impact = Content.Load<SoundEffect>("Sounds/Impact");
        }

        public void Update(
            Level level,
            Camera Camera)
        {
            // Keeping the previous frame's state lets the press and release checks fire only on
            // the frame the key changes.
            oldKeys = keys;

            keys = Keyboard.GetState();

            acceleration = new Vector2(0, 0.1f);
            float maxSpeed = 2.0f;

            // The largest tile.Y among the overlapping blocks wins; blocks at Y 150 and 170 both
            // under the character give 170. If no block overlaps, this stays 0 and the landing
            // step is skipped, so the character falls freely.
            float groundLevel = 0;

            for (int e = 0; e < level.Blocks.Count; e++)
            {
                Rectangle tile = level.Blocks[e];

                if (position.X - radius <= tile.X + tile.Width &&
                    position.X + radius >= tile.X)
                {
                    if (tile.Y > groundLevel)
                    {
                        groundLevel = tile.Y;
                    }

                }
            }

            touchingGround = false;
            // Exact equality works because the landing step sets position.Y to groundLevel itself.
            if (position.Y == groundLevel)
            {
                touchingGround = true;
                chain = 0;
            }

            bool left = keys.IsKeyDown(Keys.Left);
            bool right = keys.IsKeyDown(Keys.Right);

            bool jump = keys.IsKeyDown(Keys.Z) && !oldKeys.IsKeyDown(Keys.Z);
            bool releaseJump = !keys.IsKeyDown(Keys.Z) && oldKeys.IsKeyDown(Keys.Z);

            bool holdingJump = keys.IsKeyDown(Keys.Z);

            bool dive = keys.IsKeyDown(Keys.X) && !oldKeys.IsKeyDown(Keys.X);

            bool isMoving = false;

            if (!isDead)
            {

                if (left)
                {
                    acceleration.X = -0.2f;
                    isMirrored = true;

                    isMoving = true;
                }
                // Checked after left, so holding both keys moves right.
                if (right)
                {
                    acceleration.X = 0.2f;
                    isMirrored = false;

                    isMoving = true;
                }

                if (jump && touchingGround)
                {
                    velocity.Y = -3.0f;
                    canRelease = true;

                    // Sounds farther than 320 from the camera are skipped, and dividing by 320
                    // keeps the pan within -1 to 1.
                    float xDifference = position.X - Camera.Position.X;
                    if (Math.Abs(xDifference) <= 320)
                    {
                        this.jump.Play(
                            1.0f,
                            0.0f,
                            xDifference / 320.0f);
                    }
                }

                // Releasing Z while still rising halves the upward speed once, e.g. -3 becomes
                // -1.5. Bounces clear canRelease, so a bounce's height can't be cut short.
                if (releaseJump && velocity.Y < 0 && canRelease)
                {
                    velocity.Y /= 2;
                    canRelease = false;
                }

                float deceleration = 0.1f;
                if (!isMoving)
                {
                    if (touchingGround)
                    {
                        animationIndex = 0;
                    }

                    // Friction opposes the current motion, and once the speed falls below 0.2 it
                    // is zeroed outright: at 0.15 the character stops.
                    acceleration.X = -deceleration * Math.Sign(velocity.X);
                    if (Math.Abs(velocity.X) < deceleration * 2)
                    {
                        velocity.X = 0;
                        acceleration.X = 0;
                    }
                }
                else
                {
                    if (touchingGround)
                    {
                        animationIndex = 1;

                        // The cast binds before the multiply: speed 2 gives 6 - 4 = 2, speed 1.5
                        // gives 6 - 2 = 4, speed 0.5 gives 6.
                        animation[animationIndex].ImageSpeed = 6 - (int)Math.Abs(velocity.X) * 2;
                    }

                    // The clamp runs before acceleration is added, so 1.9 plus 0.2 reaches 2.1 for
                    // one frame, then returns to 2 on the next Update.
                    if (Math.Abs(velocity.X) > maxSpeed)
                    {
                        acceleration.X = 0;
                        velocity.X = maxSpeed * Math.Sign(velocity.X);
                    }
                }

                // A dive works only in the air, and its sound plays only when a dive begins.
                if (dive &&
                    !touchingGround)
                {
                    if (!isDiving)
                    {
                        float xDifference = position.X - Camera.Position.X;
                        if (Math.Abs(xDifference) <= 320)
                        {
                            this.dive.Play(
                                1.0f,
                                0.0f,
                                xDifference / 320.0f);
                        }
                    }

                    flushChain = 0;

                    isDiving = true;
                }

                // A dive fixes the velocity at straight down 4 and removes gravity, bypassing the
                // usual fall cap of 2.
                if (isDiving)
                {
                    velocity.X = 0;
                    velocity.Y = 4.0f;

                    acceleration = Vector2.Zero;
                }
                else
                {
                    if (velocity.Y > 2.0f)
                        velocity.Y = 2.0f;
                }
            }
            else
            {
                // While dead, acceleration keeps its downward 0.1, so the body still falls.
                animationIndex = 3;
                velocity.X = 0;
            }

            // At rest, X snaps to a whole pixel.
            if (!isMoving && velocity.X == 0)
            {
                position.X = (int)Math.Round(position.X);
            }

            velocity += acceleration;

            if (groundLevel > 0)
            {
                // The character lands when the next step reaches the floor and it is not already
                // more than a pixel below it. At Y 168 with speed 2.5 and floor 170 it snaps to
                // 170. At Y 172 the test fails and it keeps falling. On the ground, gravity's 0.1
                // is cancelled here every frame.
                if (position.Y + velocity.Y >= groundLevel && position.Y - 1 < groundLevel)
                {
                    position.Y = groundLevel;
                    velocity.Y = 0;

                    // The landing sound plays only on the first frame of contact: an impact after
                    // a dive, otherwise a step.
                    if (!touchingGround)
                    {
                        float xDifference = position.X - Camera.Position.X;
                        if (Math.Abs(xDifference) <= 320)
                        {
                            if (isDiving)
                            {
                                this.impact.Play(
                                    1.0f,
                                    0.0f,
                                    xDifference / 320.0f);
                            }
                            else
                            {
                                this.step.Play(
                                    1.0f,
                                    0.0f,
                                    xDifference / 320.0f);
                            }

                        }
                    }

                    isDiving = false;
                }
            }

            position += velocity;

            // Rising faster than 1 shows frame 0, speeds from -1 to 1 show frame 1, and falling
            // faster than 1 shows frame 2.
            if (!touchingGround && !isDead)
            {
                animationIndex = 2;

                if (velocity.Y < -1)
                {
                    animation[animationIndex].ImageIndex = 0;
                }

                if (velocity.Y <= 1 && velocity.Y >= -1)
                {
                    animation[animationIndex].ImageIndex = 1;
                }

                if (velocity.Y > 1)
                {
                    animation[animationIndex].ImageIndex = 2;
                }
            }

            // Past Y 214 the character dies. The tremor and the level call happen only on the
            // first such frame and only if the game is not yet won.
            if (position.Y - 14 > 200)
            {
                if (!isDead)
                {
                    if (!HasWon)
                    {
                        Camera.SetTremor(3, Vector2.One, 75);
                        level.SetJormungandr(Camera.Position, position);
                    }
                }
                isDead = true;
            }

            if (!isDead)
            {
                countDown--;

                for (int e = 0; e < level.Hazards.Count; e++)
                {
                    if (level.Hazards[e].IsValid)
                    {
                        // Head-height points are tested before the feet, so a hazard overlapping
                        // both kills rather than bounces.
                        if (level.Hazards[e].Intersects(position + new Vector2(0, -7)) || (level.Hazards[e].Intersects(position + new Vector2(0, -8)) && !isDead))
                        {
                            // Forces the vertical speed downward so the body doesn't keep rising
                            // after the hit.
                            velocity.Y = Math.Abs(velocity.Y);
                            isDead = true;

                            float xDifference = position.X - Camera.Position.X;
                            if (Math.Abs(xDifference) <= 320)
                            {
                                this.die.Play(
                                    1.0f,
                                    0.0f,
                                    xDifference / 320.0f);
                            }

                            break;
                        }
                        else if (level.Hazards[e].Intersects(position))
                        {
                            // Bounce scoring grows with the chain: 100, then 200, then 300, giving
                            // 600 for three bounces in a row.
                            if (!level.Hazards[e].InstantKill)
                            {
                                canRelease = false;

                                chain++;
                                flushChain++;
                                score += 100 * chain;
                                countDown += 90;

                                if (chain >= 2)
                                {
                                    chainStrings.Add(new ChainString(chain, position));
                                }

                                // Cleared so the same hazard can't be hit again on later frames.
                                level.Hazards[e].IsValid = false;

                                // Placing the feet one pixel above the hazard's top keeps the feet
                                // point from intersecting it on the next check.
                                position.Y = level.Hazards[e].Position.Y - level.Hazards[e].Radius - 1;

                                // Bounce height depends on input: -4 out of a dive, -3 while
                                // holding Z, otherwise -2.
                                if (isDiving)
                                {
                                    velocity.Y = -4.0f;
                                    isDiving = false;
                                }
                                else if (holdingJump)
                                    velocity.Y = -3.0f;
                                else
                                    velocity.Y = -2.0f;

                                if (chain > highestChain)
                                {
                                    highestChain = chain;
                                }

                                // Pitch rises with the chain: chain 1 gives -0.8, chain 5 gives 0,
                                // and chain 10 or more gives 1.
                                float pitch = (chain - 5) / 5.0f;
                                if (pitch > 1.0f)
                                    pitch = 1.0f;

                                float xDifference = position.X - Camera.Position.X;
                                if (Math.Abs(xDifference) <= 320)
                                {
                                    doubleJump.Play(
                                        1.0f,
                                        pitch,
                                        xDifference / 320.0f);
                                }

                                // At most one hazard is handled per Update.
                                break;
                            }
                            else
                            {
                                // An instant-kill hazard kills silently, without the death sound.
                                isDead = true;
                                break;
                            }
                        }
                    }
                }
            }

            if (isDiving && !isDead)
            {
                animationIndex = 4;
            }
            // Set after the hazard checks, so a dive started this frame shows the dive animation.
            animation[animationIndex].Update();

            // Steps back one after RemoveAt so the next entry isn't skipped. The timers only run
            // down in ChainString.Draw, so removal depends on Draw being called.
            for (int e = 0; e < chainStrings.Count; e++)
            {
                if (chainStrings[e].Timer <= 0)
                {
                    chainStrings.RemoveAt(e);
                    e--;
                }
            }

            if (touchingGround)
            {
                flushChain = 0;
            }


            // The half-volume footstep is tied to run frames 5 and 10, and only while the run
            // animation is current.
            if ((animationIndex == 1) &&
                ((animation[1].ImageIndex == 5 ||
                 animation[1].ImageIndex == 10) &&
                 animation[1].Timer == 0))
            {
                float xDifference = position.X - Camera.Position.X;
                if (Math.Abs(xDifference) <= 320)
                {
                    this.step.Play(
                        0.5f,
                        0.0f,
                        xDifference / 320.0f);
                }
            }

            // 101 * 60 = 6060 stays above 6000 even after the next decrement, so HasWon stays
            // true.
            if (HasWon)
                countDown = 101 * 60;
        }

        /// <summary>
        /// The cast binds before the multiply: camera speed 1.5 with chain 3 adds 1 * 3 = 3, not 4.
        /// </summary>
        public void UpdateScore(Camera Camera)
        {
            if (chain == 0)
            {
                score += (int)Camera.Velocity.X;
            }
            else
            {
                score += (int)Camera.Velocity.X * chain;
            }
        }

        public void Draw(
            SpriteBatch SpriteBatch,
            SpriteFont Font,
            SpriteFont OutlineFont)
        {
            Vector2 drawPosition = new Vector2(
                (int)Math.Floor(position.X),
                (int)Math.Floor(position.Y));

            animation[animationIndex].Draw(SpriteBatch, drawPosition, Color.White, 0, 1, 0, isMirrored);

            // These Draw calls also advance each counter's rise and timer.
            for (int e = 0; e < chainStrings.Count; e++)
            {
                chainStrings[e].Draw(SpriteBatch, Font, OutlineFont);
            }
        }

        #endregion
    }
}
