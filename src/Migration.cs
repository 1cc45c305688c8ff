/*
 * Migrate has an empty body, so every version pair leaves the user unchanged.
 */
using Engine;

public class Migration
{
	public static void Migrate(string oldVersion, string newVersion, User user)
	{
		
	}
}
