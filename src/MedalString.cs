/*
 * Shows a message centred on the camera, in a slot chosen by how many medals came before it. It
 * rises a quarter pixel per draw and takes one from its timer on each draw, starting at 180. The
 * owner reads Timer to drop it. Like the chain counter, it draws a black outline under a red fill.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeVan
{
    public class MedalString
    {
        #region Fields

        string text;
        int timer;

        Vector2 position;

        #endregion

        #region Construction and Destruction

        public MedalString(string Text, int medalCount)
        {
            text = Text;
            timer = 180;

            // Messages stack 16 pixels apart starting at 80, so medal 0 starts at Y 80 and medal 2
            // at Y 112.
            position = new Vector2(0, 80 + 16 * medalCount);
        }

        #endregion

        #region Properties

        public int Timer { get { return timer; } }

        #endregion

        #region Methods

        public void Draw(
            SpriteBatch SpriteBatch,
            SpriteFont Font,
            SpriteFont OutlineFont,
            Camera Camera)
        {
            timer--;
            position.Y -= 0.25f;

            // X is recomputed every draw as the camera's X minus half the measured text width, so
            // the text stays centred as the camera moves. Both coordinates are floored to whole
            // pixels.
            Vector2 textPosition = new Vector2(
                (int)Math.Floor(Camera.Position.X - Font.MeasureString(text).X / 2),
                (int)Math.Floor(position.Y));

            SpriteBatch.DrawString(
                OutlineFont,
                text,
                textPosition,
                Color.Black,
                0.0f,
                Vector2.Zero,
                1.0f,
                SpriteEffects.None,
                -0.299f);
            SpriteBatch.DrawString(
                Font,
                text,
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
