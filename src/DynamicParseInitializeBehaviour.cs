/*
 * Fills in the Parse application ID and .NET key from the platform config before the base Awake
 * runs.
 */
using Parse;

public class DynamicParseInitializeBehaviour : ParseInitializeBehaviour
{
  public override void Awake()
  {
    var parseConfig = PlatformConstants.GetConfig<ParseConfig>();
    if (parseConfig != null)
    {
      applicationID = parseConfig.ApplicationKey;
      dotnetKey = parseConfig.DotNetKey;
    }

    base.Awake();
  }

  private void Start()
  {
    
  }
}
