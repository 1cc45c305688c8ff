/// <summary>
/// Keeps the backend copy in step: every save of the user also goes to Parse; Load answers the
/// last known backend user.
/// </summary>
public class FBParseSyncPersistence : IPersistence
{
	private ParsePersistence Parse;
	private User RemoteUser;

	public static FBParseSyncPersistence FromParsePersistence(ParsePersistence parse, User remoteUser)
	{
		return new FBParseSyncPersistence { Parse = parse, RemoteUser = remoteUser };
	}

	public User Load()
	{
		return RemoteUser;
	}

	public void Save(User user)
	{
		RemoteUser = user;
		Parse.SaveUser(user, null);
	}
}
