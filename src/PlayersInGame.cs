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
      if (All.Contains(player)) return;

      All.Add(player);
      if (player.Kind == PlayerKind.Hunter) {
         var hunter = player as Hunter;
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

      var min = int.MaxValue;
      var min0 = curId;
      foreach (var id in PlayerById.Keys) {
         if (id < min0) {
            min0 = id;
         } else if (id > curId) {
            if (id < min) {
               min = id;
            }
         }
      }

      return min != int.MaxValue ? PlayerById[min] : PlayerById[min0];
   }

   public static IPlayerInGame FindPrevPlayer(IPlayerInGame current) {
      if (All.Count == 0) return null;

      var curId = current.Id;

      var min = int.MinValue;
      var max1 = curId;

      foreach (var id in PlayerById.Keys) {
         if (id > max1) {
            max1 = id;
         } else if (id > min) {
            if (id < curId) {
              min = id;
            }
         }
      }

      return min != int.MinValue ? PlayerById[min] : PlayerById[max1];
   }

}
