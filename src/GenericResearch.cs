/*
 * Each Research call computes the per-second production for the build's energy type and level,
 * adds it to the research points and adds it to a running total. Only that total is saved, as a
 * 4-byte float after the base fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GenericResearch : PObject_Base
{

    /// <summary>
    /// Holds the value from the last Research call; it is not saved, so GetOutputPerTick returns 0
    /// after a load until the next call.
    /// </summary>
    protected float capacity;

    protected float totalProduction;

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();
    }

    public void Research()
    {

        capacity = GameManager.GetProductionPerSecond(((SO_Build)base.build).EnergyType, ((SO_Build)base.build).Level);
        GameManagerClasses.AddResearchPoints(capacity);
        totalProduction += capacity;

    }

    public float GetOutputPerTick()
    {
        return capacity;
    }

    public float GetTotalProduction()
    {
        return totalProduction;
    }

    public override int LoadSavedData(byte[] array, int index)
    {
        index = base.LoadSavedData(array, index);

        totalProduction = BitConverter.ToSingle(array, index);
        index += 4;

        return index;
    }

    public override byte[] GetDataToSave()
    {
        List<byte> list = new List<byte>();

        list.AddRange(base.GetDataToSave());
        list.AddRange(BitConverter.GetBytes(totalProduction));

        return list.ToArray();
    }

}
