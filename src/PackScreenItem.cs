/*
 * One tile in the pack grid. Awake caches child widgets by fixed names. Show fills them from a
 * PackScreen.PackItem and stores the press action, which the button's click runs when it is not
 * null. ReskinItem replaces the border and background sprites.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PackScreenItem : MonoBehaviour
{
    //= References ==============================================================
    [NonSerialized]
    public Button button;
    Image itemImg, itemIcon;
    GameObject bonusCoinsObj;
    Text bonusCoinsTxt;
    /// <summary>
    /// Indexed by the integer value of PackItem.Type (Vehicle 0, Costume 1, Pack 2), so it needs an
    /// entry for each type that can appear.
    /// </summary>
    public Sprite[] itemTypes;
    /// <summary>
    /// Replaced in Awake with the children of SpecialAbility/Icons; their GameObject names are
    /// matched against the ability string in Show.
    /// </summary>
    public GameObject[] specialAbilities;
    GameObject specialAbility;
    Text itemName;
    /// <summary>
    /// The setter hides the badge for "0"; any other value is shown with a "+" prefix, so 50
    /// becomes "+50".
    /// </summary>
    string bonusCoins { get { return bonusCoinsTxt.text; } set { bonusCoinsObj.SetActive(value != "0"); if(!bonusCoinsObj.activeSelf) return; bonusCoinsTxt.text = "+" + value; } }
    Image itemBorder, itemBG;
    //===========================================================================

    Action onSelect;

    void Awake()
    {
        button = GetComponentInChildren<Button>();
        button.onClick.AddListener(OnSelect);
        itemImg = transform.Find("ItemRender").GetComponent<Image>();
        itemIcon = transform.Find("Icon").GetComponent<Image>();
        itemName = transform.Find("Name").GetComponent<Text>();
        specialAbility = transform.Find("SpecialAbility").gameObject;
        Transform specialAbilityParent = transform.Find("SpecialAbility/Icons");
        specialAbilities = new GameObject[specialAbilityParent.childCount];
        for(int i = 0; i < specialAbilities.Length; i++)
        {
            specialAbilities[i] = specialAbilityParent.GetChild(i).gameObject;
        }
        bonusCoinsObj = transform.Find("BonusCoins").gameObject;
        bonusCoinsTxt = bonusCoinsObj.GetComponentInChildren<Text>();
        itemBorder = transform.Find("Border").GetComponent<Image>();
        itemBG = transform.Find("BG").GetComponent<Image>();
    }

    public void Show(PackScreen.PackItem data, Action onPress)
    {
        onSelect = onPress;

        itemImg.sprite = data.itemImage;
        itemIcon.sprite = itemTypes[(int)data.type];
        itemName.text = data.label;
        // The ability string "None" hides the panel. Otherwise only the icon whose name equals the
        // string is shown, and no icon is shown if none matches.
        specialAbility.SetActive(data.specialAbility != "None");
        
        if(specialAbility.activeSelf)
        {
            foreach(GameObject g in specialAbilities)
                g.SetActive(g.name == data.specialAbility);
        }
        
        bonusCoins = data.bonusCoins.ToString();
    }

    public void ReskinItem(Sprite sprite)
    {
        itemBorder.sprite = sprite;
        itemBG.sprite = sprite;
    }    

    #region EventHandler
    void OnSelect()
    {
        if(onSelect != null)
        {
            onSelect();
        }
    }
    #endregion
}
