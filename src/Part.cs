/*
 * A trailing segment that stays still for a set number of updates, then moves under constant
 * acceleration and turns to face its direction of travel.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeVan
{
    public class Part
    {
        Texture2D texture;
        Vector2 origin;
        Vector2 position;
        Vector2 acceleration;
        Vector2 velocity;
        float rotation;
        float depth;
        int delay;

        public Vector2 Position
        {
            get
            {
                return position;
            }
        }

        public Part(Texture2D Texture, Vector2 Position, Vector2 Velocity, Vector2 Acceleration, Vector2 Origin, float Depth, int Delay)
        {
            texture = Texture;
            position = Position;
            velocity = Velocity;
            acceleration = Acceleration;
            origin = Origin;
            depth = Depth;
            delay = Delay;
        }

        public void Update()
        {
            // While the delay lasts, the part neither moves nor turns. With the same start,
            // velocity and acceleration as its leader, it follows the leader's path exactly that
            // many updates behind.
            if (delay > 0)
            {
                delay--;
                return;
            }
            velocity += acceleration;
            position += velocity;
            rotation = -(float)Math.Atan2(-velocity.X, -velocity.Y);
        }

        public void Draw(SpriteBatch SpriteBatch)
        {
            // The sprite rotates around the given origin within the texture.
            SpriteBatch.Draw(texture, position, null, Color.White, rotation, origin, 1.0f, 0, depth);
        }
    }
}
