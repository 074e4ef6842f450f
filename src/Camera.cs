/*
 * Camera keeps a world position that advances by its velocity on each update, adds a random shake
 * offset while a countdown runs, and builds the view matrix for drawing. SetTremor arms the shake,
 * and each TrackPosition call uses up one tick of it and moves the camera. Transform reads
 * position and shift, so calling it after TrackPosition makes it reflect that frame's shake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeVan
{
    public class Camera
    {
        List<Vector2> mapData;
        Matrix transform;
        Rectangle lockRectangle, rectangle;
        Vector2 position, velocity;
        float zoom, tremor;
        Vector2 tremorDirection, shift = Vector2.Zero, u = Vector2.Zero;
        int timeSpan;
        bool longTremor, isLocked;

        public Vector2 Position => position;
        public Vector2 Velocity { get { return velocity; } set { velocity = value; } }
        public bool IsLocked { get => isLocked; set => isLocked = value; }

        public Camera(Vector2 Position)
        {
            mapData = new List<Vector2>();
            position = Position;
            zoom = 4f;
            rectangle = new Rectangle((int)position.X, (int)position.Y, Constants.ScreenWidth, 160); // 320x160 "base" resolution to scale from
            isLocked = true;
            velocity = new Vector2(1, 0);
        }

        public void SetCameraLock(Rectangle LockRectangle)
        {
            lockRectangle = LockRectangle;
        }

        public void SetTremor(float Violence, Vector2 Direction, int TimeSpan)
        {
            tremor = Violence;
            tremorDirection = Direction;
            timeSpan = TimeSpan;
            // A zero TimeSpan toggles longTremor instead of setting it, while any positive
            // TimeSpan clears it and starts a shake lasting that many updates.
            if (timeSpan == 0)
            {
                longTremor = !longTremor;
            }
            else
            {
                longTremor = false;
            }
        }

        public void TrackPosition(Guy Guy)
        {
            if (timeSpan > 0)
            {
                // Random.Next excludes its upper bound, so a tremor of 2.5 gives each axis an
                // offset from -2 to 2.
                shift = new Vector2(Constants.Random.Next(-(int)Math.Floor(tremor), (int)Math.Ceiling(tremor)), Constants.Random.Next(-(int)Math.Floor(tremor), (int)Math.Ceiling(tremor)));
                timeSpan--;
            }
            else
            {
                shift = Vector2.Zero;
            }
            // The camera moves by velocity whatever Guy is passed, so the default (1,0) scrolls
            // one unit right per call.
            position += velocity;
        }

        public Matrix Transform(GraphicsDevice GraphicsDevice)
        {
            float width = GraphicsDevice.Viewport.Width; // Getting screen size per frame, in case the player resizes their window
            float height = GraphicsDevice.Viewport.Height; // Getting screen size per frame, in case the player resizes their window
            zoom = 4f; // Hardset 4x zoom, so the map will be 320x160 that can be scaled up
            // The steps run in this order: offset by the negated position plus shake, scale by
            // zoom, then move to the viewport centre, so the camera position lands mid-screen, for
            // example at (400,240) in an 800x480 viewport.
            transform = Matrix.CreateTranslation(new Vector3(new Vector2(-position.X + shift.X, -position.Y + shift.Y), 0))
                * Matrix.CreateScale(new Vector3(zoom, zoom, 0))
                * Matrix.CreateTranslation(new Vector3(width * 0.5f, height * 0.5f, 0));
            return transform;
        }
    }
}
