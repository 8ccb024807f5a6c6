/*
 * Hands out quest rewards through one scene-wide instance. GiveQuestReward walks a quest's reward
 * list, sending item rewards to GiveItemReward and gold to CurrencyController; experience and
 * custom rewards do nothing here. Items enter the inventory one at a time, and any copy it rejects
 * spawns below this object.
 */
using UnityEngine;

public class RewardsController : MonoBehaviour
{
    public static RewardsController Instance { get; private set; }
    /// <summary>
    /// The first instance to wake becomes Instance; any later one destroys its whole GameObject.
    /// </summary>
    private void Awake()
    {
        // Singleton pattern
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    public void GiveQuestReward(Quest quest) 
    {
        if (quest?.questRewards == null) return;

        foreach (QuestReward reward in quest.questRewards)
        {
            switch (reward.type)
            {
                case RewardType.Item:
                    GiveItemReward(reward.rewardID, reward.amount);
                    break;
                case RewardType.Gold:
                    CurrencyController.Instance.EarnCurrency(reward.amount);
                    break;
                case RewardType.Experience:
                    break;
                case RewardType.Custom:
                    break;
            }
        }
    }
    public void GiveItemReward(int itemID, int amount)
    {
        GameObject itemPrefab = FindAnyObjectByType<ItemDictionary>()?.GetItemPrefab(itemID);
        if (itemPrefab == null) return;
        
        // Each unit is added separately: with amount 3 and room for two, the third copy spawns in
        // the world; zero or negative gives nothing.
        for (int i = 0; i < amount; i++)
        {
            if (InventoryController.Instance.AddItem(itemPrefab))
            {
                itemPrefab.GetComponent<Item>().ShowPopUp();
            }
            else
            {
                Instantiate(itemPrefab, transform.position + Vector3.down, Quaternion.identity).GetComponent<BounceEffect>().StartBounce();
            }
        }
    }
}
