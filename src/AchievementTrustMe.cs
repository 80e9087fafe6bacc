/// <summary>
/// TRUST_ME_I_GOT_THIS: ForkliftForkBuddyCheck calls HandleStats without data once a player rides the
/// fork of a driven forklift that is half-way up; the unlock is asked for at once, as Butterfingers does.
/// </summary>
public class AchievementTrustMe : AchievementButterfingers
{
    public AchievementTrustMe(AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
        : base(_achievementType, _platformAchievementHandler)
    {
    }
}
