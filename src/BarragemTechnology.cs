/*
 * Runs a dam-type energy producer that is tied to the scene's RiverController and can break once
 * its water rises too far. Start pushes barragemLevel into the controller, and at level 0 it turns
 * on a first water wheel. Update watches the controller's B fill and starts the iniciaRompimento
 * coroutine one time. ProduceEnergy scales output by the number of active wheels and by the water
 * level. The coroutine breaks the dam into physics pieces, drains the water and ends by setting
 * Health to 0, which CheckHealth turns into a notification and a delayed Destroy. Save data
 * appends rompendo, the wheel count and each wheel's active flag after the base fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BarragemTechnology : GenericEnergyProducer
{
    [Header("Barragem")]
    public int barragemLevel;
    public Transform[] waterFlow;
    public GameObject[] waterWheel;
    /// <summary>
    /// Counts wheels turned on by BuyWaterWheel or read from a save; production is multiplied by
    /// it, so zero wheels means zero output.
    /// </summary>
    private int waterWheelAmount;

    [Header("Rompimento")]
    public GameObject efeitosEstourar;

    public GameObject[] estoura;
    /// <summary>
    /// Set as soon as the breach coroutine starts so Update cannot start a second one; it is saved,
    /// and a loaded true value skips the animation.
    /// </summary>
    private bool rompendo;

    protected override void Start()
    {
        riverController = FindObjectOfType<RiverController>();
        riverController.lvlBarragem = barragemLevel;

        if (barragemLevel == 0)
        {

            // Only a new level-0 dam with no wheels gets a free wheel; a count already above zero
            // skips it.
            if (waterWheelAmount == 0)
            {
                BuyWaterWheel();
            }

        }

        base.Start();
    }

    protected override void Update()
    {
       // Only a level-0 dam can break, and only after the river's B fill passes 1; rompendo is set
       // right after the coroutine starts so later frames are skipped.
       if(riverController != null && barragemLevel == 0 && riverController.GetCurrentBFill()>1 && rompendo==false)
        {
            StartCoroutine(iniciaRompimento());
            rompendo = true;
        }
        base.Update();
    }

    public float GetWaterLevel()
    {
        return riverController.GetCurrentBFill();
    }

    public float GetWaterFlowRate()
    {
        return riverController.vazaoBarragem;
    }

    public void SetWaterFlowRate(float value)
    {

        // After the clamp the value lies in 0.1..1, so the <= 0.1 test below is true only at the
        // floor and then hides every flow. At 0.5 the z scale is 0.5*1.5+0.5 = 1.25, and at 1 it
        // is 2.
        value = Mathf.Clamp(value, .1f, 1);

        riverController.vazaoBarragem = value;

        for (int i = 0; i < waterFlow.Length; i++)
        {
            waterFlow[i].gameObject.SetActive(value <= 0.1f ? false : true);
            waterFlow[i].localScale = new Vector3(waterFlow[i].localScale.x, waterFlow[i].localScale.y, value * 1.5f + 0.5f);
        }

    }

    public override void ProduceEnergy()
    {
        capacity = GameManager.GetProductionPerSecond(((SO_Build)base.build).EnergyType, ((SO_Build)base.build).Level);
        capacity *= waterWheelAmount;
        // Example: a rate of 10, 2 wheels and a water level of 0.5 give 10*2*0.6 = 12; the +0.1
        // keeps a little output when the water level is 0.
        capacity *= GetWaterLevel() + 0.1f; // Configura a produção de acordo com o nível da água
        SendEnergy(capacity);
        TotalEnergyProduced += capacity;
        DealDamage();
    }

    public bool AvailableWaterWheel()
    {
        return waterWheelAmount < waterWheel.Length;
    }

    public bool BuyWaterWheel()
    {

        // Turns on the first inactive wheel in array order and counts it; it returns false without
        // changing the count when every wheel is already active.
        for (int i = 0; i < waterWheel.Length; i++)
        {

            if (!waterWheel[i].activeSelf)
            {
                waterWheel[i].SetActive(true);
                waterWheelAmount++;
                return true;
            }

        }

        return false;

    }

    public int GetMaxWaterWheelAmount()
    {
        return waterWheel.Length;
    }

    public int GetWaterWheelAmount()
    {
        return waterWheelAmount;
    }


    private void estouraBarragem()
    {

        for (int i = 0; i < estoura.Length; i++)
        {

            List<GameObject> children = new List<GameObject>();
            // The children are copied to a list before any components are added to them. Unity
            // requires a convex MeshCollider under a non-kinematic Rigidbody, so each piece can
            // fall freely.
            foreach (Transform child in estoura[i].transform) children.Add(child.gameObject);
            children.ForEach(child => {
                child.AddComponent<MeshCollider>().convex = true;

                if(child.GetComponent<RodaAroda>() != null)
                {
                    Destroy(child.GetComponent<RodaAroda>());
                }

                child.AddComponent<Rigidbody>(); });

        }
    }


    protected override void CheckHealth()
    {

        // Health is reset to 999 after the cleanup is scheduled so that later checks don't repeat
        // the notification and the Destroy.
        if (Health <= 0)
        {

            string msg = base.build.GetName() + " was destroyed";

            if (GameManager.language == SystemLanguage.Portuguese)
            {
                msg = base.build.GetName() + " foi destruido";
            }
            else if (GameManager.language == SystemLanguage.Spanish)
            {
                msg = base.build.GetName() + " ha sido destruido";
            }

            notification.DisplayNotification(msg, Notification.Type.Error, build.Icon);

            if (UIPanelItem.gameObject.activeSelf && UIPanelItem.instance == this)
            {
                tapOnObject.CloseUI();
            }

            if (currentSign != null)
            {
                Destroy(currentSign.gameObject);
            }

            // The outer 0.5 s wait runs on tapOnObject and the inner 5 s wait runs on this object,
            // so Destroy happens about 5.5 s later.
            tapOnObject.StartCoroutine(GameManagerClasses.WaitThenDo(.5f, () =>
            {
                        StartCoroutine(GameManagerClasses.WaitThenDo(5f, () =>
                        {
                            Destroy(gameObject);
                        }));
            }));


           

    
            Health = 999;

        }

    }

    IEnumerator iniciaRompimento()
    {
        GameObject efeitosInstanciadosEstourar = efeitosEstourar;
        efeitosInstanciadosEstourar.SetActive(true);
        ParticleSystem[] efeitosParticula = efeitosInstanciadosEstourar.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < efeitosParticula.Length; i++)
        {
            efeitosParticula[i].Play();
        }
   
        // The effects play for 3 s before the water pieces appear and the dam breaks apart.
        yield return new WaitForSeconds(3f);

        for (int i = 0; i < riverController.aguaBarrada.childCount; i++)
        {
            riverController.aguaBarrada.GetChild(i).gameObject.SetActive(true);
        }

        estouraBarragem();
        transform.Find("Agua").gameObject.SetActive(false);

        yield return null;

        riverController.lockFill = true;
        for (int i=0; i<waterFlow.Length; i++)
        {
            waterFlow[i].parent.gameObject.SetActive(false);
        }

        Vector3 posF = riverController.aguaBarrada.position;
        float barragemOriginal= riverController.GetCurrentBFill();

        // Each frame takes deltaTime/15 off the fill, so a fill of 1.2 drains in about 18 s while
        // aguaBarrada moves along +z by 30 units per second.
        for (float di = barragemOriginal; di > 0f; di -= Time.deltaTime / 15f)
        {
            riverController.SetCurrentBFill(di);
            riverController.aguaBarrada.position = new Vector3(riverController.aguaBarrada.position.x, riverController.aguaBarrada.position.y, riverController.aguaBarrada.position.z + Time.deltaTime*30f);

            yield return null;
        }

        // Puts aguaBarrada back at its x and z from before the drain, keeping only its current y.
        posF.y = riverController.aguaBarrada.position.y;
        riverController.aguaBarrada.position = posF;

        // The controller gets fill 1 and lvlBarragem -1 and is unlocked; Health 0 then sends the
        // dam down the CheckHealth destruction path.
        riverController.SetCurrentFill(1f);
        riverController.lvlBarragem = -1;
        riverController.lockFill = false;
        efeitosEstourar.SetActive(false);


        for (int i=0; i<riverController.aguaBarrada.childCount; i++)
        {
            riverController.aguaBarrada.GetChild(i).gameObject.SetActive(false);
        }

        Health = 0;

    }

    /// <summary>
    /// Layout: the base fields, 1 byte for rompendo, 4 bytes for the count, 4 bytes for the
    /// wheel-array length, then 1 byte per wheel; LoadSavedData reads the fields in this order.
    /// </summary>
    public override byte[] GetDataToSave()
    {
        List<byte> bytes = new List<byte>();

        bytes.AddRange(base.GetDataToSave());

        bytes.AddRange(BitConverter.GetBytes(rompendo));

        bytes.AddRange(BitConverter.GetBytes(waterWheelAmount));
        bytes.AddRange(BitConverter.GetBytes(waterWheel.Length));
        for (int i = 0; i < waterWheel.Length; i++)
        {
            bytes.AddRange(BitConverter.GetBytes(waterWheel[i].activeSelf));
        }

        return bytes.ToArray();
    }

    public override int LoadSavedData(byte[] array, int index)
    {

        // The controller is looked up here in case Start has not assigned it yet.
        if (riverController == null)
        {
            riverController = FindObjectOfType<RiverController>();

        }
        index = base.LoadSavedData(array, index);

        rompendo = BitConverter.ToBoolean(array, index);
        index++;

        waterWheelAmount = BitConverter.ToInt32(array, index);
        index += 4;

        int length = BitConverter.ToInt32(array, index);
        index += 4;
        // The loop uses the saved length, so it reads exactly the flags that were written, and
        // waterWheel must hold at least that many entries.
        for (int i = 0; i < length; i++)
        {
            waterWheel[i].gameObject.SetActive(BitConverter.ToBoolean(array, index));
            index++;
        }

        // A dam saved after its breach is restored straight to its final state, with no effects or
        // drain, and lvlBarragem is set to -2 here.
        if (rompendo)
        {

            riverController.SetCurrentFill(1f);
            riverController.lvlBarragem = -2;
            riverController.lockFill = false;
            efeitosEstourar.SetActive(false);
            Health = 0;
        }

        return index;

    }
}
