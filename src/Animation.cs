using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeVan
{
    /// <summary>
    /// A sprite sheet of equal frames, read left to right and then top to bottom. Each frame is
    /// held for ImageSpeed updates; an ImageSpeed of 0 holds the current frame.
    /// </summary>
    public class Animation
    {
        #region Fields

        Texture2D texture;

        Vector2 origin;

        int frameWidth;
        int frameHeight;
        int columns;
        int frameCount;
        int imageSpeed;
        int imageIndex;
        int timer;

        bool looping;

        #endregion

        #region Properties

        public int ImageSpeed { set { imageSpeed = value; } }

        public int ImageIndex { get { return imageIndex; } set { imageIndex = value; } }

        /// <summary>
        /// Updates counted on the current frame. It is back to 0 on the update the frame
        /// advances, so a frame and a Timer of 0 match on exactly one update.
        /// </summary>
        public int Timer { get { return timer; } }

        #endregion

        #region Construction and Destruction

        public Animation(Texture2D Texture, Vector2 Origin, int FrameWidth, int FrameHeight, int SheetWidth, int SheetHeight, int ImageSpeed, bool Looping)
        {
            texture = Texture;
            origin = Origin;
            frameWidth = FrameWidth;
            frameHeight = FrameHeight;
            columns = SheetWidth / FrameWidth;
            frameCount = columns * (SheetHeight / FrameHeight);
            imageSpeed = ImageSpeed;
            looping = Looping;
        }

        #endregion

        #region Methods

        public void Update()
        {
            if (imageSpeed <= 0)
            {
                return;
            }

            timer++;
            if (timer >= imageSpeed)
            {
                timer = 0;
                imageIndex++;

                // Past the last frame a looping animation starts over; any other stays on it.
                if (imageIndex >= frameCount)
                {
                    imageIndex = looping ? 0 : frameCount - 1;
                }
            }
        }

        public void Draw(SpriteBatch SpriteBatch, Vector2 Position, Color Color, float Rotation, float Scale, float Depth, bool IsMirrored)
        {
            Rectangle source = new Rectangle(
                (imageIndex % columns) * frameWidth,
                (imageIndex / columns) * frameHeight,
                frameWidth,
                frameHeight);

            SpriteBatch.Draw(texture, Position, source, Color, Rotation, origin, Scale, IsMirrored ? SpriteEffects.FlipHorizontally : SpriteEffects.None, Depth);
        }

        #endregion
    }
}
