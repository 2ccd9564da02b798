/*
 * Animates a helicopter by spinning its rotor transforms while engineOn is set, climbing 100 units
 * on takeoff, and flying back to the resting local pose captured in Start on landing. Decola and
 * Pousa each start a coroutine that sets engineOn and revSpeed, and Update turns that speed into
 * rotor rotation every frame.
 */
using System.Collections;
using UnityEngine;

public class Helicoptero : MonoBehaviour
{
    public Transform[] helices;
    public float revPerSecond = 10;
    /// <summary>
    /// Rotor speed in degrees per second, revPerSecond × 360 at full speed.
    /// </summary>
    float revSpeed;
    Vector3 defaultPos;
    Quaternion defaultRot;

    public bool engineOn;

    public void Decola()
    {
        StartCoroutine(Decolar());
    }
    public void Pousa()
    {
        StartCoroutine(Pousar());
    }
    IEnumerator Decolar()
    {
        engineOn = true;

        // Spin-up over two seconds: with revPerSecond 10, revSpeed rises from 0 toward 3600,
        // passing 1800 at one second.
        for (float i = 0; i < 2; i += Time.deltaTime)
        {
            revSpeed = (revPerSecond * 360) * (i / 2);
            yield return null;
        }

        revSpeed = revPerSecond * 360;


        float targetPosY = transform.position.y + 100;
        // The current height rises 10 units per second until it is 100 above the start.
        float posY = transform.position.y;

        // Climbs at 10 units per second, about ten seconds in all; clearing engineOn afterwards
        // freezes the rotors.
        while (posY < targetPosY)
        {
            transform.position = new Vector3(transform.position.x, posY, transform.position.z);
            posY += Time.deltaTime * 10;
            yield return null;
        }

        engineOn = false;
    }
    IEnumerator Pousar()
    {
        engineOn = true;
        revSpeed = (revPerSecond * 360);
        // Snaps 250 units back on local x, 100 above the rest height, and tilts 40 degrees on z as
        // the approach start.
        transform.localPosition = new Vector3(transform.localPosition.x - 250, defaultPos.y + 100, transform.localPosition.z);
        transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, transform.localEulerAngles.z - 40);

        Vector3 startPos = transform.localPosition;
        Quaternion startRot = transform.localRotation;

        float slowDownSpeed = 1;

        // Progress slows as slowDownSpeed drops by 1/8 per second to its 0.1 floor: after 7.2 s
        // progress is 7.2 − 7.2²/16 = 3.96, and the last 0.04 takes 0.4 s more, about 7.6 s in
        // all.
        for (float i = 0; i < 4; i += Time.deltaTime * slowDownSpeed)
        {
            transform.localPosition = Vector3.Lerp(startPos, defaultPos, i / 4);
            transform.localRotation = Quaternion.Lerp(startRot, defaultRot, i / 4);

            slowDownSpeed = Mathf.Clamp(slowDownSpeed - (Time.deltaTime / 8), 0.1f, 1);
            yield return null;
        }

        float startSpeed = 2;

        // Spin-down mirrors takeoff, from full speed to zero over two seconds.
        for (float i = startSpeed; i > 0; i -= Time.deltaTime)
        {
            revSpeed = (revPerSecond * 360) * (i / 2);

            yield return null;
        }
        engineOn = false;
    }
    void Start()
    {
        defaultPos = transform.localPosition;
        defaultRot = transform.localRotation;
    }

    // Update is called once per frame
    void Update()
    {
        if (engineOn)
        {
            for (int i = 0; i < helices.Length; i++)
            {
                // Adds revSpeed × deltaTime degrees to each rotor's local z angle.
                helices[i].localEulerAngles = new Vector3(helices[i].localEulerAngles.x, helices[i].localEulerAngles.y, helices[i].localEulerAngles.z + Time.deltaTime * revSpeed);
            }
        }
    }

}
