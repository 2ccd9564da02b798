/*
 * Runs a reactor that loads a player-chosen amount of nuclear fuel from the Porto storage and
 * makes energy in proportion to the amount loaded. Each ProduceEnergy call spends one fuel tick
 * and updates temperature. When the ticks run out it refills, or shuts down if forced off or if no
 * refill is possible. Overheating raises a one-time alert. Past a higher threshold it sets health
 * to zero, and CheckHealth then makes nearby energy buildings on the same map explode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable UDR0001
public class NuclearTechnology : GenericEnergyProducer
{
    private bool isOn, forceOff;
    /// <summary>
    /// targetFuelAmount is what the player asks for; currentFuelAmount is what the last refill
    /// actually got.
    /// </summary>
    private int fuelTick, targetFuelAmount = 1, currentFuelAmount = 1;
    /// <summary>
    /// Static, so the value read by LoadSavedData replaces it for every reactor.
    /// </summary>
    private static int tickCountPerFuelUnit = 3;
    private float temperature;
    private bool overheatNotification;
    private Porto porto;

    protected override void Start()
    {
        base.Start();
        porto = FindObjectOfType<Porto>();
    }

    protected override void Update()
    {
        base.Update();
    }

    public override void ProduceEnergy()
    {
#pragma warning restore UDR0001
        if (!isOn)
        {
            capacity = 0;
            return;
        }

        if (fuelTick > 0)
            capacity = GameManager.GetProductionPerSecond(((SO_Build)build).EnergyType, ((SO_Build)build).Level) * currentFuelAmount;

        if (fuelTick > 0)
        {
            fuelTick--;
            base.ProduceEnergy(false, capacity);
            TemperatureControl();
        }
        else if (forceOff)
        {
            InternSetOnOff(false);
            capacity = 0;
            forceOff = false;
        }
        else if (Refill())
        {
            // Recomputed after the refill so that the new load's amount, not the previous one,
            // sets this tick's output.
            capacity = GameManager.GetProductionPerSecond(((SO_Build)build).EnergyType, ((SO_Build)build).Level) * currentFuelAmount;
            fuelTick--;
            base.ProduceEnergy(false, capacity);
            TemperatureControl();
        }
        else
        {
            InternSetOnOff(false);
            capacity = 0;
        }
    }

    public override void SendEnergy()
    {
        base.SendEnergy();
    }

    private void InternSetOnOff(bool on)
    {
        isOn = on;
    }

    protected override void CheckHealth()
    {
        if (Health <= 0)
        {
            // Explodes every energy technology except ElectricCentral on the same builtMapIndex
            // within 200 units of this reactor, before the base health handling runs.
            for (int i = 0; i < GameManager.GameBuildings.Count; i++)
                if (GameManagerClasses.IsEqualOrSubClass(GameManager.GameBuildings[i], typeof(GenericEnergyTechnology)) && GameManager.GameBuildings[i].GetType() != typeof(ElectricCentral) && GameManager.GameBuildings[i].builtMapIndex == builtMapIndex && Vector3.Distance(GameManager.GameBuildings[i].transform.position, transform.position) <= 200)
                    ((GenericEnergyTechnology)GameManager.GameBuildings[i]).Explode();
        }

        base.CheckHealth();
    }

    void TemperatureControl()
    {
        // Up to 4 units the temperature settles near 0.4, up to 8 near 0.6 and up to 16 near 0.85.
        // In each band it rises by amount / 5000 per tick and drops 0.05 once above its ceiling;
        // above 16 units it only rises.
        if (currentFuelAmount <= 4)
        {
            if (temperature > 0.4f)
                temperature -= 0.05f;
            else
                temperature += (currentFuelAmount / 5000f);
        }
        else if (currentFuelAmount <= 8)
        {
            if (temperature > 0.6f)
                temperature -= 0.05f;
            else
                temperature += (currentFuelAmount / 5000f);
        }
        else if (currentFuelAmount <= 16)
        {
            if (temperature > 0.85f)
                temperature -= 0.05f;
            else
                temperature += (currentFuelAmount / 5000f);
        }
        else
            temperature += (currentFuelAmount / 5000f);

        // With 20 units it rises 0.004 per tick from zero, reaching this alert after about 220
        // ticks and the 1.5 meltdown after about 375.
        if (temperature >= 0.88)
        {
            if (!overheatNotification)
            {
                string text = build.GetName() + " is overheating";
                if (GameManager.language == SystemLanguage.Portuguese)
                    text = build.GetName() + " está superaquecendo";
                else if (GameManager.language == SystemLanguage.Spanish)
                    text = build.GetName() + " se está recalentando";
                notification.DisplayNotification(text, Notification.Type.Alert, build.Icon);
                overheatNotification = true;
            }
        }
        else
            overheatNotification = false;

        // Fires only while Health is in (0, 100], so once it is zero the meltdown is not repeated.
        if(temperature >= 1.5f && Health > 0 && Health <= 100)
        {
            Health = 0;
            CheckHealth();
        }
    }

    bool Refill()
    {
        if(fuelTick <= 0 && porto != null && porto.storage != null)
        {
            // The loaded amount is whatever GetFromStorage returns, which may be less than
            // requested. The refill counts as done whenever storage exists; if it returns 0,
            // output is zero for those ticks.
            currentFuelAmount = porto.GetFromStorage(Porto.stackItem.Nuclear, targetFuelAmount);
            // Larger loads last longer: 8 units give 3 + 8 / 4 = 5 ticks, 3 units give 3 + 0 = 3.
            fuelTick = tickCountPerFuelUnit + (currentFuelAmount/4);
            return true;
        }

        return false;
    }

    public void SetFuelAmount(int amount)
    {
        targetFuelAmount = amount;
    }

    public int GetTargetFuelAmount()
    {
        return targetFuelAmount;
    }

    public float GetTemperature()
    {
        return temperature;
    }

    public bool IsOn()
    {
        return forceOff ? false : isOn;
    }

    public bool IsStopping()
    {
        return isOn && forceOff;
    }

    public void SetOnOff(bool on)
    {
        InternSetOnOff(on ? true : isOn);
        forceOff = !on;
    }

    public override byte[] GetDataToSave()
    {
        List<byte> bytes = new List<byte>();
        bytes.AddRange(base.GetDataToSave());

        // Layout after the base data: four 4-byte ints, three 1-byte bools and a 4-byte float, 23
        // bytes in all, read back in the same order.
        bytes.AddRange(BitConverter.GetBytes(targetFuelAmount));
        bytes.AddRange(BitConverter.GetBytes(tickCountPerFuelUnit));
        bytes.AddRange(BitConverter.GetBytes(fuelTick));
        bytes.AddRange(BitConverter.GetBytes(currentFuelAmount));
        bytes.AddRange(BitConverter.GetBytes(isOn));
        bytes.AddRange(BitConverter.GetBytes(forceOff));
        bytes.AddRange(BitConverter.GetBytes(overheatNotification));
        bytes.AddRange(BitConverter.GetBytes(temperature));

        return bytes.ToArray();
    }

    public override int LoadSavedData(byte[] array, int index)
    {
        index = base.LoadSavedData(array, index);

        targetFuelAmount = BitConverter.ToInt32(array, index);
        index += 4;
        tickCountPerFuelUnit = BitConverter.ToInt32(array, index);
        index += 4;
        fuelTick = BitConverter.ToInt32(array, index);
        index += 4;
        currentFuelAmount = BitConverter.ToInt32(array, index);
        index += 4;
        isOn = BitConverter.ToBoolean(array, index);
        index += 1;
        forceOff = BitConverter.ToBoolean(array, index);
        index += 1;
        overheatNotification = BitConverter.ToBoolean(array, index);
        index += 1;
        temperature = BitConverter.ToSingle(array, index);
        index += 4;

        return index;
    }
}
