/*
 * Declares AchievementContext; SkillLearnt is 0, so an unassigned field of this type reads
 * SkillLearnt.
 */
namespace ProjectOne
{
    public enum AchievementContext { SkillLearnt, SidequestStateChanged }
}
