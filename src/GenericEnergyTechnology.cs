/*
 * Models a building in an energy network that owns fixed input and output connector slots, each
 * pairing a neighbouring building with a cable object. When SendEnergy is called, it takes the
 * building's own production capacity out of the energy it has received and passes what gets
 * through to neighbours' ReceiveEnergy. DealDamage then compares any leftover energy with capacity
 * to lower Health, raise an overload sign or auto-repair. Health at or below zero, whether from
 * damage, Explode or high water, leads to CheckHealth, which notifies the player, detaches an
 * explosion object, schedules destruction and sets Health to 999 as a destroyed marker that the
 * other methods respect. Links are made with ConnectCable plus ConnectOutputToInput or
 * ConnectInputToOutput and removed by BreakConnection, RemovePlugsTo and OnDestroy. State and
 * cables are saved as two separate byte streams, each read back in the same field order it was
 * written.
 */
using System.Collections.Generic;
using UnityEngine;

public class GenericEnergyTechnology : PObject_Base
{
    [Header("Cable Connection")]
    public Transform[] OutputCableConnector;
    public Transform[] InputCableConnector;
    /// <summary>
    /// Slot arrays sized to the connector count; a null entry marks a free slot, and the first null
    /// is the one the Connect methods fill.
    /// </summary>
    protected PObject_Base[] InputConnection;
    protected PObject_Base[] OutputConnection;
    /// <summary>
    /// Cable GameObject for each slot, at the same index as the matching connection entry.
    /// </summary>
    protected GameObject[] InputCables;
    protected GameObject[] OutputCables;
    /// <summary>
    /// Static counter that gives each new cable a unique numeric name; GetCableDataToSave parses
    /// that name back into the saved cable id.
    /// </summary>
    public static uint cableID = 0;
    /// <summary>
    /// Indexed by saved cable id during LoadSavedCableData, so it has to be filled before any
    /// building's cable data is read.
    /// </summary>
    public static GameObject[] loadedCables;


    /// <summary>
    /// Grows through ReceiveEnergy until SendEnergy takes capacity out of it; whatever stays above
    /// zero is the surplus that DealDamage turns into damage.
    /// </summary>
    protected float EnergyReceived;
    protected float TotalEnergyReceived;
    protected float TotalEnergySent;
    /// <summary>
    /// Production per second for this build's energy type and level, refreshed in SendEnergy and
    /// GetExtraEnergy; a value of zero stops the looping sound.
    /// </summary>
    protected float capacity;

    /// <summary>
    /// Kept between 0 and 100 by Repair; the value 999 marks a building already destroyed, so that
    /// CheckHealth, DealDamage, Repair and the water check do not act on it twice.
    /// </summary>
    protected float Health = 100;
    protected bool AutoRepairEnabled;

    /// <summary>
    /// UI sign kept in screen space above the building; currentBuildSign records which kind it is,
    /// so the overload logic only removes its own sign.
    /// </summary>
    protected Transform currentSign;
    protected TapOnObject.BuildSign currentBuildSign;
    protected RiverController riverController;
    protected MeshRenderer meshRenderer;
    protected AudioSource audioSource;

    public AudioClip buildingAudioClip;

    protected override void Start()
    {
        base.Start();


        // Arrays are created only when still null, so slots that LoadSavedCableData filled before
        // Start are kept.
        if (InputConnection == null && InputCableConnector != null)
        {
            InputConnection = new PObject_Base[InputCableConnector.Length];
            InputCables = new GameObject[InputCableConnector.Length];
        }

        if (OutputConnection == null && OutputCableConnector != null)
        {
            OutputConnection = new PObject_Base[OutputCableConnector.Length];
            OutputCables = new GameObject[OutputCableConnector.Length];
        }

        // The cable arrays can still be null here when the connection arrays were made elsewhere,
        // because LoadSavedCableData creates cable arrays only once it finds a connected slot.
        if (OutputCables == null && OutputCableConnector != null)
        {
            OutputCables = new GameObject[OutputCableConnector.Length];
        }

        if (InputCables == null && InputCableConnector != null)
        {
            InputCables = new GameObject[InputCableConnector.Length];
        }

        riverController = FindObjectOfType<RiverController>();
        meshRenderer = GetComponentInChildren<MeshRenderer>();
    }
    protected override void Update()
    {
        base.Update();

        DestroyOnHighWaterLevel();

        if (currentSign != null)
        {
            // Places the sign at the screen point 7 units above the building.
            currentSign.position = Camera.main.WorldToScreenPoint(transform.position + Vector3.up * 7);
            float dis = Vector3.Distance(Camera.main.transform.position, transform.position);
            // Scale falls with camera distance: at 0 units (2-0)/3 = 0.67, clamped to 0.5; at 70
            // units (2-1)/3 = 0.33; from about 98 units on the result is at or below 0.2 and is
            // clamped to 0.2.
            dis = 2 - (dis / 70);
            dis /= 3;
            dis = Mathf.Clamp(dis, .2f, .5f);
            currentSign.localScale = new Vector2(dis, dis);
        }

        if (buildingAudioClip != null)
        {
            // The audio source is made lazily as a looping 3D source with linear rolloff to 50
            // units, set up the same way as in EnableObject.
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
                audioSource.loop = true;
                audioSource.spatialBlend = 1;
                audioSource.rolloffMode = AudioRolloffMode.Linear;
                audioSource.maxDistance = 50;
                audioSource.dopplerLevel = 0;
                audioSource.playOnAwake = false;
                audioSource.clip = buildingAudioClip;
            }

            if (audioSource != null)
            {
                // EnableObject(false) disables the source, which keeps Sound from restarting
                // playback while the building is off.
                if (audioSource.enabled == true)
                {
                    Sound();
                }
            }
        }

