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
    }
}
