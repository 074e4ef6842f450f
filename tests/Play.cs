using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using RenbeVan;
using Xunit;

// Each test starts its own game window, so no two may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenbeVan.Tests
{
    /// <summary>
    /// The real game under test: its window, its content from the built Content folder, keys
    /// pressed through MonoGame's own keyboard list, and frames advanced one Tick at a time.
    /// </summary>
    public sealed class Play : IDisposable
    {
        public const string SaveFile = "Content/Test";

        readonly List<Keys> keys;

        public Controller Game { get; }

        /// <summary>
        /// Starts with the given save file lines, or with no save file when none are given.
        /// </summary>
        public Play(params string[] save)
        {
            if (save.Length == 0)
            {
                File.Delete(SaveFile);
            }
            else
            {
                File.WriteAllLines(SaveFile, save);
            }
            // MonoGame shuts its sound system down with a disposed game but still counts it as
            // started, so the next game in this process would have no sound device.
            FieldInfo sound = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
            sound.SetValue(null, Enum.ToObject(sound.FieldType, 0));
            Game = new Controller();
            keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            ((GraphicsDeviceManager)Game.Services.GetService(typeof(IGraphicsDeviceManager))).SynchronizeWithVerticalRetrace = false;
            Game.RunOneFrame();
            Game.IsFixedTimeStep = false;
        }

        public Guy Guy => Get<Guy>("guy");
        public Level Level => Get<Level>("level");
        public Camera Camera => Get<Camera>("camera");

        /// <summary>
        /// A private field of the Controller.
        /// </summary>
        public T Get<T>(string name) => Field<T>(Game, name);

        public void Set(string name, object value) =>
            typeof(Controller).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Game, value);

        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>
        /// A ball under the guy's feet. At 4 below, his feet and not his head meet it on his next
        /// update, as long as he moves at most 2 units down and less than 5 up.
        /// </summary>
        public static void BallUnder(Level level, Guy guy, float below = 4)
        {
            level.Hazards.Add(new HazardBall(guy.Position + new Vector2(0, below), 9, Vector2.Zero, 0.5f));
        }

        public void Hold(Keys key) => keys.Add(key);
        public void Release(Keys key) => keys.Remove(key);

        /// <summary>
        /// The key is down for one frame and up the next, so the game sees a press and a release.
        /// </summary>
        public void Press(Keys key)
        {
            Hold(key);
            Tick();
            Release(key);
            Tick();
        }

        public void Tick(int frames = 1)
        {
            for (int frame = 0; frame < frames; frame++)
            {
                Game.Tick();
            }
        }

        /// <summary>
        /// A guy with his content loaded, as the Controller makes him, at the given place.
        /// </summary>
        public Guy NewGuy(float x, float y)
        {
            Guy guy = new Guy(new Vector2(x, y));
            guy.LoadContent(Game.Content);
            return guy;
        }

        public Level NewLevel()
        {
            Level level = new Level();
            level.LoadContent(Game.Content);
            return level;
        }

        /// <summary>
        /// One frame of a run as Controller.Update joins the level, the guy and the camera.
        /// </summary>
        public void Step(Guy guy, Level level, Camera camera)
        {
            level.Update(Game.Content, camera, Game, guy);
            guy.Update(level, camera);
            if (!guy.IsDead)
            {
                guy.UpdateScore(camera);
            }
            camera.TrackPosition(guy);
        }

        public void Dispose()
        {
            keys.Clear();
            Game.Dispose();
        }
    }
}
