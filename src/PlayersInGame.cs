/*
 * Keeps static registries of the players in a match: a full list, separate Hunter and Prop lists,
 * and an id-to-player map, plus events raised on add and remove. RegisterPlayer gives each hunter
 * or prop a fresh id from a counter that only increases, so ids are never reused while the process
 * runs. FindNextPlayer and FindPrevPlayer step through the registered ids in numeric order and
 * wrap around at either end.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Assertions;

public class PlayersInGame {
   
   private static int GlobalIdCounter = 0;

   public static readonly List<IPlayerInGame> All = new List<IPlayerInGame>();
   public static readonly List<Hunter> Hunters = new List<Hunter>();
   public static readonly List<Prop> Props = new List<Prop>();

   public static readonly Dictionary<int, IPlayerInGame> PlayerById = new Dictionary<int, IPlayerInGame>();

   public static int PlayerCount => All.Count;
   public static int HunterCount => Hunters.Count;
   public static int PropCount => Props.Count;

   public static event Action<IPlayerInGame> PlayerAdded;
   public static event Action<IPlayerInGame> PlayerRemoved;

   public static void RegisterPlayer(IPlayerInGame player) {
      // A player already in All is ignored, so calls from both OnEnable and instantiation add it
      // only once. A player that was unregistered and then registered again gets a new id.
      if (All.Contains(player)) return;

      All.Add(player);
      if (player.Kind == PlayerKind.Hunter) {
         var hunter = player as Hunter;
         // Only hunters and props receive an id here; any other kind is keyed by whatever Id it
         // already has.
         hunter.Id = ++GlobalIdCounter;
         Hunters.Add(hunter);
      } else if (player.Kind == PlayerKind.Prop) {
         var prop = player as Prop;
         prop.Id = ++GlobalIdCounter;
         Props.Add(prop);
      }
      PlayerById.Add(player.Id, player);

      if (PlayerAdded != null) {
         PlayerAdded(player);
      }
   }

   public static void UnregisterPlayer(IPlayerInGame player) {
      var removed = All.Remove(player);
      if (removed) {
         // The as-casts give null for the other kind, and removing null from these lists finds
         // nothing and changes nothing.
         Hunters.Remove(player as Hunter);
         Props.Remove(player as Prop);
         PlayerById.Remove(player.Id);

         if (PlayerRemoved != null) {
            PlayerRemoved(player);
         }
      }
   }

   public static IPlayerInGame FindNextPlayer(IPlayerInGame current) {
      if (All.Count == 0) return null;

      var curId = current.Id;

      var nextId = int.MaxValue;
      var lowestId = curId;
      // Example: ids {2,5,7} and current 5 give lowestId 2 and nextId 7, so the result is 7. With
      // current 7, nextId stays at MaxValue and the search wraps to 2.
      foreach (var id in PlayerById.Keys) {
         if (id < lowestId) {
            lowestId = id;
         } else if (id > curId) {
            if (id < nextId) {
               nextId = id;
            }
         }
      }

      return nextId != int.MaxValue ? PlayerById[nextId] : PlayerById[lowestId];
   }

   public static IPlayerInGame FindPrevPlayer(IPlayerInGame current) {
      if (All.Count == 0) return null;

      var curId = current.Id;

      var prevId = int.MinValue;
      var highestId = curId;

      // Example: ids {2,5,7} and current 5 give prevId 2. With current 2 no lower id exists, so
      // the search wraps to highestId 7.
      foreach (var id in PlayerById.Keys) {
         if (id > highestId) {
            highestId = id;
         } else if (id > prevId) {
            if (id < curId) {
              prevId = id;
            }
         }
      }

      return prevId != int.MinValue ? PlayerById[prevId] : PlayerById[highestId];
   }

}
