/*
 * Makes energy through the base producer only while DayManager reports that noite is false;
 * otherwise capacity is zero.
 */
using UnityEngine;

#pragma warning disable UDR0001
public class SolarTechnology: GenericEnergyProducer
{
    DayManager dayManager;

    protected override void Start()
    {
        base.Start();

        dayManager = FindObjectOfType<DayManager>();
    }

    protected override void Update()
    {
        base.Update();
    }

    protected override void DealDamage()
    {
        base.DealDamage();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected override void SendEnergy(float amount)
    {
        base.SendEnergy(amount);
    }

    public override void ProduceEnergy()
    {
#pragma warning restore UDR0001
        // dayManager is looked up once in Start, so ProduceEnergy relies on Start having run
        // first.
        if(!dayManager.noite)
            base.ProduceEnergy();
        else
            capacity = 0;
    }
}
