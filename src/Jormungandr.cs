/*
 * Animates a serpent thrown on a ballistic arc. The head falls under constant downward
 * acceleration. The body segments and tail start at the same point with the same velocity and
 * acceleration, but each waits for its own delay, so each one retraces the head's path some
 * updates later. Refresh relaunches the serpent, Update steps it and plays a bite sound scaled by
 * distance, and IsInActive reports when it has dropped far enough to be reused. LoadContent must
 * run before Refresh, which uses the loaded textures and sound.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeVan
{
    public class Jormungandr
    {
        List<Part> parts;
        Animation head;
        Texture2D textureBody;
        Texture2D textureTail;
        SoundEffect launch;
        SoundEffect bite;
        Vector2 position;
        Vector2 velocity;
        float headRotation;

        public Vector2 Position
        {
            get
            {
                return position;
            }
        }

        public bool IsInActive
        {
            get
            {
                // Inactive once the serpent is falling and its last part has reached Y 400 or
                // below; after Refresh that last part is the tail.
                if (velocity.Y > 0 && parts[parts.Count - 1].Position.Y >= 400)
                {
                    return true;
                }
                return false;
            }
        }

        public Jormungandr(Vector2 Position, Vector2 Velocity)
        {
            parts = new List<Part>();
            position = Position;
            velocity = Velocity;
        }

        public void Refresh(Vector2 Position, Vector2 Velocity)
        {
            position = Position;
            velocity = Velocity;
            parts.Clear();
            for (int index = 0; index < 7; index++)
            {
                // Body segment n, for n from 1 to 7, waits 10n updates and uses depth -0.25 plus
                // 0.01n. The segments therefore run from -0.24 to -0.18, each behind the one
                // before and all behind the head at -0.25.
                parts.Add(new Part(textureBody, position, velocity, new Vector2(0, 0.1333f), new Vector2(36, 36), -0.25f + 0.01f * (index + 1), 10 * (index + 1)));
            }
            // With seven parts already added, the tail gets depth -0.17 and a delay of 77.
            parts.Add(new Part(textureTail, position, velocity, new Vector2(0, 0.1333f), new Vector2(36, 24), -0.25f + 0.01f * (parts.Count + 1), 10 * (parts.Count + 1) - 3));
            launch.Play(0.5f, 0, 0);
        }

        public void LoadContent(ContentManager Content)
        {
            head = new Animation(Content.Load<Texture2D>("Jormungandr/JormungandrHead"), new Vector2(40, 64), 79, 101, 395, 101, 5, true);
            textureTail = Content.Load<Texture2D>("Jormungandr/JormungandrTail");
            textureBody = Content.Load<Texture2D>("Jormungandr/JormungandrBody");
            launch = Content.Load<SoundEffect>("Sounds/Launch");
            bite = Content.Load<SoundEffect>("Sounds/Bite");
            for (int index = 0; index < 7; index++)
            {
                parts.Add(new Part(textureBody, position, velocity, new Vector2(0, 0.1333f), new Vector2(36, 36), -0.25f + 0.01f * (index + 1), 10 * (index + 1)));
            }
        }

        public void Update(Camera Camera)
        {
            head.Update();
            velocity += new Vector2(0, 0.1333f);
            position += velocity;
            // Gives 0 when moving straight up and minus pi when moving straight down.
            headRotation = -(float)Math.Atan2(-velocity.X, -velocity.Y);
            for (int index = 0; index < parts.Count; index++)
            {
                parts[index].Update();
            }
            // Fires at the start of each head animation cycle. Volume falls linearly to zero at
            // 640 units from the camera, and pan follows the horizontal offset. For example, a
            // head 320 units to the right gives volume 0.5 and pan 0.5.
            if (head.ImageIndex == 0 && head.Timer == 0 ) // bite sound
            {
                if (!IsInActive)
                {
                    float distance = Vector2.Distance(Camera.Position, position);
                    if (distance < 640f)
                    {
                        bite.Play(1 - distance / 640f, 0, (position.X - Camera.Position.X) / 640f);
                    }
                }
            }
        }

        public void Draw(SpriteBatch SpriteBatch)
        {
            head.Draw(SpriteBatch, position, Color.White, headRotation, 1.0f, -0.25f, false);
            for (int index = 0; index < parts.Count; index++)
            {
                parts[index].Draw(SpriteBatch);
            }
        }
    }
}
