/*
 * Holds a stat clamped to 0..maxValue, with maxValue derived from level, per-level bonus and a
 * multiplier. The Value setter calls OnLowValue or OnNormalValue when the value crosses lowValue *
 * maxValue and refreshes the stat bar for the player's animal; assignments are ignored while
 * inMenu. Subclasses override the two hooks and UpdateToMaxValue.
 */
using UnityEngine;

public class StatAbility : PassiveAbility
{
    public StatBar statBar;

    public float regeneration;
    public float perLevelBonus;

    public float baseRegeneration;
    public float perLevelRegenerationBonus;

    [SerializeField]
    private float value;
    public float Value
    {
        get
        {
            return this.value;
        }
        set
        {
            if (!inMenu)
            {
                // Crossings compare the unclamped new value to the old one: with maxValue 100 and
                // lowValue 0.25, 30 to 20 fires OnLowValue and 20 to 30 fires OnNormalValue.
                if (value < this.lowValue * maxValue && this.value >= this.lowValue * maxValue)
                {

                    OnLowValue();
                }
                else if (value > this.lowValue * maxValue && this.value <= lowValue * maxValue)
                {
                    OnNormalValue();
                }
                if (value <= this.maxValue)
                {
                    if (value > 0)
                    {
                        this.value = value;
                    }
                    else
                    {
                        this.value = 0;
                    }
                }
                else
                {
                    this.value = maxValue;
                }
                if (playerAbility)
                {
                    statBar.fillAmount = this.value / maxValue;
                }
            }
        }
    }
    public float lowValue = 0.25f;
    public float baseStats = 100;
    public float maxValue = 100;

    public float maxValueMultiplier = 1;
    public float MaxValueMultiplier
    {
        get
        {
            return maxValueMultiplier;
        }
        set
        {
            var lastValue = maxValueMultiplier;
            maxValueMultiplier = value;
            maxValue *= maxValueMultiplier / lastValue;
            // Rescales both by the new-to-old ratio: going from 1 to 1.5 turns max 100, value 40
            // into 150 and 60; the previous multiplier must be nonzero.
            this.Value *= maxValueMultiplier / lastValue;
        }
    }

    public override void AbilityAwake()
    {
        // Sets the backing field directly so no hooks fire before the ability is set up.
        value = maxValue;
        base.AbilityAwake();
    }

    public override void AbilityStart()
    {
        base.AbilityStart();
        // Goes through the setter so the bar is refreshed.
        this.Value = maxValue;
    }

    protected virtual void OnNormalValue()
    {

    }

    protected virtual void OnLowValue()
    {

    }

    public override void UpdateLevel()
    {
        base.UpdateLevel();
        // E.g. base 100, bonus 10, level 3, multiplier 1 gives 130; the current value is not
        // changed.
        maxValue = (baseStats + perLevelBonus * level) * maxValueMultiplier;
        regeneration = baseRegeneration + perLevelRegenerationBonus * level;
    }

    public virtual void UpdateToMaxValue()
    {
        Value = maxValue;
    }

    public override void ApplyCloudData(Animal.CloudAbilitiesData data)
    {
        // Only the inputs change; maxValue and regeneration take effect on the next UpdateLevel.
        baseStats = data.baseLevel;
        perLevelBonus = data.perLevelBonus;
        baseRegeneration = data.regeneration;
        perLevelRegenerationBonus = data.perLevelRegenerationBonus;
    }
}
