/*
 * Lists the kinds of quest objectives and rewards, each with a Custom option.
 */
using UnityEngine;

public enum ObjectiveType {
    CollectItem,
    DefeatEnemy,
    ReachLocation,
    TalkNPC,
    Custom
}

public enum RewardType {
    Item,
    Gold,
    Experience,
    Custom
}
