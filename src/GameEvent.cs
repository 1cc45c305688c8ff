public abstract class GameEvent
{
  /// <summary>
  /// This is how the event will be identified in the stats logs and experiments.
  /// </summary>
  public abstract string Name { get; }
  /// <summary>
  /// Set by subclasses when Activate runs.
  /// </summary>
  public bool IsActive { get; protected set; }
  public abstract bool IsValid();
  public abstract void Activate();
}
