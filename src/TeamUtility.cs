#region

using System.Collections.Generic;
using UnityEngine;

#endregion

public static class TeamUtility {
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

        return players[Random.Range(0, players.Count)];
    }

    public static bool CanSwitchTeamTo(Team selectedTeam, PhotonPlayer who, Room room, PhotonPlayer[] players) {
        var currentTeam = who.Get<Team>(PlayerProps.Team, Team.Spectators);
        if (selectedTeam == currentTeam) {
            return false;
        }
        
        int htotal = 0;
        int ptotal = 0;
        
        foreach (PhotonPlayer p in players) {
            var pt = p.Get<Team>(PlayerProps.Team, Team.Spectators);
            if (pt == Team.Hunters) {
                htotal++;
            } else if (pt == Team.Props) {
                ptotal++;
            }
        }

        var available = currentTeam == Team.Spectators && (htotal > 0 || ptotal > 0)
                       || currentTeam == Team.Hunters && (htotal > 1 || ptotal > 0)
                       || currentTeam == Team.Props && (htotal > 0 || ptotal > 1);

        if (!available) {
            return true;
        }

        int max = (room.MaxPlayers / 2);

        var hunterIsFull = htotal >= max;
        var propIsFull = ptotal >= max;
        
        var cannotCurrentTeamGrow = (selectedTeam == Team.Hunters && hunterIsFull) ||
                                    (selectedTeam == Team.Props && propIsFull);

        if (cannotCurrentTeamGrow) {
            return false;
        }
        
        var preventToEmptyTeam = (currentTeam == Team.Hunters && htotal == 1) || (currentTeam == Team.Props &&
                                                                                  ptotal == 1);
        if (preventToEmptyTeam) {
            return false;
        }
        
        if (currentTeam == Team.Spectators && available) {
            var isHuntersEmpty = htotal == 0;
            var isPropsEmpty = ptotal == 0;
            var disableSpectatorToEmptyOtherTeam = selectedTeam == Team.Hunters && isPropsEmpty || selectedTeam == Team.Props && isHuntersEmpty;
            if (disableSpectatorToEmptyOtherTeam) {
                return false;
            }
        }

        return true;
    }
}
