/*
 * Supplies the team colors, event text ids and damage icons shared by feed entries, with the icon
 * lookup built from the serialized array on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameFeedConfig : MonoBehaviour {
    #region Component fields
    [SerializeField]
    Color hunterColor;
    [SerializeField]
    Color propColor;

    [SerializeField]
    StringsIds stringsIds;
    [SerializeField]
    DamageIcon[] damageIcons;

    Dictionary<DamageType, Sprite> damageIconsByType;
    #endregion
    #region Properties
    public StringsIds EventsIds {
        get { return stringsIds; }
    }
    #endregion

    #region Public

    public Color GetTeamColor(Team team) {
        switch (team) {
            case Team.Hunters:
                return hunterColor;
            case Team.Props:
                return propColor;
            default:
                // Any team other than Hunters or Props is drawn white.
                return Color.white;
        }
    }
    public Sprite GetDamageIcon(DamageType damageType) {
        // Built lazily once; ToDictionary throws if two entries share a type, and the indexer
        // throws for a type with no entry.
        if (damageIconsByType == null) {
            damageIconsByType = damageIcons.ToDictionary(i => i.type, i => i.icon);
        }

        return damageIconsByType[damageType];
    }
    #endregion
    [Serializable]
    public class StringsIds {
        public string joinToGame;
        public string leftGame;
        public string died;
        public string respawned;
    }
    [Serializable]
    public class DamageIcon {
        public DamageType type;
        public Sprite icon;
    }
}
