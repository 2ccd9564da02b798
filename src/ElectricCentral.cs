/*
 * Acts as the end of the energy chain, turning energy it has received into money. Damage, the
 * parameterless SendEnergy and high-water destruction are overridden with empty bodies, so calls
 * to them do nothing here. Capacity is the Big ElectricCentral production rate from GameManager,
 * set at Start, on each SellEnergy and after loading. SellEnergy sells a capped amount per call,
 * while SellAllEnergy empties the buffer. Both add to TotalEnergySold, which is saved after the
 * base record.
 */
using System.Collections.Generic;
using UnityEngine;

public class ElectricCentral : GenericEnergyTechnology
{
    protected float TotalEnergySold;

    protected override void Start()
    {
        base.Start();
        capacity = GameManager.GetProductionPerSecond(GameManager.EnergyType.ElectricCentral, GameManager.BuildLevel.Big);
    }

    protected override void Update()
    {
        base.Update();
    }

    protected override void OnDestroy(){
        base.OnDestroy();
    }

    protected override void DealDamage()
    {
        
    }

    public override void SendEnergy()
    {
    }

    protected override void DestroyOnHighWaterLevel()
    {
    }

    public void SellEnergy() {
        // Sells up to capacity. If less was received, capacity is cut to what was there for this
        // call; e.g. capacity 10, received 4 leaves capacity 4 and adds 4 money.
        capacity = GameManager.GetProductionPerSecond(GameManager.EnergyType.ElectricCentral, GameManager.BuildLevel.Big);
        EnergyReceived -= capacity;
        if (EnergyReceived < 0)
        {
            capacity -= EnergyReceived * -1;
            EnergyReceived = 0;
        }
        TotalEnergySold += capacity;
        // The cast drops the fraction: selling 3.7 adds 3 money while TotalEnergySold grows by
        // 3.7.
        GameManagerClasses.AddMoney((int)capacity);
    }

    public bool SellAllEnergy() {
        TotalEnergySold += EnergyReceived;
        GameManagerClasses.AddMoney((int)EnergyReceived);
        // Money is added before this test, so the result only tells whether anything was sold.
        if (EnergyReceived > 0)
        {
            EnergyReceived = 0;
            return true;
        }
        EnergyReceived = 0;
        return false;
    }

    public float GetTotalEnergySold() {
        return TotalEnergySold;
    }
    
    public override byte[] GetDataToSave()
    {
        List<byte> data = new List<byte>();
        data.AddRange(base.GetDataToSave());
        data.AddRange(System.BitConverter.GetBytes(TotalEnergySold));
        return data.ToArray();
    }

    public override int LoadSavedData(byte[] array, int index)
    {
        index = base.LoadSavedData(array, index);
        // Read in the order GetDataToSave wrote it: the base record first, then this float.
        TotalEnergySold = System.BitConverter.ToSingle(array, index);
        index += sizeof(float);
        // Capacity is not saved, so it is recomputed.
        capacity = GameManager.GetProductionPerSecond(GameManager.EnergyType.ElectricCentral, GameManager.BuildLevel.Big);

        return index;
    }
}
