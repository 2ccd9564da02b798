/*
 * Base for generators: it pushes energy to its outputs, counts TotalEnergyProduced and saves that
 * count after the base record. ProduceEnergy looks up the rate for the build asset's energy type
 * and level, stores it as capacity, sends it and then applies damage. The overload sends any
 * amount and can skip damage.
 */
using UnityEngine;
using System.Collections.Generic;

public class GenericEnergyProducer : GenericEnergyTechnology
{
    protected float TotalEnergyProduced;

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();
    }

    public virtual void ProduceEnergy() {
        capacity = GameManager.GetProductionPerSecond(((SO_Build)build).EnergyType, ((SO_Build)build).Level);
        SendEnergy(capacity);
        // Counted in full even when OutputConnection is empty and SendEnergy delivers nothing.
        TotalEnergyProduced += capacity;
        DealDamage();
    }

    public virtual void ProduceEnergy(bool noDamage, float amount)
    {
        SendEnergy(amount);
        TotalEnergyProduced += amount;
        if(noDamage == false)
            DealDamage();
    }

    public virtual float GetProductionPerSecond() {
        return capacity;
    }

    protected override void SendEnergy(float amount) {
        int length = OutputConnection.Length;
        if(length == 0)
        {
            return;
        }
        // The split counts null slots, whose share goes nowhere. For example, 9 units over 3 slots
        // with one null delivers 3 to each of the other two and adds 6 to TotalEnergySent.
        amount = amount / length;
        for(int i = 0; i < length; i++) {
            if(OutputConnection[i] != null) {
                TotalEnergySent += amount;
                (OutputConnection[i] as GenericEnergyTechnology).ReceiveEnergy(amount);
            }
        }
    }

    public float GetTotalProduction() {
        return TotalEnergyProduced;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    public override byte[] GetDataToSave()
    {
        List<byte> data = new List<byte>();
        data.AddRange(base.GetDataToSave());
        data.AddRange(System.BitConverter.GetBytes(TotalEnergyProduced));
        return data.ToArray();
    }

    public override int LoadSavedData(byte[] array, int index)
    {
        index = base.LoadSavedData(array, index);
        TotalEnergyProduced = System.BitConverter.ToSingle(array, index);
        index += sizeof(float);

        return index;
    }
}
