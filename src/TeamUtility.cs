/*
 * Answers team questions from each player's custom properties; a missing team counts as Spectators
 * and a missing alive flag as false. CanSwitchTeamTo decides a team change from a given player
 * array and the room's player limit.
 */
#region

using System.Collections.Generic;
using UnityEngine;

#endregion

public static class TeamUtility {
    /// <summary>
    /// Counts alive hunters and alive props, then checks the count for the target; any other
    /// target, such as Spectators, gives false.
    /// </summary>
    public static bool HasAlivePlayersIn(Team targetTeam) {
        var hunters = 0;
        var props = 0;

        foreach (PhotonPlayer player in PhotonNetwork.playerList) {
            var playerTeam = player.Get<Team>(PlayerProps.Team, Team.Spectators);
            var isAlive = player.Get<bool>(PlayerProps.IsAlive, false);
            if (isAlive && playerTeam == Team.Hunters) {
                hunters++;
            }
            else if (isAlive && playerTeam == Team.Props) {
                props++;
            }
        }

        if (targetTeam == Team.Hunters && hunters > 0) {
            return true;
        }

        if (targetTeam == Team.Props && props > 0) {
            return true;
        }

        return false;
    }

    public static int CountPlayersIn(Team targetTeam) {
        var total = 0;

        foreach (PhotonPlayer player in PhotonNetwork.playerList) {
            var playerTeam = player.Get<Team>(PlayerProps.Team, Team.Spectators);
            if (playerTeam == targetTeam) {
                total++;
            }
        }

        return total;
    }

    public static int CountAlivePlayersIn(Team targetTeam) {
        var total = 0;

        foreach (PhotonPlayer player in PhotonNetwork.playerList) {
            var playerTeam = player.Get<Team>(PlayerProps.Team, Team.Spectators);
            var isAlive = player.Get<bool>(PlayerProps.IsAlive, false);
            if (isAlive && playerTeam == targetTeam) {
                total++;
            }
        }

        return total;
    }

    public static PhotonPlayer GetRandomPlayerIn(Team targetTeam) {
        var players = new List<PhotonPlayer>();

        foreach (PhotonPlayer player in PhotonNetwork.playerList) {
            var playerTeam = player.Get<Team>(PlayerProps.Team, Team.Spectators);
            if (playerTeam == targetTeam) {
                players.Add(player);
            }
        }

        if (players.Count == 0) {
            return null;
        }

        // The int overload excludes the upper bound, so the index runs from 0 to Count - 1.
        return players[Random.Range(0, players.Count)];
    }

    public static bool CanSwitchTeamTo(Team selectedTeam, PhotonPlayer who, Room room, PhotonPlayer[] players) {
        var currentTeam = who.Get<Team>(PlayerProps.Team, Team.Spectators);
        // Choosing the team a player is already on is never a switch.
        if (selectedTeam == currentTeam) {
            return false;
        }
        
        int huntersTotal = 0;
        int propsTotal = 0;
        
        foreach (PhotonPlayer player in players) {
            var playerTeam = player.Get<Team>(PlayerProps.Team, Team.Spectators);
            if (playerTeam == Team.Hunters) {
                huntersTotal++;
            } else if (playerTeam == Team.Props) {
                propsTotal++;
            }
        }

        // True when someone other than the mover is on hunters or props; the mover's own
        // membership is discounted by requiring more than one on their current team.
        var available = currentTeam == Team.Spectators && (huntersTotal > 0 || propsTotal > 0)
                       || currentTeam == Team.Hunters && (huntersTotal > 1 || propsTotal > 0)
                       || currentTeam == Team.Props && (huntersTotal > 0 || propsTotal > 1);

        if (!available) {
            // With nobody else playing, any move is allowed and the size and balance checks are
            // skipped; for example, the first player may join either team.
            return true;
        }

        // Each team may hold half the room, rounded down: a limit of 10 gives 5 per team, and 9
        // gives 4.
        int max = (room.MaxPlayers / 2);

        var hunterIsFull = huntersTotal >= max;
        var propIsFull = propsTotal >= max;
        
        var isSelectedTeamFull = (selectedTeam == Team.Hunters && hunterIsFull) ||
                                 (selectedTeam == Team.Props && propIsFull);

        if (isSelectedTeamFull) {
            return false;
        }
        
        // The last member of a team cannot leave it while others are playing.
        var preventToEmptyTeam = (currentTeam == Team.Hunters && huntersTotal == 1) || (currentTeam == Team.Props &&
                                                                                        propsTotal == 1);
        if (preventToEmptyTeam) {
            return false;
        }
        
        // Here available is always true. A spectator may join a team only if the other team
        // already has a player; for example, with 2 hunters and 0 props a spectator can pick Props
        // but not Hunters.
        if (currentTeam == Team.Spectators && available) {
            var isHuntersEmpty = huntersTotal == 0;
            var isPropsEmpty = propsTotal == 0;
            var disableSpectatorToEmptyOtherTeam = selectedTeam == Team.Hunters && isPropsEmpty || selectedTeam == Team.Props && isHuntersEmpty;
            if (disableSpectatorToEmptyOtherTeam) {
                return false;
            }
        }

        return true;
    }
}
