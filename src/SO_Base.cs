/*
 * Base data asset for a purchasable item: localized name and description in three languages, a
 * price, a currency, an icon and an unlock level. Subclasses can override the getters and the
 * purchase hook.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Base Item", menuName = "Tycoon/Base")]
public class SO_Base : ScriptableObject
{
    public string EN_Name;
    public string EN_Description;
    public string PT_Name;
    public string PT_Description;
    public string ES_Name;
    public string ES_Description;
    public float price;

    public GameManager.Currency currency;
    public Sprite Icon;

    public int UnlockLevel;

    /// <summary>
    /// Picks by GameManager.language; any language other than Spanish or Portuguese gets the
    /// English text.
    /// </summary>
    public virtual string GetName(){
        return GameManager.language == SystemLanguage.Spanish ? ES_Name : GameManager.language == SystemLanguage.Portuguese ? PT_Name : EN_Name;
    }

    public virtual string GetDescription(){
        return GameManager.language == SystemLanguage.Spanish ? ES_Description : GameManager.language == SystemLanguage.Portuguese ? PT_Description : EN_Description;
    }

    /// <summary>
    /// Does nothing here; subclasses can run code when the item is bought.
    /// </summary>
    public virtual void OnPurchase(){}

    /// <summary>
    /// Returns the stored price unchanged, and subclasses may compute another.
    /// </summary>
    public virtual float GetPrice(){
        return price;
    }
}
