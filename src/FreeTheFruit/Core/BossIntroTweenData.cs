/*
 * Mutable pair of float values, shield and bonus, with a default constructor.
 */
namespace FreeTheFruit.Core
{
    public class BossIntroTweenData
    {
        public BossIntroTweenData()
        {
        }

        public float ShieldValue { get; set; }
        public float BonusValue { get; set; }
    }

}
