/*
 * Floats a water wheel on the river surface, sways its mesh side to side and ties it to the banks
 * with two ropes and a cable drawn as line renderers. On enable it records the mesh's resting pose
 * and starts SmoothPlace. SmoothPlace searches the terrain on each side for rope ends and places a
 * connection box where the cable lands. Update keeps the wheel at river height and lerps the mesh
 * between alternating targets. The pose, box position and line points are saved, and after a load
 * OnEnable keeps them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable UDR0001
public class WaterWheelTechnology: GenericEnergyProducer
{
    [Header("Water Wheel")]
    public float motionSpeed = 0;
    public GameObject mesh;
    public Transform connectionBox;
    public GameObject vfx;
    [Header("Rope / Cable")]
    public Material ropeMaterial;
    public Material cableMaterial;
    public Transform cableOutput, rightRopeOutput, leftRopeOutput;
    private Vector3 defaultPos, defaultRot, targetPos, targetRot, currentPos, currentRot;
    /// <summary>
    /// Positive infinity marks a box not yet placed; the x component is what OnEnable and Update
    /// test.
    /// </summary>
    private Vector3 connectionBoxWorldDefPos = Vector3.positiveInfinity;
    /// <summary>
    /// Starting at 1 makes the first Update pick a swing target at once.
    /// </summary>
    private float time = 1;
    LineRenderer rope1, rope2, cable;
    private bool loadedFromSave;

    IEnumerator SmoothPlace()
    {
        Vector3 origin = defaultPos;
        // Both searches start 500 units up so the cast clears any geometry above the wheel.
        origin.y += 500;
        RaycastHit hit;
        // Each step casts a 0.5-radius sphere down and, on a miss, moves 5 units along +x and
        // waits a frame, until a hit lands on an object tagged Terrain.
        while (true)
        {
            if(Physics.SphereCast(new Ray(origin, Vector3.down), 0.5f, out hit) && hit.transform.CompareTag("Terrain"))
            {
                connectionBox.position = hit.point;
                connectionBoxWorldDefPos = hit.point;
                connectionBox.gameObject.SetActive(true);
                cable.positionCount = 2;
                cable.SetPosition(0, cableOutput.position);
                // The cable ends 4 units above the terrain hit, while the right rope uses the hit
                // point itself.
                cable.SetPosition(1, hit.point + Vector3.up * 4);
                break;
            }

            origin.x += 5;
            yield return null;
        }

        rope2.positionCount = 2;
        rope2.SetPosition(0, rightRopeOutput.position);
        rope2.SetPosition(1, hit.point);
        origin = defaultPos;
        origin.y += 500;
        // The left rope searches the same way but steps toward -x.
        while (true)
        {
            if (Physics.SphereCast(new Ray(origin, Vector3.down), 0.5f, out hit) && hit.transform.CompareTag("Terrain"))
            {
                rope1.positionCount = 2;
                rope1.SetPosition(0, leftRopeOutput.position);
                rope1.SetPosition(1, hit.point);
                break;
            }

            origin.x -= 5;
            yield return null;
        }

        yield return null;
    }

    protected override void Start()
    {
        base.Start();
    }

    protected void OnEnable()
    {
        rope1 = leftRopeOutput.GetComponent<LineRenderer>();
        rope2 = rightRopeOutput.GetComponent<LineRenderer>();
        cable = GetComponent<LineRenderer>();
        // Only the left rope's renderer is checked; when it is missing, all three renderers are
        // added together.
        if (rope1 == null)
        {
            rope1 = leftRopeOutput.gameObject.AddComponent<LineRenderer>();
            rope2 = rightRopeOutput.gameObject.AddComponent<LineRenderer>();
            cable = gameObject.AddComponent<LineRenderer>();
        }

        cable.useWorldSpace = rope2.useWorldSpace = rope1.useWorldSpace = true;
        rope1.material = rope2.material = ropeMaterial;
        cable.material = cableMaterial;
        cable.widthMultiplier = 0.15f;
        rope1.widthMultiplier = rope2.widthMultiplier = 0.3f;
        vfx.SetActive(true);

        // After a load, positions and line points come from the save; placing again would
        // overwrite them. The box placed before shows again; one still unplaced is searched for.
        if (loadedFromSave)
        {
            if (float.IsInfinity(connectionBoxWorldDefPos.x))
                StartCoroutine(SmoothPlace());
            else
                connectionBox.gameObject.SetActive(true);
            return;
        }

        // The mesh's world pose at enable time is the centre that both sway targets are offset
        // from.
        defaultPos = mesh.transform.position;
        defaultRot = mesh.transform.eulerAngles;
        targetPos = defaultPos;
        targetRot = defaultRot;
        StartCoroutine(SmoothPlace());
    }

    /// <summary>
    /// Forgets the pose, box and rope points copied from the wheel it was moved from, so that it
    /// sways and ties to the banks where it now stands, as a new one does.
    /// </summary>
    public void ForgetCopiedPlace()
    {
        // Clearing the flag lets the next OnEnable record a new pose and search again; time = 1
        // makes Update choose a new swing target on its next frame.
        loadedFromSave = false;
        connectionBoxWorldDefPos = Vector3.positiveInfinity;
        time = 1;
    }

    protected void OnDisable()
    {
        vfx.SetActive(false);
        connectionBox.gameObject.SetActive(false);
    }

    protected override void Update()
    {
        base.Update();

        // Line start points follow their outputs every frame, while the far ends stay where the
        // search or a load put them.
        if(rope1 != null)
        {
            rope1.SetPosition(0, leftRopeOutput.position);
            cable.SetPosition(0, cableOutput.position); 
            rope2.SetPosition(0, rightRopeOutput.position);
        }

        // Pins the wheel's height to riverController.aguaRio so it follows the water level.
        transform.position = new Vector3(transform.position.x, riverController.aguaRio.position.y, transform.position.z);
        if (!float.IsInfinity(connectionBoxWorldDefPos.x))
            connectionBox.position = connectionBoxWorldDefPos;

        // Giving both lerp ends the mesh's current height keeps the sway from changing it.
        currentPos.y = mesh.transform.position.y;
        targetPos.y = currentPos.y;

        if (time >= 1)
        {
            currentPos = targetPos;
            currentRot = targetRot;
            targetRot = defaultRot;
            // Alternates sides: from rest, where targetPos.x equals defaultPos.x, the first target
            // is +0.75 in x with yaw -2; the next is -0.75 with yaw +2, and so on.
            if (targetPos.x > defaultPos.x)
            {
                targetPos = defaultPos;
                targetPos.x -= 0.75f;
                targetRot.y += 2;
            }
            else
            {
                targetPos = defaultPos;
                targetPos.x += 0.75f;
                targetRot.y -= 2;
            }

            time = 0;
        }

        // A swing lasts 1 / motionSpeed seconds, for example 2 seconds at 0.5; at the default 0,
        // time stays at 0 and the mesh holds currentPos.
        time += Time.deltaTime * motionSpeed;
        mesh.transform.eulerAngles = Vector3.Lerp(currentRot, targetRot, time);
        mesh.transform.position = Vector3.Lerp(currentPos, targetPos, time);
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
        base.ProduceEnergy();
    }

    public override void SendEnergy()
    {
        base.SendEnergy();
    }

    public override byte[] GetDataToSave()
    {
        List<byte> bytes = new List<byte>();
        bytes.AddRange(base.GetDataToSave());
        Action<Vector3> addVector3 = (Vector3 vector) =>
        {
            bytes.AddRange(BitConverter.GetBytes(vector.x));
            bytes.AddRange(BitConverter.GetBytes(vector.y));
            bytes.AddRange(BitConverter.GetBytes(vector.z));
        };
        Action<LineRenderer> serializarLineRenderer = (LineRenderer lr) =>
        {
            bytes.AddRange(BitConverter.GetBytes(lr.positionCount));
            for (int i = 0; i < lr.positionCount; i++)
                addVector3(lr.GetPosition(i));
        };

        // Layout: time as a float, seven vectors of three floats each, then each line renderer as
        // a point count and its points; LoadSavedData reads them in this order.
        bytes.AddRange(BitConverter.GetBytes(time));
        addVector3(defaultPos);
        addVector3(defaultRot);
        addVector3(currentPos);
        addVector3(currentRot);
        addVector3(targetPos);
        addVector3(targetRot);
        // An unplaced box is saved as infinity and loads back as unplaced, which sends OnEnable
        // back to searching.
        addVector3(connectionBoxWorldDefPos);
        serializarLineRenderer(rope1);
        serializarLineRenderer(rope2);
        serializarLineRenderer(cable);

        return bytes.ToArray();
    }

    public override int LoadSavedData(byte[] array, int index)
    {
        index = base.LoadSavedData(array, index);
        // The search OnEnable started when the wheel was made would overwrite the loaded points.
        StopAllCoroutines();
        // When the renderers are missing here they are added, so the saved points have somewhere
        // to go.
        if (rope1 == null)
        {
            rope1 = leftRopeOutput.gameObject.AddComponent<LineRenderer>();
            rope2 = rightRopeOutput.gameObject.AddComponent<LineRenderer>();
            cable = gameObject.AddComponent<LineRenderer>();
        }

        // Both readers capture index and advance it, so each call moves past what it read.
        Func<Vector3> lerVector3 = () =>
        {
            float x = BitConverter.ToSingle(array, index);
            index += 4;
            float y = BitConverter.ToSingle(array, index);
            index += 4;
            float z = BitConverter.ToSingle(array, index);
            index += 4;
            return new Vector3(x, y, z);
        };
        Action<LineRenderer> serializarLineRenderer = (LineRenderer lr) =>
        {
            lr.positionCount = BitConverter.ToInt32(array, index);
            index += 4;
            for (int i = 0; i < lr.positionCount; i++)
                lr.SetPosition(i, lerVector3());
        };

        time = BitConverter.ToSingle(array, index);
        index += 4;
        defaultPos = lerVector3();
        defaultRot = lerVector3();
        currentPos = lerVector3();
        currentRot = lerVector3();
        targetPos = lerVector3();
        targetRot = lerVector3();
        connectionBoxWorldDefPos = lerVector3();
        serializarLineRenderer(rope1);
        serializarLineRenderer(rope2);
        serializarLineRenderer(cable);

        // Stops OnEnable from resetting the pose; it searches again only for an unplaced box.
        loadedFromSave = true;
        return index;
    }
}
