/*
 * Gathers the fixtures reported by a Box2D area query, skipping those on static bodies unless
 * includeStatic was passed as true.
 */
using System.Collections.Generic;
using System.Linq;

using Box2D.Dynamics;

namespace Box2D
{
    public class B2DQueryCallback : b2QueryCallback
    {
        public B2DQueryCallback(bool includeStatic = false)
        {
            this.IncludeStatic = includeStatic;
            this.fixtures = new List<b2Fixture>();
        }

        public bool IncludeStatic { get; private set; }
        
        private List<b2Fixture> fixtures;
        public b2Fixture[] Fixtures { get { return this.fixtures.ToArray(); } }

        public override bool ReportFixture(b2Fixture fixture)
        {
            b2Body body = fixture.Body;
            if (this.IncludeStatic || body.BodyType != b2BodyType.b2_staticBody) { this.fixtures.Add(fixture); }
            
            // Returning true keeps the query going, so every overlapping fixture is reported, not
            // just the first.
            return true;
        }
    }
}