        // Picks up deaths from Explode or outside damage; CheckHealth moves Health to 999, so this
        // branch runs once per destruction.
        if (Health <= 0)
        {
            CheckHealth();
        }
    }

    /// <summary>
    /// Keeps the loop playing only while capacity is non-zero, starting or stopping it only when
    /// the state has to change.
    /// </summary>
    protected virtual void Sound()
    {
        if (capacity == 0)
        {
            if (audioSource.isPlaying)
                audioSource.Stop();
        }
        else
        {
            if (!audioSource.isPlaying)
                audioSource.Play();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Checks for game over before the connected cables are torn down.
        CheckGameOver.Check();

        if (currentSign != null)
            Destroy(currentSign.gameObject);

        // For each slot with a cable, destroys the cable and this side's plug, then asks the
        // neighbour to remove the plugs on its side that point back here.
        if (InputCables != null)
        {
            for (int x = 0; x < InputCables.Length; x++)
            {
                if (InputCables[x] != null)
                {
                    Destroy(InputCables[x]);
                    if (InputCableConnector[x].childCount > 0)
                        Destroy(InputCableConnector[x].GetChild(0).gameObject);

                    (InputConnection[x] as GenericEnergyTechnology).RemovePlugsTo(this);
                }
            }
        }
        if (OutputCables != null)
        {
            for (int x = 0; x < OutputCables.Length; x++)
            {
                if (OutputCables[x] != null)
                {
                    Destroy(OutputCables[x]);
                    if (OutputCableConnector[x].childCount > 0)
                        Destroy(OutputCableConnector[x].GetChild(0).gameObject);

                    (OutputConnection[x] as GenericEnergyTechnology).RemovePlugsTo(this);
                }
            }
        }
    }

    /// <summary>
    /// Looks through outputs first, then inputs, for slots that point at myConnection and destroys
    /// the plug child of each. It leaves the connection entry and the cable alone. With firstOnly
    /// set, it stops after the first plug it removes; a matching slot with no plug does not count
    /// toward that.
    /// </summary>
    public void RemovePlugsTo(PObject_Base myConnection,bool firstOnly = false)
    {
        if (OutputConnection != null)
        {
            for (int x = 0; x < OutputConnection.Length; x++)
            {
                if (OutputConnection[x] != null)
                {
                    if (OutputConnection[x] == myConnection)
                    {
                        if (OutputCableConnector[x] != null)
                        {
                            if (OutputCableConnector[x].childCount > 0)
                            {
                                Destroy(OutputCableConnector[x].GetChild(0).gameObject);
                                if (firstOnly == true)
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        if (InputConnection != null)
        {
            for (int x = 0; x < InputConnection.Length; x++)
            {
                if (InputConnection[x] != null)
                {
                    if (InputConnection[x] == myConnection)
                    {
                        if (InputCableConnector[x] != null)
                        {
                            if (InputCableConnector[x].childCount > 0)
                            {
                                Destroy(InputCableConnector[x].GetChild(0).gameObject);
                                if (firstOnly == true)
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only sets Health; the next Update sees Health at or below zero and runs CheckHealth.
    /// </summary>
    public void Explode()
    {
        Health = 0;
    }

    /// <summary>
    /// Shows or hides every attached cable's LineRenderer and enables or disables the audio source,
    /// creating that source first if a building clip is set.
    /// </summary>
    protected override void EnableObject(bool enable)
    {
        base.EnableObject(enable);

        if (InputCables != null)
        {
            for (int x = 0; x < InputCables.Length; x++)
            {
                if (InputCables[x] != null)
                {
                    InputCables[x].GetComponent<LineRenderer>().enabled = enable;
                }
            }
        }
        if (OutputCables != null)
        {
            for (int x = 0; x < OutputCables.Length; x++)
            {
                if (OutputCables[x] != null)
                {
                    OutputCables[x].GetComponent<LineRenderer>().enabled = enable;
                }
            }
        }

        if (audioSource == null && buildingAudioClip != null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.loop = true;
            audioSource.spatialBlend = 1;
            audioSource.rolloffMode = AudioRolloffMode.Linear;
            audioSource.maxDistance = 50;
            audioSource.dopplerLevel = 0;
            audioSource.playOnAwake = false;
            audioSource.clip = buildingAudioClip;
        }

        if (audioSource != null)
            audioSource.enabled = enable;
    }

    protected virtual void DestroyOnHighWaterLevel()
    {
        // Only applies to buildings on map index 2 and never to the dam type or its subclasses;
        // skips when there is no RiverController.
        if (riverController != null && builtMapIndex == 2 && !GameManagerClasses.IsEqualOrSubClass(this, typeof(BarragemTechnology)))
        {
            var aguaRio = riverController.aguaRio.position;

            // Destroys the building once the river water surface is at or above 2 units over the
            // building's base; the 999 check stops this from repeating while destruction is
            // pending.
            if (aguaRio.y >= transform.position.y + 2 && Health != 999)
            {
                Health = 0;
                CheckHealth();
            }
            // When lvlBarragem is not -1, a second test uses the second child of aguaBarrada: the
            // building is destroyed once that point's z is greater than the building's z.
            if (riverController.lvlBarragem != -1)
            {
                var aguaBarragem = riverController.aguaBarrada.GetChild(1).transform.position;

                if (aguaBarragem.z > transform.position.z && Health != 999)
                {
                    Health = 0;
                    CheckHealth();
                }
            }
        }
    }

    protected virtual void CheckHealth()
    {
        if (Health <= 0)
        {
            // The message is chosen from GameManager.language, with English as the default.
            string text = build.GetName() + " was destroyed";
            if (GameManager.language == SystemLanguage.Portuguese)
            {
                text = build.GetName() + " foi destruido";
            }
            else if (GameManager.language == SystemLanguage.Spanish)
            {
                text = build.GetName() + " ha sido destruido";
            }
            notification.DisplayNotification(text, Notification.Type.Error, build.Icon);
            // Closes the info panel if it is open for this building, so it does not point at a
            // destroyed object.
            if (UIPanelItem.gameObject.activeSelf && UIPanelItem.instance == this)
            {
                tapOnObject.CloseUI();
            }

            if (currentSign != null)
                Destroy(currentSign.gameObject);

            GameObject toDest = null;
            // If no ParticleSystem child exists, the exception at VFX.transform is swallowed by
            // the empty catch; toDest has already been created, and the delayed cleanup below
            // still destroys it.
            try
            {
                ParticleSystem VFX = transform.GetComponentInChildren<ParticleSystem>();
                toDest = new GameObject("Explosion VFX-SFX");

                // The explosion sound plays only when the building is on the map currently shown.
                if (builtMapIndex == GameManager.CurrentMapIndex)
                {
                    var audio = toDest.AddComponent<AudioSource>();
                    Random.InitState(System.DateTime.Now.Millisecond);
                    // The int overload of Random.Range excludes its upper bound, so this loads
                    // clip "1" or "2".
                    audio.clip = Resources.Load<AudioClip>("SFX/Explosao/" + Random.Range(1, 3));
                    audio.loop = false;
                    audio.spatialBlend = 1;
                    audio.rolloffMode = AudioRolloffMode.Linear;
                    audio.maxDistance = 250;
                    audio.dopplerLevel = 0;
                    audio.Play();
                }

                toDest.transform.position = VFX.transform.parent.position;
                toDest.transform.localScale = VFX.transform.parent.localScale;
                // Moving the particle system under the separate object lets the effect outlive the
                // building it came from.
                VFX.transform.SetParent(toDest.transform);
                VFX.Play();
            }
            catch { }

            // The coroutines run on tapOnObject rather than on this building, so they keep running
            // after it is destroyed: the building goes after 0.5 s and the explosion object 5 s
            // after that.
            tapOnObject.StartCoroutine(GameManagerClasses.WaitThenDo(0.5f, () => { Destroy(gameObject); tapOnObject.StartCoroutine(GameManagerClasses.WaitThenDo(5f, () => { if (toDest != null) Destroy(toDest); })); }));
            // The destroyed marker stops this method, DealDamage, Repair and the water check from
            // acting again.
            Health = 999;
        }
    }

    protected virtual void DealDamage()
    {
        // Calling CheckHealth first lets a building that has already reached zero be destroyed
        // before more damage is applied.
        CheckHealth();

        if (Health == 999)
            return;

        // EnergyReceived here is the surplus left after SendEnergy took capacity out. The factor
        // grows in steps of 0.5 until surplus ≤ capacity × factor: with capacity 10, surplus 1
        // gives 0.2; surplus 5 gives 0.7; surplus 15 goes 0.7, 1.2, 1.7 and stops at 1.7.
        float unitDamage = .2f;
        while (EnergyReceived > capacity * (unitDamage))
        {
            unitDamage += .5f;
        }
        // The factor scales the per-second damage set for the build's level.
        Health -= (unitDamage) * GameManager.GetDamagePerSecond(((SO_Build)build).Level);

        // Auto-repair runs only when the factor never moved off its starting 0.2, that is when
        // there is no overload. It costs one unit of money per health point, cast to int: at
        // Health 97.5 it needs 2.5 money available and charges 2.
        if (AutoRepairEnabled && unitDamage == .2f)
        {
            float healthToRestore = 100 - Health;
            if (healthToRestore >= 1)
            {
                if (GameManager.Money >= healthToRestore)
                {
                    Repair(healthToRestore);
                    GameManagerClasses.RemoveMoney((int)healthToRestore);
                }
            }
        }

        // An overload replaces any other sign with an overload sign; the notification is sent only
        // when that sign is first created, not on every call.
        if (unitDamage > .2f)
        {
            if (currentSign != null)
                if (currentBuildSign != TapOnObject.BuildSign.Overload)
                    Destroy(currentSign.gameObject);

            if (currentSign == null)
            {
                currentBuildSign = TapOnObject.BuildSign.Overload;
                currentSign = tapOnObject.InstantiateSign(currentBuildSign).transform;

                string text = build.GetName() + " is overloaded";
                if (GameManager.language == SystemLanguage.Portuguese)
                {
                    text = build.GetName() + " está sobrecarregado";
                }
                else if (GameManager.language == SystemLanguage.Spanish)
                {
                    text = build.GetName() + " está sobrecargado";
                }
                notification.DisplayNotification(text, Notification.Type.Alert, build.Icon);
            }
        }
        else
        {
            // Once the overload is gone, only an overload sign is removed; signs of other kinds
            // stay.
            if (currentSign != null)
            {
                if (currentBuildSign == TapOnObject.BuildSign.Overload)
                {
                    Destroy(currentSign.gameObject);
                    currentSign = null;
                }
            }
        }
    }

    public float GetHealth()
    {
        return Health;
    }

    public void EnableAutoRepair(bool enable)
    {
        // Changes the setting only when the build's data allows auto-repair; otherwise the call
        // has no effect.
        if (((SO_Build)build).GetAutoRepair() == true)
            AutoRepairEnabled = enable;
    }

    public bool IsAutoRepairEnabled()
    {
        return AutoRepairEnabled;
    }

    public bool Repair(float value)
    {
        // Refuses when the building is at zero or destroyed (999), so a dead building cannot be
        // healed; on success the result is clamped to 100.
        if (Health > 0 && Health != 999)
        {
            Health += value;
            Health = Mathf.Clamp(Health, 0, 100);
            return true;
        }
        return false;
    }

    public virtual void SendEnergy()
    {
        if (EnergyReceived > 0)
        {
            // get base production
            capacity = GameManager.GetProductionPerSecond(((SO_Build)build).EnergyType, ((SO_Build)build).Level);

            // remove base capacity from received energy
            EnergyReceived -= capacity;

            // send energy
            if (EnergyReceived < 0)
            {
                // With capacity 10 and 4 received, EnergyReceived becomes -6, so available = 10 -
                // 6 = 4 is sent and EnergyReceived is reset to 0. With 15 received, 10 is sent and
                // 5 stays as surplus for DealDamage.
                float available = capacity - (EnergyReceived * -1);
                EnergyReceived = 0;
                SendEnergy(available);
            }
            else
            {
                SendEnergy(capacity);
            }

            // Damage is judged after the send, on the surplus left in EnergyReceived.
            DealDamage();
        }
        else if (this.GetType() == typeof(GenericEnergyTechnology))
        {
            // Only the exact base type drops capacity to zero when idle, which silences Sound;
            // subclasses keep the value from their last send.
            capacity = 0;
        }
    }

    /// <summary>
    /// Splits the amount evenly across connected outputs, wherever their slots are. For example,
    /// with 3 slots and 2 filled, each filled slot receives amount / 2.
    /// </summary>
    protected virtual void SendEnergy(float amount)
    {
        // Filled slots are the total minus the empty ones; their positions do not matter.
        int connectedCount = OutputConnection.Length - GetAvaliableOutputCount();
        // if cannot send to other building, receive it
        if (connectedCount == 0)
        {
            // With no outputs connected, the energy goes back into this building's own
            // EnergyReceived and piles up for the next call.
            ReceiveEnergy(amount);
            return;
        }

        amount /= (connectedCount);

        for (int x = 0; x < OutputConnection.Length; x++) {

            if (OutputConnection[x] != null) {

                // TotalEnergySent is increased once per connected output, so over all outputs it
                // grows by the full amount passed in.
                TotalEnergySent += amount;

                (OutputConnection[x] as GenericEnergyTechnology).ReceiveEnergy(amount);

            }

        }
    }

    /// <summary>
    /// Adds to both the pending amount that SendEnergy uses and the running total that is saved.
    /// </summary>
    public void ReceiveEnergy(float amount)
    {
        EnergyReceived += amount;
        TotalEnergyReceived += amount;
    }

    public float GetOutputPerTick()
    {
        // A building that is not a producer reports what flows into it, which can recurse upstream
        // through GetInputPerTick.
        if (!GameManagerClasses.IsEqualOrSubClass(this, typeof(GenericEnergyProducer)))
        {
            return GetInputPerTick();
        }
        // Producers divide capacity by all output slots, empty ones included: capacity 12 over 3
        // slots gives 4 per slot.
        return capacity / OutputConnection.Length;
    }

    /// <summary>
    /// Adds up the per-slot output of each connected input, returning 0 when the slot array was
    /// never created.
    /// </summary>
    public float GetInputPerTick()
    {
        if (InputConnection == null) return 0;

        float total = 0f;

        for(int x = 0; x < InputConnection.Length; x++)
        {
            if(InputConnection[x] != null)
            {
                total += (InputConnection[x] as GenericEnergyTechnology).GetOutputPerTick();
            }
        }
        return total;
    }

    public float GetExtraEnergy()
    {
        // Refreshes capacity as a side effect, then returns the received energy above it, never
        // less than zero.
        capacity = GameManager.GetProductionPerSecond(((SO_Build)build).EnergyType, ((SO_Build)build).Level);

        if (EnergyReceived - capacity < 0)
            return 0;

        return (EnergyReceived - capacity);
    }

    public float GetTotalEnergyReceived()
    {
        return TotalEnergyReceived;
    }

    public float GetTotalEnergySent()
    {
        return TotalEnergySent;
    }

    /// <summary>
    /// A depth-first walk over the connection graph. Producers answer false at once, so the walk
    /// never passes through them, and calledBy keeps each step from going straight back to the
    /// building it came from.
    /// </summary>
    public bool IsAlreadyConnectedTo(PObject_Base obj, PObject_Base calledBy)
    {
        if (GameManagerClasses.IsEqualOrSubClass(this, typeof(GenericEnergyProducer)))
        {
            return false;
        }

        bool found = false;
        if (InputConnection != null)
        {
            for (int x = 0; x < InputConnection.Length; x++)
            {
                // A direct match on an input counts only when that input is not a producer; an
                // output match at 567 always counts.
                if (InputConnection[x] == obj)
                {
                    // check if adding energy producer to other energy producer
                    if (!GameManagerClasses.IsEqualOrSubClass(InputConnection[x], typeof(GenericEnergyProducer)))
                        return true;
                }
                else if (InputConnection[x] != null && InputConnection[x] != calledBy)
                {
                    found = ((InputConnection[x] as GenericEnergyTechnology).IsAlreadyConnectedTo(obj, this));
                    if (found)
                        return true;
                }
            }
        }

        if (OutputConnection != null)
        {
            for (int x = 0; x < OutputConnection.Length; x++)
            {
                if (OutputConnection[x] == obj)
                {
                    return true;
                }
                else if (OutputConnection[x] != null && OutputConnection[x] != calledBy)
                {
                    found = ((OutputConnection[x] as GenericEnergyTechnology).IsAlreadyConnectedTo(obj, this));
                    if (found)
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Records outputObj and its cable in the first free input slot; when every slot is taken,
    /// nothing is recorded.
    /// </summary>
    public void ConnectOutputToInput(PObject_Base outputObj, GameObject cable)
    {
        Debug.Log("Output of " + outputObj.name + " connected to input of " + this.name);
        for (int x = 0; x < InputConnection.Length; x++)
        {
            if (InputConnection[x] == null)
            {
                InputConnection[x] = outputObj;
                InputCables[x] = cable;
                break;
            }
        }
    }

    /// <summary>
    /// Mirror of ConnectOutputToInput for the output side, with the same first-free-slot rule.
    /// </summary>
    public void ConnectInputToOutput(PObject_Base inputObj, GameObject cable)
    {
        Debug.Log("Input of " + inputObj.name + " connected to output of " + this.name);
        for (int x = 0; x < OutputConnection.Length; x++)
        {
            if (OutputConnection[x] == null)
            {
                OutputConnection[x] = inputObj;
                OutputCables[x] = cable;
                break;
            }
        }
    }

    /// <summary>
    /// Returns the connector transform of the first free input slot, or null when no slot is free
    /// or there are no connectors.
    /// </summary>
    public Transform GetAvaliableInput()
    {
        if (InputCableConnector != null)
        {
            for (int x = 0; x < InputConnection.Length; x++)
            {
                if (InputConnection[x] == null)
                {
                    return InputCableConnector[x];
                }
            }
        }
        return null;
    }

    public Transform GetAvaliableOutput()
    {
        if (OutputCableConnector != null)
        {
            Debug.Log("OBJ:" + this.name);
            for (int x = 0; x < OutputConnection.Length; x++)
            {
                if (OutputConnection[x] == null)
                {
                    return OutputCableConnector[x];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Counts the free output slots; a building without output connectors reports 0.
    /// </summary>
    public int GetAvaliableOutputCount()
    {
        if (OutputCableConnector != null)
        {
            int counter = 0;
            for (int x = 0; x < OutputConnection.Length; x++)
            {
                if (OutputConnection[x] == null)
                {
                    counter++;
                }
            }

            return counter;
        }
        return 0;
    }

    public int GetAvaliableInputCount()
    {
        if (InputCableConnector != null)
        {
            int counter = 0;
            for (int x = 0; x < InputConnection.Length; x++)
            {
                if (InputConnection[x] == null)
                {
                    counter++;
                }
            }

            return counter;
        }

        return 0;
    }

    public int GetMaxInputConnections() {
        return InputCableConnector.Length;
    }

    public int GetMaxOutputConnections()
    {
        return OutputCableConnector.Length;
    }

    public PObject_Base GetInputByIndex(int index)
    {
        // An index past the end gives null instead of throwing.
        if (InputConnection.Length <= index) return null;

        return InputConnection[index];
    }

    public PObject_Base GetOutputByIndex(int index)
    {
        if (OutputConnection.Length <= index) return null;

        return OutputConnection[index];
    }

    /// <summary>
    /// Clears only the first slot that points at otherBuilding, checking inputs before outputs, and
    /// destroys this side's plug and cable for that slot before returning.
    /// </summary>
    public void BreakConnection(PObject_Base otherBuilding)
    {
        for (int x = 0; x < InputConnection.Length; x++)
        {
            if (InputConnection[x] == otherBuilding)
            {
                Debug.Log("Input");
                InputConnection[x] = null;
                Destroy(InputCableConnector[x].GetChild(0).gameObject);
                try
                {
                    Destroy(InputCables[x]);
                }
                catch { }

                if (InputConnection[x] != null)
                    (InputConnection[x] as GenericEnergyTechnology).RemovePlugsTo(this, true);

                return;
            }
        }
        for (int x = 0; x < OutputConnection.Length; x++)
        {
            if (OutputConnection[x] == otherBuilding)
            {
                Debug.Log("Output");
                OutputConnection[x] = null;
                Destroy(OutputCableConnector[x].GetChild(0).gameObject);
                try
                {
                    Destroy(OutputCables[x]);
                }
                catch { }

                if (OutputConnection[x] != null)
                    (OutputConnection[x] as GenericEnergyTechnology).RemovePlugsTo(this, true);

                return;
            }
        }
    }

    public static GameObject ConnectCable(Transform x, Transform y, GameObject ConnectionPrefab, Material cableMaterial, MonoBehaviour instance)
    {
        // The cable is named after the current counter value before the counter goes up, so saved
        // data can find it again by parsing that name.
        var cableObject = new GameObject(cableID.ToString());

        cableID++;

        cableObject.tag = "ElectricCable";
        cableObject.transform.position = x.position + Vector3.up * 5f;

        var cable = cableObject.AddComponent<RopeRenderer>();
        var line = cableObject.GetComponent<LineRenderer>();

        line.widthMultiplier = .3f;
        line.material = cableMaterial;

        // One rope node per whole unit of distance between the connectors plus five spare: a
        // 12.7-unit gap gives 17 nodes, each 1 unit apart.
        cable.nodesNumber = (int)Vector3.Distance(x.position, y.position) + 5;
        cable.distance = 1;
        cable.direction = (y.position - x.position).normalized;
        cable.Init();
        cable.ignoreCollisionWithAllExceptTag("Terrain");

        // The first and last children of the cable object are used as the rope's two end nodes.
        var childX = cableObject.transform.GetChild(0);
        var childY = cableObject.transform.GetChild(cableObject.transform.childCount - 1);

        var ConnectionX = Instantiate(ConnectionPrefab, cable.transform);
        var ConnectionY = Instantiate(ConnectionPrefab, cable.transform);

        // Both plugs are created under the cable and then reparented to the connectors, so each
        // plug is a child of its connector. OnDestroy, RemovePlugsTo and
        // BreakConnection remove it through GetChild(0).
        ConnectionX.transform.parent = x;
        ConnectionY.transform.parent = y;
        ConnectionX.transform.localPosition = ConnectionY.transform.localPosition = Vector3.zero;

        Debug.Log("X: " + x.eulerAngles + "   Y: " + y.eulerAngles);
        ConnectionX.transform.localEulerAngles = ConnectionY.transform.localEulerAngles = Vector3.zero;

        // Each end node is moved onto the first child of its plug and pinned by freezing its
        // rigidbody position.
        childX.position = ConnectionX.transform.GetChild(0).position;
        childX.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePosition;
        childY.position = ConnectionY.transform.GetChild(0).position;
        childY.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePosition;

        // After 5 seconds the rope is frozen for good; the coroutine runs on the MonoBehaviour
        // passed in.
        instance.StartCoroutine(GameManagerClasses.WaitThenDo(5, () => cable.PermanentlyFreezeRope()));

        return cableObject;
    }

    public override byte[] GetDataToSave()
    {
        // Base data comes first, followed by four floats and one bool (17 bytes), in the order
        // LoadSavedData reads them.
        List<byte> list = new List<byte>();
        list.AddRange(base.GetDataToSave());

        list.AddRange(System.BitConverter.GetBytes(TotalEnergyReceived));
        list.AddRange(System.BitConverter.GetBytes(TotalEnergySent));
        list.AddRange(System.BitConverter.GetBytes(Health));
        list.AddRange(System.BitConverter.GetBytes(EnergyReceived));
        list.AddRange(System.BitConverter.GetBytes(AutoRepairEnabled));

        return list.ToArray();
    }

    public override int LoadSavedData(byte[] array, int index)
    {
        // Reads the same fields in the same order as GetDataToSave and returns the index just past
        // them, 17 bytes after the base data.
        index = base.LoadSavedData(array, index);

        TotalEnergyReceived = System.BitConverter.ToSingle(array, index);
        index += sizeof(System.Single);
        TotalEnergySent = System.BitConverter.ToSingle(array, index);
        index += sizeof(System.Single);
        Health = System.BitConverter.ToSingle(array, index);
        index += sizeof(System.Single);
        EnergyReceived = System.BitConverter.ToSingle(array, index);
        index += sizeof(System.Single);
        AutoRepairEnabled = System.BitConverter.ToBoolean(array, index);
        index += sizeof(System.Boolean);

        return index;
    }

    /// <summary>
    /// Reads the stream from GetCableDataToSave: one flag for each side, then for each slot an
    /// Int32 slot index, followed by the building index, cable id and scale when that index is not
    /// -1.
    /// </summary>
    public virtual int LoadSavedCableData(byte[] array, int index)
    {
        if (tapOnObject == null)
        {
            tapOnObject = FindObjectOfType<TapOnObject>();
        }

        Vector3 scale;

        bool hasConnectors = System.BitConverter.ToBoolean(array, index);
        index += sizeof(System.Boolean);

        if (hasConnectors)
        {
            // The slot array is made again, replacing any that Start created.
            InputConnection = new PObject_Base[InputCableConnector.Length];
            for (int x = 0; x < InputConnection.Length; x++)
            {
                int inputIndex = System.BitConverter.ToInt32(array, index);
                index += sizeof(System.Int32);

                if (inputIndex != -1)
                {
                    int globalIndex = System.BitConverter.ToInt32(array, index);
                    index += sizeof(System.Int32);

                    uint cableId = System.BitConverter.ToUInt32(array, index);
                    index += sizeof(System.UInt32);

                    scale.x = scale.y = scale.z = System.BitConverter.ToSingle(array, index);
                    index += sizeof(System.Single);

                    // GameManager.GameBuildings has to hold every building in saved order, and
                    // loadedCables must already contain this cable's id.
                    InputConnection[inputIndex] = GameManager.GameBuildings[globalIndex];
                    if (InputCables == null)
                    {
                        InputCables = new GameObject[InputConnection.Length];
                    }

                    Debug.Log("InputCable id = " + cableId);

                    InputCables[inputIndex] = loadedCables[cableId];

                    // A new plug is placed as child 0 of the connector with the saved uniform
                    // scale, since plugs are not part of the saved cable objects.
                    var inputPlug = Instantiate(tapOnObject.ConnectionPrefab, InputCableConnector[inputIndex]);
                    inputPlug.transform.localPosition = Vector3.zero;
                    inputPlug.transform.localEulerAngles = Vector3.zero;
                    inputPlug.transform.localScale = scale;

                    Debug.Log("Connect Input");

                    Debug.Log(build.name + " input Connected to " + InputConnection[inputIndex].build.name);
                }
            }
        }

        hasConnectors = System.BitConverter.ToBoolean(array, index);
        index += sizeof(System.Boolean);

        if (hasConnectors)
        {
            OutputConnection = new PObject_Base[OutputCableConnector.Length];
            for (int x = 0; x < OutputConnection.Length; x++)
            {
                int outputIndex = System.BitConverter.ToInt32(array, index);
                index += sizeof(System.Int32);

                if (outputIndex != -1)
                {
                    int globalIndex = System.BitConverter.ToInt32(array, index);
                    index += sizeof(System.Int32);

                    uint cableId = System.BitConverter.ToUInt32(array, index);
                    index += sizeof(System.UInt32);

                    scale.x = scale.y = scale.z = System.BitConverter.ToSingle(array, index);
                    index += sizeof(System.Single);

                    OutputConnection[outputIndex] = GameManager.GameBuildings[globalIndex];
                    if (OutputCables == null)
                    {
                        OutputCables = new GameObject[OutputConnection.Length];
                    }
                    OutputCables[outputIndex] = loadedCables[cableId];

                    var outputPlug = Instantiate(tapOnObject.ConnectionPrefab, OutputCableConnector[outputIndex]);
                    outputPlug.transform.localPosition = Vector3.zero;
                    outputPlug.transform.localEulerAngles = Vector3.zero;
                    outputPlug.transform.localScale = scale;

                    Debug.Log("Connect Output");

                    Debug.Log(build.name + " output Connected to " + OutputConnection[outputIndex].build.name);
                }
            }
        }

        return index;
    }

    /// <summary>
    /// Writes a flag per side, true when it has connectors, then one Int32 slot index per
    /// connector. A connected slot adds the building's index in GameManager.GameBuildings, the
    /// cable id taken from the cable object's name, and the connector child's x scale. An empty
    /// slot writes -1 only.
    /// </summary>
    public virtual byte[] GetCableDataToSave()
    {
        var list = new List<byte>();

        System.Action<PObject_Base[], bool> checkConnection = new System.Action<PObject_Base[], bool>((array, output) =>
        {
            // Each slot starts at -1; a slot whose building is missing from GameBuildings is
            // written as if it were empty.
            int[] globalIndexes = new int[array.Length];
            for (int x = 0; x < globalIndexes.Length; x++)
            {
                globalIndexes[x] = -1;
            }
            // Buildings are the outer loop, so if the same building appeared twice in the list,
            // the later index would be kept.
            for (int x = 0; x < GameManager.GameBuildings.Count; x++)
            {
                for (int y = 0; y < array.Length; y++)
                {
                    if (array[y] != null)
                        if (array[y] == GameManager.GameBuildings[x])
                            globalIndexes[y] = x;
                }
            }

            for (int x = 0; x < globalIndexes.Length; x++)
            {
                if (globalIndexes[x] != -1)
                {
                    list.AddRange(System.BitConverter.GetBytes(x));
                    list.AddRange(System.BitConverter.GetBytes(globalIndexes[x]));

                    if (output)
                    {
                        // The name parsed here is the numeric one that ConnectCable gave the
                        // cable.
                        list.AddRange(System.BitConverter.GetBytes(uint.Parse(OutputCables[x].name)));
                        list.AddRange(System.BitConverter.GetBytes(OutputCableConnector[x].GetChild(0).localScale.x));
                    }
                    else
                    {
                        list.AddRange(System.BitConverter.GetBytes(uint.Parse(InputCables[x].name)));
                        list.AddRange(System.BitConverter.GetBytes(InputCableConnector[x].GetChild(0).localScale.x));
                    }
                }
                else
                {
                    list.AddRange(System.BitConverter.GetBytes(-1));
                }
            }
        });

        // A side with no slot array writes only a false flag, which LoadSavedCableData reads as
        // having no connectors on that side.
        if (InputConnection == null)
        {
            list.AddRange(System.BitConverter.GetBytes(false));
        }
        else
        {
            list.AddRange(System.BitConverter.GetBytes(true));
            checkConnection.Invoke(InputConnection, false);
        }
        if (OutputConnection == null)
        {
            list.AddRange(System.BitConverter.GetBytes(false));
        }
        else
        {
            list.AddRange(System.BitConverter.GetBytes(true));
            checkConnection.Invoke(OutputConnection, true);
        } 

        return list.ToArray();
    }
}
