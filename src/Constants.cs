using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeVan
{
    public static class Constants
    {
        /// <summary>
        /// One shared Random, so separate callers don't make instances with matching time seeds.
        /// </summary>
        public static Random Random = new Random();

        /// <summary>
        /// Width of the view in world units, which the camera scales up 4x.
        /// </summary>
        public const int ScreenWidth = 320;

        /// <summary>
        /// Half the view width: the camera's distance to either edge of the view.
        /// </summary>
        public const int ScreenHalfWidth = 160;
    }
}
