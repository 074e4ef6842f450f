/*
 * Shows a floating chain counter such as "X3" in two passes, a black outline font under a red
 * fill. Each Draw call moves it up a quarter pixel and takes one from its timer. The owner reads
 * Timer and drops the string once it reaches zero.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeVan
{
    public class ChainString
    {
        #region Fields

        int chain;
        int timer;

        Vector2 position;

        #endregion

        #region Construction and Destruction

        public ChainString(int Chain, Vector2 Position)
        {
            position = Position;
            // Lifetime is counted in Draw calls, so the string lasts 120 draws however often
            // updates run.
            timer = 120;
            chain = Chain;
        }

        #endregion

        #region Properties

        public int Timer { get { return timer; } }

        #endregion

        #region Methods

        public void Draw(SpriteBatch SpriteBatch, SpriteFont Font, SpriteFont OutlineFont)
        {
            timer--;
            position.Y -= 0.25f;

            // Snaps to whole pixels, so the quarter-pixel drift shows as a one-pixel step every
            // four draws.
            Vector2 textPosition = new Vector2(
                (int)Math.Floor(position.X),
                (int)Math.Floor(position.Y));

            // The outline and fill share a position but use layer depths -0.299 and -0.3, so in a
            // depth-sorted batch the two always stack in the same order.
            SpriteBatch.DrawString(
                OutlineFont,
                "X" + chain.ToString(),
                textPosition,
                Color.Black,
                0.0f,
                Vector2.Zero,
                1.0f,
                SpriteEffects.None,
                -0.299f);
            SpriteBatch.DrawString(
                Font,
                "X" + chain.ToString(),
                textPosition,
                new Color(200, 0, 0),
                0.0f,
                Vector2.Zero,
                1.0f,
                SpriteEffects.None,
                -0.3f);
        }

        #endregion
    }
}
