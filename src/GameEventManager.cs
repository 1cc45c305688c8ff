using System.Collections.Generic;
using UnityEngine;

// Responsible for computing if a special event should be running currently.
// This is a dynamic event that has no start or end date/time.

public class GameEventManager
{
  private static GameEventManager _Instance { get; set; }
  public static GameEventManager Instance
  {
    get { return _Instance; }
  }

  /// <summary>
  /// Instance is null until Initialize is called, and each call replaces the instance.
  /// </summary>
  public static void Initialize()
  {
    _Instance = new GameEventManager();
  }

  private GameEventManager()
  {
    GameEvents = new List<GameEvent>();

    // Register all GameEvents here. They get validated/activated at the start of each session.
    GameEvents.Add(new LaborDayEvent());
  }

  private List<GameEvent> GameEvents { get; set; }

  /// <summary>
  /// Returns a new list each call; validity is checked again every time, and nothing is activated
  /// here.
  /// </summary>
  public IEnumerable<GameEvent> GetValid()
  {
    List<GameEvent> validEvents = new List<GameEvent>();
    foreach (var gameEvent in GameEvents)
    {
      if (gameEvent.IsValid())
      {
        validEvents.Add(gameEvent);
      }
    }

    return validEvents;
  }
}
