// Stand-in for the TalkingData analytics SDK (TalkingDataSDK, TalkingDataProfile): records the account and
// profile it is given in memory and sends nothing.
public enum TalkingDataProfileType { REGISTERED }

public enum TalkingDataGender { MALE, FEMALE }

public class TalkingDataProfile
{
    public string Name { get; private set; }
    public TalkingDataProfileType Type { get; private set; }
    public TalkingDataGender Gender { get; private set; }

    private TalkingDataProfile() { }
    public static TalkingDataProfile CreateProfile() => new TalkingDataProfile();
    public void SetName(string name) => Name = name;
    public void SetType(TalkingDataProfileType type) => Type = type;
    public void SetGender(TalkingDataGender gender) => Gender = gender;
}

public static class TalkingDataSDK
{
    public static string ProfileId { get; private set; }
    public static TalkingDataProfile Profile { get; private set; }

    public static void OnLogin(string profileId, TalkingDataProfile profile)
    {
        ProfileId = profileId;
        Profile = profile;
    }

    public static void OnProfileUpdate(TalkingDataProfile profile)
    {
        Profile = profile;
    }
}
