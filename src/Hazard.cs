/*
 * Models a circular hazard whose position and radius define a disc, with Intersects reporting
 * whether a point falls inside it. Public flags mark validity, activity and instant kill.
 * LoadContent, Update and Draw are empty virtual hooks for subclasses to fill in.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeVan
{
    public class Hazard
    {
        protected Vector2 position;
        protected float radius;
        protected bool isValid = true;
        /// <summary>
        /// IsActive has no setter, so only a subclass can change this.
        /// </summary>
        protected bool isActive = true;
        protected bool instantKill = false;

        public bool IsValid
        {
            get { return isValid; }
            set { isValid = value; }
        }

        public bool IsActive
        {
            get { return isActive; }
        }

        public bool InstantKill
        {
            get { return instantKill; }
            set { instantKill = value; }
        }

        public Hazard(Vector2 Position, float Radius)
        {
            position = Position;
            radius = Radius;
        }

        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        public float Radius
        {
            get { return radius; }
        }

        public virtual bool Intersects(Vector2 Point)
        {
            // The test is strict, so a point exactly on the edge is outside: radius 10 at distance
            // 10 gives false.
            return Vector2.Distance(Point, position) < radius;
        }

        public virtual void LoadContent(ContentManager Content) { }

        public virtual void Update(Level level, Camera Camera)
        {
        }

        public virtual void Draw(SpriteBatch SpriteBatch)
        {
        }
    }
}
