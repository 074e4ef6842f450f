/*
 * Draws one background layer through a SpriteBatch and scrolls it sideways, with each layer moving
 * at its own rate. Translate shifts the layer by a speed scaled by its distance factor. Draw snaps
 * the position to whole pixels, can flip the image horizontally, and draws either the whole
 * texture or a source rectangle. Layer depth is 0.4 plus the layer's extra depth offset.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RenbeVan
{
    public class Background
    {
        private Texture2D texture;
        private Vector2 position;
        private Rectangle rectangle;

        private float distance;
        private float addDepth;

        private bool isActive;
        private bool isMirrored;

        public Vector2 Position
        {
            get { return position; }
        }

        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }

        public Background(Texture2D Texture, Vector2 Position, float Distance, bool IsMirrored, float AddDepth)
        {
            texture = Texture;
            position = Position;
            distance = Distance;
            isMirrored = IsMirrored;
            addDepth = AddDepth;
            // Rectangle.Empty means "no source rectangle"; Draw checks for it to decide whether to
            // draw the whole texture.
            rectangle = Rectangle.Empty;
        }

        public Background(Texture2D Texture, Rectangle Rectangle, Vector2 Position, float Distance, bool IsMirrored, float AddDepth)
        {
            texture = Texture;
            position = Position;
            distance = Distance;
            isMirrored = IsMirrored;
            addDepth = AddDepth;
            rectangle = Rectangle;
        }

        public void Translate(float Speed)
        {
            // The distance factor scales movement, so speed 10 with distance 0.5 moves the layer 5
            // units.
            position.X += Speed * distance;
        }

        public void Draw(SpriteBatch SpriteBatch)
        {
            SpriteEffects effects = SpriteEffects.None;

            if (isMirrored == true)
                effects = SpriteEffects.FlipHorizontally;

            // Floor rounds toward negative infinity, so X = -2.3 draws at -3, while a plain cast
            // would give -2.
            Vector2 drawPosition = new Vector2((int)Math.Floor(position.X), (int)Math.Floor(position.Y));

            if (rectangle == Rectangle.Empty)
                SpriteBatch.Draw(texture, drawPosition, null, Color.White, 0f, Vector2.Zero, 1f, effects, 0.4f + addDepth + position.X * float.Epsilon);
            else
                SpriteBatch.Draw(texture, drawPosition, rectangle, Color.White, 0f, Vector2.Zero, 1f, effects, 0.4f + addDepth);
        }
    }
}
