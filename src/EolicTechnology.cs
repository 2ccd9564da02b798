/*
 * Keeps a wind producer facing WindControl.windDirection, spins its RodaAroda child at a speed
 * that follows wind speed scaled by build level, and makes energy in proportion to wind speed on
 * each production tick, taking damage after each send.
 */
using UnityEngine;

public class EolicTechnology : GenericEnergyProducer
{
    [Header("Eolic")]
    public Transform rotation;
    Vector3 currentRot;
    RodaAroda rodaAroda;
    int speedMultiplier = 10;

    protected override void Start()
    {
        base.Start();
        rodaAroda = GetComponentInChildren<RodaAroda>();

        // Big builds spin at 1× wind speed and Medium at 5×; any other level keeps the default
        // 10×.
        switch (((SO_Build)build).Level)
        {
            case GameManager.BuildLevel.Big:
                speedMultiplier = 1;
                break;
            case GameManager.BuildLevel.Medium:
                speedMultiplier = 5;
                break;
        }

        if (rotation != null)
        {
            currentRot = rotation.localEulerAngles;
            rotation.LookAt(WindControl.windDirection + rotation.position);
            // Only the z angle is kept after facing the wind, so x and y tilt are cleared.
            rotation.localEulerAngles = new Vector3(0, 0, rotation.localEulerAngles.z);
        }
    }

    protected override void Update()
    {
        base.Update();

        if (rotation != null)
        {
            currentRot = rotation.localEulerAngles;
            rotation.LookAt(WindControl.windDirection + rotation.position);
            rotation.localEulerAngles = Vector3.Lerp(currentRot, new Vector3(0, 0, rotation.localEulerAngles.z), Time.deltaTime / 5);
        }

        if (rodaAroda != null)
            rodaAroda.speed = Mathf.Lerp(rodaAroda.speed, WindControl.windSpeed * speedMultiplier, Time.deltaTime);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected override void DealDamage()
    {
        base.DealDamage();
    }

    protected override void SendEnergy(float amount)
    {
        base.SendEnergy(amount);
    }

    public override void ProduceEnergy()
    {
        // Example: a production rate of 100 gives 100 / 50 = 2, and wind speed 3 makes 6 units
        // sent and added to the total.
        capacity = GameManager.GetProductionPerSecond(((SO_Build)build).EnergyType, ((SO_Build)build).Level) / 50f;
        capacity *= WindControl.windSpeed;
        SendEnergy(capacity);
        TotalEnergyProduced += capacity;

        DealDamage();
    }
}
