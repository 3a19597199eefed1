/*
 * Holds achievement data, which carries only the coin count.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class AchievementInfo
    {
        public int coin { get; set; }
    }
}
