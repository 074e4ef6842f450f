/*
 * Each test builds a whole Controller through Play, feeds keys into MonoGame's keyboard list and
 * advances frames one Tick at a time, then reads private fields by reflection to check what the
 * player would see. Play.Press spends two frames, key down then key up, so every press also moves
 * the game on; the expected counts below include those frames. Play's constructor writes or
 * deletes the save file before the game starts, so the records a test begins with come only from
 * the lines it passes in.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using RenbeVan;
using Xunit;

namespace RenbeVan.Tests
{
    /// <summary>
    /// One test for each job in the game's list, played through the real Controller.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void StartOpensTheTitleOverALiveSceneWithTheMusicLooping()
        {
            using (Play play = new Play())
            {
                // The 1280 by 800 back buffer fits the camera arithmetic elsewhere: a scale of 4
                // around a centre of 640, 400.
                Assert.Equal(1280, play.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
                Assert.Equal(800, play.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);
                // Only the constructor's single frame has run and nothing is pressed, so the game
                // is still on the title.
                Assert.False(play.Game.isStarted);

                // The water frame and the nearest cloud offset are read before ten frames pass, to
                // show the scene keeps updating behind the title.
                Animation water = Play.Field<Animation>(play.Level, "water");
                int frame = water.ImageIndex;
                int cloud = Play.Field<int>(play.Level, "cloudShift0");
                play.Tick(10);
                Assert.NotEqual(frame, water.ImageIndex);
                // The nearest clouds step once a drawn frame.
                Assert.Equal(cloud - 10, Play.Field<int>(play.Level, "cloudShift0"));
                // The guy waits at 160, 156: the middle of the first block, which spans 0 to 320,
                // with his feet on its top.
                Assert.Equal(new Vector2(160, 156), play.Guy.Position);

                // The music comes from the Controller's private bgm field and must already loop
                // and play on the title.
                SoundEffectInstance music = play.Get<SoundEffectInstance>("bgm");
                Assert.True(music.IsLooped);
                Assert.Equal(SoundState.Playing, music.State);
            }
        }

        [Fact]
        public void InstructionsSlideInAPanelAPressAndTheFourthPressReturnsToTheTitle()
        {
            using (Play play = new Play())
            {
                // The first C starts panel 1 sliding, and two more frames pass, so the second
                // press lands mid-slide.
                play.Press(Keys.C);
                play.Tick(2);
                // A press while the panel is still sliding is ignored.
                play.Press(Keys.C);
                play.Tick(40);
                // Had the second press counted, the index would be 2; once settled, the position
                // is 320 times the index.
                Assert.Equal(1, play.Get<int>("instructionIndex"));
                Assert.Equal(320, play.Get<int>("instructionPosition"));

                play.Press(Keys.C);
                play.Tick(40);
                play.Press(Keys.C);
                play.Tick(40);
                // Two further presses settle on panel 3 at 3 × 320 = 960.
                Assert.Equal(960, play.Get<int>("instructionPosition"));

                // The fourth press wraps back to the title with index and position both 0, and no
                // run is started.
                play.Press(Keys.C);
                play.Tick(40);
                Assert.Equal(0, play.Get<int>("instructionIndex"));
                Assert.Equal(0, play.Get<int>("instructionPosition"));
                Assert.False(play.Game.isStarted);
            }
        }

        [Fact]
        public void ZStartsARunThatScrollsScoresCountsDownAndMakesAndDropsBlocks()
        {
            using (Play play = new Play())
            {
                // Z on the title starts the run on the frame it goes down.
                play.Press(Keys.Z);
                Assert.True(play.Game.isStarted);

                // The test takes element 1 of the guy's private animation array as his running
                // animation; more than three distinct frames over 30 show it advancing.
                Animation running = Play.Field<Animation[]>(play.Guy, "animation")[1];
                HashSet<int> runFrames = new HashSet<int>();
                play.Hold(Keys.Right);
                for (int frame = 0; frame < 30; frame++)
                {
                    play.Tick();
                    runFrames.Add(running.ImageIndex);
                }
                play.Release(Keys.Right);
                Assert.True(runFrames.Count > 3);
                // The view centre ends at exactly 191, and the guy is ahead of it.
                Assert.Equal(191, play.Camera.Position.X);
                Assert.True(play.Guy.Position.X > play.Camera.Position.X);

                // Once he has slowed to a stop he stands still.
                play.Tick(30);
                Vector2 standing = play.Guy.Position;
                play.Tick();
                Assert.Equal(standing, play.Guy.Position);

                // A second Z is a jump: within Press's two frames his feet rise above the block
                // top at 156.
                play.Press(Keys.Z);
                Assert.True(play.Guy.Position.Y < 156);

                // Counting from the start press, 1 + 30 + 30 + 1 + 2 + 136 = 200 run frames have
                // passed, so the score is −120 + 200 = 80.
                play.Tick(136);
                // The score starts 120 points below zero and gains one a frame.
                Assert.Equal(80, play.Guy.Score);
                // The countdown starts at 60 × 42 = 2520 and loses one each run frame: 2520 − 200
                // = 2320.
                Assert.Equal(60 * 42 - 200, play.Guy.CountDown);

                // After 130 more frames the block at x 0 has been dropped, and the newest block
                // reaches the view's right edge, its centre plus 160.
                play.Tick(130);
                List<Rectangle> blocks = play.Level.Blocks;
                Assert.True(blocks[0].X > 0);
                Assert.True(blocks[blocks.Count - 1].Right >= play.Camera.Position.X + 160);
            }
        }

        [Fact]
        public void BouncingOnBallsChainsScoresAndAddsTimeAndBallsComeInFromTheRight()
        {
            using (Play play = new Play())
            {
                play.Press(Keys.Z);
                play.Tick(130);
                int score = play.Guy.Score;
                int countDown = play.Guy.CountDown;
                List<ChainString> labels = Play.Field<List<ChainString>>(play.Guy, "chainStrings");

                // The ball sits 2 below his feet while he stands on the block, so the next frame
                // bounces him.
                Play.BallUnder(play.Level, play.Guy, 2);
                play.Tick();
                Assert.Equal(1, play.Guy.Chain);
                // First bounce: chain 1, 100 points plus the frame's one point times the chain,
                // and the countdown loses its frame but gains 90.
                Assert.Equal(score + 100 + 1, play.Guy.Score);
                Assert.Equal(countDown - 1 + 90, play.Guy.CountDown);
                // The first bounce adds no chain label.
                Assert.Empty(labels);

                Play.BallUnder(play.Level, play.Guy, 2);
                play.Tick();
                Assert.Equal(2, play.Guy.Chain);
                Assert.Equal(2, play.Guy.HighestChain);
                // Second bounce: 200 points plus 2 distance points at chain 2, on top of the
                // first's 101; two bounces give 2 × (90 − 1) to the countdown.
                Assert.Equal(score + 101 + 200 + 2, play.Guy.Score);
                Assert.Equal(countDown + 2 * 89, play.Guy.CountDown);
                // Chain 2 adds the first label.
                Assert.Single(labels);

                play.Tick(200);
                // Within 200 frames a radius-9 ball has been added beyond the view's right edge.
                Assert.Contains(play.Level.Hazards, hazard => hazard is HazardBall && hazard.Radius == 9 && hazard.Position.X > play.Camera.Position.X + 160);
            }
        }

        [Fact]
        public void OnceTimeRunsOutTheSerpentLeapsUnderThePlayerWithAShakeAndItsHeadKills()
        {
            using (Play play = new Play())
            {
                // A separate guy, level and camera are stepped with Play.Step, which mirrors
                // Controller.Update, with the guy on the first block.
                Guy guy = play.NewGuy(160, 156);
                Level level = play.NewLevel();
                Camera camera = new Camera(new Vector2(160, 100));
                // The view holds still, as it does at the end of a won run, so the guy can wait
                // on the first block.
                camera.Velocity = Vector2.Zero;
                // He waits out the whole countdown and is still alive when it reaches zero.
                while (guy.CountDown > 0)
                {
                    play.Step(guy, level, camera);
                }
                Assert.False(guy.IsDead);

                // The step after zero brings the serpent up just under him, x 150 to 175 and y 385
                // to 395, far below the block top at 156.
                play.Step(guy, level, camera);
                Vector2 serpent = Play.Field<Jormungandr>(level, "jormungandr").Position;
                Assert.InRange(serpent.X, 150, 175);
                Assert.InRange(serpent.Y, 385, 395);

                bool shaken = false;
                for (int frame = 0; frame < 60 && !guy.IsDead; frame++)
                {
                    play.Step(guy, level, camera);
                    // With no tremor the translation is 640 − 4 × position X, so any other value
                    // means the view is shaking.
                    shaken |= camera.Transform(play.Game.GraphicsDevice).Translation.X != 640 - 4 * camera.Position.X;
                }
                Assert.True(shaken);
                Assert.True(guy.IsDead);
                // He dies within 60 frames while still above y 200, so the serpent reaches him on
                // the block and not in the sea.
                Assert.True(guy.Position.Y < 200);
            }
        }

        [Fact]
        public void PastOneHundredSecondsTheHazardsClearAnIslandAndLastBlockComeAndTheViewStops()
        {
            using (Play play = new Play())
            {
                play.Press(Keys.Z);
                // The countdown starts near 2520 and each bounce adds 89, so 40 bounces pass the
                // 6000 frames, 100 seconds at 60, that win the run.
                for (int bounce = 0; bounce < 40; bounce++)
                {
                    Play.BallUnder(play.Level, play.Guy, 2);
                    play.Tick();
                }
                Assert.True(play.Guy.HasWon);

                // One frame after the win the hazards are gone and the last block is the 400-wide
                // island.
                play.Tick();
                Assert.Empty(play.Level.Hazards);
                Rectangle last = play.Level.Blocks[play.Level.Blocks.Count - 1];
                Assert.Equal(400, last.Width);

                // The view stops once its right edge is within 8 of the island's end; 3000 frames
                // bound the wait.
                for (int frame = 0; frame < 3000 && play.Camera.Velocity != Vector2.Zero; frame++)
                {
                    play.Tick();
                }
                Assert.Equal(Vector2.Zero, play.Camera.Velocity);
                Assert.True(play.Camera.Position.X + 160 >= last.Right - 8);

                // Blocks are no longer dropped, so the run ends when the guy leaves them for the
                // sea, and the results tell of the win.
                play.Hold(Keys.Left);
                // Left held for 300 frames takes him into the sea; the run ends as finished, yet
                // still won.
                play.Tick(300);
                Assert.True(play.Game.isFinished);
                Assert.True(play.Guy.HasWon);
            }
        }

        [Fact]
        public void CPausesARunAndCResumesIt()
        {
            using (Play play = new Play())
            {
                play.Press(Keys.Z);
                play.Tick(10);
                // C during a run pauses it.
                play.Press(Keys.C);
                Assert.True(play.Game.isPaused);
                int countDown = play.Guy.CountDown;
                Vector2 view = play.Camera.Position;

                // 30 paused frames leave the countdown and the view unchanged.
                play.Tick(30);
                Assert.Equal(countDown, play.Guy.CountDown);
                Assert.Equal(view, play.Camera.Position);

                play.Press(Keys.C);
                Assert.False(play.Game.isPaused);
                // Resuming leaves the countdown 2 lower after Press's two frames, so the run also
                // counts the frame on which C goes down.
                Assert.Equal(countDown - 2, play.Guy.CountDown);
            }
        }

        [Fact]
        public void HalfASecondAfterDeathTheResultsShowAndZStartsAFreshRunKeepingTheRecords()
        {
            using (Play play = new Play())
            {
                play.Press(Keys.Z);
                // He dies on the 201st run frame. A dead guy's score is not updated, so it stays
                // at −120 + 200 = 80.
                play.Tick(199);
                Play.BallUnder(play.Level, play.Guy, -8);
                play.Tick();
                Assert.True(play.Guy.IsDead);
                Assert.True(play.Game.isFinished);

                // The results come half a second after death: the dying frame plus 28 leave no
                // file, and the 30th frame writes it.
                play.Tick(28);
                Assert.False(File.Exists(Play.SaveFile));
                play.Tick();
                Assert.True(File.Exists(Play.SaveFile));
                Assert.True(play.Get<bool>("isHighScore"));
                Assert.Equal(80, play.Get<int>("highScore"));

                // The first Z leaves the results for the title with a fresh guy, whose countdown
                // stays at 2520 over Press's two frames because no run is going. The second Z
                // starts one, and the record of 80 is kept throughout.
                play.Press(Keys.Z);
                Assert.False(play.Game.isFinished);
                Assert.Equal(60 * 42, play.Guy.CountDown);
                Assert.Equal(80, play.Get<int>("highScore"));
                play.Press(Keys.Z);
                Assert.True(play.Game.isStarted);
            }
        }

        [Fact]
        public void RecordsAreSavedAtGameOverAndReadBackAtTheNextStart()
        {
            string[] saved;
            using (Play play = new Play())
            {
                play.Press(Keys.Z);
                play.Tick(199);
                Play.BallUnder(play.Level, play.Guy, -8);
                play.Tick(30);
                // The file holds the high score, the highest chain of 0, then twelve award flags,
                // one per line.
                saved = File.ReadAllLines(Play.SaveFile);
            }
            Assert.Equal(new[] { "80", "0" }.Concat(Enumerable.Repeat("False", 12)), saved);

            // A new game given those lines reads the high score back at start.
            using (Play play = new Play(saved))
            {
                Assert.Equal(80, play.Get<int>("highScore"));
            }
        }

        [Fact]
        public void AnAwardIsGivenOnceWithAPopupAndKeptForTheTitleStrip()
        {
            using (Play play = new Play())
            {
                play.Press(Keys.Z);
                // Left is held until his x drops under 4 or 150 frames pass; that earns award 0
                // and a single popup.
                play.Hold(Keys.Left);
                for (int frame = 0; frame < 150 && play.Guy.Position.X >= 4; frame++)
                {
                    play.Tick();
                }
                play.Release(Keys.Left);
                Assert.True(play.Get<bool[]>("medals")[0]);
                Assert.Single(play.Get<List<MedalString>>("medalStrings"));

                play.Tick(30);
                // Thirty frames later there is still one popup, so the award is not given again.
                Assert.Single(play.Get<List<MedalString>>("medalStrings"));
            }
        }

        [Fact]
        public void ShiftDClearsTheRecordsAndTheFileFollowsAtTheNextGameOver()
        {
            // The save holds a high score of 500, a chain of 6 and all twelve awards.
            string[] save = new[] { "500", "6" }.Concat(Enumerable.Repeat("True", 12)).ToArray();
            using (Play play = new Play(save))
            {
                Assert.Equal(500, play.Get<int>("highScore"));
                Assert.Equal(6, play.Get<int>("highChain"));
                Assert.All(play.Get<bool[]>("medals"), Assert.True);

                // Shift held while D is pressed clears the records in memory at once.
                play.Hold(Keys.LeftShift);
                play.Press(Keys.D);
                play.Release(Keys.LeftShift);
                Assert.Equal(0, play.Get<int>("highScore"));
                Assert.Equal(0, play.Get<int>("highChain"));
                Assert.All(play.Get<bool[]>("medals"), Assert.False);
                // The file keeps the old lines; it is rewritten only at the next game over.
                Assert.Equal(save, File.ReadAllLines(Play.SaveFile));
            }
        }

        [Fact]
        public void EscapeClosesTheGame()
        {
            using (Play play = new Play())
            {
                bool exiting = false;
                play.Game.Exiting += (sender, args) => exiting = true;
                // The Exiting event fires during the Escape press's two frames.
                play.Press(Keys.Escape);
                Assert.True(exiting);
            }
        }
    }
}
