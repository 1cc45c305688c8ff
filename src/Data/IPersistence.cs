namespace Engine
{
	/// <summary>
	/// A place the user is saved to and loaded from. Load returns null when nothing is saved.
	/// </summary>
	public interface IPersistence
	{
		User Load();
		void Save(User user);
	}
}
