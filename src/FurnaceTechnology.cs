/*
 * Burns fuel drawn from the Porto storage to make energy, one fuel tick per production tick, and
 * shows smoke, plus blue fire for natural gas, while lit. ProduceEnergy spends ticks and refills
 * when they run out. It turns the furnace off when forced off or when no refill is possible.
 * Turning off is deferred: SetOnOff(false) only raises forceOff, and the furnace burns its current
 * fuel until the ticks reach zero. GetDataToSave and LoadSavedData use the same field order after
 * the base data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable UDR0001
public class FurnaceTechnology : GenericEnergyProducer
{
    [Header("Furnace")]
    public ParticleSystem[] vfx_blueFire;
    public ParticleSystem[] vfx_whiteSmoke;

    [Header("")]
    private Porto porto;
    int fuelType = 0, fuelTick;

    private bool isOn, forceOff;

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
        {
            fuelTick--;
            base.ProduceEnergy();
        }
        else if (forceOff)
        {
            InternSetOnOff(false);
            capacity = 0;
            forceOff = false;
        }
        else if (Refill())
        {
            // The tick used now counts against the refill, so a refill of 10 ticks yields this
            // production plus 9 more.
            fuelTick--;
            base.ProduceEnergy();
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
        // Turning on lights it at once and clears forceOff; turning off leaves isOn as it is, so
        // IsOn reads false and IsStopping true until the remaining ticks burn out.
        InternSetOnOff(on ? true : isOn);
        forceOff = !on;
    }

    private void InternSetOnOff(bool on)
    {
        isOn = on;

        for (int i = 0; i < vfx_whiteSmoke.Length; i++)
            if(on)
                vfx_whiteSmoke[i].Play();
            else
                vfx_whiteSmoke[i].Stop();

        for (int i = 0; i < vfx_blueFire.Length; i++)
            if (on && GetCurrentFuel() == Porto.stackItem.NaturalGas)
                vfx_blueFire[i].Play();
            else
                vfx_blueFire[i].Stop();
    }

    public Porto.stackItem GetCurrentFuel()
    {
        return (Porto.stackItem)fuelType;
    }

    public void ChangeToFuel(Porto.stackItem fuel)
    {
        fuelType = (int)fuel;
    }

    private bool Refill()
    {
        if(fuelTick <= 0 && porto != null && porto.storage != null)
        {
            int refillValue = 5;

            if (((SO_Build)build).Level == GameManager.BuildLevel.Big)
                refillValue = 20;

            // Strictly more than a full load takes the full load; exactly refillValue units or
            // fewer take the partial branch.
            if (porto.storage[fuelType] > refillValue)
            {
                porto.GetFromStorage((Porto.stackItem)fuelType, refillValue);
                fuelTick = tickCountPerFuelUnit[fuelType];
                return true;
            }
            else if(porto.storage[fuelType] > 0)
            {
                // Ticks scale with the amount GetFromStorage returns, using integer division: with
                // 10 ticks per load, a load of 5 and 3 returned, 10 * 3 / 5 = 6 ticks.
                fuelTick = tickCountPerFuelUnit[fuelType] * porto.GetFromStorage((Porto.stackItem)fuelType, refillValue) / refillValue;
                return true;
            }
        }

        return false;
    }

    public override byte[] GetDataToSave()
    {
        List<byte> bytes = new List<byte>();
        bytes.AddRange(base.GetDataToSave());

        bytes.AddRange(BitConverter.GetBytes(fuelType));
        bytes.AddRange(BitConverter.GetBytes(fuelTick));
        bytes.AddRange(BitConverter.GetBytes(isOn));
        bytes.AddRange(BitConverter.GetBytes(forceOff));

        // Each effect array is written as its length followed by one byte per effect telling
        // whether it was playing.
        bytes.AddRange(BitConverter.GetBytes(vfx_blueFire.Length));
        for (int i = 0; i < vfx_blueFire.Length; i++)
            bytes.AddRange(BitConverter.GetBytes(vfx_blueFire[i].isPlaying));
        bytes.AddRange(BitConverter.GetBytes(vfx_whiteSmoke.Length));
        for (int i = 0; i < vfx_whiteSmoke.Length; i++)
            bytes.AddRange(BitConverter.GetBytes(vfx_whiteSmoke[i].isPlaying));

        return bytes.ToArray();
    }

    public override int LoadSavedData(byte[] array, int index)
    {
        index = base.LoadSavedData(array, index);

        fuelType = BitConverter.ToInt32(array, index);
        index += 4;
        fuelTick = BitConverter.ToInt32(array, index);
        index += 4;
        isOn = BitConverter.ToBoolean(array, index);
        index += 1;
        forceOff = BitConverter.ToBoolean(array, index);
        index += 1;

        int count;
        count = BitConverter.ToInt32(array, index);
        index += 4;
        // Saved effects that were playing are restarted; the others are left in whatever state
        // they are in.
        for (int j = 0; j < count; j++)
        {
            if (BitConverter.ToBoolean(array, index))
                vfx_blueFire[j].Play();
            index += 1;
        }
        count = BitConverter.ToInt32(array, index);
        index += 4;
        for (int j = 0; j < count; j++)
        {
            if (BitConverter.ToBoolean(array, index))
                vfx_whiteSmoke[j].Play();
            index += 1;
        }

        return index;
    }

    /// <summary>
    /// Ticks per fuel load, indexed by the fuel type's integer value; a type with 0 ticks still
    /// gives one production per refill, since the tick drops to -1 and the next call refills again.
    /// </summary>
    static int[] tickCountPerFuelUnit = {2, 10, 8, 0};
}
