/*
 * These tests check single rules by building levels, guys, cameras and balls with Play's helpers
 * and updating them by hand, mostly outside the Controller's frame loop. Each test chooses which
 * updates run: guy.Update moves him, bounces him and counts down, while points for distance come
 * only from UpdateScore, and the level, camera and awards are updated by their own calls. Keys
 * held through Play.Hold are read by whichever guy updates next, so a part that holds a key
 * releases it before another guy is tested. Content and the keyboard come from the shared Play,
 * whose own guy sometimes stands in where a guy is needed.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using RenbeVan;
using Xunit;

namespace RenbeVan.Tests
{
    /// <summary>
    /// The rules the jobs rest on, through the guy, the level, the hazards, the camera and the
    /// awards as the Controller makes them. A new level's first block spans x 0 to 320 with its
    /// top at y 156.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void TheGuyLandsWhereABlockIsUnderAnyPartOfHimAndElseFallsIntoTheSeaWhereTheSerpentLeaps()
        {
            using (Play play = new Play())
            {
                Level level = play.NewLevel();
                Camera camera = new Camera(new Vector2(160, 100));
                // Half his width is 4, so at x 323 he still overlaps the block's end at 320.
                Guy onEdge = play.NewGuy(323, 100);
                // At 325 his left edge is at 321, just past the block's right end at 320.
                Guy pastEdge = play.NewGuy(325, 100);
                for (int frame = 0; frame < 60; frame++)
                {
                    onEdge.Update(level, camera);
                }
                // Sixty frames are enough to fall from 100 onto the block top at 156 and stay
                // there.
                Assert.Equal(156, onEdge.Position.Y);
                Assert.False(onEdge.IsDead);

                // He falls into the sea and dies within 120 frames.
                for (int frame = 0; frame < 120 && !pastEdge.IsDead; frame++)
                {
                    pastEdge.Update(level, camera);
                }
                Assert.True(pastEdge.IsDead);
                // One level update after his death brings the serpent within 64 units of him.
                level.Update(play.Game.Content, camera, play.Game, pastEdge);
                Assert.True(Vector2.Distance(Play.Field<Jormungandr>(level, "jormungandr").Position, pastEdge.Position) < 64);
            }
        }

        [Fact]
        public void ZJumpsLowerWhenLetGoEarlyAndXDivesStraightDown()
        {
            using (Play play = new Play())
            {
                Level level = play.NewLevel();
                Camera camera = new Camera(new Vector2(160, 100));
                // Peak starts a guy standing on the block with Z held, releases Z at frame
                // framesHeld, and returns his smallest y over 60 frames. Held throughout, he rises
                // 41 to 46 above 156; let go after one frame, only 10 to 16.
                float Peak(int framesHeld)
                {
                    Guy guy = play.NewGuy(160, 156);
                    float peak = guy.Position.Y;
                    play.Hold(Keys.Z);
                    for (int frame = 0; frame < 60; frame++)
                    {
                        if (frame == framesHeld)
                        {
                            play.Release(Keys.Z);
                        }
                        guy.Update(level, camera);
                        peak = System.Math.Min(peak, guy.Position.Y);
                    }
                    // Z is released again because a hold of 60 or more frames never reaches the
                    // release inside the loop.
                    play.Release(Keys.Z);
                    return peak;
                }
                Assert.InRange(Peak(60), 110, 115);
                Assert.InRange(Peak(1), 140, 146);

                // Starting in the air with Right and X held, each of five frames moves him exactly
                // 4 straight down: the dive takes no sideways step and does not speed up.
                Guy diver = play.NewGuy(160, 40);
                play.Hold(Keys.Right);
                play.Hold(Keys.X);
                for (int frame = 0; frame < 5; frame++)
                {
                    Vector2 before = diver.Position;
                    diver.Update(level, camera);
                    Assert.Equal(before + new Vector2(0, 4), diver.Position);
                }
            }
        }

        [Fact]
        public void FeetOnABallBounceHigherHoldingZAndHighestAfterADiveButABallOnTheHeadKills()
        {
            using (Play play = new Play())
            {
                Level level = play.NewLevel();
                Camera camera = new Camera(new Vector2(160, 100));
                // The first frame after a bounce rises by its speed less the gravity of 0.1.
                float Rise(Guy guy, float below)
                {
                    // Rise bounces the guy on a ball below him, checks that his chain is 1, then
                    // measures his climb on the next frame.
                    Play.BallUnder(level, guy, below);
                    guy.Update(level, camera);
                    Assert.Equal(1, guy.Chain);
                    float y = guy.Position.Y;
                    guy.Update(level, camera);
                    return y - guy.Position.Y;
                }
                // A plain bounce has speed 2, giving 1.9; holding Z gives 3, so 2.9; after a dive,
                // 4, so 3.9.
                Assert.Equal(1.9f, Rise(play.NewGuy(160, 100), 4), 3);

                play.Hold(Keys.Z);
                Assert.Equal(2.9f, Rise(play.NewGuy(160, 100), 4), 3);
                play.Release(Keys.Z);

                // The diver starts at 60 with X held and dives one frame before the ball is
                // placed.
                Guy diver = play.NewGuy(160, 60);
                play.Hold(Keys.X);
                diver.Update(level, camera);
                // A dive falls 4 a frame, so the ball waits 4 further down.
                Assert.Equal(3.9f, Rise(diver, 8), 3);
                play.Release(Keys.X);

                Guy headFirst = play.NewGuy(160, 100);
                // A ball 8 above his position meets his head, which kills him and gives no chain.
                Play.BallUnder(level, headFirst, -8);
                headFirst.Update(level, camera);
                Assert.True(headFirst.IsDead);
                Assert.Equal(0, headFirst.Chain);

                Guy onTheSerpent = play.NewGuy(160, 100);
                // A ball marked InstantKill kills him even when his feet meet it; its hardness of
                // −1 is the endless kind that balls fall through.
                level.Hazards.Add(new HazardBall(onTheSerpent.Position + new Vector2(0, 4), 9, Vector2.Zero, -1) { InstantKill = true });
                onTheSerpent.Update(level, camera);
                Assert.True(onTheSerpent.IsDead);
            }
        }

        [Fact]
        public void LandingEndsTheChainButKeepsTheHighestAndAChainMultipliesTheDistancePoints()
        {
            using (Play play = new Play())
            {
                Level level = play.NewLevel();
                Camera camera = new Camera(new Vector2(160, 100));
                Guy guy = play.NewGuy(160, 100);
                // Two bounces in a row give chain 2, so one UpdateScore adds 1 × 2 distance
                // points.
                Play.BallUnder(level, guy);
                guy.Update(level, camera);
                Play.BallUnder(level, guy);
                guy.Update(level, camera);
                int score = guy.Score;
                guy.UpdateScore(camera);
                Assert.Equal(score + 2, guy.Score);

                // He falls back to the block top, and one more update on the ground ends the
                // chain.
                for (int frame = 0; frame < 120 && guy.Position.Y != 156; frame++)
                {
                    guy.Update(level, camera);
                }
                guy.Update(level, camera);
                Assert.Equal(0, guy.Chain);
                Assert.Equal(2, guy.HighestChain);
                // At chain 0 one UpdateScore adds a single point, 3 above the score read earlier,
                // while the highest chain of 2 is kept.
                guy.UpdateScore(camera);
                Assert.Equal(score + 3, guy.Score);
            }
        }

        [Fact]
        public void TheRunIsWonOnlyPastSixThousandFramesAndThenTheCountdownStaysPinned()
        {
            using (Play play = new Play())
            {
                Level level = play.NewLevel();
                Camera camera = new Camera(new Vector2(160, 100));
                Guy guy = play.NewGuy(160, 156);
                // Each guy.Update counts down one frame: 2520 − 80 = 2440 after these frames.
                for (int frame = 0; frame < 80; frame++)
                {
                    guy.Update(level, camera);
                }
                // Each bounce gives 90 frames, less the one the frame takes.
                for (int bounce = 0; bounce < 40; bounce++)
                {
                    Play.BallUnder(level, guy);
                    guy.Update(level, camera);
                }
                Assert.Equal(6000, guy.CountDown);
                Assert.False(guy.HasWon);

                // One more bounce would take it to 6089; the win instead sets the countdown to
                // 6060 and holds it there.
                Play.BallUnder(level, guy);
                guy.Update(level, camera);
                Assert.True(guy.HasWon);
                Assert.Equal(6060, guy.CountDown);
                guy.Update(level, camera);
                Assert.Equal(6060, guy.CountDown);
            }
        }

        [Fact]
        public void ABallBouncesBackLessItsHardnessRestsWhenSlowerAndFallsThroughWhenEndlesslyHard()
        {
            using (Play play = new Play())
            {
                Level level = play.NewLevel();
                Camera camera = new Camera(new Vector2(160, 100));
                // Gravity of 0.1333 brings each to a fall of 3 units a frame on the first update.
                HazardBall ball = new HazardBall(new Vector2(100, 145), 9, new Vector2(0, 3 - 0.1333f), 0.5f);
                ball.Update(level, camera);
                Assert.Equal(156 - 9 - 2.5f, ball.Position.Y, 3);

                // At 147 the ball's bottom is on the block top, and gravity of about 0.13 is
                // slower than its hardness of 0.5, so it rests without bouncing.
                HazardBall resting = new HazardBall(new Vector2(100, 147), 9, Vector2.Zero, 0.5f);
                for (int frame = 0; frame < 3; frame++)
                {
                    resting.Update(level, camera);
                    Assert.Equal(147, resting.Position.Y);
                }

                // With hardness −1 the ball passes through and moves its full 3, to 148.
                HazardBall endless = new HazardBall(new Vector2(100, 145), 9, new Vector2(0, 3 - 0.1333f), -1);
                endless.Update(level, camera);
                Assert.Equal(148, endless.Position.Y, 3);
            }
        }

        [Fact]
        public void ASplitterBurstsIntoFourSmallBallsOnlyNearTheTopOfItsRise()
        {
            using (Play play = new Play())
            {
                Level level = play.NewLevel();
                Camera camera = new Camera(new Vector2(160, 100));
                // The three splitters differ only in vertical speed: −0.1 near the top of its
                // rise, −0.5 still rising, and +1 falling. One level update bursts only the first.
                Splitter nearTop = new Splitter(new Vector2(100, 60), 9, new Vector2(0, -0.1f), 0.5f);
                Splitter rising = new Splitter(new Vector2(150, 60), 9, new Vector2(0, -0.5f), 0.5f);
                Splitter falling = new Splitter(new Vector2(200, 60), 9, new Vector2(0, 1), 0.5f);
                foreach (Splitter splitter in new[] { nearTop, rising, falling })
                {
                    splitter.LoadContent(play.Game.Content);
                    level.Hazards.Add(splitter);
                }
                level.Update(play.Game.Content, camera, play.Game, play.Guy);

                Assert.DoesNotContain(nearTop, level.Hazards);
                Assert.Contains(rising, level.Hazards);
                Assert.Contains(falling, level.Hazards);
                // Comparing GetType counts only plain HazardBall objects, so no Splitter is
                // counted; the four of radius 7 come from the one burst.
                Assert.Equal(4, level.Hazards.Count(hazard => hazard.GetType() == typeof(HazardBall) && hazard.Radius == 7));
            }
        }

        [Fact]
        public void TheLevelMakesBlocksAheadOfTheViewWithGapsBetweenAndDropsThoseBehind()
        {
            using (Play play = new Play())
            {
                Level level = play.NewLevel();
                Camera camera = new Camera(new Vector2(160, 100));
                List<Rectangle> made = new List<Rectangle>();
                // TrackPosition moves a new camera one unit per call, as the shake test shows with
                // 76 calls and 76 units, so the view travels a long way over 3000 frames.
                for (int frame = 0; frame < 3000; frame++)
                {
                    level.Update(play.Game.Content, camera, play.Game, play.Guy);
                    Rectangle last = level.Blocks[level.Blocks.Count - 1];
                    // After every level update the last block reaches the view's right edge, the
                    // centre plus 160, to within 1 unit.
                    Assert.True(last.Right + 1 >= camera.Position.X + 160);
                    // Each new last block is recorded once, which lists the blocks in the order
                    // they were made.
                    if (!made.Contains(last))
                    {
                        made.Add(last);
                    }
                    camera.TrackPosition(play.Guy);
                }
                // Blocks behind are dropped, so the first block ends no more than 161 left of the
                // centre.
                Assert.True(level.Blocks[0].Right >= camera.Position.X - 161);
                Assert.True(made.Count > 5);
                for (int index = 1; index < made.Count; index++)
                {
                    // Checking from index 1 tests every gap, but leaves the width of the first
                    // recorded block unchecked.
                    Assert.InRange(made[index].X - made[index - 1].Right, 17, 80);
                    Assert.InRange(made[index].Width, 160, 479);
                    Assert.Equal(156, made[index].Y);
                }
            }
        }

        [Fact]
        public void BallsComeFasterFurtherAlongTheRun()
        {
            using (Play play = new Play())
            {
                // The Controller is marked as in a run for every level built below.
                play.Game.isStarted = true;
                // Balls builds a fresh level with the view fixed at viewX and counts plain
                // radius-9 balls after 1000 level updates.
                int Balls(float viewX)
                {
                    Level level = play.NewLevel();
                    Camera camera = new Camera(new Vector2(viewX, 100));
                    for (int frame = 0; frame < 1000; frame++)
                    {
                        level.Update(play.Game.Content, camera, play.Game, play.Guy);
                    }
                    return level.Hazards.Count(hazard => hazard.GetType() == typeof(HazardBall) && hazard.Radius == 9);
                }
                // The first ball comes after 320 frames; then every 120 to 239 at the start, and
                // every 24 to 31 at the top difficulty of 10.
                Assert.InRange(Balls(160), 3, 6);
                // At the start there is 1 ball at frame 320, and the other 680 frames give 2 to 5
                // more at intervals of 120 to 239, hence 3 to 6. At difficulty 10 the same frames
                // give 21 to 28 more at intervals of 24 to 31, hence 22 to 29, so a view 9000
                // further along is at the top difficulty.
                Assert.InRange(Balls(160 + 9000), 22, 29);
            }
        }

        [Fact]
        public void AShakeMovesTheViewByWholeUnitsWithinItsViolenceForItsTimeSpan()
        {
            using (Play play = new Play())
            {
                Camera camera = new Camera(new Vector2(160, 100));
                // Shift removes the centre and the scale of 4 from the transform, leaving zero
                // with no tremor and otherwise the tremor's offset in world units.
                Vector2 Shift()
                {
                    Vector3 translation = camera.Transform(play.Game.GraphicsDevice).Translation;
                    return new Vector2((translation.X - 640) / 4, (translation.Y - 400) / 4) + camera.Position;
                }
                // Violence 3 for 75 frames, so every offset must be whole and lie within −3 to 2
                // on each axis.
                camera.SetTremor(3, Vector2.One, 75);
                bool shaken = false;
                for (int frame = 0; frame < 75; frame++)
                {
                    camera.TrackPosition(play.Guy);
                    Vector2 shift = Shift();
                    Assert.InRange(shift.X, -3, 2);
                    Assert.InRange(shift.Y, -3, 2);
                    Assert.Equal(shift, new Vector2((int)shift.X, (int)shift.Y));
                    shaken |= shift != Vector2.Zero;
                }
                Assert.True(shaken);
                // On the 76th call the tremor is over, and 76 calls have moved the centre from 160
                // to 236.
                camera.TrackPosition(play.Guy);
                Assert.Equal(Vector2.Zero, Shift());
                Assert.Equal(160 + 76, camera.Position.X);
            }
        }

        [Fact]
        public void TimedAwardsNeedTheirConditionUnbrokenOrLatchedAndAreGivenOncePerSave()
        {
            using (Play play = new Play())
            {
                bool[] medals = play.Get<bool[]>("medals");
                List<MedalString> popups = play.Get<List<MedalString>>("medalStrings");
                // Check calls UpdateMedals directly, without running any frames.
                void Check(int times)
                {
                    for (int time = 0; time < times; time++)
                    {
                        play.Game.UpdateMedals();
                    }
                }
                Camera view = play.Camera;
                Camera away = new Camera(new Vector2(1000, 100));

                // Off screen: more than 300 checks in a row, counted afresh once he is back.
                play.Set("camera", away);
                Check(300);
                play.Set("camera", view);
                Check(1);
                play.Set("camera", away);
                Check(300);
                Assert.False(medals[5]);
                Check(1);
                Assert.True(medals[5]);
                Assert.Single(popups);
                // Sixty more off-screen checks add no second popup.
                Check(60);
                Assert.Single(popups);
                play.Set("camera", view);

                // In the water: the count starts below the surface and goes on above it.
                play.Set("guy", new Guy(new Vector2(160, 170)));
                Check(1);
                play.Set("guy", new Guy(new Vector2(160, 156)));
                Check(178);
                Assert.False(medals[10]);
                Check(1);
                Assert.True(medals[10]);
                Assert.Equal(2, popups.Count);
            }
        }
    }
}
