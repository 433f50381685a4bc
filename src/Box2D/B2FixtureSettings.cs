/*
 * Material and sleep values that the body factories copy into body and fixture definitions.
 */
namespace Box2D
{
    public class B2FixtureSettings
    {
        /// <summary>
        /// Shared and mutable: editing it changes what every later factory call with null settings
        /// uses, so Clone it to make a variant.
        /// </summary>
        public static B2FixtureSettings DefaultSettings = new B2FixtureSettings();

        public bool allowSleep;
        public bool isSensor;

        public float density = 1.0f;
        public float friction = 0.2f;
        public float restitution;


        // Init
        public B2FixtureSettings() { }
        public B2FixtureSettings Clone()
        {
            return new B2FixtureSettings()
            {
                allowSleep = this.allowSleep
                , isSensor = this.isSensor
                , density = this.density
                , friction = this.friction
                , restitution = this.restitution
            };
        }
    }
}
